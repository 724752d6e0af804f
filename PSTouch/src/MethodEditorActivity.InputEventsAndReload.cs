/*
 * Handles input events in the method editor and rebuilds parts of its UI when the connected
 * device's capabilities change. Almost every input handler calls ValidateMethod only while
 * MethodLoading is false, so filling the controls in code does not trigger validation. Choosing a
 * technique replaces AppSession.MethodForEditor with a new method that has default settings,
 * unless IgnoreTechniqueSelected is set; that flag is raised just before the technique spinner
 * gets a new adapter and is cleared by the next selection event. ReloadUIOnDeviceStateChange
 * compares the capability lists with cached copies and rebuilds the technique spinner or the range
 * seek bars only when they differ. It then refreshes the optional sections and validates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Techniques;
using CalnoRen.Devices;
using CheckBox = Android.Widget.CheckBox;
using com.calnoren.pstouch.Views;
using static com.calnoren.pstouch.MethodEditorDynamicallyGeneratedFields;

#nullable enable

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Maps the spinner position back to a technique id through SupportedTechniques, so that
        /// list must stay in the same order as the adapter built from it in
        /// ReloadUIOnDeviceStateChange.
        /// </summary>
        void OnTechniqueSelected(object sender, AdapterView.ItemSelectedEventArgs itemSelectedEventArgs)
        {
            // SupportedTechniques stores plain ints, so the value is cast back to the AppSession
            // enum here.
            SelectedTechnique = (AppSession.TechniqueIds)SupportedTechniques[TechniqueSpinner.SelectedItemPosition];
            // A technique can be listed without being in CapabSupportedMethods when
            // ReloadUIOnDeviceStateChange puts the current selection at the head of the list. Its
            // row is painted red as a warning. The null check allows this method to be called
            // without event arguments.
            if (itemSelectedEventArgs != null && !CapabSupportedMethods.Contains((int)SelectedTechnique)) //not supported, set background color to red (warning)
            {
                itemSelectedEventArgs.View.SetBackgroundColor(Android.Graphics.Color.Red);
            }

            // When the flag is set, the method already in AppSession.MethodForEditor is kept and
            // no default method is created. The else branch clears the flag, so it suppresses
            // exactly one selection event.
            if (!IgnoreTechniqueSelected) //technique is changed (or by user or by reload after get/set method)
            {
                // Four empty slots, matching the four analyte positions (0 to 3) that are reset
                // below.
                AnalyteTableItems = new List<AnalyteTableItem> { null, null, null, null };
                PeakTableItems = new List<PeakTableItem> { null, null, null, null };

                Method newMethod;
                // Each technique id gets a new instance of its method type. Any id not listed
                // falls back to AmperometricDetection.
                switch (SelectedTechnique)
                {
                    case AppSession.TechniqueIds.LinearSweep:
                        newMethod = new LinearSweep();
                        break;
                    case AppSession.TechniqueIds.DifferentialPulse:
                        newMethod = new DifferentialPulse();
                        break;
                    case AppSession.TechniqueIds.SquareWave:
                        newMethod = new SquareWave();
                        break;
                    case AppSession.TechniqueIds.NormalPulse:
                        newMethod = new NormalPulse();
                        break;
                    case AppSession.TechniqueIds.ACVoltammetry:
                        newMethod = new ACVoltammetry();
                        break;
                    case AppSession.TechniqueIds.CyclicVoltammetry:
                        newMethod = new CyclicVoltammetry();
                        break;
                    case AppSession.TechniqueIds.ChronoPotStripping:
                        newMethod = new ChronoPotStripping();
                        break;
                    case AppSession.TechniqueIds.AmperometricDetection:
                        newMethod = new AmperometricDetection();
                        break;
                    case AppSession.TechniqueIds.PulsedAmpDetection:
                        newMethod = new PulsedAmpDetection();
                        break;
                    case AppSession.TechniqueIds.FastAmperometry:
                        newMethod = new FastAmperometry();
                        break;
                    case AppSession.TechniqueIds.Potentiometry:
                        newMethod = new Potentiometry();
                        break;
                    case AppSession.TechniqueIds.MultiplePulseAmperometry:
                        newMethod = new MultiplePulseAmperometry();
                        break;
                    // Multistep methods start with a single step, so a newly selected method has
                    // one defined step instead of relying on the type's default count.
                    case AppSession.TechniqueIds.MultistepAmperometry:
                        newMethod = new MultistepAmperometry();
                        ((MultistepAmperometry)newMethod).nSteps = 1;
                        break;
                    case AppSession.TechniqueIds.MultistepPotentiometry:
                        newMethod = new MultistepPotentiometry();
                        ((MultistepPotentiometry)newMethod).nSteps = 1;
                        break;
                    case AppSession.TechniqueIds.ImpedimetricMethod:
                        newMethod = new ImpedimetricMethod();
                        break;
                    case AppSession.TechniqueIds.MixedMode:
                        newMethod = new MixedMode();
                        break;
                    case AppSession.TechniqueIds.FastCyclicVoltammetry:
                        newMethod = new FastCyclicVoltammetry();
                        break;
                    case AppSession.TechniqueIds.OpenCircuitPotentiometry:
                        newMethod = new OpenCircuitPotentiometry();
                        break;
                    case AppSession.TechniqueIds.LinearSweepPotentiometry:
                        newMethod = new LinearSweepPotentiometry();
                        break;
                    case AppSession.TechniqueIds.ImpedimetricGstatMethod:
                        newMethod = new ImpedimetricGstatMethod();
                        break;
                    // Unlisted ids get an amperometric method rather than leaving newMethod
                    // unassigned.
                    default: 
                        newMethod = new AmperometricDetection();
                        break;
                }
                // Keep Mux8 settings when selecting a technique
                newMethod.MuxSett.ParseString(AppSession.Settings.Mux8R2Settings);
                // Scan methods need analyte data for peak analysis. Slot 0 gets a complete default
                // analyte, and slots 1 to 3 are cleared below.
                if (newMethod is ScanMethod scanMethod)
                {
                    // Default analyte settings for ScanMethods
                    scanMethod.AnalyteName[0] = "Cu";
                    // Solution number 1 goes with the first analyte only; cleared slots use 0.
                    scanMethod.SolutionNr[0] = 1;
                    scanMethod.StandardConcentration[0] = 10;
                    // VolumeConcentration is indexed [analyte, column]. All four columns of
                    // analyte 0 get the same default value of 10.
                    scanMethod.VolumeConcentration[0, 0] = 10;
                    scanMethod.VolumeConcentration[0, 1] = 10;
                    scanMethod.VolumeConcentration[0, 2] = 10;
                    scanMethod.VolumeConcentration[0, 3] = 10;
                    scanMethod.SampleVolume = 10;
                    scanMethod.CellVolume = 10;
                    scanMethod.EPeaks[0] = -0.05f;
                    scanMethod.AnalytePeakAutodetect[0] = true;
                    scanMethod.EPeakLeft[0] = -0.1f;
                    scanMethod.EPeakRight[0] = 0.1f;

                    // Clears analytes 1 to 3 but keeps peak autodetection on and a ±0.1 window. A
                    // slot that is filled in later therefore already has a usable peak window.
                    for (int i = 1; i < 4; i++)
                    {
                        scanMethod.AnalyteName[i] = null;
                        scanMethod.SolutionNr[i] = 0;
                        scanMethod.StandardConcentration[i] = 0;
                        scanMethod.VolumeConcentration[i, 0] = 0;
                        scanMethod.VolumeConcentration[i, 1] = 0;
                        scanMethod.VolumeConcentration[i, 2] = 0;
                        scanMethod.VolumeConcentration[i, 3] = 0;
                        scanMethod.EPeaks[i] = 0;
                        scanMethod.AnalytePeakAutodetect[i] = true;
                        scanMethod.EPeakLeft[i] = -0.1f;
                        scanMethod.EPeakRight[i] = 0.1f;
                    }

                    // Settings can be confirmed, no text box so need to update default value explicitly
                    scanMethod.PeakWindow = 0.1f;
                }

                // Replaces the method being edited. Any edits made to the previous technique's
                // method are not carried over.
                AppSession.MethodForEditor = newMethod;

                // A new method starts with the peak settings section shown as collapsed.
                UpdatePeakLabelsUI(true);
            }
            else
            {
                // Consumes the one-shot flag so that the next user selection creates a new method
                // again.
                IgnoreTechniqueSelected = false;
            }
        }

        /// <summary>
        /// Uses the same title convention as CollapseAll: "+" means collapsed and "-" means
        /// expanded. The two labels are rewritten on every call.
        /// </summary>
        void UpdatePeakLabelsUI(bool isCollapsed)
        {
            if (isCollapsed)
            {
                PeakSettingsTitle.Text = "+ Peak settings";
            }
            else
            {
                PeakSettingsTitle.Text = "- Peak settings";
            }
            LabelMinPeakWidth.Text = "Minimum peak width";
            LabelMinPeakHeight.Text = "Minimum peak height";
        }

        /// <summary>
        /// Only re-validates. The checked state itself is read elsewhere when the method is
        /// validated.
        /// </summary>
        void SaveOnDeviceOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            if (!MethodLoading)
            {
                ValidateMethod();
            }
        }

        /// <summary>
        /// Visibility follows the check box even while a method is loading, so loaded values show
        /// the matching fields. Only validation is skipped during loading.
        /// </summary>
        void CellOnOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            LinearLayout voltageLayout = FindViewById<LinearLayout>(Resource.Id.LinearLayoutCellOnPotentialConfig);
            LinearLayout timeLayout = FindViewById<LinearLayout>(Resource.Id.LinearLayoutCellOnTimeConfig);
            if (checkedChangeEventArgs.IsChecked)
            {
                voltageLayout.Visibility = ViewStates.Visible;
                timeLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                voltageLayout.Visibility = ViewStates.Gone;
                timeLayout.Visibility = ViewStates.Gone;
            }
            if (!MethodLoading) ValidateMethod();
        }

        /// <summary>
        /// Same pattern as the cell-on handler: the period config is shown only when the box is
        /// checked, and validation runs only outside loading.
        /// </summary>
        void ForSpecifiedPeriodOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            LinearLayout forSpecifiedPeriodConfig = FindViewById<LinearLayout>(Resource.Id.LinearLayoutForSpecifiedPeriodConfig);
            if (checkedChangeEventArgs.IsChecked)
            {
                forSpecifiedPeriodConfig.Visibility = ViewStates.Visible;
            }
            else
            {
                forSpecifiedPeriodConfig.Visibility = ViewStates.Gone;
            }
            if (!MethodLoading) ValidateMethod();
        }

        /// <summary>
        /// The four InputFieldOn* handlers differ only in their event type. Each one re-validates
        /// the method unless it is loading.
        /// </summary>
        public void InputFieldOnTextChanged(object sender, Android.Text.TextChangedEventArgs textChangedEventArgs)
        {
            if (!MethodLoading) ValidateMethod();
        }

        public void InputFieldOnCheckedChanged(object sender, CompoundButton.CheckedChangeEventArgs checkedChangedEventArgs)
        {
            if (!MethodLoading) ValidateMethod();
        }

        public void InputFieldOnValueChanged(object sender, EventArgs e)
        {
            if (!MethodLoading) ValidateMethod();
        }

        public void InputFieldOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs args)
        {
            if (!MethodLoading) ValidateMethod();
        }

        /// <summary>
        /// IgnoreSmoothLevelSelected is cleared on every call, whether or not validation ran.
        /// Setting it therefore suppresses exactly one selection event, for example the one caused
        /// by setting the spinner in code.
        /// </summary>
        void SpinnerSmoothLevelOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs itemSelectedEventArgs)
        {
            if (!(IgnoreSmoothLevelSelected || MethodLoading))
            {
                ValidateMethod();
            }
            IgnoreSmoothLevelSelected = false;
        }

        /// <summary>
        /// Stirrer changes are validated only when the stirrer is enabled in the app settings.
        /// </summary>
        void StirrerOnOffOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            if (AppSession.Settings.StirrerEnabled && !MethodLoading)
            {
                ValidateMethod();
            }
        }

        /// <summary>
        /// Gives press feedback by swapping backgrounds on Down and Up. The actual work happens
        /// only on Up, so a plain press does not change anything.
        /// </summary>
        void BtninvertmultiplexersettingsOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.background_button_darker);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.background_button_light);

                //we need to invert multiplexer check boxes for consecutive multiplexer mode
                if (MultiPlexerSetting == enumMultiplexerSetting.Consecutive)
                {
                    // The flag is checked only in the Alternating branch of
                    // MultiPlexerChannelCheckBoxOnCheckedChange. Each programmatic toggle still
                    // reaches that handler and can trigger validation there.
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;
                    foreach (CheckBox CheckBox in ListMuxChannelCheckBoxes)
                    {
                        // Inverts every channel. For example, checked states [on, off, on] become
                        // [off, on, off].
                        CheckBox.Checked = !CheckBox.Checked;
                    }
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;
                }

                // Validates once more after all boxes have been inverted.
                if (!MethodLoading)
                {
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// In Alternating mode, checking or unchecking box k leaves boxes 0 to k checked and the
        /// rest unchecked. The sender's new state does not matter. For example, with 8 boxes,
        /// touching index 3 checks 0 to 3 and unchecks 4 to 7.
        /// </summary>
        void MultiPlexerChannelCheckBoxOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            //we need to invert multiplexer check boxes for Alternating multiplexer mode
            if (MultiPlexerSetting == enumMultiplexerSetting.Alternating)
            {
                // Setting Checked below raises this handler again for each box that changes. The
                // flag keeps those nested calls from rerunning the fill logic.
                if (!IgnoreMultiPlexerChannelCheckBoxOnCheckedChange)
                {
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;
                    int i;

                    //clicked on first element checkBox 0
                    if (sender == ListMuxChannelCheckBoxes[0])
                    {
                        // Touching box 0 is treated as index 1, so at least channels 0 and 1 stay
                        // checked.
                        i = 1;
                    }
                    else
                    {
                        //clicked on an element different from 0
                        for (i = 1; i < ListMuxChannelCheckBoxes.Count; i++)
                        {
                            // If the sender is not found, the loop ends with i equal to Count, and
                            // every box is checked.
                            if (sender == ListMuxChannelCheckBoxes[i])
                            {
                                break;
                            }
                        }
                    }
                    //set all CheckBoxes to checked from the first one to the position of the checkBox sender. Remaining ones are unchecked
                    for (int j = 0; j < ListMuxChannelCheckBoxes.Count; j++)
                    {
                        // j <= i includes the sender's own position, which fixes the lower and
                        // upper bounds of the checked block.
                        ListMuxChannelCheckBoxes[j].Checked = (j <= i);
                    }

                    // Cleared only after all boxes are set, so none of the nested calls run the
                    // fill logic.
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;
                }

            }

            // Nested calls also reach this point, so one touch in Alternating mode can validate
            // several times.
            if (!MethodLoading)
            {
                ValidateMethod();
            }
        }

        /// <summary>
        /// Hides every settings section and marks its title with "+". Only the general and analysis
        /// sections can be left open, through the two parameters.
        /// </summary>
        public void CollapseAll(bool showGeneralSettings = false, bool showAnalysisSettings = false)
        {
            LinearLayout generalSettingsBody = (LinearLayout)FindViewById(Resource.Id.generalSettingsLayout);
            TextView generalSettingsTextView = (TextView)FindViewById(Resource.Id.generalSettings);
            if (!showGeneralSettings)
            {
                generalSettingsBody.Visibility = ViewStates.Gone;
                generalSettingsTextView.Text = "+ General settings";
            }
            else
            {
                generalSettingsBody.Visibility = ViewStates.Visible;
                generalSettingsTextView.Text = "- General settings";
            }

            LinearLayout pretreatmentSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutRangingSettings);
            TextView pretreatmentSettingsPanel = (TextView)FindViewById(Resource.Id.PretreatmentSettingsPanel);
            pretreatmentSettingsBody.Visibility = ViewStates.Gone;
            pretreatmentSettingsPanel.Text = "+ Pretreatment settings";

            LinearLayout techniqueSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutVoltammetricSettings);
            TextView voltammetrySettingsPanel = (TextView)FindViewById(Resource.Id.VoltammetricSettingsPanel);
            techniqueSettingsBody.Visibility = ViewStates.Gone;
            // The technique panel title is built from the editor method's string form, so it
            // changes with the selected technique.
            voltammetrySettingsPanel.Text = "+ " + AppSession.MethodForEditor + " settings";

            LinearLayout additionalSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutAdditionalDataRecording);
            TextView additionalSettingsPanel = (TextView)FindViewById(Resource.Id.AdditionalDataRecordingPanel);
            additionalSettingsBody.Visibility = ViewStates.Gone;
            additionalSettingsPanel.Text = "+ Record additional data";

            LinearLayout deviceSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutDeviceStorage);
            TextView deviceSettingsPanel = (TextView)FindViewById(Resource.Id.DeviceStoragePanel);
            deviceSettingsBody.Visibility = ViewStates.Gone;
            deviceSettingsPanel.Text = "+ On-device storage";

            LinearLayout postSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutAfterMeasurement);
            TextView postSettingsPanel = (TextView)FindViewById(Resource.Id.AfterMeasurementPanel);
            postSettingsBody.Visibility = ViewStates.Gone;
            postSettingsPanel.Text = "+ Post measurement settings";

            LinearLayout advancedSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutAdvancedSettings);
            // The advanced section has no title text to update, so only its body is hidden.
            advancedSettingsBody.Visibility = ViewStates.Gone;

            // Peak labels are reset through the shared helper so they use the same "+" convention.
            UpdatePeakLabelsUI(true);

            LinearLayout stirrerSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutStirrerSettings);
            TextView stirrerSettingsPanel = (TextView)FindViewById(Resource.Id.StirrerSettingsPanel);
            stirrerSettingsBody.Visibility = ViewStates.Gone;
            stirrerSettingsPanel.Text = "+ Stirrer settings";

            LinearLayout biPotentiostatSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutBiPotSettings);
            TextView biPotentiostatSettingsPanel = (TextView)FindViewById(Resource.Id.BiPotSettingsPanel);
            biPotentiostatSettingsBody.Visibility = ViewStates.Gone;
            biPotentiostatSettingsPanel.Text = "+ BiPot settings";

            LinearLayout multiplexerSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutMultiplexerSettings);
            TextView multiplexerSettingsPanel = (TextView)FindViewById(Resource.Id.MultiplexerSettingsPanel);
            multiplexerSettingsBody.Visibility = ViewStates.Gone;
            multiplexerSettingsPanel.Text = "+ Multiplexer settings";

            LinearLayout analysisSettingsBody = (LinearLayout)FindViewById(Resource.Id.LinearLayoutAnalysisSettings);
            TextView analysisSettingsPanel = (TextView)FindViewById(Resource.Id.AnalysisSettingsPanel);
            if (!showAnalysisSettings)
            {
                analysisSettingsBody.Visibility = ViewStates.Gone;
                analysisSettingsPanel.Text = "+ Analysis settings";
            }
            else
            {
                analysisSettingsBody.Visibility = ViewStates.Visible;
                analysisSettingsPanel.Text = "- Analysis settings";
            }
        }

        /// <summary>
        /// Fills the applied-current range spinners from the capabilities. A null list is treated
        /// as empty. The start index is DefaultSelectedCR's position, or -1 if it is absent, and it
        /// is replaced by a previous user choice when that range is still supported.
        /// </summary>
        public void ReloadOCPCurrentRange()
        {
            SupportedAppliedRanges = AppSession.Capabilities.SupportedAppliedRanges ?? new List<CurrentRange>();

            int selectedRangeIndex = SupportedAppliedRanges.IndexOf(DefaultSelectedCR);
            // One spinner serves Potentiometry and ChronoPotStripping. The extra test keeps
            // OpenCircuitPotentiometry out of this branch even if it is a Potentiometry.
            if ((AppSession.MethodForEditor is Potentiometry && !(AppSession.MethodForEditor is OpenCircuitPotentiometry)) || AppSession.MethodForEditor is ChronoPotStripping)
            {
                // The spinner is looked up again by the stored view's Id, so the adapter is
                // attached to the view currently in the layout.
                var spinner = CurrentRangeSpinnerOCP != null ? FindViewById<Spinner>(CurrentRangeSpinnerOCP.Id) : null;
                if (CurrentRangeSpinnerOCP != null)
                {
                    // Restores the user's earlier range if the device still offers it; otherwise
                    // the default index is kept.
                    selectedRangeIndex = SupportedAppliedRanges.Contains(PreviousSelectedAppliedCR) ? SupportedAppliedRanges.IndexOf(PreviousSelectedAppliedCR) : selectedRangeIndex;
                    // A new adapter is built only if one already existed. With no adapter, the
                    // spinner is left unchanged.
                    if (AdapterCRSpinnerOCP != null)
                    {
                        AdapterCRSpinnerOCP = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(SupportedAppliedRanges));
                        AdapterCRSpinnerOCP.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        spinner.Adapter = AdapterCRSpinnerOCP;
                        spinner.SetSelection(selectedRangeIndex);
                    }
                }
            }
            else if (AppSession.MethodForEditor is MixedMode)
            {
                // Walks the UI rows and the method's stages in parallel by index. Both lists must
                // have the same length and order.
                for (int i = 0; i < MixedModeRowsRecyclerAdapter.MixedModeStagesList.Count; i++)
                {
                    IMixedModeStage thisStage = (IMixedModeStage)((MixedMode)AppSession.MethodForEditor).Stages[i];
                    StageItem item = MixedModeRowsRecyclerAdapter.MixedModeStagesList[i]; //UI
                    if (thisStage is MixedModeStageConstantI)
                    {
                        foreach (var inputItem in item.StageInputRowItems)
                        {
                            if (inputItem.InputType == enumInput.Current && inputItem.CRSpinner != null)
                            {
                                // SetRanges returns the adapter it installed. With several
                                // constant-current stages, the shared field ends up holding the
                                // last stage's adapter.
                                MixedModeRowsRecyclerAdapter.AdapterCRSpinnerOCP = inputItem.CRSpinner.SetRanges(SupportedAppliedRanges);
                                // The fallback is whatever selectedRangeIndex currently holds. A
                                // stage without a supported previous range therefore inherits the
                                // index chosen for an earlier stage, or the default index if there
                                // was none.
                                selectedRangeIndex = SupportedAppliedRanges.Contains(inputItem.PreviousSelectedAppliedCR) ? SupportedAppliedRanges.IndexOf(inputItem.PreviousSelectedAppliedCR) : selectedRangeIndex;
                                inputItem.CRSpinner.SetSelection(selectedRangeIndex);
                                // Only the first current input of each stage is updated.
                                break;
                            }
                        }
                    }
                }

            }
        }

        // Update the Ui according to the current ranges.
        public void ReloadRanges()
        {
            // Rebuilds both range seek bars from the current capabilities. It then restores the
            // method's min/max ranges and sets labels and visibility by ranging type.
            LinearLayout layoutRanging = (LinearLayout)FindViewById(Resource.Id.LinearLayoutRanging);
            TextView rangingPanel = FindViewById<TextView>(Resource.Id.RangingPanel);

            // Old seek bars are removed from the layout before new ones are added, so repeated
            // reloads do not stack bars.
            layoutRanging.RemoveAllViews();
            SupportedRanges = AppSession.Capabilities.SupportedRanges;
            SupportedERanges = AppSession.Capabilities.SupportedPotentialRanges;

            RangeSeekBar?.Dispose(); // To avoid memory leaks

            // The bar spans 1 to the number of ranges. For example, 5 supported ranges give a bar
            // from 1 to 5, and the range list is passed in to label the positions.
            RangeSeekBar = new RangeSeekBar<CurrentRange>(1f, SupportedRanges.Count, SupportedRanges, this, GetSupportedRangeNames(SupportedRanges));
            RangeSeekBar.SetOnRangeSeekBarChangeListener(new RangeSeekBarChangeListener<CurrentRange>(this));

            layoutRanging.AddView(RangeSeekBar);

            LinearLayout layoutRangingE = (LinearLayout)FindViewById(Resource.Id.LinearLayoutRangingE);
            TextView rangingPanelE = FindViewById<TextView>(Resource.Id.RangingPanelE);

            layoutRangingE.RemoveAllViews();
            RangeESeekBar?.Dispose(); // To avoid memory leaks         

            RangeESeekBar = new RangeSeekBar<PotentialRange>(1f, SupportedERanges.Count, SupportedERanges, this, GetSupportedRangeNames(SupportedERanges));
            RangeESeekBar.SetOnRangeSeekBarChangeListener(new RangeSeekBarChangeListener<PotentialRange>(this));

            layoutRangingE.AddView(RangeESeekBar);

            // The method's supported ranges are overwritten with the device's list, so ranging
            // limits refer to what this device offers.
            AppSession.MethodForEditor.Ranging.SupportedCurrentRanges = AppSession.Capabilities.SupportedRanges;
            // A null minimum or maximum on the method keeps the editor's previous value instead of
            // clearing it.
            CurrentRangeMin = AppSession.MethodForEditor.Ranging.MinimumCurrentRange ?? CurrentRangeMin;
            CurrentRangeMax = AppSession.MethodForEditor.Ranging.MaximumCurrentRange ?? CurrentRangeMax;

            // FindIndex returns -1 when the stored range is not in the device list.
            RangeSeekBar.SetSelectedThumb1Value(SupportedRanges.FindIndex(a => a == CurrentRangeMin));
            RangeSeekBar.SetSelectedThumb2Value(SupportedRanges.FindIndex(a => a == CurrentRangeMax));

            // The same restore steps as for current ranges are applied to potential ranging.
            AppSession.MethodForEditor.RangingPotential.SupportedPotentialRanges = AppSession.Capabilities.SupportedPotentialRanges;
            PotentialRangeMin = AppSession.MethodForEditor.RangingPotential.MinimumPotentialRange ?? PotentialRangeMin;
            PotentialRangeMax = AppSession.MethodForEditor.RangingPotential.MaximumPotentialRange ?? PotentialRangeMax;

            RangeESeekBar.SetSelectedThumb1Value(SupportedERanges.FindIndex(a => a == PotentialRangeMin));
            RangeESeekBar.SetSelectedThumb2Value(SupportedERanges.FindIndex(a => a == PotentialRangeMax));

            // The ranging type decides the labels and whether the potential range row appears at
            // all.
            switch (AppSession.MethodForEditor.RangingType)
            {
                // With both ranging types, the potential panel is always shown. The potential seek
                // bar is shown only if the device has more than one potential range; otherwise the
                // panel shows a not-supported message.
                case Method.RangingTypes.Both:
                    rangingPanelE.Visibility = ViewStates.Visible;
                    rangingPanel.Text = "Current range for pretreatment";
                    if (AppSession.Capabilities.SupportedPotentialRanges.Count > 1)
                    {
                        rangingPanelE.Text = "Potential range";
                        layoutRangingE.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        rangingPanelE.Text = "Device does not support potential ranging";
                        layoutRangingE.Visibility = ViewStates.Gone;
                    }
                    break;
                case Method.RangingTypes.Current:
                    rangingPanel.Text = "Current range";
                    // With current ranging, the potential row is shown only for
                    // galvanostat-capable devices. A device with one potential range or fewer then
                    // hides the bar again but keeps the panel and its message.
                    layoutRangingE.Visibility = rangingPanelE.Visibility = AppSession.Capabilities.IsGalvanostat ? ViewStates.Visible : ViewStates.Gone;
                    if (AppSession.Capabilities.SupportedPotentialRanges.Count > 1)
                    {
                        rangingPanelE.Text = "Potential range";
                    }
                    else
                    {
                        rangingPanelE.Text = "Device does not support potential ranging";
                        layoutRangingE.Visibility = ViewStates.Gone;
                    }
                    break;
                // Unknown ranging types are treated like None: only the current range bar stays
                // visible.
                case Method.RangingTypes.None:
                default:
                    rangingPanel.Text = "Current range";
                    layoutRangingE.Visibility = rangingPanelE.Visibility = ViewStates.Gone;
                    break;
            }
        }

        //this is where the UI is really adapted to device, supported ranges supported techniques etc
        public void ReloadUIOnDeviceStateChange(bool validateMethod = true, bool forceUpdateTechniques = false, bool onConnect = false)
        {
            // Records whether the technique list, or the ranges and ranging type, changed since
            // the last reload. This way the spinner and seek bars are rebuilt only when needed.
            bool newTechniquesDiffComparisonBool = false, newAvailableRangesDiffComparisonBool = false;
            //refresh capabilities
            CapabSupportedMethods = new List<int>();
            // Converts the device's method ids to the app's technique ids. getTechniqueIds returns
            // a negative value when there is no mapping, and such methods are dropped.
            foreach (var item in AppSession.Capabilities.SupportedMethods)
            {
                var id = getTechniqueIds((Method.TechniqueIds)item);
                if (id >= 0)
                {
                    CapabSupportedMethods.Add(id);
                }
            }

            // Image Scan, not part of supported measurement methods
            CapabSupportedMethods.Add((int)AppSession.TechniqueIds.OpenCircuitPotentiometry);

            // Adds FastCyclicVoltammetry only for devices that support offline measurements.
            if (AppSession.Capabilities.SupportsOfflineMeasurements)
            {
                CapabSupportedMethods.Add((int)AppSession.TechniqueIds.FastCyclicVoltammetry);
            }
            // Sorts by numeric id, so both SupportedTechniques and the spinner follow the enum's
            // value order.
            CapabSupportedMethods.Sort(); //so the techniqueIds are alphabetically ordered

            // The connected branch tolerates a null range list from the capabilities and compares
            // ranges with Equals. The disconnected branch compares with != and has no null guard.
            if (AppSession.IsConnected)
            {
                // CapabSupportedMethods was just assigned above, so this check always passes.
                if (CapabSupportedMethods != null)
                {
                    bool listsAreEqual = true;
                    // Counts are compared first; only lists of equal length are compared element
                    // by element.
                    if (CapabSupportedMethods.Count != SupportedTechniques.Count)
                        listsAreEqual = false;
                    else
                    {
                        for (int i = 0; i < SupportedTechniques.Count; i++)
                        {
                            if (SupportedTechniques[i] != CapabSupportedMethods[i])
                            {
                                listsAreEqual = false;
                                break;
                            }
                        }
                    }
                    if (!listsAreEqual)
                    {
                        newTechniquesDiffComparisonBool = true;
                    }
                }
                // Skipped when the capabilities report no ranges, which leaves the range flag
                // false.
                if (AppSession.Capabilities.SupportedRanges != null)
                {
                    bool listsAreEqual = true;
                    if (AppSession.Capabilities.SupportedRanges.Count() != SupportedRanges.Count())
                        listsAreEqual = false;
                    else
                    {
                        for (int i = 0; i < SupportedRanges.Count(); i++)
                        {
                            // Element-wise comparison; the first mismatch ends the loop.
                            if (!SupportedRanges[i].Equals(AppSession.Capabilities.SupportedRanges[i]))
                            {
                                listsAreEqual = false;
                                break;
                            }
                        }
                    }
                    if (!listsAreEqual)
                    {
                        newAvailableRangesDiffComparisonBool = true;
                    }
                    else if (RangingType != AppSession.MethodForEditor.RangingType)
                    {
                        // Caches the method's ranging type. A change here forces ReloadRanges even
                        // when the device ranges are identical, because the labels and visibility
                        // depend on the type.
                        RangingType = AppSession.MethodForEditor.RangingType;
                        newAvailableRangesDiffComparisonBool = true;
                    }
                }
            }
            else
            {
                // Without a connection, the same comparisons run against the current capabilities
                // object.
                bool listsAreEqual = true;
                if (CapabSupportedMethods.Count != SupportedTechniques.Count)
                    listsAreEqual = false;
                else
                {
                    for (int i = 0; i < SupportedTechniques.Count; i++)
                    {
                        if (SupportedTechniques[i] != CapabSupportedMethods[i])
                        {
                            listsAreEqual = false;
                            break;
                        }
                    }
                }
                if (!listsAreEqual)
                {
                    newTechniquesDiffComparisonBool = true;
                }
                listsAreEqual = true;
                // Unlike the connected branch, this reads Count directly.
                if (AppSession.Capabilities.SupportedRanges.Count != SupportedRanges.Count)
                    listsAreEqual = false;
                else
                {
                    for (int i = 0; i < SupportedRanges.Count; i++)
                    {
                        // Ranges are compared with != here rather than Equals.
                        if (SupportedRanges[i] != AppSession.Capabilities.SupportedRanges[i])
                        {
                            listsAreEqual = false;
                            break;
                        }
                    }
                }
                if (!listsAreEqual)
                {
                    newAvailableRangesDiffComparisonBool = true;
                }
                else if (RangingType != AppSession.MethodForEditor.RangingType)
                {
                    RangingType = AppSession.MethodForEditor.RangingType;
                    newAvailableRangesDiffComparisonBool = true;
                }
            }

            // The technique spinner is rebuilt only when the list changed or the caller forces it.
            if (newTechniquesDiffComparisonBool || forceUpdateTechniques)
            {
                // Position 0 is the fallback. It also matches the unsupported case below, where
                // the current technique is put first.
                int newSelectedTechniqueIndex = 0;
                var newMethods = CapabSupportedMethods;
                if (newMethods.Contains((int)SelectedTechnique))
                {
                    // The loop has no break, so it takes the last matching position.
                    for (int i = 0; i < newMethods.Count; i++)
                    {
                        if (newMethods[i] == (int)SelectedTechnique)
                        {
                            newSelectedTechniqueIndex = i;
                        }
                    }
                    // SupportedTechniques now refers to the same list object as
                    // CapabSupportedMethods. The next call assigns a new list to
                    // CapabSupportedMethods, so the comparison still sees the old contents.
                    SupportedTechniques = newMethods;
                }
                else
                {
                    // An unsupported current technique is kept at index 0, ahead of the supported
                    // ones, so the selection does not jump. For example, current id 7 with
                    // supported [1, 3] gives [7, 1, 3] with index 0 selected, and
                    // OnTechniqueSelected paints that row red.
                    SupportedTechniques = new List<int>();
                    SupportedTechniques.Add((int)SelectedTechnique);
                    for (int i = 0; i < newMethods.Count; i++)
                    {
                        SupportedTechniques.Add(newMethods[i]);
                    }
                }
                // The adapter is built after SupportedTechniques is replaced, so adapter positions
                // match list indexes.
                TechniqueArrayAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedTechniqueNames());
                TechniqueArrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                TechniqueSpinner = (Spinner)FindViewById(Resource.Id.TechniqueSettingsSelectTechnique);
                // Raised before the adapter is swapped, so the selection event that follows keeps
                // the method being edited instead of replacing it with a default.
                IgnoreTechniqueSelected = true;
                TechniqueSpinner.Adapter = TechniqueArrayAdapter;
                TechniqueSpinner.SetSelection(newSelectedTechniqueIndex);
            }

            // Range seek bars and labels are rebuilt only when the ranges or the ranging type
            // changed.
            if (newAvailableRangesDiffComparisonBool)
            {
                ReloadRanges();
            }

            // These sections are refreshed on every call, whether or not anything changed;
            // onConnect is passed only to the extra data section.
            ShowHideRecordExtraDataSettings(onConnect);
            ShowHideBiPotSettings();
            ShowHideMultiplexerSettings();
            ShowHideDeviceStorageSettings();
            // The logo is shown or hidden depending on the runtime type of the capabilities
            // object.
            DisplayADILogo(AppSession.Capabilities is EmStatPicoCapabilities);

            // After validating, the options menu is invalidated so it is redrawn for the new
            // state.
            if (validateMethod)
            {
                ValidateMethod();
                AppSession.MainActivity.InvalidateOptionsMenu();
            }
        }
    }
}
