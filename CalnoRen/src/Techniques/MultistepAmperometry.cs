/*
 * Defines a multistep amperometry technique that adds optional minimum and maximum charge limits
 * to the Multistep base. The constructor creates two levels and subscribes to their change event.
 * Serialization appends four named charge-limit entries after the base fields, and deserialization
 * rescans the same text for those keys once the base has parsed it. MethodScript generation is
 * handed to MethodScriptMSA, and measurements are received as MultiPotTimeMeasMS objects, either
 * directly or after awaiting their measurement task. Validation adds sample-rate warnings for
 * autoranging and checks that each level duration is a multiple of the interval time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    public class MultistepAmperometry : Multistep, IChargeLimits
    {
        /// <summary>
        /// Passed to the base constructor together with the amperometry mode.
        /// </summary>
        public const int TechniqueNumber = 12;

        /// <summary>The name of the technique.</summary>
        public const string Name = "MultiStep Amperometry";

        /// <summary>The short name of the technique.</summary>
        public const string ShortName = "MA";

        /// <summary>The method ID of the technique.</summary>
        public const string MethodID = "ma";

        public MultistepAmperometry()
            : base(EnumMode.Amperometry, TechniqueNumber)
        {
            // The handler is attached right after the collection is created, so assigning a new
            // Levels object elsewhere would need the subscription repeated.
            this.Levels = new ELevels(2);
            this.Levels.LevelChanged += Levels_LevelChanged;
        }

        /// <summary>Returns the name of this instance.</summary>
        /// <returns>The name of the technique.</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>Returns the short name of this instance.</summary>
        /// <returns>The short name of the technique.</returns>
        public override string ToShortString()
        {
            return ShortName;
        }

        /// <summary>Returns the method ID of this instance.</summary>
        /// <returns>The method ID.</returns>
        public override string GetMethodID()
        {
            return MethodID;
        }

        /// <summary> Indication whether the charge limit of the current range should be used </summary>
        public bool UseChargeLimitMax { get => _useChargeLimitMax; set => SetField(ref _useChargeLimitMax, value, () => UseChargeLimitMax); }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _useChargeLimitMax = false;

        /// <summary> Indication whether the min charge limit of the current range should be used </summary>
        public bool UseChargeLimitMin { get => _useChargeLimitMin; set => SetField(ref _useChargeLimitMin, value, () => UseChargeLimitMin); }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _useChargeLimitMin = false;

        /// <summary> Charge Limit in C</summary>
        public float ChargeLimitMax { get => _chargeLimitMax; set => SetField(ref _chargeLimitMax, value, () => ChargeLimitMax); }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _chargeLimitMax = 0;

        /// <summary> Min Charge Limit in C</summary>
        public float ChargeLimitMin { get => _chargeLimitMin; set => SetField(ref _chargeLimitMin, value, () => ChargeLimitMin); }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _chargeLimitMin = 0;

        /// <summary>
        /// Base fields are written first, then the four charge-limit keys, which must stay
        /// identical to the cases in Deserialize.
        /// </summary>
        public override void Serialize(TextWriter tw)
        {
            base.Serialize(tw);
            ValueTextHelper.WriteNamedBool(tw, "ucl", UseChargeLimitMax);
            ValueTextHelper.WriteNamedBool(tw, "ucl2", UseChargeLimitMin);
            ValueTextHelper.WriteNamedFloat(tw, "cl", ChargeLimitMax);
            ValueTextHelper.WriteNamedFloat(tw, "cl2", ChargeLimitMin);
        }

        public override void Deserialize(string contents)
        {
            // The base parses the text first; the loop below scans every line again and picks out
            // only the four charge-limit keys, ignoring all others.
            base.Deserialize(contents);

            string variable = string.Empty;
            string value = string.Empty;
            var reader = new StringReader(contents);

            // Peek returns -1 at the end of the text, so every line is visited. A key that appears
            // twice keeps its last value, and a missing key leaves the current property value
            // unchanged.
            while (reader.Peek() > -1)
            {
                string line = reader.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref variable, ref value);

                switch (variable)
                {
                    case "ucl":
                        UseChargeLimitMax = ValueTextHelper.ParseBool(value);
                        break;
                    case "ucl2":
                        UseChargeLimitMin = ValueTextHelper.ParseBool(value);
                        break;
                    case "cl":
                        ChargeLimitMax = ValueTextHelper.ParseFloat(value);
                        break;
                    case "cl2":
                        ChargeLimitMin = ValueTextHelper.ParseFloat(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Generates methodscript from a method, see <see cref="Method.ToMethodScript(Devices.MethodScriptDeviceCapabilities, bool, ClientConnectionMS)"/>
        /// </summary>
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            // The returned script object receives this method instance, so it reads the current
            // levels and settings.
            return new MethodScriptMSA(this, capabilities, forEditor, connMS);
        }

        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
        {
            // The measurement object is constructed here and returned without being awaited.
            return new MultiPotTimeMeasMS(c, this, muxChannel, measType, measBuff);
        }

        public async override Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var measurement = new MultiPotTimeMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            // The measurement task is awaited before returning, unlike the synchronous overload.
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        #region Validate

        protected override List<Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            var parameters = GetBasePotentialRangeParameters(isVersusOCPStep);

            // potential ranges of steps
            for (int i = 0; i < Levels.Count; i++)
            {
                // A per-iteration copy is needed because all lambdas would otherwise share i and
                // read Levels[Levels.Count] after the loop, which is out of range.
                var locali = i;
                parameters.Add(() => (Levels[locali] as ELevel).Level);
            }

            return parameters;
        }

        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // For levels 0.1 and -0.3, min is -0.3 and max is 0.1. Enumerable.Min and Max throw on
            // an empty Levels collection.
            min = Levels.Min(a => a.Level);
            max = Levels.Max(a => a.Level);
        }

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            var error = base.Validate(capab, isVersusOCP);

            // Warns only when autoranging, meaning the maximum and minimum current ranges differ,
            // and the sample rate exceeds the device limit. For example, IntervalTime 0.001 gives
            // 1000 samples per second.
            if (this.Ranging.MaximumCurrentRange != this.Ranging.MinimumCurrentRange && (1f / this.IntervalTime) > capab.MaxSamlingRateAutoRanging)
            {
                error.Add(new MethodError("techn_maxSCR_warning", enumTechniqueParameter.IntervalTime, false));
            }

            // Applies the same check to the bipotentiostat working electrode. It requires the
            // device to have a bipot, this method to request BipotWE, and the device's mask for
            // this method ID to include it.
            if (capab.BiPotPresent && (ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE
                && capab.GetExtraValueMasks().ContainsKey(GetMethodID()) && (capab.GetExtraValueMasks()[GetMethodID()] & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE
                && BipotRanging.MaximumCurrentRange != BipotRanging.MinimumCurrentRange && (1f / this.IntervalTime) > capab.MaxSamlingRateAutoRanging)
            {
                error.Add(new MethodError("techn_maxSCR_warning2", enumTechniqueParameter.IntervalTime, false));
            }

            // The duration-multiple check runs only for capabilities that are not
            // CalnoRenCapabilities.
            if (!(capab is CalnoRenCapabilities))
                for (int s = 0; s < Levels.Count; s++)
                {
                    // The decimal casts avoid binary floating-point remainders such as 0.3 % 0.1
                    // not being zero. For a duration of 0.25 and an interval of 0.1, the remainder
                    // is 0.05, so an error is added. An IntervalTime of zero makes the decimal
                    // remainder throw DivideByZeroException.
                    if ((decimal)Levels[s].Duration % (decimal)IntervalTime != 0)
                    {
                        // For Chronocoulometry, step 0 is labelled "potential" and later steps
                        // "Base potential".
                        var errorstring = (this is Chronocoulometry ? (s == 0 ? "potential" : "Base potential") : "equilibrium potential");
                        var secondstring = (this is Chronocoulometry ? "quiet time" : "base time");
                        // The step number is shown one-based, and the reported duration is rounded
                        // down to a whole number of intervals. In the example above, floor(2.5) ×
                        // 0.1 gives 0.2 s.
                        error.Add(new MethodError(string.Format("The ({0}) {2} duration for Step {1} is not an integer multiple of the measurement interval time. The {2} duration has been adjusted to {3} s.", errorstring, s + 1, secondstring, Math.Floor((decimal)Levels[s].Duration / (decimal)IntervalTime) * (decimal)IntervalTime), enumTechniqueParameter.IntervalTime, false));
                    }
                }

            return error;
        }

        #endregion

        #region MethodScript Methods

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            // Each tuple holds a variable name, a cell-on flag and two mask values.
            var vars = new List<(string type, bool cell_on, int stdMsk, int fastMsk)>();
            // The potential variable is listed with the cell flag false and both masks 0, while
            // the current variable follows with the cell flag true and both masks 1.
            vars.Add((parameters.PotentialVariable, false, 0, 0));
            vars.Add((parameters.CurrentVariable, true, 1, 1));
            return vars;
        }
        #endregion
    }
}
