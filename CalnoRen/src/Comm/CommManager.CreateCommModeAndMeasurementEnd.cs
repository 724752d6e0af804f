/*
 * Wraps a ClientConnection for CommManager: CreateAsync builds the connection from a device, and
 * instance methods forward mode, current-range, bi-pot and device-state commands to it, with SetCR
 * and SetBiPotOffAsync then calling OnCellStateChangedAsync. It also relays measurement end:
 * MeasurementEndedAsync marks the current curve with an error and tells the active measurement to
 * finish, while AfterMeasurementEndedAsync detaches from the finished measurement and raises
 * MeasurementEnded.
 */
using System;
using System.Threading.Tasks;

using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        public static async Task<CommManager> CreateAsync(Devices.Device device, int swSw, bool negative = false)
        {
            ClientConnection mgr = await ClientConnection.FromDeviceAsync(device, false, swSw, negative);
            return new CommManager(mgr, true);
        }

        public async Task SetCommModeAsync(bool dStat)
        {
            await ClientConnection.SetCommModeAsync(dStat ? ClientConnection.CommMode.dStat : ClientConnection.CommMode.Stat);
            // The flag is stored only after the connection call returns, so if that call throws,
            // GetUseAlternativeCommModeAsync keeps reporting the previous mode.
            _usealternativecommmode = dStat;
        }

        public async Task<int> ReadAdc12CellAsync()
        {
            float cellV = await ClientConnection.ReadAnalogInputAsync((int)ClientConnection.AnalogInSignal.E);
            // The cast truncates toward zero, so a reading of 12.9 becomes 12.
            return (int)cellV; // Cell Potential in ADC values
        }

        public async Task SetCR(CurrentRange cr)
        {
            await ClientConnection.SetBiPotOnAndCRAsync(cr);
            OnCellStateChangedAsync();
        }


        public async Task<float> ReadCurrentAsync()
        {
            float current_adc = await ClientConnection.ReadCurrentAsync();

            float cur = current_adc * CurrentRange.Factor; // in A
            return cur;
        }


        public async Task SetDeviceStateAsync(DeviceState dstate)
        {
            // A request for the state the device already has sends nothing to the connection.
            if (State != dstate)
            {
                await ClientConnection.SetDeviceStateAsync(dstate);
            }
        }

        public async Task MeasurementEndedAsync(object sender, EventArgs e)
        {
            if (ActiveMeasurement != null)
            {
                // This is added to deal with the cases that the measurement already ended due
                // to error on instrument, etc.
                if (CurrentCurve != null)
                {
                    // This replaces any error message the curve already had.
                    CurrentCurve.ErrorMessage = "Communications stopped or got interrupted";
                }
                await ActiveMeasurement.OnMeasurementEndedAsync();
            }
        }

        public async Task<bool> GetUseAlternativeCommModeAsync()
        {
            return _usealternativecommmode;
        }

        protected async Task AfterMeasurementEndedAsync(object sender, EventArgs e)
        {
            var meas = (Measurement)sender;
            // Unsubscribing before raising MeasurementEnded means a second raise of this
            // measurement's event does not reach this handler again.
            meas.AfterEndMeasurementAsync -= this.AfterMeasurementEndedAsync;
            var handler = MeasurementEnded;
            if (handler != null)
            {
                await handler.InvokeAsync(this, meas);
            }
        }

        public async Task SendModeCellStateRangesAsync(EnumMode mode, bool flag, CurrentRange range)
        {
            await ClientConnection.SendModeCellStateRangesAsync(mode, flag, range, null);
        }

        public async Task SetBiPotOffAsync()
        {
            await ClientConnection.SetBiPotOffAsync();
            OnCellStateChangedAsync();
        }
    }
}
