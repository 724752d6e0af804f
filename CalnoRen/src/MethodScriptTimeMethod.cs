/*
 * Base for time-based techniques: adds current and potential variables to the shared list, and
 * measures the extra variable with the fixed value 4f, like the scan base but without its
 * time-variable override.
 */
namespace CalnoRen
{
    using System.Collections.Generic;

    public abstract class MethodScriptTimeMethod : MethodScript
    {
        protected MethodScriptTimeMethod(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> variables = base.TechniqueSpecificVariables();
            variables.Add(Parameters.CurrentVariable);
            variables.Add(Parameters.PotentialVariable);
            return variables;
        }

        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            string[] result = MeasureExtraVariable(4f, out scriptLines);
            return result;
        }
    }
}
