/*
 * Moves the per-level settings of a multistep method between the method's Levels entries and the
 * row items held in MultiStepRowsRecyclerAdapter.MultiStepLevelsList. It also keeps an
 * IPotentiometric method's applied current range in step with a spinner nested in the technique
 * layout. Each row item's InputFieldType decides which level property it maps to: integer for the
 * start trigger value, decimal for level, duration and limits, and bool for the record and trigger
 * checkboxes. Decimal values travel as invariant-culture text, so the screen-to-method direction
 * validates them against a template from InputFieldDic and parses them back the same way. Two
 * private helpers map PulsedAmpDetection modes to list positions and back.
 */
using Android.Views;
using Android.Widget;
using com.calnoren.pstouch.MultiStepLevels;
using CalnoRen;
using CalnoRen.Techniques;
using System;
using System.Globalization;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Fills the row items of one level, MultiStepLevelsList[levelID], from the level with the
        /// same index in the method. levelID indexes both lists, so both must hold that level. The
        /// method must be a Multistep, or the cast throws InvalidCastException. Row items whose
        /// type or parameter match no case are left unchanged.
        /// </summary>
        public static void CopyLevelInputsToScreen(Method method, int levelID)
        {
            foreach (LevelInputItem lii in MultiStepRowsRecyclerAdapter.MultiStepLevelsList[levelID].LevelInputRowItems)
            {
                switch (lii.InputFieldType.DataType)
                {
                    case InputType.Integer:

                        if (lii.InputFieldType.Parameter == enumInput.TriggerValueOnStart)
                        {
                            lii.DigitalOutputValue = ((Multistep)(method)).Levels[levelID].TriggerValueOnStart;
                        }
                        break;

                    case InputType.Decimal:
                        // The E and i parameters both show the same Level property. Which one a
                        // row carries only changes the template used when validating on the way
                        // back.
                        if (lii.InputFieldType.Parameter == enumInput.E_levels || lii.InputFieldType.Parameter == enumInput.i_levels)
                        {
                            lii.EditTextValue = ((Multistep)(method)).Levels[levelID].Level.ToString(CultureInfo.InvariantCulture);
                        }
                        else if (lii.InputFieldType.Parameter == enumInput.t_levels)
                        {
                            lii.EditTextValue = ((Multistep)(method)).Levels[levelID].Duration.ToString(CultureInfo.InvariantCulture);
                        }
                        else if (lii.InputFieldType.Parameter == enumInput.LimitMinValue)
                        {
                            // The limit's checkbox state and its value travel together in the same
                            // row item, and the max-limit branch below mirrors this.
                            lii.IsUseLimitvalue = ((Multistep)(method)).Levels[levelID].UseMinLimit;
                            // Limits are written with invariant culture, like level and
                            // duration; parsing back uses invariant
                            // culture.
                            lii.EditTextValue = ((Multistep)(method)).Levels[levelID].MinLimit.ToString(CultureInfo.InvariantCulture);
                        }
                        else if (lii.InputFieldType.Parameter == enumInput.LimitMaxValue)
                        {
                            lii.IsUseLimitvalue = ((Multistep)(method)).Levels[levelID].UseMaxLimit;
                            lii.EditTextValue = ((Multistep)(method)).Levels[levelID].MaxLimit.ToString(CultureInfo.InvariantCulture);
                        }
                        break;
                    // These are two separate ifs rather than else-if, but a row has one parameter,
                    // so at most one of them applies.
                    case InputType.Bool:
                        if (lii.InputFieldType.Parameter == enumInput.RecordLevel)
                        {
                            lii.IsRecordChecked = ((Multistep)(method)).Levels[levelID].Record;
                        }
                        if (lii.InputFieldType.Parameter == enumInput.UseTTLSignalOnStartLevel)
                        {
                            lii.IsTriggerChecked = ((Multistep)(method)).Levels[levelID].UseTriggerOnStart;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes every level's rows back into the method, pairing the n-th entry of
        /// MultiStepLevelsList with Levels[n]. Integer and bool fields are always copied. Decimal
        /// fields are first passed to ValidateMultiStepLevels, and are parsed only while no
        /// validation call so far has returned true. The return value is true when at least one
        /// call returned true.
        /// </summary>
        public static bool CopyLevelInputsToMethod(Method method, int validationRowIndex)
        {
            // This latch is shared across all levels and is never reset once true. From that point
            // no later level, duration or limit text is parsed into the method, although later
            // fields are still validated.
            bool isValValid = false;
            // Position of the current level. It advances only after all of that level's rows are
            // handled, so it stays aligned with Levels.
            int index = 0;
            foreach (LevelItem li in MultiStepRowsRecyclerAdapter.MultiStepLevelsList)
            {
                foreach (LevelInputItem lii in li.LevelInputRowItems)
                {
                    switch (lii.InputFieldType.DataType)
                    {
                        case InputType.Integer:

                            if (lii.InputFieldType.Parameter == enumInput.TriggerValueOnStart)
                            {
                                ((Multistep)(method)).Levels[index].TriggerValueOnStart = lii.DigitalOutputValue;
                            }
                            break;

                        case InputType.Decimal:
                            if (lii.InputFieldType.Parameter == enumInput.E_levels || lii.InputFieldType.Parameter == enumInput.i_levels)
                            {
                                InputField tempInputField;

                                if (lii.InputFieldType.Parameter == enumInput.E_levels)
                                {
                                    tempInputField = InputFieldDic[enumInput.E_levels];
                                }
                                else
                                {
                                    tempInputField = InputFieldDic[enumInput.i_levels];
                                }

                                // Copies the dictionary template so that replacing the label
                                // placeholder below does not change the shared InputFieldDic entry
                                // used by later levels and later calls.
                                tempInputField = new InputField(tempInputField.Parameter,
                                                         tempInputField.Label, tempInputField.Unit,
                                                         tempInputField.Min, tempInputField.Max,
                                                         tempInputField.DefaultValue, tempInputField.DataType,
                                                         tempInputField.ToolTip);

                                // Puts the 1-based level number into the label. For the third
                                // level, index 2, every "{0}" becomes "3".
                                tempInputField.Label = tempInputField.Label.Replace("{0}", (index + 1).ToString(CultureInfo.InvariantCulture));

                                // The ternary only ever raises the flag, so a false result keeps
                                // any earlier true.
                                isValValid = (ValidateMultiStepLevels(tempInputField, lii, method)) ? true : isValValid;
                                // float.Parse throws a FormatException for text that is not a
                                // number in invariant-culture form, such as one using a comma as
                                // decimal separator.
                                if (!isValValid)
                                {
                                    ((Multistep)(method)).Levels[index].Level = float.Parse(lii.EditTextValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else if (lii.InputFieldType.Parameter == enumInput.t_levels)
                            {
                                InputField tempInputField = InputFieldDic[enumInput.t_levels];

                                tempInputField = new InputField(tempInputField.Parameter,
                                                         tempInputField.Label, tempInputField.Unit,
                                                         tempInputField.Min, tempInputField.Max,
                                                         tempInputField.DefaultValue, tempInputField.DataType,
                                                         tempInputField.ToolTip);
                                tempInputField.Label = tempInputField.Label.Replace("{0}", (index + 1).ToString(CultureInfo.InvariantCulture));

                                isValValid = (ValidateMultiStepLevels(tempInputField, lii, method)) ? true : isValValid;
                                if (!isValValid)
                                {
                                    ((Multistep)(method)).Levels[index].Duration = float.Parse(lii.EditTextValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else if (lii.InputFieldType.Parameter == enumInput.LimitMinValue)
                            {
                                // Limit templates are used as stored, without copying or label
                                // substitution. The use-limit flag is written before validation,
                                // so it reaches the method even when the value is not parsed.
                                InputField tempInputField = InputFieldDic[enumInput.LimitMinValue];

                                ((Multistep)(method)).Levels[index].UseMinLimit = lii.IsUseLimitvalue;
                                isValValid = (ValidateMultiStepLevels(tempInputField, lii, method)) ? true : isValValid;
                                if (!isValValid)
                                {
                                    ((Multistep)(method)).Levels[index].MinLimit = float.Parse(lii.EditTextValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else if (lii.InputFieldType.Parameter == enumInput.LimitMaxValue)
                            {
                                InputField tempInputField = InputFieldDic[enumInput.LimitMaxValue];

                                ((Multistep)(method)).Levels[index].UseMaxLimit = lii.IsUseLimitvalue;
                                isValValid = (ValidateMultiStepLevels(tempInputField, lii, method)) ? true : isValValid;
                                if (!isValValid)
                                {
                                    ((Multistep)(method)).Levels[index].MaxLimit = float.Parse(lii.EditTextValue, CultureInfo.InvariantCulture);
                                }
                            }
                            break;

                        case InputType.Bool:
                            if (lii.InputFieldType.Parameter == enumInput.RecordLevel)
                            {
                                ((Multistep)(method)).Levels[index].Record = lii.IsRecordChecked;
                            }

                            if (lii.InputFieldType.Parameter == enumInput.UseTTLSignalOnStartLevel)
                            {
                                ((Multistep)(method)).Levels[index].UseTriggerOnStart = lii.IsTriggerChecked;
                            }
                            break;
                    }
                }
                // Advances even when a level has no rows, keeping index equal to the level's
                // position in the list.
                index++;
            }
            return isValValid;
        }

        /// <summary>
        /// Syncs the applied current range between the method and the spinner of row rowId.
        /// ToScreen selects the method's range in the spinner and records it in
        /// PreviousSelectedAppliedCR. The other direction writes PreviousSelectedAppliedCR back to
        /// the method, falling back to DefaultSelectedCR when that value is not in
        /// SupportedAppliedRanges. The method must implement IPotentiometric, since the as cast
        /// gives null otherwise.
        /// </summary>
        public static void CopyIAppliedCurrentRange(CalnoRen.Method method, LinearLayout techniqueLayout,
                                                View inputView, InputField input, Direction direction, int rowId)
        {
            // The spinner sits at a fixed path: child rowId of the technique layout, then its
            // fourth child (position 3), then first children down two more layouts. A different
            // row layout changes these positions.
            View applievCR_Linearlayout = (((techniqueLayout.GetChildAt(rowId) as LinearLayout).GetChildAt(3) as LinearLayout).GetChildAt(0));

            if (direction == Direction.ToScreen)
            {
                // Index 4 is kept when the method's range is not among SupportedAppliedRanges.
                int index = 4;
                for (int i = 0; i < SupportedAppliedRanges.Count; i++)
                {
                    CurrentRange item = SupportedAppliedRanges[i];
                    // Comparison uses ==, so whether a match is found depends on how CurrentRange
                    // defines equality.
                    if ((method as IPotentiometric).AppliedCurrentRange == item)
                    {
                        index = i;
                        break;
                    }
                }

                // Guards the list lookup against an empty list; the spinner selection below is set
                // either way.
                if (SupportedAppliedRanges.Count > 0)
                {
                    PreviousSelectedAppliedCR = SupportedAppliedRanges[index];
                }
                ((((applievCR_Linearlayout as LinearLayout).GetChildAt(0) as LinearLayout).GetChildAt(0) as Spinner)).SetSelection(index);

            }
            else
            {
                Spinner currentRange_inputSpinner = (((applievCR_Linearlayout as LinearLayout).GetChildAt(0) as LinearLayout).GetChildAt(0) as Spinner);

                // The value comes from PreviousSelectedAppliedCR, not from the spinner's selected
                // item, so the result reflects whatever was last stored in that field.
                int index = (SupportedAppliedRanges.Contains(PreviousSelectedAppliedCR) == true) ?
                            SupportedAppliedRanges.IndexOf(PreviousSelectedAppliedCR)
                            : SupportedAppliedRanges.IndexOf(DefaultSelectedCR);

                if (SupportedAppliedRanges.Count > 0)
                {
                    CurrentRange tempAppliedCR = SupportedAppliedRanges[index];
                    (method as IPotentiometric).AppliedCurrentRange = tempAppliedCR;
                }
            }
        }

        /// <summary>
        /// Maps DirectCurrent, Pulse and Differential to 0, 1 and 2; any other mode gives 0.
        /// </summary>
        private static int PulsedAmpDetectionModeToIndex(PulsedAmpDetection.enumMode mode)
        {
            int index = 0;
            switch (mode)
            {
                case PulsedAmpDetection.enumMode.DirectCurrent: { index = 0; break; }
                case PulsedAmpDetection.enumMode.Pulse: { index = 1; break; }
                case PulsedAmpDetection.enumMode.Differential: { index = 2; break; }
            }
            return index;
        }

        /// <summary>
        /// Reverses the mapping above for 0 to 2, so a mode mapped to an index and back returns the
        /// same mode for those three. Any other index, such as -1 or 3, gives DirectCurrent.
        /// </summary>
        private static PulsedAmpDetection.enumMode PulsedAmpDetectionModeIndexToMode(int index)
        {
            PulsedAmpDetection.enumMode mode = PulsedAmpDetection.enumMode.DirectCurrent;
            switch (index)
            {
                case 0: { mode = PulsedAmpDetection.enumMode.DirectCurrent; break; }
                case 1: { mode = PulsedAmpDetection.enumMode.Pulse; break; }
                case 2: { mode = PulsedAmpDetection.enumMode.Differential; break; }
            }
            return mode;
        }
    }
}
