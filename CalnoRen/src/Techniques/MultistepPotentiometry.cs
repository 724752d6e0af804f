/*
 * Defines a galvanostatic multistep technique that applies a list of current levels and records
 * potential. Its AppliedCurrentRange and OriginalAppliedCurrentRange properties work as a pair:
 * the public setter also records the requested range, while the silent setters change only the
 * applied range, so the requested one can be restored later. Serialize and Deserialize store both
 * values as named integers after the base settings. Validate adds a sample-rate check for
 * potential auto ranging and the applied-range bandwidth check to the base errors. The
 * MethodScript builder and the measurement receivers are chosen here for this technique.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    public class MultistepPotentiometry : Multistep, IPotentiometric
    {

        /// <summary>
        /// Technique number
        /// </summary>
        public const int TechniqueNumber = 13;
        /// <summary>
        /// Backing field for GEquilibrationTime, the equilibration time this technique uses in
        /// place of the inherited EquilibrationTime.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float gEquilibrationTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float current;
        public const string Name = "MultiStep Potentiometry";
        public const string ShortName = "MP";
        public const string MethodID = "mp";

        /// <summary>
        /// Passes the Potentiometry mode and technique number 13 to the multistep base, marks the
        /// method as galvanostatic, and creates a Levels collection with a size argument of 2 whose
        /// change event is wired here.
        /// </summary>
        public MultistepPotentiometry()
            : base(Multistep.EnumMode.Potentiometry, TechniqueNumber)
        {
            this.MethodIsGalvanostatic = true;
            this.Levels = new Levels(2, this);
            this.Levels.LevelChanged += new EventHandler(this.Levels_LevelChanged);
        }

        /// <summary>
        /// Galvanostatic mode
        /// </summary>
        public override MethodScript.PGStatModes PGStatMode => MethodScript.PGStatModes.GalvanoStatic;

        /// <summary>
        /// The time in seconds that the measurement will wait before doing the realmeasurements. The galvanostatic condition is applied before the equilibration time starts. In this equilibration time, no data is recorded.
        /// </summary>
        public float GEquilibrationTime
        {
            get => this.gEquilibrationTime;
            // SetField takes the property expression so that the change can be reported under the
            // GEquilibrationTime name.
            set => this.SetField<float>(ref this.gEquilibrationTime, value, () => this.GEquilibrationTime);
        }

        /// <summary>
        /// Always reads as 0 and ignores writes, so any code reading the inherited equilibration
        /// time gets zero; the real value is held in GEquilibrationTime.
        /// </summary>
        public override float EquilibrationTime
        {
            get => 0.0f;
            set
            {
            }
        }

        /// <summary>
        /// Ranging type
        /// </summary>
        public override Method.RangingTypes RangingType => Method.RangingTypes.Potential;

        public override string ToString()
        {
            return "Multistep Potentiometry";
        }

        public override string ToShortString()
        {
            return "MP";
        }

        public override string GetMethodID()
        {
            return MethodID;
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            MethodScript methodScript = (MethodScript)new MethodScriptMSP((Method)this, capabilities, forEditor, connMS);
            return methodScript;
        }

        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            ActiveMeasurement activeMeasurement = (ActiveMeasurement)new MultiGalvTimeMeasMS(c, (Method)this, muxChannel, measType, measBuff);
            return activeMeasurement;
        }

        /// <summary>
        /// The measurement task is awaited before the object is returned, so callers get it only
        /// after RunMeasurementTaskAsync has finished.
        /// </summary>
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            MultiGalvTimeMeasMS measurement = new MultiGalvTimeMeasMS(c, (Method)this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <summary>
        /// The base settings are read first, then the same text is scanned again for the two
        /// current-range keys; other keys are skipped.
        /// </summary>
        public override void Deserialize(string contents)
        {
            base.Deserialize(contents);
            string contents1 = string.Empty;
            string contents2 = string.Empty;
            string contents3 = string.Empty;
            StringReader stringReader = new StringReader(contents);
            while (stringReader.Peek() > -1)
            {
                contents1 = stringReader.ReadLine();
                // SplitKeyValue fills contents3 with the key and contents2 with the value. A line
                // without a recognised key falls through and nothing is set.
                ValueTextHelper.SplitKeyValue(contents1, ref contents3, ref contents2);
                string index;
                if ((index = contents3) != null)
                {
                    if (index == "appliedCurrentRange")
                    {
                        // The public setter is used, so this line also overwrites
                        // OriginalAppliedCurrentRange with the loaded range. Because Serialize
                        // writes the original-range line after this one, that value is replaced
                        // again when the next key is read.
                        this.AppliedCurrentRange = new CurrentRange(ValueTextHelper.ParseSByte(contents2));
                        continue;
                    }
                    if (index == "originalAppliedCurrentRange")
                    {
                        int crByte = ValueTextHelper.ParseInt(contents2);
                        // -1 marks a range that was never stored and becomes an empty nullable.
                        // For example, "originalAppliedCurrentRange=-1" clears the value that the
                        // appliedCurrentRange line had just set.
                        this.OriginalAppliedCurrentRange = crByte != -1 ? new Nullable<CurrentRanges>((CurrentRanges)crByte) : new Nullable<CurrentRanges>();
                        continue;
                    }
                }
            }
        }

        public override void Serialize(TextWriter tw)
        {
            base.Serialize(tw);
            // The applied range is written as its CR byte. The original range follows it, so a
            // reload ends with the original range that was saved and not one derived from the
            // applied range.
            ValueTextHelper.WriteNamedInt(tw, "appliedCurrentRange", (int)this.AppliedCurrentRange.CRbyte);
            TextWriter tw1 = tw;
            string settingName = "originalAppliedCurrentRange";
            Nullable<CurrentRanges> nullable1 = this.OriginalAppliedCurrentRange;
            // An empty OriginalAppliedCurrentRange is written as -1, matching the check in
            // Deserialize.
            int contents = nullable1.HasValue ? (int)nullable1.Value : -1;
            ValueTextHelper.WriteNamedInt(tw1, settingName, contents);
        }

        /// <summary>
        /// The applied current range.
        /// </summary>
        public CurrentRange AppliedCurrentRange
        {
            get => this.appliedCurrentRange;
            set
            {
                // A non-null range is also recorded as the original (requested) range. Assigning
                // null leaves the stored original unchanged.
                this.OriginalAppliedCurrentRange = value != (CurrentRange)null ? new Nullable<CurrentRanges>(CurrentRange.GetCRfromCRByte(value.CRbyte)) : this.OriginalAppliedCurrentRange;
                // SetField runs after the original has been recorded, so anything reacting to the
                // change already sees the new original range.
                this.SetField<CurrentRange>(ref this.appliedCurrentRange, value, () => this.AppliedCurrentRange);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CurrentRange appliedCurrentRange = new CurrentRange(CurrentRanges.cr1uA);

        /// <summary>
        /// Assigns the field directly, with no SetField call and no update to
        /// OriginalAppliedCurrentRange. This lets a device-compatible range replace the requested
        /// one while the requested one stays stored.
        /// </summary>
        public void SetAppliedCurrentRangeSilent(CurrentRange range)
        {
            this.appliedCurrentRange = range;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Nullable<CurrentRanges> originalAppliedCurrentRange = new Nullable<CurrentRanges>();

        /// <summary>
        /// Possible buggy current range stored when change an applied current range with SetCompatibleAppliedRange for LIMP and MP techniques
        /// </summary>
        public Nullable<CurrentRanges> OriginalAppliedCurrentRange
        {
            get => this.originalAppliedCurrentRange;
            set => this.originalAppliedCurrentRange = value;
        }

        /// <inheritdoc />
        public void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
        {
            // Chooses a range from the stored level currents. OriginalAppliedCurrentRange
            // is left untouched so the requested range can still be restored.
            this.appliedCurrentRange = PotentiometricExtensions.DetermineOptimalAppliedCurrentRange((IPotentiometric)this, this.Levels.GetLevelFloatValues("Level"), capabilities);
        }

        /// <inheritdoc />
        public void SetCompatibleAppliedRange(DeviceCapabilities capabilities)
        {
            // The range is chosen silently first and a single change is then raised for
            // AppliedCurrentRange, so there is one notification even though the field was assigned
            // directly.
            this.SetCompatibleAppliedRangeSilent(capabilities);
            this.OnPropertyChanged<CurrentRange>(() => this.AppliedCurrentRange);
        }

        /// <summary>
        /// Adds no behaviour of its own and only forwards to the base implementation.
        /// </summary>
        public override void SetMethodParameterInputLimit<T>(PropertyInfo propertyInfo, T inputLimitValue, DeviceCapabilities capabilities)
        {
            base.SetMethodParameterInputLimit<T>(propertyInfo, inputLimitValue, capabilities);
        }

        /// <summary>
        /// The current.
        /// </summary>
        public float Current
        {
            get => this.current;
            set => this.current = value;
        }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // The extra checks only add to the errors that the base validation returns.
            List<MethodError> methodErrorList = base.Validate(capab, isVersusOCP);
            // Applies only when potential ranging is automatic (maximum differs from minimum). For
            // example, an IntervalTime of 0.01 s gives 100 Hz, which is reported if
            // MaxSamlingRateAutoRanging is 50.
            if (this.RangingPotential.MaximumPotentialRange != this.RangingPotential.MinimumPotentialRange && 1f / this.IntervalTime > capab.MaxSamlingRateAutoRanging)
                methodErrorList.Add(new MethodError("The samplerate is to high for auto ranging. When using auto ranging the max sample rate is " + capab.MaxSamlingRateAutoRanging.ToString() + " Hz", enumTechniqueParameter.IntervalTime, false));
            // Errors from the shared potentiometric bandwidth check for the applied current range
            // are appended last.
            methodErrorList.AddRange((IEnumerable<MethodError>)PotentiometricExtensions.ValidateAppliedRangeBandwidth((IPotentiometric)this, capab));
            return methodErrorList;
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            List<(string, bool, int, int)> valueTupleList = new List<(string, bool, int, int)>();
            // Two MethodSCRIPT variables are listed: potential first with the flag true, and
            // current second with the flag false.
            valueTupleList.Add((parameters.PotentialVariable, true, 0, 1));
            valueTupleList.Add((parameters.CurrentVariable, false, 1, 0));
            return (IEnumerable<(string, bool, int, int)>)valueTupleList;
        }
    }
}
