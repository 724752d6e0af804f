/*
 * Drives the instrument over a MethodScript text protocol. Each operation writes a command or a
 * script, reads back the echo up to a marker character, then reads the reply line; a reply that
 * starts with '!' is treated as a validation error. Setter scripts go through
 * StartSetterMethodScriptInternal and HandleMethodScriptErrors, while getter scripts also poll the
 * receive buffer until a result line arrives. Mux, stirrer and digital-line operations build
 * scripts from DeviceCapabilities and feed them through these two paths, and autorun and line-mode
 * queries use registers instead. Most operations come as a blocking and an async pair with the
 * same steps, and the fields _stopwatch, connectionIndex and muxSettings carry state between
 * calls.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection //client connection MethodScript
    {
        /// <summary>
        /// Returns the line the device sends after the echoed command. No await is used, so the
        /// blocking reads run on the calling thread and the returned task is already complete.
        /// </summary>
        public override async Task<string> GetCurrentMethodAsync()
        {
            WriteMessage(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.GetMethod) + StringTable.Get(-1375205776)); //send command to device
            ReadLine('e', _timeOutInMilliSeconds, true); //'e' = echo. If the client receives a newline directly, it means the firmware doesn't echo what we send, because the client should receive the entire command back! 
            string res = ReadLine('\n', _timeOutInMilliSeconds); //Receive newline
            // The first '\n' read finishes the echoed line. If it comes back empty, the reply is
            // on the next line and a second read fetches it; a non-empty first read is returned as
            // is.
            if (string.IsNullOrEmpty(res)) res = ReadLine('\n', _timeOutInMilliSeconds); //receive result + newline, this is the actual result we are looking for...
            return res;
        }

        /// <summary>
        /// Sends the test-script command and checks the reply after the echo for a leading '!'.
        /// name is used only to label the validation error.
        /// </summary>
        internal override int TestMethodScript(string name)
        {
            try
            {
                WriteMessage(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.TestScript) + ResourceStrings.GetString(-932516961)); //send command to device
                ReadLine('e', _timeOutInMilliSeconds, true); //'e' = echo.
                string res = ReadLine('\n', _timeOutInMilliSeconds); //Receive newline
                if (string.IsNullOrEmpty(res)) res = ReadLine('\n', _timeOutInMilliSeconds); //receive result + newline, this is the actual result we are looking for...
                // A null or empty reply counts as success. Only a reply whose first character is
                // '!' is treated as an error, and it is passed with name to
                // MethodScriptValidationError.
                bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
                if (iserror)
                {
                    Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                    // Thrown inside the try, so the catch below hands it to OnCommError instead of
                    // letting it leave the method directly.
                    throw InvalidMethodScriptException.MethodScriptValidationError(res, name);
                }
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            // Reached after success and after a handled error alike, so the value carries no
            // outcome; failures surface only through OnCommError.
            return 0; // return 0 for now...
        }

        /// <summary>
        /// Async counterpart of TestMethodScript, with the same test-script command, the same echo
        /// and '!' check, and the same constant 0 result.
        /// </summary>
        internal override async Task<int> SendCommandReadWordAsync(string name)
        {
            try
            {
                await WriteMessageAsync(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.TestScript) + ResourceStrings.GetString(-932516961)); //send command to device
                await ReadLineAsync('e', _timeOutInMilliSeconds, true); //'e' = echo.
                string res = await ReadLineAsync('\n', _timeOutInMilliSeconds); //Receive newline
                if (string.IsNullOrEmpty(res)) res = await ReadLineAsync('\n', _timeOutInMilliSeconds); //receive result + newline, this is the actual result we are looking for...
                bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
                if (iserror)
                {
                    Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                    throw InvalidMethodScriptException.MethodScriptValidationError(res, name);
                }
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return 0; // return 0 for now...
        }

        /// <summary>
        /// Sends the load-from-serial command, waits for the 'l' echo and turns the reply into a
        /// bool. It returns true when the reply does not start with '!', and false when an error or
        /// any other exception went to OnCommError and control came back.
        /// </summary>
        internal bool TryExecuteMethodScript(string name)
        {
            try
            {
                WriteMessage(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.LoadScriptFromSerial) + ResourceStrings.GetString(-932516961)); //send command to device
                ReadLine('l', _timeOutInMilliSeconds, true); //'l' = load from serial.
                string res = ReadLine('\n', _timeOutInMilliSeconds); // Receive newline
                if (string.IsNullOrEmpty(res)) res = ReadLine('\n', _timeOutInMilliSeconds); // Receive result + newline
                bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
                if (iserror)
                {
                    Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                    throw InvalidMethodScriptException.MethodScriptValidationError(res, name);
                }
                // Reached only when no '!' reply arrived, which includes an empty reply.
                return true;
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return false;
        }

        /// <summary>
        /// Async counterpart of TryExecuteMethodScript, with the same reply handling and bool
        /// result.
        /// </summary>
        internal async Task<bool> TryExecuteMethodScriptAsync(string name)
        {
            try
            {
                await WriteMessageAsync(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.LoadScriptFromSerial) + ResourceStrings.GetString(-932516961)); //send command to device
                await ReadLineAsync('l', _timeOutInMilliSeconds, true); //'l' = load from serial.
                string res = await ReadLineAsync('\n', _timeOutInMilliSeconds); // Receive newline
                if (string.IsNullOrEmpty(res)) res = await ReadLineAsync('\n', _timeOutInMilliSeconds); // Receive result + newline
                bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
                if (iserror)
                {
                    Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                    throw InvalidMethodScriptException.MethodScriptValidationError(res, name);
                }
                return true;
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return false;
        }

        /// <summary>
        /// Sends the run-script command without any script text and waits for the 'r' echo before
        /// reading the result line.
        /// </summary>
        internal bool TryRunStoredScript()
        {
            try
            {
                WriteMessage(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.RunScript) + ResourceStrings.GetString(-932516961)); //send command to device
                ReadLine('r', _timeOutInMilliSeconds, true); //'r' = run script
                string res = ReadLine('\n', _timeOutInMilliSeconds); // Receive newline
                if (string.IsNullOrEmpty(res)) res = ReadLine('\n', _timeOutInMilliSeconds); // Receive result + newline
                bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
                if (iserror)
                {
                    Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                    // No script text is at hand here, so an empty name goes into the validation
                    // error.
                    throw InvalidMethodScriptException.MethodScriptValidationError(res, string.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return false;
        }

        /// <summary>
        /// Async counterpart of TryRunStoredScript, with the same true/false rules.
        /// </summary>
        internal async Task<bool> TryRunStoredScriptAsync()
        {
            try
            {
                await WriteMessageAsync(DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.RunScript) + ResourceStrings.GetString(-932516961)); //send command to device
                await ReadLineAsync('r', _timeOutInMilliSeconds, true); //'r' = run script
                string res = await ReadLineAsync('\n', _timeOutInMilliSeconds); // Receive newline
                if (string.IsNullOrEmpty(res)) res = await ReadLineAsync('\n', _timeOutInMilliSeconds); // Receive result + newline
                bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
                if (iserror)
                {
                    Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                    throw InvalidMethodScriptException.MethodScriptValidationError(res, string.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes a script that is not expected to produce a result line. Any reply is scanned for
        /// an error section by HandleMethodScriptErrors. timeOut bounds only the second reply read.
        /// </summary>
        public void StartSetterMethodScript(string methodScript, int timeOut = 500)
        {
            var answer = StartSetterMethodScriptInternal(methodScript, timeOut);
            HandleMethodScriptErrors(methodScript, answer);
        }

        /// <summary>
        /// Async counterpart of StartSetterMethodScript; its error scan waits on Task.Delay instead
        /// of blocking the thread.
        /// </summary>
        public async Task StartSetterMethodScriptAsync(string methodScript, int timeOut = 500)
        {
            var answer = await StartSetterMethodScriptInternalAsync(methodScript, timeOut);
            await HandleMethodScriptErrorsAsync(methodScript, answer);
        }

        /// <summary>
        /// Extracts an error section from a reply and reports it. Null or empty replies, and
        /// replies without the error marker, are ignored. The section starts one character after
        /// the marker and runs up to the next separator after it, or to the end of the reply.
        /// </summary>
        protected void HandleMethodScriptErrors(string methodScript, string errors)
        {
            if (string.IsNullOrEmpty(errors))
                return;

            // Ordinal search, so the marker must match exactly, with no culture-specific
            // comparison.
            int errorIndex = errors.IndexOf(ResourceStrings.GetString(-932517367), StringComparison.Ordinal);
            if (errorIndex == -1)
                return;

            // The search starts at the marker itself, so a separator that appears earlier in the
            // reply is never picked.
            int nextCommandIndex = errors.IndexOf(ResourceStrings.GetString(-932516961), errorIndex, StringComparison.Ordinal);
            // Example: a marker at index 4 and a separator at index 10 give Substring(5, 5), the
            // five characters between them. With no separator and a 12-character reply, the call
            // becomes Substring(5, 7).
            nextCommandIndex = nextCommandIndex == -1 ? errors.Length : nextCommandIndex;
            Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception
            // The extracted section and the full script text go into the exception, which is
            // handed to OnCommError rather than thrown here.
            OnCommError(InvalidMethodScriptException.MethodScriptValidationError(errors.Substring(errorIndex + 1, nextCommandIndex - errorIndex - 1), methodScript));
        }

        /// <summary>
        /// Same extraction as HandleMethodScriptErrors, with an awaited delay before reporting.
        /// </summary>
        protected async Task HandleMethodScriptErrorsAsync(string methodScript, string errors)
        {
            if (string.IsNullOrEmpty(errors))
                return;

            int errorIndex = errors.IndexOf(ResourceStrings.GetString(-932517367), StringComparison.Ordinal);
            if (errorIndex == -1)
                return;

            int nextCommandIndex = errors.IndexOf(ResourceStrings.GetString(-932516961), errorIndex, StringComparison.Ordinal);
            nextCommandIndex = nextCommandIndex == -1 ? errors.Length : nextCommandIndex;
            await Task.Delay(TimeSpan.FromMilliseconds(55)); //hmzz let's wait a bit longer before throwing the exception
            OnCommError(InvalidMethodScriptException.MethodScriptValidationError(errors.Substring(errorIndex + 1, nextCommandIndex - errorIndex - 1), methodScript));
        }

        /// <summary>
        /// Performs the raw exchange for a setter script and returns the reply line. It returns
        /// null when an exception was passed to OnCommError. Detecting errors in the reply is left
        /// to the caller.
        /// </summary>
        protected string StartSetterMethodScriptInternal(string methodScript, int timeOut = 500)
        {
            string res = null;
            try
            {
                WriteMessage(methodScript); //send methodscript to instrument
                ReadLine('e', _timeOutInMilliSeconds, true); //'e' = echo. If the client receives a newline directly, it means the firmware doesn't echo what we send, because the client should receive the entire methodscript back! 
                res = ReadLine('\n', _timeOutInMilliSeconds); //Receive newline
                // Only this second read uses timeOut; the echo read and the first newline read use
                // _timeOutInMilliSeconds.
                if (string.IsNullOrEmpty(res)) res = ReadLine('\n', timeOut); // Receive result + newline
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return res;
        }

        /// <summary>
        /// Async counterpart of StartSetterMethodScriptInternal, with the same null result on
        /// failure.
        /// </summary>
        protected async Task<string> StartSetterMethodScriptInternalAsync(string methodScript, int timeOut = 500)
        {
            string res = null;
            try
            {
                await WriteMessageAsync(methodScript); //send methodscript to instrument
                await ReadLineAsync('e', _timeOutInMilliSeconds, true); //'e' = echo. If the client receives a newline directly, it means the firmware doesn't echo what we send, because the client should receive the entire methodscript back! 
                res = await ReadLineAsync('\n', _timeOutInMilliSeconds); //Receive newline
                if (string.IsNullOrEmpty(res))
                    res = await ReadLineAsync('\n', timeOut); // Receive result + newline
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return res;
        }

        /// <summary>
        /// Sends a script that answers with a result line and returns that line. resultTimeOut
        /// bounds the wait for the result, and responseTimeOut bounds the echo and first-line
        /// reads. With throwExceptionsDirectly set, failures are rethrown instead of going to
        /// OnCommError; otherwise a failure leaves the empty string as the result.
        /// </summary>
        public string StartGetterMethodScript(string methodScript, int resultTimeOut = 2500, bool throwExceptionsDirectly = false, int responseTimeOut = 500)
        {
            string res = string.Empty;
            try
            {
                var answer = ReadResponseLines(methodScript, resultTimeOut, responseTimeOut);
                // When a reply arrived right after the echo (Item2), that reply is scanned for
                // errors; otherwise the result line itself is scanned.
                HandleMethodScriptErrors(methodScript, string.IsNullOrEmpty(answer.Item2) ? answer.Item1 : answer.Item2);
                // In the early-reply case Item1 is null, so the method returns null rather than
                // the empty string.
                res = answer.Item1;
            }
            catch (Exception e)
            {
                if (throwExceptionsDirectly)
                    throw e;
                else
                    OnCommError(e);
            }
            return res;
        }

        /// <summary>
        /// Async counterpart of StartGetterMethodScript, with the same timeouts and return rules.
        /// </summary>
        public async Task<string> StartGetterMethodScriptAsync(string methodScript, int resultTimeOut = 2500, bool throwExceptionsDirectly = false, int responseTimeOut = 500)
        {
            string res = string.Empty;
            try
            {
                var answer = await ReadResponseLinesAsync(methodScript, resultTimeOut, responseTimeOut);
                await HandleMethodScriptErrorsAsync(methodScript, string.IsNullOrEmpty(answer.Item2) ? answer.Item1 : answer.Item2);
                res = answer.Item1;
            }
            catch (Exception e)
            {
                if (throwExceptionsDirectly)
                    throw e;
                else
                    OnCommError(e);
            }
            return res;
        }

        /// <summary>
        /// Returns (result line, null) when the device answers with a separate result line, or
        /// (null, early reply) when a non-empty line follows the echo directly. The polling loop
        /// throws its own TimeoutException instead of routing it to OnCommError.
        /// </summary>
        private (string, string) ReadResponseLines(string methodScript, int resultTimeOut, int responseTimeOut)
        {
            WriteMessage(methodScript); //send data to instrument
            ReadLine('e', responseTimeOut, true); //'e' = echo. If the client receives a newline directly, it means the firmware doesn't echo what we send, because the client should receive the entire methodscript back! 
            string ans = ReadLine('\n', responseTimeOut); // Receive newline

            // A non-empty line right after the echo is taken as the whole answer, so no result
            // line is awaited.
            if (!string.IsNullOrEmpty(ans))
                return (null, ans);

            // Polls the receive buffer directly instead of using ReadLine, so the timeout can be
            // extended while data keeps arriving.
            _stopwatch.Restart();
            // Reset timeout timer when chars are still getting in 
            int charsInBuffer = 0;
            // charsInBuffer holds the largest buffer size seen so far, and each growth restarts
            // the stopwatch. Example: with resultTimeOut 2500, a result that trickles in once a
            // second never times out. More than 2500 ms with no new characters and no end marker
            // throws.
            bool lineReceived = false;
            string lineResult = string.Empty;
            do
            {
                GetBuffer().FillBuffer();  // Fill buffer
                var line = GetBuffer().ToString();
                // The whole buffer is searched for the end marker on every pass, not only the
                // newly arrived data.
                int endPos = line.IndexOf(ResourceStrings.GetString(-932516290), StringComparison.Ordinal);
                if (endPos != -1)
                {
                    // Pop(endPos + 1) takes everything up to and including the character at endPos
                    // as the result, and the following Pop(1) drops one more character.
                    lineResult = GetBuffer().Pop(endPos + 1);
                    GetBuffer().Pop(1);  // Remove the \n too
                    lineReceived = true;
                }
                else if (GetBuffer().CharsInBuffer > charsInBuffer)
                {
                    charsInBuffer = GetBuffer().CharsInBuffer;
                    _stopwatch.Restart();
                }

                // Check for timeout
                if (!lineReceived && _stopwatch.ElapsedMilliseconds > resultTimeOut)
                {
                    // Stopped before throwing, so the shared _stopwatch field is not left running.
                    _stopwatch.Stop();
                    throw new TimeoutException(ResourceStrings.GetString(-932516297));
                }
                // The loop pauses 20 ms between polls, so the timeout is only checked at about
                // that interval.
                Thread.Sleep(20);
            }
            while (!lineReceived);
            _stopwatch.Stop();
            return (lineResult, null);
        }

        /// <summary>
        /// Async counterpart of ReadResponseLines. It uses the same _stopwatch field and buffer,
        /// and awaits Task.Delay between polls.
        /// </summary>
        private async Task<(string, string)> ReadResponseLinesAsync(string methodScript, int resultTimeOut, int responseTimeOut)
        {
            await WriteMessageAsync(methodScript); //send data to instrument
            await ReadLineAsync('e', responseTimeOut, true); //'e' = echo. If the client receives a newline directly, it means the firmware doesn't echo what we send, because the client should receive the entire methodscript back! 
            string ans = await ReadLineAsync('\n', responseTimeOut); // Receive newline

            if (!string.IsNullOrEmpty(ans))
                return (null, ans);

            _stopwatch.Restart();
            // Reset timeout timer when chars are still getting in 
            int charsInBuffer = 0;
            bool lineReceived = false;
            string lineResult = string.Empty;
            do
            {
                GetBuffer().FillBuffer();  // Fill buffer
                var line = GetBuffer().ToString();
                int endPos = line.IndexOf(ResourceStrings.GetString(-932516290), StringComparison.Ordinal);
                if (endPos != -1)
                {
                    lineResult = GetBuffer().Pop(endPos + 1);
                    GetBuffer().Pop(1);  // Remove the \n too
                    lineReceived = true;
                }
                else if (GetBuffer().CharsInBuffer > charsInBuffer)
                {
                    charsInBuffer = GetBuffer().CharsInBuffer;
                    _stopwatch.Restart();
                }

                // Check for timeout
                if (!lineReceived && _stopwatch.ElapsedMilliseconds > resultTimeOut)
                {
                    _stopwatch.Stop();
                    throw new TimeoutException(ResourceStrings.GetString(-932516297));
                }
                await Task.Delay(20);
            }
            while (!lineReceived);
            _stopwatch.Stop();
            return (lineResult, null);
        }

        /// <summary>
        /// Reads register 8 and reports autorun as on only when its last byte equals 1; any other
        /// value means off. An empty register array makes Last throw InvalidOperationException.
        /// </summary>
        public bool GetAutoRunState()
        {
            var regs = GetReg(8);
            return regs.Last() == 1;
        }

        /// <summary>
        /// Async counterpart of GetAutoRunState, with the same last-byte check.
        /// </summary>
        public async Task<bool> GetAutoRunAsync()
        {
            var regs = await GetRegAsync(8);
            return regs.Last() == 1;
        }

        /// <summary>
        /// Instructs the device whether to run automatically
        /// </summary>
        /// <param name="autoRun">Autorun or not</param>
        public virtual void SetAutoRun(bool autoRun)
        {
            // Register 8 is written as a single byte: 1 for autorun and 0 otherwise, matching the
            // byte GetAutoRunState reads back.
            SetReg(8, new byte[] { autoRun ? (byte)1 : (byte)0 });
        }

        public virtual async Task SetAutoRunAsync(bool autoRun)
        {
            await SetRegAsync(8, new byte[] { autoRun ? (byte)1 : (byte)0 });

        }

        /// <summary>
        /// Sends the load-to-NVM command. Unlike the load and run methods, exceptions from the
        /// exchange are not caught here and reach the caller. Only a '!' reply is routed to
        /// OnCommError, and the method then returns false.
        /// </summary>
        internal bool SaveScriptToNvm()
        {
            var command = DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.LoadScriptToNVM) + ResourceStrings.GetString(-932516961);
            WriteMessage(command);
            // Waits for the 'F' echo before reading the result.
            ReadLine('F', _timeOutInMilliSeconds, true);
            // The result read allows up to 20000 ms, far longer than the other exchanges, and
            // passes true as the third argument as the echo reads do.
            string res = ReadLine('\n', 20000, true);
            bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
            if (iserror)
            {
                Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                // The command text, not a script name, is given as the script in the error.
                OnCommError(InvalidMethodScriptException.MethodScriptValidationError(res, command));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Async counterpart of SaveScriptToNvm; exceptions from the exchange likewise reach the
        /// caller.
        /// </summary>
        internal async Task<bool> SaveScriptToNvmAsync()
        {
            var command = DeviceCapabilities.MSScriptCommand(MethodScriptDeviceCapabilities.MSCommands.LoadScriptToNVM) + ResourceStrings.GetString(-932516961);
            await WriteMessageAsync(command);
            await ReadLineAsync('F', _timeOutInMilliSeconds, true);
            string res = await ReadLineAsync('\n', 20000, true);
            bool iserror = string.IsNullOrEmpty(res) ? false : res[0] == '!';
            if (iserror)
            {
                Thread.Sleep(55); //hmzz let's wait a bit longer before throwing the exception.
                OnCommError(InvalidMethodScriptException.MethodScriptValidationError(res, command));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the wrapped channel index in connectionIndex before the script is sent, so later
        /// calls such as EnableStirrer can select it again.
        /// </summary>
        public override void SetMuxChannel(int val)
        {
            // Example: with 8 channels, 10 selects channel 2 and 8 selects 0. The C# remainder
            // keeps the sign, so -1 stays -1, and a channel count of 0 throws
            // DivideByZeroException.
            int muxChannel = val % Capabilities.NumMuxChannels;
            connectionIndex = muxChannel;
            MethodScript template = new MuxChannelCommand(DeviceCapabilities, muxChannel);
            StartSetterMethodScript(template.ToString(), _timeOutInMilliSeconds);
        }

        /// <summary>
        /// Async counterpart. The wrap and the connectionIndex update happen synchronously, before
        /// the script task is returned.
        /// </summary>
        public override Task SetMuxChannelAsync(int val)
        {
            int muxChannel = val % Capabilities.NumMuxChannels;
            connectionIndex = muxChannel;
            MethodScript template = new MuxChannelCommand(DeviceCapabilities, muxChannel);
            return StartSetterMethodScriptAsync(template.ToString(), _timeOutInMilliSeconds);
        }

        /// <summary>
        /// Uses every line the device reports as a supported output as the config mask, and records
        /// bitmask itself as the new stored value.
        /// </summary>
        public override void SetDigitalOutput(int bitmask)
        {
            SetDigitalOutput(bitmask, (int)DeviceCapabilities.SupportedDigitalOutputLineMask, bitmask);
        }

        /// <summary>
        /// configGPIO is passed to the script together with bitmask. When newCombinedBitmask is
        /// given, it replaces the stored int before the script is sent; when it is null, the
        /// current stored value is written back unchanged.
        /// </summary>
        public void SetDigitalOutput(int bitmask, int configGPIO, int? newCombinedBitmask = null)
        {
            SetStoredInt(newCombinedBitmask ?? GetStoredInt());
            MethodScript template = new SetterCommand(DeviceCapabilities, bitmask, configGPIO);
            StartSetterMethodScript(template.ToString(), _timeOutInMilliSeconds);
        }

        /// <summary>
        /// Async counterpart of the one-argument SetDigitalOutput.
        /// </summary>
        public override Task SetDigitalOutputAsync(int bitmask)
        {
            return SetDigitalOutputAsync(bitmask, (int)DeviceCapabilities.SupportedDigitalOutputLineMask, bitmask);
        }

        /// <summary>
        /// Async counterpart; the stored int is updated before the first await.
        /// </summary>
        public async Task SetDigitalOutputAsync(int bitmask, int configGPIO, int? newCombinedBitmask = null)
        {
            SetStoredInt(newCombinedBitmask ?? GetStoredInt());
            MethodScript template = new SetterCommand(DeviceCapabilities, bitmask, configGPIO);
            await StartSetterMethodScriptAsync(template.ToString(), _timeOutInMilliSeconds);
        }

        /// <summary>
        /// Sends a configuration script for the current mux model, and saves sett in muxSettings
        /// only after the error scan returns.
        /// </summary>
        public override void SetMuxSettings(MuxType type, Method.MuxSettings sett)
        {
            var ans = SetMuxSettingsInternal(Capabilities.MuxModel, sett);
            HandleMethodScriptErrors(ans.Item1, ans.Item2); //throws error
            // EnableStirrer and ReadMuxInfoInternal reuse these saved settings later.
            muxSettings = sett;
        }
        public override async Task SetMuxSettingsAsync(MuxType type, Method.MuxSettings sett)
        {
            var ans = await SetMuxSettingsInternalAsync(Capabilities.MuxModel, sett);
            await HandleMethodScriptErrorsAsync(ans.Item1, ans.Item2); //throws error
            muxSettings = sett;
        }

        /// <summary>
        /// Returns (script text, reply) so callers can pass both straight to
        /// HandleMethodScriptErrors. The reply is null if the exchange failed.
        /// </summary>
        protected (string, string) SetMuxSettingsInternal(MuxModel muxModel, Method.MuxSettings sett)
        {

            MethodScript template = new MuxConfigScript(DeviceCapabilities, muxModel, sett.GetMuxProtocolSettingsBitsMS());
            var ans = (template.ToString(), StartSetterMethodScriptInternal(template.ToString(), _timeOutInMilliSeconds));
            return ans;
        }

        /// <summary>
        /// Async counterpart of SetMuxSettingsInternal, with the same tuple order.
        /// </summary>
        protected async Task<(string, string)> SetMuxSettingsInternalAsync(MuxModel muxModel, Method.MuxSettings sett)
        {
            MethodScript template = new MuxConfigScript(DeviceCapabilities, muxModel, sett.GetMuxProtocolSettingsBitsMS());
            string ans = await StartSetterMethodScriptInternalAsync(template.ToString(), _timeOutInMilliSeconds);
            return (template.ToString(), ans);
        }

        public override void ReadMuxInfo()
        {
            ReadMuxInfoInternal();
        }
        public override Task ReadMuxInfoAsync()
        {
            return ReadMuxInfoInternalAsync();
        }

        /// <summary>
        /// Probes the attached mux by sending a configuration with the saved settings, or with
        /// default ones built with false. It then sets MuxType and NumMuxChannels in Capabilities.
        /// </summary>
        protected void ReadMuxInfoInternal()
        {
            var ans = SetMuxSettingsInternal(Capabilities.MuxModel, muxSettings ?? new Method.MuxSettings(false));
            // When the MUX is in protocol mode, we should get back the model string. Otherwise, we should get an error.
            if (ans.Item2.Contains(ResourceStrings.GetString(-932515938)))
            {
                // A reply containing this marker string ends detection with
                // Mux8R2NotFoundException, thrown directly rather than through OnCommError.
                Thread.Sleep(55);
                throw new Mux8R2NotFoundException();
            }
            // Both branches run the same error scan and differ only in the mux type they choose:
            // MUX8R2 means protocol mode, and every other model means aux-address mode.
            if (Capabilities.MuxModel == MuxModel.MUX8R2)
            {
                HandleMethodScriptErrors(ans.Item1, ans.Item2);
                Capabilities.MuxType = MuxType.Protocol;
            }
            else
            {
                HandleMethodScriptErrors(ans.Item1, ans.Item2);
                Capabilities.MuxType = MuxType.AuxAddress;
            }
            // In protocol mode the channel count comes from the device. A getter script runs with
            // five times the normal result timeout and twice the response timeout, and its reply,
            // minus its first and last characters, is parsed as a packed integer into
            // NumMuxChannels.
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                Capabilities.MuxModel = MuxModel.MUX8R2;
                MethodScript template = new MuxScriptBuilder(DeviceCapabilities);
                var firmwarestring = StartGetterMethodScript(template.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
                // A null or empty reply leaves NumMuxChannels as it was.
                if (!string.IsNullOrEmpty(firmwarestring))
                    TryParsePackedInt(new string[] { firmwarestring.Substring(1, firmwarestring.Length - 2) }, MethodScriptDeviceCapabilities.PckIDs.UNKNOWN, out Capabilities.NumMuxChannels);
            }
            else
            {
                // Sets a fixed channel count per model; a model not listed here keeps its current
                // NumMuxChannels.
                switch (Capabilities.MuxModel)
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
                }
            }
        }
        /// <summary>
        /// Async counterpart of ReadMuxInfoInternal, with the same detection order and
        /// channel-count rules.
        /// </summary>
        protected async Task ReadMuxInfoInternalAsync()
        {
            var ans = await SetMuxSettingsInternalAsync(Capabilities.MuxModel, muxSettings ?? new Method.MuxSettings(false));
            // When the MUX is in protocol mode, we should get back the model string. Otherwise, we should get an error.
            if (ans.Item2.Contains(ResourceStrings.GetString(-932515938)))
            {
                Thread.Sleep(55);
                throw new Mux8R2NotFoundException();
            }
            if (Capabilities.MuxModel == MuxModel.MUX8R2)
            {
                await HandleMethodScriptErrorsAsync(ans.Item1, ans.Item2);
                Capabilities.MuxType = MuxType.Protocol;
            }
            else
            {
                await HandleMethodScriptErrorsAsync(ans.Item1, ans.Item2);
                Capabilities.MuxType = MuxType.AuxAddress;
            }
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                Capabilities.MuxModel = MuxModel.MUX8R2;
                MethodScript template = new MuxScriptBuilder(DeviceCapabilities);
                // This step calls the blocking StartGetterMethodScript, so the channel-count query
                // runs synchronously on the calling thread.
                var firmwarestring = StartGetterMethodScript(template.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
                if (!string.IsNullOrEmpty(firmwarestring))
                    TryParsePackedInt(new string[] { firmwarestring.Substring(1, firmwarestring.Length - 2) }, MethodScriptDeviceCapabilities.PckIDs.UNKNOWN, out Capabilities.NumMuxChannels);
            }
            else
            {
                switch (Capabilities.MuxModel)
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
                }
            }
        }

        /// <summary>
        /// Switches the stirrer on or off, and records the new state in Stirrer once the device
        /// calls have returned.
        /// </summary>
        public override void EnableStirrer(bool val)
        {
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                // Protocol-mode muxes carry the switch in their settings, so muxSettings must
                // already be set, for example by SetMuxSettings or ReadMuxInfo.
                muxSettings.SwitchBoxOn = val;
                SetMuxSettings(Capabilities.MuxType, muxSettings);
                // After the settings are resent, the channel saved in connectionIndex is selected
                // again.
                SetMuxChannel(connectionIndex);
            }
            else
            {
                // Other mux types use digital outputs: 1 to enable and 2 to disable, with 0x03 as
                // the config mask. No combined bitmask is passed, so the stored int keeps its
                // value.
                SetDigitalOutput(val ? 1 : 2, 0x03);
            }
            Stirrer = val;
        }

        /// <summary>
        /// Async counterpart of EnableStirrer, with the same order of steps.
        /// </summary>
        public async override Task EnableStirrerAsync(bool val)
        {
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                muxSettings.SwitchBoxOn = val;
                await SetMuxSettingsAsync(Capabilities.MuxType, muxSettings);
                await SetMuxChannelAsync(connectionIndex);
            }
            else
            {
                await SetDigitalOutputAsync(val ? 1 : 2, 0x03);
            }
            Stirrer = val;
        }

        /// <summary>
        /// Runs a read script for the lines in bitmask and parses the reply, minus its first and
        /// last characters, as a pin mask. The value TryReadPinMask writes to bit is returned as
        /// is.
        /// </summary>
        public override uint ReadDigitalLine(byte bitmask)
        {
            MethodScript template = new ScriptCommand(DeviceCapabilities, bitmask);
            var firmwarestring = StartGetterMethodScript(template.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            uint bit;
            TryReadPinMask(new string[] { firmwarestring.Substring(1, firmwarestring.Length - 2) }, out bit);
            return bit;
        }

        public async override Task<uint> ReadDigitalLineAsync(byte bitmask)
        {
            MethodScript template = new ScriptCommand(DeviceCapabilities, bitmask);
            var firmwarestring = await StartGetterMethodScriptAsync(template.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            uint bit;
            TryReadPinMask(new string[] { firmwarestring.Substring(1, firmwarestring.Length - 2) }, out bit);
            return bit;
        }

        public override bool ReadDigitalLineD0()
        {
            return (ReadDigitalLine(1) & 1) == 1;
        }

        public async override Task<bool> ReadDigitalLineD0Async()
        {
            return (await ReadDigitalLineAsync(1) & 1) == 1;
        }

        /// <summary>
        /// Reads with mask 2 and returns true only when bit 1 is set.
        /// </summary>
        public override bool ReadDigitalLineD1()
        {
            uint val = ReadDigitalLine(2) & 2;
            return (val) == 2;
        }

        /// <summary>
        /// Reads register 17 and derives the input and output masks from its bytes. It returns
        /// false, with both masks 0, only for NotSupportedException; other exceptions reach the
        /// caller.
        /// </summary>
        public bool TryGetSupportedDigitalLineModes(out uint inputMask, out uint outputMask)
        {
            inputMask = 0;
            outputMask = 0;
            try
            {
                var returnFromPGM = GetReg(17);

                byte[] lineModes = returnFromPGM;

                ParseDigitalInputMask(ref inputMask, lineModes);
                ExtractBits(ref outputMask, lineModes);
            }
            catch (NotSupportedException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tuple form of TryGetSupportedDigitalLineModes, since async methods cannot have out
        /// parameters. It returns (success, input mask, output mask), with both masks 0 on failure.
        /// </summary>
        public async Task<(bool, uint, uint)> TryGetSupportedDigitalLineModesAsync()
        {
            uint inputMask = 0, outputMask = 0;
            try
            {
                byte[] lineModes = await GetRegAsync(17);

                ParseDigitalInputMask(ref inputMask, lineModes);
                ExtractBits(ref outputMask, lineModes);

            }
            catch (NotSupportedException)
            {
                return (false, default, default);
            }
            return (true, inputMask, outputMask);
        }

        /// <summary>
        /// Builds a 16-bit input mask from the first eight bytes, two lines per byte, going from
        /// bytes[7] down to bytes[0]. bytes must hold at least 8 entries or the indexing throws.
        /// </summary>
        private static void ParseDigitalInputMask(ref uint uintBitsArray, byte[] bytes)
        {
            for (var i = 0; i < 16; i++)
            {
                var line = bytes[(15 - i) / 2];

                // when the offset is a odd number we take the first 4 bits, when evan we take the second 4 bits
                if ((i + 1) % 2 != 0)
                {
                    var isBitSet = (line & 0x01) == 0x01;
                    if (isBitSet)
                        uintBitsArray |= (uint)1 << i;
                }
                else
                {
                    var isBitSet = (line & 0x10) == 0x10;
                    if (isBitSet)
                        uintBitsArray |= (uint)1 << i;
                }

            }
        }
    }
}
