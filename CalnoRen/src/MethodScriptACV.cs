/*
 * Turns an AC voltammetry method into MethodScript lines by overriding the potential-scan hooks.
 * Each hook appends ScriptLines to the shared Builder at the current _indentation. The hooks cover
 * the measurement variables, autoranging, switching the cell on and off, equilibration and the
 * main loop command. The begin potential is resolved the same way in SetCell, SetEquilabration and
 * SetMethodLoop. In versus-OCP mode with OCP parameter 0 indexed, the editor script gets the
 * variable name Parameters.VsOCPVariables[0] and a device script gets the literal
 * VersusOCPBeginPotential. Otherwise the literal BeginPotential is used.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static CalnoRen.MethodScript;

namespace CalnoRen
{
    /// <summary>
    /// Helper handling all the MethodScript conversion for ACVoltammetry method.
    /// </summary>
    public class MethodScriptACV : MethodScriptPotentialScanMethod
    {
        public MethodScriptACV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Returns list of variables that will be included in the measurement packet.
        /// </summary>
        /// <returns>The variables.</returns>
        protected override List<string> TechniqueSpecificVariables()
        {
            // The base list comes first and the four AC-specific variables are appended to it.
            // These same four also fill positions 2 to 5 of the loop argument array built in
            // SetMethodLoop.
            List<string> variables = base.TechniqueSpecificVariables();
            variables.Add(Parameters.ExtraVariable);
            variables.Add(Parameters.ExtraVariable2);
            variables.Add(Parameters.RealImpedanceVariable);
            variables.Add(Parameters.ImaginaryImpedanceVariable);
            return variables;
        }

        /// <summary>
        /// Current autoranging lines are emitted in every branch, and only the potential ranging
        /// differs. A pretreatment in versus-OCP mode gets no potential ranging. This first branch
        /// wins even when isVsOCP is also true.
        /// </summary>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            if (isPretreatment && IncludeVersusOCP)
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            }
            else if (isVsOCP)
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                // In versus-OCP mode the potential autoranging spans every supported range, from
                // the smallest to the largest, and starts at the largest.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Capabilities.SupportedPotentialRanges.Min(), Capabilities.SupportedPotentialRanges.Max(), Capabilities.SupportedPotentialRanges.Max(), Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            }
            else
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            }
        }

        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                // The potential text is picked as follows. With vsOCP set and parameter 0 indexed,
                // it is the editor variable or the OCP begin potential. Otherwise a NaN value
                // falls back to BeginPotential, and any other value is used as given. For example,
                // value 0.2f with vsOCP false yields ConvertValue(0.2).
                string cpb = vsOCP && Method.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue((double)(Method as ACVoltammetry).VersusOCPBeginPotential)) : (float.IsNaN(value) ? MethodScript.ConvertValue((double)(Method as ACVoltammetry).BeginPotential) : MethodScript.ConvertValue((double)value));
                // The potential command is written before the cell-on command, so the script sets
                // the potential first.
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, cpb, _indentation));
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
            }
        }

        /// <summary>
        /// The stirrer is switched off whenever the method uses it. The trigger and the applied
        /// potential are emitted only for a positive EquilibrationTime, so zero or a negative time
        /// adds nothing after the stirrer line.
        /// </summary>
        protected override void SetEquilabration()
        {
            if (Method.UseStirrer)
            {
                SetStirrer(false);
            }

            if (Method.EquilibrationTime > 0)
            {
                // Unlike SetCell, there is no value override here. The begin potential is chosen
                // only by IsVersusOCP and OCP parameter 0.
                string cpb = IsVersusOCP && Method.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue((double)(Method as ACVoltammetry).VersusOCPBeginPotential)) : (MethodScript.ConvertValue((double)(Method as ACVoltammetry).BeginPotential));
                SetDigitalTrigger(Method.UseTriggerOnEquil, Method.TriggerValueOnEquil);
                // The equilibration is written as a timed potential at the begin potential, tagged
                // with the Equilibration stage.
                ApplyPotential(Method.EquilibrationTime, float.NaN, MeasurementLoopStages.Equilibration, false, cpb, true);
            }
        }

        protected override void SetMethodLoop()
        {
            string cpb = IsVersusOCP && Method.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue((double)((Method as ACVoltammetry).VersusOCPBeginPotential))) : (MethodScript.ConvertValue((double)((Method as ACVoltammetry).BeginPotential)));
            // The end potential follows the same rule as the begin potential, using OCP parameter
            // index 1.
            string cpe = IsVersusOCP && Method.OCPUseIndexedPar(1) ? (ForEditor ? Parameters.VsOCPVariables[1] : MethodScript.ConvertValue((double)((Method as ACVoltammetry).VersusOCPEndPotential))) : (MethodScript.ConvertValue((double)((Method as ACVoltammetry).EndPotential)));
            // The argument order is the six output variable names, then begin and end potential,
            // step, scan rate, sine amplitude and frequency. The last four are always literal
            // values, even in the editor.
            var vars = new[] { Parameters.PotentialVariable, Parameters.CurrentVariable, Parameters.ExtraVariable, Parameters.ExtraVariable2, Parameters.RealImpedanceVariable, Parameters.ImaginaryImpedanceVariable, cpb, cpe, MethodScript.ConvertValue((double)((Method as ACVoltammetry).StepPotential)), MethodScript.ConvertValue((double)((Method as ACVoltammetry).Scanrate)), MethodScript.ConvertValue((double)((Method as ACVoltammetry).SineWaveAmplitude)), MethodScript.ConvertValue((double)(Method as ACVoltammetry).Frequency) };
            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ACVoltammetry, vars, true, null, MeasurementLoopStages.Measurement);
        }
    }
}
