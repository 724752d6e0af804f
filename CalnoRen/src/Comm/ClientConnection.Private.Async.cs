using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;


namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        /// <summary>
        /// Updates the cell state for the new device state, stores the state and notifies the device state handler.
        /// </summary>
        /// <param name="currentState">The new device state.</param>
        internal async Task SetDeviceStateAsync(CommManager.DeviceState currentState)
        {
            // Only these two states switch the cell flag; any other state leaves IsCellOn as it
            // was.
            if (currentState == CommManager.DeviceState.Pretreatment)
            {
                IsCellOn = true;
            }
            else if (currentState == CommManager.DeviceState.MeasOCP)
            {
                IsCellOn = false;
            }

            // The state is stored before the handler is invoked, so the handler sees the new state
            // on this instance. Exceptions from the handler propagate to the caller.
            state = currentState;

            if (this.deviceStateHandler != null)
            {
                await this.deviceStateHandler.InvokeAsync(this, currentState);
            }
        }
    }
}
