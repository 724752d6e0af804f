/*
 * Builds the MethodSCRIPT lines for an impedance measurement by overriding the base generator's
 * steps and adding ranging, cell, equilibration and measurement-loop commands to the shared
 * Builder. SetMethodLoop picks a loop shape from the scan type. Fixed gives one call at a set
 * potential, TimeScan repeats the frequency set in a timed loop, and PGScan uses a generic loop
 * that measures, steps ExtraVariable by the step potential and breaks once it passes the end
 * potential. Each shape ends in the private SetMethodLoop, which builds the argument array for the
 * single or dual impedance command and the list of acquired variables. The variables and arrays
 * declared in TechniqueSpecificVariables and TechniqueSpecificArrays must match the names those
 * argument strings reference, so a change on one side needs the same change on the other.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    /// <summary>
    /// Provides an implementation of IScriptableMethod for EIS that uses ElectrochemicalImpedanceSpectroscopy MethodSCRIPT command.
    /// </summary>
    public class MethodScriptEIS : MethodScriptISBase
    {
        /// <summary>
        /// Passes every argument straight to the base class and adds no state of its own.
        /// </summary>
        public MethodScriptEIS(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }


        #region properties

        /// <summary>
        /// Returns the object as an EIS Method
        /// </summary>
        protected ImpedimetricMethod EIS => Method as ImpedimetricMethod;

        /// <summary>
        /// The name of the (extra) variable to hold the time or potential value in time or potential scans.
        /// </summary>
        protected virtual string TimeScanVariable => Parameters.ExtraVariable;

        /// <summary>
        /// Indicates if equilibration before the measurement should be performed using an AC current.
        /// </summary>
        protected override bool HasACEquilibration => Capabilities.SupportsISStartingRange ? EIS.EquilibrationTime > 0 : false;

        /// <summary>
        /// Gets the equilibration time of the EIS measurements.
        /// </summary>
        protected override float EquilibrationTime => EIS.EquilibrationTime;

        #endregion

        #region methods

        /// <summary>
        /// Generates the ranging commands.
        /// </summary>
        /// <param name="iRanging"></param>
        /// <param name="eRanging"></param>
        /// <param name="isPretreatment"></param>
        /// <param name="isVsOCP"></param>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            if (isPretreatment && IncludeVersusOCP) // Special case of bipotentiostat ranging when pretreatment should be done before the OCP measurement, which increases the difference between the initial WE potential and the RE pot of the pretreatment. So use the maximum called potential range. 
            {
                // Only the current range is emitted here, using the maximum range as the starting
                // range; the potential range is left as it is.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging.MinimumCurrentRange, iRanging.MaximumCurrentRange, iRanging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                return;
            }

            if (isVsOCP) // When measuring versus OCP the potential is not yet known when the OCP level is determined, which increases the difference between the initial WE potential and the RE pot of the pretreatment. So use the maximum called potential range. 
            {
                // Both current and WE–RE potential ranging are emitted because the OCP path is not
                // followed by the ordinary range setup below.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging.MinimumCurrentRange, iRanging.MaximumCurrentRange, iRanging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                return;
            }

            // This is false only when the scan type is not Fixed, the frequency is scanned,
            // pretreatment is included, there is no equilibration and no vs-OCP step. In that case
            // current ranging is emitted inside each loop iteration instead, by
            // SetPotentialScanStep or SetFixedLoop.
            if (EIS.ScanType == enumScanType.Fixed || EIS.FreqType == enumFrequencyType.Fixed || !IncludePretreatment || EIS.EquilibrationTime > 0 || IncludeVersusOCP)
            {
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging.MinimumCurrentRange, iRanging.MaximumCurrentRange, iRanging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            }

            // In the ordinary path the WE–RE potential range is always emitted, starting at the
            // maximum potential range.
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging.MinimumPotentialRange, eRanging.MaximumPotentialRange, eRanging.MaximumPotentialRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));

            // In dual EIS the second potential channel needs its own range. Bipot mode has no case
            // here, so it gets no extra potential ranging.
            if (RecordDualEIS)
            {
                switch (EIS.RecordDualEISMode)
                {
                    case DualEISModes.ReferenceVersusSense2:
                        Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging.MinimumPotentialRange, eRanging.MaximumPotentialRange, eRanging.MaximumPotentialRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_RE_SE2));
                        break;
                    case DualEISModes.SenseWorkingElectrodeVsSense2:
                        Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging.MinimumPotentialRange, eRanging.MaximumPotentialRange, eRanging.MaximumPotentialRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_SE_SE2));
                        break;
                }
            }
        }

        /// <summary>
        /// Set the potential, openend the cell and waits for equilibration if needed if (pretreatment is supported). Should not be called if pretreatment already handles this.
        /// </summary>
        /// <param name="resetERanging"></param>
        protected override void SetPretreatment(bool resetERanging = true)
        {
            // Passes false for resetERanging whatever the caller asked, so the base pretreatment
            // always runs with that flag off.
            base.SetPretreatment(false);
        }

        /// <summary>
        /// Sets the potential and turns on the cell.
        /// </summary>
        /// <param name="cellOn"></param>
        /// <param name="value"></param>
        /// <param name="vsOCP"></param>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                string potStr;
                // The first OCP-indexed value is used only when vsOCP is requested. Editor output
                // refers to the script variable holding the OCP result, while device output writes
                // the literal VersusOCPPotential.
                if (vsOCP && Method.OCPUseIndexedPar(0))
                {
                    potStr = ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(EIS.VersusOCPPotential);
                }
                else
                {
                    // NaN is the sentinel for no explicit value: the method's fixed Potential is
                    // used, otherwise the given value is formatted.
                    potStr = float.IsNaN(value) ? MethodScript.ConvertValue(EIS.Potential) : MethodScript.ConvertValue(value);
                }
                // The potential is set before the cell is switched on, so the cell comes on at the
                // intended potential.
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, potStr, _indentation));
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
            }
        }

        /// <summary>
        /// Gives the potential(s) at which the OCP should be measured
        /// </summary>
        protected override float[] VsOCPValues => EIS.ScanType == enumScanType.PGScan ? new float[] { EIS.BeginPotential, EIS.EndPotential } : new float[] { EIS.BeginPotential };

        /// <summary>
        /// Generates the commands for equilibration before the measurement.
        /// </summary>
        protected override void SetEquilabration()
        {
            if (Method.UseStirrer)
                SetStirrer(false);

            // With zero or negative equilibration time nothing is generated here except the
            // stirrer call and the possible range lines at the end.
            if (Method.EquilibrationTime > 0)
            {
                // With pretreatment and no vs-OCP step, the current range is set just before
                // equilibration, because SetInputRange may have skipped it.
                if (!IncludeVersusOCP && IncludePretreatment)
                    Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(EIS.Ranging.MinimumCurrentRange, EIS.Ranging.MaximumCurrentRange, EIS.Ranging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));

                // This potential string is used only in the non-AC branch at the ApplyPotential
                // call; the AC branch computes its own in SetFixedTimeLoop.
                var potStr = IsVersusOCP && EIS.OCPUseIndexedPar(0) ? ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(EIS.VersusOCPPotential) : MethodScript.ConvertValue(EIS.Potential);

                SetDigitalTrigger(Method.UseTriggerOnEquil, Method.TriggerValueOnEquil);

                if (Capabilities.SupportsISStartingRange) //Equilibration should be done with the AC current starting potential method.
                {
                    // ShowTDDMS is cleared while the equilibration loop is generated and restored
                    // at the end, so the user's setting still applies to the measurement loop
                    // generated later.
                    var tdd = EIS.ShowTDDMS;
                    EIS.ShowTDDMS = false;

                    if (Capabilities.SupportsISTrim)
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.ISTrimEnable, new[] { Devices.MethodScriptDeviceCapabilities.GetPckChar(Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE), "15" }, _indentation));

                    // The repeat count is EquilibrationTime divided by the larger of
                    // DefaultIntervalTime and one period of MaxFrequency, rounded up. For example,
                    // 5 s over a 0.1 s interval gives 50 repeats, all at MaxFrequency.
                    SetFixedTimeLoop(EIS, EIS.MaxFrequency, (int)Math.Ceiling(EIS.EquilibrationTime / Math.Max(DefaultIntervalTime, 1 / EIS.MaxFrequency)), MethodScript.MeasurementLoopStages.Equilibration);

                    if (Capabilities.SupportsISTrim)
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.ISTrimEnable, new[] { Devices.MethodScriptDeviceCapabilities.GetPckChar(Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE), "14" }, _indentation));

                    EIS.ShowTDDMS = tdd;
                    // Returning here also skips the current-range lines at the end of this method
                    // in the AC equilibration path.
                    return;
                }
                else
                {
                    // Without the AC starting range, equilibration holds the DC potential for the
                    // full equilibration time.
                    ApplyPotential(Method.EquilibrationTime, float.NaN, MethodScript.MeasurementLoopStages.Equilibration, false, potStr, true);
                }
            }
            // The first clause covers a fixed frequency or fixed scan type with pretreatment or
            // equilibration and no vs-OCP step. The second covers the same fixed cases with
            // equilibration when vs-OCP is included. SetInputRange emitted current ranging for
            // these cases before the pretreatment, which has since changed it.
            if ((EIS.ScanType == enumScanType.Fixed || EIS.FreqType == enumFrequencyType.Fixed) && (IncludePretreatment || EIS.EquilibrationTime > 0.0f) && !IncludeVersusOCP
                || EIS.EquilibrationTime > 0.0f && IncludeVersusOCP && (EIS.FreqType == enumFrequencyType.Fixed || EIS.ScanType == enumScanType.Fixed)) // Range was not set in pretreatment so should be applied here.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.Ranging.MinimumCurrentRange, Method.Ranging.MaximumCurrentRange, Method.Ranging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
        }

        /// <summary>
        /// Technique specific variables; Frequency, Zre, Zim, <see cref=" Parameters.DCCurrentVariable"/>, <see cref="Parameters.ExtraVariable"/> for time or sweep scans,
        /// optionally <see cref=" Parameters.CurrentVariable"/>, <see cref="Parameters.PotentialVariable"/> and <see cref="Parameters.ShuntCurrentVariable"/>
        /// </summary>
        /// <returns></returns>
        protected override List<string> TechniqueSpecificVariables()
        {
            // Starts from the base list and appends to it, so the base variables are declared
            // first.
            var varNames = base.TechniqueSpecificVariables();

            varNames.Add(Parameters.FrequencyVariable);
            varNames.Add(Parameters.RealImpedanceVariable);
            varNames.Add(Parameters.ImaginaryImpedanceVariable);

            // The second real and imaginary impedance outputs exist only in dual EIS; they are the
            // fourth and fifth output arguments of the dual command.
            if (RecordDualEIS)
            {
                varNames.Add(Parameters.RealImpedanceVariable2);
                varNames.Add(Parameters.ImaginaryImpedanceVariable2);
            }

            // These names must match those written into the tdd_var and z_tdd_var arguments of the
            // impedance command.
            if (Capabilities.SupportsEISTDD)
            {
                varNames.Add(Parameters.ACPotentialVariable);
                varNames.Add(Parameters.DCPotentialVariable);
                varNames.Add(Parameters.ACCurrentVariable);
                varNames.Add(Parameters.DCCurrentVariable);

                if (RecordDualEIS)
                {
                    varNames.Add(Parameters.ACAdditionalVariable);
                    varNames.Add(Parameters.DCAdditionalVariable);
                }

                // ExtraVariable2 and Index2Variable are referenced in the tdd_arr and z_tdd_arr
                // arguments, so they must be declared whenever ShowISTDD is on.
                if (ShowISTDD)
                {
                    varNames.Add(Parameters.ExtraVariable2);
                    varNames.Add(Parameters.IndexVariable);
                    varNames.Add(Parameters.Index2Variable);
                }
            }

            // Current and potential variables are needed for pretreatment, and for equilibration
            // when it runs as a DC potential hold rather than on the AC starting range.
            if (IncludePretreatment || Method.EquilibrationTime > 0.0f && !Capabilities.SupportsISStartingRange)
            {
                varNames.Add(Parameters.CurrentVariable);
                varNames.Add(Parameters.PotentialVariable);
            }

            // ExtraVariable holds the sweep potential in PGScan and the time value set by
            // SetFixedTimeLoop. SetFixedTimeLoop also runs for AC equilibration, so it is needed
            // there even with a Fixed scan.
            if (EIS.ScanType != enumScanType.Fixed || Capabilities.SupportsISStartingRange && Method.EquilibrationTime > 0)
            {
                varNames.Add(Parameters.ExtraVariable);
            }

            return varNames;
        }

        /// <summary>
        /// Declares the time-domain sample arrays, each with 4096 elements. The third array is
        /// declared only in dual EIS, matching the z_tdd_arr argument that names it.
        /// </summary>
        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            var varNames = base.TechniqueSpecificArrays();

            if (ShowISTDD)
            {
                varNames.Add((Parameters.PotentialArray, 4096));
                varNames.Add((Parameters.CurrentArray, 4096));
                if(RecordDualEIS)
                    varNames.Add((Parameters.AdditionalTimeDomainArray, 4096));
            }

            return varNames;
        }

        /// <summary>
        /// A PGScan needs two OCP-derived values, one for the begin potential and one for the end
        /// potential, matching VsOCPValues. Every other scan type declares only the first variable.
        /// </summary>
        protected override void DeclareTechniqueSpecificVsOCPVariables()
        {
            if (EIS.ScanType == enumScanType.PGScan)
                base.DeclareTechniqueSpecificVsOCPVariables();
            else
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.DeclareVariable, Parameters.VsOCPVariables[0], _indentation));
        }

        /// <summary>
        /// Creates the method loop with the ElectrochemicalImpedanceSpectroscopy command.
        /// </summary>
        protected override void SetMethodLoop()
        {
            int nFrequencies;
            float fStart, fEnd;

            // A fixed frequency becomes a one-point scan whose start and end are both
            // FixedFrequency.
            if (EIS.FreqType == enumFrequencyType.Scan)
            {
                nFrequencies = EIS.nFrequencies;
                fEnd = EIS.MaxFrequency;
                fStart = EIS.MinFrequency;
            }
            else
            {
                nFrequencies = 1;
                fEnd = fStart = EIS.FixedFrequency;
            }

            // Scan types with no case here generate no measurement loop.
            switch (EIS.ScanType)
            {
                case enumScanType.TimeScan:
                    SetTimeScanLoop(EIS, fEnd, fStart, nFrequencies);
                    break;
                case enumScanType.PGScan:
                    SetPGScanLoop(EIS, fEnd, fStart, nFrequencies);
                    break;
                case enumScanType.Fixed:
                    // Like SetCell, editor output uses the OCP variable name and device output
                    // uses the literal vs-OCP potential.
                    string potStr = IsVersusOCP && EIS.OCPUseIndexedPar(0) ? ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(EIS.VersusOCPPotential) : MethodScript.ConvertValue(EIS.Potential);
                    SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);
                    SetMethodLoop(EIS, fEnd, fStart, nFrequencies, potStr, MethodScript.MeasurementLoopStages.Measurement);
                    break;
            }
        }

        /// <summary>
        /// Builds the potential sweep. It initialises ExtraVariable to the begin potential,
        /// prepares the termination limit when the end is OCP-based, then loops over
        /// SetPotentialScanStep until that step breaks out.
        /// </summary>
        private void SetPGScanLoop(ImpedimetricMethod imp, float fEnd, float fStart, int nFrequencies)
        {
            // The OCP result is already stored in the first vs-OCP variable, so it becomes the
            // starting sweep potential.
            if (IncludeVersusOCP && imp.OCPUseIndexedPar(0)) // Variable has already been used, just copy           
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.CopyVariable, new[] { Parameters.VsOCPVariables[0], Parameters.ExtraVariable }, _indentation));
            else
            {
                // Device output with an OCP-based begin potential writes the precomputed
                // VersusOCPPotential as a literal. Editor output, or a begin potential not based
                // on OCP, uses BeginPotential.
                string potStr = !ForEditor && EIS.OCPUseIndexedPar(0) ? MethodScript.ConvertValue(EIS.VersusOCPPotential) : MethodScript.ConvertValue(EIS.BeginPotential);
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new[] { Parameters.ExtraVariable, potStr, Devices.MethodScriptDeviceCapabilities.GetPckChar(Devices.MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
            }

            if (IncludeVersusOCP && EIS.OCPUseIndexedPar(1))// Determine termination potential when including oCP for sweep reverse if higher than sweep scan. 
            {
                if (EIS.OCPUseIndexedPar(0) != EIS.OCPUseIndexedPar(1)) // only needed when the two vs OCP values are not equal.
                {
                    // The sweep direction is known only at run time here, because one end is a
                    // fixed value and the other comes from the OCP measurement.
                    var endStr = MethodScript.ConvertValue(imp.BeginPotential) + (" > " + Parameters.VsOCPVariables[1]);
                    SetConditionalStatement(new string[] { endStr }, () =>
                    {
                        // A begin potential above the OCP end means a downward sweep, so the end
                        // limit is lowered by half a step. Otherwise it is raised by half a step,
                        // giving the same margin as the literal limit used in
                        // SetPotentialScanStep.
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SubtractVariable, new[] { Parameters.VsOCPVariables[1], MethodScript.ConvertValue(imp.StepPotential * 0.5) }, _indentation));
                    }, () =>
                    {
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.AddVariable, new[] { Parameters.VsOCPVariables[1], MethodScript.ConvertValue(imp.StepPotential * 0.5) }, _indentation));
                    });
                }
                else
                {
                    // Both ends use OCP in the same way, so the direction is fixed when the script
                    // is generated, and the end limit is moved half a step in that direction.
                    if (imp.BeginPotential < imp.EndPotential)
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.AddVariable, new[] { Parameters.VsOCPVariables[1], MethodScript.ConvertValue(imp.StepPotential * 0.5) }, _indentation));
                    else
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SubtractVariable, new[] { Parameters.VsOCPVariables[1], MethodScript.ConvertValue(imp.StepPotential * 0.5) }, _indentation));
                }
            }

            SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);
            // The loop has no exit condition of its own; it ends only at the BreakLoop lines that
            // SetPotentialScanStep emits.
            SetGenericLoop(() => {
                SetPotentialScanStep(imp, fEnd, fStart, nFrequencies); }, 0, true);
        }

        /// <summary>
        /// Measures the impedance at the potential of the sweep, steps the potential and leaves the loop once the end potential is passed.
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="fEnd"></param>
        /// <param name="fStart"></param>
        /// <param name="nFrequencies"></param>
        private void SetPotentialScanStep(ImpedimetricMethod imp, float fEnd, float fStart, int nFrequencies)
        {
            // When frequencies are scanned, the current and potential ranges are reset at each
            // potential step so every frequency scan starts from the configured ranges.
            if (EIS.FreqType == enumFrequencyType.Scan)
            {
                // Frequencies are scanned, so ranging setting and range are determined by the current parameters.
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(EIS.Ranging.MinimumCurrentRange, EIS.Ranging.MaximumCurrentRange, EIS.Ranging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(EIS.RangingPotential.MinimumPotentialRange, EIS.RangingPotential.MaximumPotentialRange, EIS.RangingPotential.MaximumPotentialRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            }

            // The potential for each impedance call is the ExtraVariable, which holds the current
            // sweep potential.
            SetMethodLoop(imp, fEnd, fStart, nFrequencies, Parameters.ExtraVariable, MethodScript.MeasurementLoopStages.Measurement);

            // This branch handles a sweep direction known when the script is generated: no OCP
            // step, or both ends OCP-based in the same way.
            if (!IncludeVersusOCP || IncludeVersusOCP && EIS.OCPUseIndexedPar(0) == EIS.OCPUseIndexedPar(1))
            {
                // Editor output keeps the method's begin and end potentials. Device output with
                // vs-OCP uses the precomputed OCP-based values, so the direction test matches the
                // real sweep.
                float beginPotential = !ForEditor && IsVersusOCP && EIS.OCPUseIndexedPar(0) ? EIS.VersusOCPPotential : EIS.BeginPotential;
                float endPotential = !ForEditor && IsVersusOCP && EIS.OCPUseIndexedPar(1) ? EIS.VersusOCPEndPotential : EIS.EndPotential;
                string comparison;
                float limit;

                // The step is added after the measurement, and the comparison and limit follow the
                // direction. For example, begin 0, end 0.5 and step 0.1 give a limit of 0.55, so
                // after the point at 0.5 the variable becomes 0.6 and is tested against 0.55; the
                // half step absorbs rounding in the accumulated sum.
                if (beginPotential < endPotential)
                {
                    comparison = StringTable.Get(-932529315);
                    limit = endPotential + EIS.StepPotential * 0.5f;
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.AddVariable, new[] { Parameters.ExtraVariable, MethodScript.ConvertValue(imp.StepPotential) }, _indentation));
                }
                else
                {
                    comparison = StringTable.Get(-932545463);
                    limit = endPotential - EIS.StepPotential * 0.5f;
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SubtractVariable, new[] { Parameters.ExtraVariable, MethodScript.ConvertValue(imp.StepPotential) }, _indentation));
                }

                // When the end is OCP-based, the script variable already moved half a step in
                // SetPGScanLoop replaces the literal limit.
                SetConditionalStatement(new[] { Parameters.ExtraVariable, comparison, IncludeVersusOCP && Method.OCPUseIndexedPar(1) ? Parameters.VsOCPVariables[1] : MethodScript.ConvertValue(limit) }, () =>
                {
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.BreakLoop, _indentation));
                });
            }
            else
            {
                // Exactly one end is OCP-based here. The test compares the OCP variable with the
                // fixed opposite end, at run time, to choose the direction.
                string[] conditions = imp.OCPUseIndexedPar(0)
                    ? new[] { Parameters.VsOCPVariables[0] + StringTable.Get(-932548003) + MethodScript.ConvertValue(imp.EndPotential) }
                    : new[] { MethodScript.ConvertValue(imp.BeginPotential) + StringTable.Get(-932548003) + Parameters.VsOCPVariables[1] };

                SetConditionalStatement(conditions, () =>
                {
                    // The first branch steps the potential down and breaks past the end minus half
                    // a step; the second branch below steps up and breaks past the end plus half a
                    // step.
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SubtractVariable, new[] { Parameters.ExtraVariable, MethodScript.ConvertValue(imp.StepPotential) }, _indentation));
                    SetConditionalStatement(new[] { Parameters.ExtraVariable, StringTable.Get(-932545463), IncludeVersusOCP && Method.OCPUseIndexedPar(1) ? Parameters.VsOCPVariables[1] : MethodScript.ConvertValue(EIS.EndPotential - EIS.StepPotential * 0.5) }, () =>
                    {
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.BreakLoop, _indentation));
                    });
                }, () =>
                {
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.AddVariable, new[] { Parameters.ExtraVariable, MethodScript.ConvertValue(imp.StepPotential) }, _indentation));
                    SetConditionalStatement(new[] { Parameters.ExtraVariable, StringTable.Get(-932529315), IncludeVersusOCP && Method.OCPUseIndexedPar(1) ? Parameters.VsOCPVariables[1] : MethodScript.ConvertValue(EIS.EndPotential + EIS.StepPotential * 0.5) }, () =>
                    {
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.BreakLoop, _indentation));
                    });
                });
            }
        }

        /// <summary>
        /// With a frequency scan, a timed loop repeats the whole scan every IntervalTime for
        /// RunTime. With a fixed frequency, the repetition is a point count in SetFixedTimeLoop
        /// instead.
        /// </summary>
        private void SetTimeScanLoop(ImpedimetricMethod imp, float fEnd, float fStart, int nFrequencies)
        {
            if (EIS.FreqType == enumFrequencyType.Scan)
            {
                SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);
                SetTimedLoop(() => { SetFixedLoop(imp, fEnd, fStart, nFrequencies); }, imp.IntervalTime, imp.RunTime, 0);
            }
            else
            {
                // The count is (RunTime + IntervalTime) / IntervalTime rounded up, which counts
                // the point at time zero as well. For example, RunTime 10 and IntervalTime 2 give
                // 6 points.
                SetFixedTimeLoop(imp, fEnd, (int)Math.Ceiling((imp.RunTime + imp.IntervalTime) / imp.IntervalTime), MethodScript.MeasurementLoopStages.Measurement);
            }
        }

        /// <summary>
        /// Body of one timed-loop iteration: it resets the ranges and then runs one full frequency
        /// scan at the fixed or OCP-based potential.
        /// </summary>
        private void SetFixedLoop(ImpedimetricMethod imp, float fEnd, float fStart, int nFrequencies)
        {
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(EIS.Ranging.MinimumCurrentRange, EIS.Ranging.MaximumCurrentRange, EIS.Ranging.MaximumCurrentRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(EIS.RangingPotential.MinimumPotentialRange, EIS.RangingPotential.MaximumPotentialRange, EIS.RangingPotential.MaximumPotentialRange, Capabilities, _indentation, Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            string potStr = IsVersusOCP && EIS.OCPUseIndexedPar(0) ? ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(EIS.VersusOCPPotential) : MethodScript.ConvertValue(EIS.Potential);
            SetMethodLoop(imp, fEnd, fStart, nFrequencies, potStr, MethodScript.MeasurementLoopStages.Measurement);
        }

        /// <summary>
        /// Creates the loop that measures the impedance repeatedly at a single frequency.
        /// </summary>
        /// <param name="imp"></param>
        /// <param name="frequency"></param>
        /// <param name="nFrequencies"></param>
        /// <param name="currentMeasurementLoopStage"></param>
        protected void SetFixedTimeLoop(ImpedimetricMethod imp, float frequency, int nFrequencies, MethodScript.MeasurementLoopStages currentMeasurementLoopStage = MethodScript.MeasurementLoopStages.Measurement)
        {
            // TimeScanVariable is the ExtraVariable unless a subclass overrides it; it is set here
            // before the impedance loop starts.
            Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new[] { TimeScanVariable, "15", Devices.MethodScriptDeviceCapabilities.GetPckChar(Devices.MethodScriptDeviceCapabilities.PckIDs.TIME) }, _indentation));

            string potStr = IsVersusOCP && EIS.OCPUseIndexedPar(0) ? ForEditor ? Parameters.VsOCPVariables[0] : MethodScript.ConvertValue(EIS.VersusOCPPotential) : MethodScript.ConvertValue(EIS.Potential);

            // The start trigger is emitted only for the real measurement, not when this loop is
            // used for AC equilibration.
            if (currentMeasurementLoopStage == MethodScript.MeasurementLoopStages.Measurement)
                SetDigitalTrigger(Method.UseTriggerOnStart, Method.TriggerValueOnStart);

            // Start and end are the same frequency, so nFrequencies acts as the number of repeated
            // points at that frequency.
            SetMethodLoop(imp, frequency, frequency, nFrequencies, potStr, currentMeasurementLoopStage);
        }

        private void SetMethodLoop(ImpedimetricMethod imp, float fEnd, float fStart, int nFrequencies, string potStr, MethodScript.MeasurementLoopStages measurementLoopStage)
        {
            // Builds the argument array and the acquired-variable list for the dual or single
            // impedance command, then passes both to the base SetMethodLoop. Argument positions
            // are fixed, so an index shift changes the meaning of every later argument.
            if (RecordDualEIS)
            {
                // The mode starts at 1, so Bipot and any unmatched mode both produce 1; the other
                // two modes give 2 and 3.
                int mode = 1;
                switch (imp.RecordDualEISMode)
                {
                    case DualEISModes.Bipot:
                        mode = 1;
                        break;
                    case DualEISModes.ReferenceVersusSense2:
                        mode = 2;
                        break;
                    case DualEISModes.SenseWorkingElectrodeVsSense2:
                        mode = 3;
                        break;
                }
                // Thirteen slots normally; a fourteenth holds the array argument when ShowISTDD is
                // set. In dual mode the time-domain options are always included.
                var dualEISArgs = new string[ShowISTDD ? 14 : 13];
                dualEISArgs[0] = MethodScript.ConvertValue(mode);
                dualEISArgs[1] = Parameters.FrequencyVariable;
                dualEISArgs[2] = Parameters.RealImpedanceVariable;
                dualEISArgs[3] = Parameters.ImaginaryImpedanceVariable;
                dualEISArgs[4] = Parameters.RealImpedanceVariable2;
                dualEISArgs[5] = Parameters.ImaginaryImpedanceVariable2;
                dualEISArgs[6] = MethodScript.ConvertValue(imp.Eac);
                dualEISArgs[7] = MethodScript.ConvertValue(fEnd);
                dualEISArgs[8] = MethodScript.ConvertValue(fStart);
                dualEISArgs[9] = MethodScript.ConvertValue(nFrequencies);
                dualEISArgs[10] = potStr;
                dualEISArgs[11] = "z_tdd:on," + MethodScript.ConvertValue(imp.SamplingTimeMS) + "us,max";
                dualEISArgs[12] = "z_tdd_var:" + Parameters.ACPotentialVariable + ',' + Parameters.DCPotentialVariable + ',' + Parameters.ACCurrentVariable + ',' + Parameters.DCCurrentVariable + ',' + Parameters.ACAdditionalVariable + ',' + Parameters.DCAdditionalVariable + ",sr";
                
                // Begins with the method's base variable names, then adds the second impedance
                // pair and the six time-domain values in the order they appear in the z_tdd_var
                // argument.
                var acquireVarNames = Method.GetMSVariableNames(Capabilities);
                acquireVarNames.Add(Parameters.RealImpedanceVariable2);
                acquireVarNames.Add(Parameters.ImaginaryImpedanceVariable2);
                acquireVarNames.Add(Parameters.ACPotentialVariable);
                acquireVarNames.Add(Parameters.DCPotentialVariable);
                acquireVarNames.Add(Parameters.ACCurrentVariable);
                acquireVarNames.Add(Parameters.DCCurrentVariable);
                acquireVarNames.Add(Parameters.ACAdditionalVariable);
                acquireVarNames.Add(Parameters.DCAdditionalVariable);

                if (ShowISTDD)
                {
                    // Names the three time-domain arrays declared in TechniqueSpecificArrays, so
                    // their declaration and this string must stay in step.
                    dualEISArgs[13] = "z_tdd_arr:" + Parameters.PotentialArray + ',' + Parameters.CurrentArray + ',' + Parameters.AdditionalTimeDomainArray + ',' + Parameters.Index2Variable + ',' + Parameters.ExtraVariable2+ "#16x";
                    acquireVarNames.Add(Parameters.ExtraVariable2);
                }

                SetMethodLoop(Devices.MethodScriptDeviceCapabilities.MSCommands.DualElectrochemicalImpedanceSpectroscopy, dualEISArgs, true, acquireVarNames, measurementLoopStage);
            }
            else //single channel measurement
            {
                // The array length follows the options: 8 arguments without time-domain data, 10
                // with it, and 11 when the sample arrays are also returned.
                var args2 = new string[Capabilities?.SupportsEISTDD == true ? (ShowISTDD ? 11 : 10) : 8];
                args2[0] = Parameters.FrequencyVariable;
                args2[1] = Parameters.RealImpedanceVariable;
                args2[2] = Parameters.ImaginaryImpedanceVariable;
                args2[3] = MethodScript.ConvertValue(imp.Eac);
                args2[4] = MethodScript.ConvertValue(fEnd);
                args2[5] = MethodScript.ConvertValue(fStart);
                args2[6] = MethodScript.ConvertValue(nFrequencies);
                args2[7] = potStr;

                var acquireVarNames = Method.GetMSVariableNames(Capabilities);

                if (Capabilities.SupportsEISTDD)
                {
                    // The time-domain arguments are filled only when the device supports them, so
                    // the array is never read past the length chosen above.
                    args2[8] = "tdd:on," + MethodScript.ConvertValue(imp.SamplingTimeMS) + "us,max";
                    args2[9] = "tdd_var:" + Parameters.ACPotentialVariable + ',' + Parameters.DCPotentialVariable + ',' + Parameters.ACCurrentVariable + ',' + Parameters.DCCurrentVariable + ",sr";
                    acquireVarNames.Add(Parameters.ACPotentialVariable);
                    acquireVarNames.Add(Parameters.DCPotentialVariable);
                    acquireVarNames.Add(Parameters.ACCurrentVariable);
                    acquireVarNames.Add(Parameters.DCCurrentVariable);
                    if (ShowISTDD)
                    {
                        // Only two arrays here, unlike dual mode; AdditionalTimeDomainArray is not
                        // referenced in single-channel output.
                        args2[10] = "tdd_arr:" + Parameters.PotentialArray + ',' + Parameters.CurrentArray + ',' + Parameters.Index2Variable + ',' + Parameters.ExtraVariable2 + "#16x";
                        acquireVarNames.Add(Parameters.ExtraVariable2);
                    }
                }

                SetMethodLoop(Devices.MethodScriptDeviceCapabilities.MSCommands.ElectrochemicalImpedanceSpectroscopy, args2, true, acquireVarNames, measurementLoopStage);
            }
        }

        #endregion
    }
}
