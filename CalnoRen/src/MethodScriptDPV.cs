/*
 * Builds the differential pulse voltammetry command for a MethodSCRIPT script by choosing the
 * begin and end potentials, either fixed or versus OCP, and passing them with the pulse settings
 * to the base class's loop builder.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;

namespace CalnoRen
{
    /// <summary>
    /// Class that generates a MethodSCRIPT Differential Pulse Voltammetry
    /// </summary>
    public class MethodScriptDPV : MethodScriptPotentialScanMethod
    {
        public MethodScriptDPV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// The as cast gives null when Method is not a DifferentialPulse.
        /// </summary>
        private DifferentialPulse DPVMethod => this.Method as DifferentialPulse;

        /// <summary>
        /// Generates the DPV
        /// </summary>
        protected override void SetMethodLoop()
        {
            // The begin potential comes from the versus-OCP setting only when scanning versus OCP
            // and index 0 is flagged; editor output then writes the variable name instead of a
            // number.
            string from = (IsVersusOCP && DPVMethod.OCPUseIndexedPar(0)) ?
                          (this.ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(DPVMethod.VersusOCPBeginPotential, 0)) :
                          MethodScript.ConvertValue(DPVMethod.BeginPotential, 0);

            // Same choice as for the begin potential, using index 1 and the end potential.
            string to = (IsVersusOCP && DPVMethod.OCPUseIndexedPar(1)) ?
                        (this.ForEditor ? Parameters.VsOCPVariables[1] : MethodScript.ConvertValue(DPVMethod.VersusOCPEndPotential, 0)) :
                        MethodScript.ConvertValue(DPVMethod.EndPotential, 0);

            // The order is the potential and current variables, then begin, end, step, pulse
            // potential, pulse time and scan rate.
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.DifferentialPulseVoltammetry,
                new string[] {
                    Parameters.PotentialVariable,
                    Parameters.CurrentVariable,
                    from,
                    to,
                    MethodScript.ConvertValue(DPVMethod.StepPotential, 0),
                    MethodScript.ConvertValue(DPVMethod.PulsePotential, 0),
                    MethodScript.ConvertValue(DPVMethod.PulseTime, 0),
                    MethodScript.ConvertValue(DPVMethod.Scanrate, 0)
                }, true, null, MethodScript.MeasurementLoopStages.Measurement);
        }
    }
}
