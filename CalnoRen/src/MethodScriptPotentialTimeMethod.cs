using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    ///<summary>The class for scans with a Potential and Time element, with switchable ranges.</summary>
    public abstract class MethodScriptPotentialTimeMethod : MethodScriptTimeMethod
    {
        protected MethodScriptPotentialTimeMethod(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// The range rules are identical to MethodScriptPotentialScanMethod.SetInputRange.
        /// Pretreatment sets current only. Versus OCP autoranges RE from the minimum to the
        /// maximum, starting at the maximum. Otherwise RE is set to maximum for the RE extra value,
        /// or to eRanging when versus OCP is included.
        /// </summary>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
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
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Capabilities.SupportedPotentialRanges.Max(), Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                }
                else if (IncludeVersusOCP)
                {
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                }
            }
        }

        /// <summary>
        /// Generates a Script line that turns the cell on, with a specific applied potential. Or turns the cell off.
        /// </summary>
        /// <param name="cellOn"></param>
        /// <param name="value"></param>
        /// <param name="vsOCP"></param>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                // Compensation goes on before the cell and off after it.
                ToggleiRCompensation();

                // Without a value, the cell starts at BeginPotential. vsOCP plays no part in this
                // choice.
                var potential = float.IsNaN(value) ? MethodScript.ConvertValue(Method.BeginPotential, 0) : MethodScript.ConvertValue(value, 0);
                // The potential is set first, so the cell switches on at it rather than at a
                // previous setting.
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
                // This is written before the time check, so it is emitted even when
                // EquilibrationTime is zero.
                SetStirrer(false);
            }

            // A zero or negative time adds neither trigger nor potential lines.
            if (Method.EquilibrationTime > 0)
            {
                // The trigger line comes before the equilibration step.
                SetDigitalTrigger(Method.UseTriggerOnEquil, Method.TriggerValueOnEquil);

                // Unlike the scan variant, the potential goes in as the numeric BeginPotential,
                // with an empty string.
                ApplyPotential(Method.EquilibrationTime, Method.BeginPotential, MethodScript.MeasurementLoopStages.Equilibration, true, string.Empty, true);
            }
        }
    }
}
