/*
 * Manages files and state on a connected instrument by sending text commands and waiting for
 * replies. Replies starting with one shared table entry are treated as device errors: the code
 * pauses briefly and then throws or reports them. Stored files are split into a method part and a
 * measurement part, turned into a Method and an OfflineBuffer, and replayed through the normal
 * measurement pipeline until an end event or a run of passes where no data is consumed. Most
 * blocking operations have a Task.Run wrapper, and the nested state machines drive single-await
 * async sequences through AsyncTaskMethodBuilder.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using CalnoRen.DataFiles;
using System.Linq;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        public override void WriteDeviceFile(string path, string file, bool appendInternalStorageMeasurementMethodDelimiter = true)
        {
            // Devices whose capabilities lack command 'f' get no write at all, and the method
            // returns without signalling anything.
            if (!(Capabilities.SupportedCommands.Contains('f')))
                return;
            WriteMessage(StringTable.Get(-932516179) + path + StringTable.Get(-932516961));
            // The timeout is at least 60 s; with a configured 5000 ms the wait is 60000 ms. The
            // path must be acknowledged before the body is sent.
            string resp = ReadResponseWithTimeout('f', '\n', Math.Max(_timeOutInMilliSeconds, 60000), true, null, true);
            if (resp.StartsWith(StringTable.Get(-932517367)))
            {
                // A short pause is taken before throwing on an error reply.
                System.Threading.Thread.Sleep(50);
                throw new Exception(StringTable.Get(-932517211) + resp + StringTable.Get(-932516513) + path);
            }
            WriteMessage(file);
            if (appendInternalStorageMeasurementMethodDelimiter)
            {
                // The delimiter is optional and is only written when the caller asks for it. The
                // terminator written next is always sent and ends the upload.
                WriteMessage(StringTable.Get(-932516482));
            }
            WriteMessage(StringTable.Get(-932516490));
            // The device may need much longer to store the body, so this read waits at least 300 s
            // and checks the reply for the same error prefix again.
            resp = ReadLine('\n', Math.Max(_timeOutInMilliSeconds, 300000), true, null);
            if (resp.StartsWith(StringTable.Get(-932517367)))
            {
                System.Threading.Thread.Sleep(50);
                throw new Exception(StringTable.Get(-932517211) + resp + StringTable.Get(-932516513) + path);
            }
        }

        public override Task WriteDeviceFileAsync(string path, string file, bool appendInternalStorageMeasurementMethodDelimiter = true)
        {
            // Runs the blocking write on the thread pool; any exception it throws surfaces through
            // the returned task.
            return Task.Run(() => WriteDeviceFile(path, file, appendInternalStorageMeasurementMethodDelimiter));
        }

        public override Measurement LoadDeviceFile(DeviceFile file)
        {
            Measurement measurement = LoadDeviceFileInternal(file);
            return measurement;
        }

        /// <summary>
        /// Content starting with the method marker is split into the text before the first '*' and
        /// the measurement text that follows. Content starting with the measurement marker is
        /// measurement only, with an empty method part. Anything else is rejected, as is an empty
        /// measurement part.
        /// </summary>
        protected override ValueTuple<string, string> SplitDeviceFileContents(DeviceFile file)
        {
            string fileContentsMethod = string.Empty;
            string fileContentsMeasurement = string.Empty;
            if (file.Content.StartsWith(StringTable.Get(-932516848)))
            {
                int measHeaderDelimiterPos = file.Content.IndexOf('*');
                fileContentsMethod = file.Content.Substring(0, measHeaderDelimiterPos);
                // The measurement marker is searched from the '*' position onward, so a matching
                // sequence inside the method text is not picked up.
                int pos = file.Content.IndexOf(StringTable.Get(-932516856), measHeaderDelimiterPos, StringComparison.Ordinal);
                fileContentsMeasurement = file.Content.Substring(pos);
            }
            else if (file.Content.StartsWith(StringTable.Get(-932516856)))
            {
                fileContentsMeasurement = file.Content;
            }
            else
            {
                throw new ArgumentException(StringTable.Get(-932516864));
            }
            if (string.IsNullOrEmpty(fileContentsMeasurement))
            {
                throw new ArgumentException(StringTable.Get(-932516645));
            }
            return new ValueTuple<string, string>(fileContentsMethod, fileContentsMeasurement);
        }

        /// <summary>
        /// Works together with SplitDeviceFileContents: a method part starting with the same marker
        /// is parsed as a method file, and an empty method part becomes a MethodScriptSandbox. Any
        /// other text is rejected.
        /// </summary>
        protected override Method GetMethodFromStorage(in string fileContentsMethod)
        {
            Method method;
            if (fileContentsMethod.StartsWith(StringTable.Get(-932516848)))
            {
                // The string is re-encoded as UTF-8 bytes so MethodFile2 can read it through a
                // StreamReader like a real file.
                using (MemoryStream mstream = new MemoryStream(Encoding.UTF8.GetBytes(fileContentsMethod)))
                {
                    using (StreamReader reader = new StreamReader(mstream))
                    {
                        method = MethodFile2.FromStream(reader);
                    }
                }
            }
            else if (string.IsNullOrEmpty(fileContentsMethod))
            {
                method = new MethodScriptSandbox();
            }
            else
            {
                throw new ArgumentException(StringTable.Get(-932516620));
            }
            Method result = method;
            return result;
        }

        protected override OfflineBuffer CreateBufferFromFileContents(Method method, ref string fileContents, out float version)
        {
            // The version stays 3 unless the contents carry a header line.
            version = 3;
            if (fileContents.StartsWith(StringTable.Get(-932516856)))
            {
                // Splitting into at most two parts keeps any further newlines in the data. The
                // first line is parsed as the version and the rest replaces the caller's string
                // through ref.
                string[] components = fileContents.Split(new char[] { '\n' }, 2);
                // When the parse fails, TryParse sets version to 0 and does not keep 3.
                float.TryParse(components[0], out version);
                fileContents = components[1];
            }
            // A MethodScriptSandbox passes even when the device reports no storage support, which
            // matches the empty method part produced for measurement-only files.
            if (!method.SupportsDeviceStorage(Capabilities) && !(method is MethodScriptSandbox))
            {
                throw new System.IO.InvalidDataException(StringTable.Get(-932516718) + method);
            }
            OfflineBuffer buffer = new OfflineBuffer(fileContents);
            return buffer;
        }

        /// <summary>
        /// Replays stored data by calling ProcessData repeatedly on a measurement created over the
        /// buffer. The loop ends either when EndMeasurement clears isMeasuring or when the buffer
        /// size stays unchanged for several passes in a row.
        /// </summary>
        protected override Measurement GetMeasurementFromStorage(Method method, OfflineBuffer buffer, DateTime timeStamp)
        {
            CommMeasurementMS meas = method.ReceiveMeasurementMS(this, -1, MeasType.Overlay, buffer) as CommMeasurementMS;
            if (meas is ImpedimetricMeasBaseMS)
            {
                meas.AddEISdataForGraphView();
            }
            // Subscribing lets Meas_EndMeasurement stop the loop. The matching removal after the
            // loop works because delegates with the same target and method compare equal.
            meas.EndMeasurement += new System.EventHandler(Meas_EndMeasurement);
            if (method.IsVersusOCP)
            {
                meas.SetSecondaryMeasurement(new MeasureVersusOCPMS(meas, method, this, -1, MeasType.Overlay, null, true));
            }
            isMeasuring = true;
            int idleCount = 0;
            while (isMeasuring)
            {
                // With alternating multiplexing, a buffer starting with 't' is popped up to one
                // past the first '*' before ProcessData runs.
                if (meas.Method.MuxMethod == MuxMethod.Alternatingly && buffer.Peek() == 't')
                {
                    buffer.Pop(buffer.IndexOf('*', 0) + 1, 0);
                }
                int deltaBuffer = buffer.CharsInBuffer;
                meas.ProcessData();
                if (deltaBuffer == buffer.CharsInBuffer)
                {
                    // The check is a post-increment, so idle passes move idleCount 0→1 through 6→7
                    // and the loop breaks on the seventh pass in a row that consumes nothing. Any
                    // pass that consumes data resets the count.
                    if (idleCount++ > 5)
                        break;
                }
                else
                {
                    idleCount = 0;
                }
            }
            meas.EndMeasurement -= new System.EventHandler(Meas_EndMeasurement);
            // The stored timestamp replaces whatever the replayed measurement set.
            meas.TimeStamp = timeStamp;
            Measurement measurement = meas;
            return measurement;
        }

        /// <summary>
        /// Only clears isMeasuring, which ends the replay loop in GetMeasurementFromStorage on its
        /// next check.
        /// </summary>
        protected void Meas_EndMeasurement(object sender, EventArgs e)
        {
            isMeasuring = false;
        }

        public override void FormatDeviceFS(uint timeout_ms = 5000)
        {
            // Same silent return as WriteDeviceFile when command 'f' is not supported.
            if (!(Capabilities.SupportedCommands.Contains('f')))
                return;
            WriteMessage(StringTable.Get(-932517518));
            // Formatting can take long, so the wait is at least 300 s.
            string resp = ReadResponseWithTimeout('f', '\n', Math.Max(_timeOutInMilliSeconds, 300000), true, null, true);
            if (resp.StartsWith(StringTable.Get(-932517367)))
            {
                System.Threading.Thread.Sleep(55);
                throw new Exception(StringTable.Get(-932517533) + resp);
            }
        }

        public override Task FormatDeviceFSAsync(uint timeout_ms = 5000)
        {
            return Task.Run(() => FormatDeviceFS(timeout_ms));
        }

        public bool FSMounted
        {
            get
            {
                return isFsMounted;
            }
            protected set
            {
                isFsMounted = value;
            }
        }

        public void MountFS()
        {
            // Cleared first so any failure below leaves the flag false. It is set to true only
            // after a reply without the error prefix.
            FSMounted = false;
            Device.Write(StringTable.Get(-932516048));
            try
            {
                string resp = ReadResponseWithTimeout('f', '\n', Math.Max(_timeOutInMilliSeconds, 300000), true, null, true);
                bool noSdInfoMessage = resp.StartsWith(StringTable.Get(-932517367));
                if (noSdInfoMessage)
                {
                    System.Threading.Thread.Sleep(55);
                    // The StorageException flag comes from whether the lower-cased reply ends with
                    // a specific table entry.
                    throw new StorageException(resp.ToLower().EndsWith(StringTable.Get(-932516064)));
                }
                FSMounted = true;
            }
            catch (TimeoutException to)
            {
                // A timeout becomes a StorageException with the flag false, and the timeout is
                // kept as the inner exception.
                throw new ClientConnectionMS.StorageException(false, to);
            }
        }

        public Task MountFSAsync()
        {
            return Task.Run(() => MountFS());
        }

        public void UnMountFS()
        {
            // Unlike WriteDeviceFile and FormatDeviceFS, mount and unmount write straight to
            // Device and do not check command 'f' support first.
            Device.Write(StringTable.Get(-932516104));
            try
            {
                string resp = ReadResponseWithTimeout('f', '\n', Math.Max(_timeOutInMilliSeconds, 60000), true, null, true);
                bool noSdInfoMessage = resp.StartsWith(StringTable.Get(-932517367));
                if (noSdInfoMessage)
                {
                    System.Threading.Thread.Sleep(55);
                    throw new Exception(StringTable.Get(-932516114) + resp);
                }
                // On an error reply or a timeout, FSMounted keeps its previous value because the
                // exception skips this line.
                FSMounted = false;
            }
            catch (TimeoutException to)
            {
                throw new Exception(StringTable.Get(-932516212), to);
            }
        }

        public Task UnMountFSAsync()
        {
            return Task.Run(() => UnMountFS());
        }

        public override void SetDateTime(ushort year, byte month, byte day, byte hour, byte min, byte sec)
        {
            // One device type is skipped without error and gets no clock update.
            if (Capabilities.DeviceType != enumDeviceType.EmStatPico)
            {
                HexByteReader reader = new HexByteReader();
                reader.HexString = string.Format(StringTable.Get(-932515933), year, month, day, hour, min, sec);
                // ReadByte is called with each even character offset, so a hex string of 2n
                // characters yields n bytes for the register write.
                byte[] data = Enumerable.Range(0, reader.HexString.Length).Where(a => ((a % 2) == 0)).Select(new Func<int, byte>(reader.ReadByte)).ToArray();
                SetReg(14, data, -1);
            }
        }

        public override Task SetDateTimeAsync(ushort year, byte month, byte day, byte hour, byte min, byte sec)
        {
            return Task.Run(() => SetDateTime(year, month, day, hour, min, sec));
        }

        public void SetTimeZoneOffset(short offsetInMinutes)
        {
            // Only serial types 13 and 14 get the offset, and other types return without writing.
            if (_deviceSerial.Type == 13 || _deviceSerial.Type == 14)
            {
                if (BitConverter.IsLittleEndian)
                {
                    // Reversing on little-endian hosts makes GetBytes produce big-endian order: 60
                    // minutes (0x003C) becomes {0x00, 0x3C}, and -60 (0xFFC4) becomes {0xFF,
                    // 0xC4}.
                    offsetInMinutes = System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(offsetInMinutes);
                }
                byte[] data = BitConverter.GetBytes(offsetInMinutes);
                SetReg(141, data, -1);
            }
        }

        public Task SetTimeZoneOffsetAsync(short offsetInMinutes)
        {
            return Task.Run(() => SetTimeZoneOffset(offsetInMinutes));
        }

        protected override void SetDefaultInstrumentState()
        {
            // Ranges and mode are sent before the potential is set to 0. LastCurrentSet is zeroed
            // so the cached value matches the instrument.
            SendModeCellStateRanges(EnumMode.Potentiostatic, false, CurrentRange.FromMicroamps(1), new PotentialRange(PotentialRanges.pr1V));
            SetPotential(0);
            LastCurrentSet = 0;
            // Bipotentiostat outputs are reset only when the capabilities report one.
            if (Capabilities.BiPotPresent)
            {
                SetBiPotOff();
                SetBipotCR(new CurrentRange(CurrentRanges.cr1uA));
                SetBiPotPotential(0);
                SetPSBiPotMode(Method.EnumCalnoRenBipotMode.constant);
            }
            // When the serial is null or its type is 17 or 18, the digital output is left
            // untouched.
            if (_deviceSerial != null && (_deviceSerial.Type != 18 && !(_deviceSerial.Type == 17)))
            {
                SetDigitalOutput(0);
            }
            if (Capabilities.SupportsAuxiliaryControl)
            {
                SetExternalOutput(0);
            }
        }

        protected override Task SetDefaultInstrumentStateAsync()
        {
            return Task.Run(() => SetDefaultInstrumentState());
        }

        private void RunCellScript()
        {
            // The script is built before the cell check, so it is also built when the method then
            // returns early.
            MethodScript getState = BuildMethodScript();
            if (!(IsCellOn))
            {
                return;
            }
            try
            {
                // Clearing the buffer keeps stale bytes from being mixed into the getter script's
                // response.
                Device.ClearBuffer();
                // The script timeout is five times the configured timeout and the read timeout is
                // twice it. The response is parsed as an offline buffer.
                string response = StartGetterMethodScript(getState.ToString(), _timeOutInMilliSeconds * 5, true, _timeOutInMilliSeconds * 2);
                TryProcessMessage(new OfflineBuffer(response));
                lastDeviceTime = DateTime.Now;
            }
            catch (Exception x)
            {
                // Failures are reported through OnCommError rather than thrown to the caller.
                OnCommError(new Exception(StringTable.Get(-932515958), x));
            }
        }

        [DebuggerHidden]
        private Task ForwardDeviceStateAsync(CommManager.DeviceState state)
        {
            // Calls the base SetStateAsync directly, bypassing any override in this class.
            return base.SetStateAsync(state);
        }

        /// <summary>
        /// Async state machine that waits for one reply to 'P' with a 10 s timeout and returns its
        /// text. State -1 or any value other than 0 means first entry, 0 means resumed after the
        /// await, and -2 means finished.
        /// </summary>
        private sealed class PollResponseState : IAsyncStateMachine
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State10;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsyncTaskMethodBuilder<string> Builder;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Buffer ResponseBuffer;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ClientConnectionMS Owner;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string Result;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskAwaiter<string> Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State10;
                string result;
                try
                {
                    TaskAwaiter<string> awaiter;
                    if (state != 0)
                    {
                        // If the read completes synchronously, execution falls through to
                        // GetResult without suspending.
                        awaiter = Owner.ReadResponseWithTimeoutAsync('P', '\n', 10000L, true, ResponseBuffer, true).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            State10 = state = 0;
                            Awaiter = awaiter;
                            PollResponseState stateMachine = this;
                            // The awaiter is stored and the state set to 0 before scheduling, so
                            // the builder's callback re-enters MoveNext on the resume branch.
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter<string>, PollResponseState>(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter<string>);
                        State10 = state = -1;
                    }
                    Result = awaiter.GetResult();
                    result = Result;
                }
                catch (Exception exception)
                {
                    State10 = -2;
                    // Exceptions from the read reach the awaiting caller through the builder's
                    // task, and the machine is marked finished.
                    Builder.SetException(exception);
                    return;
                }
                State10 = -2;
                Builder.SetResult(result);
            }

            /// <summary>
            /// Left empty because the machine is a class, so the builder already refers to this
            /// same instance.
            /// </summary>
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Async state machine that runs an analog-input script for DeviceIndex and returns the
        /// value read as a float, using the same 0/-1/-2 state scheme as PollResponseState.
        /// </summary>
        private sealed class ReadAnalogInputState : IAsyncStateMachine
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State11;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsyncTaskMethodBuilder<float> Builder;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int DeviceIndex;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ClientConnectionMS Owner;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private AnalogInputScript ScriptCommand;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string Response;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private GenericValue GenericValue;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string RawResponse;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskAwaiter<string> Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State11;
                float result;
                try
                {
                    TaskAwaiter<string> awaiter;
                    if (state != 0)
                    {
                        ScriptCommand = new AnalogInputScript(Owner.DeviceCapabilities, DeviceIndex);
                        // The response is not processed as measurement data here (false flag). The
                        // timeouts are five and two times the configured value, as in
                        // RunCellScript.
                        awaiter = Owner.StartGetterMethodScriptAsync(ScriptCommand.ToString(), Owner._timeOutInMilliSeconds * 5, false, Owner._timeOutInMilliSeconds * 2).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            State11 = state = 0;
                            Awaiter = awaiter;
                            ReadAnalogInputState stateMachine = this;
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter<string>, ReadAnalogInputState>(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter<string>);
                        State11 = state = -1;
                    }
                    RawResponse = awaiter.GetResult();
                    Response = RawResponse;
                    RawResponse = null;
                    // The first and last characters of the response are dropped before parsing; a
                    // 6-character reply passes its middle 4 characters to TryReadAuxValue.
                    Owner.TryReadAuxValue(new string[] { Response.Substring(1, Response.Length - 2) }, out GenericValue, DeviceIndex);
                    result = (float)GenericValue.Value;
                }
                catch (Exception exception)
                {
                    State11 = -2;
                    // Working fields are cleared on both the failure and the success path so the
                    // finished machine holds no references to the script or the response.
                    ScriptCommand = null;
                    Response = null;
                    GenericValue = default(GenericValue);
                    Builder.SetException(exception);
                    return;
                }
                State11 = -2;
                ScriptCommand = null;
                Response = null;
                GenericValue = default(GenericValue);
                Builder.SetResult(result);
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Async state machine that reapplies the owner's current bipotentiostat mode, current
        /// range and potential through ApplyBiPotSettingsAsync, with the first argument false, and
        /// completes when that task completes.
        /// </summary>
        private sealed class BiPotApplyState : IAsyncStateMachine
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State12;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsyncTaskMethodBuilder Builder;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ClientConnectionMS Owner;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State12;
                try
                {
                    TaskAwaiter awaiter;
                    if (state != 0)
                    {
                        awaiter = Owner.ApplyBiPotSettingsAsync(false, Owner.BiPotMode, Owner.BiPotCurrentRange, Owner.GetBipotPotentialValue()).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            State12 = state = 0;
                            Awaiter = awaiter;
                            BiPotApplyState stateMachine = this;
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BiPotApplyState>(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        State12 = state = -1;
                    }
                    awaiter.GetResult();
                }
                catch (Exception exception)
                {
                    State12 = -2;
                    Builder.SetException(exception);
                    return;
                }
                State12 = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Async state machine that looks for the device error marker in ScriptText. If found, it
        /// waits 55 ms and then reports the text between the markers as a MethodScript validation
        /// error through OnCommError instead of throwing.
        /// </summary>
        private sealed class HandleErrorsState : IAsyncStateMachine
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State13;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsyncTaskMethodBuilder Builder;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public string MethodName;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public string ScriptText;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ClientConnectionMS Owner;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int OpenIndex;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int CloseIndex;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State13;
                try
                {
                    TaskAwaiter awaiter = default(TaskAwaiter);
                    // Starts as true so that a resumed run, which skips the search, still reports
                    // the error.
                    bool hasError = true;
                    if (state != 0)
                    {
                        if (string.IsNullOrEmpty(ScriptText))
                        {
                            hasError = false;
                        }
                        else
                        {
                            OpenIndex = ScriptText.IndexOf(StringTable.Get(-932517367), StringComparison.Ordinal);
                            hasError = OpenIndex != -1;
                        }
                        if (hasError)
                        {
                            // The closing marker is searched from the opening position; if none
                            // exists, the text runs to the end of the script.
                            CloseIndex = ScriptText.IndexOf(StringTable.Get(-932516961), OpenIndex, StringComparison.Ordinal);
                            CloseIndex = CloseIndex == -1 ? ScriptText.Length : CloseIndex;
                            awaiter = Task.Delay(55).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                State13 = state = 0;
                                Awaiter = awaiter;
                                HandleErrorsState stateMachine = this;
                                Builder.AwaitUnsafeOnCompleted<TaskAwaiter, HandleErrorsState>(ref awaiter, ref stateMachine);
                                return;
                            }
                        }
                    }
                    else
                    {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        State13 = state = -1;
                    }
                    if (hasError)
                    {
                        awaiter.GetResult();
                        // The substring starts one past OpenIndex and stops before CloseIndex:
                        // OpenIndex 10 and CloseIndex 20 give Substring(11, 9), which is
                        // characters 11 to 19.
                        Owner.OnCommError(CalnoRen.Techniques.InvalidMethodScriptException.MethodScriptValidationError(ScriptText.Substring(OpenIndex + 1, CloseIndex - OpenIndex - 1), MethodName));
                    }
                }
                catch (Exception exception)
                {
                    State13 = -2;
                    Builder.SetException(exception);
                    return;
                }
                State13 = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        private sealed partial class CapabilityQueryState
        {
            /// <summary>
            /// Fields for a machine that waits on a single awaiter for one capability code, using
            /// the same state numbering as the machines above.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State14;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsyncTaskMethodBuilder Builder;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Devices.MethodScriptDeviceCapabilities.DeviceCapabilityCode Capability;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ClientConnectionMS Owner;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskAwaiter Awaiter;
        }
    }
}
