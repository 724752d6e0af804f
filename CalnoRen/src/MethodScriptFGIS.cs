using System.Collections.Generic;
using CalnoRen.Core;
using CalnoRen.Core.Techniques;
using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen
{
    /// <summary>
    /// Represents a method script file that is specifically used to generate MethodScript Fast Galvanostatic Impedance Spectroscopy (FGIS) scripts.
    /// This is a child of the parent <see cref="MethodScript" /> class specifically for FGIS scripts
    /// The following will outline on how a FGIS MethodScript will be genetared<para />
    /// 1. <see cref="FastImpedanceGstat.AddMethodSpecificDataProcesses(System.Collections.Generic.List{DataProcess}, List{ECCircuitParameter})"/>
    /// Is responsible for add the calculated<see cref="DataProcess"/>for MethodScript FGIS
    /// scripts. <see cref="DataProcessSetVariable" /> is commonly used here to create the
    /// postprocessing scripting that will be sent to the device<para />
    /// 2. <see cref="FastImpedanceGstat.UpdateParamsWithScriptGenerationSettings(MethodScriptSettings, bool, List{ECCircuitParameter})"/>
    /// Updates miscellaneous parameters defined in <see cref="MethodScriptSettings" />to_method
    /// parameters. Some parameters may need to be forced for accurate postprocessing and
    /// is only applicable for MethodScript <para />
    /// 3. <see cref="FastImpedanceGstat.GenerateMethodScript(MethodScriptSettings, bool, List{ECCircuitParameter})"/>
    /// Serves as the middleman that interfaces with the<see cref="MethodScript" />class
    /// in technique modules<para />
    /// </summary>
    /// <seealso cref="CalnoRen.MethodScriptGEIS" />
    public class MethodScriptFGIS : MethodScriptGEIS
    {
        public MethodScriptFGIS(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Resolves to null when Method is not a FastImpedanceGstat.
        /// </summary>
        private FastImpedanceGstat _fastImpedanceGstat => Method as FastImpedanceGstat;

        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> vars = new List<string>();
            vars.Add(Parameters.FrequencyVariable);
            vars.Add(Parameters.RealImpedanceVariable);
            vars.Add(Parameters.ImaginaryImpedanceVariable);
            // Current and potential are only declared when pretreatment or equilibration steps use
            // them.
            if (IncludePretreatment || Method.EquilibrationTime > 0)
            {
                vars.Add(Parameters.CurrentVariable);
                vars.Add(Parameters.PotentialVariable);
            }
            vars.Add(Parameters.TimeVariable);
            vars.Add(Parameters.IndexVariable);
            vars.Add(Parameters.Index2Variable);
            // Nexus capabilities always need the potential variable, so it is added here if the
            // pretreatment branch did not already add it.
            if (Capabilities is NexusCapabilities && !vars.Contains(Parameters.PotentialVariable))
            {
                vars.Add(Parameters.PotentialVariable); //potential variable needed in nexus
            }
            return vars;
        }

        /// <summary>
        /// All three arrays hold nPoints entries, one per impedance measurement at the fixed
        /// frequency.
        /// </summary>
        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            List<(string name, int length)> arrays = new List<(string name, int length)>();
            arrays.Add((Parameters.PotentialArray, _fastImpedanceGstat.nPoints));
            arrays.Add((Parameters.CurrentArray, _fastImpedanceGstat.nPoints));
            arrays.Add((Parameters.ExtraVariable, _fastImpedanceGstat.nPoints));
            return arrays;
        }

        protected override void InitCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Time and index are reset with their packet type codes before the measurement loop
            // starts.
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { Parameters.TimeVariable, ConvertValue(0, 0), MethodScriptDeviceCapabilities.GetCodeString(PckIDs.TIME) }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new string[] { Parameters.IndexVariable, "0", MethodScriptDeviceCapabilities.GetCodeString(PckIDs.LOOPINDEX) }, _indentation));
        }

        protected override void InsertTimeVariable(List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Pretreatment stores no time, so no wait or interval is inserted there.
            if (currentMeasurementLoopStage == MeasurementLoopStages.Pretreatment)
            {
                return; //no time variable needed for pretreatment
            }
            else
            {
                // Only points after the first wait for the interval; the first point only reads
                // the time.
                SetConditionalStatement(new string[] { Parameters.IndexVariable + " > 0" },
                    () =>
                    {
                        Builder.Add(new ScriptLine(MSCommands.Wait, _indentation));
                        Builder.Add(new ScriptLine(MSCommands.SetInterval, ConvertValue(_fastImpedanceGstat.IntervalTime, 0), _indentation));
                    }, SendAndStoreTime);
            }
        }

        private void SendAndStoreTime()
        {
            Builder.Add(new ScriptLine(MSCommands.GetValue, new string[] { Parameters.TimeVariable }, _indentation));
        }

        protected override void UpdateCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // The current array holds real Z and the potential array holds imaginary Z, reusing
            // those arrays for impedance storage.
            Builder.Add(new ScriptLine(MSCommands.ArraySet, new string[] { Parameters.CurrentArray, Parameters.IndexVariable, Parameters.RealImpedanceVariable }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.ArraySet, new string[] { Parameters.PotentialArray, Parameters.IndexVariable, Parameters.ImaginaryImpedanceVariable }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.ArraySet, new string[] { Parameters.ExtraVariable, Parameters.IndexVariable, Parameters.TimeVariable }, _indentation));
            // The index is advanced after storing, so it ends equal to the number of stored points
            // and drives the send loop.
            Builder.Add(new ScriptLine(MSCommands.AddVariable, new string[] { Parameters.IndexVariable, "1" }, _indentation));
        }

        protected override void SetLimits(bool inMeasurement)
        {
            // The measurement loop breaks once the time variable passes the run time.
            base.SetLimits(Parameters.TimeVariable, _fastImpedanceGstat.RunTime, "this is a filler", LimitAction.Break);
        }

        protected override void SetMethodLoop()
        {
            string[] args = new string[]
            {
                Parameters.FrequencyVariable, //Frequency
                Parameters.RealImpedanceVariable, //Real_Z
                Parameters.ImaginaryImpedanceVariable, //Imag_Z
                ConvertValue(_fastImpedanceGstat.Iac, _fastImpedanceGstat.AppliedCurrentRange),//dI
                ConvertValue(_fastImpedanceGstat.FixedFrequency, 0),//Start-Frequency
                ConvertValue(_fastImpedanceGstat.FixedFrequency, 0),//EndFrequency
                ConvertValue(_fastImpedanceGstat.nPoints, 0),//nPoints
                ConvertValue(_fastImpedanceGstat.Idc, _fastImpedanceGstat.AppliedCurrentRange),//I-Bias
                "DftNumExs:" + ConvertValue(_fastImpedanceGstat.SamplingTimeMS, 0) + "ms"//DFT window
            };

            // The trigger is set before the impedance loop so it fires at measurement start.
            SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);

            SetMethodLoop(MSCommands.GalvanostaticElectrochemicalImpedanceSpectroscopy, args, false, null, MeasurementLoopStages.Measurement);
            // Sends as many packets as stored points, indexing the arrays with Index2Variable so
            // IndexVariable keeps the stored count.
            SetGenericLoop(SendPackets, Parameters.IndexVariable, false, true, true, Parameters.Index2Variable);
        }

        private void SendPackets()
        {
            List<string> packetVariables = new List<string>();
            // Each packet is sent as time, real Z, then imaginary Z, which matches the arrays
            // filled in UpdateCalculatedVariables.
            packetVariables.Add(Parameters.ExtraVariable + "[" + Parameters.Index2Variable + "]");
            packetVariables.Add(Parameters.CurrentArray + "[" + Parameters.Index2Variable + "]");
            packetVariables.Add(Parameters.PotentialArray + "[" + Parameters.Index2Variable + "]");
            SendPacket(packetVariables);
        }
    }
}
