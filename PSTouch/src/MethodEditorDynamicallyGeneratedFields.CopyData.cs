/*
 * Copies method parameters between the method editor's generated input rows and a Method object,
 * in either direction. CopyData first handles four pretreatment rows, then builds the technique's
 * row list from a shared per-technique template. It adjusts that list for the connected device's
 * capabilities and dispatches each row to a per-technique copy routine. Rows are found by
 * position, so the list order must match the layout. A failure flag builds up while every row is
 * still processed, and the result is false if any row failed.
 */
using Android.Views;
using Android.Widget;
using static com.calnoren.pstouch.AppSession;
using CalnoRen;
using CalnoRen.Devices;
using static CalnoRen.MethodScript;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Object = Java.Lang.Object;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Static pass-through to the backing field, so the stored mode is shared by every use of
        /// this class.
        /// </summary>
        private static PGStatModes PreviousPGStatMode
        {
            get { return _previousPGStatMode; }
            set { _previousPGStatMode = value; }
        }

        #region Screen/Method information syncronization
        /// <summary>
        /// Reads the edited screen back into the method. It returns false when any field failed,
        /// though pretreatment fields that passed validation have still been written.
        /// </summary>
        public static bool ScreenToMethod(Method method, LinearLayout techniqueLayout, LinearLayout pretreatmentLayout, TechniqueIds technique)
        {
            return CopyData(method, techniqueLayout, pretreatmentLayout, technique, Direction.ToMethod);
        }
        public static bool CopyData(Method method, LinearLayout techniqueLayout, LinearLayout pretreatmentLayout, TechniqueIds technique, Direction direction)
        {
            // Both branches give four entries. The loop below uses only the count, and
            // PretreatmentCopyData chooses the field by row index 0 to 3.
            List<enumInput> enumInputs;
            if (method.Technique != (int)Method.TechniqueIds.ImpedimetricMethod)
                enumInputs = new List<enumInput> { enumInput.ConditioningPotential, enumInput.ConditioningTime, enumInput.DepositionPotential, enumInput.DepositionTime };
            else
                enumInputs = new List<enumInput> { enumInput.ConditioningPotential, enumInput.ConditioningTime, enumInput.ConditioningPotential, enumInput.ConditioningTime };

            bool failed = false;

            for (int i = 0; i < enumInputs.Count; i++)
            {
                // Rows sit at even child positions i+i, so i = 3 reads child 6. Inside a row,
                // child 1 is a container whose first child is the input view, and a layout nested
                // differently makes these casts throw.
                View input = ((ViewGroup)((ViewGroup)pretreatmentLayout.GetChildAt(i + i)).GetChildAt(1)).GetChildAt(0);
                // Once failed is true, the remaining calls still run so every field is processed.
                // Their results are then ignored, so a later success cannot clear the flag.
                if (!failed)
                    failed = PretreatmentCopyData(method, i, input, direction);
                else
                    PretreatmentCopyData(method, i, input, direction);
            }

            List<enumInput> inputType1;
            //Copy model specific params
            inputType1 = new List<enumInput>(TechniqueInputFieldsList[technique]);
            // Each step level adds one pair of entries. Six containers give three levels, so
            // multistep amperometry gains E_levels and t_levels three times, which is six entries.
            // Other techniques get only t_levels for each level.
            for (int i = 0; i < MultiStepLevelInputContainers.Count() / 2; i++)
            {
                if (technique == TechniqueIds.MultistepAmperometry) inputType1.Add(enumInput.E_levels); //Amperometry
                else if (technique == TechniqueIds.MultistepPotentiometry) inputType1.Add(enumInput.i_levels); //Potentiometry
                inputType1.Add(enumInput.t_levels);
            }
            bool failAtEnd = false;
            // EmStatPico devices get a trimmed or extended field set. List.Remove drops the first
            // matching entry and does nothing if the entry is absent.
            if (AppSession.Capabilities is EmStatPicoCapabilities)
            {
                if (!(AppSession.MethodForEditor is ImpedimetricMethod))
                {
                    if (AppSession.MethodForEditor is SquareWave)
                        inputType1.Remove(enumInput.MeasureIForwardReverse);
                    if (method is CyclicVoltammetry)
                    {
                        inputType1.Remove(enumInput.UseLimits);
                        inputType1.Remove(enumInput.LimitMaxValue);
                        inputType1.Remove(enumInput.LimitMinValue);
                    }
                    // The PGStatMode row appears only when the supported signal-train flags hold
                    // more than one mode. For example, two set flags give a count of 2 and add the
                    // row.
                    if (Enum<PGStatModes>.GetFlagCount(AppSession.Capabilities.SupportedSignalTrainCapabilities) > 1)
                        inputType1.Add(enumInput.PGStatMode);
                    inputType1.Add(enumInput.OverrideSetERange);
                }
                // Added for every EmStatPico method, impedimetric ones included, after any other
                // Pico-specific rows.
                inputType1.Add(enumInput.SelectedPotentiostatChannel); //SelectedPotentiostatChannel
            }
            // Trigger rows are dropped when the device lacks advanced triggering. They are also
            // dropped on any EmStatPico, even if it reports support.
            if (!AppSession.Capabilities.SupportsAdvancedTriggering || AppSession.Capabilities is EmStatPicoCapabilities)
            {
                if (inputType1.Contains(enumInput.UseTTLSignalOnStartLevel))
                    inputType1.Remove(enumInput.UseTTLSignalOnStartLevel);
                if (inputType1.Contains(enumInput.UseTriggerOnEquil))
                    inputType1.Remove(enumInput.UseTriggerOnEquil);
                if (inputType1.Contains(enumInput.UseTriggerOnStart))
                    inputType1.Remove(enumInput.UseTriggerOnStart);
                if (inputType1.Contains(enumInput.UseTriggerOnDelay))
                    inputType1.Remove(enumInput.UseTriggerOnDelay);
                if (inputType1.Contains(enumInput.TriggerValueOnEquil))
                    inputType1.Remove(enumInput.TriggerValueOnEquil);
                if (inputType1.Contains(enumInput.TriggerValueOnStart))
                    inputType1.Remove(enumInput.TriggerValueOnStart);
                if (inputType1.Contains(enumInput.TriggerValueOnDelay))
                    inputType1.Remove(enumInput.TriggerValueOnDelay);
                if (inputType1.Contains(enumInput.TriggerDelayPeriod))
                    inputType1.Remove(enumInput.TriggerDelayPeriod);
            }
            // Entry i is paired with layout child i+i and rowInputs[i+i], so the adjusted list
            // must match the rows built in the technique layout.
            for (int i = 0; i < inputType1.Count; i++)
            {
                // For i = 2, layout child 4 and rowInputs[4] are used, and the routines get row
                // number 6. The same i+4 value is passed as both rowIndex1 and checkForRows.
                int rowIndex1 = i + 4; //rowIndex1 is the row number
                View input = ((ViewGroup)((ViewGroup)techniqueLayout.GetChildAt(i + i)).GetChildAt(1)).GetChildAt(0);
                int checkForRows = i + 4;
                int rowIndex = i + i;
                InputField iField = rowInputs[rowIndex];
                switch (technique)
                {
                    // These techniques share one routine that receives the whole layout and the
                    // row number, rather than the input view found above.
                    case TechniqueIds.LinearSweep: //LSV
                    case TechniqueIds.CyclicVoltammetry: //CV
                    case TechniqueIds.FastCyclicVoltammetry: //FastCV
                    case TechniqueIds.ACVoltammetry: //ACVoltammetry
                    case TechniqueIds.DifferentialPulse: //DPV
                    case TechniqueIds.SquareWave: //SWV
                    case TechniqueIds.NormalPulse: //NPV
                    case TechniqueIds.AmperometricDetection: //Amp
                    case TechniqueIds.MultistepAmperometry: //MultiStep Amp
                    case TechniqueIds.FastAmperometry: //FastAmp
                    case TechniqueIds.PulsedAmpDetection: //PADPC
                    case TechniqueIds.MultiplePulseAmperometry: //MPA
                    case TechniqueIds.OpenCircuitPotentiometry: //OCP
                    case TechniqueIds.Potentiometry: //Pot
                    case TechniqueIds.LinearSweepPotentiometry:
                    case TechniqueIds.MultistepPotentiometry: //MultiStep Pot
                    case TechniqueIds.ChronoPotStripping:
                        if (!failed)
                            failed = CopyMethodData(method, techniqueLayout, iField, checkForRows, direction);
                        else
                            CopyMethodData(method, techniqueLayout, iField, checkForRows, direction);
                        break;
                    case TechniqueIds.ImpedimetricMethod: //EIS
                        // Marks whether this row is the channel selector added for EmStatPico, so
                        // the routine can handle it apart from the technique's own fields.
                        bool bSelectedPotentiostatChannel = inputType1[i] == enumInput.SelectedPotentiostatChannel;
                        if (!failed)
                            failed = ImpedanceSpectroscopyCopyData(method, iField, rowIndex1, input, direction, bSelectedPotentiostatChannel);
                        else
                            ImpedanceSpectroscopyCopyData(method, iField, rowIndex1, input, direction, bSelectedPotentiostatChannel);
                        break;
                    case TechniqueIds.ImpedimetricGstatMethod: //GEIS
                        // The flag variable declared in the EIS section is reused here, because
                        // switch sections share one scope. It is assigned fresh for this row.
                        bSelectedPotentiostatChannel = inputType1[i] == enumInput.SelectedPotentiostatChannel;
                        if (!failed)
                            failed = GalvanostaticImpedanceSpectroscopyCopyData(method as ImpedimetricGstatMethod, iField, rowIndex1, input, direction, bSelectedPotentiostatChannel);
                        else
                            GalvanostaticImpedanceSpectroscopyCopyData(method as ImpedimetricGstatMethod, iField, rowIndex1, input, direction, bSelectedPotentiostatChannel);
                        break;
                    case TechniqueIds.MixedMode:
                        if (!failed)
                            failed = MixedModeCopyData(method, rowIndex1, input, direction);
                        else
                            MixedModeCopyData(method, rowIndex1, input, direction);
                        break;
                    // Techniques not listed leave their rows untouched and add no failure.
                    default: break;
                }
            }

            // True only when every processed row reported success.
            if (failed || failAtEnd)
                return false;
            else
                return true;
        }
        #endregion
        /// <summary>
        /// Copies one pretreatment value chosen by position. A rowIndex outside 0 to 3 does nothing
        /// and returns false, meaning no failure. Each case expects the view to be an EditText.
        /// </summary>
        private static bool PretreatmentCopyData(Method method, int rowIndex, View input, Direction direction)
        {
            bool failed = false;
            switch (rowIndex)
            {
                case 0:
                    // Invariant culture keeps '.' as the decimal separator whatever the device
                    // locale, matching the parse used on the way back.
                    if (direction == Direction.ToScreen)
                        ((EditText)input).Text = method.ConditioningPotential.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        // Validate returns true on failure. The property is only overwritten after
                        // validation passes, so a rejected entry keeps the method's previous
                        // value.
                        failed = Validate(InputFieldDic[enumInput.ConditioningPotential], input, rowIndex);
                        if (!failed)
                            method.ConditioningPotential = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 1:
                    if (direction == Direction.ToScreen)
                        ((EditText)input).Text = method.ConditioningTime.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        failed = Validate(InputFieldDic[enumInput.ConditioningTime], input, rowIndex);
                        if (!failed)
                            method.ConditioningTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 2:
                    if (direction == Direction.ToScreen)
                        ((EditText)input).Text = method.DepositionPotential.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        failed = Validate(InputFieldDic[enumInput.DepositionPotential], input, rowIndex);
                        if (!failed)
                            method.DepositionPotential = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
                case 3:
                    if (direction == Direction.ToScreen)
                        ((EditText)input).Text = method.DepositionTime.ToString(CultureInfo.InvariantCulture);
                    else
                    {
                        failed = Validate(InputFieldDic[enumInput.DepositionTime], input, rowIndex);
                        if (!failed)
                            method.DepositionTime = float.Parse(((EditText)input).Text, CultureInfo.InvariantCulture);
                    }
                    break;
            }
            // True means this row failed, and CopyData folds it into its overall flag.
            return failed;
        }
    }
}
