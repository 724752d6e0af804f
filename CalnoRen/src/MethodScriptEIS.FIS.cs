using CalnoRen.Core.Techniques;
using CalnoRen.Devices;
using System.Collections.Generic;
using MSCommands = CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands;

namespace CalnoRen
{
    /// <summary>
    /// Class to write + run MethodSCRIPT for Fast Impedance Spectroscopy
    /// </summary>
    public class MethodScriptFIS : MethodScriptEIS
    {
        public MethodScriptFIS(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private FastImpedance FIS => (Method as FastImpedance);
        protected override string TimeScanVariable => Parameters.TimeVariable;

        /// <summary>
        /// List of variable names for the techniques
        /// </summary>
        /// <returns></returns>
        protected override List<string> TechniqueSpecificVariables()
        {
            List<string> res = new List<string>
            {
                Parameters.FrequencyVariable,
                Parameters.RealImpedanceVariable,
                Parameters.ImaginaryImpedanceVariable
            };

            // Current and potential are declared only when a pretreatment or equilibration step
            // runs. The AC and DC variables are also needed when equilibration runs on a device
            // that supports an impedance starting range.
            if (IncludePretreatment || Method.EquilibrationTime > 0)
            {
                res.Add(Parameters.CurrentVariable);
                res.Add(Parameters.PotentialVariable);
                if (Method.EquilibrationTime > 0 && Capabilities.SupportsISStartingRange)
                {
                    res.Add(Parameters.ACPotentialVariable);
                    res.Add(Parameters.DCPotentialVariable);
                    res.Add(Parameters.ACCurrentVariable);
                    res.Add(Parameters.DCCurrentVariable);
                }
            }

            res.Add(Parameters.TimeVariable);
            res.Add(Parameters.IndexVariable);
            res.Add(Parameters.Index2Variable);

            return res;
        }

        /// <summary>
        /// List of arrays that will be needed for the technique
        /// </summary>
        /// <returns></returns>
        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            List<(string, int)> res = new List<(string, int)>
            {
                (Parameters.PotentialArray, FIS.nPoints),
                (Parameters.CurrentArray, FIS.nPoints),
                (Parameters.ExtraVariable, FIS.nPoints),
            };
            

            return res;
        }

        /// <summary>
        /// Initialize the time and index variables
        /// </summary>
        /// <param name="currentMeasurementLoopStage"></param>
        protected override void InitCalculatedVariables(MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Time begins at zero and the index begins at zero, so the first pass writes to array
            // slot 0.
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new[] { Parameters.TimeVariable, ConvertValue(0), MethodScriptDeviceCapabilities.GetName(MethodScriptDeviceCapabilities.PckIDs.TIME) }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.SetVariableValue, new[] { Parameters.IndexVariable, "0", MethodScriptDeviceCapabilities.GetName(MethodScriptDeviceCapabilities.PckIDs.LOOPINDEX) }, _indentation));
        }

        /// <summary>
        /// If needed, insert the time variable in the list of variables that will be sent to the MethodSCRIPT handling module (including the logic to do so if it needs to be formatted)
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="currentMeasurementLoopStage"></param>
        protected override void InsertTimeVariable(List<string> variables, MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Pretreatment never takes this wait or interval, and it never reads the experiment
            // time here.
            if (currentMeasurementLoopStage == MethodScript.MeasurementLoopStages.Pretreatment) return;
            // On the first pass the index is still zero, so the script reads the experiment time
            // right away. Later passes wait for the interval and then set the next one.
            SetConditionalStatement(new[] { Parameters.IndexVariable + " > 0" },
                () =>
                {
                    Builder.Add(new ScriptLine(MSCommands.Wait, _indentation));
                    // The measurement stage uses the configured interval time. Every other stage
                    // except pretreatment uses a fixed 0.2.
                    Builder.Add(new ScriptLine(MSCommands.SetInterval, ConvertValue(currentMeasurementLoopStage == MethodScript.MeasurementLoopStages.Measurement ? FIS.IntervalTime : 0.2f), _indentation));
                },
                () =>
                {
                    Builder.Add(new ScriptLine(MSCommands.GetExpTime, Parameters.TimeVariable, _indentation));
                });
        }

        /// <summary>
        /// Set the limits for the measurement
        /// </summary>
        /// <param name="inMeasurement"></param>
        protected override void SetLimits(bool inMeasurement)
        {
            // The measurement stops at the loop break once the time variable reaches the run time,
            // given in seconds.
            SetLimits(Parameters.TimeVariable, FIS.RunTime, "s", MethodScript.LimitAction.Break);
        }

        /// <summary>
        /// Techniques can have parameters that can use scans (for example: changing the pulse amplitude in PAD). 
        /// This methods are called in the Method Loop, above the 'measure' command but below the setting of variables and setting limits. 
        /// </summary>
        protected override void SetMethodLoop()
        {
            // In the editor, a potential measured versus OCP is written as the OCP variable name.
            // Everywhere else it is written as a converted number.
            string potential = (IsVersusOCP && FIS.OCPUseIndexedPar(0)) ?
                    (ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue((float)FIS.VersusOCPPotential)) :
                    ConvertValue(FIS.Potential);

            // The fixed frequency appears twice, as both the start and the end frequency, so the
            // scan stays at that one frequency. The last parameter adds the sampling time with an
            // "s" prefix and a trailing comma.
            string[] parameters = new[] { Parameters.FrequencyVariable, Parameters.RealImpedanceVariable, Parameters.ImaginaryImpedanceVariable,
                ConvertValue(FIS.Eac), ConvertValue(FIS.FixedFrequency), ConvertValue(FIS.FixedFrequency), ConvertValue(FIS.nPoints), potential,
                "s," + ConvertValue(FIS.SamplingTimeMS) + ","
            };
            // The trigger line is written ahead of the impedance loop, so it fires when the loop
            // starts.
            SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);
            SetMethodLoop(MSCommands.ElectrochemicalImpedanceSpectroscopy, parameters, false, null, MethodScript.MeasurementLoopStages.Measurement);

            SetGenericLoop(() =>
            {
                List<string> extra = new List<string>();

                // Each of these lines names an array together with the condition that the second
                // index equals zero. The values grouped in one packet are the ones collected
                // during the same loop pass.
                extra.Add(Parameters.ExtraVariable + " = (" + Parameters.Index2Variable + " == 0)");
                extra.Add(Parameters.CurrentArray + " = (" + Parameters.Index2Variable + " == 0)");
                extra.Add(Parameters.PotentialArray + " = (" + Parameters.Index2Variable + " == 0)");

                SendPacket(extra);

            }, Parameters.IndexVariable, false, true, true, Parameters.Index2Variable);


        }

        /// <summary>
        /// Update variables in the meausrement loop when necessary (for example where to save a data point in a data array). 
        /// </summary>
        /// <param name="currentMeasurementLoopStage"></param>
        protected override void UpdateCalculatedVariables(MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (currentMeasurementLoopStage != MethodScript.MeasurementLoopStages.Measurement) return;

            // Real impedance is stored in the current array, imaginary impedance in the potential
            // array and the time in the extra array, all at the slot given by the index variable.
            // The arrays hold nPoints entries, so the index must stay below nPoints.
            Builder.Add(new ScriptLine(MSCommands.ArraySet, new[] { Parameters.CurrentArray, Parameters.IndexVariable, Parameters.RealImpedanceVariable }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.ArraySet, new[] { Parameters.PotentialArray, Parameters.IndexVariable, Parameters.ImaginaryImpedanceVariable }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.ArraySet, new[] { Parameters.ExtraVariable, Parameters.IndexVariable, Parameters.TimeVariable }, _indentation));

            // The index moves forward only after the three array writes, so every point from one
            // pass shares the same slot.
            Builder.Add(new ScriptLine(MSCommands.AddVariable, new[] { Parameters.IndexVariable, "1" }, _indentation));
        }
    }
}
