/*
 * Describes one potentiostat instrument's limits and features for the rest of the library, mostly
 * as fixed values returned by property overrides. Three signal-train objects (high speed, low
 * speed and combined) are built once, and the ActiveSignalTrainConfiguration setter points
 * _activeSignalTrain at one of them. Potential limits, current ranges and the minimum online
 * interval all read through that active train, so changing the mode changes what these properties
 * report. The internal Set* methods let other code in the assembly replace the command list,
 * method ids, cell types, digital line masks and wake triggers after construction.
 * Frequency-duration helpers give rough timing for impedance scans.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CalnoRen.Comm;

namespace CalnoRen.Devices;

/// <summary>
/// The capabilities for the instrument MethodSCRIPT_EmStatPico
/// </summary>
public class EmStatPicoCapabilities : MethodScriptDeviceCapabilities, INonVolatileMemoryMETHODScriptCapabilities, IHibernationCapabilities
{
    /// <summary>
    /// Maps range ids to current ranges. The constructor fills two blocks, ids 0–11 and 128–137.
    /// Some ranges appear in both blocks, so a range value alone does not identify one id.
    /// </summary>
    protected Dictionary<int, CurrentRange> _availableCurrentRanges;

    /// <summary>
    /// Returns the live dictionary, not a copy, so a caller that edits it changes this object's
    /// ranges and every property that filters them.
    /// </summary>
    internal override Dictionary<int, CurrentRange> GetAvailableCurrentRanges()
    {
        return _availableCurrentRanges;
    }

    /// <summary>
    /// Each analog component below is built in the constructor and returned unchanged by its
    /// getter. Potential DAC output is not stored here, because it comes from whichever signal
    /// train is selected.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _adcPotential;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _dacCurrent;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _adcCurrent;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _dacAuxiliary;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _adcAuxiliary;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _dacBiPot;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AnalogComponent _adcBiPot;

    /// <summary>
    /// Minimum firmware version required to be able to use this desktop software library
    /// </summary>
    public const float MIN_FIRMWARE_REQUIRED = 1.601f;

    /// <summary>The minimum supported firmware date for the current client profile</summary>
    public static readonly DateTime MIN_FIRMWARE_DATE = new DateTime(2025, 2, 21);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _channelCurrent;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _channelPotential;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _channelWE2;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _channelAux;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _channelCE;

    /// <summary>
    /// Only the high speed, low speed and combined train instances are ever assigned to
    /// _activeSignalTrain after construction, so reference checks against these three fields stay
    /// meaningful.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ExtendedSignalTrainCapabilities _highSpeedSignalTrain = new ExtendedSignalTrainCapabilities();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PotentialRangeCapabilities _lowSpeedSignalTrain = new PotentialRangeCapabilities();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SignalTrainDevice _combinedSignalTrain = new SignalTrainDevice();

    /// <summary>
    /// Zero until SetMaxVAux is called, so MaxVAux reads 0 for a freshly built object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _maxVAux = 0;

    /// <summary>
    /// Empty by default, and only a derived class can replace it through the protected setter of
    /// SupportedAppliedRanges.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<CurrentRange> _supportedAppliedRanges = new List<CurrentRange>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly EnumMode[] _supportedModes = new EnumMode[]{EnumMode.Potentiostatic};

    /// <summary>
    /// Returned as-is by SupportedCommands and replaced whole by SetSupportedCommands, with no
    /// parsing or checks.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _supportedCommands = "!+$&%*/BIoSTs !+$&%*OTTA !+$&%*/STrup !+$&%*/Run !+$&%*STJSON !+$&%*STJSON VERSION !+$&%*STJSON WRITE !+$&%*STJSON DELETE !+$&%*STJSON READ !+$&%*STJSON PRINT !+$&%*STJSON EXISTSKEY !+$&%*STJSON WRITEKEY !+$&%*STJSON READKEY !+$&%*STJSON RELOADKEY !+$&%*STJSON DELETEKEY !+$&%*STJSON NOTIFYKEY !+$&%*REL ";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _supportedRemoteCommands = string.Empty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int[] _supportedAltMuxTechniques = new int[0];

    /// <summary>
    /// Replaced by reference in SetSupportedMethods, so the caller's array becomes the stored list.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] _supportedMethods = new int[]{0, 1, 2, 3, 5, 7, 8, 10, 12, 14, 15, 19};

    /// <summary>
    /// Maps data value names to the extra-value flags allowed with them. Many entries combine the
    /// same four flags. GetExtraValueMasks hands out this same dictionary.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<string, ExtraValueMask> _extraValueMasks = new Dictionary<string, ExtraValueMask>{{ "aux_potential_ranging", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "bipot_current", ExtraValueMask.BipotWE }, { "bipot_gain", ExtraValueMask.BipotWE | ExtraValueMask.Forward | ExtraValueMask.Reverse }, { "bipot_setpotential", ExtraValueMask.BipotWE }, { "current", ExtraValueMask.DCcurrent }, { "current_ranging", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "dc_current", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "forward_current", ExtraValueMask.BipotWE }, { "forward_sense", ExtraValueMask.AuxInput }, { "forward_setpotential", ExtraValueMask.AuxInput }, { "frequency", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "frequency_header", ExtraValueMask.AuxInput }, { "impedance_header", ExtraValueMask.AuxInput }, { "potential", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "potential_applied", ExtraValueMask.AuxInput }, { "potential_bipot", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "range_id", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }, { "real", ExtraValueMask.PotentialExtraRE | ExtraValueMask.BipotWE | ExtraValueMask.AuxInput | ExtraValueMask.CEPotential }};

    /// <summary>Whether or not the storage control is enabled</summary>
    public bool SupportsStorageSetter = false;

    /// <summary>
    /// Starts with a single placeholder entry and is swapped whole by SetCellTypes.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string[] _cellTypes = new string[]{"UNKNOWN"};

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _supportsIRDropComp = false;

    /// <summary>
    /// Must stay consistent with _activeSignalTrain. Both start as high speed, and the
    /// ActiveSignalTrainConfiguration setter updates them together.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MethodScript.PGStatModes _activeSignalTrainConfiguration = MethodScript.PGStatModes.HighSpeed;

    /// <summary>
    /// The initializer object here is replaced in the constructor, so this field never keeps a
    /// train separate from the three mode fields.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SignalTrainCapabilities _activeSignalTrain = new ExtendedSignalTrainCapabilities();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IReadOnlyList<MuxModel> _supportedMuxModels = new MuxModel[]{MuxModel.PicoMUX16, MuxModel.PicoMUX256};

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _maxNPoints = 20000000; // 20,000,000

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private uint _digitalOutputLineMask = 255u;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private uint _digitalInputLineMask = 255u;

    /// <summary>
    /// Both flags start set. SetWakeOnTriggers replaces the whole value rather than adding flags.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private WakeOnTriggers _wakeOnTriggers = WakeOnTriggers.Communication | WakeOnTriggers.Timer;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool _supportsAuxiliaryControl = false;

    /// <summary>
    /// Builds the analog components, marks the bipotentiostat as present, and links the active
    /// train to the high speed train before filling the range table. Dictionary.Add throws on a
    /// repeated key, so every id added here must be distinct.
    /// </summary>
    public EmStatPicoCapabilities()
    {
        _adcPotential = new AnalogComponent(18, 20.48f, -10.24f, 1, true);
        _dacCurrent = new AnalogComponent(18, 20f, -10f, 1, true);
        _adcCurrent = new AnalogComponent(18, 12.5f, -6.25f, 1, true);
        _dacAuxiliary = new AnalogComponent(16, 10f, 0f, 1, true);
        _adcAuxiliary = new AnalogComponent(18, 20.48f, -10.24f, 1, true);
        _dacBiPot = new AnalogComponent(16, 5f, -2.5f, 1, true);
        _adcBiPot = new AnalogComponent(18, 12.5f, -6.25f, 1, true);
        BiPotPresent = true;
        // Points the active train at the same instance that the mode setter selects for HighSpeed.
        // Without this line, limits read through _activeSignalTrain would come from the throwaway
        // initializer object instead.
        _activeSignalTrain = _highSpeedSignalTrain;
        _availableCurrentRanges = new Dictionary<int, CurrentRange>();
        _availableCurrentRanges.Add(0, new CurrentRange(CurrentRanges.cr100nA));
        _availableCurrentRanges.Add(1, new CurrentRange(CurrentRanges.cr2uA));
        _availableCurrentRanges.Add(2, new CurrentRange(CurrentRanges.cr4uA));
        _availableCurrentRanges.Add(3, new CurrentRange(CurrentRanges.cr8uA));
        _availableCurrentRanges.Add(4, new CurrentRange(CurrentRanges.cr16uA));
        _availableCurrentRanges.Add(5, new CurrentRange(CurrentRanges.cr32uA));
        _availableCurrentRanges.Add(6, new CurrentRange(CurrentRanges.cr63uA));
        _availableCurrentRanges.Add(7, new CurrentRange(CurrentRanges.cr125uA));
        _availableCurrentRanges.Add(8, new CurrentRange(CurrentRanges.cr250uA));
        _availableCurrentRanges.Add(9, new CurrentRange(CurrentRanges.cr500uA));
        _availableCurrentRanges.Add(10, new CurrentRange(CurrentRanges.cr1mA));
        _availableCurrentRanges.Add(11, new CurrentRange(CurrentRanges.cr5mA));
        _availableCurrentRanges.Add(128, new CurrentRange(CurrentRanges.cr100nA));
        _availableCurrentRanges.Add(129, new CurrentRange(CurrentRanges.cr1uA));
        _availableCurrentRanges.Add(130, new CurrentRange(CurrentRanges.cr6uA));
        _availableCurrentRanges.Add(131, new CurrentRange(CurrentRanges.cr13uA));
        _availableCurrentRanges.Add(132, new CurrentRange(CurrentRanges.cr25uA));
        _availableCurrentRanges.Add(133, new CurrentRange(CurrentRanges.cr50uA));
        _availableCurrentRanges.Add(134, new CurrentRange(CurrentRanges.cr100uA));
        _availableCurrentRanges.Add(135, new CurrentRange(CurrentRanges.cr200uA));
        _availableCurrentRanges.Add(136, new CurrentRange(CurrentRanges.cr1mA));
        _availableCurrentRanges.Add(137, new CurrentRange(CurrentRanges.cr5mA));
    }

    /// <summary>
    /// Scales the range factor by 1e-6 and then by 0.47. For example, a factor of 1000 gives 0.47 ×
    /// 0.001 = 0.00047.
    /// </summary>
    public override double RangeToInputRange(CurrentRange cr)
    {
        return 0.47 * (cr.Factor / 1e6);
    }

    /// <summary>
    /// Multiplies the potential range factor by about 4.2. A factor of 1 gives roughly 4.2.
    /// </summary>
    public override double RangeToInputRange(PotentialRange pr)
    {
        return 4.199999999999999 * (pr.Factor);
    }

    public override float MaxVAux { get => this._maxVAux; }

    internal override void SetMaxVAux(float a)
    {
        this._maxVAux = a;
    }

    /// <summary>
    /// MinPotential, MaxPotential and MaxPotentialRange read through the active train, so their
    /// values change with ActiveSignalTrainConfiguration.
    /// </summary>
    public override float MinPotential => this._activeSignalTrain.MinPotential;

    public override float MaxPotential { get => this._activeSignalTrain.MaxPotential; }
    public float MaxPotentialRange => this._activeSignalTrain.MaxPotentialRange;

    public override bool SupportsBipotSoftwareMode { get => true; }

    public override bool SupportsBiPotInIdleStatusPackage { get => true; }

    public override float MinPotentialBipot => -1.25f;

    public override float MaxPotentialBipot => 2f;

    public override float MaxEISFrequency => 200000.02f;

    public override float MinEISFrequency => 0.01599f;

    // MethodSCRIPT EIS does not support TDD compensation for EIS
    public override bool SupportsEISTDD { get => false; }

    public override enumDeviceType DeviceType { get => enumDeviceType.EmStatPico; }

    /// <summary>
    /// Filters the full range table through the active train, so the list offered to callers
    /// depends on the current mode.
    /// </summary>
    public override List<CurrentRange> SupportedRanges => _activeSignalTrain.GetSupportedCurrentRanges(GetAvailableCurrentRanges());

    public override List<CurrentRange> SupportedAppliedRanges { get => _supportedAppliedRanges; protected set => _supportedAppliedRanges = value; }

    /// <summary>
    /// Always filters through the low speed train, whatever mode is active, so bipot ranges stay
    /// the same when the mode changes.
    /// </summary>
    public override List<CurrentRange> SupportedBipotRanges => _lowSpeedSignalTrain.GetSupportedCurrentRanges(_availableCurrentRanges);

    public override EnumMode[] SupportedModes { get => _supportedModes; }

    public override string SupportedCommands { get => _supportedCommands; }

    internal override void SetSupportedCommands(string a)
    {
        _supportedCommands = a;
    }

    public override string SupportedRemoteCommands { get => _supportedRemoteCommands; set => _supportedRemoteCommands = value; }

    public override int[] SupportedAltMUXTechniques { get => _supportedAltMuxTechniques; }

    public override int[] SupportedMethods { get => _supportedMethods; }

    internal override void SetSupportedMethods(int[] a)
    {
        _supportedMethods = a;
    }

    internal override Dictionary<string, ExtraValueMask> GetExtraValueMasks()
    {
        return _extraValueMasks;
    }

    /// <summary>
    /// Mirrors the public SupportsStorageSetter field, so code that sets that field turns this
    /// capability on or off.
    /// </summary>
    public override bool SupportsStorage { get => SupportsStorageSetter; }

    public override bool SupportsAdvancedTriggering { get => false; }

    public override bool SupportsAdvancedTriggeringOnDelay { get => false; }

    public override bool SupportsDisplayMethodName { get => false; }

    public override bool SupportsImpedimetricMeasurementStartSpecificRange { get => true; }

    public override bool SupportsImpedimetricACEquilibration { get => false; }

    public override bool SupportsMultipleExtraValues { get => true; }

    public override bool SupportsILimits { get => true; }

    public override float MaxFrequencyACV => 0;

    public override float MinCurrent => -0.85f;

    public override float MaxCurrent => 0.85f;

    public override float MinADIntervalTime => 6.665e-06f;

    public override float MinOfflineIntervalTime => 0f;

    public override float MinimumOfflineEISIntervalTime => 0.01999999f;

    /// <summary>
    /// Comes from the active train, like the potential limits, so it changes when the mode is
    /// switched.
    /// </summary>
    public override float MinOnlineIntervalTime => _activeSignalTrain.MinOnlineIntervalTime;

    public override float MinLevelStepDuration => 0.02f;

    public override float LevelStepOverheadTime => 0.0004f;

    public override float MaxSamlingRateAutoRanging => 251f;

    public override string[] CellTypes { get => _cellTypes; }

    internal override void SetCellTypes(string[] a)
    {
        _cellTypes = a;
    }

    public override string ToString()
    {
        return "MethodSCRIPT_EmStatPico";
    }

    public override bool CanSendDuringMeasurement(float tbase)
    {
        return true;
    }

    /// <summary>
    /// Picks the DAC from the train that matches the configuration enum, not from
    /// _activeSignalTrain. Any value other than HighSpeed or Combined falls to the low speed train.
    /// </summary>
    public override AnalogComponent DACPotential
    {
        get
        {
            return ActiveSignalTrainConfiguration switch {
                MethodScript.PGStatModes.HighSpeed => _highSpeedSignalTrain.DACPotential,
                MethodScript.PGStatModes.Combined => _combinedSignalTrain.DACPotential,
                _ => _lowSpeedSignalTrain.DACPotential,
            };
        }
    }

    public override AnalogComponent ADCPotential { get => _adcPotential; }

    public override AnalogComponent DACCurrent { get => _dacCurrent; }

    public override AnalogComponent ADCCurrent { get => _adcCurrent; }

    public override AnalogComponent DACAuxiliary { get => _dacAuxiliary; }

    public override AnalogComponent ADCAuxiliary { get => _adcAuxiliary; }

    public override AnalogComponent DACBiPot { get => _dacBiPot; }

    public override AnalogComponent ADCBiPot { get => _adcBiPot; }


    public override uint DefaultBaudRate { get => 230400; }

    public override bool SupportsIRDropComp { get => this._supportsIRDropComp; set => this._supportsIRDropComp = value; }

    public override MethodScript.PGStatModes SupportedSignalTrainCapabilities => MethodScript.PGStatModes.LowSpeed | MethodScript.PGStatModes.HighSpeed | MethodScript.PGStatModes.Combined;

    public override MethodScript.PGStatModes DefaultSignalTrainConfiguration => MethodScript.PGStatModes.HighSpeed;

    /// <summary>
    /// The getter reports only the stored enum. Code that needs the limits that go with a mode
    /// should read the properties that go through _activeSignalTrain.
    /// </summary>
    public override MethodScript.PGStatModes ActiveSignalTrainConfiguration
    {
        get => this._activeSignalTrainConfiguration;
        set
        {
            // The train is only swapped when the mode actually changes. Setting the same mode
            // again leaves the current train in place and just reassigns the field below.
            if (value != this._activeSignalTrainConfiguration)
            {
                switch (value)
                {
                    case MethodScript.PGStatModes.LowSpeed:
                        this._activeSignalTrain = this._lowSpeedSignalTrain;
                        break;
                    case MethodScript.PGStatModes.Combined:
                        this._activeSignalTrain = this._combinedSignalTrain;
                        break;
                    case MethodScript.PGStatModes.HighSpeed:
                        this._activeSignalTrain = this._highSpeedSignalTrain;
                        break;
                }
            }

            // Stored after the switch, so DACPotential and MinSampleProcessingWindow, which read
            // the enum, agree with the train chosen above.
            this._activeSignalTrainConfiguration = value;
        }
    }

    /// <summary>
    /// Looks up a mode's train without changing the active mode. Any value other than HighSpeed or
    /// Combined returns the low speed train, the same fallback DACPotential uses.
    /// </summary>
    public SignalTrainCapabilities GetModeSignalTrainCapabilities(MethodScript.PGStatModes mode)
    {
        return mode switch {
            MethodScript.PGStatModes.HighSpeed => this._highSpeedSignalTrain,
            MethodScript.PGStatModes.Combined => this._combinedSignalTrain,
            _ => this._lowSpeedSignalTrain,
        };
    }

    public override PotentionstatChannels SupportedPotentiostatChannels => PotentionstatChannels.Ch0 | PotentionstatChannels.Ch1;

    /// <summary>
    /// Default and Ch0 both give index 0, and Ch1 gives 1. Any other value also gives 0, so an
    /// unknown channel silently uses the first channel.
    /// </summary>
    internal override int GetChannelIndex(PotentionstatChannels channel)
    {
        return channel switch {
            // Default and channel 0 use channel 0
            PotentionstatChannels.Default or PotentionstatChannels.Ch0 => 0,
            // Return Channel 1 only if specifically asked for channel 1
            PotentionstatChannels.Ch1 => 0x1,
            // Fallback, return channel 0
            _ => 0x00
        };
    }

    /// <summary>
    /// Only index 1 gives Ch1. Every other index, including negative or large ones, gives Ch0, so
    /// Default does not survive a round trip through GetChannelIndex.
    /// </summary>
    internal override PotentionstatChannels GetChannelFromIndex(int c)
    {
        return c != 0x1 ? PotentionstatChannels.Ch0 : PotentionstatChannels.Ch1;
    }
    #region firmware versions and min version

    public override bool EnhancedFSCapabilities => false;

    public override float MinFirmwareVersionRequired => EmStatPicoCapabilities.MIN_FIRMWARE_REQUIRED;

    public override DateTime MinFirmwareDateRequired => EmStatPicoCapabilities.MIN_FIRMWARE_DATE;

    public override float GetEstimatedFrequencyDuration(float frequency, Techniques.ImpedimetricMethodBase method)
    {
        float Ewe = frequency;
        // A scan counts as critical when its maximum range is at least cr1mA or its minimum is at
        // most cr1uA. This relies on CurrentRange comparison operators. Critical scans use the
        // slower timing table.
        bool criticalRange = method.Ranging.MaximumCurrentRange >= new CurrentRange(CurrentRanges.cr1mA) || method.Ranging.MinimumCurrentRange <= new CurrentRange(CurrentRanges.cr1uA);
        return EstimateFrequencyDuration(Ewe, criticalRange);
    }

    /// <summary>
    /// Returns a duration estimate for one frequency from a table of strictly greater-than
    /// thresholds. For example, 50 Hz gives 1.352 in the critical table and 0.958947 otherwise.
    /// Exactly 100 Hz fails the greater-than-100 test and also falls into the greater-than-20
    /// bucket. The non-critical table has an extra bucket above 8000.
    /// </summary>
    private float EstimateFrequencyDuration(float a, bool b)
    {
        if (b == true)
        {
            if (a > 80000)
                return 0.062f;
            else if (a > 100)
                return 0.246f;
            else if (a > 20)
                return 1.352f;
            else if (a > 5)
                return 5.407f;
            else if (a > 1)
                return 21.87f;
            else if (a > 0.11)
                return 131f;
            else if (a > 0.04)
                return 164f;
            // Reached for any frequency of 0.04 or below, including zero and negative input.
            return 409.5f;
        }

        if (a > 80000)
            return 0.0570f;
        else if (a > 8000)
            return 0.0962f;
        else if (a > 100)
            return 0.1821f;
        else if (a > 20)
            return 0.958947f;
        else if (a > 5)
            return 3.6975f;
        else if (a > 1)
            return 14.9f;
        else if (a > 0.11)
            return 87.97f;
        else if (a > 0.04)
            return 164f;

        // Non-critical fallback for frequencies of 0.04 or below.
        return 278.46f;
    }


    /// <summary>
    /// Estimates the duration of a list of impedance measurements.
    /// </summary>
    /// <param name="method"></param>
    /// <returns></returns>
    public override float GetEstimatedFrequencyScanDuration(Techniques.ImpedimetricMethodBase method)
    {
        // The criticality test runs once for the whole scan, so every frequency uses the same
        // table. This matches the rule in GetEstimatedFrequencyDuration.
        bool criticalRange = method.Ranging.MaximumCurrentRange >= new CurrentRange(CurrentRanges.cr1mA) || method.Ranging.MinimumCurrentRange <= new CurrentRange(CurrentRanges.cr1uA);
        // Adds up the per-frequency estimates. An empty frequency list returns 0.
        float f = 0;
        foreach (float frequency in method.Freqs)
        {
            f += EstimateFrequencyDuration(frequency, criticalRange);
        }
        return f;
    }

    #endregion

    #region DAC/ADC channel

    /// <summary>
    /// The channel getters return their backing fields directly. Those fields have no assignment in
    /// this class, so each reads the int default.
    /// </summary>
    public override int ChannelCurrent => _channelCurrent;

    public override int ChannelPotential => _channelPotential;

    public override int ChannelWE2 => _channelWE2;

    public override int ChannelAUX => _channelAux;

    public override int ChannelCE => _channelCE;

    #endregion

    public override IReadOnlyList<MuxModel> SupportedMuxModels => _supportedMuxModels;

    public override int MaxNPoints => _maxNPoints;

    /// <summary>
    /// The first value is 0.75 divided by the ADC rate, capped at 1400, then multiplied by nVars
    /// and limited to 0.00075. The second value is 0.75 divided by the per-mode sample rate. For
    /// example, if the ADC rate is 2000 and nVars is 2, 0.75/1400 × 2 ≈ 0.00107 is capped to
    /// 0.00075. High speed gives 0.75/1000 = 0.00075, and low speed or combined gives 0.75/100 =
    /// 0.0075.
    /// </summary>
    public override (float min_time_ms, float sampletime_ms) MinSampleProcessingWindow(int nVars)
    {
        float min_dms = 0.75f / Math.Min((float)GetAdcSampleRate(), 1400f);

        float adc_smps = 0;
        // Uses the stored enum rather than _activeSignalTrain. LowSpeed and Combined share the
        // lower 100 rate, and every other value, including HighSpeed, gets 1000.
        switch (_activeSignalTrainConfiguration)
        {
            case MethodScript.PGStatModes.LowSpeed:
            case MethodScript.PGStatModes.Combined:
                adc_smps = 100;
                break;
            default:
                adc_smps = 1000;
                break;
        }
        // Keeps the mode rate from exceeding what the ADC reports. If GetAdcSampleRate returns 0,
        // the division below yields infinity.
        adc_smps = Math.Min(adc_smps, (float)GetAdcSampleRate());

        return (Math.Min(min_dms * nVars, 0.00075f), 0.75f / adc_smps);
    }

    /// <summary>
    /// Returns the same fixed window whatever nVars is.
    /// </summary>
    public override float MinSampleProcessingWindowInternalStorage(int nVars)
    {
        return 0.029880477f;
    }

    public override uint SupportedDigitalOutputLineMask { get => _digitalOutputLineMask; }

    /// <summary>
    /// SetDigitalOutputLineMask and SetDigitalInputLineMask replace the default mask with all eight
    /// low bits set. They do no check against the hardware lines.
    /// </summary>
    internal override void SetDigitalOutputLineMask(uint a)
    {
        _digitalOutputLineMask = a;
    }

    public override uint SupportedDigitalInputLineMask { get => _digitalInputLineMask; }

    internal override void SetDigitalInputLineMask(uint a)
    {
        _digitalInputLineMask = a;
    }

    public override string MethodSCRIPTVersion => "1.0";

    public override bool SupportsMainsFrequencyNoiseReduction { get => false; }

    public override bool SupportsExplicitVariableNames => true;

    public override bool SupportsBipotAutoranging => false;

    public override bool SupportsISStartingRange => false;

    public override bool SupportsISTrim => false;

    public override bool SupportsProgrammableTouchScreen => false;

    /// <summary>
    /// Declared virtual rather than override, so it is a new member that derived classes can change
    /// along with SetWakeOnTriggers.
    /// </summary>
    public virtual WakeOnTriggers SupportedWakeOnTriggers => _wakeOnTriggers;

    internal virtual void SetWakeOnTriggers(WakeOnTriggers a)
    {
        _wakeOnTriggers = a;
    }

    public override bool SupportsAuxiliaryControl => _supportsAuxiliaryControl;
}
