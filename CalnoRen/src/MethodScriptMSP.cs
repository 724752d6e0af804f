/*
 * Builds a MethodScript for multistep chronopotentiometry, where each current level becomes one
 * chronopotentiometry loop command with its own digital trigger. SetMethodLoop writes the first
 * pass through the levels separately, then writes the remaining passes either once or inside a
 * generic loop. A level counter is advanced for each written level and cleared by
 * ReinitializeState, and SetLimits uses it to choose which level's potential limits to apply.
 */
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System.Collections.Generic;
using System.Diagnostics;

namespace CalnoRen
{
    public class MethodScriptMSP : MethodScriptCurrentTimeMethod
    {
        /// <summary>
        /// Counts SetLevel calls across all passes, so it can run past Levels.Count;
        /// CurrentLevelIndex folds it back into the list.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int levelCounter;

        public MethodScriptMSP(Method method, MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS)
        {
        }

        private MultistepPotentiometry GetMultistepMethod()
        {
            return (Method as MultistepPotentiometry);
        }

        protected override void ReinitializeState()
        {
            // Reset first so that a rebuilt script starts its level count at zero.
            levelCounter = 0;
            base.ReinitializeState();
        }

        private int CurrentLevelIndex()
        {
            // Zero returns early without reading Levels; any other value wraps, e.g. 3 levels and
            // a counter of 4 give index 1.
            if (levelCounter == 0) return 0;
            return levelCounter % GetMultistepMethod().Levels.Count;
        }

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> result = base.TechniqueSpecificVariables();
            result.Add(Parameters.IndexVariable);
            return result;
        }

        //Digital trigger pin for the next measurement point is set within loop instead
        protected override void SetDigitalTriggerOnStart() { }

        protected override void SetMethodLoop()
        {
            // The first pass is written apart because its first level gets one extra interval of
            // duration. An nCycles of 2 adds one plain pass, larger counts hand SetCycle to a
            // generic loop with nCycles - 1 as its count, and 1 or less writes only the first
            // pass.
            SetFirstCycle(GetMultistepMethod());

            if (GetMultistepMethod().nCycles == 2)
            {
                SetCycle();
            }
            else if (GetMultistepMethod().nCycles > 2)
            {
                SetGenericLoop(SetCycle, GetMultistepMethod().nCycles - 1, false);
            }
        }

        private void SetCycle()
        {
            // Writes each level in list order by holding one back and writing the last after the
            // loop; no level here gets the extra interval.
            var lastLevel = default(EILevel);
            bool hasLastLevel = false;
            foreach (EILevel item in GetMultistepMethod().Levels)
            {
                if (hasLastLevel)
                    SetLevel(GetMultistepMethod(), lastLevel, false);
                lastLevel = item;
                hasLastLevel = true;
            }
            SetLevel(GetMultistepMethod(), lastLevel, false);
        }

        private void SetFirstCycle(MultistepPotentiometry experimentMSP)
        {
            SetLevel(experimentMSP, experimentMSP.Levels[0], true);
            for (int i = 1; i < experimentMSP.Levels.Count; i++)
            {
                SetLevel(experimentMSP, experimentMSP.Levels[i], false);
            }
        }

        private void SetLevel(MultistepPotentiometry pspro, EILevel item, bool extraSampleForPreviousLevel)
        {
            // Only the first level of the first pass has its duration grown by one interval, e.g.
            // 10 s with a 0.1 s interval becomes 10.1 s.
            string[] array = new string[5]
            {
                Parameters.PotentialVariable,
                Parameters.CurrentVariable,
                ConvertValue(item.Level, pspro.AppliedCurrentRange),
                ConvertValue(pspro.IntervalTime),
                ConvertValue((extraSampleForPreviousLevel ? (item.Duration + pspro.IntervalTime) : item.Duration))
            };
            SetDigitalTrigger(item.UseTriggerOnStart, item.TriggerValueOnStart);
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoPotentiometry, array, true);
            // Incremented after the loop command is written, so during that write the counter
            // still equals this level's overall position.
            levelCounter++;
        }

        protected override void SetLimits(bool inMeasurement)
        {
            _limitFactor = 1f;
            SetLimits(Parameters.PotentialVariable, MethodScript.LimitAction.Abort);
            // The level is picked by the counter modulo the level count; the abort limit above is
            // set whatever UseLimits holds.
            EILevel currentLevel = GetMultistepMethod().Levels[CurrentLevelIndex()];
            if (GetMultistepMethod().UseLimits)
            { 
                if (currentLevel.UseMaxLimit)
                    SetLimits(Parameters.PotentialVariable, currentLevel.MaxLimit, ">", MethodScript.LimitAction.Break);
                if (currentLevel.UseMinLimit)
                    SetLimits(Parameters.PotentialVariable, currentLevel.MinLimit, "<", MethodScript.LimitAction.Break);
            }
        }
    }
}
