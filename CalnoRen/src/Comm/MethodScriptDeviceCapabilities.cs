/*
 * Describes what MethodSCRIPT instruments share and turns enum values into script text.
 * MSScriptCommand looks a command up in the Words table to get its word. GetPckChar and its
 * aliases look a package id up in Codes to get its two-character code, and TryPckIDFromString
 * scans Codes in reverse to parse one. Model subclasses supply the abstract limits, ranges and
 * setters, which the Apply overrides forward to. The register-based conversions inherited from the
 * base class throw here, because these instruments take values as script text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalnoRen.Comm;

namespace CalnoRen.Devices
{
    /// <summary>
    /// Capabilities shared by the instruments that are driven by MethodSCRIPT: the script
    /// commands, the variable (package) ids of the data packages and the techniques the firmware
    /// reports.
    /// </summary>
    public abstract class MethodScriptDeviceCapabilities : DeviceCapabilities
    {
        /// <summary>Script commands; each maps to its command word through MSScriptCommand.</summary>
        public enum MSCommands
        {
            /// <summary>
            /// Members after Unknown take consecutive values in declaration order, so inserting one
            /// in the middle shifts the number of every later member. The script text comes from
            /// the Words table, not from these numbers.
            /// </summary>
            Unknown = 0,
            BeginScript, EndScript, DeclareVariable, DeclareArray, SetVariableValue, CopyVariable,
            AddVariable, SubtractVariable, MultiplyVariable, DivideVariable, ArraySet, SetArrayElement,
            GetValue, BeginLoop, EndLoop, BreakLoop, If, Else, EndIf, Wait, AwaitInterval, Tick, TickReset,
            TimerStart, TimerGet, TimerSetInterval, GetExpTime, OnFinished, RepeatCommands,
            SetPGStatMode, SetPGStatChannel, SetMaxBandwidth, SetRange, SetRangeMinMax, SetAutoRanging,
            SetCellPotential, SetCellCurrent, SetCellOn, SetCellOff, SetBipotPotential, SetBiPotMode,
            SetiRCompensation, SetScanDir, SetInterval, SetAcquisitionFracAutoAdjust, SetChannelSync,
            SetMuxChannel, MuxConfig, ConfigGPIO, SetGPIO, ISTrimEnable, Hibernate,
            SendPacketHeader, SendPacketVariable, SendPacketArray, SendPacketRange, SendPacketTrailer, SendString,
            MeasureDataPoint, LinearSweepVoltammetry, DifferentialPulseVoltammetry, SquareWaveVoltammetry,
            NormalPulseVoltammetry, ACVoltammetry, CyclicVoltammetry, FastCyclicVoltammetry,
            ChronoAmperometry, ChronoAmperometryAlternatingMux, FastAmperometry, PulsedAmperometricDetection,
            ChronoPotentiometry, ChronoPotentiometryAlternatingMux, LinearSweepPotentiometry,
            StrippingChronopotentiometry, OpenCircuitPotentiometry, OpenCircuitPotentiometryAlternatingMux,
            ElectrochemicalImpedanceSpectroscopy, GalvanostaticElectrochemicalImpedanceSpectroscopy,
            DualElectrochemicalImpedanceSpectroscopy,
            FileOpen, FileClose, FileSetMode, SaveOnDevice, SetScriptOutput,
            LoadScript, LoadScriptFromSerial, LoadScriptToNVM, RunScript, TestScript, GetMethod, ReadMemory,
            Abort, Add,
        }

        /// <summary>Variable types of the values in a data package.</summary>
        public enum PckIDs
        {
            /// <summary>
            /// As with MSCommands, the numbers are implicit and follow declaration order. The text
            /// form of each id is its entry in the Codes table, which has an entry for every
            /// member.
            /// </summary>
            UNKNOWN = 0,
            POTENTIAL_WE_RE, POTENTIAL_WE_CE, POTENTIAL_WE_SE2, POTENTIAL_SE2_RE, POTENTIAL_RE_SE2, POTENTIAL_SE_SE2,
            APPLIED_POTENTIAL, CURRENT, APPLIED_CURRENT, CURRENT_FORWARD, CURRENT_REVERSE, CURRENT_BIPOT,
            CELL_FREQUENCY, ZREAL, ZIMAG, CURRENT_EIS_AC, CURRENT_EIS_DC, POTENTIAL_EIS_AC, POTENTIAL_EIS_DC,
            CURRENT_EIS_TDD, POTENTIAL_EIS_TDD, SAMPLING_RATE_TDD,
            BIPOT_CURRENT_EIS_AC, BIPOT_CURRENT_EIS_DC, BIPOT_EIS_TDD, BIPOT_ZREAL, BIPOT_ZIMAG,
            SEVSE2_ZREAL, SEVSE2_ZIMAG, SEVSE2_POTENTIAL_EIS_AC, SEVSE2_POTENTIAL_EIS_DC, SEVSE2_EIS_TDD,
            REVSE2_ZREAL, REVSE2_ZIMAG, REVSE2_POTENTIAL_EIS_AC, REVSE2_POTENTIAL_EIS_DC, REVSE2_EIS_TDD,
            TIME, LOOPINDEX, COUNT, MISC_GENERIC1, PIN_MSK, AIN0, AIN1, AIN2, DERIVATIVE_DTIME_DPOTENTIAL,
        }

        /// <summary>Technique (measurement loop) codes the device reports when a loop starts ("M" + hex code).</summary>
        public enum DeviceCapabilityCode
        {
            /// <summary>
            /// Values are explicit, so each keeps its number if members are added or reordered.
            /// </summary>
            Unknown = 0,
            LSV = 1, DPV = 2, SWV = 3, NPV = 4, ACV = 5, CV = 6, CA = 7, PAD = 8, FA = 9,
            CP = 10, OCP = 11, EIS = 12, GEIS = 13, SCP = 14, LSP = 15, FCV = 16, MPAD = 17, DUALEIS = 18,
        }

        /// <summary>First character of the metadata fields that follow a value in a package.</summary>
        public enum MetaFieldIndex
        {
            /// <summary>
            /// Values run from 1 to 5; default(MetaFieldIndex) is 0 and matches no member.
            /// </summary>
            MIN_MAX_BIT = 1,
            ADC_RANGE_BIT = 2,
            TIMING_BIT = 3,
            DURATION = 4,
            ANALOG_STATUS_BIT = 5,
        }


        /// <summary>Separator of the lines of a multi-line reply.</summary>
        public const string ResponseDelimiter = "\n";

        /// <summary>First character of an error reply.</summary>
        public char ErrorIndicator => '!';

        /// <summary>Length of a value package: two id characters, seven hex digits, one SI prefix.</summary>
        public const int PackageLength = 10;

        /// <summary>
        /// Shared by all instances. Several commands share a word: TimerGet and Tick both give
        /// "timer_get", the three load commands give "l", and SetInterval and TimerSetInterval give
        /// "set_int". So the table cannot be read backwards to recover the command. EndScript and
        /// Unknown map to an empty string, so they contribute no command word.
        /// </summary>
        private static readonly Dictionary<MSCommands, string> Words = new Dictionary<MSCommands, string>
        {
            { MSCommands.Unknown, string.Empty },
            { MSCommands.BeginScript, "e" }, { MSCommands.EndScript, string.Empty },
            { MSCommands.DeclareVariable, "var" }, { MSCommands.DeclareArray, "array" },
            { MSCommands.SetVariableValue, "store_var" }, { MSCommands.CopyVariable, "copy_var" },
            { MSCommands.AddVariable, "add_var" }, { MSCommands.SubtractVariable, "sub_var" },
            { MSCommands.MultiplyVariable, "mul_var" }, { MSCommands.DivideVariable, "div_var" },
            { MSCommands.ArraySet, "array_set" }, { MSCommands.SetArrayElement, "array_set" },
            { MSCommands.GetValue, "array_get" }, { MSCommands.BeginLoop, "loop" }, { MSCommands.EndLoop, "endloop" },
            { MSCommands.BreakLoop, "breakloop" }, { MSCommands.If, "if" }, { MSCommands.Else, "else" },
            { MSCommands.EndIf, "endif" }, { MSCommands.Wait, "wait" }, { MSCommands.AwaitInterval, "await_int" },
            { MSCommands.Tick, "timer_get" }, { MSCommands.TickReset, "timer_start" },
            { MSCommands.TimerStart, "timer_start" }, { MSCommands.TimerGet, "timer_get" },
            { MSCommands.TimerSetInterval, "set_int" }, { MSCommands.GetExpTime, "get_time" },
            { MSCommands.OnFinished, "on_finished:" }, { MSCommands.RepeatCommands, "loop" },
            { MSCommands.SetPGStatMode, "set_pgstat_mode" }, { MSCommands.SetPGStatChannel, "set_pgstat_chan" },
            { MSCommands.SetMaxBandwidth, "set_max_bandwidth" }, { MSCommands.SetRange, "set_range" },
            { MSCommands.SetRangeMinMax, "set_range_minmax" }, { MSCommands.SetAutoRanging, "set_autoranging" },
            { MSCommands.SetCellPotential, "set_e" }, { MSCommands.SetCellCurrent, "set_i" },
            { MSCommands.SetCellOn, "cell_on" }, { MSCommands.SetCellOff, "cell_off" },
            { MSCommands.SetBipotPotential, "set_poly_we_e" }, { MSCommands.SetBiPotMode, "set_poly_we_mode" },
            { MSCommands.SetiRCompensation, "set_ir_comp" }, { MSCommands.SetScanDir, "set_scan_dir" },
            { MSCommands.SetInterval, "set_int" }, { MSCommands.SetAcquisitionFracAutoAdjust, "set_acquisition_frac_autoadjust" },
            { MSCommands.SetChannelSync, "set_channel_sync" }, { MSCommands.SetMuxChannel, "mux_set_channel" },
            { MSCommands.MuxConfig, "mux_config" }, { MSCommands.ConfigGPIO, "set_gpio_cfg" },
            { MSCommands.SetGPIO, "set_gpio" }, { MSCommands.ISTrimEnable, "set_is_trim" },
            { MSCommands.Hibernate, "hibernate" },
            { MSCommands.SendPacketHeader, "pck_start" }, { MSCommands.SendPacketVariable, "pck_add" },
            { MSCommands.SendPacketArray, "pck_add_array" }, { MSCommands.SendPacketRange, "pck_add_range" },
            { MSCommands.SendPacketTrailer, "pck_end" }, { MSCommands.SendString, "send_string" },
            { MSCommands.MeasureDataPoint, "meas" },
            { MSCommands.LinearSweepVoltammetry, "meas_loop_lsv" }, { MSCommands.DifferentialPulseVoltammetry, "meas_loop_dpv" },
            { MSCommands.SquareWaveVoltammetry, "meas_loop_swv" }, { MSCommands.NormalPulseVoltammetry, "meas_loop_npv" },
            { MSCommands.ACVoltammetry, "meas_loop_acv" }, { MSCommands.CyclicVoltammetry, "meas_loop_cv" },
            { MSCommands.FastCyclicVoltammetry, "meas_loop_fcv" }, { MSCommands.ChronoAmperometry, "meas_loop_ca" },
            { MSCommands.ChronoAmperometryAlternatingMux, "meas_loop_ca_alt_mux" }, { MSCommands.FastAmperometry, "meas_loop_fa" },
            { MSCommands.PulsedAmperometricDetection, "meas_loop_pad" }, { MSCommands.ChronoPotentiometry, "meas_loop_cp" },
            { MSCommands.ChronoPotentiometryAlternatingMux, "meas_loop_cp_alt_mux" }, { MSCommands.LinearSweepPotentiometry, "meas_loop_lsp" },
            { MSCommands.StrippingChronopotentiometry, "meas_loop_scp" }, { MSCommands.OpenCircuitPotentiometry, "meas_loop_ocp" },
            { MSCommands.OpenCircuitPotentiometryAlternatingMux, "meas_loop_ocp_alt_mux" },
            { MSCommands.ElectrochemicalImpedanceSpectroscopy, "meas_loop_eis" },
            { MSCommands.GalvanostaticElectrochemicalImpedanceSpectroscopy, "meas_loop_geis" },
            { MSCommands.DualElectrochemicalImpedanceSpectroscopy, "meas_loop_dual_eis" },
            { MSCommands.FileOpen, "file_open" }, { MSCommands.FileClose, "file_close" }, { MSCommands.FileSetMode, "file_set_mode" },
            { MSCommands.SaveOnDevice, "set_script_output" }, { MSCommands.SetScriptOutput, "set_script_output" },
            { MSCommands.LoadScript, "l" }, { MSCommands.LoadScriptFromSerial, "l" }, { MSCommands.LoadScriptToNVM, "l" },
            { MSCommands.RunScript, "r" }, { MSCommands.TestScript, "t" }, { MSCommands.GetMethod, "G" },
            { MSCommands.ReadMemory, "F" }, { MSCommands.Abort, "Z" }, { MSCommands.Add, "add_var" },
        };

        /// <summary>
        /// All forty-seven PckIDs members have an entry and no two entries share a code, so
        /// TryPckIDFromString maps a code back to exactly one id. UNKNOWN also owns a code, "aa".
        /// </summary>
        private static readonly Dictionary<PckIDs, string> Codes = new Dictionary<PckIDs, string>
        {
            { PckIDs.UNKNOWN, "aa" },
            { PckIDs.POTENTIAL_WE_RE, "da" }, { PckIDs.POTENTIAL_WE_CE, "dc" }, { PckIDs.POTENTIAL_WE_SE2, "dd" },
            { PckIDs.POTENTIAL_SE2_RE, "de" }, { PckIDs.POTENTIAL_RE_SE2, "df" }, { PckIDs.POTENTIAL_SE_SE2, "dg" },
            { PckIDs.APPLIED_POTENTIAL, "db" },
            { PckIDs.CURRENT, "ca" }, { PckIDs.APPLIED_CURRENT, "cb" }, { PckIDs.CURRENT_FORWARD, "cc" },
            { PckIDs.CURRENT_REVERSE, "cd" }, { PckIDs.CURRENT_BIPOT, "ce" },
            { PckIDs.CELL_FREQUENCY, "fa" }, { PckIDs.ZREAL, "za" }, { PckIDs.ZIMAG, "zb" },
            { PckIDs.CURRENT_EIS_AC, "ia" }, { PckIDs.CURRENT_EIS_DC, "ib" }, { PckIDs.POTENTIAL_EIS_AC, "ic" },
            { PckIDs.POTENTIAL_EIS_DC, "id" }, { PckIDs.CURRENT_EIS_TDD, "ie" }, { PckIDs.POTENTIAL_EIS_TDD, "if" },
            { PckIDs.SAMPLING_RATE_TDD, "ig" },
            { PckIDs.BIPOT_CURRENT_EIS_AC, "ja" }, { PckIDs.BIPOT_CURRENT_EIS_DC, "jb" }, { PckIDs.BIPOT_EIS_TDD, "jc" },
            { PckIDs.BIPOT_ZREAL, "jd" }, { PckIDs.BIPOT_ZIMAG, "je" },
            { PckIDs.SEVSE2_ZREAL, "ka" }, { PckIDs.SEVSE2_ZIMAG, "kb" }, { PckIDs.SEVSE2_POTENTIAL_EIS_AC, "kc" },
            { PckIDs.SEVSE2_POTENTIAL_EIS_DC, "kd" }, { PckIDs.SEVSE2_EIS_TDD, "ke" },
            { PckIDs.REVSE2_ZREAL, "la" }, { PckIDs.REVSE2_ZIMAG, "lb" }, { PckIDs.REVSE2_POTENTIAL_EIS_AC, "lc" },
            { PckIDs.REVSE2_POTENTIAL_EIS_DC, "ld" }, { PckIDs.REVSE2_EIS_TDD, "le" },
            { PckIDs.TIME, "ta" }, { PckIDs.LOOPINDEX, "tb" }, { PckIDs.COUNT, "tc" }, { PckIDs.MISC_GENERIC1, "ma" },
            { PckIDs.PIN_MSK, "mb" }, { PckIDs.AIN0, "ga" }, { PckIDs.AIN1, "gb" }, { PckIDs.AIN2, "gc" },
            { PckIDs.DERIVATIVE_DTIME_DPOTENTIAL, "mc" },
        };

        /// <summary>The command word of a script command.</summary>
        public virtual string MSScriptCommand(MSCommands command) => Words.TryGetValue(command, out var w) ? w : command.ToString();

        /// <summary>The two-character variable type of a package id, as used in scripts and packages.</summary>
        public static string GetPckChar(PckIDs id) => Codes[id];
        /// <summary>
        /// Like the aliases after it, this returns exactly what GetPckChar returns. Each therefore
        /// throws KeyNotFoundException for an id with no entry, such as an integer cast to PckIDs.
        /// </summary>
        public static string GetVarIDNumber(PckIDs id) => GetPckChar(id);
        public static string GetName(PckIDs id) => GetPckChar(id);
        public static string GetCodeString(PckIDs id) => GetPckChar(id);
        public static string GetPckID(PckIDs id) => GetPckChar(id);
        public static string GetPckIDString(PckIDs id) => GetPckChar(id);
        public static string GetVar(PckIDs id) => GetPckChar(id);
        public static string GetSingleId(PckIDs id) => GetPckChar(id);
        public static string Serialize(PckIDs id) => GetPckChar(id);

        /// <summary>Package id of an analog (auxiliary) input.</summary>
        public static PckIDs GetExtraChannelMeasurementPackage(int input) =>
            input switch { 1 => PckIDs.AIN1, 2 => PckIDs.AIN2, _ => PckIDs.AIN0 };

        /// <summary>
        /// Linear scan of the forty-seven entries with case-sensitive string equality. For example,
        /// "ca" finds CURRENT and returns true, while "CA" or null finds nothing, sets UNKNOWN and
        /// returns false. Because UNKNOWN owns "aa", parsing "aa" also yields UNKNOWN but returns
        /// true. Callers must therefore test the returned bool rather than compare the id with
        /// UNKNOWN.
        /// </summary>
        public static bool TryPckIDFromString(string code, out PckIDs id)
        {
            foreach (var kv in Codes)
            {
                if (kv.Value == code) { id = kv.Key; return true; }
            }
            // Assigned on the miss path because an out parameter must be set before the method
            // returns.
            id = PckIDs.UNKNOWN;
            return false;
        }

        /// <summary>Length of a value package of this id.</summary>
        public int GetLength(PckIDs id) => PackageLength;
        /// <summary>
        /// Both return PackageLength for every id, the same value as GetLength.
        /// </summary>
        public int GetSubPackageID(PckIDs id) => GetLength(id);
        public int GetScale(PckIDs id) => GetLength(id);

        /// <summary>The commands the firmware supports (set from its reply).</summary>
        public List<MSCommands> MSSupportedCommands { get; set; } = new List<MSCommands>();

        /// <summary>Technique id (Method.MethodID number) to its bit in the supported-techniques mask.</summary>
        public virtual Dictionary<int, int> TechniqueNumberMethodSCRIPTCommandMapping { get; } = new Dictionary<int, int>
        {
            { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 }, { 7, 7 }, { 8, 8 }, { 9, 9 },
            { 10, 10 }, { 11, 11 }, { 12, 12 }, { 13, 13 }, { 14, 14 }, { 15, 15 }, { 16, 16 }, { 17, 17 }, { 18, 18 }, { 19, 19 },
            { 20, 20 }, { 21, 21 }, { 22, 22 }, { 23, 23 }, { 24, 24 }, { 25, 25 },
        };

        /// <summary>Licence bits the firmware reported.</summary>
        public ulong Licence { get; set; }

        /// <summary>Name of the instrument as the transport reports it.</summary>
        public string ShortName { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 0, which the property's summary treats as no limit, until
        /// SetMaxSamplingRateTime stores a value.
        /// </summary>
        private float _maxSamplingRateTime;
        /// <summary>Shortest interval in ms the transport can stream; 0 for no limit.</summary>
        public float MaxSamplingRateTime => _maxSamplingRateTime;
        /// <summary>
        /// The only way to change MaxSamplingRateTime, since the property has no setter; the value
        /// is stored exactly as given.
        /// </summary>
        public void SetMaxSamplingRateTime(float ms) => _maxSamplingRateTime = ms;

        // The base's setters are reached under the names the MethodSCRIPT instruments use.
        internal override void ApplyVAuxLimit(float vaux) => SetMaxVAux(vaux);
        /// <summary>
        /// These overrides let shared code call the base class's Apply hooks while each model
        /// implements only the Set methods below. The string and the array are passed through
        /// unchanged.
        /// </summary>
        internal override void ApplyRemoteCommands(string commands) => SetSupportedCommands(commands);
        internal override void ApplySupportedMethods(int[] supportedMethods) => SetSupportedMethods(supportedMethods);

        /// <summary>
        /// A concrete model class must implement each of these, because the base class gives no
        /// default.
        /// </summary>
        internal abstract void SetMaxVAux(float a);
        internal abstract void SetSupportedCommands(string a);
        internal abstract void SetSupportedMethods(int[] a);
        /// <summary>
        /// The model's current ranges, keyed by an integer index.
        /// </summary>
        internal abstract Dictionary<int, CurrentRange> GetAvailableCurrentRanges();
        /// <summary>
        /// Models without an override throw NotImplementedException here, so callers should use
        /// this only on models that provide potential ranges.
        /// </summary>
        internal virtual Dictionary<int, PotentialRange> GetAvailablePotentialRanges() => throw new NotImplementedException();

        /// <summary>
        /// The two setters take line masks and the two Supported properties report masks; how they
        /// relate is left to each model.
        /// </summary>
        internal abstract void SetDigitalOutputLineMask(uint a);
        internal abstract void SetDigitalInputLineMask(uint a);
        public abstract uint SupportedDigitalOutputLineMask { get; }
        public abstract uint SupportedDigitalInputLineMask { get; }
        internal abstract void SetCellTypes(string[] a);

        /// <summary>
        /// Both directions of the channel-to-index conversion are model-specific. GetPGStatChannel
        /// and SupportedChannelsToMicroRSV go through them, so a model with different channel
        /// numbering only changes these two.
        /// </summary>
        internal abstract int GetChannelIndex(PotentionstatChannels channel);
        internal abstract PotentionstatChannels GetChannelFromIndex(int c);
        public PotentionstatChannels GetPGStatChannel(int channel) => GetChannelFromIndex(channel);

        /// <summary>
        /// There is one overload per range type, so a call resolves by the static type of its
        /// argument. Each model converts the range into its own numeric input range.
        /// </summary>
        public abstract double RangeToInputRange(CurrentRange cr);
        public abstract double RangeToInputRange(PotentialRange pr);

        /// <summary>
        /// Feature flags and timing limits that each model must state about its firmware.
        /// </summary>
        public abstract bool EnhancedFSCapabilities { get; }
        public abstract string MethodSCRIPTVersion { get; }
        public abstract bool SupportsEISTDD { get; }
        public abstract bool SupportsMainsFrequencyNoiseReduction { get; }
        public abstract bool SupportsExplicitVariableNames { get; }
        public abstract bool SupportsBipotAutoranging { get; }
        public abstract bool SupportsISStartingRange { get; }
        public abstract bool SupportsISTrim { get; }
        public abstract bool SupportsProgrammableTouchScreen { get; }
        public abstract float MinimumOfflineEISIntervalTime { get; }
        /// <summary>
        /// The result depends on nVars, the number of variables per sample. It returns a minimum
        /// time and a sample time, both in ms according to the tuple element names.
        /// </summary>
        public abstract (float min_time_ms, float sampletime_ms) MinSampleProcessingWindow(int nVars);
        public abstract float MinSampleProcessingWindowInternalStorage(int nVars);

        /// <summary>Shortest time (s) one sample takes at the bandwidth (Hz): one period of it.</summary>
        public float GetMinSamplePeriod(float bandwidth) => bandwidth > 0 ? 1f / bandwidth : 0f;
        /// <summary>
        /// SetCellDelay, DZero and LowestPossibleBandwidthCutoffFrequency all return
        /// GetMinSamplePeriod for the same bandwidth. For example, 40 Hz gives 0.025 s. A bandwidth
        /// of 0 or less gives 0 instead of the infinity a division by zero would produce.
        /// </summary>
        public float SetCellDelay(float bandwidth) => GetMinSamplePeriod(bandwidth);
        public float DZero(float bandwidth) => GetMinSamplePeriod(bandwidth);
        public float LowestPossibleBandwidthCutoffFrequency(float bandwidth) => GetMinSamplePeriod(bandwidth);

        /// <summary>Digital line modes and polarities the firmware reports.</summary>
        public uint SupportedLineModes { get; set; }
        /// <summary>
        /// Set independently of SupportedLineModes; nothing here checks the two against each other.
        /// </summary>
        public uint SupportedPolarities { get; set; }

        /// <summary>Digital line modes the firmware reports (control and supported masks).</summary>
        public uint DigitalLineModesSupportedControl { get; set; }
        /// <summary>
        /// Like the control mask above, this holds whatever value it was last set to, with no
        /// validation.
        /// </summary>
        public uint DigitalLineModesSupportedSupported { get; set; }

        /// <summary>Display names of the data types a script can send.</summary>
        public static class Resources
        {
            /// <summary>
            /// Public constants are inlined into the assemblies that use them, so a changed text
            /// reaches another assembly only when that assembly is rebuilt.
            /// </summary>
            public const string StringSamplerDC = "DC";
            public const string StringSamplerAC = "AC";
            public const string StringSamplerADCPotential1 = "Potential 1";
            public const string StringSamplerADCPotential2 = "Potential 2";
            public const string StringBatteryLevel = "Battery level";
            public const string StringExternalSignal = "External signal";
            public const string StringEISZ0 = "Z0";
            public const string StringEISZ = "Z";
            public const string StringEISPhase = "Phase";
            public const string StringEISZRe = "Z'";
            public const string StringEISZIm = "-Z''";
            public const string StringSamplerPotentialSubstrate = "Potential substrate";
            public const string StringEISCurrent = "Current";
            public const string StringEISYOffsetPotential = "Offset potential";
            public const string StringSamplerCurrentSubstrate = "Current substrate";
            public const string StringEISYBiPotentiostatCurrent = "Bipotentiostat current";
            public const string StringEISASVVOLTAGE = "Voltage A";
            public const string StringEISATVOLTAGE = "Voltage T";
            public const string StringEISAUVOLTAGE = "Voltage U";
            public const string StringEISCellFrequency = "Frequency";
            /// <summary>
            /// Ends with a space so a cycle number can be appended directly; "Cycle " + 3 gives
            /// "Cycle 3".
            /// </summary>
            public const string StringMSCycle = "Cycle ";
        }

        /// <summary>The argument that selects a potentiostat channel in a script.</summary>
        public string SupportedChannelsToMicroRSV(PotentionstatChannels channel) => GetChannelIndex(channel).ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Returns the same text as SupportedChannelsToMicroRSV: the model's channel index
        /// formatted with InvariantCulture. A channel at index 2 becomes "2" whatever the current
        /// culture is.
        /// </summary>
        public string PGStatChannelCommand(PotentionstatChannels channel) => SupportedChannelsToMicroRSV(channel);

        // Limits that depend on the instrument model. The MethodSCRIPT instruments of this library
        // have none of them unless a model overrides these.
        /// <summary>Current ranges allowed from a frequency (Hz) up; null when the ranges do not depend on frequency.</summary>
        public virtual Dictionary<float, CurrentRange[]> FrequencyDependentEISCurrentRanges => null;
        /// <summary>Smallest current range needed at a frequency; null when any range will do.</summary>
        public virtual CurrentRange GetCurrentRangeForFreq(float frequency) => null;
        /// <summary>Whether a scan with this bandwidth can run in the applied current range.</summary>
        public virtual bool ConfirmCVStepRange(float bandwidth, CurrentRange appliedCurrentRange) => true;
        /// <summary>Bandwidth (Hz) of the current output in a range; unlimited when not known.</summary>
        public virtual float GetOutputBandwidth(CurrentRange appliedCurrentRange) => float.PositiveInfinity;
        /// <summary>Highest input bandwidth (Hz) and the range it applies to; unlimited when not known.</summary>
        public virtual (float Bandwidth, CurrentRange Range) MaxInputBandwidth => (float.PositiveInfinity, null);

        /// <summary>Sample rate of the ADC in samples/s.</summary>
        public virtual double GetAdcSampleRate() => 1000;

        // The register/hex-blob protocol of the older instruments is not used by MethodSCRIPT
        // instruments: values go into the script as text.
        public override int HexBlobVersion => 0;
        /// <summary>
        /// HexBlobVersion returns 0, but this and the members below throw NotSupportedException.
        /// Register-path code must not call them for these instruments.
        /// </summary>
        public override int PotentialRangeToGainSetting(PotentialRanges range) => throw new NotSupportedException();
        internal override float GetVoltageResolution() => throw new NotSupportedException();
        internal override float GetILimitLo() => throw new NotSupportedException();
        internal override byte ConvertPotentialToDacCode(float value) => throw new NotSupportedException();
        internal override byte ConvertCurrentToDacCode(float value) => throw new NotSupportedException();
    }

    /// <summary>Instruments that can store a script in non-volatile memory and run it from there.</summary>
    public interface INonVolatileMemoryMETHODScriptCapabilities { }
}
