using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Method used for Cyclic Voltammety (CV)
    /// </summary>
    public class CyclicVoltammetry : PotentialMethod
    {
        /// <summary>
        /// The EmStat/CalnoRen protocol technique number
        /// </summary>
        public const int TechniqueNumber = 5;
        /// <summary>
        /// The name of the technique
        /// </summary>
        public const string Name = "Cyclic Voltammetry";
        /// <summary>
        /// The short name of the technique
        /// </summary>
        public const string ShortName = "CV";

        /// <summary>
        /// The MethodSCRIPT technique ID
        /// </summary>
        public const string MethodID = "cv";

        /// <summary>Header of the technique-specific lines in the method file.</summary>
        private static class TechniqueScript
        {
            public const string TechniqueNameString = "<Technique Name=\"CV\">";
        }

        private float scanrate = 1f;
        private int nscans = 1;
        private int navgscans = 1;
        private int neqscans = 1;
        private float vertex1E = -1f;
        private float vertex2E = 1f;

        /// <summary>
        /// Initializes a new instance of the <see cref="CyclicVoltammetry"/> class.
        /// </summary>
        public CyclicVoltammetry() : base(TechniqueNumber)
        {
            //setting dependent UI variable descriptions
            RegisterOcpParameter(() => this.Vtx1Potential);
            RegisterOcpCorrectedParameter(() => this.VersusOCPVtx1Potential);
            channelNameList[0] = StringTable.Get(-932550141);

            RegisterOcpParameter(() => this.Vtx2Potential);
            RegisterOcpCorrectedParameter(() => this.VersusOCPVtx2Potential);
            channelNameList[1] = StringTable.Get(-932550093);

            RegisterOcpParameter(() => this.BeginPotential);
            RegisterOcpCorrectedParameter(() => this.VersusOCPBeginPotential);
            channelNameList[2] = StringTable.Get(-932527641);

            Ranging = new AutoRanging();
            RangingPotential = new FixedPotentialRange();
        }

        #region Properties

        /// <inheritdoc/>
        public override bool SupportsHoldDuringMeasurement { get => true; }

        /// <inheritdoc />
        public override bool SupportsHWSync(DeviceCapabilities capabilities) => true;

        private int calcNPoints(double steppot, DeviceCapabilities capab)
        {
            double npoints;
            // The versus-OCP value is used only when measuring versus OCP, that parameter is
            // selected for OCP, and the value is set. NaN marks it as unset.
            float begpot = (IsVersusOCP && OCPUseIndexedPar(2) && !float.IsNaN(VersusOCPBeginPotential)) ? VersusOCPBeginPotential : BeginPotential;
            float v1 = (IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPVtx1Potential)) ? VersusOCPVtx1Potential : Vtx1Potential;
            float v2 = (IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPVtx2Potential)) ? VersusOCPVtx2Potential : Vtx2Potential;

            bool isMethodScriptCapDevice = capab is MethodScriptDeviceCapabilities || capab is CalnoRen4Capabilities;
            if (isMethodScriptCapDevice)
            {
                float step_pot = StepPotential;

                if (capab is MethodScriptDeviceCapabilities)
                {
                    // Potentials are rounded to MethodSCRIPT precision before conversion, so the
                    // count uses the values a MethodSCRIPT device receives.
                    begpot = (float)MethodScript.ConvertToMethodSCRIPTPrecision(begpot);
                    v1 = (float)MethodScript.ConvertToMethodSCRIPTPrecision(v1);
                    v2 = (float)MethodScript.ConvertToMethodSCRIPTPrecision(v2);
                    step_pot = (float)MethodScript.ConvertToMethodSCRIPTPrecision(StepPotential);
                }

                // Only the magnitude goes through ToRawBiPolar and the sign is put back
                // afterwards, so negative potentials convert symmetrically about zero.
                int ibeg = Math.Sign(begpot) * capab.DACPotential.ToRawBiPolar(Math.Abs(begpot));
                int iv1 = Math.Sign(v1) * capab.DACPotential.ToRawBiPolar(Math.Abs(v1));
                int iv2 = Math.Sign(v2) * capab.DACPotential.ToRawBiPolar(Math.Abs(v2));
                int istep = capab.DACPotential.ToRawBiPolar(Math.Abs(step_pot));

                // Segment 1 - v1 - ibeg
                int det = iv1 - ibeg;
                // Rounds half away from zero before integer division truncates, so each segment is
                // the nearest whole number of raw steps. With ibeg 0, iv1 -1000, istep 10: (-1000
                // + 5 * -1) / 10 = -100, giving 100 points. The step must convert to a nonzero raw
                // value, or the division throws DivideByZeroException.
                int point1 = Math.Abs((det + (istep / 2 * Math.Sign(det))) / istep);

                // Segment 2 - v2 - ibeg
                det = iv2 - ibeg;
                int point2 = Math.Abs((det + (istep / 2 * Math.Sign(det))) / istep);
                // Each segment is counted twice, out and back. With begin 0, vertices -1000 and
                // 1000 raw, and step 10, this gives 2 * (100 + 100) = 400.
                return 2 * (point1 + point2);
            }
            else
            {
                // Segment 1 - v1 - ibeg
                double Seg1 = Math.Round(Math.Abs(begpot - v1) / steppot, 0);

                // Segment 2 - v2 - v1
                double Seg2 = Math.Round(Math.Abs(v2 - v1) / steppot, 0);

                // Segment 3 - v_end - v2
                double Seg3 = Math.Round(Math.Abs(v2 - begpot) / steppot, 0);
                // For begin 0, vertices -1 and 1, and step 0.01, this gives 100 + 200 + 100 = 400
                // points.
                npoints = Seg1 + Seg2 + Seg3;
            }
            // An infinite quotient from a zero step, or NaN from 0/0 when the potentials are
            // equal, fails both comparisons and yields 0 rather than throwing in Convert.ToInt32.
            return (npoints >= int.MinValue && npoints <= int.MaxValue) ? Convert.ToInt32(npoints) : 0;
        }

        /// <inheritdoc/>
        public override int nPoints => calcNPoints(StepPotential, null);

        /// <inheritdoc/>
        public override int GetRealNPoints(DeviceCapabilities capabilities)
        {
            int nPoints = calcNPoints(GetRealStepPotential(capabilities), capabilities);
            // MethodSCRIPT devices report one point more. For 400 computed points, 401 are
            // returned.
            return capabilities is MethodScriptDeviceCapabilities ? nPoints + 1 : nPoints;
        }

        /// <summary>
        /// Gets or sets the scan rate
        /// </summary>
        [ScriptOverridable("Scanrate", " Scanrate")]
        public float Scanrate
        {
            get { return scanrate; }
            set { SetField(ref scanrate, value, () => Scanrate); }
        }

        /// <summary>
        /// Gets or sets the number of scans
        /// </summary>
        [ScriptOverridable("nScans", "Number of scans")]
        public override int nScans
        {
            get { return nscans; }
            set { SetField(ref nscans, value, () => nscans); }
        }

        /// <summary>
        /// Gets or sets the number of scans that are averaged
        /// </summary>
        [ScriptOverridable("nAvgScans", "Number of scans averaged")]
        public override int nAvgScans
        {
            get { return navgscans; }
            set { SetField(ref navgscans, value, () => navgscans); }
        }

        /// <summary>
        /// Gets or sets the number of equilibration scans
        /// </summary>
        [ScriptOverridable("nEqScans", "Number of equilibration scans")]
        public int nEqScans
        {
            get { return neqscans; }
            set { SetField(ref neqscans, value, () => nEqScans); }
        }


        /// <summary>
        /// When the begin potential coincides with vertex 1, the direction is taken from vertex 2
        /// instead. A begin potential above the vertex gives Backward.
        /// </summary>
        public override CurveDirection XDirection => Math.Abs(BeginPotential - Vtx1Potential) >= 1e-13f ? (BeginPotential > Vtx1Potential ? CurveDirection.Descending : CurveDirection.Ascending) : (BeginPotential > Vtx2Potential ? CurveDirection.Descending : CurveDirection.Ascending);

        /// <summary>
        /// Gets or sets the potential for the first vertex
        /// </summary>
        [Description("E Vertex1")]
        [ScriptOverridable("Vtx1Potential", "Vertex1", "V")]
        public float Vtx1Potential
        {
            get
            {
                return vertex1E;
            }
            set
            {
                SetField(ref vertex1E, value, () => Vtx1Potential);
            }
        }

        /// <summary>
        /// Gets or sets the offset potential for the first vertex, measured against the OCP
        /// </summary>
        [Description("E Vertex1")]
        public float VersusOCPVtx1Potential { get; internal set; } = float.NaN;

        /// <summary>
        /// Gets or sets the potential for the second vertex
        /// </summary>
        [Description("E Vertex2")]
        [ScriptOverridable("Vtx2Potential", "Vertex2", "V")]
        public float Vtx2Potential
        {
            get
            {
                return vertex2E;
            }
            set
            {
                SetField(ref vertex2E, value, () => Vtx2Potential);
            }
        }

        /// <summary>
        /// Gets or sets the offset potential for the second vertex, measured against the OCP
        /// </summary>
        [Description("E Vertex2")]
        public float VersusOCPVtx2Potential { get; internal set; } = float.NaN;

        private bool sweepDecreasing()
        {
            // True when the begin potential is within one step of vertex 1.
            return Math.Abs(BeginPotential - Vtx1Potential) < StepPotential;
        }

        /// <summary>
        /// Gets the lowest potential from the potential vertices
        /// </summary>
        public override float XLeft => Math.Min(Vtx1Potential, Vtx2Potential);

        /// <summary>
        /// Gets the highest potential from the potential vertices
        /// </summary>
        public override float XRight => Math.Max(Vtx1Potential, Vtx2Potential);

        #endregion

        #region Protected methods

        /// <summary>
        /// Obtains current technique value error messages and warnings if they were generated.
        /// </summary>
        /// <param name="capab">Device capabilities for which to check the values.</param>
        /// <param name="isVersusOCP">Indicates whether to validate for versus OCP measurement.</param>
        /// <returns>List of errors.</returns>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errors = new List<MethodError>();

            // Validation also sets BlankType as a side effect.
            BlankType = enumBlankType.SeperateMeasurement;

            LinearSweep.ValidateScanLimits(errors, capab, this, StepPotential, Scanrate, this.Ranging);

            float begpot = (IsVersusOCP && OCPUseIndexedPar(2) && !float.IsNaN(VersusOCPBeginPotential)) ? VersusOCPBeginPotential : BeginPotential;
            float v1 = (IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPVtx1Potential)) ? VersusOCPVtx1Potential : Vtx1Potential;
            float v2 = (IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPVtx2Potential)) ? VersusOCPVtx2Potential : Vtx2Potential;

            // begin pot outside vertex window
            if ((begpot < v1 && begpot < v2) || (begpot > v1 && begpot > v2))
                errors.Add(new MethodError(Resources.S.MethErr_VT_OUTSIDERANGE, enumTechniqueParameter.BeginPotential, true));

            if (nScans < 1)
                errors.Add(new MethodError(Resources.S.MethErr_VT_SWNMAX1, enumTechniqueParameter.nScans, true));
            if (nAvgScans < 1)
                errors.Add(new MethodError(Resources.S.MethErr_VT_SWAVGAT, enumTechniqueParameter.nAvgScans, true));

            // Errors from this class come first in the list, followed by the base errors.
            errors.AddRange(base.Validate(capab, isVersusOCP));
            return errors;
        }

        override internal void ResolvePGStatMode(EmStatPicoCapabilities cap, ref MethodScript.PGStatModes mode, bool techniqueSpecific)
        {

            SignalTrainCapabilities stc = cap.GetModeSignalTrainCapabilities(mode);

            // Step / scan rate is the time per point, for example 0.01 V / 1 V/s = 10 ms. If that
            // is shorter than the mode allows, HighSpeed is forced before the base resolution
            // runs.
            if (((StepPotential / Scanrate) < stc.MinOnlineIntervalTime) && mode != MethodScript.PGStatModes.HighSpeed)
            {
                mode = MethodScript.PGStatModes.HighSpeed;
            }

            base.ResolvePGStatMode(cap, ref mode, techniqueSpecific);

        }

        /// <inheritdoc />
        protected override List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            // The begin potential, vertex 1 and vertex 2 are appended after the base parameters,
            // in that order.
            List<Expression<Func<float>>> potentialRangeExpressions = GetBasePotentialRangeParameters(isVersusOCPStep);

            if (this.OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPBeginPotential))
                potentialRangeExpressions.Add(() => VersusOCPBeginPotential);
            else
                potentialRangeExpressions.Add(() => BeginPotential);

            if (this.OCPUsePar(() => Vtx1Potential) && !float.IsNaN(VersusOCPVtx1Potential))
                potentialRangeExpressions.Add(() => VersusOCPVtx1Potential);
            else
                potentialRangeExpressions.Add(() => Vtx1Potential);

            if (this.OCPUsePar(() => Vtx2Potential) && !float.IsNaN(VersusOCPVtx2Potential))
                potentialRangeExpressions.Add(() => VersusOCPVtx2Potential);
            else
                potentialRangeExpressions.Add(() => Vtx2Potential);

            return potentialRangeExpressions;
        }


        /// <inheritdoc/>
        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // min always comes from vertex 1 and max always from vertex 2, whichever of the two is
            // lower.
            min = (OCPUsePar(() => Vtx1Potential) && !float.IsNaN(VersusOCPVtx1Potential)) ? VersusOCPVtx1Potential : Vtx1Potential;
            max = (OCPUsePar(() => Vtx2Potential) && !float.IsNaN(VersusOCPVtx2Potential)) ? VersusOCPVtx2Potential : Vtx2Potential;
        }

        /// <summary>
        /// Validates the technique values and returns whether there are any error messages.
        /// </summary>
        protected List<MethodError> ValidateBase(DeviceCapabilities capab, bool isVersusOCP)
        {
            // Only the base checks run here; the CV checks in Validate are left out.
            List<MethodError> errors = base.Validate(capab, isVersusOCP);
            return errors;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return Resources.S.CVTechniqueToStringFormat;
        }

        public override string ToShortString()
        {
            return Resources.S.CVTechniqueName;
        }

        /// <summary>
        /// Gets the MethodSCRIPT technique ID.
        /// See <see cref="TechniqueScript"/> for details.
        /// </summary>
        public override string GetMethodID() => MethodID;

        #endregion

        #region Conversion methods

        /// <summary>
        /// Convert method to bytes for version 0.
        /// </summary>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);

            // interval 100 - measurement time / 4
            float t_interv, t_step;
            t_step = StepPotential / Scanrate;
            t_interv = t_step / 4.0F;
            float begpot;
            int buffer;

            if (ExtraValueMsk != 0)
                t_interv = t_step / 4.0F;

            AdjustMeasurementTime(ref t_interv, m);
            // t_eq is taken after AdjustMeasurementTime, which may change t_interv. With a 0.01 V
            // step at 0.1 V/s: t_step 0.1 s, t_interv 0.025 s, t_eq 0.07492 s.
            double t_eq = t_step - t_interv - 0.00008;

            if (ExtraValueMsk != 0)
                t_eq = t_step - 4 * t_interv;

            if (t_eq > 0.01)
            {
                m.SetBool(64, 2048);
            }
            m.SetTime(2, Convert.ToSingle(t_eq));

            // The cast keeps only the low 8 bits, so the encoded scan count is nScans modulo 256.
            m[6] = (byte)this.nScans;

            m.SetTime(4, (float)0.001);

            begpot = (float)(IsVersusOCP && OCPUseIndexedPar(2) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential); //BeginPotential relative cell output.

            float vtx2_eff; //Vtx2 depending on useclassicmode
            float vtx1_eff;

            // The vertices are kept as given when the begin potential equals vertex 2, or equals
            // vertex 1 while vertex 1 is the higher vertex. In every other case vertex 1 and
            // vertex 2 trade roles.
            if (BeginPotential == Vtx2Potential || (Vtx1Potential == BeginPotential && Vtx1Potential > Vtx2Potential))
            {
                vtx2_eff = (float)(IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPVtx2Potential) ? VersusOCPVtx2Potential : Vtx2Potential);
                vtx1_eff = (float)(IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPVtx1Potential) ? VersusOCPVtx1Potential : Vtx1Potential);
            }
            else
            {
                vtx2_eff = (float)(IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPVtx1Potential) ? VersusOCPVtx1Potential : Vtx1Potential);
                vtx1_eff = (float)(IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPVtx2Potential) ? VersusOCPVtx2Potential : Vtx2Potential);
            }


            //Fix for the V2 = BP instead of Vtx1 bug
            //Check if result is smaller then allowed potential before causing a fault
            //Fix for issue in use classic mode which caused the method to not go back to BP
            float end_eff;
            // When vtx2_eff lies within 0.5 mV of the begin potential, vtx1_eff takes its place,
            // so the sign below is not taken from two equal potentials.
            if (Math.Abs(vtx2_eff - begpot) < 0.0005)
                end_eff = vtx1_eff;
            else end_eff = begpot;

            float direction = Math.Sign(end_eff - vtx2_eff);

            //Subtracting StepPotential is needed to get the exact number of points.
            //Added very tiny safe-margin to compensate for underflow (before subtracting startpot)
            float safe_margin = 0.2F / 1000;

            // The signed step always ends up shifted 0.2 mV toward positive. A 10 mV step is
            // encoded as +10.2 mV when sweeping up and -9.8 mV when sweeping down.
            if (vtx2_eff > end_eff)
            {
                safe_margin = -safe_margin;
            }

            m.SetAnalogDiff(20, (float)(StepPotential + safe_margin) * direction);

            double num_actual = GetRealStepPotential(m.Capabilities);

            // Convert.ToUInt16 rounds to the nearest integer, with ties going to even, and throws
            // OverflowException above 65535. A step that does not encode as positive gives 0 for
            // all three counts.
            buffer = (num_actual > 0) ? Convert.ToUInt16((Math.Abs(vtx2_eff - vtx1_eff) / num_actual)) * 2 : 0;
            ushort i1 = (num_actual > 0) ? Convert.ToUInt16(Math.Abs((begpot - vtx2_eff) / num_actual)) : Convert.ToUInt16(0);
            // i2 is the cumulative index at the second turn, that is, i1 plus the steps between
            // the vertices.
            ushort i2 = (num_actual > 0) ? Convert.ToUInt16(i1 + Math.Abs((vtx2_eff - vtx1_eff) / num_actual)) : Convert.ToUInt16(0);

            // Special FW fix, 2 potential steps are added for edge case
            if (nScans > 1 && BeginPotential > Vtx2Potential && Math.Abs(BeginPotential - Vtx1Potential) < 0.0001f)
            {
                i1--;
                i2--;
            }

            m.SetInt16(34, (ushort)buffer);
            m.SetInt16(22, i1);
            m.SetInt16(24, i2);

            // The begin potential is encoded one step past the begin value, in the sweep
            // direction.
            begpot += StepPotential * direction;

            m.SetAnalog(16, (float)begpot);
        }

        /// <summary>
        /// Method used by the communication framework to retrieve a new <see cref="ActiveMeasurement"/>.
        /// </summary>
        /// <param name="c">The <see cref="ClientConnection"/> to start it.</param>
        /// <param name="muxChannel">The mux channel to start it.</param>
        /// <param name="measType"></param>
        /// <param name="measBuff">The buffer that will be used for collecting data.</param>
        /// <returns>The <see cref="ActiveMeasurement"/> that will carry out the technique's measurement.</returns>
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            ActiveMeasurement cVMeas = new CVMeasMS(c, this, muxChannel, measType, measBuff);
            return cVMeas;
        }
        /// <summary>
        /// Method used by the communication framework to retrieve a new <see cref="ActiveMeasurement"/>.
        /// </summary>
        /// <param name="c">The <see cref="ClientConnection"/> to start it.</param>
        /// <param name="muxChannel">The mux channel to start it.</param>
        /// <param name="measType"></param>
        /// <param name="measBuff">The buffer that will be used for collecting data.</param>
        /// <returns>The <see cref="ActiveMeasurement"/> that will carry out the technique's measurement.</returns>
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var cVMeas = new CVMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await cVMeas.RunMeasurementTaskAsync();

            return cVMeas;
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // The response time is a fifth of the time per point. For a 0.01 V step at 0.1 V/s:
            // 0.1 s / 5 = 0.02 s.
            return (GetRealStepPotential(capabilities) / Scanrate) / 5;
        }

        /// <summary>
        /// Convert method to bytes for version 1.
        /// </summary>
        protected override void ToHex1(EncodedMethodV1 m)
        {
            // The technique-specific fields are encoded before the shared base fields.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);

            float vtx1, vtx2;
            float t_interv;
            float direction;
            float stepsize = GetRealStepPotential(m.Capabilities);
            float t_step = stepsize / Scanrate;

            //////////Validation/Conversion code///////////////
            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog(EncodedMethodV1.POS_BIPOTPOTENTIAL_OFFSET, BiPotPotential);
            }

            float begpot = (float)(IsVersusOCP && OCPUseIndexedPar(2) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential); //BeginPotential relative cell output.

            vtx1 = (float)(IsVersusOCP && (OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPVtx1Potential)) ? VersusOCPVtx1Potential : Vtx1Potential);
            vtx2 = (float)(IsVersusOCP && (OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPVtx2Potential)) ? VersusOCPVtx2Potential : Vtx2Potential);


            m.SetAnalog(EncodedMethodV1.POS_BEGIN_POT, begpot);

            //Account for rounding errors when the first sweep increases potential
            direction = sweepDecreasing() ? Math.Sign(vtx2 - vtx1) : Math.Sign(vtx1 - vtx2);

            m.SetAnalogDiff(EncodedMethodV1.POS_DELTA_POT, StepPotential * direction);
            // Estart and Estop are always the lower and the higher vertex. The sweep direction is
            // carried only by the sign of the step.
            m.SetAnalog(EncodedMethodV1.POS_Estart, Math.Min(vtx1, vtx2));
            m.SetAnalog(EncodedMethodV1.POS_Estop, Math.Max(vtx1, vtx2));

            m.SetTimeCon(EncodedMethodV1.POS_STEP_TIME, t_step);

            // The per-point time is split between the current and each extra value. For 0.1 s
            // steps with two extra-value flags set: 0.1 / 4 / 3 ≈ 0.0083 s.
            t_interv = t_step / 4.0F / (1 + ClientConnection.CountFlags(typeof(ExtraValueMask), ExtraValueMsk));

            m.SetInt8(EncodedMethodV1.POS_NCCyclesIn, (byte)(nScans));

            SetADTiming(ref t_interv, ref m);

            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen3 || m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                if (IsFastMeasurement(m.Capabilities) || this is FastCyclicVoltammetry)
                {
                    // The interval is a whole multiple of the minimum AD interval, truncated and
                    // never below 1.
                    ushort fastInterval = (ushort)(t_interv / m.Capabilities.MinADIntervalTime);
                    if (fastInterval < 1)
                    {
                        fastInterval = 1;
                    }

                    m.SetInt16(EncodedMethodV1.POS_FAST_IV, fastInterval);
                    m.SetInt8(EncodedMethodV1.POS_SHORT_NCCyclesPreConditioning, (byte)nEqScans);
                    m.SetInt8(EncodedMethodV1.POS_SHORT_DACAVERAGED, (byte)(nAvgScans));
                }
                m.SetInt8(EncodedMethodV1.POS_ADCHANNEL, (byte)m.Capabilities.ChannelCurrent);
            }

            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
            {
                m.SetInt8(EncodedMethodV1.POS_PS3_FILTER, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }
            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                m.SetInt8(EncodedMethodV1.POS_PG_ADJUST, m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(EncodedMethodV1.POS_ADC_SINC_FILTER_LEVEL, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(EncodedMethodV1.POS_PS4_FLAGS, Method.ExtraValueMskContainsAnyOrMorePStat(ExtraValueMsk) ? (byte)5 : m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
            }
        }
        #endregion

        /// <summary>
        /// Gets the minimum estimated measurement duration for this CV.
        /// </summary>
        /// <param name="capab">The device capabilities.</param>
        /// <returns>The minimum estimated measurement duration.</returns>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            float t_ocp = IsVersusOCP ? OCPMaxOCPTime : 0.0f;

            int nPoints = GetRealNPoints(capab);
            float intervalTime = GetIntervalTime(capab);

            // On MethodSCRIPT devices the shared point between consecutive scans is counted once.
            // With 401 real points and 3 scans: (401 - 1) * 3 + 1 = 1201, against 400 * 3 = 1200
            // on other devices.
            int npoints = capab is MethodScriptDeviceCapabilities ? (nPoints - 1) * nScans + 1 : nPoints * nScans;
            // For example, 1201 points at an interval of 0.1 s give 120.1 s, plus pretreatment
            // and, when versus OCP, the maximum OCP time.
            float duration = PretreatmentDuration + t_ocp + npoints * intervalTime;

            return duration;
        }

        /// <summary>
        /// Gets the estimated measurement duration in its components: ocp time; voltammetry time; npoints.
        /// </summary>
        /// <returns>OCP duration; voltammetry duration; npoints.</returns>
        protected (double, double, int) CalculateEstimatedDurationComponents()
        {
            int npoints;
            double t_ocp = 0;
            double vtx1 = Vtx1Potential;
            double vtx2 = Vtx2Potential;
            if (IsVersusOCP)
            {
                vtx1 = OCPUseIndexedPar(0) ? (float.IsNaN(VersusOCPVtx1Potential) ? Vtx1Potential : VersusOCPVtx1Potential) : Vtx1Potential;
                vtx2 = OCPUseIndexedPar(1) ? (float.IsNaN(VersusOCPVtx2Potential) ? Vtx2Potential : VersusOCPVtx2Potential) : Vtx2Potential;
                t_ocp = OCPMaxOCPTime;
            }
            // Covers one out-and-back sweep between the vertices; the begin potential is not used.
            // For vertices -1 V and 1 V at 0.1 V/s: 2 / 0.1 * 2 = 40 s.
            double v_time = Math.Abs(vtx2 - vtx1) / Scanrate * 2;
            // This value counts scans, nScans × nAvgScans, plus one for a subtractive stripping
            // blank.
            npoints = nScans * nAvgScans;
            if (BlankType == enumBlankType.SubstractiveStripping)
            {
                npoints++;
            }
            return (t_ocp, v_time, npoints);
        }

        /// <summary>
        /// A method used by the communication framework to retrieve a new <see cref="ActiveMeasurement"/>.
        /// </summary>
        /// <param name="c">The <see cref="ClientConnection"/> to start it.</param>
        /// <param name="muxChannel">The mux channel to start it.</param>
        /// <param name="measType"></param>
        /// <param name="measBuff">The buffer that will be used for collecting data.</param>
        /// <returns>The <see cref="ActiveMeasurement"/> that will carry out the technique's measurement.</returns>
        public override ActiveMeasurement ReceiveMeasurement(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            ActiveMeasurement cvMeas = new GenericCommMeasurement(c, this, muxChannel, measType, measBuff);
            return cvMeas;
        }
        /// <summary>
        /// A method used by the communication framework to retrieve a new <see cref="ActiveMeasurement"/>.
        /// </summary>
        /// <param name="c">The <see cref="ClientConnection"/> to start it.</param>
        /// <param name="muxChannel">The mux channel to start it.</param>
        /// <param name="measType"></param>
        /// <param name="measBuff">The buffer that will be used for collecting data.</param>
        /// <returns>The <see cref="ActiveMeasurement"/> that will carry out the technique's measurement.</returns>
        public override async Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var cvMeas = new GenericCommMeasurement(c, this, muxChannel, measType, measBuff, taskBarrier);
            await cvMeas.RunMeasurementTaskAsync();

            return cvMeas;
        }

        /// <inheritdoc />
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            if (capabilities == null)
            {
                // Returns 0 when the scan rate or the step is not positive. For example, 0.1 V/s
                // over 0.01 V gives 10 points per second.
                return Scanrate > 0 && StepPotential > 0 ? Scanrate / StepPotential : 0;
            }

            float stepPotential = GetRealStepPotential(capabilities);
            return Scanrate > 0 && stepPotential > 0 ? Scanrate / stepPotential : 0;
        }

        /// <inheritdoc />
        public override void Serialize(TextWriter tw)
        {
            // The keys written here are the names read back in Deserialize. Renaming a property
            // changes its key and stops older text from loading.
            base.Serialize(tw);
            ValueTextHelper.WriteTagged(tw, TechniqueScript.TechniqueNameString);
            ValueTextHelper.WriteNamedInt(tw, nameof(nScans), nScans);
            ValueTextHelper.WriteNamedInt(tw, nameof(nAvgScans), nAvgScans);
            ValueTextHelper.WriteNamedInt(tw, nameof(nEqScans), nEqScans);
            ValueTextHelper.WriteNamedFloat(tw, nameof(Scanrate), Scanrate);
            ValueTextHelper.WriteNamedFloat(tw, nameof(Vtx1Potential), Vtx1Potential);
            ValueTextHelper.WriteNamedFloat(tw, nameof(VersusOCPVtx1Potential), VersusOCPVtx1Potential);
            ValueTextHelper.WriteNamedFloat(tw, nameof(Vtx2Potential), Vtx2Potential);
            ValueTextHelper.WriteNamedFloat(tw, nameof(VersusOCPVtx2Potential), VersusOCPVtx2Potential);
        }

        /// <inheritdoc />
        public override void Deserialize(string contents)
        {
            base.Deserialize(contents);
            string line = string.Empty, key = string.Empty;
            string allvalues = string.Empty;
            StringReader sr = new StringReader(contents);
            // Lines are read in order and a later key overwrites an earlier one. Keys that are not
            // recognised are ignored.
            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref key, ref allvalues);

                switch (key)
                {
                    case nameof(nScans):
                        nScans = ValueTextHelper.ParseInt(allvalues);
                        break;
                    case nameof(nAvgScans):
                        nAvgScans = ValueTextHelper.ParseInt(allvalues);
                        break;
                    case nameof(Scanrate):
                        Scanrate = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    case nameof(Vtx1Potential):
                        Vtx1Potential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    case nameof(VersusOCPVtx1Potential):
                        VersusOCPVtx1Potential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    case nameof(Vtx2Potential):
                        Vtx2Potential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    case nameof(VersusOCPVtx2Potential):
                        VersusOCPVtx2Potential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    case nameof(nEqScans):
                        nEqScans = ValueTextHelper.ParseInt(allvalues);
                        break;
                    // BeginPotential is read here even though Serialize in this class does not
                    // write it.
                    case nameof(BeginPotential):
                        BeginPotential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    // "cVTPotential1" and "cVTPotential2" are also accepted and set the same
                    // vertices as Vtx1Potential and Vtx2Potential.
                    case "cVTPotential1":
                        Vtx1Potential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                    case "cVTPotential2":
                        Vtx2Potential = ValueTextHelper.ParseFloat(allvalues);
                        break;
                }
            }
        }

        /// <inheritdoc />
        public override float GetIntervalTime(DeviceCapabilities capab)
        {
            float num = GetRealStepPotential(capab);
            // MethodSCRIPT devices divide by the scan rate rounded to MethodSCRIPT precision,
            // matching how calcNPoints rounds the potentials.
            float value = num / ((capab is MethodScriptDeviceCapabilities) ? ((float)MethodScript.ConvertToMethodSCRIPTPrecision(Scanrate)) : Scanrate);

            return value;
        }

        /// <inheritdoc/>
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            MethodScript methodScript = new MethodScriptCV(this, capabilities, forEditor, connMS);
            return methodScript;
        }

        /// <inheritdoc />
        protected override float DefaultBandwidth => Method.ConvertRiseTimeToBandwidth(StepPotential / (8 * Scanrate));
    }
}
