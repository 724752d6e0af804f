/*
 * Base for scan techniques: adds current and potential variables to the shared list and measures
 * the extra variable with the value 4f. In the measurement stage it handles the time variable
 * itself.
 */
namespace CalnoRen
{
    using System.Collections.Generic;

    public abstract class MethodScriptScanMethod : MethodScript
    {

        protected MethodScriptScanMethod(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        protected override List<string> TechniqueSpecificVariables()
        {
            var variables = base.TechniqueSpecificVariables();
            variables.Add(Parameters.CurrentVariable);
            variables.Add(Parameters.PotentialVariable);
            return variables;
        }

        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            // Delegates to the overload with the fixed value 4f.
            var result = MeasureExtraVariable(4f, out scriptLines);
            return result;
        }
        protected override void InsertTimeVariable(List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Other stages keep the base behaviour.
            if (currentMeasurementLoopStage != MeasurementLoopStages.Measurement)
            {
                base.InsertTimeVariable(variables, currentMeasurementLoopStage);
                return;
            }

            // In the measurement stage the base is skipped, and the time variable is appended only
            // when AddTimeData is set.
            if (!AddTimeData) return;
            variables.Add(Parameters.TimeVariable);
        }
    }
}
