/*
 * Describes a linear sweep voltammetry method and turns its settings into device commands. The
 * constructor sets the default ranging and registers the begin and end potentials with their
 * OCP-corrected versions. The encoders (ToHex0, ToHex1TechniqueSpecific) pick those corrected
 * values under the same conditions. Validate joins the shared static ValidateScanLimits checks
 * with the base checks and a point-count limit. Most timing follows from the interval time, step
 * potential divided by scan rate, which drives the duration estimate, the mode choice, the encoded
 * scan and measurement times and the response time. Scanrate is written to and read from the
 * method text format under one tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Method for linear sweep voltammetry.
    /// </summary>
    public class LinearSweep : PotentialMethod, IMixedModeStageMethod
    {
        #region " properties "

        /// <summary>
        /// Passed to the base constructor to identify this technique.
        /// </summary>
        public const int TechniqueNumber = 0;
        /// <summary>
        /// MethodID equals the string that GetMethodID returns, which ValidateScanLimits uses to
        /// look up the device's extra-value masks.
        /// </summary>
        public const string Name = @"Linear Sweep Voltammetry", ShortName = "LSV", MethodID = "lsv";

        /// <summary>Keys of the technique-specific lines in the method file.</summary>
        private static class Tags
        {
            /// <summary>
            /// Both SerializeTechniqueSpecific and DeSerializeTechniqueSpecific use this key, so
            /// renaming it changes the text that is written and the line that is recognised when
            /// reading.
            /// </summary>
            public const string ATTRIBUTES = "Scanrate";
        }

        /// <summary>
        /// Starts at 1 V/s, so a new method has a nonzero interval time before the user sets a
        /// rate.
        /// </summary>
        private float _Scanrate = 1f;
        
        /// <summary>
        /// The scanrate in volt per second.
        /// </summary>
        [ScriptOverridable("Scanrate", "V/s")]
        public float Scanrate
        {
            get { return _Scanrate; }
            set
            {
                // The change notice is raised on every assignment, including one that repeats the
                // current value.
                _Scanrate = value;
                OnPropertyChanged("Scanrate");
            }
        }

        #region overrides

        /// <summary>
        /// True if this method supports hold during measurement
        /// </summary>
        public override bool SupportsHoldDuringMeasurement => true;

        /// <summary>
        /// Indicates if this method supports HW sync
        /// </summary>
        /// <param name="capabilities"></param>
        /// <returns>true</returns>
        public override bool SupportsHWSync(DeviceCapabilities capabilities) => true;

        #endregion overrides

        #endregion " properties "

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearSweep" /> class.
        /// </summary>
        public LinearSweep() : base(TechniqueNumber)
        {
            // New methods default to automatic current ranging and a fixed potential range;
            // ValidateScanLimits treats unequal minimum and maximum current ranges as
            // auto-ranging.
            Ranging = new AutoRanging();
            RangingPotential = new FixedPotentialRange();
            // The encoders check OCPUseIndexedPar(0) for the begin potential and
            // OCPUseIndexedPar(1) for the end potential, in the same order as these registrations.
            RegisterOcpParameter(() => BeginPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPBeginPotential);
            RegisterOcpParameter(() => EndPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPEndPotential);
        }

         /// <summary>
        /// Gets the minimum estimated measurement duration (in seconds).
        /// </summary>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // The estimate adds pretreatment, one interval per point and the full OCP time when
            // running versus OCP; for example, 5 s pretreatment, 100 points at 0.01 s and no OCP
            // give 6 s.
            int nPoints = GetRealNPoints(capab);
            float intTime = GetIntervalTime(capab);
            float ocpTime = IsVersusOCP ? OCPMaxOCPTime : 0f ;
            return (float)(PretreatmentDuration + nPoints * intTime + ocpTime); 
        }

        #region " validation "
        /// <summary>
        /// Validates the method settings for the given device capabilities.
        /// </summary>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // Scan-limit errors come first, then the base checks, then the point-count limit; an
            // empty list means no errors were found.
            var Errors = new List<MethodError>();
            ValidateScanLimits(Errors, capab, this, StepPotential, Scanrate, Ranging);
            Errors.AddRange(base.Validate(capab, isVersusOCP));
            if (GetRealNPoints(capab) > capab.MaxNPoints)
                Errors.Add(new MethodError(string.Format(ErrorMessages.Lsv_TooManyPoints, capab.MaxNPoints)));
            return Errors;
        }

        /// <summary>
        /// Adjusts the PGStat mode for EmStatPico (from LowSpeed to HighSpeed) if the StepPotential / Scanrate is too low.
        /// </summary>
        /// <param name="capabilities">The capabilities.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="filterOnModeCapabilities">if set to <c>true</c> [filter on mode capabilities].</param>
        internal override void ResolvePGStatMode(EmStatPicoCapabilities capabilities, ref MethodScript.PGStatModes mode, bool filterOnModeCapabilities)
        {
            // The interval here uses the nominal StepPotential; for example, 0.01 V at 1 V/s gives
            // 0.01 s, and any mode other than HighSpeed switches to HighSpeed if that is below the
            // mode's minimum online interval.
            SignalTrainCapabilities signalCapabilities = capabilities.GetModeSignalTrainCapabilities(mode);

            if (((StepPotential / Scanrate < signalCapabilities.MinOnlineIntervalTime) && mode != MethodScript.PGStatModes.HighSpeed))
                mode = MethodScript.PGStatModes.HighSpeed;

            // The base resolution runs after the possible switch, so it sees the updated mode.
            base.ResolvePGStatMode(capabilities, ref mode, filterOnModeCapabilities);
        }

        /// <summary>
        /// Shared by sweep-type methods: Me can be this class, CyclicVoltammetry or
        /// FastCyclicVoltammetry, and problems are appended to Errors; the only exception thrown
        /// comes from an unlisted device type.
        /// </summary>
        internal static void ValidateScanLimits(List<MethodError> Errors, DeviceCapabilities Capabilities, PotentialMethod Me, float StepPot, float Scanrate, Ranging _Ranging)
        {
            // MethodScript devices skip the interval-time checks below and start at the per-device
            // scan-rate limits.
            var is100Hz = Capabilities is MethodScriptDeviceCapabilities;
            float intTime = StepPot / Scanrate;
            bool isFCV = Me is LinearSweep || Me is FastCyclicVoltammetry;
            // The offline minimum applies only when the device reports one and the method is this
            // class or FastCyclicVoltammetry.
            var is10kHz = Capabilities.MinOfflineIntervalTime > 0 && isFCV;
            if (!is100Hz)
            {
                if (is10kHz)
                {
                    // On CalnoRen an interval under 1 ms gets the high-precision message instead
                    // of a comparison with the offline minimum.
                    if (Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen && intTime < 0.001)
                        Errors.Add(new MethodError(string.Format(ErrorMessages.Lsv_SlowScanrateHighPrecision)));
                    else if(intTime < Capabilities.MinOfflineIntervalTime)
                        Errors.Add(new MethodError(string.Format(ErrorMessages.Lsv_SlowScanrate, 1 / Math.Round(Capabilities.MinOfflineIntervalTime, 5))));
                }
                else
                {
                    if ((intTime < Capabilities.MinOnlineIntervalTime) )
                    {
                        // The message is given the reciprocal of the rounded minimum interval; for
                        // example, 0.0001 s gives 10000.
                        string msg = string.Format(ErrorMessages.Lsv_SlowScanrate, 1 / Math.Round(Capabilities.MinOnlineIntervalTime, 5));
                        // Only cyclic voltammetry on offline-capable devices gets the extra
                        // suggestion appended.
                        if ((Me is CyclicVoltammetry) && Capabilities.SupportsOfflineMeasurements)
                            msg += ErrorMessages.Lsv_SlowScanrateSuggestFCV;
                        Errors.Add(new MethodError(msg));
                    }
                }
            }

            switch (Capabilities.DeviceType)
            {
                case Comm.enumDeviceType.Unknown:
                    break;
                case Comm.enumDeviceType.CalnoRen:
                    // For CalnoRen this checks points per second; for example, a 0.01 V step at
                    // 0.001 V/s gives 0.1, which is below 0.199 and adds the error.
                    if (Scanrate / StepPot < 0.199)
                        Errors.Add(new MethodError(ErrorMessages.Lsv_MaximumScanrateTooHigh));
                    break;
                case Comm.enumDeviceType.EmStat1:
                case Comm.enumDeviceType.EmStat2:
                case Comm.enumDeviceType.EmStat2BP:
                case Comm.enumDeviceType.EmStat3:
                case Comm.enumDeviceType.EmStat3P:
                case Comm.enumDeviceType.EmStat3BP:
                    // The comparison is strict against 5.001, so exactly 5 V/s passes.
                    if (Scanrate > 5.001)
                        Errors.Add(new MethodError(ErrorMessages.Lsv_MaximumScanrateTooHigh, enumTechniqueParameter.Scanrate));
                    break;
                case Comm.enumDeviceType.EmStatPico:
                case Comm.enumDeviceType.SensitWearable:
                    // The Pico and wearable limit depends on mode: 50 V/s in LowSpeed or Combined
                    // mode, 125 V/s otherwise.
                    if (Me.PGStatMode == MethodScript.PGStatModes.LowSpeed || Me.PGStatMode == MethodScript.PGStatModes.Combined)
                    {
                        if (Scanrate > 50.001)
                            Errors.Add(new MethodError(ErrorMessages.Lsv_MaximumScanrateTooHigh, enumTechniqueParameter.Scanrate));
                    }
                    else
                    {
                        if (Scanrate > 125.001)
                            Errors.Add(new MethodError(ErrorMessages.Lsv_MaximumScanrateTooHigh, enumTechniqueParameter.Scanrate));
                    }
                    break;
                case Comm.enumDeviceType.CalnoRen3:
                case Comm.enumDeviceType.CalnoRen4:
                case Comm.enumDeviceType.EmStat4LR:
                case Comm.enumDeviceType.EmStat4HR:
                case Comm.enumDeviceType.Nexus:
                    if (Scanrate > 500.001)
                        Errors.Add(new MethodError(ErrorMessages.Lsv_MaximumScanrateTooHigh, enumTechniqueParameter.Scanrate));
                    break;
                default:
                    // A device type missing from this switch throws instead of adding a
                    // MethodError.
                    throw new ArgumentOutOfRangeException();
            }

            // Applies when current ranging is automatic, meaning the minimum and maximum ranges
            // differ, and the point rate is above the device's auto-ranging sampling limit;
            // FastCyclicVoltammetry is exempt from this check.
            if (Scanrate / StepPot > Capabilities.MaxSamlingRateAutoRanging && _Ranging.MinimumCurrentRange != _Ranging.MaximumCurrentRange && !(Me is FastCyclicVoltammetry))
                Errors.Add(new MethodError(ErrorMessages.Lsv_SamplingFrequency_Too_High));

            // Every condition must hold: the device has a bipotentiostat, both the method's mask
            // and the device's mask for this method ID include BipotWE, and bipot ranging is
            // automatic.
            bool biPotPresent = Capabilities.BiPotPresent
                                && (Me.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE
                                && Capabilities.GetExtraValueMasks().ContainsKey(Me.GetMethodID())
                                && (Capabilities.GetExtraValueMasks()[Me.GetMethodID()] & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE
                                && Me.BipotRanging.MaximumCurrentRange != Me.BipotRanging.MinimumCurrentRange;

            if (biPotPresent)
            {
                // FastCyclicVoltammetry with auto-ranged bipot recording is always an error; other
                // methods are flagged only above the auto-ranging sampling rate.
                if (Me is FastCyclicVoltammetry)
                    Errors.Add(new MethodError(ErrorMessages.Lsv_AutoRanging_and_RecordBiPot, enumTechniqueParameter.RecordBiPot));
                else if (Scanrate / StepPot > Capabilities.MaxSamlingRateAutoRanging)
                    Errors.Add(new MethodError(ErrorMessages.Lsv_SamplingFrequency_Too_High_SamplingFreqAutoRange, enumTechniqueParameter.IntervalTime, false));
            }

            // With limit values in use, point rates above 2480/s on CalnoRen4 or 4200/s on
            // CalnoRen3 raise a warning.
            if (Capabilities is CalnoRen4Capabilities && (Me.UseLimitMaxValue || Me.UseLimitMinValue) &&  Scanrate/Me.GetRealStepPotential(Capabilities) > 2480f)
                Errors.Add(new MethodError(ErrorMessages.Report_WarningLimitLevelTooSlow));
            else if (Capabilities is CalnoRen3Capabilities && (Me.UseLimitMaxValue || Me.UseLimitMinValue) && Scanrate / Me.GetRealStepPotential(Capabilities) > 4200f)
                Errors.Add(new MethodError(ErrorMessages.Report_WarningLimitLevelTooSlow));

            // These checks apply only to fast offline measurements of this class or
            // FastCyclicVoltammetry.
            if (Capabilities.SupportsOfflineMeasurements && Me.IsFastMeasurement(Capabilities) && isFCV)
            {
                int pointsPerScan = Me.GetRealNPoints(Capabilities);
                // The method's extra values must all be included in the device's mask for this
                // method ID; a missing entry also fails.
                if (Me.ExtraValueMsk != ExtraValueMask.None && (!Capabilities.GetExtraValueMasks().ContainsKey(Me.GetMethodID()) || (Capabilities.GetExtraValueMasks()[Me.GetMethodID()] & Me.ExtraValueMsk) != Me.ExtraValueMsk))
                    Errors.Add(new MethodError(string.Format(ErrorMessages.Lsv_ExtraValueMskNotValidFor10khz, Me.ExtraValueMsk, Capabilities.MinOnlineIntervalTime)));

                if (Me.GetRealNPoints(Capabilities) > Capabilities.MaxOfflinePoints)
                    Errors.Add(new MethodError(string.Format(ErrorMessages.Lsv_TooManyPointsHighSpeed, Capabilities.MaxOfflinePoints)));

                // The message includes 5% of the points per scan; for example, 200 points give
                // "10".
                if (Me.nScans > 1 && !(Capabilities is MethodScriptDeviceCapabilities))
                    Errors.Add(new MethodError(ErrorMessages.Lsv_nScansLargerThanOneMayRemovePointsFromMeasurement + (0.05 * pointsPerScan).ToString("F0") + ErrorMessages.Lsv_UpdateRate, enumTechniqueParameter.nScans, false));
            }
        }

        /// <summary>
        /// Provides some useful string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            // Returns fixed descriptive text, not the current parameter values.
            return ErrorMessages.LsvMethodInfo;
        }

        public override string ToShortString()
        {
            return ShortName;
        }

        public override string GetMethodID()
        {
            return "lsv";
        }

        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);

            // For example, a 0.01 V step at 1 V/s gives a 0.01 s scan time and a 0.0025 s
            // measurement time, or 0.000625 s with extra values.
            float scanTime = StepPotential / Scanrate;
            float measTime = scanTime / 4f;
            if (this.ExtraValueMsk != ExtraValueMask.None) measTime = scanTime / 16f;

            // AdjustMeasurementTime can change measTime by reference, so the wait time is
            // calculated only after it returns.
            this.AdjustMeasurementTime(ref measTime, m);
            float waitTime = scanTime - measTime;
            // With extra values, four measurement slots are taken. For example, a scanTime of 0.01
            // s and a measTime of 0.000625 s leave 0.0075 s.
            if (this.ExtraValueMsk != ExtraValueMask.None) waitTime = scanTime - 4*measTime;

            //pstrace extended bandwidth option
            if (waitTime > 0.01) //10ms
            {
                // Only waits above 10 ms set this flag and give up 3 ms; this deduction comes
                // before the range-dependent one below.
                m.SetBool(64, 0x0800);
                waitTime -= 0.003f; //3ms
            }
            // The deductions add up; for example, a 0.0075 s wait stays under 10 ms, and with auto
            // ranging it becomes 0.0075 − 0.00255 = 0.00495 s.
            if (this.Ranging.MaximumCurrentRange == this.Ranging.MinimumCurrentRange) waitTime -= 0.00055f; //fixed range: ~450 us more time needed for old boards. Fixed range uses ADC1 starting from v1.27
            else waitTime -= 0.00255f; //auto range: ~2.2 ms
            //pstrace extended bandwidth option

            float BP = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            // The OCP-corrected value is used only when measuring versus OCP, the indexed flag is
            // set and the corrected value is not NaN; otherwise the plain potential is used.
            float EP = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;

            float deltaE;
            // deltaE always has the same sign as the sweep direction; when end equals begin the
            // sign factor below is zero.
            if (EP > BP)
                deltaE = 0.0002f;
            else
                deltaE = -0.0002f;

            // For a 0.01 V step, an upward sweep encodes 0.0102 and a downward sweep −0.0098,
            // because the downward deltaE is also multiplied by −1.
            m.SetAnalogDiff(20, (StepPotential + deltaE) * Math.Sign(EP - BP));
            m.SetTime(2, waitTime);
            m.SetTime(4, 0.001f);
            // The point count is stored as 16 bits.
            m.SetInt16(34, (UInt16)GetRealNPoints(m.Capabilities));
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // For example, a 0.01 V real step at 1 V/s gives 0.01 / 1 / 5 = 0.002 s.
            float rt = GetRealStepPotential(capabilities) / Scanrate / 5f;
            return rt;
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique fields are written before the base encoding runs.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            // The MethodScript version is built entirely by MethodScriptLSV from this method and
            // the capabilities.
            MethodScript Script = new MethodScriptLSV(this, capabilities, forEditor, connMS);
            return Script;
        }

        public override void ToHex1TechniqueSpecific(EncodedMethodV1 m)
        {
            base.ToHex1TechniqueSpecific(m);
            ushort i;

            // Unlike ToHex0, the scan time uses the device's real step potential.
            float scanTime = GetRealStepPotential(m.Capabilities) / Scanrate;

            float BP = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;

            // Bipot boards get BiPotPotential as the begin value in place of the sweep's begin
            // potential.
            if (m.Capabilities.IsEmStatBipotBoard == true)
                m.SetAnalog(Cmd.E_BEGIN, BiPotPotential);
            else
                m.SetAnalog(Cmd.E_BEGIN, BP);

            
            float EP = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            // The increment has no deltaE, and its sign follows the sweep direction; it is zero
            // when begin equals end.
            m.SetAnalogDiff(Cmd.E_ONE_SCAN_INCR, (StepPotential) * Math.Sign(EP - BP));
            m.SetInt32(Cmd.N_POINTS, GetRealNPoints(m.Capabilities));
            // Bit 1 of options marks a fast offline measurement and is set only when the device
            // supports offline measurements.
            if (m.Capabilities != null && m.Capabilities.SupportsOfflineMeasurements && IsFastMeasurement(m.Capabilities))
                m.options |= 1;
            m.SetTimeCon(Cmd.SCAN_TIME, scanTime);

            //Calculated from 2011-2014 LSV formulas, see also AdjustMeasurementTime
            float measTime = (scanTime / 4f) / (1 + ClientConnection.CountFlags(typeof(ExtraValueMask), this.ExtraValueMsk));
            // The measurement time is a quarter of the scan time divided by one plus the number of
            // extra-value flags; for example, 0.01 s with two flags gives about 0.000833 s.
            // SetADTiming may adjust it, and the AD interval below uses that adjusted value.
            SetADTiming(ref measTime, ref m);

            //these settings are determined and locked in by the device. These values can't be set by the user.
            if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen3 || m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen4)
            {
                //Set the AD sampling rate if the Method is a FastMeasurement
                if (IsFastMeasurement(m.Capabilities))
                {
                    // The number of AD intervals is truncated and then raised to at least 1; for
                    // example, 0.000833 s over 0.0001 s gives 8.
                    i = (ushort)(measTime / m.Capabilities.MinADIntervalTime);
                    if (i < 1) i = 1;
                    m.SetInt16(Cmd.AD_INTERVAL, i);
                }

                // CalnoRen3 and CalnoRen4 both get the channel-current byte here; CalnoRen4 writes
                // this command again below.
                m.SetInt8(Cmd.SCALE_IE_OR_E, (byte)m.Capabilities.ChannelCurrent);
            }

            //"response time"
            if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen3)
                m.SetInt8(Cmd.SAMP_FREQ_OR_FILTER_LIMIT, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            // CalnoRen4 converts the same response time into three settings, and IE_RANGE uses the
            // fixed value 5 when the extra-value mask contains PStat values.
            if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen4)
            {
                m.SetInt8(Cmd.SAMP_FREQ_OR_FILTER_LIMIT, m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(Cmd.SCALE_IE_OR_E, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(Cmd.IE_RANGE, ExtraValueMskContainsAnyOrMorePStat(ExtraValueMsk) ? (byte)5 : m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities))); //to ensure bandwidth of 200 kHz
            }
        }

        /// <summary>
        /// Gets the expected number of points per second
        /// </summary>
        /// <returns>The number of points per second</returns>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            float res;
            // Without capabilities the nominal step is used; a zero or negative rate or step
            // returns 0 instead of dividing; for example, 0.1 V/s over 0.005 V gives 20.
            if (capabilities == null)
                res = Scanrate > 0f && StepPotential > 0f ? Scanrate / StepPotential : 0f;
            else
            {
                var realStepPotential = GetRealStepPotential(capabilities);
                res = Scanrate > 0f && realStepPotential > 0f ? Scanrate / realStepPotential : 0f;
            }
            return res;
        }

        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            // The tag line comes first, then Scanrate, then the base fields.
            ValueTextHelper.WriteTagged(tw, "<Technique Name=\"LSV\">");
            ValueTextHelper.WriteNamedFloat(tw, Tags.ATTRIBUTES, Scanrate);
            base.SerializeTechniqueSpecific(tw);
        }

        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string tag = String.Empty;
            string val = String.Empty;

            StringReader sr = new StringReader(contents);
            while (sr.Peek() > -1)
            {
                string line = sr.ReadLine();
                // tag and val are reused for each line; only the Scanrate key is handled here.
                ValueTextHelper.SplitKeyValue(line, ref tag, ref val);
                switch (tag)
                {
                    case Tags.ATTRIBUTES: Scanrate = ValueTextHelper.ParseFloat(val); break;
                    default: break;
                }
            }
            // The base receives the full text, so it can read its own keys from the same lines.
            base.DeSerializeTechniqueSpecific(contents);
        }

        /// <summary>
        /// Gets the real Interval time.
        /// </summary>
        /// <param name="capab">The devciecapabilities object. (To determine the precision of the programming, and whether it's online or offline.)</param>
        /// <returns></returns>
        public override float GetIntervalTime(DeviceCapabilities capab)
        {
            float res;
            // MethodScript devices first convert the scan rate to MethodSCRIPT precision, so the
            // interval matches the rate the script sends.
            res = GetRealStepPotential(capab) / (capab is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(Scanrate) : Scanrate);
            return res;
        }

        protected override float DefaultBandwidth
        {
            get
            {
                // The rise time is an eighth of the nominal interval; for example, 0.01 V at 1 V/s
                // gives 0.00125 s before conversion to bandwidth.
                return ConvertRiseTimeToBandwidth(StepPotential / (8 * Scanrate));
            }
        }
        #endregion overrides
    }
}
