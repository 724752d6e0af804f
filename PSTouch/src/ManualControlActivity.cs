/*
 * Provides a manual-control screen for a connected instrument. It sends potential, current, cell,
 * mode, range, bipot, auxiliary output, multiplexer and stirrer commands through
 * AppSession.Comm.Run, and keeps the widgets in step with the device state. OnCreate looks up the
 * widgets, fills them from AppSession and attaches handlers. OnResume then calls
 * ReloadUIOnDeviceStateChange, which sets visibility and selections for the connected device's
 * capabilities. AppSession fields such as LastCurrentRangeSelectedPosition,
 * LastSetManualBiPotPotential and LastSetPGStatMode keep values between visits. A 100 ms timer and
 * every disconnect path end in Close, which detaches the handlers and finishes the activity.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.CalbeNia.Utils;
using static CalnoRen.Method;
using static CalnoRen.MethodScript;
using Timer = System.Timers.Timer;

namespace com.calnoren.pstouch {

    /// <summary>
    /// Orientation and ScreenSize are listed in ConfigurationChanges, so rotating the device does
    /// not recreate the activity; the fields, handler subscriptions and the running timer all
    /// survive a rotation.
    /// </summary>
    [Activity(Label = "", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme =
        "@style/AppThemePhone", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class ManualControlActivity : Activity {

        #region PRIVATE VARIABLES
        /// <summary>
        /// Raises Elapsed every 100 ms on a thread-pool thread, which is why CheckUpdate hands its
        /// work to RunOnUiThread; it is disposed only in Close.
        /// </summary>
        Timer CheckUpdateTimer = new Timer(100);
        #endregion

        #region UI VARIABLES
        /// <summary>
        /// Despite its name, this input holds a potential in potentiostatic mode and a current in
        /// galvanostatic mode; OnSetPotentialTextChanged picks the matching validator from
        /// AppSession.Comm.Mode.
        /// </summary>
        private EditText SetPotential;
        EditText SetAuxPotential;
        private TextView SetPotentialValidation;
        LinearLayout LayoutManualPotentialValidation;
        private TextView SetAuxPotentialValidation;
        LinearLayout LayoutAuxPotentialValidation;
        Spinner CurrentSpinner;
        EditText SetBiPotPotential;
        Spinner BiPotCurrentSpinner;
        RadioGroup RadioGrpBiPotPotentialMode;
        RadioButton RadioManualFixedPotential;
        RadioButton RadioManualOffSetPotential;
        TextView SetBiPotPotentialValidation;
        LinearLayout LayoutBiPotPotentialValidation;
        Spinner SetMultiplexerChannelSpinner;
        Button BtnManualSetBiPotPotential;
        Switch BtnSetCellMode;
        Switch BtnSetBiPotMode;
        Switch BtnStirrerOn;
        Button BtnSetAuxPotential;

        /// <summary>
        /// True until the first CurrentSpinner selection event has been handled; that first event
        /// restores the stored position instead of sending a range to the device.
        /// </summary>
        bool FirstStart = true;
        /// <summary>
        /// Ranges shown while the mode switch is on potentiostatic; spinner positions index into
        /// this list, so it must match the adapter that is currently shown.
        /// </summary>
        private List<CurrentRange> SupportedRanges;
        /// <summary>
        /// Ranges shown in galvanostatic mode; it is assigned only when a device is connected in
        /// OnCreate, and the galvanostatic paths index it with CurrentSpinner positions.
        /// </summary>
        private List<CurrentRange> SupportedAppliedRanges;
        /// <summary>
        /// Source for both the bipot range spinner labels and the range sent with
        /// SetBipotOnAndCurrentRangeAsync, looked up by the spinner's selected position.
        /// </summary>
        private List<CurrentRange> SupportedBiPotCurrentranges;
        Spinner PGStatModesSpinner;
        Spinner PotentiostatChannelsSpinner;
        private Dictionary<int, PotentionstatChannels> PotentiostatChannelsDic;
        /// <summary>
        /// Fixed once in OnCreate from the capabilities type; it gates the property-change
        /// subscription, the stirrer enabling and the bipot-driven spinner updates.
        /// </summary>
        private bool IsPico;

        /// <summary>
        /// Internal reference to the <see cref="ClientConnectionMS"/>. Simplifies null-check.
        /// </summary>
        private ClientConnectionMS _connMS => AppSession.Comm.ClientConnection as ClientConnectionMS;

        #endregion

        #region METHODS

        /// <summary>
        /// The order matters: switches get their initial Checked values before their handlers are
        /// attached, so setting up the screen does not send commands to the device.
        /// </summary>
        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.manualcontrollayout);
            // Publishing the instance through AppSession lets other code reach this screen, for
            // example to call ReloadUIOnDeviceStateChange; Close clears the reference again.
            AppSession.ManualControlActivity = this;

            IsPico = AppSession.Comm.Capabilities is EmStatPicoCapabilities;

            if (IsPico)
            {
                // The device connection's property changes drive the range list and the Pico
                // spinners; the handler is removed in Close, so the connection does not keep
                // calling into a finished activity.
                _connMS.PropertyChanged += ConnMSOnPropertyChanged;
            }

            // The status bar view is stored globally and bound to the same Comm object that all
            // commands in this screen go through.
            AppSession.StatusBar = (StatusBar)FindViewById(Resource.Id.statusbar);
            AppSession.StatusBar.SetComm(AppSession.Comm);

            //Attach Soft-Keyboard
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.ptset_current_input),
                this, Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.ptset_potential_input),
                this, Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.ptset_aux_input),
                this, Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber);

            var mainLinearLayout = FindViewById<ScrollView>(Resource.Id.ptset_rootview);
            // Touching anywhere in the scroll view first moves focus to the base layout and closes
            // an open soft keyboard, then passes the event on to the ScrollView so that scrolling
            // still works.
            mainLinearLayout.Touch += (sender, args) =>
            {
                // Taking focus away from the inputs ends editing before the keyboard is closed.
                FindViewById<RelativeLayout>(Resource.Id.ptset_layout_penbase).RequestFocus();
                if (AppSession.SoftKeyboard.KeyBoardOpened) { AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<RelativeLayout>(Resource.Id.ptset_layout_penbase)); }
                ((ScrollView)sender).OnTouchEvent(args.Event);
            };

            BtnSetCellMode = FindViewById<Switch>(Resource.Id.ptset_cell_on);
            BtnSetCellMode.Checked = false;
            // The cell switch can only be operated while connected and while the device reports
            // the cell as on; the timer in CheckUpdate later enables it whenever a connection
            // exists.
            if(AppSession.IsConnected) {
                BtnSetCellMode.Enabled = AppSession.Comm.CellOn;
            }else {
                BtnSetCellMode.Enabled = false;
            }
            
            
            // The checked state is copied from the device before BtnSetCellModeOnCheckedChange is
            // attached at the next subscription, so this assignment sends nothing.
            if(AppSession.Comm.CellOn) {
                BtnSetCellMode.Checked = true;
            }else {
                BtnSetCellMode.Checked = false;
            }
            
            
            BtnSetCellMode.CheckedChange += BtnSetCellModeOnCheckedChange;

            FindViewById<Switch>(Resource.Id.ptset_mode).CheckedChange -= IOrEOnCheckedChange; //first remove evenlistener
            // Checked means potentiostatic: any mode other than Galvanostatic turns the switch on.
            FindViewById<Switch>(Resource.Id.ptset_mode).Checked = AppSession.Comm.Mode != EnumMode.Galvanostatic;
            FindViewById<Switch>(Resource.Id.ptset_mode).CheckedChange += IOrEOnCheckedChange; //then add it

            // Here we initalize the correct current ranges and current range names
            SupportedRanges = GetSupportedRanges();
            // Applied ranges come only from the connected device's capabilities; when nothing is
            // connected the field keeps its previous value.
            if(AppSession.IsConnected) {
                SupportedAppliedRanges = AppSession.Comm.Capabilities.SupportedAppliedRanges;
            }
            
            var adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedRanges));
            // In galvanostatic mode the spinner lists the applied ranges instead, so positions
            // from this spinner must then be read against SupportedAppliedRanges.
            if (AppSession.IsConnected && AppSession.Comm.Mode == EnumMode.Galvanostatic) {
                adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedAppliedRanges));
            }
            adaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            CurrentSpinner = (Spinner)FindViewById(Resource.Id.ptset_current_spinner);
            CurrentSpinner.Adapter = adaptor;
            CurrentSpinner.ItemSelected += CurrentSpinnerOnItemSelected;


            // Restores the last stored range position; the first ItemSelected event is absorbed by
            // the FirstStart branch of CurrentSpinnerOnItemSelected.
            if (AppSession.IsConnected) {
                CurrentSpinner.SetSelection(AppSession.LastCurrentRangeSelectedPosition);
            }


            
            // Translation of potential/ currentvalue
            SetPotential                      = FindViewById<EditText> (Resource.Id.ptset_current_input);
            // Prefills with the last current when the device is a galvanostat and with the last
            // potential otherwise, which is decided by the capability and not by the present mode;
            // "0" is used when disconnected.
            SetPotential.Text                 = AppSession.IsConnected ? 
                (AppSession.Capabilities.IsGalvanostat ? AppSession.Comm.ClientConnection.LastCurrentSet.ToString() : AppSession.Comm.ClientConnection.LastPotentialSet.ToString()) : "0";
            SetPotential.TextChanged         += OnSetPotentialTextChanged;
            // Touch is used instead of Click so the handler can recolour the button on press and
            // send only on release.
            FindViewById<Button>(Resource.Id.btnsetpotential).Touch  += BtnSetPotentialOnClick;
            SetPotentialValidation            = FindViewById<TextView>(Resource.Id.txt_manual_set_naturalute);
            LayoutManualPotentialValidation   = FindViewById<LinearLayout> (Resource.Id.ptset_potential_validation);
            

            // Starts unchecked, with no command; ShowHideManualBiPotSettings later copies
            // AppSession.Comm.IsBipotOn into it, and that does raise the handler.
            BtnSetBiPotMode                         = FindViewById<Switch> (Resource.Id.ptset_bipot_on);
            BtnSetBiPotMode.Checked                 = false;
            BtnSetBiPotMode.CheckedChange          += OnBtnSetBiPotModeCheckedChange;

            // Read from AppSession.Capabilities without a connection check, so capabilities must
            // already exist when the screen opens.
            SupportedBiPotCurrentranges             = AppSession.Capabilities.SupportedBipotRanges;
            var BiPotCurrentrangeAdapter            = new ArrayAdapter<string>(this,
                Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedBiPotCurrentranges));
            BiPotCurrentrangeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            BiPotCurrentSpinner                     = (Spinner)FindViewById(Resource.Id.ptset_bipot_current_spinner);
            BiPotCurrentSpinner.Adapter             = BiPotCurrentrangeAdapter;
            
            // The stored position is applied before OnBiPotCurrentSpinnerItemSelected is attached.
            if (AppSession.IsConnected) {
                BiPotCurrentSpinner.SetSelection(AppSession.LastBiPotCurrentRangeSelected);
            }
            BiPotCurrentSpinner.ItemSelected       += OnBiPotCurrentSpinnerItemSelected;

            // Translation of potential/ currentvalue for BiPot
            SetBiPotPotential                 = FindViewById<EditText> (Resource.Id.ptset_bipot_potential_input);
            // Restores the last valid bipot text; TextChanged is attached afterwards, so this
            // restore is not validated until the user edits the field.
            SetBiPotPotential.Text            = AppSession.LastSetManualBiPotPotential;
            SetBiPotPotential.TextChanged    += OnSetBiPotPotentialTextChanged;
            
            BtnManualSetBiPotPotential        = FindViewById<Button>(Resource.Id.btnsetBiPotpotential);
            BtnManualSetBiPotPotential.Touch += OnBtnManualSetBiPotPotentialClick;

            SetBiPotPotentialValidation       = FindViewById<TextView> (Resource.Id.txt_manual_setBiPotNatureValidation);
            LayoutBiPotPotentialValidation    = FindViewById<LinearLayout> (Resource.Id.ptset_potential_bipot_validation);

            //New on M8
            RadioGrpBiPotPotentialMode = FindViewById<RadioGroup>(Resource.Id.radio_group_bipot_manual);
            // ShowHideManualBiPotSettings calls Check on this group, and that also runs
            // OnRadioGrpBiPotModeChanged when the selection changes.
            RadioGrpBiPotPotentialMode.CheckedChange += OnRadioGrpBiPotModeChanged;
            RadioManualFixedPotential = FindViewById<RadioButton>(Resource.Id.radio_manual_fixedpotential);
            RadioManualOffSetPotential = FindViewById<RadioButton>(Resource.Id.radio_manual_offsetpotential);

            // Both spinners get their adapters only in ReloadUIOnDeviceStateChange, and only when
            // the capabilities are EmStatPicoCapabilities.
            PGStatModesSpinner = FindViewById<Spinner>(Resource.Id.ptset_pgstatmodes_spinner);
            PGStatModesSpinner.ItemSelected += PGStatModesSpinnerOnItemSelected;
            PotentiostatChannelsSpinner = FindViewById<Spinner>(Resource.Id.ptset_pgstatchannels_spinner);
            PotentiostatChannelsSpinner.ItemSelected += PotentiostatChannelsSpinnerOnItemSelected;

            // Translation of potential/ currentvalue
            SetAuxPotential                      = FindViewById<EditText> (Resource.Id.ptset_aux_input);
            // Its text is restored from LastSetManualAuxPotential in ReloadUIOnDeviceStateChange,
            // which runs this handler and validates the restored value.
            SetAuxPotential.TextChanged         += OnSetAuxPotentialTextChanged;
            BtnSetAuxPotential                  = FindViewById<Button>(Resource.Id.btnsetaux);
            BtnSetAuxPotential.Touch           += BtnSetAuxPotentialOnClick;
            SetAuxPotentialValidation            = FindViewById<TextView>(Resource.Id.txt_manual_set_aux_naturalute);
            LayoutAuxPotentialValidation         = FindViewById<LinearLayout> (Resource.Id.ptset_aux_validation);



            // The touch handler is attached even when the multiplexer row is hidden, but
            // SetMultiplexerChannelSpinner is assigned only in the enabled branch below.
            FindViewById<Button>(Resource.Id.btnSetChannel).Touch  += BtnSetMultiplexerChannelOnTouch;
            if (AppSession.Settings.MultiplexerEnabled) {
                FindViewById<LinearLayout>(Resource.Id.multiplexerLayout).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.setmultiplexerLayout).Visibility = ViewStates.Visible;

                // One entry per configured channel, numbered from 1.
                var droplist = getMuxChannelsList();
                var muxAdaptor = new ArrayAdapter<int>(this, Android.Resource.Layout.SimpleSpinnerItem, droplist);
                muxAdaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                SetMultiplexerChannelSpinner = (Spinner)FindViewById(Resource.Id.ptset_multiplexer_channels);
                SetMultiplexerChannelSpinner.Adapter = muxAdaptor;
                // The device's channel number is passed to SetSelection as the position when the
                // list holds that number; any other value selects position 0.
                int muxPos = AppSession.Comm.MuxChannel;
                if (!droplist.Contains(muxPos)) {
                    muxPos = 0;
                }
                
                SetMultiplexerChannelSpinner.SetSelection(muxPos);
            } else {
                FindViewById<LinearLayout>(Resource.Id.multiplexerLayout).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.setmultiplexerLayout).Visibility = ViewStates.Gone;
            }

            BtnStirrerOn                     = FindViewById<Switch>(Resource.Id.ptset_stirrer_on);
            // Enabled from the settings here; ReloadUIOnDeviceStateChange later overrides this
            // through EnableStirrer(!IsPico).
            BtnStirrerOn.Enabled             = AppSession.Settings.StirrerEnabled;
            // Checked from the device before StirrerOnOnCheckedChange is attached, so the initial
            // value sends no stirrer command.
            BtnStirrerOn.Checked             = AppSession.Comm.Stirrer;
            BtnStirrerOn.CheckedChange       += StirrerOnOnCheckedChange;

            // Start refresh timer
            CheckUpdateTimer.Elapsed += CheckUpdate;
            // Polling begins only after every widget used by CheckUpdate has been assigned.
            CheckUpdateTimer.Start();
        }

        /// <summary>
        /// Reacts to two device properties. A PGStatMode change refreshes the current-range list,
        /// and an IsBipotOn change locks or frees the Pico mode and channel spinners. Both UI
        /// updates are posted through MainActivity.RunOnUiThread because the event can arrive off
        /// the UI thread.
        /// </summary>
        private void ConnMSOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //this means tehre is another update on the EMSTAT PICO!
            ClientConnectionMS connMs = (ClientConnectionMS)sender;
            if (e.PropertyName == nameof(ClientConnectionMS.PGStatMode))
            {
                //update supported current ranges
                EmStatPicoCapabilities capsEmstatPico = AppSession.Capabilities as EmStatPicoCapabilities;
                if (capsEmstatPico != null)
                {
                    // The capabilities object is told the new mode before
                    // SetSupportedCurrentRanges reads SupportedRanges from it, so the rebuilt list
                    // reflects that mode.
                    capsEmstatPico.ActiveSignalTrainConfiguration = connMs.PGStatMode;
                    AppSession.MainActivity.RunOnUiThread(SetSupportedCurrentRanges);
                }
            }

            if (e.PropertyName == nameof(ClientConnectionMS.IsBipotOn))
            {
                // The value is read once here so the posted lambda uses the state present when the
                // event fired.
                bool bipotOn = connMs.IsBipotOn;

                AppSession.MainActivity.RunOnUiThread(() =>
                {
                    EnablePicoAdvancedSettings(!bipotOn);
                });
            }
        }

        /// <summary>
        /// Sets the correct supported current ranges based on the current api status
        /// </summary>
        private void SetSupportedCurrentRanges()
        {
            // Replaces the list with the one the capabilities report now, which can change after a
            // PGStatMode update.
            SupportedRanges = AppSession.Capabilities.SupportedRanges;

            var adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedRanges));
            // Galvanostatic mode keeps the applied-range list; the selection logic below still
            // works from SupportedRanges.
            if (AppSession.IsConnected && AppSession.Comm.Mode == EnumMode.Galvanostatic)
            {
                adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedAppliedRanges));
            }
            adaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            CurrentSpinner.Adapter = adaptor;

            // If the previously chosen range is no longer offered, the range returned by Nearest
            // from the supported list is selected instead. Otherwise the same range is reselected
            // at its new index, so a list that only changed order keeps the user's choice.
            if (!AppSession.Capabilities.SupportedRanges.Contains(AppSession.LastCurrentRangeSelected))
            {
                //update current range
                CurrentRange nr = AppSession.LastCurrentRangeSelected.Nearest(AppSession.Capabilities.SupportedRanges);
                CurrentSpinner.SetSelection(SupportedRanges.ToList().IndexOf(nr));
            }
            else
            {
                CurrentSpinner.SetSelection(SupportedRanges.ToList().IndexOf(AppSession.LastCurrentRangeSelected));
            }
        }

        /// <summary>
        /// Hides the auxiliary-output setter for EmStatPicoCapabilities devices and shows it for
        /// others. The ptset_aux_layout row is changed only when the setting_row view of
        /// AppSession.MethodEditorActivity carries the tag "large", so that activity and its view
        /// must exist.
        /// </summary>
        private void ShowHideSetAuxInput() {
            FindViewById<LinearLayout>(Resource.Id.ptset_set_aux_layout).Visibility = AppSession.Comm.Capabilities is EmStatPicoCapabilities ? ViewStates.Gone : ViewStates.Visible;
            if (AppSession.MethodEditorActivity.FindViewById(Resource.Id.setting_row).Tag.ToString() == "large") {
                FindViewById<LinearLayout>(Resource.Id.ptset_aux_layout).Visibility = AppSession.Comm.Capabilities is EmStatPicoCapabilities ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Enable / disables the stirrer switch
        /// </summary>
        private void EnableStirrer(bool isEnabled)
        {
            // Disables the stirrer switch and dims it; the alpha makes the disabled state visible.
            BtnStirrerOn.Enabled = isEnabled;
            BtnStirrerOn.Alpha = isEnabled ? 1f : 0.4f;
        }

        /// <summary>
        /// Fills the mode spinner from AppSession.PGStatModes and selects the stored mode by its
        /// key index, or position 0 when the key is unknown. PGStatModesSpinnerOnItemSelected maps
        /// positions back through PGStatModesDic.ElementAt, so the labels must follow the
        /// dictionary key order.
        /// </summary>
        private void SetPGStatModesAdapter()
        {
            var adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, AppSession.PGStatModes);
            adaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            PGStatModesSpinner.Adapter = adaptor;
            PGStatModesSpinner.SetSelection(AppSession.PGStatModesDic.ContainsKey(AppSession.LastSetPGStatMode)
                ? AppSession.PGStatModesDic.Keys.ToList().IndexOf(AppSession.LastSetPGStatMode)
                : 0);
        }

        /// <summary>
        /// Same pattern as SetPGStatModesAdapter for channels: the labels come from
        /// AppSession.PGStatChannels, and positions map to keys of PGStatChannelsDic in enumeration
        /// order.
        /// </summary>
        private void SetPGStatChannelsAdapter()
        {
            var adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, AppSession.PGStatChannels);
            adaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            PotentiostatChannelsSpinner.Adapter = adaptor;
            PotentiostatChannelsSpinner.SetSelection(AppSession.PGStatChannelsDic.ContainsKey(AppSession.LastSetPotentiostatChannel)
                ? AppSession.PGStatChannelsDic.Keys.ToList().IndexOf(AppSession.LastSetPotentiostatChannel)
                : 0);
        }

        /// <summary>
        /// Stores the chosen mode even when disconnected, so it is reselected on the next visit.
        /// </summary>
        private async void PGStatModesSpinnerOnItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            // The position is turned into a key by enumerating the dictionary; for example,
            // position 1 yields the second key.
            PGStatModes selectedPGStatMode = (PGStatModes) AppSession.PGStatModesDic.ElementAt(e.Position).Key;
            AppSession.LastSetPGStatMode = (int)selectedPGStatMode;
            
            if (AppSession.IsConnected)
            {
                try
                {
                    // A command is sent only when the device's current mode differs, so
                    // reselecting the same mode, as happens when adapters are rebuilt, does not
                    // talk to the device.
                    if (_connMS != null && _connMS.PGStatMode != selectedPGStatMode)
                    {
                        // A mode change on the device raises PropertyChanged, which in
                        // ConnMSOnPropertyChanged rebuilds the current-range spinner.
                        await AppSession.Comm.Run(async (_) => await _connMS.SetPGStatModeAsync(selectedPGStatMode));
                    }
                }
                catch (System.TimeoutException)
                {
                    Abort();
                }
            }
        }

        /// <summary>
        /// Works like PGStatModesSpinnerOnItemSelected but for the channel; unlike that handler,
        /// any exception here ends in the timeout toast.
        /// </summary>
        private async void PotentiostatChannelsSpinnerOnItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            PotentionstatChannels selectedChannel = (PotentionstatChannels) AppSession.PGStatChannelsDic.ElementAt(e.Position).Key;
            AppSession.LastSetPotentiostatChannel = (int)selectedChannel;
            if (AppSession.IsConnected)
            {
                try
                {
                    // Skips the command when the device already reports this channel.
                    if (_connMS != null && _connMS.PGStatChannel != selectedChannel)
                    {
                        await AppSession.Comm.Run(async (_) => await _connMS.SetPGStatChannelAsync(selectedChannel));
                    }
                }
                catch
                {
                    Abort();
                }
            }
        }

        /// <summary>
        /// Shows the Pico mode and channel rows only when connected to a device whose capabilities
        /// are EmStatPicoCapabilities, then locks those spinners while the bipot switch is checked.
        /// </summary>
        void ShowHideManualEmStatAdvancedSettings() {
            LinearLayout PGStatModesContainer = FindViewById<LinearLayout>(Resource.Id.ptset_pgstatmodes_container);
            LinearLayout PGStatChannelsContainer = FindViewById<LinearLayout>(Resource.Id.ptset_pgstatchannels_container);

            // The null check comes before the type test; the type test alone would also be false
            // for null.
            if (AppSession.IsConnected && (AppSession.Capabilities != null) && AppSession.Capabilities is EmStatPicoCapabilities) {
                // manual control (potentiostat regime)
                PGStatModesContainer.Visibility = ViewStates.Visible;
                PGStatChannelsContainer.Visibility = ViewStates.Visible;
            } else {
                PGStatModesContainer.Visibility = ViewStates.Gone;
                PGStatChannelsContainer.Visibility = ViewStates.Gone;
            }
            // Runs for every device; for non-Pico devices it only changes spinners that are
            // hidden.
            EnablePicoAdvancedSettings(!BtnSetBiPotMode.Checked);
        }

        private List<int> getMuxChannelsList() {
            List<int> tempArray = new List<int>();       
            // For example, MultiplexerChannels = 4 gives [1, 2, 3, 4]; 0 or less gives an empty
            // list.
            for (int i = 1; i <= AppSession.Settings.MultiplexerChannels; i++) { 
                tempArray.Add(i);
            }
            return tempArray;
        }

        /// <summary>
        /// Sets the amplification factor mode, and channel mode on the emstat pico based on the bipot mode checkmark button in the gui
        /// </summary>
        private void EnablePicoAdvancedSettings(bool isEnabled)
        {
            // The spinners stay visible but are disabled and dimmed, so the user can see which
            // mode and channel bipot forced.
            PGStatModesSpinner.Enabled = isEnabled;
            PGStatModesSpinner.Alpha = isEnabled ? 1f : 0.7f;
            PotentiostatChannelsSpinner.Enabled = isEnabled;
            PotentiostatChannelsSpinner.Alpha = isEnabled ? 1f : 0.7f;
        }

        /// <summary>
        /// The bipot mode switch is overwritten in the EMSTAT pico to set up the PGStat mode and PGStatchannel based on whether the bipot switch is checked
        /// </summary>
        private async void OnBtnSetBiPotModeCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) {           
            // The try wraps the whole sequence, so a timeout in any step shows the toast and skips
            // the remaining commands.
            try {
            if (AppSession.IsConnected) {
                // The bipot-on command carries the range chosen in the bipot spinner, read by its
                // current position in SupportedBiPotCurrentranges.
                if (BtnSetBiPotMode.Checked) {
                
                    // Set bipot range
                    await AppSession.Comm.Run(async c => await c.SetBipotOnAndCurrentRangeAsync(SupportedBiPotCurrentranges[BiPotCurrentSpinner.SelectedItemPosition]));
                } else {
                    // switch off bipot first
                    await AppSession.Comm.Run(async c => await c.SetBipotOffAsync());
                }

                // Enable/disable available options depending on bipot mode state.
                EnableBiPotControls(BtnSetBiPotMode.Checked);
                
                // The second pass sets the Pico spinners, then the bipot mode from the radio
                // buttons, and finally sends the range again after the mode change. When
                // unchecked, the off command is sent once more after the controls have been
                // updated.
                if (BtnSetBiPotMode.Checked) {
                    if (IsPico) {
                        // for the pico set the EmStatPicoSetting gain and channel
                        int[] modesKeys = AppSession.PGStatModesDic.Keys.Select(k => k).ToArray();
                        // Moving the spinner raises PGStatModesSpinnerOnItemSelected, which stores
                        // the mode and sends it when the device differs; the index comes from the
                        // dictionary keys, the same order that handler uses.
                        PGStatModesSpinner.SetSelection(Array.IndexOf(modesKeys, (int) PGStatModes.Bipotentiostat));

                        int[] channelsKeys = AppSession.PGStatChannelsDic.Keys.Select(k => k).ToArray();
                        // Selecting Ch1 goes through PotentiostatChannelsSpinnerOnItemSelected in
                        // the same way.
                        PotentiostatChannelsSpinner.SetSelection(Array.IndexOf(channelsKeys, (int) PotentionstatChannels.Ch1));
                    }
                    // Set BiPot manual mode
                    EnumCalnoRenBipotMode bipotMode = RadioManualOffSetPotential.Checked
                        ? EnumCalnoRenBipotMode.offset
                        : EnumCalnoRenBipotMode.constant;
                    // SetBipotMode sends only when Comm.IsBipotOn is already true, so this step
                    // depends on the earlier bipot-on command having updated that state.
                    await SetBipotMode(bipotMode);
                    
                    // Resend current range
                    await AppSession.Comm.Run(async c => await c.SetBipotOnAndCurrentRangeAsync(SupportedBiPotCurrentranges[BiPotCurrentSpinner.SelectedItemPosition]));
                }
                else {
                    // switch off bipot
                    await AppSession.Comm.Run(async c => await c.SetBipotOffAsync());
                }
            }
            else {
                // No device connected - we do wish to keep static mode (for result display)
                await AppSession.Comm.Run(async c => await c.SetBipotOffAsync());
            }
            } catch (System.TimeoutException) {
                // Catches only timeouts; the spinner lock below still runs afterwards.
                Abort();
            }

            // Applied after the try so the Pico spinners follow the switch state even when a
            // command timed out.
            if (IsPico) {
                EnablePicoAdvancedSettings(!BtnSetBiPotMode.Checked);
            }
        }

        /// <summary>
        /// The bipot potential field, its set button and both mode radios are usable only while
        /// bipot is on; the button border turns blue when usable and red when locked.
        /// </summary>
        private void EnableBiPotControls(bool isEnabled) {
            // Disable bipot manual mode controls while in Bi-potentiostat mode...
            SetBiPotPotential.Enabled = isEnabled;
            BtnManualSetBiPotPotential.Enabled = isEnabled;
            RadioManualOffSetPotential.Enabled = isEnabled;
            RadioManualFixedPotential.Enabled = isEnabled;
            BtnManualSetBiPotPotential.SetBackgroundResource(isEnabled ? Resource.Drawable.buttonborderblue : Resource.Drawable.buttonborderred);
        }

        private async void OnRadioGrpBiPotModeChanged(object sender, RadioGroup.CheckedChangeEventArgs e) {
            // Any id other than the offset radio's counts as constant mode.
            var bipotMode = e.CheckedId == RadioManualOffSetPotential.Id ? EnumCalnoRenBipotMode.offset : EnumCalnoRenBipotMode.constant;

            // Stored as a bool so ShowHideManualBiPotSettings can check the matching radio on the
            // next reload.
            AppSession.LastSetBiPotModeIsOffset = e.CheckedId == RadioManualOffSetPotential.Id;

            // Set BiPot manual mode
            await SetBipotMode(bipotMode);
        }
        /// <summary>
        /// Sets the bipotential mode if bipot is on
        /// </summary>
        private async Task SetBipotMode(EnumCalnoRenBipotMode bipotMode)
        {
            // Without a connection, or with bipot off, only the stored flag changes; the mode
            // reaches the device when bipot is next switched on.
            if (AppSession.IsConnected && AppSession.Comm.IsBipotOn) {
                await AppSession.Comm.Run(async c => await c.ClientConnection.SetPSBiPotModeAsync(bipotMode));
            }
        }

        private async void OnBiPotCurrentSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs itemSelectedEventArgs) {
            // The position is stored whatever the connection state; OnCreate restores it on the
            // next visit.
            AppSession.LastBiPotCurrentRangeSelected = itemSelectedEventArgs.Position;

            // The new range is sent only while bipot is on, through the same command that switches
            // bipot on.
            if (AppSession.IsConnected && AppSession.Comm.IsBipotOn) {
                await AppSession.Comm.Run(async c => await c.SetBipotOnAndCurrentRangeAsync(SupportedBiPotCurrentranges[BiPotCurrentSpinner.SelectedItemPosition]));
            }
        }

        /// <summary>
        /// The bipot rows are shown only when connected, in Scientific app mode, potentiostatic
        /// mode, with capabilities present and BiPotPresent set; otherwise they are hidden and the
        /// switch disabled.
        /// </summary>
        private void ShowHideManualBiPotSettings() {
            LinearLayout BiPotModesContainer             = FindViewById<LinearLayout>(Resource.Id.ptset_bipot_modes_container);
            LinearLayout BiPotCurrentRangeContainer      = FindViewById<LinearLayout>(Resource.Id.ptset_bipot_currentranges_container);
            TextView BiPotModeLabel                      = (TextView) FindViewById(Resource.Id.BiPotModeLabel);
            
            if (AppSession.IsConnected && (AppSession.AppMode == enumAppMode.Scientific) && (AppSession.Comm.Mode == EnumMode.Potentiostatic) &&
                (AppSession.Capabilities != null) && AppSession.Capabilities.BiPotPresent) {
                // manual control (potentiostat regime), BiPot present
                BiPotModesContainer.Visibility = ViewStates.Visible;
                BiPotCurrentRangeContainer.Visibility = ViewStates.Visible;
                // Bipot can only be switched while the cell switch is checked.
                BtnSetBiPotMode.Enabled = BtnSetCellMode.Checked;
                // Restoring the radio can raise OnRadioGrpBiPotModeChanged, which sends the mode
                // if bipot is on.
                RadioGrpBiPotPotentialMode.Check(AppSession.LastSetBiPotModeIsOffset ? RadioManualOffSetPotential.Id : RadioManualFixedPotential.Id);
                // Copying the device state into the switch raises OnBtnSetBiPotModeCheckedChange
                // when the value changes, which sends the matching bipot commands.
                BtnSetBiPotMode.Checked  = AppSession.Comm.IsBipotOn;
            }
            else {
                BiPotModesContainer.Visibility = ViewStates.Gone;
                BiPotCurrentRangeContainer.Visibility = ViewStates.Gone;
                BtnSetBiPotMode.Enabled = false;
            }
            // Runs in both branches, so the manual bipot controls always match the switch.
            EnableBiPotControls(BtnSetBiPotMode.Checked);
        }

        /// <summary>
        /// Press turns the button red and release turns it green. Only on release is the field
        /// parsed and the value sent.
        /// </summary>
        private async void OnBtnManualSetBiPotPotentialClick(object sender, View.TouchEventArgs e) {
            if (e.Event.Action == MotionEventActions.Down) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonborderred);
            }
            if (e.Event.Action == MotionEventActions.Up) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonbordergreen);

                float biPotPotential;
                // The field is read through FindViewById here; it is the same view held in
                // SetBiPotPotential.
                bool success = float.TryParse(FindViewById<EditText>(Resource.Id.ptset_bipot_potential_input).Text, out biPotPotential);

                // Text that does not parse is ignored on release; the validator has already shown
                // the message and disabled the button.
                if (success) {
                    if (AppSession.IsConnected) {
                        // Set biPotPotential
                        await AppSession.Comm.Run(async c => await c.SetBiPotPotentialAsync(biPotPotential));
                    }

                    // The keyboard is closed even when no device is connected, as long as the text
                    // parsed.
                    if (AppSession.SoftKeyboard.KeyBoardOpened) { AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<RelativeLayout>(Resource.Id.ptset_layout_penbase)); }
                }
            }
        }

        private void OnSetBiPotPotentialTextChanged(object sender, global::Android.Text.TextChangedEventArgs e) {
            // Only text that passes ValidateBiPotPotential is stored, so an invalid edit leaves
            // the last valid value in AppSession.
            if (ValidateBiPotPotential()) {
                // This is only to remember the values between activity switches, so it is done every time that the input value changes.
                AppSession.LastSetManualBiPotPotential = SetBiPotPotential.Text;
            }
        }

        private void OnSetPotentialTextChanged(object sender, global::Android.Text.TextChangedEventArgs e) {
            // The validator is chosen from AppSession.Comm.Mode, not from the mode switch, so the
            // two must agree for the correct limits to apply.
            if (AppSession.Comm.Mode == EnumMode.Potentiostatic) validateSetPotential();
            else validateSetCurrent();
        }

        //Some user input validation (= orange frame around input if validation fails)
        private void validateSetCurrent() {
            float value;
            // float.TryParse follows the current culture's decimal separator.
            bool success = float.TryParse(SetPotential.Text, out value);

            if (success) {
                // The limits are inclusive; for example, with limits of 0 and 1, an input of 1.5
                // shows the range message, disables the set button and turns it red.
                if (value < AppSession.Capabilities.MinCurrent || value > AppSession.Capabilities.MaxCurrent) {
                    SetPotentialValidation.Text = "Current value must be between " + AppSession.Capabilities.MinCurrent.ToString() + " and " + AppSession.Capabilities.MaxCurrent.ToString();
                    LayoutManualPotentialValidation.Visibility = ViewStates.Visible;
                    FindViewById<Button>(Resource.Id.btnsetpotential).Enabled = false;
                    FindViewById<Button>(Resource.Id.btnsetpotential).SetBackgroundResource(Resource.Drawable.buttonborderred);
                }
                else {
                    SetPotentialValidation.Text = "";
                    LayoutManualPotentialValidation.Visibility = ViewStates.Gone;
                    FindViewById<Button>(Resource.Id.btnsetpotential).Enabled = true;
                    FindViewById<Button>(Resource.Id.btnsetpotential).SetBackgroundResource(Resource.Drawable.buttonbordergreen);
                }
            }
            else {
                SetPotentialValidation.Text = "Please enter a valid value for current";
                LayoutManualPotentialValidation.Visibility = ViewStates.Visible;
                FindViewById<Button>(Resource.Id.btnsetpotential).Enabled = false;
                FindViewById<Button>(Resource.Id.btnsetpotential).SetBackgroundResource(Resource.Drawable.buttonborderred);
            }
        }

        private void validateSetPotential() {
            float value;
            bool success = float.TryParse(SetPotential.Text, out value);

            if (success) {
                // Same checks as validateSetCurrent but against the potential limits; for example,
                // with limits of -2 and 2, the input 2 passes and 2.1 fails.
                if (value < AppSession.Capabilities.MinPotential || value > AppSession.Capabilities.MaxPotential) {
                    SetPotentialValidation.Text = "Potential value must be between " + AppSession.Capabilities.MinPotential.ToString() + " and " + AppSession.Capabilities.MaxPotential.ToString();
                    LayoutManualPotentialValidation.Visibility = ViewStates.Visible;
                    FindViewById<Button>(Resource.Id.btnsetpotential).Enabled = false;
                    FindViewById<Button>(Resource.Id.btnsetpotential).SetBackgroundResource(Resource.Drawable.buttonborderred);
                }
                else {
                    SetPotentialValidation.Text = "";
                    LayoutManualPotentialValidation.Visibility = ViewStates.Gone;
                    FindViewById<Button>(Resource.Id.btnsetpotential).Enabled = true;
                    FindViewById<Button>(Resource.Id.btnsetpotential).SetBackgroundResource(Resource.Drawable.buttonbordergreen);
                }
            }
            else {
                SetPotentialValidation.Text = "Please enter a valid value for potential";
                LayoutManualPotentialValidation.Visibility = ViewStates.Visible;
                FindViewById<Button>(Resource.Id.btnsetpotential).Enabled = false;
                FindViewById<Button>(Resource.Id.btnsetpotential).SetBackgroundResource(Resource.Drawable.buttonborderred);
            }
        }

        //Some user input validation (= orange frame around input if validation fails)
        private bool ValidateBiPotPotential() {
            bool success;
            float biPotPotential;

            // Each branch below assigns success, so this initial value is never the one returned.
            success = true;

            // Check BiPotPotential value
            if (float.TryParse(SetBiPotPotential.Text, out biPotPotential)) {
                // The bipot potential has its own limits, MinPotentialBipot and MaxPotentialBipot,
                // separate from the main potential limits.
                if (biPotPotential < AppSession.Capabilities.MinPotentialBipot ||
                    biPotPotential > AppSession.Capabilities.MaxPotentialBipot) {
                    success                                         = false;
                    SetBiPotPotentialValidation.Text                = "BiPot potential value must be between " + AppSession.Capabilities.MinPotentialBipot.ToString() + " and " + AppSession.Capabilities.MaxPotentialBipot.ToString();
                }
                else {
                    success                                         = true;
                    SetBiPotPotentialValidation.Text                = "";
                    // The success branch hides the message row and re-enables the button; every
                    // failure is handled once in the block below.
                    LayoutBiPotPotentialValidation.Visibility       = ViewStates.Gone;
                    BtnManualSetBiPotPotential.Enabled              = true;
                    BtnManualSetBiPotPotential.SetBackgroundResource(Resource.Drawable.buttonbordergreen);
                }
            }
            else {
                success                                             = false;
                SetBiPotPotentialValidation.Text                    = "Please enter a valid value for BiPot potential";
            }

            // Shared failure handling for both the out-of-range and the unparsable case: the
            // message row is shown and the set button disabled and red.
            if (!success) {
                LayoutBiPotPotentialValidation.Visibility           = ViewStates.Visible;
                BtnManualSetBiPotPotential.Enabled                  = false;
                BtnManualSetBiPotPotential.SetBackgroundResource(Resource.Drawable.buttonborderred);
            }

            // Callers use the result to decide whether the text is stored in AppSession.
            return success;
        }

        //Some user input validation for Aux potential(= orange frame around input if validation fails)
        private bool ValidateAuxPotential() {
            bool success;
            float auxPotential;

            success = true;

            // Check AuxPotential value
            if (float.TryParse(SetAuxPotential.Text, out auxPotential)) {
                // The allowed range comes from the DACAuxiliary limits; the set handler later
                // clamps to 0 and to the same maximum.
                if (auxPotential < AppSession.Capabilities.DACAuxiliary.MinValue ||
                    auxPotential > AppSession.Capabilities.DACAuxiliary.MaxValue) {
                    success = false;
                    SetAuxPotentialValidation.Text = "Auxiliary potential value must be between " + AppSession.Capabilities.DACAuxiliary.MinValue.ToString() + " and " + AppSession.Capabilities.DACAuxiliary.MaxValue.ToString();
                }
                else {
                    success = true;
                    SetAuxPotentialValidation.Text = "";
                    LayoutAuxPotentialValidation.Visibility = ViewStates.Gone;
                    BtnSetAuxPotential.Enabled = true;
                    BtnSetAuxPotential.SetBackgroundResource(Resource.Drawable.buttonbordergreen);

                }
            }
            else {
                success = false;
                SetAuxPotentialValidation.Text = "Please enter a valid value for Aux potential";
            }

            if (!success) {
                LayoutAuxPotentialValidation.Visibility = ViewStates.Visible;
                BtnSetAuxPotential.Enabled = false;
                BtnSetAuxPotential.SetBackgroundResource(Resource.Drawable.buttonborderred);
            }

            return success;
        }

        // This method is to remember the values between activity switches
        private void OnSetAuxPotentialTextChanged(object sender, global::Android.Text.TextChangedEventArgs e) {

            // Stores only validated text, so LastSetManualAuxPotential always holds the last
            // accepted value.
            if (ValidateAuxPotential()) {
                AppSession.LastSetManualAuxPotential = SetAuxPotential.Text;
            }
        }

        //for some reason, while connecting, this method is called because it seems we try to turn off the stirrer, which was CheckedChange false property (and not checked)
        private bool IgnoreCheckedChange;
        /// <summary>
        /// Sends the stirrer state on each user toggle while connected. If the command times out,
        /// the switch is set back and the toast is shown.
        /// </summary>
        private async void StirrerOnOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // IgnoreCheckedChange is shared by the stirrer, mode and cell handlers. A handler that
            // reverts a switch sets it to true, the revert raises CheckedChange again, and that
            // second call only clears the flag.
            if (!IgnoreCheckedChange)
            {
                if (AppSession.IsConnected)
                {
                    try
                    {
                        await AppSession.Comm.Run(async c => await c.SetStirrerAsync(checkedChangeEventArgs.IsChecked));
                    }
                    catch (System.TimeoutException)
                    {
                        // The flag must be set before the revert below, because setting Checked
                        // raises this handler again at once.
                        IgnoreCheckedChange = true;
                        ((Switch) sender).Checked = !checkedChangeEventArgs.IsChecked;
                        Abort();
                    }
                }
            }
            else
            {
                // Consumes the event caused by the revert, so the reverted state is not sent to
                // the device.
                IgnoreCheckedChange = false;
            }
        }

        //BUTTONS & EVENTS
        private async void BtnSetMultiplexerChannelOnTouch(object sender, View.TouchEventArgs eventArgs) {
            // Press turns the button red. Release turns it green and sends the selected channel.
            if (eventArgs.Event.Action == MotionEventActions.Down) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonborderred);
            }
            if (eventArgs.Event.Action == MotionEventActions.Up) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonbordergreen);
                if (AppSession.IsConnected) {
                    try {
                        // Sends the spinner's zero-based position, not the channel number shown in
                        // the list.
                        await AppSession.Comm.Run(async c => await c.SetMuxChannelAsync(SetMultiplexerChannelSpinner.SelectedItemPosition));
                    } catch(System.TimeoutException) {
                        Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Switches the screen between potentiostatic (checked) and galvanostatic mode. It rebuilds
        /// the range spinner for the new mode, updates the input label and text, sends the new mode
        /// to the device, and then refreshes the bipot rows.
        /// </summary>
        private async void IOrEOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            if (!IgnoreCheckedChange) {
                if (AppSession.IsConnected) {
                    // The potentiostatic adapter is built first and replaced in the galvanostatic
                    // branch.
                    var adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedRanges));
                        // Going to potentiostatic replaces the adapter without calling
                        // SetSelection on it.
                        if (checkedChangeEventArgs.IsChecked) {
                            FindViewById<TextView>(Resource.Id.current_prefix).Text = "Set Potential(V)";
                            SetPotential.Text = AppSession.Comm.ClientConnection.LastPotentialSet.ToString();
                            adaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        CurrentSpinner.Adapter = adaptor;
                    } else {
                        // Defaults to the index of the device's first applied range, and switches
                        // to the range chosen in potentiostatic mode if the applied list contains
                        // it. For example, 1 mA selected at position 4 of SupportedRanges becomes
                        // that range's index in the applied list.
                        var posnew = SupportedAppliedRanges.IndexOf(AppSession.Comm.Capabilities.SupportedAppliedRanges[0]);
                        adaptor = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedAppliedRanges));
                        // This reads the old adapter's position against SupportedRanges, so it
                        // must run before the adapter is replaced a few lines below.
                        if (AppSession.Comm.Capabilities.SupportedAppliedRanges.Contains(SupportedRanges[CurrentSpinner.SelectedItemPosition])) {
                            posnew = AppSession.Comm.Capabilities.SupportedAppliedRanges.IndexOf(SupportedRanges[CurrentSpinner.SelectedItemPosition]);
                        }
                        adaptor.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        CurrentSpinner.Adapter = adaptor;
                        CurrentSpinner.SetSelection(posnew);
                        FindViewById<TextView>(Resource.Id.current_prefix).Text = "Set Current(*" + GetSupportedRangeNames(SupportedAppliedRanges)[posnew] + ")";
                        SetPotential.Text = AppSession.Comm.ClientConnection.LastCurrentSet.ToString();
                    }
                    
                    // If the cell was on, unchecking it runs BtnSetCellModeOnCheckedChange, which
                    // sends the new mode through SetModeCR. Otherwise SetModeCR is called here, so
                    // the mode is sent exactly once on either path.
                    if (BtnSetCellMode.Checked) {
                        BtnSetCellMode.Checked = false;
                    } else {
                        await SetModeCR();
                    }
                    // Bipot rows depend on AppSession.Comm.Mode, so they are refreshed after the
                    // mode change.
                    ShowHideManualBiPotSettings();
                }
            } else {
                IgnoreCheckedChange = false;
            }
        }

        /// <summary>
        /// Sends the mode read from the switch, the cell switch state and the selected range in one
        /// command.
        /// </summary>
        private async Task SetModeCR() {
            EnumMode mode = FindViewById<Switch>(Resource.Id.ptset_mode).Checked ? EnumMode.Potentiostatic : EnumMode.Galvanostatic;
            // The range list is chosen to match the adapter for the mode, because CurrentSpinner
            // positions index into that list.
            if(mode == EnumMode.Potentiostatic) {
                await AppSession.Comm.Run(async c => await c.SendModeCRAsync(mode, BtnSetCellMode.Checked, SupportedRanges[CurrentSpinner.SelectedItemPosition]));
            } else {
                await AppSession.Comm.Run(async c => await c.SendModeCRAsync(mode, BtnSetCellMode.Checked, SupportedAppliedRanges[CurrentSpinner.SelectedItemPosition]));
            }
        }
        /// <summary>
        /// Sends the cell switch state through SetModeCR, after a SetCellTypeAsync(0) call. The
        /// bipot switch can only be used while the cell is checked, and a timeout reverts the cell
        /// switch.
        /// </summary>
        private async void BtnSetCellModeOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            if (!IgnoreCheckedChange) {
                if (AppSession.IsConnected) {
                    //Start use bipot
                    BtnSetBiPotMode.Enabled = BtnSetCellMode.Checked;
                    try {
                        // The cell type command runs before SetModeCR, which carries the new cell
                        // state.
                        await AppSession.Comm.Run(async c => await c.ClientConnection.SetCellTypeAsync(0));
                        await SetModeCR();
                    } catch (System.TimeoutException) {
                            IgnoreCheckedChange = true;
                            ((Switch)sender).Checked = !checkedChangeEventArgs.IsChecked;
                            Abort();
                    }
                    //End use bipot
                    if (!AppSession.Comm.CellOn) {
                        // Once the device reports the cell off, bipot is unchecked, which runs
                        // OnBtnSetBiPotModeCheckedChange and sends bipot off.
                        BtnSetBiPotMode.Checked = false;
                    }
                }
                else {
                    // Without a connection, bipot is unchecked and locked, and the unchecking
                    // still runs its handler.
                    BtnSetBiPotMode.Checked = false;
                    BtnSetBiPotMode.Enabled = false;
                }
            }
            else {
                IgnoreCheckedChange = false;
            }
        }

        /// <summary>
        /// Press turns the button red, a drag turns it blue, and release turns it green and sends
        /// the value. It is sent as a potential when the mode switch is checked and as a current
        /// otherwise.
        /// </summary>
        private async void BtnSetPotentialOnClick(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonborderred);
            }

            if(touchEventArgs.Event.Action == MotionEventActions.Move) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonborderblue);
            }

            // Only a release that parses and happens while connected sends anything.
            if (touchEventArgs.Event.Action == MotionEventActions.Up) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonbordergreen);
                if (AppSession.IsConnected) {
                    float value;
                    if (float.TryParse(SetPotential.Text, out value)) {
                        try {
                            // Compares the switch state converted to 1 or 0; checked means
                            // SetPotentialAsync, unchecked means SetCurrentAsync with the value
                            // widened to double.
                            if ((FindViewById<Switch>(Resource.Id.ptset_mode).Checked ? 1 : 0) == 1)
                                await AppSession.Comm.Run(async c => await c.SetPotentialAsync(value));
                            else await AppSession.Comm.Run(async c => await c.ClientConnection.SetCurrentAsync((double) value));

                            if (AppSession.SoftKeyboard.KeyBoardOpened) { AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<RelativeLayout>(Resource.Id.ptset_layout_penbase)); }
                        } catch(System.TimeoutException) {
                            Abort();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the auxiliary output on release. The value is clamped to 0 and the device maximum,
        /// so a value outside the range is sent as the nearest limit instead of being refused.
        /// </summary>
        private async void BtnSetAuxPotentialOnClick(object sender, View.TouchEventArgs touchEventArgs) {
            if (touchEventArgs.Event.Action == MotionEventActions.Down) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonborderred);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Move) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonborderblue);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up) {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonbordergreen);
                if (AppSession.IsConnected) {
                    float value;
                    if (float.TryParse(SetAuxPotential.Text, out value)) {

                        // AuxPotential Min. value = 0V
                        if (value < 0) {
                            // For example, -0.3 becomes 0.
                            value = 0;
                        }

                        // AuxPotential Max. value of the connected device
                        if (value > AppSession.Capabilities.DACAuxiliary.MaxValue) {
                            // For example, with DACAuxiliary.MaxValue 4, an input of 5 becomes 4.
                            value = AppSession.Capabilities.DACAuxiliary.MaxValue;
                        }

                        // The keyboard is closed before the command is awaited, unlike the
                        // potential button, which closes it after the send.
                        if (AppSession.SoftKeyboard.KeyBoardOpened) { AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<RelativeLayout>(Resource.Id.ptset_layout_penbase)); }
                        try {
                            await AppSession.Comm.Run(async c => await c.SetExternalOutputAsync(value));
                        } catch (System.TimeoutException) {
                            Abort();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the chosen range position and range, sends it with the mode to the device, and
        /// updates the input label. The first event after creation only restores the stored
        /// position.
        /// </summary>
        private async void CurrentSpinnerOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs itemSelectedEventArgs) {
            if (!FirstStart) {
                // The position and the SupportedRanges entry are stored even in galvanostatic
                // mode, where the spinner actually shows applied ranges.
                AppSession.LastCurrentRangeSelectedPosition = CurrentSpinner.SelectedItemPosition;
                // This indexes SupportedRanges by the current spinner position, so that list has
                // to be at least as long as the list the spinner shows.
                AppSession.LastCurrentRangeSelected = SupportedRanges[CurrentSpinner.SelectedItemPosition];
                if (AppSession.IsConnected) {
                    try {
                        EnumMode mode = FindViewById<Switch>(Resource.Id.ptset_mode).Checked ? EnumMode.Potentiostatic : EnumMode.Galvanostatic;
                        if (mode == EnumMode.Potentiostatic) {
                            await AppSession.Comm.Run(async c => await c.SendModeCRAsync(mode, BtnSetCellMode.Checked, SupportedRanges[CurrentSpinner.SelectedItemPosition]));
                        } else {
                            await AppSession.Comm.Run(async c => await c.SendModeCRAsync(mode, BtnSetCellMode.Checked, SupportedAppliedRanges[CurrentSpinner.SelectedItemPosition]));
                        }
                    }
                    catch (System.TimeoutException) {
                        Abort();
                    }
                }
                // In galvanostatic mode the label shows the applied range name as the unit, for
                // example "Set Current(* 1 mA)" if that is the description.
                if (!FindViewById<Switch>(Resource.Id.ptset_mode).Checked) {
                    FindViewById<TextView>(Resource.Id.current_prefix).Text = "Set Current(* " + GetSupportedRangeNames(SupportedAppliedRanges)[CurrentSpinner.SelectedItemPosition] + ")";
                } else {
                    FindViewById<TextView>(Resource.Id.current_prefix).Text = "Set Potential(V)";
                }
            } else {
                ((Spinner)sender).SetSelection(AppSession.LastCurrentRangeSelectedPosition);
            }
            // Cleared after every event, so only the very first one takes the restore branch.
            FirstStart = false;
        }

        /// <summary>
        /// Returns a fixed list of ten ranges, from 100 nA to 10 A, unless a connected device
        /// reports a different list. Then the device's list object itself is returned.
        /// </summary>
        public List<CurrentRange> GetSupportedRanges() {
            List<CurrentRange> list = new List<CurrentRange>() {
                new CurrentRange(CurrentRanges.cr100nA),
                new CurrentRange(CurrentRanges.cr1uA),
                new CurrentRange(CurrentRanges.cr10uA),
                new CurrentRange(CurrentRanges.cr100uA),
                new CurrentRange(CurrentRanges.cr1mA),
                new CurrentRange(CurrentRanges.cr10mA),
                new CurrentRange(CurrentRanges.cr100mA),
                new CurrentRange(CurrentRanges.cr1A),
                new CurrentRange(CurrentRanges.cr5A),
                new CurrentRange(CurrentRanges.cr10A)
            };
            // Without a connection the fixed list is always used.
            if (AppSession.IsConnected) {
                // We check if the current ranges reported by the connected instrument differs from the standard list of ranges...
                var same = true;
                // For example, a device reporting nine ranges differs in count from the ten here,
                // so its list is used without comparing elements.
                if (AppSession.Capabilities.SupportedRanges.Count != list.Count) {
                    same = false;
                } else {
                    for (int i = 0; i < list.Count; i++) {
                        if (!list[i].Equals(AppSession.Capabilities.SupportedRanges[i])) {
                            same = false;
                            break;
                        }
                    }
                }
                // When the device reports the same ranges in the same order, the fixed list is
                // kept and the device's list is not used.
                if (!same) {
                    list = AppSession.Capabilities.SupportedRanges;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns each range's Description in list order; an empty list gives an empty array.
        /// Spinner positions therefore match indexes in the list passed in.
        /// </summary>
        public string[] GetSupportedRangeNames(List<CurrentRange> supportedRanges) {
            string[] rangenames = new string[supportedRanges.Count];
            for (int i = 0; i < supportedRanges.Count; i++) {
                rangenames[i] = supportedRanges[i].Description;
            }
            return rangenames;
        }

        /// <summary>
        /// Re-syncs the whole screen with the device on resume and whenever it is called through
        /// AppSession.ManualControlActivity. It covers mode availability, labels, aux input,
        /// stirrer, Pico spinners, bipot rows and advanced settings, and closes the screen when no
        /// device is connected.
        /// </summary>
        public void ReloadUIOnDeviceStateChange() {
            if (AppSession.IsConnected) {
                // The cell switch is enabled only when the device reports the cell on; the timer
                // later enables it whenever connected.
                BtnSetCellMode.Enabled = AppSession.Comm.CellOn;

                // Only galvanostat-capable devices keep the mode switch and both mode rows.
                if (AppSession.Capabilities.IsGalvanostat) {
                    FindViewById<Switch>(Resource.Id.ptset_mode).Enabled = true;
                    FindViewById<LinearLayout>(Resource.Id.ptset_mode_potential).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.ptset_mode_current).Visibility = ViewStates.Visible;
                } else {
                    // Forcing potentiostatic raises IOrEOnCheckedChange when the switch was off,
                    // which sends the mode to the device.
                    FindViewById<Switch>(Resource.Id.ptset_mode).Checked = true;
                    FindViewById<Switch>(Resource.Id.ptset_mode).Enabled = false;
                    FindViewById<LinearLayout>(Resource.Id.ptset_mode_potential).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.ptset_mode_current).Visibility = ViewStates.Gone;
                }

                //New M8
                if (AppSession.Comm.Mode == EnumMode.Potentiostatic) {
                    // In potentiostatic mode the input shows the last potential set.
                    FindViewById<TextView>(Resource.Id.current_prefix).Text = "Set Potential(V)";
                    SetPotential.Text = AppSession.Comm.ClientConnection.LastPotentialSet.ToString();
                } else {
                    // In galvanostatic mode the label shows the applied range at the stored
                    // position; the input text is left as it is.
                    FindViewById<TextView>(Resource.Id.current_prefix).Text = "Set Current(*" + GetSupportedRangeNames(SupportedAppliedRanges)[AppSession.LastCurrentRangeSelectedPosition] + ")";
                }
                // Tells the user the upper limit, the same DACAuxiliary.MaxValue used for
                // validation and clamping.
                FindViewById<TextView>(Resource.Id.aux_prefix).Text = "Set AUX Potential(V)\r\nMax: " + AppSession.Capabilities.DACAuxiliary.MaxValue.ToString();

                ShowHideSetAuxInput();
                // Pico devices get a disabled, dimmed stirrer switch; all others get it enabled,
                // overriding the settings-based value from OnCreate.
                this.EnableStirrer(!this.IsPico);
                
                // Adapters are rebuilt first, then the stored key's index is selected. This raises
                // the spinner handlers, which send only when the device's value differs.
                if (AppSession.Capabilities is EmStatPicoCapabilities)
                {
                    SetPGStatModesAdapter();
                    int[] modesKeys = AppSession.PGStatModesDic.Keys.Select(k => k).ToArray();
                    PGStatModesSpinner.SetSelection(Array.IndexOf(modesKeys, AppSession.LastSetPGStatMode));

                    SetPGStatChannelsAdapter();
                    int[] channelsKeys = AppSession.PGStatChannelsDic.Keys.Select(k => k).ToArray();
                    PotentiostatChannelsSpinner.SetSelection(Array.IndexOf(channelsKeys, AppSession.LastSetPotentiostatChannel));
                }
                                
                // Setting the text runs OnSetAuxPotentialTextChanged, so the restored value is
                // validated at once.
                SetAuxPotential.Text = AppSession.LastSetManualAuxPotential;
                // This can raise StirrerOnOnCheckedChange, which sends the stirrer state when
                // connected.
                BtnStirrerOn.Checked = AppSession.Comm.Stirrer;
                ShowHideManualBiPotSettings();
                // Bipot is unchecked when the cell switch shows on but the device reports the cell
                // off.
                if (BtnSetCellMode.Checked && !AppSession.Comm.CellOn) {
                    BtnSetBiPotMode.Checked = false;
                }

                // Runs last because it reads BtnSetBiPotMode.Checked after the bipot updates
                // above.
                ShowHideManualEmStatAdvancedSettings();
            } else {
                // Without a connection the screen closes; Close also stops the timer.
                this.Close();
            }
        }

        /// <summary>
        /// Runs on the timer thread and posts to the UI thread. While connected it keeps the cell
        /// switch enabled, and on disconnect it closes the screen.
        /// </summary>
        private void CheckUpdate(object sender, System.Timers.ElapsedEventArgs e) {
            RunOnUiThread(new Runnable(() => {
                if (AppSession.IsConnected) {
                    BtnSetCellMode.Enabled = true;
                } else {
                    this.Close();
                }
            }));
        }

        /// <summary>
        /// Shown on MainActivity's context, so the message still appears after this screen has
        /// closed.
        /// </summary>
        private void Abort() {
            Toast.MakeText(AppSession.MainActivity, "Connection timed out. The device may be busy or unresponsive, please try again and re-connect and/or restart the device if this happens more often.", ToastLength.Long).Show();
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// The first Back press only closes an open soft keyboard; a later press closes the screen
        /// through Close.
        /// </summary>
        public override void OnBackPressed() {
            if (AppSession.SoftKeyboard.KeyBoardOpened) {
                AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<RelativeLayout>(Resource.Id.ptset_layout_penbase));
            } else {
                this.Close();
            }
        }

        /// <summary>
        /// Shared exit path for the back button, the timer and ReloadUIOnDeviceStateChange.
        /// </summary>
        public void Close() {
            // The timer is stopped first, so no further CheckUpdate call arrives during teardown.
            this.CheckUpdateTimer.Dispose();
            
            if (_connMS != null)
            {
                // The check is needed because _connMS is null when the connection is not a
                // ClientConnectionMS.
                _connMS.PropertyChanged -= ConnMSOnPropertyChanged;
            }
            
            // Clearing the global reference keeps other code from calling into a finished
            // activity.
            AppSession.ManualControlActivity = null;
            // Calls the base back handling directly, skipping the keyboard check in the override,
            // so the activity finishes.
            base.OnBackPressed();
        }

        protected override void OnResume() {
            base.OnResume();
            // Every return to the screen re-reads the device state, since the device may have
            // changed while the screen was hidden.
            this.ReloadUIOnDeviceStateChange();
        }

        #endregion
    }
}
