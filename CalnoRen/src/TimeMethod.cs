/*
 * Holds the shared settings for time-based methods: one applied potential (or a current), a
 * sampling interval and a run time, plotted by default as current against time. The number of
 * points comes from RunTime and IntervalTime, and that count feeds the duration estimate,
 * validation and the device-specific point count. Validate checks the potential against the device
 * range, the point count, and the interval against multiplexer and device limits, then appends the
 * base checks. Encoding, bandwidth and the alternating multiplexer setup all split IntervalTime
 * into per-channel slots using MUX_DELAY. Text serialization writes and reads this class's keys
 * before handing the same text on to the base class.
 */
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CalnoRen
{
    /// <summary>
    /// Methods in which are based on a voltage and time sequence.
    /// </summary>
    public abstract class TimeMethod : Method, INPointsMethod, Techniques.IMixedModeStageMethod, ILevelPeakSignal
    {
        /// <summary>
        /// The multiplexer changes the channel at the end of the experiment to stop potential accumulation in non-selected channels.
        /// </summary>
        public const float MUX_DELAY = 5e-3f;

        /// <summary>
        /// Equals compares this name only when both instances have one; the serializers in this
        /// class do not write it.
        /// </summary>
        public string AnalyteName;

        /// <summary>
        /// The signal
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private enumSignal signal;
        /// <summary>
        /// The reaction
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private enumReaction reaction;
        /// <summary>
        /// The replications
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int replications;
        
        /// <summary>
        /// The begin potential, in V.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float potential = 0.5f;
        /// <summary>
        /// Gets or sets the begin potential with respect to the OCP.
        /// </summary>
        /// <value>
        /// In V.
        /// </value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float versusOCPPotential = float.NaN;

        /// <summary>
        /// The maximum data rate or bandwidth error message.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string maxDataRateOrBandwidthErrorMessage = StringTable.Get(-932453935);

        /// <summary>
        /// The value in the parameter section of the file related to ei amplitude unit. A for amperometry and B for EIS.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool vsPrevEI = false;

        /// <summary>
        /// The current
        /// </summary>
        protected float _Current = 0f;
        /// <summary>
        /// The interval time, in s
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float intervalTime = 0.1f;
        /// <summary>
        /// The run time, in s.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float runTime = 10f;
        /// <summary>
        /// The standard
        /// </summary>
        public float[] Standard = new float[8];

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeMethod"/> class.
        /// </summary>
        /// <param name="t">The technique id.</param>
        protected TimeMethod(int t)
            : base(t)
        {
            // Defaults go through the property setters, so a new method starts as an oxidation
            // with a DC current signal, plotted as current against time.
            DefaultXAxis = Data.DataArrayType.Time;
            DefaultYAxis = Data.DataArrayType.Current;
            Reaction = enumReaction.Oxidation;
            Signal = enumSignal.DC_Current;
        }

        /// <inheritdoc/>
        public override float XLeft
        {
            // The X axis always starts at zero seconds.
            get { return 0; }
        }

        /// <inheritdoc/>
        public override float XRight
        {
            // A run time of zero falls back to 10 s, so the default X range is never empty.
            get { return RunTime == 0f ? 10f : RunTime; }
        }

        /// <inheritdoc/>
        public override float YBottom
        {
            // Fixed default Y range of -2 to 2, whatever the current or potential is.
            get { return -2f; }
        }

        /// <inheritdoc/>
        public override float YTop
        {
            get { return 2f; }
        }

        /// <inheritdoc/>
        public override CalnoRen.Plottables.CurveDirection XDirection
        {
            get { return Plottables.CurveDirection.Ascending; }
        }

        /// <inheritdoc/>
        public override Plottables.CurveDirection YDirection
        {
            // A reduction casts -1 to CurveDirection and any other reaction casts 1, so reductions
            // plot with the Y axis flipped.
            get { return (Plottables.CurveDirection)(Reaction == enumReaction.Reduction ? -1 : 1); }
        }

        /// <inheritdoc/>
        public override bool SupportsDeviceStorage(Devices.DeviceCapabilities deviceCapabilities)
        {
            // Device storage is reported as supported for every device capability.
            return true;
        }

        /// <summary>
        /// Gets or sets the Potential.
        /// </summary>
        /// <value>In V.</value>
        [CalnoRen.Techniques.ScriptOverridable("Potential", "V")]
        [Description("Potential")]
        public float Potential
        {
            get { return potential; }
            // SetField stores the value through an expression naming this property, and the other
            // settable parameters use the same pattern.
            set { SetField(ref potential, value, () => Potential); }
        }

        /// <summary>
        /// Gets or sets the Current.
        /// </summary>
        /// <value>In A.</value>
        [CalnoRen.Techniques.ScriptOverridable("Current", "A")]
        [Description("Current")]
        public virtual float Current
        {
            get { return _Current; }
            // The backing field is protected and the property is virtual, so derived techniques
            // can change how current is stored or checked.
            set { SetField(ref _Current, value, () => Current); }
        }

        /// <summary>
        /// Gets the vs ocp potential.
        /// </summary>
        /// <value>
        /// The vs ocp potential.
        /// </value>
        [Description("Potential")]
        public float VersusOCPPotential 
        { 
            get { return versusOCPPotential; }
            // Only code in this assembly, such as DeSerializeTechniqueSpecific, can set this. NaN
            // means no OCP-relative value, and the potential selections below then fall back to
            // Potential.
            internal set { versusOCPPotential = value; }
        }

        /// <summary>
        /// Gets or sets the potential.
        /// </summary>
        /// <value>In V.</value>
        public override float BeginPotential
        {
            // BeginPotential is just another name for Potential, so both read and write the same
            // field.
            get { return Potential; }
            set { Potential = value; }
        }
       
        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>In A.</value>
        public float BeginCurrent
        {
            // Goes through Current, so overrides of Current also apply here.
            get { return Current; }
            set { Current = value; }
        }

        /// <summary>
        /// Gets or sets the time interval between the samples.
        /// </summary>
        /// <value>In s.</value>
        [CalnoRen.Techniques.ScriptOverridable("IntervalTime", "s")]
        public virtual float IntervalTime
        {
            get { return intervalTime; }
            // Changing this also changes nPoints, the duration estimate and DefaultBandwidth,
            // because each is computed from IntervalTime.
            set { SetField(ref intervalTime, value, () => IntervalTime); }
        }

        /// <summary>
        /// Gets or sets the run time.
        /// </summary>
        /// <value>In s.</value>
        [CalnoRen.Techniques.ScriptOverridable("RunTime", "s")]
        public virtual float RunTime
        {
            get { return runTime; }
            // This is also set indirectly when a derived class assigns nPoints.
            set { SetField(ref runTime, value, () => RunTime); }
        }

        /// <summary>
        /// Gets or sets the reaction occurring.
        /// </summary>
        /// <value>
        /// The reaction.
        /// </value>
        public enumReaction Reaction
        {
            get { return reaction; }
            set { SetField(ref reaction, value, () => Reaction); }
        }

        /// <summary>
        /// Gets or sets the number of replications.
        /// </summary>
        /// <value>
        /// The replications.
        /// </value>
        public int Replications
        {
            get { return replications; }
            set { SetField(ref replications, value, () => Replications); }
        }
        /// <summary>
        /// Gets or sets the signal.
        /// </summary>
        /// <value>
        /// The signal.
        /// </value>
        public enumSignal Signal
        {
            get { return signal; }
            set { SetField(ref signal, value, () => Signal); }
        }

        /// <summary>
        /// Gets the min width.
        /// </summary>
        /// <value>
        /// The min width.
        /// </value>
        public float MinLevelWidth { get { return MinPeakWidth; } }

        /// <summary>
        /// Gets the min height.
        /// </summary>
        /// <value>
        /// The min height.
        /// </value>
        public float MinLevelHeight { get { return MinPeakHeight; } }
        /// <inheritdoc />
        public override float GetMinimumEstimatedMeasurementDuration(Devices.DeviceCapabilities capab)
        {
            // Example: a 10 s run at 0.1 s has 101 points, so the estimate is the pretreatment
            // time plus 10.1 s.
            return PretreatmentDuration + nPoints * IntervalTime;
        }

        /// <inheritdoc/>
        public virtual int nPoints
        {
            // Counts both ends of the run: RunTime 10 and IntervalTime 0.1 give 10/0.1 + 1 = 101
            // points. The division is done in decimal, the quotient is capped at int.MaxValue
            // before the cast, and a zero or negative interval gives 0 points.
            get { return IntervalTime > 0 ? (int)Math.Floor(Math.Min((decimal)RunTime / (decimal)IntervalTime + 1, int.MaxValue)) : 0; }
            // Works backwards from the getter: with an interval of 0.1 s, setting 101 points sets
            // RunTime to 100 × 0.1 = 10 s.
            protected set { RunTime = (value - 1) * IntervalTime; }
        }

        /// <summary>
        /// Gets the n points with said device capabilities
        /// </summary>
        /// <param name="capabilities">Device capabilities</param>
        /// <returns>The amount of points this device wil generate</returns>
        public virtual int GetNPoints(Devices.DeviceCapabilities capabilities)
        {
            // MethodSCRIPT devices work at their own time precision, so the count is worked out
            // from rounded times instead of from nPoints.
            if (capabilities is Devices.MethodScriptDeviceCapabilities)
            {
                // RunTime + IntervalTime is the same "+1 point" as in nPoints, written in time
                // units before the division.
                double total = MethodScript.ConvertToMethodSCRIPTPrecision(RunTime + IntervalTime);
                double interval = MethodScript.ConvertToMethodSCRIPTPrecision(IntervalTime);
                // Rounds to the nearest whole count rather than flooring. If the precision
                // conversion leaves 10.1 s and 0.1 s unchanged, the result is 101.
                return (int)Math.Round(total / interval, MidpointRounding.AwayFromZero);
            }
            // Other devices use the plain nPoints count.
            return nPoints;
        }

        /// <inheritdoc/>
        protected override List<MethodError> Validate(Devices.DeviceCapabilities capab, bool isVersusOCP)
        {
            // Errors from this class come first and errors from the base class are added at the
            // end.
            var errors = new List<MethodError>();
            float min = capab.MinPotential;
            float max = capab.MaxPotential;

            // The OCP-relative value is checked only when the Potential parameter is set to use
            // OCP and a value is actually present; otherwise the plain Potential is checked.
            float potential = OCPUsePar(() => Potential) && !float.IsNaN(VersusOCPPotential) ? VersusOCPPotential : Potential;

            //validate potential
            if (potential > max)
            {
                // Each limit error is formatted with the device limit it broke and is tied to the
                // Potential parameter.
                errors.Add(new MethodError(string.Format(StringTable.Get(-932558734), max), Techniques.enumTechniqueParameter.Potential, true));
            }
            if (potential < min)
            {
                errors.Add(new MethodError(string.Format(StringTable.Get(-932558838), min), Techniques.enumTechniqueParameter.Potential, true));
            }
            //validate nPoints
            if (!(this is FastAmperometry || this is AmperometricDetection || this is Multistep || capab is Devices.MethodScriptDeviceCapabilities)
                && nPoints > capab.MaxNPoints)
            {
                // The maximum point count applies only to devices that are not MethodSCRIPT and to
                // techniques other than the three listed, which are not limited by MaxNPoints
                // here.
                errors.Add(new MethodError(string.Format(StringTable.Get(-932551728), capab.MaxNPoints), Techniques.enumTechniqueParameter.None, true));
            }
            // At least five points are always required, whatever the device.
            if (nPoints < 5)
            {
                errors.Add(new MethodError(StringTable.Get(-932452824), Techniques.enumTechniqueParameter.None, true));
            }
            // Adds any current range or bandwidth errors to the same list.
            ValidateMinimumCurrentRangeBandwidth(capab, errors);

            // Alternating multiplexing needs a minimum interval that depends on the device family
            // and the highest channel selected.
            if (MuxMethod == MuxMethod.Alternatingly && capab is Devices.MethodScriptDeviceCapabilities)
            {
                // MethodSCRIPT devices need 31.25 ms per channel: with 8 channels the minimum is
                // 0.25 s.
                var minIntervalTime = 0.03125f * MaxMuxChannelSelected;
                // The 1 ms tolerance means that, with 8 channels, an interval of 0.249 s still
                // passes the 0.25 s minimum.
                if (IntervalTime < (minIntervalTime - 0.001f)) //small precision error must be allowed
                    errors.Add(new MethodError(string.Format(StringTable.Get(-932452636), MaxMuxChannelSelected, minIntervalTime), enumTechniqueParameter.IntervalTime));
            }
            else if (MuxMethod == MuxMethod.Alternatingly)
            {
                // Other devices use two fixed limits: about 0.5 s with more than eight channels
                // and about 0.25 s otherwise.
                if (MaxMuxChannelSelected > 8)
                {
                    // 0.499 rather than 0.5 leaves room for float rounding, so an entered 0.5 s is
                    // accepted.
                    if (IntervalTime < 0.499)
                        errors.Add(new MethodError(StringTable.Get(-932453044), enumTechniqueParameter.IntervalTime));
                }
                else
                {
                    // Same rounding margin, here for the 0.25 s minimum.
                    if (IntervalTime < 0.249)
                        errors.Add(new MethodError(StringTable.Get(-932453097), enumTechniqueParameter.IntervalTime));
                }
            }

            // EmStat4-family devices also reject an interval above 4294 s.
            if (capab is Devices.EmStat4CommonCapabilities && IntervalTime > 4294)
            {
                errors.Add(new MethodError(StringTable.Get(-932452897), enumTechniqueParameter.IntervalTime));
            }
            
            // The base checks run last and use the same capabilities and OCP flag.
            errors.AddRange(base.Validate(capab, isVersusOCP));
            return errors;
        }

        /// <summary>
        /// Validates the parameters for high level errors
        /// </summary>
        /// <returns>A list of MethodError describing validation errors</returns>
        protected List<MethodError> ValidateBase(Devices.DeviceCapabilities capab, bool isVersusOCP)
        {
            // Lets derived classes skip this class's checks and call only the grandparent
            // validation.
            return base.Validate(capab, isVersusOCP);
        }

        /// <inheritdoc />
        protected override List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            // Starts from the base list and adds the one potential this technique applies.
            var expressions = base.GetPotentialRangeParameters(isVersusOCPStep);

            // Open circuit potentiometry applies no potential, so it adds nothing here.
            if (!(this is OpenCircuitPotentiometry))
            {
                // The OCP-relative value is used only for an OCP step, when Potential is set to
                // use OCP and the value is not NaN; otherwise the plain Potential is
                // range-checked.
                if (!(isVersusOCPStep
                    && OCPUsePar(() => Potential)
                    && !float.IsNaN(VersusOCPPotential)))
                {
                    expressions.Add(() => Potential);
                }
                else
                {
                    // Adds the expression, not a copy of the value, so it is read at the time it
                    // is used.
                    expressions.Add(() => VersusOCPPotential);
                }
            }

            return expressions;
        }

        /// <inheritdoc />
        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // Picks the potential the same way Validate does, from the OCP setting and the NaN
            // check.
            var p = OCPUsePar(() => Potential) && !float.IsNaN(VersusOCPPotential) ? VersusOCPPotential : Potential;

            // A single fixed potential gives an offset range of zero width, so min and max are
            // equal.
            max = p;
            min = p;
        }

        /// <summary>
        /// Gets the basePotentialRangeParameters.
        /// </summary>
        /// <returns>
        /// The <see cref="List{Expression{Func{float}}}"/>.
        /// </returns>
        protected List<Expression<Func<float>>> GetBasePotentialRangeParameters(bool isVersusOCPStep)
        {
            // Lets derived classes get the base list without the potential that the override above
            // adds.
            var expressions = base.GetPotentialRangeParameters(isVersusOCPStep);

            return expressions;
        }


        /// <inheritdoc />
        protected override float GetSampleProcessingWindow()
        {
            // Three quarters of each interval: 0.1 s gives a 0.075 s window.
            return .75f * IntervalTime;
        }

        /// <inheritdoc />
        protected override float ConvertedMaxSamplingRate(float originalRate)
        {
            // The rate is returned unchanged.
            return originalRate;
        }

        /// <inheritdoc />
        protected override string MSMaxDataRateOrBandwidthErrorMessage => maxDataRateOrBandwidthErrorMessage;

        /// <inheritdoc />
        protected override void ToHex0(EncodedMethodV0 m)
        {
            // The base fields are encoded first, then analog slot 16 gets the potential.
            base.ToHex0(m);
            // The check here is the method-wide IsVersusOCP flag, not the per-parameter OCP
            // setting used in Validate.
            m.SetAnalog(16, IsVersusOCP && !float.IsNaN(VersusOCPPotential) ? VersusOCPPotential : Potential);
        }

        /// <summary>
        /// Sets the alternating mux.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <param name="tmeas">The tmeas.</param>
        protected void SetAlternatingMux(ref EncodedMethodV1 m, ref float tmeas)
        {
            // Sets the bit with value 2 in the options flags and leaves the other bits unchanged.
            m.options |= 2;

            // Each channel gets an equal share of the interval minus one MUX_DELAY, less another
            // delay for its own switch. With 0.5 s and 4 channels: 0.495 / 4 − 0.005 = 0.11875 s.
            tmeas = (IntervalTime - MUX_DELAY) / MaxMuxChannelSelected - MUX_DELAY;
            
            // The highest selected channel is written as the channel count, as in the division
            // above.
            m.SetInt8("nMUX", MaxMuxChannelSelected);
            // The two device families handled next both keep the tmeas from the line above and
            // encode the switch overhead as a time.
            if (m.Capabilities is Devices.CalnoRen3Capabilities)
            {
                m.SetTimeCon("tMuxOvh", MUX_DELAY);
                m.SetInt8("MUXWait", m.Capabilities.ConvertPotentialToDacCode(0.0009999999f));
            }
            else if (m.Capabilities is Devices.CalnoRen4Capabilities)
            {
                m.SetTimeCon("tMuxOvh", MUX_DELAY);
                m.SetInt8("MUXWait", m.Capabilities.ConvertPotentialToDacCode(0.0009999999f));
                // The second family also sets a wait for pretreatment, with the same DAC code as
                // MUXWait.
                m.SetInt8("MUXPretreatWait", m.Capabilities.ConvertPotentialToDacCode(0.0009999999f));
            }
            else
            {
                // Other devices take 10 ms off the interval instead of MUX_DELAY: 0.5 s with 4
                // channels gives 0.49 / 4 − 0.005 = 0.1175 s.
                tmeas = (IntervalTime - 0.01f) / MaxMuxChannelSelected - MUX_DELAY;
                // Here the overhead is written as a raw 16-bit count instead of through
                // SetTimeCon.
                m.SetInt16("tMuxOvh", 328);
            }
        }

        /// <inheritdoc />
        public override bool Equals(Object o)
        {
            // The base checks run first, so two methods that differ in shared parameters are never
            // equal.
            if (!base.Equals(o))
                return false;

            // An object that is not a TimeMethod counts as not equal.
            var x = o as TimeMethod;
            if(x == null)
            {
                return false;
            }

            // Compares all eight Standard entries in order, so both arrays must have at least
            // eight entries.
            for(int i = 0; i < 8; i ++)
            {
                if(Standard[i] != x.Standard[i])
                {
                    return false;
                }
            }
            // Names are compared only when both are set, so a null name on either side does not
            // make the methods unequal.
            if (AnalyteName != null && x.AnalyteName != null)
            {
                if (AnalyteName == null)
                {
                    return false;
                }
                if (x.AnalyteName == null)
                {
                    return false;
                }
                if (!AnalyteName.Equals(x.AnalyteName))
                {
                    return false;
                }
            }

            // Signal and Reaction are the only remaining fields compared; Potential, timings and
            // charge limits are not compared in this override.
            if (Signal != x.Signal)
            {
                return false;
            }
            if (Reaction != x.Reaction)
            {
                return false;
            }
            return true;
        }

        /// <inheritdoc />
        public override float GetIntervalTime(Devices.DeviceCapabilities capab)
        {
            // Reports the interval at MethodSCRIPT precision for those devices, matching the
            // rounding in GetNPoints.
            return capab is Devices.MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(IntervalTime) : IntervalTime;
        }

        /// <inheritdoc />
        public override Comm.ActiveMeasurement ReceiveMeasurement(Comm.ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            // Non-MethodSCRIPT connections use the generic measurement receiver.
            return new Comm.GenericCommMeasurement(c, this, muxChannel, measType, measBuff);
        }

        /// <inheritdoc />
        public override async Task<Comm.ActiveMeasurement> ReceiveMeasurementAsync(Comm.ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var measurement = new Comm.GenericCommMeasurement(c, this, muxChannel, measType, measBuff, taskBarrier);
            // The measurement task is awaited before the method returns, so the caller gets a
            // measurement that has finished running.
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <inheritdoc />
        public override Comm.ActiveMeasurement ReceiveMeasurementMS(Comm.ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            // MethodSCRIPT connections use the potential and time receiver instead of the generic
            // one.
            return new Comm.PotTimeMeasMS(c, this, muxChannel, measType, measBuff);
        }

        /// <inheritdoc />
        public override async Task<Comm.ActiveMeasurement> ReceiveMeasurementMSAsync(Comm.ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            // Same as the non-async method, but with the task barrier passed through and the run
            // awaited.
            var measurement = new Comm.PotTimeMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <inheritdoc />
        public override void Serialize(System.IO.TextWriter tw)
        {
            // Signal and Reaction are written as integer enum values after the base fields.
            base.Serialize(tw);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932575745), (int)Signal);
            ValueTextHelper.WriteNamedInt(tw, StringTable.Get(-932452984), (int)Reaction);
        }

        /// <inheritdoc />
        public override void Deserialize(string contents)
        {
            // The base class reads the same text first, and then this method scans it again for
            // its own two keys.
            base.Deserialize(contents);

            string value = string.Empty;
            string desc = string.Empty;

            // Reads line by line until Peek finds no more characters; keys it does not know are
            // skipped.
            var sr = new System.IO.StringReader(contents);

            do
            {
                string s = sr.ReadLine();
                ValueTextHelper.SplitKeyValue(s, ref desc, ref value);

                // Casting parsed integers to enums accepts any number, including ones with no
                // named member.
                switch (desc)
                {
                    case "Signal":
                        Signal = (enumSignal)ValueTextHelper.ParseInt(value);
                        break;
                    case "Reaction":
                        Reaction = (enumReaction)ValueTextHelper.ParseInt(value);
                        break;
                }
            }
            while (sr.Peek() > -1);
        }

        /// <inheritdoc />
        public override void SerializeTechniqueSpecific(System.IO.TextWriter tw)
        {
            // Writes a tag line, then this class's parameters, then the base class's entries.
            ValueTextHelper.WriteTagged(tw, StringTable.Get(-932452933));
            ValueTextHelper.WriteNamedFloat(tw, StringTable.Get(-932517029), Potential);
            ValueTextHelper.WriteNamedFloat(tw, StringTable.Get(-932452956), VersusOCPPotential);
            ValueTextHelper.WriteNamedFloat(tw, StringTable.Get(-932553015), IntervalTime);
            ValueTextHelper.WriteNamedFloat(tw, StringTable.Get(-932551598), RunTime);
            ValueTextHelper.WriteNamedBool(tw, StringTable.Get(-932550650), VsPrevEI);
            ValueTextHelper.WriteNamedBool(tw, StringTable.Get(-932450781), UseChargeLimitMax);
            ValueTextHelper.WriteNamedBool(tw, "UseChargeLimitMin", UseChargeLimitMin);
            ValueTextHelper.WriteNamedFloat(tw, "ChargeLimitMax", ChargeLimitMax);
            ValueTextHelper.WriteNamedFloat(tw, "ChargeLimitMin", ChargeLimitMin);
            
            // The base class writes its entries after these, in the same text stream.
            base.SerializeTechniqueSpecific(tw);
        }

        /// <inheritdoc />
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            // The keys matched below must be the names written by SerializeTechniqueSpecific, or
            // those values will not be restored.
            string value = string.Empty;
            string desc = string.Empty;

            var sr = new System.IO.StringReader(contents);

            // Same line-by-line scan as Deserialize, and unknown keys are ignored.
            do
            {
                string s = sr.ReadLine();
                ValueTextHelper.SplitKeyValue(s, ref desc, ref value);

                // Values go through the property setters, so derived overrides of IntervalTime,
                // RunTime and Current still apply while loading.
                switch (desc)
                {
                    case "Potential":
                        Potential = ValueTextHelper.ParseFloat(value);
                        break;
                    // Sets the internal setter directly, since this property has no SetField
                    // notification.
                    case "VersusOCPPotential":
                        VersusOCPPotential = ValueTextHelper.ParseFloat(value);
                        break;
                    case "IntervalTime":
                        IntervalTime = ValueTextHelper.ParseFloat(value);
                        break;
                    case "RunTime":
                        RunTime = ValueTextHelper.ParseFloat(value);
                        break;
                    case "VsPrevEI":
                        VsPrevEI = ValueTextHelper.ParseBool(value);
                        break;
                    case "UseChargeLimitMax":
                        UseChargeLimitMax = ValueTextHelper.ParseBool(value);
                        break;
                    case "UseChargeLimitMin":
                        UseChargeLimitMin = ValueTextHelper.ParseBool(value);
                        break;
                    case "ChargeLimitMax":
                        ChargeLimitMax = ValueTextHelper.ParseFloat(value);
                        break;
                    case "ChargeLimitMin":
                        ChargeLimitMin = ValueTextHelper.ParseFloat(value);
                        break;
                }
            }
            while (sr.Peek() > -1);
            // The base class reads the same text after this, so any of these values it also sets
            // ends up with the base class's value.
            base.DeSerializeTechniqueSpecific(contents);
        }

        /// <summary>
        /// The value in the parameter section of the file related to ei amplitude unit. True for amperometry and false for EIS.
        /// </summary>
        public bool VsPrevEI
        {
            // Plain getter and setter, with no SetField call, unlike the other parameters.
            get { return vsPrevEI; }
            set { vsPrevEI = value; }
        }

        /// <summary>
        /// The default bandwidth setting
        /// </summary>
        protected override float DefaultBandwidth
        {
            get
            {
                // Uses an eighth of the time each channel is actually measured as the rise time.
                // With alternating mux at 0.5 s over 4 channels: (0.125 − 0.005) / 8 = 0.015 s;
                // otherwise 0.5 / 8 = 0.0625 s.
                return ConvertRiseTimeToBandwidth((this.MuxMethod == MuxMethod.Alternatingly ?
                    IntervalTime / MaxMuxChannelSelected - MUX_DELAY :
                    IntervalTime) / 8);
            }
        }

        /// <summary>
        /// If the charge limit is used in max direction.
        /// </summary>
        public bool UseChargeLimitMax
        {
            // Saved and loaded with the technique-specific parameters, and not compared in Equals.
            get { return useChargeLimitMax; }
            set { SetField(ref useChargeLimitMax, value, () => UseChargeLimitMax); }
        }

        /// <summary>
        /// Both charge-limit switches start off.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool useChargeLimitMax = false;

        /// <summary>
        /// If the charge limit is used in min direction.
        /// </summary>
        public bool UseChargeLimitMin
        {
            // Works the same way as UseChargeLimitMax.
            get { return useChargeLimitMin; }
            set { SetField(ref useChargeLimitMin, value, () => UseChargeLimitMin); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool useChargeLimitMin = false;

        /// <summary>
        /// The charge limit in max direction
        /// </summary>
        public float ChargeLimitMax
        {
            // Starts at zero by default and is written out even when UseChargeLimitMax is off.
            get { return chargeLimitMax; }
            set { SetField(ref chargeLimitMax, value, () => ChargeLimitMax); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float chargeLimitMax;

        /// <summary>
        /// The charge limit in min direction
        /// </summary>
        public float ChargeLimitMin
        {
            get { return chargeLimitMin; }
            set { SetField(ref chargeLimitMin, value, () => ChargeLimitMin); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float chargeLimitMin;
    }
}
