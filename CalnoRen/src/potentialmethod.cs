/*
 * Defines the shared behaviour of potential-scan techniques. It holds begin, end and step
 * potentials, plus begin and end values versus OCP that start as NaN and stand in for the plain
 * ones only when versus-OCP mode is on, the indexed OCP flag is set and the value is not NaN.
 * Validate, nPoints, GetRealNPoints and ToHex0 each make that same choice, and
 * GetPotentialRangeParameters and GetTechniqueOffsetBounds make it from the OCPUsePar flag alone.
 * Point counting depends on GetRealStepPotential, which quantises the step for the device.
 * Serialization writes tagged key/value lines, reads them back by key, and then hands over to the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen
{
    /// <summary>
    /// Abstract class for potential based techniques.
    /// </summary>
    public abstract class PotentialMethod : ScanMethod, INPointsMethod, IFastMeasurement, IMixedModeStageMethod
    {
        #region constructor
        /// <summary>
        /// Passes t straight to the base class and makes potential against current the default plot
        /// axes.
        /// </summary>
        public PotentialMethod(int t) : base(t)
        {
            DefaultXAxis = DataArrayType.Potential;
            DefaultYAxis = DataArrayType.Current;
        }
        #endregion
        #region properties

        /// <summary>
        /// Backing field for VsPrevEI; it is written and read under the key "VsPreviousEIScan".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] bool vsPrevEI;
        #region graph properties
        public override float XLeft => BeginPotential;
        public override float XRight => EndPotential;
        /// <summary>
        /// The Y limits flip together with XDirection. Example: begin 0.5 and end -0.5 give
        /// Descending, so YBottom is 2 and YTop is -2.
        /// </summary>
        public override float YBottom => XDirection == CurveDirection.Descending ? 2 : -2;
        public override float YTop => XDirection == CurveDirection.Descending ? -2 : 2;
        /// <summary>
        /// Equal begin and end potentials count as Ascending, because only begin &gt; end gives
        /// Descending.
        /// </summary>
        public override CurveDirection XDirection => BeginPotential > EndPotential ? CurveDirection.Descending : CurveDirection.Ascending;
        public override CurveDirection YDirection => XDirection;
        #endregion graph properties

        #region measurement properties
        /// <summary>
        /// Gets or sets the starting potential in V.
        /// </summary>
        [Description("E Begin")]
        [ScriptOverridable("BeginPotential", "V")]
        public override float BeginPotential
        {
            get => beginPotential;
            // Goes through SetField with a property expression, whereas the versus-OCP setters
            // below write their fields directly.
            set => SetField(ref beginPotential, value, () => BeginPotential);
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] float beginPotential = -0.5f;

        /// <summary>
        /// NaN means no versus-OCP begin value is set; every selector then falls back to
        /// BeginPotential.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] float versusOCPBeginPotential = float.NaN;
        /// <summary>
        /// Gets the starting potential in V versus OCP.
        /// </summary>
        [Description("E Begin")]
        public float VersusOCPBeginPotential { get => versusOCPBeginPotential; internal set => versusOCPBeginPotential = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] float endPotential = 0.5f;
        /// <summary>
        /// Gets or sets the ending potential in V.
        /// </summary>
        [Description("E End")]
        [ScriptOverridable("EndPotential", "V")]
        public virtual float EndPotential
        {
            get => endPotential;
            set => SetField(ref endPotential, value, () => EndPotential);
        }

        /// <summary>
        /// NaN means no versus-OCP end value is set; every selector then falls back to
        /// EndPotential.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] float versusOCPEndPotential = float.NaN;
        /// <summary>
        /// Gets or sets the ending potential in V versus OCP.
        /// </summary>
        [Description("E End")]
        public float VersusOCPEndPotential { get => versusOCPEndPotential; internal set => versusOCPEndPotential = value; }

        /// <summary>
        /// Default of 10 mV; GetRealStepPotential quantises it per device before it is used to
        /// count points.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] float stepPotential = 0.01f;
        /// <summary>
        /// Gets the staircase potential step size in V.
        /// </summary>
        [ScriptOverridable("StepPotential", "V")]
        public float StepPotential
        {
            get => stepPotential;
            set => SetField(ref stepPotential, value, () => StepPotential);
        }

        /// <summary>
        /// Collects every error instead of stopping at the first one, in this order: point count,
        /// begin and end range, bandwidth, step bounds, then the base class errors.
        /// </summary>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            var errors = new List<MethodError>();

            //check if all parameters are within the device minimum and maximum potential range. 
            float capabMinPot = capab.MinPotential;
            float capabMaxPot = capab.MaxPotential;
            string startParameterName, endParameterName;
            // Stay NaN for techniques other than cyclic voltammetry, so they never block the
            // noOCPIndexedParams test.
            float vtx1 = float.NaN;
            float vtx2 = float.NaN;
            float beginPot, endPot;
            if (this is CyclicVoltammetry cv)
            {
                startParameterName = "Vtx1"; endParameterName = "Vtx2";
                vtx1 = cv.VersusOCPVtx1Potential;
                vtx2 = cv.VersusOCPVtx2Potential;
                // Cyclic voltammetry is range-checked on its two vertex potentials rather than on
                // begin and end, using the same versus-OCP selection with flag indexes 0 and 1.
                beginPot = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(cv.VersusOCPVtx1Potential) ? cv.VersusOCPVtx1Potential : cv.Vtx1Potential;
                endPot = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(cv.VersusOCPVtx2Potential) ? cv.VersusOCPVtx2Potential : cv.Vtx2Potential;
            }
            else
            {
                startParameterName = "E-begin"; endParameterName = "E-end";
                beginPot = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
                endPot = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            }

            // True only for the four listed technique types when versus-OCP mode is on, all four
            // versus-OCP values are NaN and fewer than two of the first two OCP parameters are
            // flagged. For cyclic voltammetry it also needs flag 0 or 1 set, or flag 2 clear. Its
            // negation is passed as the third argument of the point-count error.
            bool noOCPIndexedParams = (this is CyclicVoltammetry || this is LinearSweep || this is SquareWave || this is Pulse) && 
                                      IsVersusOCP && float.IsNaN(VersusOCPBeginPotential) && 
                                      float.IsNaN(VersusOCPEndPotential) && float.IsNaN(vtx1) && 
                                      float.IsNaN(vtx2) && ocpParameterNames.Where((name, index) => index < 2 && OCPUseIndexedPar(index)).Count() < 2 && 
                                      (!(this is CyclicVoltammetry) || OCPUseIndexedPar(0) || OCPUseIndexedPar(1) || !OCPUseIndexedPar(2));

            // Fires when fewer than two points result. A step of 0 gives 1 point through the
            // zero-step path in GetRealNPoints. Begin equal to end gives 0 / step + 1 = 1.
            if (GetRealNPoints(capab) < 2)
            {
                errors.Add(new MethodError(string.Format("{0} and {1} should be different when StepPotential is 0 to interrupt measurement", startParameterName, endParameterName), enumTechniqueParameter.StepPotential, !noOCPIndexedParams));
            }

            // Each bound is checked on its own, so one value adds one error per bound it breaks.
            if (beginPot > capabMaxPot)
                errors.Add(new MethodError(string.Format("{0} is outside the maximum potential range of {1} V", startParameterName,capabMaxPot),
                    enumTechniqueParameter.BeginPotential, true));
            if (beginPot < capabMinPot)
                errors.Add(new MethodError(string.Format("{0} is outside the minimum potential range of {1} V", startParameterName,capabMinPot),
                    enumTechniqueParameter.BeginPotential, true));

            if (endPot > capabMaxPot)
                errors.Add(new MethodError(string.Format("{0} is outside the maximum potential range of {1} V", endParameterName,capabMaxPot),
                    enumTechniqueParameter.EndPotential, true));
            if (endPot < capabMinPot)
                errors.Add(new MethodError(string.Format("{0} is outside the minimum potential range of {1} V", endParameterName,capabMinPot),
                    enumTechniqueParameter.EndPotential, true));

            ValidateMinimumCurrentRangeBandwidth(capab, errors);

            // The 0.99 factor lets a step that equals the DAC resolution, but lands slightly below
            // it after float rounding, still pass.
            if (StepPotential < capab.DACPotential.StepSize * 0.99)
            {
                // Multiplies the DAC step size in volts by 1000 so the message shows millivolts.
                string message = string.Format("The potential step size cannot be smaller than {0} mV.", (capab.DACPotential.StepSize * 1000d));
                if (capab is EmStatPicoCapabilities)
                {
                    // For EmStatPico devices an extra line names the analog speed effect. In
                    // Combined mode the hint applies when the step exceeds the low-speed DAC
                    // resolution. In any mode other than HighSpeed or that Combined case, it says
                    // high speed is forced.
                    if (PGStatMode == MethodScript.PGStatModes.Combined && StepPotential > (new PotentialRangeCapabilities()).DACPotential.StepSize)
                        message += "\r\nLowest analog speed chosen for high speed range measurements";
                    else if (PGStatMode != MethodScript.PGStatModes.HighSpeed)
                        message += "\r\nAnalog speed is forced to Highspeed for high speed range measurements";
                }
                errors.Add(new MethodError(message, enumTechniqueParameter.StepPotential, true));
            }

            // The 250 mV upper limit does not depend on the device.
            if (StepPotential>0.25)
                errors.Add(new MethodError("The potential step size cannot be larger than 250 mV",enumTechniqueParameter.StepPotential,true));

            // Base class errors come after this class's own errors in the returned list.
            errors.AddRange(base.Validate(capab, isVersusOCP));
            return errors;
        }

        #endregion measurement properties
        #endregion properties

        #region methodscript
        /// <summary>
        /// Declares potential as channel 0, index 0, with the boolean flag false, and current as
        /// channel 1, index 1, with the flag true. The variable names come from the supplied
        /// parameters.
        /// </summary>
        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            List<(string varname, bool isdvar, int channel, int index)> varnames = new List<(string varname, bool isdvar, int channel, int index)>();

            varnames.Add((parameters.PotentialVariable, false, 0, 0));
            varnames.Add((parameters.CurrentVariable, true, 1, 1));

            return varnames;
        }

        /// <summary>
        /// Returned through MSMaxDataRateOrBandwidthErrorMessage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string msMaxDataRateOrBandwidthErrorMessage = "The maximum acquisition rate or bandwidth setting is too low for the selected number of conversions per point." +
                    " Try using a higher bandwidth setting, set the point interval parameter (automatic), or manually set the number of conversions (calculated based on the scan rate or potential step size).";

        /// <summary>
        /// Gets the error message if the maximum data rate or bandwidth is exceeded. 
        /// </summary>
        protected override string MSMaxDataRateOrBandwidthErrorMessage => msMaxDataRateOrBandwidthErrorMessage;
        #endregion methodscript

        /// <inheritdoc />
        internal override void ResolvePGStatMode(EmStatPicoCapabilities capabilities, ref MethodScript.PGStatModes mode, bool isVersusOCP)
        {
            // Fresh capability objects give the DAC step sizes for the two speed modes, to compare
            // against StepPotential.
            var highSpeed = new ExtendedSignalTrainCapabilities();
            var lowSpeed = new PotentialRangeCapabilities();
            // LowSpeed becomes HighSpeed only when the step is finer than the low-speed resolution
            // (with 1% slack) but coarser than the high-speed one. Steps at or below the
            // high-speed resolution keep LowSpeed. The mode, changed or not, then goes to the base
            // class.
            if (mode == MethodScript.PGStatModes.LowSpeed && StepPotential < lowSpeed.DACPotential.StepSize * 0.99 && StepPotential > highSpeed.DACPotential.StepSize)
                mode = MethodScript.PGStatModes.HighSpeed;

            base.ResolvePGStatMode(capabilities, ref mode, isVersusOCP);
        }

        /// <summary>
        /// Appends the begin value and then the end value after the base list. The choice uses
        /// OCPUsePar alone and does not check IsVersusOCP; isVersusOCPStep only reaches the base
        /// call.
        /// </summary>
        protected override List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            List<Expression<Func<float>>> parameters = base.GetPotentialRangeParameters(isVersusOCPStep);
            if (OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPBeginPotential))
                parameters.Add(() => VersusOCPBeginPotential);
            else
                parameters.Add(() => BeginPotential);
            if (OCPUsePar(() => EndPotential) && !float.IsNaN(VersusOCPEndPotential))
                parameters.Add(() => VersusOCPEndPotential);
            else
                parameters.Add(() => EndPotential);

            return parameters;
        }

        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // min takes the begin selection and max the end selection without sorting, so a
            // descending scan gives min greater than max.
            min = OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            max = OCPUsePar(() => EndPotential) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
        }

        /// <summary>
        /// Lets derived classes reach the base range list without the begin and end entries this
        /// class appends.
        /// </summary>
        protected List<Expression<Func<float>>> GetBasePotentialRangeParameters(bool isVersusOCPStep) => base.GetPotentialRangeParameters(isVersusOCPStep);

        #region other properties
        /// <summary>
        /// Theoretical count: |end - begin| / step, rounded and plus one. Example: -0.5 to 0.5 V
        /// with a 0.01 V step gives 100 + 1 = 101. A step of 0 or less gives 0. Unlike
        /// GetRealNPoints, it uses the unquantised StepPotential.
        /// </summary>
        public virtual int nPoints
        {
            get
            {
                if (StepPotential > 0)
                {
                    float begin = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
                    float end = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
                    return (int)(Math.Round(Math.Abs((end - begin) / (StepPotential))) + 1);
                }
                else
                    return 0;
            }
        }

        /// <inheritdoc />
        public int GetNPoints(DeviceCapabilities capabilities) => GetRealNPoints(capabilities);

        /// <inheritdoc />
        public virtual int GetRealNPoints(DeviceCapabilities capabilities)
        {
            int nPts;
            // The step is quantised for the device first, so the count follows what the device
            // really applies.
            float stepSize = GetRealStepPotential(capabilities);
            // A zero or infinite quantised step yields a single point rather than a division by
            // zero or a zero count.
            if (float.IsInfinity(stepSize) || stepSize == 0)
            {
                nPts = 1;
                return nPts;
            }

            // Techniques outside the four listed, cyclic voltammetry among them, always count from
            // the plain begin and end potentials, whatever the versus-OCP setting.
            if (!(this is LinearSweep || this is SquareWave || this is Pulse || this is ACVoltammetry))
                nPts = (int)Math.Round(Math.Abs(BeginPotential - EndPotential) / stepSize) + 1;
            else
            {
                float begin = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
                float end = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;

                // For these devices the count is worked out from DAC raw values, so it matches the
                // device's own quantisation of begin, end and step.
                if (capabilities is MethodScriptDeviceCapabilities || capabilities is CalnoRen4Capabilities)
                {
                    float step = StepPotential;
                    // There is no closing point for square wave on CalnoRen4. The next line also
                    // drops it for normal pulse on MethodSCRIPT devices. Every other case adds
                    // one.
                    int extraStep = capabilities is CalnoRen4Capabilities && this is SquareWave ? 0 : 1;
                    extraStep = this is NormalPulse && capabilities is MethodScriptDeviceCapabilities ? 0 : extraStep;
                    if (capabilities is MethodScriptDeviceCapabilities)
                    {
                        // Rounds all three values to MethodSCRIPT precision first, as the device
                        // would receive them.
                        begin = (float)MethodScript.ConvertToMethodSCRIPTPrecision(begin);
                        end = (float)MethodScript.ConvertToMethodSCRIPTPrecision(end);
                        step = (float)MethodScript.ConvertToMethodSCRIPTPrecision(StepPotential);
                    }
                    // Converts magnitudes and then restores the sign, so negative potentials map
                    // symmetrically to positive ones.
                    var begin_raw = Math.Sign(begin) * capabilities.DACPotential.ToRawBiPolar(Math.Abs(begin));
                    var end_raw = Math.Sign(end) * capabilities.DACPotential.ToRawBiPolar(Math.Abs(end));
                    var step_raw = capabilities.DACPotential.ToRawBiPolar(Math.Abs(step));
                    var d_raw = Math.Abs(begin_raw - end_raw);

                    // EmStatPico divides the volt span by the step converted back from raw.
                    // CalnoRen4 divides raw counts as floats. Both round midpoints away from zero.
                    // Other devices use integer division with half a step added. Example: d_raw
                    // 1000, step_raw 300 gives (1000 + 150) / 300 = 3, plus extraStep.
                    if (capabilities is EmStatPicoCapabilities)
                    {
                        var step_d = capabilities.DACPotential.FromRaw(step_raw, false);
                        nPts = (int) Math.Round(Math.Abs((begin - end) / step_d), MidpointRounding.AwayFromZero) + extraStep;
                    }
                    else if (capabilities is CalnoRen4Capabilities)
                        nPts = (int)Math.Round(d_raw / (float)step_raw, MidpointRounding.AwayFromZero) + extraStep;
                    else
                        nPts = extraStep + ((d_raw + (step_raw / 2)) / step_raw);
                }
                else
                {
                    // Other devices use the volt span and Math.Round's default to-even rounding on
                    // midpoints.
                    nPts = (int)Math.Round(Math.Abs(begin - end) / stepSize) + 1;
                }
            }
            return nPts;
        }
        /// <summary>
        /// Returns the step the device will actually apply. Other techniques use it to count points
        /// and to judge fast measurements.
        /// </summary>
        public virtual float GetRealStepPotential(DeviceCapabilities capabilities)
        {
            float stepSize;
            if (capabilities.DeviceType == Comm.enumDeviceType.CalnoRen)
            {
                // CalnoRen devices round the step to 1 mV, away from zero. Example: 0.0125 V
                // becomes 0.013 V.
                stepSize = (float)Math.Round((decimal)StepPotential, 3, MidpointRounding.AwayFromZero);
            }
            else
            {
                // For non-CalnoRen devices the step is turned into a raw DAC value and multiplied
                // back by the DAC step size, so the result is a whole multiple of the DAC
                // resolution. Math.Abs keeps it non-negative.
                var step = capabilities is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(StepPotential) : StepPotential;
                var val = Math.Abs(capabilities.DACPotential.ToRawBiPolar(step) * capabilities.DACPotential.StepSize);
                stepSize = val;
            }
            return stepSize;
        }
        #endregion

        #region communications
        /// <summary>
        /// The base class encodes first; then analog slot 16 gets the begin potential.
        /// </summary>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);

            bool isSweepTechnique = this is LinearSweep || this is SquareWave || this is Pulse || this is ACVoltammetry;
            // Cyclic voltammetry checks OCP flag 2 here, while the sweep techniques check flag 0.
            // Any other technique always encodes the plain BeginPotential.
            if (isSweepTechnique)
                m.SetAnalog(16, IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential);
            else if (this is CyclicVoltammetry)
                m.SetAnalog(16, IsVersusOCP && OCPUseIndexedPar(2) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential: BeginPotential);
            else
                m.SetAnalog(16, BeginPotential); 

            if (BlankType == enumBlankType.SubstractiveStripping)
                m.SetBool(64, 8);
        }

        #endregion communications

        #region serialization
        /// <summary>
        /// Writes the tag line, then one named value per field. The versus-OCP values go under the
        /// "Preconditioning" keys, and the base class data is appended last.
        /// </summary>
        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, "#POTENTIALMETHOD");
            ValueTextHelper.WriteNamedFloat(tw, "Begin_E", BeginPotential);
            ValueTextHelper.WriteNamedFloat(tw, "PreconditioningBegin_E", VersusOCPBeginPotential);
            ValueTextHelper.WriteNamedFloat(tw, "End_E", EndPotential);
            ValueTextHelper.WriteNamedFloat(tw, "PreconditioningEnd_E", VersusOCPEndPotential);
            ValueTextHelper.WriteNamedFloat(tw, "Step_E", StepPotential);
            ValueTextHelper.WriteNamedBool(tw, "VsPreviousEIScan", VsPrevEI);
            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        /// Parses line by line. Unknown keys are ignored and missing keys leave the current values
        /// as they are. The whole text then goes to the base class, which reads its own keys.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string key = string.Empty;
            string value = string.Empty;
            StringReader strread = new StringReader(contents);
            while (strread.Peek() > -1)
            {
                string line = strread.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref key, ref value);
                switch (key)
                {
                    case "Begin_E":
                        // Goes through the property setter, so SetField runs, as it would for a
                        // normal assignment.
                        BeginPotential = ValueTextHelper.ParseFloat(value);
                        break;
                    case "PreconditioningBegin_E":
                        // Writes through the internal setter, which skips SetField.
                        VersusOCPBeginPotential = ValueTextHelper.ParseFloat(value);
                        break;
                    case "End_E":
                        EndPotential = ValueTextHelper.ParseFloat(value);
                        break;
                    case "PreconditioningEnd_E":
                        VersusOCPEndPotential = ValueTextHelper.ParseFloat(value);
                        break;
                    case "Step_E":
                        StepPotential = ValueTextHelper.ParseFloat(value);
                        break;
                    case "VsPreviousEIScan":
                        VsPrevEI = ValueTextHelper.ParseBool(value);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }
        #endregion

        #region legacy from EIscanMethod
        /// <summary>
        /// Gets or sets a value indicating whether the start Ewe is the end Ewe of the previous method.
        /// </summary>
        public bool VsPrevEI { get => vsPrevEI; set => vsPrevEI = value; }
        #endregion

        #region methods
        /// <inheritdoc />
        public bool IsFastMeasurement(DeviceCapabilities capab)
        {
            // MethodSCRIPT devices report fast only for FastCyclicVoltammetry. Techniques other
            // than cyclic or linear sweep are never fast.
            if (capab is MethodScriptDeviceCapabilities && !(this is FastCyclicVoltammetry))
                return false;

            float period;
            if (this is CyclicVoltammetry cv)
                period = cv.Scanrate;
            else if (this is LinearSweep ls)
                period = ls.Scanrate;
            else
                return false;

            // Real step divided by scan rate gives the time per point. Example: 0.01 V at 1 V/s
            // gives 0.01 s, which is fast if the device's minimum online interval is larger. A
            // scan rate of 0 gives infinity or NaN, so the result is false.
            return GetRealStepPotential(capab) / period < capab.MinOnlineIntervalTime;
        }
        #endregion methods

        #region protocol
        /// <inheritdoc />
        public override ActiveMeasurement ReceiveMeasurementMS(Comm.ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            // Only builds the measurement object and returns it; nothing here starts the
            // measurement.
            var meas = new PotScanMeasMS(c, this, muxChannel, measType, measBuff);
            return meas;
        }

        /// <inheritdoc />
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            PotScanMeasMS meas = new PotScanMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            // Awaits the measurement task, so the caller gets the object back only after
            // RunMeasurementTaskAsync has finished.
            await meas.RunMeasurementTaskAsync();
            return meas;
        }
        #endregion protocol
    }
}
