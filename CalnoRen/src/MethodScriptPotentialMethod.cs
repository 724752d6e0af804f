/*
 * Base for MethodSCript scripts of potential techniques. It appends the current and potential
 * variable names to the inherited technique variables. For extra measured variables it calls the
 * shared overload with the fixed value 4 and passes that call's script lines back out.
 */
using CalnoRen.Comm;
using CalnoRen.Devices;
using System.Collections.Generic;

namespace CalnoRen
{
    public abstract class MethodScriptPotentialMethod : MethodScript
    {
        public MethodScriptPotentialMethod(Method method, MethodScriptDeviceCapabilities capabilities, ClientConnectionMS connMS) : base(method, capabilities, false, connMS)
        {
        }

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> variables = base.TechniqueSpecificVariables();
            variables.Add(Parameters.CurrentVariable);
            variables.Add(Parameters.PotentialVariable);
            return variables;
        }

        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            string[] variables = MeasureExtraVariable(4f, out scriptLines);
            return variables;
        }
    }
}
