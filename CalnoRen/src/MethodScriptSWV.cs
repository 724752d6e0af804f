/*
 * Builds the square wave voltammetry script from a SquareWave method. It adds forward and reverse
 * current variables to the inherited ones. It then resolves the begin and end potentials and hands
 * all arguments to the shared SetMethodLoop for the measurement stage.
 */
namespace CalnoRen
{
    using System.Collections.Generic;
    using CalnoRen.Devices;
    using CalnoRen.Techniques;

    public class MethodScriptSWV : MethodScriptPotentialScanMethod
    {
        public MethodScriptSWV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private new SquareWave Method => base.Method as SquareWave;

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> variables = base.TechniqueSpecificVariables();
            variables.Add(Parameters.ForwardCurrentVariable);
            variables.Add(Parameters.ReverseCurrentVariable);
            return variables;
        }

        protected override void SetMethodLoop()
        {
            // Parses as versus-OCP-and-indexed ? (ForEditor ? OCP variable 0 : converted
            // versus-OCP begin) : converted plain begin. This lets the editor form reference a
            // script variable, not a fixed number.
            var beginPotential = IsVersusOCP && Method.OCPUseIndexedPar(0) ? ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(Method.VersusOCPBeginPotential) : ConvertValue(Method.BeginPotential);
            // Same choice as the begin potential, using OCP indexed parameter and variable 1.
            var endPotential = IsVersusOCP && Method.OCPUseIndexedPar(1) ? ForEditor ? Parameters.VsOCPVariables[1] : ConvertValue(Method.VersusOCPEndPotential) : ConvertValue(Method.EndPotential);
            // Output variables come first, then begin, end, step potential, pulse amplitude and
            // frequency.
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.SquareWaveVoltammetry,
                new[]
                {
                    Parameters.PotentialVariable,
                    Parameters.CurrentVariable,
                    Parameters.ForwardCurrentVariable,
                    Parameters.ReverseCurrentVariable,
                    beginPotential,
                    endPotential,
                    ConvertValue(Method.StepPotential),
                    ConvertValue(Method.PulseAmplitude),
                    ConvertValue(Method.Frequency)
                },
                true,
                null,
                MeasurementLoopStages.Measurement);
        }
    }
}
