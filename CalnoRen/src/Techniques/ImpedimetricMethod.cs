/*
 * Defines the potentiostatic impedance spectroscopy technique: the AC amplitude, the end and step
 * potentials of a potential scan, and the dual-EIS recording mode, on top of the shared
 * impedimetric base. The constructor registers the begin/end potentials with their OCP-corrected
 * counterparts, sets default ranging, and installs the iteration overrides. Validate compares the
 * settings with a DeviceCapabilities object and collects MethodError entries; the axis,
 * point-count and potential-range members derive their values from ScanType and the potentials.
 * The ReceiveMeasurement variants pick the measurement class to match the connection and the
 * DualEIS extra-value flag. Settings are written as tagged name/value text and read back, each
 * time before delegating to the base class.
 */
namespace CalnoRen.Techniques
{
    using CalnoRen.Comm;
    using CalnoRen.Core;
    using CalnoRen.Core.Techniques;
    using CalnoRen.Data;
    using CalnoRen.Devices;
    using CalnoRen.Techniques.Impedance;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Technique for the potentiostatic impedance measurement; MethodIsGalvanostatic is cleared in
    /// the constructor, and the AC excitation is given as a potential amplitude (Eac).
    /// </summary>
    public class ImpedimetricMethod : ImpedimetricMethodBase
    {
        /// <summary>
        /// Passed to the base constructor to identify this technique.
        /// </summary>
        public const int TechniqueNumber = 14;
        public const string Name = "Impedance Spectroscopy";
        public const string ShortName = "EIS";
        /// <summary>
        /// Returned by GetMethodID.
        /// </summary>
        public const string MethodID = "eis";

        /// <summary>
        /// Dictionary containing names of possible dual-phase EIS measurement modes.
        /// This static property can be used for lookup instead of converting between <see cref="DualEISModes"/> enum and <see cref="string"/>.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, string> DualEISModeNames = new Dictionary<int, string>
        {
            { (int)DualEISModes.Bipot, "Sense working electrode vs reference" },
            { (int)DualEISModes.SenseWorkingElectrodeVsSense2, "Sense working electrode vs sense 2" },
            { (int)DualEISModes.ReferenceVersusSense2, "Sense reference electrode vs sense 2" }
        };

        /// <summary>
        /// Backing fields are hidden from the debugger so that only the properties show; each
        /// property except VersusOCPEndPotential writes through SetField.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _endPotential;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _eac = 0.01f;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _iac = 0.01f;
        /// <summary>
        /// NaN marks "no OCP-corrected end potential yet"; Validate and GetPotentialRangeParameters
        /// then fall back to EndPotential.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _versusOcpEndPotential = float.NaN;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _stepPotential = 0.01f;
        /// <summary>
        /// Defaults to a non-Bipot mode because the RecordDualEISMode setter rejects Bipot.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DualEISModes _recordDualEISMode = DualEISModes.SenseWorkingElectrodeVsSense2;

        public ImpedimetricMethod()
          : base(TechniqueNumber)
        {
            // Begin is registered before End; Validate reads OCPUseIndexedPar(0) for the begin
            // value and OCPUseIndexedPar(1) for the end value, so keep this order in step with
            // those indices.
            RegisterOcpParameter<float>(() => BeginPotential);
            // Each plain potential is paired with the field that holds its OCP-corrected value,
            // which the validation and range code prefer when it is not NaN.
            RegisterOcpCorrectedParameter<float>(() => VersusOCPPotential);
            RegisterOcpParameter<float>(() => EndPotential);
            RegisterOcpCorrectedParameter<float>(() => VersusOCPEndPotential);
            Ranging = new AutoRanging(0, 7, 7);
            // Potential autoranging spans the 10 mV range up to the 1 V range.
            RangingPotential = new AutoRangingPotential(new PotentialRange(PotentialRanges.pr10mV), new PotentialRange(PotentialRanges.pr1V));
            IterationMethodOverrides = new ImpedimetricIterationMethod();
            MethodIsGalvanostatic = false;
            // Set through the property rather than the field so the change goes through SetField.
            Eac = 0.01f;
            Potential = 0.0f;
        }

        /// <summary>
        /// Lower x-axis bound. For a potential scan it is the smaller of the two potentials, e.g.
        /// Begin 0.5 and End -0.2 give -0.2; a time scan starts at 0; a fixed measurement uses a -1
        /// to 1 window. Any other ScanType throws.
        /// </summary>
        public override float XLeft
        {
            get
            {
                switch (ScanType)
                {
                    case enumScanType.PGScan:
                        return BeginPotential < EndPotential ? BeginPotential : EndPotential;

                    case enumScanType.TimeScan:
                        return 0.0f;

                    case enumScanType.Fixed:
                        return -1f;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(ScanType));
                }
            }
        }

        /// <summary>
        /// Upper x-axis bound, mirroring XLeft: the larger of Begin and End for a potential scan,
        /// RunTime for a time scan, and 1 for a fixed measurement.
        /// </summary>
        public override float XRight
        {
            get
            {
                switch (ScanType)
                {
                    case enumScanType.PGScan:
                        return BeginPotential > EndPotential ? BeginPotential : EndPotential;

                    case enumScanType.TimeScan:
                        return RunTime;

                    case enumScanType.Fixed:
                        return 1f;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(ScanType));
                }
            }
        }

        /// <summary>
        /// AC amplitude; Validate compares it with the device's RMS amplitude limit, or for EmStat
        /// Pico with limits that depend on the current range.
        /// </summary>
        public float Eac
        {
            get => _eac;
            set => SetField(ref _eac, value, () => Eac);
        }

        public float Iac
        {
            get => _iac;
            set => SetField(ref _iac, value, () => Iac);
        }

        /// <summary>
        /// End of a potential scan; used with BeginPotential and StepPotential for the axis bounds
        /// and point counts.
        /// </summary>
        public float EndPotential
        {
            get => _endPotential;
            set => SetField(ref _endPotential, value, () => EndPotential);
        }

        /// <summary>
        /// OCP-corrected end potential. The internal setter writes the field directly, so unlike
        /// the other properties it does not go through SetField.
        /// </summary>
        public float VersusOCPEndPotential
        {
            get => _versusOcpEndPotential;
            internal set => _versusOcpEndPotential = value;
        }

        /// <summary>
        /// Potential increment between scan steps; the point and scan counts treat values of zero
        /// or less as "no steps" rather than dividing by them.
        /// </summary>
        public float StepPotential
        {
            get => _stepPotential;
            set => SetField(ref _stepPotential, value, () => StepPotential);
        }

        /// <summary>
        /// After storing the value, points the default x axis at potential for a potential scan or
        /// time for a time scan; a Fixed scan leaves DefaultXAxis as it was.
        /// </summary>
        public override enumScanType ScanType
        {
            get => _scanType;
            set
            {
                SetField(ref _scanType, value, () => ScanType);
                switch (value)
                {
                    case enumScanType.PGScan:
                        DefaultXAxis = DataArrayType.Potential;
                        break;
                    case enumScanType.TimeScan:
                        DefaultXAxis = DataArrayType.Time;
                        break;
                }
            }
        }

        /// <summary>
        /// Which electrode pair is sensed for the second EIS channel when the DualEIS extra value
        /// is requested.
        /// </summary>
        public DualEISModes RecordDualEISMode
        {
            get
            {
                return _recordDualEISMode;
            }
            set
            {
                // Bipot is rejected before SetField, so the stored mode never becomes Bipot;
                // deserializing a stored Bipot value throws here as well.
                if (value == DualEISModes.Bipot)
                    throw new NotSupportedException(IMoreStrings.GetString("Error.ImpedimetricMethod.NotSupported.DualEISMode.Bipot"));

                SetField(ref _recordDualEISMode, value, () => RecordDualEISMode);
            }
        }

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            //checks the parameters entered by the user. Returns a list of the errors found.
            //if it returns a list with 0 items, this means validation has passed.

            var errorList = new List<MethodError>();

            // A fixed frequency whose magnitude is below 1e-5 counts as zero.
            if (FreqType == enumFrequencyType.Fixed && Math.Abs(FixedFrequency) < 1e-5)
                errorList.Add(new MethodError(IMoreStrings.GetString("Error.FrequencyZero"), enumTechniqueParameter.FixedFrequency, true));
            // A MaxEISFrequency of exactly 0 is handled as "no EIS frequency information":
            // CalnoRen4 and MethodScript devices get an unknown-range message, others a
            // no-impedance-support message, and every check in the else branch is skipped.
            if (capab.MaxEISFrequency == 0.0f)
            {
                if (capab is CalnoRen4Capabilities || capab is MethodScriptDeviceCapabilities)
                    errorList.Add(new MethodError(IMoreStrings.GetString("Error.MinMaxFrequency.Unknown"), enumTechniqueParameter.Frequency, true));
                else
                    errorList.Add(new MethodError(IMoreStrings.GetString("Error.NoImpedimetricSupport"), enumTechniqueParameter.Frequency, true));
            }
            else
            {
                // Both potential pairs read the same capability values but feed different
                // messages: the plain pair for deposition, conditioning, standby and scan limits,
                // the embedded pair for the general Potential check.
                float potMin = (float)capab.MinPotential;
                float potMinEmbedded = capab.MinPotential;
                float potMax = (float)capab.MaxPotential;
                float potMaxEmbedded = capab.MaxPotential;
                SetDeviceCapabilities(capab);
                // Each pretreatment potential is only checked when its stage is used: a positive
                // time, or the cell left on after measuring.
                if (DepositionTime > 0.0)
                {
                    if (DepositionPotential > (double)potMax)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooHigh"), (object)potMax), enumTechniqueParameter.DepositionPotential, true));
                    if (DepositionPotential < (double)potMin)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooLow"), (object)potMin), enumTechniqueParameter.DepositionPotential, true));
                }
                if (ConditioningTime > 0.0)
                {
                    if (ConditioningPotential > (double)potMax)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooHigh"), (object)potMax), enumTechniqueParameter.ConditioningPotential, true));
                    if (ConditioningPotential < (double)potMin)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooLow"), (object)potMin), enumTechniqueParameter.ConditioningPotential, true));
                }
                if (CellOnAfterMeasurement)
                {
                    if (StandbyPotential > (double)potMax)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooHigh"), (object)potMax), enumTechniqueParameter.StandbyPotential, true));
                    if (StandbyPotential < (double)potMin)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooLow"), (object)potMin), enumTechniqueParameter.StandbyPotential, true));
                }
                // The begin value checked is the OCP-corrected one only when measuring versus OCP,
                // OCP index 0 is enabled and the corrected value is known; otherwise Potential is
                // used.
                float potBegin = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPPotential) ? VersusOCPPotential : Potential;

                // Same choice for the end value, using OCP index 1 and falling back to
                // EndPotential.
                float potEnd = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
                // Begin and end limits only apply to a potential scan.
                if (ScanType == enumScanType.PGScan)
                {
                    if (potBegin > (double)potMax)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.BeginPotential.TooHigh"), (object)potMax), enumTechniqueParameter.BeginPotential, true));
                    if (potBegin < (double)potMin)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.BeginPotential.TooLow"), (object)potMin), enumTechniqueParameter.BeginPotential, true));
                    if (potEnd > (double)potMax)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.EndPotential.TooHigh"), (object)potMax), enumTechniqueParameter.EndPotential, true));
                    if (potEnd < (double)potMin)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.EndPotential.TooLow"), (object)potMin), enumTechniqueParameter.EndPotential, true));
                }
                // The begin value is checked for every scan type against the embedded limits.
                if (potBegin > (double)potMaxEmbedded)
                    errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooHigh"), (object)potMaxEmbedded), enumTechniqueParameter.Potential, true));
                if (potBegin < (double)potMinEmbedded)
                    errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Potential.TooLow"), (object)potMinEmbedded), enumTechniqueParameter.Potential, true));
                // Interval checks apply only to time scans: an upper bound of 1800, a lower bound
                // of one single-frequency measurement (except for FastImpedance), and a run time
                // that must exceed the interval.
                if (ScanType == enumScanType.TimeScan)
                {
                    if (IntervalTime > 1800.0)
                        errorList.Add(new MethodError(IMoreStrings.GetString("Error.IntervalTime.TooHigh"), enumTechniqueParameter.IntervalTime, true));
                    if (!(this is FastImpedance) && IntervalTime < GetSingleFrequencyDuration())
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.IntervalTime.TooLow"), (object)GetSingleFrequencyDuration()), enumTechniqueParameter.IntervalTime, false));
                    if (RunTime <= (double)IntervalTime)
                        errorList.Add(new MethodError(IMoreStrings.GetString("Error.IntervalTime.Large"), enumTechniqueParameter.RunTime, true));
                }
                if (nFrequencies == 501)
                    errorList.Add(new MethodError(IMoreStrings.GetString("Error.nFrequencies.NotSupported"), enumTechniqueParameter.nFrequencies, false));
                if (ScanType == enumScanType.PGScan)
                {
                    // b is true when versus OCP, neither corrected value is known yet and fewer
                    // than two of the first two OCP parameters are enabled. Example: only Begin
                    // enabled versus OCP gives a count of 1, so b is true and the step error is
                    // added with its flag cleared.
                    bool b = IsVersusOCP && (float.IsNaN(VersusOCPPotential) && float.IsNaN(VersusOCPEndPotential) && (2 > ocpParameterNames.Where((name, index) => index < 2 && OCPUseIndexedPar(index)).ToArray().Length));
                    // The step must fit inside the span: Begin 0, End 0.005 and Step 0.01 give a
                    // span of 0.005 < 0.01, so this error is added.
                    if (Math.Abs(potBegin - potEnd) < StepPotential)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.StepPotential.TooHigh"), (object)BeginPotential, (object)EndPotential), enumTechniqueParameter.StepPotential, !b));
                }
                // For a frequency scan the extremes come from the frequency list; for a fixed
                // frequency both are that frequency. They drive the range checks and the
                // current-range and amplitude checks below.
                double maxFreq = (FreqType == enumFrequencyType.Scan) ? Freqs.Max() : FixedFrequency;
                double minfreq = (FreqType == enumFrequencyType.Scan) ? Freqs.Min() : FixedFrequency;
                // Custom frequency lists are refused for MethodScript devices and checked by
                // ValidateCustomFrequencies against the device's EIS frequency range for others.
                if (FrequencyMode == EnumFrequencyMode.Custom)
                {
                    if (capab is MethodScriptDeviceCapabilities)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.CustomFreqs.NotSupported"), capab), enumTechniqueParameter.None, true));
                    else
                        ValidateCustomFrequencies(capab.MinEISFrequency, capab.MaxEISFrequency, errorList);
                }
                else
                {
                    if (FrequencyMode == EnumFrequencyMode.Linear && capab is MethodScriptDeviceCapabilities)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.LinearFreqs.NotSupported"), capab), enumTechniqueParameter.None, true));
                    else
                    {
                        // FastImpedance skips these checks; for other methods, equal min and max
                        // is an error, and a descending scan with autoranging is added with its
                        // flag cleared.
                        if (!(this is FastImpedance))
                        {
                            if (MaxFrequency == MinFrequency)
                                errorList.Add(new MethodError(IMoreStrings.GetString("Error.MinMaxFrequency.Equal"), enumTechniqueParameter.None, true));
                            else if (MaxFrequency < MinFrequency && Ranging.Autoranging)
                                errorList.Add(new MethodError(IMoreStrings.GetString("Warning.ScanDirection.NotSupported"), enumTechniqueParameter.None, false));
                        }
                        if (maxFreq > (double)capab.MaxEISFrequency)
                            errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.MaxFrequency.TooHigh"), (object)capab.MaxEISFrequency), enumTechniqueParameter.MaxFrequency, true));
                        if (minfreq < (double)capab.MinEISFrequency)
                            errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.MinFrequency.TooLow"), (object)capab.MinEISFrequency), enumTechniqueParameter.MinFrequency, false));
                    }
                }
                if (capab.EISsettings != null)
                {
                    // The Length test guards the table lookup for the CRbyte of the maximum
                    // current range; when the allowed frequency for that range is below maxFreq,
                    // the message names the range GetCurrentRangeForFreq returns for maxFreq.
                    if (capab.EISsettings.MaxFreqForRange.Length > Ranging.MaximumCurrentRange.CRbyte && capab.EISsettings.GetMaxFreqForRange(Ranging.MaximumCurrentRange.CRbyte) < maxFreq)
                        errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Frequenc.TooHigh.CurrentRange"), new CurrentRange(capab.EISsettings.GetCurrentRangeForFreq(maxFreq)), maxFreq), enumTechniqueParameter.None, false));
                }
                else if (capab is MethodScriptDeviceCapabilities msCapabilities && msCapabilities.FrequencyDependentEISCurrentRanges != null)
                {
                    // Gathers the ranges listed for every frequency key above 99% of maxFreq, so a
                    // key slightly under it still counts (maxFreq 100000 accepts keys above
                    // 99000), keeping only ranges the device supports.
                    var availableRanges = msCapabilities.FrequencyDependentEISCurrentRanges.Keys.Where(f => f > 0.99f * maxFreq).SelectMany(f => msCapabilities.FrequencyDependentEISCurrentRanges[f])
                            .Where(cr => capab.SupportedRanges.Contains(cr)).ToArray();

                    if (!availableRanges.Contains(Ranging.MaximumCurrentRange))
                    {
                        // Suggests the smallest-factor range above the current maximum;
                        // FirstOrDefault returns the default when no larger range is available.
                        CurrentRange newRange = availableRanges.Where(a => a > Ranging.MaximumCurrentRange).OrderBy(a => (float)a.Factor).FirstOrDefault();
                        errorList.Add(new MethodError(String.Format(IMoreStrings.GetString("Error.Frequency.TooHigh.MaximumRange"), maxFreq, newRange), enumTechniqueParameter.None, false));
                    }
                }

                // Advanced parameters are validated with the minimum frequency for every device
                // except EmStat Pico.
                if (!(capab is EmStatPicoCapabilities))
                    ValidateAdvancedParameters(capab, errorList, minfreq);
                
                if (capab is EmStatPicoCapabilities)
                {
                    CurrentRange cr100 = new CurrentRange(CurrentRanges.cr100nA);
                    CurrentRange cr1u = new CurrentRange(CurrentRanges.cr1uA);
                    CurrentRange cr1m = new CurrentRange(CurrentRanges.cr1mA);
                    // For EmStat Pico the Eac limit depends on which range the ranging window
                    // reaches, tested in the order 100 nA, 1 µA, 1 mA, first match wins. Example:
                    // minimum 10 nA and maximum 1 µA spans 100 nA, so Eac must stay at or below
                    // 0.0069.
                    if ((Ranging.MaximumCurrentRange >= cr100 && Ranging.MinimumCurrentRange < cr100) || Ranging.MinimumCurrentRange == cr100)
                    {
                        if (Eac > 0.0069f)
                            errorList.Add(new MethodError(IMoreStrings.GetString(nameof(IMoreStrings.Error_Eac_VeryHigh)), enumTechniqueParameter.AcPotential, true));
                    }
                    else if ((Ranging.MaximumCurrentRange >= cr1u && Ranging.MinimumCurrentRange < cr1u) || (Ranging.MinimumCurrentRange == cr1u))
                    {
                        if (Eac > 0.0649f)
                            errorList.Add(new MethodError(IMoreStrings.GetString(nameof(IMoreStrings.Error_Eac_High)), enumTechniqueParameter.AcPotential, true));
                    }
                    else if ((Ranging.MaximumCurrentRange >= cr1m && Ranging.MinimumCurrentRange < cr1m) || (Ranging.MinimumCurrentRange == cr1m))
                    {
                        if (Eac > 0.0649f)
                            errorList.Add(new MethodError(IMoreStrings.GetString(nameof(IMoreStrings.Error_Eac_High1mA)), enumTechniqueParameter.AcPotential, true));
                    }
                    else
                    {
                        // When the window reaches none of those three ranges, the general device
                        // RMS amplitude limit applies.
                        if (Eac > (float)capab.MaxEISAmplitudeERMS)
                            errorList.Add(new MethodError(string.Format(IMoreStrings.GetString(nameof(IMoreStrings.Error_Eac_High_General)), (object)capab.MaxEISAmplitudeERMS), enumTechniqueParameter.AcPotential, true));
                    }
                }
                else
                {
                    // Devices whose amplitude limit depends on frequency are checked at maxFreq;
                    // others use the single MaxEISAmplitudeERMS value.
                    if (capab is IFrequencyDependentMaxISAmplitudePotential maxAmpCapab)
                    {
                        float maxEac = maxAmpCapab.GetMaxEISAmplitudeERMSAtFrequency((float)maxFreq);
                        if ((double)Eac > maxEac)
                            errorList.Add(new MethodError(string.Format(IMoreStrings.GetString(nameof(IMoreStrings.Error_Eac_High_General)), (object)maxEac), enumTechniqueParameter.AcPotential, true));
                    }
                    else
                    {
                        if ((double)Eac > capab.MaxEISAmplitudeERMS)
                            errorList.Add(new MethodError(string.Format(IMoreStrings.GetString(nameof(IMoreStrings.Error_Eac_High_General)), (object)capab.MaxEISAmplitudeERMS), enumTechniqueParameter.AcPotential, true));
                    }
                }
                if (MuxMethod != MuxMethod.None)
                {
                    // Scans for the first enabled channel; reaching the end, including for an
                    // empty BitArray, means no channel is selected.
                    BitArray includeMultiplexChannel = UseMuxChannel;
                    int index = 0;
                    while (index < includeMultiplexChannel.Length && !includeMultiplexChannel[index])
                        ++index;
                    if (index == includeMultiplexChannel.Length)
                        errorList.Add(new MethodError(IMoreStrings.GetString("Error.OneMultiChannel"), enumTechniqueParameter.None, true));
                }
                // Multiplexing cannot be combined with any trigger option; the stirrer with
                // triggers is added with its flag cleared.
                if (MuxMethod != MuxMethod.None && (UseTriggerOnEquil || UseTriggerOnStart || UseTriggerOnDelay || UseTriggerOnFinish))
                    errorList.Add(new MethodError(IMoreStrings.GetString("Error.MultiChannel.NotSupportedWithMultiSquareWaveTrigger"), enumTechniqueParameter.None, true));
                if (UseStirrer && (UseTriggerOnStart || UseTriggerOnDelay || UseTriggerOnEquil || UseTriggerOnFinish))
                    errorList.Add(new MethodError(IMoreStrings.GetString("Error.Stirrer.NotSupportedWithTriggering"), enumTechniqueParameter.None, false));
                if (UseHWSync && !SupportsHWSync(capab))
                    errorList.Add(new MethodError(string.Format(IMoreStrings.GetString("Error.Technique.HardwareSyncNotSupported"), this), enumTechniqueParameter.None, true));
                // Only checked when DualEIS is requested and the device reports dual-EIS
                // capabilities; the mode's display name from DualEISModeNames prefixes the
                // message.
                if ((ExtraValueMsk & (ExtraValueMask.DualEIS)) == ExtraValueMask.DualEIS &&
                    capab is IDualEISCapabilities dualEisCapabilities && !dualEisCapabilities.SupportedDualEisModes.HasFlag(RecordDualEISMode))
                    errorList.Add(new MethodError(DualEISModeNames[(int)RecordDualEISMode] + IMoreStrings.GetString("Error.RecordDualEISMode.NotSupported"), enumTechniqueParameter.None, true));
            }
            return errorList;
        }

        /// <summary>
        /// Returns the properties whose values set the potential range. A versus-OCP potential scan
        /// yields two entries, begin and end; every other case yields one, the begin value, using
        /// the OCP-corrected field whenever its OCP flag is set and its value is known.
        /// </summary>
        protected override List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            var args = new List<Expression<Func<float>>>();
            if (ScanType == enumScanType.PGScan && IsVersusOCP)
            {
                if (OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPPotential))
                    args.Add(() => VersusOCPPotential);
                else
                    args.Add(() => BeginPotential);

                if (OCPUsePar(() => EndPotential) && !float.IsNaN(VersusOCPEndPotential))
                    args.Add(() => VersusOCPEndPotential);
                else
                    args.Add(() => EndPotential);
            }
            else
            {
                // Outside a versus-OCP potential scan the plain fallback is Potential, not
                // BeginPotential.
                if (OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPPotential))
                    args.Add(() => VersusOCPPotential);
                else
                    args.Add(() => Potential);
            }
            return args;
        }

        /// <summary>
        /// Default MethodScript variables, each with name, float flag, first sample and sample
        /// increment; frequency, real and imaginary impedance sit at positions 0 to 2, and a time
        /// scan adds ExtraVariable at position 3.
        /// </summary>
        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            if (ScanType != enumScanType.TimeScan)
                return new List<(string Name, bool IsFloat, int FirstSample, int SampleIncr)>()
                {
                    (parameters.FrequencyVariable, true, 0 , 0),
                    (parameters.RealImpedanceVariable, true, 1, 0),
                    (parameters.ImaginaryImpedanceVariable,true, 2, 0)
                };
            else
                return new List<(string Name, bool IsFloat, int FirstSample, int SampleIncr)>()
                {
                    (parameters.FrequencyVariable, true, 0 , 0),
                    (parameters.RealImpedanceVariable, true, 1, 0),
                    (parameters.ImaginaryImpedanceVariable,true, 2, 0),
                    (parameters.ExtraVariable,true, 3 , 0),
                };
        }

        public override string ToString() => IMoreStrings.GetString("EIS.MethodName");

        public override string ToShortString() => IMoreStrings.GetString("EIS.MethodShortName");

        public override string GetMethodID() => MethodID;

        /// <summary>
        /// Builds the measurement without running it, unlike the async variant, which awaits
        /// RunMeasurementTaskAsync before returning.
        /// </summary>
        public override ActiveMeasurement ReceiveMeasurement(ClientConnection conn, int muxChannel, MeasType measType, global::CalnoRen.Comm.Buffer measBuff = null)
        {
            return new ImpedimetricMeasurement(conn, this, muxChannel, measType);
        }

        public override async Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection conn, int muxChannel, MeasType measType, global::CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            ImpedimetricMeasurement measurement = new ImpedimetricMeasurement(conn, this, muxChannel, measType, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <summary>
        /// The dual-channel measurement is used only when the DualEIS flag is set and the
        /// connection's capabilities support dual EIS; otherwise the single-channel one is used
        /// even if the flag is set.
        /// </summary>
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, global::CalnoRen.Comm.Buffer measBuff = null) =>
            ((ExtraValueMsk & ExtraValueMask.DualEIS) == ExtraValueMask.DualEIS && c.Capabilities is IDualEISCapabilities) ?
                new DualImpedimetricMeasMS(c, this, muxChannel, measType, measBuff) : new ImpedimetricMeasMS(c, this, muxChannel, measType, measBuff);

        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, global::CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            // Same choice as the synchronous version; DualImpedimetricMeasMS is held through the
            // ImpedimetricMeasMS variable, and the task barrier is passed on before the
            // measurement task is awaited.
            ImpedimetricMeasMS measurement = ((ExtraValueMsk & ExtraValueMask.DualEIS) == ExtraValueMask.DualEIS && c.Capabilities is IDualEISCapabilities) ?
                new DualImpedimetricMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier) :
                new ImpedimetricMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            return new MethodScriptEIS(this, capabilities, forEditor, connMS);
        }

        /// <summary>
        /// Fixed frequency: floor(|End - Begin| / Step) + 1, e.g. 0 to 0.1 by 0.01 gives 11.
        /// Frequency scan: floor(nFrequencies * (steps + 1)), e.g. 5 frequencies give 55. A
        /// non-positive step gives 0.
        /// </summary>
        protected override int GetNPointsPGScan()
        {
            if (StepPotential > 0)
            {
                return FreqType == enumFrequencyType.Fixed
                    ? Convert.ToInt32(Math.Floor((float)(Math.Abs(EndPotential - BeginPotential) / StepPotential))) + 1
                    : Convert.ToInt32(Math.Floor((float)(nFrequencies * (Math.Abs((EndPotential - BeginPotential) / StepPotential) + 1f))));
            }
            else
                return 0;
        }

        /// <summary>
        /// Number of potential steps, truncated toward zero: 0 to 0.1 by 0.01 gives 10, one less
        /// than the fixed-frequency point count.
        /// </summary>
        protected override int GetNScansPGScan()
        {
            return StepPotential > 0 ? (int)Math.Abs((EndPotential - BeginPotential) / StepPotential) : 0;
        }

        /// <summary>
        /// Writes the section tag and this class's values before the base values. The key names
        /// must match the case labels in DeSerializeTechniqueSpecific; ForceMaxHStabFilter travels
        /// under "FilterSonThresholdDecades", and Iac is not written.
        /// </summary>
        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, "EISSettings");
            ValueTextHelper.WriteNamedFloat(tw, "Begin", BeginPotential);
            ValueTextHelper.WriteNamedFloat(tw, "StepPotential", StepPotential);
            ValueTextHelper.WriteNamedFloat(tw, "End", EndPotential);
            ValueTextHelper.WriteNamedFloat(tw, "EndOCP", VersusOCPEndPotential);
            ValueTextHelper.WriteNamedFloat(tw, "Eac", Eac);
            ValueTextHelper.WriteNamedBool(tw, "FilterSonThresholdDecades", ForceMaxHStabFilter);
            ValueTextHelper.WriteNamedInt(tw, "DualEISMode", (int)RecordDualEISMode);
            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        /// Reads line by line and sets each recognised key through its property; unrecognised keys
        /// are ignored here. Afterwards the whole text goes to the base class, which sees these
        /// lines too.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string tag = string.Empty;
            string data = string.Empty;
            StringReader sr = new StringReader(contents);
            while (sr.Peek() > -1)
            {
                string currentLine = sr.ReadLine();
                ValueTextHelper.SplitKeyValue(currentLine, ref tag, ref data);
                switch (tag)
                {
                    case "Begin":
                        BeginPotential = ValueTextHelper.ParseFloat(data);
                        break;
                    case "Eac":
                        Eac = ValueTextHelper.ParseFloat(data);
                        break;
                    case "End":
                        EndPotential = ValueTextHelper.ParseFloat(data);
                        break;
                    case "EndOCP":
                        // Uses the internal setter, so a restored OCP-corrected end value is
                        // stored without SetField.
                        VersusOCPEndPotential = ValueTextHelper.ParseFloat(data);
                        break;
                    case "StepPotential":
                        StepPotential = ValueTextHelper.ParseFloat(data);
                        break;
                    case "FilterSonThresholdDecades":
                        ForceMaxHStabFilter = ValueTextHelper.ParseBool(data);
                        break;
                    case "DualEISMode":
                        // Passes through the RecordDualEISMode setter, so a stored Bipot value
                        // throws during loading.
                        RecordDualEISMode = (DualEISModes)ValueTextHelper.ParseInt(data);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }

        /// <summary>
        /// MethodScript devices report both ranging types; other devices use the method's
        /// configured RangingType.
        /// </summary>
        public override Method.RangingTypes SupportedRangingType(DeviceCapabilities capabilities) =>
            capabilities is MethodScriptDeviceCapabilities ? Method.RangingTypes.Both : RangingType;
    }
}
