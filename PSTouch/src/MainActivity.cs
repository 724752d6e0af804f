/*
 * Runs the app's main screen: a tab host with plot, method and analysis tabs, overlay menus for
 * starting measurements and choosing the app mode, and the options menu for file, share, device
 * and help actions. OnCreate resets the shared AppSession state, registers this activity in it,
 * builds the tabs and touch handlers, and then either starts the first-start resource copy or
 * loads the editor method directly. OnResume requests permissions one group at a time and applies
 * the current mode's look only when no request is pending and first-start copying is over.
 * Bluetooth and USB background activities feed devices into Connect, which creates the
 * CommManager, checks firmware and attaches disconnect and measurement handlers that update menus
 * on the UI thread. File picker results come back through OnActivityResult, keyed by the returned
 * action and the Operation extra. Nested classes supply the action bar gradient sweep, a fade-out
 * animation and the zip writer used for sharing.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using static CalnoRen.MethodScript;
using CalnoRen.CalbeNia;
using CalnoRen.CalbeNia.Comm;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.CalbeNia.Utils;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Net;
using Java.Util.Zip;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// SingleTask launch keeps one instance of this activity in its task, so a later launch with a
    /// file view intent arrives in OnNewIntent instead of creating a second activity. Orientation
    /// and screen size changes are declared as handled here, so Android calls
    /// OnConfigurationChanged and keeps the activity and its session state instead of recreating
    /// it.
    /// </summary>
    [Activity(Label = "@string/app_name",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
        Theme = "@style/AppThemeTablet", MainLauncher = true, HardwareAccelerated = true,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class MainActivity : ParentTabActivity
    {
        /// <summary>
        /// Filled from the installed package's version name in OnCreate. OnCreate compares it with
        /// the copy kept in settings to decide whether first-start work runs, and InitAnalytics
        /// sends it with the start event. Being static, it keeps its value across activity
        /// instances in the same process.
        /// </summary>
        public static String VersionString = "";
        /// <summary>
        /// The three overlay menus and their visibility flags are kept in step by the Show and Hide
        /// methods below. OnBackPressed and HandleMenuItemSelected read the flags, not the views'
        /// Visibility, when deciding whether a press closes a menu, and several touch handlers act
        /// only while the matching flag is true.
        /// </summary>
        public LinearLayout SelectModeMenu;
        public Boolean SelectModeMenuVisible = false;
        public LinearLayout StartSettingsMenu;
        public Boolean StartSettingsMenuVisible = false;
        public LinearLayout StartSettingsForAnalysisMenu;
        public Boolean StartSettingsForAnalysisMenuVisible = false;
        /// <summary>
        /// Both background activities are created and registered at the end of OnCreate. Their
        /// device events are the only paths in this class into Connect, and only the USB one also
        /// reports detaches, which go to Disconnect(UsbDevice).
        /// </summary>
        private CalnoRen.CalbeNia.Comm.BlueToothChildActivity _blueToothActivity;
        private CalnoRen.CalbeNia.Comm.UsbChildActivity _usbActivity;
        /// <summary>
        /// Created once in OnCreate. Connect hands it each new CommManager and Comm_Disconnected
        /// sets that back to null; its warnings come back through AutosaveOnWarningMessage as short
        /// toasts.
        /// </summary>
        private AutoSave Autosave;
        /// <summary>
        /// Starts as true, so OnResume starts no first-start copy until the flag is cleared. It is
        /// cleared before the all-files-access settings screen is opened and again when a copy
        /// finishes on the worker thread.
        /// </summary>
        private bool IsResourceCopying = true;
        /// <summary>
        /// Button fields for the two start menus. Each role handler detaches itself from, and later
        /// reattaches to, the same field it was added to in OnCreate, so these must keep referring
        /// to the views found there.
        /// </summary>
        private Button BtnClearCurves, BtnSt1, BtnSt2, BtnSt3, BtnSt4, BtnCancel, BtnOverlayCurves, BtnSample;
        /// <summary>
        /// The location pair and the storage pair are requested under their own request codes, and
        /// OnRequestPermissionsResult uses the code to choose the message and the list asked for
        /// again on RETRY.
        /// </summary>
        private const string FINE_LOCATION_PERMISSION = Android.Manifest.Permission.AccessFineLocation;
        private const string COARSE_LOCATION_PERMISSION = Android.Manifest.Permission.AccessCoarseLocation;
        private const Int32 REQUEST_CODE_LOCATION = 1;
        private const string READ_STORAGE_PERMISSION = Android.Manifest.Permission.ReadExternalStorage;
        private const string WRITE_STORAGE_PERMISSION = Android.Manifest.Permission.WriteExternalStorage;
        private const Int32 REQUEST_CODE_STORAGE = 2;
        /// <summary>
        /// Set at the top of OnCreate. OnBackPressed subtracts it from the exit time to report the
        /// session length with the closing analytics event.
        /// </summary>
        DateTime startedTime;

        /// <summary>
        /// Set true by CopyFilesToSdCard at the end of a copy and false when storage is not
        /// mounted. OnResume reads it during first start so that a finished copy is not started
        /// again.
        /// </summary>
        bool IsResourceCopied;
        /// <summary>
        /// True from OnCreate until the CopyResources continuation clears it. While true, OnResume
        /// only decides whether a copy should start and does not call OnResumeInternal.
        /// </summary>
        bool _firstStartInit = false;
        /// <summary>
        /// Each requesting flag is set just before its system permission dialog opens and cleared
        /// when the result is fully granted or the user picks EXIT. A pending RETRY keeps it set,
        /// so OnResume does not start another request in between.
        /// </summary>
        bool RequestingBluetoothPermission = false;
        bool RequestingStoragePermission = false;
        bool RequestingMuxStirrerOptions = false;
        /// <summary>
        /// Set the first time ShowSoftKeyboardRecommendation shows its dialog. OnResume calls that
        /// method on every resume without a pending request, so this flag limits the dialog to once
        /// per activity instance.
        /// </summary>
        bool _informedUserAboutSoftKeyboardRecommendations = false;

        /// <summary>
        /// Holds the most recently created dialog from the file access, keyboard and permission
        /// paths. Each new assignment replaces the reference; the earlier non-cancelable dialogs
        /// stay on screen until the user answers them.
        /// </summary>
        AlertDialog _alertDialog;

        /// <summary>
        /// Static and rewritten before use: CopyFileOrDir sets it to the current directory and
        /// CopyFile to the current directory plus a slash, so the copy code does not read its
        /// initial value.
        /// </summary>
        private static string TARGET_BASE_PATH = "./";
        int BackCount;
        DateTime TimeLastBackButtonPress = DateTime.Now;
        /// <summary>
        /// One timestamp and one counter per confirm-by-second-press button. Keeping them separate
        /// means a first press on one button and a second press on another do not add up to a
        /// confirmation.
        /// </summary>
        DateTime TimeLastClearCurvesButtonPress = DateTime.Now;
        DateTime TimeLastBtSamplePress = DateTime.Now;
        DateTime TimeLastBtSt1Press = DateTime.Now;
        DateTime TimeLastBtSt2Press = DateTime.Now;
        DateTime TimeLastBtSt3Press = DateTime.Now;
        DateTime TimeLastBtSt4Press = DateTime.Now;
        ShareActionProvider MShareActionProvider;

        int ClearCurvesTouchedCount;
        int BtSampleTouchedCount;
        int BtSt1TouchedCount;
        int BtSt2TouchedCount;
        int BtSt3TouchedCount;
        int BtSt4TouchedCount;

        (bool, bool) _softKeyBoardServiceProvider;

        /// <summary>
        /// Persists the consent first and only then, when it is true, sends the start event with
        /// the version name and current mode. On later starts OnCreate calls it with the stored
        /// value; on first start it is called from the Yes or No button of the data collection
        /// question instead, so the start event is sent from there.
        /// </summary>
        private void InitAnalytics(bool analyticsEnabled)
        {
            AppSession.Settings.SetAnalyticsEnabled(analyticsEnabled);

            if (analyticsEnabled)
            {
                // AppMode is already read from settings when OnCreate reaches this call, so the
                // event carries the mode the app opened in.
                Analytics.TrackEvent("App started", new Dictionary<string, string>
                {
                    { "Version", VersionString },
                    { "Mode", AppSession.AppMode.ToString() }
                });
            }
        }

        /// <summary>
        /// Tries the last loaded method, then the noise test demo. A file that fails to load is
        /// skipped. If neither file exists or both fail to load, a new amperometric detection
        /// method is used, so MethodForEditor is never null afterwards.
        /// </summary>
        private void InitMethodForEditor()
        {
            // An editor method already present in the session is kept as is; the file search below
            // runs only when none is set.
            if (AppSession.MethodForEditor == null)
            {
                // Candidates are tried in order, the last loaded method before the bundled demo.
                // File.Exists returns false for a null or empty path, so an unset LastLoadedMethod
                // just moves on to the demo file.
                foreach (var path in new string[] { AppSession.Settings.LastLoadedMethod, "DemoFiles/PSNoiseTest.psmethod" })
                {
                    if (File.Exists(path))
                    {
                        try
                        {
                            // The assignment happens only if LoadMethod returns, so a throwing
                            // load leaves MethodForEditor null for the next candidate and for the
                            // default below.
                            AppSession.MethodForEditor = LoadSaveHelperFunctions.LoadMethod(path, false);
                        }
                        catch
                        {
                            continue;
                        }

                        // Reached only after a successful load, which ends the search; the
                        // continue in the catch block jumps past this break.
                        break;
                    }
                }

                //default
                if (AppSession.MethodForEditor == null)
                {
                    AppSession.MethodForEditor = new AmperometricDetection();
                }
            }

            // The editor field definitions are read from the MethodEditorInputs.xml asset once;
            // IsInited makes later calls, such as the one after the first-start copy, skip the
            // parse.
            if (!MethodEditorDynamicallyGeneratedFields.IsInited)
            {
                MethodEditorDynamicallyGeneratedFields.Init(Assets.Open("MethodEditorInputs.xml"));
            }

            // Switching to the method tab and back creates the method editor activity, so
            // AppSession.MethodEditorActivity is available while the plot tab stays visible.
            TabHost.SetCurrentTabByTag("Method_Tab");
            TabHost.SetCurrentTabByTag("Plot_Tab");
        }

        /// <summary>
        /// Setup order matters here: the action bar is configured before base.OnCreate, the session
        /// is reset before this activity registers itself in it, views are looked up only after
        /// SetContentView, and the app mode is read from settings before first-start work or
        /// analytics use it. The Bluetooth and USB background activities are added last, after the
        /// session, autosave and menus they call into exist.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            startedTime = DateTime.Now;

            // One core is kept free for the UI thread. Example: 4 cores give 3. A single core
            // still gets 1.
            InitAsyncFunctionality(System.Environment.ProcessorCount);

            // A single space rather than an empty title is used here, the same value
            // BtnModeNormalOnTouch sets when returning to scientific mode.
            ActionBar.Title = " ";
            ActionBar.DisplayOptions = ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowHome;

            base.OnCreate(bundle);

            // Analytics and crash reporting start before the rest of the session, so errors during
            // startup can be reported.
            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            // Initialised with this activity before any session state is created or reset.
            CalnoRen.CalbeNia.Utils.CoreDependencies.Init(this);
            // The invariant culture keeps number parsing and formatting independent of the device
            // locale, for example the decimal point in method and data files.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            
            // Static session state is reset before this activity registers itself. A relaunched
            // activity must not see objects from a previous instance.
            AppSession.Reset();

            // Registers this instance in the shared session; the soft keyboard setup below reads
            // the layout back through AppSession.MainActivity, so this line must come first.
            AppSession.MainActivity = this;
            // A fresh session manager, with automatic peak detection switched on, holds the curves
            // for this activity instance.
            AppSession.SessionManager = new SessionManager();
            AppSession.SessionManager.AutoPeaks = true;
            // Every FindViewById call that follows depends on this layout having been set.
            SetContentView(Resource.Layout.main);
            AppSession.Density = Resources.DisplayMetrics.Density;

            // Analysis results are cleared at startup with the same call BtnModeNormalOnTouch
            // makes when leaving analytical mode.
            AnalysisResults.Clear(true);

            ActionBar.SetHomeButtonEnabled(true);
            
            // Tabs are added in this order, and this class relies on it: child 2 of the tab widget
            // is treated as the analysis tab when it is hidden or shown. Every call passes -1, so
            // the tabs show text labels only.
            CreateTab(typeof(PlotActivity), "Plot_Tab", "Plot", -1);
            CreateTab(typeof(MethodEditorActivity), "Method_Tab", "Method", -1);
            CreateTab(typeof(AnalysisActivity), "Analysis_Tab", "Analysis", -1);

            //hide analysis tab when start
            TabHost.TabWidget.GetChildAt(2).Visibility = ViewStates.Gone;

            AppSession.StatusBar = FindViewById<StatusBar>(Resource.Id.statusbar);

            //Initialize soft keyboard
            var layout = AppSession.MainActivity.FindViewById<RelativeLayout>(Resource.Id.panelContent);
            var imManager = (InputMethodManager)GetSystemService(Context.InputMethodService);

            // The soft keyboard helper is tied to the panelContent layout and the input method
            // manager. The tuple from CheckIfGboard is kept for ShowSoftKeyboardRecommendation,
            // where the first item suppresses the recommendation and the second adds an extra tip
            // to it.
            AppSession.SoftKeyboard = new Views.keyboard.SoftKeyboard<MainActivity>(layout, imManager, this);
            _softKeyBoardServiceProvider = AppSession.SoftKeyboard.CheckIfGboard();

            // Each overlay menu starts hidden and is raised above its siblings, so that when shown
            // it draws over the panel content instead of beneath it.
            StartSettingsMenu = FindViewById<LinearLayout>(Resource.Id.startSettingsLayout);

            StartSettingsMenu.Visibility = ViewStates.Gone;
            StartSettingsMenu.BringToFront();
            BtnClearCurves = FindViewById<Button>(Resource.Id.btnClearCurves);
            // The clear and overlay buttons both start a measurement from the start settings menu,
            // while the cancel button only hides that menu.
            BtnClearCurves.Touch += BtnClearCurvesOnTouch;
            BtnOverlayCurves = FindViewById<Button>(Resource.Id.btnOverlayCurves);
            BtnOverlayCurves.Touch += BtnOverlayCurvesOnTouch;

            var btnCancelMeasurement = FindViewById<Button>(Resource.Id.btnCancelMeasurement);
            btnCancelMeasurement.Touch += BtnCancelClearOrOverlayCurvesOnTouch;

            // The analysis start menu has one button per curve role, sample and four standards,
            // plus cancel. Each role button either starts a measurement of that role or, while a
            // curve is being reassigned, relabels the selected curve.
            StartSettingsForAnalysisMenu = FindViewById<LinearLayout>(Resource.Id.startSettingsForAnalysisLayout);
            StartSettingsForAnalysisMenu.Visibility = ViewStates.Gone;
            StartSettingsForAnalysisMenu.BringToFront();
            BtnSample = FindViewById<Button>(Resource.Id.btnSampleAnalysisMeasurement);
            BtnSample.Touch += BtnSampleOnTouch;
            BtnSt1 = FindViewById<Button>(Resource.Id.btnSt1AnalysisMeasurement);
            BtnSt1.Touch += BtnSt1OnTouch;
            BtnSt2 = FindViewById<Button>(Resource.Id.btnSt2AnalysisMeasurement);
            BtnSt2.Touch += BtnSt2OnTouch;
            BtnSt3 = FindViewById<Button>(Resource.Id.btnSt3AnalysisMeasurement);
            BtnSt3.Touch += BtnSt3OnTouch;
            BtnSt4 = FindViewById<Button>(Resource.Id.btnSt4AnalysisMeasurement);
            BtnSt4.Touch += BtnSt4OnTouch;
            BtnCancel = FindViewById<Button>(Resource.Id.btnCancelAnalysisMeasurement);
            BtnCancel.Touch += BtnCancelOnTouch;

            SelectModeMenu = FindViewById<LinearLayout>(Resource.Id.selectModeLayout);
            SelectModeMenu.Visibility = ViewStates.Gone;
            SelectModeMenu.BringToFront();

            // Autosave exists before any device can connect, because Connect assigns its Comm.
            Autosave = new AutoSave();
            Autosave.WarningMessage += AutosaveOnWarningMessage;

            //Set touch listeners on select buttons from menu

            LinearLayout btnModeScientific = FindViewById<LinearLayout>(Resource.Id.btnModeScientific);
            // The scientific mode button is handled by BtnModeNormalOnTouch and the analytical
            // button by BtnModeAnalyticalOnTouch.
            btnModeScientific.Touch += BtnModeNormalOnTouch;

            LinearLayout btnModeAnalytical = FindViewById<LinearLayout>(Resource.Id.btnModeAnalytical);
            btnModeAnalytical.Touch += BtnModeAnalyticalOnTouch;

            // Marks the options menu for a rebuild, so OnPrepareOptionsMenu sets the measurement
            // and disconnect items for the current, still unconnected state.
            InvalidateOptionsMenu();
            // The stored power line frequency is copied into the static Method setting at startup.
            Method.PowerFreq = AppSession.Settings.PowerFreq;

            //Get the app's version
            PackageInfo pInfo = this.Application.ApplicationContext.PackageManager.GetPackageInfo(
                this.Application.ApplicationContext.PackageName, 0);
            // VersionName and VersionCode together identify the installed build; a change in
            // either one counts as an update below.
            VersionString = pInfo.VersionName;
            int VersionCode = pInfo.VersionCode;

            // Only the exact stored string "Scientific" selects scientific mode; any other stored
            // value starts the app in analytical mode.
            if (AppSession.Settings.LastLoadedAppMode.Equals("Scientific"))
            {
                AppSession.AppMode = enumAppMode.Scientific;
            }
            else
            {
                AppSession.AppMode = enumAppMode.Analytical;
            }


            // First-start work runs after an install and after any change of version name or code.
            // Resources are copied right away only if storage access is already granted for the
            // platform level. Otherwise OnResume or the result of the storage settings screen
            // triggers the copy later.
            if (AppSession.Settings.FirstStartAfterInstall || AppSession.Settings.VersionString != VersionString ||
                AppSession.Settings.VersionCode != VersionCode)
            {
                // The stored version and first-start flag are updated before any copy runs, so the
                // next launch skips this branch whether or not the copy starts now.
                _firstStartInit = true;
                AppSession.Settings.VersionString = VersionString;
                AppSession.Settings.VersionCode = VersionCode;
                AppSession.Settings.FirstStartAfterInstall = false;

                // From Android 11 the copy needs all-files access; from Android 6 to 10 it needs
                // the runtime read and write grants; before Android 6 storage permissions are
                // granted at install, so the copy starts at once.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    if (Android.OS.Environment.IsExternalStorageManager)
                    {
                        CopyResources();
                    }
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    if (CheckSelfPermission(READ_STORAGE_PERMISSION) == (int) Permission.Granted &&
                        CheckSelfPermission(WRITE_STORAGE_PERMISSION) == (int) Permission.Granted)
                    {
                        CopyResources();
                    }
                }
                else
                {
                    CopyResources();
                }
                
            }
            else
            {
                _firstStartInit = false;
                // On later starts the analytics consent is read synchronously, because
                // InitAnalytics must know it before tracking the start event.
                bool analyticsEnabled = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled());
                // On a normal start the order is consent, editor method, then the file access
                // check, which may show its warning dialog over the loaded UI.
                InitAnalytics(analyticsEnabled);
                InitMethodForEditor();
                CheckFileAccess();
            }

            // Both device sources call Connect with the chosen or attached device. USB detaches go
            // to the Disconnect overload, which compares device IDs before closing anything.
            _blueToothActivity = new BlueToothChildActivity();
            _blueToothActivity.DeviceSelected += (sender, device) => Connect(device);
            AddBackGroundActivity(_blueToothActivity);
            _usbActivity = new UsbChildActivity(true);
            _usbActivity.DeviceConnected += (sender, device) => Connect(device);
            _usbActivity.DeviceDisconnected += (sender, device) => Disconnect(device);
            AddBackGroundActivity(_usbActivity);
        }

        /// <summary>
        /// Hands the worker count to SynchronizationContextRemover.Init. Example: 8 cores give 7, 2
        /// cores give 1, and 1 core also gives 1.
        /// </summary>
        private void InitAsyncFunctionality(int nCores)
        {
            // Ensures at least one worker remains, even on a single-core device.
            SynchronizationContextRemover.Init(nCores > 1 ? nCores -1 : 1);
        }

        /// <summary>
        /// Only on Android 11 and later. The warning is shown when the storage folder, its
        /// DemoFiles subfolder, or the demo session file cannot be opened for reading. Choosing
        /// "Ignore" stores a setting that suppresses this check on later starts.
        /// </summary>
        private void CheckFileAccess()
        {
            //Android 11 requires permission to manage files
            bool showFileAccessWarning = false;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                if (AppSession.Settings.IgnoreFileAccessWarning)
                {
                    return;
                }

                //Check storage
                string storagePath = GetExternalStorageDirectory();

                //Check if the settings exist and try to open a demo file
                if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
                {
                    // The checks go from outer to inner: the app folder, then its DemoFiles
                    // subfolder, then one demo file. The first that fails sets the warning and the
                    // later ones are skipped.
                    if (!System.IO.Directory.Exists(storagePath))
                    {
                        showFileAccessWarning = true;
                    }
                    else if (!System.IO.Directory.Exists(storagePath + "/DemoFiles"))
                    {
                        showFileAccessWarning = true;
                    }
                    else
                    {
                        try
                        {
                            // Opening the file is the actual test. The stream is disposed at once,
                            // and any exception counts as no access.
                            using (var testFile =
                                new System.IO.FileStream(storagePath + @"/DemoFiles/Demo Pt electrode.pssession",
                                    System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                            }
                        }
                        catch (Exception)
                        {
                            showFileAccessWarning = true;
                        }
                    }
                }

                // Stays false when storage is not mounted, because the checks above run only for
                // mounted storage; OnResumeInternal reports that case on its own.
                if (showFileAccessWarning)
                {
                    // The message and the positive button both point the user to the same help
                    // page, opened with a view intent so the system picks the app that shows it.
                    string warningString = "PStouch could not find or access the included demo files, please refer to www.support.example/pstouch-data for help";

                    Android.App.AlertDialog.Builder builder45 = new Android.App.AlertDialog.Builder(this);
                    builder45.SetTitle("File Access Warning");
                    // The dialog cannot be dismissed by back or an outside touch, so the user must
                    // pick Visit support, OK or Ignore. Only Ignore is stored, so after OK or
                    // Visit support the check runs again on the next start.
                    builder45.SetMessage(warningString).SetCancelable(false).SetPositiveButton("Visit support",
                        (a, b) =>
                        {
                            Android.Net.Uri uri = Android.Net.Uri.Parse("https://www.support.example/pstouch-data");
                            Intent intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                        }).SetNeutralButton("OK", (a, b) => { }).SetNegativeButton("Ignore",
                        (a, b) => { AppSession.Settings.IgnoreFileAccessWarning = true; });

                    _alertDialog = builder45.Create();
                    _alertDialog.Show();
                }
            }
        }

        /// <summary>
        /// The first-run resource copy runs on a worker thread behind a modal, non-cancelable
        /// dialog. IsResourceCopying brackets the copy, so OnResume does not start a second copy.
        /// The continuation returns to the UI thread, closes the dialog, loads the editor method
        /// and then shows the setup questions.
        /// </summary>
        private void CopyResources()
        {
            // The wait dialog is built on the calling thread and shown through RunOnUiThread; the
            // worker task is started right after without waiting for the dialog to appear.
            AlertDialog.Builder builder = new AlertDialog.Builder(this); //Create AlertDialog
            builder.SetTitle("One moment please");
            builder.SetMessage(
                "Please wait while PStouch copies the required resources. This may take up to 1 minute.\r\n");
            AlertDialog alert = builder.Create();
            // Both cancel paths are disabled, so only the continuation's Cancel call closes this
            // dialog.
            alert.SetCancelable(false);
            alert.SetCanceledOnTouchOutside(false);

            // RunOnUiThread runs the action at once when already on the UI thread and posts it
            // otherwise.
            RunOnUiThread(() => { alert.Show(); });
            // The copy runs on a thread pool thread. ContinueWith without options runs after the
            // task ends whether it succeeded or threw, so the wait dialog is closed in both cases;
            // after an exception IsResourceCopying stays true, because the line that clears it is
            // skipped.
            Task.Run(() =>
            {
                IsResourceCopying = true;
                LoadResources();
                IsResourceCopying = false;
            }).ContinueWith(t =>
            {
                // The continuation itself runs on a pool thread, so all dialog and view work is
                // sent back through RunOnUiThread.
                RunOnUiThread(async () =>
                {
                    alert.Cancel();

                    // The editor method is loaded only now, after the copy, so the bundled demo
                    // method file can be found when no other method is available.
                    InitMethodForEditor();

                    // The multiplexer, stirrer and analytics questions are asked at most once per
                    // activity instance, even if CopyResources runs again after the storage
                    // permission screen.
                    if (!RequestingMuxStirrerOptions)
                    {
                        RequestingMuxStirrerOptions = true;

                        //mux
                        var builder1 = new AlertDialog.Builder(this);
                        // Answering "Yes" reuses builder1 to build a second dialog for the channel
                        // count. This works because the first dialog has already been created from
                        // that builder. The later reassignment of builder1 happens before "Yes"
                        // can be pressed, so the buttons added here go onto the stirrer-era
                        // builder.
                        builder1.SetPositiveButton("Yes", (a, b) =>
                        {
                            // Yes stores that a multiplexer is in use and then asks for the
                            // channel count in a second dialog.
                            AppSession.Settings.MultiplexerEnabled = true;
                            new AlertDialog.Builder(this);

                            builder1.SetNeutralButton("16", (c, e) =>
                            {
                                // The model number stored with each choice is 1 for 16 channels, 0
                                // for 8 channels and 2 for the choice handled by
                                // onMux8R2_callback. After each choice the method editor refreshes
                                // its multiplexer section, which needs
                                // AppSession.MethodEditorActivity; the tab switch in
                                // InitMethodForEditor just above provides it.
                                AppSession.Settings.MultiplexerChannels = 16;
                                AppSession.Settings.MultiplexerModel = 1;
                                AppSession.MethodEditorActivity.ShowHideMultiplexerSettings();
                            });
                            builder1.SetNegativeButton("8", (i, k) =>
                            {
                                AppSession.Settings.MultiplexerChannels = 8;
                                AppSession.Settings.MultiplexerModel = 0;
                                AppSession.MethodEditorActivity.ShowHideMultiplexerSettings();
                            });
                            // The MUX8-R2 choice reads the channel count from the device when one
                            // is connected, and otherwise defaults to 8.
                            builder1.SetPositiveButton("MUX8-R2", onMux8R2_callback);

                            builder1.SetTitle("Multiplexer channels");
                            builder1.SetMessage(
                                "Are you using an 8- or 16-channel or MUX-8 R2 multiplexer? \r\n\r\nThis setting can be changed later from the settings menu.");

                            builder1.Create().Show();
                        });
                        // No only records that no multiplexer is used; no follow-up dialog
                        // appears.
                        builder1.SetNegativeButton("No", (a, b) => { AppSession.Settings.MultiplexerEnabled = false; });

                        builder1.SetTitle("Multiplexer");
                        builder1.SetMessage(
                            "Are you using a multiplexer? \r\n\r\nThis setting can be changed later from the settings menu.");

                        // The multiplexer, stirrer and data collection dialogs are shown one after
                        // another without waiting for any answer, so all three are open at once.
                        builder1.Create().Show();

                        //stirrer
                        builder1 = new AlertDialog.Builder(this);

                        builder1.SetPositiveButton("Yes", (a, b) =>
                        {
                            // Yes also asks the method editor to show its stirrer settings; No
                            // only stores the setting.
                            AppSession.Settings.StirrerEnabled = true;
                            AppSession.MethodEditorActivity.ShowHideStirrerSettings();
                        });
                        builder1.SetNegativeButton("No", (a, b) => { AppSession.Settings.StirrerEnabled = false; });

                        builder1.SetTitle("Stirrer");
                        builder1.SetMessage(
                            "Are you using a stirrer? \r\n\r\nThis setting can be changed later from the settings menu.");

                        builder1.Create().Show();
                        //analytics
                        builder1 = new AlertDialog.Builder(this);

                        // Both buttons go through InitAnalytics, which stores the answer; only Yes
                        // sends the start event.
                        builder1.SetPositiveButton("Yes", (a, b) => { InitAnalytics(true); });
                        builder1.SetNegativeButton("No", (a, b) => { InitAnalytics(false); });

                        builder1.SetTitle("Anonymous data collection");
                        builder1.SetMessage(
                            "Can PStouch collect anonymous usage statistics and error reports? This will help us improve PStouch and fix bugs. We respect your privacy and will never collect personal information! \r\n\r\nThis setting can be changed later from the settings menu.");

                        builder1.Create().Show();
                    }

                    // The first-start flag is cleared only after copying finishes, so OnResume
                    // keeps skipping OnResumeInternal until the resources exist.
                    _firstStartInit = false;
                    // After the questions are shown, the file access check and OnResumeInternal
                    // run, which is the work OnResume held back while first-start copying was
                    // pending.
                    CheckFileAccess();
                    OnResumeInternal();
                });
            });
        }

        /// <summary>
        /// Async void dialog handler. The device query is awaited before the channel count is read
        /// from Capabilities, so the count reflects the reply. The model is stored as 2 on both
        /// paths, and the editor refresh comes after the settings are written.
        /// </summary>
        private async void onMux8R2_callback(object sender, DialogClickEventArgs e)
        {
            if (AppSession.Comm != null)
            {
                await AppSession.Comm.Run(c => c.ClientConnection.ReadMuxInfoAsync());
                AppSession.Settings.MultiplexerChannels = AppSession.Comm.Capabilities.NumMuxChannels;
            }
            else
            {
                // Set default
                AppSession.Settings.MultiplexerChannels = 8;
            }
            AppSession.Settings.MultiplexerModel = 2;
            AppSession.MethodEditorActivity.ShowHideMultiplexerSettings();
        }

        private void AutosaveOnWarningMessage(string warning)
        {
            Toast.MakeText(this, warning, ToastLength.Short).Show();
        }

        private void SelectMuxModel()
        {
        }

        /// <summary>
        /// Connecting always closes any existing connection first, so only one CommManager is live
        /// at a time. Opening the device and creating the CommManager run on a worker thread with
        /// the synchronization context removed, so they do not block or marshal back to the UI
        /// thread. The timeout passed to the CommManager is 5000. Any exception during the whole
        /// sequence ends in FailedToConnect.
        /// </summary>
        async void Connect(Device device)
        {
            try
            {
                //Make sure any existing connection is closed before connecting to a new device
                await AppSession.Disconnect();

                // The remover is awaited first inside the task, so only OpenAsync and
                // CommManagerAsync run without a captured context. The outer await means the code
                // below sees the new Comm only after the worker has finished.
                await Task.Run(async () =>
                {
                    await new SynchronizationContextRemover();
                    await device.OpenAsync();
                    // The 5000 timeout is passed straight through to CommManagerAsync.
                    AppSession.Comm = await CommManager.CommManagerAsync(device, 5000);
                });
                // An MUX8-R2 multiplexer receives the stored settings on every connect. The
                // channel count is then taken from the device rather than from user input.
                if (AppSession.Comm != null && AppSession.Comm.Capabilities.MuxType ==
                    MuxType.MUX_8R2)
                {
                    // The stored multiplexer settings string is parsed and written to the device,
                    // then the channel count the connection reports replaces the stored count.
                    await AppSession.Comm.Run(c => c.ClientConnection.SetMuxSettingsAsync(c.Capabilities.MuxType,
                        Method.MuxSettings.FromString(AppSession.Settings.Mux8R2Settings)));
                    AppSession.Settings.MultiplexerChannels = AppSession.Comm.Capabilities.NumMuxChannels;
                }

                // Runs before any event handler is attached; for Bluetooth devices it may switch
                // on a receive monitor based on device type and firmware.
                CheckSupportForFastBLC(device, AppSession.Comm);

                // Communication errors can be raised off the UI thread, so the toast is posted
                // through RunOnUiThread.
                AppSession.Comm.CommErrorOccurred += (a, b) => RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Communication error, disconnecting.", ToastLength.Short)?.Show();
                });

                //autosave 
                Autosave.Comm = AppSession.Comm;

                // The auxiliary input choice is stored in settings as a serialized string and
                // restored into each new connection.
                AppSession.Comm.AuxInputSelected =
                    CalnoRen.AuxInput.AuxiliaryInputType.Deserialize(AppSession.Settings.AuxInputTypeSelected);

                // These handlers are attached to each new CommManager. Comm_Disconnected nulls
                // AppSession.Comm, so the next connection needs a fresh set of handlers.
                AppSession.Comm.Disconnected += Comm_Disconnected;
                AppSession.Comm.BeginMeasurementAsync += Comm_BeginMeasurementAsync;
                AppSession.Comm.EndMeasurementAsync += Comm_EndMeasurementAsync;

                //also executes on connect
                InvalidateOptionsMenu();

                // If the firmware is too old the user chooses between connecting anyway and
                // disconnecting. OnConnected runs only after "Connect anyway", so the licence
                // check and method reload are deferred until then.
                double minVersion = 0;
                // minVersion starts at 0 only because a ref argument needs a value;
                // CheckIfFirmwareUpdateNeeded overwrites it before returning. The options menu has
                // already been rebuilt at this point, so the disconnect item is available while
                // the firmware dialog is open.
                if (CheckIfFirmwareUpdateNeeded(AppSession.Comm, ref minVersion, out var recommendedUpdate))
                {
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetPositiveButton("Connect anyway",
                        (sender, args) => { OnConnected(minVersion, recommendedUpdate); });
                    builder.SetNegativeButton("Disconnect",
                        (sender, args) => { AppSession.Disconnect(); });
                    builder.SetTitle("Incompatible firmware version");
                    // Placeholder order differs from argument order: {2} is the device type, {1}
                    // the device's version and {0} the required version. Example: required 1.3 and
                    // device 1.1 read v1.1 on the first line and Expecting version: v1.3 on the
                    // second.
                    builder.SetMessage(
                        string.Format(CultureInfo.InvariantCulture,
                            "Firmware version on connected {2}: v{1:0.0}.\r\nExpecting version: v{0:0.0}.\r\nPlease update the firmware of the device using PSTrace to use it with PSTouch.",
                            minVersion, AppSession.Comm.Version, AppSession.Comm.DeviceType));
                    builder.Create().Show();
                }
                else
                {
                    OnConnected(minVersion, recommendedUpdate);
                }
            }
            catch (Exception)
            {
                // Any exception from disconnecting, opening, creating the CommManager, multiplexer
                // setup or attaching handlers ends here.
                FailedToConnect(device);
            }
        }

        /// <summary>
        /// Only Bluetooth devices are examined; any other device returns without change. The
        /// decision uses only the device and CommManager passed in, not AppSession.
        /// </summary>
        static void CheckSupportForFastBLC(Device device, CommManager comm)
        {
            if (device is CalnoRen.CalbeNia.Comm.BlueToothDevice btDevice)
            {
                // A receive monitor is enabled only for Bluetooth connections to these device
                // types above the listed firmware versions. MultiCalnoRen4 additionally needs a
                // parseable firmware timestamp that is less than one day after the required
                // minimum firmware date. If the timestamp cannot be parsed, the condition is
                // false.
                if ((comm.DeviceType == enumDeviceType.EmStatPico && comm.ClientConnection.FirmwareVersion > 1.3f)
                    || (comm.DeviceType == enumDeviceType.MultiCalnoRen45 && comm.ClientConnection.FirmwareVersion > 1.09f)
                    || (comm.DeviceType == enumDeviceType.MultiCalnoRen46 && comm.ClientConnection.FirmwareVersion > 1.09f)
                    || comm.DeviceType == enumDeviceType.MultiCalnoRen4 && comm.ClientConnection.FirmwareVersion > 1.69f && DateTime.TryParse(comm.Capabilities.FirmwareTimeStamp, out var issueDate) && issueDate.Subtract(comm.Capabilities.MinFirmwareDateRequired).TotalDays < 1
                )
                        btDevice.EnableReceiveMonitor("\u0016", 2500);
            }
        }

        /// <summary>
        /// The default arguments give a call without any recommendation. Connect calls it either at
        /// once or from the Connect anyway button, so it may run after the user has read the
        /// firmware dialog.
        /// </summary>
        private void OnConnected(double recommendedVersion = 0, bool updateRecommended = false)
        {
            // Without the licence capability the connection is closed straight away, and none of
            // the UI is updated for the device.
            if (!AppSession.Capabilities.HasPSTraceLicence)
            {
                Toast.MakeText(this, "Not licenced for PStouch", ToastLength.Short).Show();
                // The connection just made is closed, and the early return keeps the toast, editor
                // and status bar updates below from running for an unlicensed device.
                AppSession.Comm.Disconnect(false);
                return;
            }

            if (updateRecommended)
            {
                // MethodScript devices report versions to three decimals, the others to one.
                // Example: 1.3 shows as "1.300" or "1.3".
                string version = AppSession.Capabilities is MethodScriptDeviceCapabilities
                    ? recommendedVersion.ToString("0.000")
                    : recommendedVersion.ToString("0.0");
                string message =
                    $"Connected to {AppSession.Comm.DeviceType.ToString()}. The recommended firmware version is " +
                    version;
                Toast.MakeText(this, message, ToastLength.Short).Show();
            }
            else
            {
                Toast.MakeText(this, $"Connected to {AppSession.Comm.DeviceType.ToString()}.", ToastLength.Short)
                    .Show();
            }

            //Fill adapter
            if (AppSession.MethodEditorActivity != null)
            {
                // The mode and channel lists are rebuilt only for EmStat Pico type capabilities.
                // They must be filled before LoadMethod, because the method editor reads them.
                if (AppSession.Capabilities is EmStatPicoCapabilities)
                {
                    FillAdapterPGStatModes();
                    FillAdapterPotentiostatChannels();
                }
                // The editor method is reloaded after the lists are filled, and runs for every
                // device type while the editor activity exists.
                AppSession.MethodEditorActivity.LoadMethod(true);
            }
            
            // Update method editor fields after connection
            if (AppSession.MethodEditorActivity != null)
            {
                AppSession.MethodEditorActivity.ReloadUIOnDeviceStateChange(true, false, true);

                // Potentiometry, mixed mode and chronopotentiometric stripping methods also get
                // their OCP current range reloaded, the same set Comm_Disconnected handles.
                if ((AppSession.MethodForEditor is Potentiometry) ||
                    (AppSession.MethodForEditor is MixedMode) ||
                    (AppSession.MethodForEditor is ChronoPotStripping))
                {
                    AppSession.MethodEditorActivity.ReloadOCPCurrentRange();
                }
            }

            // Manual control is refreshed only when that activity is registered in the session.
            if (AppSession.ManualControlActivity != null)
            {
                AppSession.ManualControlActivity.ReloadUIOnDeviceStateChange();
            }

            if (AppSession.StatusBar != null)
            {
                // After connecting, the status bar shows or hides the aux reading according to the
                // stored setting.
                AppSession.StatusBar.ShowAux = AppSession.Settings.ShowAuxStatusbar;
            }
        }

        /// <summary>
        /// When no CommManager was created, the raw device is closed on a background task so the UI
        /// thread does not wait on it. Exceptions while cleaning up are swallowed, because the
        /// failure has already been reported to the user.
        /// </summary>
        private async void FailedToConnect(Device device)
        {
            // The toast is shown before any cleanup, so the failure is reported even if the
            // cleanup below throws.
            Toast.MakeText(this, "Failed to connect.", ToastLength.Short).Show();

            try
            {
                // A CommManager can already exist if the failure came after it was created, for
                // example during multiplexer setup; then the session disconnect is used instead of
                // closing the raw device.
                if (AppSession.Comm != null)
                {
                    await AppSession.Disconnect();
                }
                else
                {
                    // The close task is started and not awaited, so the catch below never sees
                    // exceptions from device.Close.
                    Task.Run(async () =>
                    {
                        device.Close();
                    });
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Rebuilds both lists from the enum values that the connected device flags as supported,
        /// skipping Undefined. The list and the dictionary are filled in the same order, keyed by
        /// the enum value. Every included enum field must carry a DescriptionAttribute, or indexing
        /// [0] throws.
        /// </summary>
        private static void FillAdapterPGStatModes()
        {
            // Enum.GetValues returns values sorted by their numeric value, so both collections
            // list modes in that order, not in declaration order.
            PGStatModes[] modeArray = (PGStatModes[])Enum.GetValues(typeof(PGStatModes));
            string[] strings = (modeArray).Cast<PGStatModes>().Select(e => e.ToString()).ToArray();

            // New collections replace the old ones, so modes of a previously connected device do
            // not carry over.
            AppSession.PGStatModes = new List<string>();
            AppSession.PGStatModesDic = new Dictionary<int, string>();

            foreach (PGStatModes e in modeArray)
            {
                // HasFlag is true only when every bit of the mode is set in the supported set.
                // Undefined is excluded by name before that test.
                if (e != PGStatModes.Undefined && AppSession.Capabilities.SupportedSignalTrainCapabilities.HasFlag(e))
                {
                    //PowerAmperometry.SixElectrodes doesn't have a unit cell yet
                    if (e == PGStatModes.PowerAmperometry_SixElectrodes && AppSession.Capabilities.SixElectrodeCapabilities == SixElectrodeCapabilities.SixInternalElectrodes)
                    {
                        continue;
                    }

                    // The display text comes from the DescriptionAttribute on the enum field found
                    // by name. The same text goes into the list and into the dictionary under the
                    // mode's integer value.
                    string description = ((DescriptionAttribute)(typeof(PGStatModes).GetField(e.ToString()))
                        .GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
                    AppSession.PGStatModes.Add(description);
                    // Dictionary.Add throws on a repeated key, so each included enum value must be
                    // distinct.
                    AppSession.PGStatModesDic.Add((int)e, description);
                }
            }
        }

        /// <summary>
        /// Same scheme as the PGStat modes: only supported channels, excluding none, each with a
        /// required DescriptionAttribute.
        /// </summary>
        private static void FillAdapterPotentiostatChannels()
        {
            PotentionstatChannels[] channelArray = (PotentionstatChannels[])Enum.GetValues(typeof(PotentionstatChannels));
            string[] strings = (channelArray).Cast<PotentionstatChannels>().Select(e => e.ToString()).ToArray();

            AppSession.PGStatChannels = new List<string>();
            AppSession.PGStatChannelsDic = new Dictionary<int, string>();

            foreach (PotentionstatChannels e in channelArray)
            {
                // Default is excluded by name; the rest follows the mode list's rules, including
                // ascending numeric order from Enum.GetValues and one dictionary entry per value.
                if (e != PotentionstatChannels.Default && AppSession.Capabilities.SupportedPotentiostatChannels.HasFlag(e))
                {
                    string description = ((DescriptionAttribute)(typeof(PotentionstatChannels).GetField(e.ToString()))
                        .GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
                    AppSession.PGStatChannels.Add(description);
                    AppSession.PGStatChannelsDic.Add((int)e, description);
                }
            }
        }

        /// <summary>
        /// Returns true when the connected firmware is too old to use. minVersion receives the
        /// required version for the message shown to the user. recommendedUpdate is only meaningful
        /// when the return value is false. For unknown and unlisted device types, minVersion is
        /// left at double.MinValue. The Audrino type always returns true, with minVersion set to 0.
        /// </summary>
        public bool CheckIfFirmwareUpdateNeeded(CommManager comm, ref double minVersion, out bool recommendedUpdate)
        {
            // The sentinel stays in place for device types that have no version rule.
            minVersion = double.MinValue;
            recommendedUpdate = false;

            // The tolerance is used only by the first device group below.
            double tol = 0.01;
            switch (comm.DeviceType)
            {
                // Unknown devices pass without a check and leave minVersion at its sentinel.
                case enumDeviceType.Unknown:
                    return false;
                case enumDeviceType.EmStat1:
                case enumDeviceType.EmStat2:
                case enumDeviceType.IvIumStat:
                case enumDeviceType.EmStat3:
                case enumDeviceType.MultiEmStat3:
                case enumDeviceType.MultiCalnoRen3:
                case enumDeviceType.MultiCalnoRen4:
                case enumDeviceType.EmStat3Green:
                case enumDeviceType.MultiEmStat3Green:
                    // Example with a required 3.2: version 3.25 is above 3.21, so
                    // recommendedUpdate is set and false returned. Version 3.15 is below 3.19, so
                    // it returns true. Version 3.2 falls in neither range and returns false with
                    // no recommendation.
                    minVersion = comm.Capabilities.MinFirmwareVersionRequired;
                    // For these devices a tolerance of 0.01 absorbs floating point noise. A
                    // version more than 0.01 above the minimum sets recommendedUpdate and returns
                    // false. Only a version more than 0.01 below the minimum reports an
                    // incompatible firmware.
                    if (comm.Version > comm.Capabilities.MinFirmwareVersionRequired + tol)
                    {
                        recommendedUpdate = true;
                        return false;
                    }
                    else if (comm.Version < comm.Capabilities.MinFirmwareVersionRequired - tol)
                    {
                        return true;
                    }
                    return false;
                case enumDeviceType.EmStatPico:
                case enumDeviceType.MultiCalnoRen45:
                case enumDeviceType.MultiCalnoRen46:
                    // Both comparisons round before converting to int, so floating point noise
                    // smaller than half a unit does not change the result. Example: a stored
                    // 1.2999999 counts as 13 tenths and as 1300 thousandths.
                    minVersion = comm.Capabilities.MinFirmwareVersionRequired;
                    // MethodScript devices compare versions at two precisions. A difference of
                    // more than one tenth, after rounding to tenths, is treated as incompatible.
                    // Example: device 1.1 against a required 1.3 gives 11 + 1 < 13, so it returns
                    // true. Device 1.2 against 1.3 gives 12 + 1 < 13, which is false, so it falls
                    // through to the thousandths check.
                    if ((int)Math.Round(comm.Version * 10) + 1 < (int)Math.Round(comm.Capabilities.MinFirmwareVersionRequired * 10f))
                    {
                        return true;
                    }

                    // At thousandths precision any shortfall only recommends an update. Example:
                    // 1.299 against 1.300 gives 1299 < 1300, so recommendedUpdate is true and the
                    // method returns false.
                    if ((int)Math.Round(comm.Version * 1000) < (int)Math.Round(comm.Capabilities.MinFirmwareVersionRequired * 1000f))
                    {
                        recommendedUpdate = true;
                        return false;
                    }

                    return false;
                case enumDeviceType.Audrino:
                    minVersion = 0.0;
                    return true;
                // Device types not named in any case pass without a check, like Unknown.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Raised by the USB layer for any detached device. The session is disconnected only when
        /// the detached device ID matches the one behind the current CommManager, so unplugging an
        /// unrelated USB device leaves the connection alone.
        /// </summary>
        private async void Disconnect(Android.Hardware.Usb.UsbDevice usbDevice)
        {
            try
            {
                // Nothing happens while not connected, so a detach arriving after a disconnect is
                // ignored.
                if (AppSession.IsConnected)
                {
                    // Both USB device classes named here keep a UsbDevice, and its DeviceId is
                    // compared with the detached device's ID.
                    if (AppSession.Comm.Device is CalnoRen.CalbeNia.Comm.UsbCdcDevice)
                    {
                        if ((AppSession.Comm.Device as CalnoRen.CalbeNia.Comm.UsbCdcDevice).UsbDevice.DeviceId ==
                            usbDevice.DeviceId)
                        {
                            await AppSession.Disconnect();
                            return;
                        }
                    }
                    else if (AppSession.Comm.Device is CalnoRen.CalbeNia.Comm.CALVOLORDevice &&
                             (AppSession.Comm.Device as CalnoRen.CalbeNia.Comm.CALVOLORDevice).UsbDevice.DeviceId ==
                             usbDevice.DeviceId)
                    {
                        await AppSession.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to crash tracking only when the user has agreed to data collection;
                // the consent is read synchronously inside the catch.
                if (AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled()))
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, because clearing Comm and rebuilding menus and editors touches
        /// views.
        /// </summary>
        private void Comm_Disconnected(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // Comm is cleared before the menu and editors are refreshed, so the refresh code
                // reads a null connection.
                AppSession.Comm = null;
                Autosave.Comm = null;

                //destroy all menu items
                InvalidateOptionsMenu();

                //Update the UI of any changes to the techniques or fields.
                if (AppSession.MethodEditorActivity != null)
                {
                    //pass newly loaded method to the UI
                    AppSession.MethodEditorActivity.LoadMethod(true);
                    //ocp range needs to be reloaded to enforce current ranges as these are dependent on other values not the GUI.
                    if (AppSession.MethodForEditor is Potentiometry ||
                        AppSession.MethodForEditor is MixedMode ||
                        AppSession.MethodForEditor is ChronoPotStripping)
                    {
                        AppSession.MethodEditorActivity.ReloadOCPCurrentRange();
                    }
                }

                if (AppSession.ManualControlActivity != null)
                {
                    AppSession.ManualControlActivity.ReloadUIOnDeviceStateChange();
                }
            });
        }

        /// <summary>
        /// Raised by the CommManager off the UI thread. The measurement is added to the session
        /// without the caller awaiting the UI work.
        /// </summary>
        private async Task Comm_BeginMeasurementAsync(object sender, CommManager.BeginMeasurementEventArgsAsync e)
        {
            // The method returns a completed task once the UI work is posted; it contains no
            // await.
            RunOnUiThread(() =>
            {
                // Clearing StartingMeasurement before the menu rebuild lets OnPrepareOptionsMenu
                // move from the starting item to the stop item.
                AppSession.StartingMeasurement = false;
                InvalidateOptionsMenu();

                AppSession.SessionManager.AddMeasurement(e.NewMeasurement, false, false); //adding is also done earlier now
            });
        }

        /// <summary>
        /// Only rebuilds the options menu on the UI thread, so OnPrepareOptionsMenu can hide stop
        /// and show start again.
        /// </summary>
        async Task Comm_EndMeasurementAsync(object sender, CommManager.EndMeasurementAsyncEventArgs e)
        {
            RunOnUiThread(() =>
            {
                //destroy stop menu item
                InvalidateOptionsMenu();
            });
        }

        #region Tabs

        /// <summary>
        /// Each tab hosts its activity through an intent with NewTask. A drawable indicator is used
        /// only for an id other than -1 that resolves to a drawable; otherwise the label alone is
        /// shown.
        /// </summary>
        private void CreateTab(System.Type activityType, string tag, string label, int drawableId)
        {
            Intent intent = new Intent(this, activityType);
            intent.AddFlags(ActivityFlags.NewTask);

            TabHost.TabSpec spec = TabHost.NewTabSpec(tag);

            if (drawableId != -1 && Resources.GetDrawable(drawableId) != null)
            {
                Drawable drawable = Resources.GetDrawable(drawableId);
                spec.SetIndicator(label, drawable);
            }
            else
            {
                spec.SetIndicator(label);
            }

            spec.SetContent(intent);
            TabHost.AddTab(spec);
        }

        #endregion Tabs


        #region lifecycle

        /// <summary>
        /// Only the panel tagged "normal" adjusts the plot's left axis offset: landscape and
        /// portrait each get their own value, other orientations change nothing, and nothing
        /// happens without a curves session manager. base is called after the offset is set.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            if (FindViewById<RelativeLayout>(Resource.Id.panelContent).Tag.ToString() == "normal")
            {
                if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                    if (AppSession.CurvesGeneratorSessionManager != null)
                    {
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.LeftAxisOffset =
                            PlotSettingsAndroid.LeftAxisOffsetLandScape;
                    }
                }
                else if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    if (AppSession.CurvesGeneratorSessionManager != null)
                    {
                        AppSession.CurvesGeneratorSessionManager.UIAdapter.LeftAxisOffset =
                            PlotSettingsAndroid.LeftAxisOffsetPortrait;
                    }
                }
            }

            base.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Called on normal resume and after the first-start copy. It fails hard when storage is
        /// not mounted or the Resources folder is missing, closing the activity. Otherwise it
        /// applies the current mode's action bar colour, title, tab and button visibility.
        /// </summary>
        private void OnResumeInternal()
        {
            // CurrentDirectory is refreshed on every call, so paths built from it follow the
            // storage folder for this Android version.
            AppSession.CurrentDirectory = GetExternalStorageDirectory();

            if (!Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("SD Card not found");
                builder.SetMessage(
                    "PSTouch needs to have access to a memory card (SD) in order to copy critical resource files but no memory card was detected. PStouch will exit now.");
                builder.SetPositiveButton("Ok", (s, argse) =>
                {
                    // Finish is followed by base.OnBackPressed, which skips this class's override
                    // and its two-press exit confirmation.
                    Finish();
                    base.OnBackPressed();
                });

                builder.Create().Show();
            }
            else if (!Directory.Exists(AppSession.CurrentDirectory + "/Resources"))
            {
                // The Resources folder marks a finished copy; without it the app closes the same
                // way as with missing storage.
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("Resources not found");
                builder.SetMessage(
                    "PStouch is missing critical files. These files should have been installed at: /Resources/. Please uninstall and re-install PStouch and make sure that there is enough free space on your memory card (SD).");
                builder.SetPositiveButton("Ok", (s, argse) =>
                {
                    Finish();
                    base.OnBackPressed();
                });

                builder.Create().Show();
            }
            else
            {
                // Scientific mode uses an empty title and the green bar and hides the plot's
                // clear-and-overlay button; AppSession.PlotActivity must already be registered
                // here.
                if (AppSession.AppMode == enumAppMode.Scientific)
                {
                    ActionBar.Title = "";

                    //change action bar color
                    ActionBar.SetBackgroundDrawable(
                        new ColorDrawable(Resources.GetColor(Resource.Color.General_ScientificGreen)));

                    //Trim action bar (somehow fixes drawing issues)
                    ActionBar.Title += " ";
                    ActionBar.Title = ActionBar.Title.Trim();

                    AppSession.PlotActivity.FindViewById<Button>(Resource.Id.btnClearAndOverlayCurves).Visibility = ViewStates.Gone;
                }

                if (AppSession.AppMode == enumAppMode.Analytical)
                {
                    // Analytical mode gets its title, the red bar, the analysis tab at widget
                    // child 2, the OCP buttons and the clear-and-overlay button, matching what
                    // BtnModeAnalyticalOnTouch sets but without the colour sweep.
                    ActionBar.Title = "Analytical";

                    //change action bar color
                    ActionBar.SetBackgroundDrawable(
                        new ColorDrawable(Resources.GetColor(Resource.Color.General_AnalyticalRed)));

                    //Trim action bar (somehow fixes drawing issues)
                    ActionBar.Title += " ";
                    ActionBar.Title = ActionBar.Title.Trim();

                    //show analysis tab
                    TabHost.TabWidget.GetChildAt(2).Visibility = ViewStates.Visible;
                    if (AppSession.MethodEditorActivity != null)
                    {
                        AppSession.MethodEditorActivity.FindViewById(Resource.Id.btnOCPSwitches).Visibility = ViewStates.Visible;
                        AppSession.MethodEditorActivity.FindViewById(Resource.Id.btnOCPLine).Visibility = ViewStates.Visible;
                        AppSession.MethodEditorActivity.CollapseAll(false, true);
                        // The editor reload here passes false as its second argument, where the
                        // mode switch handler passes true.
                        AppSession.MethodEditorActivity.ReloadUIOnDeviceStateChange(true, false, false);
                    }
                    AppSession.PlotActivity.FindViewById<Button>(Resource.Id.btnClearAndOverlayCurves).Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// The storage folder moved under Documents on Android 11 and later. Changing this path
        /// separates existing users from files copied earlier. Calling it also refreshes
        /// AppSession.StorageDirectory as a side effect.
        /// </summary>
        private static string GetExternalStorageDirectory()
        {
            AppSession.StorageDirectory = Android.OS.Environment.ExternalStorageDirectory.ToString();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // Example: with a storage root of /sdcard, Android 11 and later get the app folder
                // under /sdcard/Documents, and earlier versions get it directly under /sdcard.
                return AppSession.StorageDirectory + "/Documents/PStouch";
            }

            return AppSession.StorageDirectory + "/PStouch";
        }

        /// <summary>
        /// Permissions are requested one group at a time. The Requesting flags stop further
        /// requests and skip normal resume work while a system permission dialog is open. Starting
        /// a second request would cancel the first dialog.
        /// </summary>
        protected override void OnResume()
        {
            // base.OnResume runs first, as Android requires for this lifecycle callback.
            base.OnResume();

            // On Android 12 and later, Bluetooth connect and scan permissions replace location.
            // These use the location request code, so they share its result handling.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // Connect and scan are requested together; missing either one triggers the request
                // for both.
                if (!RequestingBluetoothPermission &&
                    (CheckSelfPermission(Android.Manifest.Permission.BluetoothConnect) != (int)Permission.Granted
                     || CheckSelfPermission(Android.Manifest.Permission.BluetoothScan) != (int)Permission.Granted))
                {
                    RequestingBluetoothPermission = true;
                    AndroidX.Core.App.ActivityCompat.RequestPermissions(this,
                        new[]
                        {
                            Android.Manifest.Permission.BluetoothConnect,
                            Android.Manifest.Permission.BluetoothScan,
                        },
                        REQUEST_CODE_LOCATION);
                }
                //check if storage is accessible
                else if (!Android.OS.Environment.IsExternalStorageManager)
                {
                    // With both copy flags false, the first-start branch below does not copy on
                    // Android 11 and later; the copy starts from OnActivityResult under request
                    // code 501 once access is granted.
                    IsResourceCopying = false;
                    Intent intent =
                        new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission,
                            Android.Net.Uri.Parse("package:" + Platform.AppContext.PackageName));
                    // Request code 501 is what OnActivityResult checks when the user returns from
                    // this screen.
                    StartActivityForResult(intent, 501);
                }
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                //check if gps permission is accessible
                if (!RequestingBluetoothPermission)
                {
                    // Before Android 12, fine and coarse location are requested together and
                    // tracked with the Bluetooth flag.
                    if (CheckSelfPermission(FINE_LOCATION_PERMISSION) != (int)Permission.Granted
                        || CheckSelfPermission(COARSE_LOCATION_PERMISSION) != (int)Permission.Granted)
                    {
                        RequestingBluetoothPermission = true;
                        AndroidX.Core.App.ActivityCompat.RequestPermissions(this,
                            new[]
                            {
                                FINE_LOCATION_PERMISSION, COARSE_LOCATION_PERMISSION
                            },
                            REQUEST_CODE_LOCATION);
                    }
                }

                //check if external storage is accessible
                if (!RequestingBluetoothPermission && !RequestingStoragePermission &&
                    Build.VERSION.SdkInt < BuildVersionCodes.R)
                {
                    // Read and write storage are requested only below Android 11 and only when no
                    // location request is pending, so two system dialogs are not open together.
                    if (CheckSelfPermission(READ_STORAGE_PERMISSION) != (int)Permission.Granted ||
                        CheckSelfPermission(WRITE_STORAGE_PERMISSION) != (int)Permission.Granted)
                    {
                        RequestingStoragePermission = true;
                        AndroidX.Core.App.ActivityCompat.RequestPermissions(this,
                            new[]
                            {
                                READ_STORAGE_PERMISSION,
                                WRITE_STORAGE_PERMISSION,
                                Android.Manifest.Permission.ManageExternalStorage
                            },
                            REQUEST_CODE_STORAGE);
                    }
                }

                // Android 11 itself takes this branch of the version check, so it needs its own
                // all-files-access request here.
                if (!RequestingBluetoothPermission && !RequestingStoragePermission &&
                    Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.R && !Android.OS.Environment.IsExternalStorageManager)
                {
                    IsResourceCopying = false;
                    Intent intent =
                        new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission,
                            Android.Net.Uri.Parse("package:" + Platform.AppContext.PackageName));
                    StartActivityForResult(intent, 501);
                }
            }

            //Two different dialogs, storage permission dialog gets canceled when starting second.
            if (!RequestingStoragePermission && !RequestingBluetoothPermission)
            {
                // The keyboard recommendation is considered on each resume with no pending
                // request; the Ignore setting and the once-per-instance flag limit how often it
                // appears.
                if (!AppSession.Settings.IgnoreKeyboardRecommendation)
                {
                    ShowSoftKeyboardRecommendation();
                }


                // OnResumeInternal runs only once first-start copying is over; during first start
                // this block can only start the copy.
                if (_firstStartInit)
                {
                    // During first start, this path only starts a copy when the storage
                    // permissions are granted and no copy has run or is running. Otherwise it
                    // waits for the permission result or the settings screen.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.R || IsResourceCopied || IsResourceCopying)
                    {
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                        {
                            // IsFinishing keeps a copy from starting while the activity is
                            // closing, for example after EXIT in a permission dialog.
                            if (!IsFinishing && CheckSelfPermission(READ_STORAGE_PERMISSION) == (int)Permission.Granted &&
                                CheckSelfPermission(WRITE_STORAGE_PERMISSION) == (int)Permission.Granted)
                            {
                                
                                if (!IsResourceCopied && !IsResourceCopying)
                                {
                                    CopyResources();
                                }
                            }
                        }
                    }
                }
                else
                {
                    OnResumeInternal();
                }
            }
        }

        /// <summary>
        /// Explains why storage access is needed and then opens the all-files-access settings
        /// screen for this package. If starting that screen throws, the same action is started
        /// without package data, which opens the general list instead. The dialog can only be
        /// closed with OK.
        /// </summary>
        private void RequestStoragePermissionDialog()
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Change permissions in Settings");
            builder.SetMessage(
                "PStouch requires permission to manage this devices storage in order to load/save data.")
                .SetCancelable(false)
                .SetPositiveButton("OK", (a, b) =>
                {
                    try
                    {
                        //Open the specific App Info page:
                        Intent intent =
                            new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission,
                                Android.Net.Uri.Parse("package:" + Android.App.Application.Context.ApplicationInfo?.PackageName));
                        // The null-conditional keeps a missing ApplicationInfo from throwing while
                        // building the URI; the URI then carries only the package: prefix.
                        StartActivity(intent);
                    }
                    catch (System.Exception e)
                    {
                        //Open the generic Apps page:
                        Intent intent = new Intent();
                        intent.SetAction(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission);
                        StartActivity(intent);
                    }
                }
                );
            _alertDialog = builder.Create();
            _alertDialog.Show();
        }

        private void ShowSoftKeyboardRecommendation()
        {
            // Nothing is shown after the first time, or when the first item of the keyboard check
            // is true.
            if (_informedUserAboutSoftKeyboardRecommendations || _softKeyBoardServiceProvider.Item1)
            {
                return;
            }
            
            _informedUserAboutSoftKeyboardRecommendations = true;
            string message = "We recommend installing the Google Gboard keyboard for use with PStouch.";
            // The tip for the second keyboard case is placed before the general recommendation.
            string amendment = _softKeyBoardServiceProvider.Item2
                ? "To enter a negative number on the Samsung keyboard set the input cursor in front of the number and double tap on the .- button \n\n"
                : "";
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Keyboard input recommendations");
            builder.SetMessage(amendment + message)
            .SetCancelable(false)
            .SetPositiveButton("OK", (a, b) =>
            {
            })
            .SetNegativeButton("Ignore", (a, b) =>
            {
                // Ignore stores a setting that OnResume checks before calling this method, so
                // later starts skip the dialog too; OK only sets the per-instance flag.
                AppSession.Settings.IgnoreKeyboardRecommendation = true;
            }
            );
            _alertDialog = builder.Create();

            _alertDialog.Show();
        }

        /// <summary>
        /// Both request codes treat a result as granted only when every entry is granted. An empty
        /// location result counts as granted, while an empty storage result counts as denied. If
        /// either of the first two permissions no longer shows a rationale, the user has chosen not
        /// to be asked again, and only an exit dialog is offered. Otherwise the user can retry.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            Permission[] grantResults)
        {
            // base is called first, so any handling in the parent class still runs.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                case REQUEST_CODE_LOCATION:
                    bool granted = true;
                    if (grantResults.Length > 0)
                    {
                        foreach (Permission grantResult in grantResults)
                        {
                            if (grantResult != Permission.Granted)
                            {
                                granted = false;
                                break;
                            }
                        }
                    }

                    if (granted)
                    {
                        // Clearing the flag lets the next OnResume go on to the storage checks.
                        RequestingBluetoothPermission = false;
                        return;
                    }

                    // This reads permissions[0] and [1], so it relies on the request having asked
                    // for at least two permissions, as every request in this class does.
                    if (!ShouldShowRequestPermissionRationale(permissions[0]) ||
                        !ShouldShowRequestPermissionRationale(permissions[1]))
                    {
                        //Never ask again checked
                        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                        builder.SetTitle("Change permissions in Settings");
                        builder.SetMessage(
                            "Location permission is necessary.\nPlease go to Application settings to manually set permissions")
                            .SetCancelable(false)
                            .SetPositiveButton("EXIT", (a, b) =>
                                {
                                    RequestingBluetoothPermission = false;
                                    Finish();
                                }
                            );
                        _alertDialog = builder.Create();
                        _alertDialog.Show();
                    }
                    else
                    {
                        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                        builder.SetTitle("Permission required");
                        builder.SetMessage(
                            "Location permission is necessary to detect device.\nClick RETRY to set permissions\nClick EXIT to close the App")
                            .SetCancelable(false)
                            .SetPositiveButton("RETRY", (a, b) =>
                            {
                                // RETRY keeps RequestingBluetoothPermission set and asks again for
                                // the two location permissions under the same code, so the answer
                                // comes back through this case.
                                AndroidX.Core.App.ActivityCompat.RequestPermissions(this,
                                    new string[]
                                    {
                                        FINE_LOCATION_PERMISSION, COARSE_LOCATION_PERMISSION
                                    },
                                    REQUEST_CODE_LOCATION);
                            })
                            .SetNegativeButton("EXIT", (a, b) =>
                            {
                                RequestingBluetoothPermission = false;
                                Finish();
                            });
                        builder.Create().Show();
                    }

                    break;
                case REQUEST_CODE_STORAGE:
                    granted = true;
                    if (grantResults.Length > 0)
                    {
                        foreach (Permission grantResult in grantResults)
                        {
                            if (grantResult != Permission.Granted)
                            {
                                granted = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        granted = false;
                    }

                    if (granted)
                    {
                        // Clearing the flag lets OnResume's first-start branch check the grants
                        // and start the copy.
                        RequestingStoragePermission = false;
                        return;
                    }

                    if (!ShouldShowRequestPermissionRationale(permissions[0]) ||
                        !ShouldShowRequestPermissionRationale(permissions[1]))
                    {
                        //never ask again check
                        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                        builder.SetTitle("Change permissions in Settings");
                        builder.SetMessage(
                            "External storage access permission is necessary to access the SD card.\nPlease go to Application settings to manually set permissions")
                            .SetCancelable(false)
                            .SetPositiveButton("EXIT", (a, b) =>
                                {
                                    RequestingStoragePermission = false;
                                    Finish();
                                }
                            );
                        _alertDialog = builder.Create();
                        _alertDialog.Show();
                    }
                    else
                    {
                        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                        builder.SetTitle("Permission Required");
                        builder.SetMessage(
                            "External storage access permission is necessary to access the SD card.\nClick RETRY to set permissions\nClick EXIT to close the App")
                            .SetCancelable(false)
                            .SetPositiveButton("RETRY", (a, b) =>
                            {
                                // RETRY asks only for read and write storage under the storage
                                // code, not the longer list OnResume requests.
                                AndroidX.Core.App.ActivityCompat.RequestPermissions(this,
                                    new string[]
                                    {
                                        READ_STORAGE_PERMISSION, WRITE_STORAGE_PERMISSION
                                    },
                                    REQUEST_CODE_STORAGE);
                            })
                            .SetNegativeButton("EXIT", (a, b) =>
                            {
                                RequestingStoragePermission = false;
                                Finish();
                            });
                        builder.Create().Show();
                    }

                    break;
            }
        }

        /// <summary>
        /// Copies demo, help and resource files into the app's storage folder, creating the folder
        /// first if needed. Callers run this on a worker thread from CopyResources. Only the
        /// failure path shows a toast here.
        /// </summary>
        public void LoadResources()
        {
            // The path depends on the Android version, and the call also updates
            // AppSession.StorageDirectory from the worker thread.
            String savepath = GetExternalStorageDirectory();
            // Creating the folder is the only difference between the first two branches; both
            // point CurrentDirectory at the folder and copy.
            if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted)
                && !Directory.Exists(savepath))
            {
                //Create directory if none exists
                DirectoryInfo di = new DirectoryInfo(savepath);
                di.Create();
                AppSession.CurrentDirectory = savepath;
                CopyFilesToSdCard();
            }
            else if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
            {
                AppSession.CurrentDirectory = savepath;
                CopyFilesToSdCard();
            }
            else
            {
                IsResourceCopied = false;
                Toast.MakeText(this,
                    "Memory card (SD) could not be accessed. Demo files and help files could not be copied and will not be available. PStouch may not function correctly!",
                    ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Disconnecting is awaited after base.OnDestroy. The session objects disposed and reset
        /// afterwards must therefore not be used by disconnect handlers.
        /// </summary>
        protected override async void OnDestroy()
        {
            // As an async void method, OnDestroy returns to Android at the first await, so the
            // dispose and reset steps run later, after the disconnect finishes.
            base.OnDestroy();

            await AppSession.Disconnect();

            // Both objects are used without a null check, so they must exist for the whole
            // activity lifetime.
            AppSession.CurvesGeneratorSessionManager.Dispose();
            AppSession.StatusBar.Dispose();

            // Reset clears the static session, the same call OnCreate makes before a new instance
            // registers itself.
            AppSession.Reset();
        }

        /// <summary>
        /// Back closes every open overlay menu in one press. Only when none is open does it count
        /// toward exit. Two presses within 3 seconds exit the app, and a gap longer than that
        /// restarts the count at 1 with the confirmation toast.
        /// </summary>
        public override void OnBackPressed()
        {
            //Back button closes any currently opened drawer/menu, or if no drawer/menu is currently open; exit the app.
            if (AppSession.PlotActivity.EISPlotModesMenuVisible ||
                AppSession.PlotActivity.PlotSettingsMenuVisible ||
                AppSession.PlotActivity.PeakMenuVisible ||
                StartSettingsMenuVisible ||
                StartSettingsForAnalysisMenuVisible ||
                SelectModeMenuVisible ||
                AppSession.PlotActivity.TipsMenuVisible)
            {
                //Close any currently open menu, start settings and select mode are included in the top menu bar.
                if (AppSession.PlotActivity.EISPlotModesMenuVisible)
                {
                    AppSession.PlotActivity.HidePlotModesMenu();
                }

                if (AppSession.PlotActivity.PlotSettingsMenuVisible)
                {
                    AppSession.PlotActivity.HidePlotSettingsMenu();
                }

                if (AppSession.PlotActivity.PeakMenuVisible)
                {
                    AppSession.PlotActivity.HidePeakMenu();
                }

                if (StartSettingsMenuVisible)
                {
                    HideStartSettingsMenu();
                }

                if (StartSettingsForAnalysisMenuVisible)
                {
                    HideStartSettingsForAnalysisMenu();
                }

                if (SelectModeMenuVisible)
                {
                    HideSelectModeMenu();
                }

                if (AppSession.PlotActivity.TipsMenuVisible)
                {
                    AppSession.PlotActivity.HideTipsMenu();
                }
            }
            else
            {
                // Example: presses at 0 s and 2 s exit. Presses at 0 s and 4 s reset the count on
                // the second press, show the toast again and wait for a third.
                if ((DateTime.Now - TimeLastBackButtonPress).TotalSeconds > 3)
                {
                    BackCount = 0;
                }

                BackCount++;
                TimeLastBackButtonPress = DateTime.Now;

                if (BackCount == 1)
                {
                    Toast.MakeText(this, "Are you sure you want to exit PSTouch? Press again to confirm.",
                        ToastLength.Short).Show();
                }

                if (BackCount > 1)
                {
                    // The duration is the TimeSpan text from OnCreate to this press, for example
                    // 00:12:30 followed by a fraction of a second.
                    if (AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled()))
                    {
                        Analytics.TrackEvent("App closed", new Dictionary<string, string>
                    {
                        { "Session duration:", (DateTime.Now - startedTime).ToString() }
                    });
                    }

                    Finish();
                    // base.OnBackPressed after Finish passes the press to the parent class,
                    // bypassing this override.
                    base.OnBackPressed();
                }
                //lowest priority: Close the app;
            }
        }

        /// <summary>
        /// Shows "starting", then "stop" while a measurement runs, then "start", in that priority.
        /// Start and stop are only visible while connected. The visibility of the "starting" item
        /// is not changed in the last branch.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var menuMeasurementBluetooth = menu.FindItem(Resource.Id.mMenuMeasurementBluetooth);
            // Every FindItem result is checked, so a menu without these items skips the matching
            // steps.
            if (menuMeasurementBluetooth != null)
            {
                // The connected icon appears only for a live connection whose device is a
                // Bluetooth device; a USB connection shows the off icon.
                if (AppSession.IsConnected && AppSession.Comm.ClientConnection.Device is CalnoRen.CalbeNia.Comm.BlueToothDevice)
                {
                    menuMeasurementBluetooth.SetIcon(Resource.Drawable.ic_action_bluetooth_connected);
                }
                else
                {
                    menuMeasurementBluetooth.SetIcon(Resource.Drawable.ic_action_bluetooth_off);
                }
            }

            IMenuItem menuMeasurementStart = menu.FindItem(Resource.Id.mMenuMeasurementStart);
            IMenuItem menuMeasurementStarting = menu.FindItem(Resource.Id.mMenuMeasurementStarting);
            IMenuItem menuMeasurementStop = menu.FindItem(Resource.Id.mMenuMeasurementStop);

            // The three measurement items are handled only when all three exist.
            if (menuMeasurementStart != null && menuMeasurementStop != null && menuMeasurementStarting != null)
            {
                if (AppSession.StartingMeasurement)
                {
                    menuMeasurementStarting.SetVisible(true);
                    menuMeasurementStart.SetVisible(false);
                    menuMeasurementStop.SetVisible(false);
                }
                else if (AppSession.IsMeasurementActive)
                {
                    menuMeasurementStarting.SetVisible(false);
                    menuMeasurementStart.SetVisible(false);
                    // While measuring, stop is visible only with a connection; a measurement that
                    // stays active after a disconnect shows none of the three.
                    menuMeasurementStop.SetVisible(AppSession.IsConnected);
                }
                else
                {
                    menuMeasurementStart.SetVisible(AppSession.IsConnected);
                    menuMeasurementStop.SetVisible(false);
                }
            }

            var disconnect = menu.FindItem(Resource.Id.mMenuMeasurementDisconnect);
            if (disconnect != null)
            {
                // The disconnect item follows the connection state directly.
                disconnect.SetVisible(AppSession.IsConnected);
            }

            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The menu is stored in the session before inflation, so other code in the session can
            // reach it.
            AppSession.Menu = menu;
            MenuInflater.Inflate(Resource.Menu.main_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Click handler that stops the running measurement through the session.
        /// </summary>
        private void OnLinearLayoutClick(object sender, EventArgs e)
        {
            AppSession.StopMeasurement();
        }

        /// <summary>
        /// Start and stop are handled before the active-measurement guard, so a running measurement
        /// can always be stopped. Every other menu action is refused while a measurement is active.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            // Start is taken only when no measurement is active; pressing it during a measurement
            // falls through to the guard below and gets the refusal toast.
            if (id == Resource.Id.mMenuMeasurementStart && !AppSession.IsMeasurementActive)
            {
                AppSession.StartMeasurement();
                // The menu is rebuilt at once, so OnPrepareOptionsMenu reflects the state
                // StartMeasurement has set.
                InvalidateOptionsMenu();

                return true;
            }

            if (id == Resource.Id.mMenuMeasurementStop || id == Resource.Id.mMenuMeasurementStarting)
            {
                // Stop or starting pressed with no active measurement falls through the guard to
                // HandleMenuItemSelected, which returns false for them, and then to base.
                if (AppSession.IsMeasurementActive)
                {
                    AppSession.StopMeasurement();
                    return true;
                }
            }

            //can still access the menu?
            if (AppSession.IsMeasurementActive)
            {
                Toast.MakeText(this,
                    "This operation cannot be performed while a measurement is active, please allow the measurement to finish first or abort it.",
                    ToastLength.Long).Show();
                return false;
            }

            if (HandleMenuItemSelected(id))
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Home and the mode menu item first close any open overlay. Only when none is open do they
        /// toggle the mode selection menu. Returns true for the items that consume the event.
        /// Sharing falls through and returns false.
        /// </summary>
        bool HandleMenuItemSelected(int itemId)
        {
            // The select mode menu is not in the first list, so when it is open together with
            // another overlay, the first press closes the other overlay and a second press closes
            // the select mode menu.
            if (itemId == Android.Resource.Id.Home || itemId == Resource.Id.mMenuModeSettings)
            {
                if (AppSession.PlotActivity.EISPlotModesMenuVisible ||
                    AppSession.PlotActivity.PlotSettingsMenuVisible ||
                    AppSession.PlotActivity.PeakMenuVisible ||
                    AppSession.PlotActivity.TipsMenuVisible ||
                    StartSettingsMenuVisible ||
                    StartSettingsForAnalysisMenuVisible)
                {
                    if (AppSession.PlotActivity.EISPlotModesMenuVisible)
                    {
                        AppSession.PlotActivity.HidePlotModesMenu();
                    }

                    if (AppSession.PlotActivity.PlotSettingsMenuVisible)
                    {
                        AppSession.PlotActivity.HidePlotSettingsMenu();
                    }

                    if (AppSession.PlotActivity.PeakMenuVisible)
                    {
                        AppSession.PlotActivity.HidePeakMenu();
                    }

                    if (StartSettingsMenuVisible)
                    {
                        HideStartSettingsMenu();
                    }

                    if (StartSettingsForAnalysisMenuVisible)
                    {
                        HideStartSettingsForAnalysisMenu();
                    }

                    if (AppSession.PlotActivity.TipsMenuVisible)
                    {
                        AppSession.PlotActivity.HideTipsMenu();
                    }
                }
                else if (SelectModeMenuVisible)
                {
                    HideSelectModeMenu();
                }
                else
                {
                    ShowSelectModeMenu();
                }

                return true;
            }

            if (itemId == Resource.Id.mMenuDataShare)
            {
                // Sharing needs at least one curve or impedance data set in the session.
                if (AppSession.SessionManager.CurveCollection.Count > 0 ||
                    AppSession.SessionManager.EISDataCollection.Count > 0)
                {
                    if (AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled()))
                    {
                        Analytics.TrackEvent("Sharing files", null);
                    }

                    // CreateShareIntent returns null when storage is not mounted, after showing
                    // its own toast, so no chooser opens.
                    Intent intent = CreateShareIntent();
                    if (intent != null)
                    {
                        StartActivity(Intent.CreateChooser(intent, "Share using..."));
                    }
                }
                else
                {
                    Toast.MakeText(this,
                        "There are no curves to share. Load a curve file from the menu or perform a measurement to generate a curve.",
                        ToastLength.Long).Show();
                }
            }

            // Every picker launch uses request code 0; OnActivityResult tells them apart by the
            // returned action and the Operation extra.
            if (itemId == Resource.Id.mMenuMethodLoad)
            {
                Intent intent = new Intent(this, typeof(FilePickerActivity));
                intent.PutExtra("Operation", "Load_Method");
                intent.PutExtra("DefaultPath", AppSession.CurrentDirectory + AppSession.FileBrowserStartDir);
                intent.PutExtra("AllowedFileExtensions", ".psmethod");
                intent.SetAction("Open_File");
                StartActivityForResult(intent, 0);

                return true;
            }

            if (itemId == Resource.Id.mMenuMethodSave)
            {
                if (AppSession.MethodForEditor != null)
                {
                    Intent intent = new Intent(this, typeof(FilePickerActivity));
                    // Without a method filename the last loaded method path is used. A relative
                    // name is placed under the current directory. The StartsWith test is case
                    // insensitive, so paths already under storage are left as they are.
                    string filename = string.IsNullOrEmpty(AppSession.MethodForEditor.MethodFilename)
                        ? AppSession.Settings.LastLoadedMethod
                        : System.IO.Path.ChangeExtension(AppSession.MethodForEditor.MethodFilename, ".psmethod");
                    // Path.Combine returns its second path unchanged when that path is rooted, so
                    // an absolute name outside storage stays as it is. Example: a relative
                    // cv.psmethod becomes the current directory followed by /cv.psmethod.
                    if (!string.IsNullOrEmpty(filename) &&
                        !filename.ToLowerInvariant().StartsWith(AppSession.StorageDirectory.ToLowerInvariant()))
                    {
                        filename = System.IO.Path.Combine(AppSession.CurrentDirectory, filename);
                    }

                    intent.PutExtra("FileName", filename);
                    intent.PutExtra("Operation", "Save_Method");
                    intent.PutExtra("DefaultPath", AppSession.CurrentDirectory + AppSession.FileBrowserStartDir);
                    intent.PutExtra("AllowedFileExtensions", ".psmethod");
                    intent.SetAction("Save_File");
                    StartActivityForResult(intent, 0);
                }
                else
                {
                    Toast.MakeText(this,
                        "There is no method to save, load a method file first or touch the method tab to create a new method.",
                        ToastLength.Long).Show();
                }

                return true;
            }

            if (itemId == Resource.Id.mMenuMethodAddData)
            {
                if (AppSession.MethodForEditor != null)
                {
                    Intent intent = new Intent(this, typeof(FilePickerActivity));
                    intent.PutExtra("Operation", "Add_Data");
                    intent.PutExtra("DefaultPath", AppSession.CurrentDirectory + AppSession.FileBrowserStartDir);
                    // Technique 14 takes the impedance data formats. All other techniques take
                    // curve files. A .pssession file is accepted by both.
                    if (AppSession.MethodForEditor.Technique != (int)Method.TechniqueIds.ImpedimetricMethod)
                    {
                        intent.PutExtra("AllowedFileExtensions", ".pst,.pss,.mux,.pssession");
                    }
                    else
                    {
                        intent.PutExtra("AllowedFileExtensions", ".pseisdata,.pssession");
                    }

                    intent.SetAction("Open_File");
                    StartActivityForResult(intent, 0);
                }
                else
                {
                    Toast.MakeText(this,
                        "There is no method for overlaying curves, load a method file first or touch the method tab to create a new method.",
                        ToastLength.Long).Show();
                }

                return true;
            }

            if (itemId == Resource.Id.mMenuMethodLoadData)
            {
                Intent intent = new Intent(this, typeof(FilePickerActivity));
                intent.PutExtra("Operation", "Load_Data");
                intent.PutExtra("DefaultPath", AppSession.CurrentDirectory + AppSession.FileBrowserStartDir);
                // Loading accepts every data format, unlike Add data, which filters by technique.
                intent.PutExtra("AllowedFileExtensions", ".pst,.pss,.mux,.pseisdata,.pssession");
                intent.SetAction("Open_File");
                StartActivityForResult(intent, 0);

                return true;
            }

            if (itemId == Resource.Id.mMenuMethodSaveData)
            {
                if (AppSession.SessionManager.CurveCollection.Count > 0 ||
                    AppSession.SessionManager.EISDataCollection.Count > 0)
                {
                    Intent intent = new Intent(this, typeof(FilePickerActivity));
                    // The session file is named after the method file, with the extension replaced
                    // by .pssession.
                    string filename = string.IsNullOrEmpty(AppSession.MethodForEditor.MethodFilename)
                        ? AppSession.Settings.LastLoadedMethod
                        : System.IO.Path.ChangeExtension(AppSession.MethodForEditor.MethodFilename, ".pssession");

                    if (!string.IsNullOrEmpty(filename) &&
                        !filename.ToLowerInvariant().StartsWith(AppSession.StorageDirectory.ToLowerInvariant()))
                    {
                        filename = System.IO.Path.Combine(AppSession.CurrentDirectory, filename);
                    }

                    // ChangeExtension is applied again so a last loaded method path also gets the
                    // session extension. Example: /data/cv.psmethod becomes /data/cv.pssession.
                    intent.PutExtra("FileName", System.IO.Path.ChangeExtension(filename, ".pssession"));
                    intent.PutExtra("Operation", "save_data");
                    intent.PutExtra("DefaultPath", AppSession.CurrentDirectory + AppSession.FileBrowserStartDir);
                    intent.PutExtra("AllowedFileExtensions", ".pst,.pss,.mux,.pseisdata,.pssession");
                    intent.SetAction("Save_File");
                    StartActivityForResult(intent, 0);
                }
                else
                {
                    Toast.MakeText(this,
                        "There is no data to save, load a data file first or start a measurement to create new data.",
                        ToastLength.Long).Show();
                }

                return true;
            }

            if (itemId == Resource.Id.mMenuMethodExportData)
            {
                if (AppSession.SessionManager.CurveCollection.Count > 0 ||
                    AppSession.SessionManager.EISDataCollection.Count > 0)
                {
                    Intent intent = new Intent(this, typeof(FilePickerActivity));
                    // Export uses its own action, Export_Data_CSV, which OnActivityResult handles
                    // apart from Save_File.
                    intent.PutExtra("Operation", "export_data_csv");
                    intent.PutExtra("DefaultPath", AppSession.CurrentDirectory + AppSession.FileBrowserStartDir);
                    intent.PutExtra("AllowedFileExtensions", ".csv");
                    intent.SetAction("Export_Data_CSV");
                    StartActivityForResult(intent, 0);
                }
                else
                {
                    Toast.MakeText(this,
                        "There is no data to export, load a data file first or start a measurement to create new data.",
                        ToastLength.Long).Show();
                }

                return true;
            }

            if (itemId == Resource.Id.mMenuClearPlot)
            {
                // Reached only through OnOptionsItemSelected after its active-measurement guard;
                // OnActivityResult calls this method only with file menu ids.
                AppSession.ClearPlot();
                return true;
            }

            if (itemId == Resource.Id.mMenuMeasurementManualControl)
            {
                // Manual control opens only with a live connection.
                if (AppSession.IsConnected)
                {
                    Intent intent = new Intent(this, typeof(ManualControlActivity));
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this, "Please connect to a device first", ToastLength.Short).Show();
                }
                return true;
            }

            if (itemId == Resource.Id.mMenuSettings)
            {
                Intent intent = new Intent(this, typeof(SettingsActivity));
                StartActivity(intent);
                return true;
            }

            if (itemId == Resource.Id.mMenuHelp)
            {
                if (AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled()))
                {
                    Analytics.TrackEvent("Open main help window", null);
                }

                // Help is read from the copied help folder; if the folder is gone, only a toast is
                // shown.
                if (Directory.Exists(AppSession.CurrentDirectory + "/PSTouch_help"))
                {
                    AppSession.HelpFileToLoad = AppSession.CurrentDirectory + "/PSTouch_help/index.html";
                    Intent intent = new Intent(this, typeof(HelpViewerActivity));
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this,
                        "PStouch help files could not be found and may have been removed, please reinstall PStouch",
                        ToastLength.Short).Show();
                }

                return true;
            }

            if (itemId == Resource.Id.mMenuMeasurementDisconnect)
            {
                // The disconnect is started without awaiting it, so the toast appears before it
                // completes.
                AppSession.Disconnect();
                Toast.MakeText(this, "Disconnected", ToastLength.Short).Show();
                return true;
            }
            return false;
        }

        /// <summary>
        /// File picker results are dispatched by the intent action and the "Operation" extra. A
        /// failed load or save reopens the same picker, so the user can choose another location.
        /// Saving an analysis does not reopen it. Request code 501 is checked separately, because
        /// the all-files-access screen returns no OK result.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
            // File picker results need both an OK result and an intent; a cancelled picker skips
            // this whole block.
            if (resultCode == Result.Ok && intent != null)
            {
                string returnedData = intent.GetStringExtra("FileName");
                string operation = intent.GetStringExtra("Operation");

                // Consent is read once here and reused by every branch below.
                bool analyticsEnabled = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled());

                if (intent.Action == "Open_File")
                {
                    try
                    {
                        if (string.IsNullOrEmpty(returnedData))
                        {
                            Toast.MakeText(this, "No file selected", ToastLength.Short).Show();
                            return;
                        }

                        if (!File.Exists(returnedData))
                        {
                            Toast.MakeText(this, "Cannot find file", ToastLength.Short).Show();
                            return;
                        }

                        // Add_Data and Load_Data differ only in the third argument to
                        // LoadDataAnyFormat, true here and false there, and in which picker
                        // reopens on failure.
                        if (operation == "Add_Data")
                        {
                            if (analyticsEnabled)
                            {
                                Analytics.TrackEvent("Data Added");
                            }

                            if (TabHost.CurrentTabTag != "Plot_Tab")
                            {
                                TabHost.SetCurrentTabByTag("Plot_Tab");
                            }

                            try
                            {
                                LoadSaveHelperFunctions.LoadDataAnyFormat(AppSession.SessionManager, returnedData, true, false);

                                if (!string.IsNullOrEmpty(LoadSaveHelperFunctions.AddDataError))
                                {
                                    Toast.MakeText(this, LoadSaveHelperFunctions.AddDataError, ToastLength.Long).Show();
                                }
                            }
                            catch
                            {
                                Toast.MakeText(this, "Insufficient permissions to open this file: " + returnedData, ToastLength.Long).Show();
                                // On failure the same picker opens again through
                                // HandleMenuItemSelected, as if the menu item had been chosen
                                // again.
                                HandleMenuItemSelected(Resource.Id.mMenuMethodAddData);
                            }
                        }
                        else if (operation == "Load_Data")
                        {
                            if (analyticsEnabled)
                            {
                                Analytics.TrackEvent("Data Loaded");
                            }

                            //Go to data tab
                            if (TabHost.CurrentTabTag != "Plot_Tab")
                            {
                                TabHost.SetCurrentTabByTag("Plot_Tab");
                            }

                            try
                            {
                                LoadSaveHelperFunctions.LoadDataAnyFormat(AppSession.SessionManager, returnedData, false, false);

                                if (!string.IsNullOrEmpty(LoadSaveHelperFunctions.AddDataError))
                                {
                                    Toast.MakeText(this, LoadSaveHelperFunctions.AddDataError, ToastLength.Long).Show();
                                }
                            }
                            catch
                            {
                                Toast.MakeText(this, "Insufficient permissions to open this file: " + returnedData, ToastLength.Long).Show();
                                HandleMenuItemSelected(Resource.Id.mMenuMethodLoadData);
                            }
                        }
                        else if (operation == "Load_Method")
                        {
                            if (analyticsEnabled)
                            {
                                Analytics.TrackEvent("Method Loaded");
                            }

                            //Go to method tab
                            if (TabHost.CurrentTabTag != "Method_Tab")
                            {
                                TabHost.SetCurrentTabByTag("Method_Tab");
                            }

                            try
                            {
                                AppSession.MethodForEditor = LoadSaveHelperFunctions.LoadMethod(returnedData, false);
                                // LastLoadedMethod changes only after a successful load, so
                                // InitMethodForEditor on the next start tries this file first.
                                AppSession.Settings.LastLoadedMethod = returnedData;
                            }
                            catch
                            {
                                Toast.MakeText(this, "Insufficient permissions to open this file: " + returnedData, ToastLength.Long).Show();
                                HandleMenuItemSelected(Resource.Id.mMenuMethodLoad);
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // These outer handlers cover exceptions raised outside the inner catch-all
                        // blocks.
                        Toast.MakeText(this, "Failed to load, access was denied.", ToastLength.Short).Show();
                    }
                    catch (IOException)
                    {
                        Toast.MakeText(this, "Could not load.", ToastLength.Short).Show();
                    }
                    catch (CalnoRen.DataFiles.InvalidJsonException)
                    {
                        Toast.MakeText(this, "Could not load, corrupted file.", ToastLength.Short).Show();
                    }
                }
                else if (intent.Action == "Save_File")
                {
                    // A save without a chosen name stops here before any branch runs.
                    if (string.IsNullOrEmpty(returnedData))
                    {
                        Toast.MakeText(this, "No file selected", ToastLength.Short).Show();
                        return;
                    }

                    try
                    {
                        if (operation == "save_data")
                        {
                            if (analyticsEnabled)
                            {
                                Analytics.TrackEvent("Data saved");
                            }

                            // The extension is forced regardless of what the user typed. Example:
                            // "run.txt" is saved as "run.pssession".
                            returnedData = System.IO.Path.ChangeExtension(returnedData, ".pssession");

                            try
                            {
                                // On failure the message names the target folder, taken from
                                // FileInfo.Directory, and the save picker opens again.
                                LoadSaveHelperFunctions.SaveSessionFile(returnedData, AppSession.SessionManager);
                                Toast.MakeText(this, "Data saved as " + returnedData, ToastLength.Short).Show();
                            }
                            catch
                            {
                                FileInfo tempMessage = new FileInfo(returnedData);
                                Toast.MakeText(this, String.Format("Insufficient permissions to save to this folder: {0}", tempMessage.Directory), ToastLength.Long).Show();
                                HandleMenuItemSelected(Resource.Id.mMenuMethodSaveData);
                            }
                        }
                        else if (operation == "Save_Method")
                        {
                            if (analyticsEnabled)
                            {
                                Analytics.TrackEvent("Method saved");
                            }

                            returnedData = System.IO.Path.ChangeExtension(returnedData, ".psmethod");

                            try
                            {
                                LoadSaveHelperFunctions.SaveMethod(AppSession.MethodForEditor, returnedData);
                                // A saved method also becomes the last loaded method for the next
                                // start.
                                AppSession.Settings.LastLoadedMethod = returnedData;
                                Toast.MakeText(this, "Method saved as " + returnedData, ToastLength.Short).Show();
                            }
                            catch
                            {
                                FileInfo tempMessage = new FileInfo(returnedData);
                                Toast.MakeText(this, String.Format("Insufficient permissions to save to this folder: {0}", tempMessage.Directory), ToastLength.Long).Show();
                                HandleMenuItemSelected(Resource.Id.mMenuMethodSave);
                            }
                        }
                        else if (operation == "Save_Analysis")
                        {
                            if (analyticsEnabled)
                            {
                                Analytics.TrackEvent("Analysis saved");
                            }

                            // An analysis is saved as a full session file with the session
                            // extension; a failure names the folder but opens no picker.
                            returnedData = System.IO.Path.ChangeExtension(returnedData, ".pssession");

                            try
                            {
                                LoadSaveHelperFunctions.SaveSessionFile(returnedData, AppSession.SessionManager);
                                Toast.MakeText(this, "Analysis saved as " + returnedData, ToastLength.Short).Show();
                            }
                            catch
                            {
                                FileInfo tempMessage = new FileInfo(returnedData);
                                Toast.MakeText(this, String.Format("Insufficient permissions to save to this folder: {0}", tempMessage.Directory), ToastLength.Long).Show();
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Toast.MakeText(this, "Failed to save, access was denied.", ToastLength.Short).Show();
                    }
                    catch (IOException)
                    {
                        Toast.MakeText(this, "Could not save.", ToastLength.Short).Show();
                    }
                }
                else if (intent.Action == "Export_Data_CSV")
                {
                    if (analyticsEnabled)
                    {
                        Analytics.TrackEvent("Data exported to csv");
                    }

                    // The csv extension is forced the same way as in the other saves.
                    returnedData = System.IO.Path.ChangeExtension(returnedData, ".csv");

                    try
                    {
                        ExportDataCSV exportData = new ExportDataCSV(this);
                        exportData.ExportDataToCSVFile(returnedData);
                        Toast.MakeText(this, "Data exported as " + returnedData, ToastLength.Short).Show();
                    }
                    catch
                    {
                        FileInfo tempMessage = new FileInfo(returnedData);
                        Toast.MakeText(this, String.Format("Insufficient permissions to save to this folder: {0}", tempMessage.Directory), ToastLength.Long).Show();
                    }
                }
            }

            // This check sits outside the OK block and reads IsExternalStorageManager again, so
            // returning from the settings screen without granting access starts no copy.
            if (requestCode == 501 && Android.OS.Environment.IsExternalStorageManager)
            {
                CopyResources();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Only view intents are handled; any other intent delivered to the running instance is
            // ignored.
            if (intent.Action != null && intent.Action == Intent.ActionView)
            {
                // Only the file scheme prefix and encoded spaces are undone. Other percent escapes
                // are left in the path.
                try
                {
                    String filename = intent.DataString.Replace("file://", "").Replace("%20", " ");
                    // The file is loaded with the same arguments as Load_Data, not added to the
                    // current data.
                    LoadSaveHelperFunctions.LoadDataAnyFormat(AppSession.SessionManager, filename, false, false);
                }
                catch (Exception ex)
                {
                    // Any failure, including a null DataString, ends as a toast with the trimmed
                    // exception message.
                    Toast.MakeText(this, "Could not load: " + ex.Message.Trim(), ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Recreates the Shared folder on every share, so only the newest archive remains. The
        /// session is saved under a timestamp name (yyyyMMddHHmmss, for example 20240105093007) and
        /// zipped. The file is exposed through the app's FileProvider authority. Returns null when
        /// storage is not mounted.
        /// </summary>
        private Android.Content.Intent CreateShareIntent()
        {
            String path = "";
            if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
            {
                //make directory from zip file
                if (Directory.Exists(AppSession.CurrentDirectory + "/Shared"))
                    Directory.Delete(AppSession.CurrentDirectory + "/Shared", true);

                // The Shared folder is deleted with its contents and created empty, so earlier
                // archives and session files are gone before the new ones are written.
                Directory.CreateDirectory(AppSession.CurrentDirectory + "/Shared");

                //save file to directory
                String filename = AppSession.CurrentDirectory + "/Shared/" + System.DateTime.Now.Year +
                                  System.DateTime.Now.Month.ToString("#00") + System.DateTime.Now.Day.ToString("#00") +
                                  System.DateTime.Now.Hour.ToString("#00") + System.DateTime.Now.Minute.ToString("#00") +
                                  System.DateTime.Now.Second.ToString("#00");

                List<string> files = new List<string>();
                // The year is written unpadded and each later part with two digits, so the base
                // name has 14 digits for a four-digit year.
                String filenamePS = filename + ".pssession";
                // The session is written to a .pssession file first, and then that single file
                // goes into a zip with the same base name.
                LoadSaveHelperFunctions.SaveSessionFile(filenamePS, AppSession.SessionManager);
                files.Add(filenamePS);

                //make zip
                path = filename + ".zip";
                MainActivity.Zip.ZipFile(files.ToArray(), path);
            }
            else if (!Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
            {
                //External Storage Unreachable
                Toast.MakeText(this, "Cannot share data without external storage", ToastLength.Short).Show();
                return null;
            }

            Intent sharingIntent = new Intent(Intent.ActionSend);
            // The read grant flag lets the receiving app open the content URI placed in the
            // intent.
            sharingIntent.AddFlags(ActivityFlags.NewDocument);
            sharingIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            sharingIntent.SetType("text/xml");

            Java.IO.File file = new Java.IO.File(System.IO.Path.GetFullPath(path));
            // The authority is the package name plus .fileprovider and must match the provider
            // declared for the app; the file must also lie inside a path that provider exposes, or
            // GetUriForFile throws.
            Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(ApplicationContext,
                ApplicationContext.PackageName + ".fileprovider", file);
            sharingIntent.PutExtra(Intent.ExtraStream, uri);
            return sharingIntent;
        }

        /// <summary>
        /// Demo files are copied over the existing ones. The help folder is deleted first, so help
        /// files removed from the assets do not linger.
        /// </summary>
        private void CopyFilesToSdCard()
        {
            // Demo files are copied first; CopyFile overwrites files of the same name.
            CopyFileOrDir("DemoFiles");

            //Update the help files if they are part of the assets.
            if (Directory.Exists(AppSession.CurrentDirectory + "/PSTouch_help"))
            {
                Directory.Delete(AppSession.CurrentDirectory + "/PSTouch_help", true);
            }

            CopyFileOrDir("PSTouch_help");
            // The Resources folder is copied only when it or its settings file is missing, unlike
            // the demo and help files.
            CopyEISSettingsToSDCard();
            // Set even if a copy step failed, because CopyFileOrDir handles its own exceptions and
            // returns normally.
            IsResourceCopied = true;
        }

        /// <summary>
        /// Applies the same storage gate as OnCreate's first-start copy before writing the EIS
        /// settings: all-files access from Android 11, read and write grants from Android 6, and no
        /// check before that. Without access it does nothing and runs on the calling thread.
        /// </summary>
        public void CopyEISSettingsResource()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                if (Android.OS.Environment.IsExternalStorageManager)
                {
                    WriteEISSettingsResource();
                }
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (CheckSelfPermission(READ_STORAGE_PERMISSION) == (int)Permission.Granted &&
                    CheckSelfPermission(WRITE_STORAGE_PERMISSION) == (int)Permission.Granted)
                {
                    WriteEISSettingsResource();
                }
            }
            else
            {
                WriteEISSettingsResource();
            }
        }

        /// <summary>
        /// Same structure as LoadResources, but only the Resources folder is copied, and on the
        /// calling thread.
        /// </summary>
        private void WriteEISSettingsResource()
        {
            String savepath = GetExternalStorageDirectory();
            if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted)
                && !Directory.Exists(savepath))
            {
                //Create directory if none exists
                DirectoryInfo di = new DirectoryInfo(savepath);
                di.Create();
                AppSession.CurrentDirectory = savepath;
                CopyEISSettingsToSDCard();
            }
            else if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
            {
                AppSession.CurrentDirectory = savepath;
                CopyEISSettingsToSDCard();
            }
            else
            {
                // The copied flag is cleared here too when storage is unavailable.
                IsResourceCopied = false;
                Toast.MakeText(this,
                    "Memory card (SD) could not be accessed. Demo files and help files could not be copied and will not be available. PStouch may not function correctly!",
                    ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// The Resources folder is replaced completely when it or eissettings3.xml is missing. If
        /// the file is present, the folder is left untouched, including user changes.
        /// </summary>
        private void CopyEISSettingsToSDCard()
        {
            // Example: a Resources folder present without eissettings3.xml is deleted with
            // everything in it and copied fresh from the assets.
            if (!Directory.Exists(AppSession.CurrentDirectory + "/Resources") || !File.Exists(AppSession.CurrentDirectory + "/Resources/eissettings3.xml"))
            {
                if (Directory.Exists(AppSession.CurrentDirectory + "/Resources"))
                {
                    Directory.Delete(AppSession.CurrentDirectory + "/Resources", true);
                }

                CopyFileOrDir("Resources");
            }
        }

        /// <summary>
        /// Walks the asset tree recursively. An asset path with no children is treated as a file.
        /// Paths starting with images, sounds or webkit are neither created nor descended into. Any
        /// exception stops this branch and shows one toast on the UI thread, because this runs on
        /// the copy worker thread.
        /// </summary>
        private void CopyFileOrDir(string path)
        {
            AssetManager assetManager = this.Assets;
            try
            {
                // List returns the child names of an asset folder and an empty array for a file,
                // which is how files and folders are told apart.
                string[] assets = assetManager.List(path);
                if (assets.Length == 0)
                {
                    CopyFile(path);
                }
                else
                {
                    // The target base is refreshed from the session on each call, so the copy
                    // follows the current directory set by the caller.
                    TARGET_BASE_PATH = AppSession.CurrentDirectory;
                    Java.IO.File dir = new Java.IO.File(TARGET_BASE_PATH + "/" + path);
                    if (!dir.Exists()
                        && !path.StartsWith("images")
                        && !path.StartsWith("sounds")
                        && !path.StartsWith("webkit"))
                    {
                        dir.Mkdirs();
                    }

                    for (int i = 0; i < assets.Length; i++)
                    {
                        string fullPath;
                        // An empty path means the asset root; its children are then listed without
                        // a leading slash.
                        if (path.Equals(""))
                        {
                            fullPath = "";
                        }
                        else
                        {
                            fullPath = path + "/";
                        }

                        // The images, sounds and webkit test is on the parent path, so none of
                        // those folders' children are visited.
                        if (!path.StartsWith("images") && !path.StartsWith("sounds") && !path.StartsWith("webkit"))
                        {
                            CopyFileOrDir(fullPath + assets[i]);
                        }
                    }
                }

                    
            }
            catch (Exception e)
            {
                RunOnUiThread(new Java.Lang.Runnable(() =>
                {
                    Toast.MakeText(this,
                        "Something went wrong while copying resources, PStouch may not have been installed correctly. Please reinstall PStouch if you notice any problems.", ToastLength.Long).Show();
                }));
            }
        }

        private void CopyFile(string filename)
        {
            AssetManager assetManager = this.Assets;

            Stream inuser = null;
            string newPath = null;

            // The asset is opened before the target path is built, so a missing asset throws
            // before any file is created.
            inuser = assetManager.Open(filename);

            TARGET_BASE_PATH = AppSession.CurrentDirectory + "/";

            // Assets stored with a .jpg suffix lose those four characters on copy. Example:
            // "Resources/a.xml.jpg" becomes "Resources/a.xml".
            if (filename.EndsWith(".jpg")) // extension was added to avoid compression on APK file
            {
                newPath = TARGET_BASE_PATH + filename.Substring(0, filename.Length - 4);
            }
            else
            {
                newPath = TARGET_BASE_PATH + filename;
            }

            // FileMode.Create overwrites an existing file of the same name.
            FileStream outstream = new FileStream(newPath, FileMode.Create, FileAccess.Write);

            int size = 256;
            byte[] buffer = new byte[size];

            // Copies in 256-byte chunks until Read returns 0. The output file is created or
            // truncated first.
            int read = inuser.Read(buffer, 0, size);
            while (read > 0)
            {
                outstream.Write(buffer, 0, read);
                read = inuser.Read(buffer, 0, size);
            }

            // Both streams are closed after the last chunk is written.
            inuser.Close();
            outstream.Close();
        }

        #endregion lifecycle

        /// <summary>
        /// Supplies the action bar's horizontal two-colour gradient. ColorTransitionAnimation
        /// changes the two stop positions each frame, and each new drawable asks for a fresh shader
        /// through Resize.
        /// </summary>
        public class ActionBarShader : ShapeDrawable.ShaderFactory
        {
            public int startColor = (int)Android.Graphics.Color.Red;
            public int endColor = (int)Android.Graphics.Color.Blue;
            /// <summary>
            /// Both stops start at 1, which puts the whole bar in the start colour until the
            /// positions are changed.
            /// </summary>
            public float beginColorPosition = 1.0f;
            public float endColorPosition = 1.0f;

            public override Shader Resize(int width, int height)
            {
                // The gradient runs from x 0 to the full width, and Clamp repeats the outer
                // colours beyond the stops. Example: stops at 0 and 0.5 give the start colour at
                // the left edge blending into the end colour at half width, with the end colour
                // filling the right half.
                return new LinearGradient(0, 0, width, 0, new[] { startColor, endColor },
                    new[] { beginColorPosition, endColorPosition }, Shader.TileMode.Clamp
                );
            }
        }

        #region Measure/settings controls

        /// <summary>
        /// The handler detaches itself and disables the button while it runs, so repeated touch
        /// events cannot start a second measurement during the await. The finally block always
        /// reattaches it. Starting only happens from the start settings menu.
        /// </summary>
        async void BtnOverlayCurvesOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnOverlayCurves.Touch -= BtnOverlayCurvesOnTouch;
            BtnOverlayCurves.Enabled = false;

            try
            {
                // Down shows the pressed background and Up restores it; the action itself happens
                // only on Up.
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                    //ignored if settings menu not visible
                    if (StartSettingsMenuVisible)
                    {
                        // The flag is cleared before the await, so the menu already counts as
                        // closed while the measurement starts.
                        StartSettingsMenuVisible = false;
                        HideStartSettingsMenu();
                        // Starts an Overlay measurement, where the clear button starts a New one.
                        await AppSession.StartMeasurement(MeasType.Overlay);
                    }
                }
            }
            finally
            {
                BtnOverlayCurves.Touch += BtnOverlayCurvesOnTouch;
                BtnOverlayCurves.Enabled = true;
            }
        }

        async void BtnClearCurvesOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnClearCurves.Touch -= BtnClearCurvesOnTouch;
            BtnClearCurves.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                    // The clear-and-measure button needs two presses within 3 seconds. The first
                    // press only warns, because the measurement clears the plot.
                    if ((DateTime.Now - TimeLastClearCurvesButtonPress).TotalSeconds > 3)
                    {
                        // Example: Up at 0 s shows the warning and Up at 2 s starts the
                        // measurement. Up at 0 s and then at 5 s resets the count and warns again.
                        ClearCurvesTouchedCount = 0;
                    }

                    ClearCurvesTouchedCount++;
                    TimeLastClearCurvesButtonPress = DateTime.Now;

                    if (ClearCurvesTouchedCount == 1)
                    {
                        Toast.MakeText(this,
                            "Are you sure you want to clear the plot before measuring? Press again to confirm.",
                            ToastLength.Long).Show();
                    }

                    //ignored if settings menu not visible
                    if (ClearCurvesTouchedCount > 1 && StartSettingsMenuVisible)
                    {
                        // A confirmed press does nothing if the start settings menu has already
                        // closed.
                        StartSettingsMenuVisible = false;
                        HideStartSettingsMenu();
                        await AppSession.StartMeasurement(MeasType.New);
                    }
                }
            }
            finally
            {
                BtnClearCurves.Touch += BtnClearCurvesOnTouch;
                BtnClearCurves.Enabled = true;
            }
        }

        /// <summary>
        /// Unlike the other start menu buttons it stays attached and enabled, since it only hides
        /// the menu.
        /// </summary>
        private void BtnCancelClearOrOverlayCurvesOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                HideStartSettingsMenu();
            }
        }

        public void ShowStartSettingsMenu()
        {
            RunOnUiThread(() =>
            {
                // ClearAnimation stops a running fade-out, so its final step cannot hide the menu
                // again after it is shown.
                StartSettingsMenu.ClearAnimation();
                StartSettingsMenuVisible = true;
                StartSettingsMenu.BringToFront();

                AlphaAnimation anim = new AlphaAnimation(0f, 1f);
                anim.Duration = 200;
                anim.FillAfter = true;

                // Visibility and Alpha are restored by hand because FadeOutAnimation leaves the
                // view Gone with an Alpha of 0.
                StartSettingsMenu.Visibility = ViewStates.Visible;
                StartSettingsMenu.Alpha = 1;
                StartSettingsMenu.StartAnimation(anim);
            });
        }

        public void HideStartSettingsMenu()
        {
            RunOnUiThread(() =>
            {
                StartSettingsMenu.ClearAnimation();
                StartSettingsMenuVisible = false;

                // FadeOutAnimation sets Alpha and Visibility on the view itself, so no end handler
                // is needed here, unlike the analysis and mode menus.
                FadeOutAnimation anim = new FadeOutAnimation(StartSettingsMenu);
                anim.Duration = 200;
                anim.FillAfter = true;

                StartSettingsMenu.StartAnimation(anim);
            });
        }

        /// <summary>
        /// Same two-press confirmation as clearing the plot. When a curve is being reassigned, the
        /// press relabels the selected curve as the sample instead of measuring.
        /// </summary>
        async void BtnSampleOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnSample.Touch -= BtnSampleOnTouch;
            BtnSample.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                    if ((DateTime.Now - TimeLastBtSamplePress).TotalSeconds > 3)
                    {
                        BtSampleTouchedCount = 0;
                    }

                    BtSampleTouchedCount++;
                    TimeLastBtSamplePress = DateTime.Now;

                    if (BtSampleTouchedCount == 1)
                    {
                        Toast.MakeText(this,
                            "Are you sure you want to measure this curve? Press again to confirm.",
                            ToastLength.Long).Show();
                    }

                    if (BtSampleTouchedCount > 1 && StartSettingsForAnalysisMenuVisible)
                    {
                        // Outside reassignment the role is stored in AnalysisCurveMeasuring before
                        // the measurement starts.
                        if (!AppSession.ReAssigningCurve)
                        {
                            StartSettingsForAnalysisMenuVisible = false;
                            AppSession.AnalysisCurveMeasuring = AppSession.enumAnalysisCurve.Sample;
                            await AppSession.StartMeasurement(MeasType.Sample);
                        }
                        else
                        {
                            // The reassign flag is cleared before the relabel, so the next
                            // confirmed press measures again.
                            AppSession.ReAssigningCurve = false;
                            ReAssignCurves(AppSession.CurvesGeneratorSessionManager.SelectedCurve, MeasType.Sample);
                        }

                        // The menu is hidden on both paths.
                        HideStartSettingsForAnalysisMenu();
                    }
                }
            }
            finally
            {
                BtnSample.Touch += BtnSampleOnTouch;
                BtnSample.Enabled = true;
            }
        }

        /// <summary>
        /// Same flow as BtnSampleOnTouch for the first standard, with its own press counter and
        /// timestamp.
        /// </summary>
        async void BtnSt1OnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnSt1.Touch -= BtnSt1OnTouch;
            BtnSt1.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                    if ((DateTime.Now - TimeLastBtSt1Press).TotalSeconds > 3)
                    {
                        BtSt1TouchedCount = 0;
                    }

                    BtSt1TouchedCount++;
                    TimeLastBtSt1Press = DateTime.Now;
                    if (BtSt1TouchedCount == 1)
                    {
                        Toast.MakeText(this,
                            "Are you sure you want to measure this curve? Press again to confirm.",
                            ToastLength.Long).Show();
                    }

                    if (BtSt1TouchedCount > 1 && StartSettingsForAnalysisMenuVisible)
                    {
                        if (!AppSession.ReAssigningCurve)
                        {
                            StartSettingsForAnalysisMenuVisible = false;
                            AppSession.AnalysisCurveMeasuring = AppSession.enumAnalysisCurve.St1;
                            await AppSession.StartMeasurement(MeasType.Standard_1);
                        }
                        else
                        {
                            AppSession.ReAssigningCurve = false;
                            ReAssignCurves(AppSession.CurvesGeneratorSessionManager.SelectedCurve, MeasType.Standard_1);
                        }

                        HideStartSettingsForAnalysisMenu();
                    }
                }
            }
            finally
            {
                BtnSt1.Touch += BtnSt1OnTouch;
                BtnSt1.Enabled = true;
            }
        }

        /// <summary>
        /// Each of Sample and St.1 to St.4 may label only one curve. The curve that currently holds
        /// newType swaps to the selected curve's old role, or becomes a plain curve if the selected
        /// curve had no role. In analytical mode all peaks are recomputed afterwards, because
        /// results depend on these roles.
        /// </summary>
        private void ReAssignCurves(CurveWithSettings curve, MeasType newType)
        {
            // description is used twice: first for the role passed to another curve, then for the
            // selected curve's new label.
            string description = "";

            foreach (CurveWithSettings c in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
            {
                if (c != curve)
                {
                    // Only curves holding one of the five roles can be the current holder of
                    // newType.
                    if (c.InputCurve.MeasType == MeasType.Sample ||
                        c.InputCurve.MeasType == MeasType.Standard_1 ||
                        c.InputCurve.MeasType == MeasType.Standard_2 ||
                        c.InputCurve.MeasType == MeasType.Standard_3 ||
                        c.InputCurve.MeasType == MeasType.Standard_4)
                    {
                        if (c.InputCurve.MeasType == newType)
                        {
                            // Example: the selected curve is St.2 and another curve holds Sample.
                            // Choosing Sample moves that curve to St.2 and the selected curve to
                            // Sample. If the selected curve had no role, the other curve becomes a
                            // plain curve labelled Curve.
                            if (curve.InputCurve.MeasType == MeasType.Sample ||
                                curve.InputCurve.MeasType == MeasType.Standard_1 ||
                                curve.InputCurve.MeasType == MeasType.Standard_2 ||
                                curve.InputCurve.MeasType == MeasType.Standard_3 ||
                                curve.InputCurve.MeasType == MeasType.Standard_4)
                            {
                                switch (curve.InputCurve.MeasType)
                                {
                                    case MeasType.Sample:
                                        description = "Sample";
                                        break;
                                    case MeasType.Standard_1:
                                        description = "St.1";
                                        break;
                                    case MeasType.Standard_2:
                                        description = "St.2";
                                        break;
                                    case MeasType.Standard_3:
                                        description = "St.3";
                                        break;
                                    case MeasType.Standard_4:
                                        description = "St.4";
                                        break;
                                }

                                c.InputCurve.MeasType = curve.InputCurve.MeasType;
                                c.InputCurve.MeasType = c.InputCurve.MeasType;
                                // The row for this curve in the plot's curve list shows the role
                                // text.
                                AppSession.PlotActivity.CurvesAndRows[c].Item2.Text = description;
                            }
                            else
                            {
                                c.InputCurve.MeasType = MeasType.New;
                                c.InputCurve.MeasType = c.InputCurve.MeasType;
                                AppSession.PlotActivity.CurvesAndRows[c].Item2.Text = "Curve";
                            }

                            // Only one other curve can hold the target role, so the search stops
                            // after the first match.
                            break;
                        }
                    }
                }
            }

            description = "";
            // The switch covers only the five roles; any other newType leaves the label empty.
            switch (newType)
            {
                case MeasType.Sample:
                    description = "Sample";
                    break;
                case MeasType.Standard_1:
                    description = "St.1";
                    break;
                case MeasType.Standard_2:
                    description = "St.2";
                    break;
                case MeasType.Standard_3:
                    description = "St.3";
                    break;
                case MeasType.Standard_4:
                    description = "St.4";
                    break;
            }

            curve.InputCurve.MeasType = newType;
            curve.InputCurve.MeasType = curve.InputCurve.MeasType;

            AppSession.PlotActivity.CurvesAndRows[curve].Item2.Text = description;

            if (AppSession.AppMode == enumAppMode.Analytical)
            {
                // Every measurement has its peaks cleared and found again for all analytes and
                // curves.
                using (IEnumerator<Measurement> enumerator = AppSession.SessionManager.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Measurement measurement = enumerator.Current;
                        measurement.ClearAllPeaks();
                        measurement.FindPeaksAllAnalytesAllCurves();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as BtnSampleOnTouch for the second standard, with its own press counter and
        /// timestamp.
        /// </summary>
        async void BtnSt2OnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnSt2.Touch -= BtnSt2OnTouch;
            BtnSt2.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);
                    if ((DateTime.Now - TimeLastBtSt2Press).TotalSeconds > 3)
                    {
                        BtSt2TouchedCount = 0;
                    }

                    BtSt2TouchedCount++;
                    TimeLastBtSt2Press = DateTime.Now;

                    if (BtSt2TouchedCount == 1)
                    {
                        Toast.MakeText(this,
                            "Are you sure you want to measure this curve? Press again to confirm.",
                            ToastLength.Long).Show();
                    }

                    if (BtSt2TouchedCount > 1 && StartSettingsForAnalysisMenuVisible)
                    {
                        if (!AppSession.ReAssigningCurve)
                        {
                            StartSettingsForAnalysisMenuVisible = false;
                            AppSession.AnalysisCurveMeasuring = AppSession.enumAnalysisCurve.St2;
                            await AppSession.StartMeasurement(MeasType.Standard_2);
                        }
                        else
                        {
                            AppSession.ReAssigningCurve = false;
                            ReAssignCurves(AppSession.CurvesGeneratorSessionManager.SelectedCurve, MeasType.Standard_2);
                        }

                        HideStartSettingsForAnalysisMenu();
                    }

                }
            }
            finally
            {
                BtnSt2.Touch += BtnSt2OnTouch;
                BtnSt2.Enabled = true;
            }
        }

        /// <summary>
        /// Same flow as BtnSampleOnTouch for the third standard, with its own press counter and
        /// timestamp.
        /// </summary>
        async void BtnSt3OnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnSt3.Touch -= BtnSt3OnTouch;
            BtnSt3.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);
                    if ((DateTime.Now - TimeLastBtSt3Press).TotalSeconds > 3)
                    {
                        BtSt3TouchedCount = 0;
                    }

                    BtSt3TouchedCount++;
                    TimeLastBtSt3Press = DateTime.Now;

                    if (BtSt3TouchedCount == 1)
                    {
                        Toast.MakeText(this,
                            "Are you sure you want to measure this curve? Press again to confirm.",
                            ToastLength.Long).Show();
                    }

                    if (BtSt3TouchedCount > 1 && StartSettingsForAnalysisMenuVisible)
                    {
                        if (!AppSession.ReAssigningCurve)
                        {
                            StartSettingsForAnalysisMenuVisible = false;
                            AppSession.AnalysisCurveMeasuring = AppSession.enumAnalysisCurve.St3;
                            await AppSession.StartMeasurement(MeasType.Standard_3);
                        }
                        else
                        {
                            AppSession.ReAssigningCurve = false;
                            ReAssignCurves(AppSession.CurvesGeneratorSessionManager.SelectedCurve, MeasType.Standard_3);
                        }

                        HideStartSettingsForAnalysisMenu();
                    }
                }
            }
            finally
            {
                BtnSt3.Touch += BtnSt3OnTouch;
                BtnSt3.Enabled = true;
            }
        }

        /// <summary>
        /// Same flow as BtnSampleOnTouch for the fourth standard, with its own press counter and
        /// timestamp.
        /// </summary>
        async void BtnSt4OnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnSt4.Touch -= BtnSt4OnTouch;
            BtnSt4.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);
                    if ((DateTime.Now - TimeLastBtSt4Press).TotalSeconds > 3)
                    {
                        BtSt4TouchedCount = 0;
                    }

                    BtSt4TouchedCount++;
                    TimeLastBtSt4Press = DateTime.Now;

                    if (BtSt4TouchedCount == 1)
                    {
                        Toast.MakeText(this,
                            "Are you sure you want to measure this curve? Press again to confirm.",
                            ToastLength.Long).Show();
                    }

                    if (BtSt4TouchedCount > 1 && StartSettingsForAnalysisMenuVisible)
                    {
                        if (!AppSession.ReAssigningCurve)
                        {
                            StartSettingsForAnalysisMenuVisible = false;
                            AppSession.AnalysisCurveMeasuring = AppSession.enumAnalysisCurve.St4;
                            await AppSession.StartMeasurement(MeasType.Standard_4);
                        }
                        else
                        {
                            AppSession.ReAssigningCurve = false;
                            ReAssignCurves(AppSession.CurvesGeneratorSessionManager.SelectedCurve, MeasType.Standard_4);
                        }

                        HideStartSettingsForAnalysisMenu();
                    }

                }
            }
            finally
            {
                BtnSt4.Touch += BtnSt4OnTouch;
                BtnSt4.Enabled = true;
            }
        }

        /// <summary>
        /// Hides the analysis start menu on Up, with the same detach and reattach pattern as the
        /// role buttons.
        /// </summary>
        private void BtnCancelOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            BtnCancel.Touch -= BtnCancelOnTouch;
            BtnCancel.Enabled = false;

            try
            {
                if (touchEventArgs.Event.Action == MotionEventActions.Down)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
                }

                if (touchEventArgs.Event.Action == MotionEventActions.Up)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                    HideStartSettingsForAnalysisMenu();
                }
            }
            finally
            {
                BtnCancel.Touch += BtnCancelOnTouch;
                BtnCancel.Enabled = true;
            }
        }

        public void ShowStartSettingsForAnalysisMenu()
        {
            RunOnUiThread(() =>
            {
                StartSettingsForAnalysisMenu.ClearAnimation();
                StartSettingsForAnalysisMenuVisible = true;
                StartSettingsForAnalysisMenu.BringToFront();

                AlphaAnimation anim = new AlphaAnimation(0f, 1f);
                anim.Duration = 200;
                anim.FillAfter = true;

                StartSettingsForAnalysisMenu.Visibility = ViewStates.Visible;
                StartSettingsForAnalysisMenu.Alpha = 1;
                // A new animation is created on each call, so the end handler is attached once per
                // fade-in.
                anim.AnimationEnd += StartSettingsForAnalysisMenuFadeInOnAnimationEnd;
                StartSettingsForAnalysisMenu.StartAnimation(anim);
            });
        }

        /// <summary>
        /// The animation is cleared once the fade-in ends, so FillAfter does not leave it attached.
        /// </summary>
        private void StartSettingsForAnalysisMenuFadeInOnAnimationEnd(object sender,
            Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            StartSettingsForAnalysisMenu.ClearAnimation();
        }

        public void HideStartSettingsForAnalysisMenu()
        {
            RunOnUiThread(() =>
            {
                StartSettingsForAnalysisMenu.ClearAnimation();
                StartSettingsForAnalysisMenuVisible = false;

                // AlphaAnimation changes only drawing, not the view's Alpha, so the view stays
                // Visible until the end handler runs.
                AlphaAnimation anim = new AlphaAnimation(1f, 0f);
                anim.Duration = 200;
                anim.FillAfter = true;
                anim.AnimationEnd += StartSettingsForAnalysisMenuFadeOutOnAnimationEnd;
                StartSettingsForAnalysisMenu.StartAnimation(anim);
            });
        }

        /// <summary>
        /// Visibility becomes Gone only after the fade-out ends. Setting it earlier would cut the
        /// animation off. A hidden menu no longer takes touches.
        /// </summary>
        private void StartSettingsForAnalysisMenuFadeOutOnAnimationEnd(object sender,
            Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            StartSettingsForAnalysisMenu.Visibility = ViewStates.Gone;
            StartSettingsForAnalysisMenu.ClearAnimation();
        }
        #endregion Measure/settings controls

        #region Analysis/Scientific mode


        /// <summary>
        /// Switching to analytical mode recomputes peaks on the plot thread, except for technique
        /// 14. It also shows the analysis tab and OCP buttons and animates the bar from green to
        /// red. The mode is persisted so the next start opens in it.
        /// </summary>
        private void BtnModeAnalyticalOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // The consent is read synchronously for every touch event, including Down.
            var analyticsEnabled = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled()); 
                
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                if (SelectModeMenuVisible) { HideSelectModeMenu(); }

                // Touching the analytical button while already analytical only closes the select
                // mode menu.
                if (AppSession.AppMode == enumAppMode.Scientific)
                {
                    // Stops any running colour transition, so the new one starts from its first
                    // frame.
                    FindViewById<RelativeLayout>(Resource.Id.panelContent).ClearAnimation();

                    AppSession.AppMode = enumAppMode.Analytical;

                    if (analyticsEnabled)
                    {
                        Analytics.TrackEvent("Switched app mode", new Dictionary<string, string>
                        {
                            { "Mode:", AppSession.AppMode.ToString() }
                        });
                    }
                    AppSession.Settings.LastLoadedAppMode = "Analytical";

                    if (AppSession.MethodForEditor.Technique != (int)Method.TechniqueIds.ImpedimetricMethod)
                    {
                        AppSession.RunOnPlotThread("Thread RecalcPeaks", AppSession.PlotActivity.DetectPeaks);
                    }


                    //show analysis tab
                    TabHost.TabWidget.GetChildAt(2).Visibility = ViewStates.Visible;
                    if (AppSession.MethodEditorActivity != null)
                    {
                        AppSession.MethodEditorActivity.FindViewById(Resource.Id.btnOCPSwitches).Visibility = ViewStates.Visible;
                        AppSession.MethodEditorActivity.FindViewById(Resource.Id.btnOCPLine).Visibility = ViewStates.Visible;
                        AppSession.MethodEditorActivity.CollapseAll(false, true);
                        // The editor reload passes true as its second argument here, where
                        // OnResumeInternal passes false.
                        AppSession.MethodEditorActivity.ReloadUIOnDeviceStateChange(true, true, false);
                    }

                    ActionBar.Title = "Analytical";
                    // With red as the start colour and green as the end colour, the sweep begins
                    // all green and ends with the whole bar red.
                    var color = new ColorTransitionAnimation(new ActionBarShader
                    {
                        startColor = (int)Resources.GetColor(Resource.Color.General_AnalyticalRed),
                        endColor = (int)Resources.GetColor(Resource.Color.General_ScientificGreen),
                    }, ActionBar);
                    color.Duration = 250;
                    color.FillAfter = true;
                    // Started on panelContent, which supplies the frame callbacks;
                    // ApplyTransformation leaves the Transformation alone and repaints the action
                    // bar instead.
                    FindViewById<RelativeLayout>(Resource.Id.panelContent).StartAnimation(color);

                    AppSession.PlotActivity.FindViewById<Button>(Resource.Id.btnClearAndOverlayCurves).Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Switching back clears the analysis results and recomputes peaks. It hides the analysis
        /// tab, and leaves that tab if it is current, so a hidden tab is never shown. The mode is
        /// persisted.
        /// </summary>
        private void BtnModeNormalOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            var analyticsEnabled = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled());
            
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.touchcolor);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.custom_button);

                // Only a switch from analytical does anything; in scientific mode the touch leaves
                // even the select mode menu open.
                if (AppSession.AppMode == enumAppMode.Analytical)
                {
                    // Analysis results are cleared before peaks are recomputed for every
                    // technique, impedance included.
                    AnalysisResults.Clear(true);

                    if (SelectModeMenuVisible) { HideSelectModeMenu(); }
                    

                    AppSession.RunOnPlotThread("Thread RecalcPeaks", AppSession.PlotActivity.DetectPeaks);

                    FindViewById<RelativeLayout>(Resource.Id.panelContent).ClearAnimation();

                    // The shader is built first and gets its colours after the mode change; green
                    // start and red end make the sweep finish fully green.
                    var color = new ActionBarShader();

                    AppSession.AppMode = enumAppMode.Scientific;

                    if (analyticsEnabled)
                    {
                        Analytics.TrackEvent("Switched app mode", new Dictionary<string, string>
                        {
                            { "Mode:", AppSession.AppMode.ToString() }
                        });
                    }

                    AppSession.Settings.LastLoadedAppMode = "Scientific";

                    color.startColor = (int)Resources.GetColor(Resource.Color.General_ScientificGreen);
                    color.endColor = (int)Resources.GetColor(Resource.Color.General_AnalyticalRed);
                    //hide analysis tab
                    TabHost.TabWidget.GetChildAt(2).Visibility = ViewStates.Gone;

                    ActionBar.Title = " ";
                    if (TabHost.CurrentTabTag == "Analysis_Tab") {TabHost.SetCurrentTabByTag("Plot_Tab"); }

                    if (AppSession.MethodEditorActivity != null)
                    {
                        AppSession.MethodEditorActivity.FindViewById(Resource.Id.btnOCPSwitches).Visibility = ViewStates.Gone;
                        AppSession.MethodEditorActivity.FindViewById(Resource.Id.btnOCPLine).Visibility = ViewStates.Gone;
                        AppSession.MethodEditorActivity.ReloadUIOnDeviceStateChange(true, true, false);
                    }
                    var color1 = new ColorTransitionAnimation(color, ActionBar);
                    color1.Duration = 250;
                    color1.FillAfter = true;
                    FindViewById<RelativeLayout>(Resource.Id.panelContent).StartAnimation(color1);

                    AppSession.PlotActivity.FindViewById<Button>(Resource.Id.btnClearAndOverlayCurves).Visibility = ViewStates.Gone;


                }
            }
        }

        /// <summary>
        /// Animates the action bar background by building a gradient drawable each frame from a
        /// shared ActionBarShader. Both mode handlers run it for 250 ms with FillAfter set.
        /// </summary>
        public class ColorTransitionAnimation : Animation
        {
            ActionBarShader Shader;

            float StartValue;
            /// <summary>
            /// EndValue 2 splits the run into two stages of one unit each, one for each stop
            /// position.
            /// </summary>
            const float EndValue = 2;

            ActionBar ActionBar;

            /// <summary>
            /// StartValue is never assigned, so it holds the float default of 0. The animation
            /// always starts with the begin stop at 0.
            /// </summary>
            public ColorTransitionAnimation(ActionBarShader shader, ActionBar actionBar)
            {
                Shader = shader;
                ActionBar = actionBar;

                Shader.beginColorPosition = StartValue;
            }

            /// <summary>
            /// Drives the action bar gradient as a two-stage sweep. The position runs from
            /// StartValue to EndValue (2) over the animation. Below 1 it moves the end stop of the
            /// gradient; from 1 on it moves the start stop. With StartValue at 0 and
            /// interpolatedTime 0.25, the value is 0.5, so the gradient stops sit at 0 and 0.5. At
            /// 0.75 the value is 1.5, so the stops sit at 0.5 and 1.
            /// </summary>
            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                var value = StartValue + (EndValue - StartValue) * interpolatedTime;

                if (value < 1)
                {
                    Shader.beginColorPosition = 0;
                    Shader.endColorPosition = value;
                }
                else
                {
                    Shader.beginColorPosition = (value - 1);
                    Shader.endColorPosition = 1;
                }

                // A new drawable is built every frame, so the action bar picks up the updated
                // shader positions. Reusing one drawable would need an explicit invalidate
                // instead.
                PaintDrawable paint = new PaintDrawable();
                paint.Shape = new Android.Graphics.Drawables.Shapes.RectShape();
                paint.SetShaderFactory(Shader);

                ActionBar.SetBackgroundDrawable(paint);

                //Trim so menuitems aren't drawn blankly, weird android bug.
                ActionBar.Title += " ";
                ActionBar.Title = ActionBar.Title.Trim();
            }

            public override bool WillChangeBounds()
            {
                return true;
            }
        }

        public void ShowSelectModeMenu()
        {
            RunOnUiThread(() =>
            {
                // Same fade-in as the analysis start menu, with its own end handler clearing the
                // animation.
                SelectModeMenu.ClearAnimation();
                SelectModeMenuVisible = true;
                SelectModeMenu.BringToFront();

                AlphaAnimation anim = new AlphaAnimation(0f, 1f);
                anim.Duration = 200;
                anim.FillAfter = true;

                SelectModeMenu.Visibility = ViewStates.Visible;
                SelectModeMenu.Alpha = 1;
                anim.AnimationEnd += SelectModeMenuFadeInOnAnimationEnd;
                SelectModeMenu.StartAnimation(anim);
            });
        }

        private void SelectModeMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            SelectModeMenu.ClearAnimation();
        }

        public void HideSelectModeMenu()
        {
            RunOnUiThread(() =>
            {
                SelectModeMenu.ClearAnimation();
                SelectModeMenuVisible = false;

                // The flag is cleared at once, while the view stays Visible until
                // SelectModeMenuFadeOutOnAnimationEnd sets it Gone.
                AlphaAnimation anim = new AlphaAnimation(1f, 0f);
                anim.Duration = 200;
                anim.FillAfter = true;
                anim.AnimationEnd += SelectModeMenuFadeOutOnAnimationEnd;
                SelectModeMenu.StartAnimation(anim);
            });
        }

        private void SelectModeMenuFadeOutOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            SelectModeMenu.Visibility = ViewStates.Gone;
            SelectModeMenu.ClearAnimation();
        }

        #endregion Analysis/Scientific mode

        #region animations

        /// <summary>
        /// Fades a view by setting its Alpha property on each frame, not through the
        /// Transformation, so the result outlasts the animation. HideStartSettingsMenu uses it, and
        /// ShowStartSettingsMenu undoes its effect by restoring Visibility and Alpha.
        /// </summary>
        public class FadeOutAnimation : Animation
        {
            private View mView;

            private float mAlpha;
            private float mStartAlpha = 1;

            public FadeOutAnimation(View view)
            {
                mView = view;
            }

            /// <summary>
            /// mAlpha keeps its default of 0, so this fades from 1 to 0. The view becomes Gone when
            /// alpha reaches exactly 0, which happens at interpolatedTime 1.
            /// </summary>
            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                float alpha = mStartAlpha + (mAlpha - mStartAlpha) * interpolatedTime;
                mView.Alpha = alpha;
                mView.RequestLayout();
                // At interpolatedTime 1 the value is 1 + (0 - 1) * 1 = 0, equal to mAlpha, so the
                // view is detached from the animation and set Gone on the last frame.
                if (alpha == mAlpha)
                {
                    mView.ClearAnimation();
                    mView.Visibility = ViewStates.Gone;
                }
            }

            public override bool WillChangeBounds()
            {
                return true;
            }
        }

        #endregion animations
#nullable enable
        /// <summary>
        /// Writes a set of files into one zip archive, using the Java zip stream over a .NET
        /// FileStream. CreateShareIntent passes a single session file.
        /// </summary>
        public class Zip
        {
            /// <summary>
            /// The same 2048 sets both the buffered stream size and the size of each read chunk.
            /// </summary>
            private static int Buffer = 2048;

            /// <summary>
            /// Stores each file under its name after the last slash, so the folder paths are
            /// dropped. Read returns -1 at end of stream. Java exceptions are only printed, so the
            /// caller can still get a missing or partial archive.
            /// </summary>
            public static void ZipFile(String[] files, String destination)
            {
                try
                {
                    Java.IO.BufferedInputStream origin;
                    // FileMode.Create replaces an existing archive at the destination.
                    ZipOutputStream output = new ZipOutputStream(new FileStream(destination, FileMode.Create));
                    byte[] buffer = new byte[Buffer];
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Each input is opened with a .NET FileStream wrapped in a Java buffered
                        // stream. Only Java exceptions are caught below, so a .NET exception from
                        // opening a file reaches the caller.
                        origin = new Java.IO.BufferedInputStream(new FileStream(files[i], FileMode.Open), Buffer);
                        ZipEntry entry;
                        if (files[i].Contains("/"))
                        {
                            // Example: /sdcard/Shared/run.pssession is stored as the entry
                            // run.pssession.
                            entry = new ZipEntry(files[i].Substring(files[i].LastIndexOf("/") + 1, (files[i].Length - (files[i].LastIndexOf("/") + 1))));
                        }
                        else
                        {
                            entry = new ZipEntry(files[i]);
                        }
                        output.PutNextEntry(entry);
                        int count;
                        while ((count = origin.Read(buffer, 0, Buffer)) != -1)
                        {
                            output.Write(buffer, 0, count);
                        }
                        origin.Close();
                    }
                    // Close writes the end of the archive after every entry has been written; the
                    // file is not a finished zip before this call.
                    output.Close();
                }
                catch (Java.Lang.Exception ex)
                {
                    ex.PrintStackTrace();
                }
            }
        }
    }
}
