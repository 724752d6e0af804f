/*
 * Defines the fast amperometry technique: an equilibration potential (EqPotentialFA), a
 * measurement potential (Potential), and current sampled every IntervalTimeF seconds for RunTime
 * seconds. nPoints is derived from these two times and feeds validation, both parameter-block
 * encodings and the duration estimate. IsFastMeasurement compares the interval with the device's
 * minimum online interval, and the result chooses the point limit in Validate and the offline
 * option bit in ToHex1. For OCP-relative potentials, each encoder and the validator use the
 * corrected value when it is not NaN, otherwise the plain value. The three text keys written by
 * Serialize are the only ones Deserialize reads back, and measurements are run by FastMeasurement
 * or FastAmperometryMeasMS objects.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    public class FastAmperometry : TimeMethod, IFastMeasurement
    {
        /// <summary>
        /// Passed to the base constructor to identify the technique.
        /// </summary>
        public const int TechniqueNumber = 9;
        public const string Name = "Fast Amperometry";
        public const string ShortName = "FAM";
        public const string MethodID = "fam";

        // Keys of the parameter block fields and of the technique-specific method file lines.
        private const string C_PV4_FA_PRED_POT = "FA_PRED_POT", C_PV4_DC_POT = "DC_POT", C_PV4_FA_NPOINTS = "FA_NPOINTS",
            C_PV4_FA_TIME = "FA_TIME", C_PV4_AUTORANGING_MASK = "AUTORANGING_MASK", C_PV4_CHANNEL = "CHANNEL",
            C_PV4_AD_INTERVAL = "AD_INTERVAL", C_PSI_RESPONSETIME_MASK = "PSI_RESPONSETIME_MASK",
            C_PV4_RESPONSETIME_MASK = "RESPONSETIME_MASK", C_PV4_CELL_PREPOT_RT = "CELL_PREPOT_RT", C_PV4_CELL_POSTPOT_RT = "CELL_POSTPOT_RT";
        /// <summary>
        /// The tag line is written before the technique's values in Serialize; the other three keys
        /// must match the case labels in Deserialize or saved values are silently ignored on load.
        /// </summary>
        private const string movt_et = "<Technique Name=\"FA\">", covt_v = "EqPotentialFA", ocp_covt_v = "VersusOCPEqPotential", cosh_s = "IntervalTimeF";

        #region Method Parameters
        

        /// <summary>
        /// measurement interval in seconds
        /// </summary>
        [ScriptOverridable("IntervalTimeF", "IntervalTime", "s")]
        public float IntervalTimeF
        {
            get { return intervalTimeF; }
            set { SetField(ref intervalTimeF, value, () => IntervalTimeF); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float intervalTimeF = 0.05f;
        /// <summary>
        /// Forwards to IntervalTimeF so base-class code, GetPointsPerSecond and
        /// ValidateMaxSamplingRate all read the same backing field as the encoders.
        /// </summary>
        public override float IntervalTime { get { return IntervalTimeF; } set { IntervalTimeF = value; } }

        /// <summary>
        /// Equilibration Potential in V
        /// </summary>
        [ScriptOverridable("EqPotentialFA", "EqPotential", "V")]
        public float EqPotentialFA
        {
            get { return eqPotentialFA; }
            set { SetField(ref eqPotentialFA, value, () => EqPotentialFA); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float eqPotentialFA = 1f;

        [Description("EqPotential")]
        public float VersusOCPEqPotential { get; internal set; } = 1f;
        #endregion

        #region Constructor
        public FastAmperometry() : base(TechniqueNumber)
        {
            // Current range is fixed at 1 uA; ToHex1 likewise writes an autoranging mask of zero
            // for CalnoRen3/4 devices.
            Ranging = new FixedCurrentRange(new CurrentRange(CurrentRanges.cr1uA));
            RangingPotential = new FixedPotentialRange();
            // Each plain potential is registered together with its OCP-corrected property; slot 0
            // of channelNameList names Potential and slot 1 names EqPotentialFA.
            RegisterOcpParameter(() => Potential);
            RegisterOcpCorrectedParameter(() => VersusOCPPotential);
            channelNameList[0] = nameof(Potential);
            RegisterOcpParameter(() => EqPotentialFA);
            RegisterOcpCorrectedParameter(() => VersusOCPEqPotential);
            channelNameList[1] = nameof(EqPotentialFA);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Storing the method on the device is offered only for MethodScript devices.
        /// </summary>
        public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities) => deviceCapabilities is MethodScriptDeviceCapabilities;

        public override bool SupportsHWSync(DeviceCapabilities capabilities) => true;

        /// <summary>
        /// Gets the measurment duration (aka xRight).
        /// </summary>
        public override float XRight { get { return RunTime; } }

        public override int nPoints
        {
            get
            {
                if (IntervalTimeF > 0.0f)
                {
                    // Both the start and the end sample are counted and fractions are dropped,
                    // e.g. RunTime 1 s and interval 0.05 s give floor(20 + 1) = 21, while interval
                    // 0.3 s gives floor(3.33 + 1) = 4.
                    return Convert.ToInt32(Math.Floor(RunTime / IntervalTimeF + 1));
                }
                // A zero or negative interval yields no points instead of dividing by zero.
                return 0;
            }
        }
        #endregion
        //---------------------methods-------------------------------------- 

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            var errors = new List<MethodError>();

            // With no capabilities the floor is 1 ms; MethodScript devices use their FA-specific
            // offline minimum and other devices the general offline minimum.
            double minIntTime = capab == null ? 0.001 : capab is MethodScriptDeviceCapabilities ?
                capab.MinOfflineFAIntervalTime : capab.MinOfflineIntervalTime;

            // The limit check below applies to the potential that would actually be sent, i.e. the
            // OCP-corrected one when it is in use and not NaN.
            float potentialValue = OCPUsePar(() => EqPotentialFA) && !float.IsNaN(VersusOCPEqPotential) ? VersusOCPEqPotential : EqPotentialFA;

            float minEcell = capab.MinPotential;
            float maxEcell = capab.MaxPotential;
            if (potentialValue > maxEcell)
            {
                errors.Add(new MethodError(string.Format("Equilibration potential must be within {0} V", maxEcell), enumTechniqueParameter.None, true));
            }
            if (potentialValue < minEcell)
            {
                errors.Add(new MethodError(string.Format("Equilibration potential must be within {0} V", minEcell), enumTechniqueParameter.None, true));
            }
            if (IntervalTimeF < minIntTime)
            {
                errors.Add(new MethodError(string.Format("Measurement period exceeds interface specifications (min value {0})", Math.Round(minIntTime, 5)), enumTechniqueParameter.IntervalTime, true));
            }
            // Accepted ranges here are an interval of at most 1 s and a run time from 1 ms to 30
            // s.
            if (IntervalTimeF > 1.0)
            {
                errors.Add(new MethodError("Maximum measurement period is 1 second", enumTechniqueParameter.IntervalTimeF, true));
            }
            if (RunTime > 30)
            {
                errors.Add(new MethodError("Maximum duration is 30 seconds", enumTechniqueParameter.RunTime, true));
            }
            if (RunTime < 0.001)
            {
                errors.Add(new MethodError("Minimum duration is 1 ms", enumTechniqueParameter.RunTime, true));
            }

            int maxNPoints = capab.MaxOfflinePoints;

            // Three cases: a fast measurement on a non-MethodScript device is capped at the
            // offline point count; MethodScript devices are checked against the offline count,
            // weighted by extra values; a slow measurement on other devices is checked against
            // MaxNPoints.
            if (IsFastMeasurement(capab) && nPoints > maxNPoints && !(capab is MethodScriptDeviceCapabilities))
            {
                errors.Add(new MethodError(string.Format("Number of points may not exceed {0}", maxNPoints), enumTechniqueParameter.None, true));
            }
            else if (capab is MethodScriptDeviceCapabilities)
            {
                if ((uint)ExtraValueMsk != 0)
                {
                    // Turns each flag set in ExtraValueMsk back into its enum value so it can be
                    // tested one by one.
                    var flags = Enum<ExtraValueMask>.GetFlagNames(ExtraValueMsk).Select(name => (ExtraValueMask)Enum.Parse(typeof(ExtraValueMask), name));
                    // Counts only flags the device also supports for this method ID, e.g. two
                    // supported flags with 21 points give (1 + 2) * 21 = 63 stored values compared
                    // with maxNPoints.
                    int nExtraVals = flags.Count(a => capab.GetExtraValueMasks().ContainsKey(GetMethodID()) && ((int)capab.GetExtraValueMasks()[GetMethodID()] & (int)a) > 0);
                    if ((1 + nExtraVals) * nPoints > maxNPoints)
                    {
                        errors.Add(new MethodError(string.Format("Number of points may not exceed {0} ({1} data values per data point * {2} points = {3})", maxNPoints, 1 + nExtraVals, nPoints, (1 + nExtraVals) * nPoints), enumTechniqueParameter.None, true));
                    }
                    else if (nExtraVals == 0 && nPoints > maxNPoints)
                    {
                        errors.Add(new MethodError(string.Format("Number of points may not exceed {0}", maxNPoints), enumTechniqueParameter.None, true));
                    }
                }
                else
                {
                    if (nPoints > maxNPoints)
                    {
                        errors.Add(new MethodError(string.Format("Number of points may not exceed {0}", maxNPoints), enumTechniqueParameter.None, true));
                    }
                }
            }
            else if (!IsFastMeasurement(capab))
            {
                if (nPoints > capab.MaxNPoints)
                {
                    errors.Add(new MethodError(string.Format(Resources.MsgMaxPoints, capab.MaxNPoints), enumTechniqueParameter.None, true));
                }
            }
            // Base-class errors are appended after the technique-specific ones.
            errors.AddRange(base.Validate(capab, isVersusOCP));
            return errors;

        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            // The potential variable is not a data variable; the current variable is data, in scan
            // 1 with size 1.
            List<(string VariableName, bool DataVariable, int ScanNumber, int VariableSize)> vars = new List<(string VariableName, bool DataVariable, int ScanNumber, int VariableSize)>();
            vars.Add((parameters.PotentialVariable, false, 0, 0));
            vars.Add((parameters.CurrentVariable, true, 1, 1));
            return vars;
        }


        #region Methods Override

        #region Information

        /// <summary> Type name for debugging</summary>
        public override string ToString()
        {
            return "CalnoRen.FastAmperometry";
        }

        /// <summary>
        /// Short method info
        /// </summary>
        /// <returns>short method info</returns>
        public override string ToShortString()
        {
            return "Fast Amperometry (FAM)";
        }

        public override string GetMethodID()
        {
            return (MethodID);
        }



        #endregion Information

        #region Serialize/Deserialize



        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);
            // Analog offset 16 receives the equilibration potential and offset 18 the measurement
            // potential; offset 34 holds the point count cast to 16 bits, so it must stay below
            // 65536.
            float v = OCPUsePar(() => EqPotentialFA) && !float.IsNaN(VersusOCPEqPotential) ? VersusOCPEqPotential : EqPotentialFA;
            m.SetAnalog(16, v);
            // The AD timing unit is 0.1 ms; the AD time starts at a quarter of the interval and
            // AdjustMeasurementTime may change it through the ref argument.
            m.ADTimingUnit = (float)0.0001;
            float adtime = IntervalTimeF / 4f;
            AdjustMeasurementTime(ref adtime, m);
            // The rest of the interval after AD time and one 0.1 ms unit, e.g. 0.05 s interval
            // with an unchanged AD time of 0.0125 s gives 0.05 - 0.0125 - 0.0001 = 0.0374 s.
            m.SetTime(4, IntervalTimeF - adtime - 0.0001f);
            m.SetTime(2, (float)-1.0);

            float potentialValue = OCPUsePar(() => Potential) && !float.IsNaN(VersusOCPPotential) ? VersusOCPPotential : Potential;
            m.SetAnalog(18, potentialValue);
            m.SetInt16(34, (ushort)this.nPoints);
        }


        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // One third of the interval, e.g. 0.05 s gives about 0.0167 s; ToHex1 converts it to
            // DAC codes for CalnoRen3/4 devices.
            return (IntervalTimeF / 3f);
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique-specific fields are written first, then the base fields, then the keyed
            // fields below.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);
            // On a bipotentiostat board the equilibration field carries BiPotPotential instead of
            // the equilibration potential.
            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog(C_PV4_FA_PRED_POT, BiPotPotential);
            }
            else
            {
                float potentialValue = OCPUsePar(() => EqPotentialFA) && !float.IsNaN(VersusOCPEqPotential) ? VersusOCPEqPotential : EqPotentialFA;
                m.SetAnalog(C_PV4_FA_PRED_POT, potentialValue);
            }

            float potV = OCPUsePar(() => Potential) && !float.IsNaN(VersusOCPPotential) ? VersusOCPPotential : Potential;

            m.SetAnalog(C_PV4_DC_POT, potV);
            m.SetInt32(C_PV4_FA_NPOINTS, nPoints);
            m.SetTimeCon(C_PV4_FA_TIME, IntervalTimeF);

            float adtime = IntervalTimeF / 4f;
            // SetADTiming may change adtime through the ref argument; the adjusted value is what
            // AD_INTERVAL is derived from below.
            SetADTiming(ref adtime, ref m);

            if (m.Capabilities != null && m.Capabilities.SupportsOfflineMeasurements && IsFastMeasurement(m.Capabilities))
            {
                // Option bit 0 is set only when the device supports offline measurements and the
                // interval is too short for online sampling.
                m.options |= 1;
            }

            if (m.Capabilities is CalnoRen3Capabilities || m.Capabilities is CalnoRen4Capabilities)
            {
                //no autoranging
                m.SetInt8(C_PV4_AUTORANGING_MASK, (byte)0);

                m.SetInt8(C_PV4_CHANNEL, (byte)m.Capabilities.ChannelCurrent);

                if (IsFastMeasurement(m.Capabilities))
                {
                    ushort adinterval;
                    // Number of minimum AD steps in the AD time, truncated, e.g. 0.0125 s / 0.0001
                    // s = 125; anything under one step is raised to 1.
                    adinterval = (ushort)(adtime / m.Capabilities.MinADIntervalTime);
                    if (adinterval < 1)
                    {
                        adinterval = (ushort)1;
                    }
                    m.SetInt16(C_PV4_AD_INTERVAL, adinterval);
                }
            }

            if (m.Capabilities is CalnoRen3Capabilities)
            {
                // CalnoRen3 gets one response-time code; CalnoRen4 gets three, the first via
                // current conversion and the cell pre/post ones via potential conversion, all from
                // the same response time.
                m.SetInt8(C_PSI_RESPONSETIME_MASK, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }
            if (m.Capabilities is CalnoRen4Capabilities)
            {
                m.SetInt8(C_PV4_RESPONSETIME_MASK, m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(C_PV4_CELL_PREPOT_RT, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(C_PV4_CELL_POSTPOT_RT, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }
        }


        public override ActiveMeasurement ReceiveMeasurement(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            // Returns without running the measurement, unlike the async variant, which awaits the
            // measurement task before returning.
            var ret = new FastMeasurement(c, this, muxChannel, measType);
            return ret;
        }

        public override async Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var ret = new FastMeasurement(c, this, muxChannel, measType, taskBarrier);
            await ret.RunMeasurementTaskAsync();
            return ret;
        }

        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            // The MethodScript variants also pass measBuff to the measurement object.
            var ret = new FastAmperometryMeasMS(c, this, muxChannel, measType, measBuff);
            return ret;
        }

        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var ret = new FastAmperometryMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await ret.RunMeasurementTaskAsync();
            return ret;
        }

        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // One point per interval, e.g. 0.05 s gives 20 points per second; a non-positive run
            // time gives 0.
            return RunTime > 0.0f ? 1.0f / (IntervalTime) : 0.0f;
        }

        #region File
        public override void Serialize(TextWriter tw)
        {
            base.Serialize(tw);
            // Written after the base content: the technique tag, the equilibration potential, the
            // OCP value only when it is not NaN, and the interval.
            ValueTextHelper.WriteTagged(tw, movt_et);
            ValueTextHelper.WriteNamedFloat(tw, covt_v, EqPotentialFA);
            if (!float.IsNaN(VersusOCPEqPotential))
            {
                ValueTextHelper.WriteNamedFloat(tw, ocp_covt_v, VersusOCPEqPotential);
            }
            ValueTextHelper.WriteNamedFloat(tw, cosh_s, IntervalTimeF);
        }

        public override void Deserialize(string contents)
        {
            base.Deserialize(contents);
            // After the base parses the text, every line is scanned again for the three technique
            // keys; other keys are ignored, a repeated key keeps its last value, and a missing key
            // leaves the property unchanged.
            string id, val = String.Empty;
            id = String.Empty;
            StringReader sr = new StringReader(contents);
            while (sr.Peek() > -1)
            {
                string l = sr.ReadLine(); ValueTextHelper.SplitKeyValue(l, ref id, ref val);
                switch (id)
                {
                    case covt_v:
                        EqPotentialFA = ValueTextHelper.ParseFloat(val);
                        break;
                    case ocp_covt_v:
                        VersusOCPEqPotential = ValueTextHelper.ParseFloat(val);
                        break;
                    case cosh_s:
                        IntervalTimeF = ValueTextHelper.ParseFloat(val);
                        break;
                }
            }
        }
        #endregion
        #endregion
        #endregion

        public bool IsFastMeasurement(DeviceCapabilities capab)
        {
            // Strictly below the device's minimum online interval counts as fast; an equal
            // interval is measured online.
            return IntervalTimeF < capab.MinOnlineIntervalTime;
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            var script = new MethodScriptFA(this, capabilities, forEditor, connMS);
            return script;
        }

        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // Estimate is pretreatment plus sampling time, e.g. 21 points at 0.05 s adds 1.05 s.
            return PretreatmentDuration + nPoints * IntervalTimeF;
        }

        protected override IEnumerable<MethodError> ValidateMaxSamplingRate(MethodScriptDeviceCapabilities msCapab, bool isVersusOCPStep)
        {
            var errors = new List<MethodError>();
            // Highest offline rate the device allows, e.g. a 0.001 s minimum gives 1000 Hz.
            float offlineMaxFreq = 1f / msCapab.MinOfflineFAIntervalTime;
            float samplingRate = 1f / IntervalTime;

            // The 0.001 Hz margin keeps float rounding of 1/IntervalTime at exactly the minimum
            // interval from raising an error.
            if (samplingRate > (offlineMaxFreq + 1E-3f))
            {
                errors.Add(new MethodError($"Maximum data rate is {(int)Math.Round(offlineMaxFreq, 0, MidpointRounding.AwayFromZero)} Hz" + MSMaxDataRateOrBandwidthErrorMessage, enumTechniqueParameter.None, true));
            }

            return errors;
        }
    }
}
