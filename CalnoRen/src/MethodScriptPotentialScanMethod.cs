using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    ///<summary>The abstract class for switchable Electrochemical scans.
    ///</summary>
    public abstract class MethodScriptPotentialScanMethod : MethodScriptScanMethod
    {
        protected MethodScriptPotentialScanMethod(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>Shorthand for <see cref="Method"/> cast to <see cref="PotentialMethod"/>.</summary>
        private PotentialMethod PotentialScanMethod { get => Method as PotentialMethod; }

        /// <summary>Gets the begin and end potentials for vs OCP measurements.</summary>
        protected override float[] VsOCPValues { get => new[] { PotentialScanMethod.BeginPotential, PotentialScanMethod.EndPotential }; }

        /// <summary>
        /// Sets the range for the current and potential measurements.
        /// </summary>
        /// <param name="iRanging">The current range.</param>
        /// <param name="eRanging">The potential range.</param>
        /// <param name="isPretreatment"></param>
        /// <param name="isVsOCP"></param>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            // Pretreatment sets only the current range and leaves the potential range as it is.
            if (isPretreatment)
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));//Pretreatment is done measuring current
            }
            else if (isVsOCP)
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));

                // Versus OCP measurements start with the WE and RE at 0V.
                //  MethodScript will switch the range instantly when meaning RE goes to a lower range initially
                // After setting the CR, the OCP is measured, then it is set to fixed range.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Capabilities.SupportedPotentialRanges.Min(), Capabilities.SupportedPotentialRanges.Max(), Capabilities.SupportedPotentialRanges.Max(), Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            }
            else
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));

                // To ensure we have sufficient range for the start potential, the range of RE is set to the maximum for autoranging methods
                if ((Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE
                    && (Capabilities.GetSupportedExtraValues(Method) & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE
                    && !IncludeVersusOCP)//Don't set if add versus OCP is enabled, OCP range settings take over
                {
                    // The RE range is set to maximum only when three things hold: the method asks
                    // for the RE extra value, the device supports it, and versus OCP is not
                    // included.
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Capabilities.SupportedPotentialRanges.Max(), Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                }
                else if (IncludeVersusOCP)
                {
                    // With versus OCP included, the requested potential range applies instead.
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                }
            }
        }

        /// <summary>
        /// Generates a Script line that turns the cell on, with a specific applied potential. Or turns the cell off.
        /// </summary>
        /// <param name="cellOn">Set cell on.</param>
        /// <param name="value">The potential to set the cell to if present.</param>
        /// <param name="vsOCP">Set cell versus the measured open circuit potential.</param>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                // Compensation is toggled on before the cell turns on, and only toggled off after
                // the cell turns off.
                ToggleiRCompensation();

                // Precedence: a versus-OCP start with an indexed parameter wins, then an explicit
                // value, then BeginPotential when value is NaN. In editor mode the first
                // VsOCPVariables entry is used instead of a converted number.
                var potential = (vsOCP && Method.OCPUseIndexedPar(0)) ? (ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(PotentialScanMethod.VersusOCPBeginPotential, 0)) :
                    float.IsNaN(value) ? MethodScript.ConvertValue(PotentialScanMethod.BeginPotential, 0) : MethodScript.ConvertValue(value, 0);

                // The potential is set before the cell is switched on, so the cell starts at this
                // potential rather than at whatever was set last.
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, potential, _indentation));
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
                ToggleiRCompensation(false);
            }
        }

        /// <summary>
        /// Commands to perform the Equilibration procedure. 
        /// If stirrer block ends with stirrer off, if trigger is used also adds the trigger line (GPIOS)
        /// </summary>
        protected override void SetEquilabration()
        {
            if (Method.UseStirrer)
            {
                // This runs before the time check, so the stirrer line is written even when
                // EquilibrationTime is zero.
                SetStirrer(false);
            }

            // A zero or negative time skips both the trigger and the applied potential.
            if (Method.EquilibrationTime > 0)
            {
                // This makes the same choice as SetCell, but it is keyed on IsVersusOCP and takes
                // no explicit value. Outside versus OCP it is always BeginPotential.
                var beginPotentialStr = IsVersusOCP && PotentialScanMethod.OCPUseIndexedPar(0) ? (ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(PotentialScanMethod.VersusOCPBeginPotential, 0)) : MethodScript.ConvertValue(PotentialScanMethod.BeginPotential, 0);

                // The trigger line is written before the equilibration step.
                SetDigitalTrigger(Method.UseTriggerOnEquil, Method.TriggerValueOnEquil);

                // The potential goes in as preformatted text, with NaN as the numeric value.
                ApplyPotential(Method.EquilibrationTime, float.NaN, MethodScript.MeasurementLoopStages.Equilibration, false, beginPotentialStr, true);
            }
        }
    }
}
