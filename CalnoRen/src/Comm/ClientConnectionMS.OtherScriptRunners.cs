/*
 * Sends text commands built from StringTable pieces, reads a reply line and throws when the reply
 * starts with an error marker. The script and expression methods also check the device's
 * Capabilities first. SetBytesAsync and GetBytesAsync exchange byte arrays as hex text keyed by a
 * one-byte id. RunIdlePacketScript sends an idle package only under a mode, state and elapsed-time
 * condition.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        public async Task RunScriptAsync(string script)
        {
            // When 'f' is not a supported command, this returns without sending anything, so a
            // caller can't tell a skipped run from a successful one.
            if (!this.Capabilities.SupportedCommands.Contains('f'))
            {
                return;
            }
            await this.SendCommandAsync(StringTable.Get(-932517518));
            // The wait is at least 300000 ms: with _timeOutInMilliSeconds of 2000 it waits 300000,
            // and with 600000 it waits 600000.
            string checkresult = await this.ReadResponseWithTimeoutAsync('f', '\n', (long)Math.Max(this._timeOutInMilliSeconds, 300000), true, null, true);
            if(checkresult.StartsWith(StringTable.Get(-932517367)))
            {
                await Task.Delay(55);
                throw new Exception(StringTable.Get(-932517533) + checkresult);
            }
        }
        public async Task SendMScriptAsync(string script)
        {
            if (!this.Capabilities.SupportedCommands.Contains('f'))
            {
                return;
            }
            // The script goes between a prefix and a terminator taken from StringTable.
            await this.SendCommandAsync(StringTable.Get(-932517205) + script + StringTable.Get(-932516961));
            string checkresult = await this.ReadResponseWithTimeoutAsync('f', '\n', (long)Math.Max(this._timeOutInMilliSeconds, 300000), true, null, true);
            if (checkresult.StartsWith(StringTable.Get(-932517367)))
            {
                await Task.Delay(50);
                // The message holds both the device's reply and the script that was sent.
                throw new Exception(StringTable.Get(-932517211) + checkresult + StringTable.Get(-932517545) + script);
            }
        }

        public async Task SetBytesAsync(byte id, byte[] data, long timeout = -1)
        {
            // The id is formatted with a StringTable format string, and the data is hex-encoded
            // through ClientConnection.ToHex.
            string cmd = StringTable.Get(-932516226) + id.ToString(StringTable.Get(-932516872)) + ClientConnection.ToHex(data) + StringTable.Get(-932516961);
            await this.SendCommandAsync(cmd);
            // A timeout of -1 means the connection's own timeout is used, so SetBytesAsync(3, d)
            // uses _timeOutInMilliSeconds and SetBytesAsync(3, d, 500) waits 500 ms.
            string response = await this.ReadLineAsync('\n', timeout != -1 ? timeout : this._timeOutInMilliSeconds, true);
            // Success requires the reply to equal exactly the command's prefix string; anything
            // else, including an empty reply, throws.
            if (response != StringTable.Get(-932516226))
            {
                throw new IOException(StringTable.Get(-932516234) + response);
            }
        }

        public async Task<string> RunExpressionAsync(string script)
        {
            // Unlike the script methods, a missing capability throws here instead of returning
            // quietly.
            if (!this.Capabilities.SupportsStorage)
            {
                throw new Exception(StringTable.Get(-932517451));
            }
            await this.SendCommandAsync(StringTable.Get(-932517824) + script + StringTable.Get(-932516961));
            string checkresult = await this.ReadResponseWithTimeoutAsync('f', '\n', (long)Math.Max(this._timeOutInMilliSeconds, 60000), true, null, true);
            if (checkresult.StartsWith(StringTable.Get(-932517367)))
            {
                await Task.Delay(50);
                throw new Exception(StringTable.Get(-932517773) + checkresult);
            }
            else
            {
                // On success the result comes on a second line read after the status line, with
                // the same minimum of 60000 ms.
                string result = await this.ReadLineAsync('\n', (long)Math.Max(this._timeOutInMilliSeconds, 60000), true);
                return result;
            }
        }
        public async Task<byte[]> GetBytesAsync(byte id)
        {
            string cmd = StringTable.Get(-932517876) + id.ToString(StringTable.Get(-932516872)) + StringTable.Get(-932516961);
            await this.SendCommandAsync(cmd);
            // This read uses the plain connection timeout, without the minimum that the script
            // methods apply.
            string response = await this.ReadResponseWithTimeoutAsync('G', '\n', (long)this._timeOutInMilliSeconds, false, null, true);
            if (String.IsNullOrEmpty(response))
            {
                throw new TimeoutException(StringTable.Get(-932517884));
            }
            // The not-supported marker is checked before the general error marker.
            if (response.StartsWith(StringTable.Get(-932517639)))
            {
                await Task.Delay(55);
                throw new NotSupportedException(StringTable.Get(-932517643));
            }
            else if (response.StartsWith(StringTable.Get(-932517367)))
            {
                await Task.Delay(55);
                throw new Exception(StringTable.Get(-932517731) + response);
            }
            else
            {
                var data = ClientConnection.FromHex(response);
                return data;
            }
        }

        public async Task RunIdlePacketScript()
        {
            // Math.Abs makes a lastConnectionTime in the future count as elapsed too; with an
            // interval of 5000, a connection 6000 ms ago or 6000 ms ahead both trigger the send.
            if ((_mode == CommManager.CommMode.IV) && (State == CommManager.DeviceState.Idle) && (Math.Abs((DateTime.Now - this.lastConnectionTime).TotalMilliseconds) > IdlePacketIntervalTimeMilliseconds))
            {
                await this.SendIdlePackageMScriptAsync();
            }
        }
    }
}
