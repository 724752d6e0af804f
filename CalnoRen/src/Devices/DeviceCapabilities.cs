using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Calibration;
using CalnoRen.Comm;
using CalnoRen.Core;
using CalnoRen.Core.Techniques;
using CalnoRen.CorrosionTechniques;
using CalnoRen.Techniques;

namespace CalnoRen.Devices
{
    /// <summary>
    /// Capabilities of a connected instrument
    /// </summary>
    public abstract class DeviceCapabilities
    {
        /// <summary>
        /// Firmware timestamp of the connected CalnoRen4.
        /// </summary>
        public string FirmwareTimeStamp;

        /// <summary>
        /// Firmware is beta version.
        /// </summary>
        public bool FirmwareIsBeta;
        /// <summary>
        /// Firmware is special version (debug).
        /// </summary>
        public bool FirmwareIsDebug { get; set; }
        /// <summary>
        /// Returns description of the firmware (debug/beta).
        /// </summary>
        public string FirmwareReleaseType
        {
            // Beta takes precedence over debug when both flags are set. When neither is set, the
            // result is an empty string.
            get { return FirmwareIsBeta ? "beta" : FirmwareIsDebug ? "debug" : ""; }
        }

        /// <summary>
        /// Version of the firmware.
        /// </summary>
        public virtual double FirmwareVersion { get; set; } = 0.0;

        /// <summary>
        /// Special firmware description.
        /// </summary>
        public String SpecialFirmwareDescription;

        /// <summary>
        /// Custom ID of stand-alone device.
        /// </summary>
        public string CustomDeviceID;

        /// <summary>
        /// Device is connected wirelessly.
        /// </summary>
        [Obsolete("This should be done differently")]
        public bool IsWireless;

        /// <summary>
        /// Gets the minimum required firmware version based on the capabilities of the command set.
        /// </summary>
        public abstract float MinFirmwareVersionRequired { get; }
        /// <summary>
        /// Gets the minimum required firmware date based on the capabilities of the command set.
        /// </summary>
        public abstract DateTime MinFirmwareDateRequired { get; }
        /// <summary>
        /// Max. Vaux in Volt.
        /// </summary>
        public abstract float MaxVAux { get; }

        /// <summary>
        /// This sets the auxiliary voltage limit reported through MaxVAux.
        /// </summary>
        internal abstract void ApplyVAuxLimit(float vaux);

        /// <summary>
        /// Min. potential.
        /// </summary>
        public abstract float MinPotential { get; }

        /// <summary>
        /// Max. potential.
        /// </summary>
        public abstract float MaxPotential { get; }

        /// <summary>
        /// Min. current.
        /// </summary>
        public abstract float MinCurrent { get; }

        /// <summary>
        /// Max. current.
        /// </summary>
        public abstract float MaxCurrent { get; }

        /// <summary>
        /// Min. interval time in seconds.
        /// </summary>
        public abstract float MinADIntervalTime { get; }

        /// <summary>
        /// Min. offline point interval time in seconds.
        /// </summary>
        public abstract float MinOfflineIntervalTime { get; }

        /// <summary>
        /// Min. offline FA interval time.
        /// </summary>
        public virtual float MinOfflineFAIntervalTime { get; } = 0.0f;

        /// <summary>
        /// Max offline points.
        /// </summary>
        public virtual int MaxOfflinePoints => 0;

        /// <summary>
        /// Min. online point interval time in seconds.
        /// </summary>
        public abstract float MinOnlineIntervalTime { get; }

        /// <summary>
        /// Min. timeconstant step duration.
        /// </summary>
        public virtual float MinLevelStepDuration => HexBlobVersion == 0 ? 1f : 0.5f;
        /// <summary>
        /// Overhead time per step.
        /// </summary>
        public virtual float LevelStepOverheadTime => HexBlobVersion == 0 ? 0.05f : 0.02f;

        /// <summary>
        /// Min. pulse time for scan methods.
        /// </summary>
        public virtual float MinimumPulseTimeScanMethod => 0.3001f;

        /// <summary>
        /// Max. sampling rate in autoranging mode.
        /// </summary>
        public abstract float MaxSamlingRateAutoRanging { get; }

        /// <summary>
        /// Supports BiPot in software mode.
        /// </summary>
        public abstract bool SupportsBipotSoftwareMode { get; }

        /// <summary>
        /// Supports BiPot in idle status package.
        /// </summary>
        public abstract bool SupportsBiPotInIdleStatusPackage { get; }

        /// <summary>
        /// Min. BiPot potential.
        /// </summary>
        public abstract float MinPotentialBipot { get; }

        /// <summary>
        /// Max. BiPot potential.
        /// </summary>
        public abstract float MaxPotentialBipot { get; }

        /// <summary>
        /// BiPot present.
        /// </summary>
        public virtual bool BiPotPresent { get; set; }

        /// <summary>
        /// Max GEIS frequency.
        /// </summary>
        public virtual float MaxGEISFrequency => 0;

        /// <summary>
        /// Min EIS frequency.
        /// </summary>
        public virtual float MinEISFrequency => 9.99e-6F;

        /// <summary>
        /// Max EIS frequency.
        /// </summary>
        public abstract float MaxEISFrequency { get; }

        /// <summary>
        /// Max EIS amplitude in Volt RMS.
        /// </summary>
        public virtual float MaxEISAmplitudeERMS => 0.25001f;

        /// <summary>
        /// Device type.
        /// </summary>
        public abstract enumDeviceType DeviceType { get; }

        /// <summary>
        /// Gets the channel name index of the Current data from the packages.
        /// </summary>
        public abstract int ChannelCurrent { get; }

        /// <summary>
        /// Gets the channel name index of the Potential data from the packages.
        /// </summary>
        public abstract int ChannelPotential { get; }
        /// <summary>
        /// Gets the channel name index of the WE2 measurements from the packages.
        /// </summary>
        public abstract int ChannelWE2 { get; }
        /// <summary>
        /// Gets the channel name index of the above AUX measurements from the packages.
        /// </summary>
        public abstract int ChannelAUX { get; }
        /// <summary>
        /// Gets the channel name index of the CE measurements from the packages.
        /// </summary>
        public abstract int ChannelCE { get; }

        /// <summary>
        /// Gets the hardware rev.
        /// </summary>
        public int HardwareRevision { get; private set; }

        /// <summary>
        /// This is the only way to set HardwareRevision from outside this class, because the
        /// property setter is private.
        /// </summary>
        internal void SetHardwareRevision(int revision)
        {
            HardwareRevision = revision;
        }

        /// <summary>
        /// Max. supported current ranges.
        /// </summary>
        public virtual List<CurrentRange> SupportedRanges { get; protected set; } =
            CurrentRange.GetRanges(new[]
            {
                CurrentRanges.cr100pA, CurrentRanges.cr1nA, CurrentRanges.cr10nA, CurrentRanges.cr100nA,
                CurrentRanges.cr1uA, CurrentRanges.cr10uA, CurrentRanges.cr100uA, CurrentRanges.cr1mA,
                CurrentRanges.cr10mA, CurrentRanges.cr100mA
            });

        /// <summary>
        /// Gets the current range object from a byte.
        /// </summary>
        /// <param name="crByte">Current range byte (0..x).</param>
        /// <returns>A CurrentRange object.</returns>
        public virtual CurrentRange GetRangeFromCRByte(sbyte crByte)
        {
            // crByte is used directly as a list index. The ranges must therefore be stored in byte
            // order, and a negative or too-large byte throws ArgumentOutOfRangeException.
            var range = SupportedRanges[crByte];
            return range;
        }

        /// <summary>
        /// Max. applied current ranges. (for example EmStat3.1 has max applied range cr100mA. But supports cr200mA as well)
        /// </summary>
        public virtual List<CurrentRange> SupportedAppliedRanges { get; protected set; } = new List<CurrentRange>();

        private readonly Dictionary<CurrentRanges, float> CRDict = new Dictionary<CurrentRanges, float>();

        /// <summary>
        /// This returns the live dictionary, not a copy, so changes made by the caller alter the
        /// stored gain settings. In this class the dictionary starts empty.
        /// </summary>
        internal virtual Dictionary<CurrentRanges, float> GetRangeGainSettings()
        {
            return CRDict;
        }
        /// <summary>
        /// Supported current ranges in bipot mode.
        /// </summary>
        public virtual List<CurrentRange> SupportedBipotRanges { get; protected set; } = DefaultSupportedBipotRanges;

        /// <summary>
        /// Supported potential ranges in bipot mode.
        /// </summary>
        public virtual List<PotentialRange> SupportedPotentialRanges { get; protected set; } =
            new List<PotentialRange>() { new PotentialRange(PotentialRanges.pr1V) };

        /// <summary>
        /// Device is a galvanostat.
        /// </summary>
        public bool IsGalvanostat => SupportedModes.Length == 2;

        /// <summary>
        /// Supported techniques in AlternateMUX mode.
        /// </summary>
        public virtual int[] SupportedAltMUXTechniques { get; } = new[] { 7 };

        internal ulong reservedFlags = 0;
        
        /// <summary>
        /// Supports Offline measurements
        /// </summary>
        public bool SupportsOfflineMeasurements => MinOfflineIntervalTime > 0;

        /// <summary>
        /// Toolbox: Check if tool supports ILimits
        /// </summary>
        public virtual bool SupportsILimits => true;

        /// <summary>
        /// Gets whether there is an active licence for PSTrace.
        /// </summary>
        public virtual bool HasPSTraceLicence => true;

        /// <summary>
        /// Gets whether there is an active licence for ADVMATHS.
        /// </summary>
        public virtual bool HasAdvancedMathLicence => true;

        /// <summary>
        /// Check if Method / instrument supports measurement technique (AC/DC).
        /// </summary>
        /// <param name="technique">Technique (ACVoltammetry, DifferentialPulseVoltammetry, other).</param>
        /// <returns>True if instrument supports this technique.</returns>
        [Obsolete("Use SupportsMethod(Method)")]
        public bool SupportsMethod(int technique)
        {
            // This overload does a linear scan over the raw technique numbers only. It has none of
            // the special cases of the Method overload.
            foreach (int m in SupportedMethods)
            {
                if (m == technique) return true;
            }
            return false;
        }
        /// <summary>
        /// Check if Method / instrument supports measurement technique (AC/DC).
        /// </summary>
        /// <param name="method">Technique (ACVoltammetry, DifferentialPulseVoltammetry, other).</param>
        /// <returns>True if instrument supports this technique.</returns>
        public bool SupportsMethod(Method method)
        {
            // A null method is reported as unsupported rather than throwing.
            if (method == null)
            {
                return false;
            }
            // Open circuit potentiometry is reported as supported on every device, without
            // consulting SupportedMethods.
            if (method is OpenCircuitPotentiometry)
            {
                return true;
            }
            // Potentiometric and galvanostatic methods depend only on IsGalvanostat, which is true
            // when exactly two modes are listed. SupportedMethods is not consulted for them.
            if (method is Potentiometry || method is Galvanostatic)
            {
                return IsGalvanostat;
            }
            // The result depends on the first matching rule met while walking SupportedMethods. An
            // empty array therefore returns false for every method that reaches this loop.
            foreach (int m in SupportedMethods)
            {
                // FastCyclicVoltammetry is accepted only when technique 5 is listed and offline
                // measurements are supported. Until 5 is reached, it can still match through its
                // own Technique below.
                if (method is FastCyclicVoltammetry && m == 5)
                {
                    return SupportsOfflineMeasurements;
                }
                // Fast impedance is decided on the first pass of the loop, whatever m is.
                // SupportedMethods only needs to be non-empty for this check to run.
                if (method is FastImpedance || method is FastImpedanceGstat)
                {
                    return FastImpedanceDeviceCapabilitiesExtensions.SupportsFastImpedance(this) || this is DefaultCapabilities;
                }
                if (method.Technique == m)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks wether the currentrange is supported.
        /// </summary>
        /// <param name="range">The range to check.</param>
        /// <returns>True wether the range is supported.</returns>
        public bool SupportsRange(CurrentRange range)
        {
            // Ranges are compared by CRbyte only, not by reference. A null SupportedRanges list
            // gives false. A null range throws only when the list has entries.
            return SupportedRanges?.Any(r => r.CRbyte == range.CRbyte) == true;
        }

        /// <summary>
        /// Checks wether the potential range is supported.
        /// </summary>
        /// <param name="range">The potential range to check.</param>
        /// <returns>True wether the range is supported.</returns>
        public bool SupportsRangePotential(PotentialRange range)
        {
            // Potential ranges are compared by their PR value. A null list gives false.
            return SupportedPotentialRanges?.Any(r => r.PR == range.PR) == true;
        }

        /// <summary>
        /// Returns a list with ExtraValueTypes that can be outputted by the method on this instrument
        /// </summary>
        /// <param name="method">Method / technique</param>
        /// <returns>List of ExtraValueTypes</returns>
        public ExtraValueMask GetSupportedExtraValues(Method method)
        {
            // The method must not be null, because GetMethodID is called on it. A method ID with
            // no entry yields ExtraValueMask.None.
            if (!GetExtraValueMasks().ContainsKey(method.GetMethodID()))
            {
                return ExtraValueMask.None;
            }
            ExtraValueMask xvals = GetExtraValueMasks()[method.GetMethodID()];
            // The BipotWE flag is removed when no BiPot is present, so callers never see a WE2
            // extra value that cannot be measured.
            if ((xvals & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && !BiPotPresent)
            {
                xvals = xvals & ~ExtraValueMask.BipotWE;
            }
            return xvals;
        }

        private string[] cellTypes = new[] { "Cell cable" };

        /// <summary>
        /// Supported cell types.
        /// </summary>
        public virtual string[] CellTypes => cellTypes;
        /// <summary>
        /// The array is stored as given and returned unchanged by CellTypes. Later edits to the
        /// array are visible, and passing null makes CellTypes return null.
        /// </summary>
        internal virtual void LoadCellTypes(string[] cellTypes)
        {
            this.cellTypes = cellTypes;
        }

        /// <summary>
        /// Supports impedimetric measurements.
        /// </summary>
        public bool SupportsImpedance => SupportsMethod(14);

        /// <summary>
        /// The base version performs no extra check and ignores correct. Derived classes may
        /// override this to add one.
        /// </summary>
        internal virtual byte ConvertCurrentToCodeChecked(float value, bool correct = false)
        {
            return ConvertCurrentToDacCode(value);
        }

        /// <summary>
        /// Supports iR drop compensation
        /// </summary>
        public virtual bool SupportsIRDropComp { get; set; } = false;

        /// <summary>
        /// Supported Signal Train Mode configuration options
        /// </summary>
        public virtual MethodScript.PGStatModes SupportedSignalTrainCapabilities => MethodScript.PGStatModes.DACOff;

        /// <summary>Which six-electrode cell the instrument has.</summary>
        public virtual SixElectrodeCapabilities SixElectrodeCapabilities => SixElectrodeCapabilities.None;
        /// <summary>
        /// Signal Train Mode configuration used for Export/import containichain 
        /// </summary>
        public virtual MethodScript.PGStatModes DefaultSignalTrainConfiguration { get; protected set; } = MethodScript.PGStatModes.HighSpeed;
        /// <summary>
        /// Signal Train Mode set on the instrument 
        /// </summary>
        public virtual MethodScript.PGStatModes ActiveSignalTrainConfiguration { get; set; } = MethodScript.PGStatModes.HighSpeed;

        /// <summary>
        /// Supported potentiostat channels.
        /// </summary>
        public virtual PotentionstatChannels SupportedPotentiostatChannels => PotentionstatChannels.Default;

        /// <summary>
        /// The Max value for iR Drop in Ohm
        /// </summary>
        public virtual uint IRDropCompMaxValue { get; } = ushort.MaxValue;
        
        /// <summary>
        /// Gets EIS settings
        /// </summary>
        public EISSettings EISsettings;

        /// <summary>
        /// EIS offset calibration.
        /// </summary>
        public EISCalibration EISCalibration;

        /// <summary>
        /// Gets CalnoRen BiPot calibration.
        /// </summary>
        public CalnoRenBiPotCalibration BiPotCalibration = new CalnoRenBiPotCalibration();

        /// <summary>
        /// EmStat BiPot mode.
        /// </summary>
        public EnumEmStatBipotMode EmStatBiPotMode = EnumEmStatBipotMode.none;

        /// <summary>
        /// Is EmStat bipot board
        /// </summary>
        public bool IsEmStatBipotBoard = false;

        /// <summary>
        /// EmStat Bipot mode.
        /// </summary>
        public enum EnumEmStatBipotMode
        {
            /// <summary>
            /// constant
            /// </summary>
            constant = 0,
            /// <summary>
            /// offset
            /// </summary>
            offset = 1,
            /// <summary>
            /// control
            /// </summary>
            control = 2,
            /// <summary>
            /// none
            /// </summary>
            none = 3,
            /// <summary>
            /// Unknown
            /// </summary>
            undefined = 0xFF
        }

        /// <summary>
        /// Max number of MUX channels manufacturer can support (not restricted by license)
        /// </summary>
        public int MaxMuxChannels = 16;
        /// <summary>
        /// Total number of MUX channels (this can be changed to restrict number by license)
        /// </summary>
        public int NumMuxChannels = 16;
        /// <summary>
        /// Mux type (for cell switching)
        /// </summary>
        public MuxType MuxType = MuxType.AuxAddress;
        /// <summary>
        /// Returns the muxmodel belonging to the device (can be multichannel)
        /// </summary>
        public MuxModel MuxModel = MuxModel.MUX8;
        /// <summary>
        /// Supported MUX models (can be multichannel)
        /// </summary>
        public abstract IReadOnlyList<MuxModel> SupportedMuxModels { get; }

        /// <summary>
        /// Max. number of points.
        /// </summary>
        public abstract int MaxNPoints { get; }

        /// <summary>
        /// Gets potential range to gain setting byte.
        /// </summary>
        /// <param name="range">Potential range.</param>
        /// <returns>Gain setting byte.</returns>
        public abstract int PotentialRangeToGainSetting(PotentialRanges range);

        /// <summary>
        /// Supported measurement techniques.
        /// </summary>
        public abstract EnumMode[] SupportedModes { get; }

        /// <summary>
        /// Supported Commands.
        /// </summary>
        public abstract string SupportedCommands { get; }

        /// <summary>
        /// This replaces the command set reported by the remote-command properties.
        /// </summary>
        internal abstract void ApplyRemoteCommands(string commands);

        /// <summary>
        /// Supported remote commands.
        /// </summary>
        public abstract string SupportedRemoteCommands { get; set; }

        /// <summary>
        /// Supports storage.
        /// </summary>
        public abstract bool SupportsStorage { get; }

        /// <summary>
        /// Supports auxiliary signal control during measurement.
        /// </summary>
        public bool SupportsAuxiliary = true;

        /// <summary>
        /// Supports auxilliary control (python -> variable and control aux with iADC stream)
        /// </summary>
        public abstract bool SupportsAuxiliaryControl { get; }

        /// <summary>
        /// Advanced trigger support.
        /// </summary>
        public abstract bool SupportsAdvancedTriggering { get; }

        /// <summary>
        /// Advanced trigger support: Trigger on delay.
        /// </summary>
        public abstract bool SupportsAdvancedTriggeringOnDelay { get; }

        /// <summary>
        /// Device supports displaying method name in UI.
        /// </summary>
        public abstract bool SupportsDisplayMethodName { get; }

        /// <summary>
        /// Supports starting specific CDC frequency range.
        /// </summary>
        public abstract bool SupportsImpedimetricMeasurementStartSpecificRange { get; }

        /// <summary>
        /// Supports electrode equilibration in impedimetric routines.
        /// </summary>
        public abstract bool SupportsImpedimetricACEquilibration { get; }

        /// <summary>
        /// Supported techniques.
        /// </summary>
        public abstract int[] SupportedMethods { get; }
        /// <summary>
        /// This replaces the list that SupportedMethods reports, which drives SupportsMethod and
        /// SupportsImpedance.
        /// </summary>
        internal abstract void ApplySupportedMethods(int[] supportedMethods);
        /// <summary>
        /// Keys are the strings returned by Method.GetMethodID. GetSupportedExtraValues looks masks
        /// up by that key.
        /// </summary>
        internal abstract Dictionary<string, ExtraValueMask> GetExtraValueMasks();

        /// <summary>
        /// Extra values the instrument offers per method ID, as selected for its methods.
        /// </summary>
        public Dictionary<string, ExtraValueMask> GetMethodESPSelection() => GetExtraValueMasks();

        /// <summary>
        /// True when the instrument samples the requested extra values within the same
        /// measurement loop as the main values.
        /// </summary>
        public virtual bool SupportsConcurrentSamplingOfExtraValues(ExtraValueMask extraValues) => SupportsMultipleExtraValues;

        /// <summary>
        /// Steps per ohm/ampere unit in which the iR compensation value is programmed.
        /// </summary>
        public virtual int IRDropCompensationResolutionFactor => 100;

        /// <summary>
        /// Bandwidth (Hz) of each current range, or null when the instrument does not limit the
        /// bandwidth per range.
        /// </summary>
        public virtual Dictionary<CurrentRanges, float> GetBandwidthForCurrentRange() => null;

        /// <summary>Averaging period of current samples in µs, as reported by the instrument.</summary>
        public float AverageCurrentSamplingPeriod_us { get; set; }

        /// <summary>Licence bits read from the instrument.</summary>
        public ulong Licence { get; set; }

        /// <summary>Whether the instrument's licence enables the potentiostat.</summary>
        public bool SupportsPGStat { get; set; } = true;

        /// <summary>Smallest potential step the instrument applies (V).</summary>
        public virtual float GetPotentialStep() => DACPotential.StepSize;

        /// <summary>Raw time values the instrument sends are in ms.</summary>
        public virtual float GetTimeDivisor() => 1000f;

        /// <summary>Raw power values the instrument sends are in mW.</summary>
        public virtual float GetPowerDivisor() => 1000f;

        /// <summary>Sets the techniques the instrument reports.</summary>
        public void SetSupportedTechniques(IEnumerable<int> techniques) => ApplySupportedMethods(techniques.ToArray());

        public void SetSupportedMethodTypes(IEnumerable<int> techniques) => ApplySupportedMethods(techniques.ToArray());

        /// <summary>Adds techniques to the ones the instrument supports.</summary>
        public void AddSupportedTech(IEnumerable<int> techniques) => ApplySupportedMethods((SupportedMethods ?? new int[0]).Union(techniques).ToArray());

        /// <summary>Sets the commands the instrument reports.</summary>
        public void SetSupportedCommands(string commands) => ApplyRemoteCommands(commands);

        /// <summary>
        /// Highest frequency (Hz) each supported current range passes, from the EIS settings.
        /// </summary>
        public IReadOnlyDictionary<CurrentRanges, float> CurrentRangeTable =>
            SupportedRanges.GroupBy(r => r.Range).ToDictionary(g => g.Key, g => EISsettings?.GetMaxFreqForRange(g.First().CRbyte) ?? float.PositiveInfinity);

        /// <summary>
        /// Gets HexBlob version.
        /// </summary>
        public abstract int HexBlobVersion { get; }

        /// <summary>
        /// Checks whether data can be sent during a measurement.
        /// </summary>
        public abstract bool CanSendDuringMeasurement(float f);

        /// <summary>
        /// Supports more than 1 extra value int the method summary.
        /// </summary>
        public abstract bool SupportsMultipleExtraValues { get; }

        /// <summary>
        /// Max. AC voltammetry frequency.
        /// </summary>
        public abstract float MaxFrequencyACV { get; }

        /// <summary>
        /// DAC potential
        /// </summary>
        public abstract AnalogComponent DACPotential { get; }
        /// <summary>
        /// ADC potential
        /// </summary>
        public abstract AnalogComponent ADCPotential { get; }
        /// <summary>
        /// DAC current
        /// </summary>
        public abstract AnalogComponent DACCurrent { get; }
        /// <summary>
        /// ADC current
        /// </summary>
        public abstract AnalogComponent ADCCurrent { get; }
        /// <summary>
        /// DAC auxiliary
        /// </summary>
        public abstract AnalogComponent DACAuxiliary { get; }
        /// <summary>
        /// ADC auxiliary
        /// </summary>
        public abstract AnalogComponent ADCAuxiliary { get; }
        /// <summary>
        /// DAC BiPot
        /// </summary>
        public abstract AnalogComponent DACBiPot { get; }
        /// <summary>
        /// ADC BiPot
        /// </summary>
        public abstract AnalogComponent ADCBiPot { get; }

        internal abstract float GetVoltageResolution();
        internal abstract float GetILimitLo();
        internal abstract byte ConvertPotentialToDacCode(float value);
        internal abstract byte ConvertCurrentToDacCode(float value);

        /// <summary>
        /// Default baud rate for a connected device
        /// </summary>
        public abstract uint DefaultBaudRate { get; }

        /// <summary>
        /// Current used ranges in bipot.
        /// </summary>
        public static List<CurrentRange> DefaultSupportedBipotRanges = CurrentRange.GetRanges(new[]
            {
                CurrentRanges.cr1nA, CurrentRanges.cr10nA, CurrentRanges.cr100nA, CurrentRanges.cr1uA,
                CurrentRanges.cr10uA, CurrentRanges.cr100uA, CurrentRanges.cr1mA, CurrentRanges.cr10mA
            });

#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// Gets the estimated time in seconds for measuring a point at a single frequency.
        /// </summary>
        public virtual float GetEstimatedFrequencyDuration(float frequency, ImpedimetricMethodBase method)
        {
            float duration = 0;
            EISSettingsPS3 settings = new EISSettingsPS3();
            int pointsAC = ImpedimetricIterationMethodBase.GetNPoints(settings.GetSamplingRate(frequency), frequency, settings.MinPointsac, settings.MaxPointsac);
            // The per-frequency estimate has four parts: equilibration, measurement, a per-point
            // transfer cost and a fixed per-frequency overhead. The AC point count and sine count
            // both come from a fresh EISSettingsPS3 instance, not from the EISsettings field.
            int numSines = ImpedimetricIterationMethodBase.GetNumMeasurementSines(method.SamplingTime, frequency);

            // Equilibration uses a fifth of the measurement sines, with integer division. The
            // result is then clamped to MinEquilSines..MaxEquilSines. For example, 23 measurement
            // sines give 4 equilibration sines before clamping.
            int numEquilSines = numSines / 5;
            if (numEquilSines < settings.MinEquilSines)
            {
                numEquilSines = settings.MinEquilSines;
            }
            if (numEquilSines > settings.MaxEquilSines)
            {
                numEquilSines = settings.MaxEquilSines;
            }

            // A zero frequency gives a period of 0, not a division by zero. In that case
            // equilibration adds nothing and the sampling-time branch below applies.
            float period = (frequency != 0) ? 1 / frequency : 0;

            // equilibration time
            float equilTime = numEquilSines * period;
            // Equilibration time is capped at the method's MaxEqTime. For example, 4 sines at 0.1
            // Hz take 40 s; with MaxEqTime 10 s, only 10 s is counted.
            duration += equilTime < method.MaxEqTime ? equilTime : method.MaxEqTime;

            // When one period is shorter than the sampling time, the whole sampling time is
            // counted. Otherwise whole sines are counted. For example, with SamplingTime 0.5 s, a
            // 100 Hz point adds 0.5 s, while a 0.5 Hz point with 2 sines adds 4 s.
            if (period < method.SamplingTime)
            {
                duration += method.SamplingTime;
            }
            else
            {
                float measTime = (numSines * period);
                duration += measTime;
            }

            // IsWireless is obsolete, which is why the warning is suppressed around this method.
            // Wireless links add a larger cost per AC point and a larger fixed overhead. For
            // example, 1000 points add 0.52 + 0.458 = 0.978 s wirelessly, against 0.0005 + 0.36 =
            // 0.3605 s wired.
            if (this.IsWireless)
            {
                duration += pointsAC * 0.00052f;
                duration += 0.458F;
            }
            else
            {
                duration += pointsAC * 0.0000005f;
                duration += 0.36F;
            }

            return duration;
        }
#pragma warning restore CS0618 // Type or member is obsolete

        /// <summary>
        /// Gets the estimated time in seconds for measuring all frequencies of the scan.
        /// </summary>
        public virtual float GetEstimatedFrequencyScanDuration(ImpedimetricMethodBase method)
        {
            float total = 0;

            // Each frequency is narrowed from double to float before estimating. The total is a
            // plain sum of per-frequency estimates, so an empty Freqs list gives 0.
            foreach (double frequency in method.Freqs)
            {
                total += GetEstimatedFrequencyDuration((float)frequency, method);
            }

            return total;
        }

        /// <summary>
        /// Slave channel
        /// </summary>
        public bool IsSlaveChannel { get; set; }

        /// <summary>
        /// Enable bipotentiostat.
        /// </summary>
        public bool EnableBipot { get; set; } = true;
    }
}
