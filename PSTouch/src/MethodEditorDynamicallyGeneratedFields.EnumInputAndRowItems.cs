/*
 * Defines the parameter enumeration for the method editor and the row models behind mixed-mode
 * stage rows and multi-step level rows. Each row model keeps its state in plain fields: text,
 * error text, spinner position, checkbox flags and a digital output value. It binds to whichever
 * Android view is currently assigned through a property setter, which unhooks the old view, copies
 * the stored state into the new view, and then hooks the new view so later user edits flow back
 * into the fields. The fields, not the views, are what outlive a rebinding. StageItem removes
 * itself through the static mixed-mode adapter on a short tap, and a LevelInputItem's trigger
 * checkbox asks the static multi-step adapter to show or hide digital lines for its LevelId.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using com.calnoren.pstouch.Controls.Spinner;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Techniques;
using static CalnoRen.Techniques.MixedMode;
using Color = Android.Graphics.Color;
using Object = System.Object;
using View = Android.Views.View;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// Parameters the editor can build fields for; StageInputItem uses these values as keys
        /// into InputFieldDic to find default text. The members have implicit values counted from
        /// zero, so inserting one shifts the numeric value of every member after it.
        /// </summary>
        public enum enumInput
        {
            Sensor,
            Sample,
            ConditioningPotential,
            ConditioningTime,
            DepositionPotential,
            DepositionTime,
            EquilibrationTime,
            CellOnAfterMeasurement,
            StandbyPotential,
            StandbyTime,
            BeginPotential,
            EndPotential,
            StepPotential,
            DcPotential,
            PulsePotentialAD,
            PulsePotential,
            PulseTime,
            PulseTimeF,
            Scanrate,
            PulseAmplitude,
            Frequency,
            SineWaveAmplitude,
            Vtx1Potential,
            Vtx2Potential,
            nScans,
            nEqScans,
            IStripUnit,
            MeasurementTime,
            Potential,
            EqPotentialFA,
            IntervalTime,
            IntervalTimeF,
            RunTime,
            tMode,
            Current,
            E1,
            E2,
            E3,
            t1,
            t2,
            t3,
            nCycles,
            nSteps,
            E_levels,
            i_levels,
            t_levels,
            OCP,
            RecordAux,
            RecordBiPot,
            MeasureIForwardReverse,
            VersusOCP,
            OCPStabilityCriterion,
            OCPMaxOCPTime,
            ScanType,
            FreqType,
            Eac,
            SamplingTime,
            MinFrequency,
            MaxFrequency,
            FixedFrequency,
            nFrequencies,
            RecordPt1000,
            PretreatEachFreqMeas,
            PretreatEachScan,
            MaxEqTime,
            LimitMinValue,
            LimitMaxValue,
            UseLimits,
            PolyStatMode,
            UseStirrer,
            OverrideACcoupled,
            OverrideHSTAB,
            OverrideSensitivity,
            MeasureDCcurrent,
            PretLimitMinValue,
            PretLimitMaxValue,
            UseSelectiveRecord,
            RecordLevel,
            Filter,
            OverrideFilter,
            IStripValue,
            nAvgScans,

          
            //	Mixed mode specific
            None,
            AddStage,
            Stage,
            EdcVsPrevious,
            IAppliedVsPrevious,
            PGStatMode,
            SelectedPotentiostatChannel,

            /* not in device */
            Level,
            UseTriggerOnEquil,
            UseTriggerOnStart,
            UseTriggerOnDelay,
            TriggerValueOnEquil,
            TriggerValueOnStart,
            TriggerValueOnDelay,
            TriggerDelayPeriod,

            UseTTLSignalOnStartLevel,
            OverrideSetERange,
            AppliedCurrentRange,
            ScanrateG,
            BeginCurrent,
            EndCurrent,
            StepCurrent,
            DCCurrent,
            Iac,
            GEquilibrationTime
        }
    }

    /// <summary>
    /// One mixed-mode stage: a title, its input rows, the parameters the stage offers, and a delete
    /// image whose touch events remove the stage from the mixed-mode adapter.
    /// </summary>
    public class StageItem
    {
        public string StageTitle;
        public List<StageInputItem> StageInputRowItems;

        public MethodEditorDynamicallyGeneratedFields.enumInput SelectedMode;
        public List<MethodEditorDynamicallyGeneratedFields.enumInput> SettingsInputList = new List<MethodEditorDynamicallyGeneratedFields.enumInput>();


        public EnumMixedModeStageType StageType;

        private ImageView _imgDeleteStage;
        /// <summary>
        /// Swapping the image moves the touch handler from the old view to the new one, so one
        /// image never carries two copies of it; assigning null only detaches.
        /// </summary>
        public ImageView ImgDeleteStage {
            get => _imgDeleteStage;
            set
            {
                if (_imgDeleteStage != null)
                {
                    _imgDeleteStage.Touch -= ImgDeleteStageOnTouch;
                }
                _imgDeleteStage = value;
                if (_imgDeleteStage != null)
                {
                    _imgDeleteStage.Touch += ImgDeleteStageOnTouch; 
                }
            }
        }

        /// <summary>
        /// Track time between Button_Down and Button_Up to detect a long pressed
        /// </summary>
        private System.DateTime BtnDeleteLastPressedTime = System.DateTime.Now;

        public StageItem() { }
        /// <summary>
        /// The constructor assigns the backing field and subscribes once through the getter; the
        /// parameterless constructor leaves the image and StageInputRowItems null.
        /// </summary>
        public StageItem(Activity activity, string stageTitle, List<MethodEditorDynamicallyGeneratedFields.enumInput> settingsInputList)
        {
            this.StageTitle = stageTitle;
            this.SettingsInputList = settingsInputList;
            _imgDeleteStage = new ImageView(activity);
            ImgDeleteStage.Touch += ImgDeleteStageOnTouch;
            StageInputRowItems = new List<StageInputItem>();
        }

        /// <summary>
        /// Down stores the press time and Up compares against it; for example, Down then Up 300 ms
        /// later removes the stage, while Up after 800 ms returns. Every other action is ignored.
        /// </summary>
        private void ImgDeleteStageOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                BtnDeleteLastPressedTime = System.DateTime.Now;
                return;
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                //only delete when press is shorter than 500ms
                if ((System.DateTime.Now - BtnDeleteLastPressedTime).TotalMilliseconds > 500)
                    return;

                // The handler is detached before removal so further touches on the same image
                // cannot request another removal of this stage.
                ImgDeleteStage.Touch -= ImgDeleteStageOnTouch;
                MethodEditorDynamicallyGeneratedFields.MixedModeRowsRecyclerAdapter.RemoveItem(this);
            }
        }
    }


    /// <summary>
    /// One input row inside a stage; it holds its value, error text, spinner position and checkbox
    /// flags so they survive the row's views being replaced.
    /// </summary>
    public class StageInputItem
    {
        //To track view Type
        public MethodEditorDynamicallyGeneratedFields.enumInput InputType;

        private EditText _textInput;
        /// <summary>
        /// Rebinding the same EditText returns early so its TextChanged handler is not added twice.
        /// The stored text is written before subscribing, so that programmatic write is not
        /// reported back into EditTextValue.
        /// </summary>
        public EditText TextInput
        {
            get => _textInput;
            set
            {
                if (_textInput == value) return; //avoid set events multiple times

                if (_textInput != null)
                {
                    //Remove click listener from last edittext item
                    TextInput.TextChanged -= TextInputOnTextChanged;
                }

                _textInput = value;
                if (_textInput != null)
                {
                    //Set edit text value
                    TextInput.Text = EditTextValue;

                    //Reassign to new edittext item
                    TextInput.TextChanged += TextInputOnTextChanged;
                } 
            }
        }

        private TextView _textViewError;
        /// <summary>
        /// A newly bound error view immediately shows the stored ErrorText, so a message set while
        /// no view was attached is not lost.
        /// </summary>
        public TextView TextViewError
        {
            get => _textViewError;
            set
            {
                if (_textViewError == value) return;

                _textViewError = value;

                if (_textViewError != null)
                    TextViewError.Text = ErrorText;
            }
        }

        private RangeSpinner _crSpinner;
        /// <summary>
        /// There is no same-instance check here, but the remove-then-add order still leaves exactly
        /// one ItemSelected handler on the spinner.
        /// </summary>
        public RangeSpinner CRSpinner
        {
            get => _crSpinner;
            set
            {
                if (_crSpinner != null)
                {
                    _crSpinner.ItemSelected -= CRSpinnerOnItemSelected;
                }
                _crSpinner = value;
                if (_crSpinner != null)
                {
                    // The selection is restored before ItemSelected is attached. A -1 position
                    // left from the constructor is replaced by the default range's index first.
                    if (SelectedSpinnerItemPosition < 0 && _crSpinner.Ranges != null)
                        SelectedSpinnerItemPosition = _crSpinner.Ranges.IndexOf(MethodEditorDynamicallyGeneratedFields.DefaultSelectedCR);
                    // If Ranges is null, or the default range is not in it, the position stays -1
                    // and is passed to SetSelection unchanged.
                    _crSpinner.SetSelection(SelectedSpinnerItemPosition);
                    _crSpinner.ItemSelected += CRSpinnerOnItemSelected; 
                }
            }
        }

        /// <summary>
        /// The spinner position is stored, and PreviousSelectedAppliedCR is looked up in the static
        /// SupportedAppliedRanges at that index rather than in the spinner's own Ranges.
        /// </summary>
        private void CRSpinnerOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SelectedSpinnerItemPosition = e.Position;
            PreviousSelectedAppliedCR = MethodEditorDynamicallyGeneratedFields.SupportedAppliedRanges[SelectedSpinnerItemPosition];
        }

        //To display error message befor adding  
        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                if (TextViewError != null)
                {
                    TextViewError.Text = value;
                }
            }
        }
        /// <summary>
        /// Every edit is copied into EditTextValue, which is what later rebindings write back into
        /// a fresh EditText.
        /// </summary>
        private void TextInputOnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            //Track all value Changes
            EditTextValue = e.Text.ToString(); 
        }
        //Value item
        public string EditTextValue;
        public string _errorText;
        //CR spinner Input
        public int SelectedSpinnerItemPosition;
        //for differential mode
        public CurrentRange PreviousSelectedAppliedCR;

        //checkbox isPrevious
        public bool IsPreviousEIChecked;
        private CheckBox _cbPrevious;
        /// <summary>
        /// The stored flag is applied before the handler is attached, so restoring the checkbox
        /// does not trigger a write back into IsPreviousEIChecked.
        /// </summary>
        public CheckBox CbPrevious
        {
            get => _cbPrevious;
            set
            {
                if (_cbPrevious != null)
                {
                    _cbPrevious.CheckedChange -= CbPreviousOnCheckedChange;
                }

                _cbPrevious = value;
                if (_cbPrevious != null)
                {
                    _cbPrevious.Checked = IsPreviousEIChecked;
                    _cbPrevious.CheckedChange += CbPreviousOnCheckedChange; 
                }
            }
        }
        private void CbPreviousOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            IsPreviousEIChecked = e.IsChecked;
        }

        //checkbox use limit
        public bool IsUseLimitvalue;
        private CheckBox _cbUseLimitValue;
        /// <summary>
        /// Same rebinding pattern as CbPrevious, keeping IsUseLimitvalue as the lasting state of
        /// the limit checkbox.
        /// </summary>
        public CheckBox CbUseLimitValue
        {
            get => _cbUseLimitValue;
            set
            {
                if (_cbUseLimitValue != null)
                {
                    _cbUseLimitValue.CheckedChange -= CbUseLimitValueOnCheckedChange;
                }
                _cbUseLimitValue = value;
                if (_cbUseLimitValue != null)
                {
                    _cbUseLimitValue.Checked = IsUseLimitvalue;
                    _cbUseLimitValue.CheckedChange += CbUseLimitValueOnCheckedChange;
                }
            }
        }
        private void CbUseLimitValueOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            IsUseLimitvalue = e.IsChecked;
        }

        /// <summary>
        /// The two "vs previous" inputs only get a checkbox flag, so their EditTextValue stays
        /// null. Every other input type takes its default text from InputFieldDic. A Current row
        /// also starts with a spinner position, and a limit row starts with its limit checkbox
        /// unchecked.
        /// </summary>
        public StageInputItem(MethodEditorDynamicallyGeneratedFields.enumInput inputType)
        {
            InputType = inputType;

            //if new StageItem
            if (inputType == MethodEditorDynamicallyGeneratedFields.enumInput.EdcVsPrevious || inputType == MethodEditorDynamicallyGeneratedFields.enumInput.IAppliedVsPrevious)
            {
                IsPreviousEIChecked = false;
            }
            else
            {
                EditTextValue = MethodEditorDynamicallyGeneratedFields.InputFieldDic[inputType].DefaultValue;

                if (inputType == MethodEditorDynamicallyGeneratedFields.enumInput.Current)
                {
                    // CRSpinner is always null inside the constructor, so this always yields -1.
                    // The default position is resolved when a spinner is bound.
                    SelectedSpinnerItemPosition = CRSpinner != null && CRSpinner.Ranges != null ? CRSpinner.Ranges.IndexOf(MethodEditorDynamicallyGeneratedFields.DefaultSelectedCR) : -1;
                }
                else if(inputType == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMinValue || inputType == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMaxValue)
                {
                    IsUseLimitvalue = false;
                }
            }
            // No error view is bound yet, so this only sets the stored text to empty.
            ErrorText = "";
        }
    }




    /// <summary>
    /// One multi-step level: a title, its input rows, and the InputField descriptors it offers,
    /// rather than bare enumeration values as in StageItem. The parameterless constructor leaves
    /// LevelInputRowItems null.
    /// </summary>
    public class LevelItem
    {
        public string LevelTitle;
        public List<LevelInputItem> LevelInputRowItems;
        public List<MethodEditorDynamicallyGeneratedFields.InputField> SettingsInputList = new List<MethodEditorDynamicallyGeneratedFields.InputField>();

        public LevelItem() { }

        public LevelItem(Activity activity, string levelTitle, List<MethodEditorDynamicallyGeneratedFields.InputField> settingsInputList)
        {
            this.LevelTitle = levelTitle;
            this.SettingsInputList = settingsInputList;

            //init textInput List
            LevelInputRowItems = new List<LevelInputItem>();
        }
    }




    /// <summary>
    /// One input row inside a level. Besides text, error text and a limit flag, it tracks record
    /// and trigger checkboxes, a digital output value and the visibility of its digital-output
    /// layout.
    /// </summary>
    public class LevelInputItem
    {
        //new Level Id
        public int LevelId;

        //To track view Type
        public MethodEditorDynamicallyGeneratedFields.InputField InputFieldType;

        //value
        private EditText _textInput;
        /// <summary>
        /// Same rebinding as StageInputItem.TextInput: same-instance rebinds return early, and the
        /// stored text is written before the TextChanged handler is attached.
        /// </summary>
        public EditText TextInput
        {
            get => _textInput;
            set
            {
                if (_textInput == value) return; //avoid set events multiple times

                if (_textInput != null)
                {
                    //Remove click listener from last edittext item
                    TextInput.TextChanged -= TextInputOnTextChanged;
                }
                
                _textInput = value;
                if (_textInput != null)
                {
                    //Set edit text value
                    TextInput.Text = EditTextValue;

                    //Reassign to new edittext item
                    TextInput.TextChanged += TextInputOnTextChanged;
                } 
            }
        }


        private TextView _textViewError;
        /// <summary>
        /// A newly bound error view shows the stored ErrorText immediately.
        /// </summary>
        public TextView TextViewError
        {
            get => _textViewError;
            set
            {
                if (_textViewError == value) return;

                _textViewError = value;

                if (_textViewError != null)
                    TextViewError.Text = ErrorText;
            }
        }
        //To display error message befor adding  
        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                if (TextViewError != null)
                {
                    TextViewError.Text = value;
                }
            }
        }
        private void TextInputOnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            //Track all value Changes
            EditTextValue = e.Text.ToString();
        }
        //Value item
        public string EditTextValue;
        public string _errorText;

        //checkbox record
        public bool IsRecordChecked;
        private CheckBox _cbRecord;
        /// <summary>
        /// The stored record flag is applied before subscribing, so restoring the checkbox state
        /// does not write back through CbRecordOnCheckedChange.
        /// </summary>
        public CheckBox CbRecord
        {
            get => _cbRecord;
            set
            {
                if (_cbRecord != null)
                {
                    _cbRecord.CheckedChange -= CbRecordOnCheckedChange;
                }

                _cbRecord = value;
                if (_cbRecord != null)
                {
                    _cbRecord.Checked = IsRecordChecked;
                    _cbRecord.CheckedChange += CbRecordOnCheckedChange; 
                }
            }

        }
        private void CbRecordOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            IsRecordChecked = e.IsChecked;
        }


        private LinearLayout _layoutItemRow;
        /// <summary>
        /// Any newly assigned layout is made visible regardless of ShowItemRow; a hidden state only
        /// takes effect when ShowItemRow is set after the layout is bound.
        /// </summary>
        public LinearLayout LayoutItemRow
        {
            get => _layoutItemRow;
            set
            {
                if (_layoutItemRow == value) return;

                _layoutItemRow = value;
                LayoutItemRow.Visibility = ViewStates.Visible;
            }
        }

        //checkbox trigger
        public bool IsTriggerChecked;
        private CheckBox _cbTrigger;
        /// <summary>
        /// Same rebinding pattern as CbRecord; restoring IsTriggerChecked happens before the
        /// handler is attached, so binding a view does not call ShowHideDigitalLines.
        /// </summary>
        public CheckBox CbTrigger
        {
            get => _cbTrigger;
            set
            {
                if (_cbTrigger != null)
                {
                    _cbTrigger.CheckedChange -= CbTriggerOnCheckedChange;
                }

                _cbTrigger = value;
                if (_cbTrigger != null)
                {
                    _cbTrigger.Checked = IsTriggerChecked;
                    _cbTrigger.CheckedChange += CbTriggerOnCheckedChange; 
                }
            }
        }
        /// <summary>
        /// Stores the flag and then has the multi-step adapter show or hide the digital output
        /// lines that belong to this row's LevelId.
        /// </summary>
        private void CbTriggerOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            IsTriggerChecked = e.IsChecked;

            MethodEditorDynamicallyGeneratedFields.MultiStepRowsRecyclerAdapter.ShowHideDigitalLines(LevelId, e.IsChecked);
        }

        private SelectDigitalOutputUIView _selectDigitalOutput;

        /// <summary>
        /// The new view receives the stored DigitalOutputValue before its ValueChanged handler is
        /// attached, so the restore is not echoed back.
        /// </summary>
        public SelectDigitalOutputUIView SelectDigitalOutput
        {
            get => _selectDigitalOutput;
            set
            {
                // The previous view is unhooked first, so each view carries at most one handler
                // from this row.
                if (_selectDigitalOutput != null)
                {
                    _selectDigitalOutput.ValueChanged -= SelectDigitalOutputOnValueChanged;
                }
                _selectDigitalOutput = value;
                if (_selectDigitalOutput != null)
                {
                    _selectDigitalOutput.Value = DigitalOutputValue;
                    _selectDigitalOutput.ValueChanged += SelectDigitalOutputOnValueChanged;
                }
            }
        }
        /// <summary>
        /// The value is read back from the view that raised the event.
        /// </summary>
        private void SelectDigitalOutputOnValueChanged(object sender, System.EventArgs e)
        {
            //Track all value Changes
            DigitalOutputValue = (sender as SelectDigitalOutputUIView).Value;
        }


        /// <summary>
        /// Starts at zero, and that is the value a newly bound digital output view receives until
        /// the user changes it.
        /// </summary>
        public int DigitalOutputValue;

        //indication to show/hide DigitalControl per Row
        private bool _showItemRow;
        /// <summary>
        /// The flag is stored even with no layout bound. With a layout, true shows it and false
        /// uses Gone, which also removes the row from the layout space.
        /// </summary>
        public bool ShowItemRow
        {
            get { return _showItemRow; }
            set
            {
                _showItemRow = value;
                if (LayoutItemRow != null)
                {
                    LayoutItemRow.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        //checkbox use limit
        public bool IsUseLimitvalue;
        private CheckBox _cbUseLimitValue;
        /// <summary>
        /// Same rebinding pattern as the other checkboxes, restoring IsUseLimitvalue before
        /// subscribing.
        /// </summary>
        public CheckBox CbUseLimitValue
        {
            get => _cbUseLimitValue;
            set
            {
                if (_cbUseLimitValue != null)
                {
                    _cbUseLimitValue.CheckedChange -= CbUseLimitValueOnCheckedChange;
                }
                _cbUseLimitValue = value;
                if (_cbUseLimitValue != null)
                {
                    _cbUseLimitValue.Checked = IsUseLimitvalue;
                    _cbUseLimitValue.CheckedChange += CbUseLimitValueOnCheckedChange;
                }
            }
        }
        private void CbUseLimitValueOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            IsUseLimitvalue = e.IsChecked;
        }
     
        private TextView _txtUnitLabel;
        /// <summary>
        /// Only the reference is kept; nothing from this row is written into the label.
        /// </summary>
        public TextView TxtUnitLabel
        {
            get => _txtUnitLabel;
            set
            {
                if (_txtUnitLabel == value) return;

                _txtUnitLabel = value;
            }
        }


        /// <summary>
        /// Defaults are fixed here, not read from InputFieldDic. A RecordLevel row starts with the
        /// record box checked and null text. An E_levels row starts with "0", and every other row,
        /// for example i_levels or t_levels, starts with "1"; limit rows also start with the limit
        /// box unchecked.
        /// </summary>
        public LevelInputItem(MethodEditorDynamicallyGeneratedFields.InputField inputFieldType)
        {
            //Set defalut values
            InputFieldType = inputFieldType;
            if (InputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.RecordLevel)
            {
                IsRecordChecked = true;
            }
            else
            {
                EditTextValue = inputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.E_levels ? "0": "1";

                if (inputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMinValue || inputFieldType.Parameter == MethodEditorDynamicallyGeneratedFields.enumInput.LimitMaxValue)
                {
                    IsUseLimitvalue = false;
                }

            }
            // Starts every level row with an empty error message; no error view exists yet, so
            // only the stored text changes.
            ErrorText = "";
        }
    }


}
