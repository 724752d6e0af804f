using System.Collections.Generic;
using CalnoRen.Techniques;
using CalnoRen.Plottables;
using CalnoRen.Data;
using CalnoRen.Analysis;
using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen
{
    /// <summary>
    /// Represents a method script file that is specifically used to generate MethodScript Fast Amperometry (FA) scripts.
    /// This is a child of the parent <see cref="MethodScript" /> class specifically for FA scripts
    /// The following will outline on how a FA MethodScript will be genetared<para />
    /// 1. <see cref="FastAmperometry.AddMethodSpecificDataProcesses(System.Collections.Generic.List{DataProcess}, List{ECCircuitParameter})"/>
    /// Is responsible for add the calculated<see cref="DataProcess"/>for MethodScript FA
    /// scripts. <see cref="DataProcessSetVariable" /> is commonly used here to create the
    /// postprocessing scripting that will be sent to the device<para />
    /// 2. <see cref="FastAmperometry.UpdateParamsWithScriptGenerationSettings(MethodScriptSettings, bool, List{ECCircuitParameter})"/>
    /// Updates miscellaneous parameters defined in <see cref="MethodScriptSettings" />to_method
    /// parameters. Some parameters may need to be forced for accurate postprocessing and
    /// is only applicable for MethodScript <para />
    /// 3. <see cref="FastAmperometry.GenerateMethodScript(MethodScriptSettings, bool, List{ECCircuitParameter})"/>
    /// Serves as the middleman that interfaces with the<see cref="MethodScript" />class
    /// in technique modules<para />
    /// </summary>
    public class MethodScriptFA : MethodScriptCA
    {
        public MethodScriptFA(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Resolves to null when Method is not a FastAmperometry, so every member that reads it
        /// assumes an FA method was assigned.
        /// </summary>
        private FastAmperometry _fastAmperometry => Method as FastAmperometry;

        /// <summary>
        /// Allocates one current array sized to the point count the device capabilities allow, plus
        /// any optional extra value arrays of the same length.
        /// </summary>
        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            int nPoints = _fastAmperometry.GetNPoints(Capabilities);

            List<(string name, int length)> arrays = new List<(string name, int length)>
            {
                (Parameters.CurrentArray, nPoints)
            };
            // Extra value arrays share nPoints so the packet loop can index every array with the
            // same index variable.
            AddFastTechniqueExtraValueArrays(arrays, nPoints);
            return arrays;
        }

        protected override List<string> TechniqueSpecificVariables()
        {
            // The potential, point-count and index variables are always declared because the fast
            // amperometry command and the packet loop write to them.
            List<string> vars = new List<string>() { Parameters.PotentialVariable, Parameters.ExtraVariable2, Parameters.IndexVariable };
            // The current variable is only needed when an equilibration stage is emitted; with
            // zero equilibration time it is left undeclared.
            if (_fastAmperometry.EquilibrationTime > 0)
            {
                vars.Add(Parameters.CurrentVariable);
            }
            return vars;
        }

        protected override void DeclareExtraVariables()
        {
            if (IncludeVersusOCP)
            {
                // The OCP variable must be declared before the technique-specific vs-OCP variables
                // that are derived from it.
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.OCPPotentialVariable, _indentation));
                DeclareTechniqueSpecificVsOCPVariables();
            }
            if (AddTimeData)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.TimeVariable, _indentation));
            }
        }

        protected override void SetEquilabration()
        {
            // The stirrer is switched off before equilibration whenever the method uses one.
            if (Method.UseStirrer)
            {
                SetStirrer(false);
            }
            if (Method.EquilibrationTime > 0)
            {
                // With vs-OCP on and indexed parameter 1 selected, the editor gets the second
                // vs-OCP variable name, otherwise the OCP-relative value is written as a literal.
                string E_eq = IsVersusOCP && _fastAmperometry.OCPUseIndexedPar(1)
                            ? ForEditor ? Parameters.VsOCPVariables[1] : ConvertValue(_fastAmperometry.VersusOCPEqPotential, 0)
                            : ConvertValue(_fastAmperometry.EqPotentialFA, 0);  
                // The trigger is set before the potential is applied so it fires at the start of
                // equilibration.
                SetDigitalTrigger(Method.UseTriggerOnEquil, Method.TriggerValueOnEquil);
                ApplyPotential(Method.EquilibrationTime, float.NaN, MeasurementLoopStages.Equilibration, false, E_eq, true);
            }
        }

        /// <summary>
        /// Left empty because the fast command fills its arrays itself, so no per-point variables
        /// need initialising.
        /// </summary>
        protected override void InitCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage) { }

        protected override float[] VsOCPValues => new float[] { _fastAmperometry.Potential, _fastAmperometry.EqPotentialFA };

        protected override void SetMethodLoop()
        {
            // The DC potential uses vs-OCP index 0, while the equilibration potential uses index
            // 1.
            string E_dc = IsVersusOCP && _fastAmperometry.OCPUseIndexedPar(0)
                        ? ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(_fastAmperometry.VersusOCPPotential, 0)
                        : ConvertValue(_fastAmperometry.Potential, 0);

            List<string> values = new List<string>();
            values.Add(Parameters.PotentialVariable);
            values.Add(Parameters.CurrentArray);
            values.Add(Parameters.ExtraVariable2);
            values.Add(E_dc);
            values.Add(ConvertValue(_fastAmperometry.IntervalTime, 0));
            // The duration passed is run time plus one interval, e.g. 1 s run with 0.1 s interval
            // gives 1.1 s.
            values.Add(ConvertValue(_fastAmperometry.RunTime + _fastAmperometry.IntervalTime, 0));

            List<string> array_lines = new List<string>();
            // Appends the optional extra-value arguments to the command and collects their array
            // names so the packet loop can send them in the same order.
            AppendOptionalExtraValueArgs(values, ref array_lines, MeasurementLoopStages.Measurement);

            // The argument order must match the fast amperometry command: potential variable,
            // current array, point count, DC potential, interval, duration, then extras.
            Builder.Add(new ScriptLine(MSCommands.FastAmperometry, values, _indentation));
            // Loops over the point count the device stored in ExtraVariable2, sending one packet
            // per recorded point.
            SetGenericLoop(() =>
            {
                Builder.Add(new ScriptLine(MSCommands.SendPacketHeader, _indentation ));
                _indentation++;
                // Current is sent first in each packet, followed by the extra arrays in the order
                // they were appended.
                Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.CurrentArray + "[" + Parameters.IndexVariable + "]", _indentation));
                foreach (string array_line in array_lines)
                {
                    Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, array_line + "[" + Parameters.IndexVariable + "]", _indentation));
                }
                _indentation--;
                Builder.Add(new ScriptLine(MSCommands.SendPacketTrailer, _indentation));
            }, Parameters.ExtraVariable2, false, true, true, null);
        }
    }
}
