/*
 * Copies values between a Method object and the dynamically built Android rows of the method
 * editor, in either direction. CopyMethodData finds the row for an InputField through the shared
 * rowInputs map and detaches the container activity's change handlers from that row's controls. It
 * then copies according to the field's data type and reattaches the handlers in a finally block.
 * Many parameters reach the method through reflection on a property named after the enumInput
 * value. OCP, PGStat mode, channel, trigger outputs, the potential range override and Multistep
 * levels have their own mappings. Toward the method, Validate and the shared ValidationRows report
 * problems, and the bool result tells the caller that the copy failed.
 */
using System;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using Android.App;
using Android.Text;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content.Res;
using Android.Graphics;
using CalnoRen;
using CalnoRen.Data;
using static Android.Views.ViewGroup;
using static Android.Widget.LinearLayout;
using static CalnoRen.Techniques.Potentiometry;
using static CalnoRen.Techniques.PulsedAmpDetection;
using Color = Android.Graphics.Color;
using AndroidX.RecyclerView.Widget;
using Android.Graphics.Drawables;
using System.Linq.Expressions;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Copies one input field between the method and its editor row, in the direction given,
        /// and returns true when validation failed on the way to the method or the copy itself
        /// failed. Going to the screen, only a failed copy sets the result to true.
        /// </summary>
        public static bool CopyMethodData(Method method, LinearLayout techniqueLayout, InputField input, int validationRowIndex, Direction direction)
        {
            // In the ToScreen direction no branch calls Validate, and MultiStepCopyData returns
            // false there. So for ToScreen this flag becomes true only through the catch block.
            bool HasError = false;
            // Holds the InputFieldDic entry that is passed to Validate. The OCP branch also uses
            // its Label to build error messages.
            InputField matchingInput = null;

            // If no row matches, this stays 0, and the first child row of techniqueLayout is used.
            int rowLocation = 0;

            // Takes the first key, in the dictionary's enumeration order, whose field has both the
            // same Parameter and the same Label. Comparing Label as well keeps apart rows that
            // share one Parameter.
            foreach (int rowIndex in rowInputs.Keys)
            {
                if (rowInputs[rowIndex].Parameter == input.Parameter && rowInputs[rowIndex].Label == input.Label)
                {
                    rowLocation = rowIndex;
                    break;
                }
            }

            // Activity must implement IInputContainer. Otherwise inputContainer is null and the
            // handler detachment below throws before the try block is reached.
            IInputContainer inputContainer = Activity as IInputContainer;
            // The rowInputs key is used directly as a child index, so keys must equal row
            // positions in techniqueLayout. Row child 1 is a LinearLayout holding the main control
            // at position 0. Row child 0 is a LinearLayout whose first child is the secondary
            // control. These casts run outside the try block, so a row with a different structure
            // throws to the caller instead of returning true.
            LinearLayout inputRow = (LinearLayout)techniqueLayout.GetChildAt(rowLocation);
            LinearLayout inputLayout = (LinearLayout)inputRow.GetChildAt(1);
            View inputControl = inputLayout.GetChildAt(0);
            View secondInputControl = ((LinearLayout)inputRow.GetChildAt(0)).GetChildAt(0);

            //THis needs to happen to avoid infinite loop
            if (inputControl is EditText)
            {
                ((inputControl as EditText)).TextChanged -= inputContainer.InputFieldOnTextChanged;
            }
            else if (inputControl is CheckBox)
            {
                ((inputControl as CheckBox)).CheckedChange -= inputContainer.InputFieldOnCheckedChanged;
            }
            else if (inputControl is Spinner)
            {
                ((inputControl as Spinner)).ItemSelected -= inputContainer.InputFieldOnItemSelected;
            }

            // The secondary control is the checkbox used by the limit values, the PGStat override
            // and the potential range override. It is also set programmatically below, so its
            // handler is detached as well.
            if (secondInputControl is CheckBox)
            {
                ((secondInputControl as CheckBox)).CheckedChange -= inputContainer.InputFieldOnCheckedChanged;
            }

            // Any exception while copying, such as a failed cast, a missing property or a parse
            // failure, is caught and sets HasError, so the caller sees the failed copy.
            try
            {
                // Each case reads from the method into the control for ToScreen, and otherwise
                // reads from the control into the method.
                switch (input.DataType)
                {
                    case InputType.Decimal:
                        // IStripAnalysis may need to be a special case.
                        if (method is CalnoRen.Techniques.ChronoPotStripping && input.Parameter == enumInput.Current)
                        {
                            // ChronoPotStripping keeps this current in its Istrip property, so
                            // reflection on a property named after the parameter is not used here.
                            if (direction == Direction.ToScreen)
                            {
                                ((EditText)inputControl).Text = ((CalnoRen.Techniques.ChronoPotStripping)method).Istrip.ToString(CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // Istrip is parsed only after Validate passes, so text that fails
                                // validation leaves the method's value unchanged.
                                matchingInput = InputFieldDic[enumInput.Current];
                                HasError = Validate(matchingInput, inputControl, validationRowIndex);

                                if (!HasError)
                                {
                                    ((CalnoRen.Techniques.ChronoPotStripping)method).Istrip = float.Parse(((EditText)inputControl).Text, CultureInfo.InvariantCulture);
                                }
                            }

                            // Runs in both directions, after Istrip has been copied, and receives
                            // the row location found above.
                            CopyIAppliedCurrentRange(method, techniqueLayout, inputControl, input, direction, rowLocation);
                        }
                        else
                        {
                            // The property is found by the enum name; for example, LimitMinValue
                            // reads the property "LimitMinValue". The boxed value is unboxed to
                            // float, so a property of another type throws InvalidCastException,
                            // which the catch turns into an error. Invariant formatting writes 0.5
                            // as "0.5" on any device locale, so the text parses back with the same
                            // culture.
                            if (direction == Direction.ToScreen)
                            {
                                ((EditText)inputControl).Text = ((float)(method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method))).ToString(CultureInfo.InvariantCulture);

                                // The limit values pair with a UseLimitMinValue or
                                // UseLimitMaxValue flag, which is shown in the secondary checkbox.
                                if (input.Parameter == enumInput.LimitMinValue)
                                {
                                    ((CheckBox)secondInputControl).Checked = (bool)(method.GetType().GetProperty("UseLimitMinValue").GetValue(method));
                                }
                                else if (input.Parameter == enumInput.LimitMaxValue)
                                {
                                    ((CheckBox)secondInputControl).Checked = (bool)(method.GetType().GetProperty("UseLimitMaxValue").GetValue(method));
                                }
                                else if (input.Parameter == enumInput.TriggerDelayPeriod)
                                {
                                    // The trigger delay period row is shown only while
                                    // UseTriggerOnDelay is set on the method.
                                    inputRow.Visibility = method.UseTriggerOnDelay ? ViewStates.Visible : ViewStates.Gone;
                                }
                            }
                            else
                            {
                                // Validate runs first. The reflected write happens only when
                                // Validate passes, so an invalid entry leaves both the value and
                                // its Use flag unchanged.
                                matchingInput = InputFieldDic[input.Parameter];
                                HasError = Validate(matchingInput, inputControl, validationRowIndex);

                                if (!HasError)
                                {
                                    method.GetType().GetProperty(input.Parameter.ToString()).SetValue(method, float.Parse(((EditText)inputControl).Text, CultureInfo.InvariantCulture));

                                    // The enable checkbox is copied only together with a valid
                                    // limit value.
                                    if (input.Parameter == enumInput.LimitMinValue)
                                    {
                                        method.GetType().GetProperty("UseLimitMinValue").SetValue(method, ((CheckBox)secondInputControl).Checked);
                                    }
                                    else if (input.Parameter == enumInput.LimitMaxValue)
                                    {
                                        method.GetType().GetProperty("UseLimitMaxValue").SetValue(method, ((CheckBox)secondInputControl).Checked);
                                    }
                                }

                                // Visibility is refreshed whether or not validation passed.
                                if (input.Parameter == enumInput.TriggerDelayPeriod)
                                {
                                    inputRow.Visibility = method.UseTriggerOnDelay ? ViewStates.Visible : ViewStates.Gone;
                                }
                            }
                        }

                        // This is a separate check from the ChronoPotStripping branch above. Any
                        // Potentiometry method editing Current also copies its applied current
                        // range.
                        if (method is CalnoRen.Techniques.Potentiometry && input.Parameter == enumInput.Current)
                        {
                            CopyIAppliedCurrentRange(method, techniqueLayout, inputControl, input, direction, rowLocation);
                        }
                        break;
                    case InputType.Bool:
                        if (direction == Direction.ToScreen)
                        {
                            // The OCP checkbox is backed by the IsVersusOCP property rather than a
                            // property named after the parameter.
                            if (input.Parameter == enumInput.OCP)
                            {
                                ((CheckBox)inputControl).Checked = (bool)(method.GetType().GetProperty("IsVersusOCP").GetValue(method));
                            }
                            else
                            {
                                ((CheckBox)inputControl).Checked = (bool)(method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method));
                            }
                        }
                        else
                        {
                            // When the OCP box is unchecked, or when no VersusOCP box is checked,
                            // this branch writes nothing to the method.
                            if (input.Parameter == enumInput.OCP)
                            {
                                if (((CheckBox)inputControl).Checked == true)
                                {
                                    // OCPInputs entries pair the InputField (Item1) with its
                                    // control (Item3). If any VersusOCP checkbox is checked, the
                                    // stability criterion, the maximum OCP time and the OCP mode
                                    // are copied.
                                    if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && ((CheckBox)a.Item3).Checked))
                                    {
                                        matchingInput = InputFieldDic[enumInput.OCPStabilityCriterion];
                                        // The second Validate call below keeps any error found
                                        // for the stability criterion.
                                        HasError = Validate(matchingInput, OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPStabilityCriterion).Item3, validationRowIndex);

                                        // SingleOrDefault throws if two entries share this
                                        // parameter, and the catch then reports the copy as
                                        // failed. Empty text only writes a message here; HasError
                                        // keeps whatever Validate returned.
                                        if (!string.IsNullOrWhiteSpace(((EditText)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPStabilityCriterion).Item3).Text))
                                        {
                                            float res = 0;
                                            // NumberStyles.Float does not allow thousands
                                            // separators, so "1,000" fails to parse. It then sets
                                            // HasError and the "not a valid number" message, and
                                            // the property keeps its old value.
                                            if (float.TryParse(((EditText)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPStabilityCriterion).Item3).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                                            {
                                                method.GetType().GetProperty("OCPStabilityCriterion").SetValue(method, res);
                                            }
                                            else
                                            {
                                                HasError = true;
                                                ValidationRows[validationRowIndex].Text = matchingInput.Label + " value is not a valid number.";
                                            }
                                        }
                                        else
                                        {
                                            ValidationRows[validationRowIndex].Text = matchingInput.Label + " value cannot be empty.";
                                        }

                                        matchingInput = InputFieldDic[enumInput.OCPMaxOCPTime];
                                        // Combined with |= so that an error found for the
                                        // stability criterion survives this second check.
                                        HasError |= Validate(matchingInput, OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPMaxOCPTime).Item3, validationRowIndex);

                                        if (!string.IsNullOrWhiteSpace(((EditText)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPMaxOCPTime).Item3).Text))
                                        {
                                            float res = 0;
                                            // This uses the same parsing rules as the stability
                                            // criterion above: a failed parse sets HasError and
                                            // leaves OCPMaxOCPTime unchanged.
                                            if (float.TryParse(((EditText)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPMaxOCPTime).Item3).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                                            {
                                                method.GetType().GetProperty("OCPMaxOCPTime").SetValue(method, res);
                                            }
                                            else
                                            {
                                                HasError = true;
                                                ValidationRows[validationRowIndex].Text = matchingInput.Label + " value is not a valid number.";
                                            }
                                        }
                                        else
                                        {
                                            ValidationRows[validationRowIndex].Text = matchingInput.Label + " value cannot be empty.";
                                        }

                                        // OCPMode is set to 1 when the "E begin versus OCP" box is
                                        // checked and to 2 for "E end versus OCP". If both are
                                        // checked, the later write leaves 2. If neither is,
                                        // OCPMode is not written.
                                        if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && a.Item1.Label == "E begin versus OCP" && ((CheckBox)a.Item3).Checked))
                                        {
                                            method.GetType().GetProperty("OCPMode").SetValue(method, 1);
                                        }

                                        if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && a.Item1.Label == "E end versus OCP" && ((CheckBox)a.Item3).Checked))
                                        {
                                            method.GetType().GetProperty("OCPMode").SetValue(method, 2);
                                        }

                                        matchingInput = null;
                                    }
                                }
                            }
                            else
                            {
                                // Any other bool parameter is stored in a property with the same
                                // name as the enum value.
                                method.GetType().GetProperty(input.Parameter.ToString()).SetValue(method, ((CheckBox)inputControl).Checked);
                            }
                        }
                        break;
                    case InputType.Integer:
                        if (direction == Direction.ToScreen)
                        {
                            // The three trigger outputs use a SelectDigitalOutputUIView, whose int
                            // Value is copied in place of text. The row's visibility follows the
                            // method's matching UseTriggerOn flag.
                            if (input.Parameter == enumInput.TriggerValueOnEquil || input.Parameter == enumInput.TriggerValueOnStart || input.Parameter == enumInput.TriggerValueOnDelay)
                            {
                                SetTriggerVisibility(input.Parameter, inputRow, method);
                                ((SelectDigitalOutputUIView)inputControl).Value = (int)(method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method));
                            }
                            else
                            {
                                ((EditText)inputControl).Text = ((int)(method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method))).ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            if (input.Parameter == enumInput.TriggerValueOnEquil || input.Parameter == enumInput.TriggerValueOnStart || input.Parameter == enumInput.TriggerValueOnDelay)
                            {
                                method.GetType().GetProperty(input.Parameter.ToString()).SetValue(method, ((SelectDigitalOutputUIView)inputControl).Value);
                                SetTriggerVisibility(input.Parameter, inputRow, method);
                            }
                            else
                            {
                                // Other integers are validated first and then parsed with
                                // invariant culture. A failed Validate leaves the property
                                // unchanged.
                                matchingInput = InputFieldDic[input.Parameter];
                                HasError = Validate(matchingInput, inputControl, validationRowIndex);

                                if (!HasError)
                                {
                                    method.GetType().GetProperty(input.Parameter.ToString()).SetValue(method, int.Parse(((EditText)inputControl).Text, CultureInfo.InvariantCulture));
                                }
                            }
                        }
                        break;
                    case InputType.Enum:
                        if (direction == Direction.ToScreen)
                        {
                            // The mode enum and the spinner position are converted by
                            // PulsedAmpDetectionModeToIndex, and by
                            // PulsedAmpDetectionModeIndexToMode in the other direction.
                            if (input.Parameter == enumInput.tMode)
                            {
                                ((Spinner)inputControl).SetSelection(PulsedAmpDetectionModeToIndex((CalnoRen.Techniques.PulsedAmpDetection.enumMode)(method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method))));
                            }
                            else if (input.Parameter == enumInput.SelectedPotentiostatChannel)
                            {
                                // Ch0 is tested first, so a value with both flags selects position
                                // 0. A value with neither flag also stays at 0.
                                int spinnerItemPosition = 0;

                                if (((PotentionstatChannels)method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method)).HasFlag(PotentionstatChannels.Ch0))
                                {
                                    spinnerItemPosition = 0;
                                }
                                else if (((PotentionstatChannels)method.GetType().GetProperty(input.Parameter.ToString()).GetValue(method)).HasFlag(PotentionstatChannels.Ch1))
                                {
                                    spinnerItemPosition = 1;
                                }

                                ((Spinner)inputControl).SetSelection(spinnerItemPosition);
                            }
                            else if (input.Parameter == enumInput.PGStatMode)
                            {
                                ((CheckBox)secondInputControl).Checked = method.OverridePGStatMode;

                                // When the override is off, PGStatMode is recomputed before the
                                // spinner position is read from it.
                                if (!method.OverridePGStatMode)
                                {
                                    //Forces Auto! must be triggered after OverridePGStatMode =false
                                    method.DeterminePGStatMode(AppSession.Capabilities, false);
                                }
                                Spinner spinner = (Spinner)inputControl;
                                // The spinner position is found by matching the enum field's
                                // DescriptionAttribute text against AppSession.PGStatModes. The
                                // field must carry that attribute, because element [0] is read
                                // directly.
                                spinner.SetSelection(AppSession.PGStatModes.IndexOf(((DescriptionAttribute)typeof(CalnoRen.MethodScript.PGStatModes).GetField(method.PGStatMode.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description));
                                // The mode spinner is shown only while the override checkbox is
                                // on.
                                spinner.Visibility = method.OverridePGStatMode ? ViewStates.Visible : ViewStates.Gone;
                            }
                            else if (input.Parameter == enumInput.AppliedCurrentRange)
                            {
                                ((Spinner)inputControl).SetSelection(AppSession.Capabilities.SupportedAppliedRanges.IndexOf((method as CalnoRen.Techniques.IPotentiometric).AppliedCurrentRange));
                            }
                        }
                        else
                        {
                            if (input.Parameter == enumInput.tMode)
                            {
                                method.GetType().GetProperty(input.Parameter.ToString()).SetValue(method, PulsedAmpDetectionModeIndexToMode(((Spinner)inputControl).SelectedItemPosition));
                            }
                            else if (input.Parameter == enumInput.PGStatMode)
                            {
                                Spinner spinner = (Spinner)inputControl;

                                int idx = spinner.SelectedItemPosition;
                                // The spinner position selects the key at the same position in
                                // PGStatModesDic, so the dictionary's enumeration order must match
                                // the spinner's items. This lookup runs before the override check,
                                // so a position outside the dictionary throws even when the
                                // override is off. The catch turns that into an error.
                                CalnoRen.MethodScript.PGStatModes item = (CalnoRen.MethodScript.PGStatModes)(AppSession.PGStatModesDic.ElementAt(idx)).Key;

                                CheckBox overridePGStatModeCheckbox = (CheckBox)secondInputControl;
                                method.OverridePGStatMode = overridePGStatModeCheckbox.Checked;
                                if (!method.OverridePGStatMode)
                                {//Forces Auto! must be triggered after OverridePGStatMode =false
                                    method.DeterminePGStatMode(AppSession.Capabilities, false);
                                }
                                else
                                {
                                    method.PGStatMode = item;
                                }

                                // The two differ when automatic selection picks another mode. For
                                // example, the spinner shows position 2, but DeterminePGStatMode
                                // picks the mode whose description is at position 0.
                                // SetPGStatMode(0, false) runs and the spinner moves to 0 while
                                // its ItemSelected handler is detached.
                                if (item != method.PGStatMode)
                                {//Use to override the spinner if the method was set to not use AUTO, but rather an actual PGStatMode.
                                    SetPGStatMode(AppSession.PGStatModes.IndexOf(((DescriptionAttribute)typeof(CalnoRen.MethodScript.PGStatModes).GetField(method.PGStatMode.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description), false);
                                    spinner.SetSelection(AppSession.PGStatModes.IndexOf(((DescriptionAttribute)typeof(CalnoRen.MethodScript.PGStatModes).GetField(method.PGStatMode.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description));
                                }

                                spinner.Visibility = method.OverridePGStatMode ? ViewStates.Visible : ViewStates.Gone;
                            }
                            else if (input.Parameter == enumInput.SelectedPotentiostatChannel)
                            {
                                int idx = ((Spinner)inputControl).SelectedItemPosition;

                                // The spinner position is converted to a channel value by
                                // PotentiostatChannelEnumFromIndex.
                                method.GetType().GetProperty(input.Parameter.ToString()).SetValue(method, PotentiostatChannelEnumFromIndex(((Spinner)inputControl).SelectedItemPosition));
                            }
                            else if (input.Parameter == enumInput.AppliedCurrentRange)
                            {
                                (method as CalnoRen.Techniques.IPotentiometric).AppliedCurrentRange = AppSession.Capabilities.SupportedAppliedRanges[(inputControl as Spinner).SelectedItemPosition];
                            }
                        }

                        break;

                    case InputType.Custom:
                        // The cast throws for a method that is not Multistep, and the catch
                        // reports it. With nSteps at 0 nothing is copied, because Level does not
                        // match the next test either.
                        if (input.Parameter == enumInput.Level && ((CalnoRen.Techniques.Multistep)method).nSteps > 0)
                        {
                            HasError = MultiStepCopyData(method, techniqueLayout, input, validationRowIndex, direction);
                        }
                        else if (input.Parameter == enumInput.OverrideSetERange)
                        {
                            // Children 1 and 4 of inputLayout are the min and max text fields. The
                            // outer detachment covers only child 0, so each field's TextChanged
                            // handler is removed around its own write. Both fields are filled from
                            // GetExpectedPotentialRange, and the layout is shown only while the
                            // override is on.
                            if (direction == Direction.ToScreen)
                            {
                                ((CheckBox)secondInputControl).Checked = method.OverridePotentialRange;
                                method.GetExpectedPotentialRange(AppSession.Capabilities, out var min, out var max, false);

                                EditText overrideRangeMin = (EditText)inputLayout.GetChildAt(1);
                                overrideRangeMin.TextChanged -= inputContainer.InputFieldOnTextChanged;
                                overrideRangeMin.Text = min.ToString(CultureInfo.InvariantCulture);
                                overrideRangeMin.TextChanged += inputContainer.InputFieldOnTextChanged;

                                EditText overrideRangeMax = (EditText)inputLayout.GetChildAt(4);
                                overrideRangeMax.TextChanged -= inputContainer.InputFieldOnTextChanged;
                                overrideRangeMax.Text = max.ToString(CultureInfo.InvariantCulture);
                                overrideRangeMax.TextChanged += inputContainer.InputFieldOnTextChanged;
                                inputLayout.Visibility = method.OverridePotentialRange ? ViewStates.Visible : ViewStates.Gone;
                            }
                            else
                            {
                                // The flag is stored before the fields are touched, so
                                // GetExpectedPotentialRange below is called with the new override
                                // state.
                                method.OverridePotentialRange = ((CheckBox)secondInputControl).Checked;

                                if (!method.OverridePotentialRange)
                                {
                                    // With the override off, both fields are refreshed to the
                                    // expected range, so the hidden fields hold current values.
                                    method.GetExpectedPotentialRange(AppSession.Capabilities, out var min, out var max, false);

                                    EditText overrideRangeMin = (EditText)inputLayout.GetChildAt(1);
                                    overrideRangeMin.TextChanged -= inputContainer.InputFieldOnTextChanged;
                                    overrideRangeMin.Text = min.ToString(CultureInfo.InvariantCulture);
                                    overrideRangeMin.TextChanged += inputContainer.InputFieldOnTextChanged;

                                    EditText overrideRangeMax = (EditText)inputLayout.GetChildAt(4);
                                    overrideRangeMax.TextChanged -= inputContainer.InputFieldOnTextChanged;
                                    overrideRangeMax.Text = max.ToString(CultureInfo.InvariantCulture);
                                    overrideRangeMax.TextChanged += inputContainer.InputFieldOnTextChanged;
                                }
                                else
                                {
                                    // These values are parsed without Validate. Text that is empty
                                    // or not a number throws, and the catch reports the error,
                                    // leaving the min or max unchanged.
                                    method.OverridePotentialRangeMin = float.Parse(((EditText)inputLayout.GetChildAt(1)).Text, CultureInfo.InvariantCulture);
                                    method.OverridePotentialRangeMax = float.Parse(((EditText)inputLayout.GetChildAt(4)).Text, CultureInfo.InvariantCulture);
                                }

                                // The range fields are shown or hidden from the flag just stored,
                                // in either branch.
                                inputLayout.Visibility = method.OverridePotentialRange ? ViewStates.Visible : ViewStates.Gone;
                            }
                        }

                        break;
                    // Other data types copy nothing, and false is returned unless an exception
                    // occurred.
                    default:
                        break;
                }
            }
            catch (Exception) { HasError = true; }
            finally
            {
                // Runs after the copy and after any exception. It pairs each handler removed at
                // the start with one reattachment, so the row reacts to user edits again.
                if (inputControl is EditText)
                {
                    ((inputControl as EditText)).TextChanged += inputContainer.InputFieldOnTextChanged;
                }
                else if (inputControl is CheckBox)
                {
                    ((inputControl as CheckBox)).CheckedChange += inputContainer.InputFieldOnCheckedChanged;
                }
                else if (inputControl is Spinner)
                {
                    ((inputControl as Spinner)).ItemSelected += inputContainer.InputFieldOnItemSelected;
                }

                if (secondInputControl is CheckBox)
                {
                    ((secondInputControl as CheckBox)).CheckedChange += inputContainer.InputFieldOnCheckedChanged;
                }
            }

            // Only the last Validate result is returned, plus the explicit parse failures in the
            // OCP branch and a failed copy.
            return HasError;
        }

        /// <summary>
        /// Shows the row only while the method's UseTriggerOn flag that matches the parameter is
        /// set. It does nothing when AppSession.MethodForEditor is null. Any other parameter throws
        /// ArgumentOutOfRangeException; CopyMethodData passes only the three trigger parameters,
        /// and its catch would absorb the exception.
        /// </summary>
        public static void SetTriggerVisibility(enumInput inputParameter, LinearLayout inputRow, Method method)
        {
            if (AppSession.MethodForEditor != null)
            {
                switch (inputParameter)
                {
                    case enumInput.TriggerValueOnEquil:
                        inputRow.Visibility = method.UseTriggerOnEquil ? ViewStates.Visible : ViewStates.Gone;
                        break;
                    case enumInput.TriggerValueOnStart:
                        inputRow.Visibility = method.UseTriggerOnStart ? ViewStates.Visible : ViewStates.Gone;
                        break;
                    case enumInput.TriggerValueOnDelay:
                        inputRow.Visibility = method.UseTriggerOnDelay ? ViewStates.Visible : ViewStates.Gone;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Toward the screen, builds one editor level per step, from 0 to nSteps − 1, and returns
        /// false. Toward the method, returns the result of CopyLevelInputsToMethod, which handles
        /// validation and the error flag.
        /// </summary>
        public static bool MultiStepCopyData(Method method, LinearLayout techniqueLayout, InputField input, int validationRowIndex, Direction direction)
        {
            bool HasError = false;

            if (direction == Direction.ToScreen)
            {
                //Multistep.nSteps is the total number of levels that the method has, that need to be copied

                LevelItem levelToAdd = new LevelItem();

                for (int i = 0; i < ((CalnoRen.Techniques.Multistep)method).nSteps; i++)
                {
                    // AddMultiStepLevel(i) replaces the initial LevelItem on each pass. Step i's
                    // values are copied only when a level came back and it has settings inputs to
                    // fill.
                    levelToAdd = AddMultiStepLevel(i);

                    if (levelToAdd != null && levelToAdd.SettingsInputList.Count > 0)
                    {
                        CopyLevelInputsToScreen(method, i);
                    }
                }
            }
            else
            {
                HasError = CopyLevelInputsToMethod(method, validationRowIndex);
            }

            return HasError;
        }
    }
}
