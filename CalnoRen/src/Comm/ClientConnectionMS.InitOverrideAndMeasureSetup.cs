using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Client connection for MethodSCRIPT devices.
    /// </summary>
    public partial class ClientConnectionMS : ClientConnection
    {
        /// <summary>
        /// Initializes a connection to the device.
        /// </summary>
        /// <param name="device">Device being connected.</param>
        public async override Task InitClientConnectionAsync(bool CheckFirmwareVersion = true, CalnoRen.Devices.Device device = null, string potentiostatFile = "") {
            // The base initialization runs first, since the steps below read Capabilities and
            // VersionString, which it is expected to fill in.
            await base.InitClientConnectionAsync(CheckFirmwareVersion, device, potentiostatFile);

            if (!CheckFirmwareVersion)
            {
                this.DeviceCapabilities = Capabilities as MethodScriptDeviceCapabilities;
                Capabilities.FirmwareVersion = ParseVersion(this.VersionString);
                bool error = false;
                // A single character is read as a probe. If the read throws, the connection falls
                // back to MODE_FAST and pauses for 50 ms before going on.
                try { await Device.ReadAsync(); }
                catch (Exception)
                {
                    error = true;
                }
                if (error)
                {
                    this._mode = CommMode.MODE_FAST;
                    await Task.Delay(50);
                }
            }
        }

        /// <summary>
        /// Sends a command to the device and waits until the device reports it has finished.
        /// </summary>
        private async Task ExecuteCommandAndWaitAsync()
        {
            await Device.WriteAsync(StringTable.Get(-932517150));

            // The wait is never shorter than 300000 ms, because long commands can run well past
            // the normal timeout. With a 5000 ms timeout the wait becomes 300000 ms, and with
            // 400000 ms it stays at 400000 ms.
            string response = await this.ReadResponseWithTimeoutAsync('f', '\n', Math.Max(this._timeOutInMilliSeconds, 300000), true, null, true);

            if (response.StartsWith(this.DeviceCapabilities.ErrorIndicator.ToString()))
            {
                // The 50 ms pause before throwing gives the device time to send the rest of its
                // error output.
                await Task.Delay(50);
                throw new Exception(StringTable.Get(-932517230) + response);
            }
        }

        /// <summary>
        /// Reads a number of integers from the device memory.
        /// </summary>
        /// <returns>list of ints.</returns>
        protected override async Task<int[]> ReadMemoryAsync()
        {
            await this.WriteMessageAsync(DeviceCapabilities.MSScriptCommand(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.ReadMemory) + "\n");

            // The response is read up to the 'C' marker, then to the end of the line, before it is
            // parsed.
            var response = await this.ReadResponseWithTimeoutAsync('C', '\n', this._timeOutInMilliSeconds, true, null, false);

            // A reply that begins with the error indicator is rejected before it reaches
            // ParseIntArray.
            if (response.StartsWith(this.DeviceCapabilities.ErrorIndicator.ToString()))
                throw new NotSupportedException("Error response: "+response+" on command");

            return this.ParseIntArray(response);
        }

        /// <summary>
        /// Sets up the potentiostat to start measuring.
        /// </summary>
        protected async override Task SetupMeasureAsync()
        {
            try
            {
                this._abortMeasurement = false;
                // These three register writes run in this order. Register 2 is set before and
                // after register 0x83, and the 0x83 write is given a timeout of 80000.
                await this.SetRegAsync(2, 0x0A11BABA);
                await this.SetRegAsync(0x83, 0x4321ABCD, 80000);
                await this.SetRegAsync(2, 0x12345678);
            }
            catch (Exception ex)
            {
                // Failures are passed to OnCommError rather than thrown, so callers never see an
                // exception from this method.
                this.OnCommError(ex);
            }
        }

        /// <summary>
        /// Measures the channel termial potential and reads back the value.
        /// </summary>
        /// <returns>Channel terminal potential in V.</returns>
        public async Task<float> ReadADChannelPotentialAsync()
        {
            return await this.ReadADChannelPotentialAsync(Capabilities.ChannelPotential);
        }

        /// <summary>
        /// Tests whether a script is accepted by the device.
        /// </summary>
        /// <returns>true if communication was succesful; false if not.</returns>
        protected async override Task<bool> TestCommandAsync()
        {
            try
            {
                await WriteMessageAsync(this.DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.RunScript) + "\n");

                // Everything up to the 'r' echo is skipped, so the next line read is the device's
                // verdict on the script.
                await this.ReadLineAsync('r', this._timeOutInMilliSeconds, true, null);

                string response = await this.ReadLineAsync('\n', this._timeOutInMilliSeconds, true, null);
                // A reply line that starts with '!' means the device rejected the script.
                if (!string.IsNullOrEmpty(response) && response[0] == '!')
                {
                    await Task.Delay(55);
                    // if we do raise an exception here - raise CalnoRen.Techniques.InvalidMethodScriptException with the error lines.
                    // very useful when using script files.
                    throw CalnoRen.Techniques.InvalidMethodScriptException.MethodScriptValidationError(response, string.Empty);
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a rejected script, returns false after OnCommError is
                // called.
                this.OnCommError(ex);
                return false;
            }
        }
    }
}
