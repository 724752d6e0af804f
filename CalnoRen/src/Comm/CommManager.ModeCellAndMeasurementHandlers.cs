using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using CalnoRen.Plottables;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// Get or set the device's mode
        /// </summary>
        public EnumMode Mode
        {
            // Every read queries ClientConnection; there is no cached value.
            get => (EnumMode)ClientConnection.GetMode();
            set
            {
                // Only the two named modes send a command; any other value does nothing.
                // Potentiostatic mode sends the current range only, galvanostatic mode sends both
                // the current and potential ranges.
                if (value == EnumMode.Potentiostatic)
                {
                    SendModeCR(value, CellOn, CurrentRange);
                }
                else if (value == EnumMode.Galvanostatic)
                {
                    SendModePR(value, CellOn, PotentialRange);
                }
            }
        }

        /// <summary>
        /// Asynchronously get the device's mode
        /// </summary>
        public async Task<EnumMode> GetModeAsync()
        {
            return (EnumMode)ClientConnection.GetMode();
        }

        /// <summary>
        /// Asynchronously set the device's mode
        /// </summary>
        /// <param name="mode">Galvanostat or potentiostat mode</param>
        public async Task SetModeAsync(EnumMode mode)
        {
            if (mode == EnumMode.Potentiostatic)
            {
                await SendModeCRAsync(mode, CellOn, CurrentRange);
            }
            else if (mode == EnumMode.Galvanostatic)
            {
                await SendModePRAsync(mode, CellOn, PotentialRange);
            }
        }

        /// <summary>
        /// Send potentiostat mode current range command
        /// </summary>
        /// <param name="mode">Galvanostatic or potentiostatic measurement mode</param>
        /// <param name="cellOn">Cell On or Off</param>
        /// <param name="cr">Measurement current range</param>
        public void SendModeCR(EnumMode mode, bool cellOn, CurrentRange cr)
        {
            ClientConnection.SendModeCellStateRanges(mode, cellOn, cr, null);
        }

        /// <summary>
        /// Asynchronously send the potentiostat current range command
        /// </summary>
        /// <param name="mode">Galvanostatic or potentiostatic measurement mode</param>
        /// <param name="cellOn">Cell On or Off</param>
        /// <param name="cr">Measurement current range</param>
        public async Task SendModeCRAsync(EnumMode mode, bool cellOn, CurrentRange cr)
        {
            await ClientConnection.SendModeCellStateRangesAsync(mode, cellOn, cr, null);
        }

        /// <summary>
        /// Send galvanostat potential range command
        /// </summary>
        /// <param name="mode">Galvanostatic or potentiostatic measurement mode</param>
        /// <param name="cellOn">Cell On or Off</param>
        /// <param name="pr">Measurement potential range</param>
        public void SendModePR(EnumMode mode, bool cellOn, PotentialRange pr)
        {
            ClientConnection.SendModeCellStateRanges(mode, cellOn, CurrentRange, pr);
        }

        /// <summary>
        /// Asynchronously send the galvanostat potential range command
        /// </summary>
        /// <param name="mode">Galvanostatic or potentiostatic measurement mode</param>
        /// <param name="cellOn">Cell On or Off</param>
        /// <param name="pr">Measurement potential range</param>
        public Task SendModePRAsync(EnumMode mode, bool cellOn, PotentialRange pr)
        {
            return ClientConnection.SendModeCellStateRangesAsync(mode, cellOn, CurrentRange, pr);
        }

        /// <summary>
        /// Get or set the cell status
        /// </summary>
        public bool CellOn { get => ClientConnection.IsCellOn;
                             // Uses the mode read from the device and the current range only, with
                             // no potential range, then raises the cell-state notification.
                             set { SendModeCR(this.Mode, value, this.CurrentRange); OnCellStateChanged(); }
        }

        /// <summary>
        /// Asynchronously get the cell status
        /// </summary>
        public async Task<bool> GetCellOnAsync()
        {
            return ClientConnection.IsCellOn;
        }

        /// <summary>
        /// Asynchronously set the cell status
        /// </summary>
        /// <param name="value">Cell On is true, Cell Off is false</param>
        public async Task SetCellOnAsync(bool value)
        {
            // No cell-state notification is raised here.
            await SendModeCRAsync(this.Mode, value, this.CurrentRange);
        }

        /// <summary>
        /// Read a value from the device indicating if the cell (bipot working electrode channel) is on or off.
        /// </summary>
        public bool IsBipotOn
        {
            get
            {
                return ClientConnection.IsBipotOn;
            }
        }

        /// <summary>
        /// Support for the eis interface
        /// </summary>
        public int ChannelIndex
        {
            get
            {
                return activeCellIndex;
            }
            set
            {
                // The value is stored without a range check.
                activeCellIndex = value;
            }
        }

        private void OnPollTimerTick(object state)
        {
            // No poll cycle runs while bipotOn is set.
            if (bipotOn)
                return;

            // The stopwatch restarts before each loop run, so its elapsed time is measured from
            // this tick.
            elapsedTimer.Restart();
            this.ClientConnection.Run(RunMeasurementLoop);
        }

        private void OnStatusReceived(object sender, StatusEventArgs e)
        {
            currentStatus = e.GetStatus();
        }

        private void ActiveMeasurement_CurveAdded(object sender, CalnoRen.Plottables.Curve[] newCurves)
        {
            foreach (CalnoRen.Plottables.Curve newCurve in newCurves)
            {
                // Curves that arrive already finished are reported at once; the others get a begin
                // event now and are reported when they finish.
                if (newCurve.IsFinished)
                    RaiseReceiveCurve(newCurve);
                else
                {
                    RaiseBeginReceiveCurve(newCurve);
                    newCurve.Finished += newCurve_Finished;
                }
            }
        }

        private void ActiveMeasurement_EndMeasurement(object sender, EventArgs e)
        {
            this.ClientConnection.IsCellOn = ActiveMeasurement.Method.CellOnAfterMeasurement;
            // The bipot channel counts as on only if the cell stays on and the method's
            // extra-value mask has the BipotWE bit set.
            this.ClientConnection.IsBipotOn = ActiveMeasurement.Method.CellOnAfterMeasurement && ((ActiveMeasurement.Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE);

            // A cell left on in MethodScript galvanostatic mode is moved to high-speed mode; a
            // cell switched off, or any other mode, is left as is.
            if (ActiveMeasurement.Method.CellOnAfterMeasurement && ClientConnection is ClientConnectionMS clientMS && clientMS.PGStatMode == MethodScript.PGStatModes.GalvanoStatic)
                clientMS.PGStatMode = MethodScript.PGStatModes.HighSpeed;

            // Raised before handlers are detached and ActiveMeasurement is cleared, so listeners
            // still receive the finished measurement.
            measurementEnding?.Invoke(this, this.ActiveMeasurement);

            ActiveMeasurement.EndMeasurement -= ActiveMeasurement_EndMeasurement;
            ActiveMeasurement.Measuring -= ActiveMeasurement_Measuring;
            ActiveMeasurement.Pretreating -= ActiveMeasurement_Pretreating;

            // Every detach reads ActiveMeasurement, so all of them must come before it is set to
            // null.
            ActiveMeasurement.RemoveAfterCurvesAddedHandler(ActiveMeasurement_CurveAdded);
            ActiveMeasurement.EISDataAdded -= OnEisDataAdded;
            ActiveMeasurement = null;

            // State becomes Idle before endMeasurement is raised, so its handlers see the device
            // as idle.
            State = DeviceState.Idle;

            endMeasurement?.Invoke(this, EventArgs.Empty);

            PowerManagement.AllowSleep();
        }

        private void ActiveMeasurement_AfterEndMeasurement(object sender, EventArgs e)
        {
            ((Measurement)sender).AfterEndMeasurement -= ActiveMeasurement_AfterEndMeasurement;
            afterEndMeasurement?.Invoke(this, (Measurement)sender);
        }

        private async Task ActiveMeasurement_EndMeasurementAsync(object sender, EventArgs e)
        {
            this.ClientConnection.IsCellOn = ActiveMeasurement.Method.CellOnAfterMeasurement;
            this.ClientConnection.IsBipotOn = ActiveMeasurement.Method.CellOnAfterMeasurement && ((ActiveMeasurement.Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE);

            if (ActiveMeasurement.Method.CellOnAfterMeasurement && ClientConnection is ClientConnectionMS clientMS && clientMS.PGStatMode == MethodScript.PGStatModes.GalvanoStatic)
                clientMS.PGStatMode = MethodScript.PGStatModes.HighSpeed;

            measurementEnding?.Invoke(this, this.ActiveMeasurement);

            ActiveMeasurement.EndMeasurementAsync -= ActiveMeasurement_EndMeasurementAsync;
            ActiveMeasurement.MeasuringAsync -= ActiveMeasurement_MeasuringAsync;
            ActiveMeasurement.PretreatingAsync -= ActiveMeasurement_PretreatingAsync;

            ActiveMeasurement.RemoveAfterCurvesAddedHandler(ActiveMeasurement_CurveAdded);
            ActiveMeasurement.EISDataAdded -= OnEisDataAdded;
            ActiveMeasurement = null;

            await OnStateChangedAsync(DeviceState.Idle);

            if (endMeasurementAsync != null)
                await endMeasurementAsync.InvokeAsync(this, new EndMeasurementAsyncEventArgs(CellOn, IsBipotOn, Method, DeviceType));

            PowerManagement.AllowSleep();
        }

        private void newCurve_Finished(object sender, EventArgs e)
        {
            ((Curve)sender).Finished -= newCurve_Finished;
            RaiseReceiveCurve((Curve)sender);
        }

        private void ActiveMeasurement_Measuring(object sender, EventArgs e)
        {
            State = DeviceState.Measurement;
        }

        private void ActiveMeasurement_Pretreating(object sender, EventArgs e)
        {
            State = DeviceState.Pretreatment;
        }

        /// <summary>
        /// Automatically switch the cell off after a number of seconds.
        /// </summary>
        /// <param name="seconds">Number of seconds after which the cell will be switched off.</param>
        public void CellOffAfterSeconds(int seconds)
        {
            // The due time is seconds * 1000 ms, for example 5 s gives 5000 ms; a period of -1
            // fires the callback once. The int product overflows above 2,147,483 seconds.
            asyncPollTimer = new Timer(CellOffAfterSecondsTimeout, null, (int)(seconds * 1000), -1);
        }

        /// <summary>
        /// Asynchronously turn the cell off after a number of seconds.
        /// </summary>
        /// <param name="seconds">Number of seconds after which the cell will be switched off.</param>
        public async Task CellOffAfterSecondsAsync(int seconds)
        {
            asyncPollTimer = new Timer(CellOffAfterSecondsTimeout, null, (int)(seconds*1000), -1);
        }

        private void CellOffAfterSecondsTimeout(object state)
        {
            // The switch-off goes through ClientConnection.Run, the same path the poll tick uses
            // for the measurement loop.
            ClientConnection.Run(SwitchCellOffAndReset);
        }
    }
}
