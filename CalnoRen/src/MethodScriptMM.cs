/*
 * Builds the method script for a mixed-mode method, which is an ordered list of stages (ConstantE,
 * ConstantI, SweepE, OpenCircuit, Impedance) repeated for nCycles cycles. SetMethodLoop writes the
 * first cycle through SetFirstCycle, then writes either one more cycle inline or a generic loop
 * over the remaining nCycles - 1 cycles. Each SetStage call dispatches on the stage type to a
 * writer. That writer emits mode, bandwidth, range and cell lines, then the stage's measurement
 * loop. While the base class builds that loop, it calls the overridden hooks
 * (UpdateCalculatedVariables, InsertTimeVariable, UpdateTimeDataVariable, SetLimits), which read
 * the current stage that SetStage stored. The writers also share first-range flags and the last
 * applied mode across calls; ReinitializeState clears them, and GetPckVariables lists the script
 * variables that the mix of stages needs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Comm;


namespace CalnoRen
{
    public class MethodScriptMM : MethodScript
    {
        /// <summary>
        /// Stage now being written, set by SetStage before it dispatches. The limit, time and
        /// calculated-variable overrides branch on its StageType, so they must only run while a
        /// stage writer is emitting its measurement loop.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IMixedModeStage _currentStage;
        /// <summary>
        /// Same stage object as _currentStage, held as a Method. The overrides read RunTime, the
        /// limit values and GetIntervalTime from it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Method _currentStageMethod;
        /// <summary>
        /// True until a stage has set the current range. It is cleared by the ConstantE, ConstantI
        /// and SweepE writers, and by the Impedance writer unless Capabilities is
        /// EmStatPicoCapabilities. While it is true, a ConstantE or SweepE stage writes fresh
        /// current range lines. Once it is false, those stages call ClampRange on the current
        /// variable when Ranging is autoranging.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _isFirstCurrentRange = true;
        /// <summary>
        /// True until a stage has set the potential range. Every one of the five stage writers
        /// clears it. The ConstantI and OpenCircuit writers read it to choose between writing fresh
        /// potential range lines and calling ClampRange on the potential variable.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _isFirstPotentialRange = true;
        /// <summary>
        /// Last mode written through ApplyOptimalPGStatMode; null means none has been written by it
        /// yet. Only modes written through that method are recorded here, not the direct
        /// base.SetPGStatMode calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PGStatModes? _appliedPGStatMode = null;
        /// <summary>
        /// Set by SetImpedanceStage to whether that impedance stage is the first stage of the first
        /// cycle. InsertTimeVariable reads it to decide whether to add the conditional call to
        /// RestartImpedanceTimer inside the loop.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _isFirstImpedanceStage = false;

        /// <summary>
        /// Adds no state of its own; the per-stage fields start at their declared defaults.
        /// </summary>
        public MethodScriptMM(Method method, MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
            : base(method, capabilities, forEditor, connMS)
        {
        }

        /// <summary>
        /// Returns the configured method as MixedMode, or null when it is another type. Most
        /// callers dereference the result directly.
        /// </summary>
        MixedMode GetMixedMode()
        {
            return this.Method as MixedMode;
        }

        /// <summary>
        /// Reported to the base class so that it treats this script type as one without
        /// equilibration support.
        /// </summary>
        protected override bool SupportsEquilibration
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the stage pointers, sets both first-range flags back to true and forgets the
        /// applied mode. Only then does the base reset run, so a rebuilt script starts as if no
        /// stage had been written.
        /// </summary>
        protected override void ReinitializeState()
        {
            this._currentStage = null;
            this._currentStageMethod = null;
            this._isFirstCurrentRange = true;
            this._isFirstPotentialRange = true;
            this._appliedPGStatMode = null;
            base.ReinitializeState();
        }

        /// <summary>
        /// Passes this script's own mixed-mode method and its IncludePretreatment flag to
        /// GetPckVariables.
        /// </summary>
        protected override List<string> TechniqueSpecificVariables()
        {
            var result = GetPckVariables(this.GetMixedMode(), this.IncludePretreatment);
            return result;
        }

        /// <summary>
        /// Collects, group by group, the names of the script variables that the stages and cycles
        /// will use. Each block below adds the variables for one feature. Duplicates are removed at
        /// the end with Distinct, so a block may freely add a name that another block already
        /// added.
        /// </summary>
        public List<string> GetPckVariables(MixedMode mm, bool hasPretreatment)
        {
            var list = new List<string>();
            // One entry per stage, index-aligned with mm.Stages, and null for a stage that is not
            // an IMixedModeStage. The loops below depend on this alignment when they index both
            // lists with the same i.
            var stageTypes = mm.Stages.Select(a => (a as IMixedModeStage)?.StageType).ToList();
            // True when any stage has at least one true value in its VsEiPropertiesList. Such
            // stages compute setpoints from earlier measured values, so they need the extra
            // variables added further down.
            var hasCE = mm.Stages.Any(a => a is IMixedModeStage stage && stage.VsEiPropertiesList != null && stage.VsEiPropertiesList.Values.Any(v => v));
            var hasDcStage = stageTypes.Any(a => a == MixedMode.EnumMixedModeStageType.ConstantI || a == MixedMode.EnumMixedModeStageType.ConstantE || a == MixedMode.EnumMixedModeStageType.SweepE);
            // Current and potential are needed by every DC stage and by pretreatment. Both are
            // needed even when the recorded list is shorter, because later stages clamp or offset
            // against them.
            if (hasDcStage || hasPretreatment)
            {
                list.Add(Parameters.CurrentVariable);
                list.Add(Parameters.PotentialVariable);
            }
            // An OpenCircuit stage measures only potential.
            if (stageTypes.Contains(MixedMode.EnumMixedModeStageType.OpenCircuit))
            {
                list.Add(Parameters.PotentialVariable);
            }
            // Impedance stages record frequency and the real and imaginary parts. ExtraVariable
            // holds the stage timer that SetImpedanceStage starts. The three extra names for
            // devices other than EmStatPicoCapabilities match the sampling-time and variable-list
            // arguments that SetImpedanceStage appends.
            if (stageTypes.Contains(MixedMode.EnumMixedModeStageType.Impedance))
            {
                list.Add(Parameters.FrequencyVariable);
                list.Add(Parameters.RealImpedanceVariable);
                list.Add(Parameters.ImaginaryImpedanceVariable);
                list.Add(Parameters.ExtraVariable);
                if (!(this.Capabilities is EmStatPicoCapabilities))
                {
                    list.Add(Parameters.Temp2Variable);
                    list.Add(Parameters.CurrentVariable);
                    list.Add(Parameters.PotentialVariable);
                }

                // ExtraVariable4 is the counter that SetImpedanceStage sets to 0 and
                // RestartImpedanceTimer increments. It is needed when any stage of this script's
                // own method is a MixedModeStageEIS.
                var hasGENERIC1 = GetMixedMode().Stages
                    .FirstOrDefault(a => { return a is MixedModeStageEIS; }) != null;
                if (hasGENERIC1)
                {
                    list.Add(Parameters.ExtraVariable4);
                }
            }

            // TempVariable holds setpoints offset by a measured value. The loop looks at stage
            // pairs. When an Impedance stage is followed by a stage with any flag set, isRetrieved
            // is set. When a SweepE stage has every flag set, isFixedCurrent is set. For example,
            // [Impedance, SweepE with only IsRetrieved true] sets isRetrieved at i = 0 and nothing
            // at i = 1.
            if (hasCE)
            {
                list.Add(Parameters.TempVariable);
                int c = stageTypes.Count;
                bool isFixedCurrent = false;
                bool isRetrieved = false;
                for (int i = 0; i < c; i++)
                {
                    if (stageTypes[i] == MixedMode.EnumMixedModeStageType.Impedance
                                && (i + 1) < c)
                    {
                        // For a pair whose first stage is Impedance, the flags read here belong to
                        // the stage after the impedance stage, not to the impedance stage itself.
                        var stage = mm.Stages[i + 1] as IMixedModeStage;
                        bool nextStage = stage.VsEiPropertiesList.Values.Any(j => j);
                        if (nextStage)
                            isRetrieved = true;
                    }
                    else
                    {
                        // A trailing Impedance stage also lands here, because i + 1 equals c, but
                        // it fails the SweepE test and adds nothing.
                        var stage = mm.Stages[i] as IMixedModeStage;
                        bool thisStage = stage != null && stage.StageType == MixedMode.EnumMixedModeStageType.SweepE && stage.VsEiPropertiesList.Values.All(a => a);
                        if (thisStage)
                            isFixedCurrent = true;
                    }
                }
                // Index2Variable carries the offset end potential that SetLinearSweepStage
                // computes when every flag of a SweepE stage is true.
                if (isFixedCurrent)
                {
                    list.Add(Parameters.Index2Variable);
                }
                if (isRetrieved)
                {
                    list.Add(Parameters.Temp2Variable);
                    list.Add(Parameters.CurrentVariable);
                }
            }
            // SetMethodLoop only uses SetGenericLoop when nCycles exceeds 2, and only then is
            // IndexVariable added. One cycle, or two cycles written inline, do not need it.
            if (mm.nCycles > 2)
            {
                list.Add(Parameters.IndexVariable);
            }

            // This block applies only when impedance stages are mixed with other stage types and
            // at least one of the two rangings is autoranging. In that case an autoranging stage
            // that follows an impedance stage may need Temp2 and current.
            if (stageTypes.Contains(MixedMode.EnumMixedModeStageType.Impedance) && stageTypes.Any(a => a != MixedMode.EnumMixedModeStageType.Impedance) &&
                (mm.Ranging.Autoranging || mm.RangingPotential.Autoranging))
            {
                bool hasECI = false;
                int c = stageTypes.Count;
                // A direct pair matches when an Impedance stage is followed by a ConstantE or
                // SweepE stage with current autoranging, or by a ConstantI or OpenCircuit stage
                // with potential autoranging. The first matching pair is enough, so the loop stops
                // there.
                for (int i = 0; i < c; i++)
                {
                    if (stageTypes[i] == MixedMode.EnumMixedModeStageType.Impedance
                                && (i + 1) < c)
                    {
                        var nextStage = stageTypes[i + 1];
                        if ((mm.Ranging.Autoranging && (nextStage == MixedMode.EnumMixedModeStageType.ConstantE || nextStage == MixedMode.EnumMixedModeStageType.SweepE))
                            || (mm.RangingPotential.Autoranging && (nextStage == MixedMode.EnumMixedModeStageType.ConstantI || nextStage == MixedMode.EnumMixedModeStageType.OpenCircuit)))
                        {
                            hasECI = true;
                            break;
                        }
                    }
                }
                // With more than one cycle, a trailing Impedance stage is followed by stage 0 of
                // the next cycle, so stage 0 is tested against the same rule. Example: stages
                // [ConstantE, Impedance] with nCycles 2 and current autoranging. The loop finds no
                // pair, because the impedance stage is last. This check then matches ConstantE and
                // adds Temp2 and current.
                bool hasIC1 = (!hasECI && mm.nCycles > 1) && stageTypes.Last() == MixedMode.EnumMixedModeStageType.Impedance;
                if (hasIC1)
                {
                    var firstStage = stageTypes.First();
                    if ((mm.Ranging.Autoranging && (firstStage == MixedMode.EnumMixedModeStageType.ConstantE || firstStage == MixedMode.EnumMixedModeStageType.SweepE))
                        || (mm.RangingPotential.Autoranging && (firstStage == MixedMode.EnumMixedModeStageType.ConstantI || firstStage == MixedMode.EnumMixedModeStageType.OpenCircuit)))
                    {
                        hasECI = true;
                    }
                }

                if (hasECI)
                {
                    list.Add(Parameters.Temp2Variable);
                    list.Add(Parameters.CurrentVariable);
                }
            }

            // Distinct drops the repeats that the overlapping blocks above produce, for example
            // current and potential added by both the DC block and the impedance block.
            var result = list.Distinct().ToList();
            return result;
        }

        /// <summary>
        /// Chooses MixedModeHighSpeed only when the first stage is ConstantI and there is no
        /// pretreatment. A null method, null stages, an empty stage list or any other first stage
        /// gives HighSpeed.
        /// </summary>
        protected override PGStatModes PGStatMode
        {
            get
            {
                var firstStage = this.GetMixedMode()?.Stages?.FirstOrDefault() as IMixedModeStage;
                return firstStage != null
                    ? (firstStage.StageType == MixedMode.EnumMixedModeStageType.ConstantI && !this.IncludePretreatment ? PGStatModes.MixedModeHighSpeed : PGStatModes.HighSpeed)
                    : PGStatModes.HighSpeed;
            }
        }

        /// <summary>
        /// Left empty because SetMethodLoop writes the start trigger itself, just before the first
        /// stage.
        /// </summary>
        protected override void SetDigitalTriggerOnStart()
        {
        }

        /// <summary>
        /// Writes nothing, not even the trigger, when there are no stages. Otherwise the first
        /// cycle is always written, even when nCycles is 1 or less. For nCycles = 3, the first
        /// cycle is followed by a generic loop with count 2 that runs SetNextCycle.
        /// </summary>
        protected override void SetMethodLoop()
        {
            if (this.GetMixedMode().Stages == null || this.GetMixedMode().Stages.Count == 0)
                return;

            this.SetDigitalTrigger(this.Method.UseTriggerOnStart, this.Method.TriggerValueOnStart);
            this.SetFirstCycle(GetMixedMode());
            if (GetMixedMode().nCycles == 2)
            {
                SetNextCycle(); // with 2 cycles the second cycle is written out directly
            }
            else if (GetMixedMode().nCycles > 2)
            {
                this.SetGenericLoop(SetNextCycle, GetMixedMode().nCycles - 1, false);
            }
        }

        /// <summary>
        /// Writes one repeat cycle; isFirst is false for every stage. Stage 0 takes the last
        /// stage's type as its previous type, because it follows the end of the preceding cycle.
        /// Example with [A, B, C] and nCycles 2: A gets previous C and next B, B gets A and C, and
        /// C gets B and null. The null is there because no further cycle follows when nCycles is
        /// not above 2. A single-stage list passes stage 0 as its own next stage.
        /// </summary>
        void SetNextCycle()
        {
            this.SetStage(GetMixedMode().Stages[0], (GetMixedMode().Stages.Last() as IMixedModeStage)?.StageType, GetMixedMode().Stages.Count > 1 ? GetMixedMode().Stages[1] as IMixedModeStage : GetMixedMode().Stages[0] as IMixedModeStage, 0, false);
            for (int i = 1; i < GetMixedMode().Stages.Count; i++)
            {
                this.SetStage(GetMixedMode().Stages[i], (GetMixedMode().Stages[i - 1] as IMixedModeStage)?.StageType, GetMixedMode().Stages.Count > (i + 1) ? GetMixedMode().Stages[i + 1] as IMixedModeStage : GetMixedMode().nCycles > 2 ? GetMixedMode().Stages.First() as IMixedModeStage : null, i, false);
            }
        }

        /// <summary>
        /// Writes the first cycle. Only stage 0 gets isFirst = true and a null previous type, which
        /// the stage writers use to choose their initial setup. The last stage's next stage is
        /// stage 0 when another cycle follows (nCycles &gt; 1), and null otherwise. The writers use
        /// the next stage to decide whether to seed a variable for it.
        /// </summary>
        void SetFirstCycle(MixedMode mixedMode)
        {
            this.SetStage(mixedMode.Stages[0], null, mixedMode.Stages.Count > 1 ? mixedMode.Stages[1] as IMixedModeStage : null, 0, true);
            for (int i = 1; i < mixedMode.Stages.Count; i++)
            {
                this.SetStage(mixedMode.Stages[i], (mixedMode.Stages[i - 1] as IMixedModeStage)?.StageType, mixedMode.Stages.Count > (i + 1) ? mixedMode.Stages[i + 1] as IMixedModeStage : mixedMode.nCycles > 1 ? mixedMode.Stages.First() as IMixedModeStage : null, i, false);
            }
        }

        /// <summary>
        /// Stores the stage in both fields before dispatching, because the base hooks called inside
        /// each writer's measurement loop read _currentStage and _currentStageMethod. The cast to
        /// IMixedModeStage, and the cast to each writer's method type, throw if a stage does not
        /// match. A StageType outside the five cases writes nothing.
        /// </summary>
        void SetStage(Method stageMethod, MixedMode.EnumMixedModeStageType? previousStageType, IMixedModeStage nextStage, int index, bool isFirst)
        {
            this._currentStageMethod = stageMethod;
            this._currentStage = (IMixedModeStage)stageMethod;
            switch (this._currentStage.StageType)
            {
                case (MixedMode.EnumMixedModeStageType.ConstantE):
                    this.SetConstantPotentialStage((AmperometricDetection)stageMethod, this._currentStage, previousStageType, nextStage, index, isFirst);
                    break;
                case (MixedMode.EnumMixedModeStageType.ConstantI):
                    this.SetConstantCurrentStage((Potentiometry)stageMethod, this._currentStage, previousStageType, nextStage, index, isFirst);
                    break;
                case (MixedMode.EnumMixedModeStageType.SweepE):
                    this.SetLinearSweepStage((LinearSweep)stageMethod, this._currentStage, previousStageType, nextStage, index, isFirst);
                    break;
                case (MixedMode.EnumMixedModeStageType.OpenCircuit):
                    this.SetOpenCircuitStage((OpenCircuitPotentiometry)stageMethod, this._currentStage, previousStageType, nextStage, index, isFirst);
                    break;
                case (MixedMode.EnumMixedModeStageType.Impedance):
                    this.SetImpedanceStage((ImpedimetricMethod)stageMethod, this._currentStage, previousStageType, nextStage, index, isFirst);
                    break;
            }
        }

        /// <summary>
        /// Writes a constant-potential stage. The setup depends on whether this is the very first
        /// stage and on the type of the previous stage. After the setup come an optional offset
        /// setpoint, a chronoamperometry loop and an optional seed value for the next stage.
        /// </summary>
        void SetConstantPotentialStage(AmperometricDetection method, IMixedModeStage stage, MixedMode.EnumMixedModeStageType? previousStageType, IMixedModeStage nextStage, int index, bool isFirst)
        {
            // On the very first stage with pretreatment, the mode, bandwidth and cell are left as
            // the pretreatment lines configured them (see SetInputRange and SetCell), so only the
            // current range is written here. Without pretreatment, the full setup is written:
            // mode, bandwidth, current range, potential and cell on.
            if (isFirst)
            {
                if (!this.IncludePretreatment)
                {
                    this.ApplyOptimalPGStatMode(method);
                    this.SetBandwidth(this.GetMixedMode().Bandwidth);
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    if (this.Capabilities is EmStatPicoCapabilities) // picostat doesn't have preconditioning, so need to also set range here
                    {
                        this.SetRangeMinMax(method);
                    }

                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.Potential, 0), _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
                else
                {
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                }
            }
            else
            {
                // Every stage after the first must know what came before it; a missing previous
                // type is rejected with an exception.
                if (!previousStageType.HasValue)
                {
                    throw new ArgumentNullException(nameof(previousStageType));
                }
                // A ConstantI stage leaves the device galvanostatic, and an OpenCircuit stage
                // leaves the cell off. Both cases therefore need the current range, a potential
                // range and the cell potential restored. Only a ConstantI predecessor also needs
                // the default mode and bandwidth written again.
                if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI || previousStageType.Value == MixedMode.EnumMixedModeStageType.OpenCircuit)
                {
                    if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI)
                    {
                        base.SetPGStatMode(this.Capabilities.DefaultSignalTrainConfiguration);
                        this.SetBandwidth(this.GetMixedMode().Bandwidth);
                    }
                    // The first stage to set the current range writes fresh range lines. Later
                    // stages keep autoranging going through ClampRange on the current variable,
                    // which the previous stage may have seeded. A fixed range is written again as
                    // is.
                    if (this._isFirstCurrentRange)
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    }
                    else
                    {
                        if (GetMixedMode().Ranging.Autoranging)
                        {
                            this.ClampRange(GetMixedMode().Ranging, Parameters.CurrentVariable, MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                        }
                        else
                        {
                            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                        }
                    }

                    // EmStatPicoCapabilities gets its min/max range lines. Other devices get a
                    // fixed pr1V potential range.
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    else
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(new PotentialRange(PotentialRanges.pr1V), this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                    }
                    // When the setpoint is offset from a measured value, the cell potential is set
                    // from TempVariable further down instead. This avoids writing a fixed
                    // potential that would be replaced straight away.
                    if (!this.UsesVsEi(isFirst, stage))
                    {
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.Potential, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                }
                else if ((previousStageType.Value == MixedMode.EnumMixedModeStageType.Impedance || previousStageType.Value == MixedMode.EnumMixedModeStageType.SweepE) && this.Capabilities is EmStatPicoCapabilities)
                {
                    bool applied = this.ApplyOptimalPGStatMode(method);
                    if (applied == true)
                    {
                        this.SetBandwidth(this.GetMixedMode().Bandwidth);
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                        this.SetRangeMinMax(method);
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.Potential, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                    else
                    {
                        this.SetBandwidth(this.GetMixedMode().Bandwidth);
                        this.SetRangeMinMax(method);
                    }
                }
                else if (previousStageType.Value == MixedMode.EnumMixedModeStageType.SweepE || previousStageType.Value == MixedMode.EnumMixedModeStageType.Impedance)
                {
                    this.SetBandwidth(this.GetMixedMode().Bandwidth);
                }
            }
            // The mixed-mode interval overrides the stage's own interval on the stage object
            // itself. Later reads of method.IntervalTime therefore see the shared value.
            method.IntervalTime = this.GetMixedMode().IntervalTime;
            // The chronoamperometry arguments are the potential variable, the current variable,
            // the setpoint, the interval and the run time.
            string[] scriptArguments = new string[5];
            scriptArguments[0] = Parameters.PotentialVariable;
            scriptArguments[1] = Parameters.CurrentVariable;
            // The setpoint is the stage potential plus the last measured potential, kept in
            // TempVariable, and the cell is set to it. Example: a Potential of 0.2 with a measured
            // value of 0.35 leaves 0.55 in TempVariable.
            if (this.UsesVsEi(isFirst, stage))
            {
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.TempVariable, ConvertValue(method.Potential, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TempVariable, Parameters.PotentialVariable }, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, Parameters.TempVariable, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                scriptArguments[2] = Parameters.TempVariable;
            }
            else
            {
                scriptArguments[2] = ConvertValue(method.Potential, 0);
            }
            scriptArguments[3] = ConvertValue(method.IntervalTime, 0);
            // Only the first stage of the first cycle runs one extra interval. With RunTime 10 and
            // IntervalTime 0.1, that stage gets 10.1 and every later one gets 10.
            scriptArguments[4] = ConvertValue(!isFirst ? method.RunTime : method.RunTime + this.GetMixedMode().IntervalTime, 0);
            // While this loop is built, the base calls the overridden time and limit hooks, which
            // see this stage through _currentStage.
            this.SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoAmperometry, scriptArguments, true, method.GetMSVariableNames(this.Capabilities), MethodScript.MeasurementLoopStages.Measurement);
            // When this stage records a single variable and the next stage autoranges potential
            // (ConstantI or OpenCircuit), the potential variable is given a value. That next stage
            // can then clamp its potential range against it. A later stage with offset flags
            // copies its applied setpoint from TempVariable. Otherwise the fixed stage potential
            // is written.
            if (method.GetMSVariableNames(this.Capabilities).Count == 1 &&
                this.GetMixedMode().RangingPotential.Autoranging && nextStage != null && (nextStage.StageType == MixedMode.EnumMixedModeStageType.OpenCircuit || nextStage.StageType == MixedMode.EnumMixedModeStageType.ConstantI))
            {
                this.Builder.Add(isFirst == false && stage.VsEiPropertiesList.Values.Any(v => v) ? new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.CopyVariable, new string[] { Parameters.TempVariable, Parameters.PotentialVariable }, _indentation) : new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.PotentialVariable, ConvertValue(method.Potential, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));
            }
            // After this stage, later stages clamp or keep their ranges instead of writing fresh
            // lines.
            this._isFirstPotentialRange = false;
            this._isFirstCurrentRange = false;
        }

        /// <summary>
        /// Writes a constant-current stage. The setup runs on the first stage and whenever the
        /// previous stage was not ConstantI. Consecutive ConstantI stages only change the applied
        /// current range before their chronopotentiometry loop.
        /// </summary>
        void SetConstantCurrentStage(Potentiometry method, IMixedModeStage stage, MixedMode.EnumMixedModeStageType? previousStageType, IMixedModeStage nextStage, int index, bool isFirst)
        {
            // Galvanostatic mode, bandwidth, potential range and applied current range come first.
            // The cell is then switched on, and the stage current itself is passed later as a loop
            // argument.
            if (isFirst || previousStageType != MixedMode.EnumMixedModeStageType.ConstantI)
            {
                base.SetPGStatMode(MethodScript.PGStatModes.GalvanoStatic);
                this.SetBandwidth(this.GetMixedMode().Bandwidth);
                // The potential range is written fresh on the first stage, or when no stage has
                // set it yet. After that, ClampRange on the potential variable keeps autoranging
                // going, and a fixed range is written again as is.
                if (isFirst || this._isFirstPotentialRange)
                {
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().RangingPotential, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                }
                else
                {
                    if (GetMixedMode().RangingPotential.Autoranging)
                    {
                        this.ClampRange(GetMixedMode().RangingPotential, Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                    }
                    else
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().RangingPotential, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                    }
                }
                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(method.AppliedCurrentRange, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
                // For NexusCapabilities, one potential data point is measured at the lowest
                // bandwidth cutoff before the cell-on line, which takes a composed argument
                // instead of a plain one. Other devices set zero current and switch the cell on.
                if (this.Capabilities is NexusCapabilities)
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, new string[] { ConvertValue(this.Capabilities.LowestPossibleBandwidthCutoffFrequency(this.Method.Bandwidth), 0), Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, new string[] { "-1'; if (" + Parameters.PotentialVariable + "?" }, _indentation));
                }
                else
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellCurrent, ConvertValue(0, 0), _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
            }
            else
            {
                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(method.AppliedCurrentRange, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
            }
            method.IntervalTime = this.GetMixedMode().IntervalTime;
            string[] scriptArguments = new string[5];
            scriptArguments[0] = Parameters.PotentialVariable;
            scriptArguments[1] = Parameters.CurrentVariable;
            // The current setpoint is the stage current plus the last measured current, kept in
            // TempVariable. Example: a Current of 1 with a measured value of 0.5 leaves 1.5.
            if (this.UsesVsEi(isFirst, stage))
            {
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.TempVariable, ConvertValue(method.Current, method.AppliedCurrentRange), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT) }, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TempVariable, Parameters.CurrentVariable }, _indentation));
                scriptArguments[2] = Parameters.TempVariable;
            }
            else
            {
                // The fixed current is converted together with the stage's applied current range,
                // in the same way as the offset case above.
                scriptArguments[2] = ConvertValue(method.Current, method.AppliedCurrentRange);
            }
            scriptArguments[3] = ConvertValue(method.IntervalTime, 0);
            // As with constant potential, only the first stage of the first cycle adds one
            // interval to its run time.
            scriptArguments[4] = ConvertValue(!isFirst ? method.RunTime : method.RunTime + this.GetMixedMode().IntervalTime, 0);
            this.SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ChronoPotentiometry, scriptArguments, true, method.GetMSVariableNames(this.Capabilities), MethodScript.MeasurementLoopStages.Measurement);
            // When this stage records a single variable and the next stage autoranges current
            // (ConstantE, SweepE or OpenCircuit), the current variable is seeded for that stage's
            // ClampRange. The value is the applied setpoint copied from TempVariable for an offset
            // stage, or the fixed current otherwise.
            if (method.GetMSVariableNames(this.Capabilities).Count == 1
                && this.GetMixedMode().Ranging.Autoranging && nextStage != null && (nextStage.StageType == MixedMode.EnumMixedModeStageType.ConstantE || nextStage.StageType == MixedMode.EnumMixedModeStageType.SweepE || nextStage.StageType == MixedMode.EnumMixedModeStageType.OpenCircuit))
            {
                this.Builder.Add(isFirst == false && stage.VsEiPropertiesList.Values.Any(v => v) ? new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.CopyVariable, new string[] { Parameters.TempVariable, Parameters.CurrentVariable }, _indentation) : new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.CurrentVariable, ConvertValue(method.Current, method.AppliedCurrentRange), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.CURRENT) }, _indentation));
            }
            this._isFirstPotentialRange = false;
            this._isFirstCurrentRange = false;
        }

        /// <summary>
        /// Writes a linear-sweep stage. The structure follows the constant-potential writer. The
        /// differences are that it uses the stage's own bandwidth in most branches, starts the cell
        /// at BeginPotential, and chooses among three offset patterns through the IsRetrieved and
        /// IsFixedPotential flags.
        /// </summary>
        void SetLinearSweepStage(LinearSweep method, IMixedModeStage stage, MixedMode.EnumMixedModeStageType? previousStageType, IMixedModeStage nextStage, int index, bool isFirst)
        {
            // Unlike the constant-potential writer, the pretreatment branch here also writes the
            // stage's own bandwidth before the current range.
            if (isFirst)
            {
                if (!this.IncludePretreatment)
                {
                    this.ApplyOptimalPGStatMode(method);
                    this.SetBandwidth(method.Bandwidth);
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.BeginPotential, 0), _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
                else
                {
                    this.SetBandwidth(method.Bandwidth);
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    if (this.Capabilities is EmStatPicoCapabilities)       // picostat doesn't have preconditioning, so need to also set range here
                    {
                        this.SetRangeMinMax(method);
                    }
                }
            }
            else
            {
                if (!previousStageType.HasValue)
                {
                    throw new ArgumentNullException(nameof(previousStageType));
                }
                // After ConstantI, the default mode is restored. After OpenCircuit, only
                // EmStatPicoCapabilities picks an optimal mode, and other devices keep their mode.
                // Ranges and the cell potential then follow the same reset-or-clamp rule as for
                // constant potential.
                if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI || previousStageType.Value == MixedMode.EnumMixedModeStageType.OpenCircuit)
                {
                    if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI)
                    {
                        base.SetPGStatMode(this.Capabilities.DefaultSignalTrainConfiguration);
                    }
                    else if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.ApplyOptimalPGStatMode(method);
                    }
                    this.SetBandwidth(method.Bandwidth);
                    if (this._isFirstCurrentRange)
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    }
                    else
                    {
                        if (GetMixedMode().Ranging.Autoranging)
                        {
                            this.ClampRange(GetMixedMode().Ranging, Parameters.CurrentVariable, MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                        }
                        else
                        {
                            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                        }
                    }
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    else
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(new PotentialRange(PotentialRanges.pr1V), this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                    }
                    // A stage with IsRetrieved set has its cell potential written from
                    // TempVariable below. It therefore skips the fixed BeginPotential here.
                    if (stage.VsEiPropertiesList["IsRetrieved"] == false)
                    {
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.BeginPotential, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                }
                else if (this.Capabilities is EmStatPicoCapabilities)
                {
                    bool applied = this.ApplyOptimalPGStatMode(method);
                    if (applied)
                    {
                        this.SetBandwidth(this.GetMixedMode().Bandwidth);
                        if (this._isFirstCurrentRange)
                        {
                            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                        }
                        else
                        {
                            if (GetMixedMode().Ranging.Autoranging)
                            {
                                this.ClampRange(GetMixedMode().Ranging, Parameters.CurrentVariable, MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                            }
                            else
                            {
                                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                            }
                        }
                        this.SetRangeMinMax(method);
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.BeginPotential, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                    else
                    {
                        this.SetBandwidth(GetMixedMode().Bandwidth);
                        this.SetRangeMinMax(method);
                    }
                }
                else
                {
                    this.SetBandwidth(method.Bandwidth);
                }
            }
            // Every sweep except the very first starts one step past BeginPotential. Example: a
            // begin of -0.5 with a step of 0.01 starts at -0.49.
            float iStart = isFirst ? method.BeginPotential : (method.BeginPotential + method.StepPotential);
            // The sweep arguments are the potential variable, the current variable, the start, the
            // end, the step and the scan rate.
            string[] scriptArguments = new string[6];
            scriptArguments[0] = Parameters.PotentialVariable;
            scriptArguments[1] = Parameters.CurrentVariable;
            // With every flag set, both start and end are offset by the measured potential
            // (TempVariable and Index2Variable), and the cell starts at the offset start. With
            // IsRetrieved alone, only the start is offset. With IsFixedPotential alone, only the
            // end is offset, and the start stays fixed. Example with all flags set: a start of
            // -0.49, an end of 0.5 and a measured value of 0.1 give -0.39 and 0.6.
            if (this.UsesVsEi(isFirst, stage))
            {
                if (stage.VsEiPropertiesList.Values.All(v => v))
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.TempVariable, ConvertValue(iStart, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TempVariable, Parameters.PotentialVariable }, _indentation));
                    scriptArguments[2] = Parameters.TempVariable;
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.Index2Variable, ConvertValue(method.EndPotential, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.Index2Variable, Parameters.PotentialVariable }, _indentation));
                    scriptArguments[3] = Parameters.Index2Variable;
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, Parameters.TempVariable, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
                else if (stage.VsEiPropertiesList["IsRetrieved"])
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.TempVariable, ConvertValue(iStart, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TempVariable, Parameters.PotentialVariable }, _indentation));
                    scriptArguments[2] = Parameters.TempVariable;
                    scriptArguments[3] = ConvertValue(method.EndPotential, 0);
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, Parameters.TempVariable, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
                else if (stage.VsEiPropertiesList["IsFixedPotential"])
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.TempVariable, ConvertValue(method.EndPotential, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TempVariable, Parameters.PotentialVariable }, _indentation));
                    scriptArguments[2] = ConvertValue(iStart, 0);
                    scriptArguments[3] = Parameters.TempVariable;
                }
            }
            else
            {
                scriptArguments[2] = ConvertValue(iStart, 0);
                scriptArguments[3] = ConvertValue(method.EndPotential, 0);
            }
            scriptArguments[4] = ConvertValue(method.StepPotential, 0);
            scriptArguments[5] = ConvertValue(method.Scanrate, 0);
            this.SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.LinearSweepVoltammetry, scriptArguments, true, method.GetMSVariableNames(this.Capabilities), MethodScript.MeasurementLoopStages.Measurement);
            // When the next stage autoranges potential and this sweep records a single variable,
            // the potential variable is seeded with the sweep's end. The value is the offset end
            // copied from Index2Variable (all flags) or TempVariable (IsFixedPotential only) for a
            // later stage, and the fixed EndPotential otherwise.
            if (method.GetMSVariableNames(this.Capabilities).Count == 1
                && this.GetMixedMode().RangingPotential.Autoranging && nextStage != null && (nextStage.StageType == MixedMode.EnumMixedModeStageType.ConstantI || nextStage.StageType == MixedMode.EnumMixedModeStageType.OpenCircuit))
            {
                this.Builder.Add(isFirst == false && stage.VsEiPropertiesList["IsFixedPotential"] ? new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.CopyVariable, new string[] { stage.VsEiPropertiesList.Values.All(v => v) ? Parameters.Index2Variable : Parameters.TempVariable, Parameters.PotentialVariable }, _indentation) : new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.PotentialVariable, ConvertValue(method.EndPotential, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));
            }
            this._isFirstPotentialRange = false;
            this._isFirstCurrentRange = false;
        }

        /// <summary>
        /// Writes an open-circuit stage. The cell is switched off, a potential range and a current
        /// range are set, and an open-circuit potentiometry loop records only the potential.
        /// </summary>
        void SetOpenCircuitStage(OpenCircuitPotentiometry method, IMixedModeStage stage, MixedMode.EnumMixedModeStageType? previousStageType, IMixedModeStage nextStage, int index, bool isFirst)
        {
            // The mode and bandwidth are written only without pretreatment. The potential range,
            // the current range and the cell-off line are always written on the first stage.
            if (isFirst)
            {
                if (!this.IncludePretreatment)
                {
                    this.ApplyOptimalPGStatMode(method);
                    this.SetBandwidth(this.GetMixedMode().Bandwidth);
                }
                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().RangingPotential, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                // The current range is the last entry of the supported applied ranges, or failing
                // that the last supported range, or failing that cr1uA.
                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.Capabilities.SupportedAppliedRanges?.LastOrDefault()
                    ?? this.Capabilities.SupportedRanges?.LastOrDefault()
                    ?? new CurrentRange(CurrentRanges.cr1uA), this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                if (this.Capabilities is EmStatPicoCapabilities)
                {
                    this.SetRangeMinMax(method);
                }
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
            }
            else
            {
                if (!previousStageType.HasValue)
                {
                    throw new ArgumentNullException(nameof(previousStageType));
                }
                // Consecutive OpenCircuit stages write no setup, because the cell is already off
                // with its ranges set. Any other predecessor gets its mode handled, followed by
                // ranges and cell off.
                if (previousStageType.Value != MixedMode.EnumMixedModeStageType.OpenCircuit)
                {
                    // After ConstantI, the default mode and bandwidth return. After SweepE or
                    // Impedance, EmStatPicoCapabilities may switch to an optimal mode, and
                    // bandwidth is refreshed. After ConstantE, neither the mode nor the bandwidth
                    // is written.
                    if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI)
                    {
                        base.SetPGStatMode(this.Capabilities.DefaultSignalTrainConfiguration);
                        this.SetBandwidth(this.GetMixedMode().Bandwidth);
                    }
                    else if (previousStageType.Value == MixedMode.EnumMixedModeStageType.SweepE || previousStageType.Value == MixedMode.EnumMixedModeStageType.Impedance)
                    {
                        if (this.Capabilities is EmStatPicoCapabilities)
                        {
                            this.ApplyOptimalPGStatMode(method);
                        }
                        this.SetBandwidth(this.GetMixedMode().Bandwidth);
                    }
                    // The potential range uses the same reset-or-clamp rule as in the
                    // constant-current writer.
                    if (this._isFirstPotentialRange)
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().RangingPotential, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                    }
                    else
                    {
                        if (GetMixedMode().RangingPotential.Autoranging)
                        {
                            this.ClampRange(GetMixedMode().RangingPotential, Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                        }
                        else
                        {
                            this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(GetMixedMode().RangingPotential, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                        }
                    }
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.Capabilities.SupportedAppliedRanges?.LastOrDefault()
                    ?? this.Capabilities.SupportedRanges?.LastOrDefault()
                        ?? new CurrentRange(CurrentRanges.cr1uA), this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
                }
            }
            // The arguments are the potential variable, the interval and the run time, with one
            // extra interval on the very first stage.
            method.IntervalTime = this.GetMixedMode().IntervalTime;
            string[] scriptArguments = new string[3];
            scriptArguments[0] = Parameters.PotentialVariable;
            scriptArguments[1] = ConvertValue(method.IntervalTime, 0);
            scriptArguments[2] = ConvertValue(!isFirst ? method.RunTime : method.RunTime + this.GetMixedMode().IntervalTime, 0);
            this.SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.OpenCircuitPotentiometry, scriptArguments, true, new List<string>() { Parameters.PotentialVariable }, MethodScript.MeasurementLoopStages.Measurement);
            // Only the potential flag is cleared. The current range flag keeps its value, so a
            // later ConstantE or SweepE stage still writes fresh current range lines if no stage
            // has done so yet.
            this._isFirstPotentialRange = false;
        }

        /// <summary>
        /// Writes an impedance stage at a single fixed frequency. Bandwidth is always ten times
        /// that frequency; for example, 1000 gives 10000. The loop is then bounded by a point count
        /// and by a timer that the hooks below check.
        /// </summary>
        void SetImpedanceStage(ImpedimetricMethod method, IMixedModeStage stage, MixedMode.EnumMixedModeStageType? previousStageType, IMixedModeStage nextStage, int index, bool isFirst)
        {
            // On the very first stage, the default mode is written only without pretreatment, and
            // so are the cell potential and cell-on lines. Bandwidth, the min/max range on
            // EmStatPicoCapabilities and the current range are written either way.
            if (isFirst)
            {
                if (!this.IncludePretreatment)
                {
                    base.SetPGStatMode(this.Capabilities.DefaultSignalTrainConfiguration);

                    this.SetBandwidth(method.FixedFrequency * 10);
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.BeginPotential, 0), _indentation));
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
                else
                {
                    this.SetBandwidth(method.FixedFrequency * 10);
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                }
            }
            else
            {
                if (!previousStageType.HasValue)
                {
                    throw new ArgumentNullException(nameof(previousStageType));
                }
                // After ConstantI or OpenCircuit, the mode, bandwidth, potential range and current
                // range are restored. The DC potential is set unless it will come from
                // TempVariable below.
                if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI || previousStageType.Value == MixedMode.EnumMixedModeStageType.OpenCircuit)
                {
                    if (previousStageType.Value == MixedMode.EnumMixedModeStageType.ConstantI)
                    {
                        base.SetPGStatMode(this.Capabilities.DefaultSignalTrainConfiguration);
                    }
                    else if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.ApplyOptimalPGStatMode(method);
                    }
                    this.SetBandwidth(method.FixedFrequency * 10);
                    if (this.Capabilities is EmStatPicoCapabilities)
                    {
                        this.SetRangeMinMax(method);
                    }
                    else
                    {
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(new PotentialRange(PotentialRanges.pr1V), this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                    }
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                    if (!this.UsesVsEi(isFirst, stage))
                    {
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.BeginPotential, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                }
                else if (this.Capabilities is EmStatPicoCapabilities)
                {
                    bool applied = this.ApplyOptimalPGStatMode(method);
                    if (applied)
                    {
                        this.SetBandwidth(method.FixedFrequency * 10);
                        this.SetRangeMinMax(method);
                        this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().RangingPotential, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(method.BeginPotential, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                    else
                    {
                        this.SetBandwidth(method.FixedFrequency * 10);
                        this.SetRangeMinMax(method);
                    }
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                }
                else
                {
                    this.SetBandwidth(method.FixedFrequency * 10);
                    this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.GetMixedMode().Ranging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
                }
            }
            method.IntervalTime = this.GetMixedMode().IntervalTime;
            // FixedFrequency is passed as both the start and the end frequency. The point count is
            // the run time divided by the interval, plus one interval on the very first stage.
            // Example: a RunTime of 10 and an IntervalTime of 0.5 give 20 points, or 21 on the
            // first stage.
            List<string> scriptArguments = new List<string>() { Parameters.FrequencyVariable, Parameters.RealImpedanceVariable, Parameters.ImaginaryImpedanceVariable, ConvertValue(method.Eac, 0), ConvertValue(method.FixedFrequency, 0), ConvertValue(method.FixedFrequency, 0), ConvertValue((!isFirst ? method.RunTime : method.RunTime + method.IntervalTime) / method.IntervalTime, 0) };
            // The DC potential is appended last. It is offset by the measured potential through
            // TempVariable, like a constant-potential setpoint, or it is the fixed Potential.
            if (this.UsesVsEi(isFirst, stage))
            {
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.TempVariable, ConvertValue(method.Potential, 0), MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL) }, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TempVariable, Parameters.PotentialVariable }, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, Parameters.TempVariable, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                scriptArguments.Add(Parameters.TempVariable);
            }
            else
            {
                scriptArguments.Add(ConvertValue(method.Potential, 0));
            }
            // Devices other than EmStatPicoCapabilities get two more arguments: the sampling time,
            // and a group naming Temp2, potential, Temp2 and current. These match the extra
            // variables that GetPckVariables lists for impedance.
            if (!(this.Capabilities is EmStatPicoCapabilities))
            {
                scriptArguments.Add("? " + ConvertValue(method.SamplingTimeMS, 0) + "?");
                scriptArguments.Add("? " + Parameters.Temp2Variable + ", " + Parameters.PotentialVariable + ", " + Parameters.Temp2Variable + ", " + Parameters.CurrentVariable + "?");
            }
            // This value is saved for InsertTimeVariable, which runs while the loop below is
            // built.
            this._isFirstImpedanceStage = isFirst;
            // ExtraVariable is stamped with time(), and the timer is started. InsertTimeVariable
            // then reads the timer into ExtraVariable at each point, and UpdateCalculatedVariables
            // breaks the loop on it against RunTime.
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.ExtraVariable, "time()", MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.TIME) }, _indentation));
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.TimerStart, _indentation));
            // Only the first impedance stage initialises the ExtraVariable4 counter that
            // RestartImpedanceTimer increments.
            if (isFirst)
            {
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.ExtraVariable4, "0", MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.MISC_GENERIC1) }, _indentation));
            }
            // Sets the interval that AwaitInterval in InsertTimeVariable waits for between points.
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetInterval, ConvertValue(method.IntervalTime, 0), _indentation));
            // The recorded list gains potential and current on devices other than
            // EmStatPicoCapabilities, matching the variable group in the arguments.
            List<string> list = method.GetMSVariableNames(this.Capabilities);
            if (!(this.Capabilities is EmStatPicoCapabilities))
            {
                list.Add(Parameters.PotentialVariable);
                list.Add(Parameters.CurrentVariable);
            }
            this.SetMethodLoop(MethodScriptDeviceCapabilities.MSCommands.ElectrochemicalImpedanceSpectroscopy, scriptArguments.ToArray(), true, list, MethodScript.MeasurementLoopStages.Measurement);
            // On EmStatPicoCapabilities, an impedance stage keeps the current range flag as it
            // was. Elsewhere it clears the flag, so the next DC stage clamps its current range
            // instead of writing fresh lines.
            this._isFirstCurrentRange = this.Capabilities is EmStatPicoCapabilities && this._isFirstCurrentRange;
            this._isFirstPotentialRange = false;
        }

        /// <summary>
        /// Picks the mode for a stage. Devices other than EmStatPicoCapabilities use the default
        /// configuration. EmStatPicoCapabilities starts at LowSpeed and lets the stage method's
        /// ResolvePGStatMode adjust it. The method returns false without writing when the result
        /// equals the last mode applied here. Otherwise it records the mode, writes it and returns
        /// true; callers use that result to decide whether the full cell setup is needed.
        /// </summary>
        bool ApplyOptimalPGStatMode(Method method)
        {
            PGStatModes lsm = this.Capabilities.DefaultSignalTrainConfiguration;
            var cap = this.Capabilities as EmStatPicoCapabilities;
            if (cap != null)
            {
                lsm = PGStatModes.LowSpeed;
                method.ResolvePGStatMode(cap, ref lsm, false);
            }
            if (this._appliedPGStatMode.HasValue && this._appliedPGStatMode == lsm)                           // already set
            {
                return false;
            }
            this._appliedPGStatMode = lsm;
            base.SetPGStatMode(lsm);
            return true;
        }

        /// <summary>
        /// Offsets are never used on the first stage of the first cycle or in a single-stage
        /// method. Otherwise they are used when any flag of the stage is true.
        /// </summary>
        bool UsesVsEi(bool isFirst, IMixedModeStage stage)
        {
            var val = !isFirst && this.GetMixedMode().Stages.Count != 1 && stage.VsEiPropertiesList.Values.Any(i => i);
            return val;
        }

        /// <summary>
        /// Adds no extra measured variables or lines to the loop.
        /// </summary>
        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            scriptLines = new List<ScriptLine>();
            var result = new string[0];
            return result;
        }

        /// <summary>
        /// During an impedance stage's measurement loop, a limit factor of 1 is set and a break
        /// limit is placed on ExtraVariable at the stage RunTime, so the loop can end on elapsed
        /// timer value. All other stages and loop stages use the base calculation.
        /// </summary>
        protected override void UpdateCalculatedVariables(MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (currentMeasurementLoopStage == MethodScript.MeasurementLoopStages.Measurement && this._currentStage.StageType == MixedMode.EnumMixedModeStageType.Impedance)
            {
                this._limitFactor = 1;

                var impedanceMethod = this._currentStageMethod as ImpedimetricMethod;
                this.SetLimits(Parameters.ExtraVariable, impedanceMethod.RunTime, "?10000.0?", MethodScript.LimitAction.Break);
            }
            else
            {
                base.UpdateCalculatedVariables(currentMeasurementLoopStage);
            }
        }

        /// <summary>
        /// During an impedance measurement loop, each point waits for the interval and then reads
        /// the timer into ExtraVariable. With AddTimeData, TimeVariable first loses the old
        /// ExtraVariable and then gains the new one, so it advances by the timer change. Example: a
        /// time of 5.0 with an old value of 1.2 gives 3.8, and a new timer value of 1.7 brings it
        /// to 5.5.
        /// </summary>
        protected override void InsertTimeVariable(List<string> variables, MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (currentMeasurementLoopStage != MethodScript.MeasurementLoopStages.Measurement)
            {
                base.InsertTimeVariable(variables, currentMeasurementLoopStage);
            }
            else if (this._currentStage.StageType == MixedMode.EnumMixedModeStageType.Impedance)
            {
                if (this.AddTimeData)
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SubtractVariable, new string[] { Parameters.TimeVariable, Parameters.ExtraVariable }, _indentation));
                }
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AwaitInterval, _indentation));
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.TimerGet, new string[] { Parameters.ExtraVariable }, _indentation));
                if (this.AddTimeData)
                {
                    this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.TimeVariable, Parameters.ExtraVariable }, _indentation));
                }
                // Only the first impedance stage gets the conditional check on ExtraVariable4 that
                // calls RestartImpedanceTimer.
                if (this._isFirstImpedanceStage)
                {
                    this.SetConditionalStatement(new string[] { Parameters.ExtraVariable4, "<", "0" }, this.RestartImpedanceTimer);
                }
                base.InsertTimeVariable(variables, currentMeasurementLoopStage);
            }
            else
            {
                base.InsertTimeVariable(variables, currentMeasurementLoopStage);
            }
        }

        /// <summary>
        /// Measurement and other loop stages are initialised the same way, by the base class.
        /// </summary>
        protected override void InitTimeDataVariable(MethodScript.MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (currentMeasurementLoopStage != MethodScript.MeasurementLoopStages.Measurement)
            {
                base.InitTimeDataVariable(currentMeasurementLoopStage);
            }
            else
            {
                base.InitTimeDataVariable(currentMeasurementLoopStage);
            }
        }

        /// <summary>
        /// During measurement, the time step comes from the mixed-mode interval for ConstantE,
        /// ConstantI and OpenCircuit, and from the sweep's own interval for SweepE. Impedance
        /// stages get no update here, because InsertTimeVariable keeps their time.
        /// </summary>
        protected override void UpdateTimeDataVariable(MethodScript.MeasurementLoopStages currentMeasurementLoopStage, float? interval = null)
        {
            if (currentMeasurementLoopStage != MethodScript.MeasurementLoopStages.Measurement)
            {
                base.UpdateTimeDataVariable(currentMeasurementLoopStage, interval);
            }
            else
            {

                switch (this._currentStage.StageType)
                {
                    case (MixedMode.EnumMixedModeStageType.ConstantE):
                    case (MixedMode.EnumMixedModeStageType.ConstantI):
                    case (MixedMode.EnumMixedModeStageType.OpenCircuit):
                        base.UpdateTimeDataVariable(currentMeasurementLoopStage, GetMixedMode().GetIntervalTime(this.Capabilities));
                        break;
                    case (MixedMode.EnumMixedModeStageType.SweepE):
                        base.UpdateTimeDataVariable(currentMeasurementLoopStage, _currentStageMethod.GetIntervalTime(this.Capabilities));
                        break;
                }

            }
        }

        /// <summary>
        /// Impedance stages get no limits here, because UpdateCalculatedVariables sets their timer
        /// limit. ConstantI and OpenCircuit limit the measured potential with factor 1. ConstantE
        /// and SweepE limit the measured current with factor 0.000001. Limits are written only
        /// inside the measurement loop, and only for the enabled maximum or minimum.
        /// </summary>
        protected override void SetLimits(bool inMeasurement)
        {
            if (this._currentStage.StageType != MixedMode.EnumMixedModeStageType.Impedance)
            {
                string varName;
                if (this._currentStage.StageType == MixedMode.EnumMixedModeStageType.ConstantI || this._currentStage.StageType == MixedMode.EnumMixedModeStageType.OpenCircuit)
                {
                    this._limitFactor = 1;
                    varName = Parameters.PotentialVariable;
                }
                else
                {
                    this._limitFactor = 0.000001f;
                    varName = Parameters.CurrentVariable;
                }

                if (inMeasurement)
                {
                    if (this._currentStageMethod.UseLimitMaxValue)
                    {
                        this.SetLimits(varName, this._currentStageMethod.LimitMaxValue, "10000.0", MethodScript.LimitAction.Break);
                    }

                    if (this._currentStageMethod.UseLimitMinValue)
                    {
                        this.SetLimits(varName, this._currentStageMethod.LimitMinValue, "-10000.0", MethodScript.LimitAction.Break);
                    }
                }
            }
        }

        /// <summary>
        /// How the cell is switched on depends on the first stage. Pretreatment, or a ConstantE,
        /// SweepE or Impedance first stage, sets the given potential and turns the cell on. A
        /// ConstantI first stage sets zero current. An OpenCircuit first stage without pretreatment
        /// writes nothing. A NaN value with cellOn true also writes nothing, and cellOn false
        /// writes cell off.
        /// </summary>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn && !float.IsNaN(value))
            {
                IMixedModeStage stage = this.GetMixedMode().Stages.FirstOrDefault() as IMixedModeStage;
                if (stage != null)
                {
                    if (IncludePretreatment || stage.StageType == MixedMode.EnumMixedModeStageType.ConstantE || stage.StageType == MixedMode.EnumMixedModeStageType.SweepE || stage.StageType == MixedMode.EnumMixedModeStageType.Impedance)
                    {
                        string eStart = float.IsNaN(value) ? ConvertValue(this.Method.BeginPotential, 0) : ConvertValue(value, 0);
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, eStart, _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                    else if (stage.StageType == MixedMode.EnumMixedModeStageType.ConstantI)
                    {
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellCurrent, ConvertValue(0, 0), _indentation));
                        this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                }
            }
            else if (!cellOn)
            {
                this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
            }
        }

        /// <summary>
        /// Always passes false for resetERanging, whatever the caller asked for.
        /// </summary>
        protected override void SetPretreatment(bool resetERanging = true)
        {
            base.SetPretreatment(false);
        }

        /// <summary>
        /// Equilibration here only writes the stirrer line, passing false, when the method uses a
        /// stirrer.
        /// </summary>
        protected override void SetEquilabration()
        {
            if (this.Method.UseStirrer)
            {
                this.SetStirrer(false);
            }
        }

        /// <summary>
        /// Only pretreatment input ranges are written here: the default mode, the mixed-mode
        /// bandwidth and the current range from iRanging. The stage writers set the stage ranges
        /// themselves, and eRanging is not used.
        /// </summary>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            if (isPretreatment)
            {
                base.SetPGStatMode(this.Capabilities.DefaultSignalTrainConfiguration);
                this.SetBandwidth(this.GetMixedMode().Bandwidth);
                this.Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(iRanging, this.Capabilities, this._indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            }
        }

        /// <summary>
        /// Mode lines requested through this virtual method write nothing. This class writes modes
        /// by calling base.SetPGStatMode explicitly where a stage needs one.
        /// </summary>
        protected override void SetPGStatMode(PGStatModes mode) { }

        /// <summary>
        /// The parameterless bandwidth call writes nothing. The stage writers call SetBandwidth
        /// with an explicit value instead.
        /// </summary>
        protected override void SetBandwidth() { }

        /// <summary>
        /// Called through the conditional statement that InsertTimeVariable adds. It increments
        /// ExtraVariable4 by 1, restamps ExtraVariable with time() and restarts the timer, which
        /// resets the elapsed value that the impedance break limit checks.
        /// </summary>
        void RestartImpedanceTimer()
        {
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AddVariable, new string[] { Parameters.ExtraVariable4, "1", MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.MISC_GENERIC1) }, _indentation));
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetVariableValue, new string[] { Parameters.ExtraVariable, "time()", MethodScriptDeviceCapabilities.GetVarIDNumber(MethodScriptDeviceCapabilities.PckIDs.TIME) }, _indentation));
            this.Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.TimerStart, _indentation));
        }


    }
}
