/*
 * Four stage types for a mixed-mode sequence each extend a single-technique class and implement
 * IMixedModeStage. The constant-potential, constant-current and sweep stages keep a
 * VsEiPropertiesList of flags that say which start or stop parameter becomes relative to a
 * reference value. AdjustControlledStartValue captures the configured values once through
 * MixedMode.GetPropertyValues, then writes cached value plus reference into each flagged
 * parameter. Serialization writes those flags and the start-trigger settings before delegating to
 * the base technique. Deserialization scans the same text for these keys and then hands the whole
 * text to the base.
 */
using System.Collections.Generic;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Constant-potential stage built on amperometric detection; the controlled value is Potential.
    /// </summary>
    public class MixedModeStageConstantE : AmperometricDetection, IMixedModeStage
    {
        public MixedModeStageConstantE()
        {
            // StartValue starts unflagged, so Potential stays absolute until deserialization or a
            // caller sets the flag to true.
            VsEiPropertiesList = new Dictionary<string, bool>
            {
                {DeviceParametersRes.StartValue, false }
            };
        }

        public int Index { get; set; }
        public MixedMode.EnumMixedModeStageType StageType => MixedMode.EnumMixedModeStageType.ConstantE;

        /// <summary>
        /// Only settable from outside; when true, the RunTime getter reports one IntervalTime less
        /// than stored.
        /// </summary>
        private bool adjustNPoints;

        public bool AdjustNPoints
        {
            set => adjustNPoints = value;
        }

        public override float RunTime
        {
            // The setter stores the value unchanged, so with the flag on a read differs from what
            // was written. Example: RunTime set to 10 with IntervalTime 0.5 reads back as 9.5.
            get => adjustNPoints ? base.RunTime - IntervalTime : base.RunTime;
            set => base.RunTime = value;
        }

        public Dictionary<string, bool> VsEiPropertiesList { get; }

        /// <summary>
        /// Null until the first AdjustControlledStartValue call and only filled while null, so
        /// later calls reuse the first captured values. Example: start 0.2 and reference 0.1 give
        /// 0.3; a later reference of 0.05 gives 0.25, not 0.35.
        /// </summary>
        private Dictionary<string, float> paramStartValuesCache;

        /// <summary>
        /// Stores the ranging object in the inherited field the base technique uses; the same holds
        /// for the potential-ranging setter below.
        /// </summary>
        public void SetRanging(Ranging ranging)
        {
            this._ranging = ranging;
        }
        public void SetRangingPotential(RangingPotential rangingPotential)
        {
            this._rangingPotential = rangingPotential;
        }

        public void AdjustControlledStartValue(float referenceValue)
        {
            if (this.paramStartValuesCache == null)
                MixedMode.GetPropertyValues(this, VsEiPropertiesList, ref paramStartValuesCache);

            // When the flag is false, Potential is left exactly as configured.
            if (VsEiPropertiesList[DeviceParametersRes.StartValue]) this.Potential = this.paramStartValuesCache[DeviceParametersRes.StartValue] + referenceValue;
        }


        /// <summary>
        /// A tagged header comes first, then the flag and trigger settings, then the base
        /// parameters in the same writer.
        /// </summary>
        public override void SerializeTechniqueSpecific(System.IO.TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, MethodPropertiesRes.MethodParameters);

            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseStartValue, VsEiPropertiesList[DeviceParametersRes.StartValue]);
            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseTriggerOnStart, UseTriggerOnStart);
            ValueTextHelper.WriteNamedInt(tw, MethodPropertiesRes._TriggerValueOnStart, TriggerValueOnStart);

            base.SerializeTechniqueSpecific(tw);
        }
        /// <summary>
        /// Every line is split into key and value and checked against the keys written above.
        /// Unknown keys are ignored, and a repeated key keeps its last value. The base still
        /// receives the complete text, including these lines.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string line, xname, xvalue;
            var strreader = new System.IO.StringReader(contents);
            line = string.Empty;
            xname = string.Empty;
            xvalue = string.Empty;
            // Peek returns -1 at end of text, so empty contents skip the loop and go straight to
            // the base.
            while (strreader.Peek() > -1)
            {
                line = strreader.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref xname, ref xvalue);
                switch (xname)
                {
                    case MethodPropertiesRes._UseStartValue:
                        VsEiPropertiesList[DeviceParametersRes.StartValue] = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._UseTriggerOnStart:
                        this.UseTriggerOnStart = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._TriggerValueOnStart:
                        this.TriggerValueOnStart = ValueTextHelper.ParseInt(xvalue);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }
    }

    /// <summary>
    /// Constant-current stage built on potentiometry; the controlled value is Current.
    /// </summary>
    public class MixedModeStageConstantI : Potentiometry, IMixedModeStage
    {
        public MixedModeStageConstantI()
        {
            VsEiPropertiesList = new Dictionary<string, bool>
            {
                {DeviceParametersRes.StartValue, false }
            };
        }

        public int Index { get; set; }
        public MixedMode.EnumMixedModeStageType StageType => MixedMode.EnumMixedModeStageType.ConstantI;

        public Dictionary<string, bool> VsEiPropertiesList { get; }

        private bool adjustNPoints;

        public bool AdjustNPoints
        {
            set => adjustNPoints = value;
        }

        public override float RunTime
        {
            // Same one-interval shortening as the constant-potential stage, applied only when
            // reading.
            get => adjustNPoints ? base.RunTime - IntervalTime : base.RunTime;
            set => base.RunTime = value;
        }

        /// <summary>
        /// Captured on first use and never refreshed, as in the constant-potential stage.
        /// </summary>
        private Dictionary<string, float> paramStartValuesCache;

        public void AdjustControlledStartValue(float referenceValue)
        {
            if (this.paramStartValuesCache == null)
                MixedMode.GetPropertyValues(this, VsEiPropertiesList, ref paramStartValuesCache);
            if (VsEiPropertiesList[DeviceParametersRes.StartValue])
            {
                // The reference is divided by the applied current range factor before it is added.
                // Example: reference 2.0 with factor 10 adds 0.2 to the cached start current.
                referenceValue /= AppliedCurrentRange.Factor;
                this.Current = this.paramStartValuesCache[DeviceParametersRes.StartValue] + referenceValue;
            }
        }

        public override void SerializeTechniqueSpecific(System.IO.TextWriter tw)
        {
            // Uses DeviceParametersRes.ParametersClassName as the header tag, unlike the
            // MethodParameters tag written by the constant-potential and sweep stages.
            ValueTextHelper.WriteTagged(tw, DeviceParametersRes.ParametersClassName);

            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseStartValue, VsEiPropertiesList[DeviceParametersRes.StartValue]);
            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseTriggerOnStart, UseTriggerOnStart);
            ValueTextHelper.WriteNamedInt(tw, MethodPropertiesRes._TriggerValueOnStart, TriggerValueOnStart);

            base.SerializeTechniqueSpecific(tw);
        }
        /// <summary>
        /// Parses the same three keys as the constant-potential stage and then passes the full text
        /// to the base.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string line, xname, xvalue;
            var strreader = new System.IO.StringReader(contents);
            line = string.Empty;
            xname = string.Empty;
            xvalue = string.Empty;
            while (strreader.Peek() > -1)
            {
                line = strreader.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref xname, ref xvalue);
                switch (xname)
                {
                    case MethodPropertiesRes._UseStartValue:
                        VsEiPropertiesList[DeviceParametersRes.StartValue] = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._UseTriggerOnStart:
                        this.UseTriggerOnStart = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._TriggerValueOnStart:
                        this.TriggerValueOnStart = ValueTextHelper.ParseInt(xvalue);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }

        public void SetRanging( Ranging ranging )
        {
            this._ranging = ranging;
        }

        public void SetRangingPotential(RangingPotential rangingPotential)
        {
            this._rangingPotential = rangingPotential;
        }
    }

    /// <summary>
    /// Open-circuit stage with nothing to control: its flag dictionary is empty and
    /// AdjustControlledStartValue does nothing.
    /// </summary>
    public class MixedModeStageOcp : OpenCircuitPotentiometry, IMixedModeStage
    {
        public int Index { get; set; }

        public MixedMode.EnumMixedModeStageType StageType => MixedMode.EnumMixedModeStageType.OpenCircuit;

        public void AdjustControlledStartValue(float referenceValue)
        {
        }

        /// <summary>
        /// Writes no header tag, only the trigger settings ahead of the base output.
        /// </summary>
        public override void SerializeTechniqueSpecific(System.IO.TextWriter tw)
        {

            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseTriggerOnStart, UseTriggerOnStart);
            ValueTextHelper.WriteNamedInt(tw, MethodPropertiesRes._TriggerValueOnStart, TriggerValueOnStart);

            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        /// Only the two trigger keys are recognised here; all other lines are left for the base to
        /// read.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string line, xname, xvalue;
            var strreader = new System.IO.StringReader(contents);
            line = string.Empty;
            xname = string.Empty;
            xvalue = string.Empty;
            while (strreader.Peek() > -1)
            {
                line = strreader.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref xname, ref xvalue);
                switch (xname)
                {
                    case MethodPropertiesRes._UseTriggerOnStart:
                        this.UseTriggerOnStart = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._TriggerValueOnStart:
                        this.TriggerValueOnStart = ValueTextHelper.ParseInt(xvalue);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }

        private bool adjustNPoints;

        public bool AdjustNPoints
        {
            set => adjustNPoints = value;
        }

        public override float RunTime
        {
            // Shortened by one IntervalTime on read when the flag is set, as in the other stages.
            get => adjustNPoints ? base.RunTime - IntervalTime : base.RunTime;
            set => base.RunTime = value;
        }

        public Dictionary<string, bool> VsEiPropertiesList { get; } = new Dictionary<string, bool>();

        public void SetRanging(Ranging ranging)
        {
            this._ranging = ranging;
        }

        public void SetRangingPotential(RangingPotential rangingPotential)
        {
            this._rangingPotential = rangingPotential;
        }
    }

    /// <summary>
    /// Linear-sweep stage whose controlled values are the begin and end potentials, each with its
    /// own flag.
    /// </summary>
    public class MixedModeStageSweepE : LinearSweep, IMixedModeStage
    {
        public MixedModeStageSweepE()
        {
            VsEiPropertiesList = new Dictionary<string, bool>
            {
                {DeviceParametersRes.StartValue, false },
                {DeviceParametersRes.StopValue, false }
            };
        }

        public int Index { get; set; }

        /// <summary>
        /// Has no getter, and any value assigned through this type is discarded.
        /// </summary>
        public float IntervalTime
        {
            set
            {
                //does nothing
                return;
            }
        }

        public MixedMode.EnumMixedModeStageType StageType => MixedMode.EnumMixedModeStageType.SweepE;

        /// <summary>
        /// Forwards to the base and returns its result unchanged.
        /// </summary>
        public override CalnoRen.Comm.ActiveMeasurement ReceiveMeasurement(CalnoRen.Comm.ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
        {
            var meas = base.ReceiveMeasurement(c, muxChannel, measType, measBuff);

            return meas;
        }

        /// <summary>
        /// Asynchronous counterpart that awaits the base with the same arguments, including the
        /// task barrier.
        /// </summary>
        public async override System.Threading.Tasks.Task<CalnoRen.Comm.ActiveMeasurement> ReceiveMeasurementAsync(CalnoRen.Comm.ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var meas = await base.ReceiveMeasurementAsync(c, muxChannel, measType, measBuff, taskBarrier);

            return meas;
        }

        /// <summary>
        /// When set, BeginPotential reads one step closer to EndPotential, and RunTime is left
        /// alone.
        /// </summary>
        private bool adjustNPoints;

        public bool AdjustNPoints
        {
            set => adjustNPoints = value;
        }

        public override float BeginPotential
        {
            // Example: begin 0, end 1, step 0.01 reads 0.01. Begin 1, end 0 reads 0.99. Equal
            // begin and end take the subtract branch.
            get => adjustNPoints ? base.BeginPotential < base.EndPotential ? base.BeginPotential + StepPotential : base.BeginPotential - StepPotential : base.BeginPotential;
            set => base.BeginPotential = value;
        }

        public Dictionary<string, bool> VsEiPropertiesList { get; }

        /// <summary>
        /// Holds both start and stop values captured on the first call, for both keys.
        /// </summary>
        private Dictionary<string, float> paramStartValuesCache;

        public void AdjustControlledStartValue(float referenceValue)
        {
            if (this.paramStartValuesCache == null)
                MixedMode.GetPropertyValues(this, VsEiPropertiesList, ref paramStartValuesCache);

            // The two flags act independently but use the same reference. When both are set, the
            // sweep shifts while keeping its span.
            if (VsEiPropertiesList[DeviceParametersRes.StartValue]) this.BeginPotential = this.paramStartValuesCache[DeviceParametersRes.StartValue] + referenceValue;
            // The end value comes from the cached StopValue entry, not from the current
            // EndPotential, so repeated calls do not drift.
            if (VsEiPropertiesList[DeviceParametersRes.StopValue]) this.EndPotential = this.paramStartValuesCache[DeviceParametersRes.StopValue] + referenceValue;
        }

        public override void SerializeTechniqueSpecific(System.IO.TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, MethodPropertiesRes.MethodParameters);
            // The begin and end keys in the text map to the StartValue and StopValue entries of
            // the dictionary.
            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseBeginValue, VsEiPropertiesList[DeviceParametersRes.StartValue]);
            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseEndValue, VsEiPropertiesList[DeviceParametersRes.StopValue]);

            ValueTextHelper.WriteNamedBool(tw, MethodPropertiesRes._UseTriggerOnStart, UseTriggerOnStart);
            ValueTextHelper.WriteNamedInt(tw, MethodPropertiesRes._TriggerValueOnStart, TriggerValueOnStart);

            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        /// Reads the begin, end and trigger keys, with the last occurrence winning, then passes the
        /// whole text on.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string line, xname, xvalue;
            var strreader = new System.IO.StringReader(contents);
            line = string.Empty;
            xname = string.Empty;
            xvalue = string.Empty;
            while (strreader.Peek() > -1)
            {
                line = strreader.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref xname, ref xvalue);
                switch (xname)
                {
                    case MethodPropertiesRes._UseBeginValue:
                        VsEiPropertiesList[DeviceParametersRes.StartValue] = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._UseEndValue:
                        VsEiPropertiesList[DeviceParametersRes.StopValue] = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._UseTriggerOnStart:
                        this.UseTriggerOnStart = ValueTextHelper.ParseBool(xvalue);
                        break;
                    case MethodPropertiesRes._TriggerValueOnStart:
                        this.TriggerValueOnStart = ValueTextHelper.ParseInt(xvalue);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }

        /// <summary>
        /// Ranging setters store into the inherited fields, as in the other stages.
        /// </summary>
        public void SetRanging( Ranging ranging )
        {
            this._ranging = ranging;
        }

        public void SetRangingPotential(RangingPotential rangingPotential)
        {
            this._rangingPotential = rangingPotential;
        }
    }
}
