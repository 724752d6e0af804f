/*
 * Builds the MethodScript for a galvanostatic impedance measurement by overriding the hooks of
 * MethodScriptISBase and appending ScriptLine objects to the shared Builder at the current
 * _indentation. SetPretreatment and SetEquilabration set up the cell, ranges and a DC or AC
 * equilibration. SetMethodLoop then picks a fixed, current-scan or time-scan loop from the
 * method's ScanType. Every measuring path ends in the six-argument FixedMethod, which assembles
 * the argument list of the GEIS command. TechniqueSpecificVariables and TechniqueSpecificArrays
 * declare the script variables those paths write, including ExtraVariable, which holds the stepped
 * current in a current scan and a start time in the other fixed-frequency paths.
 */
namespace CalnoRen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CalnoRen.Devices;
    using CalnoRen.Techniques;
    using CalnoRen.Techniques.Impedance;
    using PckIDs = CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs;

    /// <summary>
    /// MethodScript adapter for galvanostatic impedimetric measurements
    /// </summary>
    public class MethodScriptGEIS : MethodScriptISBase
    {
        /// <summary>
        /// Keeps no state of its own; all arguments go to the base adapter, and connMS may stay
        /// null.
        /// </summary>
        public MethodScriptGEIS(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// Because this uses 'as', it is null when Method is not an ImpedimetricGstatMethod, and
        /// every member below that dereferences it would then throw a NullReferenceException.
        /// </summary>
        private ImpedimetricGstatMethod GstatMethod => this.Method as ImpedimetricGstatMethod;

        ///<inheritdoc/>
        protected override bool HasACEquilibration => this.Capabilities.SupportsISStartingRange && this.GstatMethod.GEquilibrationTime > 0;
        ///<inheritdoc/>
        protected override float EquilibrationTime => this.GstatMethod.GEquilibrationTime;

        ///<inheritdoc/>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            // With pretreatment included, SetPretreatment emits these ranges itself through
            // SetRanges after the pretreatment block, so this call adds nothing.
            if (this.IncludePretreatment)
            {
                return;
            }
            // Only the potential ranging is used; iRanging and both flags are ignored, because
            // SetRanges takes the current side from the method's applied current range.
            this.SetRanges(eRanging);
        }

        /// <summary>
        /// Emits two autoranging blocks: one for the measured WE-RE potential, bounded by the
        /// minimum and maximum potential ranges, and one for the applied current from
        /// AppliedCurrentRange.
        /// </summary>
        private void SetRanges(RangingPotential eRanging)
        {
            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(eRanging.MinimumPotentialRange, eRanging.MaximumPotentialRange, eRanging.MaximumPotentialRange, this.Capabilities, this._indentation, PckIDs.POTENTIAL_WE_RE));
            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GstatMethod.AppliedCurrentRange, this.Capabilities, this._indentation, PckIDs.APPLIED_CURRENT));
        }

        ///<inheritdoc/>
        protected override void SetPretreatment(bool resetERanging = true)
        {
            // high speed
            base.SetPGStatMode(MethodScript.PGStatModes.HighSpeed);
            // This is the overload that takes a value, not the parameterless override below, so
            // the IncludePretreatment early return does not block it; base.SetPGStatMode on the
            // line above likewise bypasses this class's override.
            this.SetBandwidth(this.PremeasurementBandwidth);

            // During pretreatment the measured current channel is autoranged from Method.Ranging,
            // whereas the impedance phase ranges the applied current instead.
            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.Method.Ranging, this.Capabilities, this._indentation, PckIDs.CURRENT));

            // Passes false whatever resetERanging the caller gave, so the base pretreatment does
            // not reset potential ranging, which SetRanges sets again below.
            base.SetPretreatment(false);

            // Restores the method's own mode after the high speed pretreatment, again through base
            // so the override's early return is skipped.
            base.SetPGStatMode(this.Method.PGStatMode);
            // The premeasurement bandwidth is kept only when an equilibration follows and it is at
            // least ten times the method bandwidth; otherwise the method bandwidth is used.
            this.SetBandwidth(this.HasEquilibration && this.IsPremeasurementBandwidthFactor10Larger ? this.PremeasurementBandwidth : this.Method.Bandwidth);
            // Re-emits the potential and applied current ranges for the measurement that follows
            // the pretreatment.
            this.SetRanges(this.Method.RangingPotential);
            // With NaN as value this takes the branch that switches the cell on without a set
            // potential: at the measured potential on Nexus devices, at zero current on the
            // others.
            this.SetCell(true, float.NaN, false);
        }

        ///<inheritdoc/>
        protected override void SetEquilabration()
        {
                if (this.Method.UseStirrer)
                {
                    this.SetStirrer(false);
                }
                // The cast truncates, so an equilibration time of 2.7 s gives 2, and anything
                // below 1 s gives 0 and emits no equilibration here.
                int equiltime = (int)this.GstatMethod.GEquilibrationTime;
                if (equiltime > 0)
                {
                    // The equilibration trigger is only emitted when an equilibration actually
                    // runs.
                    this.SetDigitalTrigger(this.Method.UseTriggerOnEquil, this.Method.TriggerValueOnEquil);

                    // With starting range support, equilibration runs as a fixed-frequency
                    // impedance loop at MaxFrequency, with the point count equal to the
                    // equilibration time divided by the larger of DefaultIntervalTime and one
                    // period. For example, 10 s at 0.5 Hz with DefaultIntervalTime under 2 s gives
                    // ceil(10 / 2) = 5. Without that support, a plain DC current is applied.
                    if (this.Capabilities.SupportsISStartingRange)
                    {
                        // ShowTDDMS is switched off only for the equilibration loop and put back
                        // afterwards; if the loop generation throws, the old value is not
                        // restored.
                        bool oldtddms = this.GstatMethod.ShowTDDMS;
                        this.GstatMethod.ShowTDDMS = false;

                        //trim
                        if (this.Capabilities.SupportsISTrim)
                        {
                            // Trim on the WE-RE potential channel is switched on just around the
                            // equilibration loop and off again once it has been emitted.
                            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.ISTrimEnable, new[]{MethodScriptDeviceCapabilities.GetVar(PckIDs.POTENTIAL_WE_RE),"on" }, this._indentation));
                        }

                        //applied en measure at same time!
                        this.FixedMethod(this.GstatMethod, this.GstatMethod.MaxFrequency, (int)Math.Ceiling(this.GstatMethod.GEquilibrationTime / Math.Max(DefaultIntervalTime, (1 / this.GstatMethod.MaxFrequency))), MethodScript.MeasurementLoopStages.Equilibration);

                        //trim
                        if (this.Capabilities.SupportsISTrim)
                        {
                            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.ISTrimEnable, new[] { MethodScriptDeviceCapabilities.GetVar(PckIDs.POTENTIAL_WE_RE), "off" }, this._indentation));
                        }
                        // Restores the caller's setting so the later measurement loop sees the
                        // original value.
                        this.GstatMethod.ShowTDDMS = oldtddms;

                    }
                    else
                    {
                    // Applies the DC level the measurement will start with, BeginCurrent for a
                    // current scan and Idc otherwise, in the current range decoded from the
                    // applied range's CR byte.
                    this.ApplyCurrent(equiltime, this.GstatMethod.ScanType == enumScanType.PGScan ? this.GstatMethod.BeginCurrent : this.GstatMethod.Idc, MethodScript.MeasurementLoopStages.Equilibration, CurrentRange.GetCRfromCRByte(this.GstatMethod.AppliedCurrentRange.CRbyte));
                    // Only when potential autoranging spans more than one range is the range then
                    // fixed at the maximum before the measurement starts.
                    if (this.Method.RangingPotential.MaximumPotentialRange != this.Method.RangingPotential.MinimumPotentialRange)
                        {
                            this.Builder.Add(RangeScriptLines.CreateRangeLine(this.Method.RangingPotential.MaximumPotentialRange, this.Capabilities, this._indentation, PckIDs.POTENTIAL_WE_RE));
                        }
                }
                }
        }

        ///<inheritdoc/>
        protected override void SetPGStatMode(MethodScript.PGStatModes mode)
        {
            // Skipped with pretreatment because SetPretreatment sets the mode itself through
            // base.SetPGStatMode.
            if (this.IncludePretreatment)
            {
                return;
            }
            base.SetPGStatMode(mode);
        }
        ///<inheritdoc/>
        protected override void SetBandwidth()
        {
            // Skipped with pretreatment for the same reason; SetPretreatment sets the bandwidth
            // through the overload that takes a value.
            if (this.IncludePretreatment)
            {
                return;
            }
            base.SetBandwidth();
        }

        ///<inheritdoc/>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            // Passing false always emits only a cell-off line and ignores value and vsOCP.
            if (cellOn)
            {
                //constant WE potential meas with constant cell current
                if (!float.IsNaN(value))
                {
                    // A given value is used as a fixed cell potential before the cell is switched
                    // on; vsOCP is not used in either branch.
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, MethodScript.ConvertValue(value, 0), this._indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, this._indentation));
                }
                //constant Cell Potential, measure current
                //constant Cell Current, measure potential
                else
                {
                    // WE to RE meas
                    bool wetore = this.Capabilities is Devices.NexusCapabilities;
                    // On Nexus devices one WE-RE potential sample is taken into PotentialVariable,
                    // at the minimum sample period for the method bandwidth. The cell is then
                    // switched on at that previous potential.
                    if (wetore)
                    {
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, new[] { MethodScript.ConvertValue(this.Capabilities.GetMinSamplePeriod(this.Method.Bandwidth), 0), this.Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetVar(PckIDs.POTENTIAL_WE_RE) }, this._indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, new[] { $"previous {this.Parameters.PotentialVariable} V" }, this._indentation));
                    }
                    else
                    {
                        // Other devices get a zero cell current before switch-on, so no DC current
                        // is applied until the loop sets one.
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellCurrent, MethodScript.ConvertValue(0d, 0), this._indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, this._indentation));
                    }
                }
            }
            //turn off
            else
            {
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, this._indentation));
            }
        }

        ///<inheritdoc/>
        protected override List<string> TechniqueSpecificVariables()
        {
            // Extends the base list. Every variable named in the parameter lists built below must
            // be declared here.
            List<string> vars = base.TechniqueSpecificVariables();

            vars.Add(this.Parameters.PotentialVariable);
            vars.Add(this.Parameters.FrequencyVariable);
            vars.Add(this.Parameters.RealImpedanceVariable);
            vars.Add(this.Parameters.ImaginaryImpedanceVariable);
            // These four names receive the f_ outputs in parameters[9] of the six-argument
            // FixedMethod, which is filled under the same SupportsEISTDD condition.
            if (this.Capabilities.SupportsEISTDD)
            {
                vars.Add(this.Parameters.ACPotentialVariable);
                vars.Add(this.Parameters.DCPotentialVariable);
                vars.Add(this.Parameters.ACCurrentVariable);
                vars.Add(this.Parameters.DCCurrentVariable);
                // ExtraVariable2 and Index2Variable appear in parameters[10], which exists only
                // when ShowISTDD is set.
                if (this.ShowISTDD)
                {
                    vars.Add(this.Parameters.ExtraVariable2);
                    vars.Add(this.Parameters.IndexVariable);
                    vars.Add(this.Parameters.Index2Variable);
                }
            }

            // Current and potential variables are needed for pretreatment and for the DC
            // equilibration path of SetEquilabration, taken when the device lacks starting range
            // support.
            if (this.IncludePretreatment || (this.GstatMethod.GEquilibrationTime > 0 && !this.Capabilities.SupportsISStartingRange))
            {
                vars.Add(this.Parameters.CurrentVariable);
                vars.Add(this.Parameters.PotentialVariable);
            }

            //wave form, to be able to prepend with potential or current
            if (this.Capabilities is Devices.NexusCapabilities && !vars.Contains(this.Parameters.PotentialVariable))
            {
                vars.Add(this.Parameters.PotentialVariable);
            }

            // ExtraVariable holds the stepped current in a current scan and the start time written
            // by the four-argument FixedMethod, which runs for equilibration with starting range
            // support and for a time scan at a fixed frequency.
            if((this.GstatMethod.ScanType != enumScanType.Fixed) || (this.Capabilities.SupportsISStartingRange && this.EquilibrationTime > 0))
            {
                vars.Add(Parameters.ExtraVariable);
            }

            return vars;
        }

        ///<inheritdoc/>
        protected override List<(string, int)> TechniqueSpecificArrays()
        {
            List<(string, int)> vars = base.TechniqueSpecificArrays();

            // Both 4096-element arrays are filled through parameters[10], so they are declared
            // under the same ShowISTDD condition.
            if (this.ShowISTDD)
            {
                vars.Add((this.Parameters.PotentialArray, 4096));
                vars.Add((this.Parameters.CurrentArray, 4096));
            }
            return vars;
        }

        /// <inheritdoc/>
        protected override void DeclareTechniqueSpecificVsOCPVariables()
        {
        }

        ///<inheritdoc/>
        protected override void SetMethodLoop()
        {
            int nFrequencies;
            float Estart, Eend;
            // Despite the E names, Estart and Eend carry frequencies: minimum and maximum for a
            // scan, or the single fixed frequency with a count of 1.
            if (this.GstatMethod.FreqType == enumFrequencyType.Scan)
            {
                nFrequencies = this.GstatMethod.nFrequencies;
                Eend = this.GstatMethod.MaxFrequency;
                Estart = this.GstatMethod.MinFrequency;
            }
            else
            {
                nFrequencies = 1;
                Eend = Estart = this.GstatMethod.FixedFrequency;
            }

            // Any other ScanType value emits no measurement loop.
            switch (this.GstatMethod.ScanType)
            {
                case enumScanType.PGScan:
                    this.PerformPGScan(this.GstatMethod, Eend, Estart, nFrequencies);
                    break;
                case enumScanType.TimeScan:
                    this.PerformTimeScan(this.GstatMethod, Eend, Estart, nFrequencies);
                    break;
                case enumScanType.Fixed:
                    this.SetDigitalTrigger(this.Method.UseTriggerOnStart, this.Method.TriggerValueOnStart);
                    // A fixed scan is one GEIS command at constant DC current Idc, preceded by the
                    // start trigger.
                    this.FixedMethod(this.GstatMethod, Eend, Estart, nFrequencies, MethodScript.ConvertValue(this.GstatMethod.Idc, this.GstatMethod.AppliedCurrentRange), MethodScript.MeasurementLoopStages.Measurement);
                    break;
            }
        }

        /// <summary>
        /// Seeds ExtraVariable with BeginCurrent as an applied-current value, fires the start
        /// trigger, then repeats PerformPGScanAtCurrent in a generic loop.
        /// </summary>
        private void PerformPGScan(ImpedimetricGstatMethod method, float eend, float estart, int nfrequencies)
        {
            //Set equilibrattion to last current, level current did not work for 2510 (Nuvoton),  others didn't have startingcurrentrange anyway, so only relevant for hidden equilibration
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new[] { this.Parameters.ExtraVariable, MethodScript.ConvertValue(method.BeginCurrent, method.AppliedCurrentRange), MethodScriptDeviceCapabilities.GetVar(PckIDs.APPLIED_CURRENT) }, this._indentation));

            this.SetDigitalTrigger(this.Method.UseTriggerOnStart, this.Method.TriggerValueOnStart);

            // The loop has no count of its own; it is ended by the conditional repeat that
            // PerformPGScanAtCurrent emits at the end of each pass.
            this.SetGenericLoop(() => this.PerformPGScanAtCurrent(method, eend, estart, nfrequencies), 0, true);
        }

        private void PerformTimeScan(ImpedimetricGstatMethod method, float eend, float estart, int nfrequencies)
        {
            // A frequency scan runs as a timed loop every IntervalTime for RunTime. A fixed
            // frequency becomes one GEIS command with ceil((RunTime + IntervalTime) /
            // IntervalTime) points, for example 60 s and 10 s giving 7.
            if (this.GstatMethod.FreqType == enumFrequencyType.Scan)
            {
                this.SetDigitalTrigger(this.Method.UseTriggerOnStart, this.Method.TriggerValueOnStart);
                this.SetTimedLoop(() => this.PerformFastLinearScanAtCurrentRange(method, eend, estart, nfrequencies), method.IntervalTime, method.RunTime, 0f);
            }
            else
            {
                this.FixedMethod(method, eend, (int)Math.Ceiling((method.RunTime + method.IntervalTime) / method.IntervalTime), MethodScript.MeasurementLoopStages.Measurement);
            }
        }

        private void PerformPGScanAtCurrent(ImpedimetricGstatMethod method, float eend, float estart, int nfrequencies)
        {
            string comparison; float limit;
            if (this.GstatMethod.FreqType == enumFrequencyType.Scan)
            {
                // Potential autoranging is re-emitted on every pass only for frequency scans.
                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GstatMethod.RangingPotential.MinimumPotentialRange, this.GstatMethod.RangingPotential.MaximumPotentialRange, this.GstatMethod.RangingPotential.MaximumPotentialRange, this.Capabilities, this._indentation, PckIDs.POTENTIAL_WE_RE));
            }
            // The DC current argument is the script variable itself, so each pass measures at the
            // current stepped by the previous pass.
            this.FixedMethod(method, eend, estart, nfrequencies, this.Parameters.ExtraVariable, MethodScript.MeasurementLoopStages.Measurement);

            // Equal begin and end currents take the decreasing branch.
            if (this.GstatMethod.BeginCurrent < this.GstatMethod.EndCurrent)
            {
                //note this is always appied current, there is no conecpt of Anodic / cathodic in an impedance measurement
                comparison = "lt";
                // The half-step margin absorbs rounding. With Begin 0, End 1 mA and Step 0.25 mA
                // the limit is 1.125 mA: points at 0, 0.25, 0.5, 0.75 and 1 mA are measured, then
                // 1.25 mA fails "lt" and the loop stops.
                limit = this.GstatMethod.EndCurrent + this.GstatMethod.StepCurrent * 0.5f;
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new[] { this.Parameters.ExtraVariable, MethodScript.ConvertValue(method.StepCurrent, method.AppliedCurrentRange) }, this._indentation));
            }
            else
            {
                comparison = "gt";
                // Mirrors the increasing case, subtracting StepCurrent, so a positive step is
                // expected in both directions.
                limit = this.GstatMethod.EndCurrent - this.GstatMethod.StepCurrent * 0.5f;
                // The step is applied after the measurement, and the conditional below repeats the
                // loop body while ExtraVariable is still within the limit.
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SubtractVariable, new[] { this.Parameters.ExtraVariable, MethodScript.ConvertValue(method.StepCurrent, method.AppliedCurrentRange) }, this._indentation));
            }

            //if (next_current <_or > limit) goto repeat
            this.SetConditionalStatement(new[] { this.Parameters.ExtraVariable, comparison, MethodScript.ConvertValue(limit,  method.AppliedCurrentRange) },
                () => this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.RepeatCommands, this._indentation))); 
        }

        private void PerformFastLinearScanAtCurrentRange(ImpedimetricGstatMethod method, float eend, float estart, int nfrequencies)
        {
            // Re-emits potential autoranging on every timed iteration before the frequency scan at
            // constant Idc.
            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GstatMethod.RangingPotential.MinimumPotentialRange, this.GstatMethod.RangingPotential.MaximumPotentialRange, this.GstatMethod.RangingPotential.MaximumPotentialRange, this.Capabilities, this._indentation, PckIDs.POTENTIAL_WE_RE));
            this.FixedMethod(method, eend, estart, nfrequencies, MethodScript.ConvertValue(method.Idc, method.AppliedCurrentRange), MethodScript.MeasurementLoopStages.Measurement);
        }

        /// <summary>
        /// Runs a single frequency repeatedly: eend is passed as both start and end, so
        /// nfrequencies acts as the number of repeated points.
        /// </summary>
        private void FixedMethod(ImpedimetricGstatMethod method, float eend, int nfrequencies, MethodScript.MeasurementLoopStages stage)
        {
            // save the start time in a variable, so we can calculate the run time
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new[] { this.Parameters.ExtraVariable, "on", MethodScriptDeviceCapabilities.GetVar(PckIDs.TIME) }, this._indentation));

            // During equilibration the trigger has already been set by SetEquilabration, so the
            // start trigger fires only for the measurement stage.
            if (stage == MethodScript.MeasurementLoopStages.Measurement)
            {
                this.SetDigitalTrigger(this.Method.UseTriggerOnStart, this.Method.TriggerValueOnStart);
            }
            this.FixedMethod(method, eend, eend, nfrequencies, MethodScript.ConvertValue(method.Idc, method.AppliedCurrentRange), stage);
        }

        private void FixedMethod(ImpedimetricGstatMethod method, float eend, float estart, int nfrequencies, string idc, MethodScript.MeasurementLoopStages stage)
        {
            // The argument count is 8 without time-domain data, 10 with it, and 11 when ShowISTDD
            // adds the raw array output.
            string[] parameters = new string[this.Capabilities is null || !this.Capabilities.SupportsEISTDD ? 8 : this.ShowISTDD ? 11 : 10];
            parameters[0] = this.Parameters.FrequencyVariable;
            parameters[1] = this.Parameters.RealImpedanceVariable;
            parameters[2] = this.Parameters.ImaginaryImpedanceVariable;
            // The AC amplitude is encoded in the applied current range, while frequencies and the
            // count are converted with 0.
            parameters[3] = MethodScript.ConvertValue(method.Iac, method.AppliedCurrentRange);
            parameters[4] = MethodScript.ConvertValue(eend, 0);
            parameters[5] = MethodScript.ConvertValue(estart, 0);
            parameters[6] = MethodScript.ConvertValue(nfrequencies, 0);
            parameters[7] = idc;

            // The locals list starts from the method's own names, and the extra outputs written by
            // the command are added to it.
            List<string> localVariables = this.Method.GetMSVariableNames(this.Capabilities);
            if (this.Capabilities.SupportsEISTDD)
            {
                // Time-domain data is sampled at SamplingTimeMS, written in milliseconds with the
                // "previous" keyword.
                parameters[8] = "previous " + MethodScript.ConvertValue(method.SamplingTimeMS, 0) + " mS";
                parameters[9] = "new f_" + this.Parameters.ACPotentialVariable + " f_" + this.Parameters.DCPotentialVariable + " f_" + this.Parameters.ACCurrentVariable + " f_" + this.Parameters.DCCurrentVariable + " V";
                localVariables.Add(this.Parameters.ACPotentialVariable);
                localVariables.Add(this.Parameters.DCPotentialVariable);
                localVariables.Add(this.Parameters.ACCurrentVariable);
                localVariables.Add(this.Parameters.DCCurrentVariable);

                if (this.ShowISTDD)
                {
                    // Points the command's raw potential and current data at the two 4096-element
                    // arrays declared in TechniqueSpecificArrays.
                    parameters[10] = "new " + this.Parameters.PotentialArray + " f_" + this.Parameters.CurrentArray + " f_" + this.Parameters.Index2Variable + " f_" + this.Parameters.ExtraVariable2 + " (,)";
                    localVariables.Add(this.Parameters.ExtraVariable2);
                }
            }

            // Hands the full argument list and locals to the base loop builder, tagged with the
            // stage so equilibration and measurement loops are told apart.
            this.SetMethodLoop(Devices.MethodScriptDeviceCapabilities.MSCommands.GalvanostaticElectrochemicalImpedanceSpectroscopy, parameters, true, localVariables, stage);
        }
    }
}
