/*
 * Configures galvanostatic impedance spectroscopy: it stores the DC current, the AC amplitude and
 * the scan currents, checks them against device capabilities, serializes them and creates the
 * objects that run the measurement. Current values are kept relative to a reference range,
 * OriginalAppliedCurrentRange. When autoranging moves the active AppliedCurrentRange without
 * telling the reference, the public getters rescale the stored values through ToAppliedRange. Each
 * setter first makes the active range the reference through AdoptAppliedRangeAsOriginal, so the
 * value a user enters is kept as entered. Validate gathers every problem into a list of
 * MethodError rather than stopping at the first, except when the device has no GEIS frequency at
 * all.
 */
using CalnoRen.Comm;
using CalnoRen.Devices;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalnoRen.Techniques.Impedance;
using System.Collections;
using Buffer = CalnoRen.Comm.Buffer;


namespace CalnoRen.Techniques
{
    /// <summary>
    /// Galvanostatic Impedance Spectroscopy
    /// </summary>
    public class ImpedimetricGstatMethod : ImpedimetricMethodBase, IPotentiometric
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ImpedimetricGstatMethod() : base(TechniqueNumber)
        {
            // Overrides how iterations are run for this technique; the ranging objects set next
            // supply the default applied current range.
            this.IterationMethodOverrides = new ImpedimetricGstatIterationMethod();
            this.Ranging = new AutoRanging();
            this.RangingPotential = new AutoRangingPotential();
            // Going through the property setter also records this range as
            // OriginalAppliedCurrentRange, so ToAppliedRange starts with no rescaling.
            this.AppliedCurrentRange = this.Ranging.CurrentRange;

            // Standard values for GIS only
            ScanType = enumScanType.Fixed;
        }
        #endregion

        #region constants
        /// <summary>
        /// Technique unique number (18), used by firmware
        /// </summary>
        public const int TechniqueNumber = 18;
        #endregion

        #region parameters

        /// <summary>
        /// MethodID
        /// </summary>
        public const string MethodID = "gis";

        /// <summary>
        /// The placeholder is filled with the method itself, whose ToString returns Name.
        /// </summary>
        private const string HWSyncNotSupported = "{0} does not support hardware synchronization.";

        /// <summary>
        /// GIS name of technique
        /// </summary>
        public const string Name = "Galvanostatic Impedance Spectroscopy";

        /// <summary>
        /// GIS short name of technique
        /// </summary>
        public const string ShortName = "GIS";

        /// <summary>
        /// Backing field for GEquilibrationTime, which is not range dependent and is read back
        /// unchanged.
        /// </summary>
        private float _gEquilibrationTime;
        /// <summary>
        /// The active range, which can differ from OriginalAppliedCurrentRange after
        /// SetAppliedCurrentRangeSilent or SetCompatibleAppliedRangeSilent.
        /// </summary>
        private CurrentRange _appliedCurrentRange;
        /// <summary>
        /// These current fields hold values as entered for the reference range; the getters scale
        /// them to the active range, and the serializer writes them raw.
        /// </summary>
        private float _iac = 0.01f;
        private float _current = 0f;
        private float _endCurrent = 1f;
        private float _stepCurrent = 0.01f;

        /// <summary>
        /// Amplitude of current (A)
        /// </summary>
        public float Iac
        {
            // Scaled to the active range, so after an autoranging step the same stored amplitude
            // can read back as a different number.
            get => ToAppliedRange(_iac);
            set
            {
                // Must run before SetField so the new value is stored relative to the range now
                // active; otherwise a later read would rescale it a second time.
                AdoptAppliedRangeAsOriginal();
                this.SetField(ref _iac, value, () => Iac);
            }
        }

        /// <summary>
        /// DC component of current (A)
        /// </summary>
        public float Idc
        {
            // Idc has no storage of its own; reads and writes go straight to the base
            // BeginCurrent.
            get => this.BeginCurrent;
            set => this.BeginCurrent = value;
        }

        [ScriptOverridable("EndCurrent", "Irange")]
        public virtual float EndCurrent
        {
            // Read through ToAppliedRange like the other range-dependent currents, so Validate and
            // GetNPointsPGScan see values in the active range.
            get => ToAppliedRange(_endCurrent);
            set
            {
                // Same order as the Iac setter: re-base the range first, then store.
                AdoptAppliedRangeAsOriginal();
                this.SetField(ref _endCurrent, value, () => EndCurrent);
            }
        }

        [ScriptOverridable("StepCurrent", "Irange")]
        public virtual float StepCurrent
        {
            // Also used as the divisor in the PGScan step checks and point counts, where only
            // positive values produce points.
            get => ToAppliedRange(_stepCurrent);
            set
            {
                // Re-bases the reference range before storing, as in the other current setters.
                AdoptAppliedRangeAsOriginal();
                this.SetField(ref _stepCurrent, value, () => StepCurrent);
            }
        }

        /// <summary>
        /// Time used to equilibrate the system before starting GEIS measurement
        /// </summary>
        public float GEquilibrationTime
        {
            // Plain value, not range dependent; it is added into PretreatmentDuration.
            get => _gEquilibrationTime;
            set => this.SetField(ref _gEquilibrationTime, value, () => GEquilibrationTime);
        }


        #endregion

        /// <summary>
        /// Left of the x axes
        /// </summary>
        public override float XLeft
        {
            get
            {
                // The X axis range depends only on the scan type; any value other than the three
                // handled ones throws instead of returning a default.
                switch (ScanType)
                {
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ScanType));
                    // For a current scan the left edge is the smaller of begin and end, so
                    // descending scans still give left < right.
                    case enumScanType.PGScan: return (this.BeginCurrent < this.EndCurrent) ? this.BeginCurrent : this.EndCurrent;
                    case enumScanType.TimeScan: return 0;
                    case enumScanType.Fixed: return -1;
                }
            }
        }

        /// <summary>
        /// Right of the x axes
        /// </summary>
        public override float XRight
        {
            // Mirrors XLeft, case by case.
            get
            {
                switch (ScanType)
                {
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ScanType));
                    // Takes the larger of begin and end, e.g. begin 0.2 and end 0.1 give 0.2 here
                    // and 0.1 in XLeft.
                    case enumScanType.PGScan: return (this.BeginCurrent > this.EndCurrent) ? this.BeginCurrent : this.EndCurrent;
                    // A time scan runs from 0 to RunTime; Fixed uses the symmetric span -1 to 1.
                    case enumScanType.TimeScan: return this.RunTime;
                    case enumScanType.Fixed: return 1;
                }
            }
        }




        /// <summary>
        /// Type of ranging
        /// </summary>
        public override Method.RangingTypes RangingType => Method.RangingTypes.Potential;

        /// <summary>
        /// This method does not support OCP mode!
        /// </summary>
        public override int OCPmode { get => 0; set { /* PGEIS cannot use OCP mode. */ } }

        #region Methods

        /// <summary>
        /// Gets key identifying the method
        /// </summary>
        public override string GetMethodID() => MethodID;

        /// <summary>
        /// Gets the method's name
        /// </summary>
        public override string ToString() => Name;
        #endregion


        /// <summary>
        /// Validates the method. Returns error messages if configuration is invalid.
        /// </summary>
        /// <param name="capab"></param>
        /// <param name="isVersusOCP">if true assumes that this method will execute an OCP measurement</param>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // Errors are collected, so the caller receives every problem found in one pass; the
            // last MethodError argument is false for the advisory messages and true for the limit
            // errors.
            var ret = new List<MethodError>();
            // With no GEIS frequency the device cannot run the technique at all, and the message
            // depends on whether the instrument is one of the two capability types named here.
            if (capab.MaxGEISFrequency == 0f)
            {
                if (capab is CalnoRen4Capabilities || capab is MethodScriptDeviceCapabilities)
                {
                    ret.Add(new MethodError(string.Concat("The firmware of the selected instrument does not support ", ShortName), enumTechniqueParameter.Frequency, true));
                }
                else
                {
                    ret.Add(new MethodError(string.Concat("Selected instrument does not support ", ShortName), enumTechniqueParameter.Frequency, true));
                }
                // Returns early so the remaining checks, which divide and compare against GEIS
                // limits, never run on such a device.
                return ret;
            }
            // 10E-06f equals 1e-5, the 10 uHz in the message; the test uses the absolute value, so
            // negative frequencies are checked the same way.
            if (this.FreqType == enumFrequencyType.Fixed && Math.Abs(this.FixedFrequency) < 10E-06f)
            {
                ret.Add(new MethodError("Fixed frequency cannot be smaller than 10 uHz.", enumTechniqueParameter.FixedFrequency, true));
            }

            // maxP and minP hold current limits despite the names; they bound the DC currents
            // checked further down.
            float minV = capab.MinPotential,
                maxP = capab.MaxCurrent,
                minP = capab.MinCurrent,
                maxV = capab.MaxPotential;

            // On CalnoRen4 instruments with current range byte 7, the allowed current limits are
            // halved before any current checks.
            if(capab is CalnoRen4Capabilities && AppliedCurrentRange.CRbyte == 7)
            {
                // Example: limits of -0.01 and 0.01 become -0.005 and 0.005 before any current
                // comparison.
                minP = minP / 2f;
                maxP = maxP / 2f;
            }

            // Called before the remaining checks, which read further capability-dependent
            // settings.
            SetDeviceCapabilities(capab);

            // Deposition potential is only checked when a deposition step will actually run, i.e.
            // a positive time.
            if (DepositionTime > 0)
            {
                if (DepositionPotential > maxV)
                {
                    ret.Add(new MethodError(string.Format("Deposition potential is greater than max. ({0}V).", maxV), enumTechniqueParameter.DepositionPotential, true));
                }

                if (DepositionPotential < minV)
                {
                    ret.Add(new MethodError(string.Format("Deposition potential is smaller than min. ({0}V).", minV), enumTechniqueParameter.DepositionPotential, true));
                }
            }

            // Conditioning follows the same rule: the potential is checked only when the
            // conditioning time is positive.
            if (ConditioningTime > 0)
            {
                if (ConditioningPotential > maxV)
                {
                    ret.Add(new MethodError(string.Format("Conditioning potential is greater than max. ({0}V).", maxV),
                        enumTechniqueParameter.ConditioningPotential, true));
                }

                if (ConditioningPotential < minV)
                {
                    ret.Add(new MethodError(string.Format("Conditioning potential is smaller than min. ({0}V).", minV),
                        enumTechniqueParameter.ConditioningPotential, true));
                }
            }

            // Standby potential matters only if the cell stays on after the measurement.
            if (CellOnAfterMeasurement)
            {
                if (StandbyPotential > maxV)
                {
                    ret.Add(new MethodError(string.Format("Standby potential is greater than max. ({0}V).", maxV),
                        enumTechniqueParameter.StandbyPotential, true));
                }

                if (StandbyPotential < minV)
                {
                    ret.Add(new MethodError(string.Format("Standby potential is smaller than min. ({0}V).", minV),
                        enumTechniqueParameter.StandbyPotential, true));
                }
            }

            // Check Iac vs Cell specifications
            if (capab is IFrequencyDependentMaxISAmplitudeCurrent freqDependentDeviceCapabilities)
            {
                // For a frequency scan the first entry of Freqs is used, so Freqs must hold at
                // least one value when FreqType is Scan.
                float freq = (this.FreqType == enumFrequencyType.Scan) ? (float)Freqs[0] : (float)FixedFrequency;
                float maxAmpVRMS = freqDependentDeviceCapabilities.GetMaxGEISAmplitudeiRMSAtFrequency(freq);

                // The chain runs in priority order: frequency-dependent limits, then MethodScript
                // devices, then the 10 mA range rule, then the general EISsettings limit; only the
                // first matching branch applies.
                if (this.Iac > maxAmpVRMS)
                {
                    ret.Add(new MethodError(string.Format("Amplitude (AC max. {0} / R max. {1:E4}A) exceeds the specifications for this instrument.",
                        AppliedCurrentRange.ToString(), maxAmpVRMS), enumTechniqueParameter.AcCurrent, true));
                }
            }
            else if (capab is MethodScriptDeviceCapabilities)
            {
                // On MethodScript devices the amplitude is compared with MaxEISAmplitudeERMS.
                if (this.Iac > capab.MaxEISAmplitudeERMS)
                {
                    ret.Add(new MethodError(string.Format("Amplitude (AC max. {0} / R max. {1:E4}A) exceeds the specifications for this instrument.",
                        AppliedCurrentRange.ToString(), capab.MaxEISAmplitudeERMS), enumTechniqueParameter.AcCurrent, true));
                }
            }
            else if ((this.AppliedCurrentRange == new CurrentRange(CurrentRanges.cr10mA) && Iac > capab.EISsettings.MaxAmpMDAC / 2f))
            {
                // On the 10 mA range only half of MaxAmpMDAC is allowed; e.g. a MaxAmpMDAC of 0.02
                // allows an amplitude up to 0.01.
                ret.Add(new MethodError("Amplitude (AC) exceeds the specifications for the 10 mA current range (max. " + (capab.EISsettings.MaxAmpMDAC / 2f).ToString() + "A)",
                    enumTechniqueParameter.AcCurrent, true));
            }
            else if (
                this.AppliedCurrentRange != new CurrentRange(CurrentRanges.cr10mA) && Iac > capab.EISsettings.MaxAmpMDAC
                )
            {
                // On any other range the full MaxAmpMDAC is the limit.
                ret.Add(new MethodError(string.Format("Amplitude (AC max. {0} / R max. {1:E4}A) exceeds the specifications for this instrument.",
                AppliedCurrentRange.ToString(),capab.EISsettings.MaxAmpMDAC), enumTechniqueParameter.AcCurrent, true));
            }

            // pkpk equals Iac times the square root of 2; e.g. Iac 0.01 gives about 0.01414, which
            // is added to and subtracted from each DC current below.
            float pkpk = 2f * this.Iac / (float)Math.Sqrt(2);
            
            // Check begin current
            if (ScanType == enumScanType.PGScan)
            {
                // The else-if pairs mean a value beyond the bare limit reports only that error and
                // skips the amplitude check on the same side; both sides are checked
                // independently.
                if (this.BeginCurrent > maxP)
                {
                    ret.Add(new MethodError(string.Format("Current is greater than max. ({0}A / {1}).",
                    maxP, this.AppliedCurrentRange.ToString()),
                    enumTechniqueParameter.BeginPotential, true));
                }
                else if (this.BeginCurrent + pkpk > maxP)
                {
                    ret.Add(new MethodError(string.Format("Current vs Amplitude is greater than max. ({0}A / {1}).",
                    maxP, this.AppliedCurrentRange.ToString()),
                    enumTechniqueParameter.BeginPotential, true));
                }

                // Lower bound check: e.g. minP -0.01, BeginCurrent -0.005 and pkpk 0.01414 give
                // -0.01914 < -0.01, so the amplitude error is added.
                if (this.BeginCurrent < minP)
                {
                    ret.Add(new MethodError(string.Format("Current is smaller than min. ({0}A / {1}).", 
                    minP, this.AppliedCurrentRange.ToString()),
                        enumTechniqueParameter.BeginPotential, true));
                }
                else if (this.BeginCurrent - pkpk < minP)
                {
                    ret.Add(new MethodError(string.Format("Current vs Amplitude is smaller than min. ({0}A / {1}).",
                    minP, this.AppliedCurrentRange.ToString()),
                        enumTechniqueParameter.BeginPotential, true));
                }

                // End current gets the same upper and lower checks as the begin current, reported
                // against EndPotential.
                if (this.EndCurrent > maxP)
                {
                    ret.Add(new MethodError(string.Format("Current is greater than max. ({0}A / {1}).",
                    maxP, this.AppliedCurrentRange.ToString()), 
                    enumTechniqueParameter.EndPotential, true));
                }
                else if (this.EndCurrent + pkpk > maxP)
                {
                    ret.Add(new MethodError(string.Format("Current vs Amplitude is greater than max. ({0}A / {1}).",
                    maxP, this.AppliedCurrentRange.ToString()),
                    enumTechniqueParameter.EndPotential, true));
                }

                if (this.EndCurrent < minP)
                {
                    ret.Add(new MethodError(string.Format("Current is smaller than min. ({0}A / {1}).",
                    minP, this.AppliedCurrentRange.ToString()), 
                    enumTechniqueParameter.EndPotential, true));
                }
                else if (this.EndCurrent - pkpk < minP)
                {
                    ret.Add(new MethodError(string.Format("Current vs Amplitude is smaller than min. ({0}A / {1}).",
                    minP, this.AppliedCurrentRange.ToString()),
                    enumTechniqueParameter.EndPotential, true));
                }
            }
            else
            {
                // Fixed and time scans use the single DC current, Current, instead of begin and
                // end.
                if (this.Current > maxP)
                {
                    ret.Add(new MethodError(string.Format("Current is greater than max. ({0}A / {1}).", 
                    maxP, this.AppliedCurrentRange.ToString()), 
                    enumTechniqueParameter.Potential, true));
                }
                else if (this.Current + pkpk > maxP)
                {
                    ret.Add(new MethodError(string.Format("Current vs Amplitude is greater than max. ({0}A / {1}).",
                    maxP, this.AppliedCurrentRange.ToString()),
                    enumTechniqueParameter.BeginPotential, true));
                }

                if (this.Current < minP)
                {
                    ret.Add(new MethodError(string.Format("Current is smaller than min. ({0}A / {1}).", 
                    minP, this.AppliedCurrentRange.ToString()),
                        enumTechniqueParameter.Potential, true));
                }
                else if (this.Current - pkpk < minP)
                {
                    ret.Add(new MethodError(string.Format("Current vs Amplitude is smaller than min. ({0}A / {1}).",
                    minP, this.AppliedCurrentRange.ToString()),
                        enumTechniqueParameter.BeginPotential, true));
                }
            }

            // The timing checks apply only to time scans.
            if (ScanType == enumScanType.TimeScan)
            {
                // IntervalTime is compared with 1800, the 30 minutes named in the message.
                if (this.IntervalTime > 1800)
                {
                    ret.Add(new MethodError("Interval time cannot be bigger than 30 minutes for GEIS.",
                        enumTechniqueParameter.IntervalTime, true));
                }

                // If the interval is shorter than one single-frequency measurement, the message is
                // added with false as its last argument, unlike the hard limit errors.
                if (this.IntervalTime < GetSingleFrequencyDuration())
                {
                    ret.Add(new MethodError(string.Format("Interval time must be bigger than measurement time ({0}).", GetSingleFrequencyDuration()), 
                        enumTechniqueParameter.IntervalTime, false));
                }

                // A run time equal to the interval is rejected as well, since the test uses <=.
                if (this.RunTime <= IntervalTime)
                {
                    ret.Add(new MethodError("Run time cannot be smaller than or equal to interval time.",
                        enumTechniqueParameter.RunTime, true));
                }
            }

            // Exact equality: only a count of exactly 501 triggers the advice.
            if (this.nFrequencies == 501)
            {
                ret.Add(new MethodError("Consider reducing the number of values per decade for faster measurements.", enumTechniqueParameter.nFrequencies, false));
            }

            switch (ScanType)
            {
                case enumScanType.Fixed: //GEIS
                    break;
                case enumScanType.PGScan:
                    // Compares the number of steps with the step size itself; e.g. begin 0, end
                    // 0.1, step 0.01 gives 10, which is not below 0.01, so no error.
                    if (System.Math.Abs(BeginCurrent - EndCurrent) / StepCurrent < StepCurrent)
                    {
                        ret.Add(new MethodError(string.Format("Start ({0:E2}A) and end ({1:E2}A) current are too close (not enough steps).",
                        BeginCurrent, EndCurrent), enumTechniqueParameter.StepPotential, true));
                    }
                    break;
                case enumScanType.TimeScan:
                    break;
                default:
                    break;
            }

            // For a fixed frequency, start and end are the same value; for a scan they are the
            // first and last entries of Freqs.
            double startFreq = this.FreqType == enumFrequencyType.Scan ? Freqs[0] : FixedFrequency;
            double endFreq = this.FreqType == enumFrequencyType.Scan ? Freqs.Last() : FixedFrequency;

            // Custom frequency lists are rejected outright on MethodScript devices and otherwise
            // checked by ValidateCustomFrequencies against the device band.
            if (this.FrequencyMode == EnumFrequencyMode.Custom)
            {
                if (capab is MethodScriptDeviceCapabilities)
                {
                    ret.Add(new MethodError($"{capab} does not support custom frequency range.", enumTechniqueParameter.None, true));
                }
                else
                {
                    this.ValidateCustomFrequencies(capab.MinEISFrequency, capab.MaxGEISFrequency, ret);
                }
            }
            else if (this.FrequencyMode == EnumFrequencyMode.Linear && capab is MethodScriptDeviceCapabilities)
            {
                ret.Add(new MethodError($"{capab} does not support linear scale.", enumTechniqueParameter.None, true));
            }
            else
            {
                // The type test lets FastImpedanceGstat skip the min/max ordering checks but still
                // run the band checks below.
                if (!(this is CalnoRen.Core.Techniques.FastImpedanceGstat))  // FastImpedanceGstat allows min > max
                {
                    // Equal limits are always an error; max below min only produces a message when
                    // potential autoranging is on, and then with false as its last argument.
                    if (this.MaxFrequency == this.MinFrequency)
                    {
                        ret.Add(new MethodError("Maximum frequency cannot be equal to minimum frequency.", enumTechniqueParameter.None, true));
                    }
                    else if (this.MaxFrequency < this.MinFrequency && this.RangingPotential.Autoranging)
                    {
                        ret.Add(new MethodError("Maximum frequency is smaller than minimum frequency.", enumTechniqueParameter.None, false));
                    }
                }
                // startFreq is tested against the GEIS maximum and endFreq against the EIS
                // minimum, on the assumption that a scan runs from high to low.
                if (startFreq > capab.MaxGEISFrequency)
                {
                    ret.Add(new MethodError(string.Format("Maximum frequency is greater than max. ({0}Hz).",
                    capab.MaxGEISFrequency), enumTechniqueParameter.MaxFrequency, true));
                }

                // Reported with false as its last argument, the same as other advisory messages.
                if (endFreq < capab.MinEISFrequency)
                {
                    ret.Add(new MethodError(string.Format("Minimum frequency is smaller than min. ({0}Hz), increase duration.",
                    capab.MinEISFrequency), enumTechniqueParameter.MinFrequency, false));
                }
            }

            #region Check Ranges & Frequency Bands
            // Devices with EISsettings use per-range frequency tables; MethodScript devices answer
            // the same question through their own capabilities.
            if (capab.EISsettings != null)
            {
                // The length test keeps the CRbyte index within MaxFreqForRange; the 0.9999 factor
                // adds a small tolerance so a start frequency equal to the range's maximum does
                // not trip the check.
                if (capab.EISsettings.MaxFreqForRange.Length > AppliedCurrentRange.CRbyte
                    && capab.EISsettings.GetMaxFreqForRange(AppliedCurrentRange.CRbyte) * 0.9999f < startFreq
                    && capab.EISsettings.GetMaxFreqForRange(capab.EISsettings.GetCurrentRangeForFreq(capab.EISsettings.GetMaxFreqForRange(AppliedCurrentRange.CRbyte))) <= this.MaxFrequency)
                {
                    // Looks up the range that suits the start frequency; the next step moves one
                    // byte lower when that range's maximum already reaches MaxFrequency.
                    sbyte crByte = capab.EISsettings.GetCurrentRangeForFreq(startFreq);
                    // Example: if the looked-up byte is 4 and its maximum frequency is at least
                    // MaxFrequency, the message names range byte 3.
                    crByte = capab.EISsettings.GetMaxFreqForRange(crByte) >= this.MaxFrequency
                        ? (sbyte)(crByte - 1)
                        : crByte;

                    ret.Add(new MethodError(string.Format("Start frequency cannot be lower than {0} when applied current range is {1}. EMHT-GEIS will be used to automatically use an appropriate measurement range.", startFreq, new CurrentRange(crByte)), enumTechniqueParameter.None, false));
                }
            }
            else if (capab is MethodScriptDeviceCapabilities scriptCapabilities)
            {
                // A null result means no range was found for this start frequency, and no message
                // is added.
                CurrentRange cr = scriptCapabilities.GetCurrentRangeForFreq((float)startFreq);
                if (cr != null && cr > AppliedCurrentRange)
                {
                    ret.Add(new MethodError(string.Format("Start frequency cannot be lower than {0} when applied current range is {1}. EMHT-GEIS will be used to automatically use an appropriate measurement range.", startFreq, cr), enumTechniqueParameter.None, false));
                }
            }
            #endregion

            // Receives endFreq, the lowest frequency in a descending scan.
            ValidateAdvancedParameters(capab, ret, endFreq);

            if(MuxMethod != MuxMethod.None)
            {
                // Scans the channel bits for the first true one; reaching the end means none are
                // selected.
                BitArray useChs = this.UseMuxChannel;
                int i = 0;
                while (i < useChs.Length && useChs[i] == false) i++;
                // An empty BitArray also ends with i equal to Length, so it reports no channels
                // selected.
                if (i == useChs.Length) ret.Add(new MethodError("No multiplexer channels are selected.", enumTechniqueParameter.None, true));
            }

            // Any of the four trigger options conflicts with the multiplexer, and this is reported
            // with true as the last argument.
            if(MuxMethod != MuxMethod.None && (this.UseTriggerOnEquil || this.UseTriggerOnStart || this.UseTriggerOnDelay || this.UseTriggerOnFinish))
            {
                ret.Add(new MethodError("External start triggers cannot be used when multiplexer is used.", enumTechniqueParameter.None, true));
            }

            // The same trigger options with the stirrer are reported with false as the last
            // argument, unlike the multiplexer case.
            if (this.UseStirrer && (this.UseTriggerOnStart || this.UseTriggerOnDelay || this.UseTriggerOnEquil || this.UseTriggerOnFinish))
            {
                ret.Add(new MethodError("External start triggers cannot be used when stirrer is on.", enumTechniqueParameter.None, false));
            }

            // The message is filled with this method's name through the format string.
            if (this.UseHWSync && !this.SupportsHWSync(capab))
            {
                ret.Add(new MethodError(string.Format(HWSyncNotSupported, this), enumTechniqueParameter.None, true));
            }

            // An empty list means the configuration passed every check.
            return ret;
        }

        /// <summary>
        /// Returns the measurement current at the current range of this method (i.e. after applied range adjustment). Implements <see cref="IPotentiometric.Current"/>
        /// </summary>
        public override float Current
        {
            // Implements IPotentiometric.Current as the DC current, scaled to the active range
            // like the other currents.
            get => ToAppliedRange(_current);
            set
            {
                // Re-bases the reference range before storing, as in the Iac setter.
                AdoptAppliedRangeAsOriginal();
                this.SetField(ref _current, value, () => Idc);
            }
        }


        /// <summary>
        /// Applied current range to use
        /// </summary>
        public CurrentRange AppliedCurrentRange
        {
            get => _appliedCurrentRange;
            set
            {
                // Every public assignment of a non-null range resets the reference range, so later
                // reads are not rescaled; assigning null keeps the previous reference.
                OriginalAppliedCurrentRange = value != null ? CurrentRange.GetCRfromCRByte(value.CRbyte) : OriginalAppliedCurrentRange;
                this.SetField(ref _appliedCurrentRange, value, () => AppliedCurrentRange);
            }
        }

        /// <summary>
        /// Changes the applied measurement range without relocating current/ potential limits. This is used by the autoranging algorithm.
        /// If the applied current range is modified this way, <see cref="OriginalAppliedCurrentRange"/> will not hold the user selected applied current range,
        /// but the corresponding value in the new current range.
        /// </summary>
        public void SetAppliedCurrentRangeSilent(CurrentRange range)
        {
            // Bypasses the setter: the reference range and the change notification stay untouched,
            // so the current getters start rescaling stored values.
            _appliedCurrentRange = range;
        }

        /// <summary>
        /// Applied current range as selected by user, in case the value was automatically degraded by an autoranging operation. If null, no autoranging step has been performed.
        /// </summary>
        public CurrentRanges? OriginalAppliedCurrentRange { get; set; }

        /// <summary>
        /// Selects the most suitable applied current range for the current scan mode, measurement bandwidth, and desired measurement ranges.
        /// </summary>
        public void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
        {
            float[] currents;
            if (this.ScanType == enumScanType.PGScan)
            {
                // A current scan also needs its step and end currents to fit the chosen range;
                // other scan types only need the DC current and the amplitude.
                currents = new float[] { _current, _iac, _stepCurrent, _endCurrent };
            }
            else
            {
                currents = new float[] { _current, _iac };
            }
            // The raw stored values are passed, not the rescaled ones; assigning the field
            // directly leaves OriginalAppliedCurrentRange as it was.
            _appliedCurrentRange = this.DetermineOptimalAppliedCurrentRange(currents, capabilities);
        }

        /// <summary>
        /// Same range choice as SetCompatibleAppliedRangeSilent, followed by a change notification
        /// for AppliedCurrentRange.
        /// </summary>
        public void SetCompatibleAppliedRange(DeviceCapabilities capabilities)
        {
            SetCompatibleAppliedRangeSilent(capabilities);
            // Raised after the field is set, so listeners read the new range.
            OnPropertyChanged(() => AppliedCurrentRange);
        }

        public override enumScanType ScanType
        {
            get
            {
                return this._scanType;
            }
            set
            {
                // The scan type is stored first; then the default X axis follows the scan type.
                this.SetField(ref this._scanType, value, () => ScanType);

                // Only current and time scans change DefaultXAxis; Fixed, set in the constructor,
                // leaves it unchanged.
                switch (value)
                {
                    case enumScanType.PGScan:
                        this.DefaultXAxis = CalnoRen.Data.DataArrayType.Current;
                        break;
                    case enumScanType.TimeScan:
                        this.DefaultXAxis = CalnoRen.Data.DataArrayType.Time;
                        break;
                }
            }
        }

        /// <summary>
        /// Converts a value stored for the originally selected applied current range to the active applied current range.
        /// </summary>
        private float ToAppliedRange(float value)
        {
            // NaN marks that no reference range exists, in which case the value is returned
            // unchanged.
            float originalLog = OriginalAppliedCurrentRange.HasValue
                ? (float)Math.Log10((double)CurrentRange.GetCRFactor(OriginalAppliedCurrentRange.Value))
                : float.NaN;
            // Also needs AppliedCurrentRange to be non-null whenever a reference range is set,
            // since its CRbyte is read here.
            if (!float.IsNaN(originalLog) && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
            {
                // Multiplies by the ratio of the two range factors through logarithms; e.g. a
                // reference factor of 1000 and an applied factor of 100 give 10^(3-2), so 0.5
                // reads back as 5.
                return value * (float)Math.Pow(10d, originalLog - Math.Log10((double)AppliedCurrentRange.Factor));
            }
            return value;
        }

        /// <summary>
        /// Makes the active applied current range the reference range before a range dependent value is set.
        /// </summary>
        private void AdoptAppliedRangeAsOriginal()
        {
            // Does nothing when no reference exists or the ranges already match, so repeated sets
            // in the same range keep the reference.
            if (OriginalAppliedCurrentRange.HasValue && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
            {
                // The reference becomes the active range, so ToAppliedRange then returns the newly
                // stored value without scaling.
                OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(AppliedCurrentRange.CRbyte);
            }
        }

        #region serializer

        /// <summary>
        /// Writes the technique block; the base method then writes the shared parameters.
        /// </summary>
        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, "GISParameters");
            ValueTextHelper.WriteNamedFloat(tw, "GEquilibrationTime", this.GEquilibrationTime);
            // Raw stored fields are written, so the reference range written below is needed to
            // interpret them again.
            ValueTextHelper.WriteNamedFloat(tw, "current", _current);
            ValueTextHelper.WriteNamedFloat(tw, "stepCurrent", _stepCurrent);
            ValueTextHelper.WriteNamedFloat(tw, "endCurrent", _endCurrent);
            ValueTextHelper.WriteNamedFloat(tw, "Sine", _iac);
            // The active range is written before the reference range; the reader relies on this
            // order.
            ValueTextHelper.WriteNamedInt(tw, "appliedCurrentRange", (int)this.AppliedCurrentRange.CRbyte);
            // -1 stands for no reference range and is turned back into null when read.
            ValueTextHelper.WriteNamedInt(tw, "originalAppliedCurrentRange", this.OriginalAppliedCurrentRange.HasValue ? (int)this.OriginalAppliedCurrentRange.Value : -1);

            // Base parameters follow the technique-specific lines in the same writer.
            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        /// Reads key/value lines; unknown keys fall through the switch and are left to the base
        /// method, which is given the whole contents again.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string samp = String.Empty;
            string scurr = String.Empty;

            using (StringReader sr = new StringReader(contents))
            {
                while (sr.Peek() > -1)
                {
                    var str = sr.ReadLine();
                    // samp and scurr are reused for every line and hold the key and value just
                    // parsed.
                    ValueTextHelper.SplitKeyValue(str, ref samp, ref scurr);
                    switch (samp)
                    {
                        case "current":
                            _current = ValueTextHelper.ParseFloat(scurr);
                            break;
                        case "stepCurrent":
                            _stepCurrent = ValueTextHelper.ParseFloat(scurr);
                            break;
                        case "endCurrent":
                            _endCurrent = ValueTextHelper.ParseFloat(scurr);
                            break;
                        case "Sine":
                            _iac = ValueTextHelper.ParseFloat(scurr);
                            break;
                        case "appliedCurrentRange":
                            // Goes through the property setter, which also resets
                            // OriginalAppliedCurrentRange; the originalAppliedCurrentRange line,
                            // written after it, then restores the stored reference.
                            this.AppliedCurrentRange = new CurrentRange(ValueTextHelper.ParseSByte(scurr));
                            break;
                        case "originalAppliedCurrentRange":
                            int x = ValueTextHelper.ParseInt(scurr);
                            // Casts the stored integer back to the enum, or null for -1, matching
                            // what the serializer writes.
                            this.OriginalAppliedCurrentRange = x != -1 ? (CurrentRanges?)x : null;
                            break;
                        case "GEquilibrationTime":
                            this.GEquilibrationTime = ValueTextHelper.ParseFloat(scurr);
                            break;
                    }
                }
            }
            // Runs after all technique lines are applied, so base parsing sees this method's
            // currents already restored.
            base.DeSerializeTechniqueSpecific(contents);
        }

        #endregion
        
        #region measurement
        public override ActiveMeasurement ReceiveMeasurement(ClientConnection conn, int muxChannel, MeasType measType, Buffer measBuff = null)
        {
            // Returns the measurement object as soon as it is built; the measBuff parameter is not
            // passed on.
            ImpedimetricGstatMeasurement meas = new ImpedimetricGstatMeasurement(conn, this, muxChannel, measType);
            return meas;
        }


        /// <summary>
        /// Asyncronously receive measurement results.
        /// </summary>
        /// <param name="conn">Client connection to the CalnoRen.</param>
        /// <param name="taskBarrier"></param>
        /// <returns>Awaitable measurement task.</returns>
        public async override Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection conn, int muxChannel, MeasType measType, Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            // The task barrier is given to the measurement before it starts.
            ImpedimetricGstatMeasurement meas = new ImpedimetricGstatMeasurement(conn, this, muxChannel, measType, taskBarrier);
            // Awaits the whole measurement task, so the returned object holds finished results.
            await meas.RunMeasurementTaskAsync();
            return meas;
        }

        #region MethodScript
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null)
        {
            // MethodScript connections use their own measurement class, which also receives the
            // buffer.
            ActiveMeasurement meas = new GImpedimetricMeasMS(c, this, muxChannel, measType, measBuff);
            return meas;
        }

        /// <summary>
        /// Asyncronously receive measurement results.
        /// </summary>
        /// <param name="c">Client connection to the CalnoRen.</param>
        /// <param name="taskBarrier"></param>
        /// <returns>Awaitable measurement task.</returns>
        public async override Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            // Same as the non-script async path, but built on the MethodScript measurement class
            // with the buffer and the barrier.
            var meas = new GImpedimetricMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await meas.RunMeasurementTaskAsync();
            return meas;
        }

        #endregion 

        #endregion

        #region private methods
        
        /// <summary>
        /// Obtains the number of incoming datapoints in the PGScan mode
        /// </summary>
        /// <returns> Number of datapoints </returns>
        protected override int GetNPointsPGScan()
        {
            // A step of zero or less yields no points instead of dividing by it.
            if (this.StepCurrent > 0)
            {
                // Fixed frequency: floor(|end-begin|/step)+1, e.g. 0 to 0.1 by 0.01 gives 11; a
                // frequency scan multiplies the point count by nFrequencies, e.g. 5 frequencies
                // give floor(5*11) = 55.
                return FreqType == enumFrequencyType.Fixed ?
                    Convert.ToInt32(System.Math.Floor(System.Math.Abs(EndCurrent - BeginCurrent) / StepCurrent)) + 1 :
                    Convert.ToInt32(System.Math.Floor(nFrequencies * (System.Math.Abs(EndCurrent - BeginCurrent) / StepCurrent + 1)));
            }
            // Non-positive steps give 0 points.
            return 0;
        }

        /// <summary>
        /// Obtains the number of scans in this PGScan
        /// </summary>
        /// <returns>Number of scans</returns>
        protected override int GetNScansPGScan()
        {
            if (this.StepCurrent > 0)
            {
                // Casting truncates toward zero, e.g. 0.1/0.03 = 3.33 gives 3, one fewer than the
                // number of current points.
                return (int)(System.Math.Abs(EndCurrent - BeginCurrent) / StepCurrent);
            }
            return 0;
        }
        #endregion
        /// <summary>
        /// Returns the same short name that Validate uses in its messages.
        /// </summary>
        public override string ToShortString()
        {
            return ShortName;
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            // The script is built from this method's current state, so it reflects the range and
            // values present when it is called.
            return new MethodScriptGEIS(this, capabilities, forEditor, connMS);
        }

        /// <summary>
        /// Total time for initial configuration, conditioning, deposition and equilibration
        /// </summary>
        public override float PretreatmentDuration
        {
            get
            {
                // Sums the three pretreatment times; GEquilibrationTime is the field stored by
                // this class.
                return ConditioningTime + GEquilibrationTime + DepositionTime;
            }
        }

        /// <summary>
        /// PGStat type for IScriptConvertable
        /// </summary>
        public override MethodScript.PGStatModes PGStatMode => MethodScript.PGStatModes.GalvanoStatic;
    }
}
