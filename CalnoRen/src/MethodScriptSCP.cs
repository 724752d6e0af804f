/*
 * Builds the device script for stripping chronopotentiometry from a ChronoPotStripping method.
 * Pretreatment puts the device in high-speed mode and sets the bandwidth and ranges before the
 * shared pretreatment runs. The method loop emits one stripping command that writes into a
 * 4096-entry time array and four variables, then runs the finishing steps. Next it sends one
 * packet holding those four variables. Last, it loops over the array, sending one packet per entry
 * through SetSCPLoopBody.
 */
namespace CalnoRen
{
    using System.Collections.Generic;
    using CalnoRen.Devices;
    using CalnoRen.Techniques;

    public class MethodScriptSCP : MethodScriptCurrentTimeMethod
    {
        public MethodScriptSCP(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Shadows the base Method with the technique type; because of the `as` cast this is null
        /// when the base method is not a ChronoPotStripping.
        /// </summary>
        private new ChronoPotStripping Method => base.Method as ChronoPotStripping;

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> variables = base.TechniqueSpecificVariables();

            // IndexVariable addresses array entries in SetSCPLoopBody. Index2Variable is passed
            // both to the stripping command and to SetGenericLoop.
            variables.Add(Parameters.IndexVariable);
            variables.Add(Parameters.Index2Variable);
            variables.Add(Parameters.ExtraVariable);
            variables.Add(Parameters.ExtraVariable2);
            return variables;
        }

        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            // Replaces rather than extends the base list, unlike the variables override above, so
            // only this 4096-entry array is declared.
            return new List<(string, int)>() { (Parameters.AdditionalTimeDomainArray, 4096) };
        }

        protected override void SetPretreatment(bool resetERanging = true)
        {
            Builder.Add(ScriptLine.SetPGStatMode(MethodScript.PGStatModes.HighSpeed, _indentation));
            SetBandwidth(Method.Bandwidth);
            // The same AppliedCurrentRange is applied to both the applied-current and the
            // measured-current packet IDs.
            Builder.Add(RangeScriptLines.CreateRangeLine(Method.AppliedCurrentRange, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
            Builder.Add(RangeScriptLines.CreateRangeLine(Method.AppliedCurrentRange, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            // The potential range comes from the start range of RangingPotential.
            Builder.Add(RangeScriptLines.CreateRangeLine(Method.RangingPotential.StartPotentialRange, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));

            SetBasePretreatment(false); // no resetting range because it was set just now
        }

        protected override void SetMethodLoop()
        {
            // Arguments in order: the target array, three output variables, the current variable,
            // the stripping current converted within the applied current range, the end potential
            // and the measurement time.
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.StrippingChronopotentiometry,
                new[]
                {
                    Parameters.AdditionalTimeDomainArray,
                    Parameters.Index2Variable,
                    Parameters.ExtraVariable,
                    Parameters.ExtraVariable2,
                    Parameters.CurrentVariable,
                    ConvertValue(Method.Istrip, Method.AppliedCurrentRange),
                    ConvertValue(Method.EndPotential),
                    ConvertValue(Method.MeasurementTime)
                },
                _indentation));

            // Called straight after the stripping command, so the mode reset and the optional cell
            // and stirrer steps run before any data packet is sent.
            SetOnFinishedBody();

            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketHeader, _indentation));
            // Indentation is raised only for the packet's variable lines and lowered again before
            // the trailer, keeping header and trailer at the same level.
            _indentation++;

            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.Index2Variable, _indentation));
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.ExtraVariable, _indentation));
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.ExtraVariable2, _indentation));
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.CurrentVariable, _indentation));

            _indentation--;
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketTrailer, _indentation));

            // SetSCPLoopBody is handed over as the loop body, with Index2Variable as the loop
            // variable.
            SetGenericLoop(SetSCPLoopBody, Parameters.Index2Variable, false, true, true);
        }

        /// <summary>
        /// Returns no extra variable names and an empty script line list, so no extra measurement
        /// lines are added for this technique.
        /// </summary>
        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            scriptLines = new List<ScriptLine>();
            return System.Array.Empty<string>();
        }
        protected override void SetOnFinishedBody()
        {
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetPGStatMode, 3, _indentation)); // reset to normal speed mode
            // When the cell is not to stay on, only the mode reset above runs; otherwise idle
            // bandwidth, cell on at the standby potential, and the stirrer if enabled.
            if (Method.CellOnAfterMeasurement)
            {
                SetBandwidth(IdleBandwidth);
                SetCell(true, Method.StandbyPotential, false);
                if (Method.UseStirrer) SetStirrer(true);
            }
        }

        /// <summary>
        /// Emits one packet per loop pass: the current index, then the array entry at that index.
        /// </summary>
        private void SetSCPLoopBody()
        {
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketHeader, _indentation));
            _indentation++;

            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.IndexVariable, _indentation));
            // The entry's name is built by joining the array name, the opening index marker, the
            // index variable and the closing index marker.
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.AdditionalTimeDomainArray + Parameters.ArrayVariableIndex + Parameters.IndexVariable + Parameters.ArrayVariableIndex2, _indentation));

            _indentation--;
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketTrailer, _indentation));
        }
    }
}
