/*
 * Detects which instrument is attached to a Device, builds the matching ClientConnection subclass
 * and exposes the connection's events and low-level read and write helpers. FromDevice and
 * FromDeviceAsync ask the device for its version reply, switching to download-mode settings
 * between failed attempts. They map the version to a device type, construct the subclass for it
 * and copy the firmware details into its Capabilities. Events are stored in private delegate
 * fields that the Raise methods and ConnectAsync invoke. Reads send a command, then poll the
 * shared receive buffer until the expected character arrives or the timeout passes. Write and
 * timeout errors are routed to OnCommError.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Exposes _qcount, which ClearBufferAsync resets to zero after clearing both buffers.
        /// </summary>
        public int QCount => _qcount;

        /// <summary>
        /// Passes null as the event args; the null-conditional call makes this a no-op when nobody
        /// has subscribed to DeviceReset.
        /// </summary>
        internal void RaiseDeviceReset()
        {
            deviceResetHandler?.Invoke(this, null);
        }

        /// <summary>
        /// Invokes the DeviceResetAsync subscribers stored in asyncVoidHandler. The field is copied
        /// to a local first, so a handler removed between the null check and the call cannot leave
        /// a null delegate. With several subscribers, the combined delegate runs each one in turn,
        /// but the returned Task is only the last handler's, so only that one's completion is
        /// awaited.
        /// </summary>
        internal async Task ConnectAsync()
        {
            AsyncEventHandler handler = asyncVoidHandler;
            if (handler != null) await handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every event here uses explicit accessors that Combine or Remove the subscriber in a
        /// private delegate field, which the Raise methods read directly. Removing a handler that
        /// was never added leaves the field unchanged, and removing the last one sets it back to
        /// null.
        /// </summary>
        public event MessageEventHandler ReceiveMessage
        {
            add => messageHandler = (MessageEventHandler)Delegate.Combine(messageHandler, value);

            remove => messageHandler = (MessageEventHandler)Delegate.Remove(messageHandler, value);
        }

        public event StatusEventHandler ReceiveStatus
        {
            add => receiveStatusHandler = (StatusEventHandler)Delegate.Combine(receiveStatusHandler, value);

            remove => receiveStatusHandler = (StatusEventHandler)Delegate.Remove(receiveStatusHandler, value);
        }

        public event AsyncEventHandler<StatusEventArgsAsync> ReceiveStatusAsync
        {
            add => statusAsyncHandler = (AsyncEventHandler<StatusEventArgsAsync>)Delegate.Combine(statusAsyncHandler, value);

            remove => statusAsyncHandler = (AsyncEventHandler<StatusEventArgsAsync>)Delegate.Remove(statusAsyncHandler, value);
        }

        public event DebugInformationEventHandler DebugInformation
        {
            add { debugInformationHandler = (DebugInformationEventHandler)Delegate.Combine(debugInformationHandler, value); }

            remove
            {
                debugInformationHandler = (DebugInformationEventHandler)Delegate.Remove(debugInformationHandler, value);
            }
        }

        public event EventHandler DeviceReset
        {
            add => deviceResetHandler = (EventHandler)Delegate.Combine(deviceResetHandler, value);

            remove => deviceResetHandler = (EventHandler)Delegate.Remove(deviceResetHandler, value);
        }

        /// <summary>
        /// The backing field asyncVoidHandler is the delegate that ConnectAsync invokes, so
        /// subscribers to this event run when ConnectAsync is called.
        /// </summary>
        public event AsyncEventHandler DeviceResetAsync
        {
            add => asyncVoidHandler = (AsyncEventHandler)Delegate.Combine(asyncVoidHandler, value);

            remove => asyncVoidHandler = (AsyncEventHandler)Delegate.Remove(asyncVoidHandler, value);
        }

        public event CommManager.VersusOCPEventHandler DeterminingVersusOCP
        {
            add => versusOcpHandler = (CommManager.VersusOCPEventHandler)Delegate.Combine(versusOcpHandler, value);

            remove => versusOcpHandler = (CommManager.VersusOCPEventHandler)Delegate.Remove(versusOcpHandler, value);
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, as the other Raise methods do, so
        /// a concurrent unsubscribe cannot make the call hit null.
        /// </summary>
        internal void RaiseDeterminingVersusOCP(MeasureVersusOCP measurement)
        {
            CommManager.VersusOCPEventHandler handler = versusOcpHandler;
            if (handler != null) handler(this, measurement);
        }

        public event CommManager.BeginMeasurementEventHandler BeginMeasurement
        {
            add => beginMeasurementHandler = (CommManager.BeginMeasurementEventHandler)Delegate.Combine(beginMeasurementHandler, value);

            remove => beginMeasurementHandler = (CommManager.BeginMeasurementEventHandler)Delegate.Remove(beginMeasurementHandler, value);
        }

        internal void RaiseBeginMeasurement(ActiveMeasurement meas)
        {
            CommManager.BeginMeasurementEventHandler handler = beginMeasurementHandler;
            if (handler != null) handler(this, meas);
        }

        public event AsyncEventHandler<ActiveMeasurement> BeginMeasurementAsync
        {
            add => activeMeasurementHandler = (AsyncEventHandler<ActiveMeasurement>)Delegate.Combine(activeMeasurementHandler, value);

            remove => activeMeasurementHandler = (AsyncEventHandler<ActiveMeasurement>)Delegate.Remove(activeMeasurementHandler, value);
        }

        /// <summary>
        /// With no subscribers this returns Task.CompletedTask, so callers can always await the
        /// result. With several subscribers, the Task returned is the last handler's.
        /// </summary>
        internal Task RaiseBeginMeasurementAsync(ActiveMeasurement meas)
        {
            var handler = activeMeasurementHandler;
            return handler == null ? Task.CompletedTask : handler(this, meas);
        }

        public event CommManager.StatusChangedEventHandler StateChanged
        {
            add => stateChangedHandler = (CommManager.StatusChangedEventHandler)Delegate.Combine(stateChangedHandler, value);

            remove => stateChangedHandler = (CommManager.StatusChangedEventHandler)Delegate.Remove(stateChangedHandler, value);
        }

        public event AsyncEventHandler<CommManager.DeviceState> StateChangedAsync
        {
            add => deviceStateHandler = (AsyncEventHandler<CommManager.DeviceState>)Delegate.Combine(deviceStateHandler, value);

            remove => deviceStateHandler = (AsyncEventHandler<CommManager.DeviceState>)Delegate.Remove(deviceStateHandler, value);
        }

        /// <summary>
        /// Identifies the instrument from its version reply and returns a connection of the
        /// matching subclass. Throws CommException when no version can be read, and
        /// InvalidOperationException for a detected type that has no branch in the switch.
        /// </summary>
        public static ClientConnection FromDevice(Device device, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            string versionString = string.Empty;
            string firmwareTimeStamp = string.Empty;
            string specialFirmwareDescription = string.Empty;
            string customDeviceID = string.Empty;
            bool firmwareIsBeta = false;
            bool firmwareIsDebug = false;

            var deviceType = enumDeviceType.None;

            // A device that starts in download mode is put back on normal-mode settings, so the
            // first version request always goes out with normal settings.
            bool inDownloadMode = device.InDownloadMode;
            if (inDownloadMode)
                device.SetNormalModeSettings(enumDeviceType.Unknown);

            // The loop ends as soon as a non-empty version string gives a type. After a timeout or
            // an empty version, it switches to download-mode settings and retries, but only if the
            // device supports downloading and is not already in that mode; otherwise it stops.
            // Exceptions other than TimeoutException escape the method.
            for (int tries = 0; tries < 5; tries++)
            {
                try
                {
                    string[] tmp = device.GetVersionString();
                    versionString = tmp[0];

                    firmwareTimeStamp = tmp[1];
                    // The third field is read as flags. For example, "ad" sets both beta and
                    // debug, "d" sets only debug, and an empty field leaves both false.
                    firmwareIsBeta = tmp[2].Contains("a");
                    firmwareIsDebug = tmp[2].Contains("d");

                    specialFirmwareDescription = tmp[3];
                    customDeviceID = tmp[4];

                    if (!string.IsNullOrEmpty(versionString))
                    {
                        deviceType = FindDeviceType(versionString);
                        break;
                    }
                }
                catch (TimeoutException)//no response from device
                {
                    // Clearing the value after a timeout means the error message below never shows
                    // a version string left over from an earlier attempt.
                    versionString = string.Empty;
                }

                //switch to downloading device type and try again
                if (device.SupportsDownloading && !device.InDownloadMode)
                    device.SetDownloadModeSettings(enumDeviceType.Unknown);
                else
                    break;
            }

            // Still None here means no attempt produced a non-empty version string, or
            // FindDeviceType returned None for it. The last version string read is put into the
            // localized message.
            if (deviceType == enumDeviceType.None)
            {
                throw new CommException(string.Format(Localization.PSLocalizedStrings.CommManagerDeviceConnectError, 't', versionString));
            }

            //set interface type from instrument type
            //used to correct for missmatches
            device.SetDeviceConnectionSettingsIfMismatched(deviceType);

            // Before this point the device's connection settings have been aligned with the
            // detected type. Normal instrument types use the full constructor with the caller's
            // EEPROM, timeout and reset options. Bootloader and simulator types use the (bool,
            // device, versionString) constructor, which gets none of those options.
            ClientConnection clientConnection;

            //create connection classes
            switch (deviceType)
            {
                case enumDeviceType.CalnoRen:
                case enumDeviceType.EmStat1:
                case enumDeviceType.EmStat2:
                case enumDeviceType.CalnoRen3:
                case enumDeviceType.EmStat2BP:
                case enumDeviceType.EmStat3:
                case enumDeviceType.EmStat3P:
                case enumDeviceType.EmStat3BP:
                    clientConnection = new ClientConnection(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStat4LR:
                case enumDeviceType.EmStat4HR:
                    clientConnection = new ClientConnectionES4(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStat4Bootloader:
                    // Inside this case deviceType always equals EmStat4Bootloader, so the first
                    // argument is always true.
                    clientConnection = new ClientConnectionES4(deviceType == enumDeviceType.EmStat4Bootloader, device, versionString);
                    break;

                case enumDeviceType.EmStatPico:
                case enumDeviceType.SensitWearable:
                    clientConnection = new ClientConnectionESP(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStatPicoSim:
                case enumDeviceType.EmStatPicoBootLoader:
                case enumDeviceType.SensitWearableBootloader:
                    // Traced per case: EmStatPicoSim passes false, while EmStatPicoBootLoader and
                    // SensitWearableBootloader pass true.
                    clientConnection = new ClientConnectionESP(deviceType == enumDeviceType.EmStatPicoBootLoader || deviceType == enumDeviceType.SensitWearableBootloader, device, versionString);
                    break;

                case enumDeviceType.CalnoRen4:
                    clientConnection = new ClientConnectionPS4(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.SAMBAProgramPort:
                    // The program-port type uses the base class with the flag set to true, so
                    // InitClientConnectionAsync-style device traffic (abort and serial read) is
                    // not part of this path.
                    clientConnection = new ClientConnection(true, device, versionString);
                    break;

                case enumDeviceType.Nexus:
                    // Nexus always receives false for the reset argument, whatever
                    // resetInstrumentState the caller passed.
                    clientConnection = new ClientConnectionNexus(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, false);
                    break;

                case enumDeviceType.NexusBootloader:
                    clientConnection = new ClientConnectionNexus(deviceType == enumDeviceType.NexusBootloader, device, versionString);
                    break;

                default:
                    throw new InvalidOperationException();
            }

            //update capability

            clientConnection.Capabilities.FirmwareTimeStamp = firmwareTimeStamp;
            // These values come from the version reply parsed above and overwrite whatever the
            // constructor put in Capabilities.
            clientConnection.Capabilities.FirmwareIsBeta = firmwareIsBeta;
            clientConnection.Capabilities.FirmwareIsDebug = firmwareIsDebug;
            clientConnection.Capabilities.SpecialFirmwareDescription = specialFirmwareDescription;
            clientConnection.Capabilities.CustomDeviceID = customDeviceID;

            // Copied from the device so that the single-argument WriteMessage and
            // WriteMessageAsync overloads use it as their default delay.
            clientConnection.outgoingMessageDelay = device.OutgoingMessageDelay;

            // Only MethodScriptDeviceCapabilities carry a sampling-rate limit and a short name;
            // other capability types skip this step.
            if (clientConnection.Capabilities is MethodScriptDeviceCapabilities capabilites)
            {
                capabilites.SetMaxSamplingRateTime(device.MaxSamplingRateMS);
                capabilites.ShortName = device.ShortName;
            }

            if (clientConnection.Device is Devices.IBLEDevice bleDevice)
            {
                // The BLE device is given a callback into OnCommError, so errors it raises follow
                // the same path as the write and timeout errors in this class.
                bleDevice.ThrowCommError = new Action<Exception>(clientConnection.OnCommError);
            }
            return clientConnection;
        }

        /// <summary>
        /// Async twin of FromDevice with the same steps and error rules; only the version request
        /// is awaited, with ConfigureAwait(false). A change to either method's probing or switch
        /// has to be made in both to keep them consistent.
        /// </summary>
        public static async Task<ClientConnection> FromDeviceAsync(Device device, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            string versionString = string.Empty;
            string firmwareTimeStamp = string.Empty;
            string specialFirmwareDescription = string.Empty;
            string customDeviceID = string.Empty;
            bool firmwareIsBeta = false;
            bool firmwareIsDebug = false;

            var deviceType = enumDeviceType.None;

            bool inDownloadMode = device.InDownloadMode;
            if (inDownloadMode)
                device.SetNormalModeSettings(enumDeviceType.Unknown);

            for (int tries = 0; tries < 5; tries++)
            {
                try
                {
                    string[] tmp = await device.GetVersionStringAsync().ConfigureAwait(false);
                    versionString = tmp[0];
                    firmwareTimeStamp = tmp[1];
                    firmwareIsBeta = tmp[2].Contains("a");
                    firmwareIsDebug = tmp[2].Contains("d");
                    specialFirmwareDescription = tmp[3];
                    customDeviceID = tmp[4];

                    if (!string.IsNullOrEmpty(versionString))
                    {
                        deviceType = FindDeviceType(versionString);
                        break;
                    }
                }
                catch (TimeoutException)//no response from device
                {
                    versionString = string.Empty;
                }

                //switch to downloading device type and try again
                if (device.SupportsDownloading && !device.InDownloadMode)
                    device.SetDownloadModeSettings(enumDeviceType.Unknown);
                else
                    break;
            }

            if (deviceType == enumDeviceType.None)
            {
                throw new CommException(string.Format(Localization.PSLocalizedStrings.CommManagerDeviceConnectError, 't', versionString));
            }

            //set interface type from instrument type
            //used to correct for missmatches
            device.SetDeviceConnectionSettingsIfMismatched(deviceType);

            ClientConnection clientConnection;

            //create connection classes
            switch (deviceType)
            {
                case enumDeviceType.CalnoRen:
                case enumDeviceType.EmStat1:
                case enumDeviceType.EmStat2:
                case enumDeviceType.CalnoRen3:
                case enumDeviceType.EmStat2BP:
                case enumDeviceType.EmStat3:
                case enumDeviceType.EmStat3P:
                case enumDeviceType.EmStat3BP:
                    clientConnection = new ClientConnection(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStat4LR:
                case enumDeviceType.EmStat4HR:
                    clientConnection = new ClientConnectionES4(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStat4Bootloader:
                    clientConnection = new ClientConnectionES4(deviceType == enumDeviceType.EmStat4Bootloader, device, versionString);
                    break;

                case enumDeviceType.EmStatPico:
                case enumDeviceType.SensitWearable:
                    clientConnection = new ClientConnectionESP(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStatPicoSim:
                case enumDeviceType.EmStatPicoBootLoader:
                case enumDeviceType.SensitWearableBootloader:
                    clientConnection = new ClientConnectionESP(deviceType == enumDeviceType.EmStatPicoBootLoader || deviceType == enumDeviceType.SensitWearableBootloader, device, versionString);
                    break;

                case enumDeviceType.CalnoRen4:
                    clientConnection = new ClientConnectionPS4(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.SAMBAProgramPort:
                    clientConnection = new ClientConnection(true, device, versionString);
                    break;

                case enumDeviceType.Nexus:
                    clientConnection = new ClientConnectionNexus(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, false);
                    break;

                case enumDeviceType.NexusBootloader:
                    clientConnection = new ClientConnectionNexus(deviceType == enumDeviceType.NexusBootloader, device, versionString);
                    break;

                default:
                    throw new InvalidOperationException();
            }

            //update capability

            clientConnection.Capabilities.FirmwareTimeStamp = firmwareTimeStamp;
            clientConnection.Capabilities.FirmwareIsBeta = firmwareIsBeta;
            clientConnection.Capabilities.FirmwareIsDebug = firmwareIsDebug;
            clientConnection.Capabilities.SpecialFirmwareDescription = specialFirmwareDescription;
            clientConnection.Capabilities.CustomDeviceID = customDeviceID;

            clientConnection.outgoingMessageDelay = device.OutgoingMessageDelay;

            if (clientConnection.Capabilities is MethodScriptDeviceCapabilities capabilites)
            {
                capabilites.SetMaxSamplingRateTime(device.MaxSamplingRateMS);
                capabilites.ShortName = device.ShortName;
            }

            if (clientConnection.Device is Devices.IBLEDevice bleDevice)
            {
                bleDevice.ThrowCommError = new Action<Exception>(clientConnection.OnCommError);
            }

            return clientConnection;
        }

        /// <summary>
        /// Constructors cannot await, so this creates an empty instance and then runs the async
        /// initialiser that matches the (empty, device, versionString) constructor.
        /// </summary>
        public static async Task<ClientConnection> ClientConnectionAsync(bool empty, Device device, string versionString)
        {
            var connection = new ClientConnection();
            await connection.InitClientConnectionAsync(empty, device, versionString).ConfigureAwait(false);
            return connection;
        }

        /// <summary>
        /// The async twin of the (empty, device, versionString) constructor.
        /// </summary>
        public virtual async Task InitClientConnectionAsync(bool empty, Device device, string versionString)
        {
            // The buffer is attached before anything else. Capabilities are then derived from the
            // version string and the device, and passed to SetConnectedCapabilities.
            SetBuffer(new ConnBuffer(device));
            Device = device;

            VersionString = versionString;
            Capabilities = GetDeviceCapabilities.GetCapabilities(VersionString, device);
            SetConnectedCapabilities(Capabilities);

            // When empty is true, initialisation does not talk to the device. Otherwise
            // AbortAtConnectAsync runs first, and the serial number is read only after it
            // completes.
            if (!empty)
            {
                await AbortAtConnectAsync().ConfigureAwait(false);
                await GetDeviceSerialAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Skips probing and trusts the caller's version string. Only normal instrument types are
        /// handled; bootloader, simulator and program-port types reach the default branch and
        /// throw. Unlike FromDevice, it leaves the Capabilities firmware fields as the constructor
        /// set them and defaults to a 500 ms timeout. All work runs synchronously, and the result
        /// is wrapped in a completed task.
        /// </summary>
        public static Task<ClientConnection> ClientConnnectionAsync(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 500, bool resetInstrumentState = false)
        {
            var deviceType = FindDeviceType(versionString);

            ClientConnection clientConnection;

            //create connection classes
            switch (deviceType)
            {
                case enumDeviceType.CalnoRen:
                case enumDeviceType.EmStat1:
                case enumDeviceType.EmStat2:
                case enumDeviceType.CalnoRen3:
                case enumDeviceType.EmStat2BP:
                case enumDeviceType.EmStat3:
                case enumDeviceType.EmStat3P:
                case enumDeviceType.EmStat3BP:
                    clientConnection = new ClientConnection(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStat4LR:
                case enumDeviceType.EmStat4HR:
                    clientConnection = new ClientConnectionES4(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.EmStatPico:
                case enumDeviceType.SensitWearable:
                    clientConnection = new ClientConnectionESP(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.CalnoRen4:
                    clientConnection = new ClientConnectionPS4(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
                    break;

                case enumDeviceType.Nexus:
                    clientConnection = new ClientConnectionNexus(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, false);
                    break;

                default:
                    throw new InvalidOperationException();
            }

            clientConnection.outgoingMessageDelay = device.OutgoingMessageDelay;

            return Task.FromResult(clientConnection);
        }

        /// <summary>
        /// The base hooks do nothing. The async one returns a completed task so that
        /// InitClientConnectionAsync can always await it.
        /// </summary>
        protected virtual void AbortAtConnect()
        {
        }

        protected virtual Task AbortAtConnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the same fixed text for every connection, whichever device type was detected.
        /// </summary>
        public override string ToString()
        {
            return "CalnoRen Connection";
        }

        internal ConnBuffer GetBuffer()
        {
            return buffer;
        }

        private void SetBuffer(ConnBuffer connBuffer)
        {
            buffer = connBuffer;
        }

        /// <summary>
        /// Each clear step has its own try, so a failure clearing the local buffer does not stop
        /// the device buffer from being cleared. Every exception is swallowed, and _qcount is reset
        /// in all cases.
        /// </summary>
        public async Task ClearBufferAsync()
        {
            try
            {
                buffer.Clear();
            }
            catch
            {
            }

            try
            {
                await Device.ClearBufferAsync().ConfigureAwait(false);
            }
            catch
            {
            }

            _qcount = 0;
        }

        /// <summary>
        /// Sends a command to the device and reads a specified number of characters of its response.
        /// </summary>
        /// <param name="cmd">Command character that is sent to the device.</param>
        /// <param name="length">Number of response bytes expected.</param>
        public string ReadFromDevice(char cmd, int length)
        {
            // The command goes out through SendSimpleCommand rather than WriteMessage, then the
            // reply is read with the connection's default timeout.
            SendSimpleCommand(cmd);
            return ReadPacketWithTimeout(cmd, length, _timeOutInMilliSeconds, true, null);
        }

        /// <summary>
        /// Nothing here is awaited. Both the send and the read run synchronously on the caller's
        /// thread before the completed task is returned.
        /// </summary>
        public Task<string> ReadFromDeviceAsync(char cmd, int length)
        {
            SendSimpleCommand(cmd);
            return Task.FromResult(ReadPacketWithTimeout(cmd, length, _timeOutInMilliSeconds, true, null));
        }

        /// <summary>
        /// Uses the delay copied from the device at creation. Exceptions are routed to OnCommError
        /// instead of propagating directly, so the caller sees whatever OnCommError does with them.
        /// </summary>
        internal void WriteMessage(string txdata)
        {
            try
            {
                WriteMessage(txdata, outgoingMessageDelay);
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
        }

        /// <summary>
        /// A failed write is passed to OnCommError rather than thrown from here.
        /// </summary>
        internal void WriteMessage(string s, int timeDelayMS)
        {
            try
            {
                Device.Write(s, timeDelayMS);
            }
            catch (Exception e)
            {
                OnCommError(e);
            }
        }

        /// <summary>
        /// The inner overload handles only timeouts. Any other write exception, or one thrown while
        /// it clears the device buffer, arrives here and goes to OnCommError.
        /// </summary>
        internal async Task WriteMessageAsync(string txdata)
        {
            try
            {
                await WriteMessageAsync(txdata, outgoingMessageDelay).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
        }

        /// <summary>
        /// On a write timeout, the device buffer is cleared and the method returns normally, so
        /// callers continue as if the write had completed.
        /// </summary>
        internal async Task WriteMessageAsync(string txData, int timeDelayMS)
        {
            try
            {
                await Device.WriteAsync(txData, timeDelayMS).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                await Device.ClearBufferAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends a command to the device and reads a single character of its response.
        /// </summary>
        /// <param name="cmd">Command character that is sent to the device.</param>
        internal string ReadResponse(char cmd)
        {
            // Sends the command through the three-argument overload with a length of 0 and the
            // connection's default timeout.
            return ReadResponse(cmd, 0, _timeOutInMilliSeconds);
        }

        internal Task<string> ReadResponseAsync(char cmd)
        {
            return ReadResponseAsync(cmd, 0, _timeOutInMilliSeconds);
        }

        /// <summary>
        /// Reads a specified number of characters from the device.
        /// </summary>
        /// <param name="cmd">Optional known command identifier of the multi-byte response.</param>
        /// <param name="length">Number of response bytes expected.</param>
        internal string ReadResponse(char cmd, int length)
        {
            // Unlike the other overloads, this one sends nothing. It only reads the reply to a
            // command that was already written.
            return ReadPacketWithTimeout(cmd, length, _timeOutInMilliSeconds, true, null);
        }


        internal string ReadResponse(char Command, int length, long timeoutMilliSeconds)
        {
            // Writes the command as a one-character string with the default outgoing delay before
            // reading.
            WriteMessage(Command.ToString());

            return ReadPacketWithTimeout(Command, length, timeoutMilliSeconds, true, null);
        }

        internal async Task<string> ReadResponseAsync(char Command, int length, int numRetries)
        {
            // Only the write is awaited. The packet read that follows runs synchronously and
            // blocks the calling thread until it finishes.
            await WriteMessageAsync(Command.ToString()).ConfigureAwait(false);

            return ReadPacketWithTimeout(Command, length, numRetries, true, null);
        }

        /// <summary>
        /// The method will wait until the first character of the response is available.
        /// </summary>
        /// <param name="Command">Command character that was sent to the device.</param>
        /// <returns>Whether the character became available before the timeout.</returns>
        internal bool WaitForChar(char Command, Buffer readBuffer)
        {
            // Uses the connection's default timeout and reports a timeout through OnCommError.
            return WaitForChar(Command, _timeOutInMilliSeconds, true, readBuffer);
        }

        internal Task<bool> WaitForCharAsync(char Command, Buffer readBuffer)
        {
            return WaitForCharAsync(Command, _timeOutInMilliSeconds, true, readBuffer);
        }

        /// <summary>
        /// Busy-polls readBuffer, or the connection's own buffer when null is passed, until the
        /// next character equals terminator. A Peek result of -1 is treated as nothing available,
        /// and the loop spins. Any other leading character is handed to TryProcessMessage before
        /// peeking again. Because this is a do-while, one peek happens even when the timeout is
        /// zero or negative.
        /// </summary>
        internal bool WaitForChar(char terminator, long timeoutMilliseconds, bool throwOnTimeout, Buffer readBuffer)
        {
            if (readBuffer == null)
                readBuffer = GetBuffer();

            // _stopwatch is an instance field used by both wait methods. Restarting it here
            // measures the timeout from the start of this call.
            _stopwatch.Restart();
            int peek;

            do
            {
                peek = readBuffer.Peek();
                if (peek == terminator)
                    return true;

                if (peek != -1 && peek != terminator)
                    TryProcessMessage(readBuffer);

            } while (_stopwatch.ElapsedMilliseconds < timeoutMilliseconds);

            // The timeout is reported by passing a TimeoutException to OnCommError rather than
            // throwing it here. With throwOnTimeout false, the method just returns false.
            if (throwOnTimeout) //indicate timeout
            {
                var ex = new TimeoutException("Timeout waiting for response for command: " + terminator.ToString());
                OnCommError(ex);
            }

            return false;
        }

        /// <summary>
        /// Same polling rules as WaitForChar. Task.Yield on every pass lets other work run between
        /// peeks instead of holding the thread for the whole timeout.
        /// </summary>
        internal async Task<bool> WaitForCharAsync(char terminator, long timeoutMilliseconds, bool throwOnTimeout, Buffer readBuffer)
        {
            if (readBuffer == null)
                readBuffer = GetBuffer();

            _stopwatch.Restart();
            int peek;

            do
            {
                peek = readBuffer.Peek();
                if (peek == terminator)
                    return true;

                if (peek != -1 && peek != terminator)
                    TryProcessMessage(readBuffer);

                await Task.Yield();

            } while (_stopwatch.ElapsedMilliseconds < timeoutMilliseconds);

            // As in the synchronous version, the TimeoutException goes to OnCommError, and false
            // is returned whenever that call comes back.
            if (throwOnTimeout) //indicate timeout
            {
                var ex = new TimeoutException("Timeout waiting for response for command: " + terminator.ToString());
                OnCommError(ex);
            }

            return false;
        }
    }
}
