/*
 * Generates the Fast Cyclic Voltammetry MethodScript by extending the cyclic voltammetry
 * generator. It sizes the device arrays and picks which variables to declare, then emits one fast
 * CV command that fills the potential and current arrays. It then emits loops that send each
 * stored point as a packet. A single scan uses one loop over the point count. Several scans split
 * that count per scan and use nested loops, with a second index variable.
 */
using System;
using System.Collections.Generic;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using static CalnoRen.MethodScript;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen
{
    /// <summary>
    /// Represents a method script file that is specifically used to generate MethodScript Fast Cyclic Voltammetry (FCV) scripts.
    /// This is a child of the parent <see cref="MethodScript" /> class specifically for FCV scripts
    /// The following will outline on how a FCV MethodScript will be genetared<para />
    /// 1. <see cref="FastCyclicVoltammetry.AddMethodSpecificDataProcesses(System.Collections.Generic.List{DataProcess}, List{ECCircuitParameter})"/>
    /// Is responsible for add the calculated<see cref="DataProcess"/>for MethodScript FCV
    /// scripts. <see cref="DataProcessSetVariable" /> is commonly used here to create the
    /// postprocessing scripting that will be sent to the device<para />
    /// 2. <see cref="FastCyclicVoltammetry.UpdateParamsWithScriptGenerationSettings(MethodScriptSettings, bool, List{ECCircuitParameter})"/>
    /// Updates miscellaneous parameters defined in <see cref="MethodScriptSettings" />to_method
    /// parameters. Some parameters may need to be forced for accurate postprocessing and
    /// is only applicable for MethodScript <para />
    /// 3. <see cref="FastCyclicVoltammetry.GenerateMethodScript(MethodScriptSettings, bool, List{ECCircuitParameter})"/>
    /// Serves as the middleman that interfaces with the<see cref="MethodScript" />class
    /// in technique modules<para />
    /// </summary>
    public class MethodScriptFCV : MethodScriptCV
    {
        public MethodScriptFCV(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Evaluates to null when the wrapped method is not a FastCyclicVoltammetry, so every
        /// member below depends on that type.
        /// </summary>
        private FastCyclicVoltammetry _fastCyclicVoltammetry => Method as FastCyclicVoltammetry;

        /// <summary>
        /// Total array length for all scans is points per scan times nScans plus nScans minus 1;
        /// for example, 100 points and 3 scans give 100 * 3 + 3 - 1 = 302.
        /// </summary>
        private int _fcv_nPoints { get => _fastCyclicVoltammetry.GetRealNPoints(Capabilities) * _fastCyclicVoltammetry.nScans + _fastCyclicVoltammetry.nScans - 1; }

        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            int nPoints = _fcv_nPoints;

            List<(string name, int length)> arrays = new List<(string name, int length)>
            {
                (Parameters.PotentialArray, nPoints),
                (Parameters.CurrentArray, nPoints)
            };
            // Extra value arrays are given the same length as the potential and current arrays, so
            // one index reads matching elements across all of them.
            AddFastTechniqueExtraValueArrays(arrays, nPoints);
            return arrays;
        }

        protected override List<string> TechniqueSpecificVariables()
        {
            // The base class variables are kept only when a pretreatment or equilibration stage
            // will run before the scan; otherwise the list starts empty.
            List<string> vars = HasPretreatment || _fastCyclicVoltammetry.EquilibrationTime > 0 ? base.TechniqueSpecificVariables() : new List<string>();
            vars.Add(Parameters.ExtraVariable3);
            vars.Add(Parameters.IndexVariable);
            // ExtraVariable4 and Index2Variable exist only for the nested multi-scan loops emitted
            // in SetMethodLoop, so a single-scan script does not declare them.
            if (_fastCyclicVoltammetry.nScans > 1)
            {
                vars.Add(Parameters.ExtraVariable4);
                vars.Add(Parameters.Index2Variable);
            }
            return vars;
        }

        protected override void DeclareExtraVariables()
        {
            // The OCP variable and the technique's vs-OCP variables are declared together, and
            // only when vs-OCP output is included.
            if (IncludeVersusOCP)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.OCPPotentialVariable, _indentation));
                DeclareTechniqueSpecificVsOCPVariables();
            }
            if (AddTimeData)
            {
                Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.TimeVariable, _indentation));
            }
        }

        protected override void SetMethodLoop()
        {
            // Each potential checks its own vs-OCP index: begin uses 2, vertex 1 uses 0 and vertex
            // 2 uses 1. For the editor it becomes the vs-OCP variable name; otherwise the
            // OCP-relative value is written as a literal.
            string E_start = IsVersusOCP && _fastCyclicVoltammetry.OCPUseIndexedPar(2)
                            ? ForEditor ? Parameters.VsOCPVariables[2] : ConvertValue(_fastCyclicVoltammetry.VersusOCPBeginPotential, 0)
                            : ConvertValue(_fastCyclicVoltammetry.BeginPotential, 0);
            string E_1 = IsVersusOCP && _fastCyclicVoltammetry.OCPUseIndexedPar(0)
                        ? ForEditor ? Parameters.VsOCPVariables[0] : ConvertValue(_fastCyclicVoltammetry.VersusOCPVtx1Potential, 0)
                        : ConvertValue(_fastCyclicVoltammetry.Vtx1Potential, 0);
            string E_2 = IsVersusOCP && _fastCyclicVoltammetry.OCPUseIndexedPar(1)
                        ? ForEditor ? Parameters.VsOCPVariables[1] : ConvertValue(_fastCyclicVoltammetry.VersusOCPVtx2Potential, 0)
                        : ConvertValue(_fastCyclicVoltammetry.Vtx2Potential, 0);

            List<string> values = new List<string>()
            {
                Parameters.PotentialArray,
                Parameters.CurrentArray,
                Parameters.ExtraVariable3,
                E_start,
                E_1,
                E_2,
                ConvertValue(_fastCyclicVoltammetry.StepPotential, 0),
                ConvertValue(_fastCyclicVoltammetry.Scanrate, 0)
            };
            // The scan, averaging and equilibration-scan counts are positional, so a count is
            // appended when it or any count after it differs from its default.
            if (_fastCyclicVoltammetry.nScans > 1 || _fastCyclicVoltammetry.nAvgScans > 1 || _fastCyclicVoltammetry.nEqScans > 0)
            {
                // For example, nScans 1, nAvgScans 1 and nEqScans 2 append "1", "1", "2", because
                // the later nonzero count forces both earlier slots to be written.
                values.Add($"{_fastCyclicVoltammetry.nScans}");
            }
            if (_fastCyclicVoltammetry.nAvgScans > 1 || _fastCyclicVoltammetry.nEqScans > 0)
            {
                values.Add($"{_fastCyclicVoltammetry.nAvgScans}");
            }
            if (_fastCyclicVoltammetry.nEqScans > 0)
            {
                values.Add($"{_fastCyclicVoltammetry.nEqScans}");
            }

            List<string> array_lines = new List<string>();
            // Extra value arguments are appended after the counts, and the names they add to
            // array_lines are later sent beside potential and current in each packet.
            AppendOptionalExtraValueArgs(values, ref array_lines, MeasurementLoopStages.Measurement);

            Builder.Add(new ScriptLine(MSCommands.FastCyclicVoltammetry, values, _indentation));
            // With one scan, a single loop bounded by ExtraVariable3, the count variable passed to
            // the command, sends each point indexed by IndexVariable.
            if (_fastCyclicVoltammetry.nScans == 1)
            {
                SetGenericLoop(() =>
                {
                    Builder.Add(new ScriptLine(MSCommands.SendPacketHeader, _indentation));
                    _indentation++;
                    Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.PotentialArray + "[" + Parameters.IndexVariable + "]", _indentation));
                    Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.CurrentArray + "[" + Parameters.IndexVariable + "]", _indentation));
                    foreach (string array_line in array_lines)
                    {
                        Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, array_line + "[" + Parameters.IndexVariable + "]", _indentation));
                    }
                    _indentation--;
                    Builder.Add(new ScriptLine(MSCommands.SendPacketTrailer, _indentation));
                }, Parameters.ExtraVariable3, false, true, true, null);
            }
            else
            {
                // ExtraVariable4 becomes ExtraVariable3 divided by nScans; for example, 300 with 3
                // scans gives 100, which bounds the inner loop.
                Builder.Add(new ScriptLine(MSCommands.CopyVariable, new string[] { Parameters.ExtraVariable3, Parameters.ExtraVariable4 }, _indentation));
                Builder.Add(new ScriptLine(MSCommands.DivideVariable, new string[] { Parameters.ExtraVariable4, $"{_fastCyclicVoltammetry.nScans}" }, _indentation));

                Action sendPackets = () =>
                {
                    Builder.Add(new ScriptLine(MSCommands.SendPacketHeader, _indentation));
                    _indentation++;
                    Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.PotentialArray + "[" + Parameters.IndexVariable + "]", _indentation));
                    Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, Parameters.CurrentArray + "[" + Parameters.IndexVariable + "]", _indentation));
                    foreach (string array_line in array_lines)
                    {
                        Builder.Add(new ScriptLine(MSCommands.SendPacketVariable, array_line + "[" + Parameters.IndexVariable + "]", _indentation));
                    }
                    _indentation--;
                    Builder.Add(new ScriptLine(MSCommands.SendPacketTrailer, _indentation));

                    // The inner loop uses Index2Variable as its own index, so IndexVariable is
                    // advanced here by hand. Packets therefore read consecutive array elements
                    // across scan boundaries instead of restarting at zero for each scan.
                    Builder.Add(new ScriptLine(MSCommands.AddVariable, new string[] { Parameters.IndexVariable, "1" }, _indentation));
                };

                // The outer loop is bounded by ExtraVariable3 and wraps the inner loop. The inner
                // loop is bounded by ExtraVariable4 and indexed by Index2Variable, and it runs
                // sendPackets.
                SetGenericLoop(() => SetGenericLoop(sendPackets, Parameters.ExtraVariable4, false, true, true, Parameters.Index2Variable), Parameters.ExtraVariable3, false, true, false, null);
            }         
        }
    }
}
