/*
 * Turns a cyclic voltammetry method into MethodScript lines by overriding the potential-scan
 * hooks. Switching the cell on or off also toggles iR compensation. VsOCPValues lists vertex 1,
 * vertex 2 and then the begin potential, so the begin potential uses OCP index 2 and the vertices
 * use 0 and 1. The loop command takes begin and vertex potentials, step and scan rate. A
 * scan-count argument is appended only when nScans exceeds 1. Current limits with the Reverse
 * action are written only for EmStatPico devices.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static CalnoRen.MethodScript;

namespace CalnoRen
{
    /// <summary>
    /// Helper handling all the MethodScript conversion for CyclicVoltammetry method.
    /// </summary>
    public class MethodScriptCV : MethodScriptPotentialScanMethod
    {
        public MethodScriptCV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }


        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                // iR compensation is enabled before the potential and cell-on lines. When the cell
                // is turned off the order is reversed, with cell-off first and compensation
                // disabled afterwards.
                ToggleiRCompensation();
                // This uses OCP index 2 for the begin potential because of the VsOCPValues order.
                // A non-NaN value overrides BeginPotential when the versus-OCP branch is not
                // taken.
                string cpb = vsOCP && Method.OCPUseIndexedPar(2) ? (ForEditor ? Parameters.VsOCPVariables[2] : MethodScript.ConvertValue((double)(Method as CyclicVoltammetry).VersusOCPBeginPotential)) : (float.IsNaN(value) ? MethodScript.ConvertValue((double)Method.BeginPotential) : MethodScript.ConvertValue((double)value));
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, cpb, _indentation));
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
                ToggleiRCompensation(false);
            }
        }

        protected override void SetEquilabration()
        {
            if (Method.UseStirrer)
            {
                SetStirrer(false);
            }

            var cpb = IsVersusOCP && Method.OCPUseIndexedPar(2) ? (ForEditor ? Parameters.VsOCPVariables[2] : MethodScript.ConvertValue((double)(Method as CyclicVoltammetry).VersusOCPBeginPotential)) : (MethodScript.ConvertValue((double)(Method as CyclicVoltammetry).BeginPotential));

            // With zero or negative equilibration time, no trigger or potential is emitted,
            // although cpb is still computed above.
            if (Method.EquilibrationTime > 0)
            {
                //if equilibration time is set

                SetDigitalTrigger(Method.UseTriggerOnEquil, Method.TriggerValueOnEquil);
                ApplyPotential(Method.EquilibrationTime, float.NaN, MeasurementLoopStages.Equilibration, false, cpb, true);
            }
        }

        /// <summary>
        /// The order here fixes the OCP indices used throughout the class: 0 for vertex 1, 1 for
        /// vertex 2 and 2 for the begin potential.
        /// </summary>
        protected override float[] VsOCPValues => new[] { (Method as CyclicVoltammetry).Vtx1Potential, (Method as CyclicVoltammetry).Vtx2Potential, (Method as CyclicVoltammetry).BeginPotential };

        protected override void SetMethodLoop()
        {
            string cpb = IsVersusOCP && Method.OCPUseIndexedPar(2) ? (ForEditor ? Parameters.VsOCPVariables[2] : MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).VersusOCPBeginPotential))) : (MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).BeginPotential)));
            string cv1 = IsVersusOCP && Method.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).VersusOCPVtx1Potential))) : (MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).Vtx1Potential)));
            string cv2 = IsVersusOCP && Method.OCPUseIndexedPar(1) ? (ForEditor ? Parameters.VsOCPVariables[1] : MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).VersusOCPVtx2Potential))) : (MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).Vtx2Potential)));

            // The array gets an eighth slot only for more than one scan. For example, nScans 3
            // gives 8 entries, with vars[7] formatted from a StringTable entry with 3. nScans of 1
            // or less gives 7 entries.
            string[] vars = new string[(Method as CyclicVoltammetry).nScans > 1 ? 8 : 7];
            vars[0] = Parameters.PotentialVariable;
            vars[1] = Parameters.CurrentVariable;
            vars[2] = cpb;
            vars[3] = cv1;
            vars[4] = cv2;
            vars[5] = MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).StepPotential));
            vars[6] = MethodScript.ConvertValue((double)((Method as CyclicVoltammetry).Scanrate));

            if ((Method as CyclicVoltammetry).nScans > 1)
            {
                vars[7] = string.Format(StringTable.Get(-932547654), (Method as CyclicVoltammetry).nScans);
            }

            SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.CyclicVoltammetry, vars, true, null, MeasurementLoopStages.Measurement);
        }

        protected override void SetLimits(bool inMeasurement)
        {
            // On other devices this override writes no limits at all, and inMeasurement is not
            // consulted.
            if (Capabilities is EmStatPicoCapabilities)
            {
                _limitFactor = 1e-6f;//Picostat: set limit and unit to µA
                SetLimits(Parameters.CurrentVariable, MethodScript.LimitAction.Reverse);//Set current limit
            }
        }
    }
}
