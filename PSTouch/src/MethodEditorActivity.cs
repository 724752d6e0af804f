/*
 * Edits the session's current method, AppSession.MethodForEditor, through an Android screen whose
 * controls read device limits from AppSession.Capabilities and user choices from
 * AppSession.Settings. Spinner ids from getTechniqueIds are the keys under which
 * fillTechniqueNames stores names, so fillTechniqueNames must run before
 * GetSupportedTechniqueNames. Handlers write each control change straight into the method, and the
 * multiplexer and bipot text handlers then call ValidateMethod unless MethodLoading is true.
 * Ignore flags and detached handlers keep programmatic check changes from writing back into the
 * method. The ShowHide methods recompute which sections are visible and are rerun after changes
 * such as the alternating radio toggling.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Core;
using CalnoRen.Data;
using CalnoRen.Techniques.Impedance;
using CalnoRen.Techniques;
using CalnoRen.Plottables;
using CalnoRen.Comm;
using Application = Android.App.Application;
using CalnoRen.Analysis;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using AndroidX.RecyclerView.Widget;
using CalnoRen.CalbeNia.Utils;
using static Android.Content.Res.Resources;
using com.calnoren.pstouch.Controls.Spinner;
#endregion

namespace com.calnoren.pstouch
{
    [Activity(Label = "", MainLauncher = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, HardwareAccelerated = true)]
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        private List<int> CapabSupportedMethods;
        public TextView fileName;

        #region Views
        private ImageView ImgADILogo;

        private Spinner TechniqueSpinner;
        private ArrayAdapter<string> TechniqueArrayAdapter;
        private bool IgnoreTechniqueSelected;
        /// <summary>
        /// Typed as AppSession.TechniqueIds, which is a different enum from the Method.TechniqueIds
        /// that getTechniqueIds switches on.
        /// </summary>
        private AppSession.TechniqueIds SelectedTechnique;
        private TextView PeakSettingsTitle;
        private TextView LabelMinPeakWidth;
        private TextView LabelMinPeakHeight;

        private Switch SwitchStirrerOnOff;

        /// <summary>
        /// Starts as None. The extra-value code shown here writes
        /// AppSession.MethodForEditor.ExtraValueMsk rather than this field.
        /// </summary>
        public ExtraValueMask ExtraValueMsk = ExtraValueMask.None;
        public CurrentRange AppliedCurrentRange = null;

        private CheckBox CbRecordAux;
        private CheckBox CbRecordCE;
        private CheckBox CbRecordBiPot;
        private CheckBox CbRecordRE;
        private CheckBox CbRecordiWE;
        private RangeSpinner SpRecordiWE;
        private Button BtnInvertMultiplexerChannels;

        private RadioButton RadioConsecutive;
        private RadioButton RadioAlternating;
        private RadioButton RadioNoMultiplexer;
        /// <summary>
        /// Stays null until the channel checkboxes exist, which is why every multiplexer radio
        /// handler checks it before iterating.
        /// </summary>
        private List<CheckBox> ListMuxChannelCheckBoxes = null;
        /// <summary>
        /// Mirrors which of the three multiplexer radios is checked. Each radio handler sets it
        /// only when its own radio becomes checked.
        /// </summary>
        public enumMultiplexerSetting MultiPlexerSetting = enumMultiplexerSetting.No_Multiplexer;
        /// <summary>
        /// These settings checkboxes and the radios in MuxUnselWERadio are disabled for
        /// No_Multiplexer and enabled for both Consecutive and Alternating.
        /// </summary>
        private List<CheckBox> MuxSettingsCheckboxes = new List<CheckBox>();
        private List<RadioButton> MuxUnselWERadio = new List<RadioButton>();

        private RadioGroup RadioGrpBiPotPotentialMode;
        private RadioButton RadioOffsetPotential;
        private RadioButton RadioFixedPotential;
        private EditText SetBiPotPotential;
        private TextView SetBiPotPotentialValidation;
        private Button BtnSetBiPotPotential;

        /// <summary>
        /// Indexed by the bipot range spinner's SelectedItemPosition, so its order must match the
        /// spinner items one to one, and its count must cover every position.
        /// </summary>
        private List<CalnoRen.CurrentRange> SupportedBiPotRanges;

        private Spinner Spinner_smooth_level;
        private bool IgnoreSmoothLevelSelected = false;
        #endregion

        /// <summary>
        /// While true, the multiplexer radio handlers and the bipot potential text handler update
        /// state but skip ValidateMethod.
        /// </summary>
        private bool _methodLoading = false;
        public bool MethodLoading
        {
            get => _methodLoading;
            set
            {
                _methodLoading = value;
            }
        }

        private List<int> SupportedTechniques;
        private List<CurrentRange> SupportedRanges;
        private List<PotentialRange> SupportedERanges;

        /// <summary>
        /// Keys are the spinner ids produced by getTechniqueIds, not the enum values. For example,
        /// CyclicVoltammetry is stored under 1.
        /// </summary>
        private Dictionary<int, string> _techniqueNames = new Dictionary<int, string>();

        private Views.RangeSeekBar<CurrentRange> RangeSeekBar;
        private Views.RangeSeekBar<PotentialRange> RangeESeekBar;
        public CurrentRange CurrentRangeMin;
        public CurrentRange CurrentRangeMax;
        public PotentialRange PotentialRangeMin;
        public PotentialRange PotentialRangeMax;

        /// <summary>
        /// Set to true around the loop in RadioAlternatingOnCheckedChange that forces every channel
        /// checkbox on.
        /// </summary>
        bool IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;

        private List<View> AnalyteTableInputs = new List<View>();
        private List<View> PeaksTableInputs = new List<View>();
        private int AnalysisTablesColumns = 1;
        private int PeakTablesColumns = 1;
        bool IgnoreAnalysisInputFieldOnTextChanged = false;
        bool IgnoreConcentrationUnitSelected = false;

        public List<AnalyteTableItem> AnalyteTableItems = new List<AnalyteTableItem>();
        public List<PeakTableItem> PeakTableItems = new List<PeakTableItem>();

        int AnalyteTableCurrentIndex = 0;
        int AnalyteTableCurrentIndexMax = 5;

        int PeakTableCurrentIndex = 0;
        int PeakTableCurrentIndexMax = 4;

        private List<RadioButton> RadioGroupDetermination = new List<RadioButton>();
        private List<RadioButton> RadioGroupAnalytes = new List<RadioButton>();
        private List<RadioButton> RadioGroupPeaks = new List<RadioButton>();

        private Method.RangingTypes RangingType;

        /// <summary>
        /// Keeps the order of SupportedTechniques. Every id in that list, apart from a skipped 13,
        /// must be a key in _techniqueNames, or the indexer throws KeyNotFoundException.
        /// </summary>
        private List<string> GetSupportedTechniqueNames()
        {
            List<string> supportedTechniqueNames = new List<string>();
            foreach (int supportedTechnique in SupportedTechniques)
            {
                // Technique 13 is listed only on a galvanostat. SupportedTechniques gets 13 under
                // the same condition, so list position N here stays aligned with
                // SupportedTechniques[N], and the ItemSelected handler relies on that.
                if (AppSession.Capabilities.IsGalvanostat || supportedTechnique != 13)
                    supportedTechniqueNames.Add(_techniqueNames[supportedTechnique]);
            }
            return supportedTechniqueNames;
        }

        /// <summary>
        /// The method's notes are overwritten on every keystroke, so the method always holds the
        /// full current text of the field.
        /// </summary>
        private void TxtNotesOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            AppSession.MethodForEditor.Notes = ((EditText)sender).Text;
        }

        /// <summary>
        /// The label text comes from the Name of the auxiliary input type deserialized from the
        /// stored AuxInputTypeSelected setting.
        /// </summary>
        public void SetRecordAuxLabel()
        {
            CbRecordAux.Text = "Record " + CalnoRen.AuxInput.AuxiliaryInputType.Deserialize(AppSession.Settings.AuxInputTypeSelected).Name;
        }

        /// <summary>
        /// Maps a method technique to its spinner id. OCP returns -1 when the device is not a
        /// galvanostat, and unlisted techniques also return -1, which matches no name key.
        /// </summary>
        private int getTechniqueIds(Method.TechniqueIds technique)
        {
            // Ids 2 and 12 are never returned, so the ids run 0, 1, 3 to 11 and 13 to 19.
            // LinearSweepPotentiometry gives 14, and ImpedimetricGstatMethod gives 18, even though
            // both cases sit after MixedMode.
            switch (technique)
            {
                case Method.TechniqueIds.LinearSweep:
                    return 0;
                case Method.TechniqueIds.CyclicVoltammetry:
                    return 1;
                case Method.TechniqueIds.ACVoltammetry:
                    return 3;
                case Method.TechniqueIds.DifferentialPulse:
                    return 4;
                case Method.TechniqueIds.SquareWave:
                    return 5;
                case Method.TechniqueIds.NormalPulse:
                    return 6;
                case Method.TechniqueIds.AmperometricDetection:
                    return 7;
                case Method.TechniqueIds.MultistepAmperometry:
                    return 8;
                case Method.TechniqueIds.FastAmperometry:
                    return 9;
                case Method.TechniqueIds.PulsedAmpDetection:
                    return 10;
                case Method.TechniqueIds.MultiplePulseAmperometry:
                    return 11;
                case Method.TechniqueIds.Potentiometry:
                    return AppSession.Capabilities.IsGalvanostat ? 13 : -1;
                case Method.TechniqueIds.MultistepPotentiometry:
                    return 15;
                case Method.TechniqueIds.ChronoPotStripping:
                    return 16;
                case Method.TechniqueIds.ImpedimetricMethod:
                    return 17;
                case Method.TechniqueIds.MixedMode:
                    return 19;
                case Method.TechniqueIds.LinearSweepPotentiometry:
                    return 14;
                case Method.TechniqueIds.ImpedimetricGstatMethod:
                    return 18;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this must run once on an empty dictionary.
        /// The keys must match getTechniqueIds.
        /// </summary>
        private void fillTechniqueNames()
        {
            // Every enum value is visited. Values with no case add nothing, and each name is
            // Method.FromTechniqueNumber of the enum's integer value, turned into a string.
            // Potentiometry is added under 13 whatever the device, and GetSupportedTechniqueNames
            // filters it out later.
            foreach (Method.TechniqueIds technique in System.Enum.GetValues(typeof(Method.TechniqueIds)))
            {
                switch (technique)
                {
                    case Method.TechniqueIds.LinearSweep:
                        _techniqueNames.Add(0, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.CyclicVoltammetry:
                        _techniqueNames.Add(1, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.ACVoltammetry:
                        _techniqueNames.Add(3, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.DifferentialPulse:
                        _techniqueNames.Add(4, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.SquareWave:
                        _techniqueNames.Add(5, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.NormalPulse:
                        _techniqueNames.Add(6, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.AmperometricDetection:
                        _techniqueNames.Add(7, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.MultistepAmperometry:
                        _techniqueNames.Add(8, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.FastAmperometry:
                        _techniqueNames.Add(9, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.PulsedAmpDetection:
                        _techniqueNames.Add(10, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.MultiplePulseAmperometry:
                        _techniqueNames.Add(11, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.Potentiometry:
                        _techniqueNames.Add(13, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.MultistepPotentiometry:
                        _techniqueNames.Add(15, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.ChronoPotStripping:
                        _techniqueNames.Add(16, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.ImpedimetricMethod:
                        _techniqueNames.Add(17, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.MixedMode:
                        _techniqueNames.Add(19, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.LinearSweepPotentiometry:
                        _techniqueNames.Add(14, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                    case Method.TechniqueIds.ImpedimetricGstatMethod:
                        _techniqueNames.Add(18, Method.FromTechniqueNumber((int)technique).ToString());
                        break;
                }
            }
        }

        private void ImgADILogoOnClick(object sender, EventArgs e)
        {
            // An ActionView intent with CategoryBrowsable hands the fixed address to whichever app
            // handles it, normally a browser.
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.AddCategory(Intent.CategoryBrowsable);
            intent.SetData(Android.Net.Uri.Parse("https://embed.example"));
            StartActivity(intent);
        }

        public void DisplayADILogo(bool isDisplayed)
        {
            ImgADILogo.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Callers must await this for the MUX8R2 case, because MultiplexerChannels is set only
        /// after the device read completes. The MUX8 and MUX16 cases finish without awaiting
        /// anything.
        /// </summary>
        public async Task ApplySettingsMultiplexer()
        {
            // Fixed models set 8 or 16 channels. Auto asks the connected device, or assumes 8
            // while disconnected. Any other model leaves the channel count unchanged.
            switch ((MuxModel)AppSession.Settings.MultiplexerModel)
            {
                case MuxModel.MUX8:
                    AppSession.Settings.MultiplexerChannels = 8;
                    break;
                case MuxModel.MUX16:
                    AppSession.Settings.MultiplexerChannels = 16;
                    break;
                case MuxModel.MUX8R2:

                    // The connected path takes the device's own count, while the disconnected path
                    // falls back to 8.
                    int noMuxChannels;
                    if (AppSession.IsConnected)
                    {
                        // Reads the mux info before NumMuxChannels is used, so the count comes
                        // from the device.
                        await AppSession.Comm.Run(async c => await c.ClientConnection.ReadMuxInfoAsync());
                        noMuxChannels = AppSession.Capabilities.NumMuxChannels;
                    }
                    else
                        noMuxChannels = 8;
                    AppSession.Settings.MultiplexerChannels = noMuxChannels;
                    break;
            }
        }

        /// <summary>
        /// When this radio becomes checked, it disables every channel and multiplexer setting
        /// control, so the method keeps its channel selection but the user cannot edit it.
        /// </summary>
        private void RadioNoMultiplexerOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (args.IsChecked)
            {
                // Unchecking the other two radios raises their handlers with IsChecked false,
                // which only reset the invert button.
                RadioConsecutive.Checked = RadioAlternating.Checked = false;

                MultiPlexerSetting = enumMultiplexerSetting.No_Multiplexer;

                if (ListMuxChannelCheckBoxes != null)
                    foreach (CheckBox checkBox in ListMuxChannelCheckBoxes)
                        checkBox.Enabled = false;

                foreach (CheckBox checkBox in MuxSettingsCheckboxes)
                    checkBox.Enabled = false;

                foreach (RadioButton radioBtn in MuxUnselWERadio)
                    radioBtn.Enabled = false;

                if (MethodLoading == false)
                    ValidateMethod();
            }
            // Runs on both checked and unchecked events. Switching from one radio to another
            // therefore resets the invert button once from each handler that fires.
            ResetBtnInvertMultiplexerChannels();
        }

        /// <summary>
        /// Unlike alternating mode, consecutive mode only enables the channel checkboxes. It keeps
        /// whatever channels were already checked, so the user can pick a subset.
        /// </summary>
        private void RadioConsecutiveOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (args.IsChecked)
            {
                // Keeps the three multiplexer radios mutually exclusive by hand, since they sit in
                // separate layouts.
                RadioNoMultiplexer.Checked = RadioAlternating.Checked = false;

                MultiPlexerSetting = enumMultiplexerSetting.Consecutive;

                if (ListMuxChannelCheckBoxes != null)
                    foreach (CheckBox checkBox in ListMuxChannelCheckBoxes)
                        checkBox.Enabled = true;

                foreach (CheckBox checkBox in MuxSettingsCheckboxes)
                    checkBox.Enabled = true;

                foreach (RadioButton radioBtn in MuxUnselWERadio)
                    radioBtn.Enabled = true;

                if (MethodLoading == false)
                    ValidateMethod();
            }
            ResetBtnInvertMultiplexerChannels();
        }
        private void RadioAlternatingOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {

            if (args.IsChecked)
            {
                RadioNoMultiplexer.Checked = RadioConsecutive.Checked = false;
                // Inverting channels is disabled in alternating mode because every channel must
                // stay selected.
                BtnInvertMultiplexerChannels.Enabled = false;
                // Uses the same background resource that BtnSetBiPotPotentialOnClick applies on a
                // Down event.
                BtnInvertMultiplexerChannels.SetBackgroundResource(2131230883);

                MultiPlexerSetting = enumMultiplexerSetting.Alternating;

                // The ignore flag stops the channel handlers from reacting while all channels are
                // forced on and written to the method directly.
                IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;
                if (ListMuxChannelCheckBoxes != null)
                    for (int i = 0; i < AppSession.Settings.MultiplexerChannels; i++)
                    {
                        ListMuxChannelCheckBoxes[i].Checked = true;
                        ListMuxChannelCheckBoxes[i].Enabled = true;
                        // Written directly because the ignore flag suppresses the channel checkbox
                        // handlers that would otherwise record the change.
                        AppSession.MethodForEditor.UseMuxChannel[i] = true;
                    }
                IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;

                foreach (CheckBox checkBox in MuxSettingsCheckboxes)
                    checkBox.Enabled = true;

                foreach (RadioButton radioBtn in MuxUnselWERadio)
                    radioBtn.Enabled = true;

                // Alternating mode records no extra values. The extra-data section is hidden by
                // ShowHideRecordExtraDataSettings below.
                AppSession.MethodForEditor.ExtraValueMsk = ExtraValueMask.None;

                if (MethodLoading == false)
                    ValidateMethod();
            }
            // Runs for unchecked events too. Leaving alternating mode reruns
            // ShowHideRecordExtraDataSettings, whose condition includes !RadioAlternating.Checked,
            // so the extra-data section can reappear.
            ResetBtnInvertMultiplexerChannels();
            ShowHideRecordExtraDataSettings();
        }

        /// <summary>
        /// Validates on every keystroke, so the error text and the button's enabled state track the
        /// field as it is typed.
        /// </summary>
        private void OnSetBiPotPotentialTextChanged(object sender, TextChangedEventArgs e)
        {
            if (MethodLoading == false)
                ValidateMethod();
        }

        /// <summary>
        /// Returns true when the entry is invalid, either unparsable or outside the device limits.
        /// The limits themselves are accepted. For example, with limits −1 and 1, a value of 1
        /// passes and 1.01 fails.
        /// </summary>
        private bool ValidateBiPotPotential()
        {
            bool isValidate = false;

            float value;
            // float.TryParse without a culture argument uses the current culture, so whether a
            // comma or a period is the decimal separator depends on the device locale.
            if (float.TryParse(SetBiPotPotential.Text, out value))
            {
                if (AppSession.Capabilities.MinPotentialBipot > value || value > AppSession.Capabilities.MaxPotentialBipot)
                {
                    isValidate = true;
                    SetBiPotPotentialValidation.Text = "BiPot potential value must be between " + AppSession.Capabilities.MinPotentialBipot + " and " + AppSession.Capabilities.MaxPotentialBipot;
                }
                else
                {
                    isValidate = false;
                    SetBiPotPotentialValidation.Text = "";
                    ((LinearLayout)SetBiPotPotentialValidation.Parent).Visibility = ViewStates.Gone;
                    BtnSetBiPotPotential.Enabled = true;
                }
            }
            else
            {
                SetBiPotPotentialValidation.Text = "Please enter a valid value for BiPot potential";
                isValidate = true;
            }

            if (isValidate == true)
            {
                ((LinearLayout)SetBiPotPotentialValidation.Parent).Visibility = ViewStates.Visible;
                BtnSetBiPotPotential.Enabled = false;
            }

            return isValidate;
        }

        /// <summary>
        /// Only the method is null-checked. The spinner position is used as an index into
        /// SupportedBiPotRanges as is.
        /// </summary>
        private void OnSpinnerBiPotCRChanged(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (AppSession.MethodForEditor != null)
                AppSession.MethodForEditor.BiPotCR = SupportedBiPotRanges[((Spinner)sender).SelectedItemPosition];
        }

        /// <summary>
        /// Handled on touch, not click. The background changes with the press state, and the
        /// potential is stored only on release. Unparsable text leaves the method's value
        /// unchanged.
        /// </summary>
        private void BtnSetBiPotPotentialOnClick(object sender, View.TouchEventArgs e)
        {
            // Down, Move and Up are tested independently, and other actions change nothing.
            if (e.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(2131230883);
            }
            if (e.Event.Action == MotionEventActions.Move)
            {
                ((Button)sender).SetBackgroundResource(2131230879);
            }
            if (e.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(2131230879);
                
                // The entry is not checked against the device limits here. Those limits are
                // checked only in ValidateBiPotPotential, which disables this button when they are
                // broken.
                float value;
                if (float.TryParse(SetBiPotPotential.Text, out value))
                {
                    AppSession.MethodForEditor.BiPotPotential = value;
                }
            }
        }

        /// <summary>
        /// The mode is written on every change of the radio group, with no validation step
        /// afterwards.
        /// </summary>
        private void OnRadioGrpBiPotPotentialModeChanged(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // Any checked id other than the offset radio stores FixedVoltage, never the _r2
            // variant.
            AppSession.MethodForEditor.BipotModePS = e.CheckedId == RadioOffsetPotential.Id ? Method.EnumCalnoRenBipotMode.offset : Method.EnumCalnoRenBipotMode.constant;
        }

        private void SessionManager_MethodForMeasurementChanged(object sender, EventArgs e)
        {
            // The editor reloads in full whenever the session reports that the method for
            // measurement changed.
            LoadMethod(true);
        }

        /// <summary>
        /// The activity declares orientation and screen-size changes itself, so it is not
        /// recreated. The tables have to be resized and refilled here.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            // Android requires the base call. Resizing runs before refilling so that both tables
            // are filled at the new size.
            base.OnConfigurationChanged(newConfig);
            ResizeAnalysisTables();
            FillTableAnalytes();
            FillTablePeaks();
        }

        protected override void OnResume()
        {
            // Scientific mode always hides both views. Analytical mode shows them and collapses
            // all sections only when the second view is not already visible, so the collapse
            // happens on the change of mode and not on every resume.
            if (AppSession.AppMode == enumAppMode.Scientific)
            {
                FindViewById(2131296567).Visibility = ViewStates.Gone;
                FindViewById(2131296568).Visibility = ViewStates.Gone;
            }
            else if (AppSession.AppMode == enumAppMode.Analytical && FindViewById(2131296568).Visibility != ViewStates.Visible)
            {
                FindViewById(2131296567).Visibility = ViewStates.Visible;
                FindViewById(2131296568).Visibility = ViewStates.Visible;
                CollapseAll(false, true);
            }

            if (AppSession.MethodForEditor != null)
            {
                // Refreshed because another screen may have renamed or replaced the method file.
                fileName.Text = System.IO.Path.GetFileName(AppSession.MethodForEditor.MethodFilename);
            }
            // The base call comes after the views and file name have been updated.
            base.OnResume();
        }

        public override void OnBackPressed()
        {
            // A back press first only closes an open soft keyboard. A second press is handed to
            // the Parent activity that embeds this one.
            if (AppSession.SoftKeyboard.KeyBoardOpened)
            {
                AppSession.SoftKeyboard.CloseSoftKeyboard(base.FindViewById<FrameLayout>(2131296708));
            }
            else
            {
                base.Parent.OnBackPressed();
            }
        }

        public void ShowHideDeviceStorageSettings()
        {
            // The layouts are looked up again on each call rather than kept in fields.
            LinearLayout LayoutDeviceStorage = (LinearLayout)FindViewById(2131296586);
            LinearLayout LayoutRunMode = (LinearLayout)FindViewById(2131296587);
            TextView Label2 = (TextView)FindViewById(2131296659);

            // Storage settings need both device storage and a method that can use it. The detail
            // layout opens only if its header shows the expanded "-" marker.
            if (AppSession.Capabilities.SupportsStorage && AppSession.MethodForEditor.SupportsDeviceStorage(AppSession.Capabilities))
            {
                LayoutRunMode.Visibility = ViewStates.Visible;
                // Showing the run-mode row never expands the detail layout by itself. The header's
                // text decides whether the detail layout opens.
                if (Label2.Text.StartsWith("-"))
                {
                    LayoutDeviceStorage.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                //hide settings
                LayoutDeviceStorage.Visibility = ViewStates.Gone;
                LayoutRunMode.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// onConnect chooses where the checkbox states come from. With true they come from the
        /// device check, and with the default false they come from the method's mask.
        /// </summary>
        public void ShowHideRecordExtraDataSettings(bool onConnect = false)
        {
            LinearLayout LayoutRecordExtraData = base.FindViewById<LinearLayout>(2131296624);
            LinearLayout ExtraDataExpandedDesc = base.FindViewById<LinearLayout>(2131296623);
            TextView MethodEditorCollapsibleRecordExtraDataDesc = (TextView)FindViewById(2131296683);

            // Handlers are detached so the programmatic check changes below do not write back into
            // the method. They are re-attached at the end.
            CbRecordAux.CheckedChange -= RecordExtraDataOnCheckedChange;
            CbRecordCE.CheckedChange -= RecordExtraDataOnCheckedChange;
            CbRecordBiPot.CheckedChange -= RecordExtraDataOnCheckedChange;
            CbRecordRE.CheckedChange -= RecordExtraDataOnCheckedChange;
            CbRecordiWE.CheckedChange -= RecordExtraDataOnCheckedChange;

            // All five boxes start unchecked. On the non-connect path only Aux, CE and BiPot are
            // restored, so RE and iWE stay cleared.
            ClearRecordExtraValuesUI();
            // The section is shown only if the method is supported, multiple extra values are
            // allowed, at least one extra value is offered for this method, and alternating is
            // off.
            if (AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor) && AppSession.Capabilities.SupportsMultipleExtraValues
                && Enum<ExtraValueMask>.GetFlagCount(AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor))>0
                && !RadioAlternating.Checked)
            {
                LayoutRecordExtraData.Visibility = ViewStates.Visible;
                ((LinearLayout)CbRecordAux.Parent).Visibility = AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.AuxInput) ? ViewStates.Visible : ViewStates.Gone;
                ((LinearLayout)CbRecordCE.Parent).Visibility = AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.CEPotential) ? ViewStates.Visible : ViewStates.Gone;
                ((LinearLayout)CbRecordBiPot.Parent).Visibility = AppSession.IsConnected && AppSession.AppMode == enumAppMode.Scientific && AppSession.Capabilities.BiPotPresent && AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.BipotPotential) ? ViewStates.Visible : ViewStates.Gone;
                ((LinearLayout)CbRecordRE.Parent).Visibility = AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.PotentialExtraRE) ? ViewStates.Visible : ViewStates.Gone;
                ((LinearLayout)CbRecordiWE.Parent).Visibility = AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.CurrentExtraWE) ? ViewStates.Visible : ViewStates.Gone;

                if (MethodEditorCollapsibleRecordExtraDataDesc.Text.StartsWith("-"))
                {
                    ExtraDataExpandedDesc.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                // Hiding the section also hides the expanded description, so a later show depends
                // again on the header's marker.
                LayoutRecordExtraData.Visibility = ViewStates.Gone;
                ExtraDataExpandedDesc.Visibility = ViewStates.Gone;
            }

            // On connect, the device's support decides the checkbox state through
            // VerifyMultipleExtraValuesSupport instead of the method mask.
            if (onConnect)
            {
                IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;

                VerifyMultipleExtraValuesSupport();
            }
            else
            {
                // A flag counts only when the device allows multiple extra values, even if the
                // method mask has it set.
                CbRecordAux.Checked = AppSession.Capabilities.SupportsMultipleExtraValues && AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.AuxInput);
                CbRecordCE.Checked = AppSession.Capabilities.SupportsMultipleExtraValues && AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.CEPotential);
                CbRecordBiPot.Checked = AppSession.Capabilities.SupportsMultipleExtraValues && AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.BipotPotential);

                // This is called explicitly because the handlers are still detached, so the
                // checkbox changes above raised no RecordExtraDataOnCheckedChange.
                RecordExtraDataToMethod();
            }

            // Each call removes these handlers before adding them again, so repeated calls keep a
            // single subscription per checkbox.
            CbRecordAux.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordCE.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordBiPot.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordRE.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordiWE.CheckedChange += RecordExtraDataOnCheckedChange;
        }
        /// <summary>
        /// Clears the extra-value checkboxes by view id, without going through the fields.
        /// </summary>
        private void ClearRecordExtraValuesUI()
        {
            FindViewById<CheckBox>(2131296473).Checked = false;
            FindViewById<CheckBox>(2131296471).Checked = false;
            FindViewById<CheckBox>(2131296474).Checked = false;
            FindViewById<CheckBox>(2131296472).Checked = false;
            FindViewById<CheckBox>(2131296475).Checked = false;
        }
    }
}
