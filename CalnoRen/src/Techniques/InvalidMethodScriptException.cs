/*
 * Turns MethodSCRIPT error text into an exception that carries the script, a short error name and
 * a readable description; the text usually names an error ID before its first colon. Callers go
 * through the static factory. It first rewrites any "Script line number: N" in the message to a
 * one-based number and appends the matching script line. The private constructor then builds the
 * final Message through MethodScriptError and fills Error and Description from the same ID. Both
 * paths share GetErrorDetailsFromID, a fixed table from ID strings to name and description pairs
 * that gives two empty strings for any ID it does not know.
 */
using System;
using System.Text.RegularExpressions;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Thrown for a rejected MethodSCRIPT. Message holds a header, with the error name and the
    /// description each on its own CRLF line when known, followed by the processed message, while
    /// Error, Description and MethodSCRIPT expose the parts separately.
    /// </summary>
    public class InvalidMethodScriptException : Exception
    {
        /// <summary>
        /// Private, so instances come only from MethodScriptValidationError. The base Message is
        /// computed from the already line-adjusted message before the body runs, so the Message and
        /// the properties are derived from the same text.
        /// </summary>
        private InvalidMethodScriptException(string message, string methodScript) : base(MethodScriptError(message))
        {
            // Stored exactly as passed in; the factory only reads it to pick out the offending
            // line and never alters it.
            this.MethodSCRIPT = methodScript;
            // The ID is the text before the first colon, or the whole message when there is none;
            // for "MSCR_ERROR_INVALID_TIME: Script line number: 5" it is
            // "MSCR_ERROR_INVALID_TIME". Unlike MethodScriptError, no "comm error" fallback is
            // applied here. For an unknown ID, Error and Description stay empty even when Message
            // shows the communication error header.
            var idPart = message.Split(':')[0];
            (this.Error, this.Description) = GetErrorDetailsFromID(idPart);
        }

        /// <summary>
        /// Gets the MethodSCRIPT text responsible for this exception.
        /// </summary>
        public string MethodSCRIPT { get; }

        /// <summary>
        /// Gets the type of error.
        /// </summary>
        public string Error { get; }
        
        /// <summary>
        /// Gets a detailed description of the error.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Public entry point. It expects the line number in the message to count from zero, as the
        /// increment and index below show. It returns the exception rather than throwing it, so the
        /// caller decides where and whether to throw.
        /// </summary>
        public static InvalidMethodScriptException MethodScriptValidationError(string message, string methodScript)
        {
            // Only the first occurrence is used: Regex.Match stops at the first match, and any
            // later line numbers in the message are left as they are.
            var match = Regex.Match(message, "Script line number: ([0-9]+)");
            if (match.Success)
            {
                // Groups[1] covers the digits alone, so its Index and Length locate just the
                // number within message for the splice below.
                var group = match.Groups[1];
                // The group holds only ASCII digits, so int.Parse succeeds unless the number
                // exceeds int range; then it throws OverflowException before any exception of this
                // type is built.
                int lineNumber = int.Parse(group.Value);
                // Converts the zero-based number to one-based numbering for display.
                lineNumber++;
                // Splices the new number in place of the old digits by position, leaving the text
                // on both sides untouched. Example: "X: Script line number: 4" becomes "X: Script
                // line number: 5"; when 9 becomes 10 the message simply grows by one character.
                message = message.Substring(0, group.Index) + lineNumber.ToString() + message.Substring(group.Index + group.Length);
                // Indexing with lineNumber - 1 recovers the original zero-based N, so for N = 4
                // the fifth script line is appended after a CRLF. Splitting on '\n' alone leaves a
                // trailing '\r' on each line of a CRLF script. An N at or beyond the line count
                // makes the array index throw IndexOutOfRangeException.
                message += "\r\n" + methodScript.Split('\n')[lineNumber - 1];
            }

            // When no line number was found, the message reaches the constructor unchanged and
            // nothing from the script is appended.
            return new InvalidMethodScriptException(message, methodScript);
        }

        /// <summary>
        /// Builds the text handed to the base Exception as Message. It is called from the
        /// constructor's base initializer, so it must be static and cannot read any instance
        /// property.
        /// </summary>
        private static string MethodScriptError(string message)
        {
            // Starts empty so that each header part can be appended only when present.
            var output = string.Empty;
            // Uses the same ID extraction as the constructor. The two must stay in step, or the
            // Message header and the Error property will disagree for the same input.
            var idPart = message.Split(':')[0];
            var (error, description) = GetErrorDetailsFromID(idPart);
            // Fallback only when the ID lookup failed. The substring test is ordinal and
            // case-sensitive, so a message containing "Comm Error" does not trigger it.
            if (string.IsNullOrEmpty(error) && message.Contains("comm error"))
            {
                (error, description) = GetErrorDetailsFromID("ERROR_GENERAL_COMMUNICATION_ERROR");
                // The table's description for this ID has no final period, so the result reads
                // "MethodSCRIPT communication error. device may have to be power cycled.".
                description += ". device may have to be power cycled.";
            }

            // Each header line is added only when non-empty, so an unknown ID without "comm error"
            // yields just the message, with no blank leading lines.
            if (!string.IsNullOrEmpty(error))
            {
                output += error + "\r\n";
            }
            if (!string.IsNullOrEmpty(description))
            {
                output += description + "\r\n";
            }

            // The full message, including any appended script line, always ends the output.
            // Example for a known ID: "MethodSCRIPTInvalidTime\r\nMethodSCRIPT: Invalid time.\r\n"
            // followed by the message.
            output += message;

            return output;
        }

        /// <summary>
        /// Maps an ID to (Error, Description) by exact, case-sensitive string match, so surrounding
        /// spaces or a different case make the lookup miss. The first item is a short name and the
        /// second a sentence. Several IDs share one name, so the name alone does not identify the
        /// ID. The method is public, so other code can read the same table.
        /// </summary>
        public static (string, string) GetErrorDetailsFromID(string id)
        {

            // A null id matches no case label and falls through to the empty result rather than
            // throwing; the order of the cases has no effect on the result.
            switch (id)
            {
                case "EMSTAT3_ERROR_DEVICE": { return ("MethodSCRIPTDeviceError", "MethodSCRIPT device error."); }
                case "EMSTAT3_ERROR_GENERAL_COMM": { return ("MethodSCRIPTCommunicationError", "MethodSCRIPT communication error."); }
                case "EMSTAT3_ERROR_GENERAL_INTERNAL": { return ("MethodSCRIPTInternalError", "MethodSCRIPT internal error."); }
                // Also looked up by name from MethodScriptError for messages that contain "comm
                // error" but carry no known ID. Its description lacks the closing period, which
                // the appended suffix there supplies.
                case "ERROR_GENERAL_COMMUNICATION_ERROR": { return ("MethodSCRIPTCommunicationError", "MethodSCRIPT communication error"); }
                case "MSCR_ERROR_BAD_INDEX": { return ("MethodSCRIPTInvalidIndex", "MethodSCRIPT: Bad index."); }
                case "MSCR_ERROR_CAPACITY": { return ("MethodSCRIPTInvalidCapacity", "MethodSCRIPT: Bad capacity."); }
                case "MSCR_ERROR_CORROSION_CURRENT_MODEL": { return ("MethodSCRIPTCorrosionCurrentModelError", "MethodSCRIPT corrosion current model error."); }
                case "MSCR_ERROR_INVALID_DEP_FLOW_CONTROL": { return ("MethodSCRIPTInvalidDependentPotentialFlowControlParameterCount", "MethodSCRIPT: Invalid dependent potential flow control parameter count."); }
                case "MSCR_ERROR_INVALID_DEP_POTENTIAL": { return ("MethodSCRIPTInvalidDependentPotentialVariableName", "MethodSCRIPT: Invalid dependent potential variable name."); }
                case "MSCR_ERROR_INVALID_EXPONENT": { return ("MethodSCRIPTInvalidExponentZero", "MethodSCRIPT: Invalid exponent: Exponent = 0 is not allowed."); }
                case "MSCR_ERROR_INVALID_IDENTIFIER": { return ("MethodSCRIPTInvalidIdentifier", "MethodSCRIPT: Invalid identifier."); }
                case "MSCR_ERROR_INVALID_IMPE_FLOW_CONTROL": { return ("MethodSCRIPTInvalidImpedimetricFlowControlParameterCount", "MethodSCRIPT: Invalid impedimetric flow control parameter count."); }
                case "MSCR_ERROR_INVALID_METHOD": { return ("MethodSCRIPTInvalidMethodName", "MethodSCRIPT: Invalid method name."); }
                case "MSCR_ERROR_INVALID_METHOD_PARAM": { return ("MethodSCRIPTInvalidMethodParameterCount", "MethodSCRIPT: Invalid method parameter count."); }
                case "MSCR_ERROR_INVALID_PARAM_COUNT": { return ("MethodSCRIPTInvalidParameterCount", "MethodSCRIPT: Invalid parameter count."); }
                case "MSCR_ERROR_INVALID_PARAM_NAME": { return ("MethodSCRIPTInvalidParameterName", "MethodSCRIPT: Invalid parameter name."); }
                case "MSCR_ERROR_INVALID_PEN_CHARGE": { return ("MethodSCRIPTInvalidPenChargeZero", "MethodSCRIPT: Invalid pen charge: Pen charge = 0 is not allowed."); }
                case "MSCR_ERROR_INVALID_POLY_FLOW_CONTROL": { return ("MethodSCRIPTInvalidPolynomialFlowControlParameterCount", "MethodSCRIPT: Invalid polynomial flow control parameter count."); }
                case "MSCR_ERROR_INVALID_POTENTIAL": { return ("MethodSCRIPTInvalidPotentialVariableName", "MethodSCRIPT: Invalid potential variable name."); }
                case "MSCR_ERROR_INVALID_PRECISION": { return ("MethodSCRIPTInvalidPrecision", "MethodSCRIPT: Invalid precision: Nonnegative integer value expected."); }
                case "MSCR_ERROR_INVALID_REGISTER": { return ("MethodSCRIPTInvalidRegisterName", "MethodSCRIPT: Invalid register name."); }
                case "MSCR_ERROR_INVALID_STATEMENT": { return ("MethodSCRIPTInvalidStatement", "MethodSCRIPT: Invalid statement."); }
                case "MSCR_ERROR_INVALID_UNUSED_PARAM": { return ("MethodSCRIPTInvalidUnusedParameterZero", "MethodSCRIPT: Invalid unused parameter: Unused parameter must be zero."); }
                case "MSCR_ERROR_INVALID_VARIABLE_DEC": { return ("MethodSCRIPTInvalidVariableDeclaration", "MethodSCRIPT: Invalid variable declaration."); }
                case "MSCR_ERROR_INVALID_VARIABLE_NAME": { return ("MethodSCRIPTInvalidVariableName", "MethodSCRIPT: Invalid variable name."); }
                case "MSCR_ERROR_INVALID_VARIABLE_SCOPE": { return ("MethodSCRIPTInvalidVariableScope", "MethodSCRIPT: Invalid variable scope."); }
                case "MSCR_ERROR_INVALID_VARIABLE_TYPE": { return ("MethodSCRIPTInvalidVariableType", "MethodSCRIPT: Invalid variable type."); }
                case "MSCR_ERROR_INVALID_STRING": { return ("MethodSCRIPTInvalidString", "MethodSCRIPT: Invalid string."); }
                // The allowed delay range appears only in the description text; no value is
                // checked anywhere in this class.
                case "MSCR_ERROR_INVALID_ADC_SAMPLE_DELAY": { return ("MethodSCRIPTInvalidADCSampleDelayParameter", "MethodSCRIPT: Invalid ADC Sampledelay parameter. The value must be between 0us and 2,097,150 us."); }
                case "MSCR_ERROR_INVALID_AUTORANGE": { return ("MethodSCRIPTInvalidAutoRangeNotAllowed", "MethodSCRIPT: Invalid autorange: Autorange not allowed."); }
                case "MSCR_ERROR_INVALID_AVERAGE": { return ("MethodSCRIPTInvalidAverage", "MethodSCRIPT: Invalid average: Positive value required."); }
                case "MSCR_ERROR_INVALID_AVERAGE_MODE": { return ("MethodSCRIPTInvalidAverageModeFlag", "MethodSCRIPT: Invalid average mode flag: 0 or 1 flag required."); }
                case "MSCR_ERROR_INVALID_BIPOTENTIOSTAT_ELECTRODE": { return ("MethodSCRIPTInvalidBiPotentiostatElectrodeFlag", "MethodSCRIPT: Invalid bipotentiostat electrode flag: 0 or 1 flag required."); }
                case "MSCR_ERROR_INVALID_BIPOTENTIOSTAT_MODE": { return ("MethodSCRIPTInvalidBiPotentiostatModeParameter", "MethodSCRIPT: Invalid bipotentiostat mode parameter: 0 or 1 required."); }
                case "MSCR_ERROR_INVALID_BIPOTENTIOSTAT_STATE": { return ("MethodSCRIPTInvalidBipotentiostatStateParameter", "MethodSCRIPT: Invalid bipotentiostat state parameter: OFF(0) or ON(1) required."); }
                case "MSCR_ERROR_INVALID_CE_VOLTAGE_RANGE": { return ("MethodSCRIPTInvalidCEVoltageRange", "MethodSCRIPT: Invalid CE Voltage Range."); }
                case "MSCR_ERROR_INVALID_CHANNEL_STATE": { return ("MethodSCRIPTInvalidChannelStateParameter", "MethodSCRIPT: Invalid channel state parameter: OFF(0), ON(1) or COUNTER(2) required."); }
                case "MSCR_ERROR_INVALID_CHIP_SELECT": { return ("MethodSCRIPTInvalidChipSelectFlag", "MethodSCRIPT: Invalid chip select flag."); }
                case "MSCR_ERROR_INVALID_COND_CELL_MODE": { return ("MethodSCRIPTInvalidConductivityCellModeParameter", "MethodSCRIPT: Invalid conductivity cell mode parameter: 0, 1 or 2 flag required."); }
                case "MSCR_ERROR_INVALID_CURRENT": { return ("MethodSCRIPTInvalidCurrentValue", "MethodSCRIPT: Invalid current value."); }
                case "MSCR_ERROR_INVALID_CURRENT_RANGE": { return ("MethodSCRIPTInvalidCurrentRange", "MethodSCRIPT: Invalid current range."); }
                case "MSCR_ERROR_INVALID_CYCLE": { return ("MethodSCRIPTInvalidCycle", "MethodSCRIPT: Invalid cycle."); }
                case "MSCR_ERROR_INVALID_DAC_GROUND": { return ("MethodSCRIPTInvalidDACDifferentialGroundFlag", "MethodSCRIPT: Invalid DAC differential ground flag: OFF(0) or ON(1) required."); }
                case "MSCR_ERROR_INVALID_DECIMATION": { return ("MethodSCRIPTInvalidDecimator", "MethodSCRIPT: Invalid decimator: Positive value required."); }
                case "MSCR_ERROR_INVALID_DELAY": { return ("MethodSCRIPTInvalidDelay", "MethodSCRIPT: Invalid delay."); }
                case "MSCR_ERROR_INVALID_DEP_VAR_COUNT": { return ("MethodSCRIPTInvalidDependentVarCount", "MethodSCRIPT: Invalid dependent var count."); }
                case "MSCR_ERROR_INVALID_DEVICE_SELECT": { return ("MethodSCRIPTInvalidDeviceSelect", "MethodSCRIPT: Invalid device select."); }
                case "MSCR_ERROR_INVALID_DFT_MODE": { return ("MethodSCRIPTInvalidDFTMode", "MethodSCRIPT: Invalid DFT mode."); }
                case "MSCR_ERROR_INVALID_EXTGAIN_SELECT": { return ("MethodSCRIPTInvalidExtGainSelect", "MethodSCRIPT: Invalid ExtGain setting."); }
                case "MSCR_ERROR_INVALID_FILE_NAME": { return ("MethodSCRIPTInvalidFilenameStringZero", "MethodSCRIPT: Invalid filename string: Empty string is not allowed."); }
                case "MSCR_ERROR_INVALID_FILTER": { return ("MethodSCRIPTInvalidFilter", "MethodSCRIPT: Invalid filter."); }
                case "MSCR_ERROR_INVALID_FLOW_CONTROL_COUNT": { return ("MethodSCRIPTInvalidFlowControlCount", "MethodSCRIPT: Invalid flow control count."); }
                case "MSCR_ERROR_INVALID_FORMAT": { return ("MethodSCRIPTInvalidFormat", "MethodSCRIPT: Invalid format."); }
                case "MSCR_ERROR_INVALID_FREQUENCY": { return ("MethodSCRIPTInvalidFrequency", "MethodSCRIPT: Invalid frequency."); }
                case "MSCR_ERROR_INVALID_FS": { return ("MethodSCRIPTInvalidFS", "MethodSCRIPT: Invalid FS."); }
                case "MSCR_ERROR_INVALID_GAIN": { return ("MethodSCRIPTInvalidGain", "MethodSCRIPT: Invalid gain."); }
                case "MSCR_ERROR_INVALID_I_SAMPLE_RATE_DIVISOR": { return ("MethodSCRIPTInvalidISampleRateDivisor", "MethodSCRIPT: Invalid i sample rate divisor."); }
                case "MSCR_ERROR_INVALID_INIT_IMP": { return ("MethodSCRIPTInvalidInitialImpedimetricValue", "MethodSCRIPT: Invalid initial impedimetric value."); }
                case "MSCR_ERROR_INVALID_INIT_POTENTIAL": { return ("MethodSCRIPTInvalidInitialPotentialValue", "MethodSCRIPT: Invalid initial potential value."); }
                case "MSCR_ERROR_INVALID_IR_COMP": { return ("MethodSCRIPTInvalidIRComp", "MethodSCRIPT: Invalid IR comp."); }
                case "MSCR_ERROR_INVALID_LOGIC_LEVEL": { return ("MethodSCRIPTInvalidLogicLevel", "MethodSCRIPT: Invalid logic level."); }
                case "MSCR_ERROR_INVALID_MQ": { return ("MethodSCRIPTInvalidMQType", "MethodSCRIPT: Invalid MQ type."); }
                case "MSCR_ERROR_INVALID_PEAK_INDEX": { return ("MethodSCRIPTInvalidPeakIndex", "MethodSCRIPT: Invalid peak index."); }
                case "MSCR_ERROR_INVALID_PEAK_PARAMETER": { return ("MethodSCRIPTInvalidPeakParameter", "MethodSCRIPT: Invalid peak parameter."); }
                case "MSCR_ERROR_INVALID_PEAK_TYPE": { return ("MethodSCRIPTInvalidPeakType", "MethodSCRIPT: Invalid peak type."); }
                case "MSCR_ERROR_INVALID_POINTS": { return ("MethodSCRIPTInvalidPoints", "MethodSCRIPT: Invalid points."); }
                case "MSCR_ERROR_INVALID_POTENTIAL_RANGE": { return ("MethodSCRIPTInvalidPotentialRange", "MethodSCRIPT: Invalid potential range."); }
                case "MSCR_ERROR_INVALID_POWR": { return ("MethodSCRIPTInvalidPOWR", "MethodSCRIPT: Invalid POWR exponent."); }
                case "MSCR_ERROR_INVALID_RETRACT": { return ("MethodSCRIPTInvalidRetract", "MethodSCRIPT: Invalid retract."); }
                case "MSCR_ERROR_INVALID_SAMPLE_RATE_DIVISOR": { return ("MethodSCRIPTInvalidSampleRateDivisor", "MethodSCRIPT: Invalid sample rate divisor."); }
                // As with other ranges in this table, the 4 to 11 bound is descriptive text only
                // and is returned unchanged to the caller.
                case "MSCR_ERROR_INVALID_SAMPLING_POWER": { return ("MethodSCRIPTInvalidLSACorrectionSamplingPower", "MethodSCRIPT: Invalid LSA Correction Sampling Power must be between 4 and 11 (inclusive)."); }
                case "MSCR_ERROR_INVALID_SCALE": { return ("MethodSCRIPTInvalidScale", "MethodSCRIPT: Invalid scale."); }
                case "MSCR_ERROR_INVALID_SCAN": { return ("MethodSCRIPTInvalidScan", "MethodSCRIPT: Invalid scan."); }
                case "MSCR_ERROR_INVALID_SEGMENT": { return ("MethodSCRIPTInvalidSegment", "MethodSCRIPT: Invalid segment."); }
                case "MSCR_ERROR_INVALID_SEGMENT_COUNT": { return ("MethodSCRIPTInvalidSegmentCount", "MethodSCRIPT: Invalid segment count."); }
                case "MSCR_ERROR_INVALID_SEGMENT_DC": { return ("MethodSCRIPTInvalidDCSegment", "MethodSCRIPT: Invalid DC segment."); }
                case "MSCR_ERROR_INVALID_SEGMENTED": { return ("MethodSCRIPTInvalidSegmentedMode", "MethodSCRIPT: Invalid segmented mode."); }
                case "MSCR_ERROR_INVALID_STABILITY": { return ("MethodSCRIPTInvalidStability", "MethodSCRIPT: Invalid stability."); }
                case "MSCR_ERROR_INVALID_SWEEP_DIRECTION": { return ("MethodSCRIPTInvalidSweepDirection", "MethodSCRIPT: Invalid sweep direction."); }
                case "MSCR_ERROR_INVALID_SWEEP_METHOD": { return ("MethodSCRIPTInvalidSweepMethodFlag", "MethodSCRIPT: Invalid sweep method flag."); }
                case "MSCR_ERROR_INVALID_TEMPERATURE": { return ("MethodSCRIPTInvalidTemperature", "MethodSCRIPT: Invalid temperature."); }
                case "MSCR_ERROR_INVALID_TIME": { return ("MethodSCRIPTInvalidTime", "MethodSCRIPT: Invalid time."); }
                case "MSCR_ERROR_INVALID_TRIGGER_STATE": { return ("MethodSCRIPTInvalidTriggerState", "MethodSCRIPT: Invalid trigger state."); }
                case "MSCR_ERROR_INVALID_VALUE": { return ("MethodSCRIPTInvalidValue", "MethodSCRIPT: Invalid value."); }
                case "MSCR_ERROR_INVALID_VSP": { return ("MethodSCRIPTInvalidVSP", "MethodSCRIPT: Invalid VSP."); }
                case "MSCR_ERROR_INVALID_WE_AUTOZERO": { return ("MethodSCRIPTInvalidWEAutoZero", "MethodSCRIPT: Invalid WE AutoZero."); }
                case "MSCR_ERROR_INVALID_ZERO_VOLTAGE_RANGE": { return ("MethodSCRIPTInvalidZeroVoltageRange", "MethodSCRIPT: Invalid zero voltage range."); }
                case "MSCR_ERROR_LOW_SAMPLING_TIME": { return ("MethodSCRIPTLowSamplingTime", "MethodSCRIPT: Low sampling time."); }
                case "MSCR_ERROR_NEGATIVE_PARAM_VALUE": { return ("MethodSCRIPTNegativeParameter", "MethodSCRIPT: Invalid parameter: Nonnegative value expected."); }
                case "MSCR_ERROR_SCRIPT_ID_TOO_LONG": { return ("MethodSCRIPTScriptIDTooLong", "MethodSCRIPT: Script id too long."); }
                case "MSCR_ERROR_SCRIPT_LABEL_TOO_LONG": { return ("MethodSCRIPTScriptLabelTooLong", "MethodSCRIPT: Script label too long."); }
                case "MSCR_ERROR_SCRIPT_RESULT_SCOPE_TOO_LONG": { return ("MethodSCRIPTScriptResultScopeTooLong", "MethodSCRIPT: Script result scope too long."); }
                case "MSCR_ERROR_STRING_BEGIN": { return ("MethodSCRIPTMissingStringInitialisationCharacter", "MethodSCRIPT: Missing string initialization character ( ' ) in front of string."); }
                case "MSCR_ERROR_STRING_END": { return ("MethodSCRIPTMissingStringClosingCharacter", "MethodSCRIPT: Missing string closing character ( ' ) at end of string."); }
                case "MSCR_ERROR_TIME_INTERVAL": { return ("MethodSCRIPTInvalidTimeIntervalFlag", "MethodSCRIPT: Invalid time interval flag: TI(0) or TV(1) flag required."); }
                case "MSCR_ERROR_TOO_MANY_BIPOTENTIOSTAT_PARAMETERS": { return ("MethodSCRIPT too many BiPotentiostat parameters", "MethodSCRIPT: Too many BiPotentiostat parameters, can be at least 2."); }
                case "MSCR_ERROR_TOO_MANY_SCRIPT_OBJECTS": { return ("MethodSCRIPTInvalidTooManyScriptObjects", "MethodSCRIPT: Invalid: Too many script objects."); }
                case "MSCR_ERROR_TOO_MANY_TIMES": { return ("MethodSCRIPTInvalidTooManyTimes", "MethodSCRIPT: Invalid: Too many times."); }
                case "MSCR_ERROR_UNKNOWN_STATEMENT": { return ("MethodSCRIPTInvalidUnknownStatement", "MethodSCRIPT: Invalid: Unknown statement."); }
                case "MSCR_ERROR_VARIABLE_NAME_TOO_LONG": { return ("MethodSCRIPTVariableNameTooLong", "MethodSCRIPT: Variable name too long."); }
                case "MSCR_ERROR_VARIABLE_TOO_LARGE": { return ("MethodSCRIPTValueBufferOverflow", "MethodSCRIPT: BUG: bad state detected, value buffer overflow."); }
                case "MSCR_ERROR_VAR_NAME_DUPLICATION": { return ("MethodSCRIPTVariableNamingCollision", "MethodSCRIPT: Variable naming collision, re-used variable name."); }
                case "MSCR_ERROR_ZERO_METHOD": { return ("MethodSCRIPTCommandMissing", "MethodSCRIPT: Missing command."); }
                case "MSCR_SEQ_INIT_MAX_ERROR": { return ("MethodSCRIPTInitialisationError", "MethodSCRIPT: Initialization error in error stack. Cannot register any new errors."); }
                case "MSCR_SEQ_TABLE_FULL_ERROR": { return ("MethodSCRIPTInvalidTableFullError", "MethodSCRIPT: Invalid: Table is full."); }
                case "MSCR_SEQ_NESTED_MAX_ERROR": { return ("MethodSCRIPTNestedScriptsNotAllowed", "MethodSCRIPT: Nested script not allowed."); }
                case "MSCR_SEQ_ID_RANGE_ERROR": { return ("MethodSCRIPTIDOutOfRange", "MethodSCRIPT: ID out of range."); }
                case "MSCR_SEQ_INVALID_PARAM_ERROR": { return ("MethodSCRIPTInvalidParameter", "MethodSCRIPT: Invalid parameter."); }
                case "MSCR_SEQ_INVALID_LOOP_COUNT_ERROR": { return ("MethodSCRIPTInvalidLoopError", "MethodSCRIPT: Invalid loop error."); }
                case "MSCR_SEQ_IF_MAX_ERROR": { return ("MethodSCRIPTMaxIFStatementsReached", "MethodSCRIPT: Maximum if-statements reached."); }
                case "MSCR_SEQ_INVALID_IF_STATEMENT": { return ("MethodSCRIPTInvalidIFStatement", "MethodSCRIPT: Invalid if statement."); }
                case "MSCR_SEQ_EXPECTED_IF_STATEMENT": { return ("MethodSCRIPTIFStatementExpected", "MethodSCRIPT: Expected an if-statement."); }
                case "MSCR_SEQ_VARIABLE_NOT_FOUND_ERROR": { return ("MethodSCRIPTVariableWithNameNotFoundError", "MethodSCRIPT: Variable with name not found error."); }
                case "MSCR_SEQ_INVALID_I_RANGE_VALUE": { return ("MethodSCRIPTInvalidIRangeForMuxDevice", "MethodSCRIPT: Invalid I Range for Mux device."); }
                case "MSCR_INVALID_DATA_TO_READ": { return ("MethodSCRIPTInvalidDataToRead", "MethodSCRIPT: Invalid data to read."); }
                case "MSCR_INVALID_FOR_MEAS_SPEED": { return ("MethodSCRIPTInvalidForMeasSpeed", "MethodSCRIPT: Invalid for the given measurement speed."); }
                case "MSCR_BACKUP_SPACE": { return ("MethodSCRIPTCouldNotSetGlobalVarNoMemory", "MethodSCRIPT: Did not set global variable due to lack of NVM memory."); }
                case "MSCR_T8_NO_RAM_SPACE": { return ("MethodSCRIPTNoRAM", "MethodSCRIPT: Not enough RAM to run method."); }
                case "MSCR_T5_NO_RAM_SPACE": { return ("MethodSCRIPTInvalidVariableTypeString", "MethodSCRIPT: Invalid variable type: String is not allowed here."); }
                case "MSCR_T34_NO_RAM_SPACE": { return ("MethodSCRIPTWriteString", "MethodSCRIPT: Not enough RAM while writing string."); }
                // The T8, T35, T36 and T37 entries all return the name MethodSCRIPTNoRAM and
                // differ only in description; T36 and T37 give identical pairs, so callers cannot
                // tell them apart from the result.
                case "MSCR_T35_NO_RAM_SPACE": { return ("MethodSCRIPTNoRAM", "MethodSCRIPT: not enough RAM while adding a variable."); }
                case "MSCR_T36_NO_RAM_SPACE": { return ("MethodSCRIPTNoRAM", "MethodSCRIPT: No RAM while adding a batch variable."); }
                case "MSCR_T37_NO_RAM_SPACE": { return ("MethodSCRIPTNoRAM", "MethodSCRIPT: No RAM while adding a batch variable."); }
                case "MSCR_ERROR_CORE_GENERAL": { return ("MethodSCRIPTCoreError", "MethodSCRIPT: Core error."); }
                case "MSCR_ERROR_VALUE_CONVERTER": { return ("MethodSCRIPTIllegalCharacterFound", "MethodSCRIPT: Illegal character found while parsing a value."); }
                case "MSCR_ERROR_MALFORMED_STATEMENT": { return ("MethodSCRIPTMalformedStatement", "MethodSCRIPT: Malformed statement."); }
                case "MSCR_ERROR_SCRIPT_TOO_BIG": { return ("MethodSCRIPTScriptTooBig", "MethodSCRIPT: Script too big."); }
                case "MSCR_ERROR_CANT_CONVERT": { return ("MethodSCRIPTConversionError", "MethodSCRIPT: Conversion error."); }
                case "MSCR_ERROR_MANAGER_INVALID_STATEMENT_CHAR": { return ("MethodSCRIPTInvalidStatementCharacter", "MethodSCRIPT: Invalid statement character."); }
                case "MSCR_ERROR_VALUE_TO_LONG": { return ("MethodSCRIPTValueTooLong", "MethodSCRIPT: Value too long."); }
                case "MSCR_ERROR_INVALID_I_RANGE": { return ("MethodSCRIPTInvalidIRange", "MethodSCRIPT: Invalid I Range."); }
                case "MSCR_ERROR_INVALID_RE_I_AVERAGE_VALUE": { return ("MethodSCRIPTInvalidIAverageRangeForMuxDevice", "MethodSCRIPT: Invalid I Average Range for Mux device."); }
            }

            // Empty strings, not null, signal an unknown ID. Callers here test with
            // string.IsNullOrEmpty, and the constructor then stores empty strings in Error and
            // Description.
            return (string.Empty, string.Empty);
        }
    }
}
