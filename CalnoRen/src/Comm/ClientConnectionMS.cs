/*
 * Runs a connection to an instrument that speaks MethodSCRIPT. The constructors read the firmware
 * version and capabilities, send the current cell settings and set the instrument clock. Idle
 * polling then goes through a swappable handler, which sends a measurement script with a settings
 * script in front of it while SetterSent is false. Replies are parsed one line at a time by
 * peeking at the first character in the buffer, in a synchronous and an async variant that mirror
 * each other. SetterSent is shared by ApplyCellSettings, BuildMethodScript and the State setter.
 * Event handler lists live in private delegate fields that are changed through a compare-and-swap
 * loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using CalnoRen.Data;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {

        /// <summary>
        /// Measure the aux input in idle packages
        /// </summary>
        public static bool MeasureAuxInIdlePackages = false;

        private static double defaultIdlePeriodMs = 900d;

        protected const int _varOffset = 134217728;

        protected CommMode _mode;
        protected DeviceSerialV3 _deviceSerial;

        protected bool _firmwareOutdated = false;

        protected PotentionstatChannels _pgStatChannel = PotentionstatChannels.Default;
        private Method.EnumCalnoRenBipotMode bipotMode = Method.EnumCalnoRenBipotMode.offset;

        private float bandwidthHz = 100;
        /// <summary>
        /// True once the current cell settings have reached the instrument. While it is false,
        /// BuildMethodScript puts a settings script in front of the next idle script. The State
        /// setter clears it whenever the state becomes anything other than Idle.
        /// </summary>
        internal bool SetterSent = false;
        /// <summary>
        /// Pretreatment phase as indicated by status bytes from the MethodSCRIPT instrument.
        /// </summary>
        internal Status.EnumPretreatmentPhase PretreatmentPhase = Status.EnumPretreatmentPhase.None;
        /// <summary>
        /// Action run for each idle package. It starts out null, so idle calls do nothing until
        /// ApplyCellSettings or DisableIdleWhileCellOff assigns it.
        /// </summary>
        private System.Action idlePackageHandler = null;

        /// <summary>
        /// Same object as Capabilities, taken with an as cast in the constructors, so it is null
        /// when the capabilities are of another type.
        /// </summary>
        internal MethodScriptDeviceCapabilities DeviceCapabilities;

        protected MethodScript.PGStatModes _pgStatMode = MethodScript.PGStatModes.HighSpeed;

        /// <summary>
        /// Backing delegates for the handler lists below. They are only changed through
        /// SubscribeHandler and UnsubscribeHandler, so concurrent add and remove calls do not lose
        /// entries.
        /// </summary>
        private MethodScriptCapabilityHandler techniqueChanged;
        private AsyncEventHandler<MethodScriptDeviceCapabilities.DeviceCapabilityCode> techniqueChangedAsync;
        private EventHandler pretreatmentReset;
        private AsyncEventHandler pretreatmentResetAsync;
        private EventHandler aborted;
        private AsyncEventHandler abortedAsync;
        private EventHandler<bool> cellPowerChanged;

        private bool isCommandPending;
        private Device connectedDevice;
        private string deviceName;
        private int measureIndex;
        private bool isIdleSuspended;
        private bool channelSelected;
        private bool isFsMounted;
        private DateTime lastDeviceTime = DateTime.Now;
        private bool bipotOn = false;
        private float bipotPotential = 0f;
        private bool isMeasuring = false;

        /// <summary>
        /// Queries the connected device, then either stops early on outdated firmware or sends the
        /// cell settings and the clock. The timeout given here is the base for every later read and
        /// script timeout on this connection.
        /// </summary>
        protected ClientConnectionMS(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000)
            :base(false, device, versionString)
        {

            _timeOutInMilliSeconds = timeOutInMilliSeconds;
            // Capabilities must be filled before the outdated check below, because that check
            // compares the parsed firmware version with the required minimum.
            DeviceCapabilities = Capabilities as MethodScriptDeviceCapabilities;

            this.GetSupportedCommands();
            Capabilities.SetSupportedMethodTypes(GetSupportedTechniquesMS());
            Capabilities.SupportsPGStat = GetLicence() != 0;
            Capabilities.FirmwareVersion = ParseVersion(VersionString);

            // Both versions are scaled to tenths and truncated before they are compared. A version
            // of 1.0 against a required 1.1 gives 10 - 11 = -1, which is below -0.9, so the
            // firmware counts as outdated. Equal tenths give 0, so 1.15 against 1.1 passes.
            _firmwareOutdated = (int)(Capabilities.FirmwareVersion * 10) - (int)(Capabilities.MinFirmwareVersionRequired * 10) < -0.9;
            //if firmware is outdated do not do any commands
            if (_firmwareOutdated)
            {
                // With outdated firmware the constructor returns at once, so no cell settings and
                // no clock are sent to the instrument.
                _mode = CommMode.MODE_FAST;
                return;
            }

            try
            {
                // A failure here falls back to fast mode instead of ending the constructor, so the
                // clock is still set afterwards.
                ApplyCellSettings();
            }
            catch
            {
                _mode = CommMode.MODE_FAST;
                // Short pause after the failed setter script before the clock commands go out.
                System.Threading.Thread.Sleep(55);
            }

            //Set time
            var date = DateTime.UtcNow;
            // The clock is set in UTC, with each part narrowed to its field width. The local
            // offset follows in whole minutes, so UTC+2 is sent as 120.
            this.SetDateTime((ushort)date.Year, (byte)date.Month, (byte)date.Day, (byte)date.Hour, (byte)date.Minute, (byte)date.Second);
            this.SetTimeZoneOffset((short)TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalMinutes);
        }

        public ClientConnectionMS(bool empty, Device device, string versionString)
            :base(empty, device, versionString)
        {
            _mode = (CommMode)(empty ? 1 : 0);

            // An empty connection skips the device queries and the settings script.
            if (!empty)
            {
                DeviceCapabilities = Capabilities as MethodScriptDeviceCapabilities;
                Capabilities.FirmwareVersion = ParseVersion(VersionString);

                try
                {
                    // Unlike the protected constructor, this one does not check the firmware
                    // version or set the clock before or after the settings.
                    ApplyCellSettings();
                }
                catch
                {
                    System.Threading.Thread.Sleep(55);
                    _mode = CommMode.MODE_FAST;
                }
            }
        }

        protected ClientConnectionMS()
        {

        }

        /// <summary>
        /// Disable sending of idle packages when instrument is not on, but check for data.
        /// </summary>
        /// <param name="disable">Disable idle packages when instrument is off</param>
        public void DisableIdleWhileCellOff(bool disable)
        {
            // With disable set, idle packages run RunCellScript instead of the full idle script.
            // Passing false restores SendIdleScript, which is also what ApplyCellSettings does
            // each time it runs.
            if (disable)
            {
                idlePackageHandler = RunCellScript;
            }
            else
            {
                //Revert back
                idlePackageHandler = SendIdleScript;
            }
        }

        /// <summary>
        /// Sends one idle script and parses its reply right away. Settings go out with it when they
        /// are still pending, and the last device time is stamped before sending.
        /// </summary>
        private void SendIdleScript()
        {
            string result = null;
            MethodScript packCellOff = BuildMethodScript();
            lastDeviceTime = DateTime.Now;

            try
            {
                // The buffer is cleared first, so the reply parsed below holds only the answer to
                // this script.
                Device.ClearBuffer();
                // Both waits are scaled from the base timeout. At 1000 ms they are 5000 ms and
                // 2000 ms.
                result = StartGetterMethodScript(packCellOff.ToString(), _timeOutInMilliSeconds * 5, true, _timeOutInMilliSeconds * 2);

                // The reply is wrapped in its own buffer, so TryProcessMessage parses it instead
                // of the live device buffer. Only its first line is handled by this one call.
                TryProcessMessage(new OfflineBuffer(result));
            }
            catch (Exception e)
            {
                // Errors are wrapped and reported through OnCommError instead of being rethrown,
                // so an idle tick never throws to its caller.
                OnCommError(new Exception(Resources.GeneralComm.OffLineGetterMethodScriptError, e));
            }
        }

        /// <summary>
        /// Sends the full settings script built from the present cell state. The idle handler is
        /// then reset and SetterSent is marked so the settings are not sent again.
        /// </summary>
        private void ApplyCellSettings()
        {
            // The set current is scaled by the range factor and 1e-6. A LastCurrentSet of 2 with a
            // factor of 10 gives 2 * 10 * 1e-6 = 2e-5.
            PGStatScript MS = new PGStatScript(DeviceCapabilities, PGStatMode, IsCellOn, GetCurrentRange(), GetPotentialRange(), LastPotentialSet, LastCurrentSet * GetCurrentRange().Factor * 1e-6f, Bandwidth, PGStatChannel, IsBipotOn, BiPotMode, BiPotCurrentRange, GetBipotPotentialValue());
            StartSetterMethodScript(MS.ToString(), _timeOutInMilliSeconds);
            // Resets the handler to the full idle script, even if RunCellScript was selected
            // before.
            DisableIdleWhileCellOff(false);
            SetterSent = true;
        }

        /// <summary>
        /// Writes the Z command and waits up to ten base timeouts for a reply line that starts with
        /// Z. Any exception is swallowed, so connecting goes on.
        /// </summary>
        protected override void AbortAtConnect()
        {
            try
            {
                Device.Write("Z\n");
                bool plannedStop = this.ReadResponseWithTimeout('Z', '\n', _timeOutInMilliSeconds * 10, true, null, false).StartsWith("Z_Rdy");
                // A Z_Rdy reply is followed by a short pause. Any other reply empties the buffer
                // so that leftovers are not parsed later.
                if (plannedStop)
                {
                    System.Threading.Thread.Sleep(55);
                }
                else
                {
                    GetBuffer().Clear();    //Just to make sure we don't get stuck
                }
            }
            catch { }
        }

        /// <summary>
        /// Instrument state
        /// </summary>
        public override CommManager.DeviceState State
        {
            get { return base.State; }
            internal set
            {
                //Switch back to default scripts if previously interrupted
                if (value != CommManager.DeviceState.Idle && SetterSent)
                {
                    // Leaving Idle clears the flag, so the next idle script built after that
                    // carries the settings again. Setting Idle leaves the flag as it is.
                    SetterSent = false;
                }
                base.State = value;
            }
        }

        /// <summary>
        /// Channel to use for measurements
        /// </summary>
        public PotentionstatChannels PGStatChannel
        {
            get { return _pgStatChannel; }
            internal set
            {
                // The property-changed notification fires only when the value really changes.
                // Setting the same channel again raises nothing.
                bool fireEvent = _pgStatChannel != value;
                _pgStatChannel = value;

                //Just changed channel
                if (fireEvent)
                {
                    this.OnPropertyChanged("PgStatChannel");
                }
            }
        }
        /// <summary>
        /// Mode of operation.
        /// </summary>
        public MethodScript.PGStatModes PGStatMode
        {
            get { return _pgStatMode; }
            internal set
            {
                bool fireEvent = _pgStatMode != value;
                _pgStatMode = value;

                // Keeps the active mode in line with this setting. GalvanoStatic switches a
                // potentiostatic active mode to galvanostatic, and any other value switches a
                // galvanostatic one back. This runs even when the value did not change.
                if (PGStatMode == MethodScript.PGStatModes.GalvanoStatic && GetActiveMode() == EnumMode.Potentiostatic)
                {
                    SetActiveMode(EnumMode.Galvanostatic);
                }
                else if (PGStatMode != MethodScript.PGStatModes.GalvanoStatic && GetActiveMode() == EnumMode.Galvanostatic)
                {
                    SetActiveMode(EnumMode.Potentiostatic);
                }
                //Just changed mode
                if (fireEvent)
                {
                    this.OnPropertyChanged("PGStatMode");
                }
            }
        }

        /// <summary>
        /// Bandwidth in Hz
        /// </summary>
        public float Bandwidth { get { return bandwidthHz; } set { bandwidthHz = value; } }

        /// <summary>
        /// Send an idle packages when doing something else
        /// </summary>
        protected virtual void SendIdlePackageMScript()
        {
            // Does nothing while no handler has been assigned.
            idlePackageHandler?.Invoke();
        }
        /// <summary>
        /// Async version of <see cref="SendIdlePackageMScript"/>.
        /// </summary>
        /// <returns></returns>
        protected virtual async Task SendIdlePackageMScriptAsync()
        {
            // The handler is synchronous, so this method finishes without awaiting anything.
            if(idlePackageHandler != null)
            {
                idlePackageHandler();
            }
        }

        /// <summary>
        /// Builds the idle measurement script from the current cell state. If settings are still
        /// pending, the settings script is merged in front of it and SetterSent is set, so the
        /// settings go out only once per reset of the flag.
        /// </summary>
        private MethodScript BuildMethodScript()
        {
            MethodScript MS = new MeasurementScript(DeviceCapabilities, IsCellOn, PGStatMode, IsBipotOn, MeasureAuxInIdlePackages);

            if (!SetterSent)
            {
                //add settings script
                var settingsScript = new PGStatScript(DeviceCapabilities, PGStatMode, IsCellOn, GetCurrentRange(), GetPotentialRange(), LastPotentialSet, LastCurrentSet * GetCurrentRange().Factor * 1e-6f, Bandwidth, PGStatChannel, IsBipotOn, BiPotMode, BiPotCurrentRange, GetBipotPotentialValue());
                // Settings come first so they take effect before the measurement part runs.
                MS = CustomMethodScript.Merge(settingsScript as CustomMethodScript, MS as CustomMethodScript);
                SetterSent = true;
            }

            return MS;
        }

        /// <summary>
        /// Adds a handler without a lock. The method combines it with the list it read and swaps
        /// the result in only if the field still holds that list. If another thread changed the
        /// field in the meantime, CompareExchange returns the newer list and the loop tries again
        /// with it.
        /// </summary>
        private static void SubscribeHandler<T>(ref T field, T handler) where T : class
        {
            T observed = field;
            T expected;
            do
            {
                expected = observed;
                T combined = (T)(object)Delegate.Combine(expected as Delegate, handler as Delegate);
                observed = Interlocked.CompareExchange(ref field, combined, expected);
            } while (observed != expected);
        }

        /// <summary>
        /// Same compare-and-swap loop as SubscribeHandler, but it removes the handler. Removing the
        /// last one leaves the field null, which the ?. invocations skip.
        /// </summary>
        private static void UnsubscribeHandler<T>(ref T field, T handler) where T : class
        {
            T observed = field;
            T expected;
            do
            {
                expected = observed;
                T reduced = (T)(object)Delegate.Remove(expected as Delegate, handler as Delegate);
                observed = Interlocked.CompareExchange(ref field, reduced, expected);
            } while (observed != expected);
        }

        internal void AddTechniqueChangedHandler(MethodScriptCapabilityHandler handler)
        {
            SubscribeHandler(ref techniqueChanged, handler);
        }

        internal void RemoveTechniqueChangedHandler(MethodScriptCapabilityHandler handler)
        {
            UnsubscribeHandler(ref techniqueChanged, handler);
        }

        /// <summary>
        /// Here any technique changes from device
        /// </summary>
        /// <param name="a">Technique that changed</param>
        private void OnTechniqueChanged(MethodScriptDeviceCapabilities.DeviceCapabilityCode a)
        {
            // The cell state is updated before handlers run, so they see IsCellOn already matching
            // the new technique.
            UpdateCellStateFromTechnique(a);
            techniqueChanged?.Invoke(this, a);
        }

        internal void AddTechniqueChangedAsyncHandler(AsyncEventHandler<MethodScriptDeviceCapabilities.DeviceCapabilityCode> handler)
        {
            SubscribeHandler(ref techniqueChangedAsync, handler);
        }

        internal void RemoveTechniqueChangedAsyncHandler(AsyncEventHandler<MethodScriptDeviceCapabilities.DeviceCapabilityCode> handler)
        {
            UnsubscribeHandler(ref techniqueChangedAsync, handler);
        }

        private async Task OnTechniqueChangedAsync(MethodScriptDeviceCapabilities.DeviceCapabilityCode a)
        {
            UpdateCellStateFromTechnique(a);
            await techniqueChangedAsync.InvokeAsync(this, a);
        }

        /// <summary>
        /// Every listed technique sets the cell on, and OCP sets it off. Unknown and any unlisted
        /// code leave IsCellOn unchanged, which is what the L reply relies on.
        /// </summary>
        private void UpdateCellStateFromTechnique(MethodScriptDeviceCapabilities.DeviceCapabilityCode a)
        {
            switch (a)
            {
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.LSV:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.DPV:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.SWV:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.NPV:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.ACV:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CV:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.SCP:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CA:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.PAD:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.FA:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CP:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.MPAD:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.GEIS:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.LSP:
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.FCV:
                    IsCellOn = true;
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.OCP:
                    IsCellOn = false;
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.Unknown:
                    break;
                default:
                    break;
            }
        }

        internal void AddPretreatmentResetHandler(EventHandler handler)
        {
            SubscribeHandler(ref pretreatmentReset, handler);
        }

        internal void RemovePretreatmentResetHandler(EventHandler handler)
        {
            UnsubscribeHandler(ref pretreatmentReset, handler);
        }

        /// <summary>
        /// Called when the pretreatment phase is reset
        /// </summary>
        internal void OnPretreatmentReset()
        {
            pretreatmentReset?.Invoke(this, EventArgs.Empty);
        }

        internal void AddPretreatmentResetAsyncHandler(AsyncEventHandler handler)
        {
            SubscribeHandler(ref pretreatmentResetAsync, handler);
        }

        internal void RemovePretreatmentResetAsyncHandler(AsyncEventHandler handler)
        {
            UnsubscribeHandler(ref pretreatmentResetAsync, handler);
        }

        /// <summary>
        /// Async version of the pretreatment reset event
        /// </summary>
        /// <returns></returns>
        internal async Task OnPretreatmentResetAsync()
        {
            // Unlike the null-conditional synchronous raisers, this awaits InvokeAsync on the
            // field directly.
            await pretreatmentResetAsync.InvokeAsync(this, EventArgs.Empty);
        }

        internal void AddAbortedHandler(EventHandler handler)
        {
            SubscribeHandler(ref aborted, handler);
        }

        internal void RemoveAbortedHandler(EventHandler handler)
        {
            UnsubscribeHandler(ref aborted, handler);
        }

        /// <summary>
        /// Called when the instrument confirms termination
        /// </summary>
        internal void OnAborted()
        {
            aborted?.Invoke(this, EventArgs.Empty);
        }

        internal void AddAbortedAsyncHandler(AsyncEventHandler handler)
        {
            SubscribeHandler(ref abortedAsync, handler);
        }

        internal void RemoveAbortedAsyncHandler(AsyncEventHandler handler)
        {
            UnsubscribeHandler(ref abortedAsync, handler);
        }

        /// <summary>
        /// Async version of the aborted event
        /// </summary>
        /// <returns></returns>
        internal async Task OnAbortedAsync()
        {
            await abortedAsync.InvokeAsync(this, EventArgs.Empty);
        }

        internal void AddCellPowerChangedHandler(EventHandler<bool> handler)
        {
            SubscribeHandler(ref cellPowerChanged, handler);
        }

        internal void RemoveCellPowerChangedHandler(EventHandler<bool> handler)
        {
            UnsubscribeHandler(ref cellPowerChanged, handler);
        }

        /// <summary>
        /// Cell power changed event
        /// </summary>
        /// <param name="cellOn">If the cell is switched on or not</param>
        private void OnCellPowerChanged(bool cellOn)
        {
            cellPowerChanged?.Invoke(this, cellOn);
        }

        /// <summary>
        /// Handles one reply line chosen by its first character and returns true only for L, a
        /// non-empty P and +. Every other handled line returns false, and an interpreter error (!)
        /// throws.
        /// </summary>
        internal override bool TryProcessMessage(Buffer buffer = null)
        {
            if (buffer == null)
                buffer = GetBuffer();

            // Peek does not consume the byte; the ReadResponseWithTimeout calls below do, and -1
            // means the buffer is empty.
            int b = buffer.Peek();

            if (b == -1) return false;

            switch (b)
            {

                //read line
                case 'L':
                    this.ReadResponseWithTimeout('L', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    // Handlers are notified with Unknown, which leaves the cell state unchanged.
                    OnTechniqueChanged(MethodScriptDeviceCapabilities.DeviceCapabilityCode.Unknown);
                    return true;
                //Technique changed
                case 'M':
                    string requsts = this.ReadResponseWithTimeout('M', '\n', 10000, true, buffer, true);
                    // The line is read as hexadecimal and cast to a capability code, so "1A"
                    // becomes 26. The wait is a fixed 10000 ms, independent of the base timeout.
                    if (!string.IsNullOrEmpty(requsts)) OnTechniqueChanged((MethodScriptDeviceCapabilities.DeviceCapabilityCode)int.Parse(requsts, System.Globalization.NumberStyles.HexNumber));
                    return false;
                //process pack
                case 'P':
                    string pack = ReadDeviceInfo(buffer);
                    if (!string.IsNullOrEmpty(pack))
                    {
                        // The status is parsed and raised only when ReadDeviceInfo returned text;
                        // an empty read returns false.
                        Status s = ParseStatus(pack);
                        RaiseStatus(new StatusEventArgs(s));
                        return true;
                    }
                    return false;
                //Confirm termination
                case 'Z':
                    this.ReadResponseWithTimeout('Z', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    // Handlers run after the Z line is consumed, so they see a buffer without it.
                    OnAborted();
                    return false;
                //Cell on / off
                case 'H':
                case 'h':
                    this.ReadResponseWithTimeout((char)b, '\n', _timeOutInMilliSeconds, true, buffer, true);
                    // A lowercase h reports the cell as on and an uppercase H as off; Y always
                    // reports off.
                    OnCellPowerChanged(b == 'h');
                    break;
                case 'Y':
                    this.ReadResponseWithTimeout('Y', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    OnCellPowerChanged(false);
                    break;
                case 'T':
                    // The T line is only consumed and nothing else happens.
                    this.ReadResponseWithTimeout('T', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    break;
                case '+':
                    this.ReadResponseWithTimeout('+', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    return true;
                case '*':
                    this.ReadResponseWithTimeout('*', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    // The phase is cleared before handlers run, so they see None.
                    PretreatmentPhase = Status.EnumPretreatmentPhase.None;
                    OnPretreatmentReset();
                    return false;
                //interpreter error
                case '!':
                    // Short pause before reading, then the interpreter error text is appended to
                    // the resource message in the thrown exception.
                    System.Threading.Thread.Sleep(55);
                    string error = this.ReadResponseWithTimeout('!', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    throw new Exception(Resources.GeneralComm.MScriptError + error);
            }
            // Any other first character is left in the buffer, and false is returned.
            return false;
        }
        /// <summary>
        /// Async twin of TryProcessMessage with the same dispatch and return values. Technique,
        /// status, abort and pretreatment notifications are awaited here.
        /// </summary>
        internal override async Task<bool> ProcessReceivedPackageMSAsync(Buffer buffer = null)
        {
            if (buffer == null)
                buffer = GetBuffer();

            int b = buffer.Peek();

            if (b == -1) return false;

            switch (b)
            {
                //read line
                case 'L':
                    ReadResponseWithTimeout('L', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    await OnTechniqueChangedAsync(MethodScriptDeviceCapabilities.DeviceCapabilityCode.Unknown);
                    return true;
                //Technique changed
                case 'M':
                    string requsts = this.ReadResponseWithTimeout('M', '\n', 10000, true, buffer, true);
                    if (!string.IsNullOrEmpty(requsts)) await OnTechniqueChangedAsync((MethodScriptDeviceCapabilities.DeviceCapabilityCode)int.Parse(requsts, System.Globalization.NumberStyles.HexNumber));
                    return false;
                //process pack
                case 'P':
                    string pack = ReadDeviceInfo(buffer);
                    if (!string.IsNullOrEmpty(pack))
                    {
                        Status s = ParseStatus(pack);
                        await RaiseStatusAsync(new StatusEventArgs(s));
                        return true;
                    }
                    return false;
                //Confirm termination
                case 'Z':
                    this.ReadResponseWithTimeout('Z', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    await OnAbortedAsync();
                    return false;
                //Cell on / off
                case 'H':
                case 'h':
                    this.ReadResponseWithTimeout((char)b, '\n', _timeOutInMilliSeconds, true, buffer, true);
                    // Cell power changes still go through the synchronous handler list in this
                    // async path.
                    OnCellPowerChanged(b == 'h');
                    break;
                case 'Y':
                    this.ReadResponseWithTimeout('Y', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    OnCellPowerChanged(false);
                    break;
                case 'T':
                    this.ReadResponseWithTimeout('T', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    break;
                case '+':
                    this.ReadResponseWithTimeout('+', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    return true;
                case '*':
                    this.ReadResponseWithTimeout('*', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    PretreatmentPhase = Status.EnumPretreatmentPhase.None;
                    await OnPretreatmentResetAsync();
                    return false;
                //interpreter error
                case '!':
                    System.Threading.Thread.Sleep(55);
                    string error = this.ReadResponseWithTimeout('!', '\n', _timeOutInMilliSeconds, true, buffer, true);
                    throw new Exception(Resources.GeneralComm.MScriptError + error);
            }
            return false;
        }
    }
}
