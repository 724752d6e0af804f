/*
 * Sends method-script and register commands to a connected instrument and reads its replies.
 * Setter scripts are started and their reply is then checked for errors. Abort sends "Z" and waits
 * for the reply, and status reads a 'P'-prefixed line and parses it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        private async Task StartSetterMethodScriptAsync(string script, int timeout = 1500)
        {
            string response = await StartSetterMethodScriptInternalAsync(script, timeout);
            // The error check gets both the script and its reply, so it runs only after the reply
            // has been read.
            await HandleMethodScriptErrorsAsync(script, response);
        }

        private async Task SetMeasurementModeAsync(bool isfastmode)
        {
            // Register 0x08 gets the byte pair 0x00, 0x01 for fast mode or 0x00, 0x00 otherwise.
            eer(0x08, new byte[] { 0x00, (byte)(isfastmode ? 0x01 : 0x00) }); // REG08
        }

        private async Task<List<int>> ReadEISSpectrumOverload(char endcharacter, int retries)
        {
            throw new System.NotImplementedException("there is a script running already");
        }

        public override async Task AbortMeasurementAsync()
        {
            // Any exception from the write or the read is swallowed, so an abort never throws to
            // its caller.
            try
            {
                await Device.WriteAsync("Z");
                // The wait is ten times the configured timeout, for example 1500 ms gives 15000
                // ms.
                string x = await ReadResponseWithTimeoutAsync('Z', '\n', _timeOutInMilliSeconds * 10, true, null, false);

                if (x.StartsWith("ERR0001"))
                {
                    x = null;
                    await Task.Delay(55);
                }
                else
                {
                    cqe().Clear();
                }
            }
            catch { }
        }

        internal async Task SetBiPotAsync(Method.EnumCalnoRenBipotMode bipotmode)
        {
            await eed(IsBipotOn, bipotmode, BiPotCurrentRange, eea());
        }

        private async Task SetPotentialAsync(float setPotential)
        {
            // The potential is recorded before the script runs, so it stays stored even if the
            // script reports an error.
            _lastPotentialSet = setPotential;
            var script_potential_set = new PotentialSetting(eax, setPotential);

            await StartSetterMethodScriptAsync(script_potential_set.ToString(), _timeOutInMilliSeconds);
        }

        private async Task<bool> IsCellOnAsync()
        {
            // The cell counts as on only when the last byte read from register 0x08 equals 1. An
            // empty result makes Last throw.
            bool ret = Enumerable.Last((await GetRegAsync(0x08))) == 1;

            return ret;
        }

        private async Task<Status> GetMethodStatusAsync(Method method, Buffer buffer)
        {
            string response = await ReadResponseWithTimeoutAsync('P', '\n', 10000, true, buffer, true);
            // A null or empty reply, such as after a timeout, yields null instead of being parsed.
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            else
            {
                return edy(response);
            }
        }
    }
}
