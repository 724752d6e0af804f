using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CalnoRen;
using CalnoRen.Devices;
using com.calnoren.pstouch.MixedModeStages;
using com.calnoren.pstouch.MultiStepLevels;
using static com.calnoren.pstouch.AppSession;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// Builds the pretreatment and technique input rows of the method editor from InputFieldDic, in the
    /// layout that CopyData, CopyMethodData and Validate read: each field is a row (child 0 holds the
    /// label or the field's leading checkbox, child 1 holds the input control at index 0 and the unit)
    /// followed by a validation row whose inner layout holds the error text. The four pretreatment rows
    /// take ValidationRows 0 to 3 and the technique rows follow; rowInputs is keyed by the row's child
    /// index in the technique layout. Mixed mode's stages and the multistep levels are lists in a
    /// RecyclerView in the row's input place, bound by the MixedModeStages/MultiStepLevels adapters (the stages
    /// are dragged and swiped through a touch helper); the
    /// applied current range, PGStat mode and channel are spinners of the device's ranges, modes and
    /// channels.
    /// </summary>
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        public static void CreatePreTreatmentRows(Method method, MethodEditorActivity activity)
        {
            Activity = activity;
            Method = method;
            LinearLayout layout = activity.FindViewById<LinearLayout>(Resource.Id.LinearLayout_PretreatmentSettings);
            layout.RemoveAllViews();
            ValidationRows.Clear();
            foreach (enumInput input in PretreatInputs)
                ValidationRows.Add(AddInputRow(layout, InputFieldDic[input], method, activity));
        }

        public static void CreateTechniqueRows(Method method, MethodEditorActivity activity)
        {
            Activity = activity;
            Method = method;
            TechniqueIds technique = (TechniqueIds)activity.GetTechniqueIdFromMethod(method);
            LinearLayout layout = activity.FindViewById<LinearLayout>(Resource.Id.LinearLayout_TechniqueSettings);
            layout.RemoveAllViews();
            rowInputs.Clear();
            OCPInputs.Clear();
            if (ValidationRows.Count > PretreatInputs.Count)
                ValidationRows.RemoveRange(PretreatInputs.Count, ValidationRows.Count - PretreatInputs.Count);
            if (!TechniqueInputFieldsList.ContainsKey(technique))
                return;

            // Same list, in the same order, as CopyData walks.
            List<enumInput> inputs = new List<enumInput>(TechniqueInputFieldsList[technique]);
            if (AppSession.Capabilities is EmStatPicoCapabilities)
            {
                if (!(method is CalnoRen.Techniques.ImpedimetricMethod))
                {
                    if (method is CalnoRen.Techniques.SquareWave)
                        inputs.Remove(enumInput.MeasureIForwardReverse);
                    if (method is CalnoRen.Techniques.CyclicVoltammetry)
                    {
                        inputs.Remove(enumInput.UseLimits);
                        inputs.Remove(enumInput.LimitMaxValue);
                        inputs.Remove(enumInput.LimitMinValue);
                    }
                    if (Enum<MethodScript.PGStatModes>.GetFlagCount(AppSession.Capabilities.SupportedSignalTrainCapabilities) > 1)
                        inputs.Add(enumInput.PGStatMode);
                    inputs.Add(enumInput.OverrideSetERange);
                }
                inputs.Add(enumInput.SelectedPotentiostatChannel);
            }
            if (!AppSession.Capabilities.SupportsAdvancedTriggering || AppSession.Capabilities is EmStatPicoCapabilities)
                inputs.RemoveAll(i => i == enumInput.UseTTLSignalOnStartLevel || i == enumInput.UseTriggerOnEquil || i == enumInput.UseTriggerOnStart
                    || i == enumInput.UseTriggerOnDelay || i == enumInput.TriggerValueOnEquil || i == enumInput.TriggerValueOnStart
                    || i == enumInput.TriggerValueOnDelay || i == enumInput.TriggerDelayPeriod);

            foreach (enumInput input in inputs)
            {
                InputField field = InputFieldDic[input];
                rowInputs[layout.ChildCount] = field;
                ValidationRows.Add(AddInputRow(layout, field, method, activity));
                if (input == enumInput.MeasureIForwardReverse)
                    CbMeasureIFwdReverse = (CheckBox)((LinearLayout)((LinearLayout)layout.GetChildAt(layout.ChildCount - 2)).GetChildAt(1)).GetChildAt(0);
                else if (input == enumInput.Level)
                    // The method's levels get their rows now, so that MethodToScreen can fill them.
                    CreateRowsMultiStepLevels(((CalnoRen.Techniques.Multistep)method).nSteps, technique);
            }
        }

        /// <summary>Adds one field row and its hidden validation row; returns the validation text.</summary>
        private static TextView AddInputRow(LinearLayout layout, InputField field, Method method, MethodEditorActivity activity)
        {
            LinearLayout row = new LinearLayout(activity) { Orientation = Orientation.Horizontal };
            LinearLayout labelLayout = new LinearLayout(activity);
            LinearLayout inputLayout = new LinearLayout(activity);

            if (field.Parameter == enumInput.LimitMinValue || field.Parameter == enumInput.LimitMaxValue || field.Parameter == enumInput.PGStatMode)
            {
                // The limit's "use" checkbox, or the PGStat mode's override box, leads the row; CopyMethodData
                // reads it as the second control.
                CheckBox use = new CheckBox(activity) { Text = field.Label };
                use.CheckedChange += activity.InputFieldOnCheckedChanged;
                labelLayout.AddView(use);
            }
            else
                labelLayout.AddView(new TextView(activity) { Text = field.Label });

            var property = method.GetType().GetProperty(field.Parameter.ToString());
            View control;
            if (field.Parameter == enumInput.AddStage)
                // A prompt, then the stage types that CreateMixedModeTechniqueRows makes rows for (position p adds type p - 1);
                // the validation after a pick gives the editor's method the new stage before its row is bound.
                control = MakeSpinner(activity, new[] { "Select a stage type" }.Concat(Enum.GetNames(typeof(CalnoRen.Techniques.MixedMode.EnumMixedModeStageType)).Take(4)).ToList(), AddStageSpinnerOnItemSelected);
            else if (field.Parameter == enumInput.Stage)
            {
                MixedModeRowsRecyclerAdapter = new MixedModeRecyclerListAdapter(activity);
                MixedModeRowsRecyclerAdapter.StageRemoved += MixedModeRowsRecyclerAdapterOnStageRemoved;
                control = TechniqueStagesRecyclerView = MakeRecyclerView(activity, MixedModeRowsRecyclerAdapter);
                SimpleCallback = new RowItemTouchHelper.SimpleItemTouchHelperCallback(MixedModeRowsRecyclerAdapter);
                MixedModeItemTouchHelper = new ItemTouchHelper(SimpleCallback);
                MixedModeItemTouchHelper.AttachToRecyclerView(TechniqueStagesRecyclerView);
            }
            else if (field.Parameter == enumInput.Level)
            {
                MultiStepRowsRecyclerAdapter = new MultiStepRecyclerListAdapter(activity);
                control = MultiStepLevelsRecyclerView = MakeRecyclerView(activity, MultiStepRowsRecyclerAdapter);
            }
            else if (field.Parameter == enumInput.AppliedCurrentRange)
                control = MakeAppliedRangeSpinner(activity);
            else if (field.Parameter == enumInput.PGStatMode)
                control = MakeSpinner(activity, AppSession.PGStatModes, PGStatModeOnItemSelected);
            else if (field.Parameter == enumInput.SelectedPotentiostatChannel)
                control = MakeSpinner(activity, AppSession.PGStatChannels, PotentiostatChannelOnItemSelected);
            else if (field.DataType == InputType.Bool)
            {
                CheckBox checkBox = new CheckBox(activity) { Checked = bool.TryParse(field.DefaultValue, out bool b) && b };
                checkBox.CheckedChange += activity.InputFieldOnCheckedChanged;
                control = checkBox;
            }
            else if (field.DataType == InputType.Enum && property != null && property.PropertyType.IsEnum)
            {
                Spinner spinner = new Spinner(activity);
                spinner.Adapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleSpinnerItem, Enum.GetNames(property.PropertyType).ToList());
                spinner.ItemSelected += activity.InputFieldOnItemSelected;
                control = spinner;
            }
            else
            {
                EditText editText = new EditText(activity) { Text = field.DefaultValue };
                // The level rows follow the number of levels before the edit is validated.
                if (field.Parameter == enumInput.nSteps)
                    editText.TextChanged += MultiStepLevelsInputOnTextChanged;
                editText.TextChanged += activity.InputFieldOnTextChanged;
                control = editText;
            }
            inputLayout.AddView(control);
            inputLayout.AddView(new TextView(activity) { Text = field.Unit });
            row.AddView(labelLayout);
            row.AddView(inputLayout);
            if (field.Parameter == enumInput.Current && (method is CalnoRen.Techniques.Potentiometry || method is CalnoRen.Techniques.ChronoPotStripping))
            {
                // The applied current range of these techniques sits in the current's row: CopyIAppliedCurrentRange
                // reads its spinner as the row's child 3, three layouts down.
                row.AddView(new TextView(activity) { Text = InputFieldDic[enumInput.AppliedCurrentRange].Label });
                LinearLayout spinnerLayout = new LinearLayout(activity);
                spinnerLayout.AddView(MakeAppliedRangeSpinner(activity));
                LinearLayout appliedRangeLayout = new LinearLayout(activity);
                appliedRangeLayout.AddView(spinnerLayout);
                LinearLayout rangeColumn = new LinearLayout(activity);
                rangeColumn.AddView(appliedRangeLayout);
                row.AddView(rangeColumn);
            }
            layout.AddView(row);

            LinearLayout validationRow = new LinearLayout(activity) { Visibility = ViewStates.Gone };
            LinearLayout validationLayout = new LinearLayout(activity);
            TextView validationText = new TextView(activity);
            validationLayout.AddView(validationText);
            validationRow.AddView(validationLayout);
            layout.AddView(validationRow);
            return validationText;
        }

        /// <summary>A spinner of items: its own handler sees a pick first, then the editor validates the method.</summary>
        private static Spinner MakeSpinner(MethodEditorActivity activity, IList<string> items, EventHandler<AdapterView.ItemSelectedEventArgs> onItemSelected)
        {
            Spinner spinner = new Spinner(activity);
            spinner.Adapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleSpinnerItem, items);
            spinner.ItemSelected += onItemSelected;
            spinner.ItemSelected += activity.InputFieldOnItemSelected;
            return spinner;
        }

        /// <summary>
        /// The applied current range spinner (CurrentRangeSpinnerOCP, with AdapterCRSpinnerOCP): the supported
        /// applied ranges, a pick kept as PreviousSelectedAppliedCR, which CopyIAppliedCurrentRange stores.
        /// </summary>
        private static Spinner MakeAppliedRangeSpinner(MethodEditorActivity activity)
        {
            CurrentRangeSpinnerOCP = MakeSpinner(activity, GetSupportedRangeNames(SupportedAppliedRanges), (s, e) => PreviousSelectedAppliedCR = SupportedAppliedRanges[e.Position]);
            // ReloadOCPCurrentRange finds it by id.
            CurrentRangeSpinnerOCP.Id = View.GenerateViewId();
            AdapterCRSpinnerOCP = (ArrayAdapter<string>)CurrentRangeSpinnerOCP.Adapter;
            return CurrentRangeSpinnerOCP;
        }

        private static RecyclerView MakeRecyclerView(MethodEditorActivity activity, RecyclerView.Adapter adapter)
        {
            RecyclerView recyclerView = new RecyclerView(activity);
            RecyclerViewLayoutManager = new LinearLayoutManager(activity);
            recyclerView.SetLayoutManager(RecyclerViewLayoutManager);
            recyclerView.SetAdapter(adapter);
            return recyclerView;
        }
    }
}
