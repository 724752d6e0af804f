/*
 * Wraps the device's command channel in small helpers: checking a script command, starting a
 * potential-setting script, bracketed register writes, status reads and a filesystem mount check.
 * Each helper writes one command, reads the reply with ReadLineAsync and treats an error-prefixed
 * reply as failure.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        /// <summary>
        /// Returns true unless the reply starts with '!'; that validation error and any read error
        /// go to OnCommError and yield false instead of escaping.
        /// </summary>
        private async Task<bool> Test(string command)
        {
            try
            {
                await WriteCommandAsync(command);
                // Reads up to 'l' and discards it, so the next read gets only the result line.
                await ReadLineAsync('l', _timeOutInMilliSeconds, true, null);
                var data = await ReadLineAsync('\n', _timeOutInMilliSeconds, true, null);

                if (!string.IsNullOrEmpty(data) && data[0] == '!')
                {
                    await Task.Delay(55);
                    throw InvalidMethodScriptException.MethodScriptValidationError(data, command);
                }
                return true;
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return false;
        }

        private async Task IssueSetPotentialAsync()
        {
            // Current is scaled by the range factor and 1E-06; e.g. LastCurrentSet 2 with factor
            // 1000 gives 0.002.
            var command = new PGStatScript(
                    MeasureCurrentRange,
                    PGStatMode,
                    IsCellOn,
                    ExperimentSetting.CurrentRange,
                    ExperimentSetting.ReadingMode,
                    LastPotentialSet,
                    LastCurrentSet * ExperimentSetting.CurrentRange.Factor * 1E-06F,
                    Bandwidth,
                    PGStatChannel,
                    IsBipotOn,
                    BiPotMode,
                    BiPotCurrentRange,
                    GetBipotPotentialValue());

            await StartSetterMethodScriptAsync(command.ToString(), _timeOutInMilliSeconds);
            // Set only after the script start returns, so a throwing start leaves the flag
            // unchanged.
            isSetForBackground = true;
        }

        private async Task SetRegWrapper(byte register, uint writeValue, long value = -1)
        {
            // Register 2 is written before the target register, and the finally writes its second
            // value even when the target write throws.
            await SetRegAsync(2, 1378106872, -1);
            try
            {
                await SetRegAsync(register, writeValue, value);
            }
            finally
            {
                await SetRegAsync(2, 0x12345678, -1);
            }
        }

        private async Task SetRegWrapper(byte register, byte[] writeValue)
        {
            await SetRegAsync(2, 1378106872, -1);
            try
            {
                await SetRegAsync(register, writeValue, -1);
            }
            finally
            {
                await SetRegAsync(2, 0x12345678, -1);
            }
        }

        private async Task<string> GetStatus() {
            await WriteCommandAsync(CommandStrings.GetStatus);
            var data = await ReadLineAsync('G', '\n', _timeOutInMilliSeconds, true, GetResponseBuffer(), false);
            
            // An error reply becomes an empty string, so callers check for empty rather than
            // catching.
            return data.StartsWith("MS100:ERROR") ? string.Empty : data;
        }

        private async Task EnsureFileMounted()
        {
            await Device.WriteAsync("ftrm\n");
            try
            {
                // The wait is at least 60000 ms, even when the normal timeout is shorter.
                string data = await ReadLineAsync('f', '\n', Math.Max(_timeOutInMilliSeconds, 60000), true, null, true);
                if (data.StartsWith("MS100:ERROR"))
                {
                    await Task.Delay(55);
                    throw new Exception("Not able to mount the filesystem. ERROR: " + data);
                }
                else
                {
                    // A reply without the error prefix ends the check and sets FSMounted; an
                    // error reply throws instead.
                    FSMounted = true;
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout is rethrown as a plain Exception with the same message start as an
                // error reply.
                throw new Exception("Not able to mount the filesystem.", ex);
            }
        }
    }
}
