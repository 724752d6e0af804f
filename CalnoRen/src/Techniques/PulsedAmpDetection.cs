/*
 * Pulsed amperometric detection. Each IntervalTime period holds a base segment at DcPotential (the
 * inherited Potential) and a pulse of PulseTime at PulsePotentialAD. tMode decides where the
 * current is measured: in the base segment, in the pulse, or in Differential mode, timed by the
 * shorter segment. Validate checks timing and potential limits per device family, and
 * ResolvePGStatMode moves an EmStat Pico to HighSpeed when either segment is shorter than the mode
 * allows. ToHex0, ToHex1 and ToMethodScript turn the same parameters into the device encodings,
 * and ToHex1 handles CalnoRen3/4 separately from the other devices.
 */
using Newtonsoft.Json;
using CalnoRen.Comm;
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace CalnoRen.Techniques
{
    public class PulsedAmpDetection : TimeMethod
    {
        /// <summary>
        /// Passed to the base constructor as the technique number.
        /// </summary>
        public const int TechniqueNumber = 8;
        public const string Name = "Pulsed Amperometric Detection";
        public const string ShortName = "PAD";
        public const string MethodID = "pad";

        public enum enumMode
        {
            /// <summary>
            /// Serialize writes these integer values and Deserialize casts them back, so
            /// renumbering them changes how serialized text is read.
            /// </summary>
            DirectCurrent = 1, Pulse = 2, Differential = 3
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float m_pulsetime = 0.01F;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float m_pulsepotential = 1.0F;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private enumMode m_Mode = enumMode.DirectCurrent;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string TooShortForPGstatOrOutOfRange = "The interval time seems to be too fast for the PGStat, and it is out of range. (Pulse time is too short compared to step height).";

        /// <summary>
        /// Starts with automatic current ranging and a fixed potential range.
        /// </summary>
        public PulsedAmpDetection()
            : base(TechniqueNumber)
        {
            base.Ranging = new AutoRanging();
            base.RangingPotential = new FixedPotentialRange();

        }
        public override bool SupportsHoldDuringMeasurement => true;

        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            return true;
        }
        /// <summary>
        /// Reads as 0 whatever is assigned.
        /// </summary>
        public override int OCPmode
        {
            get { return 0; }
            set { }
        }
        /// <summary>
        /// The duration of the pulse inside each interval; IntervalTime minus this value is the
        /// length of the base segment.
        /// </summary>
        public float PulseTime
        {
            get { return m_pulsetime; }
            set { SetField(ref m_pulsetime, value, () => PulseTime); }
        }
        /// <summary>
        /// Alias of the inherited Potential, the level held outside the pulse. Scripts see it under
        /// the name DcPotential, displayed as Potential.
        /// </summary>
        [ScriptOverridable("DcPotential", "Potential", "V")]
        public float DcPotential
        {
            get { return Potential; }
            set { Potential = value; }
        }
        /// <summary>
        /// Scripts see this as PulsePotentialAD, displayed as PulsePotential, which is also the key
        /// Serialize writes it under.
        /// </summary>
        [Description("E Pulse")]
        [ScriptOverridable("PulsePotentialAD", "PulsePotential", "V")]
        public float PulsePotentialAD
        {
            get { return m_pulsepotential; }
            set { SetField(ref m_pulsepotential, value, () => PulsePotentialAD); }
        }
        public enumMode tMode
        {
            get { return m_Mode; }
            set { SetField(ref m_Mode, value, () => tMode); }
        }

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errors = new List<MethodError>();

            float minpot = capab.MinPotential;
            float maxpot = capab.MaxPotential;
            // Only the pulse level is range-checked here, and its errors are reported against the
            // Potential parameter.
            if (PulsePotentialAD > maxpot)
            {
                errors.Add(new MethodError(string.Format("The maximum applied potential is {0} V", maxpot), enumTechniqueParameter.Potential, true));
            }
            if (PulsePotentialAD < minpot)
            {
                errors.Add(new MethodError(string.Format("The minimum applied potential is {0} V", minpot), enumTechniqueParameter.Potential, true));
            }

            if (capab is CalnoRen.Devices.CalnoRenCapabilities)
            {
                // CalnoRen devices have fixed minimums of just under 0.05 s for the interval and
                // just under 1 ms for the pulse.
                if (IntervalTime < 0.0499)
                {
                    errors.Add(new MethodError("Interval time is too short!", enumTechniqueParameter.IntervalTime, true));
                }
                if (PulseTime < 0.00099)
                {
                    errors.Add(new MethodError("Pulse time is too short!", enumTechniqueParameter.PulseTime, true));
                }
            }
            else
            {
                // Both segments must fit the device's shortest online interval. Example:
                // IntervalTime 0.1 s and PulseTime 0.01 s give min(0.01, 0.09) = 0.01 s.
                var minT = (float)Math.Min(PulseTime, IntervalTime - PulseTime);
                if (minT < capab.MinOnlineIntervalTime)
                {
                    string msg = "Interval Time must be at least " + capab.MinOnlineIntervalTime.ToString("#.##") + " s" + ".";
                    // The Pico warning is appended when the shorter segment would still fit the
                    // extended signal train minimum outside HighSpeed mode.
                    if (capab is EmStatPicoCapabilities && PGStatMode != MethodScript.PGStatModes.HighSpeed && minT > new ExtendedSignalTrainCapabilities().MinOnlineIntervalTime)
                    {
                        msg += EmStatPico.PulseWarningMsg;
                    }
                    errors.Add(new MethodError(msg, enumTechniqueParameter.PulseTime, true));
                }
            }

            if (IntervalTime > 10.1)
            {
                errors.Add(new MethodError("IntervalTime must be at most 10 s", enumTechniqueParameter.IntervalTime, true));
            }

            // The DC-mode limit below follows from 65535 ticks × 71.5 µs ≈ 4.686 s. CalnoRen3 and
            // CalnoRen4 are excluded because ToHex1 writes their pulse time through SetTimeCon
            // instead.
            if (PulseTime > 5.01)
            {
                errors.Add(new MethodError("Pulse time must be at most 5 s", enumTechniqueParameter.PulseTime, true));
            }
            else if (tMode == enumMode.DirectCurrent && capab is CalnoRen.Devices.CalnoRenCapabilities && !(capab is CalnoRen3Capabilities || capab is CalnoRen4Capabilities) && PulseTime / 7.15E-05 > ushort.MaxValue)
            {
                // ToHex1 writes the DC-mode pulse of these devices as 71.5 µs ticks in 16 bits.
                errors.Add(new MethodError("Pulse time must be at most 4.68 s", enumTechniqueParameter.PulseTime, true));
            }

            //check if mode is not dc, dif or pulse
            if (tMode != enumMode.DirectCurrent && tMode != enumMode.Differential && tMode != enumMode.Pulse)
            {
                // Catches integers outside the enum, which Deserialize casts without checking.
                errors.Add(new MethodError("Unknown PAD mode", enumTechniqueParameter.None, true));
            }

            // Equal values would leave a base segment of zero length, so they are rejected as
            // well.
            if (IntervalTime <= PulseTime)
            {
                errors.Add(new MethodError("Interval time must be higher than Pulse Time", enumTechniqueParameter.IntervalTime, true));
            }

            //check for invalid combination of autoranging & short interval time
            if (Ranging.MaximumCurrentRange != Ranging.MinimumCurrentRange)
            {
                // Autoranging is active when the minimum and maximum current ranges differ. The
                // point rate 1/IntervalTime may then use at most half of the device's autoranging
                // sampling rate. Example: at 1000 samples/s, an IntervalTime of 0.001 s gives 1000
                // > 500 and fails.
                if (1 / IntervalTime > capab.MaxSamlingRateAutoRanging / 2)
                {
                    errors.Add(new MethodError("If Auto ranging is used then the interval time must be 0.002 s or higher", enumTechniqueParameter.IntervalTime, false));
                }
            }

            //Check basic errors
            errors.AddRange(base.Validate(capab, isVersusOCP));

            return errors;
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            // Potential goes at array parameter 0, and current (flag true) at array parameter 1.
            var list = new List<(string variable, bool isI, int StartArrayPar, int EndArrayPar)>();

            //Set potential var
            list.Add((parameters.PotentialVariable, false, 0, 0));

            //Set current var
            list.Add((parameters.CurrentVariable, true, 1, 1));
            return list;
        }

        protected override float GetSampleProcessingWindow()
        {
            // Three quarters of the base segment; IntervalTime 0.1 s and PulseTime 0.01 s give
            // 0.0675 s.
            return 0.75f * (IntervalTime - PulseTime);
        }

        /// <summary>
        /// Reports half of the maximum sampling rate passed in.
        /// </summary>
        protected override float ConvertedMaxSamplingRate(float originalRate) => originalRate / 2;

        protected override string MSMaxDataRateOrBandwidthErrorMessage => TooShortForPGstatOrOutOfRange;

        internal override void ResolvePGStatMode(EmStatPicoCapabilities cap, ref MethodScript.PGStatModes PGStatMode, bool ignoreAutoMode)
        {
            var modecap = cap.GetModeSignalTrainCapabilities(PGStatMode);

            // Uses the same shorter-segment rule as Validate, checked against the currently
            // selected mode. The base resolution then runs with the mode as possibly changed here.
            var minT = (float)Math.Min(PulseTime, IntervalTime - PulseTime);
            if (PGStatMode != MethodScript.PGStatModes.HighSpeed && minT < modecap.MinOnlineIntervalTime)
            {
                PGStatMode = MethodScript.PGStatModes.HighSpeed;
            }
            
            base.ResolvePGStatMode(cap, ref PGStatMode, ignoreAutoMode);
        }

        public override string ToString()
        {
            return "Pulsed Amperometric Detection";
        }
        public override string ToShortString()
        {
            return "PAD";
        }
        public override string GetMethodID()
        {
            return "pad";
        }
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);
            // Timing unit for this encoding is 250 µs.
            m.ADTimingUnit = 250E-6F;
            // Sets the common value at slot 64; each case below then adds its own mode flag.
            m.SetBool(64, 2049);
            float points, basetime, interpulstime;
            // DC measures over a quarter of the base segment and writes the full pulse to slot 4.
            // Pulse measures over a quarter of the pulse and has no base measuring time.
            // Differential uses a quarter of the shorter segment for both.
            switch (tMode)
            {
                case enumMode.DirectCurrent:
                    basetime = (IntervalTime - PulseTime) / 4;
                    interpulstime = 0;
                    points = basetime;
                    m.SetBool(64, 1);
                    break;
                case enumMode.Pulse:
                    interpulstime = PulseTime / 4;
                    basetime = 0;
                    points = interpulstime;
                    m.SetBool(64, 4);
                    break;
                case enumMode.Differential:
                    if (IntervalTime - PulseTime > PulseTime)
                    {
                        basetime = PulseTime / 4;
                    }
                    else
                    {
                        basetime = (IntervalTime - PulseTime) / 4;
                    }
                    interpulstime = basetime;
                    points = interpulstime;
                    m.SetBool(64, 2);
                    break;
                default:
                    // Undefined modes abort the encoding.
                    throw new Exception("T mode not supported!");
            }
            AdjustMeasurementTime(ref points, m);

            // This is the rest of the interval outside the pulse and the base measuring time,
            // written in units of 1/40. Example in DC mode with IntervalTime 0.1 s and PulseTime
            // 0.01 s: basetime 0.0225, cell 0.0675, so slot 2 receives 0.0016875.
            var cell = IntervalTime - basetime - PulseTime;
            m.SetTime(2, cell / 40);
            // The pulse is written as an offset from the DC level; for example, 1.0 V over 0.2 V
            // gives 0.8 V.
            m.SetAnalogDiff(18, PulsePotentialAD - Potential);
            m.SetInt16(34, (ushort)nPoints);
            m.SetTime(4, PulseTime - interpulstime);
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // The response time is a fifth of the segment measured in the current mode. DC with
            // IntervalTime 0.1 s and PulseTime 0.01 s gives 0.018 s. Undefined modes return 0.
            switch (tMode)
            {
                case enumMode.DirectCurrent:
                    return (IntervalTime - PulseTime) / 5;
                case enumMode.Pulse:
                    return PulseTime / 5;
                case enumMode.Differential:
                    if (PulseTime < (IntervalTime - PulseTime))
                    {
                        return PulseTime / 5;
                    }
                    return (IntervalTime - PulseTime) / 5;
            }
            return 0;
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique-specific fields and base fields are written before the PAD option fields
            // below.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);

            // Every mode branch below replaces this starting value, and undefined modes throw
            // before it is used.
            float points = 0.02f;

            // EmStat bipot boards use BiPotPotential for both begin and amplitude. Other devices
            // use BeginPotential and the pulse level.
            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog(nameof(MethodGroups.options32.eBegin), BiPotPotential);
                m.SetAnalog(nameof(MethodGroups.options32.eAmplitude), BiPotPotential);
            }
            else
            {
                m.SetAnalog(nameof(MethodGroups.options32.eBegin), BeginPotential);
                m.SetAnalog(nameof(MethodGroups.options32.eAmplitude), PulsePotentialAD);
            }

            // The pulse count is nPoints, and each pulse takes one IntervalTime period.
            m.SetInt32(nameof(MethodGroups.options32.pulseCount), nPoints);

            m.SetTimeCon(nameof(MethodGroups.options32.timePeriod), IntervalTime);

            if (m.Capabilities is CalnoRen4Capabilities)
            {
                // On CalnoRen4 all three range codes come from the same response time, so they
                // follow the length of the segment measured in this mode.
                m.SetInt8(nameof(MethodGroups.options32.current_ranges), m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(nameof(MethodGroups.options32.cell_ranges), m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8("cell_range_h", m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }
            if (m.Capabilities is CalnoRen3Capabilities)
            {
                // CalnoRen3 gets a single range code from the same response time.
                m.SetInt8(nameof(MethodGroups.options32.current_range_h), m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }
            if (m.Capabilities is CalnoRen3Capabilities || m.Capabilities is CalnoRen4Capabilities)
            {
                m.SetInt8(nameof(MethodGroups.options32.channel_i), (byte)m.Capabilities.ChannelCurrent);
                switch (tMode)
                {
                    // Undefined modes throw; putting default first among the cases does not change
                    // that.
                    default: throw new Exception(strings.BadPadMode);
                    case enumMode.DirectCurrent:
                        m.SetTimeCon(nameof(MethodGroups.options32.pulseTime), PulseTime);
                        // CalnoRen3 and CalnoRen4 measure over a quarter of the segment. The other
                        // devices, further down, use half. DC mode writes the full PulseTime, and
                        // the other modes write the pulse minus the measuring time.
                        points = (IntervalTime - PulseTime) / 4;
                        break;
                    case enumMode.Pulse:
                        // Pulse mode writes the pulse minus its quarter measuring time and sets
                        // flag 16. DC sets no flag, and Differential sets 32.
                        points = PulseTime / 4;
                        m.SetTimeCon(nameof(MethodGroups.options32.pulseTime), PulseTime - points);
                        points = PulseTime / 4;
                        m.options |= 16; // 0x00000010;
                        break;
                    case enumMode.Differential:
                        // A quarter of the shorter segment; IntervalTime 0.1 s and PulseTime 0.01
                        // s give 0.0025 s.
                        if (PulseTime < (IntervalTime - PulseTime))
                        {
                            points = PulseTime / 4;
                        }
                        else
                        {
                            points = (IntervalTime - PulseTime) / 4;
                        }
                        m.SetTimeCon(nameof(MethodGroups.options32.pulseTime), PulseTime - points);
                        m.options |= 32;    //0x00000020;
                        break;
                }
                // SetADTiming receives the measuring time by reference after the pulse time has
                // been written.
                SetADTiming(ref points, ref m);
            }
            else
            {
                // Flags 16 and 32 mark Pulse and Differential, as in the branch above.
                switch (tMode)
                {
                    case enumMode.DirectCurrent:
                        points = (IntervalTime - PulseTime) / 2;
                        break;
                    case enumMode.Pulse:
                        m.options |= 16; // 0x00000010;
                        points = PulseTime / 2;
                        break;
                    case enumMode.Differential:
                        m.options |= 32;    //0x00000020;
                        points = PulseTime / 2;

                        if ((IntervalTime - PulseTime) < PulseTime)
                        {
                            points = (IntervalTime - PulseTime) / 2;
                        }
                        break;
                    default: throw new Exception(strings.BadPadMode);
                }

                // Runs before the pulse time is written, so Pulse and Differential subtract the
                // measuring time as SetADTiming left it.
                SetADTiming(ref points, ref m);
                switch (tMode)
                {
                    case enumMode.DirectCurrent:
                        // Ticks of 71.5 µs. Convert.ToUInt16 rounds to the nearest value and
                        // throws OverflowException above 65535. Example: PulseTime 0.01 s gives
                        // 139.86, written as 140.
                        m.SetInt16(nameof(MethodGroups.options32.pulseTime), Convert.ToUInt16(PulseTime / 7.15E-05));
                        break;
                    case enumMode.Pulse:
                    case enumMode.Differential:
                        // Example in Pulse mode with PulseTime 0.01 s: if points stays at 0.005 s,
                        // the pulse gives 0.005 / 7.15E-05 ≈ 69.9, written as 70.
                        m.SetInt16(nameof(MethodGroups.options32.pulseTime), Convert.ToUInt16((PulseTime - points) / 7.15E-05));
                        break;
                }
            }
        }

        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // One point per interval, so 0.1 s gives 10 per second. A non-positive interval
            // returns 0 instead of dividing.
            return IntervalTime > 0 ? 1 / IntervalTime : 0;
        }

        public override void Serialize(System.IO.TextWriter tw)
        {
            base.Serialize(tw);
            // The header tag is ToString's text plus " parameters". The pulse level is stored
            // under the key "PulsePotential", and the mode as its integer value.
            ValueTextHelper.WriteTagged(tw, ToString() + " parameters");
            ValueTextHelper.WriteNamedFloat(tw, "PulsePotential", PulsePotentialAD);
            ValueTextHelper.WriteNamedFloat(tw, "PulseTime", PulseTime);
            ValueTextHelper.WriteNamedInt(tw, "tMode", (int)tMode);
        }

        public override void Deserialize(string contents)
        {
            // Base fields are restored first. Then every line is read, and only the three keys
            // below are applied.
            base.Deserialize(contents);

            string line = string.Empty;
            string key, value;
            var tr = new System.IO.StringReader(contents);
            key = string.Empty; value = string.Empty;
            while (tr.Peek() > -1)
            {
                line = tr.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref key, ref value);
                switch (key)
                {
                    case "PulsePotential": PulsePotentialAD = ValueTextHelper.ParseFloat(value); break;
                    case "PulseTime": PulseTime = ValueTextHelper.ParseFloat(value); break;
                    // Any integer is accepted here; Validate reports values outside the enum.
                    case "tMode": tMode = (enumMode)ValueTextHelper.ParseInt(value); break;
                }
            }
        }
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            // MethodScriptPAD builds the MethodScript output from this instance.
            return new MethodScriptPAD(this, capabilities, forEditor, connMS);
        }

        protected override List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            var expressions = base.GetPotentialRangeParameters(isVersusOCPStep);
            // Adding the pulse level makes potential range selection cover both the DC and the
            // pulse potentials.
            expressions.Add(() => PulsePotentialAD);
            return expressions;
        }

        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // The bounds are the DC and pulse levels, in that order, whichever of the two is
            // higher.
            min = this.Potential;
            max = this.PulsePotentialAD;
        }

        /// <summary>
        /// The rise time is an eighth of the shorter segment; IntervalTime 0.1 s and PulseTime 0.01
        /// s give 0.00125 s before conversion to bandwidth.
        /// </summary>
        protected override float DefaultBandwidth => Method.ConvertRiseTimeToBandwidth(Math.Min(this.PulseTime, this.IntervalTime - this.PulseTime) / 8);
    }
}
