/*
 * Generates the MethodScript loop for linear sweep voltammetry, sweeping potential and recording
 * current. SetMethodLoop resolves begin and end potentials and passes them with step and scan rate
 * to the base class; SetLimits aborts on the current variable.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;

namespace CalnoRen
{
    /// <summary>
    /// Command generation for LSV 
    /// </summary>
    public class MethodScriptLSV : MethodScriptPotentialScanMethod
    {
        public MethodScriptLSV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private LinearSweep LsvMethod() => Method as LinearSweep;

        protected override void SetMethodLoop()
        {
            // When the scan is versus OCP and index 0 uses the OCP parameter, an editor script
            // references the OCP variable by name while a device script gets the fixed versus-OCP
            // value; otherwise BeginPotential is used, and end applies this at index 1.
            string begin = IsVersusOCP && LsvMethod().OCPUseIndexedPar(0)
                                        ? ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(LsvMethod().VersusOCPBeginPotential)
                                        : ConvertValue(LsvMethod().BeginPotential);
            string end = IsVersusOCP && LsvMethod().OCPUseIndexedPar(1)
                                        ? ForEditor ? Parameters.VsOCPVariables[1] : ConvertValue(LsvMethod().VersusOCPEndPotential)
                                        : ConvertValue(LsvMethod().EndPotential);

            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.LinearSweepVoltammetry, new string[] {
                Parameters.PotentialVariable,
                Parameters.CurrentVariable,
                begin,
                end,
                ConvertValue(LsvMethod().StepPotential),
                ConvertValue(LsvMethod().Scanrate)
            });
        }

        protected override void SetLimits(bool inMeasurement)
        {
            _limitFactor = 1e-6f;
            SetLimits(Parameters.CurrentVariable,MethodScript.LimitAction.Abort);
        }
    }
}
