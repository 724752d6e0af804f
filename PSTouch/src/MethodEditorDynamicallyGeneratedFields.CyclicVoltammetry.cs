/*
 * Copies the settings of a cyclic voltammetry method between the model object and the editor's
 * generated input views, one row per call, in either direction. CyclicVoltammetryCopyData picks a
 * field by row position. It either writes the model value into the view, or validates the view and
 * stores the value back, and it reports whether validation failed. It shares the partial class's
 * InputFieldDic, OCPInputs, ValidationRows and Activity, and it also shows or hides the fast-scan
 * rows depending on the scan rate to step ratio. Two helpers convert between a current range in
 * amperes and a decade index from -1 to 8.
 */
using Android.Widget;
using System.Linq;
using Android.Views;
using CalnoRen;
using CalnoRen.Techniques;
using System.Globalization;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Returns true only when a screen-to-model copy found invalid input; every ToScreen path
        /// leaves isInvalid false. The method argument is cast to CyclicVoltammetry in each case,
        /// so it must be that type. When validation fails the model field keeps its previous value,
        /// because each Parse runs only after a passing Validate.
        /// </summary>
        public static bool CyclicVoltammetryCopyData(Method method, int rowIndex, View input, Direction direction)
        {
            var isInvalid = false;
            InputField inputField;
            // Walks two parents up from the input, then takes the first child of that layout's
            // first child, which cases 9 and 10 use as the limit's enable checkbox. It is computed
            // on every call but read only in those two cases.
            var checkbox = ((LinearLayout)((LinearLayout)((LinearLayout)input.Parent).Parent).GetChildAt(0)).GetChildAt(0);

            // Rows are offset by four, so rowIndex 4 maps to case 0 (EquilibrationTime) and
            // rowIndex 9 maps to case 5 (Scanrate). A rowIndex below 4 or above 20 falls to
            // default and returns false.
            switch (rowIndex - 4)
            {
                case 0:
                    // ToScreen formats with the invariant culture and the reverse path parses with
                    // it, so a value such as 0.5 is always written with a dot and round-trips on
                    // devices whose locale uses a comma.
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).EquilibrationTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Each reverse path fetches the field's InputFieldDic entry first; the
                        // same dictionary also supplies the Label used in messages and the
                        // DefaultValue used to reset hidden rows.
                        inputField = InputFieldDic[enumInput.EquilibrationTime];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).EquilibrationTime = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 1:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).BeginPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.BeginPotential];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).BeginPotential = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 2:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).Vtx1Potential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.Vtx1Potential];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).Vtx1Potential = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 3:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).Vtx2Potential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.Vtx2Potential];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).Vtx2Potential = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 4:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).StepPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.StepPotential];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).StepPotential = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 5:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).Scanrate.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.Scanrate];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).Scanrate = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 6:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).nScans.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.nScans];
                        isInvalid = Validate(inputField, input, rowIndex);
                        // nScans is parsed as an int, unlike the float fields above, so text such
                        // as 2.5 cannot be stored here.
                        if (!isInvalid) ((CyclicVoltammetry)method).nScans = int.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);

                    }

                    // Decides whether the fast-scan rows apply, using the scan rate and step
                    // potential already held in the model, and runs in both directions. For
                    // example 1 / 0.0001 = 10000 shows them, while 0.1 / 0.01 = 10 hides them. A
                    // zero step with a positive scan rate divides to positive infinity and counts
                    // as fast, while 0 / 0 gives NaN and counts as slow.
                    bool fastScanCVEnabled = (((CyclicVoltammetry)method).Scanrate / ((CyclicVoltammetry)method).StepPotential >= 5000);
                    // Looks up the container whose children 14 and 16 are the average-scan and
                    // equilibration-scan rows; the child positions must match that layout's row
                    // order.
                    var scanLayout = (LinearLayout)Activity.FindViewById(2131296641);
                    if (fastScanCVEnabled)
                    {
                        ((LinearLayout)scanLayout.GetChildAt(14)).Visibility = ViewStates.Visible; //AVG scan;
                        ((LinearLayout)scanLayout.GetChildAt(16)).Visibility = ViewStates.Visible; //Eq scan;
                    }
                    else
                    {
                        // When the rows are hidden, each one's edit box (the first child of the
                        // row's second child) is put back to the nAvgScans or nEqScans default, so
                        // a hidden row does not keep a value typed while it was visible. The text
                        // is written only when it differs from the default.
                        var avgScanLayout = (LinearLayout)scanLayout.GetChildAt(14);
                        var avgScanInputView = ((LinearLayout)avgScanLayout.GetChildAt(1)).GetChildAt(0);
                        avgScanLayout.Visibility = ViewStates.Gone;
                        if (((TextView)avgScanInputView).Text != InputFieldDic[enumInput.nAvgScans].DefaultValue)
                        {
                            ((TextView)avgScanInputView).Text = InputFieldDic[enumInput.nAvgScans].DefaultValue;
                        }
                        var eqScanLayout = (LinearLayout)scanLayout.GetChildAt(16);
                        var eqScanInputView = ((LinearLayout)eqScanLayout.GetChildAt(1)).GetChildAt(0);
                        eqScanLayout.Visibility = ViewStates.Gone;
                        if (((TextView)eqScanInputView).Text != InputFieldDic[enumInput.nEqScans].DefaultValue)
                        {
                            ((TextView)eqScanInputView).Text = InputFieldDic[enumInput.nEqScans].DefaultValue;
                        }
                    }
                    break;
                case 7:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).nScans.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // On the way back the row is read only in fast-scan mode, using the same
                        // ratio test as case 6. It is validated against the nAvgScans entry, but
                        // the parsed value is stored in nScans, which is also the value ToScreen
                        // shows. In slow mode nothing is read and the case returns false.
                        if (((CyclicVoltammetry)method).Scanrate / ((CyclicVoltammetry)method).StepPotential >= 5000)
                        {
                            inputField = InputFieldDic[enumInput.nAvgScans];
                            isInvalid = Validate(inputField, input, rowIndex);
                            if (!isInvalid) ((CyclicVoltammetry)method).nScans = int.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                        }
                    }
                    break;
                case 8:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).nEqScans.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        inputField = InputFieldDic[enumInput.nEqScans];
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).nEqScans = int.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 9:
                    if (direction == Direction.ToScreen)
                    {
                        ((TextView)input).Text = ((CyclicVoltammetry)method).LimitMinValue.ToString(CultureInfo.InvariantCulture);
                        ((CheckBox)checkbox).Checked = ((CyclicVoltammetry)method).UseLimitMinValue;
                    }
                    else
                    {
                        // The enable flag is taken from the checkbox before validation, so it is
                        // saved even when the number beside it is rejected.
                        inputField = InputFieldDic[enumInput.LimitMinValue];
                        ((CyclicVoltammetry)method).UseLimitMinValue = ((CheckBox)checkbox).Checked;
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).LimitMinValue = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 10:
                    if (direction == Direction.ToScreen)
                    {
                        ((CheckBox)checkbox).Checked = ((CyclicVoltammetry)method).UseLimitMaxValue;
                        ((TextView)input).Text = ((CyclicVoltammetry)method).LimitMaxValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same order as the minimum limit: the checkbox state reaches
                        // UseLimitMaxValue whatever Validate returns.
                        inputField = InputFieldDic[enumInput.LimitMaxValue];
                        ((CyclicVoltammetry)method).UseLimitMaxValue = ((CheckBox)checkbox).Checked;
                        isInvalid = Validate(inputField, input, rowIndex);
                        if (!isInvalid) ((CyclicVoltammetry)method).LimitMaxValue = float.Parse(((TextView)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 11:
                    if (direction == Direction.ToScreen)
                    {
                        ((CheckBox)input).Checked = ((CyclicVoltammetry)method).IsVersusOCP;
                    }
                    else
                    {
                        // The OCP settings are read only when this row's checkbox is ticked; when
                        // it is unticked the model is left as it is and false is returned. Each
                        // OCPInputs entry pairs an input definition (Item1) with its view (Item3),
                        // and the criterion and time are looked up there by parameter rather than
                        // taken from input.
                        if (((CheckBox)input).Checked)
                        {
                            // Requires at least one checked VersusOCP entry. The three label
                            // checks at the end of this block run in order, so if more than one is
                            // checked the last one wins: start sets OCPmode 3, vertex 1 sets 1 and
                            // vertex 2 sets 2.
                            if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && ((CheckBox)a.Item3).Checked))
                            {
                                inputField = InputFieldDic[enumInput.OCPStabilityCriterion];
                                // Validate runs against the OCP inputs' edit boxes. Its result is
                                // combined with the next Validate call, so any failed check or parse
                                // failure decides the return value.
                                isInvalid = Validate(inputField, OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPStabilityCriterion).Item3, rowIndex);
                                // Parses the edit box again with TryParse, so unparseable text
                                // sets isInvalid and writes a message instead of throwing. Empty
                                // or whitespace text only writes a message, and isInvalid then
                                // keeps whatever Validate returned.
                                if (!string.IsNullOrWhiteSpace(((TextView)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPStabilityCriterion).Item3).Text))
                                {
                                    if (float.TryParse(((TextView)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPStabilityCriterion).Item3).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var OCPStabilityCriterion))
                                    {
                                        ((CyclicVoltammetry)method).OCPStabilityCriterion = OCPStabilityCriterion;
                                    }
                                    else
                                    {
                                        isInvalid = true;
                                        // Messages go to this row's ValidationRows entry, so a
                                        // later message in this case replaces an earlier one, and
                                        // only the last one stays visible.
                                        ValidationRows[rowIndex].Text = inputField.Label + " value is not a valid number.";
                                    }
                                }
                                else
                                {
                                    ValidationRows[rowIndex].Text = inputField.Label + " value cannot be empty.";
                                }
                                // inputField is reassigned here so that the labels in the messages
                                // below name the maximum OCP time.
                                inputField = InputFieldDic[enumInput.OCPMaxOCPTime];

                                // The new Validate call sits on the left of the OR, so it still
                                // runs when the stability criterion has already failed.
                                isInvalid = Validate(inputField, OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPMaxOCPTime).Item3, rowIndex) || isInvalid;
                                if (!string.IsNullOrWhiteSpace(((TextView)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPMaxOCPTime).Item3).Text))
                                {
                                    if (float.TryParse(((TextView)OCPInputs.SingleOrDefault(a => a.Item1.Parameter == enumInput.OCPMaxOCPTime).Item3).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var OCPMaxOCPTime))
                                    {
                                        ((CyclicVoltammetry)method).OCPMaxOCPTime = OCPMaxOCPTime;
                                    }
                                    else
                                    {
                                        isInvalid = true;
                                        ValidationRows[rowIndex].Text = inputField.Label + " value is not a valid number.";
                                    }
                                }
                                else
                                {
                                    ValidationRows[rowIndex].Text = inputField.Label + " value cannot be empty.";
                                }
                                //If mode is vertex 1/vertex 2 but needs to be start since it was changed in the wizard
                                if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && a.Item1.Label == "E start versus OCP" && ((CheckBox)a.Item3).Checked))
                                {
                                    ((CyclicVoltammetry)method).OCPmode = 3;
                                }
                                //If mode is start/vertex 2 but needs to be vertex 1 since it was changed in the wizard
                                if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && a.Item1.Label == "E vertex 1 versus OCP" && ((CheckBox)a.Item3).Checked))
                                {
                                    ((CyclicVoltammetry)method).OCPmode = 1;
                                }
                                //If mode is start/vertex 1 but needs to be vertex 2 since it was changed in the wizard
                                if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && a.Item1.Label == "E vertex 2 versus OCP" && ((CheckBox)a.Item3).Checked))
                                {
                                    ((CyclicVoltammetry)method).OCPmode = 2;
                                }
                            }
                        }
                    }
                    break;
                // The rows for cases 12 to 16 are copied from OCPInputs inside case 11, so a call
                // for any of them does nothing and returns false.
                case 12:
                    //see case for VersusOCP
                    break;
                case 13:
                    //see case for VersusOCP
                    break;
                case 14:
                    //see case for VersusOCP
                    break;
                case 15:
                    //see case for VersusOCP
                    break;
                case 16:
                    //see case for VersusOCP
                    break;
                default:
                    break;
            }
            return isInvalid;
        }

        /// <summary>
        /// Maps a current in amperes to a decade index, from -1 (100 pA) to 8 (100 mA), by taking
        /// the first bound the value does not exceed. For example, 5e-7 is above 1e-7 but not above
        /// 1e-6, so it gives 3. Zero and negative values give -1. Values above 1e-1, and NaN, match
        /// no branch and return the initial 0.
        /// </summary>
        private static int CurrentRangeToIndex(float currentrange)
        {
            int cr = 0;
            // The second and third bounds are double literals, so the float argument is widened before
            // comparing. An exact float 1e-9 may then compare slightly above or below the double
            // 1e-9 and land in a neighbouring index.
            if (currentrange <= 1e-10f)
            {
                cr = -1; //100 pA
            }
            else if (currentrange <= 1e-9)
            {
                cr = 0; //1 nA
            }
            else if (currentrange <= 1e-8)
            {
                cr = 1; //10 nA
            }
            else if (currentrange <= 1e-7f)
            {
                cr = 2; //100 nA
            }
            else if (currentrange <= 1e-6f)
            {
                cr = 3; //1 uA
            }
            else if (currentrange <= 1e-5f)
            {
                cr = 4; //10 uA
            }
            else if (currentrange <= 1e-4f)
            {
                cr = 5;//0.1mA
            }
            else if (currentrange <= 1e-3f)
            {
                cr = 6;//1mA
            }
            else if (currentrange <= 1e-2f)
            {
                cr = 7;//10mA
            }
            else if (currentrange <= 1e-1f)
            {
                cr = 8;//100 mA
            }
            return cr;
        }

        /// <summary>
        /// Reverses CurrentRangeToIndex and returns the upper bound of each decade. Index -1 is
        /// handled by its own if, because the chain below starts at 0 and matches nothing for -1,
        /// which leaves 1e-10f in place. Any index outside -1 to 8 returns 0. A round trip rounds
        /// up to the decade bound: 5e-7 gives index 3, and index 3 gives 1e-6.
        /// </summary>
        private static float CurrentRangeToFloat(int index)
        {
            float cr = 0;
            if (index == -1)
            {
                cr = 1e-10f; //100 pA
            }
            if (index == 0)
            {
                cr = 1e-9f; //1 nA
            }
            else if (index == 1)
            {
                cr = 1e-8f; //10 nA
            }
            else if (index == 2)
            {
                cr = 1e-7f; //100 nA
            }
            else if (index == 3)
            {
                cr = 1e-6f; //1 uA
            }
            else if (index == 4)
            {
                cr = 1e-5f; //10 uA
            }
            else if (index == 5)
            {
                cr = 1e-4f;//0.1mA
            }
            else if (index == 6)
            {
                cr = 1e-3f;//1mA
            }
            else if (index == 7)
            {
                cr = 1e-2f;//10mA
            }
            else if (index == 8)
            {
                cr = 1e-1f;//100 mA
            }
            return cr;
        }
    }
}
