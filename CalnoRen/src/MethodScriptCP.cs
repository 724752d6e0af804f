/*
 * Builds MethodScript for chronopotentiometry from a Potentiometry method, with two paths selected
 * by Method.MuxMethod. The normal path uses the base packet variables, adding the charge variables
 * when a charge limit is on. The alternating-multiplexer path sends current and index instead. It
 * reuses the ChargeVariable name as a per-channel array, Parameters.MuxChannelArray, sized by
 * MaxMuxChannelSelected. That array name is assigned in TechniqueSpecificArrays and read later by
 * SetMethodLoop and SendPacket, so it must be set first in that mode. Charge variables are
 * initialised and updated before the base calculated variables.
 */
using System.Collections.Generic;
using System.Linq;
using static CalnoRen.MethodScript;
using CalnoRen.Techniques;
using CalnoRen.Devices;
using System.Diagnostics.CodeAnalysis;

namespace CalnoRen
{
    public class MethodScriptCP : MethodScriptCurrentTimeMethod
    {
        public MethodScriptCP(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }


        /// <summary>
        /// Returns list of variables that will be included in the measurement packet.
        /// </summary>
        /// <returns>The variables.</returns>
        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> variables;

            // In alternating mode the base list is discarded entirely, not extended.
            if (Method.MuxMethod != MuxMethod.Alternatingly)
            {
                variables = base.TechniqueSpecificVariables();

                // Add charge only if a limit is used
                bool useChargeLimits = (Method as Potentiometry).UseChargeLimitMax || (Method as Potentiometry).UseChargeLimitMin;

                if (useChargeLimits)
                {
                    variables.Add(Parameters.ChargeVariable);
                    variables.Add(Parameters.PreviousCurrentValue);
                }
            }
            else
            {
                variables = new List<string>() { Parameters.CurrentVariable, Parameters.IndexVariable };
                // The potential variable is kept in alternating mode only when a pretreatment is
                // present.
                if (HasPretreatment)
                    variables.Add(Parameters.PotentialVariable);
            }

            return variables;
        }

        /// <summary>
        /// Returns list of matrix variables that will be used.
        /// </summary>
        /// <returns>The matrix variables.</returns>
        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            List<(string name, int length)> matrixVariables = base.TechniqueSpecificArrays();

            if (Method.MuxMethod == MuxMethod.Alternatingly)
            {
                // The array name is assigned here and read later by SetMethodLoop and SendPacket.
                // Outside alternating mode it is never set in this class.
                Parameters.MuxChannelArray = Parameters.ChargeVariable;
                matrixVariables.Add((Parameters.MuxChannelArray, (int)Method.MaxMuxChannelSelected));
            }

            return matrixVariables;
        }

        protected override void SetMethodLoop()
        {
            // The argument order is potential, current, the applied current converted with its
            // range, the interval time, then run time plus one interval. For example, RunTime 10
            // and IntervalTime 0.1 give 10.1.
            var measVars = new List<string> { Parameters.PotentialVariable, Parameters.CurrentVariable,
                    ConvertValue((Method as Potentiometry).Current, (Method as Potentiometry).AppliedCurrentRange), ConvertValue((double)(Method as Potentiometry).IntervalTime), ConvertValue((double)((Method as Potentiometry).RunTime + (Method as Potentiometry).IntervalTime)) };

            if (Method.MuxMethod != MuxMethod.Alternatingly)
            {
                SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoPotentiometry, measVars.ToArray(), true, null, MeasurementLoopStages.Measurement);
            }
            else
            {
                // The first output slot becomes the channel array. Two StringTable entries are
                // then appended, the second formatted with the channel count, and the loop
                // switches to the alternating-mux command.
                measVars[0] = Parameters.MuxChannelArray;
                measVars.Add(StringTable.Get(-932544949));
                measVars.Add(string.Format(StringTable.Get(-932545201), Method.MaxMuxChannelSelected));
                SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoPotentiometryAlternatingMux, measVars.ToArray(), true, null, MeasurementLoopStages.Measurement);
            }

        }

        /// <summary>
        /// In alternating mode the packet is assembled by hand: header, then optional time, then
        /// one range-send line per channel, then current, then trailer. The indentation is raised
        /// around the body and lowered again before the trailer, and these two steps must stay
        /// balanced.
        /// </summary>
        protected override void SendPacket(IEnumerable<string> variables)
        {
            if (Method.MuxMethod != MuxMethod.Alternatingly)
            {
                base.SendPacket(variables);
            }
            else
            {
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketHeader, _indentation));
                _indentation++;

                if (AddTimeData)
                {
                    Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.TimeVariable, _indentation));
                }

                // SetGenericLoop repeats the lambda's line MaxMuxChannelSelected times. Each line
                // indexes MuxChannelArray with IndexVariable through the StringTable fragments.
                SetGenericLoop(
                    () => Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketRange, Parameters.MuxChannelArray + StringTable.Get(-932526030) + Parameters.IndexVariable + StringTable.Get(-932522661), _indentation)), (int)Method.MaxMuxChannelSelected, false);

                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable, Parameters.CurrentVariable, _indentation));

                _indentation--;
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SendPacketTrailer, _indentation));
            }
        }

        protected override void InitCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Charge variables are initialised before the base call. The explicit cast throws
            // InvalidCastException if Method does not implement IChargeLimits.
            InitChargeVariables((IChargeLimits)Method);

            base.InitCalculatedVariables(currentMeasurementLoopStage);
        }

        protected override void UpdateCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // The charge update runs before the base update, in the same order as the
            // initialisation.
            UpdateChargeVariable((IChargeLimits)Method);

            base.UpdateCalculatedVariables(currentMeasurementLoopStage);
        }

        protected override void SetLimits(bool inMeasurement)
        {
            // The factor is reset to 1 for the potential limit and raised to 1e-6 only before
            // charge limits. When a charge limit is used, it is still 1e-6 after this method
            // returns.
            _limitFactor = 1;
            SetLimits(Parameters.PotentialVariable, MethodScript.LimitAction.Abort);//Make sure correct potential variable is used (in case potential variable is index dependent)

            // Outside the measurement, when inMeasurement is false, only the potential limit is
            // written.
            if (inMeasurement)
            {
                if ((Method as Potentiometry).UseChargeLimitMax)
                {
                    _limitFactor = 1e-6f;
                    SetLimits(Parameters.ChargeVariable, (Method as Potentiometry).ChargeLimitMax, StringTable.Get(-932529315), MethodScript.LimitAction.Abort);
                }

                if ((Method as Potentiometry).UseChargeLimitMin)
                {
                    _limitFactor = 1e-6f;
                    SetLimits(Parameters.ChargeVariable, (Method as Potentiometry).ChargeLimitMin, StringTable.Get(-932545463), MethodScript.LimitAction.Abort);
                }
            }
        }
    }
}
