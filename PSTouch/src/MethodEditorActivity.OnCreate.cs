/*
 * Builds the method editor screen when Android creates the activity, then loads the current method
 * into it. OnCreate sets the layout and registers the instance on the shared AppSession. It fills
 * the technique name table, attaches the soft keyboard to typed fields and finds each view,
 * hooking its change, click or touch handler. It also fills the spinners and hides rows that start
 * out unused. After awaiting the multiplexer settings it collapses the sections, runs the analysis
 * setup, subscribes to method changes and finally calls LoadMethod. Small helpers compare a range
 * against the stored minimum or maximum, and two nested row types hold analyte and peak values as
 * display strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Core;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using static Android.Resource;
using CalnoRen.Comm;

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Three multiplexer modes in declared order, so their underlying values are 0, 1 and 2.
        /// </summary>
        public enum enumMultiplexerSetting { No_Multiplexer, Consecutive, Alternating };

        /// <summary>
        /// Because this is async void, Android regains control at the first await that does not
        /// finish at once. Everything after ApplySettingsMultiplexer then runs later on the UI
        /// context, including the scroll-to-top and help handlers, CollapseAll and LoadMethod.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            // Android requires the base call before any other activity work.
            base.OnCreate(bundle);

            // Must come before every FindViewById below; without the inflated layout those lookups
            // return null.
            SetContentView(Resource.Layout.method_editor_activity);

            // Publishes this instance on the shared session so other code can reach the open
            // editor.
            AppSession.MethodEditorActivity = this;

            ImgADILogo = FindViewById<ImageView>(Resource.Id.ImgADILogo);
            // Passes whether the current capabilities object is of that particular capabilities
            // type; AppSession.Capabilities is dereferenced directly further down, so it must
            // already be set.
            DisplayADILogo(AppSession.Capabilities is EmStatPicoCapabilities);

            ImgADILogo.Click += ImgADILogoOnClick;

            fileName = FindViewById<TextView>(Resource.Id.FileName);

            FindViewById<EditTextExtended>(Resource.Id.TxtNotes).TextChanged += TxtNotesOnTextChanged;

            fillTechniqueNames();

            // The Contains checks stop a key already put in by fillTechniqueNames from being added
            // a second time. Key 2 is added only when the device supports offline measurements;
            // key 12 is always ensured.
            if (AppSession.Capabilities.SupportsOfflineMeasurements && !_techniqueNames.Keys.Contains(2))
            {
                _techniqueNames.Add(2, "Fast Cyclic Voltammetry");
            }

            if (!_techniqueNames.Keys.Contains(12))
            {
                _techniqueNames.Add(12, "Open Circuit Potentiometry");
            }

            // Copy resource file.
            AppSession.MainActivity.CopyEISSettingsResource();

            // Each field gets an input type matching its value: multiline text for notes and
            // unsigned decimals for the two times. Signed decimals are used for potentials, so
            // -0.5 can be typed, and plain whole numbers for the relax time.
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditTextExtended>(Resource.Id.TxtNotes), this, InputTypes.TextFlagMultiLine);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.DeviceSettingsET_TimeT), this, InputTypes.ClassNumber|InputTypes.NumberFlagDecimal);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.DeviceSettingsET_EquilibrationT), this, InputTypes.ClassNumber|InputTypes.NumberFlagDecimal);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.ET_PretreatmentBeforeMeasurementhPot), this, InputTypes.ClassNumber|InputTypes.NumberFlagSigned|InputTypes.NumberFlagDecimal);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.PostMeasurementSettingsST_RelaxTime), this, InputTypes.ClassNumber);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.TechniqueSettingsET_BiPotPotential), this, InputTypes.ClassNumber|InputTypes.NumberFlagSigned|InputTypes.NumberFlagDecimal);

            // These lists start empty each time the activity is created.
            SupportedTechniques = new List<int>();
            SupportedRanges = new List<CurrentRange>();

            SupportedERanges = new List<PotentialRange>();

            TechniqueSpinner = FindViewById<Spinner>(Resource.Id.TechniqueSettingsSelectTechnique);
            TechniqueSpinner.Adapter = TechniqueArrayAdapter;
            TechniqueSpinner.ItemSelected += OnTechniqueSelected;

            // Each section title row toggles its own section through a separate handler.
            FindViewById<LinearLayout>(Resource.Id.GeneralSettingsTitleLayout).Click += GeneralSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.PretreatmentSettingsTitleLayout).Click += PretreatmentSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.TechniqueSettingsTitleLayout).Click += TechniqueSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.DeviceSettingsTitleLayout).Click += DeviceStorageTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.PostMeasurementSettingsTitleLayout).Click += PostmeasurementSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.StirrerSettingsTitleLayout).Click += StirrerSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.BipotSettingsTitleLayout).Click += BipotSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.RecordExtraDataSettingsTitleLayout).Click += RecordExtraDataSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.MultiplexerSettingsTitleLayout).Click += MultiplexerSettingsTitleOnClick;
            FindViewById<LinearLayout>(Resource.Id.AnalysisSettingsTitleLayout).Click += AnalysisSettingsTitleOnClick;

            // Each extra-data checkbox row is hidden at start, and all of these boxes share one
            // change handler. The cast requires the checkbox's parent in the layout to be a
            // LinearLayout, otherwise an InvalidCastException is thrown.
            CbRecordAux = FindViewById<CheckBox>(Resource.Id.RecordExtraDataSettingsCB_Aux);
            // Sets the aux label before the row is hidden and its handler attached, so the label
            // change does not go through the handler.
            SetRecordAuxLabel();
            ((LinearLayout)CbRecordAux.Parent).Visibility = ViewStates.Gone;
            CbRecordAux.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordBiPot = FindViewById<CheckBox>(Resource.Id.RecordExtraDataSettingsCB_BiPot);
            ((LinearLayout)CbRecordBiPot.Parent).Visibility = ViewStates.Gone;
            CbRecordBiPot.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordCE = FindViewById<CheckBox>(Resource.Id.RecordExtraDataSettingsCB_CE);
            ((LinearLayout)CbRecordCE.Parent).Visibility = ViewStates.Gone;
            CbRecordCE.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordRE = FindViewById<CheckBox>(Resource.Id.RecordExtraDataSettingsCB_RE);
            ((LinearLayout)CbRecordRE.Parent).Visibility = ViewStates.Gone;
            CbRecordRE.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordiWE = FindViewById<CheckBox>(Resource.Id.RecordExtraDataSettingsCB_iWE);
            ((LinearLayout)CbRecordiWE.Parent).Visibility = ViewStates.Gone;
            CbRecordiWE.CheckedChange += RecordExtraDataOnCheckedChange;
            // The iWE current range spinner reports a chosen range through its own event rather
            // than ItemSelected.
            SpRecordiWE = FindViewById<Controls.Spinner.RangeSpinner>(Resource.Id.RecordExtraDataSettingsiWEspinner);
            SpRecordiWE.CurrentRangeSelected += RecordExtraValueiWECRChanged;

            FindViewById<Switch>(Resource.Id.DeviceSettingsSwitch_OnDeviceSaveOnOff).CheckedChange += SaveOnDeviceOnCheckedChange;

            FindViewById<CheckBox>(Resource.Id.DeviceSettingsCBoxCell).CheckedChange += CellOnOnCheckedChange;

            // These potential and time fields all share InputFieldOnTextChanged.
            FindViewById<EditText>(Resource.Id.ET_PretreatmentBeforeMeasurementhPot).TextChanged += InputFieldOnTextChanged;
            FindViewById<EditText>(Resource.Id.textViewStandbyPot).TextChanged += InputFieldOnTextChanged;
            FindViewById<EditText>(Resource.Id.textViewStandbyTime).TextChanged += InputFieldOnTextChanged;

            FindViewById<CheckBox>(Resource.Id.PretreatmentAnalysisSettingsCB_SpecifiedPeriod).CheckedChange += ForSpecifiedPeriodOnCheckedChange;

            FindViewById<EditText>(Resource.Id.PostMeasurementSettingsST_RelaxTime).TextChanged += InputFieldOnTextChanged;

            FindViewById<LinearLayout>(Resource.Id.PeakSettingsTitleLayout).Click += PeakSettingsTitleOnClick;

            // Kept as fields, so the peak title and the two minimum labels can be changed after
            // setup.
            PeakSettingsTitle = FindViewById<TextView>(Resource.Id.PeakSettingsET_PeakSettingsTitle);
            LabelMinPeakWidth = FindViewById<TextView>(Resource.Id.PeakSettingsLabelMinPeakMinWidth);
            LabelMinPeakHeight = FindViewById<TextView>(Resource.Id.PeakSettingsLabelMinPeakHeight);

            ((LinearLayout)FindViewById<TextView>(Resource.Id.PeakSettingsLabelMinWidth).Parent).Visibility = ViewStates.Gone; //hide deprecated min peak width variable
            ((LinearLayout)FindViewById<TextView>(Resource.Id.PeakSettingsET_MinPeakSeparation).Parent).Visibility = ViewStates.Gone;
            ((LinearLayout)FindViewById<TextView>(Resource.Id.PeakSettingsET_MinPeakSearch).Parent).Visibility = ViewStates.Gone; //hide deprecated parameter (will always show as min peak search size set to 0)

            FindViewById<EditText>(Resource.Id.DeviceSettingsET_TimeT).TextChanged += InputFieldOnTextChanged;
            FindViewById<EditText>(Resource.Id.DeviceSettingsET_EquilibrationT).TextChanged += InputFieldOnTextChanged;

            // Smoothing levels come from a string array resource, shown with the platform's simple
            // item and drop-down layouts.
            Spinner_smooth_level = FindViewById<Spinner>(Resource.Id.PeakSettingsSP_Smoothness);
            var adapterSL = Android.Widget.ArrayAdapter.CreateFromResource(this, Resource.Array.smoothing_Settingsarray, Android.Resource.Layout.SimpleSpinnerItem);

            adapterSL.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            Spinner_smooth_level.Adapter = adapterSL;
            Spinner_smooth_level.ItemSelected += SpinnerSmoothLevelOnItemSelected;

            var scrollView1 = FindViewById<ScrollView>(Resource.Id.ScrollView1);
            // Subscribing to Touch takes over the event, so the handler forwards it to
            // OnTouchEvent to keep scrolling working. Before that it hides the select-mode menu
            // and closes an open soft keyboard, which is done against the dummy frame layout.
            scrollView1.Touch += (sender, args) =>
            {
                if (AppSession.MainActivity.SelectModeMenuVisible)
                {
                    AppSession.MainActivity.HideSelectModeMenu();
                }
                if (AppSession.SoftKeyboard.KeyBoardOpened)
                {
                    AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<FrameLayout>(Resource.Id.EditTextDummyLayout));
                }
                ((ScrollView)sender).OnTouchEvent(args.Event);
            };

            // START: Setting up the UI 

            SwitchStirrerOnOff = FindViewById<Switch>(Resource.Id.StirrerSettingsSwitchOnOff);
            SwitchStirrerOnOff.CheckedChange += StirrerOnOffOnCheckedChange;


            // This button reacts to the Touch event, so its handler sees each touch event and not
            // a single click.
            BtnSetBiPotPotential = FindViewById<Button>(Resource.Id.TechniqueSettingsSetDCPotBtn);
            BtnSetBiPotPotential.Touch += BtnSetBiPotPotentialOnClick;

            // The validation message row starts hidden with empty text.
            SetBiPotPotentialValidation = FindViewById<TextView>(Resource.Id.TechniqueSettingsET_BiPotPotentialValidation);
            ((LinearLayout)SetBiPotPotentialValidation.Parent).Visibility = ViewStates.Gone;
            SetBiPotPotentialValidation.Text = "";

            SetBiPotPotential = FindViewById<EditText>(Resource.Id.TechniqueSettingsET_BiPotPotential);
            SetBiPotPotential.TextChanged += OnSetBiPotPotentialTextChanged;

            // The radio group is watched as a whole; the two buttons are kept so the mode can be
            // read or set elsewhere.
            RadioGrpBiPotPotentialMode = FindViewById<RadioGroup>(Resource.Id.TechniqueSettingsBiPotModeRadioGrp);
            RadioFixedPotential = FindViewById<RadioButton>(Resource.Id.TechniqueSettingsBiPotModeRadioFixedPot);
            RadioOffsetPotential = FindViewById<RadioButton>(Resource.Id.TechniqueSettingsBiPotModeRadioOffsetPot);

            RadioGrpBiPotPotentialMode.CheckedChange += OnRadioGrpBiPotPotentialModeChanged;

            // Bipot current ranges come from the device capabilities, and their names fill the
            // spinner in the same order.
            SupportedBiPotRanges = AppSession.Capabilities.SupportedBipotRanges;
            var adapterBiPotCR = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedBiPotRanges));
            adapterBiPotCR.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            var spinnerBipotCR = FindViewById<Spinner>(Resource.Id.TechniqueSetttingsBiPotCRSpinner);
            spinnerBipotCR.Adapter = adapterBiPotCR;
            // Moves the spinner to the last range in the list before the change handler is
            // attached.
            if (spinnerBipotCR.Count >= spinnerBipotCR.SelectedItemPosition)
            {
                spinnerBipotCR.SetSelection(spinnerBipotCR.Count - 1);
            }
            spinnerBipotCR.ItemSelected += OnSpinnerBiPotCRChanged;

            // The three mode radios each have their own handler, while the channel checkboxes and
            // unselected-WE radios below all just call ValidateMethod.
            BtnInvertMultiplexerChannels = FindViewById<Button>(Resource.Id.MuxSettingsInvertWEButton);
            BtnInvertMultiplexerChannels.Touch += BtninvertmultiplexersettingsOnTouch;
            RadioAlternating = FindViewById<RadioButton>(Resource.Id.RadioAlternating);
            RadioConsecutive = FindViewById<RadioButton>(Resource.Id.RadioConsecutive);
            RadioNoMultiplexer = FindViewById<RadioButton>(Resource.Id.RadioNoMultiplexerSettings);

            RadioNoMultiplexer.CheckedChange += RadioNoMultiplexerOnCheckedChange;
            RadioConsecutive.CheckedChange += RadioConsecutiveOnCheckedChange;
            RadioAlternating.CheckedChange += RadioAlternatingOnCheckedChange;

            // Checkboxes are appended in channel order 3, 2, 1, so code that reads
            // MuxSettingsCheckboxes by position sees that order.
            var checkbox = (CheckBox)FindViewById(Resource.Id.MuxSettingsCBoxChannel3);
            checkbox.CheckedChange += (sender, args) => { ValidateMethod(); };
            MuxSettingsCheckboxes.Add(checkbox);

            checkbox = (CheckBox)FindViewById(Resource.Id.MuxSettingsCBoxChannel2);
            checkbox.CheckedChange += (sender, args) => { ValidateMethod(); };
            MuxSettingsCheckboxes.Add(checkbox);

            checkbox = (CheckBox)FindViewById(Resource.Id.MuxSettingsCBoxChannel1);
            checkbox.CheckedChange += (sender, args) => { ValidateMethod(); };
            MuxSettingsCheckboxes.Add(checkbox);

            // Only the channel 3 and channel 2 radios are added, in that order.
            var radiobutton = (RadioButton)FindViewById(Resource.Id.MuxSettingsUnselWERadioChannel3);
            radiobutton.CheckedChange += (sender, args) => { ValidateMethod(); };
            MuxUnselWERadio.Add(radiobutton);

            radiobutton = (RadioButton)FindViewById(Resource.Id.MuxSettingsUnselWERadioChannel2);
            radiobutton.CheckedChange += (sender, args) => { ValidateMethod(); };
            MuxUnselWERadio.Add(radiobutton);

            // The electrode connection boxes and the unselected-WE radios revalidate the method the same way.
            FindViewById<CheckBox>(Resource.Id.checkbox_connect_se_to_we).CheckedChange += (sender, args) => { ValidateMethod(); };
            FindViewById<CheckBox>(Resource.Id.checkbox_ce_ce_re).CheckedChange += (sender, args) => { ValidateMethod(); };
            FindViewById<CheckBox>(Resource.Id.checkbox_common_ce_re).CheckedChange += (sender, args) => { ValidateMethod(); };
            FindViewById<RadioButton>(Resource.Id.radio_unseleted_electrodes_REasSE).CheckedChange += (sender, args) => { ValidateMethod(); };
            FindViewById<RadioButton>(Resource.Id.RadioGround).CheckedChange += (sender, args) => { ValidateMethod(); };
            FindViewById<RadioButton>(Resource.Id.radio_unseleted_electrodes_SEtoRE).CheckedChange += (sender, args) => { ValidateMethod(); };

            // Everything from here on runs only after the multiplexer settings have been applied.
            await ApplySettingsMultiplexer();

            // The scroll-to-top image may be missing from the layout; when it is absent, no
            // handler is attached.
            if (FindViewById<ImageView>(Resource.Id.ImgScrollToTop) != null)
            {
                FindViewById<ImageView>(Resource.Id.ImgScrollToTop).Touch += (sender, args) =>
                {
                    scrollView1.SmoothScrollTo(0, 0);
                };
            }

            // This image opens help through a Touch handler.
            FindViewById<ImageView>(Resource.Id.ImageView1widget31).Touch += BtnHelpOnTouch;
            // END: Setting up the UI

            CollapseAll(false, false);

            // After the sections are collapsed, the select-mode menu is hidden and the analysis
            // part of the screen is set up.
            AppSession.MainActivity.HideSelectModeMenu();
            OnCreateAnalysis();

            // Subscribed before LoadMethod, so a method change raised from then on reaches this
            // editor.
            AppSession.SessionManager.MethodForMeasurementChanged += SessionManager_MethodForMeasurementChanged;

            LoadMethod(true);
        }

        /// <summary>
        /// These four helpers compare a range with the stored minimum or maximum using the type's
        /// == operator.
        /// </summary>
        private bool IsCurrentRangeMin(CurrentRange a)
        {
            return a == CurrentRangeMin;
        }

        private bool IsCurrentRangeMax(CurrentRange a)
        {
            return a == CurrentRangeMax;
        }

        private bool IsPotentialRangeMin(PotentialRange a)
        {
            return a == PotentialRangeMin;
        }
        private bool IsPotentialRangeMax(PotentialRange a)
        {
            return a == PotentialRangeMax;
        }

        /// <summary>
        /// One analyte table row stored as display strings.
        /// </summary>
        public class AnalyteTableItem
        {
            public string Name = "";
            public string SolutionNumber = "";
            public string Concentration = "";
            public string Step1 = "";
            public string Step2 = "";
            public string Step3 = "";
            public string Step4 = "";
            /// <summary>
            /// Numbers are turned into text with ToString under the current culture, so a
            /// concentration of 0.5 may become "0,5" where a comma is the decimal sign. A null name
            /// stays null, replacing the empty default.
            /// </summary>
            public AnalyteTableItem(string name, int solutionNumber, double concentration, double step1, double step2, double step3, double step4)
            {
                Name = name;
                SolutionNumber = solutionNumber.ToString();
                Concentration = concentration.ToString();
                Step1 = step1.ToString();
                Step2 = step2.ToString();
                Step3 = step3.ToString();
                Step4 = step4.ToString();
            }
        }
        /// <summary>
        /// One peak table row; the potentials are display strings, while Auto stays a bool.
        /// </summary>
        public class PeakTableItem
        {
            public string Name = "";
            public string EPeak = "";
            public bool Auto = true;
            public string ELeft = "";
            public string ERight = "";

            /// <summary>
            /// The float potentials are converted with ToString under the current culture, in the
            /// same way as in AnalyteTableItem.
            /// </summary>
            public PeakTableItem(string name, float ePeak, bool auto, float eLeft, float eRight)
            {
                Name = name;
                EPeak = ePeak.ToString();
                Auto = auto;
                ELeft = eLeft.ToString();
                ERight = eRight.ToString();
            }
        }
    }
}
