/*
 * Holds the static tables that decide which parameter inputs the method editor offers for each
 * measurement technique. InputField carries the display and limit metadata for one parameter,
 * keyed by its enumInput value, and InputFields groups several of them in a list. Each technique's
 * inputs are an ordered list of enumInput values, and TechniqueInputFieldsList maps technique ids
 * to those lists. InputFieldDic maps enumInput to InputField, but it starts empty and nothing here
 * fills it. All fields are static and shared process-wide. Within this file the initializers run
 * in textual order, and the derived lists and the final dictionary depend on that order.
 */
using System.Collections.Generic;
using CalnoRen;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Container for a group of input definitions; it wraps a list so it can be passed around
        /// as one object.
        /// </summary>
        public class InputFields
        {
            public List<InputField> Inputs;
            /// <summary>
            /// Starts with an empty list, so a newly built instance can be enumerated or appended
            /// to without a null check.
            /// </summary>
            public InputFields()
            {
                Inputs = new List<InputField>();
            }
        }
        /// <summary>
        /// Metadata for one editable parameter. Min, Max and DefaultValue are kept as strings, not
        /// numbers, so the same shape serves non-numeric inputs too; any parsing against DataType
        /// has to happen in the caller.
        /// </summary>
        public class InputField
        {
            /// <summary>
            /// settable Parameter
            /// </summary>
            public enumInput Parameter;//1
            /// <summary>
            /// readable label of parameter
            /// </summary>
            public string Label;//2
            /// <summary>
            /// unit visible behind input, leave empty if no unit necessary
            /// </summary>
            public string Unit;//3
            /// <summary>
            /// Minimum value if applicable (numeric inputs)
            /// </summary>
            public string Min;//4
            /// <summary>
            /// maximum value if applicable (numeric inputs)
            /// </summary>
            public string Max;//5
            /// <summary>
            /// default value of the parameter
            /// </summary>
            public string DefaultValue;//6
            /// <summary>
            /// type of the input
            /// </summary>
            public InputType DataType;//7
            /// <summary>
            /// Hint shown to the user for the parameter
            /// </summary>
            public string ToolTip;//8
            /// <summary>
            /// Builds a blank definition: every string is empty rather than null and both enums are
            /// None. Code that reads a default-built instance can therefore concatenate or compare
            /// the strings without null checks, but must treat an empty Min or Max as "no limit
            /// given".
            /// </summary>
            public InputField()
            {
                Parameter = enumInput.None;
                Label = "";
                Unit = "";
                Min = "";
                Max = "";
                DefaultValue = "";
                DataType = InputType.None;
                ToolTip = "";
            }
            /// <summary>
            /// Assigns each argument to the matching field with no checks, so nulls passed here
            /// stay null, unlike the parameterless constructor. Both Min and Max are stored as
            /// given; nothing enforces Min &lt;= Max.
            /// </summary>
            public InputField(enumInput parameter, string label, string unit, string min, string max, string defaultValue, InputType dataType, string toolTip)
            {
                Parameter = parameter;
                Label = label;
                Unit = unit;
                Min = min;
                Max = max;
                DefaultValue = defaultValue;
                DataType = dataType;
                ToolTip = toolTip;
            }
        }
        /// <summary>
        /// One shared current-range instance created at type initialization. Every reader gets the
        /// same object, so changing its state affects all users of this class.
        /// </summary>
        public static CurrentRange DefaultSelectedCR = new CurrentRange(CurrentRanges.cr1uA);

        /// <summary>
        /// Four pretreatment parameters. This list is not referenced by TechniqueInputFieldsList,
        /// so it is not returned for any technique through that map.
        /// </summary>
        public static List<enumInput> PretreatInputs = new List<enumInput> { enumInput.ConditioningPotential,  enumInput.ConditioningTime, enumInput.DepositionPotential, enumInput.DepositionTime};

        /// <summary>
        /// Starts empty. The Dictionary indexer throws KeyNotFoundException for a missing
        /// enumInput, so a reader that may run before the table is filled should use TryGetValue.
        /// </summary>
        public static Dictionary<enumInput, InputField> InputFieldDic = new Dictionary<enumInput, InputField>();



        // Voltammetry
        public static bool AddOCPInputs = true;

        public static bool IsInited = false;

        /// <summary>
        /// Common prefix shared by the pulse and AC voltammetry lists below. It must stay declared
        /// above them: static initializers run top to bottom, and if it were still null, the List
        /// copy constructor would throw ArgumentNullException during type initialization.
        /// </summary>
        public static List<enumInput> PotentialMethodInputs = new List<enumInput> { enumInput.EquilibrationTime, enumInput.BeginPotential, enumInput.EndPotential, enumInput.StepPotential };

        public static List<enumInput> LinearSweepInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.BeginPotential,
            enumInput.EndPotential,
            enumInput.StepPotential,
            enumInput.Scanrate,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod
        };
        /// <summary>
        /// The copy constructor takes the four shared entries, then the initializer appends three
        /// more. The result is EquilibrationTime, BeginPotential, EndPotential, StepPotential,
        /// PulsePotential, PulseTime, Scanrate. The copy is taken once, so later edits to
        /// PotentialMethodInputs do not reach this list.
        /// </summary>
        public static List<enumInput> DifferentialPulseInputs = new List<enumInput>(PotentialMethodInputs) { enumInput.PulsePotential, enumInput.PulseTime, enumInput.Scanrate };
        /// <summary>
        /// Same four-entry prefix, copied at initialization, followed by the three square-wave
        /// entries, for seven entries in all.
        /// </summary>
        public static List<enumInput> SquareWaveInputs = new List<enumInput>(PotentialMethodInputs) { enumInput.PulseAmplitude, enumInput.Frequency, enumInput.MeasureIForwardReverse };
        /// <summary>
        /// Four shared entries plus PulseTime and Scanrate gives six; unlike the differential pulse
        /// list it has no PulsePotential.
        /// </summary>
        public static List<enumInput> NormalPulseInputs = new List<enumInput>(PotentialMethodInputs) { enumInput.PulseTime, enumInput.Scanrate };

        /// <summary>
        /// Shared prefix, then the AC-specific entries, then the seven-entry trigger block (three
        /// use/value pairs plus the delay period) that also closes several other lists here.
        /// </summary>
        public static List<enumInput> ACVoltammetryInputs = new List<enumInput>(PotentialMethodInputs)
        {
            enumInput.SineWaveAmplitude,
            enumInput.Scanrate,
            enumInput.Frequency,
            enumInput.MeasureDCcurrent,
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod
        };
        /// <summary>
        /// Replaces EndPotential with the two vertex potentials and adds a scan count. The limit
        /// entries and the trigger block follow, as in the linear sweep list.
        /// </summary>
        public static List<enumInput> CyclicVoltammetryInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.BeginPotential,
            enumInput.Vtx1Potential,
            enumInput.Vtx2Potential,
            enumInput.StepPotential,
            enumInput.Scanrate,
            enumInput.nScans,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,            
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod
        };
        /// <summary>
        /// Same start as the cyclic list but without limits or triggers. It adds the averaged and
        /// equilibration scan counts.
        /// </summary>
        public static List<enumInput> FastCyclicVoltammetryInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.BeginPotential,
            enumInput.Vtx1Potential,
            enumInput.Vtx2Potential,
            enumInput.StepPotential,
            enumInput.Scanrate,
            enumInput.nScans,
            enumInput.nAvgScans,
            enumInput.nEqScans,
        };

        /// <summary>
        /// Four entries. Current sits alongside EndPotential and MeasurementTime, and there is no
        /// begin or step potential.
        /// </summary>
        public static List<enumInput> ChronopotentiometricStrippingInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.EndPotential,
            enumInput.Current,
            enumInput.MeasurementTime
        };

        //Amperometry
        public static List<enumInput> AmperometricDetectionInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.Potential,
            enumInput.IntervalTime,
            enumInput.RunTime,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod,
        };
        /// <summary>
        /// Uses DcPotential and PulsePotentialAD rather than the voltammetry potential entries. It
        /// has no limit or trigger entries.
        /// </summary>
        public static List<enumInput> PulsedAmperometricDetectionInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.DcPotential,
            enumInput.PulsePotentialAD,
            enumInput.PulseTime,
            enumInput.tMode,
            enumInput.RunTime,
            enumInput.IntervalTime,
        };
        /// <summary>
        /// Uses its own IntervalTimeF and EqPotentialFA entries rather than the shared
        /// IntervalTime.
        /// </summary>
        public static List<enumInput> FastAmperometryInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,  
            enumInput.EqPotentialFA,
            enumInput.Potential,
            enumInput.RunTime,
            enumInput.IntervalTimeF,
        };

        /// <summary>
        /// Has no EquilibrationTime; it starts with Current, then the limit entries and the full
        /// trigger block.
        /// </summary>
        public static List<enumInput> PotentiometryInputs = new List<enumInput>() {
            enumInput.Current,
            enumInput.IntervalTime,
            enumInput.RunTime,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod
        };
        /// <summary>
        /// Identical to PotentiometryInputs minus the leading Current entry.
        /// </summary>
        public static List<enumInput> PotentiometryOCPInputs = new List<enumInput>() {
            enumInput.IntervalTime,
            enumInput.RunTime,  
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod
        };
        /// <summary>
        /// Current-based counterpart of the linear sweep list: AppliedCurrentRange and the current
        /// begin, end and step entries, with ScanrateG in place of Scanrate.
        /// </summary>
        public static List<enumInput> LinearSweepPotentiometryInputs = new List<enumInput>() {
            enumInput.AppliedCurrentRange,
            enumInput.BeginCurrent,
            enumInput.EndCurrent,
            enumInput.StepCurrent,
            enumInput.ScanrateG,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.UseTriggerOnEquil,
            enumInput.TriggerValueOnEquil,
            enumInput.UseTriggerOnStart,
            enumInput.TriggerValueOnStart,
            enumInput.UseTriggerOnDelay,
            enumInput.TriggerValueOnDelay,
            enumInput.TriggerDelayPeriod,
        };
        /// <summary>
        /// Three fixed potential/time pairs (E1/t1, E2/t2, E3/t3) between the equilibration and run
        /// times.
        /// </summary>
        public static List<enumInput>  MultiplePulseAmperometryInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.E1,
            enumInput.t1,
            enumInput.E2,
            enumInput.t2,
            enumInput.E3,
            enumInput.t3,
            enumInput.RunTime,
        };

        /// <summary>
        /// Method-level entries for multistep amperometry; the Level entry stands for the per-level
        /// settings listed in MultiStepAmperometryLevelInputs. This list matches
        /// MultistepPotentiometryInputs entry for entry.
        /// </summary>
        public static List<enumInput> MultistepAmperometryInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.IntervalTime,
            enumInput.nCycles,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.nSteps,
            enumInput.UseLimits,
            enumInput.UseSelectiveRecord,         
            enumInput.UseTriggerOnStart,            
            enumInput.Level
        };
        /// <summary>
        /// Per-level entries. Neither level list is a value in TechniqueInputFieldsList, so they
        /// are reached only by referring to them directly.
        /// </summary>
        public static List<enumInput> MultiStepAmperometryLevelInputs = new List<enumInput>() {
            enumInput.E_levels,
            enumInput.t_levels,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.RecordLevel,
            enumInput.UseTTLSignalOnStartLevel,
            enumInput.TriggerValueOnStart,
        };

        /// <summary>
        /// Same ten entries as the amperometry variant; only the per-level list differs.
        /// </summary>
        public static List<enumInput> MultistepPotentiometryInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.IntervalTime,
            enumInput.nCycles,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.nSteps,
            enumInput.UseLimits,
            enumInput.UseSelectiveRecord,
            enumInput.UseTriggerOnStart,
            enumInput.Level
        };
        /// <summary>
        /// Differs from the amperometry level list only in i_levels replacing E_levels.
        /// </summary>
        public static List<enumInput> MultiStepPotentiometryLevelInputs = new List<enumInput>() {
            enumInput.i_levels,
            enumInput.t_levels,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue,
            enumInput.RecordLevel,
            enumInput.UseTTLSignalOnStartLevel,
            enumInput.TriggerValueOnStart,
        };

        /// <summary>
        /// Holds both the scanned-potential entries and a fixed DcPotential with RunTime, together
        /// with the frequency entries. ScanType and FreqType sit ahead of the entries they relate
        /// to.
        /// </summary>
        public static List<enumInput> ImpedanceSpectroscopyInputs = new List<enumInput>() {
            enumInput.EquilibrationTime,
            enumInput.ScanType,            
            enumInput.PretreatEachScan,
            enumInput.BeginPotential,
            enumInput.StepPotential,
            enumInput.EndPotential,
            enumInput.DcPotential,
            enumInput.RunTime,
            enumInput.IntervalTime,
            enumInput.Eac,
            enumInput.FreqType,
            enumInput.nFrequencies,
            enumInput.MaxFrequency,
            enumInput.MinFrequency,
            enumInput.FixedFrequency,
            enumInput.SamplingTime,
            enumInput.MaxEqTime,
            enumInput.LimitMinValue,
            enumInput.LimitMaxValue
        };
        /// <summary>
        /// Current-based twin of the impedance list. It starts with GEquilibrationTime and
        /// AppliedCurrentRange, moves PretreatEachScan toward the end, and has no limit entries.
        /// </summary>
        public static List<enumInput> GalvanostaticImpedanceSpectroscopyInputs = new List<enumInput>() {
            enumInput.GEquilibrationTime,
            enumInput.AppliedCurrentRange,
            enumInput.ScanType,            
            enumInput.BeginCurrent,
            enumInput.StepCurrent,
            enumInput.EndCurrent,
            enumInput.DCCurrent,
            enumInput.RunTime,
            enumInput.IntervalTime,
            enumInput.Iac,
            enumInput.FreqType,
            enumInput.nFrequencies,
            enumInput.MaxFrequency,
            enumInput.MinFrequency,
            enumInput.FixedFrequency,
            enumInput.PretreatEachScan,
            enumInput.SamplingTime,
            enumInput.MaxEqTime
        };
        /// <summary>
        /// Four entries, with AddStage and Stage standing for the stage editing.
        /// </summary>
        public static List<enumInput> MixedModeInputs = new List<enumInput>() {
            enumInput.IntervalTime,
            enumInput.nCycles,
            enumInput.AddStage,
            enumInput.Stage,
        };
        /// <summary>
        /// Maps each technique id to a list declared above. The values are the same list objects,
        /// not copies, so mutating a list obtained here changes it for every later lookup. The
        /// dictionary must stay declared last so that every list it references is already non-null.
        /// A duplicate key in this initializer throws ArgumentException during type initialization.
        /// </summary>
        public static Dictionary<AppSession.TechniqueIds, List<enumInput>> TechniqueInputFieldsList = new Dictionary<AppSession.TechniqueIds, List<enumInput>>(){    
            {AppSession.TechniqueIds.LinearSweep, LinearSweepInputs},
            {AppSession.TechniqueIds.DifferentialPulse, DifferentialPulseInputs},
            {AppSession.TechniqueIds.SquareWave, SquareWaveInputs},
            {AppSession.TechniqueIds.NormalPulse, NormalPulseInputs},
            {AppSession.TechniqueIds.ACVoltammetry, ACVoltammetryInputs},
            {AppSession.TechniqueIds.CyclicVoltammetry, CyclicVoltammetryInputs},
            {AppSession.TechniqueIds.FastCyclicVoltammetry, FastCyclicVoltammetryInputs},                                                
            {AppSession.TechniqueIds.OpenCircuitPotentiometry, PotentiometryOCPInputs },            
            {AppSession.TechniqueIds.LinearSweepPotentiometry, LinearSweepPotentiometryInputs},
            {AppSession.TechniqueIds.ChronoPotStripping, ChronopotentiometricStrippingInputs},
            {AppSession.TechniqueIds.AmperometricDetection, AmperometricDetectionInputs},
            {AppSession.TechniqueIds.PulsedAmpDetection, PulsedAmperometricDetectionInputs},
            {AppSession.TechniqueIds.FastAmperometry, FastAmperometryInputs },
            {AppSession.TechniqueIds.Potentiometry, PotentiometryInputs},
            {AppSession.TechniqueIds.MultiplePulseAmperometry, MultiplePulseAmperometryInputs },
            {AppSession.TechniqueIds.MultistepAmperometry, MultistepAmperometryInputs },
            {AppSession.TechniqueIds.MultistepPotentiometry, MultistepPotentiometryInputs },
            {AppSession.TechniqueIds.ImpedimetricMethod, ImpedanceSpectroscopyInputs },
            {AppSession.TechniqueIds.ImpedimetricGstatMethod, GalvanostaticImpedanceSpectroscopyInputs },
            {AppSession.TechniqueIds.MixedMode, MixedModeInputs },
        };
    }
}
