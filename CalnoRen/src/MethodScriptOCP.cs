/*
 * Generates the MethodScript for open-circuit potentiometry in two modes. In the normal mode, a
 * single potential loop is written and the base packet is sent. In the alternating multiplexer
 * mode, TechniqueSpecificArrays points Parameters.MuxChannelArray at the charge variable's name
 * and declares it as an array with one slot per selected channel. SetMethodLoop and SendPacket
 * then read that shared name, and the packet sends each array element in a generic loop. Current
 * ranging is automatic, capped by GetAutoRange. In both modes, the only limit registered is on
 * potential.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    public class MethodScriptOCP : MethodScriptPotentialTimeMethod
    {
        public MethodScriptOCP(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private Techniques.OpenCircuitPotentiometry OCP { get { return Method as Techniques.OpenCircuitPotentiometry; } }

        protected override bool SupportsEquilibration
        {
            get { return false; }
        }

        protected override List<string> TechniqueSpecificVariables()
        {
            // Builds its own list without calling the base method.
            List<string> variables;

            if (this.Method.MuxMethod != MuxMethod.Alternatingly)
            {
                variables = new List<string>();

                // A current variable is only declared when IncludePretreatment is true, the same
                // condition SetInputRange uses to take the pretreatment range path.
                if (IncludePretreatment)
                    variables.Add(Parameters.CurrentVariable);

                variables.Add(Parameters.PotentialVariable);
            }
            else
            {
                // In alternating mode the potential variable is only declared when HasPretreatment
                // is true, since the measurement writes into the channel array instead.
                variables = new List<string> { Parameters.IndexVariable, Parameters.Temp2Variable };

                if (HasPretreatment)
                    variables.Add(Parameters.PotentialVariable);
            }

            return variables;
        }

        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            var defVar = base.TechniqueSpecificArrays();

            if (this.Method.MuxMethod == MuxMethod.Alternatingly)
            {
                // Overwrites the shared Parameters.MuxChannelArray name. SetMethodLoop and
                // SendPacket use that name in alternating mode, so they depend on this assignment.
                Parameters.MuxChannelArray = Parameters.ChargeVariable;
                defVar.Add((Parameters.MuxChannelArray, this.Method.MaxMuxChannelSelected));
            }

            return defVar;
        }

        /// <summary>
        /// Starts from the last entry of SupportedRanges. It switches to the technique's applied
        /// current range only when both the device's mask for this method ID and the method's own
        /// ExtraValueMsk contain CurrentExtraWE.
        /// </summary>
        private CurrentRange GetAutoRange()
        {
            CurrentRange maxRange = this.Capabilities.SupportedRanges.Last();

            var msmasks = this.Capabilities.GetExtraValueMasks();
            if ((msmasks[this.Method.GetMethodID()] & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE &&
                (this.Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
                maxRange = OCP.AppliedCurrentRange;

            return maxRange;
        }

        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            if (IncludePretreatment)
            { //set for the pretreatement
                // Passes isPretreatment true and isVsOCP false regardless of the arguments given.
                base.SetInputRange(iRanging, eRanging, true, false);
            }
            else
            { //full range
                // Without pretreatment, both the WE-RE potential and the current are set to auto
                // ranging, with current capped by GetAutoRange.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.RangingPotential, this.Capabilities, this._indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetAutoRange(), this.Capabilities, this._indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            }
        }//end of SetInputRange method

        protected override void SetPretreatment(bool resetERanging = true)
        {
            base.SetPretreatment(false); //no need to reset ERanging since it's done when setInputrange
            // After the base pretreatment, the measurement's potential and current auto ranging
            // are written again, the same lines SetInputRange writes without pretreatment.
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.RangingPotential, this.Capabilities, this._indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetAutoRange(), this.Capabilities, this._indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
        }

        protected override void SetMethodLoop()
        {
            // Total time is run time plus one interval, e.g. 10 s at 0.5 s gives 10.5.
            var param = new List<string>()
            {
                Parameters.PotentialVariable,
                MethodScript.ConvertValue(OCP.IntervalTime),
                MethodScript.ConvertValue(OCP.RunTime + OCP.IntervalTime)
            };

            if (this.Method.MuxMethod != MuxMethod.Alternatingly)
            {
                SetMethodLoop(Devices.MethodScriptDeviceCapabilities.MSCommands.OpenCircuitPotentiometry, param.ToArray(), true, null, MethodScript.MeasurementLoopStages.Measurement);
            }
            else
            {
                // In alternating mode the potential variable is replaced by the channel array, and
                // two extra parameters are appended: "0 0" and ENABLEMUX with the selected channel
                // count.
                param[0] = Parameters.MuxChannelArray;
                param.Add("0 0");
                param.Add($"ENABLEMUX {this.Method.MaxMuxChannelSelected}");

                SetMethodLoop(Devices.MethodScriptDeviceCapabilities.MSCommands.OpenCircuitPotentiometryAlternatingMux, param.ToArray(), true, null, MethodScript.MeasurementLoopStages.Measurement);
            }
        }

        protected override void SendPacket(IEnumerable<string> variables)
        {
            if (this.Method.MuxMethod != MuxMethod.Alternatingly)
            {
                base.SendPacket(variables);
            }
            else
            {
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SendPacketHeader, _indentation));
                // Indentation is raised to nest the packet lines between header and trailer, and
                // must drop back before the trailer is written.
                _indentation++;
                if (AddTimeData)
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.TimeVariable, _indentation));

                void loopSendPacketMux()
                {
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SendPacketArray, Parameters.MuxChannelArray + "[" + Parameters.IndexVariable + "]", _indentation));
                }

                // Writes one send-array line inside a loop that repeats MaxMuxChannelSelected
                // times, indexing the channel array with the index variable.
                SetGenericLoop(loopSendPacketMux, this.Method.MaxMuxChannelSelected);
                _indentation--;
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SendPacketTrailer, _indentation));
            }
        }

        protected override void SetLimits(bool inMeasurement)
        {
            // Ignores inMeasurement and registers only an Abort limit on potential, with the limit
            // factor set to 1.
            _limitFactor = 1;
            SetLimits(Parameters.PotentialVariable, MethodScript.LimitAction.Abort);
        }
    }//end of class
}//end of namespace
