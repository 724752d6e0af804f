/*
 * Holds the app-wide state of one session as static members: the live activities and plot manager,
 * the connected instrument's CommManager, the last values chosen in manual control, and the
 * display density. UI requests to start, stop, pause, skip pretreatment and disconnect come into
 * these static methods. They check the session and connection state, close open menus, and then
 * pass the instrument work to Comm.Run. The Comm setter updates the status bar and raises
 * CommChanged, so StatusBar must be assigned before a connection is set. AsyncHelper lets
 * synchronous code wait for an async settings query by running it on the default thread pool
 * scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Media;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Data;
using CalnoRen.Techniques;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.CalbeNia.Plot;
using com.calnoren.pstouch.Views.keyboard;
using System.Threading.Tasks;
using System.Threading;

using CalnoRen.CalbeNia.Utils;

namespace com.calnoren.pstouch
{
    public static class AppSession
    {
        /// <summary>
        /// Every member has an explicit number from 0 up to None at 20, so reordering the members
        /// does not change any stored value.
        /// </summary>
        public enum TechniqueIds
        {
            LinearSweep = 0,
            CyclicVoltammetry = 1,
            FastCyclicVoltammetry = 2,
            ACVoltammetry = 3,
            DifferentialPulse = 4,
            SquareWave = 5,
            NormalPulse = 6,
            AmperometricDetection = 7,
            MultistepAmperometry = 8,
            FastAmperometry = 9,
            PulsedAmpDetection = 10,
            MultiplePulseAmperometry = 11,
            OpenCircuitPotentiometry = 12,
            Potentiometry = 13,
            LinearSweepPotentiometry = 14,
            MultistepPotentiometry = 15,
            ChronoPotStripping = 16,
            ImpedimetricMethod = 17,
            ImpedimetricGstatMethod = 18,
            MixedMode = 19,
            None = 20,
        };

        /// <summary>
        /// The sample curve and up to four standards of an analysis; AnalysisCurveToMeasType maps
        /// each one to its MeasType.
        /// </summary>
        public enum enumAnalysisCurve
        {
            Sample = 0,
            St1 = 1,
            St2 = 2,
            St3 = 3,
            St4 = 4,
        }

        public static PStouchSettings Settings;
        public static SettingsActivity SettingsActivity;
        public static AuxInputOptionsActivity AuxInputOptionsActivity;
        public static ManualControlActivity ManualControlActivity;

        public delegate void CommManagerChangedHandler(CommManager comm);

        /// <summary>
        /// The last current range chosen, kept both as a list position and as a range; Reset puts
        /// both back to position 0 and 10 uA.
        /// </summary>
        public static int LastCurrentRangeSelectedPosition = 0;
        public static CurrentRange LastCurrentRangeSelected = new CurrentRange(CurrentRanges.cr10uA);

        /// <summary>
        /// The last manual-control inputs, with potentials kept as the entered text; Reset restores
        /// these same starting values, so a changed default must be changed in both places.
        /// </summary>
        public static int LastBiPotCurrentRangeSelected = 0;
        public static string LastSetManualBiPotPotential = "0";
        public static string LastSetManualAuxPotential = "0";
        public static int LastSetPotentiostatChannel = 0;
        public static int LastSetPGStatMode = 8;
        public static bool LastSetBiPotModeIsOffset = true;

        public static SoftKeyboard<MainActivity> SoftKeyboard { get; set; }

        public static string StorageDirectory { get; set; }
        public static string FileBrowserStartDir = "/";

        public static bool TextSizesAdjusted = false;
        public static bool ReAssigningCurve = false;

        public static List<string> PGStatModes;
        public static Dictionary<int, string> PGStatModesDic;
        public static List<string> PGStatChannels;
        public static Dictionary<int, string> PGStatChannelsDic;

        /// <summary>
        /// Scientific is the default; EndUser changes how the start button behaves in
        /// StartMeasurement().
        /// </summary>
        public static enumAppMode AppMode = enumAppMode.Scientific;
        public static bool SoundEnabled = true;

        public const int UITimeoutMS = 1000;

        public static string CurrentDirectory;
        public static MediaPlayer mp;

        public static string HelpFileToLoad;

        public static MainActivity MainActivity;
        private static SessionManager _sessionManager = null;

        /// <summary>
        /// Connected means only that a CommManager is assigned; Disconnect sets it back to null
        /// once the link has closed.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                return (_comm != null);
            }
        }

        /// <summary>
        /// Set by StartMeasurement(MeasType) before the method is sent, and cleared there on
        /// failure and by StopMeasurement.
        /// </summary>
        public static bool StartingMeasurement { get; set; }

        private static CalnoRen.Comm.CommManager _comm = null;
        public static bool MethodHasErrors = false;

        public static IMenu Menu;
        public static StatusBar StatusBar;

        /// <summary>
        /// Density is the pixels-per-dp factor used by DpToPx and PxToDp; DPIBaseline is the
        /// density that DPIScaleFactor treats as scale 1. Both start at 1.5.
        /// </summary>
        public static float DPIBaseline = 1.5f;
        public static float Density = 1.5f;

        /// <summary>
        /// With Density 1.5, 10 dp becomes 15 px, and PxToDp turns 15 px back into 10 dp.
        /// </summary>
        public static float DpToPx(float dpValue)
        {
            return dpValue * AppSession.Density;
        }

        public static float PxToDp(float pxValue)
        {
            return pxValue / AppSession.Density;
        }

        /// <summary>
        /// Ratio of the current density to the baseline, never below 1: a density of 3.0 gives 2.0,
        /// while 1.0 gives 0.67, which is raised to 1, so sizes are only enlarged.
        /// </summary>
        public static float DPIScaleFactor
        {
            get
            {
                float dpiScaleFactor = AppSession.Density / DPIBaseline;
                if (dpiScaleFactor < 1)
                {
                    dpiScaleFactor = 1;
                }
                return dpiScaleFactor;
            }
        }

        public static SessionManager SessionManager
        {
            get
            {
                return _sessionManager;
            }

            set
            {
                _sessionManager = value;
            }
        }

        /// <summary>
        /// Forwards to SessionManager, so reading or writing it while SessionManager is null, as
        /// after Reset, throws a NullReferenceException.
        /// </summary>
        public static Method MethodForEditor
        {
            get
            {
                return SessionManager.MethodForEditor;
            }

            set
            {
                SessionManager.MethodForEditor = value;
            }
        }


        /// <summary>
        /// Raised by the Comm setter with the new value, including null when Disconnect clears the
        /// connection.
        /// </summary>
        public static event CommManagerChangedHandler CommChanged;

        public static CommManager Comm
        {
            get
            {
                return _comm;
            }

            // The new value is stored first, so the status bar and CommChanged handlers see it
            // through Comm, IsConnected and Capabilities; the status bar is told before the event
            // subscribers.
            set
            {
                CommManager oldComm = _comm;
                _comm = value;

                StatusBar.SetComm(value);

                CommChanged?.Invoke(_comm);
            }
        }

        /// <summary>
        /// Created once and returned while nothing is connected, so UI that reads capabilities
        /// works without a device.
        /// </summary>
        private static DeviceCapabilities _defaultCapabilities = new DefaultCapabilities();
        public static DeviceCapabilities Capabilities
        {
            get
            {
                if (_comm is object)
                {
                    return _comm.Capabilities;
                }
                else
                {
                    return _defaultCapabilities;
                }
            }
        }

        /// <summary>
        /// Null without a connection; otherwise it is whatever the connection reports, which is
        /// null when nothing is measuring, as IsMeasurementActive relies on.
        /// </summary>
        public static ActiveMeasurement ActiveMeasurement
        {
            get
            {
                if (_comm is null)
                {
                    return null;
                }
                else
                {
                    return _comm.ActiveMeasurement;
                }
            }
        }

        public static bool IsMeasurementActive
        {
            get
            {
                return ActiveMeasurement is object;
            }
        }

        /// <summary>
        /// Shows a toast and stops when the running measurement says it cannot hold; otherwise the
        /// hold state is brought to the requested value.
        /// </summary>
        public static async Task SetIsMeasurementPaused(bool value)
        {
            if (ActiveMeasurement?.SupportsHold() == false) // false or null
            {
                Toast.MakeText(MainActivity, "Measurement does not support pausing.", ToastLength.Short).Show();
                return;
            }

            // ToggleHoldAsync flips the hold state rather than setting it, so it is called only
            // when OnHold differs from the request; asking to pause a measurement that is already
            // paused does nothing.
            if (ActiveMeasurement?.OnHold != value)
            {
                await Comm.Run(c => ActiveMeasurement.ToggleHoldAsync());
                // OnHold is read back after the toggle, so the status bar shows the state the
                // measurement reports, or false if it ended in the meantime.
                StatusBar.OnPausedChanged(ActiveMeasurement?.OnHold ?? false);
            }
        }

        public static bool IsMeasurementPaused
        {
            get
            {
                if (ActiveMeasurement is object)
                {
                    return ActiveMeasurement.OnHold;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Guard for StartMeasurement(): 1 while a call is in progress and 0 otherwise. It is
        /// changed only through Interlocked.Exchange, so two overlapping presses cannot both get
        /// past the check.
        /// </summary>
        private static int _isStartMeasurementRunning = 0;
        private static DateTime TimeLastStartButtonPress = DateTime.Now;

        public static CalnoRen.Measurement SelectedMeasurement { get => SessionManager.SelectedMeasurement; }

        /// <summary>
        /// Checks six pop-up menus across the main and plot screens; HideAllMenus also closes a
        /// seventh, the EIS plot modes menu.
        /// </summary>
        public static bool IsMenuVisisble
        {
            get
            {
                return MainActivity.StartSettingsMenuVisible
                        || MainActivity.StartSettingsForAnalysisMenuVisible
                        || MainActivity.SelectModeMenuVisible
                        || PlotActivity.TipsMenuVisible
                        || PlotActivity.PlotSettingsMenuVisible
                        || PlotActivity.PeakMenuVisible;
            }
        }

        /// <summary>
        /// Calls the hide method only for menus that are open, so closed menus are left alone.
        /// </summary>
        public static void HideAllMenus()
        {
            if (PlotActivity.EISPlotModesMenuVisible)
            {
                PlotActivity.HidePlotModesMenu();
            }
            if (PlotActivity.PlotSettingsMenuVisible)
            {
                PlotActivity.HidePlotSettingsMenu();
            }
            if (PlotActivity.PeakMenuVisible)
            {
                PlotActivity.HidePeakMenu();
            }
            if (MainActivity.StartSettingsMenuVisible)
            {
                MainActivity.HideStartSettingsMenu();
            }
            if (MainActivity.StartSettingsForAnalysisMenuVisible)
            {
                MainActivity.HideStartSettingsForAnalysisMenu();
            }
            if (MainActivity.SelectModeMenuVisible)
            {
                MainActivity.HideSelectModeMenu();
            }
            if (PlotActivity.TipsMenuVisible)
            {
                PlotActivity.HideTipsMenu();
            }
        }

        /// <summary>
        /// Passes through to the plot's UI control, so CurvesGeneratorSessionManager must be set
        /// before this is used.
        /// </summary>
        public static bool PlotIgnoreSurfaceTextureSizeChanged
        {
            get
            {
                return AppSession.CurvesGeneratorSessionManager.UIAdapter.UIControl.IgnoreSurfaceTextureSizeChanged;
            }

            set
            {
                AppSession.CurvesGeneratorSessionManager.UIAdapter.UIControl.IgnoreSurfaceTextureSizeChanged = value;
            }
        }

        /// <summary>
        /// Returns the session to its start state: it clears the window and manager references,
        /// restores the remembered manual-control values and creates fresh settings. Comm,
        /// AuxInputOptionsActivity, SoftKeyboard and the storage paths are not touched.
        /// </summary>
        public static void Reset()
        {
            AppSession.AppMode = enumAppMode.Scientific;
            AppSession.MainActivity = null;
            AppSession.Menu = null;
            AppSession.StatusBar = null;
            AppSession.PlotActivity = null;
            AppSession.CurvesGeneratorSessionManager = null;
            AppSession.MethodEditorActivity = null;
            AppSession.ManualControlActivity = null;
            AppSession.AnalysisActivity = null;
            AppSession.SettingsActivity = null;
            AppSession.SessionManager = null;
            AppSession.LastCurrentRangeSelectedPosition = 0;
            AppSession.LastCurrentRangeSelected = new CurrentRange(CurrentRanges.cr10uA);
            AppSession.LastBiPotCurrentRangeSelected = 0;
            AppSession.LastSetManualBiPotPotential = "0";
            AppSession.LastSetManualAuxPotential = "0";
            AppSession.LastSetPotentiostatChannel = 0;
            AppSession.LastSetPGStatMode = 8;
            AppSession.LastSetBiPotModeIsOffset = true;
            AppSession.Settings = new PStouchSettings();
        }

        /// <summary>
        /// When analytics is enabled, the error goes straight to AppCenter Crashes. Otherwise the
        /// user is asked with a dialog first.
        /// </summary>
        public static void ReportException(Exception ex)
        {
            // Check if reports are automatically sent
            // Will not be the case when disabled in settings, or if the user didn't give consent in the popup yet
            bool sendReport = AsyncHelper.RunSync(() => Settings.GetAnalyticsIsEnabled());

            // Otherwise ask the user for permission to send the report
            if (!sendReport)
            {
                // Show does not wait for an answer, so the method carries on at once with
                // sendReport still false; only the Yes handler sends the report.
                new AlertDialog.Builder(AppSession.MainActivity)
                    .SetIcon(Android.Resource.Drawable.StatNotifyError)
                    .SetTitle("An exception has occurred")
                    .SetMessage("An exception has occured. Would you like to report this exception to Examplesoft?")
                    .SetPositiveButton("Yes", (sender, e) =>
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    })
                    .SetNegativeButton("No", (sender, e) =>
                    {
                        sendReport = false;
                    })
                    .Show();
            }

            // True only when analytics was enabled; the dialog's answer arrives later through its
            // button handlers.
            if (sendReport)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Handles the start button. If a measurement is running, it only resumes it when paused.
        /// Otherwise it refuses when the method has errors or no device is connected, brings the
        /// plot tab forward and closes the plot menus. It then starts a new curve or opens a
        /// start-settings menu, depending on AppMode and on whether the session already holds
        /// measurements.
        /// </summary>
        public static async Task StartMeasurement()
        {
            // Measuring technique switching often involves pressing the start button
            // However, starting a measurement is async and slow on certain instruments (2500e) and may cause the method switched events to trigger twice
            // Prevent this from happening
            if (Interlocked.Exchange(ref _isStartMeasurementRunning, 1) != 0)
            {
                // A second press while the first is still running is dropped, not queued.
                return;
            }

            // Analytics is sent before any of the checks below, so a press that only resumes, or
            // is refused, is still tracked.
            try
            {
                // Send method and current ranges to analytics server
                if (AsyncHelper.RunSync(() => Settings.GetAnalyticsIsEnabled()))
                {
                    // Track method
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(MethodForEditor.ToShortString());

                    // Track measurement channel ranges
                    for (sbyte i = MethodForEditor.Ranging.MinimumCurrentRange.CRbyte; i <= MethodForEditor.Ranging.MaximumCurrentRange.CRbyte; i++)
                    {
                        // One event for each CRbyte value from the minimum to the maximum,
                        // inclusive; a minimum of 2 and a maximum of 5 send four events, for 2
                        // through 5.
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"CurrentRange enabled {i}");
                    }
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"CurrentRange {MethodForEditor.Ranging.MinimumCurrentRange} to {MethodForEditor.Ranging.MaximumCurrentRange}");
                }

                // Pressing start during a running measurement acts as resume: it unpauses a paused
                // measurement and never starts a second one.
                if (IsMeasurementActive)
                {
                    if (IsMeasurementPaused)
                    {
                        await SetIsMeasurementPaused(false);
                    }
                    return;
                }

                // No active measurement, start a new one:
                if (MethodHasErrors)
                {
                    // This error check applies only to new starts; the resume path above continues
                    // the method that is already running.
                    Toast.MakeText(AppSession.MainActivity, "Cannot start measurement because method contains errors, please correct the errors in the Method tab.", ToastLength.Long).Show();
                    return;
                }

                if (!IsConnected)
                {
                    Toast.MakeText(AppSession.MainActivity, "Cannot start measurement, no device connected.", ToastLength.Short).Show();
                    return;
                }

                // Make sure the tab page with plot is visible, otherwise the user may not see that something is happening
                if (AppSession.MainActivity.TabHost.CurrentTabTag != "Plot_Tab")
                {
                    // The tag string must match the one the plot tab was registered with.
                    AppSession.MainActivity.TabHost.SetCurrentTabByTag("Plot_Tab");
                }

                // Close any opened context menus
                if (AppSession.PlotActivity.EISPlotModesMenuVisible)
                {
                    AppSession.PlotActivity.HidePlotModesMenu();
                }
                if (AppSession.PlotActivity.TipsMenuVisible)
                {
                    AppSession.PlotActivity.HideTipsMenu();
                }
                if (AppSession.PlotActivity.PlotSettingsMenuVisible)
                {
                    AppSession.PlotActivity.HidePlotSettingsMenu();
                }
                if (AppSession.PlotActivity.PeakMenuVisible)
                {
                    AppSession.PlotActivity.HidePeakMenu();
                }

                // In EndUser mode, an empty session starts a new measurement directly, and a
                // session that already holds measurements shows the start settings menu.
                if (AppSession.AppMode == enumAppMode.EndUser)
                {
                    // "Easy" app mode
                    if (AppSession.SessionManager.Count == 0)
                    {
                        await AppSession.StartMeasurement(MeasType.New);
                    }
                    else
                    {
                        AppSession.MainActivity.ShowStartSettingsMenu();
                    }
                }
                else
                {
                    // Scientific app mode
                    ReAssigningCurve = false;
                    // Scientific mode clears ReAssigningCurve and always opens the analysis start
                    // menu, even when the session is empty.
                    AppSession.MainActivity.ShowStartSettingsForAnalysisMenu();
                }
            }
            finally
            {
                // Cleared in finally, so an early return or an exception still leaves the start
                // button usable.
                Interlocked.Exchange(ref _isStartMeasurementRunning, 0);
            }
        }

        /// <summary>
        /// Which analysis curve is being measured; starts as Sample.
        /// </summary>
        public static enumAnalysisCurve AnalysisCurveMeasuring = enumAnalysisCurve.Sample;


        /// <summary>
        /// A value outside the five members falls through the switch and comes back as
        /// MeasType.New.
        /// </summary>
        public static MeasType AnalysisCurveToMeasType(enumAnalysisCurve enumAnalysisCurve)
        {
            MeasType measType = MeasType.New;
            switch (enumAnalysisCurve)
            {
                case enumAnalysisCurve.Sample:
                    measType = MeasType.Sample;
                    break;
                case enumAnalysisCurve.St1:
                    measType = MeasType.Standard_1;
                    break;
                case enumAnalysisCurve.St2:
                    measType = MeasType.Standard_2;
                    break;
                case enumAnalysisCurve.St3:
                    measType = MeasType.Standard_3;
                    break;
                case enumAnalysisCurve.St4:
                    measType = MeasType.Standard_4;
                    break;
            }
            return measType;
        }


        /// <summary>
        /// New clears the plot and its measurements first. Any other type adds to the existing
        /// curves, which is refused when the session already holds measurements of a different
        /// kind. An impedance method needs EIS data to be present, a method that is neither
        /// impedance nor MixedMode needs none, and MixedMode passes either way. For example,
        /// overlaying a cyclic voltammetry curve on a session holding impedance data is refused.
        /// </summary>
        public static async Task StartMeasurement(MeasType measType)
        {
            if ((measType != MeasType.New) && (SessionManager.Count > 0))
            {
                //see if we might be able to plot this without deleting plot
                bool showLoadCurvesHelp = true;
                if (MethodForEditor is ImpedimetricMethodBase)
                {
                    if (SessionManager.EISDataCollection.Count <= 0)
                    {
                        showLoadCurvesHelp = false;
                    }
                }
                else if (!(SessionManager.MethodForEditor is MixedMode))
                {
                    if (SessionManager.EISDataCollection.Count > 0)
                    {
                        showLoadCurvesHelp = false;
                    }
                }

                // Refusing shows a toast, reopens the start settings menu and returns without
                // contacting the device.
                if (!showLoadCurvesHelp)
                {
                    Toast.MakeText(MainActivity, "Cannot overlay curves on the existing plot", ToastLength.Long).Show();
                    MainActivity.ShowStartSettingsMenu();
                    return;
                }
            }

            if (measType == MeasType.New)
            {
                AppSession.ClearPlot(); // this also calls "SessionManager.ClearMeasurements()"
            }

            // Set before the async call, and the options menu is invalidated so it can reflect the
            // starting state; this method clears the flag again only when the start fails.
            AppSession.StartingMeasurement = true;
            MainActivity.InvalidateOptionsMenu();

            // MeasureAsync reports failure as a non-empty error string rather than an exception,
            // and that string is then wrapped and passed to ReportException, which may prompt the
            // user.
            string error = await Comm.Run(c => c.MeasureAsync(MethodForEditor, measType));
            if (!string.IsNullOrEmpty(error))
            {
                StartingMeasurement = false;
                Toast.MakeText(MainActivity, "Could not start measurement", ToastLength.Short).Show();
                ReportException(new Exception($"Cannot start measurement: {error}"));
            }
        }

        /// <summary>
        /// Aborts an started measurement. Does nothing if there is no measurement currently being executed.
        /// </summary>
        public static async Task StopMeasurement()
        {
            // Prevent the abort from being triggered twice
            if (Interlocked.Exchange(ref _isStopMeasurementRunning, 1) != 0)
            {
                // A second call while an abort is running returns at once, without a toast.
                return;
            }

            // If AbortAsync throws, the finally block still resets the guard, StartingMeasurement
            // and the options menu, and the exception then propagates, so the canceled toast is
            // skipped.
            try
            {
                await Comm.Run(c => c.AbortAsync());
            }
            finally
            {
                Interlocked.Exchange(ref _isStopMeasurementRunning, 0);
                StartingMeasurement = false;
                MainActivity.InvalidateOptionsMenu();
            }

            Toast.MakeText(MainActivity, "Measurement canceled", ToastLength.Short).Show();
        }

        /// <summary>
        /// Guard for StopMeasurement, using the same 0/1 Interlocked pattern as the start flag.
        /// </summary>
        private static int _isStopMeasurementRunning = 0;

        /// <summary>
        /// ActiveMeasurement is read inside the Comm.Run callback, and the toast appears only after
        /// that call completes.
        /// </summary>
        public static async Task SkipPretreat()
        {
            await Comm.Run(c => ActiveMeasurement.SkipPretreatmentAsync());
            Toast.MakeText(MainActivity, "Pretreatment skipped", ToastLength.Short).Show();
        }

        /// <summary>
        /// DisconnectAsync runs in a thread pool task with the synchronization context removed. The
        /// outer await resumes on the caller's context, so setting Comm to null, which updates the
        /// status bar and raises CommChanged, happens back there. If disconnecting throws, the
        /// exception is swallowed and Comm stays assigned, so IsConnected remains true.
        /// </summary>
        public static async Task Disconnect()
        {
            if (Comm is object)
            {
                try
                {
                    await Task.Run(async () =>
                    {
                        // Disable Xamarin's SyncContext, so that disconnecting works async
                        // If we wouldn't, the GUI could freeze
                        await new SynchronizationContextRemover();
                        await Comm.DisconnectAsync();
                    });

                    Comm = null;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Clears the measurements synchronously, then hands the axis reset to the plot thread. The
        /// axes run descending when InvertAxes is on and the method is a PotentialMethod, and
        /// ascending otherwise, and the plot is redrawn.
        /// </summary>
        public static void ClearPlot()
        {
            AppSession.SessionManager.ClearMeasurements(); //just to be sure...
            RunOnPlotThread("ResetPlot", () =>
            {
                if (AppSession.Settings.InvertAxes && (AppSession.MethodForEditor is PotentialMethod))
                {
                    AppSession.CurvesGeneratorSessionManager.XAxisBottom.Direction = CurveDirection.Descending;
                    AppSession.CurvesGeneratorSessionManager.YAxisLeft.Direction = CurveDirection.Descending;
                    AppSession.CurvesGeneratorSessionManager.YAxisRight.Direction = CurveDirection.Descending;
                }
                else
                {
                    AppSession.CurvesGeneratorSessionManager.XAxisBottom.Direction = CurveDirection.Ascending;
                    AppSession.CurvesGeneratorSessionManager.YAxisLeft.Direction = CurveDirection.Ascending;
                    AppSession.CurvesGeneratorSessionManager.YAxisRight.Direction = CurveDirection.Ascending;
                }
                CurvesGeneratorSessionManager.Redraw();
            }, enumThreadType.CPU);
        }



        #region OverlayCurve
        private static int OverlayCurvesButtonCount = 0;
        #endregion

        #region Plot

        /// <summary>
        /// Reads the method from the plot's curve generator, not from SessionManager as
        /// MethodForEditor does.
        /// </summary>
        public static Method PlotMethod
        {
            get
            {
                return CurvesGeneratorSessionManager.Method;
            }
        }

        #endregion

        #region Cross-Window Access
        /// <summary>
        /// References to the open screens and the plot manager, shared across windows; Reset sets
        /// all of them except AuxInputOptionsActivity back to null.
        /// </summary>
        public static PlotActivity PlotActivity;
        public static CalnoRen.CalbeNia.Plot.CurvesGeneratorSessionManager<CurvesGeneratorAndroidUIAdapter> CurvesGeneratorSessionManager;

        public static MethodEditorActivity MethodEditorActivity;
        public static AnalysisActivity AnalysisActivity;

        /// <summary>
        /// Forwards to the plot's UI adapter with CPU threads and a texture requirement as the
        /// defaults; it throws when CurvesGeneratorSessionManager is null, as after Reset.
        /// </summary>
        public static void RunOnPlotThread(string name, Action action, enumThreadType threadType = enumThreadType.CPU, bool requiresTextureAvailable = true)
        {
            AppSession.CurvesGeneratorSessionManager.UIAdapter.RunOnPlotThread(name, action, threadType, requiresTextureAvailable);
        }
        #endregion
    }

    /// <summary>
    /// Blocks the caller until an async function finishes. StartNew on the default scheduler runs
    /// the function on the thread pool instead of the caller's synchronization context. Unwrap
    /// turns the Task&lt;Task&lt;T&gt;&gt; from StartNew into the inner task, and
    /// GetAwaiter().GetResult() rethrows the original exception rather than an AggregateException.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// A factory with no cancellation and no extra options, fixed to TaskScheduler.Default
        /// whatever scheduler the caller is running under.
        /// </summary>
        private static readonly TaskFactory _taskFactory = new
            TaskFactory(CancellationToken.None,
                        TaskCreationOptions.None,
                        TaskContinuationOptions.None,
                        TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
            => _taskFactory
                .StartNew(func)
                .Unwrap<TResult>()
                .GetAwaiter()
                .GetResult();

        /// <summary>
        /// The same blocking wait for async functions that return no result.
        /// </summary>
        public static void RunSync(Func<Task> func)
            => _taskFactory
                .StartNew(func)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
    }
}
