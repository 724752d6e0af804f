/*
 * Drives a MethodScript device through multiplexer setup and single-value readbacks.
 * ExecuteCommandAsync sends a mux test command and checks the reply, then sends the argument, an
 * optional disable step and a deinit step, and checks the final line the same way.
 * SetMuxSettingsAsync applies the mux settings and sets the mux type from the model. It then fills
 * NumMuxChannels, either by running a query script for a protocol mux or from a fixed table by
 * model. GetEReadbackAsync runs a script and parses its reply into a current reading.
 */
using System;
using System.Buffers;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {

        public async Task ExecuteCommandAsync(string command, string argument, bool flag)
        {
            // Devices whose supported command list lacks 'f' skip the whole exchange without
            // error.
            if (!Capabilities.SupportedCommands.Contains('f'))
                return;
            await WriteMessageAsync($"mux_set_test {command};");

            // The wait is the configured timeout but never under 60 000 ms, so a configured 5 000
            // becomes 60 000.
            string resp = await ReadResponseWithTimeoutAsync('f', '\n', Math.Max(_timeOutInMilliSeconds, 60_000), true, null, true);

            // A reply starting with "!" is a device error, and nothing further is written to the
            // device.
            if (resp.StartsWith("!"))
            {
                await Task.Delay(50);
                throw new Exception($"Error: {resp}. " +
                    $"Passed command: {command}");
            }

            await WriteMessageAsync(argument);

            if (flag)
                await WriteMessageAsync("mux_disable_cr");

            await WriteMessageAsync("mux_deinit");

            // The final reply gets at least 300 000 ms.
            resp = await ReadLineAsync('\n', Math.Max(_timeOutInMilliSeconds, 300_000), true, null);

            if (resp.StartsWith("!"))
            {
                Thread.Sleep(50);
                throw new Exception($"Error: {resp}. " +
                    $"Passed command: {command}");
            }
        }

        private async Task<uint> GetMuxThreadFirstAsync()
        {
            var var_config = await GetConfigurationVariablesAsync();
            // Takes the fourth line (index 3) of the configuration text. With fewer lines,
            // ElementAtOrDefault gives null and uint.Parse throws.
            string s = Regex.Split(var_config, "\n").ElementAtOrDefault(3);
            return Convert.ToUInt32(uint.Parse(s));
        }

        public override async Task SetMuxSettingsAsync()
        {
            (string mux_id, string msg) = await SetMuxSettingsInternalAsync(Capabilities.MuxModel, cpl ?? new Method.MuxSettings(false));

            // An ENODEV reply raises Mux8R2NotFoundException before MuxType or the channel count
            // is changed.
            if (msg.Contains("ENODEV"))
            {
                await Task.Delay(55);
                throw new Mux8R2NotFoundException();
            }
            else
            {
                // MUX8R2 is handled as a protocol mux, and every other model as an
                // auxiliary-address mux.
                if (Capabilities.MuxModel == MuxModel.MUX8R2)
                {
                    await HandleMethodScriptErrorsAsync(mux_id, msg);
                    Capabilities!.MuxType = MuxType.Protocol;
                }
                else
                {
                    await HandleMethodScriptErrorsAsync(mux_id, msg);
                    Capabilities!.MuxType = MuxType.AuxAddress;
                }
            }

            if (Capabilities.MuxType == MuxType.Protocol)
            {
                //Mux 8R2 does not report MuxModel and thus assumes MUX 8

                Capabilities.MuxModel = MuxModel.MUX8R2;
                var muxvar = new MuxScriptBuilder(_eaDeviceInfo);

                var resp = await StartGetterMethodScriptAsync(muxvar.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
                string r = resp;
                // The reply has its first and last character stripped before the channel count is
                // parsed. An empty reply leaves NumMuxChannels unchanged.
                if (!string.IsNullOrEmpty(r))
                    GetNumberMuxChannels(new string[] { r.Substring(1, r.Length - 2) }, PckIDs.UNKNOWN, out Capabilities!.NumMuxChannels);
            }
            else
            {
                // Each model has a fixed channel count. Models outside this table keep their
                // previous NumMuxChannels.
                switch (Capabilities!.MuxModel)
                {
                    case MuxModel.MUX8:
                        Capabilities.NumMuxChannels = 8;
                        break;
                    case MuxModel.MUX16:
                        Capabilities.NumMuxChannels = 16;
                        break;
                    case MuxModel.MUX8R2:
                        Capabilities.NumMuxChannels = 8;
                        break;
                    case MuxModel.PicoMUX16:
                        Capabilities.NumMuxChannels = 16;
                        break;
                    case MuxModel.PicoMUX256:
                        Capabilities.NumMuxChannels = 256;
                        break;
                    default:
                        break;
                }
            }
        }

        public override async Task SetAllDigitalOutputsOn(int port = 0)
        {
            // The port is passed as both the first and the third argument, with the device's
            // supported output line mask cast to int.
            SetDigitalOutput(port, (int)_eaDeviceInfo.SupportedDigitalOutputLineMask, port);
        }

        public override async Task<double> GetEReadbackAsync()
        {
            var eReadback = new BipotCurrentScript2(_eaDeviceInfo);
            var resp = await StartGetterMethodScriptAsync(eReadback.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // As in the mux query, the first and last characters of the reply are stripped and the
            // rest is parsed as one reading.
            ParseOutputMSCommResult(new string[] { resp.Substring(1, resp.Length - 2) }, out CurrentReading readbackData, ReadingStatus.Unknown, 1);
            // The value passes through float, so only single precision reaches the double result.
            return (float)readbackData.ValueInRange;
        }
    }
}
