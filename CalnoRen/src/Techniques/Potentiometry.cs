using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Class for chronopotentiometry measurements.
    /// </summary>
    public class Potentiometry : TimeMethod, IPotentiometric, IMixedModeStageMethod, IChargeLimits
    {
        /// <summary>
        /// Number of the technique.
        /// </summary>
        public const int TechniqueNumber = 10;

        /// <summary>
        /// Creates a new Potentiometry object.
        /// </summary>
        public Potentiometry() : base(TechniqueNumber)
        {
            Ranging = new AutoRanging((List<CurrentRange>)null);
            RangingPotential = new AutoRangingPotential((List<PotentialRange>)null);
            DefaultYAxis = DataArrayType.Potential;
            CellOnAfterMeasurement = false;
            MethodIsGalvanostatic = true;
        }

        /// <summary>
        /// Name of the method
        /// </summary>
        public const string Name = "Chronopotentiometry";
        /// <summary>
        /// Short name of the method
        /// </summary>
        public const string ShortName = "CP";
        /// <summary>
        /// Id of the method.
        /// </summary>
        public const string MethodID = "pot";

        /// <summary>
        /// PGStat mode to start in
        /// </summary>
        public override MethodScript.PGStatModes PGStatMode => MethodScript.PGStatModes.GalvanoStatic;

        /// <summary>
        /// This always reads 0 and ignores writes.
        /// </summary>
        public override int OCPmode { get => 0; set { } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float gEquilibrationTime;

        /// <summary>
        /// Gets or sets the time to wait before the galvanostatic part of the scan. This gives the system a chance to equilibrate before recording data.
        /// </summary>
        public float GEquilibrationTime
        {
            get => gEquilibrationTime;
            set => SetField(ref gEquilibrationTime, value, () => GEquilibrationTime);
        }

        /// <summary>
        /// Time in seconds. For potentiometry this is always 0 to avoid artefacts caused by changing the cell switch.
        /// </summary>
        public override float EquilibrationTime
        {
            // This always reads 0 and ignores writes. The wait before the galvanostatic part uses
            // GEquilibrationTime instead.
            get => 0;
            set { }
        }

        /// <summary>
        /// Potentiometry ranges on potential.
        /// </summary>
        public override Method.RangingTypes RangingType => Method.RangingTypes.Potential;


        /// <summary>
        /// Private field to store the applied current
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float current = 1;

        /// <summary>
        /// Underlying applied current in ampere. Use the <see cref="CurrentRange"/> for values below 1e-6 A if available.
        /// <para/> The setter does adjust the <see cref="OriginalAppliedCurrentRange"/> if needed so use that instead when serializing the method. It only holds regular ranges and not nA ranges.
        /// </summary>
        [ScriptOverridable("Current", "Irange")]
        public virtual float Current
        {
            get
            {
                // NaN marks "no original range", so the current is returned unscaled. The scale
                // factor is original factor / applied factor. For example, an original factor of
                // 1e-1 and an applied factor of 1e1 give 10^(-1 - 1), so a stored current of 5
                // reads as 0.05.
                float log = OriginalAppliedCurrentRange.HasValue ? (float)Math.Log10(CurrentRange.GetCRFactor(OriginalAppliedCurrentRange.Value)) : float.NaN;
                if (!float.IsNaN(log) && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
                {
                    return current * (float)Math.Pow(10, log - Math.Log10(AppliedCurrentRange.Factor));
                }
                return current;
            }
            set
            {
                // Before storing, the original range is realigned to the applied range. The new
                // value is then taken as given in the applied range, and the getter stops
                // rescaling it. This must run before SetField, so listeners reading Current see
                // the new value unscaled.
                if (OriginalAppliedCurrentRange.HasValue && AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(OriginalAppliedCurrentRange.Value))
                {
                    OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(AppliedCurrentRange.CRbyte);
                }

                SetField(ref current, value, () => Current);
            }
        }


        /// <summary>
        /// Temporary private field to store the Current Range
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CurrentRange appliedCurrentRange = new CurrentRange(CurrentRanges.cr10uA);
        /// <summary>
        /// To store the original applied current range if it's below 1uA.
        /// <para/> This is used to calculate the offset between the combination of <see cref="Current"/> * <see cref="AppliedCurrentRange"/>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CurrentRanges? originalAppliedCurrentRange = null;

        /// <summary>
        /// Get or set the applied current range. Below 1 uA <see cref="Current"/> is used in combination with specific ranges to achieve the desired current. This is not directly the measurement range but used as a base to calculate
        /// internal settings to do a galvanostatic scan.
        /// </summary>
        public CurrentRange AppliedCurrentRange
        {
            get => appliedCurrentRange;
            set
            {
                if (value != null)
                {
                    // Setting a non-null range also resets the original range to match, which
                    // clears any rescaling in Current. A null value leaves the original range as
                    // it was.
                    OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(value.CRbyte);
                }

                SetField(ref appliedCurrentRange, value, () => AppliedCurrentRange);
            }
        }

        /// <summary>
        /// Sets the applied current range without raising the <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/> event
        /// </summary>
        public void SetAppliedCurrentRangeSilent(CurrentRange range)
        {
            // Unlike the property setter, this leaves OriginalAppliedCurrentRange untouched.
            // Afterwards Current may read as a rescaled value.
            appliedCurrentRange = range;
        }

        /// <summary>
        /// The applied current range when it's below 1 uA. Otherwise same as <see cref="AppliedCurrentRange"/>. This is used to properly serialize the current value/range for a galvanostatic step.
        /// </summary>
        public CurrentRanges? OriginalAppliedCurrentRange
        {
            get => originalAppliedCurrentRange;
            set => originalAppliedCurrentRange = value;
        }

        public virtual void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
        {
            // This uses the raw field, not the possibly rescaled Current. It also skips the
            // original-range reset done by the AppliedCurrentRange setter.
            appliedCurrentRange = this.DetermineOptimalAppliedCurrentRange(new[] { current }, capabilities);
        }

        /// <summary>
        /// Sets a compatible applied range and raises the property changed event for <see cref="AppliedCurrentRange"/>.
        /// <para/><see cref="Current"/> has to be set previously for this to work.
        /// </summary>
        public void SetCompatibleAppliedRange(DeviceCapabilities capabilities)
        {
            // The range is set silently first, then a single change notification is raised.
            SetCompatibleAppliedRangeSilent(capabilities);
            OnPropertyChanged(() => AppliedCurrentRange);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool overrideFilter;

        public bool OverrideFilter
        {
            get => overrideFilter;
            set => SetField(ref overrideFilter, value, () => OverrideFilter);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int filter;

        public int Filter
        {
            get => filter;
            set => SetField(ref filter, value, () => Filter);
        }

        /// <summary>
        /// Returns <c>true</c>: Hold during potentiometry is always supported.
        /// </summary>
        public override bool SupportsHoldDuringMeasurement => true;

        /// <summary>
        /// Synchronization on the hardware level
        /// </summary>
        /// <returns></returns>
        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            return true;
        }

        /// <summary>
        /// This is an exact comparison against the possibly rescaled Current.
        /// </summary>
        internal bool IsZeroCurrent() => Current == 0;

        /// <summary>
        /// Checks the validity of the method parameters.
        /// </summary>
        /// <param name="capab"></param>
        /// <param name="isVersusOCP"></param>
        /// <returns></returns>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errors = new List<MethodError>();

            // A galvanostat is required unless this is an OpenCircuitPotentiometry with zero
            // current.
            if ((Math.Abs(Current) > 0 || !(this is OpenCircuitPotentiometry)) && !(capab.IsGalvanostat))
            {
                errors.Add(new MethodError(string.Format(Text.Get(Texts.VALIDATE_CURRENT_NO_GALVANOSTAT_ERROR), capab.DeviceType), enumTechniqueParameter.None, true));
            }

            bool isfinal = !(this is OpenCircuitPotentiometry);
            if (isfinal)
            {
                // For CalnoRen4 devices on current range byte 7, the limit is halved. For example,
                // a MaxCurrent of 10 allows at most 5. The general limit applies only when this
                // case does not match.
                if (capab is CalnoRen4Capabilities && appliedCurrentRange.CRbyte == 7 && Current > capab.MaxCurrent / 2)
                    errors.Add(new MethodError(Text.Get(Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN) + (capab.MaxCurrent / 2f).ToString() + Text.Get(Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_100NA_2), enumTechniqueParameter.Current, true));
                else if (Current > capab.MaxCurrent)
                    errors.Add(new MethodError(Text.Get(Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN) + capab.MaxCurrent.ToString() + Text.Get(Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_2), enumTechniqueParameter.Current, true));

                // This is the same halving for the lower limit: a MinCurrent of -10 becomes -5 on
                // range byte 7.
                if (capab is CalnoRen4Capabilities && appliedCurrentRange.CRbyte == 7 && Current < capab.MinCurrent / 2)
                    errors.Add(new MethodError(Text.Get(Texts.NOT_COMPATIBLE_MIN_CURRENT_RANGE_GREATER_THAN) + (capab.MinCurrent / 2f).ToString() + Text.Get(Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_100NA_2), enumTechniqueParameter.Current, true));
                else if (Current < capab.MinCurrent)
                    errors.Add(new MethodError(Text.Get(Texts.NOT_COMPATIBLE_MIN_CURRENT_RANGE_GREATER_THAN) + capab.MinCurrent.ToString() + Text.Get(Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_2), enumTechniqueParameter.Current, true));
            }
            if (IntervalTime < capab.MinOnlineIntervalTime)
            {
                string msg = string.Format(Text.Get(Texts.NOT_COMPATIBLE_MIN_INTERVAL_LESS_THAN), capab.MinOnlineIntervalTime);
                ExtendedSignalTrainCapabilities extendedCapabilities = new ExtendedSignalTrainCapabilities();
                // The Pico hint is added only outside HighSpeed mode, when the interval would
                // still pass the extended signal-train minimum.
                if (capab is EmStatPicoCapabilities && (PGStatMode != MethodScript.PGStatModes.HighSpeed) && IntervalTime > extendedCapabilities.MinOnlineIntervalTime)
                    msg += Text.Get(Texts.EMPSTAT_PICO_MIXEDMODE_INTERVAL);
                errors.Add(new MethodError(msg, enumTechniqueParameter.IntervalTime, true));
            }

            // 1800 s is the 30 minute limit named by the message.
            if (IntervalTime > 1800)
                errors.Add(new MethodError(Text.Get(Texts.INTERVAL_TIME_CANNOT_BE_GREATER_THAN_30_MINUTES), enumTechniqueParameter.IntervalTime, true));

            // The run time must be strictly longer than one interval.
            if (RunTime <= IntervalTime)
                errors.Add(new MethodError(Text.Get(Texts.RUNTIME_SMALLER_EQUAL_INTERVALTIME), enumTechniqueParameter.RunTime, true));

            // This is checked only when autoranging spans more than one potential range. A zero
            // interval gives 1/0 = infinity and so also trips this check.
            if (RangingPotential.MaximumPotentialRange != RangingPotential.MinimumPotentialRange && 1 / IntervalTime > capab.MaxSamlingRateAutoRanging)
                errors.Add(new MethodError(Text.Get(Texts.EIS_AUTORANGING_RATE_TOO_HIGH), enumTechniqueParameter.IntervalTime, false));

            // The bandwidth check is skipped for open circuit potentiometry unless it records the
            // extra working-electrode current.
            if (!(this is OpenCircuitPotentiometry s) || (s.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
            {
                errors.AddRange(this.ValidateAppliedRangeBandwidth(capab));
            }

            // The base class errors are appended after the technique's own errors.
            errors.AddRange(base.Validate(capab, isVersusOCP));

            return errors;
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            var variables = new List<(string signalName, bool isToDevice, int dependsOn, int independentIndex)>();
            variables.Add((parameters.PotentialVariable, true, 0, 1));
            variables.Add((parameters.CurrentVariable, false, 1, 0));
            return variables;
        }

        internal override void ResolvePGStatMode(EmStatPicoCapabilities caps, ref MethodScript.PGStatModes mode, bool isVersusOCP)
        {
            SignalTrainCapabilities modecapabs = caps.GetModeSignalTrainCapabilities(mode);
            // This switches to HighSpeed when the interval is below twice the mode's minimum. For
            // example, a minimum of 0.01 s switches any interval under 0.02 s. It runs before the
            // base call, so the base sees the new mode.
            if (mode != MethodScript.PGStatModes.HighSpeed && IntervalTime < modecapabs.MinOnlineIntervalTime * 2f)
                mode = MethodScript.PGStatModes.HighSpeed;
            base.ResolvePGStatMode(caps, ref mode, isVersusOCP);
        }

        public override string ToString()
        {
            return "Chronopot";
        }

        public override string ToShortString()
        {
            return "CP";
        }

        public override string GetMethodID()
        {
            return "pot";
        }


        /// <summary>
        /// Writes the method to an <see cref="EncodedMethodV0"/>.
        /// </summary>
        /// <param name="m">The method to write.</param>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);
            m.ADTimingUnit = 0.00025f;
            m.SetTime(4, 1);
            m.SetInt16(0x22, (ushort)nPoints);
            m.SetBool(0x40, 0x800);
            // This flag is set only when a non-zero current is applied, matching the cell-enable
            // bit below.
            if (!IsZeroCurrent())
                m.SetBool(0x40, 0x4000);
            m.SetBool(0x40, 0x8000);
            byte b = (byte)ClientConnection.GetCellFlagsForRange(AppliedCurrentRange.CRbyte);
            if (!IsZeroCurrent())
                b |= 2; //enable current
            m[0x17] = b;
            m.SetCurrentRange(0x27, AppliedCurrentRange);
            m.SetAnalog(0x10, Current);

            // The sample time is a third of the interval, or a quarter with extra values. For
            // example, 0.3 s gives 0.1 s, or 0.075 s with extras, before AdjustMeasurementTime may
            // change it.
            float sameptime = IntervalTime / 3;
            if (ExtraValueMsk != ExtraValueMask.None)
                sameptime = IntervalTime / 4;
            AdjustMeasurementTime(ref sameptime, m);

            // The rest of the interval, minus 4 ms, goes to the current phase. For example, 0.3 s
            // with a 0.1 s sample gives 0.196 s, or 0.146 s when two sample times are reserved for
            // extras.
            float currentptime = IntervalTime - sameptime - 0.004f;
            if (ExtraValueMsk != ExtraValueMask.None)
                currentptime = IntervalTime - 2 * sameptime - 0.004f;
            // Below about 0.1 s (10 Hz) the time is stored as is, with flag 0x80. Otherwise it is
            // stored divided by 40.
            if (IntervalTime < 0.101f) //10Hz
            {
                m.SetTime(0x2, Convert.ToSingle(currentptime));
                m.SetBool(0x40, 0x00000080);
            }
            else
                m.SetTime(0x2, Convert.ToSingle(currentptime / 40d));
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            float pointResponse;
            // Alternating multiplexing shares the point time across channels. For example, 1 s
            // over 4 channels gives 1 / 4 / 4 = 0.0625 s.
            if (this.MuxMethod == MuxMethod.Alternatingly)
                pointResponse = (IntervalTime / 4) / MaxMuxChannelSelected;
            else //MuxMethod.Simultaneous
                pointResponse = IntervalTime / 4;
            return pointResponse;
        }

        /// <summary>
        /// Writes the Method to an <see cref="EncodedMethodV1"/>.
        /// </summary>
        /// <param name="m">The method to write to.</param>
        protected override void ToHex1(EncodedMethodV1 m)
        {
            base.ToHex1(m);
            ToHex1TechniqueSpecific(m);
        }

        public override void ToHex1TechniqueSpecific(EncodedMethodV1 m)
        {
            base.ToHex1TechniqueSpecific(m);
            if (IsZeroCurrent())
            {
                // With zero current, VSTART is written as 0, except on Emstat devices, where it is
                // not written at all.
                if (!(m.Capabilities is EmstatCapabilities)) m.SetAnalog("VSTART", 0);
                m.SetAnalog("POTENTIAL", 0);
            }
            else
            {
                m.SetAnalog("VSTART", Current);
                m.SetAnalog("POTENTIAL", 0);
            }
            if (m.Capabilities.IsGalvanostat)
                m.SetInt8("CURRENTRANGE", (byte)AppliedCurrentRange.CRbyte);
            m.SetInt32("nPOINTS", nPoints);

            m.SetTimeCon("INTERVALTIME", IntervalTime);

            // The interval is split over the main value and each extra value flag. For example, 1
            // s with two flags gives 1 / 4 / 3 ≈ 0.083 s per point.
            float ptime = IntervalTime / 4 / (1 + ClientConnection.CountFlags(typeof(ExtraValueMask), ExtraValueMsk));

            if (m.Capabilities is CalnoRen3Capabilities)
            {
                // With the filter overridden, the code is 7 minus the maximum current range byte,
                // plus Filter. For example, byte 3 and Filter 1 give 5.
                byte fbw = OverrideFilter ? (byte)(7 - Ranging.MaximumCurrentRange.CRbyte + Filter) : m.Capabilities.ConvertPotentialToDacCode(1e-07f);
                m.SetInt8("BW", fbw);
                m.SetInt8("XTRAS", (byte)m.Capabilities.ChannelPotential);
            }
            if (m.Capabilities is CalnoRen4Capabilities)
            {
                byte fbw = OverrideFilter ? (byte)(7 - Ranging.MaximumCurrentRange.CRbyte + Filter) : m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities));
                m.SetInt8("FILTER", fbw);
                // When the extra values include galvanostatic ones, the AD filter is fixed at 0x5
                // instead of following FILTER.
                m.SetInt8("AD_FILTER", Method.ExtraValueMskContainsAnyOrMoreGStat(ExtraValueMsk) ? (byte)0x5 : fbw);
                m.SetInt8("XTRAS", (byte)m.Capabilities.ChannelPotential);
                m.SetInt8("OPTIONS", m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
            }
            if (MuxMethod == MuxMethod.Alternatingly)
            {
                // Alternating multiplexing shortens ptime before it is used for AD timing, so this
                // must stay before SetADTiming.
                SetAlternatingMux(ref m, ref ptime);
            }
            SetADTiming(ref ptime, ref m);
        }

        /// <summary>
        /// Called by ClientConnection to create an ActiveMeasurement that can process incoming measurement data. The data in this measurement are of the same type as the notification measurement buffer.
        /// </summary>
        /// <param name="c">ClientConnection used to start the measurement.</param>
        /// <param name="measBuff">The buffer to receive measurements from the device.</param>
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            return new GalvTimeMeasMS(c, this, muxChannel, measType, measBuff);
        }

        /// <summary>
        /// Asynchronously called by ClientConnection to create an ActiveMeasurement that can process incoming measurement data. The data in this measurement are of the same type as the notification measurement buffer.
        /// </summary>
        /// <param name="c">ClientConnection used to start the measurement.</param>
        /// <param name="measBuff">The buffer to receive measurements from the device.</param>
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            GalvTimeMeasMS measurement = new GalvTimeMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <summary>
        /// Returns the amount of datapoints per second the method will measure if possible.
        /// </summary>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // A zero or negative interval reports 0 points per second instead of dividing by zero.
            return IntervalTime > 0 ? 1 / IntervalTime : 0;
        }

        /// <summary>
        /// Serializes the Potentiometry instance to the specified TextWriter.
        /// </summary>
        /// <param name="tw">Target TextWriter to write to.</param>
        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, ToString() + "=true");
            ValueTextHelper.WriteNamedBool(tw, "IsZero", IsZeroCurrent());
            // The raw field is written, not the scaled property, together with both ranges below.
            // Reading them back reproduces the same scaled Current.
            ValueTextHelper.WriteNamedFloat(tw, "Current", current);
            if (OverrideFilter)
                ValueTextHelper.WriteNamedInt(tw, "filter", Filter);
            if (AppliedCurrentRange != null)
            {
                ValueTextHelper.WriteNamedInt(tw, "appliedCurrentRange", (int)AppliedCurrentRange.CRbyte);
                // A value of -1 stands for "no original range" and is mapped back to null when
                // read.
                ValueTextHelper.WriteNamedInt(tw, "origAppliedCurrentRange", OriginalAppliedCurrentRange.HasValue ? (int)OriginalAppliedCurrentRange.Value : -1);
            }
            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        /// Populates the Method's fields using deserialization.
        /// </summary>
        /// <param name="contents">String containing the serialized parameters that should be applied.</param>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string value = string.Empty, variable = string.Empty;

            StringReader sr = new StringReader(contents);
            while (sr.Peek() > -1)
            {
                string line = sr.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref value, ref variable);
                // SplitKeyValue fills value with the key name, so the cases match keys. Unknown
                // keys are ignored here and left to the base class.
                switch (value)
                {
                    case "Current":
                        // This writes the field directly: no change notification and no
                        // original-range adjustment. The stored pair is restored exactly as
                        // serialized.
                        current = ValueTextHelper.ParseFloat(variable);
                        break;
                    case "filter":
                        Filter = ValueTextHelper.ParseInt(variable);
                        OverrideFilter = true;
                        break;
                    case "appliedCurrentRange":
                        // Assigning through the property resets the original range. A later
                        // "origAppliedCurrentRange" line then overrides it, so that key must come
                        // after this one in the text, as the serializer writes it.
                        AppliedCurrentRange = new CurrentRange(ValueTextHelper.ParseSByte(variable));
                        break;
                    case "origAppliedCurrentRange":
                        var i = ValueTextHelper.ParseInt(variable);
                        OriginalAppliedCurrentRange = i != -1 ? new CurrentRanges?((CurrentRanges)i) : null;
                        break;
                }
            }
            // The base class parses the same full text after the technique-specific keys.
            base.DeSerializeTechniqueSpecific(contents);
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            return new MethodScriptCP(this, capabilities, forEditor, connMS);
        }
    }
}
