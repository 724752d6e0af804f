/*
 * Copies the settings of two measurement methods between their method objects and the editor's
 * dynamically built input views, in both directions. Each call handles one input. With
 * Direction.ToScreen it writes the method's value into an EditText, Spinner or CheckBox, as
 * invariant-culture text or a selection index. Otherwise it runs Validate on the view and parses
 * the text back into the method only when Validate reports no error. Galvanostatic impedance
 * inputs are keyed by inputField.Parameter, and several are gated by the method's current ScanType
 * or FreqType. Mixed-mode inputs are keyed by row position, and the stage list goes through the
 * shared MixedModeRowsRecyclerAdapter, whose rows CopyStageInputsToScreen fills from the method's
 * stages.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Techniques;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Copies one input between a galvanostatic impedance method and its view. It returns true
        /// only when Validate reported an error, so false means the value was written or needed no
        /// check. A parameter that matches no case in the switch touches nothing and returns false.
        /// </summary>
        public static bool GalvanostaticImpedanceSpectroscopyCopyData(ImpedimetricGstatMethod method, InputField inputField, int rowIndex, View input, Direction direction, bool isInputPotentiostatChannel = false)
        {
            bool errorInValidation = false;
            // Channel inputs are handled generically through reflection on the property named by
            // inputField.Parameter. That enum name must match a PotentionstatChannels property of
            // the method; otherwise GetProperty returns null and the following GetValue or
            // SetValue call throws.
            if (isInputPotentiostatChannel)
            {
                if (direction == Direction.ToScreen)
                {
                    // Ch0 is tested first, so a value with both flags shows index 0. A value with
                    // neither flag also keeps the starting index 0.
                    int selection = 0;
                    if (((PotentionstatChannels)method.GetType().GetProperty(inputField.Parameter.ToString()).GetValue(method)).HasFlag(PotentionstatChannels.Ch0))
                    {
                        selection = 0;
                    }
                    else if (((PotentionstatChannels)method.GetType().GetProperty(inputField.Parameter.ToString()).GetValue(method)).HasFlag(PotentionstatChannels.Ch1))
                    {
                        selection = 1;
                    }
                    ((Spinner)input).SetSelection(selection);
                }                
                else
                {
                    var selection = ((Spinner)input).SelectedItemPosition;
                    // The spinner index is mapped back through PotentiostatChannelEnumFromIndex,
                    // so the spinner's item order must agree with that mapping and with the 0/1
                    // choice made above.
                    method.GetType().GetProperty(inputField.Parameter.ToString()).SetValue(method, PotentiostatChannelEnumFromIndex(((Spinner)input).SelectedItemPosition));
                }

                // Channel rows are never validated, so this path always returns false.
                return errorInValidation;
            }

            switch (inputField.Parameter)
            {
                case enumInput.GEquilibrationTime:
                    // Text is written with the invariant culture so it round-trips through the
                    // invariant float.Parse below regardless of the device locale; 1.5 is shown as
                    // "1.5", never "1,5".
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.GEquilibrationTime.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        // Validate returns true on error. The property is assigned only when it
                        // returns false, so a rejected entry leaves the method's previous value in
                        // place.
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.GEquilibrationTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case enumInput.ScanType:
                    // ScanTypeToIndex and ScanTypeIndexToScanType must be inverses of each other,
                    // or a screen-to-method round trip changes the scan type.
                    if (direction == Direction.ToScreen) ((Spinner)input).SetSelection(ScanTypeToIndex(method.ScanType));
                    else method.ScanType = ScanTypeIndexToScanType(((Spinner)input).SelectedItemPosition);
                    break;
                case enumInput.PretreatEachScan:
                    // Checkbox rows are copied directly and never validated, so they cannot set
                    // errorInValidation.
                    if (direction == Direction.ToScreen) ((CheckBox)input).Checked = method.PretreatEachScan;
                    else method.PretreatEachScan = ((CheckBox)input).Checked;
                    break;
                // BeginCurrent, StepCurrent and EndCurrent are always shown but are read back only
                // for a PGScan. For any other scan type, their validation errors are cleared
                // instead. The gate reads method.ScanType, so it reflects the spinner's choice
                // only if the ScanType row was copied to the method earlier in the same pass.
                case enumInput.BeginCurrent:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.BeginCurrent.ToString(CultureInfo.InvariantCulture);
                    else if (method.ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.BeginCurrent = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.StepCurrent:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.StepCurrent.ToString(CultureInfo.InvariantCulture);
                    else if (method.ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.StepCurrent = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.EndCurrent:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.EndCurrent.ToString(CultureInfo.InvariantCulture);
                    else if (method.ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.EndCurrent = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                // DCCurrent is stored in method.Current and is read back for every scan type
                // except PGScan, the reverse of the three current fields above. It has no else
                // branch, so in PGScan mode the row is left exactly as it is.
                case enumInput.DCCurrent:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.Current.ToString(CultureInfo.InvariantCulture);
                    else if (method.ScanType != CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.Current = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                // RunTime and IntervalTime are read back only for a TimeScan; for other scan types
                // their errors are cleared.
                case enumInput.RunTime:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.RunTime.ToString(CultureInfo.InvariantCulture);
                    else if (method.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.RunTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.IntervalTime:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.IntervalTime.ToString(CultureInfo.InvariantCulture);
                    else if (method.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.IntervalTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                // Iac is validated and read back for every scan and frequency type.
                case enumInput.Iac:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.Iac.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.Iac = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case enumInput.FreqType:
                    // FrequencyTypeToIndex and FrequencyTypeIndexToFrequencyType must be inverses.
                    // The frequency fields below are gated on method.FreqType, which this case
                    // sets.
                    if (direction == Direction.ToScreen) ((Spinner)input).SetSelection(FrequencyTypeToIndex(method.FreqType));
                    else method.FreqType = FrequencyTypeIndexToFrequencyType(((Spinner)input).SelectedItemPosition);
                    break;
                case enumInput.PretreatEachFreqMeas:
                    if (direction == Direction.ToScreen) ((CheckBox)input).Checked = method.PretreatEachFreqMeas;
                    else method.PretreatEachFreqMeas = ((CheckBox)input).Checked;
                    break;
                // nFrequencies, MaxFrequency and MinFrequency are read back only when FreqType is
                // Scan. nFrequencies is parsed with int.Parse, so Validate has to reject a decimal
                // entry such as "2.5" or the parse throws FormatException.
                case enumInput.nFrequencies:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.nFrequencies.ToString(CultureInfo.InvariantCulture);
                    else if (method.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.nFrequencies = int.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.MaxFrequency:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.MaxFrequency.ToString(CultureInfo.InvariantCulture);
                    else if (method.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.MaxFrequency = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.MinFrequency:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.MinFrequency.ToString(CultureInfo.InvariantCulture);
                    else if (method.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.MinFrequency = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                // FixedFrequency, SamplingTime and MaxEqTime are the Fixed counterparts of the
                // scan fields and are read back only when FreqType is Fixed.
                case enumInput.FixedFrequency:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.FixedFrequency.ToString(CultureInfo.InvariantCulture);
                    else if (method.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.FixedFrequency = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.SamplingTime:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.SamplingTime.ToString(CultureInfo.InvariantCulture);
                    else if (method.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.SamplingTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
                case enumInput.MaxEqTime:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = method.MaxEqTime.ToString(CultureInfo.InvariantCulture);
                    else if (method.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                    {
                        errorInValidation = Validate(inputField, input, rowIndex);
                        if (!errorInValidation) method.MaxEqTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    else ClearValidationErrors(inputField, input, rowIndex);
                    break;
            }
            return errorInValidation;
        }

        /// <summary>
        /// Copies one mixed-mode row, chosen by its absolute rowIndex minus 4, so rows 4 to 7 map
        /// to cases 0 to 3. Any other row does nothing and returns false. Each handled case casts
        /// method to MixedMode, so another Method subtype throws InvalidCastException there.
        /// </summary>
        public static bool MixedModeCopyData(Method method, int rowIndex, View input, Direction direction)
        {
            bool errorInValidation = false;
            int relativeRowIndex = rowIndex - 4;
            switch (relativeRowIndex)
            {
                case 0:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = ((MixedMode)method).IntervalTime.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        // The validation settings come from InputFieldDic by parameter because no
                        // InputField is passed in. Errors are still reported against the absolute
                        // rowIndex.
                        errorInValidation = Validate(InputFieldDic[enumInput.IntervalTime], input, rowIndex);
                        if (!errorInValidation) ((MixedMode)method).IntervalTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 1:
                    if (direction == Direction.ToScreen) ((EditText)input).Text = ((MixedMode)method).nCycles.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        errorInValidation = Validate(InputFieldDic[enumInput.nCycles], input, rowIndex);
                        if (!errorInValidation) ((MixedMode)method).nCycles = int.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 2:
                    // Row 6 only resets its spinner to the first item when shown and copies
                    // nothing back to the method.
                    if (direction == Direction.ToScreen) ((Spinner)input).SetSelection(0);                    
                    break;
                case 3:
                    if (direction == Direction.ToScreen)
                    {
                        // One adapter row is appended per supported stage. Nothing here clears
                        // MixedModeRowsRecyclerAdapter first, so the row lookup in
                        // CopyStageInputsToScreen is correct only if the adapter list was empty
                        // before this loop.
                        var fetchedStages = ((MixedMode)method).Stages;
                        if (fetchedStages.Count > 0)
                        {
                            StageItem stageItem = new StageItem();
                            var currentStageIndexInFetchedStages = 0;
                            foreach (Method fetchedStage in fetchedStages)
                            {
                                IMixedModeStage fetchedMixedModeStage = fetchedStage as IMixedModeStage;
                                if (fetchedMixedModeStage is MixedModeStageConstantE)
                                {
                                    stageItem = AddStageConstantE();
                                }
                                else if (fetchedMixedModeStage is MixedModeStageConstantI)
                                {
                                    stageItem = AddStageConstantI();
                                }
                                else if (fetchedMixedModeStage is MixedModeStageSweepE)
                                {
                                    stageItem = AddStageSweepE();
                                }
                                else if (fetchedMixedModeStage is MixedModeStageOcp)
                                {
                                    stageItem = AddStageOpenCircuit();
                                }
                                else if (fetchedMixedModeStage is MixedModeStageEIS)
                                {
                                    // EIS method is not supported.
                                    stageItem = null;
                                }

                                // Finds the stage's position with ==, taking the first match. For
                                // example, in [ConstantE, EIS, SweepE] the SweepE stage gets index
                                // 2. Because this scan runs once per stage, the work grows with
                                // the square of the stage count.
                                for (int i = 0; i < fetchedStages.Count; i++)
                                {
                                    if (fetchedStages[i] == fetchedStage)
                                    {
                                        currentStageIndexInFetchedStages = i;
                                        break;
                                    }
                                }

                                // A null item (EIS) or one with no settings inputs gets no adapter
                                // row and no copy. AddItem must run before
                                // CopyStageInputsToScreen, which indexes MixedModeStagesList by
                                // the number of earlier non-EIS stages and so expects exactly one
                                // row per earlier non-EIS stage.
                                if (stageItem != null && stageItem.SettingsInputList.Count > 0)
                                {
                                    MixedModeRowsRecyclerAdapter.AddItem(stageItem);
                                    CopyStageInputsToScreen(method, fetchedMixedModeStage, currentStageIndexInFetchedStages);
                                }
                            }
                        }
                    }
                    else
                    {
                        ((MixedMode)method).Stages.Clear();
                        // The method's stage list has just been cleared and is rebuilt from the
                        // adapter rows in their on-screen order. Stages are added from each row's
                        // StageType alone, so any EIS stage, which has no row, is not carried
                        // over.
                        foreach (var item in MixedModeRowsRecyclerAdapter.MixedModeStagesList)
                        {
                            ((MixedMode)method).AddStage(item.StageType);
                        }
                        // CopyStageInputsToMethod fills the rebuilt stages from the rows, and its
                        // error flag becomes this method's return value.
                        errorInValidation = CopyStageInputsToMethod(method);
                    }
                    break;
            }

            return errorInValidation;
        }

        /// <summary>
        /// Fills an adapter row's inputs from one method stage. stagePosition indexes method Stages;
        /// the matching MixedModeStagesList row is found by skipping EIS stages, which get no
        /// adapter row.
        /// </summary>
        public static void CopyStageInputsToScreen(Method method, IMixedModeStage stage, int stagePosition) // stagePosition is position of current stage in the (method).mixedModeMethod.Stages list
        {
            // Worked example: with Stages = [ConstantE, EIS, SweepE] and stagePosition 2, Take(2)
            // holds one non-EIS stage, so row 1 is used. The type test below uses the stage
            // argument, but every value is read from Stages[stagePosition], so callers must pass
            // the stage found at that position.
            StageItem stageItemNew = MixedModeRowsRecyclerAdapter.MixedModeStagesList[((MixedMode)method).Stages.Take(stagePosition).Count(s => !(s is MixedModeStageEIS))];
            if (stage is MixedModeStageConstantE)
            {
                // Rows are matched by InputType, and a row whose type is not listed keeps its
                // current value. Limit rows receive both the use-limit checkbox state and the
                // limit text.
                foreach (var stageRow in stageItemNew.StageInputRowItems)
                {
                    if (stageRow.InputType == enumInput.DcPotential)
                    {
                        stageRow.EditTextValue = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).Potential.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.RunTime)
                    {
                        stageRow.EditTextValue = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).RunTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMinValue)
                    {
                        stageRow.IsUseLimitvalue = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).UseLimitMinValue;
                        stageRow.EditTextValue = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).LimitMinValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMaxValue)
                    {
                        stageRow.IsUseLimitvalue = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).UseLimitMaxValue;
                        stageRow.EditTextValue = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).LimitMaxValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.EdcVsPrevious)
                    {
                        // The "vs previous" state is kept under the stage's own key,
                        // DeviceParametersRes.StartValue, for ConstantE and ConstantI alike.
                        stageRow.IsPreviousEIChecked = ((MixedModeStageConstantE)((MixedMode)method).Stages[stagePosition]).VsEiPropertiesList[DeviceParametersRes.StartValue];
                    }
                }
            }
            else if (stage is MixedModeStageConstantI)
            {
                foreach (var stageRow in stageItemNew.StageInputRowItems)
                {
                    if (stageRow.InputType == enumInput.Current)
                    {
                        stageRow.EditTextValue = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).Current.ToString(CultureInfo.InvariantCulture);

                        // If AppliedCurrentRange equals none of SupportedAppliedRanges, the
                        // spinner falls back to index 4. A match at SupportedAppliedRanges[2]
                        // gives index 2. Equality is by ==, and the first match wins.
                        var selectedIndex = 4; //default selection
                        for (int i = 0; i < SupportedAppliedRanges.Count; i++)
                        {
                            var item = SupportedAppliedRanges[i];
                            if (((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).AppliedCurrentRange == item)
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                        stageRow.SelectedSpinnerItemPosition = selectedIndex;
                    }
                    else if (stageRow.InputType == enumInput.RunTime)
                    {
                        stageRow.EditTextValue = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).RunTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMinValue)
                    {
                        stageRow.IsUseLimitvalue = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).UseLimitMinValue;
                        stageRow.EditTextValue = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).LimitMinValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMaxValue)
                    {
                        stageRow.IsUseLimitvalue = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).UseLimitMaxValue;
                        stageRow.EditTextValue = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).LimitMaxValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.IAppliedVsPrevious)
                    {
                        stageRow.IsPreviousEIChecked = ((MixedModeStageConstantI)((MixedMode)method).Stages[stagePosition]).VsEiPropertiesList[DeviceParametersRes.StartValue];
                    }
                }
            }
            else if (stage is MixedModeStageSweepE)
            {
                // SweepE limit rows get only their text. Unlike in the ConstantE and ConstantI
                // branches, IsUseLimitvalue keeps whatever the row already had.
                foreach (var stageRow in stageItemNew.StageInputRowItems)
                {
                    if (stageRow.InputType == enumInput.BeginPotential)
                    {
                        stageRow.EditTextValue = ((MixedModeStageSweepE)((MixedMode)method).Stages[stagePosition]).BeginPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.EndPotential)
                    {
                        stageRow.EditTextValue = ((MixedModeStageSweepE)((MixedMode)method).Stages[stagePosition]).EndPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.StepPotential)
                    {
                        stageRow.EditTextValue = ((MixedModeStageSweepE)((MixedMode)method).Stages[stagePosition]).StepPotential.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.Scanrate)
                    {
                        stageRow.EditTextValue = ((MixedModeStageSweepE)((MixedMode)method).Stages[stagePosition]).Scanrate.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMinValue)
                    {
                        stageRow.EditTextValue = ((MixedModeStageSweepE)((MixedMode)method).Stages[stagePosition]).LimitMinValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMaxValue)
                    {
                        stageRow.EditTextValue = ((MixedModeStageSweepE)((MixedMode)method).Stages[stagePosition]).LimitMaxValue.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            else if (stage is MixedModeStageOcp)
            {
                // Open-circuit stages fill only RunTime and the two limit texts. As with SweepE,
                // IsUseLimitvalue is left unchanged.
                foreach (var stageRow in stageItemNew.StageInputRowItems)
                {
                    if (stageRow.InputType == enumInput.RunTime)
                    {
                        stageRow.EditTextValue = ((MixedModeStageOcp)((MixedMode)method).Stages[stagePosition]).RunTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMinValue)
                    {
                        stageRow.EditTextValue = ((MixedModeStageOcp)((MixedMode)method).Stages[stagePosition]).LimitMinValue.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (stageRow.InputType == enumInput.LimitMaxValue)
                    {
                        stageRow.EditTextValue = ((MixedModeStageOcp)((MixedMode)method).Stages[stagePosition]).LimitMaxValue.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }
       
    }
}
