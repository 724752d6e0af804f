/*
 * Copies the mixed-mode stage rows edited in the UI into a MixedMode method's stages, and checks
 * editor inputs against the Min and Max rules of an InputField. CopyStageInputsToMethod walks the
 * shared MixedModeRowsRecyclerAdapter.MixedModeStagesList and calls ValidateMixedModeStages on
 * each stage input before writing the parsed value into the stage at the same position, so that
 * list and method.Stages must match by order and stage type. The three validators follow one
 * scheme: build a label, parse the text with invariant culture as an integer or decimal, compare
 * it with the field's Min and Max strings, store a message and show or hide the error row's
 * grandparent LinearLayout. Small helpers convert stage, scan and frequency enum values to and
 * from list positions. ClearValidationErrors hides the error row of a static editor field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalnoRen.Techniques;


namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields {     

        /// <summary>
        /// Returns true when any stage input failed validation. The method must be a MixedMode
        /// whose Stages list has the same order and concrete stage types as MixedModeStagesList,
        /// because every write casts Stages[i] to MixedModeStageConstantE, MixedModeStageConstantI,
        /// MixedModeStageSweepE or MixedModeStageOcp, and a mismatch throws InvalidCastException.
        /// Values are written in place as they pass, so one failing stage still leaves the valid
        /// stages updated.
        /// </summary>
        public static bool CopyStageInputsToMethod(CalnoRen.Method method)
        {
            // Holds the error state of the stage being processed. It is reset at the start of each
            // known stage type.
            bool validationError = false;
            // Collects errors across all stages. It becomes the return value.
            bool anyValidationError = false;
            foreach (StageItem item in MixedModeRowsRecyclerAdapter.MixedModeStagesList)
            {
                // The row's position in the shared list is used directly as the index into
                // method.Stages.
                int i = MixedModeRowsRecyclerAdapter.MixedModeStagesList.IndexOf(item);

                // A stage type outside these four cases matches no branch. validationError then
                // keeps the previous stage's value, which has already been added, so
                // anyValidationError does not change.
                switch (item.StageType)
                {
                    case MixedMode.EnumMixedModeStageType.ConstantE:
                        // The flag is reset for each stage; each stage's result is then added to
                        // anyValidationError, which is the value returned at the end.
                        validationError = false;
                        // Each input row is matched on its InputType, and rows of any other type
                        // are skipped. EdcVsPrevious rows copy the checkbox into the StartValue
                        // entry of VsEiPropertiesList without validation.
                        foreach (StageInputItem stageInputItem in item.StageInputRowItems)
                        {
                            if (stageInputItem.InputType == enumInput.DcPotential)
                            {
                                // The flag is OR-combined within the stage. Once one row of this
                                // stage fails, every later numeric row in the same stage is still
                                // validated but is no longer written to the stage.
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.DcPotential], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    float dcPotential;
                                    // The value is parsed from EditTextValue, while a bound row is
                                    // validated from its EditText text. If the stored text does
                                    // not parse, TryParse leaves dcPotential at 0, and 0 is
                                    // written.
                                    float.TryParse(stageInputItem.EditTextValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dcPotential);
                                    ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).Potential = dcPotential;
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.RunTime)
                            {
                                // From here on, values are parsed with float.Parse. It throws
                                // FormatException if EditTextValue is not a number, whereas
                                // DcPotential above uses TryParse.
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.RunTime], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).RunTime = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMinValue)
                            {
                                // The use-limit flag is stored before validation runs. It is
                                // therefore written even when the limit value fails.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMinValue];
                                ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).UseLimitMinValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).LimitMinValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMaxValue)
                            {
                                // As with the minimum limit, UseLimitMaxValue is set whatever the
                                // validation result.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMaxValue];
                                ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).UseLimitMaxValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).LimitMaxValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.EdcVsPrevious)
                            {
                                ((MixedModeStageConstantE)((MixedMode)method).Stages[i]).VsEiPropertiesList[DeviceParametersRes.StartValue] = stageInputItem.IsPreviousEIChecked;
                            }
                        }
                        // Ends the constant-potential stage. Its result is added to
                        // anyValidationError after the switch.
                        break;

                    // Constant-current stages take a current instead of a potential and also copy
                    // the applied current range.
                    case MixedMode.EnumMixedModeStageType.ConstantI:
                        validationError = false;
                        foreach (StageInputItem stageInputItem in item.StageInputRowItems)
                        {                          
                            if (stageInputItem.InputType == enumInput.Current)
                            {
                                // The same OR rule applies: a failing current blocks the writes of
                                // all later numeric rows in this stage.
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.Current], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).Current = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                // The applied current range is set whenever SupportedAppliedRanges
                                // exists, even if the current value failed validation. A
                                // previously selected range that is not in the supported list
                                // falls back to DefaultSelectedCR.
                                if (SupportedAppliedRanges != null)
                                {
                                    ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).AppliedCurrentRange =
                                        SupportedAppliedRanges.Contains(stageInputItem.PreviousSelectedAppliedCR)
                                        ? stageInputItem.PreviousSelectedAppliedCR
                                        : DefaultSelectedCR;
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.RunTime)
                            {
                                // Run time for constant-current stages is validated with the same
                                // RunTime field rules as constant-potential stages.
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.RunTime], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).RunTime = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMinValue)
                            {
                                // The limit flag is stored before validation, as in the
                                // constant-potential case.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMinValue];
                                ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).UseLimitMinValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).LimitMinValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMaxValue)
                            {
                                // UseLimitMaxValue is written whether or not the limit value
                                // passes.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMaxValue];
                                ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).UseLimitMaxValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).LimitMaxValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.IAppliedVsPrevious)
                            {
                                ((MixedModeStageConstantI)((MixedMode)method).Stages[i]).VsEiPropertiesList[DeviceParametersRes.StartValue] = stageInputItem.IsPreviousEIChecked;
                            }
                        }
                        break;

                    // Sweep stages have no run time. Begin, end and step potential and scan rate
                    // are copied instead, plus the two limits. No vs-previous row is handled for
                    // this type.
                    case MixedMode.EnumMixedModeStageType.SweepE:
                        validationError = false;
                        foreach (StageInputItem stageInputItem in item.StageInputRowItems)
                        {
                            if (stageInputItem.InputType == enumInput.BeginPotential)
                            {
                                // Each sweep value is written only while no earlier row of this
                                // stage has failed.
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.BeginPotential], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).BeginPotential = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.EndPotential)
                            {
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.EndPotential], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).EndPotential = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.StepPotential)
                            {
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.StepPotential], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).StepPotential = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.Scanrate)
                            {
                                // Scan rate uses the Scanrate entry of InputFieldDic, so its Min
                                // and Max come from that field.
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.Scanrate], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).Scanrate = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMinValue)
                            {
                                // The minimum-limit flag is written before validation, so it
                                // persists even on failure.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMinValue];
                                ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).UseLimitMinValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).LimitMinValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMaxValue)
                            {
                                // The maximum-limit flag is written before validation, so it
                                // persists even on failure.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMaxValue];
                                ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).UseLimitMaxValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageSweepE)((MixedMode)method).Stages[i]).LimitMaxValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        break;

                    // Open-circuit stages take only the run time and the two limits.
                    case MixedMode.EnumMixedModeStageType.OpenCircuit:
                        validationError = false;
                        foreach (StageInputItem stageInputItem in item.StageInputRowItems)
                        {
                            if (stageInputItem.InputType == enumInput.RunTime)
                            {
                                validationError |= ValidateMixedModeStages(InputFieldDic[enumInput.RunTime], stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageOcp)((MixedMode)method).Stages[i]).RunTime = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMinValue)
                            {
                                // The limit flags are set before validation here too.
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMinValue];
                                ((MixedModeStageOcp)((MixedMode)method).Stages[i]).UseLimitMinValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageOcp)((MixedMode)method).Stages[i]).LimitMinValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            else if (stageInputItem.InputType == enumInput.LimitMaxValue)
                            {
                                InputField inputTechnique = InputFieldDic[enumInput.LimitMaxValue];
                                ((MixedModeStageOcp)((MixedMode)method).Stages[i]).UseLimitMaxValue = stageInputItem.IsUseLimitvalue;
                                validationError |= ValidateMixedModeStages(inputTechnique, stageInputItem, method, i);
                                if (!validationError)
                                {
                                    ((MixedModeStageOcp)((MixedMode)method).Stages[i]).LimitMaxValue = float.Parse(stageInputItem.EditTextValue, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        break;
                }
                // Adding the per-stage flag here is what lets one failing stage mark the whole
                // method as failing.
                anyValidationError |= validationError;
            }
            // Returns false for an empty stage list, since no stage sets the flag.
            return anyValidationError;
        }

        /// <summary>
        /// Maps a stage type to its position in a selection list in which position 0 stands for any
        /// other type. For example, SweepE gives 3, and a type outside the four listed gives 0.
        /// </summary>
        private static int StagesToIndex(MixedMode.EnumMixedModeStageType stage)
        {
            int selectionIndex = 0;
            if (stage == MixedMode.EnumMixedModeStageType.ConstantE)
            {
                selectionIndex = 1;
            }
            else if (stage == MixedMode.EnumMixedModeStageType.ConstantI)
            {
                selectionIndex = 2;
            }
            else if (stage == MixedMode.EnumMixedModeStageType.SweepE)
            {
                selectionIndex = 3;
            }
            else if (stage == MixedMode.EnumMixedModeStageType.OpenCircuit)
            {
                selectionIndex = 4;
            }
            else
                selectionIndex = 0;
            return selectionIndex;
        }

        /// <summary>
        /// Maps a scan type to a list position: Fixed gives 0, PGScan 1 and TimeScan 2. Any other
        /// value keeps the initial 0.
        /// </summary>
        private static int ScanTypeToIndex(CalnoRen.Techniques.Impedance.enumScanType scantype)
        {
            int rvalue = 0;
            if (scantype == CalnoRen.Techniques.Impedance.enumScanType.Fixed)
            {
                rvalue = 0;
            }
            else if (scantype == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
            {
                rvalue = 1;
            }
            else if (scantype == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
            {
                rvalue = 2;
            }
            return rvalue;
        }

        /// <summary>
        /// Reverse of ScanTypeToIndex for positions 0 to 2. Any other index keeps the Fixed
        /// default.
        /// </summary>
        private static CalnoRen.Techniques.Impedance.enumScanType ScanTypeIndexToScanType(int index)
        {
            CalnoRen.Techniques.Impedance.enumScanType rvalue = CalnoRen.Techniques.Impedance.enumScanType.Fixed;
            if (index == 0)
            {
                rvalue = CalnoRen.Techniques.Impedance.enumScanType.Fixed;
            }
            else if (index == 1)
            {
                rvalue = CalnoRen.Techniques.Impedance.enumScanType.PGScan;
            }
            else if (index == 2)
            {
                rvalue = CalnoRen.Techniques.Impedance.enumScanType.TimeScan;
            }
            return rvalue;
        }

        /// <summary>
        /// Maps a frequency type to a list position. Scan gives 0, and a type that matches no
        /// branch keeps the initial 0.
        /// </summary>
        private static int FrequencyTypeToIndex(CalnoRen.Techniques.Impedance.enumFrequencyType frequencyType)
        {
            int rvalue = 0;

            if (frequencyType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
            {
                rvalue = 0;
            }
            else if (frequencyType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
            {
                rvalue = 1;
            }
            return rvalue;
        }

        /// <summary>
        /// Positions 0 and 1 both return Scan, and any other index returns Scan through the initial
        /// value.
        /// </summary>
        private static CalnoRen.Techniques.Impedance.enumFrequencyType FrequencyTypeIndexToFrequencyType(int index)
        {
            CalnoRen.Techniques.Impedance.enumFrequencyType rvalue = CalnoRen.Techniques.Impedance.enumFrequencyType.Scan;

            if (index == 0)
            {
                rvalue = CalnoRen.Techniques.Impedance.enumFrequencyType.Scan;
            }
            else if (index == 1)
            {
                rvalue = CalnoRen.Techniques.Impedance.enumFrequencyType.Scan;
            }
            return rvalue;
        }

        /// <summary>
        /// Validates one static editor field. The view is cast to EditText, its text is parsed
        /// according to the field's DataType and checked against Min and Max, and the message goes
        /// to ValidationRows[rowIndex]. Returns true on error. Min and Max are parsed on every call
        /// with invariant culture, so they must be valid numbers of the matching type, or int.Parse
        /// or float.Parse throws. The error row's grandparent must be a LinearLayout.
        /// </summary>
        public static bool Validate(InputField inputTechnique, View inputView, int rowIndex)
        {
            bool validationError = false;
            // The flag is read from the method currently in the editor session, so the limit label
            // depends on that method and not on the field.
            bool methodIsGalvanostatic = AppSession.MethodForEditor.MethodIsGalvanostatic;

            /// variable to append on validation error messages
            /// should only be relevant to limit values for galvanostatic techniques
            string label = inputTechnique.Parameter == enumInput.LimitMinValue
                ? "Minimum limit " + (methodIsGalvanostatic ? "E" : "I")
                : inputTechnique.Parameter == enumInput.LimitMaxValue
                    ? "Maximum limit " + (methodIsGalvanostatic ? "E" : "I")
                    : inputTechnique.Label;

            // Integer fields use NumberStyles.Integer, so text such as 1.5 or 1,000 fails to parse
            // and is reported as not a valid number.
            if (inputTechnique.DataType == InputType.Integer)
            {
                /// get the value of the EditText that invoked the click listener (current input view)
                int intInput = 0;
                if (!int.TryParse(((EditText)inputView).Text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out intInput))
                {
                    validationError = true;
                    // A parse failure skips the range check, so only one message is shown.
                    ValidationRows[rowIndex].Text = label + " value is not a valid number.";
                }
                else
                {
                    /// if value is greater than max or less than min, display input error
                    if (intInput < int.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                        intInput > int.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // The bounds are inclusive. With Min 1 and Max 10, the value 10 passes and
                        // 11 fails.
                        validationError = true;
                        ValidationRows[rowIndex].Text = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                    }
                }
            }
            else if (inputTechnique.DataType == InputType.Decimal)
            {
                /// get the value of the EditText that invoked the click listener (current input view)
                float floatInput = 0;
                // With invariant culture and NumberStyles.Float, a dot is the decimal separator
                // and exponents are accepted, but group separators are not. For example, 1e-3
                // parses, while 1,5 fails.
                if (!float.TryParse(((EditText)inputView).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatInput))
                {
                    validationError = true;
                    ValidationRows[rowIndex].Text = label + " value is not a valid number.";
                }
                else
                {
                    /// if value is greater than max or less than min, display input error
                    if (floatInput < float.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                        floatInput > float.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // Decimal bounds are inclusive as well. With Min -5 and Max 5, -5 passes
                        // and -5.01 fails.
                        validationError = true;
                        ValidationRows[rowIndex].Text = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                    }
                }
            }
            else if (inputTechnique.DataType == InputType.Custom)
            {
                // Custom fields are only checked for being non-empty, and their content is not
                // parsed.
                if (string.IsNullOrEmpty(((EditText)inputView).Text))
                {
                    validationError = true;
                    ValidationRows[rowIndex].Text = label + "Value cannot be empty.";
                }
            }
            // The row is shown on error and hidden on success. A corrected value therefore hides
            // the row, while the TextView keeps its last message text.
            if (validationError)
            {
                ((LinearLayout)ValidationRows[rowIndex].Parent.Parent).Visibility = ViewStates.Visible;
            }
            else
            {
                ((LinearLayout)ValidationRows[rowIndex].Parent.Parent).Visibility = ViewStates.Gone;
            }
            // True means the input failed. The caller decides whether to block saving.
            return validationError;
        }

        /// <summary>
        /// Runs the same checks as Validate for one level row of a Multistep method. The message is
        /// stored in inputItem.ErrorText instead of a shared ValidationRows entry. The cast of
        /// method to Multistep throws if another technique is passed. A row with no bound TextInput
        /// is not checked and yields false.
        /// </summary>
        public static bool ValidateMultiStepLevels(InputField inputTechnique, LevelInputItem inputItem, CalnoRen.Method method)
        {
            bool validationError = false;
            View TextInput = inputItem.TextInput;
            View TextViewError = inputItem.TextViewError;
            // The galvanostatic flag comes from the method passed in, not from AppSession.
            bool methodIsGalvanostatic = ((CalnoRen.Techniques.Multistep)method).MethodIsGalvanostatic;

            /// variable to append on validation error messages
            /// should only be relevant to limit values for galvanostatic techniques
            string label = inputTechnique.Parameter == enumInput.LimitMinValue
                ? "Minimum limit " + (methodIsGalvanostatic ? "E" : "I")
                : inputTechnique.Parameter == enumInput.LimitMaxValue
                    ? "Maximum limit " + (methodIsGalvanostatic ? "E" : "I")
                    : inputTechnique.Label;

            // Rows without a view skip all checks, so they count as valid.
            if (TextInput != null)
            {
                if (inputTechnique.DataType == InputType.Integer)
                {
                    /// get the value of the EditText that invoked the click listener (current input view)
                    int intInput = 0;
                    if (!int.TryParse(((EditText)TextInput).Text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out intInput))
                    {
                        validationError = true;
                        // The message is kept on the level item, so it belongs to the row rather
                        // than to a view position.
                        inputItem.ErrorText = label + " value is not a valid number.";
                    }
                    else
                    {
                        /// if value is greater than max or less than min, display input error
                        if (intInput < int.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                            intInput > int.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            validationError = true;
                            inputItem.ErrorText = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                        }
                    }
                }
                else if (inputTechnique.DataType == InputType.Decimal)
                {
                    /// get the value of the EditText that invoked the click listener (current input view)
                    float floatInput = 0;
                    if (!float.TryParse(((EditText)TextInput).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatInput))
                    {
                        validationError = true;
                        inputItem.ErrorText = label + " value is not a valid number.";
                    }
                    else
                    {
                        /// if value is greater than max or less than min, display input error
                        if (floatInput < float.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                            floatInput > float.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            validationError = true;
                            inputItem.ErrorText = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                        }
                    }
                }
                else if (inputTechnique.DataType == InputType.Custom)
                {
                    if (string.IsNullOrEmpty(((EditText)TextInput).Text))
                    {
                        validationError = true;
                        inputItem.ErrorText = label + "Value cannot be empty.";
                    }
                }
                // TextViewError's grandparent must be a LinearLayout, or the cast throws.
                if (validationError)
                {
                    ((LinearLayout)((TextView)TextViewError).Parent.Parent).Visibility = ViewStates.Visible;
                }
                else
                {
                    // On success ErrorText is cleared, so the item carries no old message, unlike
                    // Validate, which leaves the previous text in place.
                    inputItem.ErrorText = "";
                    ((LinearLayout)((TextView)TextViewError).Parent.Parent).Visibility = ViewStates.Gone;
                }
            }
            return validationError;
        }


        public static bool ValidateMixedModeStages(InputField inputTechnique, StageInputItem inputItem, CalnoRen.Method method, int stagePosition)
        {
            bool validationError = false;
            View TextInput = inputItem.TextInput;
            View TextViewError = inputItem.TextViewError;
            bool methodIsGalvanostatic = ((CalnoRen.Techniques.MixedMode)method).Stages[stagePosition].MethodIsGalvanostatic;

            /// variable to append on validation error messages
            /// should only be relevant to limit values for galvanostatic techniques
            string label = inputTechnique.Parameter == enumInput.LimitMinValue
                ? "Minimum limit " + (methodIsGalvanostatic ? "E" : "I")
                : inputTechnique.Parameter == enumInput.LimitMaxValue
                    ? "Maximum limit " + (methodIsGalvanostatic ? "E" : "I")
                    : inputTechnique.Label;

            // A bound stage row is checked from its view. An unbound stage row is checked from
            // its stored text, without showing an error row.
            if (TextInput != null)
            {
                // Bound rows follow the same integer, decimal and custom rules as Validate, with
                // the message stored in inputItem.ErrorText.
                if (inputTechnique.DataType == InputType.Integer)
                {
                    /// get the value of the EditText that invoked the click listener (current input view)
                    int intInput = 0;
                    if (!int.TryParse(((EditText)TextInput).Text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out intInput))
                    {
                        validationError = true;
                        inputItem.ErrorText = label + " value is not a valid number.";
                    }
                    else
                    {
                        /// if value is greater than max or less than min, display input error
                        if (intInput < int.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                            intInput > int.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            validationError = true;
                            inputItem.ErrorText = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                        }
                    }
                }
                else if (inputTechnique.DataType == InputType.Decimal)
                {
                    /// get the value of the EditText that invoked the click listener (current input view)
                    float floatInput = 0;
                    if (!float.TryParse(((EditText)TextInput).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatInput))
                    {
                        validationError = true;
                        inputItem.ErrorText = label + " value is not a valid number.";
                    }
                    else
                    {
                        /// if value is greater than max or less than min, display input error
                        if (floatInput < float.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                            floatInput > float.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            validationError = true;
                            inputItem.ErrorText = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                        }
                    }
                }
                else if (inputTechnique.DataType == InputType.Custom)
                {
                    if (string.IsNullOrEmpty(((EditText)TextInput).Text))
                    {
                        validationError = true;
                        inputItem.ErrorText = label + "Value cannot be empty.";
                    }
                }
                // Error visibility is toggled only for bound rows, through TextViewError's
                // grandparent LinearLayout.
                if (validationError)
                {
                    ((LinearLayout)((TextView)TextViewError).Parent.Parent).Visibility = ViewStates.Visible;
                }
                else
                {
                    // ErrorText is cleared on success only for bound rows. The unbound paths below
                    // set it on failure but never clear it.
                    inputItem.ErrorText = "";
                    ((LinearLayout)((TextView)TextViewError).Parent.Parent).Visibility = ViewStates.Gone;
                }
            }
            else if (inputTechnique.DataType == InputType.Custom)
            {
                // An unbound custom row fails only when its stored text is null or empty. No view
                // is touched.
                if (string.IsNullOrEmpty(inputItem.EditTextValue))
                {
                    validationError = true;
                    inputItem.ErrorText = label + "Value cannot be empty.";
                }
            }
            else if (inputTechnique.DataType == InputType.Integer || inputTechnique.DataType == InputType.Decimal)
            {
                // Unbound integer and decimal rows are both parsed as float. For example, a stored
                // 2.5 for an integer field with Min 0 and Max 10 passes here, while the bound path
                // would reject it.
                float storedInput = 0;
                if (!float.TryParse(inputItem.EditTextValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out storedInput))
                {
                    validationError = true;
                    inputItem.ErrorText = label + " value is not a valid number.";
                }
                else if (storedInput < float.Parse(inputTechnique.Min, System.Globalization.CultureInfo.InvariantCulture) ||
                    storedInput > float.Parse(inputTechnique.Max, System.Globalization.CultureInfo.InvariantCulture))
                {
                    // Same inclusive bounds as the bound path. With Min 0 and Max 100, a stored
                    // -0.1 fails and 100 passes.
                    validationError = true;
                    inputItem.ErrorText = label + " value must be between " + inputTechnique.Min + " and " + inputTechnique.Max + ".";
                }
            }
            // The result is combined by CopyStageInputsToMethod into the stage's flag, which
            // controls whether the value is written.
            return validationError;
        }



        /// <summary>
        /// Hides the error row at rowIndex. inputTechnique and inputView are not read, and the
        /// row's message text stays as it was.
        /// </summary>
        public static void ClearValidationErrors(InputField inputTechnique, View inputView, int rowIndex)
        {
            ((LinearLayout)ValidationRows[rowIndex].Parent.Parent).Visibility = ViewStates.Gone;
        }
    }
}
