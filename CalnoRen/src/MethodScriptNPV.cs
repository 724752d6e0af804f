/*
 * Writes the normal pulse voltammetry loop command of a MethodScript from a NormalPulse method:
 * begin and end potential, step potential, pulse time and scan rate, after the potential and
 * current variable names.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;


namespace CalnoRen
{
    public class MethodScriptNPV : MethodScriptPotentialScanMethod
    {
        public MethodScriptNPV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private NormalPulse GetNormalPulseMethod()
        {
            return (Method as NormalPulse);
        }

        protected override void SetMethodLoop()
        {
            // When measuring versus OCP and that index is flagged for OCP, the editor gets the
            // matching OCP variable name and other scripts get the versus-OCP potential converted;
            // otherwise the plain potential is converted. The same rule applies to the end
            // potential on the next line.
            string arg = IsVersusOCP && GetNormalPulseMethod().OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(GetNormalPulseMethod().VersusOCPBeginPotential)) : ConvertValue(GetNormalPulseMethod().BeginPotential);
            string arg2 = IsVersusOCP && GetNormalPulseMethod().OCPUseIndexedPar(1) ? (ForEditor ? Parameters.VsOCPVariables[1] : ConvertValue(GetNormalPulseMethod().VersusOCPEndPotential)) : ConvertValue(GetNormalPulseMethod().EndPotential);
            string[] array = new string[7]
            {
                Parameters.PotentialVariable,
                Parameters.CurrentVariable,
                arg,
                arg2,
                ConvertValue(GetNormalPulseMethod().StepPotential),
                ConvertValue(GetNormalPulseMethod().PulseTime),
                ConvertValue(GetNormalPulseMethod().Scanrate)
            };
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.NormalPulseVoltammetry, array, true);
        }
    }
}
