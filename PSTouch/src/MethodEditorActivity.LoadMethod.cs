/*
 * Fills the method editor screen from AppSession.MethodForEditor and brings the method and device
 * capabilities into line with what the screen can show. LoadMethod works top-down: it picks the
 * technique, sets the device signal-train mode, and rebuilds the generated pre-treatment and
 * technique rows before MethodToScreen writes values into them. It then sets the range seek bars,
 * extra-value checkboxes, standby, smoothing, bipot, multiplexer and analysis tables. Several
 * steps also write back into the method: ranging lists, PGStat mode and unusable mux channels.
 * GetTechniqueIdFromMethod maps a method object to a technique id, and GetSupportedRangeNames
 * builds spinner labels for range lists.
 */
using System;
using Android.Widget;
using CalnoRen;
using CalnoRen.Techniques;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Plottables;
using CalnoRen.Analysis;
using CalnoRen.Data;
using CalnoRen.Devices;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Content;
using Android.Runtime;
using Color = Android.Graphics.Color;
using Android.App;
using System.Globalization;

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        #region IInputContainer

        /// <summary>
        /// Maps the runtime type of a method to its AppSession.TechniqueIds value as an int. The
        /// first `is` test that matches wins, so a type that derives from another listed type must
        /// be tested before its base to get its own id. A null method, or any type not listed,
        /// falls through to -1.
        /// </summary>
        public int GetTechniqueIdFromMethod(Method method)
        {
          // Starts at -1 so the result is -1 unless one of the type tests below matches.
          int TechId = -1;
          if (method is LinearSweep)
            TechId = (int)AppSession.TechniqueIds.LinearSweep;
          else if (method is DifferentialPulse)
            TechId = (int)AppSession.TechniqueIds.DifferentialPulse;
          else if (method is SquareWave)
            TechId = (int)AppSession.TechniqueIds.SquareWave;
          else if (method is NormalPulse)
            TechId = (int)AppSession.TechniqueIds.NormalPulse;
          else if (method is ACVoltammetry)
            TechId = (int)AppSession.TechniqueIds.ACVoltammetry;
          else if (method is FastCyclicVoltammetry)
            TechId = (int)AppSession.TechniqueIds.FastCyclicVoltammetry;
          else if (method is CyclicVoltammetry)
            TechId = (int)AppSession.TechniqueIds.CyclicVoltammetry;
          else if (method is ChronoPotStripping)
            TechId = (int)AppSession.TechniqueIds.ChronoPotStripping;
          else if (method is AmperometricDetection)
            TechId = (int)AppSession.TechniqueIds.AmperometricDetection;
          else if (method is PulsedAmpDetection)
            TechId = (int)AppSession.TechniqueIds.PulsedAmpDetection;
          else if (method is FastAmperometry)
            TechId = (int)AppSession.TechniqueIds.FastAmperometry;
          else if (method is OpenCircuitPotentiometry)
            TechId = (int)AppSession.TechniqueIds.OpenCircuitPotentiometry;
          else if (method is Potentiometry)
            TechId = (int)AppSession.TechniqueIds.Potentiometry;
          else if (method is MultiplePulseAmperometry)
            TechId = (int)AppSession.TechniqueIds.MultiplePulseAmperometry;
          else if (method is MultistepAmperometry)
            TechId = (int)AppSession.TechniqueIds.MultistepAmperometry;
          else if (method is MultistepPotentiometry)
            TechId = (int)AppSession.TechniqueIds.MultistepPotentiometry;
          else if (method is ImpedimetricMethod)
            TechId = (int)AppSession.TechniqueIds.ImpedimetricMethod;
          else if (method is MixedMode)
            TechId = (int)AppSession.TechniqueIds.MixedMode;
          else if (method is LinearSweepPotentiometry)
            TechId = (int)AppSession.TechniqueIds.LinearSweepPotentiometry;
          else if (method is ImpedimetricGstatMethod)
            TechId = (int)AppSession.TechniqueIds.ImpedimetricGstatMethod;
          else
            TechId = -1;
          // LoadMethod casts this straight to TechniqueIds, so -1 becomes an enum value even when
          // no member has that number.
          return TechId;
        }

        /// <summary>
        /// Copies every setting of AppSession.MethodForEditor into the editor's controls; validate
        /// chooses whether ValidateMethod runs at the end.
        /// </summary>
        public void LoadMethod(bool validate)
        {
            // Raised for the whole load and lowered in the finally block, so it cannot stay set if
            // any step throws.
            MethodLoading = true;
            try
            {
                ToggleAnalysisSettingsInputsEnabled(true);

                fileName = (TextView) FindViewById(Resource.Id.textView_FileName);
                fileName.Text = System.IO.Path.GetFileName(AppSession.MethodForEditor.MethodFilename);
                // Goes through the int mapping, so a method type not listed there yields
                // SelectedTechnique = (TechniqueIds)(-1).
                SelectedTechnique = (AppSession.TechniqueIds)GetTechniqueIdFromMethod(AppSession.MethodForEditor);
                // EmStat Pico devices use a PGStat signal-train mode. Unless the method overrides
                // it, the mode is recomputed from the capabilities, then copied onto the device
                // capabilities before the UI reload below runs.
                if (AppSession.Capabilities is EmStatPicoCapabilities)
                {
                    if (!AppSession.MethodForEditor.OverridePGStatMode)
                        AppSession.MethodForEditor.DeterminePGStatMode(AppSession.Capabilities, false);
                    (AppSession.Capabilities as EmStatPicoCapabilities).ActiveSignalTrainConfiguration = AppSession.MethodForEditor.PGStatMode;
                }
                ReloadUIOnDeviceStateChange(false, true);
                // Fixed current ranging allows only one selected range, so the bar's second thumb
                // is disabled for it.
                if(RangeSeekBar != null)
                    RangeSeekBar.AllowMultipleSelection = !(AppSession.MethodForEditor.Ranging is FixedCurrentRange);

                // The generated rows must exist before MethodToScreen fills them further down.
                MethodEditorDynamicallyGeneratedFields.CreatePreTreatmentRows(AppSession.MethodForEditor, this);
                MethodEditorDynamicallyGeneratedFields.CreateTechniqueRows(AppSession.MethodForEditor, this);

                // The method's ranging takes the screen's supported list before min and max are
                // read back, so both come from that same list.
                AppSession.MethodForEditor.Ranging.SupportedCurrentRanges = SupportedRanges;
                CurrentRangeMin = AppSession.MethodForEditor.Ranging.MinimumCurrentRange;
                CurrentRangeMax = AppSession.MethodForEditor.Ranging.MaximumCurrentRange;
                // With a single-selection bar, both thumbs are placed on the maximum range, e.g.
                // min 10 uA and max 100 uA both end up at the 100 uA index.
                if (!RangeSeekBar.AllowMultipleSelection)
                    CurrentRangeMin = CurrentRangeMax;

                // FindIndex returns -1 when the range is not in SupportedRanges, and that -1 is
                // passed to the seek bar unchanged. For example, with [1 uA, 10 uA, 100 uA], min
                // 10 uA and max 100 uA give thumbs 1 and 2.
                RangeSeekBar.SetSelectedThumb1Value(SupportedRanges.FindIndex((a) => a == CurrentRangeMin));
                RangeSeekBar.SetSelectedThumb2Value(SupportedRanges.FindIndex((a) => a == CurrentRangeMax));


                // Potential ranging is optional; when it is null, the whole potential-range block
                // is skipped and the E seek bar keeps its current state.
                if(AppSession.MethodForEditor.RangingPotential != null)
                {
                    AppSession.MethodForEditor.RangingPotential.SupportedPotentialRanges = SupportedERanges;
                    PotentialRangeMin = AppSession.MethodForEditor.RangingPotential.MinimumPotentialRange;
                    PotentialRangeMax = AppSession.MethodForEditor.RangingPotential.MaximumPotentialRange;
                    // As with current ranging, a fixed potential range collapses min onto max so
                    // both thumbs share one index.
                    if(AppSession.MethodForEditor.RangingPotential is FixedPotentialRange)
                        PotentialRangeMin = PotentialRangeMax;

                    if (RangeESeekBar != null)
                    {
                        RangeESeekBar.AllowMultipleSelection = !(AppSession.MethodForEditor.RangingPotential is FixedPotentialRange);
                        RangeESeekBar.SetSelectedThumb1Value(SupportedERanges.FindIndex((a) => a == PotentialRangeMin));
                        RangeESeekBar.SetSelectedThumb2Value(SupportedERanges.FindIndex((a) => a == PotentialRangeMax));
                    }
                }

                ((EditTextExtended)FindViewById(Resource.Id.TxtNotes)).Text = AppSession.MethodForEditor.Notes;

                // Each checkbox mirrors one bit of the method's extra-value mask; HasFlag is true
                // only when that bit is set.
                CbRecordAux.Checked = AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.AuxInput);
                CbRecordCE.Checked = AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.CEPotential);
                CbRecordBiPot.Checked = AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE);
                CbRecordRE.Checked = AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.PotentialExtraRE);
                CbRecordiWE.Checked = AppSession.MethodForEditor.ExtraValueMsk.HasFlag(ExtraValueMask.CurrentExtraWE);

                // The WE current range spinner applies only to open-circuit potentiometry on a
                // device that supports recording WE current. Otherwise its ranges are cleared and
                // it is hidden.
                if (AppSession.MethodForEditor is OpenCircuitPotentiometry && AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.CurrentExtraWE))
                {
                    SpRecordiWE.SetRanges(AppSession.Capabilities.SupportedAppliedRanges);
                    SpRecordiWE.SetSelectedRange((AppSession.MethodForEditor as OpenCircuitPotentiometry).AppliedCurrentRange, true);
                    SpRecordiWE.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    SpRecordiWE.ClearRanges();
                    // Gone rather than Invisible, so the spinner takes no layout space.
                    SpRecordiWE.Visibility = Android.Views.ViewStates.Gone;
                }
                // The forward/reverse current checkbox is filled only for square wave on devices
                // other than EmStat Pico.
                if (AppSession.MethodForEditor is SquareWave && !(AppSession.Capabilities is EmStatPicoCapabilities))
                    MethodEditorDynamicallyGeneratedFields.CbMeasureIFwdReverse.Checked = (AppSession.MethodForEditor as SquareWave).MeasureIForwardReverse;

                LinearLayout technique = (LinearLayout)FindViewById(Resource.Id.LinearLayout_TechniqueSettings);
                LinearLayout preTreatment = (LinearLayout)FindViewById(Resource.Id.LinearLayout_PretreatmentSettings);
                // Writes the method's technique and pre-treatment values into the rows created
                // above.
                MethodEditorDynamicallyGeneratedFields.MethodToScreen(AppSession.MethodForEditor, technique, preTreatment, SelectedTechnique);

                FindViewById<Switch>(Resource.Id.DeviceSettingsSwitch_OnDeviceSaveOnOff).Checked = AppSession.MethodForEditor.SaveOnDevice;
                FindViewById<CheckBox>(Resource.Id.DeviceSettingsCBoxCell).Checked = AppSession.MethodForEditor.CellOnAfterMeasurement;
                // Invariant culture keeps a '.' decimal separator whatever the device locale is.
                FindViewById<EditText>(Resource.Id.textViewStandbyPot).Text = AppSession.MethodForEditor.StandbyPotential.ToString(CultureInfo.InvariantCulture);
                // Standby time is rounded to a whole number before the zero test. For example, 0.4
                // rounds to 0 and leaves both controls as they were, while 0.6 rounds to 1, ticks
                // the keep-on box and fills in the time.
                if (Convert.ToInt32(Math.Round(AppSession.MethodForEditor.StandbyTime)) != 0)
                {
                    FindViewById<CheckBox>(Resource.Id.checkKeepPSTouchOn).Checked = true;
                    FindViewById<EditText>(Resource.Id.textViewStandbyTime).Text = AppSession.MethodForEditor.StandbyTime.ToString(CultureInfo.InvariantCulture);
                }

                ((TextView)FindViewById(Resource.Id.PeakDetect_level_width)).Text = AppSession.MethodForEditor.MinPeakWidth.ToString(CultureInfo.InvariantCulture);
                ((TextView)FindViewById(Resource.Id.PeakDetect_level_height)).Text = AppSession.MethodForEditor.MinPeakHeight.ToString(CultureInfo.InvariantCulture);

                ((TextView)FindViewById(Resource.Id.TextView_XAxis)).Text = DataArray.GetDefaultUnit(AppSession.MethodForEditor.DefaultXAxis).ToString();
                ((TextView)FindViewById(Resource.Id.TextView_YAxis)).Text = DataArray.GetDefaultUnit(AppSession.MethodForEditor.DefaultYAxis).ToString();

                Spinner spinnerFilter = (Spinner)FindViewById(Resource.Id.Spinner_SmoothingSetting);
                string[] arrStrSmoothList = Resources.GetStringArray(Resource.Array.SmoothingListTitles);
                // Stays 0 unless SmoothLevel + 1 is a valid index into the title array. For
                // example, SmoothLevel -1 selects 0, SmoothLevel 2 selects 3, and an out-of-range
                // level falls back to 0.
                int intSelectedVal = 0;
                for (int i = 0; i < arrStrSmoothList.Length; i++)
                {
                    if (i == AppSession.MethodForEditor.SmoothLevel + 1)
                        intSelectedVal = i;
                }
                // Raised just before the programmatic SetSelection and not lowered in this method.
                IgnoreSmoothLevelSelected = true;
                spinnerFilter.SetSelection(intSelectedVal);
                // The stirrer switch is on only when the method uses the stirrer and the stirrer
                // is enabled in the settings.
                SwitchStirrerOnOff.Checked = AppSession.MethodForEditor.UseStirrer && AppSession.Settings.StirrerEnabled;

                // The bipot controls are filled only when all four conditions hold. In every other
                // case they keep whatever they showed before.
                if (AppSession.AppMode == enumAppMode.Scientific
                    && AppSession.Capabilities.BiPotPresent
                    && AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor)
                    && AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.BipotWE))
                {
                    SetBiPotPotential.Text = AppSession.MethodForEditor.BiPotPotential.ToString();
                    // The group is cleared first, so if the bipot mode is neither offset nor
                    // constant, no radio button is left checked.
                    RadioGrpBiPotPotentialMode.ClearCheck();
                    RadioOffsetPotential.Checked = AppSession.MethodForEditor.BipotModePS == Method.EnumCalnoRenBipotMode.offset;
                    RadioFixedPotential.Checked = AppSession.MethodForEditor.BipotModePS == Method.EnumCalnoRenBipotMode.constant;
                    int selectedIndex = 0;
                    SupportedBiPotRanges = AppSession.Capabilities.SupportedBipotRanges;
                    // Labels come from GetSupportedRangeNames, so multi-word range names wrap onto
                    // separate lines in the spinner.
                    ArrayAdapter<string> adapterBiPotRange = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedBiPotRanges));
                    adapterBiPotRange.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    Spinner bipotCrSpinner = (Spinner)FindViewById(Resource.Id.TechniqueSetttingsBiPotCRSpinner);
                    bipotCrSpinner.Adapter = adapterBiPotRange;

                    // Linear search for the method's bipot current range; if it is not in the
                    // supported list, the spinner falls back to index 0.
                    for (int i = 0; i < SupportedBiPotRanges.Count; i++)
                    {
                        if (SupportedBiPotRanges[i] == AppSession.MethodForEditor.BiPotCR)
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                    bipotCrSpinner.SetSelection(selectedIndex);
                }

                // Only Alternatingly and None map directly; every other MuxMethod value is shown
                // as Consecutive.
                switch (AppSession.MethodForEditor.MuxMethod)
                {
                    case CalnoRen.MuxMethod.Alternatingly:
                        MultiPlexerSetting = enumMultiplexerSetting.Alternating;
                        break;
                    case CalnoRen.MuxMethod.None:
                        MultiPlexerSetting = enumMultiplexerSetting.No_Multiplexer;
                        break;
                    default:
                        MultiPlexerSetting = enumMultiplexerSetting.Consecutive;
                        break;
                }

                // Multiplexer controls are set only when the multiplexer is enabled in the
                // settings; the mapped setting above is stored either way.
                if(AppSession.Settings.MultiplexerEnabled)
                {
                    //set channel radiobuttons
                    if (MultiPlexerSetting == enumMultiplexerSetting.No_Multiplexer)
                    {
                        RadioNoMultiplexer.Checked = true;

                        //disable checkboxes
                        IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;
                        // With no multiplexer, every channel box is disabled and unticked while
                        // the ignore flag is up, so their change handler is told to skip these
                        // changes.
                        foreach (CheckBox ch in ListMuxChannelCheckBoxes)
                        {
                            ch.Enabled = false;
                            ch.Checked = false;
                        }
                        IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;
                        
                    }
                    else if (MultiPlexerSetting == enumMultiplexerSetting.Consecutive)
                    {
                        RadioConsecutive.Checked = true;
                        BtnInvertMultiplexerChannels.Enabled = true;
                        BtnInvertMultiplexerChannels.SetBackgroundResource(Resource.Drawable.rounded_button_blue);
                    }
                    else if (MultiPlexerSetting == enumMultiplexerSetting.Alternating)
                    {
                        // The handler is detached while Checked is set and re-attached afterwards,
                        // so loading does not run RadioAlternatingOnCheckedChange.
                        RadioAlternating.CheckedChange -= RadioAlternatingOnCheckedChange;
                        RadioAlternating.Checked = true;
                        RadioNoMultiplexer.Checked = false;
                        RadioConsecutive.Checked = false;
                        // The invert-channels button is disabled and greyed for alternating mode
                        // and enabled for consecutive mode.
                        BtnInvertMultiplexerChannels.Enabled = false;
                        BtnInvertMultiplexerChannels.SetBackgroundResource(Resource.Drawable.rounded_button_gray);
                        RadioAlternating.CheckedChange += RadioAlternatingOnCheckedChange;
                    }

                    // Channels beyond the number of checkboxes are switched off in the method
                    // itself. For example, 16 channel flags with 8 boxes clears flags 8 to 15.
                    for (int i = 0; i < AppSession.MethodForEditor.UseMuxChannel.Length; i++)
                    {
                        if (i < ListMuxChannelCheckBoxes.Count)
                            ListMuxChannelCheckBoxes[i].Checked = AppSession.MethodForEditor.UseMuxChannel[i];
                        else
                            AppSession.MethodForEditor.UseMuxChannel[i] = false;
                    }
                }

                // Any UnselWE value other than these three leaves the unselected-electrode radios
                // unchanged.
                switch (AppSession.MethodForEditor.MuxSett.UnselWE)
                {
                    case Method.MuxSettings.UnselWESetting.FLOAT:
                        FindViewById<RadioButton>(Resource.Id.radio_unseleted_electrodes_REasSE).Checked = true;
                        break;
                    case Method.MuxSettings.UnselWESetting.GND:
                        FindViewById<RadioButton>(Resource.Id.RadioGround).Checked = true;
                        break;
                    case Method.MuxSettings.UnselWESetting.VSTDBY:
                        FindViewById<RadioButton>(Resource.Id.radio_unseleted_electrodes_SEtoRE).Checked = true;
                        break;
                }
                FindViewById<CheckBox>(Resource.Id.checkbox_connect_se_to_we).Checked = AppSession.MethodForEditor.MuxSett.ConnSEWE;
                FindViewById<CheckBox>(Resource.Id.checkbox_ce_ce_re).Checked = AppSession.MethodForEditor.MuxSett.ConnectCERE;
                FindViewById<CheckBox>(Resource.Id.checkbox_common_ce_re).Checked = AppSession.MethodForEditor.MuxSett.CommonCERE;

                // Both tables start as four null slots on every load, replacing any items from a
                // previous method.
                AnalyteTableItems = new List<AnalyteTableItem>() { null, null, null, null };
                PeakTableItems = new List<PeakTableItem>() { null, null, null, null };

                // Analysis settings are loaded only in analytical mode for an analytic technique;
                // any other case resets them.
                if (AppSession.AppMode == enumAppMode.Analytical && IsAnalyticTechnique(AppSession.MethodForEditor.Technique))
                {
                    LoadMethodAnalysis();
                }
                else
                {
                    ResetAnalysisValues();
                }

                ShowHideStirrerSettings();
                ShowHidePeakSettings();

                // Tables are resized before they are filled.
                ResizeAnalysisTables();

                FillTableAnalytes();
                FillTablePeaks();

                CollapseAll(true);

                // Validation is optional so callers can load a method without running
                // ValidateMethod.
                if (validate)
                {
                    ValidateMethod();
                }

                // The OCP current range is reloaded only for these three method types, and only
                // when the generated fields offer at least one applied range.
                if (AppSession.MethodForEditor is Potentiometry || AppSession.MethodForEditor is MixedMode || AppSession.MethodForEditor is ChronoPotStripping)
                {
                    if (MethodEditorDynamicallyGeneratedFields.SupportedAppliedRanges.Count > 0)
                    {
                        ReloadOCPCurrentRange();
                    }
                }
            }
            finally
            {
                // Runs even when a step above throws, so later edits are not treated as part of a
                // load.
                MethodLoading = false;
            }
        }

        /// <summary>
        /// Copies the method's PGStat mode onto the Pico capabilities and gives the method's
        /// ranging that device's supported current ranges. Nothing happens if either argument is
        /// null.
        /// </summary>
        public void SetDeviceSignalTrainCapabilities(Method m, EmStatPicoCapabilities capab)
        {
            if(m != null && capab != null)
            {
                capab.ActiveSignalTrainConfiguration = m.PGStatMode;
                m.Ranging.SupportedCurrentRanges = capab.SupportedRanges;
            }
        }

        #endregion

        #region Additional Methods



        /// <summary>
        /// Builds one spinner label per range, in list order, from each range's Description. An
        /// empty list gives an empty array.
        /// </summary>
        public static string[] GetSupportedRangeNames<T>(List<T> supportedRanges) where T : IRange
        {
            // For example, a description "100 uA" becomes "100\nuA"; every space is replaced, not
            // only the first.
            string[] rangeNames = new string[supportedRanges.Count()];
            for (int i = 0; i < supportedRanges.Count(); i++)
            {
                //spaces are replaced by newlines to force a line break in the spinner 
                rangeNames[i] = supportedRanges[i].Description.Replace(" ", "\n");
            }
            return rangeNames;
        }
        #endregion
    }


}
