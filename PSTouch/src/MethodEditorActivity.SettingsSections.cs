/*
 * Keeps the method editor's optional settings sections in step with the method being edited
 * (AppSession.MethodForEditor), the connected device's capabilities and the app settings. The
 * extra-value checkboxes and the ExtraValueMsk field are turned into a flag mask that is written
 * to the method, and the same mask is trimmed back to what the device can record. Show/hide
 * routines reveal or remove whole sections, and the multiplexer routine rebuilds its channel
 * checkboxes from the method's UseMuxChannel array. Each collapsible section stores its expanded
 * state as a "+" or "-" prefix on its title text, and the show/hide routines read that prefix to
 * decide whether to reopen the group. Edits made while MethodLoading is true skip ValidateMethod,
 * so programmatic fills do not trigger validation.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Comm;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;
using AndroidX.RecyclerView.Widget;
using Microsoft.AppCenter.Analytics;

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        #region RecordExtraValues

        /// <summary>
        /// Rebuilds the extra-value mask from the current ExtraValueMsk, keeping only what the
        /// method and device allow, and ticks the matching checkboxes. A SquareWave method always
        /// ends with Forward|Reverse, whatever was set before. A device that supports multiple
        /// extra values keeps every allowed flag among AuxInput, CEPotential and BipotWE. Any other
        /// device keeps only the first of those in that order. Example: with ExtraValueMsk =
        /// AuxInput|CEPotential on a single-value device, the result is AuxInput alone and only
        /// cbRecordAux is ticked. This method only ever sets checkboxes to checked, never to
        /// unchecked.
        /// </summary>
        public void VerifyMultipleExtraValuesSupport()
        {
            // Runs before any checkbox is ticked below, so the UI reset cannot undo the ticks made
            // in this method.
            ClearRecordExtraValuesUI();

            // Starts from no flags, so any flag not re-added below is dropped. That includes
            // PotentialExtraRE and CurrentExtraWE, which this method never carries over.
            ExtraValueMask msk = 0;
            if (AppSession.MethodForEditor is SquareWave)
            {
                // The previous mask is ignored for square wave, so auxiliary, CE and bipot choices
                // do not survive this pass for that method.
                msk = ExtraValueMask.Forward | ExtraValueMask.Reverse;
            }
            else
            {
                if (AppSession.Capabilities.SupportsMultipleExtraValues)
                {
                    // Each flag is tested against the old field value, while msk collects the new
                    // one. The field is only overwritten at the end.
                    if (ExtraValueMsk.HasFlag(ExtraValueMask.AuxInput))
                    {
                        msk |= ExtraValueMask.AuxInput;
                        CheckBox cbRecordAux = FindViewById<CheckBox>(Resource.Id.cbRecordAux);
                        cbRecordAux.Checked = true;
                    }
                    if (ExtraValueMsk.HasFlag(ExtraValueMask.CEPotential))
                    {
                        msk |= ExtraValueMask.CEPotential;
                        CheckBox cbRecordCE = FindViewById<CheckBox>(Resource.Id.cbRecordCE);
                        cbRecordCE.Checked = true;
                    }
                    // Bipot is kept only while a device is connected that supports this method and
                    // reports BipotWE for it. When the device is disconnected, BipotWE is removed
                    // from the mask even if the method had it.
                    if (AppSession.IsConnected && AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor) && AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.BipotWE) && ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE))
                    {
                        msk |= ExtraValueMask.BipotWE;
                        CheckBox cbRecordBiPot = FindViewById<CheckBox>(Resource.Id.cbRecordBiPot);
                        cbRecordBiPot.Checked = true;
                    }
                }
                else
                {
                    // Plain assignment in an else-if chain, so at most one flag survives, in the
                    // priority AuxInput, then CEPotential, then BipotWE.
                    if (ExtraValueMsk.HasFlag(ExtraValueMask.AuxInput))
                    {
                        msk = ExtraValueMask.AuxInput;
                        CheckBox cbRecordAux = FindViewById<CheckBox>(Resource.Id.cbRecordAux);
                        cbRecordAux.Checked = true;
                    }
                    else if (ExtraValueMsk.HasFlag(ExtraValueMask.CEPotential))
                    {
                        msk = ExtraValueMask.CEPotential;
                        CheckBox cbRecordCE = FindViewById<CheckBox>(Resource.Id.cbRecordCE);
                        cbRecordCE.Checked = true;
                    }
                    else if (AppSession.IsConnected && AppSession.Capabilities.SupportsMethod(AppSession.MethodForEditor) && AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.BipotWE) && ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE))
                    {
                        msk = ExtraValueMask.BipotWE;
                        CheckBox cbRecordBiPot = FindViewById<CheckBox>(Resource.Id.cbRecordBiPot);
                        cbRecordBiPot.Checked = true;
                    }
                }
            }

            // Writes the result to both the editor field and the method so the two agree
            // afterwards.
            ExtraValueMsk = msk;
            AppSession.MethodForEditor.ExtraValueMsk = ExtraValueMsk;
        }

        /// <summary>
        /// Checkbox handler for the record-extra-data options. It first rebuilds the method's mask
        /// from all checkboxes, then validates, but only when the change came from the user and not
        /// from loading a method.
        /// </summary>
        private void RecordExtraDataOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            RecordExtraDataToMethod();

            if (!MethodLoading)
            {
                ValidateMethod();
            }
        }

        /// <summary>
        /// Builds the mask from scratch out of the checkbox states, with no capability filtering;
        /// that filtering is done in VerifyMultipleExtraValuesSupport. For SquareWave, the mask
        /// starts as Forward|Reverse when MeasureIForwardReverse is set, and otherwise stays 0,
        /// because the field was just cleared. Example: SquareWave with MeasureIForwardReverse true
        /// and only cbRecordAux checked gives Forward|Reverse|AuxInput.
        /// </summary>
        private void RecordExtraDataToMethod()
        {
            // Cleared first so that unchecked boxes drop their flags instead of lingering from an
            // earlier mask.
            ExtraValueMsk = 0;

            if (AppSession.MethodForEditor is SquareWave)
            {
                var meth = (SquareWave)AppSession.MethodForEditor;
                ExtraValueMsk = meth.MeasureIForwardReverse ? ExtraValueMask.Forward | ExtraValueMask.Reverse : ExtraValueMsk;
            }

            if (CbRecordAux.Checked)
            {
                ExtraValueMsk |= ExtraValueMask.AuxInput;
            }
            if (CbRecordCE.Checked)
            {
                ExtraValueMsk |= ExtraValueMask.CEPotential;
            }
            if (CbRecordBiPot.Checked)
            {
                ExtraValueMsk |= ExtraValueMask.BipotWE;
            }
            // The RE and iWE options are read here, although the verify pass above never restores
            // them.
            if (CbRecordRE.Checked)
            {
                ExtraValueMsk |= ExtraValueMask.PotentialExtraRE;
            }
            if (CbRecordiWE.Checked)
            {
                ExtraValueMsk |= ExtraValueMask.CurrentExtraWE;
            }

            // The method's mask is replaced on every call, and the field is the single source for
            // it.
            AppSession.MethodForEditor.ExtraValueMsk = ExtraValueMsk;
        }

        /// <summary>
        /// Applies a newly chosen current range only when the edited method is
        /// OpenCircuitPotentiometry; for any other method the event is ignored. The chained
        /// assignment gives the method and the AppliedCurrentRange field the same value.
        /// </summary>
        private void RecordExtraValueiWECRChanged(object sender, CurrentRange e)
        {
            if (AppSession.MethodForEditor is OpenCircuitPotentiometry)
            {
                ((OpenCircuitPotentiometry)AppSession.MethodForEditor).AppliedCurrentRange = AppliedCurrentRange = e;
                if (!MethodLoading)
                {
                    ValidateMethod();
                }
            }
        }

        #endregion RecordExtraValues


        #region Bipot Settings
        /// <summary>
        /// Shows the bipot section only when a device is connected, the app is in Scientific mode,
        /// capabilities are known and report a bipot, and either no method is loaded yet or the
        /// device supports BipotWE for the loaded method. When the section is shown, the inner
        /// group reopens only if its title still starts with "-", meaning it was left expanded. A
        /// title starting with "+" leaves the group as it was. When the section is hidden, both the
        /// section and the group are set to Gone.
        /// </summary>
        public void ShowHideBiPotSettings()
        {
            var bipotSettings = FindViewById<LinearLayout>(Resource.Id.biPotSettings);
            var bipotSettingsGroup = FindViewById<LinearLayout>(Resource.Id.secondaryWESettingsGroup);
            var bipotSettingsTitle = (TextView)FindViewById(Resource.Id.biPotSettingsTitle);


            // The Capabilities null check comes before BiPotPresent and GetSupportedExtraValues,
            // and the && operator stops evaluation there when no capabilities are known.
            if (AppSession.IsConnected && AppSession.AppMode == enumAppMode.Scientific && AppSession.Capabilities != null && AppSession.Capabilities.BiPotPresent && (AppSession.MethodForEditor == null || (AppSession.MethodForEditor != null && AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor).HasFlag(ExtraValueMask.BipotWE))))
            {
                bipotSettings.Visibility = ViewStates.Visible;
                if (bipotSettingsTitle.Text.StartsWith("-"))
                {
                    bipotSettingsGroup.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                bipotSettings.Visibility = ViewStates.Gone;
                bipotSettingsGroup.Visibility = ViewStates.Gone;
            }
        }
        #endregion Bipot Settings


        #region Multiplexer Settings
        /// <summary>
        /// Recreates one checkbox per configured multiplexer channel, labelled from "Channel 1".
        /// Each starts disabled and unchecked with the change handler attached. The boxes are
        /// enabled only when the multiplexer is enabled in settings and a multiplexer mode other
        /// than No_Multiplexer is selected. The method's UseMuxChannel flags are then copied onto
        /// the boxes by index, so Channel 1 maps to UseMuxChannel[0]. Example: with 8 configured
        /// channels and a 16-entry array, entries 8 to 15 are set to false in the method.
        /// Validation follows unless a method is loading.
        /// </summary>
        public void CreateMultiplexerChannelsChkBoxes()
        {
            var med = AppSession.MethodForEditor;
            LinearLayout llMuxChannelsCheckBoxes = FindViewById<LinearLayout>(Resource.Id.lLayoutMuxChannelsCheckBoxes);
            // Old checkboxes are removed from the layout before the list is replaced, so repeated
            // calls do not stack duplicate rows.
            llMuxChannelsCheckBoxes.RemoveAllViews();
            if (ListMuxChannelCheckBoxes != null)
            {
                ListMuxChannelCheckBoxes = null;
            }
            ListMuxChannelCheckBoxes = new List<CheckBox>();

            // The loop runs from 1 to MultiplexerChannels inclusive. With zero channels, no boxes
            // are created and every UseMuxChannel entry is cleared below.
            for (int i = 1; i <= AppSession.Settings.MultiplexerChannels; i++)
            {
                CheckBox cb = new CheckBox(this);
                cb.Enabled = false;
                cb.Checked = false;
                cb.CheckedChange += MultiPlexerChannelCheckBoxOnCheckedChange;

                cb.Text = "Channel " + i.ToString();
                ListMuxChannelCheckBoxes.Add(cb);
                ViewGroup.LayoutParams lp = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                llMuxChannelsCheckBoxes.AddView(cb, lp);
            }

            //Set checkboxes to true if checked in method
            if (AppSession.Settings.MultiplexerEnabled)
            {
                if (MultiPlexerSetting == enumMultiplexerSetting.No_Multiplexer)
                {
                    // The ignore flag is raised only for the duration of the enable loop and
                    // lowered right after it.
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;
                    foreach (var chkbox in ListMuxChannelCheckBoxes)
                    {
                        chkbox.Enabled = false;
                    }
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;
                }
                else
                {
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;
                    foreach (var chkbox in ListMuxChannelCheckBoxes)
                    {
                        chkbox.Enabled = true;
                    }
                    IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;
                }
            }

            // The loop walks the method's array, not the checkbox list, so array entries with no
            // matching box are reached too.
            for (int i = 0; i < med.UseMuxChannel.Length; i++)
            {
                if (i < ListMuxChannelCheckBoxes.Count)
                {
                    //Do not want to trigger the cbCheckedChange event
                    ListMuxChannelCheckBoxes[i].CheckedChange -= MultiPlexerChannelCheckBoxOnCheckedChange;
                    ListMuxChannelCheckBoxes[i].Checked = med.UseMuxChannel[i];
                    // The handler is reattached, so later taps by the user are handled again.
                    ListMuxChannelCheckBoxes[i].CheckedChange += MultiPlexerChannelCheckBoxOnCheckedChange;
                }
                else
                {
                    // Clears a channel beyond the configured count, so the method never keeps a
                    // channel that has no checkbox in the UI.
                    AppSession.MethodForEditor.UseMuxChannel[i] = false;
                }
            }
            if (!MethodLoading)
            {
                ValidateMethod();
            }
        }

        /// <summary>
        /// Shows the multiplexer section when the multiplexer is enabled in settings and rebuilds
        /// its channel boxes; otherwise it hides the section and its group. Alternating mode is
        /// allowed only for AmperometricDetection and Potentiometry. For other methods, a selected
        /// Alternating radio is moved to No multiplexer before the radio is disabled. The invert
        /// button and the intelligent-multiplexer panel are then refreshed to match.
        /// </summary>
        public void ShowHideMultiplexerSettings()
        {
            var multiplexerSettings = FindViewById<LinearLayout>(Resource.Id.multiplexerSettings);
            var multiplexerSettingsGroup = FindViewById<LinearLayout>(Resource.Id.multiplexerSettingsGroup);
            var multiSettingsTitle = (TextView)this.FindViewById(Resource.Id.multiplexerSettingsTitle);

            if (AppSession.Settings.MultiplexerEnabled)
            {
                multiplexerSettings.Visibility = ViewStates.Visible;
                // Uses the "+"/"-" title prefix set by the collapse handler to reopen the group
                // only if it was left expanded.
                if (multiSettingsTitle.Text.StartsWith("-"))
                {
                    multiplexerSettingsGroup.Visibility = ViewStates.Visible;
                }
                CreateMultiplexerChannelsChkBoxes();
            }
            else
            {
                multiplexerSettings.Visibility = ViewStates.Gone;
                multiplexerSettingsGroup.Visibility = ViewStates.Gone;
            }

            if (!(AppSession.MethodForEditor is AmperometricDetection || AppSession.MethodForEditor is Potentiometry))
            {
                if (RadioAlternating.Checked)
                {
                    // Switches the selection before Alternating is disabled, so a disabled option
                    // does not stay selected.
                    RadioNoMultiplexer.Checked = true;
                }
                RadioAlternating.Enabled = false;
            }
            else
            {
                RadioAlternating.Enabled = true;
            }

            // Called after any radio change above, so the button reflects the final multiplexer
            // mode.
            ResetBtnInvertMultiplexerChannels();

            // The panel shows for multiplexer model 2, or when the connected device reports
            // protocol-type multiplexing. When Comm is null, the ?. chain yields null, the
            // comparison is false, and only the model check counts.
            if (AppSession.Settings.MultiplexerModel == 2 || AppSession.Comm?.Capabilities.MuxType == MuxType.Protocol)
                FindViewById<ViewGroup>(Resource.Id.intelligentMultiplexeSettings).Visibility = ViewStates.Visible;
            else
                FindViewById<ViewGroup>(Resource.Id.intelligentMultiplexeSettings).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The invert button is usable only in Consecutive mode. Its background drawable is swapped
        /// together with Enabled, so its look matches its state.
        /// </summary>
        public void ResetBtnInvertMultiplexerChannels()
        {
            if (RadioConsecutive.Checked)
            {
                BtnInvertMultiplexerChannels.Enabled = true;
                BtnInvertMultiplexerChannels.SetBackgroundResource(Resource.Drawable.invert_round_button_states_unsel);
            }
            else
            {
                BtnInvertMultiplexerChannels.Enabled = false;
                BtnInvertMultiplexerChannels.SetBackgroundResource(Resource.Drawable.invert_round_button_states_disabled);
            }
        }
        #endregion Multiplexer Settings


        #region Stirrer Settings
        /// <summary>
        /// Shows the stirrer section when the stirrer is enabled in settings. The group reopens
        /// only if its title starts with "-"; otherwise both the section and the group are set to
        /// Gone.
        /// </summary>
        public void ShowHideStirrerSettings()
        {
            var stirrerSettings = FindViewById<LinearLayout>(Resource.Id.stirrerSettings);
            var stirrerSettingsGroup = FindViewById<LinearLayout>(Resource.Id.stirrerSettingsGroup);
            var stirrerSettingsTitle = (TextView)this.FindViewById(Resource.Id.stirrerSettingsTitle);

            if (AppSession.Settings.StirrerEnabled)
            {
                stirrerSettings.Visibility = ViewStates.Visible;
                if (stirrerSettingsTitle.Text.StartsWith("-"))
                {
                    stirrerSettingsGroup.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                stirrerSettings.Visibility = ViewStates.Gone;
                stirrerSettingsGroup.Visibility = ViewStates.Gone;
            }
        }
        #endregion Stirrer Settings


        #region Peak Settings

        /// <summary>
        /// Peak settings are hidden for impedimetric and potentiometry methods and shown for all
        /// others. UpdatePeakLabelsUI(true) runs before the prefix test, and that test reads the
        /// PeakSettingsTitle member rather than looking the view up.
        /// </summary>
        public void ShowHidePeakSettings()
        {
            var peakSettings = FindViewById<LinearLayout>(Resource.Id.peakSettings);
            var peakSettingsGroup = FindViewById<LinearLayout>(Resource.Id.peakSettingsGroup);

            if (!(AppSession.MethodForEditor is ImpedimetricMethodBase || AppSession.MethodForEditor is Potentiometry))
            {
                peakSettings.Visibility = ViewStates.Visible;
                UpdatePeakLabelsUI(true);

                if (PeakSettingsTitle.Text.StartsWith("-"))
                {
                    peakSettingsGroup.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                peakSettings.Visibility = ViewStates.Gone;
                peakSettingsGroup.Visibility = ViewStates.Gone;
            }
        }

        #endregion Peak Settings


        #region Collapsible Settings

        /// <summary>
        /// Every collapse handler below follows the same pattern. While the main activity's
        /// select-mode menu is open, a tap only closes that menu and does not toggle the section.
        /// Otherwise the group's visibility is flipped and the title prefix is switched between "+"
        /// (collapsed) and "-" (expanded). The show/hide routines rely on that prefix.
        /// </summary>
        private void GeneralSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout generalSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.generalSettingsGroup);
                TextView generalSettingsTitle = (TextView)this.FindViewById(Resource.Id.generalSettingsTitle);
                if (generalSettingsGroup.Visibility == ViewStates.Visible)
                {
                    generalSettingsGroup.Visibility = ViewStates.Gone;
                    generalSettingsTitle.Text = "+ General settings";
                }
                else
                {
                    generalSettingsGroup.Visibility = ViewStates.Visible;
                    generalSettingsTitle.Text = "- General settings";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern for the pretreatment group and its title.
        /// </summary>
        private void PretreatmentSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout pretreatmentSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.pretreatmentSettingsGroup);
                TextView pretreatmentSettingsTitle = (TextView)this.FindViewById(Resource.Id.pretreatmentSettingsTitle);
                if (pretreatmentSettingsGroup.Visibility == ViewStates.Visible)
                {
                    pretreatmentSettingsGroup.Visibility = ViewStates.Gone;
                    pretreatmentSettingsTitle.Text = "+ Pretreatment settings";
                }
                else
                {
                    pretreatmentSettingsGroup.Visibility = ViewStates.Visible;
                    pretreatmentSettingsTitle.Text = "- Pretreatment settings";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern. The title is built from the edited method's ToString, so it names
        /// the current technique.
        /// </summary>
        private void TechniqueSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout techniqueSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.techniqueSettingsGroup);
                TextView techniqueSettingsTitle = (TextView)this.FindViewById(Resource.Id.techniqueSettingsTitle);
                if (techniqueSettingsGroup.Visibility == ViewStates.Visible)
                {
                    techniqueSettingsGroup.Visibility = ViewStates.Gone;
                    techniqueSettingsTitle.Text = "+ " + AppSession.MethodForEditor.ToString() + " settings";
                }
                else
                {
                    techniqueSettingsGroup.Visibility = ViewStates.Visible;
                    techniqueSettingsTitle.Text = "- " + AppSession.MethodForEditor.ToString() + " settings";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern for the record-additional-data checkbox group.
        /// </summary>
        private void RecordExtraDataSettingsTitleOnClick(object sender, EventArgs e)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout recordExtraDataSettinggsGroup = (LinearLayout)this.FindViewById(Resource.Id.cbRecordExtraDataGroup);
                TextView recordExtraDataSettingsTitle = (TextView)this.FindViewById(Resource.Id.recordExtraDataSettingsTitle);
                if (recordExtraDataSettinggsGroup.Visibility == ViewStates.Visible)
                {
                    recordExtraDataSettinggsGroup.Visibility = ViewStates.Gone;
                    recordExtraDataSettingsTitle.Text = "+ Record additional data";
                }
                else
                {
                    recordExtraDataSettinggsGroup.Visibility = ViewStates.Visible;
                    recordExtraDataSettingsTitle.Text = "- Record additional data";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern for the on-device storage group.
        /// </summary>
        private void DeviceStorageTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout deviceStorageGroup = (LinearLayout)this.FindViewById(Resource.Id.deviceStorageGroup);
                TextView deviceStorageTitle = (TextView)this.FindViewById(Resource.Id.deviceStorageTitle);
                if (deviceStorageGroup.Visibility == ViewStates.Visible)
                {
                    deviceStorageGroup.Visibility = ViewStates.Gone;
                    deviceStorageTitle.Text = "+ On-device storage";
                }
                else
                {
                    deviceStorageGroup.Visibility = ViewStates.Visible;
                    deviceStorageTitle.Text = "- On-device storage";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern for the post-measurement group.
        /// </summary>
        private void PostmeasurementSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout postmeasurementSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.postmeasurementSettingsGroup);
                TextView postmeasurementSettingsTitle = (TextView)this.FindViewById(Resource.Id.postmeasurementSettingsTitle);
                if (postmeasurementSettingsGroup.Visibility == ViewStates.Visible)
                {
                    postmeasurementSettingsGroup.Visibility = ViewStates.Gone;
                    postmeasurementSettingsTitle.Text = "+ Post measurement settings";
                }
                else
                {
                    postmeasurementSettingsGroup.Visibility = ViewStates.Visible;
                    postmeasurementSettingsTitle.Text = "- Post measurement settings";
                }
            }
        }

        /// <summary>
        /// Toggles the peak group but sets no title text here. UpdatePeakLabelsUI is passed true
        /// when the group collapses and false when it expands.
        /// </summary>
        private void PeakSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout peakSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.peakSettingsGroup);

                if (peakSettingsGroup.Visibility == ViewStates.Visible)
                {
                    peakSettingsGroup.Visibility = ViewStates.Gone;
                    UpdatePeakLabelsUI(true);
                }
                else
                {
                    peakSettingsGroup.Visibility = ViewStates.Visible;
                    UpdatePeakLabelsUI(false);
                }
            }
        }

        /// <summary>
        /// Same toggle pattern for the stirrer group, whose prefix ShowHideStirrerSettings reads.
        /// </summary>
        private void StirrerSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout stirrerSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.stirrerSettingsGroup);
                TextView stirrerSettingsTitle = (TextView)this.FindViewById(Resource.Id.stirrerSettingsTitle);
                if (stirrerSettingsGroup.Visibility == ViewStates.Visible)
                {
                    stirrerSettingsGroup.Visibility = ViewStates.Gone;
                    stirrerSettingsTitle.Text = "+ Stirrer settings";
                }
                else
                {
                    stirrerSettingsGroup.Visibility = ViewStates.Visible;
                    stirrerSettingsTitle.Text = "- Stirrer settings";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern. The group toggled here is the secondary WE group that
        /// ShowHideBiPotSettings reopens.
        /// </summary>
        private void BipotSettingsTitleOnClick(object sender, EventArgs e)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout secondaryWESettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.secondaryWESettingsGroup);
                TextView biPotSettingsTitle = (TextView)this.FindViewById(Resource.Id.biPotSettingsTitle);
                if (secondaryWESettingsGroup.Visibility == ViewStates.Visible)
                {
                    secondaryWESettingsGroup.Visibility = ViewStates.Gone;
                    biPotSettingsTitle.Text = "+ BiPot settings";
                }
                else
                {
                    secondaryWESettingsGroup.Visibility = ViewStates.Visible;
                    biPotSettingsTitle.Text = "- BiPot settings";
                }
            }
        }

        /// <summary>
        /// Same toggle pattern for the multiplexer group, whose prefix ShowHideMultiplexerSettings
        /// reads.
        /// </summary>
        private void MultiplexerSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
            }
            else
            {
                LinearLayout multiplexerSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.multiplexerSettingsGroup);
                TextView multiplexerSettingsTitle = (TextView)this.FindViewById(Resource.Id.multiplexerSettingsTitle);
                if (multiplexerSettingsGroup.Visibility == ViewStates.Visible)
                {
                    multiplexerSettingsGroup.Visibility = ViewStates.Gone;
                    multiplexerSettingsTitle.Text = "+ Multiplexer settings";
                }
                else
                {
                    multiplexerSettingsGroup.Visibility = ViewStates.Visible;
                    multiplexerSettingsTitle.Text = "- Multiplexer settings";
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one does not check the select-mode menu and always
        /// toggles.
        /// </summary>
        private void AnalysisSettingsTitleOnClick(object sender, EventArgs eventArgs)
        {
            LinearLayout analysisSettingsGroup = (LinearLayout)this.FindViewById(Resource.Id.analysisSettingsGroup);
            TextView analysisSettingsTitle = (TextView)this.FindViewById(Resource.Id.analysisSettingsTitle);
            if (analysisSettingsGroup.Visibility == ViewStates.Visible)
            {
                analysisSettingsGroup.Visibility = ViewStates.Gone;
                analysisSettingsTitle.Text = "+ Analysis settings";
            }
            else
            {
                analysisSettingsGroup.Visibility = ViewStates.Visible;
                analysisSettingsTitle.Text = "- Analysis settings";
            }
        }

        #endregion Collapsible Settings

        #region Help button
        /// <summary>
        /// Acts only on the touch-up action, so one tap opens help once. If the help folder exists
        /// under the current directory, the selected technique is mapped to a page name, the full
        /// path is stored in AppSession.HelpFileToLoad, and then the help viewer is started. A
        /// technique with no matching case leaves the name empty, so the stored path ends at the
        /// help folder. If the folder is missing, only a long toast is shown.
        /// </summary>
        private void BtnHelpOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                var path = AppSession.CurrentDirectory;
                if (System.IO.Directory.Exists(path + "/PSTouch_help"))
                {
                    string methodHelpFileName = "";
                    switch (SelectedTechnique)
                    {
                        case AppSession.TechniqueIds.ACVoltammetry:
                            methodHelpFileName = "acvoltammetryacv.htm";
                            break;

                        case AppSession.TechniqueIds.AmperometricDetection:
                            methodHelpFileName = "chronoamperometryca.htm";
                            break;

                        case AppSession.TechniqueIds.ChronoPotStripping:
                            methodHelpFileName = "chronopotentiometricstrippingscp.htm";
                            break;

                        case AppSession.TechniqueIds.CyclicVoltammetry:
                            methodHelpFileName = "cyclicvoltammetrycv.htm";
                            break;

                        case AppSession.TechniqueIds.DifferentialPulse:
                            methodHelpFileName = "differentialpulsevoltammetrydpv.htm";
                            break;

                        case AppSession.TechniqueIds.FastAmperometry:
                            methodHelpFileName = "fastamperometryfam.htm";
                            break;

                        case AppSession.TechniqueIds.LinearSweep:
                            methodHelpFileName = "linearsweepvoltammetrylsv.htm";
                            break;

                        case AppSession.TechniqueIds.MultiplePulseAmperometry:
                            methodHelpFileName = "multiplepulseamperometrympad.htm";
                            break;

                        case AppSession.TechniqueIds.MultistepAmperometry:
                            methodHelpFileName = "multistepamperometryma.htm";
                            break;

                        case AppSession.TechniqueIds.MultistepPotentiometry:
                            methodHelpFileName = "multisteppotentiometrymp.htm";
                            break;

                        case AppSession.TechniqueIds.NormalPulse:
                            methodHelpFileName = "normalpulsevoltammetrynpv.htm";
                            break;

                        case AppSession.TechniqueIds.Potentiometry:
                            methodHelpFileName = "chronopotentiometrycp.htm";
                            break;

                        case AppSession.TechniqueIds.PulsedAmpDetection:
                            methodHelpFileName = "pulsedamperometricdetectionpad.htm";
                            break;

                        case AppSession.TechniqueIds.SquareWave:
                            methodHelpFileName = "squarewavevoltammetryswv.htm";
                            break;

                        // Both impedimetric technique IDs share one help page.
                        case AppSession.TechniqueIds.ImpedimetricMethod:
                        case AppSession.TechniqueIds.ImpedimetricGstatMethod:
                            methodHelpFileName = "electrochemicalimpedancespectroscopy.htm";
                            break;

                        case AppSession.TechniqueIds.MixedMode:
                            methodHelpFileName = "mixedmodemm.htm";
                            break;

                        case AppSession.TechniqueIds.FastCyclicVoltammetry:
                            methodHelpFileName = "fastcyclicvoltammetryfcv.htm";
                            break;

                        case AppSession.TechniqueIds.LinearSweepPotentiometry:
                            methodHelpFileName = "linearsweeppotentiometrylsp.htm";
                            break;
                    }

                    // The path is stored before the activity starts, so it is already in place
                    // when the viewer is created.
                    AppSession.HelpFileToLoad = path + "/PSTouch_help/" + methodHelpFileName;
                    Intent i = new Intent(this, typeof(HelpViewerActivity));
                    StartActivity(i);

                }
                else
                {
                    Toast.MakeText(this, "PStouch help files could not be found and may have been removed, please reinstall PStouch.", ToastLength.Long).Show();
                }
            }
        }

        #endregion
    }
}
#pragma warning restore 1591
