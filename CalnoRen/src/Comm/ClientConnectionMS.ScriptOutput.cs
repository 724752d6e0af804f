using System;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        /// <summary>
        /// Sets what the instrument outputs while it runs a script, e.g. "sample" (the data
        /// packages of its samples).
        /// </summary>
        /// <returns>False when the instrument refused the setting or did not answer.</returns>
        public bool SetOuputFormattingMethodscript(string output) => SetScriptOutput(output);
        public Task<bool> SetOuputFormattingMethodscriptAsync(string output) => SetScriptOutputAsync(output);

        /// <summary>Adds the sample rate ("sr") to the script output.</summary>
        public bool EnableSampleRate() => SetScriptOutput("sr");
        public Task<bool> EnableSampleRateAsync() => SetScriptOutputAsync("sr");

        /// <summary>Adds the battery level ("batt") to the script output.</summary>
        public bool EnableBatteryLevel() => SetScriptOutput("batt");
        public Task<bool> EnableBatteryLevelAsync() => SetScriptOutputAsync("batt");

        /// <summary>
        /// Sends the script output command; the instrument echoes it ('e') and answers with a line,
        /// which starts with '!' when it refuses.
        /// </summary>
        private bool SetScriptOutput(string output)
        {
            try
            {
                WriteMessage(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.SetScriptOutput) + " " + output + "\n");
                ReadLine('e', _timeOutInMilliSeconds, true); //'e' = echo.
                string res = ReadLine('\n', _timeOutInMilliSeconds);
                if (string.IsNullOrEmpty(res)) res = ReadLine('\n', _timeOutInMilliSeconds);
                return !string.IsNullOrEmpty(res) && res[0] != '!';
            }
            catch (Exception ex)
            {
                OnCommError(ex);
                return false;
            }
        }

        private async Task<bool> SetScriptOutputAsync(string output)
        {
            try
            {
                await WriteMessageAsync(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.SetScriptOutput) + " " + output + "\n");
                await ReadLineAsync('e', _timeOutInMilliSeconds, true); //'e' = echo.
                string res = await ReadLineAsync('\n', _timeOutInMilliSeconds);
                if (string.IsNullOrEmpty(res)) res = await ReadLineAsync('\n', _timeOutInMilliSeconds);
                return !string.IsNullOrEmpty(res) && res[0] != '!';
            }
            catch (Exception ex)
            {
                OnCommError(ex);
                return false;
            }
        }
    }
}
