/*
 * Adds device operations to the connection: a low-storage check, a channel/address command, script
 * validation, file-system mounting and reading a checksum. Each operation writes a text command
 * and reads the reply up to a terminator character. ValidateCommandAsync and FSMountAsync treat a
 * reply that starts with '!' as an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CalnoRen.Techniques;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        public async Task<string> GetSelfTestResultAsync()
        {
            string rawText = string.Empty;
            // Only firmware 1.2 or later is queried for size and free space; older firmware
            // returns an empty string.
            bool flag = FirmwareVersion >= 1.2;
            if (flag)
            {
                int attempt = (int)await GetDeviceSizeAsync();
                int count = (int)await GetDeviceFreeAsync();
                // This is the free fraction, capped at 1. With size 1000 and free 40 it is 0.04,
                // below 0.05, so "!continue" is returned; with free 60 it is 0.06 and nothing is
                // added.
                double elapsedSeconds = Math.Min((double)count / (double)attempt, 1.0);
                bool flag2 = attempt > 0 && elapsedSeconds < 0.05;
                if (flag2)
                {
                    rawText += "!continue";
                }
            }
            return rawText;
        }

        public async Task SendChannelAddressAsync(byte Channel, ushort Address, long Timeout)
        {
            // Channel and address are written as unpadded hex, so channel 1 and address 0x20 give
            // "{t}120".
            string command = "{t}" + Channel.ToString("X") + Address.ToString("X") + "\n";
            await WriteAsync(command);
            // A Timeout of -1 falls back to the connection's default timeout.
            string response = await ReadUntilAsync('\n', (Timeout != -1L) ? Timeout : _timeOutInMilliSeconds, throwsExceptionOnBuffer: true);
            bool flag = response != "{t}";
            if (flag)
            {
                throw new IOException("Unknown STM response: " + response);
            }
        }

        public async Task<int> ValidateCommandAsync(string Command)
        {
            try
            {
                await WriteAsync(Command);
                // Input up to and including the first 'e' is discarded before the reply line is
                // read.
                await ReadUntilAsync('e', (long)_timeOutInMilliSeconds, throwsExceptionOnBuffer: true);
                string reply = await ReadUntilAsync('\n', (long)_timeOutInMilliSeconds, throwsExceptionOnBuffer: true);
                bool flag = !string.IsNullOrEmpty(reply) && reply[0] == '!';
                if (flag)
                {
                    await Task.Delay(55);
                    throw InvalidMethodScriptException.MethodScriptValidationError(reply, Command);
                }
            }
            catch (Exception commError)
            {
                // Exceptions are passed to OnCommError instead of propagating, including the
                // validation error thrown above.
                OnCommError(commError);
            }
            return 0;
        }

        public async Task FSMountAsync()
        {
            FSMounted = false;
            await Device.WriteAsync("on({t}eslFSMount();{l}eslDelete($err);{h}eslEcho=${j}errno{i}{l}eslDelete($status);{h}eslEcho=${j}status{i}{t})\n");
            try
            {
                // The wait is never shorter than 300000 ms.
                string reply = await ReadResponseWithTimeoutAsync('f', '\n', (long)Math.Max(_timeOutInMilliSeconds, 300000), true, null, true);
                bool flag = reply.StartsWith("!");
                if (flag)
                {
                    await Task.Delay(55);
                    throw new StorageException(reply.ToLower().EndsWith("already used true!"));
                }
                FSMounted = true;
            }
            catch (TimeoutException timeoutError)
            {
                // A timeout leaves FSMounted false and is rethrown as a StorageException with
                // firstAttempt false.
                throw new StorageException(firstAttempt: false, timeoutError);
            }
        }

        public async Task<uint> FSGetCRCAsync(byte Channel)
        {
            ScriptCommand command = new ScriptCommand(_commandContext, Channel);
            string reply = await StartGetterMethodScriptAsync(command.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            // The first and last characters of the reply are removed before it is parsed as an
            // unsigned integer.
            reply = reply.Substring(1, reply.Length - 2);
            ParseUIntReply(new string[] { reply }, out uint crc);
            return crc;
        }
    }
}
