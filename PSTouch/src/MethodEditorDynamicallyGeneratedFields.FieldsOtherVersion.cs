// Another version of fields of MethodEditorDynamicallyGeneratedFields, most declared without their
// values. It stays out of the build: MethodEditorDynamicallyGeneratedFields.InputFieldDefinitions.cs
// and MethodEditorDynamicallyGeneratedFields.cs declare them with the values the app uses.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Declares the static state shared across the partial class: a default current range,
        /// lists of enumInput values for each technique, a dictionary from enumInput to InputField,
        /// a map from technique to input list, and a few flags. Every list, the map and
        /// DefaultSelectedCR start as null, and the dictionary starts empty. Code that reads them
        /// before they are assigned therefore gets null or finds no entries.
        /// </summary>
        public static CalnoRen.CurrentRange DefaultSelectedCR = null;

        public static System.Collections.Generic.List<enumInput> PretreatInputs = null;

        /// <summary>
        /// This is the only collection created at declaration. Until entries are added, an indexer
        /// lookup such as InputFieldDic[enumInput.IntervalTime] throws KeyNotFoundException.
        /// </summary>
        public static System.Collections.Generic.Dictionary<enumInput, InputField> InputFieldDic = new System.Collections.Generic.Dictionary<enumInput, InputField>();

        public static bool AddOCPInputs = false;

        public static bool IsInited = false;

        /// <summary>
        /// Unlike the other fields, this one starts with a non-null value, PGStatModes.I, rather
        /// than a default.
        /// </summary>
        private static CalnoRen.MethodScript.PGStatModes _previousPGStatMode = CalnoRen.MethodScript.PGStatModes.I;
        /// <summary>
        /// This list and the other public lists can be reassigned from outside the class. The
        /// private lists are reachable only from within the partial class.
        /// </summary>
        public static System.Collections.Generic.List<enumInput> PotentialMethodInputs = null;

        public static System.Collections.Generic.List<enumInput> LinearSweepInputs = null;

        private static System.Collections.Generic.List<enumInput> DifferentialPulseInputs = null;

        private static System.Collections.Generic.List<enumInput> SquareWaveInputs = null;

        private static System.Collections.Generic.List<enumInput> NormalPulseInputs = null;

        private static System.Collections.Generic.List<enumInput> ACVoltammetryInputs = null;

        private static System.Collections.Generic.List<enumInput> CyclicVoltammetryInputs = null;

        private static System.Collections.Generic.List<enumInput> FastCyclicVoltammetryInputs = null;

        private static System.Collections.Generic.List<enumInput> ChronopotentiometricStrippingInputs = null;

        private static System.Collections.Generic.List<enumInput> AmperometricDetectionInputs = null;

        private static System.Collections.Generic.List<enumInput> PulsedAmperometricDetectionInputs = null;

        private static System.Collections.Generic.List<enumInput> FastAmperometryInputs = null;

        private static System.Collections.Generic.List<enumInput> PotentiometryInputs = null;

        private static System.Collections.Generic.List<enumInput> PotentiometryOCPInputs = null;

        public static System.Collections.Generic.List<enumInput> LinearSweepPotentiometryInputs = null;

        private static System.Collections.Generic.List<enumInput> MultiplePulseAmperometryInputs = null;

        private static System.Collections.Generic.List<enumInput> MultistepAmperometryInputs = null;

        private static System.Collections.Generic.List<enumInput> MultiStepAmperometryLevelInputs = null;

        private static System.Collections.Generic.List<enumInput> MultistepPotentiometryInputs = null;

        private static System.Collections.Generic.List<enumInput> MultiStepPotentiometryLevelInputs = null;

        private static System.Collections.Generic.List<enumInput> ImpedanceSpectroscopyInputs = null;

        private static System.Collections.Generic.List<enumInput> GalvanostaticImpedanceSpectroscopyInputs = null;

        private static System.Collections.Generic.List<enumInput> MixedModeInputs = null;

        /// <summary>
        /// This map starts as null. Indexing it by a TechniqueIds value before it is assigned
        /// throws NullReferenceException instead of returning a list.
        /// </summary>
        public static System.Collections.Generic.Dictionary<AppSession.TechniqueIds, System.Collections.Generic.List<enumInput>> TechniqueInputFieldsList = null;
    }
}
