/*
 * Moves impedance-spectroscopy settings between a CalnoRen.Method and its generated Android input
 * views, in the direction the caller gives. For Direction.ToScreen, each stored value is written
 * into its EditText, Spinner or CheckBox. For the other direction, the view is read back. Numeric
 * text goes through Validate and is parsed with the invariant culture, and it is stored only when
 * validation passes. Many numeric rows are stored only when the method's current ScanType or
 * FreqType makes them active; inactive rows have their validation markers cleared instead. Because
 * that check reads the method object at call time, a selector row copied earlier in the same pass
 * decides how later rows are handled.
 */
using Android.Views;
using Android.Widget;
using System.Globalization;
using static com.calnoren.pstouch.MethodEditorDynamicallyGeneratedFields;
using Android.Content;
using AndroidX.Core.Content;
namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Returns true only when Validate reported a problem for this one field. The caller passes
        /// the view that was built for the parameter, and each case casts it directly. A mismatched
        /// view type, or a method that is not an ImpedimetricMethod where that cast is used, raises
        /// InvalidCastException.
        /// </summary>
        public static bool ImpedanceSpectroscopyCopyData(CalnoRen.Method method, InputField inputField, int rowIndex, View input, Direction direction, bool isInputPotentiostatChannel = false)
        {
            // Stays false for spinner rows, checkbox rows, unmatched parameters and inactive rows,
            // because none of them call Validate.
            bool error = false;
            // The channel row is handled before the switch and reaches its property through
            // reflection. The name comes from inputField.Parameter.ToString(), so that enum member
            // name must match a property on the method's runtime type. If it does not, GetProperty
            // returns null and the following call throws.
            if (isInputPotentiostatChannel)
            {
                //this parameter is queried using a spinner, but the underlying value is a bitmap flag field
                if (direction == Direction.ToScreen)
                {
                    // Turns the flag field into a spinner position, and Ch0 is checked first.
                    // Flags Ch0|Ch1 give position 0, Ch1 alone gives 1, and neither flag leaves
                    // the default 0.
                    int selection = 0;
                    if (((CalnoRen.PotentionstatChannels)method.GetType().GetProperty(inputField.Parameter.ToString()).GetValue(method)).HasFlag(CalnoRen.PotentionstatChannels.Ch0))
                    {
                        selection = 0;
                    }
                    else if (((CalnoRen.PotentionstatChannels)method.GetType().GetProperty(inputField.Parameter.ToString()).GetValue(method)).HasFlag(CalnoRen.PotentionstatChannels.Ch1))
                    {
                        selection = 1;
                    }
                    ((Spinner)input).SetSelection(selection);
                }
                else
                {
                    int selection = ((Spinner)input).SelectedItemPosition;
                    // The spinner position is turned back into a flag value by
                    // PotentiostatChannelEnumFromIndex and written through the same reflected
                    // property. No validation runs here, so this path always returns false.
                    method.GetType().GetProperty(inputField.Parameter.ToString()).SetValue(method, PotentiostatChannelEnumFromIndex(((Spinner)input).SelectedItemPosition));
                }
                // Returning here keeps the switch from also handling this field, even if its
                // Parameter matches one of the cases.
                return error;
            }
            // Each case serves one parameter. ToScreen formats the stored value with the invariant
            // culture so the text uses a '.' decimal separator, which matches what the read-back
            // parse expects.
            switch (inputField.Parameter)
            {
                // Always active. The value is shown from the Method type itself, but stored
                // through the ImpedimetricMethod cast.
                case enumInput.EquilibrationTime:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = method.EquilibrationTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Validate runs before the parse, and float.Parse is reached only when
                        // Validate returned false. This keeps the parse from seeing text that
                        // validation rejected.
                        error = Validate(inputField, input, rowIndex);
                        if (!error)
                        {
                            ((CalnoRen.Techniques.ImpedimetricMethod)method).EquilibrationTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                        }
                    }
                    break;
                // Spinner positions and enum values are converted by ScanTypeToIndex and
                // ScanTypeIndexToScanType. The new ScanType decides how the potential and time
                // rows are handled in any later call for the same method.
                case enumInput.ScanType:
                    if (direction == Direction.ToScreen)
                    {
                        ((Spinner)input).SetSelection(ScanTypeToIndex(((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType));
                    }
                    else
                    {
                        ((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType = ScanTypeIndexToScanType(((Spinner)input).SelectedItemPosition);
                    }
                    break;
                // The checkbox state is copied as a plain boolean in both directions, with no
                // validation.
                case enumInput.PretreatEachScan:
                    if (direction == Direction.ToScreen)
                    {
                        ((CheckBox)input).Checked = ((CalnoRen.Techniques.ImpedimetricMethod)method).PretreatEachScan;
                    }
                    else
                    {
                        ((CalnoRen.Techniques.ImpedimetricMethod)method).PretreatEachScan = ((CheckBox)input).Checked;
                    }
                    break;
                // BeginPotential, StepPotential and EndPotential are read back only when ScanType
                // is Fixed.
                case enumInput.BeginPotential:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = method.BeginPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // When ScanType is anything else, the text is ignored and BeginPotential
                        // keeps its previous value. For example, with ScanType PGScan and the text
                        // "abc", the result is no error and no change to the method.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType == CalnoRen.Techniques.Impedance.enumScanType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                method.BeginPotential = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            // Clears any marker left from an earlier pass when this row was
                            // active, so an inactive row cannot show a stale error.
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.StepPotential:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).StepPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same rule as BeginPotential: the value is saved only under a Fixed scan
                        // type.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType == CalnoRen.Techniques.Impedance.enumScanType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).StepPotential = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.EndPotential:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).EndPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same Fixed-only rule, this time for EndPotential.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType == CalnoRen.Techniques.Impedance.enumScanType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).EndPotential = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                // The DC potential row is stored in the Potential property.
                case enumInput.DcPotential:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).Potential.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // This is the opposite of the begin/step/end rows: the value is saved only
                        // when ScanType is not Fixed. Under Fixed, the row is neither validated
                        // nor cleared, and Potential keeps its value.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType != CalnoRen.Techniques.Impedance.enumScanType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).Potential = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    break;
                // RunTime and IntervalTime are active only for the PGScan scan type.
                case enumInput.RunTime:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).RunTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // For any other scan type, RunTime is left unchanged and its validation
                        // marker is cleared.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).RunTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.IntervalTime:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).IntervalTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same PGScan-only rule, applied to IntervalTime.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).IntervalTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                // Eac does not depend on ScanType or FreqType, so it is validated on every
                // read-back.
                case enumInput.Eac:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).Eac.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        error = Validate(inputField, input, rowIndex);
                        if (!error)
                        {
                            ((CalnoRen.Techniques.ImpedimetricMethod)method).Eac = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                        }
                    }
                    break;
                // The frequency type spinner uses FrequencyTypeToIndex and
                // FrequencyTypeIndexToFrequencyType. The stored FreqType then decides which
                // frequency rows are active in later calls.
                case enumInput.FreqType:
                    if (direction == Direction.ToScreen)
                    {
                        ((Spinner)input).SetSelection(FrequencyTypeToIndex(((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType));
                    }
                    else
                    {
                        ((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType = FrequencyTypeIndexToFrequencyType(((Spinner)input).SelectedItemPosition);
                    }
                    break;
                // This is a plain checkbox copy, like PretreatEachScan.
                case enumInput.PretreatEachFreqMeas:
                    if (direction == Direction.ToScreen)
                    {
                        ((CheckBox)input).Checked = ((CalnoRen.Techniques.ImpedimetricMethod)method).PretreatEachFreqMeas;
                    }
                    else
                    {
                        ((CalnoRen.Techniques.ImpedimetricMethod)method).PretreatEachFreqMeas = ((CheckBox)input).Checked;
                    }
                    break;
                // nFrequencies is the one integer field in the switch.
                case enumInput.nFrequencies:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).nFrequencies.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // nFrequencies, MaxFrequency and MinFrequency are read back only when
                        // FreqType is Scan.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                        {
                            // Because int.Parse follows, Validate has to reject fractional or
                            // non-numeric text. Otherwise, text such as "10.5" would reach
                            // int.Parse and throw.
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).nFrequencies = int.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.MaxFrequency:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).MaxFrequency.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same Scan-only rule, applied to MaxFrequency.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).MaxFrequency = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.MinFrequency:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).MinFrequency.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same Scan-only rule. No ordering between MinFrequency and MaxFrequency
                        // is enforced here, so each value is validated on its own.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).MinFrequency = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                // FixedFrequency, SamplingTime and MaxEqTime form the fixed-frequency group. They
                // are active only when FreqType is Fixed, the reverse of the scan group.
                case enumInput.FixedFrequency:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).FixedFrequency.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // For a Scan frequency type, this row is skipped and its markers are
                        // cleared.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).FixedFrequency = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.SamplingTime:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).SamplingTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same Fixed-only rule, applied to SamplingTime.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).SamplingTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;
                case enumInput.MaxEqTime:
                    if (direction == Direction.ToScreen)
                    {
                        ((EditText)input).Text = ((CalnoRen.Techniques.ImpedimetricMethod)method).MaxEqTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Same Fixed-only rule, applied to MaxEqTime.
                        if (((CalnoRen.Techniques.ImpedimetricMethod)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                        {
                            error = Validate(inputField, input, rowIndex);
                            if (!error)
                            {
                                ((CalnoRen.Techniques.ImpedimetricMethod)method).MaxEqTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ClearValidationErrors(inputField, input, rowIndex);
                        }
                    }
                    break;

                // A parameter not listed here leaves both the view and the method untouched and
                // returns false.
                default:
                    break;
            }
            // Returns the flag from whichever case ran. It is false unless that case called
            // Validate and validation failed.
            return error;
        }
    }
}
