/*
 * Shows each multistep level as one RecyclerView item. The item's title comes from the level, and
 * its body is built in code by CreateInputRowsForLevel: every input-row item becomes a horizontal
 * row (label or limit checkbox, input widget, unit), followed by a red error row that starts
 * hidden. The created widgets and layouts are stored back on the row items, and their events go to
 * handlers of the hosting MethodEditorActivity. Initial ShowItemRow flags come from the method
 * being edited, read as a Multistep from AppSession.MethodForEditor; ShowHideRows and
 * ShowHideDigitalLines change them later. AddItem, RemoveItem and ClearItems change the list, then
 * rebind every item and invalidate the shared levels RecyclerView.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace com.calnoren.pstouch.MultiStepLevels
{
    /// <summary>
    /// Adapter that generated the Levels of the Multistep method as RecyclerView and the Rows for the Input fields, radiobuttons etc. 
    /// </summary>
    public class MultiStepRecyclerListAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        /// <summary>
        /// Holds the levels that ItemCount and binding read. A level's position here is also used
        /// as an index into Levels of the edited Multistep, so both lists must be in the same
        /// order.
        /// </summary>
        public ObservableCollection<LevelItem> MultiStepLevelsList;
        /// <summary>
        /// Cast to MethodEditorActivity whenever event handlers are attached, so the adapter must
        /// be built with that activity or binding throws InvalidCastException.
        /// </summary>
        Activity Activity;

        public MultiStepRecyclerListAdapter(Activity activity)
        {
            MultiStepLevelsList = new ObservableCollection<LevelItem>();
            Activity = activity;
        }

        /// <summary>
        /// NotifyDataSetChanged rebinds every item, not only the new one, so the rows of every
        /// level are built again.
        /// </summary>
        public void AddItem(LevelItem item)
        {
            MultiStepLevelsList.Add(item);
            NotifyDataSetChanged();
            MethodEditorDynamicallyGeneratedFields.MultiStepLevelsRecyclerView.Invalidate(); // after morestepTime checkbox change multiStepLevel title were not updated without this line
        }

        public void RemoveItem(LevelItem item)
        {
            MultiStepLevelsList.Remove(item);
            NotifyDataSetChanged();
            MethodEditorDynamicallyGeneratedFields.MultiStepLevelsRecyclerView.Invalidate(); // after morestepTime checkbox change multiStepLevel title were not updated without this line
        }

        /// <summary>
        /// Goes through every level of the adapter held in
        /// MethodEditorDynamicallyGeneratedFields.MultiStepRowsRecyclerAdapter and sets ShowItemRow
        /// on the first row whose parameter matches. For the UseTTLSignalOnStartLevel parameter it
        /// also sets the level's TriggerValueOnStart row. That row is shown only if the level's
        /// trigger box is checked and isVisible is true. Example: isVisible false hides both rows
        /// whatever the checkbox state.
        /// </summary>
        public void ShowHideRows(MethodEditorDynamicallyGeneratedFields.enumInput inputParameter, bool isVisible)
        {
            foreach (var level in MethodEditorDynamicallyGeneratedFields.MultiStepRowsRecyclerAdapter.MultiStepLevelsList)
            {
                foreach (var levelInputItem in level.LevelInputRowItems)
                {
                    // Show and Hide the row of the given parameter in every level
                    if (levelInputItem.InputFieldType.Parameter == inputParameter)
                    {
                        levelInputItem.ShowItemRow = isVisible;

                        // Each level is expected to hold one row per parameter, so the search
                        // stops at the first match. Only the trigger row goes on to its digital
                        // output row.
                        if (inputParameter != MethodEditorDynamicallyGeneratedFields.enumInput.UseTTLSignalOnStartLevel) break;

                        // the digital outputs row follows the Use Ttl Signal row of its level
                        ShowHideDigitalLines(levelInputItem.LevelId, levelInputItem.IsTriggerChecked && isVisible);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// levelId indexes the list directly and must be a valid position; an out-of-range value
        /// throws ArgumentOutOfRangeException. Only the first TriggerValueOnStart row of that level
        /// is changed; if the level has none, nothing changes.
        /// </summary>
        public void ShowHideDigitalLines(int levelId, bool isVisible)
        {
            foreach (var levelInputItem in MethodEditorDynamicallyGeneratedFields.MultiStepRowsRecyclerAdapter.MultiStepLevelsList[levelId].LevelInputRowItems)
            {
                if (levelInputItem.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.TriggerValueOnStart)
                {
                    levelInputItem.ShowItemRow = isVisible;
                    return;
                }
            }
        }

        public void ClearItems()
        {
            MultiStepLevelsList.Clear();
            
            NotifyDataSetChanged();
            
            MethodEditorDynamicallyGeneratedFields.MultiStepLevelsRecyclerView.Invalidate(); // after morestepTime checkbox change multiStepLevel title were not updated without this line
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflates the per-level layout without attaching it to the parent, as RecyclerView
            // requires; the holder then looks up the title and the row container.
            return new ItemViewHolder(LayoutInflater.From(parent.Context)!.Inflate(Resource.Layout.MethodItemRow_MultiStepLevelsInputfields, parent, false)!);
        }

        /// <summary>
        /// Each bind rebuilds all input rows of the level from scratch, so widgets and their
        /// handlers are new on every bind.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var myHolder = (ItemViewHolder) holder;

            myHolder.TxtLevelTitle.Text = MultiStepLevelsList[position].LevelTitle ?? ""; // when no Levels Title then ""

            CreateInputRowsForLevel(myHolder, position);
        }

        /// <summary>
        /// Builds two layouts per row item, an input row and an error row, and collects them in
        /// order. Only then does it clear the holder's container and add them. The input row has
        /// three weighted columns. A normal row uses 0.65/0.25/0.1. The i_levels row in
        /// galvanostatic mode uses 0.5/0.25/0.25. The TriggerValueOnStart row uses 0.25/0.75/0.
        /// Each set sums to 1.
        /// </summary>
        public void CreateInputRowsForLevel(ItemViewHolder item, int position)
        {
            LevelItem levelItem = MultiStepLevelsList[position];
            var multiStepRowsResource = levelItem.SettingsInputList;

            // Passed as the first format argument of the limit checkbox label, with "E" or "I" as
            // the second.
            string level = "Proceed";

            // Each flag is read once per bind; a method that is not a Multistep makes these casts
            // throw InvalidCastException.
            var isGalvanostatic = ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).MethodIsGalvanostatic;
            var useLimits = ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).UseLimits;
            var useSelectiveRecord = ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).UseSelectiveRecord;
            var useDigitalOutput =
                ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).UseTriggerOnStart;
            

            var layoutRows = new List<LinearLayout>();


            foreach (var levelInputRow in levelItem.LevelInputRowItems)
            {
                // True only in galvanostatic mode, for a row whose label equals the i_levels
                // label. The test compares label text, so any parameter sharing that label gets
                // the same wider layout.
                var levelTxtLength = isGalvanostatic &&
                    MethodEditorDynamicallyGeneratedFields.InputFieldDic[levelInputRow.InputFieldType.Parameter].Label ==
                                     MethodEditorDynamicallyGeneratedFields.InputFieldDic[MethodEditorDynamicallyGeneratedFields.enumInput.i_levels].Label;

                var isTriggerRow = levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.TriggerValueOnStart;

                // row of the EditText or checkbox
                var inputRow = new LinearLayout(Activity);
                inputRow.Orientation = Orientation.Horizontal;
                var levelTxtRowParam = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent)
                {
                    Weight = levelTxtLength ? 0.5f : isTriggerRow ? 0.25f : 0.65f // = 65% width for InputField
                };

                var layoutInputRowContent = new LinearLayout(Activity);
                layoutInputRowContent.Orientation = Orientation.Horizontal;

                // Limit rows show a checkbox in the label column instead of plain text, so the
                // label itself can be ticked.
                if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMinValue || levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMaxValue)
                {
                    var checkboxLayoutParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    
                    var cbRecordUseLimit = new CheckBox(Activity);
                    // The same 7 and 8 padding, converted with AppSession.PxToDp and rounded, is
                    // used on every text widget so labels, fields and units line up vertically.
                    cbRecordUseLimit.SetPadding(
                        0,
                        Convert.ToInt32(Math.Round(AppSession.PxToDp(7f))),
                        0,
                        Convert.ToInt32(Math.Round(AppSession.PxToDp(8f))));     
                    // Kept on the row item so the checkbox can be reached after binding; it is
                    // replaced by a new one on every bind.
                    levelInputRow.CbUseLimitValue = cbRecordUseLimit;
                    cbRecordUseLimit.Text = string.Format(levelInputRow.InputFieldType.Label, level, isGalvanostatic ? "E" : "I");
                    cbRecordUseLimit.CheckedChange += ((MethodEditorActivity) Activity).InputFieldOnCheckedChanged;
                    
                    layoutInputRowContent.AddView(cbRecordUseLimit, checkboxLayoutParam);
                }
                else
                {
                    var textLabel = new TextView(Activity);
                    var textLabelLayoutParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    textLabel.SetPadding(
                        0,
                        Convert.ToInt32(Math.Round(AppSession.PxToDp(7f))),
                        0,
                        Convert.ToInt32(Math.Round(AppSession.PxToDp(8f))));
                    textLabel.Text = levelInputRow.InputFieldType.Label;

                    layoutInputRowContent.AddView(textLabel, textLabelLayoutParam);
                }

                layoutInputRowContent.Invalidate();

                // row with the EditText or checkbox
                var layoutInputPart = new LinearLayout(Activity);
                layoutInputPart.Orientation = Orientation.Horizontal;
                // The trigger row gives 0.75 of the width to the digital output view; every other
                // row gives 0.25 to its input.
                var layoutInputPartParam = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent)
                {
                    Weight = isTriggerRow ? 0.75f : 0.25f  // = 25% width for True/False checkboxes
                };

                // Records the bind position on the row. ShowHideRows later passes it to
                // ShowHideDigitalLines as the level index.
                levelInputRow.LevelId = position;


                // rows that include the selectDigitalOutput UI
                if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.TriggerValueOnStart)
                {
                    // A zero-size spacer with weight 1 takes the free width of the horizontal
                    // column and pushes the wrap-content digital output view to its end.
                    var whiteSpaceLayout = new LinearLayout(Activity);
                    var whiteSpaceLayoutParam = new LinearLayout.LayoutParams(0, 0)
                    {
                        Weight = 1
                    };
                    layoutInputPart.AddView(whiteSpaceLayout, whiteSpaceLayoutParam);

                    // Built with the application context, not the activity; its value changes go
                    // to the activity's InputFieldOnValueChanged.
                    var selectDigitalOutputUiView = new SelectDigitalOutputUIView(Activity.ApplicationContext);

                    var selectDigitalOutputParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                    // The trigger value is read from Levels at position, and position is passed
                    // on separately.
                    selectDigitalOutputUiView.SetDigitalLinesOutput(((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).Levels[position].TriggerValueOnStart, SelectDigitalOutputUIView.DelayType.Start, AppSession.MethodForEditor, position);

                    levelInputRow.SelectDigitalOutput = selectDigitalOutputUiView;
                    selectDigitalOutputUiView.ValueChanged += ((MethodEditorActivity) Activity).InputFieldOnValueChanged;

                    layoutInputPart.AddView(selectDigitalOutputUiView, selectDigitalOutputParam);
                }

                // rows that include a simple input
                else if (
                    levelInputRow.InputFieldType.DataType == MethodEditorDynamicallyGeneratedFields.InputType.Integer ||
                    levelInputRow.InputFieldType.DataType == MethodEditorDynamicallyGeneratedFields.InputType.Decimal ||
                    levelInputRow.InputFieldType.DataType == MethodEditorDynamicallyGeneratedFields.InputType.String)
                {
                    var inputField = new EditText(Activity);
                    var inputFieldParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    inputField.SetPadding(
                        0,
                        Convert.ToInt32(Math.Round(AppSession.PxToDp(7f))),
                        0,
                        Convert.ToInt32(Math.Round(AppSession.PxToDp(8f))));
                    
                    inputField.SetSingleLine(true);
                    if (levelInputRow.InputFieldType.DataType == MethodEditorDynamicallyGeneratedFields.InputType.Decimal) inputField.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
                    if (levelInputRow.InputFieldType.DataType == MethodEditorDynamicallyGeneratedFields.InputType.Integer) inputField.InputType = InputTypes.ClassNumber;

                    
                    levelInputRow.TextInput = inputField;
                    inputField.TextChanged += ((MethodEditorActivity) Activity).InputFieldOnTextChanged;


       
                    // Registers the field with the shared soft keyboard, which sets InputType
                    // again from the value passed, so the type chosen above is the one kept.
                    AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(inputField, AppSession.MethodEditorActivity,
                        inputField.InputType);

                    layoutInputPart.AddView(inputField, inputFieldParam);
                }

                // rows that include a checkbox
                else if (levelInputRow.InputFieldType.DataType == MethodEditorDynamicallyGeneratedFields.InputType.Bool)
                {
                    // Only RecordLevel and UseTTLSignalOnStartLevel rows load their initial flag
                    // from the level and keep the checkbox on the row item; other Bool rows just
                    // get the checkbox and handler.
                    var checkBox = new CheckBox(Activity);
                    var checkBoxParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                    if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.RecordLevel)
                    {
                        levelInputRow.IsRecordChecked = ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).Levels[position].Record;
                        levelInputRow.CbRecord = checkBox;
                    }

                    if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.UseTTLSignalOnStartLevel) // Row UseTtrigOnStart
                    {
                        levelInputRow.IsTriggerChecked = ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).Levels[position].UseTriggerOnStart;
                        levelInputRow.CbTrigger = checkBox;
                    }
                        

                    checkBox.CheckedChange += ((MethodEditorActivity) Activity).InputFieldOnCheckedChanged;

                    layoutInputPart.AddView(checkBox, checkBoxParam);
                }

                // row contains the units txtView
                layoutInputPart.Invalidate();
                var layoutUnitsView = new LinearLayout(Activity);
                layoutUnitsView.Orientation = Orientation.Horizontal;
                // Unit column: 0.25 for the galvanostatic i_levels row, 0 for the trigger row (no
                // width left for a unit), 0.1 otherwise.
                var layoutUnitsViewParam = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent)
                {
                    Weight = levelTxtLength ? 0.25f : isTriggerRow ? 0f : 0.1f, // units = 25% width for iLevels UNit or 0% for Triggerrow
                };

                var textUnit = new TextView(Activity);
                var textUnitLayoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                textUnit.SetPadding(
                    0,
                    Convert.ToInt32(Math.Round(AppSession.PxToDp(7f))),
                    0,
                    Convert.ToInt32(Math.Round(AppSession.PxToDp(8f))));

                // Limit units follow the opposite quantity of the control mode: V in galvanostatic
                // mode, uA otherwise. Other rows take the unit of their field type.
                if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMinValue || levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMaxValue)
                    textUnit.Text = isGalvanostatic ? "V" : "uA";
                else
                    textUnit.Text = levelInputRow.InputFieldType.Unit;

                levelInputRow.TxtUnitLabel = textUnit;

                layoutUnitsView.AddView(textUnit, textUnitLayoutParams);
                layoutUnitsView.Invalidate();

                // Columns are added in the order label, input, unit, each with its weight, so
                // weights set above only apply from here.
                inputRow.AddView(layoutInputRowContent, levelTxtRowParam);
                inputRow.AddView(layoutInputPart, layoutInputPartParam);
                inputRow.AddView(layoutUnitsView, layoutUnitsViewParam);

                levelInputRow.LayoutItemRow = inputRow;

                // Only these four row kinds get their ShowItemRow set at bind time. Limits follow
                // UseLimits, Record follows UseSelectiveRecord, and the trigger checkbox follows
                // the method's UseTriggerOnStart. The digital output row is shown only when both
                // the method and this level have UseTriggerOnStart true.
                if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMinValue || levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMaxValue)
                    levelInputRow.ShowItemRow = useLimits;
                

                else if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.RecordLevel)
                    levelInputRow.ShowItemRow = useSelectiveRecord;

                
                else if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.UseTTLSignalOnStartLevel) // UseTtrigOnStart
                    levelInputRow.ShowItemRow = useDigitalOutput;

                else if (levelInputRow.InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.TriggerValueOnStart) // TriggerValueOnStart
                    ShowHideDigitalLines(position, 
                        AppSession.MethodForEditor.UseTriggerOnStart 
                        && ((CalnoRen.Techniques.Multistep) AppSession.MethodForEditor).Levels[position].UseTriggerOnStart);


                // add rows to spacing views array, to create an error row next to every levelInputRow
                layoutRows.Add(inputRow);



                
                // ERROR Label View logic START
                var rowErrorLabel = new LinearLayout(Activity);
                // The error row starts hidden and is shown only when the row item already carries
                // error text, so an error survives a rebind.
                rowErrorLabel.Visibility = ViewStates.Gone;
                rowErrorLabel.SetPadding(
                    0,
                    Convert.ToInt32(Math.Round(AppSession.PxToDp(7f))), // OK - so there were 7px above and 8px under the EditText Fields
                    0,
                    Convert.ToInt32(Math.Round(AppSession.PxToDp(8f))));

               

                var layoutLayoutErrLabel = new LinearLayout(Activity);
                var layoutLayoutErrLabelParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);


                var textErrLabel = new TextView(Activity);
                var textErrLabelParam = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                textErrLabel.SetTextColor(Android.Graphics.Color.Red);
                
                levelInputRow.TextViewError = textErrLabel;

                if (!string.IsNullOrEmpty(levelInputRow.ErrorText)) rowErrorLabel.Visibility = ViewStates.Visible ;


                layoutLayoutErrLabel.AddView(textErrLabel, textErrLabelParam);
                rowErrorLabel.AddView(layoutLayoutErrLabel, layoutLayoutErrLabelParam);

                layoutRows.Add(rowErrorLabel);

                // The red label is also added to the shared MultiStepValidationRows list on every
                // bind.
                MethodEditorDynamicallyGeneratedFields.MultiStepValidationRows.Add(textErrLabel);
                // ERROR Label View logic END
            }


            // Clearing first keeps a recycled holder from keeping the rows of the level it showed
            // before.
            item.LayoutRowContent.RemoveAllViews();

            foreach (var row in layoutRows)
            {
                // Every row, input and error alike, gets the same bottom margin of 25 converted
                // with PxToDp.
                var uiRowLayoutParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    BottomMargin = Convert.ToInt32(Math.Round(AppSession.PxToDp(25f)))
                };
                item.LayoutRowContent.AddView(row, uiRowLayoutParam);
            }
        }

        public override int ItemCount => MultiStepLevelsList.Count;

        /// <summary>
        /// Looks up the title and the row container once per inflated view; the null-forgiving
        /// operators only silence warnings, so a missing id shows up later as a
        /// NullReferenceException.
        /// </summary>
        public class ItemViewHolder : RecyclerView.ViewHolder
        {
            public TextView TxtLevelTitle;
            public LinearLayout LayoutRowContent;
            public View _itemView;

            public ItemViewHolder(View itemView) : base(itemView)
            {
                _itemView = itemView;
                TxtLevelTitle = itemView.FindViewById<TextView>(Resource.Id.methodEditorMultiStepLevelTxt)!;

                LayoutRowContent = ItemView.FindViewById<LinearLayout>(Resource.Id.methodMultiStepLevels_relativeLayoutLevelContent)!;

            }
        }
    }
}
