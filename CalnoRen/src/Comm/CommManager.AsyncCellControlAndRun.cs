/*
 * Forwards cell control, current and potential setting, and reads to ClientConnection, then raises
 * property or cell-state notifications after each change. The 1V potential-offset direction is
 * also cached in potentialOffset1VPositive, so it can be read back without asking the device.
 * RunMeasurementAsync picks a measurement path based on the method's multiplexer mode, and
 * AbortAsync stops whichever measurement is active.
 */
using System;
using System.Threading.Tasks;
using CalnoRen;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {

        public async Task<bool> ReadDigitalD0LineAsync()
        {
            return await ClientConnection.ReadDigitalLineD0Async();
        }

        public async Task SetCurrentAsync(float value)
        {
            // The value is scaled by the current range before sending; for example, 5 with a
            // Factor of 10 sends 0.5.
            await ClientConnection.SetCurrentAsync(value / CurrentRange.Factor);
            OnPropertyUpdated(EventArgs.Empty);
        }

        public async Task SetPotentialAsync(float value)
        {
            await ClientConnection.SetPotentialAsync(value);
            OnPropertyUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Turn the connected device cell on or off
        /// </summary>
        public async Task CellOnAsync(bool cellOn)
        {
            // Mode and CurrentRange are re-sent unchanged, so only the cell state changes.
            await SendModeCRAsync(Mode, cellOn, CurrentRange);
            OnCellStateChangedAsync();
        }


        public async Task<float> ReadPotentialAsync()
        {
            return await ClientConnection.ReadPotentialAsync();
        }

        public async Task SetPotentialOffset1VAsync(bool isPositiveDirection)
        {
            // This is set before the device call, so the field holds the new direction even if
            // that call throws.
            potentialOffset1VPositive = isPositiveDirection;

            await ClientConnection.SetPotentialOffset1VAsync(isPositiveDirection);
        }

        public async Task<bool> IsPotentialOffset1VPositiveAsync()
        {
            // Only the cached field is returned; the device is never queried.
            return potentialOffset1VPositive;
        }

        private async Task RaiseStateChangedAsync(object sender, DeviceState newState)
        {
            if (this.stateChangedAsync is not null)
            {
                // The event args capture the current device, cell, method, curve and measurement
                // state at the moment of raising.
                await this.stateChangedAsync.InvokeAsync(this,
                    new StateChangedAsyncEventArgs(newState, Device, CellOn, Method, Capabilities, CurrentCurve, ActiveMeasurement));
            }
        }

        public async Task<string> RunMeasurementAsync(Method method, TaskBarrier taskBarrier)
        {
            // Searching from -1 gives the first selected channel, and the measurement starts there
            // as a new one.
            if (method.MuxMethod == MuxMethod.Sequentially)
            {
                return await MeasureInternalAsync(method, method.GetNextSelectedMuxChannel(-1), MeasType.New, taskBarrier);
            }

            return await MeasureAsync(method, -1, taskBarrier);
        }

        /// <summary>
        /// Abort the active measurement, if any.
        /// </summary>
        public async Task AbortAsync()
        {
            // Does nothing when no measurement is running.
            if (ActiveMeasurement is not null)
            { 
                await ActiveMeasurement.AbortAsync();
            }
        }
    }
}
