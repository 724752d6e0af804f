/*
 * Builds a measurement method object from the editor's on-screen controls and checks it, then
 * shows the outcome in the editor's error, data-point and duration views. FillMethod creates the
 * method for the selected technique, copies the shared settings, hands the technique fields to
 * ScreenToMethod and stores the result in AppSession.MethodForEditor. ValidateMethod calls
 * FillMethod unless a method is loading, then gathers field checks, device-support checks and the
 * method's own Validate results into one list that sets AppSession.MethodHasErrors. A
 * NullReferenceException raised while reading the technique fields goes to ReportException, which
 * sends it to App Center Crashes with a short description of the method.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views.InputMethods;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.Techniques;
using System.Collections.Generic;
using static com.calnoren.pstouch.AppSession;
using Java.Lang;
using Android.Runtime;
using static com.calnoren.pstouch.MethodEditorDynamicallyGeneratedFields;
using Android.Hardware.Usb;
using Microsoft.AppCenter.Crashes;
using System.Security.Cryptography;
using Microsoft.AppCenter.Analytics;
using System.Configuration.Assemblies;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;
using System.Linq;

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Returns true only when ScreenToMethod accepts the technique fields. Whatever the
        /// outcome, the built method (or null) replaces AppSession.MethodForEditor, so a failed
        /// build still changes the session's method.
        /// </summary>
        public bool FillMethod()
        {
            Method m = null;
            // A technique with no case here leaves m null: nothing is filled, false is returned
            // and AppSession.MethodForEditor becomes null, which ValidateMethod reports as "No
            // method selected".
            switch (SelectedTechnique)
            {
                case TechniqueIds.LinearSweep:
                    m = new LinearSweep();
                    break;
                case TechniqueIds.DifferentialPulse:
                    m = new DifferentialPulse();
                    break;
                case TechniqueIds.SquareWave:
                    m = new SquareWave();
                    break;
                case TechniqueIds.NormalPulse:
                    m = new NormalPulse();
                    break;
                case TechniqueIds.ACVoltammetry:
                    m = new ACVoltammetry();
                    break;
                case TechniqueIds.CyclicVoltammetry:
                    m = new CyclicVoltammetry();
                    break;
                case TechniqueIds.ChronoPotStripping:
                    m = new ChronoPotStripping();
                    break;
                case TechniqueIds.AmperometricDetection:
                    m = new AmperometricDetection();
                    break;
                case TechniqueIds.PulsedAmpDetection:
                    m = new PulsedAmpDetection();
                    break;
                case TechniqueIds.FastAmperometry:
                    m = new FastAmperometry();
                    break;
                case TechniqueIds.OpenCircuitPotentiometry:
                    m = new OpenCircuitPotentiometry();
                    break;
                case TechniqueIds.Potentiometry:
                    m = new Potentiometry();
                    break;
                case TechniqueIds.MultiplePulseAmperometry:
                    m = new MultiplePulseAmperometry();
                    break;
                case TechniqueIds.MultistepAmperometry:
                    m = new MultistepAmperometry();
                    break;
                case TechniqueIds.MultistepPotentiometry:
                    m = new MultistepPotentiometry();
                    break;
                case TechniqueIds.ImpedimetricMethod:
                    m = new ImpedimetricMethod();
                    break;
                case TechniqueIds.MixedMode:
                    m = new MixedMode();
                    break;
                case TechniqueIds.FastCyclicVoltammetry:
                    m = new FastCyclicVoltammetry();
                    break;
                case TechniqueIds.LinearSweepPotentiometry:
                    m = new LinearSweepPotentiometry();
                    break;
                case TechniqueIds.ImpedimetricGstatMethod:
                    m = new ImpedimetricGstatMethod();
                    break;

            }

            bool valid = false;

            if (m != null)
            {
                if (m is ScanMethod)
                {
                    //This is so the calibration samples are empty when this is not a calibration method. These will be overwritten with values if it is a calibraiton method
                    ((ScanMethod)m).AnalyteName[0] = "Cu";
                    ((ScanMethod)m).SolutionNr[0] = 1;
                    ((ScanMethod)m).StandardConcentration[0] = 10;
                    ((ScanMethod)m).VolumeConcentration[0, 0] = 10;
                    ((ScanMethod)m).VolumeConcentration[0, 1] = 10;
                    ((ScanMethod)m).VolumeConcentration[0, 2] = 10;
                    ((ScanMethod)m).VolumeConcentration[0, 3] = 10;
                    ((ScanMethod)m).SampleVolume = 10;
                    ((ScanMethod)m).CellVolume = 10;

                    ((ScanMethod)m).AnalyteName[0] = null;
                    ((ScanMethod)m).EPeaks[0] = 0;
                    ((ScanMethod)m).AnalytePeakAutodetect[0] = true;
                    ((ScanMethod)m).EPeakLeft[0] = 0;
                    ((ScanMethod)m).EPeakRight[0] = 0;

                    // Slots 1 to 3 are zeroed with peak autodetect on, so only slot 0 keeps a
                    // solution number, concentrations and volumes; the loop bound assumes each of
                    // these arrays holds at least four entries.
                    for (int i = 1; i < 4; i++)
                    {
                        ((ScanMethod)m).AnalyteName[i] = null;
                        ((ScanMethod)m).SolutionNr[i] = 0;
                        ((ScanMethod)m).StandardConcentration[i] = 0;
                        ((ScanMethod)m).VolumeConcentration[i, 0] = 0;
                        ((ScanMethod)m).VolumeConcentration[i, 1] = 0;
                        ((ScanMethod)m).VolumeConcentration[i, 2] = 0;
                        ((ScanMethod)m).VolumeConcentration[i, 3] = 0;
                        ((ScanMethod)m).AnalyteName[i] = null;
                        ((ScanMethod)m).EPeaks[i] = 0;
                        ((ScanMethod)m).AnalytePeakAutodetect[i] = true;
                        ((ScanMethod)m).EPeakLeft[i] = 0;
                        ((ScanMethod)m).EPeakRight[i] = 0;
                    }

                    ((ScanMethod)m).PeakWindow = 0.1f;
                }

                var techniqueLable = FindViewById<TextView>(Resource.Id.MethodEditor_TechniqueName);
                // The current and potential ranging limits are copied from the activity's own
                // range fields, not read from a control here.
                m.Ranging.SupportedCurrentRanges = SupportedRanges;
                m.Ranging.MinimumCurrentRange = CurrentRangeMin;
                m.Ranging.MaximumCurrentRange = CurrentRangeMax;
                m.RangingPotential.SupportedPotentialRanges = SupportedERanges;
                m.RangingPotential.MinimumPotentialRange = PotentialRangeMin;
                m.RangingPotential.MaximumPotentialRange = PotentialRangeMax;
                var TextMethodNotes = (EditTextExtended)FindViewById(Resource.Id.TxtNotes);
                m.Notes = TextMethodNotes.Text;
                m.ExtraValueMsk = ExtraValueMsk;
                if (m is Potentiometry)
                {
                    ((Potentiometry)m).AppliedCurrentRange = AppliedCurrentRange;
                }

                var SwitchSaveOnDevice = (Switch)FindViewById(Resource.Id.DeviceSettingsSwitch_OnDeviceSaveOnOff);
                m.SaveOnDevice = SwitchSaveOnDevice.Checked;

                var CheckBoxCellOnAfterMeasurement = (CheckBox)FindViewById(Resource.Id.DeviceSettingsCBoxCell);
                m.CellOnAfterMeasurement = CheckBoxCellOnAfterMeasurement.Checked;

                float result;

                // Each TryParse uses the invariant culture, so "0.5" parses on any device locale
                // while "0,5" fails; on failure the method keeps its constructor default and no
                // error is raised here (ValidateMethod flags it).
                if (float.TryParse(FindViewById<EditText>(Resource.Id.textViewStandbyPot).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    m.StandbyPotential = result;
                }

                if (float.TryParse(FindViewById<EditText>(Resource.Id.textViewStandbyTime).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    m.StandbyTime = result;
                }

                if (float.TryParse(FindViewById<EditText>(Resource.Id.PeakDetect_level_width).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    m.MinPeakWidth = result;
                }

                if (float.TryParse(FindViewById<EditText>(Resource.Id.PeakDetect_level_height).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    m.MinPeakHeight = result;
                }


                // The spinner's first entry maps to -1; for example position 0 gives SmoothLevel
                // -1 and position 2 gives 1.
                m.SmoothLevel = Spinner_smooth_level.SelectedItemPosition - 1;
                // The stirrer is used only when the app settings enable it and the switch is on;
                // either being off gives false.
                m.UseStirrer = AppSession.Settings.StirrerEnabled && SwitchStirrerOnOff.Checked;
                // Without a multiplexer every channel is cleared and MuxMethod is left as the new
                // method's default.
                if ((!AppSession.Settings.MultiplexerEnabled) || (MultiPlexerSetting == enumMultiplexerSetting.No_Multiplexer))
                {
                    for (int i = 0; i < m.UseMuxChannel.Length; i++)
                    {
                        m.UseMuxChannel[i] = false;
                    }
                }
                else
                {
                    // Only Consecutive and Alternating set MuxMethod; any other setting leaves the
                    // default in place.
                    if (MultiPlexerSetting == enumMultiplexerSetting.Consecutive) { m.MuxMethod = MuxMethod.Sequentially; }
                    else if (MultiPlexerSetting == enumMultiplexerSetting.Alternating) { m.MuxMethod = MuxMethod.Alternatingly; }

                    for (int i = 0; i < m.UseMuxChannel.Length; i++)
                    {
                        m.UseMuxChannel[i] = false;
                    }

                    // Channels with no matching checkbox stay off; for example with 16 channels
                    // and 8 checkboxes, channels 8 to 15 are false.
                    for (int i = 0; i < m.UseMuxChannel.Length; i++)
                    {
                        if (i < ListMuxChannelCheckBoxes.Count)
                        {
                            m.UseMuxChannel[i] = ListMuxChannelCheckBoxes[i].Checked;
                        }
                        else
                        {
                            m.UseMuxChannel[i] = false;
                        }
                    }
                }
                // If no radio button is checked, UnselWE keeps the method's default.
                if (FindViewById<RadioButton>(Resource.Id.radio_unseleted_electrodes_SEtoRE).Checked)
                {
                    // These checks run in order, so if more than one button reports checked the
                    // last one wins (GND over FLOAT over VSTDBY).
                    m.MuxSett.UnselWE = Method.MuxSettings.UnselWESetting.VSTDBY;
                }
                if (FindViewById<RadioButton>(Resource.Id.radio_unseleted_electrodes_REasSE).Checked)
                {
                    m.MuxSett.UnselWE = Method.MuxSettings.UnselWESetting.FLOAT;
                }
                if (FindViewById<RadioButton>(Resource.Id.RadioGround).Checked)
                {
                    m.MuxSett.UnselWE = Method.MuxSettings.UnselWESetting.GND;
                }
                m.MuxSett.ConnSEWE = FindViewById<CheckBox>(Resource.Id.checkbox_connect_se_to_we).Checked;
                m.MuxSett.ConnectCERE = FindViewById<CheckBox>(Resource.Id.checkbox_ce_ce_re).Checked;
                m.MuxSett.CommonCERE = FindViewById<CheckBox>(Resource.Id.checkbox_common_ce_re).Checked;
                
                var spinnerOffsetPotentialRange = (Spinner)FindViewById(Resource.Id.TechniqueSetttingsBiPotCRSpinner);
                // The spinner position indexes SupportedBiPotRanges directly, so the spinner's
                // items must line up with that list and a position of -1 (nothing selected) would
                // be out of range.
                m.BiPotCR = SupportedBiPotRanges[spinnerOffsetPotentialRange.SelectedItemPosition];

                if (float.TryParse(SetBiPotPotential.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    m.BiPotPotential = result;
                }
                // Offset mode is chosen only by the offset radio button; every other state gives
                // constant mode.
                m.BipotModePS = RadioOffsetPotential.Checked ? Method.EnumCalnoRenBipotMode.offset : Method.EnumCalnoRenBipotMode.constant;

                // The analysis settings are filled before ScreenToMethod runs, and only in
                // analytical mode for a technique that IsAnalyticTechnique accepts.
                if (AppSession.AppMode == enumAppMode.Analytical && IsAnalyticTechnique(m.Technique))
                {
                    FillMethodAnalysis(m);
                }

                var layoutMethodEditorNoneAnalytic = (LinearLayout)FindViewById(Resource.Id.LinearLayout_TechniqueSettings);
                var layoutMethodEditorAnalytic = (LinearLayout)FindViewById(Resource.Id.LinearLayout_PretreatmentSettings);

                // Only a NullReferenceException is caught; it leaves valid false and is reported
                // with the half-built method, while other exceptions leave this method.
                try
                {
                    valid = ScreenToMethod(m, layoutMethodEditorNoneAnalytic, layoutMethodEditorAnalytic, SelectedTechnique);
                }
                catch(System.NullReferenceException e)
                {
                    ReportException(new System.NullReferenceException(e.Message), m);
                }
                
            }

            // The handler is detached while the editor method is replaced and then attached again;
            // removing before adding also keeps it from being subscribed twice, since removing a
            // handler that is not attached does nothing.
            AppSession.SessionManager.MethodForMeasurementChanged -= SessionManager_MethodForMeasurementChanged;
            AppSession.MethodForEditor = m;
            AppSession.SessionManager.MethodForMeasurementChanged += SessionManager_MethodForMeasurementChanged;
            return valid;
        }

        /// <summary>
        /// Reads the analytics setting through AsyncHelper.RunSync and reports at once when it is
        /// on; otherwise it asks with a dialog built on AppSession.MethodEditorActivity.
        /// </summary>
        public static void ReportException(System.NullReferenceException exception, Method method)
        {
            var sendReport = AsyncHelper.RunSync(() => AppSession.Settings.GetAnalyticsIsEnabled());

            if (!sendReport)
            {
                // Show does not block, so the check below sees only the analytics setting; a "Yes"
                // answer reports from its own handler, and the later writes to sendReport have no
                // further effect here.
                new AlertDialog.Builder(AppSession.MethodEditorActivity)
                .SetIcon(Android.Resource.Drawable.StatNotifyError)
                .SetTitle("An exception has occurred")
                .SetMessage($"An exception has occured. Would you like to report this exception to Fennel Instruments?")
                .SetPositiveButton("Yes",
                    (sender, e) =>
                    {
                        sendReport = true;
                        TrackMethodException(exception, method);
                    })
                .SetNegativeButton("No", (sender, e) => {
                    sendReport = false;
                })
                .Show();
            }

            if ((sendReport))
            {
                TrackMethodException(exception, method);
            }
        }

        private static void TrackMethodException(System.NullReferenceException exception, Method method)
        {
            // The method's short string is attached under the "MethodUsed" key so each tracked
            // error carries the technique that produced it.
            var d = new Dictionary<string, string> { { "MethodUsed", method.ToShortString() } };
            Crashes.TrackError(exception, d);
        }

        /// <summary>
        /// Decides AppSession.MethodHasErrors and fills the error, data-point and duration views.
        /// Field checks set the flag first; when the collected error list is not empty the flag is
        /// then recomputed from its fatal entries alone.
        /// </summary>
        public void ValidateMethod()
        {
            // While a method is loading, the controls are not read back, so the stored
            // AppSession.MethodForEditor is checked as it is.
            if (!MethodLoading)
            {
                if (!FillMethod())
                    AppSession.MethodHasErrors = true;
                else
                    AppSession.MethodHasErrors = false;
            }
            else
            {
                AppSession.MethodHasErrors = false;
            }

            var errorTextView = FindViewById<TextView>(Resource.Id.textViewMethodEditor_Error);
            if (AppSession.MethodForEditor == null)
            {
                AppSession.MethodHasErrors = true;
                errorTextView.Text = "No method selected";
                return;
            }

            var errors = new List<MethodError>();

            // An unsupported technique gets one fatal error and skips all field and Validate
            // checks below.
            if (!AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor))
            {
                errors.Add(new MethodError("Technique not supported by connected device", CalnoRen.Techniques.enumTechniqueParameter.None, true));
            }
            else
            {
                var eTextBox = FindViewById<EditText>(Resource.Id.textViewStandbyPot);
                var textViewStandbyPotentialError = FindViewById<TextView>(Resource.Id.standbyPotentialError);
                float result;
                bool isValue = float.TryParse(eTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);

                // An empty standby field is allowed because FillMethod then keeps the default;
                // only non-empty text that fails to parse is an error, for example "abc" or "1,5".
                if (!string.IsNullOrEmpty(eTextBox.Text) && !isValue)
                {
                    textViewStandbyPotentialError.Text = "E standby value is not a valid number.";
                    ((LinearLayout)textViewStandbyPotentialError.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                else
                {
                    ((LinearLayout)textViewStandbyPotentialError.Parent).Visibility = ViewStates.Gone;
                }

                var tTextBox = FindViewById<EditText>(Resource.Id.textViewStandbyTime);
                var textViewStandbyTimeError = FindViewById<TextView>(Resource.Id.standbyTimeError);
                isValue = float.TryParse(tTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);

                if (!string.IsNullOrEmpty(tTextBox.Text) && !isValue)
                {
                    textViewStandbyTimeError.Text = "t standby value is not a valid number.";
                    ((LinearLayout)textViewStandbyTimeError.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                else
                {
                    ((LinearLayout)textViewStandbyTimeError.Parent).Visibility = ViewStates.Gone;
                }

                var minimumPeakLevelWidthEditText = (EditText)FindViewById(Resource.Id.PeakDetect_level_width);
                var errorViewMinimumPeakLevelWidth = (TextView)FindViewById(Resource.Id.peakDetectErrorMinimumPeakLevelWidth);
                // Unlike the standby fields, an empty peak width fails TryParse and so counts as
                // an error.
                isValue = float.TryParse(minimumPeakLevelWidthEditText.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                if (isValue)
                {
                    ((LinearLayout)errorViewMinimumPeakLevelWidth.Parent).Visibility = ViewStates.Gone;
                }
                else
                {
                    errorViewMinimumPeakLevelWidth.Text = "Minimum peak level width value is not a valid number.";
                    ((LinearLayout)errorViewMinimumPeakLevelWidth.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }

                var peakDetectLevelHeightEditText = (EditText)FindViewById(Resource.Id.PeakDetect_level_height);
                var errorViewPeakDetectLevelHeight = (TextView)FindViewById(Resource.Id.peakDetectErrorMinimumPeaklevelHeight);
                isValue = float.TryParse(peakDetectLevelHeightEditText.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
                if (isValue)
                {
                    ((LinearLayout)errorViewPeakDetectLevelHeight.Parent).Visibility = ViewStates.Gone;
                }
                else
                {
                    errorViewPeakDetectLevelHeight.Text = "Minimum peak level height value is not a valid number.";
                    ((LinearLayout)errorViewPeakDetectLevelHeight.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }

                // The bipot check runs only in analytical mode for a supported method whose
                // supported extra values include BipotWE and on a device with a bipot present.
                if (AppSession.AppMode == enumAppMode.Analytical
                    && AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor)
                    && AppSession.Capabilities.GetSupportedExtraValues(MethodForEditor).HasFlag(ExtraValueMask.BipotWE)
                    && AppSession.Capabilities.BiPotPresent)
                {
                    var biPotAreValid = ValidateBiPotPotential();
                    if (biPotAreValid) { AppSession.MethodHasErrors = true; }
                }

                if (AppSession.AppMode == enumAppMode.Analytical
                && IsAnalyticTechnique(AppSession.MethodForEditor.Technique))
                {
                    ValidateMethodAnalysis();
                }
                var layoutMethodEditorNoneAnalytic = (LinearLayout)FindViewById(Resource.Id.LinearLayout_TechniqueSettings);
                var layoutMethodEditorAnalytic = (LinearLayout)FindViewById(Resource.Id.LinearLayout_PretreatmentSettings);

                // Field-level problems collapse into one fatal summary; the details are shown next
                // to each field.
                if (AppSession.MethodHasErrors)
                {
                    errors.Add(new MethodError("One or more fields contain illegal values, please check fields for detailed information.", CalnoRen.Techniques.enumTechniqueParameter.None, true));
                }
                    errorTextView.Text = "";

                    // While loading, EIS stages are removed from a mixed-mode method; the loop
                    // runs backwards so RemoveAt does not shift indices still to be visited.
                    if (MethodLoading)
                    {
                        if (AppSession.MethodForEditor is MixedMode)
                        {
                            for (int j = ((MixedMode)AppSession.MethodForEditor).Stages.Count - 1; j >= 0; j--)
                            {
                                if (((MixedMode)AppSession.MethodForEditor).Stages[j] is MixedModeStageEIS)
                                {
                                    ((MixedMode)AppSession.MethodForEditor).Stages.RemoveAt(j);
                                }
                            }
                        }
                    }

                    // The method's own checks against the device capabilities are added to the
                    // list, fatal and non-fatal alike.
                    errors.AddRange(AppSession.MethodForEditor.Validate(AppSession.Capabilities));

                if ((AppSession.MethodForEditor is ImpedimetricMethod && !AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor))
                    || (AppSession.MethodForEditor is MixedMode && !AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor)))
                {
                    errors.Add(new MethodError(AppSession.MethodForEditor.ToString() + " is not supported by this device", CalnoRen.Techniques.enumTechniqueParameter.None, true));
                }
            }

            if (errors.Any())
            {
                // Only fatal entries set the flag, so a list holding only warnings clears an error
                // flag set above.
                AppSession.MethodHasErrors = errors.Any((MethodError a) => a.IsFatal);
                string errorText = string.Join("\r\n", from a in errors
                                                  where a.IsFatal
                                                  select a.Message);
                // For example one fatal "A" and one warning "B" give "Errors: A" followed by
                // "\r\nNon-critical warnings: B"; with only warnings the text starts with
                // "Non-critical warnings: ".
                errorTextView.Text = ((errorText.Length > 0) ? ("Errors: " + errorText) : "");

                string warningText = string.Join("\r\n", from a in errors
                                                  where !a.IsFatal
                                                  select a.Message);

                if (warningText.Length > 0)
                {
                    errorTextView.Text += ((errorText.Length == 0) ? ("Non-critical warnings: " + warningText) : ("\r\nNon-critical warnings: " + warningText));
                }

                FindViewById<LinearLayout>(Resource.Id.layout_techniques_error_messages).Visibility = ViewStates.Visible;
                // The calibration warning image may be absent from the current layout, hence the
                // null checks before changing it.
                if (FindViewById<ImageView>(Resource.Id.imageViewCalibrationCurrentWarning) != null)
                {
                    FindViewById<ImageView>(Resource.Id.imageViewCalibrationCurrentWarning).Visibility = ViewStates.Visible;
                }
            }
            else
            {
                FindViewById<LinearLayout>(Resource.Id.layout_techniques_error_messages).Visibility = ViewStates.Gone;
                if (FindViewById<ImageView>(Resource.Id.imageViewCalibrationCurrentWarning) != null)
                {
                    FindViewById<ImageView>(Resource.Id.imageViewCalibrationCurrentWarning).Visibility = ViewStates.Gone;
                }
            }

            // The variable is reused for the measurement-info view; from here on it no longer
            // refers to the error text.
            errorTextView = (TextView)FindViewById(Resource.Id.textViewMethodEditor_MeasurementInfo);
            var txt = "";
            if (AppSession.MethodForEditor is INPointsMethod)
            {
                int estimatedDataPoints = ((INPointsMethod)AppSession.MethodForEditor).nPoints;

                // For potential methods a count is shown only while connected, using the device's
                // real point count; when it differs from nPoints the real step potential, rounded
                // to 5 decimals, is added.
                if (AppSession.MethodForEditor is PotentialMethod)
                {
                    if (AppSession.IsConnected)
                    {
                        int realPoints = ((PotentialMethod)AppSession.MethodForEditor).GetRealNPoints(AppSession.Capabilities);
                        txt += string.Format("{0} datapoints ", realPoints);
                        if (realPoints != estimatedDataPoints)
                        {
                            txt += string.Format(" (real E step is {0})", System.Math.Round(((PotentialMethod)AppSession.MethodForEditor).GetRealStepPotential(AppSession.Capabilities), 5));
                        }
                    }
                }
                else
                {
                    txt += string.Format("{0} datapoints", estimatedDataPoints);
                }
                // " per channel" is added only when a count was written, so a disconnected
                // potential method shows nothing.
                if (AppSession.MethodForEditor.MuxMethod != MuxMethod.None && !string.IsNullOrEmpty(txt))
                {
                    txt += " per channel";
                }
            }

            var result2 = 0;
            // Durations of one second or more are rounded to whole seconds; Math.Round rounds
            // halves to even, so 2.5 gives 2. For example 3725.4 s gives 3725 and shows
            // "01:02:05s"; the hours come from TotalHours, so 90000 s shows "25:00:00s".
            if (AppSession.MethodForEditor.GetMinimumEstimatedMeasurementDuration(AppSession.Capabilities) >= 1)
            {
                // If the rounded value does not fit in an int, TryParse fails and the duration
                // text is left unchanged.
                if (int.TryParse(System.Math.Round(AppSession.MethodForEditor.GetMinimumEstimatedMeasurementDuration(AppSession.Capabilities)).ToString(), out result2))
                {
                    var ts = new System.TimeSpan(0, 0, 0, result2);

                    FindViewById<TextView>(Resource.Id.textViewEstimatedMeasTime).Text = string.Format("Estimated measurement duration: {0:00}:{1:00}:{2:00}s", System.Math.Floor(ts.TotalHours), ts.Minutes, ts.Seconds);
                }
            }
            else
            {
                // Durations under one second are rounded to milliseconds, for example 0.2504 gives
                // "0.250s".
                var result3 = (System.Math.Round(AppSession.MethodForEditor.GetMinimumEstimatedMeasurementDuration(AppSession.Capabilities) * 1000)) / 1000.0;
                var theString = result3.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);

                FindViewById<TextView>(Resource.Id.textViewEstimatedMeasTime).Text = "Estimated measurement duration: " + theString + "s";
            }


            errorTextView.Text = txt;
            // The info view is hidden when there is no data-point text.
            if (string.IsNullOrEmpty(txt))
            {
                errorTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                errorTextView.Visibility = ViewStates.Visible;
            }

            // A technique missing from CapabSupportedMethods always shows the error area, even
            // when the error list above was empty; the analysis inputs are disabled only outside
            // analytical mode for a technique that IsAnalyticTechnique rejects.
            if (!CapabSupportedMethods.Contains((int)SelectedTechnique))
            {
                if (AppSession.AppMode != enumAppMode.Analytical && (!IsAnalyticTechnique(AppSession.MethodForEditor.Technique)))
                    ToggleAnalysisSettingsInputsEnabled(false);

                FindViewById<LinearLayout>(Resource.Id.layout_techniques_error_messages).Visibility = ViewStates.Visible;
                if (FindViewById<ImageView>(Resource.Id.imageViewCalibrationCurrentWarning) != null)
                {
                    FindViewById<ImageView>(Resource.Id.imageViewCalibrationCurrentWarning).Visibility = ViewStates.Visible;
                }
            }
        }
    }
}
