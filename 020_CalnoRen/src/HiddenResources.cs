// The first commit reads its texts from resource classes that are not in the tree. These
// look-ups hold no table: each member returns a marker naming the hidden text (see
// HiddenStrings.cs), so callers get a distinct text and nothing is decoded. They stand in the
// global namespace, where the code reaches them from every namespace.
public static partial class EmStatPico
{
    public static string PulseWarningMsg => HiddenString.Marker("EmStatPico.PulseWarningMsg");
}
public static partial class Resources
{
    public static string AddSubtractCurves_c_is_null => HiddenString.Marker("Resources.AddSubtractCurves_c_is_null");
    public static string Add_lengthsDiffer => HiddenString.Marker("Resources.Add_lengthsDiffer");
    public static string AppendCurves_append => HiddenString.Marker("Resources.AppendCurves_append");
    public static string BisquertO => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertO;
    public static string BisquertOSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertOSym;
    public static string BisquertS => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertS;
    public static string BisquertSSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.BisquertSSym;
    public static string CPE => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.CPE;
    public static string CPESym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.CPESym;
    public static string CalcBlankSubtraction => HiddenString.Marker("Resources.CalcBlankSubtraction");
    public static string Calculations_AddSubtractCurves_CalculatedPeak_Curve => HiddenString.Marker("Resources.Calculations_AddSubtractCurves_CalculatedPeak_Curve");
    public static string Capacitance => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Capacitance;
    public static string CapacitanceSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.CapacitanceSym;
    public static class DataDescriptions
    {
        public static string BiPotCurrent => HiddenString.Marker("Resources.DataDescriptions.BiPotCurrent");
        public static string CEPotential => HiddenString.Marker("Resources.DataDescriptions.CEPotential");
        public static string Charge => HiddenString.Marker("Resources.DataDescriptions.Charge");
        public static string CurrentExtraWE => HiddenString.Marker("Resources.DataDescriptions.CurrentExtraWE");
        public static string DCCurrent => HiddenString.Marker("Resources.DataDescriptions.DCCurrent");
        public static string PotentialExtraRE => HiddenString.Marker("Resources.DataDescriptions.PotentialExtraRE");
        public static string Time => HiddenString.Marker("Resources.DataDescriptions.Time");
    }
    public static string Exception_CustomMeasurement_InvalidState => HiddenString.Marker("Resources.Exception_CustomMeasurement_InvalidState");
    public static class GeneralComm
    {
        public static string MScriptError => HiddenString.Marker("Resources.GeneralComm.MScriptError");
        public static string OffLineGetterMethodScriptError => HiddenString.Marker("Resources.GeneralComm.OffLineGetterMethodScriptError");
    }
    public static string Gerischer => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Gerischer;
    public static string GerischerSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.GerischerSym;
    public static class Ids
    {
        public static string Error_Method_BipotWENotSupported => HiddenString.Marker("Resources.Ids.Error_Method_BipotWENotSupported");
        public static string Error_Method_BipotWEPotentialTooHigh => HiddenString.Marker("Resources.Ids.Error_Method_BipotWEPotentialTooHigh");
        public static string Error_Method_BipotWEPotentialTooLow => HiddenString.Marker("Resources.Ids.Error_Method_BipotWEPotentialTooLow");
        public static string Error_Method_BipotWERequiresChannel0 => HiddenString.Marker("Resources.Ids.Error_Method_BipotWERequiresChannel0");
        public static string Error_Method_BipotWERequiresLowspeedMode => HiddenString.Marker("Resources.Ids.Error_Method_BipotWERequiresLowspeedMode");
        public static string Error_Method_CannotSampleSE2vsX => HiddenString.Marker("Resources.Ids.Error_Method_CannotSampleSE2vsX");
        public static string Error_Method_CellOnPotentialExceedMaxPotential => HiddenString.Marker("Resources.Ids.Error_Method_CellOnPotentialExceedMaxPotential");
        public static string Error_Method_CellOnPotentialOutOfBounds => HiddenString.Marker("Resources.Ids.Error_Method_CellOnPotentialOutOfBounds");
        public static string Error_Method_ConditioningPotentialExceedMaxPotential => HiddenString.Marker("Resources.Ids.Error_Method_ConditioningPotentialExceedMaxPotential");
        public static string Error_Method_ConditioningPotentialOutOfBounds => HiddenString.Marker("Resources.Ids.Error_Method_ConditioningPotentialOutOfBounds");
        public static string Error_Method_ConditioningTimeOutOfBounds => HiddenString.Marker("Resources.Ids.Error_Method_ConditioningTimeOutOfBounds");
        public static string Error_Method_DepositionPotentialExceedMaxPotential => HiddenString.Marker("Resources.Ids.Error_Method_DepositionPotentialExceedMaxPotential");
        public static string Error_Method_DepositionPotentialOutOfBounds => HiddenString.Marker("Resources.Ids.Error_Method_DepositionPotentialOutOfBounds");
        public static string Error_Method_DepositionTimeOutOfBounds => HiddenString.Marker("Resources.Ids.Error_Method_DepositionTimeOutOfBounds");
        public static string Error_Method_EquilibrationTimeOutOfBounds => HiddenString.Marker("Resources.Ids.Error_Method_EquilibrationTimeOutOfBounds");
        public static string Error_Method_EstimatedMaximumCurrentBelowMinimumCurrent => HiddenString.Marker("Resources.Ids.Error_Method_EstimatedMaximumCurrentBelowMinimumCurrent");
        public static string Error_Method_IncompatibleExtraValues => HiddenString.Marker("Resources.Ids.Error_Method_IncompatibleExtraValues");
        public static string Error_Method_IncorrectCurrentRange => HiddenString.Marker("Resources.Ids.Error_Method_IncorrectCurrentRange");
        public static string Error_Method_IncorrectPotentialRange => HiddenString.Marker("Resources.Ids.Error_Method_IncorrectPotentialRange");
        public static string Error_Method_InitialCurrentRangeOutsideMinMaxRange => HiddenString.Marker("Resources.Ids.Error_Method_InitialCurrentRangeOutsideMinMaxRange");
        public static string Error_Method_InitialPotentialRangeOutsideMinMaxRange => HiddenString.Marker("Resources.Ids.Error_Method_InitialPotentialRangeOutsideMinMaxRange");
        public static string Error_Method_IntervalTimeExceedMaxScanRate => HiddenString.Marker("Resources.Ids.Error_Method_IntervalTimeExceedMaxScanRate");
        public static string Error_Method_InvalidMinMaxPotentialRange => HiddenString.Marker("Resources.Ids.Error_Method_InvalidMinMaxPotentialRange");
        public static string Error_Method_InvalidVoltammetricChannel => HiddenString.Marker("Resources.Ids.Error_Method_InvalidVoltammetricChannel");
        public static string Error_Method_MuxChannelNotSelected => HiddenString.Marker("Resources.Ids.Error_Method_MuxChannelNotSelected");
        public static string Error_Method_TechniqueDoesNotSupportAlternatingMux => HiddenString.Marker("Resources.Ids.Error_Method_TechniqueDoesNotSupportAlternatingMux");
        public static string Error_Method_TechniqueNotSupported => HiddenString.Marker("Resources.Ids.Error_Method_TechniqueNotSupported");
        public static string Error_Method_TechniqueNotSupportedDueHWsync => HiddenString.Marker("Resources.Ids.Error_Method_TechniqueNotSupportedDueHWsync");
        public static string Error_Method_TooManyExtraValues => HiddenString.Marker("Resources.Ids.Error_Method_TooManyExtraValues");
        public static string Error_OCP_IncompatibleWithMuxAlternating => HiddenString.Marker("Resources.Ids.Error_OCP_IncompatibleWithMuxAlternating");
        public static string Error_OCP_IncompatibleWithSynchronisation => HiddenString.Marker("Resources.Ids.Error_OCP_IncompatibleWithSynchronisation");
        public static string Error_RealTimeDataExtraction_DisablePretreatmentForSingleAutorange => HiddenString.Marker("Resources.Ids.Error_RealTimeDataExtraction_DisablePretreatmentForSingleAutorange");
        public static string Error_RealTimeDataExtraction_IncompatibleWithSynchronisation => HiddenString.Marker("Resources.Ids.Error_RealTimeDataExtraction_IncompatibleWithSynchronisation");
        public static string Error_RealTimeDataExtraction_NegativeMaximumCurrentLimitExceedMethodRange => HiddenString.Marker("Resources.Ids.Error_RealTimeDataExtraction_NegativeMaximumCurrentLimitExceedMethodRange");
        public static string Error_RealTimeDataExtraction_NegativeMaximumPotentialLimitExceedMethodRange => HiddenString.Marker("Resources.Ids.Error_RealTimeDataExtraction_NegativeMaximumPotentialLimitExceedMethodRange");
        public static string Error_RealTimeDataExtraction_PositiveMaximumCurrentLimitExceedMethodRange => HiddenString.Marker("Resources.Ids.Error_RealTimeDataExtraction_PositiveMaximumCurrentLimitExceedMethodRange");
        public static string Error_RealTimeDataExtraction_PositiveMaximumPotentialLimitExceedMethodRange => HiddenString.Marker("Resources.Ids.Error_RealTimeDataExtraction_PositiveMaximumPotentialLimitExceedMethodRange");
        public static string Error_Trigger_DelayPeriodExceedMeasurementTime => HiddenString.Marker("Resources.Ids.Error_Trigger_DelayPeriodExceedMeasurementTime");
        public static string Error_Trigger_IncompatibleWithMux => HiddenString.Marker("Resources.Ids.Error_Trigger_IncompatibleWithMux");
        public static string Error_Trigger_Stirrer => HiddenString.Marker("Resources.Ids.Error_Trigger_Stirrer");
        public static string Error_Trigger_ValueNotInDeviceDomain => HiddenString.Marker("Resources.Ids.Error_Trigger_ValueNotInDeviceDomain");
        public static string Message_Method_HasOverrides => HiddenString.Marker("Resources.Ids.Message_Method_HasOverrides");
        public static string Warning_RealTimeDataExtraction_AutorangeIssues => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_AutorangeIssues");
        public static string Warning_RealTimeDataExtraction_LimitOutsideRange => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_LimitOutsideRange");
        public static string Warning_RealTimeDataExtraction_NegativeMaximumCurrentLargerMaximumCurrentRange => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_NegativeMaximumCurrentLargerMaximumCurrentRange");
        public static string Warning_RealTimeDataExtraction_NegativeMaximumPotentialLargerMaximumPotentialRange => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_NegativeMaximumPotentialLargerMaximumPotentialRange");
        public static string Warning_RealTimeDataExtraction_NotSupportedByInstrument => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_NotSupportedByInstrument");
        public static string Warning_RealTimeDataExtraction_PositiveMaximumCurrentLargerMaximumCurrentRange => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_PositiveMaximumCurrentLargerMaximumCurrentRange");
        public static string Warning_RealTimeDataExtraction_PositiveMaximumPotentialLargerMaximumPotentialRange => HiddenString.Marker("Resources.Ids.Warning_RealTimeDataExtraction_PositiveMaximumPotentialLargerMaximumPotentialRange");
    }
    public static string Inductance => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Inductance;
    public static string InductanceSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.InductanceSym;
    public static string Integrate_inconsistent => HiddenString.Marker("Resources.Integrate_inconsistent");
    public static string Integrate_inconsistent_lengths => HiddenString.Marker("Resources.Integrate_inconsistent_lengths");
    public static string Linearity_args_length_differ => HiddenString.Marker("Resources.Linearity_args_length_differ");
    public static class LocalizationPSCore
    {
        public static string MethodScriptSandMSGenDefault => HiddenString.Marker("Resources.LocalizationPSCore.MethodScriptSandMSGenDefault");
        public static string MethodScriptSandment => HiddenString.Marker("Resources.LocalizationPSCore.MethodScriptSandment");
        public static string MethodScriptSandmentLdpPeak => HiddenString.Marker("Resources.LocalizationPSCore.MethodScriptSandmentLdpPeak");
        public static string MethodScriptSandmentMixed => HiddenString.Marker("Resources.LocalizationPSCore.MethodScriptSandmentMixed");
        public static string MethodScriptSandmentPrefix => HiddenString.Marker("Resources.LocalizationPSCore.MethodScriptSandmentPrefix");
    }
    public static class Messages
    {
        public static string InvalidData => HiddenString.Marker("Resources.Messages.InvalidData");
    }
    public static string MethodNone => HiddenString.Marker("Resources.MethodNone");
    public static string MethodStatus => HiddenString.Marker("Resources.MethodStatus");
    public static string MinMaxBy_emptySource => HiddenString.Marker("Resources.MinMaxBy_emptySource");
    public static string MinMax_emptyArray => HiddenString.Marker("Resources.MinMax_emptyArray");
    public static string MsgMaxPoints => HiddenString.Marker("Resources.MsgMaxPoints");
    public static string MuxElectrodeX => HiddenString.Marker("Resources.MuxElectrodeX");
    public static string NormalizeArray_invalidArray => HiddenString.Marker("Resources.NormalizeArray_invalidArray");
    public static string NormalizeArray_invalidRange => HiddenString.Marker("Resources.NormalizeArray_invalidRange");
    public static string RT_MATRIX_DIMENSIONS_NO_ACCEPTABLE => HiddenString.Marker("Resources.RT_MATRIX_DIMENSIONS_NO_ACCEPTABLE");
    public static string RT_MATRIX_NUMBER_COLUMNS_NOT_ACCEPTABLE => HiddenString.Marker("Resources.RT_MATRIX_NUMBER_COLUMNS_NOT_ACCEPTABLE");
    public static string RT_MATRIX_NUMBER_ROWS_NOT_ACCEPTABLE => HiddenString.Marker("Resources.RT_MATRIX_NUMBER_ROWS_NOT_ACCEPTABLE");
    public static string RT_NOT_PARAMETERS_COMPATIBLE => HiddenString.Marker("Resources.RT_NOT_PARAMETERS_COMPATIBLE");
    public static string Resistance => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Resistance;
    public static string ResistanceSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.ResistanceSym;
    public static class S
    {
        public static string CVTechniqueName => HiddenString.Marker("Resources.S.CVTechniqueName");
        public static string CVTechniqueToStringFormat => HiddenString.Marker("Resources.S.CVTechniqueToStringFormat");
        public static string DeviceReset => HiddenString.Marker("Resources.S.DeviceReset");
        public static string MethErr_VT_OUTSIDERANGE => HiddenString.Marker("Resources.S.MethErr_VT_OUTSIDERANGE");
        public static string MethErr_VT_SWAVGAT => HiddenString.Marker("Resources.S.MethErr_VT_SWAVGAT");
        public static string MethErr_VT_SWNMAX1 => HiddenString.Marker("Resources.S.MethErr_VT_SWNMAX1");
    }
    public static class StringTable
    {
        public static class Static_LanguageResources
        {
            public static string Npgu1Mhxy_nca9 => HiddenString.Marker("Resources.StringTable.Static_LanguageResources.Npgu1Mhxy_nca9");
            public static string Npgu1Mmmm_wvx4 => HiddenString.Marker("Resources.StringTable.Static_LanguageResources.Npgu1Mmmm_wvx4");
        }
    }
    public static class Strings
    {
        public static string AppliedCellBreakcircuitGoto => HiddenString.Marker("Resources.Strings.AppliedCellBreakcircuitGoto");
    }
    public static string Verbose_StartingMeasurement => HiddenString.Marker("Resources.Verbose_StartingMeasurement");
    public static string Warburg => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.Warburg;
    public static string WarburgO => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgO;
    public static string WarburgOSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgOSym;
    public static string WarburgS => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgS;
    public static string WarburgSSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgSSym;
    public static string WarburgSym => CalnoRen.Fitting.Models.Circuits.Elements.Properties.Resources.WarburgSym;
}
public static partial class IMoreStrings
{
    public static string Error_Eac_High => HiddenString.Marker("IMoreStrings.Error_Eac_High");
    public static string Error_Eac_High1mA => HiddenString.Marker("IMoreStrings.Error_Eac_High1mA");
    public static string Error_Eac_High_General => HiddenString.Marker("IMoreStrings.Error_Eac_High_General");
    public static string Error_Eac_VeryHigh => HiddenString.Marker("IMoreStrings.Error_Eac_VeryHigh");
    public static string GetString(params object[] args) => HiddenString.Marker("IMoreStrings.GetString(" + string.Join(",", args) + ")");
}
public static partial class MethodPropertiesRes
{
    public static string MethodParameters => HiddenString.Marker("MethodPropertiesRes.MethodParameters");
    public static string _TriggerValueOnStart => HiddenString.Marker("MethodPropertiesRes._TriggerValueOnStart");
    public static string _UseBeginValue => HiddenString.Marker("MethodPropertiesRes._UseBeginValue");
    public static string _UseEndValue => HiddenString.Marker("MethodPropertiesRes._UseEndValue");
    public static string _UseStartValue => HiddenString.Marker("MethodPropertiesRes._UseStartValue");
    public static string _UseTriggerOnStart => HiddenString.Marker("MethodPropertiesRes._UseTriggerOnStart");
}
public static partial class DeviceParametersRes
{
    public static string ParametersClassName => HiddenString.Marker("DeviceParametersRes.ParametersClassName");
    public static string StartValue => HiddenString.Marker("DeviceParametersRes.StartValue");
    public static string StopValue => HiddenString.Marker("DeviceParametersRes.StopValue");
}
public static partial class ErrorMessages
{
    public static string LsvMethodInfo => HiddenString.Marker("ErrorMessages.LsvMethodInfo");
    public static string Lsv_AutoRanging_and_RecordBiPot => HiddenString.Marker("ErrorMessages.Lsv_AutoRanging_and_RecordBiPot");
    public static string Lsv_ExtraValueMskNotValidFor10khz => HiddenString.Marker("ErrorMessages.Lsv_ExtraValueMskNotValidFor10khz");
    public static string Lsv_MaximumScanrateTooHigh => HiddenString.Marker("ErrorMessages.Lsv_MaximumScanrateTooHigh");
    public static string Lsv_SamplingFrequency_Too_High => HiddenString.Marker("ErrorMessages.Lsv_SamplingFrequency_Too_High");
    public static string Lsv_SamplingFrequency_Too_High_SamplingFreqAutoRange => HiddenString.Marker("ErrorMessages.Lsv_SamplingFrequency_Too_High_SamplingFreqAutoRange");
    public static string Lsv_SlowScanrate => HiddenString.Marker("ErrorMessages.Lsv_SlowScanrate");
    public static string Lsv_SlowScanrateHighPrecision => HiddenString.Marker("ErrorMessages.Lsv_SlowScanrateHighPrecision");
    public static string Lsv_SlowScanrateSuggestFCV => HiddenString.Marker("ErrorMessages.Lsv_SlowScanrateSuggestFCV");
    public static string Lsv_TooManyPoints => HiddenString.Marker("ErrorMessages.Lsv_TooManyPoints");
    public static string Lsv_TooManyPointsHighSpeed => HiddenString.Marker("ErrorMessages.Lsv_TooManyPointsHighSpeed");
    public static string Lsv_UpdateRate => HiddenString.Marker("ErrorMessages.Lsv_UpdateRate");
    public static string Lsv_nScansLargerThanOneMayRemovePointsFromMeasurement => HiddenString.Marker("ErrorMessages.Lsv_nScansLargerThanOneMayRemovePointsFromMeasurement");
    public static string Report_WarningLimitLevelTooSlow => HiddenString.Marker("ErrorMessages.Report_WarningLimitLevelTooSlow");
}
public static partial class LocalTexts
{
    public static string MethodError_DURATION_AND_AUTORANGING => HiddenString.Marker("LocalTexts.MethodError_DURATION_AND_AUTORANGING");
    public static string MethodError_MPAt1_IsTooLong => HiddenString.Marker("LocalTexts.MethodError_MPAt1_IsTooLong");
    public static string MethodError_MPAt1_IsTooShort => HiddenString.Marker("LocalTexts.MethodError_MPAt1_IsTooShort");
    public static string MethodError_MPAt2_IsTooLong => HiddenString.Marker("LocalTexts.MethodError_MPAt2_IsTooLong");
    public static string MethodError_MPAt2_IsTooShort => HiddenString.Marker("LocalTexts.MethodError_MPAt2_IsTooShort");
    public static string MethodError_MPAt3_IsTooLong => HiddenString.Marker("LocalTexts.MethodError_MPAt3_IsTooLong");
    public static string MethodError_MPAt3_IsTooShort => HiddenString.Marker("LocalTexts.MethodError_MPAt3_IsTooShort");
    public static string MethodError_NPointsMustBeSmallerThan => HiddenString.Marker("LocalTexts.MethodError_NPointsMustBeSmallerThan");
    public static string MethodError_SafteyLimit_V => HiddenString.Marker("LocalTexts.MethodError_SafteyLimit_V");
    public static string TECHNIQUE_MPA => HiddenString.Marker("LocalTexts.TECHNIQUE_MPA");
    public static string TECHNIQUE_MPA_SHORT => HiddenString.Marker("LocalTexts.TECHNIQUE_MPA_SHORT");
    public static string TXT_Parameters => HiddenString.Marker("LocalTexts.TXT_Parameters");
}
public static partial class Texts
{
    public static string EIS_AUTORANGING_RATE_TOO_HIGH => HiddenString.Marker("Texts.EIS_AUTORANGING_RATE_TOO_HIGH");
    public static string EMPSTAT_PICO_MIXEDMODE_INTERVAL => HiddenString.Marker("Texts.EMPSTAT_PICO_MIXEDMODE_INTERVAL");
    public static string INTERVAL_TIME_CANNOT_BE_GREATER_THAN_30_MINUTES => HiddenString.Marker("Texts.INTERVAL_TIME_CANNOT_BE_GREATER_THAN_30_MINUTES");
    public static string NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN => HiddenString.Marker("Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN");
    public static string NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_100NA_2 => HiddenString.Marker("Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_100NA_2");
    public static string NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_2 => HiddenString.Marker("Texts.NOT_COMPATIBLE_MAX_CURRENT_RANGE_LESS_THAN_2");
    public static string NOT_COMPATIBLE_MIN_CURRENT_RANGE_GREATER_THAN => HiddenString.Marker("Texts.NOT_COMPATIBLE_MIN_CURRENT_RANGE_GREATER_THAN");
    public static string NOT_COMPATIBLE_MIN_INTERVAL_LESS_THAN => HiddenString.Marker("Texts.NOT_COMPATIBLE_MIN_INTERVAL_LESS_THAN");
    public static string RUNTIME_SMALLER_EQUAL_INTERVALTIME => HiddenString.Marker("Texts.RUNTIME_SMALLER_EQUAL_INTERVALTIME");
    public static string VALIDATE_CURRENT_NO_GALVANOSTAT_ERROR => HiddenString.Marker("Texts.VALIDATE_CURRENT_NO_GALVANOSTAT_ERROR");
}
public static partial class Text
{
    public static string Get(params object[] args) => HiddenString.Marker("Text.Get(" + string.Join(",", args) + ")");
}
public static partial class MethodErrorString
{
    public static string Expand(params object[] args) => HiddenString.Marker("MethodErrorString.Expand(" + string.Join(",", args) + ")");
    public static string ExpandScanRateError(params object[] args) => HiddenString.Marker("MethodErrorString.ExpandScanRateError(" + string.Join(",", args) + ")");
}
public static partial class Strings
{
    public static string ClientConnectionMS_InvalidResponse => HiddenString.Marker("Strings.ClientConnectionMS_InvalidResponse");
    public static string ClientConnectionMS_StorageException => HiddenString.Marker("Strings.ClientConnectionMS_StorageException");
    public static string ClientConnectionMS_TimeOut => HiddenString.Marker("Strings.ClientConnectionMS_TimeOut");
    public static string PleaseProvideValuesForAllFieldsInThe => HiddenString.Marker("Strings.PleaseProvideValuesForAllFieldsInThe");
    public static string ThreadingNotInitialized => HiddenString.Marker("Strings.ThreadingNotInitialized");
}
public static partial class Localize
{
    public static string string_0_29 => HiddenString.Marker("Localize.string_0_29");
    public static string string_0_83 => HiddenString.Marker("Localize.string_0_83");
    public static string string_0_84 => HiddenString.Marker("Localize.string_0_84");
}
public static partial class LibStr
{
    public static string Err_PowerManagementMissing => HiddenString.Marker("LibStr.Err_PowerManagementMissing");
    public static string Err_Setup_InvalidPotentialRange => HiddenString.Marker("LibStr.Err_Setup_InvalidPotentialRange");
}
public static partial class BaseResources
{
    public static string AwaiterTechName => HiddenString.Marker("BaseResources.AwaiterTechName");
    public static string ParPulseRepeat => HiddenString.Marker("BaseResources.ParPulseRepeat");
}
public static partial class ClientMessages
{
    public static string GetDeviceModeIdle => HiddenString.Marker("ClientMessages.GetDeviceModeIdle");
    public static string SetDeviceModeIdleMessageCloseCell => HiddenString.Marker("ClientMessages.SetDeviceModeIdleMessageCloseCell");
    public static string SetDeviceModeIdleMessageOpenCell => HiddenString.Marker("ClientMessages.SetDeviceModeIdleMessageOpenCell");
}
public static partial class strings
{
    public static string BadPadMode => HiddenString.Marker("strings.BadPadMode");
}
