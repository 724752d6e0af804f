/*
 * Sends MethodScript commands and scripts to a connected instrument and reads back its replies. It
 * sets the applied potential and bipotentiostat settings through a generated script and checks
 * that a script loads without error. It also reads one cell current value, sends a reset to one
 * device type as register bytes, and reads a single reply line with error handling.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        public async Task SetPotentialAsync(bool useCh0, CalnoRen.Method.EnumCalnoRenBipotMode biPotMode, CurrentRange biPotCurrentRange, float vsCE)
        {
            // With useCh0 set, mode is forced to LowSpeed and the channel to Ch0; otherwise both
            // keep their current values.
            MethodScript.PGStatModes temp = useCh0 ? MethodScript.PGStatModes.LowSpeed : this.PGStatMode;
            this.PGStatMode = temp;
            PotentionstatChannels tempChannel = useCh0 ? PotentionstatChannels.Ch0 : this.PGStatChannel;
            this.PGStatChannel = tempChannel;
            bool bipotChanged = this.BiPotMode != biPotMode;
            this.BiPotMode = biPotMode;
            // The bipot stays marked as on only when running on Ch0 and the mode is unchanged; any
            // mode change or non-Ch0 use turns it off.
            this.IsBipotOn = useCh0 ? !bipotChanged : false;
            this.BiPotCurrentRange = biPotCurrentRange;
            this.SetBiPotVsCE(vsCE);
            // The script always gets Ch0 as its channel argument, with useCh0 passed separately.
            MethodScript msc = new PGStatScript(_Device, PGStatMode, IsCellOn, LoadFirmwareVersion(), null, LastPotentialSet, float.NaN, Bandwidth, PotentionstatChannels.Ch0, useCh0, BiPotMode, biPotCurrentRange, GetBiPotOffset());
            await StartSetterMethodScriptAsync(msc.ToString(), _timeOutInMilliSeconds);
            return;

        }

        protected async Task<bool> CheckMethodScriptAsync()
        {
            // The appended set_var line goes out in the same write as the load-to-NVM command.
            string cmd = _Device.MSScriptCommand(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.LoadScriptToNVM) + @"set_var stop_reason,1060" + EOLstring;
            await WriteAsync(cmd);
            while (true)
            {
                // Waits for an 'F' first, then for the end of that line, so the checked text is
                // the line that follows.
                var suc = await ReadUntilCharAsync('F', (long)_timeOutInMilliSeconds, true, null);
                var res = await ReadUntilCharAsync('\n', 20000L, true, null); //wait until done
                string readback = res;
                // A reply starting with '!' is read as a validation error, reported together with
                // the sent command.
                if (!string.IsNullOrEmpty(readback) && readback[0] == '!')
                {
                    await Task.Delay(55);
                    OnCommError(Techniques.InvalidMethodScriptException.MethodScriptValidationError(readback, cmd));
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        protected async Task UpdateDeviceStateAsync(CommManager.DeviceState state)
        {
            // A non-Idle state clears the flag before the state is applied.
            if (state != CommManager.DeviceState.Idle && _deviceStateFlag)
            {
                _deviceStateFlag = false;
            }
            await ApplyDeviceStateAsync(state);
        }

        protected async Task SendResetAsync(ushort register, byte arg1, byte arg2, byte arg3, byte arg4, byte arg5)
        {
            if (Capabilities.DeviceType == enumDeviceType.EmStatPico)
            {
                string text = string.Format(StringTable.Get(-932515933), register, arg1, arg2, arg3, arg4, arg5);
                // Converts each two-character hex pair into one byte, for example "0A1F" gives
                // {0x0A, 0x1F}.
                var cmds = Enumerable.Range(0, text.Length).Where(c => c % 2 == 0).Select(c => Convert.ToByte(text.Substring(c, 2), 16)).ToArray();
                await SetRegAsync(0x0E, cmds, -1);
            }
        }

        public async Task<string> ReadLineWithTimeoutAsync(string cmd, int timeout, bool ntals = false, int length = 0)
        {
            string value = string.Empty;
            try
            {
                (string, string) str = await ReadLineAsync(cmd, timeout, length);
                // Errors are checked in the second reply part when it has text, otherwise in the
                // first.
                await HandleMethodScriptErrorsAsync(cmd, string.IsNullOrEmpty(str.Item2) ? str.Item1 : str.Item2);
                value = str.Item1;
            }
            catch (Exception ex)
            {
                Exception error = ex;
                // With ntals the exception goes to the caller; without it, it is reported and an
                // empty string is returned.
                if (ntals)
                {
                    throw error;
                }
                OnCommError(error);
            }
            return value;
        }

        public async Task<float> GetCellCurrentValueAsync(int attempt)
        {
            MeasureCurrentScript msc = new MeasureCurrentScript(_Device);
            // Allows five times the usual timeout overall and twice it for the read.
            string s = await StartGetterMethodScriptAsync(msc.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // Drops the reply's first and last characters, so "XabcY" becomes "abc".
            var api = s.Substring(1, s.Length - 2);
            ActiveCurve(new string[] { api }, out CurrentReading IValue, ReadingStatus.Unknown, 1);
            return (float)IValue.ValueInRange;
        }
    }
}
