using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using CalnoRen.Data;
using CalnoRen.Devices;
using System.Xml.Serialization;
using CalnoRen.Comm;

namespace  CalnoRen.Techniques
{
    /// <summary>
    /// MultiplePulseAmperometry method.
    /// </summary>
    public class MultiplePulseAmperometry : TimeMethod
    {
        /// <summary> Gets the technique number. </summary>
        public const int TechniqueNumber = 11;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float mCvE1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float mCvE2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float mCvE3;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float mCvt1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float mCvt2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float mCvt3;

        /// <summary> Gets the name of the technique. </summary>
        public const string Name = "Multiple Pulse Amperometry";

        /// <summary> Gets the short name of the technique. </summary>
        public const string ShortName = "MPAD";

        /// <summary> Gets the method ID of the technique. </summary>
        public const string MethodID = "mpad";

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiplePulseAmperometry"/> class.
        /// </summary>
        public MultiplePulseAmperometry() : base(TechniqueNumber)
        {
            // The current range autoranges, while the potential stays on a fixed range.
            this.Ranging = new AutoRanging();
            this.RangingPotential = new FixedPotentialRange();
        }

        public override bool SupportsHoldDuringMeasurement => true;

        public override bool SupportsHWSync(DeviceCapabilities capabilities) { return true; }

        /// <summary>This technique is encoded as a parameter block only; MethodSCRIPT instruments do not run it.</summary>
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null) =>
            throw new NotSupportedException(GetMethodID() + " cannot run as a MethodSCRIPT.");

        public override int OCPmode
        {
            get
            {
                // This is always 0, and the setter discards any value.
                return 0;
            }

            /* ncrunch: no coverage start */
            set { }
            /* ncrunch: no coverage end */
        }

        /// <summary>
        /// Gets or sets the third potential step E3.
        /// </summary>
        [ScriptOverridable("E3", "V")]
        public float E3
        {
            get { return mCvE3; }
            set { SetField(ref mCvE3, value, () => E3); }
        }

        /// <summary>
        /// Gets or sets the second potential step E2.
        /// </summary>
        [ScriptOverridable("E2", "V")]
        public float E2
        {
            get { return mCvE2; }
            set { SetField(ref mCvE2, value, () => E2); }
        }

        /// <summary>
        /// Gets or sets the first potential step E1.
        /// </summary>
        [ScriptOverridable("E1", "V")]
        public float E1
        {
            get { return mCvE1; }
            set { SetField(ref mCvE1, value, () => E1); }
        }

        /// <summary>
        /// Gets or sets the third time step t3.
        /// </summary>
        [ScriptOverridable("t3", "s")]
        public float t3
        {
            get { return mCvt3; }
            set { SetField(ref mCvt3, value, () => t3); }
        }

        /// <summary>
        /// Gets or sets the second time step t2.
        /// </summary>
        [ScriptOverridable("t2", "s")]
        public float t2
        {
            get { return mCvt2; }
            set { SetField(ref mCvt2, value, () => t2); }
        }

        /// <summary>
        /// Gets or sets the first time step t1.
        /// </summary>
        [ScriptOverridable("t1", "s")]
        public float t1
        {
            get { return mCvt1; }
            set { SetField(ref mCvt1, value, () => t1); }
        }

        /* ncrunch: no coverage start */
        /// <summary>
        /// Validates the method instance with the specified device capabilities, and finds any invalid settings.
        /// </summary>
        /// <param name="capab">CapETECHE device capabilities.</param>
        /// <param name="isVersusOCP">Set to true when measurement is versus the OCP (OCP pretreatment enabled).</param>
        /// <returns>The list of errors, if any.</returns>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errors = new List<MethodError>();

            if (E1 > capab.MaxPotential)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_SafteyLimit_V, capab.MaxPotential), enumTechniqueParameter.None, true));
            }

            if (E2 > capab.MaxPotential)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_SafteyLimit_V, capab.MaxPotential), enumTechniqueParameter.None, true));
            }

            if (E3 > capab.MaxPotential)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_SafteyLimit_V, capab.MaxPotential), enumTechniqueParameter.None, true));
            }

            if (E1 < capab.MinPotential)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_SafteyLimit_V, capab.MaxPotential), enumTechniqueParameter.None, true));
            }

            if (E2 < capab.MinPotential)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_SafteyLimit_V, capab.MaxPotential), enumTechniqueParameter.None, true));
            }

            if (E3 < capab.MinPotential)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_SafteyLimit_V, capab.MaxPotential), enumTechniqueParameter.None, true));
            }

            if (nPoints > capab.MaxNPoints)
            {
                errors.Add(new MethodError(string.Format(LocalTexts.MethodError_NPointsMustBeSmallerThan, capab.MaxNPoints), enumTechniqueParameter.None, true));
            }

            // Each step time must lie between 0.1 s and 2 s. The upper bound also keeps the tick
            // counts written in ToHex1 for older boards within a ushort.
            if (mCvt1 < 0.1)
            {
                errors.Add(new MethodError(LocalTexts.MethodError_MPAt1_IsTooShort, enumTechniqueParameter.Time1, true));
            }

            if (mCvt2 < 0.1)
            {
                errors.Add(new MethodError(LocalTexts.MethodError_MPAt2_IsTooShort, enumTechniqueParameter.Time2, true));
            }

            if (mCvt3 < 0.1)
            {
                errors.Add(new MethodError(LocalTexts.MethodError_MPAt3_IsTooShort, enumTechniqueParameter.Time3, true));
            }

            if (mCvt1 > 2)
            {
                errors.Add(new MethodError(LocalTexts.MethodError_MPAt1_IsTooLong, enumTechniqueParameter.Time1, true));
            }

            if (mCvt2 > 2)
            {
                errors.Add(new MethodError(LocalTexts.MethodError_MPAt2_IsTooLong, enumTechniqueParameter.Time2, true));
            }

            if (mCvt3 > 2)
            {
                errors.Add(new MethodError(LocalTexts.MethodError_MPAt3_IsTooLong, enumTechniqueParameter.Time3, true));
            }

            errors.AddRange(base.Validate(capab, isVersusOCP));

            // This applies only when autoranging can switch ranges, that is, when the minimum and
            // maximum ranges differ. A t1 shorter than one sample period at the autoranging rate
            // is reported; a maximum rate of 10 per second rejects t1 below 0.1 s.
            if (Ranging.MaximumCurrentRange != Ranging.MinimumCurrentRange && (1 / mCvt1 > capab.MaxSamlingRateAutoRanging))
            {
                errors.Add(new MethodError(LocalTexts.MethodError_DURATION_AND_AUTORANGING, enumTechniqueParameter.Time1, false));
            }

            return errors;
        }
        /* ncrunch: no coverage end */

        /* ncrunch: no coverage start */
        /// <summary>
        /// Gets the default MethodSCript-parameters.
        /// </summary>
        /// <returns>2 Methodscript variables needed by Multiple pulse amperometry.</returns>
        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            List<(string var, bool send, int valueType, int defaultValue)> MSvars = new List<(string var, bool send, int valueType, int defaultValue)>();
            // The potential variable is declared but not sent; only the current is sent.
            MSvars.Add((parameters.PotentialVariable, false, 0, 0));
            MSvars.Add((parameters.CurrentVariable, true, 1, 1));
            return MSvars;
        }
        /* ncrunch: no coverage end */

        ///<inheritdoc />
        /* ncrunch: no coverage start */
        public override string ToString()
        {
            return LocalTexts.TECHNIQUE_MPA;
        }

        ///<inheritdoc />
        /* ncrunch: no coverage start */
        public override string ToShortString()
        {
            return LocalTexts.TECHNIQUE_MPA_SHORT;
        }
        /* ncrunch: no coverage end */

        /// <inheritdoc />
        /* ncrunch: no coverage start */
        public override string GetMethodID()
        {
            return MethodID;
        }
        /* ncrunch: no coverage end */

        ///<inheritdoc />
        public override int nPoints
        {
            get
            {
                // One point is taken per full t1+t2+t3 cycle, so the count is the number of whole
                // cycles that fit in RunTime plus one. For example, RunTime 10 s with t1 0.1, t2
                // 0.2 and t3 0.2 gives fAll 0.5, floor 20 and 21 points.
                float fAll = mCvt1 + mCvt2 + mCvt3;

                // A zero sum is divided by here before the check below. Float division gives
                // infinity or NaN instead of throwing, and the fAll test then catches it.
                float floor = (float)Math.Floor(RunTime / fAll);
                // A non-positive cycle time, or more than 65000 cycles, is clamped to 65001. That
                // value still fits the ushort cast in ToHex0.
                if (fAll <= 0 || floor > 65000)
                    return 65000 + 1;
                return (int)floor + 1;
            }
        }

        /// <summary>
        /// Writes the current instance in hex data and places it in the specified encoded method.
        /// </summary>
        /// <param name="m">The <see cref="EncodedMethodV0"/> wrapper used to hold the bytes.</param>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);

            // accuracy of 250 us
            m.ADTimingUnit = 0.00025f;

            // A quarter of t1 is set aside for sampling. AdjustMeasurementTime may change it, and
            // the first step below uses the adjusted value.
            float measurementTime = mCvt1 / 4;
            AdjustMeasurementTime(ref measurementTime, m);

            // For example, t1 0.4 s with an unadjusted 0.1 s measurement gives (0.4 - 0.1) / 40 =
            // 0.0075 for the first step.
            m.SetTime(2, (mCvt1 - measurementTime) / 40); // First step excluding measurement time
            m.SetTime(4, mCvt2 / 40);
            m.SetTime(10, mCvt3 / 40);
            m.SetAnalog(16, mCvE1);
            m.SetAnalog(18, mCvE2);
            m.SetAnalog(20, mCvE3);

            m.SetInt16(34, (ushort)nPoints); // number of points

            m.SetBool(64, 2048); // calculated time (dummy)

            // Time of pulses is handled by firmware, store is in the method anyway
            IntervalTime = mCvt1 + mCvt2 + mCvt3;
        }

        /// <summary>
        /// Gets the minimum estimated measurement duration based on the method parameters (in seconds).
        /// </summary>
        /// <param name="capab"></param>
        /// <returns></returns>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // For example, a 0.5 s cycle with 21 points gives 10.5 s plus the pretreatment time.
            return PretreatmentDuration + ((mCvt1 + mCvt2 + mCvt3) * nPoints);

        }

        ///<inheritdoc />
        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // if the accuracy is better then 40ms, this function must be adapted
            // For MPA the time intervals are limited to 40ms. Both timings must equal value. So response time must be 1/10

            return IntervalTime / 10.0f;
        }

        /// <summary>
        /// protocol version 1 version specific part
        /// Writes the current instance in hex data and places it in the specified encoded method.
        /// </summary>
        /// <param name="m">The <see cref="EncodedMethodV1"/> wrapper used to hold the bytes.</param>
        protected override void ToHex1(EncodedMethodV1 m)
        {
            ToHex1TechniqueSpecific(m);

            // write technique-generic part: name, range
            base.ToHex1(m);

            // On a bipot board, all four potential slots carry BiPotPotential instead of E1 to E3.
            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog(MethodID_Paramater.E_CONT_POS, BiPotPotential);
                m.SetAnalog(MethodID_Paramater.E_STEP_POS, BiPotPotential);
                m.SetAnalog(MethodID_Paramater.E_STEP_NEG, BiPotPotential);
                m.SetAnalog(MethodID_Paramater.E_DEC_POS, BiPotPotential);
            }
            else
            {
                // E1 fills both the constant slot and the first step slot; E2 and E3 fill the next
                // two.
                m.SetAnalog(MethodID_Paramater.E_CONT_POS, mCvE1); // 32 Contants positive (mCvE1)
                m.SetAnalog(MethodID_Paramater.E_STEP_POS, mCvE1); // 34 mCv_E_Step_pos
                m.SetAnalog(MethodID_Paramater.E_STEP_NEG, mCvE2); // 36 mCv_E_Step_neg
                m.SetAnalog(MethodID_Paramater.E_DEC_POS, mCvE3); // 24 E_Decrease_pos
            }

            m.SetInt32(MethodID_Paramater.NPOINTS, nPoints); // 28 NPoints  

            // IntervalTime must be set before GetResponseTime is called below, because the
            // response time is IntervalTime / 10. For example, a 0.5 s cycle gives 0.05 s.
            IntervalTime = mCvt1 + mCvt2 + mCvt3;
            m.SetTimeCon(MethodID_Paramater.STEP_PERIOD, IntervalTime); // 12 StepTime

            // if the accuracy is better then 40ms, this function must be adapted
            // For MPA the time intervals are limited to 40ms. Both timings must equal value. So response time must be 1/10
            float measurementTime = mCvt1 / 4;
            SetADTiming(ref measurementTime, ref m);

            // write version specific parts:
            if (m.Capabilities is CalnoRen3Capabilities)
            {
                byte bTC = 0;
                bTC = (byte)(m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(MethodID_Paramater.PSENS3_TCELL, bTC);    // fTcell                           
            }

            if (m.Capabilities is CalnoRen4Capabilities)
            {
                m.SetInt8(MethodID_Paramater.PSENS4_IDQ_DRIFT1, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(MethodID_Paramater.PSENS4_ZGLOBAL_ACC, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }

            /* ncrunch: no coverage start */
            if (m.Capabilities is CalnoRen3Capabilities || m.Capabilities is CalnoRen4Capabilities)
            {
                // These boards take t2 and t3 as time constants; all other boards get raw tick
                // counts in the branch below.
                m.SetTimeCon(MethodID_Paramater.E_STEP4_PERIOD, mCvt2);
                m.SetTimeCon(MethodID_Paramater.E_DEC2_PERIOD, mCvt3);
                m.SetInt8(MethodID_Paramater.AD_CHANNEL, (byte)m.Capabilities.ChannelCurrent);
            }
            else
            {
                // Older boards count t2 and t3 in 71.5 µs ticks, so 1 s becomes 13986.
                // Convert.ToUInt16 rounds and throws OverflowException above 65535 ticks, which is
                // about 4.69 s. The 2 s limit in Validate keeps this in range, with 2 s giving
                // 27972.
                m.SetInt16(MethodID_Paramater.E_STEP4_PERIOD, Convert.ToUInt16(mCvt2 / 7.15E-05));
                m.SetInt16(MethodID_Paramater.E_DEC2_PERIOD, Convert.ToUInt16(mCvt3 / 7.15E-05));
            }
            /* ncrunch: no coverage end */
        }

        /* ncrunch: no coverage start */
        /// <summary>
        /// Get the amount of points per second based on the StepTime.
        /// </summary>
        /// <returns></returns>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // parameters
            // effective time = t1 + t2 + t3

            float fEffectiveTime = t1 + t2 + t3;

            // A zero or negative cycle returns 0 instead of dividing. For example, a 0.5 s cycle
            // gives 2 points per second.
            if (fEffectiveTime > 0f)
            {
                return 1 / fEffectiveTime; // points per second
            }
            else
            {
                return 0f;
            }
        }
        /* ncrunch: no coverage end */

        /* ncrunch: no coverage start */
        /// <summary>
        /// Writes the current instance to the specified text writer, using key/value pairs.
        /// </summary>
        /// <param name="tw">The text writer.</param>
        public override void Serialize(TextWriter tw)
        {
            base.Serialize(tw);

            // E1 to E3 and t1 to t3 are written in this order because Deserialize reads them back
            // by index.
            float[] e = new float[] { mCvE1, mCvE2, mCvE3 };
            float[] t = new float[] { mCvt1, mCvt2, mCvt3 };

            ValueTextHelper.WriteTagged(tw, ToString() + " " + LocalTexts.TXT_Parameters);
            ValueTextHelper.WriteNamedFloatArray(tw, "E", e);
            ValueTextHelper.WriteNamedFloatArray(tw, "t", t);
        }

        /// <summary>
        /// Deserializes the current instance from the specified string.
        /// </summary>
        /// <param name="contents">The string.</param>
        public override void Deserialize(string contents)
        {
            base.Deserialize(contents);

            string s = string.Empty;
            string key = string.Empty, value = string.Empty;

            // These are zero-filled defaults. If the "E" or "t" key is missing, its array still
            // has length 3, so the matching fields below are set to zero.
            float[] aryMPA_E = new float[3];
            float[] aryMPA_t = new float[3];

            StringReader tr = new StringReader(contents);

            while (tr.Peek() > -1)
            {
                s = tr.ReadLine();
                ValueTextHelper.SplitKeyValue(s, ref key, ref value);

                // A repeated key overwrites the earlier value. Keys other than "E" and "t" are
                // ignored here.
                switch (key)
                {
                    case "E":
                        aryMPA_E = ValueTextHelper.ParseFloatArray(value);
                        break;

                    case "t":
                        aryMPA_t = ValueTextHelper.ParseFloatArray(value);
                        break;
                }
            }

            // Only an array with exactly three entries is applied; any other length leaves the
            // fields unchanged. The fields are written directly, not through the property setters.
            if (aryMPA_t.Length == 3)
            {
                mCvt1 = aryMPA_t[0];
                mCvt2 = aryMPA_t[1];
                mCvt3 = aryMPA_t[2];
            }

            if (aryMPA_E.Length == 3)
            {
                mCvE1 = aryMPA_E[0];
                mCvE2 = aryMPA_E[1];
                mCvE3 = aryMPA_E[2];
            }
        }
        /* ncrunch: no coverage end */
    }
}
