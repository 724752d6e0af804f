/*
 * Generates the MethodScript for multistep amperometry by writing one chronoamperometry loop per
 * potential level, with an optional digital trigger before each loop. The first pass over the
 * levels is written inline, and the first level's duration is extended by one interval. Further
 * cycles are either written inline once more or wrapped in a generic loop. A level counter
 * advances each time a level is written, and SetLimits uses it to pick the level whose current
 * limits apply. When either charge limit is enabled, charge variables are declared, initialised
 * and updated.
 */
using System.Collections.Generic;

namespace CalnoRen
{
    public class MethodScriptMSA : MethodScriptPotentialTimeMethod
    {
        public MethodScriptMSA(Method method, Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Null when Method is not a MultistepAmperometry, so every member below assumes that
        /// technique.
        /// </summary>
        private Techniques.MultistepAmperometry MSA { get { return Method as Techniques.MultistepAmperometry; } }

        protected override void ReinitializeState()
        {
            // Cleared so a regenerated script matches limits starting from the first level again.
            _levelIndex = 0;
            base.ReinitializeState();
        }

        /// <summary>
        /// Maps the count of levels written so far onto the Levels list, e.g. 3 levels and
        /// _levelIndex 4 gives level 1. Needs at least one level, since the modulo divides by
        /// Levels.Count.
        /// </summary>
        private int LevelIndex { get { return _levelIndex == 0 ? 0 : (_levelIndex % MSA.Levels.Count); } }

        protected override List<string> TechniqueSpecificVariables()
        {
            var variables = base.TechniqueSpecificVariables();

            variables.Add(Parameters.IndexVariable);
            // The charge and previous-current variables are only needed when a charge limit can be
            // checked.
            if (MSA.UseChargeLimitMax || MSA.UseChargeLimitMin)
            {
                variables.Add(Parameters.ChargeVariable);
                variables.Add(Parameters.PreviousCurrentValue);
            }

            return variables;
        }

        /// <summary>
        /// Overridden as empty so no single start trigger is written; SetMultistepAmperometry
        /// writes each level's own trigger instead.
        /// </summary>
        protected override void SetDigitalTriggerOnStart()
        {
            //should be set in SetMethodLoop before the ca.
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _levelIndex = 0;
        protected override void InitCalculatedVariables(MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            InitChargeVariables(Method as Techniques.IChargeLimits);
            base.InitCalculatedVariables(currentMeasurementLoopStage);
        }

        protected override void UpdateCalculatedVariables(MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            UpdateChargeVariable(Method as Techniques.IChargeLimits);
            base.UpdateCalculatedVariables(currentMeasurementLoopStage);
        }

        /// <summary>
        /// Levels must hold at least one entry. Cycle counts trace as follows: nCycles 1 writes one
        /// pass, 2 writes two inline passes, and 4 writes one inline pass plus a generic loop
        /// repeating the levels 3 times.
        /// </summary>
        protected override void SetMethodLoop()
        {
            //Starting level
            SetMultistepAmperometry(MSA, MSA.Levels[0], true);

            for (int i = 1; i < MSA.Levels.Count; i++)
            {
                SetMultistepAmperometry(MSA, MSA.Levels[i], false);
            }

            //if more than one cycle, set the rest
            if (MSA.nCycles == 2)
            {
                SetLevelsCycle();
            }
            else if (MSA.nCycles > 2)
            {
                SetGenericLoop(SetLevelsCycle, MSA.nCycles - 1);
            }
        }

        private void SetLevelsCycle()
        {
            foreach (Techniques.EILevel level in MSA.Levels)
            {
                SetMultistepAmperometry(MSA, level, false);
            }
        }

        /// <summary>
        /// The loop parameters are potential variable, current variable, level potential, interval
        /// and duration. On the start level the duration gains one interval, e.g. 5 s at a 0.1 s
        /// interval becomes 5.1 s.
        /// </summary>
        private void SetMultistepAmperometry(Techniques.MultistepAmperometry MSA, Techniques.EILevel level, bool isStart)
        {
            var param = new string[] { Parameters.PotentialVariable,
                                       Parameters.CurrentVariable,
                                       MethodScript.ConvertValue(level.Level),
                                       MethodScript.ConvertValue(MSA.IntervalTime),
                                       MethodScript.ConvertValue(isStart ? level.Duration + MSA.IntervalTime : level.Duration) };

            SetDigitalTrigger(level.UseTriggerOnStart, level.TriggerValueOnStart);
            SetMethodLoop(Devices.MethodScriptDeviceCapabilities.MSCommands.ChronoAmperometry, param, true, null, MethodScript.MeasurementLoopStages.Measurement);
            // Counts script levels written, not levels run; levels inside a generic loop are
            // written once.
            _levelIndex++;
        }//end of SetMultistepAmperometry

        protected override void SetLimits(bool inMeasurement)
        {
            // Sets the limit factor to 0.000001 before any current limit below is registered.
            _limitFactor = 0.000001f;
            SetLimits(Parameters.CurrentVariable, MethodScript.LimitAction.Abort);
            if (inMeasurement)
            {
                var curLevel = MSA.Levels[LevelIndex];

                if (MSA.UseLimits)
                {
                    // Per-level current limits use Break, while the charge limits below use Abort.
                    if (curLevel.UseMaxLimit) SetLimits(Parameters.CurrentVariable, curLevel.MaxLimit, Resources.Strings.AppliedCellBreakcircuitGoto, MethodScript.LimitAction.Break);
                    if (curLevel.UseMinLimit) SetLimits(Parameters.CurrentVariable, curLevel.MinLimit, Resources.Strings.AppliedCellBreakcircuitGoto, MethodScript.LimitAction.Break);
                }

                if (MSA.UseChargeLimitMax) SetLimits(Parameters.ChargeVariable, MSA.ChargeLimitMax, Resources.Strings.AppliedCellBreakcircuitGoto, MethodScript.LimitAction.Abort);
                if (MSA.UseChargeLimitMin) SetLimits(Parameters.ChargeVariable, MSA.ChargeLimitMin, Resources.Strings.AppliedCellBreakcircuitGoto, MethodScript.LimitAction.Abort);
            }
        }//end of SetLimits
    }//end of class
}//end of namespace
