/*
 * Turns semicolon-separated MethodScript response packets into voltage, current and auxiliary
 * readings and a Status object, and sends setter and getter scripts that change or query the
 * instrument. Packet lookup goes through FindPackage by package ID, and a null result counts as
 * "not present". Bipot changes all go through ApplyBiPotSettings or its async twin. These store
 * the requested on/off state, mode, current range and bias in shared fields first, then build and
 * send one complete PGStatScript from those fields. Most device commands come as a sync/async pair
 * with the same logic. Measure resets the per-measurement state before handing control to the
 * cloned Method.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Communication with MethodScript devices
    /// </summary>
    public partial class ClientConnectionMS : ClientConnection
    {
        #region auxiliary functions

        /// <summary>
        /// Always takes the first reference-electrode package. The caller's status is passed to
        /// ReadVoltage to fill the reading.
        /// </summary>
        internal bool TryReadReferenceElectrodePotential(string[] packages, out VoltageReading val, ReadingStatus status)
        {
            return ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_RE_SE2, packages, out val, status, 1);
        }

        /// <summary>
        /// Same as the reference read, but for the WE-vs-RE potential, and the caller picks which
        /// occurrence of the package to use through index.
        /// </summary>
        internal bool TryReadWorkingElectrodePotential(string[] packages, out VoltageReading val, ReadingStatus status, int index)
        {
            return ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE, packages, out val, status, index);
        }

        /// <summary>
        /// Only the first current package is used. False leaves val untouched, so the caller keeps
        /// whatever reading it passed in.
        /// </summary>
        internal bool TryReadCurrent(string[] packages, ref CurrentReading val)
        {
            string package = FindPackage(MethodScriptDeviceCapabilities.PckIDs.CURRENT, packages, 1);

            if (package != null)
            {
                // The first five characters are parsed as an unsigned hex number, e.g. "0A1F3"
                // gives 41459. Five hex digits peak at 1048575, so the cast to int cannot go
                // negative.
                int value = (int)Convert.ToUInt32(package.Substring(0, 5), 16);
                // The range is built from the fixed byte 3 whatever the package holds; the
                // package's own range character is not read here.
                CurrentRange cr = new CurrentRange((sbyte)3);
                // A status the caller already set is kept; only an Unknown status is replaced by
                // the one derived from the raw ADC value.
                if (val.ReadingStatus == ReadingStatus.Unknown)
                    val.ReadingStatus = Capabilities.ADCCurrent.GetStatusFast(value);
                
                val.Value = value;
                val.CurrentRange = cr;
                return true;
            }

            return false;
        }

        internal bool TryReadAuxValue(string[] packages, out GenericValue extraValue, int extraInput)
        {
            // The aux input number picks the package ID, and that same ID also picks the scale
            // applied to the parsed value below.
            MethodScriptDeviceCapabilities.PckIDs pckId = MethodScriptDeviceCapabilities.GetExtraChannelMeasurementPackage(extraInput);
            string package = FindPackage(pckId, packages, 1);
            if (package != null)
            {
                // Only the first comma-separated field is parsed; any later fields of the package
                // are ignored.
                string[] val = package.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                bool success = GetValueFromSubPackage(val[0], DeviceCapabilities.GetScale(pckId), out double value);
                // The value is converted through the selected aux input even when parsing failed,
                // so the caller must check the returned flag rather than the value.
                extraValue = new GenericValue(AuxInputSelected.ConvertAuxValue((float) value));
                return success;
            }
            
            // NaN marks a missing package. ParseStatus passes it on as the temperature.
            extraValue = new GenericValue(double.NaN);
            return false;

        }

        /// <summary>
        /// Bipot and main current reads differ only in the package ID given to ReadCurrent4.
        /// </summary>
        internal bool TryReadBipotCurrent(string[] packages, out CurrentReading val, ReadingStatus status, int index)
        {
            return ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs.CURRENT_BIPOT, packages, out val, status, index);
        }

        internal bool TryReadCurrentReading(string[] packages, out CurrentReading val, ReadingStatus status, int index)
        {
            return ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs.CURRENT, packages, out val, status, index);
        }

        internal bool TryReadPinMask(string[] packages, out uint pin)
        {
            // A missing package leaves val at 0, so pin becomes 0 and success is false.
            bool success = TryParsePackedInt(packages, MethodScriptDeviceCapabilities.PckIDs.PIN_MSK, out int val);
            // In the default unchecked context a negative parsed value wraps, e.g. -1 becomes
            // 4294967295.
            pin = (uint)val;
            return success;
        }

        internal bool TryParsePackedInt(string[] packages, MethodScriptDeviceCapabilities.PckIDs id, out int val)
        {
            string package = FindPackage(id, packages, 1);

            if (package != null)
            {
                // Skips the first two characters and parses the next seven as hex, then removes
                // _varOffset. For example, "xx0000010" gives 16 minus _varOffset. Seven hex digits
                // fit in int, but the package must be at least nine characters long or Substring
                // throws.
                val = Convert.ToInt32(package.Substring(2, 7), 16) - _varOffset;
                return true;
            }
            else
            {
                val = 0;
                return false;
            }
        }

        internal override string ReadDeviceInfo(Buffer flushBytes = null)
        {
            // Waits up to 10000 ms for a reply that starts with 'P' and ends with a newline.
            return ReadResponseWithTimeout('P', '\n', 10000, true, flushBytes, true);
            
        }

        internal override async Task<string> ReadDeviceInfoAsync(Buffer flushBytes = null)
        {
            return await ReadResponseWithTimeoutAsync('P', '\n', 10000, true, flushBytes, true);
        }

        internal override Status ParseMeasurement(Method method, Buffer flushBytes = null)
        {
            // Uses the same 'P'…newline read as ReadDeviceInfo. A null or empty reply yields a
            // null Status, so callers must treat null as "no packet".
            string strData = ReadResponseWithTimeout('P', '\n', 10000, true, flushBytes, true);

            if (string.IsNullOrEmpty(strData))
                return null;
            else
                return ParseStatus(strData);
        }

        internal override async Task<Status> ParseMeasurementAsync(Method method, Buffer flushBytes = null)
        {
            string strData = await ReadResponseWithTimeoutAsync('P', '\n', 10000, true, flushBytes, true);

            if (string.IsNullOrEmpty(strData))
                return null;
            else
                return ParseStatus(strData);
        }

        /// <summary>
        /// Splits the packet into ID-tagged sub-packages and reads them in a fixed order: potential
        /// (which may also fill currentWE), main current, bipot current, then aux input 0 as
        /// temperature. Any that are absent fall back to their helper's default.
        /// </summary>
        internal Status ParseStatus(string data)
        {
            string[] split = data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            double currentWE = 0;
            VoltageReading potential;
            // These instances are replaced, because both variables are passed as out arguments
            // below.
            CurrentReading current = new CurrentReading();
            CurrentReading bipotCurrent = new CurrentReading();

            ApplyPotentialReadings(split, out potential, ref currentWE);
            ReadCurrentById(split, out current, ReadingStatus.Unknown, 1);
            TryReadBipotCurrent(split, out bipotCurrent, ReadingStatus.Unknown, 1);

            // Aux channel 0 is read as temperature. It ends up NaN when its package is absent.
            TryReadAuxValue(split, out GenericValue temperature, 0);

            return new Status(
                    potential,
                    current,
                    bipotCurrent,    //Bipot WE 
                    0,
                    currentWE,
                    this.PretreatmentPhase,
                    Capabilities,
                    null,
                    temperature.Value);
        }

        /// <summary>
        /// Picks the value for currentWE. Without a WE potential package, the applied potential is
        /// used and currentWE comes from the current package. In galvanostatic mode, currentWE
        /// takes the parsed WE potential. Otherwise, with the cell on, it takes the current. In any
        /// other case it keeps the caller's value, which is 0 when called from ParseStatus.
        /// </summary>
        private void ApplyPotentialReadings(string[] split, out VoltageReading potential, ref double currentWE)
        {
            if (!TryReadWorkingElectrodePotential(split, out potential, ReadingStatus.Unknown, 1))
            {
                ReadAppliedPotential(split, out potential, ReadingStatus.Unknown);
                // Only the first current package is parsed. A value that fails to parse gives 0
                // through GetValueOrDefault.
                ParseValue(FindPackage(MethodScriptDeviceCapabilities.PckIDs.CURRENT, split, 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), out double? current);
                currentWE = current.GetValueOrDefault();
            }
            else if (_pgStatMode == MethodScript.PGStatModes.GalvanoStatic)
            {
                ParseValue(FindPackage(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE, split, 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), out double? potentialWE);
                currentWE = potentialWE.GetValueOrDefault();
            }
            else if (IsCellOn)
            {
                ParseValue(FindPackage(MethodScriptDeviceCapabilities.PckIDs.CURRENT, split, 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), out double? current);
                currentWE = current.GetValueOrDefault();
            }
        }

        /// <summary>
        /// The range digit sits at offset 15, so the package must be at least 16 characters long. A
        /// non-numeric character or a byte that CurrentRange rejects with InvalidCRByte returns
        /// null instead of throwing.
        /// </summary>
        protected internal CurrentRange GetCurrentRangeFromPackage(string package)
        {
            CurrentRange cr = null;
            if (sbyte.TryParse(package.Substring(15, 1), out sbyte currentRange))
                try
                {
                    cr = new CurrentRange(currentRange);
                }
                catch (CurrentRange.InvalidCRByte) { }

            return cr;
        }

        public override bool CheckDeviceStatus(out string errorStr)
        {
            // Always reports success with an empty error string and does not query the device.
            errorStr = string.Empty;
            return true;
        }

        public override async Task<string> CheckDeviceStatusAsync()
        {
            // Returns null without any device query.
            return null;
        }

        #endregion

        #region present

        /// <summary>
        /// Gets or sets the interval time in milliseconds between sending the idling packets, has an effect when
        /// the device is on and idle.
        /// </summary>
        public static double IdlePacketIntervalTimeMilliseconds
        {
            get
            {
                return defaultIdlePeriodMs;
            }
            // The backing field is static, so a change made here affects the idle timing of every
            // connection instance.
            protected set
            {
                defaultIdlePeriodMs = value;
            }
        }

        /// <summary>
        /// Meant to be polled. It sends an idle package only in background mode, in the Idle state,
        /// and once more than the interval has passed since lastDeviceTime. With a 500 ms interval
        /// and the last contact 600 ms ago, it sends. Math.Abs also lets a lastDeviceTime in the
        /// future trigger a send.
        /// </summary>
        public override void ProcessData()
        {
            if (_mode == CommMode.background && State == CommManager.DeviceState.Idle && Math.Abs((DateTime.Now - lastDeviceTime).TotalMilliseconds) > IdlePacketIntervalTimeMilliseconds)
                SendIdlePackageMScript();
        }

        public override async Task ProcessDataAsync()
        {
            if (_mode == CommMode.background && State == CommManager.DeviceState.Idle && Math.Abs((DateTime.Now - lastDeviceTime).TotalMilliseconds) > IdlePacketIntervalTimeMilliseconds)
                await SendIdlePackageMScriptAsync();
        }

        protected override void ret_EndMeasurement(object sender, EventArgs e)
        {
            // The cast gives null for other senders, which skips the bipot update. The mode is
            // copied only when the cell stays on and the method asked for the bipot WE value.
            // Later bipot setter scripts read BiPotMode.
            ActiveMeasurement activeMeasurement = sender as ActiveMeasurement;
            if (activeMeasurement != null && activeMeasurement.Method.CellOnAfterMeasurement && (activeMeasurement.Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                this.BiPotMode = activeMeasurement.Method.BipotModePS;
            // The base handler runs after the mode update, so anything it triggers already sees
            // the new mode.
            base.ret_EndMeasurement(sender, e);
        }

        #endregion

        #region bipot options

        /// <summary>
        /// True if device (bipot) is on, false otherwise.
        /// </summary>
        public override bool IsBipotOn
        {
            get
            {
                return bipotOn;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies once.
                bool changed = (bipotOn != value);
                bipotOn = value;
                if (changed) OnPropertyChanged("IsBipotOn");
            }
        }

        /// <summary>
        /// BiPot mode selected
        /// </summary>
        public Method.EnumCalnoRenBipotMode BiPotMode
        {
            get
            {
                return bipotMode;
            }
            set
            {
                bipotMode = value;
            }
        }

        /// <summary>
        /// Accessors for the bias potential field that the bipot setter scripts send.
        /// </summary>
        internal float GetBipotPotentialValue()
        {
            return bipotPotential;
        }
        internal void SetBipotPotentialValue(float val)
        {
            bipotPotential = val;
        }

        /// <summary>
        /// Stores the state first, because the PGStatScript below reads it back through properties.
        /// Turning the bipot on forces LowSpeed and channel Ch0. A mode different from the current
        /// one leaves IsBipotOn false even when bipotOn is true. For example, switching mode while
        /// the bipot is on sends a script with the bipot off and the new mode. The script is always
        /// built for Ch0 and NaN as its seventh argument.
        /// </summary>
        private void ApplyBiPotSettings(bool bipotOn, Method.EnumCalnoRenBipotMode mode, CurrentRange cr, float val)
        {
            PGStatMode = bipotOn ? MethodScript.PGStatModes.LowSpeed : PGStatMode; //When turning on bipot cell must be on too, and so high speed mode is not suported
            PGStatChannel = bipotOn ? PotentionstatChannels.Ch0 : PGStatChannel;
            bool modeChanged = BiPotMode != mode;
            BiPotMode = mode;
            IsBipotOn = bipotOn && !modeChanged;
            BiPotCurrentRange = cr;
            SetBipotPotentialValue(val);
            MethodScript method = new PGStatScript(
                this.DeviceCapabilities,
                PGStatMode,
                IsCellOn,
                GetCurrentRange(),
                null,
                LastPotentialSet,
                float.NaN,
                Bandwidth,
                PotentionstatChannels.Ch0,
                IsBipotOn,
                BiPotMode,
                BiPotCurrentRange,
                GetBipotPotentialValue());
            // Sends the full cell configuration, not just the bipot part, so every stored setting
            // is re-applied on each bipot change.
            StartSetterMethodScript(method.ToString(), _timeOutInMilliSeconds);

        }

        /// <summary>
        /// Same steps and rules as ApplyBiPotSettings; only the send is awaited.
        /// </summary>
        private async Task ApplyBiPotSettingsAsync(bool bipotOn, Method.EnumCalnoRenBipotMode mode, CurrentRange cr, float val)
        {
            PGStatMode = bipotOn ? MethodScript.PGStatModes.LowSpeed : PGStatMode; //When turning on bipot cell must be on too, and so high speed mode is not suported
            PotentionstatChannels channel = bipotOn ? PotentionstatChannels.Ch0 : PGStatChannel;
            PGStatChannel = channel;
            bool modeChanged = BiPotMode != mode;
            BiPotMode = mode;
            IsBipotOn = bipotOn && !modeChanged;
            BiPotCurrentRange = cr;
            SetBipotPotentialValue(val);
            MethodScript method = new PGStatScript(
                this.DeviceCapabilities,
                PGStatMode,
                IsCellOn,
                GetCurrentRange(),
                null,
                LastPotentialSet,
                float.NaN,
                Bandwidth,
                PotentionstatChannels.Ch0,
                IsBipotOn,
                BiPotMode,
                BiPotCurrentRange,
                GetBipotPotentialValue());
            await StartSetterMethodScriptAsync(method.ToString(), _timeOutInMilliSeconds);
        }

        /// <summary>
        /// Sets the bipot potential (V_Bias)
        /// </summary>
        /// <param name="val"></param>
        public override void SetBiPotPotential(float val)
        {
            // Keeps the on/off state, mode and range, and changes only the bias. Because the mode
            // is unchanged, IsBipotOn stays as it was.
            ApplyBiPotSettings(IsBipotOn, BiPotMode, BiPotCurrentRange, val);
        }

        /// <summary>
        /// Sets the bipot potential (V_Bias)
        /// </summary>
        /// <param name="val"></param>
        public override async Task SetBiPotPotentialAsync(float val)
        {
            await ApplyBiPotSettingsAsync(IsBipotOn, BiPotMode, BiPotCurrentRange, val);
        }

        public override void SetBiPotOff()
        {
            // Keeps mode, range and bias in the fields, so a later on-call restores them.
            ApplyBiPotSettings(false, BiPotMode, BiPotCurrentRange, GetBipotPotentialValue());
        }

        public override async Task SetBiPotOffAsync()
        {
            await ApplyBiPotSettingsAsync(false, BiPotMode, BiPotCurrentRange, GetBipotPotentialValue());
        }

        public override void SetBiPotOnAndCR(CurrentRange cr)
        {
            // Turns the bipot on with a new range while keeping the stored mode and bias.
            ApplyBiPotSettings(true, BiPotMode, cr, GetBipotPotentialValue());
        }

        public override async Task SetBiPotOnAndCRAsync(CurrentRange cr)
        {
            await ApplyBiPotSettingsAsync(true, BiPotMode, cr, GetBipotPotentialValue());
        }

        public override void SetPSBiPotMode(Method.EnumCalnoRenBipotMode mode)
        {
            // Passing a different mode goes through the mode-change path in ApplyBiPotSettings, so
            // IsBipotOn ends up false.
            ApplyBiPotSettings(IsBipotOn, mode, BiPotCurrentRange, GetBipotPotentialValue());
        }

        public override async Task SetPSBiPotModeAsync(Method.EnumCalnoRenBipotMode mode)
        {
            await ApplyBiPotSettingsAsync(IsBipotOn, mode, BiPotCurrentRange, GetBipotPotentialValue());
        }

        /// <summary>
        /// Reads the current with DAC of the bipot channel.
        /// </summary>
        /// <returns></returns>
        public override double ReadBiPotCurrent()
        {
            MethodScript method = new BipotCurrentScript2(DeviceCapabilities);
            // Waits up to five times the standard timeout, passing twice the standard timeout as
            // the last argument.
            string ret = StartGetterMethodScript(method.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            CurrentReading status;
            // The first and last characters of the reply are stripped and the rest is parsed as a
            // single package. A reply shorter than two characters throws from Substring.
            TryReadBipotCurrent(new string[] { ret.Substring(1, ret.Length - 2) }, out status, ReadingStatus.Unknown, 1);
            // The float cast limits the result to single precision before it is widened back to
            // double.
            double res = (float)status.ValueInRange;

            return res;
        }

        /// <summary>
        /// Reads the current with DAC of the bipot channel.
        /// </summary>
        /// <returns>Current in current units.</returns>
        public override async Task<double> ReadBiPotCurrentAsync()
        {
            MethodScript method = new BipotCurrentScript2(DeviceCapabilities);
            string ret = await StartGetterMethodScriptAsync(method.ToString(), _timeOutInMilliSeconds * 5, false, _timeOutInMilliSeconds * 2);
            CurrentReading status;
            TryReadBipotCurrent(new string[] { ret.Substring(1, ret.Length - 2) }, out status, ReadingStatus.Unknown, 1);
            double res = (float)status.ValueInRange;

            return res;
        }

        #endregion

        #region device specific comands

        public override void Reset()
        {
            try
            {
                // Writes 0 to the runtime configuration register. Any exception is swallowed, so
                // Reset never throws.
                SetReg((byte)MSDeviceReg.REG_RUNTIME_CFG, 0x0, -1);
            }
            catch { }
        }

        public override async Task ResetAsync()
        {
            try
            {
                await SetRegAsync((byte)MSDeviceReg.REG_RUNTIME_CFG, 0x0, -1);
            }
            catch { }
        }

        public override void SetCommMode(CommMode mode)
        {
            // Only stores the mode; ProcessData reads it to decide whether to send idle packages.
            _mode = mode;
        }

        public override async Task SetCommModeAsync(CommMode mode)
        {
            _mode = mode;
        }

        /// <summary>
        /// Reads the current potential from the device, the return value is in units of volt.
        /// </summary>
        /// <returns>Current potential in volt.</returns>
        public override float ReadPotential()
        {
            float val = ReadADChannelPotential(Capabilities.ChannelPotential);
            return val;
        }

        /// <summary>
        /// Reads the current potential from the device, the return value is in units of volt.
        /// </summary>
        /// <returns>Current potential in volt.</returns>
        public override async Task<float> ReadPotentialAsync()
        {
            float val = await ReadADChannelPotentialAsync(Capabilities.ChannelPotential);
            return val;
        }

        /// <summary>
        /// The potential is recorded before the script is sent, so it is stored even if sending
        /// throws.
        /// </summary>
        public override void SetPotential(float val)
        {
            _lastPotentialSet = val;
            MethodScript method = new PotentialSetting(DeviceCapabilities, val);
            StartSetterMethodScript(method.ToString(), _timeOutInMilliSeconds);
        }

        public virtual void SetPotentialNoRange(float val)
        {
            _lastPotentialSet = val;
            MethodScript method = new PotentialNoRangeScript(DeviceCapabilities, val);
            // Uses a fixed 500 ms timeout instead of _timeOutInMilliSeconds.
            StartSetterMethodScript(method.ToString(), 500);
        }

        public override async System.Threading.Tasks.Task SetPotentialAsync(float val)
        {
            _lastPotentialSet = val;
            MethodScript method = new PotentialSetting(DeviceCapabilities, val);
            await StartSetterMethodScriptAsync(method.ToString(), _timeOutInMilliSeconds);
        }

        public int[] GetSupportedTechniquesMS()
        {
            // Sends L0 and waits for a reply that starts with 'C' and ends with a newline. A reply
            // starting with '!' is turned into NotSupportedException.
            WriteMessage("L0");
            string ret = ReadResponseWithTimeout('C', '\n', _timeOutInMilliSeconds, true, null, false);
            if (ret.StartsWith("!")) //Error
                throw new NotSupportedException("Connected device does not recognize the command L0, try updating to firmware to a newer version. Error: " + ret + ".");

            return ParseTechniques(ret);
        }
        /// <summary>
        /// Provides a list of supported measurement techniques.
        /// </summary>
        /// <returns></returns>
        public async Task<int[]> GetSupportedTechniquesMSAsync()
        {
            await WriteMessageAsync("L0");
            string ret = await ReadResponseWithTimeoutAsync('C', '\n', _timeOutInMilliSeconds, true, null, false);
            if (ret.StartsWith("!")) //Error
                throw new NotSupportedException("Connected device does not recognize the command L0, try updating to firmware to a newer version. Error: " + ret + ".");

            return ParseTechniques(ret);
        }

        /// <summary>
        /// Parses the output of L0 command, returns a list of the measurement type ids supported.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private int[] ParseTechniques(string config)
        {
            // The reply's last 16 hex characters give T0 (bits 0–63), and the 16 before them give
            // T1 (bits 64–127). The reply must be at least 32 characters long or Substring throws.
            List<int> techniqueIDs = new List<int>();
            ulong T0 = UInt64.Parse(config.Substring(config.Length - 16), NumberStyles.HexNumber);
            ulong T1 = UInt64.Parse(config.Substring(config.Length - 32, 16), NumberStyles.HexNumber);

            // Each listed ID is tested against its mapped bit. IDs 11 and 16 are never tested, so
            // they never appear.
            AddTechniqueIfSupported(0, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(1, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(2, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(3, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(4, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(5, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(7, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(8, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(9, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(10, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(12, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(13, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(14, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(17, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(18, T0, T1, techniqueIDs);
            AddTechniqueIfSupported(6, T0, T1, techniqueIDs);

            // IDs 15, 19 and 10 are appended without checking the masks, so 10 is in the result
            // even when its bit is clear.
            techniqueIDs.Add(15);

            techniqueIDs.Add(19);

            techniqueIDs.Add(10);

            return techniqueIDs.ToArray();
        }

        /// <summary>
        /// Maps the technique ID to a bit index and tests that single bit. Index 3 checks T0 &amp;
        /// 0x8, and index 70 checks bit 6 of T1. Indexes of 128 or above always return false.
        /// </summary>
        private bool AddTechniqueIfSupported(int measTypeID, ulong T0, ulong T1, List<int> techniqueIDs)
        {
            int bitIdx = DeviceCapabilities.TechniqueNumberMethodSCRIPTCommandMapping[measTypeID];
            if (bitIdx < 64 && (T0 & (((ulong)1) << bitIdx)) == (((ulong)1) << bitIdx))
            {
                techniqueIDs.Add(measTypeID);
                return true;
            }
            else if (bitIdx >= 64 && bitIdx < 128 && (T1 & (((ulong)1) << (bitIdx - 64))) == (((ulong)1) << (bitIdx - 64)))
            {
                techniqueIDs.Add(measTypeID);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same logic as GetSupportedTechniquesMSAsync.
        /// </summary>
        public async Task<int[]> GetSupportedTechniquesAsyncMS()
        {
            await WriteMessageAsync("L0");
            string ret = await ReadResponseWithTimeoutAsync('C', '\n', _timeOutInMilliSeconds, true, null, false);
            if (ret.StartsWith("!")) //Error
                throw new NotSupportedException("Connected device does not recognize the command L0, try updating to firmware to a newer version. Error: " + ret + ".");

            return ParseTechniques(ret);
        }

        public override async Task<double[]> CalibrateResultAsync()
        {
            // Returns null and does not query the device.
            return null;
        }

        /// <summary>
        /// Calibrates the instrument.
        /// </summary>
        public override void Calibrate()
        {
            try
            {
                // SetterSent is cleared before the register writes. The two writes are sent in
                // order, and only the second gets the 80000 ms timeout.
                SetterSent = false;
                SetReg(0x2, 0x12345678);
                SetReg(0x83, 0x432D0005, 80000); // The board is calibrating, set long timeout
            }
            catch (Exception ex)
            {
                // Failures are reported through OnCommError rather than thrown to the caller.
                OnCommError(ex);
            }
        }

        public override async Task CalibrateAsync()
        {
            try
            {
                SetterSent = false;
                await SetRegAsync(0x2, 0x12345678);
                await SetRegAsync(0x83, 0x432D0005, 80000); // The board is calibrating, set long timeout
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
        }

        public override float ReadCurrent()
        {
            float val = ReadADChannelCurrent(Capabilities.ChannelCurrent);
            return val;
        }

        public override async Task<float> ReadCurrentAsync()
        {
            float val = await ReadADChannelCurrentAsync(Capabilities.ChannelCurrent);
            return val;
        }

        public override void SetCurrent(double val)
        {
            // The requested current is stored before any mode change or send, so it is recorded
            // even if those throw.
            _lastCurrentSet = (float)val;

            // Switches to galvanostatic and re-applies the cell settings only if not already in
            // that mode, so repeated calls send just the current script.
            if (PGStatMode != MethodScript.PGStatModes.GalvanoStatic)
            {
                PGStatMode = MethodScript.PGStatModes.GalvanoStatic;
                ApplyCellSettings();
            }

            // The value is scaled by the active range factor and 1e-6. For example, 2 with factor
            // 10 gives 2e-5.
            MethodScript method = new CurrentSetScript(DeviceCapabilities, (float)val * GetCurrentRange().Factor * 1e-6f);

            StartSetterMethodScript(method.ToString(), _timeOutInMilliSeconds);
        }

        public override Task SetCurrentAsync(double val)
        {
            _lastCurrentSet = (float)val;

            if (PGStatMode != MethodScript.PGStatModes.GalvanoStatic)
            {
                PGStatMode = MethodScript.PGStatModes.GalvanoStatic;
                // The mode switch runs synchronously before the returned task is created.
                ApplyCellSettings();
            }

            MethodScript method = new CurrentSetScript(DeviceCapabilities, (float)val * GetCurrentRange().Factor * 1e-6f);

            return StartSetterMethodScriptAsync(method.ToString(), _timeOutInMilliSeconds);
        }

        public override void SetExternalOutput(float val)
        {
            // The value is stored before the output script is sent.
            SetStoredFloat(val);
            ExternalOutputScript method = new ExternalOutputScript(DeviceCapabilities, val);
            StartSetterMethodScript(method.ToString(), _timeOutInMilliSeconds);
        }

        public override Task SetExternalOutputAsync(float val)
        {
            SetStoredFloat(val);
            ExternalOutputScript method = new ExternalOutputScript(DeviceCapabilities, val);
            return StartSetterMethodScriptAsync(method.ToString(), _timeOutInMilliSeconds);
        }

        public override ActiveMeasurement Measure(Method clonedMethod, int channel, int muxchannel, MeasType measType)
        {
            // Clears per-measurement state, then takes the potentiostat mode and channel from the
            // cloned method before any device traffic.
            measureIndex = 0;
            isIdleSuspended = false;
            channelSelected = false;
            PGStatMode = clonedMethod.PGStatMode;
            PGStatChannel = clonedMethod.SelectedPotentiostatChannel;

            // Mux settings and the mux channel are sent only for a protocol mux. A muxchannel of
            // -1 means no channel is selected.
            if (clonedMethod.MuxMethod != MuxMethod.None && Capabilities.MuxType == MuxType.Protocol)
                SetMuxSettings(Capabilities.MuxType, clonedMethod.MuxSett);
            if (Capabilities.MuxType == MuxType.Protocol && muxchannel != -1)
                SetMuxChannel(muxchannel);

            //Disable bipot if device not in instrument
            if (!Capabilities.EnableBipot && (clonedMethod.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                clonedMethod.ExtraValueMsk &= ~ExtraValueMask.BipotWE;

            ActiveMeasurement activeMeasurement = clonedMethod.ReceiveMeasurementMS(this, muxchannel, measType, null);

            // The channel is set only after the method has returned the measurement.
            activeMeasurement.Channel = channel;


            return activeMeasurement;
        }

        /// <summary>
        /// Same steps as Measure, except that the mux channel is selected asynchronously while the
        /// mux settings call stays synchronous.
        /// </summary>
        public override async Task<ActiveMeasurement> MeasureAsync(Method clonedMethod, int channel, int muxchannel, MeasType measType, TaskBarrier taskBarrier = null)
        {
            measureIndex = 0;
            isIdleSuspended = false;
            channelSelected = false;
            PGStatMode = clonedMethod.PGStatMode;
            PGStatChannel = clonedMethod.SelectedPotentiostatChannel;

            if (clonedMethod.MuxMethod != MuxMethod.None && Capabilities.MuxType == MuxType.Protocol)
                SetMuxSettings(Capabilities.MuxType, clonedMethod.MuxSett);
            if (Capabilities.MuxType == MuxType.Protocol && muxchannel != -1)
                await SetMuxChannelAsync(muxchannel);

            //Disable bipot if device not in instrument
            if (!Capabilities.EnableBipot && (clonedMethod.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                clonedMethod.ExtraValueMsk &= ~ExtraValueMask.BipotWE;

            // Unlike Measure, this passes the barrier to the method.
            ActiveMeasurement activeMeasurement = await clonedMethod.ReceiveMeasurementMSAsync(this, muxchannel, measType, null, taskBarrier);

            activeMeasurement.Channel = channel;


            return activeMeasurement;
        }

        #endregion
    }
}
