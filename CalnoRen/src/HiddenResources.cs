// The first commit reads its texts from resource classes that are not in the tree. These
// look-ups hold no table: each member returns a marker naming the hidden text (see
// HiddenStrings.cs), so callers get a distinct text and nothing is decoded. They stand in the
// global namespace, where the code reaches them from every namespace.
public static partial class EmStatPico
{
    /// <summary>
    /// The value is a compile-time constant, so callers get the text copied into their own compiled
    /// code and can use it wherever C# demands a constant, such as attribute arguments, case labels
    /// or default parameter values.
    /// </summary>
    public const string PulseWarningMsg = "[hidden string EmStatPico.PulseWarningMsg]";
}
public static partial class Resources
{
    /// <summary>
    /// Each constant in this class repeats its own qualified name inside its bracketed text, so no
    /// two members give the same text, and output that shows the text reveals which member was
    /// read. Renaming a member without editing its literal leaves the old name in the output.
    /// </summary>
    public const string AddSubtractCurves_c_is_null = "[hidden string Resources.AddSubtractCurves_c_is_null]";
    /// <summary>
    /// The text holds no braces, so if it is passed to string.Format, any arguments given with it
    /// are ignored and none appear in the result.
    /// </summary>
    public const string Add_lengthsDiffer = "[hidden string Resources.Add_lengthsDiffer]";
    public const string AppendCurves_append = "[hidden string Resources.AppendCurves_append]";
    /// <summary>
    /// Unlike the constants, the circuit-element members are static properties that forward to the
    /// internal class of the same simple name in the Elements.Properties namespace. Inside this
    /// class the bare name Resources binds to this class itself, so the full namespace path is
    /// needed; with the bare name the getter would call itself until the stack overflows.
    /// </summary>
    public static string BisquertO => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertO;
    /// <summary>
    /// The symbol properties return one-letter texts from the forwarded class, for example
    /// BisquertOSym gives "M" and CapacitanceSym gives "C"; being properties, they cannot serve as
    /// attribute arguments or case labels, unlike the constants around them.
    /// </summary>
    public static string BisquertOSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertOSym;
    public static string BisquertS => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertS;
    public static string BisquertSSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertSSym;
    /// <summary>
    /// CPE gives the long form "Constant Phase Element" and CPESym gives "Q", both read through a
    /// forwarding getter on every access.
    /// </summary>
    public static string CPE => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.CPE;
    public static string CPESym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.CPESym;
    public const string CalcBlankSubtraction = "[hidden string Resources.CalcBlankSubtraction]";
    public const string Calculations_AddSubtractCurves_CalculatedPeak_Curve = "[hidden string Resources.Calculations_AddSubtractCurves_CalculatedPeak_Curve]";
    public static string Capacitance => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Capacitance;
    public static string CapacitanceSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.CapacitanceSym;
    /// <summary>
    /// Nested static classes group constants under a second name, so callers write
    /// Resources.Common.Potential; the text repeats the whole path, which keeps Common.Potential
    /// distinct from Methods.Potential further down although both members are called Potential.
    /// </summary>
    public static class Common
    {
        public const string Potential = "[hidden string Resources.Common.Potential]";
    }
    public static class Data
    {
        /// <summary>
        /// Data holds a single constant; members added here are reached as Resources.Data plus the
        /// member name, apart from the other groups.
        /// </summary>
        public const string Current = "[hidden string Resources.Data.Current]";
    }
    public const string DataCommThreadRestart = "[hidden string Resources.DataCommThreadRestart]";
    /// <summary>
    /// DataDescriptions keeps its names in their own nested class, so a member such as Time here
    /// cannot clash with a same-named member at the top level of Resources.
    /// </summary>
    public static class DataDescriptions
    {
        public const string BiPotCurrent = "[hidden string Resources.DataDescriptions.BiPotCurrent]";
        public const string CEPotential = "[hidden string Resources.DataDescriptions.CEPotential]";
        public const string Charge = "[hidden string Resources.DataDescriptions.Charge]";
        public const string CurrentExtraWE = "[hidden string Resources.DataDescriptions.CurrentExtraWE]";
        public const string DCCurrent = "[hidden string Resources.DataDescriptions.DCCurrent]";
        public const string PotentialExtraRE = "[hidden string Resources.DataDescriptions.PotentialExtraRE]";
        public const string Time = "[hidden string Resources.DataDescriptions.Time]";
    }
    public const string Exception_CustomMeasurement_InvalidState = "[hidden string Resources.Exception_CustomMeasurement_InvalidState]";
    /// <summary>
    /// Both GeneralComm constants carry the full three-part path of their member in their text.
    /// </summary>
    public static class GeneralComm
    {
        public const string MScriptError = "[hidden string Resources.GeneralComm.MScriptError]";
        public const string OffLineGetterMethodScriptError = "[hidden string Resources.GeneralComm.OffLineGetterMethodScriptError]";
    }
    /// <summary>
    /// The Gerischer pair forwards like the other element members, giving "Gerischer" and "G"; the
    /// target class is internal while this one is public, so these getters are how code in other
    /// assemblies can read those texts.
    /// </summary>
    public static string Gerischer => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Gerischer;
    public static string GerischerSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.GerischerSym;
    /// <summary>
    /// Ids is the largest group, holding error, message and warning constants side by side; each is
    /// a compile-time constant with its own text, so they can serve as dictionary keys or case
    /// labels without two entries colliding.
    /// </summary>
    public static class Ids
    {
        /// <summary>
        /// The Bipot conditions come as separate members rather than one formatted text, so each
        /// condition is reported with its own fixed text and carries no detail of the value that
        /// failed.
        /// </summary>
        public const string Error_Method_BipotWENotSupported = "[hidden string Resources.Ids.Error_Method_BipotWENotSupported]";
        public const string Error_Method_BipotWEPotentialTooHigh = "[hidden string Resources.Ids.Error_Method_BipotWEPotentialTooHigh]";
        public const string Error_Method_BipotWEPotentialTooLow = "[hidden string Resources.Ids.Error_Method_BipotWEPotentialTooLow]";
        public const string Error_Method_BipotWERequiresChannel0 = "[hidden string Resources.Ids.Error_Method_BipotWERequiresChannel0]";
        public const string Error_Method_BipotWERequiresLowspeedMode = "[hidden string Resources.Ids.Error_Method_BipotWERequiresLowspeedMode]";
        public const string Error_Method_CannotSampleSE2vsX = "[hidden string Resources.Ids.Error_Method_CannotSampleSE2vsX]";
        public const string Error_Method_CellOnPotentialExceedMaxPotential = "[hidden string Resources.Ids.Error_Method_CellOnPotentialExceedMaxPotential]";
        public const string Error_Method_CellOnPotentialOutOfBounds = "[hidden string Resources.Ids.Error_Method_CellOnPotentialOutOfBounds]";
        public const string Error_Method_ConditioningPotentialExceedMaxPotential = "[hidden string Resources.Ids.Error_Method_ConditioningPotentialExceedMaxPotential]";
        public const string Error_Method_ConditioningPotentialOutOfBounds = "[hidden string Resources.Ids.Error_Method_ConditioningPotentialOutOfBounds]";
        public const string Error_Method_ConditioningTimeOutOfBounds = "[hidden string Resources.Ids.Error_Method_ConditioningTimeOutOfBounds]";
        public const string Error_Method_DepositionPotentialExceedMaxPotential = "[hidden string Resources.Ids.Error_Method_DepositionPotentialExceedMaxPotential]";
        public const string Error_Method_DepositionPotentialOutOfBounds = "[hidden string Resources.Ids.Error_Method_DepositionPotentialOutOfBounds]";
        public const string Error_Method_DepositionTimeOutOfBounds = "[hidden string Resources.Ids.Error_Method_DepositionTimeOutOfBounds]";
        public const string Error_Method_EquilibrationTimeOutOfBounds = "[hidden string Resources.Ids.Error_Method_EquilibrationTimeOutOfBounds]";
        public const string Error_Method_EstimatedMaximumCurrentBelowMinimumCurrent = "[hidden string Resources.Ids.Error_Method_EstimatedMaximumCurrentBelowMinimumCurrent]";
        public const string Error_Method_IncompatibleExtraValues = "[hidden string Resources.Ids.Error_Method_IncompatibleExtraValues]";
        public const string Error_Method_IncorrectCurrentRange = "[hidden string Resources.Ids.Error_Method_IncorrectCurrentRange]";
        public const string Error_Method_IncorrectPotentialRange = "[hidden string Resources.Ids.Error_Method_IncorrectPotentialRange]";
        public const string Error_Method_InitialCurrentRangeOutsideMinMaxRange = "[hidden string Resources.Ids.Error_Method_InitialCurrentRangeOutsideMinMaxRange]";
        public const string Error_Method_InitialPotentialRangeOutsideMinMaxRange = "[hidden string Resources.Ids.Error_Method_InitialPotentialRangeOutsideMinMaxRange]";
        public const string Error_Method_IntervalTimeExceedMaxScanRate = "[hidden string Resources.Ids.Error_Method_IntervalTimeExceedMaxScanRate]";
        public const string Error_Method_InvalidMinMaxPotentialRange = "[hidden string Resources.Ids.Error_Method_InvalidMinMaxPotentialRange]";
        public const string Error_Method_InvalidVoltammetricChannel = "[hidden string Resources.Ids.Error_Method_InvalidVoltammetricChannel]";
        public const string Error_Method_MuxChannelNotSelected = "[hidden string Resources.Ids.Error_Method_MuxChannelNotSelected]";
        public const string Error_Method_TechniqueDoesNotSupportAlternatingMux = "[hidden string Resources.Ids.Error_Method_TechniqueDoesNotSupportAlternatingMux]";
        public const string Error_Method_TechniqueNotSupported = "[hidden string Resources.Ids.Error_Method_TechniqueNotSupported]";
        public const string Error_Method_TechniqueNotSupportedDueHWsync = "[hidden string Resources.Ids.Error_Method_TechniqueNotSupportedDueHWsync]";
        public const string Error_Method_TooManyExtraValues = "[hidden string Resources.Ids.Error_Method_TooManyExtraValues]";
        public const string Error_OCP_IncompatibleWithMuxAlternating = "[hidden string Resources.Ids.Error_OCP_IncompatibleWithMuxAlternating]";
        public const string Error_OCP_IncompatibleWithSynchronisation = "[hidden string Resources.Ids.Error_OCP_IncompatibleWithSynchronisation]";
        public const string Error_RealTimeDataExtraction_DisablePretreatmentForSingleAutorange = "[hidden string Resources.Ids.Error_RealTimeDataExtraction_DisablePretreatmentForSingleAutorange]";
        public const string Error_RealTimeDataExtraction_IncompatibleWithSynchronisation = "[hidden string Resources.Ids.Error_RealTimeDataExtraction_IncompatibleWithSynchronisation]";
        public const string Error_RealTimeDataExtraction_NegativeMaximumCurrentLimitExceedMethodRange = "[hidden string Resources.Ids.Error_RealTimeDataExtraction_NegativeMaximumCurrentLimitExceedMethodRange]";
        public const string Error_RealTimeDataExtraction_NegativeMaximumPotentialLimitExceedMethodRange = "[hidden string Resources.Ids.Error_RealTimeDataExtraction_NegativeMaximumPotentialLimitExceedMethodRange]";
        public const string Error_RealTimeDataExtraction_PositiveMaximumCurrentLimitExceedMethodRange = "[hidden string Resources.Ids.Error_RealTimeDataExtraction_PositiveMaximumCurrentLimitExceedMethodRange]";
        public const string Error_RealTimeDataExtraction_PositiveMaximumPotentialLimitExceedMethodRange = "[hidden string Resources.Ids.Error_RealTimeDataExtraction_PositiveMaximumPotentialLimitExceedMethodRange]";
        public const string Error_Trigger_DelayPeriodExceedMeasurementTime = "[hidden string Resources.Ids.Error_Trigger_DelayPeriodExceedMeasurementTime]";
        public const string Error_Trigger_IncompatibleWithMux = "[hidden string Resources.Ids.Error_Trigger_IncompatibleWithMux]";
        public const string Error_Trigger_Stirrer = "[hidden string Resources.Ids.Error_Trigger_Stirrer]";
        public const string Error_Trigger_ValueNotInDeviceDomain = "[hidden string Resources.Ids.Error_Trigger_ValueNotInDeviceDomain]";
        /// <summary>
        /// Members here start with Error_, Message_ or Warning_, but nothing in the class sorts
        /// them by that prefix; any grouping by severity is left to the caller through the member
        /// it picks.
        /// </summary>
        public const string Message_Method_HasOverrides = "[hidden string Resources.Ids.Message_Method_HasOverrides]";
        public const string Warning_RealTimeDataExtraction_AutorangeIssues = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_AutorangeIssues]";
        public const string Warning_RealTimeDataExtraction_LimitOutsideRange = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_LimitOutsideRange]";
        public const string Warning_RealTimeDataExtraction_NegativeMaximumCurrentLargerMaximumCurrentRange = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_NegativeMaximumCurrentLargerMaximumCurrentRange]";
        public const string Warning_RealTimeDataExtraction_NegativeMaximumPotentialLargerMaximumPotentialRange = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_NegativeMaximumPotentialLargerMaximumPotentialRange]";
        public const string Warning_RealTimeDataExtraction_NotSupportedByInstrument = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_NotSupportedByInstrument]";
        public const string Warning_RealTimeDataExtraction_PositiveMaximumCurrentLargerMaximumCurrentRange = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_PositiveMaximumCurrentLargerMaximumCurrentRange]";
        public const string Warning_RealTimeDataExtraction_PositiveMaximumPotentialLargerMaximumPotentialRange = "[hidden string Resources.Ids.Warning_RealTimeDataExtraction_PositiveMaximumPotentialLargerMaximumPotentialRange]";
    }
    /// <summary>
    /// InductanceSym returns "L"; like its neighbours it is read from the forwarded class on each
    /// access, so it always matches that class's value.
    /// </summary>
    public static string Inductance => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Inductance;
    public static string InductanceSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.InductanceSym;
    /// <summary>
    /// Integrate_inconsistent and Integrate_inconsistent_lengths differ only by a suffix, and their
    /// texts differ the same way, so output still tells them apart.
    /// </summary>
    public const string Integrate_inconsistent = "[hidden string Resources.Integrate_inconsistent]";
    public const string Integrate_inconsistent_lengths = "[hidden string Resources.Integrate_inconsistent_lengths]";
    public const string Linearity_args_length_differ = "[hidden string Resources.Linearity_args_length_differ]";
    /// <summary>
    /// LocalizationPSCore groups five constants with a shared name stem; their texts differ only in
    /// the member name at the end of each path.
    /// </summary>
    public static class LocalizationPSCore
    {
        public const string MethodScriptSandMSGenDefault = "[hidden string Resources.LocalizationPSCore.MethodScriptSandMSGenDefault]";
        public const string MethodScriptSandment = "[hidden string Resources.LocalizationPSCore.MethodScriptSandment]";
        public const string MethodScriptSandmentLdpPeak = "[hidden string Resources.LocalizationPSCore.MethodScriptSandmentLdpPeak]";
        public const string MethodScriptSandmentMixed = "[hidden string Resources.LocalizationPSCore.MethodScriptSandmentMixed]";
        public const string MethodScriptSandmentPrefix = "[hidden string Resources.LocalizationPSCore.MethodScriptSandmentPrefix]";
    }
    public static class Messages
    {
        public const string InvalidData = "[hidden string Resources.Messages.InvalidData]";
    }
    /// <summary>
    /// MethodNone and MethodStatus sit directly on Resources, outside any nested group, so their
    /// texts carry a two-part path.
    /// </summary>
    public const string MethodNone = "[hidden string Resources.MethodNone]";
    public const string MethodStatus = "[hidden string Resources.MethodStatus]";
    public static class Methods
    {
        public const string Potential = "[hidden string Resources.Methods.Potential]";
    }
    /// <summary>
    /// MinMaxBy_emptySource and MinMax_emptyArray are fixed texts without placeholders, so a caller
    /// reporting an empty input cannot insert details of that input through them.
    /// </summary>
    public const string MinMaxBy_emptySource = "[hidden string Resources.MinMaxBy_emptySource]";
    public const string MinMax_emptyArray = "[hidden string Resources.MinMax_emptyArray]";
    public const string MsgMaxPoints = "[hidden string Resources.MsgMaxPoints]";
    public const string MuxElectrodeX = "[hidden string Resources.MuxElectrodeX]";
    public const string NormalizeArray_invalidArray = "[hidden string Resources.NormalizeArray_invalidArray]";
    public const string NormalizeArray_invalidRange = "[hidden string Resources.NormalizeArray_invalidRange]";
    public const string PotentialAxisTitle = "[hidden string Resources.PotentialAxisTitle]";
    /// <summary>
    /// The four RT_ constants keep their upper-case names verbatim inside their texts, since each
    /// text repeats the member name exactly as written.
    /// </summary>
    public const string RT_MATRIX_DIMENSIONS_NO_ACCEPTABLE = "[hidden string Resources.RT_MATRIX_DIMENSIONS_NO_ACCEPTABLE]";
    public const string RT_MATRIX_NUMBER_COLUMNS_NOT_ACCEPTABLE = "[hidden string Resources.RT_MATRIX_NUMBER_COLUMNS_NOT_ACCEPTABLE]";
    public const string RT_MATRIX_NUMBER_ROWS_NOT_ACCEPTABLE = "[hidden string Resources.RT_MATRIX_NUMBER_ROWS_NOT_ACCEPTABLE]";
    public const string RT_NOT_PARAMETERS_COMPATIBLE = "[hidden string Resources.RT_NOT_PARAMETERS_COMPATIBLE]";
    /// <summary>
    /// ResistanceSym returns "R", the one-letter form that goes with Resistance, read from the
    /// internal element class like the other element properties.
    /// </summary>
    public static string Resistance => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Resistance;
    public static string ResistanceSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.ResistanceSym;
    /// <summary>
    /// Class S holds six constants; the S segment appears in each text, so they stay distinct from
    /// any same-named member elsewhere.
    /// </summary>
    public static class S
    {
        public const string CVTechniqueName = "[hidden string Resources.S.CVTechniqueName]";
        public const string CVTechniqueToStringFormat = "[hidden string Resources.S.CVTechniqueToStringFormat]";
        public const string DeviceReset = "[hidden string Resources.S.DeviceReset]";
        public const string MethErr_VT_OUTSIDERANGE = "[hidden string Resources.S.MethErr_VT_OUTSIDERANGE]";
        public const string MethErr_VT_SWAVGAT = "[hidden string Resources.S.MethErr_VT_SWAVGAT]";
        public const string MethErr_VT_SWNMAX1 = "[hidden string Resources.S.MethErr_VT_SWNMAX1]";
    }
    /// <summary>
    /// StringTable nests a further class inside itself, giving a four-part path that callers must
    /// write in full, down to the member name.
    /// </summary>
    public static class StringTable
    {
        public static class Static_LanguageResources
        {
            /// <summary>
            /// These two member names are used exactly as written; their texts differ only in the
            /// member name at the end.
            /// </summary>
            public const string Npgu1Mhxy_nca9 = "[hidden string Resources.StringTable.Static_LanguageResources.Npgu1Mhxy_nca9]";
            public const string Npgu1Mmmm_wvx4 = "[hidden string Resources.StringTable.Static_LanguageResources.Npgu1Mmmm_wvx4]";
        }
    }
    /// <summary>
    /// Resources.Strings is a different type from the top-level Strings class and from the
    /// lower-case strings class further down; C# keeps all three apart by nesting and by case.
    /// </summary>
    public static class Strings
    {
        public const string AppliedCellBreakcircuitGoto = "[hidden string Resources.Strings.AppliedCellBreakcircuitGoto]";
    }
    /// <summary>
    /// TimeAxisTitle and PotentialAxisTitle are separate constants with separate texts, so each
    /// axis caption gets its own text.
    /// </summary>
    public const string TimeAxisTitle = "[hidden string Resources.TimeAxisTitle]";
    public const string UnitStringS = "[hidden string Resources.UnitStringS]";
    public const string UnknownResponseReceived = "[hidden string Resources.UnknownResponseReceived]";
    public const string Verbose_StartingMeasurement = "[hidden string Resources.Verbose_StartingMeasurement]";
    /// <summary>
    /// The Warburg properties forward like the other element members: Warburg gives "Warburg" with
    /// "W", WarburgO gives "Warburg Open" with "T", and WarburgS gives "Warburg Short" with "O".
    /// Each letter comes only from the forwarded class, so changing it there changes it here too.
    /// </summary>
    public static string Warburg => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Warburg;
    public static string WarburgO => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgO;
    public static string WarburgOSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgOSym;
    public static string WarburgS => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgS;
    public static string WarburgSSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgSSym;
    public static string WarburgSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgSym;
}
public static partial class IMoreStrings
{
    /// <summary>
    /// IMoreStrings mixes fixed constants with one method; the four Error_Eac_ constants are plain
    /// fixed texts like those in Resources.
    /// </summary>
    public const string Error_Eac_High = "[hidden string IMoreStrings.Error_Eac_High]";
    public const string Error_Eac_High1mA = "[hidden string IMoreStrings.Error_Eac_High1mA]";
    public const string Error_Eac_High_General = "[hidden string IMoreStrings.Error_Eac_High_General]";
    public const string Error_Eac_VeryHigh = "[hidden string IMoreStrings.Error_Eac_VeryHigh]";
    /// <summary>
    /// Builds its result at call time: the arguments are joined with commas into a call-like text,
    /// so GetString("x", 5) gives "IMoreStrings.GetString(x,5)", which is passed to
    /// HiddenString.Marker, and that call's result is returned. With no arguments the joined part
    /// is empty, giving "IMoreStrings.GetString()"; null elements join as empty text. Commas inside
    /// an argument are not escaped, so ("a,b") and ("a","b") give the same text. A null array
    /// passed in place of the arguments makes string.Join throw ArgumentNullException.
    /// </summary>
    public static string GetString(params object[] args) => HiddenString.Marker("IMoreStrings.GetString(" + string.Join(",", args) + ")");
}
public static partial class MethodPropertiesRes
{
    /// <summary>
    /// MethodPropertiesRes has one plainly named constant and five whose names start with an
    /// underscore; the underscore is kept in each text, because every text repeats its member name
    /// verbatim.
    /// </summary>
    public const string MethodParameters = "[hidden string MethodPropertiesRes.MethodParameters]";
    public const string _TriggerValueOnStart = "[hidden string MethodPropertiesRes._TriggerValueOnStart]";
    public const string _UseBeginValue = "[hidden string MethodPropertiesRes._UseBeginValue]";
    public const string _UseEndValue = "[hidden string MethodPropertiesRes._UseEndValue]";
    public const string _UseStartValue = "[hidden string MethodPropertiesRes._UseStartValue]";
    public const string _UseTriggerOnStart = "[hidden string MethodPropertiesRes._UseTriggerOnStart]";
}
public static partial class DeviceParametersRes
{
    /// <summary>
    /// StartValue and StopValue are separate constants, so the text for the start of a range always
    /// differs from the one for its end.
    /// </summary>
    public const string ParametersClassName = "[hidden string DeviceParametersRes.ParametersClassName]";
    public const string StartValue = "[hidden string DeviceParametersRes.StartValue]";
    public const string StopValue = "[hidden string DeviceParametersRes.StopValue]";
}
public static partial class ErrorMessages
{
    /// <summary>
    /// ErrorMessages holds fourteen constants, thirteen with an Lsv_ prefix and one with Report_;
    /// none takes arguments, so any limits or rates have to be reported by the caller alongside the
    /// text.
    /// </summary>
    public const string LsvMethodInfo = "[hidden string ErrorMessages.LsvMethodInfo]";
    public const string Lsv_AutoRanging_and_RecordBiPot = "[hidden string ErrorMessages.Lsv_AutoRanging_and_RecordBiPot]";
    public const string Lsv_ExtraValueMskNotValidFor10khz = "[hidden string ErrorMessages.Lsv_ExtraValueMskNotValidFor10khz]";
    public const string Lsv_MaximumScanrateTooHigh = "[hidden string ErrorMessages.Lsv_MaximumScanrateTooHigh]";
    public const string Lsv_SamplingFrequency_Too_High = "[hidden string ErrorMessages.Lsv_SamplingFrequency_Too_High]";
    public const string Lsv_SamplingFrequency_Too_High_SamplingFreqAutoRange = "[hidden string ErrorMessages.Lsv_SamplingFrequency_Too_High_SamplingFreqAutoRange]";
    public const string Lsv_SlowScanrate = "[hidden string ErrorMessages.Lsv_SlowScanrate]";
    public const string Lsv_SlowScanrateHighPrecision = "[hidden string ErrorMessages.Lsv_SlowScanrateHighPrecision]";
    public const string Lsv_SlowScanrateSuggestFCV = "[hidden string ErrorMessages.Lsv_SlowScanrateSuggestFCV]";
    public const string Lsv_TooManyPoints = "[hidden string ErrorMessages.Lsv_TooManyPoints]";
    public const string Lsv_TooManyPointsHighSpeed = "[hidden string ErrorMessages.Lsv_TooManyPointsHighSpeed]";
    public const string Lsv_UpdateRate = "[hidden string ErrorMessages.Lsv_UpdateRate]";
    public const string Lsv_nScansLargerThanOneMayRemovePointsFromMeasurement = "[hidden string ErrorMessages.Lsv_nScansLargerThanOneMayRemovePointsFromMeasurement]";
    public const string Report_WarningLimitLevelTooSlow = "[hidden string ErrorMessages.Report_WarningLimitLevelTooSlow]";
}
public static partial class LocalTexts
{
    /// <summary>
    /// LocalTexts has three IsTooLong and IsTooShort pairs, numbered 1 to 3; each of the six has
    /// its own text, so a caller must pick the member that matches both the number and the
    /// direction.
    /// </summary>
    public const string MethodError_DURATION_AND_AUTORANGING = "[hidden string LocalTexts.MethodError_DURATION_AND_AUTORANGING]";
    public const string MethodError_MPAt1_IsTooLong = "[hidden string LocalTexts.MethodError_MPAt1_IsTooLong]";
    public const string MethodError_MPAt1_IsTooShort = "[hidden string LocalTexts.MethodError_MPAt1_IsTooShort]";
    public const string MethodError_MPAt2_IsTooLong = "[hidden string LocalTexts.MethodError_MPAt2_IsTooLong]";
    public const string MethodError_MPAt2_IsTooShort = "[hidden string LocalTexts.MethodError_MPAt2_IsTooShort]";
    public const string MethodError_MPAt3_IsTooLong = "[hidden string LocalTexts.MethodError_MPAt3_IsTooLong]";
    public const string MethodError_MPAt3_IsTooShort = "[hidden string LocalTexts.MethodError_MPAt3_IsTooShort]";
    public const string MethodError_NPointsMustBeSmallerThan = "[hidden string LocalTexts.MethodError_NPointsMustBeSmallerThan]";
    public const string MethodError_SafteyLimit_V = "[hidden string LocalTexts.MethodError_SafteyLimit_V]";
    public const string TECHNIQUE_MPA = "[hidden string LocalTexts.TECHNIQUE_MPA]";
    public const string TECHNIQUE_MPA_SHORT = "[hidden string LocalTexts.TECHNIQUE_MPA_SHORT]";
    public const string TXT_Parameters = "[hidden string LocalTexts.TXT_Parameters]";
}
public static partial class Texts
{
    /// <summary>
    /// Each of the ten upper-case constants in Texts has a distinct value, so a returned message
    /// can be matched against them with ordinary string equality.
    /// </summary>
    public const string EIS_AUTORANGING_RATE_TOO_HIGH = "[hidden string Texts.EIS_AUTORANGING_RATE_TOO_HIGH]";
    public const string EMPSTAT_PICO_MIXEDMODE_INTERVAL = "[hidden string Texts.EMPSTAT_PICO_MIXEDMODE_INTERVAL]";
    public const string INTERVAL_TIME_CANNOT_BE_GREATER_THAN_30_MINUTES = "[hidden string Texts.INTERVAL_TIME_CANNOT_BE_GREATER_THAN_30_MINUTES]";
    public const string NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN = "[hidden string Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN]";
    public const string NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_100NA_2 = "[hidden string Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_100NA_2]";
    public const string NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_2 = "[hidden string Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_2]";
    public const string NOT_COMPATIBLE_MIN_CURRENT_RANGE_GREATER_THAN = "[hidden string Texts.NOT_COMPATIBLE_MIN_CURRENT_RANGE_GREATER_THAN]";
    public const string NOT_COMPATIBLE_MIN_INTERVAL_LESS_THAN = "[hidden string Texts.NOT_COMPATIBLE_MIN_INTERVAL_LESS_THAN]";
    public const string RUNTIME_SMALLER_EQUAL_INTERVALTIME = "[hidden string Texts.RUNTIME_SMALLER_EQUAL_INTERVALTIME]";
    public const string VALIDATE_CURRENT_NO_GALVANOSTAT_ERROR = "[hidden string Texts.VALIDATE_CURRENT_NO_GALVANOSTAT_ERROR]";
}
public static partial class Text
{
    /// <summary>
    /// Text.Get works like IMoreStrings.GetString but with the prefix Text.Get, so Text.Get(1, 2)
    /// passes "Text.Get(1,2)" to HiddenString.Marker; the different prefixes mean the two methods
    /// never build the same text for the same arguments.
    /// </summary>
    public static string Get(params object[] args) => HiddenString.Marker("Text.Get(" + string.Join(",", args) + ")");
}
public static partial class MethodErrorString
{
    /// <summary>
    /// Expand and ExpandScanRateError join their arguments the same way, each with its own method
    /// name as prefix. string.Join turns each argument into text through its ToString, which
    /// follows the current culture, so 0.5 may appear as 0,5 and its comma then looks like a
    /// separator.
    /// </summary>
    public static string Expand(params object[] args) => HiddenString.Marker("MethodErrorString.Expand(" + string.Join(",", args) + ")");
    public static string ExpandScanRateError(params object[] args) => HiddenString.Marker("MethodErrorString.ExpandScanRateError(" + string.Join(",", args) + ")");
}
public static partial class Strings
{
    /// <summary>
    /// The top-level Strings class is separate from Resources.Strings; code outside Resources that
    /// writes Strings.X reaches this class, while inside Resources the bare name Strings binds to
    /// the nested class.
    /// </summary>
    public const string ClientConnectionMS_InvalidResponse = "[hidden string Strings.ClientConnectionMS_InvalidResponse]";
    public const string ClientConnectionMS_StorageException = "[hidden string Strings.ClientConnectionMS_StorageException]";
    public const string ClientConnectionMS_TimeOut = "[hidden string Strings.ClientConnectionMS_TimeOut]";
    public const string PleaseProvideValuesForAllFieldsInThe = "[hidden string Strings.PleaseProvideValuesForAllFieldsInThe]";
    public const string ThreadingNotInitialized = "[hidden string Strings.ThreadingNotInitialized]";
}
public static partial class Localize
{
    /// <summary>
    /// Each of the three numbered Localize names yields its own text; the text repeats the numbered
    /// name unchanged.
    /// </summary>
    public const string string_0_29 = "[hidden string Localize.string_0_29]";
    public const string string_0_83 = "[hidden string Localize.string_0_83]";
    public const string string_0_84 = "[hidden string Localize.string_0_84]";
}
public static partial class LibStr
{
    /// <summary>
    /// LibStr's two Err_ constants are fixed texts without placeholders, so no values can be filled
    /// into them.
    /// </summary>
    public const string Err_PowerManagementMissing = "[hidden string LibStr.Err_PowerManagementMissing]";
    public const string Err_Setup_InvalidPotentialRange = "[hidden string LibStr.Err_Setup_InvalidPotentialRange]";
}
public static partial class BaseResources
{
    /// <summary>
    /// BaseResources follows the same constant pattern; each text begins with its class name, so
    /// the class a text came from can be read off the text.
    /// </summary>
    public const string AwaiterTechName = "[hidden string BaseResources.AwaiterTechName]";
    public const string ParPulseRepeat = "[hidden string BaseResources.ParPulseRepeat]";
}
public static partial class ClientMessages
{
    /// <summary>
    /// The two SetDeviceModeIdle texts differ only in their last part, CloseCell against OpenCell,
    /// which keeps them apart when compared.
    /// </summary>
    public const string GetDeviceModeIdle = "[hidden string ClientMessages.GetDeviceModeIdle]";
    public const string SetDeviceModeIdleMessageCloseCell = "[hidden string ClientMessages.SetDeviceModeIdleMessageCloseCell]";
    public const string SetDeviceModeIdleMessageOpenCell = "[hidden string ClientMessages.SetDeviceModeIdleMessageOpenCell]";
}
public static partial class strings
{
    /// <summary>
    /// The lower-case class strings is distinct from Strings because C# names are case-sensitive,
    /// so strings.BadPadMode and the Strings members never belong to the same class.
    /// </summary>
    public const string BadPadMode = "[hidden string strings.BadPadMode]";
}
