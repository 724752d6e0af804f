/*
 * An Android settings screen that loads the shared AppSession settings into its views and writes
 * each user change straight back. OnCreate sets up the power-line frequency radios, the plot
 * buffer spinner and the tips, sound and analytics switches. It then runs the aux,
 * multiplexer/stirrer, autosave and recovery initialisers in turn. Each initialiser finds its
 * views, fills them from AppSession.Settings and attaches handlers, and whether a view is filled
 * before or after its handler is attached decides which handlers fire at startup. MUX8R2
 * multiplexer options live in the static Mux8R2Settings object and are saved, and sent to a
 * connected instrument, only in OnBackPressed. Folder browsing goes through FolderPickerActivity
 * and comes back in OnActivityResult, routed by the intent action string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CalnoRen;
using CalnoRen.AuxInput;
using static CalnoRen.Method;
using CalnoRen.DataFiles;
using CalnoRen.Comm;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.CalbeNia.Utils;

namespace com.calnoren.pstouch
{
    [Activity(Label = "", MainLauncher = false, Icon = "@drawable/ic_launcher", ConfigurationChanges = 
        ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/AppThemePhone", WindowSoftInputMode = SoftInput.StateHidden)]
    public class SettingsActivity : Activity
    {
        /// <summary>
        /// Shared by every instance. It is rebuilt from the serialized
        /// AppSession.Settings.Mux8R2Settings string at setup and whenever MUX8R2 is selected,
        /// edited in place by the checkbox and radio handlers, and turned back into a string only
        /// in OnBackPressed.
        /// </summary>
        public static MuxSettings Mux8R2Settings;
        /// <summary>
        /// Shown when the stored autosave prefix is null or empty.
        /// </summary>
        string DefaultAutoSavePrefix = "autosave";
        /// <summary>
        /// Worked out on each access, so it follows AppSession.CurrentDirectory; for example, a
        /// current directory of /data/files gives /data/files/Autosave.
        /// </summary>
        string DefaultAutoSaveDirectory { get { return AppSession.CurrentDirectory + "/Autosave"; } }
        string DefaultRecoveryDirectory { get { return AppSession.CurrentDirectory + "/Recovery"; } }

        /// <summary>
        /// Cleared by the first plot buffer spinner selection event, so that event does not
        /// overwrite the stored canvas factor.
        /// </summary>
        bool FirstLoad = true;

        private Button BtnChangeAux;
        private TextView txtAuxSelected;
        private CheckBox CbShowAuxStatusbar;

        private RadioButton Radio50Hertz;
        private RadioButton Radio60Hertz;
        /// <summary>
        /// Lets ProcessRadioButtonClick uncheck the other frequency button itself, so only one of
        /// the two stays checked.
        /// </summary>
        private List<RadioButton> RadioGroupPowerGrid;

        private RadioGroup RadioGroupMuxModels;
        private RadioButton RadioMux8, RadioMux16, RadioMux8R2;
        private LinearLayout Mux8R2DefaultSettingsUI;
        CheckBox CbSenseToWE;
        CheckBox CbConnectRECE;
        CheckBox CbCommonCERE;
        List<CheckBox> Mux8R2SettingsCheckboxes;

        private RadioGroup RadioGroupUnselectedWE;
        private RadioButton RadioBtnDisconnectWE;
        private RadioButton RadioBtnWEtoGND;

        // Autosave
        private LinearLayout LayoutAutosaveContent = null;
        private CheckBox CbAutoSave;
        private EditText TxtAutoSavePrefix;
        public EditText TxtAutoSaveFilePath;
        private Button BtnAutoSaveLocationBrowse;
        private TextView LblAutosaveFolderValidation;
        private Button BtnSetColumnsEIS;
        private LinearLayout LayoutSetEISColumnsButtonContainer;
        private Button BtnEISColumnsSave;
        private Button BtnEISColumnsCancel;
        private CheckBox CbAutoSaveSeparateCurves;
        private CheckBox CbPSTraceFormat;
        private CheckBox CbCSVFormat;

        // AutoSave Recovery
        private CheckBox CbAutoSaveRecovery = null;
        private LinearLayout LayoutRecoverySettingsContent = null;
        public EditText TxtRecoveryFilePath;
        private TextView LblRecoveryFolderValidation;
        private Button BtnRecoveryLocationBrowse;
        private Spinner SpinnerRecoveryInterval;
        /// <summary>
        /// Holds the values 1 to 60, so spinner position i shows the value i + 1.
        /// </summary>
        private List<int> RecoveryIntervalList;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.settings);
            // Registers this instance and points the session status bar at this layout's copy;
            // OnBackPressed points it back at the main activity's bar.
            AppSession.SettingsActivity = this;
            AppSession.StatusBar = FindViewById<StatusBar>(Resource.Id.StatusBar);

            var scrollView = FindViewById<ScrollView>(Resource.Id.scroll);
            // Touching the scroll area moves focus off any text field and closes the soft
            // keyboard. Subscribing to Touch marks the event as handled by default, so the view
            // keeps scrolling only because the event is passed on at the end.
            scrollView.Touch += delegate (object sender, View.TouchEventArgs args)
            {
                FindViewById<RelativeLayout>(Resource.Id.Main_Settings).RequestFocus();

                if (AppSession.SoftKeyboard.KeyBoardOpened)
                {
                    AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<FrameLayout>(Resource.Id.root_Settings));
                }
                // pass event to final handler
                scrollView.OnTouchEvent(args.Event);
            };

            Radio50Hertz = FindViewById<RadioButton>(Resource.Id.FiftyHertz);
            // A frequency button is checked only when the stored Method.PowerFreq matches it
            // exactly; any other value leaves both buttons unchecked.
            Radio50Hertz.Checked = Method.PowerFreq == 50;

            Radio60Hertz = FindViewById<RadioButton>(Resource.Id.SixtyHertz);
            Radio60Hertz.Checked = Method.PowerFreq == 60;

            RadioGroupPowerGrid = new List<RadioButton>() { Radio50Hertz, Radio60Hertz };
            // Only the change to checked is acted on, so the unchecks done inside
            // ProcessRadioButtonClick do not come back in here.
            Radio50Hertz.CheckedChange += (sender, args) =>
            {
                if (args.IsChecked)
                    ProcessRadioButtonClick((RadioButton)sender);
            };

            Radio60Hertz.CheckedChange += (sender, args) =>
            {
                if (args.IsChecked)
                    ProcessRadioButtonClick((RadioButton)sender);
            };

            // The spinner entries come from a string array resource whose order has to match the
            // factor table below.
            var adapterPlotBufferSize = ArrayAdapter.CreateFromResource(
                        this, Resource.Array.settings_plotbuffersize_array, Android.Resource.Layout.SimpleSpinnerItem);
            adapterPlotBufferSize.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            Spinner _spinnerPlotbufferSize = (Spinner)FindViewById(Resource.Id.settings_plotbuffersize_spinner);
            _spinnerPlotbufferSize.Adapter = adapterPlotBufferSize;

            // Maps the current canvas width/height factor to a spinner index: 1, 1.5, 2, 2.5 and 3
            // give 0 to 4, so 2.5 gives index 3, and any other factor falls back to index 0.
            // SettingsPlotbuffersizeSpinnerOnItemSelected reverses the same table, so the two must
            // change together.
            int selectedOption = 0;

            if (AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor == 1f)
                selectedOption = 0;
            else if (AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor == 1.5f)
                selectedOption = 1;
            else if (AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor == 2f)
                selectedOption = 2;
            else if (AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor == 2.5f)
                selectedOption = 3;
            else if (AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor == 3f)
                selectedOption = 4;

            _spinnerPlotbufferSize.SetSelection(selectedOption);
            // Attached after SetSelection; the FirstLoad guard swallows the first event this
            // handler receives.
            _spinnerPlotbufferSize.ItemSelected += SettingsPlotbuffersizeSpinnerOnItemSelected;

            var switchTipsClosed = FindViewById<Switch>(Resource.Id.switchTipsClosed);
            // The switch shows the inverse of HideTips, so on means the tips are shown.
            switchTipsClosed.Checked = !AppSession.Settings.HideTips;
            switchTipsClosed.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs args)
            {
                AppSession.Settings.HideTips = !args.IsChecked;
            };

            var switchSounds = FindViewById<Switch>(Resource.Id.switchSounds);
            switchSounds.Checked = AppSession.Settings.SoundEnabled;
            switchSounds.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs args)
            {
                AppSession.SoundEnabled = args.IsChecked;
            };

            // Blocks until the asynchronous analytics setting has been read, so the switch is
            // filled before its handler is attached.
            var isAnalyticsEnabled = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled());
            var switchAnalytics = FindViewById<Switch>(Resource.Id.switchAnalyticsCrashes);
            switchAnalytics.Checked = isAnalyticsEnabled;
            switchAnalytics.CheckedChange += OnCheckedChangeAnalytics;

            // All four initialisers look up views in the layout set above, so they must run after
            // SetContentView.
            InitAuxInputOptions();
            InitPeripheralSettingsContent();
            InitAutoSaveContent();
            InitRecoveryContent();
        }

        #region Aux
        private void InitAuxInputOptions()
        {
            BtnChangeAux = FindViewById<Button>(Resource.Id.buttonSettingsRecordAuxChange);
            BtnChangeAux.Touch += BtnChangeAuxOnTouch;

            txtAuxSelected = FindViewById<TextView>(Resource.Id.textViewSettingsAuxSelected);
            UpdateAuxSelected();

            CbShowAuxStatusbar = FindViewById<CheckBox>(Resource.Id.checkboxStatusbarAux);
            CbShowAuxStatusbar.Checked = AppSession.Settings.ShowAuxStatusbar;

            CbShowAuxStatusbar.CheckedChange += CbShowAuxStatusbarOnCheckedChange;
        }

        private void CbShowAuxStatusbarOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            AppSession.Settings.ShowAuxStatusbar = args.IsChecked;
            AppSession.StatusBar.ShowAux = args.IsChecked;
        }

        /// <summary>
        /// Button press handled by hand: Down shows the pressed drawable, Move restores the normal
        /// one, and Up restores it and opens AuxInputOptionsActivity. The browse buttons and the
        /// EIS column button use the same pattern.
        /// </summary>
        private void BtnChangeAuxOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button_pressed);

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

                Intent intent = new Intent(this, typeof(AuxInputOptionsActivity));
                StartActivity(intent);
            }
        }

        public void UpdateAuxSelected()
        {
            // Rebuilds the aux type from the serialized string stored in settings and shows its
            // name.
            txtAuxSelected.Text = AuxiliaryInputType.Deserialize(AppSession.Settings.AuxInputTypeSelected).Name;
        }

        #endregion

        #region Multiplexer / Stirrer
        private void InitPeripheralSettingsContent()
        {
            var switchMultiplexer = FindViewById<Switch>(Resource.Id.switchMultiplexer);
            var stirrerSwitch = FindViewById<Switch>(Resource.Id.switchStirrer);

            // The switches are filled before their handlers are attached, so filling them does not
            // clear mux or stirrer use in the method being edited.
            switchMultiplexer.Checked = AppSession.Settings.MultiplexerEnabled;
            stirrerSwitch.Checked = AppSession.Settings.StirrerEnabled;

            switchMultiplexer.CheckedChange += OnMultiplexerCheckedChange;
            stirrerSwitch.CheckedChange += OnStirrerCheckedChange;

            RadioGroupMuxModels = (RadioGroup)FindViewById(Resource.Id.RadioGroupMuxModels);
            RadioGroupMuxModels.CheckedChange += OnMultiplexerModelChanged;

            RadioMux8 = (RadioButton)FindViewById(Resource.Id.RadioMux8);
            RadioMux16 = (RadioButton)FindViewById(Resource.Id.RadioMux16);
            RadioMux8R2 = (RadioButton)FindViewById(Resource.Id.RadioMux8R2);
            Mux8R2DefaultSettingsUI = (LinearLayout)FindViewById(Resource.Id.LayoutMux8R2DefaultSettings);

            // Loaded before MultiplexerType is set below, because that setter changes the radios,
            // which can run OnMultiplexerModelChanged.
            Mux8R2Settings = MuxSettings.FromString(AppSession.Settings.Mux8R2Settings);
            CbSenseToWE = (CheckBox)FindViewById(Resource.Id.CheckboxSE_WE);
            CbConnectRECE = (CheckBox)FindViewById(Resource.Id.CheckboxRE_CE);
            CbCommonCERE = (CheckBox)FindViewById(Resource.Id.CheckboxCERE);
            Mux8R2SettingsCheckboxes = new List<CheckBox>() { CbSenseToWE, CbConnectRECE, CbCommonCERE };

            RadioGroupUnselectedWE = (RadioGroup)FindViewById(Resource.Id.RadioGroupDefaultUnselWE);
            RadioBtnDisconnectWE = (RadioButton)FindViewById(Resource.Id.RadioBtnDisconnectWE);
            RadioBtnWEtoGND = (RadioButton)FindViewById(Resource.Id.RadioBtnWEtoGND);

            // Enables or disables the MUX8R2 controls to match the multiplexer switch, before
            // their handlers are attached.
            EnableMux8R2DefaultUI(AppSession.Settings.MultiplexerEnabled);

            CbSenseToWE.CheckedChange += CbSenseToWE_CheckedChange;
            CbConnectRECE.CheckedChange += CbConnectRECE_CheckedChange;
            CbCommonCERE.CheckedChange += CbCommonCERE_CheckedChange;

            RadioGroupUnselectedWE.CheckedChange += RadioGroupUnselectedWE_CheckedChange;

            EnableRadioMuxModels(AppSession.Settings.MultiplexerEnabled);
            // Set last, after every field that the model change handler uses has been assigned.
            // Checking a model radio raises the group's CheckedChange, which runs
            // OnMultiplexerModelChanged to set the channel count and show and fill the MUX8R2
            // panel. A stored value that matches none of the three models leaves all three radios
            // unchecked.
            MultiplexerType = (MuxModel)AppSession.Settings.MultiplexerModel;
        }

        /// <summary>
        /// Reading gets the model from the radio buttons; writing checks the button for the given
        /// model and unchecks the other two.
        /// </summary>
        public MuxModel MultiplexerType
        {
            get
            {
                return GetSelectedMuxModel();
            }
            set
            {
                RadioMux8.Checked = value == MuxModel.MUX8;
                RadioMux16.Checked = value == MuxModel.MUX16;
                RadioMux8R2.Checked = value == MuxModel.MUX8R2;
            }
        }

        /// <summary>
        /// Only the two known radio ids change UnselWE. Any other id, such as the -1 that a cleared
        /// group reports, leaves it as it is.
        /// </summary>
        private void RadioGroupUnselectedWE_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            int id = e.CheckedId;
            if (id == RadioBtnDisconnectWE.Id)
            {
                Mux8R2Settings.UnselWE = MuxSettings.UnselWESetting.FLOAT;
            }
            else if(id == RadioBtnWEtoGND.Id)
            {
               Mux8R2Settings.UnselWE = MuxSettings.UnselWESetting.GND;
            }

        }

        /// <summary>
        /// Each checkbox handler writes straight into the shared Mux8R2Settings object; nothing is
        /// saved until OnBackPressed.
        /// </summary>
        private void CbCommonCERE_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            Mux8R2Settings.CommonCERE = e.IsChecked;
        }

        private void CbConnectRECE_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            Mux8R2Settings.ConnectCERE = e.IsChecked;
        }

        private void CbSenseToWE_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            Mux8R2Settings.ConnSEWE = e.IsChecked;
        }

        /// <summary>
        /// Casts every child of RadioGroupMuxModels to RadioButton, so the group must hold only
        /// radio buttons.
        /// </summary>
        public void EnableRadioMuxModels(bool isEnabled)
        {
            int childCount = RadioGroupMuxModels.ChildCount;

            for (int i = 0; i < childCount; i++)
            {
                RadioButton radioButton = (RadioButton)RadioGroupMuxModels.GetChildAt(i);
                radioButton.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// Reads the model from the radios, not from the event id. MUX8 and MUX16 fix the channel
        /// count at 8 and 16. MUX8R2 asks a connected instrument for its mux info and takes the
        /// channel count it reports, or uses 8 when there is no connection. As an async void
        /// handler, it gives control back to the UI during the await and runs the rest afterwards.
        /// </summary>
        private async void OnMultiplexerModelChanged(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            MuxModel muxModel = GetSelectedMuxModel();
            switch (muxModel)
            {
                case MuxModel.MUX8:
                    {
                        AppSession.Settings.MultiplexerChannels = 8;
                        break;
                    }

                case MuxModel.MUX16:
                    {
                        AppSession.Settings.MultiplexerChannels = 16;
                        break;
                    }

                case MuxModel.MUX8R2:
                    {
                        if (AppSession.IsConnected)
                        {
                            await AppSession.Comm.Run(c => c.ClientConnection.ReadMuxInfoAsync());
                            AppSession.Settings.MultiplexerChannels = AppSession.Capabilities.NumMuxChannels;
                        }
                        else
                        {
                            AppSession.Settings.MultiplexerChannels = 8;
                        }

                        break;
                    }
            }

            // Choosing MUX8R2 reloads Mux8R2Settings from the stored string, so checkbox edits
            // made before switching away and back are replaced by the last saved values.
            if(muxModel == MuxModel.MUX8R2)
            {
                Mux8R2DefaultSettingsUI.Visibility = ViewStates.Visible;
                Mux8R2Settings = MuxSettings.FromString(AppSession.Settings.Mux8R2Settings);
                SetMUX8R2SettingsUI(Mux8R2Settings);
            }
            else
            {
                Mux8R2DefaultSettingsUI.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Setting these views raises their own change handlers, which write the same values back
        /// into Mux8R2Settings. An UnselWE value other than FLOAT or GND leaves both radios as they
        /// were.
        /// </summary>
        private void SetMUX8R2SettingsUI(MuxSettings muxSettings)
        {
            CbSenseToWE.Checked = muxSettings.ConnSEWE;
            CbConnectRECE.Checked = muxSettings.ConnectCERE;
            CbCommonCERE.Checked = muxSettings.CommonCERE;

            switch (muxSettings.UnselWE)
            {
                case MuxSettings.UnselWESetting.FLOAT:
                    RadioBtnDisconnectWE.Checked = true;
                    break;
                case MuxSettings.UnselWESetting.GND:
                    RadioBtnWEtoGND.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Returns MUX8R2 whenever neither of the first two buttons is checked, including when no
        /// button is checked.
        /// </summary>
        private MuxModel GetSelectedMuxModel()
        {
            return RadioMux8.Checked ? MuxModel.MUX8 :
                   RadioMux16.Checked ? MuxModel. MUX16 :
                  MuxModel.MUX8R2;
        }

        /// <summary>
        /// Reads the stored state before saving the new one, so the event is tracked only on a
        /// change from disabled to enabled, and it is tracked before the new state is stored.
        /// </summary>
        private void OnCheckedChangeAnalytics(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            var isAnalyticsEnabled = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled());
            if (!isAnalyticsEnabled && checkedChangeEventArgs.IsChecked)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Analytics enabled");
            }
            AppSession.Settings.SetAnalyticsEnabled(checkedChangeEventArgs.IsChecked);
        }

        /// <summary>
        /// Turning the multiplexer off also clears it from the method being edited: MuxMethod is
        /// set to -1 and every channel flag is set to false.
        /// </summary>
        private void OnMultiplexerCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            AppSession.Settings.MultiplexerEnabled = checkedChangeEventArgs.IsChecked;

            if (checkedChangeEventArgs.IsChecked == false)
            {
                if (AppSession.MethodForEditor != null)
                {
                    AppSession.MethodForEditor.MuxMethod = (MuxMethod)(-1);
                    for (int i = 0; i < AppSession.MethodForEditor.UseMuxChannel.Length; ++i)
                        AppSession.MethodForEditor.UseMuxChannel[i] = false;
                }
            }

            // Turning it on enables the model radios and the MUX8R2 controls and shows the MUX8R2
            // panel only when that model is selected. Turning it off disables them and leaves the
            // panel's visibility as it was.
            if (checkedChangeEventArgs.IsChecked)
            {
                EnableRadioMuxModels(true);
                EnableMux8R2DefaultUI(true);

                Mux8R2DefaultSettingsUI.Visibility = (GetSelectedMuxModel() == MuxModel.MUX8R2) ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                EnableRadioMuxModels(false);
                EnableMux8R2DefaultUI(false);
            }

        }

        private void EnableMux8R2DefaultUI(bool isEnabled)
        {
            CbSenseToWE.Enabled = isEnabled;
            CbCommonCERE.Enabled = isEnabled;
            CbConnectRECE.Enabled = isEnabled;
            RadioBtnDisconnectWE.Enabled = isEnabled;
            RadioBtnWEtoGND.Enabled = isEnabled;
        }

        /// <summary>
        /// Turning the stirrer off also clears stirrer use in the method being edited; turning it
        /// on changes only the setting.
        /// </summary>
        private void OnStirrerCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            AppSession.Settings.StirrerEnabled = checkedChangeEventArgs.IsChecked;

            if (checkedChangeEventArgs.IsChecked == false)
            {
                if (AppSession.MethodForEditor != null)
                {
                    AppSession.MethodForEditor.UseStirrer = false;
                }
            }
        }
        #endregion

        #region Plot buffer size
        private void SettingsPlotbuffersizeSpinnerOnItemSelected(object sender,
            AdapterView.ItemSelectedEventArgs itemSelectedEventArgs)
        {
            // Ignore the selection event raised while the spinner is first set up
            if(FirstLoad != true)
            {
                // Reverses the index table in OnCreate: positions 0 to 4 give the factors 1, 1.5,
                // 2, 2.5 and 3, so position 1 sets 1.5. A position outside 0 to 4 keeps the
                // current factor, which is then stored again.
                switch (itemSelectedEventArgs.Position)
                {
                    case 0:
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor = 1f;
                        break;
                    case 1:
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor = 1.5f;
                        break;
                    case 2:
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor = 2f;
                        break;
                    case 3:
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor = 2.5f;
                        break;
                    case 4:
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor = 3f;
                        break;
                }
                AppSession.Settings.DirectCanvasWidthHeightFactor = AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor;
            } else
            {
                FirstLoad = false;
            }
        }
        #endregion

        /// <summary>
        /// Unchecks every other button in RadioGroupPowerGrid, then sets Method.PowerFreq from the
        /// checked button and stores it. For example, checking the 60 Hz button sets 60 and
        /// unchecks the 50 Hz button.
        /// </summary>
        private void ProcessRadioButtonClick(RadioButton sender)
        {
            foreach (var rb in RadioGroupPowerGrid)
            {
                if (rb != sender)
                    rb.Checked = false;
            }

            if (sender == Radio60Hertz)
                Method.PowerFreq = 60;
            else if (sender == Radio50Hertz)
                Method.PowerFreq = 50;

            AppSession.Settings.PowerFreq = Method.PowerFreq;
        }

        /// <summary>
        /// Saves in this order: the MUX8R2 settings string and the selected model; then, only when
        /// the connected instrument reports an MUX_8R2 multiplexer, sends those settings to it.
        /// After that it refreshes the method editor, stores the autosave formats and restores the
        /// main status bar. When Comm is null the null-conditional comparison is false and nothing
        /// is sent. Because this method is async void, everything after the await, including
        /// base.OnBackPressed, runs only after the send has finished.
        /// </summary>
        public override async void OnBackPressed()
        {
            // save mux8r2 settings to settings and update comm if necessary
            AppSession.Settings.Mux8R2Settings = Mux8R2Settings.ToString();
            AppSession.Settings.MultiplexerModel = (int)MultiplexerType;
            if (AppSession.Comm?.Capabilities.MuxType == MuxType.MUX_8R2)
            {
                // Sends settings parsed from the string that was just saved.
                await AppSession.Comm.Run(c => c.ClientConnection.SetMuxSettingsAsync(c.Capabilities.MuxType, MuxSettings.FromString(AppSession.Settings.Mux8R2Settings)));
            }
            // Requires AppSession.MethodEditorActivity to be set.
            AppSession.MethodEditorActivity.ShowHideMultiplexerSettings();
            AppSession.MethodEditorActivity.SetRecordAuxLabel();

            // update autosave formats
            AppSession.Settings.AutoSaveOutputFormats = GetSelectedFormat();

            AppSession.ManualControlActivity = null;
            AppSession.StatusBar = AppSession.MainActivity.FindViewById<StatusBar>(Resource.Id.StatusBar);

            base.OnBackPressed();
        }

        #region Autosave

        private void InitAutoSaveContent()
        {
            // The content panel starts hidden and is shown only through CbAutoSaveOnCheckedChange.
            LayoutAutosaveContent = (LinearLayout)FindViewById(Resource.Id.LayoutAutosaveContent);
            LayoutAutosaveContent.Visibility = ViewStates.Gone;

            CbAutoSave = FindViewById<CheckBox>(Resource.Id.checkboxAutoSave);
            // The handler is attached before Checked is filled, so a stored true fires it and
            // shows the panel. A stored false causes no change, so the panel stays hidden.
            CbAutoSave.CheckedChange += CbAutoSaveOnCheckedChange;
            CbAutoSave.Checked = AppSession.Settings.AutoSaveUse;

            TxtAutoSavePrefix = (EditText)FindViewById(Resource.Id.edittextPrefix);

            // Attached before the text is set, so the prefix shown, including the default one when
            // none is stored, is written back to settings.
            TxtAutoSavePrefix.TextChanged += TxtAutoSavePrefixOnTextChanged;
            TxtAutoSavePrefix.Text = string.IsNullOrEmpty(AppSession.Settings.AutoSavePrefix) ? DefaultAutoSavePrefix : AppSession.Settings.AutoSavePrefix;

            LblAutosaveFolderValidation = (TextView)FindViewById(Resource.Id.TxtViewAutoSaveFolderValidation);
            LblAutosaveFolderValidation.Visibility = ViewStates.Gone;

            TxtAutoSaveFilePath = (EditText)FindViewById(Resource.Id.edittextFilePath);

            // Attached before the path is set below, so filling the text stores the path in
            // AutoSaveDirectory and shows or hides the validation label.
            TxtAutoSaveFilePath.TextChanged += TxtAutoSaveFilePathOnTextChanged;

            var defaultDirectory = new DirectoryInfo(DefaultAutoSaveDirectory);

            // With no stored directory, the default Autosave folder under the current directory is
            // created if it is missing and then used. Otherwise the stored path is shown as it is
            // and is not created.
            if (string.IsNullOrEmpty(AppSession.Settings.AutoSaveDirectory))
            {
                if (!defaultDirectory.Exists)
                    defaultDirectory.Create();
            }
            else
                defaultDirectory = new DirectoryInfo(AppSession.Settings.AutoSaveDirectory);

            // Adds a trailing slash unless the path, ignoring its first character, already ends
            // with one; for example, /sdcard/Autosave becomes /sdcard/Autosave/.
            TxtAutoSaveFilePath.Text = (defaultDirectory.FullName + (defaultDirectory.FullName.Substring(1).EndsWith("/") ? "" : "/"));

            BtnAutoSaveLocationBrowse = FindViewById<Button>(Resource.Id.btnTxtAutoSaveLocationBrowse);
            BtnAutoSaveLocationBrowse.Touch += BtnAutoSaveBrowseOnClick;
            
            // Applies the stored EIS column choice to the static CSV exporter setting.
            CSVDataFile.ColumnsForEIS = (CSVDataFile.EnumEISDataColumns)AppSession.Settings.EISCSVOutputColumns;

            BtnSetColumnsEIS = FindViewById<Button>(Resource.Id.btnSetColumnsEIS);

            LayoutSetEISColumnsButtonContainer = FindViewById<LinearLayout>(Resource.Id.layoutSetColumnsEISButtonContainer);
            // Hidden until the CSV checkbox handler shows it.
            LayoutSetEISColumnsButtonContainer.Visibility = ViewStates.Gone;

            BtnSetColumnsEIS.Touch += BtnSetColumnsEISOnClickh;

            CbPSTraceFormat = FindViewById<CheckBox>(Resource.Id.checkboxPSTraceFormat);
            // Checked before its handler is attached, so this default raises nothing.
            CbPSTraceFormat.Checked = true;
            CbPSTraceFormat.CheckedChange += CbPSTraceFormatOnCheckedChange;

            CbCSVFormat = FindViewById<CheckBox>(Resource.Id.checkboxCSVFormat);
            // Attached before the box is filled, so a stored CSV flag shows the EIS column button.
            CbCSVFormat.CheckedChange += CbCSVFormatOnCheckedChange;

            // AutoSaveOutputFormats is a bit set matching GetSelectedFormat: 1 = PSTrace, 2 = CSV,
            // 3 = both. CSV is set first, so unchecking PSTrace for a CSV-only setting is not
            // undone by the PSTrace handler.
            var autoSaveFileTypes = (AutoSave.EnumAutosaveOutputFileTypes)AppSession.Settings.AutoSaveOutputFormats;
            CbCSVFormat.Checked = autoSaveFileTypes.HasFlag(AutoSave.EnumAutosaveOutputFileTypes.CSV);
            CbPSTraceFormat.Checked = autoSaveFileTypes.HasFlag(AutoSave.EnumAutosaveOutputFileTypes.PSTrace);

            CbAutoSaveSeparateCurves = FindViewById<CheckBox>(Resource.Id.checkboxAutosaveSeparateCurves);
            CbAutoSaveSeparateCurves.Checked = AppSession.Settings.AutosaveSeparateCurves;
            CbAutoSaveSeparateCurves.CheckedChange += CbAutoSaveSeparateCurvesOnCheckedChange;
        }
        #endregion

        #region Autosave Recovery
        private void InitRecoveryContent()
        {
            LayoutRecoverySettingsContent = (LinearLayout)FindViewById(Resource.Id.LayoutAutoSaveRecoverySettingsContent);
            // Hidden until the recovery checkbox handler shows it. As with autosave, the checkbox
            // is filled after its handler is attached.
            LayoutRecoverySettingsContent.Visibility = ViewStates.Gone;

            CbAutoSaveRecovery = FindViewById<CheckBox>(Resource.Id.checkboxAutosaveRecovery);
            CbAutoSaveRecovery.CheckedChange += CbAutoSaveRecoveryOnCheckedChange;
            CbAutoSaveRecovery.Checked = AppSession.Settings.AutosaveUseRecovery;

            LblRecoveryFolderValidation = (TextView)FindViewById(Resource.Id.TxtViewRecoveryFolderValidation);
            LblRecoveryFolderValidation.Visibility = ViewStates.Gone;

            TxtRecoveryFilePath = (EditText)FindViewById(Resource.Id.edittextRecoveryFilePath);
            TxtRecoveryFilePath.TextChanged += TxtRecoveryFilePathOnTextChanged;
            var defaultDirectory = new DirectoryInfo(DefaultRecoveryDirectory);

            // Uses the same default-folder rule as autosave: the Recovery folder is created only
            // when no path is stored.
            if (string.IsNullOrEmpty(AppSession.Settings.AutoSaveRecoveryFilePath))
            {
                if (!defaultDirectory.Exists)
                    defaultDirectory.Create();
            }
            else
                defaultDirectory = new DirectoryInfo(AppSession.Settings.AutoSaveRecoveryFilePath);

            TxtRecoveryFilePath.Text = (defaultDirectory.FullName + (defaultDirectory.FullName.Substring(1).EndsWith("/") ? "" : "/"));

            BtnRecoveryLocationBrowse = FindViewById<Button>(Resource.Id.btnRecoveryLocationBrowse);
            BtnRecoveryLocationBrowse.Touch += BtnRecoveryLocationBrowseOnClick;

            SpinnerRecoveryInterval = FindViewById<Spinner>(Resource.Id.spinnerRecoveryInterval);

            RecoveryIntervalList = new List<int>();
            for (int i = 1; i <= 60; i++)
            {
                RecoveryIntervalList.Add(i);
            }

            var recoveryIntervalAdapter = new ArrayAdapter<int>( this,
                Android.Resource.Layout.SimpleSpinnerItem, RecoveryIntervalList);

            recoveryIntervalAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            SpinnerRecoveryInterval.Adapter = recoveryIntervalAdapter;

            // Selects the position whose value equals the stored interval, so 15 selects position
            // 14. A stored value outside 1 to 60 selects nothing here, and the spinner stays on
            // its first entry.
            for (int i = 0; i < RecoveryIntervalList.Count; i++)
            {
                if (RecoveryIntervalList[i] == AppSession.Settings.AutosaveRecoveryInterval)
                {
                    SpinnerRecoveryInterval.SetSelection(i);
                    break;
                }
            }

            // Attached after the first selection and with no FirstLoad-style guard, so any
            // selection event the spinner raises writes its value to settings.
            SpinnerRecoveryInterval.ItemSelected += SpinnerRecoveryIntervalOnItemSelected;
        }

        /// <summary>
        /// Ends with the list value at the selected position, so position 9 gives 10. The loop
        /// picks the matching entry, and the starting value 1 stays only if no entry matches.
        /// </summary>
        private void SpinnerRecoveryIntervalOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs selectedEventArgs)
        {
            var position = selectedEventArgs.Position;
            var recoveryInterval = 1;
            foreach (var value in RecoveryIntervalList)
            {
                if (value == RecoveryIntervalList[position])
                    recoveryInterval = value;
            }
            AppSession.Settings.AutosaveRecoveryInterval = recoveryInterval;
        }
        private void BtnRecoveryLocationBrowseOnClick(object sender, View.TouchEventArgs touchEventArgs)
        {
            //Change Button background color when pressed
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button_pressed);

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

            //Line that execute the event click
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

                // Opens the folder picker at the stored recovery path, or at the default Recovery
                // folder when no path is stored.
                Intent intent = new Intent(this, typeof(FolderPickerActivity));

                var initialFolderPath = DefaultRecoveryDirectory;

                if (!string.IsNullOrEmpty(AppSession.Settings.AutoSaveRecoveryFilePath))
                {
                    initialFolderPath = AppSession.Settings.AutoSaveRecoveryFilePath;
                }

                // A path outside the storage directory, compared without regard to case, is
                // combined with the current directory. Path.Combine returns a rooted second path
                // unchanged, so only a relative path such as Recovery turns into
                // CurrentDirectory/Recovery.
                if (!initialFolderPath.ToLowerInvariant().StartsWith(AppSession.StorageDirectory.ToLowerInvariant()))
                {
                    initialFolderPath = Path.Combine(AppSession.CurrentDirectory, initialFolderPath);
                }
                
                intent.PutExtra("DefaultFolderPath", initialFolderPath);
                // The action tags the request. Both pickers use request code 0, so
                // OnActivityResult reads the action from the returned intent to decide which field
                // to update.
                intent.SetAction("Recovery_Location_Browse");

                StartActivityForResult(intent, 0);
            }
        }

        private void CbAutoSaveRecoveryOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            AppSession.Settings.AutosaveUseRecovery = args.IsChecked;

            if (AppSession.Settings.AutosaveUseRecovery)
            {
                LayoutRecoverySettingsContent.Visibility = ViewStates.Visible;
            }
            else
            {
                LayoutRecoverySettingsContent.Visibility = ViewStates.Gone;
            }
        }

        private void TxtRecoveryFilePathOnTextChanged(object sender, Android.Text.TextChangedEventArgs eventArgs)
        {
            // Every keystroke stores the raw text as the recovery path and checks it again, so a
            // half-typed path is stored until it is finished.
            AppSession.Settings.AutoSaveRecoveryFilePath = eventArgs.Text.ToString();
            ValidateFolder(AppSession.Settings.AutoSaveRecoveryFilePath, LblRecoveryFolderValidation);
        }
        #endregion

        /// <summary>
        /// Shows the given warning label while the folder does not exist; Directory.Exists also
        /// returns false for a null or empty path.
        /// </summary>
        private void ValidateFolder(string folder, TextView txtView)
        {
            if (!Directory.Exists(folder))
            {
                txtView.Visibility = ViewStates.Visible;
            }
            else
            {
                txtView.Visibility = ViewStates.Gone;
            }
        }

        private void CbAutoSaveSeparateCurvesOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            AppSession.Settings.AutosaveSeparateCurves = args.IsChecked;
        }

        /// <summary>
        /// Only shows or hides the EIS column button. OnBackPressed reads the chosen formats from
        /// the checkboxes through GetSelectedFormat.
        /// </summary>
        private void CbCSVFormatOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs eventArgs)
        {
            if (eventArgs.IsChecked)
            {
                LayoutSetEISColumnsButtonContainer.Visibility = ViewStates.Visible;
            }
            else
            {
                LayoutSetEISColumnsButtonContainer.Visibility = ViewStates.Gone;
            }
        }


        private void BtnSetColumnsEISOnClickh(object sender, View.TouchEventArgs touchEventArgs)
        {
            //Change Button background color when pressed
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button_pressed);

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

            //Line that execute the event click
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);
                
                // Opens the EIS export column dialog and passes this activity to it.
                EISExportColumns eisExportColumns = new EISExportColumns(this);
                eisExportColumns.showDialogEISExportColumns();
            }
        }

        /// <summary>
        /// Runs on every PSTrace change. If unchecking leaves no format selected, the box is
        /// checked again, which comes back into this handler with a result of 1 and stops there.
        /// </summary>
        private void CbPSTraceFormatOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            //PSTrace is always on
            if(GetSelectedFormat() == 0)
            {
                CbPSTraceFormat.Checked = true;
            }
        }

        /// <summary>
        /// Builds the format bit set: PSTrace adds 1 and CSV adds 2, so both give 3 and neither
        /// gives 0.
        /// </summary>
        public int GetSelectedFormat()
        {
            int formatInt = 0;
            formatInt += CbPSTraceFormat.Checked ? 1 : 0;
            formatInt += CbCSVFormat.Checked ? 2 : 0;
            return formatInt;
        }
        private void TxtAutoSaveFilePathOnTextChanged(object sender, Android.Text.TextChangedEventArgs eventArgs)
        {
            // As with the recovery path, each edit stores the text and checks the folder again.
            AppSession.Settings.AutoSaveDirectory = eventArgs.Text.ToString();
            ValidateFolder(AppSession.Settings.AutoSaveDirectory, LblAutosaveFolderValidation);
        }

        /// <summary>
        /// Ignores cancelled results and results without an intent. The returned action string
        /// picks which field to update. Setting the text box raises its TextChanged handler, which
        /// stores the same path again and checks it.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
            
            if (resultCode == Result.Ok)
            {
                if (intent != null)
                {
                    var folderPath = intent.GetStringExtra("SelectedFolder");

                    if (intent.Action == "Autosave_Location_Browse")
                    {
                        AppSession.Settings.AutoSaveDirectory = folderPath;
                        TxtAutoSaveFilePath.Text = folderPath;
                    }
                    else if (intent.Action == "Recovery_Location_Browse")
                    {
                        AppSession.Settings.AutoSaveRecoveryFilePath = folderPath;
                        TxtRecoveryFilePath.Text = folderPath;
                    }
                }
            }
        }

        /// <summary>
        /// Stored on every edit. An empty prefix is stored as empty and is replaced by the default
        /// only the next time this screen opens.
        /// </summary>
        private void TxtAutoSavePrefixOnTextChanged(object sender, Android.Text.TextChangedEventArgs args)
        {
            AppSession.Settings.AutoSavePrefix = args.Text.ToString();
        }

        /// <summary>
        /// Same pressed look and launch steps as the recovery browse button, but it starts from
        /// AutoSaveDirectory or the default Autosave folder and tags the request with the autosave
        /// action.
        /// </summary>
        private void BtnAutoSaveBrowseOnClick(object sender, View.TouchEventArgs touchEventArgs)
        {
            //Change Button background color when pressed
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button_pressed);

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

            //Line that execute the event click
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.blue_button);

                Intent intent = new Intent(this, typeof(FolderPickerActivity));
                var initialFolderPath = DefaultAutoSaveDirectory;

                if (!string.IsNullOrEmpty(AppSession.Settings.AutoSaveDirectory))
                {
                    initialFolderPath = AppSession.Settings.AutoSaveDirectory;
                }
                // if the folder is not inside the storage directory, prepend the current directory
                if (!initialFolderPath.ToLowerInvariant().StartsWith(AppSession.StorageDirectory.ToLowerInvariant()))
                {
                    initialFolderPath = Path.Combine(AppSession.CurrentDirectory, initialFolderPath);
                }

                intent.PutExtra("DefaultFolderPath", initialFolderPath);
                intent.SetAction("Autosave_Location_Browse");

                StartActivityForResult(intent, 0);
            }
        }

        /// <summary>
        /// Saves the flag and shows or hides the autosave options panel to match.
        /// </summary>
        private void CbAutoSaveOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            AppSession.Settings.AutoSaveUse = args.IsChecked;

            if (AppSession.Settings.AutoSaveUse)
            {
                LayoutAutosaveContent.Visibility = ViewStates.Visible;
            }
            else
            {
                LayoutAutosaveContent.Visibility = ViewStates.Gone;
            }
        }
    }
}
