/*
 * Thin wrappers over the connection's lower-level write, read and remote-control calls. Commands
 * go out through WriteMessage or WriteMessageAsync with errors routed to OnCommError, string reads
 * reuse the connection's timeout field, and measurements reach an optional async handler.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        protected async Task RaiseMeasurementAsync(ActiveMeasurement measurement)
        {
            // With no handler attached the measurement is dropped; otherwise the caller waits
            // until the handler finishes.
            if (activeMeasurementHandler != null)
                await activeMeasurementHandler.InvokeAsync(this, measurement);
        }
        public async Task RemoteControlAsync(char controlCode)
        {
            // Both extra arguments are passed as zero.
            await RemoteControlAsync(controlCode, 0, 0);
        }
        public void SendCommand(string command)
        {
            // As SendCommandAsync: write failures go to OnCommError.
            try
            {
                WriteMessage(command);
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
        }
        public async Task SendCommandAsync(string command)
        {
            try
            {
                // Write exceptions go to OnCommError, so awaiting callers never see them.
                await WriteMessageAsync(command);
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
        }
        public async Task<uint> QueryStatusAsync()
        {
            return 0;
        }
        public async Task<string> ReadStringAsync(char startCode, char endCode, bool includeTerminator)
        {
            // Uses the connection-wide timeout rather than a per-call value.
            return await ReadResponseWithTimeoutAsync(startCode, endCode, _timeOutInMilliSeconds, true, null, includeTerminator);
        }
        public async Task PollUntilIdleAsync()
        {
            // All the work happens in the call, so the loop repeats until TryProcessMessageAsync
            // returns false.
            while (await TryProcessMessageAsync(null))
            {
            }
        }
        public async Task DisableBipotAsync()
        {
            await RemoteControlAsync('W', 188);
            // Cleared only after the remote command completes; if it throws, IsBipotOn keeps its
            // old value.
            IsBipotOn = false;
        }
        public async Task<float> QueryAUXInputAsync(int channel)
        {
            long rawValue = await ReadRawAdcAsync(Capabilities.ChannelAUX);
            return (int)rawValue;
        }
    }
}
