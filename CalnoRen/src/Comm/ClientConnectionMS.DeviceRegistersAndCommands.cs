/*
 * Adds request and reply helpers for MethodSCRIPT devices to the connection class, along with an
 * exception type and a table of register numbers. Each exchange writes a message and then reads a
 * reply, either through ReadLineAsync or by polling the shared buffer returned by GetBuffer(). The
 * send-and-wait helper and the register query both go through async calls in turn. The
 * send-and-wait helper also uses the shared _stopwatch, so two overlapping calls would both
 * restart it.
 */
using CalnoRen.Core;
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Client Connection class, used to communicate to instruments that use the MethodSCRIPT language.
    /// </summary>
    public partial class ClientConnectionMS : ClientConnection
    {
        /// <summary>
        /// Returns (reply, null) when a newline-ended reply arrives, or (null, echoed) when the
        /// second ReadLineAsync gives non-empty text. The timeout limits silence, not total time.
        /// </summary>
        private async Task<(string, string)> SendGetWaitForResponseAsync(string s, int timeout, int readTimeout)
        {
            await WriteMessageAsync(s);

            // The first read ends at 'e' and its text is thrown away.
            await ReadLineAsync('e', readTimeout, true, null);
            string scriptEchoed = await ReadLineAsync('\n', readTimeout, true, null);
            if (!string.IsNullOrEmpty(scriptEchoed))
                return (null, scriptEchoed);

            _stopwatch.Restart();
            int charsInBuffer = 0;
            bool buffBytesRead = false;
            string responseString = string.Empty;

            while (!buffBytesRead)
            {
                await GetBuffer().FillBufferAsync();

                // An ordinal search, so only a literal newline character ends the reply.
                int index = GetBuffer().ToString().IndexOf("\n", StringComparison.Ordinal);
                if (index != -1)
                {
                    // The popped reply includes its newline, and the next pop removes one more
                    // character after it.
                    responseString = await GetBuffer().PopAsync(index + 1, 0);
                    await GetBuffer().PopAsync(1, 0);
                    buffBytesRead = true;
                }
                else
                {
                    // The stopwatch restarts only when the buffer grows. For example, with timeout
                    // 500, a buffer stuck at 10 characters for more than 500 ms throws even though
                    // data arrived earlier.
                    if (GetBuffer().CharsInBuffer > charsInBuffer)
                    {
                        charsInBuffer = GetBuffer().CharsInBuffer;
                        _stopwatch.Restart();
                    }
                }

                if (!buffBytesRead && _stopwatch.ElapsedMilliseconds > timeout)
                {
                    _stopwatch.Stop();
                    throw new TimeoutException(Strings.ClientConnectionMS_TimeOut);
                }

                // Each poll of the buffer waits 20 ms before the next.
                await Task.Delay(20);
            }

            _stopwatch.Stop();

            return (responseString, null);
        }

        /// <summary>
        /// Carries whether storage was available when the failure happened, for callers that catch
        /// it.
        /// </summary>
        protected class StorageException : Exception
        {
            public StorageException(bool storageAvailable)
                : base(Strings.ClientConnectionMS_StorageException)
            {
                this.isStorageAvailable = storageAvailable;
            }

            public StorageException(bool storageAvailable, Exception innerException) : base(Strings.ClientConnectionMS_StorageException, innerException)
            {
                this.isStorageAvailable = storageAvailable;
            }

            public bool StorageAvailable
            {
                get { return this.isStorageAvailable; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]//Hides this variable in the debug watch window... since it is not informative in this context
            private readonly bool isStorageAvailable;
        }

        /// <summary>
        /// These values are sent as single-byte register ids. The numbering has gaps, at 3 and
        /// between 17 and 127.
        /// </summary>
        public enum MSDeviceReg
        {
            REG_NONE = 0,
            REG_CFG = 1,
            REG_PERMISSION = 2,
            REG_LICENCE = 4,
            REG_UUID = 5,
            REG_SERIAL = 6,
            REG_HW_REV = 7,
            REG_MSCR_AUTORUN = 8,
            REG_OPT_BITS = 9,
            REG_MAX_DATARATE = 10,
            REG_RESET = 11,
            REG_RUNTIME_CFG = 12,
            REG_MULTIDEVICE = 13,
            REG_DATE_TIME = 14,
            REG_GPIO_DEFAULT = 15,
            REG_SYSTEM_WARN = 16,
            REG_IO_ALLOWED_CFG = 17,
            REG_GIT_HASH = 127,
        }

        /// <summary>
        /// Returns (supported, regValue, opti). A NotSupportedException yields false, with any
        /// value already parsed kept and the rest left at zero.
        /// </summary>
        public async Task<(bool, uint, uint)> GetAvailableMSDeviceRegistersAsync()
        {
            uint regValue = 0;
            uint opti = 0;
            try
            {
                var newData = await GetRegAsync((byte)MSDeviceReg.REG_IO_ALLOWED_CFG);
                ParseRegVal(ref regValue, newData);
                ParseOpti(ref opti, newData);
            }
            catch (NotSupportedException)
            {
                return (false, regValue, opti);
            }
            return (true, regValue, opti);
        }

        public async Task SendCommandAsync(byte flags, ulong identifier, long WaitforCompleteTime = -1)
        {
            string Command = "?" + flags.ToString("") + identifier.ToString("") + "";
            await WriteMessageAsync(Command);

            // A WaitforCompleteTime of -1 selects the connection's default _timeOutInMilliSeconds.
            string RetStr = await ReadLineAsync('\n', WaitforCompleteTime != -1 ? WaitforCompleteTime : _timeOutInMilliSeconds, true, null);

            if (RetStr != "?")
                throw new IOException(Strings.ClientConnectionMS_InvalidResponse + RetStr);
        }
    }
}
