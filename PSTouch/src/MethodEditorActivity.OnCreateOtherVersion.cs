// Another version of MethodEditorActivity's OnCreate, with the usings its file had. It stays out of
// the build: the OnCreate in MethodEditorActivity.OnCreate.cs, which fits AppSession, is the one built.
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
using Android.Graphics.Drawables.Shapes;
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
using CalnoRen.Composites;
using CalnoRen.Techniques.Impedance;
using CalnoRen.Techniques.Impedance.Parsers;
using CalnoRen.Techniques;
using CalnoRen.Plottables;
using CalnoRen.Windows;
using CalnoRen.Comm;
using Plottables;
using Math = Java.Lang.Math;
using Application = Android.App.Application;
using CalnoRen.Techniques.Attributes;
using CalnoRen.Analysis;
using System.Runtime.CompilerServices;
using CalnoRen.Core.Analysis;
using CalnoRen.Reporting;
using Xamarin.Essentials;
using AndroidX.RecyclerView.Widget;
using CalnoRen.CalbeNia.Utils;
using static CalnoRen.Techniques.Attributes.ReversibleParameterAttribute;
using static CalnoRen.Method.EnabledFeatures;
using CalnoRen.Plottables.Serializable;
using pstouch.Droid;
using static Android.Content.Res.Resources;
using CalnoRen.CustomParameters;
using com.calnoren.pstouch.Controls.Spinner;
#endregion

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity
    {
        /// <summary>
        /// Builds the method editor screen from AppSession.MethodForEditor. It first makes sure a
        /// session and a method exist, then wires each section's views to the method, and ends by
        /// loading the method's values into the views. Because the method is async void, the await
        /// on session creation hands control back to Android until that task completes; every step
        /// after it runs only once a session exists.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            // The two range-bar handlers below check this flag and skip ValidateMethod while it is
            // true, so pushing the method's stored ranges into the bars during setup does not
            // trigger validation.
            MethodLoading = true;
            base.OnCreate(bundle);
            // AppSession.Instance is only created when missing, using the activity
            // Xamarin.Essentials reports as current. Every later line reads AppSession, so nothing
            // else may run before this await.
            if (AppSession.Instance == null)
            {
                await AppSession.CreateSessionAsync(Platform.CurrentActivity);
            }

            // The same two flags are passed as both value and mask, so only the fullscreen and
            // no-limits bits change and the window's other flags stay as they were.
            Window.SetFlags(WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.Fullscreen | WindowManagerFlags.LayoutNoLimits);

            // The content view has to be set before any FindViewById call below. Those calls look
            // views up in the inflated layout and would find nothing otherwise.
            SetContentView(2131492891);

            AppSession.ActivityMonitor.SetActiveActivity(this);

            // Retries loading at most five times: cntr runs 0 to 4, with a 500 ms sleep after each
            // LoadMethod call. If the method never appears, the calling thread waits about 2.5 s
            // before the fallback below.
            int cntr = 0;

            while (AppSession.MethodForEditor == null && cntr < 5)
            {
                //for some cases method is null when user click on the editor, forcefully reload the name
                AppSession.LoadMethod();
                System.Threading.Thread.Sleep(500);
                cntr++;
            }

            if (AppSession.MethodForEditor == null)
            {
                // Last resort after the retries: opens the method from the file named by
                // CurrentMethodName plus Method.FileExtension under BasePath. The rest of OnCreate
                // dereferences MethodForEditor without null checks.
                AppSession.MethodForEditor = AppSession.MethodManager.CreateOpenFromFile(BasePath.Combine(AppSession.CurrentMethodName + Method.FileExtension));
            }

            if (AppSession.Settings.CrashOccured)
            { //If App crashed during method edit, load the last edit state.
                AppSession.MessageService.UpdateStatusBarMessage("Previous session Crashed, prompting user to restore the last edited method.");
                ShowCrashedPopup();
            }

            // Read once here and used in two places: the Alternating check below, and
            // SetMultiPlexerSettings in the connected branch, which writes the possibly changed
            // value back to the method.
            MultiPlexerSetting = MuxTools.GetMultiPlexerSettings(AppSession.MethodForEditor);

            // Only Alternating combined with UseMuxChanOcp is changed. The editor switches to
            // No_Multiplexer, AlternatingOption becomes 0 and the channel mask is replaced by the
            // active channels from Settings.
            if (MultiPlexerSetting == enumMultiplexerSetting.Alternating && AppSession.MethodForEditor.UseMuxChanOcp())
            { //Disable Alternating for certain techniques
                MultiPlexerSetting = enumMultiplexerSetting.No_Multiplexer;
                AppSession.MethodForEditor.BLEMethodSettings.AlternatingOption = 0;
                AppSession.MethodForEditor.UseMuxChannel = AppSession.Settings.ActiveMuxChannels();
            }

            // This view is shown only when the capabilities report an embedded device and is
            // removed from layout otherwise.
            FindViewById<TextView>(2131296631).Visibility = AppSession.Capabilities.IsEmbedded ? ViewStates.Visible : ViewStates.Gone;

            ImgADILogo = (ImageView)FindViewById(2131296593);
            ImgADILogo.Click += ImgADILogoOnClick;

            // With no connection neither branch runs, so the logo keeps whatever visibility the
            // layout gives it.
            if (AppSession.IsConnected && AppSession.Capabilities.IsCurrentBooster) //if the current booster is present, disable the adi logo
            {
                DisplayADILogo(false);
            }
            else if (AppSession.IsConnected && !AppSession.Capabilities.IsCurrentBooster)
            {
                DisplayADILogo(true);
            }

            // edit title
            fileName = (TextView)FindViewById(2131296709);
            // Only the file name part of MethodFilename is shown; the folder is dropped.
            fileName.Text = System.IO.Path.GetFileName(AppSession.MethodForEditor.MethodFilename);

            // edit notes
            EditText txtNotes = base.FindViewById<EditText>(2131296711);
            // The notes are filled before the TextChanged handler is attached, so loading the
            // stored text does not call TxtNotesOnTextChanged.
            txtNotes.Text = AppSession.MethodForEditor.Notes;
            txtNotes.TextChanged += TxtNotesOnTextChanged;

            // edit technique
            TechniqueSpinner = (Spinner)FindViewById(2131296715);

            // Maps technique ids to display names. The spinner selection below looks names up
            // here, and a missing id throws into the catch block.
            _techniqueNames = new Dictionary<int, string>();
            fillTechniqueNames();

            // Spinner position e.Position indexes this list directly, so the order of the adds is
            // the order the handler assumes. Without galvanostat the ids are 0, 1, 3 to 12, 15,
            // 16, 17, 14, 18, 19, and position 12 gives id 15. With galvanostat, 13 sits at
            // position 12 and every later id moves one place down.
            SupportedTechniques = new List<int>();
            SupportedTechniques.Add(0);
            SupportedTechniques.Add(1);

            for (int i = 3; i <= 12; i++)
                SupportedTechniques.Add(i);

            if (AppSession.Capabilities.IsGalvanostat)
                SupportedTechniques.Add(13);

            SupportedTechniques.Add(15);
            SupportedTechniques.Add(16);
            SupportedTechniques.Add(17);
            SupportedTechniques.Add(14);
            SupportedTechniques.Add(18);
            SupportedTechniques.Add(19);

            // Adapter positions are used both here, to select the method's technique, and in the
            // ItemSelected handler, to index SupportedTechniques.
            TechniqueArrayAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedTechniqueNames());
            TechniqueSpinner.Adapter = TechniqueArrayAdapter;
            // Set before the initial selection. The ItemSelected handler below clears it on its
            // first call.
            IgnoreTechniqueSelected = true;

            try
            {
                // Chains three lookups: the method's Technique becomes an id via getTechniqueIds,
                // the id becomes a name via _techniqueNames, and the name becomes an adapter
                // position. An id missing from the dictionary throws and sends control to the
                // catch.
                TechniqueSpinner.SetSelection(TechniqueArrayAdapter.GetPosition(_techniqueNames[getTechniqueIds(AppSession.MethodForEditor.Technique)]));
            }
            catch (Exception)
            {
                // Falls back to the method's own name, which fillTechniqueNames uses as the value.
                foreach (KeyValuePair<int, string> supportedTechnique in _techniqueNames)
                {
                    // The loop does not stop at a match, so if several values equal the method's
                    // ToString the last one wins. If none matches, no selection is made here.
                    if (supportedTechnique.Value == AppSession.MethodForEditor.ToString())
                        TechniqueSpinner.SetSelection(TechniqueArrayAdapter.GetPosition(supportedTechnique.Value));
                }
            }

            // Attached after the initial SetSelection. Each choice sets SelectedTechnique from the
            // list above, reloads the method's values through LoadMethod(false) and refreshes the
            // view limits for the new technique.
            TechniqueSpinner.ItemSelected += (s, e) =>
            {
                IgnoreTechniqueSelected = false;
                AppSession.SelectedTechnique = SupportedTechniques[e.Position];
                LoadMethod(false);
                MethodEditorViewLimitsGroup.DisplayPsTechnique(AppSession.SelectedTechnique);
            };

            //edit current ranges

            RangeSeekBar = (Views.RangeSeekBar<CurrentRange>)FindViewById(2131296611);

            // A copy of the settings' list, so the removals below change only the editor's list.
            SupportedRanges = AppSession.Settings.SupportedCurrentRanges.ToList();
            if (AppSession.Capabilities.IsEmbedded)
            {
                // Relies on the enum's order: every range comparing at or below nA10 is dropped on
                // embedded devices. If the list starts nA1, nA10, nA100, the bar starts at nA100.
                SupportedRanges.RemoveAll(range => range <= CalnoRen.CurrentRange.CurrentRanges.nA10);
                // The notice shows until OK is pressed once. The flag is set and saved only in the
                // OK handler, and the dialog cannot be cancelled, so dismissing it any other way
                // is not possible.
                if (!AppSession.Settings.HideDeviceSettingsMessageShown)
                {
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("OK",
                        new EventHandler<DialogClickEventArgs>((o, eventArgs) =>
                    {
                        AppSession.Settings.HideDeviceSettingsMessageShown = true;
                        AppSession.Settings.Save();
                    }));
                    builder.SetMessage(GetString(2131951749));
                    builder.SetTitle(GetString(2131952521));
                    builder.Show();
                }
            }
            // Both filters run before SetRangeSource, so the bar only ever receives the trimmed
            // list. The index clamps below are taken against that trimmed count.
            SimplifyCurrentRanges();
            RemoveUnsupportedCR();
            RangeSeekBar.SetRangeSource(SupportedRanges);
            // GetEquivalentSupportedRange gives an index, and Math.Min caps it at the last entry.
            // With six ranges and an index of 8, the bar gets SupportedRanges[5], the highest
            // range left.
            RangeSeekBar.SetMinValue(SupportedRanges[Math.Min(AppSession.GetEquivalentSupportedRange(AppSession.MethodForEditor.MinCRapplied, AppSession.SelectedTechnique), SupportedRanges.Count - 1)]);
            RangeSeekBar.SetMaxValue(SupportedRanges[Math.Min(AppSession.GetEquivalentSupportedRange(AppSession.MethodForEditor.MaxCRapplied, AppSession.SelectedTechnique), SupportedRanges.Count - 1)]);
            // Writes both ends back to the method. ValidateMethod runs only once MethodLoading is
            // false, so the initial SetMinValue and SetMaxValue calls do not validate.
            RangeSeekBar.RangeSelectedChange += (min, max) =>
            {
                AppSession.MethodForEditor.MinCRapplied = min;
                AppSession.MethodForEditor.MaxCRapplied = max;
                if (!MethodLoading)
                    ValidateMethod();
            };

            // edit potential ranges
            RangeESeekBar = (Views.RangeSeekBar<PotentialRange>)FindViewById(2131296610);

            // Same pattern as the current ranges, starting from the list that includes Auto.
            SupportedERanges = AppSession.Settings.SupportedPotentialRangesWithAuto.ToList();
            if (AppSession.Capabilities.LowPotentialReference)
            {
                // A low potential reference drops every range below Nm100 but always keeps Auto,
                // even if Auto compares lower.
                SupportedERanges.RemoveAll(range => range < CalnoRen.PotentialRange.PotentialRanges.Nm100 && range != CalnoRen.PotentialRange.PotentialRanges.Auto);
            }
            SimplifyPotentialRanges();
            RemoveUnsupportedER();
            RangeESeekBar.SetRangeSource(SupportedERanges);
            // Clamped the same way as the current bar: an index past the end selects the last
            // potential range.
            RangeESeekBar.SetMinValue(SupportedERanges[Math.Min(AppSession.GetEquivalentSupportedRange(AppSession.MethodForEditor.MinERapplied, AppSession.SelectedTechnique), SupportedERanges.Count - 1)]);
            RangeESeekBar.SetMaxValue(SupportedERanges[Math.Min(AppSession.GetEquivalentSupportedRange(AppSession.MethodForEditor.MaxERapplied, AppSession.SelectedTechnique), SupportedERanges.Count - 1)]);
            RangeESeekBar.RangeSelectedChange += (min, max) =>
            {
                AppSession.MethodForEditor.MinERapplied = min;
                AppSession.MethodForEditor.MaxERapplied = max;
                if (!MethodLoading)
                    ValidateMethod();
            };

            // Each collapsible section follows this pattern: a header view gets a
            // CollapsibleButtonClickListener built with two LinearLayouts and a TextView of that
            // section. The same pattern repeats for the sections below.
            FindViewById(2131296912).SetOnClickListener(new CollapsibleButtonClickListener(this,
                FindViewById<LinearLayout>(2131296616),
                FindViewById<LinearLayout>(2131296617),
                FindViewById<TextView>(2131297096)));

            FindViewById(2131296930).SetOnClickListener(new CollapsibleButtonClickListener(this,
                FindViewById<LinearLayout>(2131296618),
                FindViewById<LinearLayout>(2131296619),
                FindViewById<TextView>(2131297099)));

            // edit scans
            if (MethodEditorDynamicallyGeneratedFields.AddDynamicallyGeneratedFields(this, AppSession.Settings.CultureInfo))
                LoadMethod(false); // re-load values from method after creating dynamic fields

            // edit technique settings
            var h = (Android.Widget.LinearLayout)FindViewById(2131296613);
            // The technique settings header, wired like the other collapsible sections.
            h.SetOnClickListener(new CollapsibleButtonClickListener(this,
                FindViewById<LinearLayout>(2131296614),
                FindViewById<LinearLayout>(2131296615),
                FindViewById<TextView>(2131297095)));

            // edit E Determination
            FindViewById(2131296914).SetOnClickListener(
                new CollapsibleButtonClickListener(this,
                FindViewById<LinearLayout>(2131296654),
                FindViewById<LinearLayout>(2131296655),
                FindViewById<TextView>(2131297097)));

            //edit peak determination
            //using staggered peak determination parameters from the peak processing option
            FindViewById(2131297268).SetOnClickListener(
                new CollapsibleButtonClickListener(this,
                FindViewById<LinearLayout>(2131296666),
                FindViewById<LinearLayout>(2131296667),
                FindViewById<TextView>(2131297108)));

            // SetOnClickListener keeps one listener per view, so this call replaces the listener
            // set on the same view a few lines above with an equal new one.
            FindViewById(2131296914).SetOnClickListener(
                new CollapsibleButtonClickListener(this,
                FindViewById<LinearLayout>(2131296654),
                FindViewById<LinearLayout>(2131296655),
                FindViewById<TextView>(2131297097)));

            //peak integration settings
            LinearLayout PeakIntegrationSettingsLabel = (LinearLayout)FindViewById(2131296915);

            // The listener object is held by the session's soft keyboard and shared across
            // activity instances. Every OnCreate points its fields at this activity's new views
            // before it is attached to the header.
            CollapsibleButtonClickListener intgPeakSettingsMethodEditorCollapseListener = ((pstouch.Droid.SoftKeyboard)AppSession.SoftKeyboard).IntgPeaklSettingsMethodEditorCollapseListener;
            intgPeakSettingsMethodEditorCollapseListener.CollapsibleContentLinearLayout = (LinearLayout)FindViewById(2131296657);
            intgPeakSettingsMethodEditorCollapseListener.CollapsibleActionableContentLinearLayout = (LinearLayout)FindViewById(2131296658);
            intgPeakSettingsMethodEditorCollapseListener.ExpandableUpDownTextView = (TextView)FindViewById(2131297098);
            intgPeakSettingsMethodEditorCollapseListener.CheckForMinWidthEnvelope = FindViewById<CheckBox>(2131296452);
            intgPeakSettingsMethodEditorCollapseListener.CheckForMinHeightEnvelope = FindViewById<CheckBox>(2131296454);
            intgPeakSettingsMethodEditorCollapseListener.EditTextForMinWidthEnvelope = FindViewById<EditText>(2131296708);
            intgPeakSettingsMethodEditorCollapseListener.EditTextForMinPeakHeightEnvelope = FindViewById<EditText>(2131296712);
            intgPeakSettingsMethodEditorCollapseListener.EditTextForSmoothLevelEnvelope = Spinner_smooth_level; //Spinner rather than EditText
            intgPeakSettingsMethodEditorCollapseListener.LabelForMinWidthEnvelope = (TextView)base.FindViewById(2131296675);
            intgPeakSettingsMethodEditorCollapseListener.LabelForMinPeakHeight = (TextView)base.FindViewById(2131296677);

            PeakIntegrationSettingsLabel.SetOnClickListener(intgPeakSettingsMethodEditorCollapseListener);

            // enable/disable stirrer
            SwitchStirrerOnOff = (Switch)FindViewById(2131296826);
            // Each switch change goes straight to the method's Stirrer flag, then
            // UpdateSwitchStirrerOnOff runs.
            SwitchStirrerOnOff.CheckedChange += (s, e) =>
            {
                AppSession.MethodForEditor.Stirrer = e.IsChecked;
                UpdateSwitchStirrerOnOff();
            };

            //RecordExtraDataGroup
            CbRecordAux = FindViewById<CheckBox>(2131296879);
            CbRecordCE = FindViewById<CheckBox>(2131296878);
            CbRecordBiPot = FindViewById<CheckBox>(2131296877);
            CbRecordRE = FindViewById<CheckBox>(2131296881);
            CbRecordiWE = FindViewById<CheckBox>(2131296880);

            SpRecordiWE = base.FindViewById<RangeSpinner>(Resource.Id.RecordExtraDataSettingsiWEspinner);

            // Eight fixed choices from nA10 to A1. The connected branch below picks one of them by
            // matching a CurrentRange.
            SpRecordiWE.Items = new List<ICodeEnum> { new CurrentRangeWrapper(CurrentRange.CurrentRanges.nA10),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.nA100),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.uA1),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.uA10),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.uA100),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.mA1),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.mA10),
                                                                new CurrentRangeWrapper(CurrentRange.CurrentRanges.A1)};
            // The CE and BiPot checkboxes share one visibility, set by whether the method supports
            // a counter electrode.
            CbRecordCE.Visibility = CbRecordBiPot.Visibility = AppSession.MethodForEditor.SupportsCounter ? ViewStates.Visible : ViewStates.Gone;

            // Everything in this branch talks to the connected instrument, and the else branch
            // only makes the iWE checkbox visible.
            if (AppSession.IsConnected)
            {
                // store for later in method record comParams for later use when multiple channels are enabled
                AppSession.Capabilities.MultiplexerImportantParams = new CustomParameterCollection();
                // The first filter passes no technique type and takes both multiplexer command
                // sets. The second passes the method's type and takes only Multiplex. Both add to
                // the same collection.
                foreach (CustomParameter customParameter in CustomParameter.FilterSupportedPSCommands(AppSession.PSTouch, true, true, null, new List<Firmware.CommandSets> { Firmware.CommandSets.FirmwareModeMultiplexer, Firmware.CommandSets.Multiplex }))
                    AppSession.Capabilities.MultiplexerImportantParams.Add(customParameter);

                foreach (CustomParameter customParameter in CustomParameter.FilterSupportedPSCommands(AppSession.PSTouch, true, true, AppSession.MethodForEditor.GetType(), new List<Firmware.CommandSets> { Firmware.CommandSets.Multiplex }))
                    AppSession.Capabilities.MultiplexerImportantParams.Add(customParameter);

                // Narrows the collection to the FirmwareModeMultiplexer set and calls
                // UpdateCameliaIndices on the result.
                CustomParameterCollection mux_params = AppSession.Capabilities.MultiplexerImportantParams.FilterByCommandSet(new List<Firmware.CommandSets> { Firmware.CommandSets.FirmwareModeMultiplexer }).UpdateCameliaIndices();

                //apply mux settings to
                MuxTools.SetMultiPlexerSettings(AppSession.MethodForEditor, MultiPlexerSetting);
                // Runs after SetMultiPlexerSettings so validation sees the multiplexer setting
                // that may have been changed above.
                AppSession.MethodForEditor.ValidateMethod();

                // The parameters are cached and registered with the client callbacks only when
                // there is more than one.
                if (mux_params.Count > 1)
                {
                    MethodEditorDynamicallyGeneratedFields._customParamsCache.AddRange(mux_params);
                    AppSession.Comm.ClientCallbacks.AddCustomParameterCachers(MethodEditorDynamicallyGeneratedFields._customParamsCache);
                }

                // Only devices reporting more than one iteration get the iteration parameter
                // cached and the field filled with the method's Nsequence. The parameter is added
                // only if the device supports INFD_nMax.
                if (AppSession.Capabilities.MaxNumIterations > 1)
                {
                    CustomParameter cp_iterations = AppSession.SupportedCustomParameters.GetFirstOrDefault(CustomParameter.ID.INFD_nMax);
                    if (cp_iterations != null)
                        MethodEditorDynamicallyGeneratedFields._customParamsCache.Add(cp_iterations);

                    EditText value_field = (EditText)base.FindViewById(2131296837);
                    value_field.Text = AppSession.MethodForEditor.Nsequence.ToString();
                }

                // need first row to select range for iWE from charts (i.e. currents that don't yet show up in mode-control values) - even if method does not record iWE
                CustomParameterCollection cp_list = CustomParameter.FilterSupportedPSCommands(AppSession.PSTouch, true, true, null, new List<Firmware.CommandSets> { Firmware.CommandSets.StateHandler });
                // Processes and advises the StateHandler parameters before the device cache is
                // read on the next lines.
                CustomParameter.Process_Advise(AppSession.Comm, cp_list, CustomParameterDirection.ToProcess | CustomParameterDirection.ToAdvise);

                CurrentRange cur_range;
                // The cached value is accepted only when clearing its lowest bit leaves zero, that
                // is when it is 0 or 1. A value of 1 gives 1 & ~1 = 0 and is used; a value of 2
                // stays 2 and falls back to the method's MinCRapplied.
                if (AppSession.Comm.DeviceCache.TryGetValue(CustomParameter.ID.GCELL_Irange.ToString(), out CustomValue cv) && ((int)cv.TryGetValue() & ~1) == 0)
                    cur_range = (CalnoRen.CurrentRange)cv.TryGetValue(); //within range
                else
                    cur_range = AppSession.MethodForEditor.MinCRapplied; //fallback and/or backward compatibility

                // Looks up the position of the chosen range among the eight iWE ranges; a range
                // not among them leaves the selection as it is.
                int idx = Array.FindIndex(SpRecordiWE.Items.ToArray(), range => ((CurrentRangeWrapper)range).Range == cur_range);
                // A negative idx means the range is not among the eight spinner items.
                if (idx >= 0)
                    SpRecordiWE.SelectedItem = SpRecordiWE.Items[idx];
            }
            else
            {
                CbRecordiWE.Visibility = ViewStates.Visible;
            }

            (FindViewById<TextView>(2131296898)).Text = "Stirrer";

            // Both calls run after the checkbox visibilities above are set and before the checkbox
            // handlers are attached.
            ShowHideDeviceStorageSettings();

            ShowHideRecordExtraDataSettings(true);

            // The label depends on the STAIRCASEDPV capability. The checkbox is enabled only when
            // the method supports iWE and the device's supported extra values include the E_WE
            // flag.
            string iweString = AppSession.HasCapability(Capability.STAIRCASEDPV) ? "Record iWE (when available)" : "Record iWE";
            base.FindViewById<TextView>(2131296882).Text = iweString;
            (CbRecordiWE).Enabled = AppSession.MethodForEditor.SupportsiWE && ((System.Enum)AppSession.Capabilities.GetSupportedExtraValues(AppSession.MethodForEditor)).HasFlag(ExtraValueMask.E_WE);

            // All five checkboxes share one handler. RecordExtraDataToMethod then writes their
            // current state to the method once, without waiting for a change.
            CbRecordAux.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordCE.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordBiPot.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordRE.CheckedChange += RecordExtraDataOnCheckedChange;
            CbRecordiWE.CheckedChange += RecordExtraDataOnCheckedChange;
            RecordExtraDataToMethod();

            AlternatingOptions AutoRangingGroup = new AlternatingOptions();
            // This call receives this activity twice along with four views found by id.
            AutoRangingGroup.SetContentView(this, FindViewById(2131296520), FindViewById(2131296519), this, FindViewById(2131296900), FindViewById(2131296752));

            // Enable ADC buffer by default, except for Sensit Mobile
            if (!AppSession.Capabilities.IsEmbedded && !AppSession.MethodForEditor.AppliedADCbuffer)
                AppSession.MethodForEditor.AppliedADCbuffer = true;

            // Determination
            Setup_E_DeterminationView();
            // The three determination views are set up before the determination radio button is
            // checked from the method's DeterminationType bits.
            Setup_I_DeterminationView();
            Setup_PeakDeterminationView();

            // Checked only when the Determination bit is set in the method's DeterminationType
            // flags.
            FindViewById<RadioButton>(2131296524).Checked = (AppSession.MethodForEditor.DeterminationType & Method.DeterminationTypes.Determination) != 0;

            // Multiplexer settings
            RadioNoMultiplexer = (RadioButton)FindViewById(2131296491);
            RadioNoMultiplexer.CheckedChange += RadioNoMultiplexerOnCheckedChange;

            RadioConsecutive = (RadioButton)FindViewById(2131296492);
            RadioConsecutive.CheckedChange += RadioConsecutiveOnCheckedChange;

            RadioAlternating = (RadioButton)FindViewById(2131296490);
            RadioAlternating.CheckedChange += RadioAlternatingOnCheckedChange;

            MuxSettingsCheckboxes = new List<CheckBox>();
            MuxUnselWERadio = new List<RadioButton>();
            // Set before the multiplexer views are built. The no-mux branch clears it again right
            // away.
            IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = true;

            // With mux support the group builds the channel views. A method with AddSetupOCP also
            // has alternating turned off and AlternatingOption reset to 0.
            if (AppSession.MethodForEditor.SupportsMux)
            {
                MultiPlexerMethodEditorGroup multiPlexerMethodEditorGroup = new MultiPlexerMethodEditorGroup();
                multiPlexerMethodEditorGroup.SetContextView(this, this, true);

                if (AppSession.MethodForEditor.AddSetupOCP)
                {
                    AppSession.MethodForEditor.SupportsAlternating = false;
                    AppSession.MethodForEditor.BLEMethodSettings.AlternatingOption = 0;
                }
            }
            else
            {
                // Without mux support the method is forced to no multiplexer. UseMuxChannel
                // becomes an all-false array with one entry per configured channel.
                IgnoreMultiPlexerChannelCheckBoxOnCheckedChange = false;
                AppSession.MethodForEditor.MultiplexerOption = 0;
                AppSession.MethodForEditor.UseMuxChannel = new bool[AppSession.Settings.MultiplexerChannels];

                // Checking this radio fires RadioNoMultiplexerOnCheckedChange if it was not
                // checked already, since that handler is attached above. The three radio rows and
                // three more views are then hidden.
                RadioNoMultiplexer.Checked = true;
                ((LinearLayout)RadioNoMultiplexer.Parent).Visibility = ViewStates.Gone;
                ((LinearLayout)RadioConsecutive.Parent).Visibility = ViewStates.Gone;
                ((LinearLayout)RadioAlternating.Parent).Visibility = ViewStates.Gone;
                base.FindViewById(2131296893).Visibility = ViewStates.Gone;
                base.FindViewById(2131296894).Visibility = ViewStates.Gone;
                base.FindViewById(2131296895).Visibility = ViewStates.Gone;
            }
            ValidateClipMinMaxPotential();
            // Biamperometry
            LinearLayout BiPotSection = (LinearLayout)FindViewById(2131296621);

            // The BiPot section is hidden when ranging is unsupported or the list is empty. The
            // spinner is filled only when a BiPot is present, so with ranging supported but no
            // BiPot the section stays visible and unfilled.
            SupportedBiPotRanges = AppSession.Settings.SupportedBiPotCurrentRanges.ToList();
            if (!AppSession.Capabilities.SupportsBipotRanging || SupportedBiPotRanges.Count == 0)
            {
                BiPotSection.Visibility = ViewStates.Gone;
            }
            else if (AppSession.Capabilities.BiPotPresent)
            {
                PopulateSpinnerWithRangeValues((Spinner)FindViewById(2131296620), SupportedBiPotRanges, AppSession.MethodForEditor.BiPotCR, OnSpinnerBiPotCRChanged);
            }

            BtnInvertMultiplexerChannels = (Button)FindViewById(2131296828);
            BtnInvertMultiplexerChannels.Click += (s, e) =>
            {
                // Flips each checkbox for the configured channel count. ListMuxChannelCheckBoxes
                // must hold at least that many entries, and each flip fires the checkbox's own
                // handler.
                for (int i = 0; i < AppSession.Settings.MultiplexerChannels; i++)
                    ListMuxChannelCheckBoxes[i].Checked = !ListMuxChannelCheckBoxes[i].Checked;
            };

            // BiPot potential

            SetBiPotPotential = (EditText)FindViewById(2131296452);
            // The field is filled only when the method has a BiPot potential; a null value leaves
            // it as the layout has it.
            if (AppSession.MethodForEditor.BiPotPotential.HasValue)
                ((TextView)SetBiPotPotential).Text = AppSession.MethodForEditor.BiPotPotential.Value.ToString();

            // The custom keyboard is built from the method's EditorCustomKeyboardElements only
            // once per session, while HasSoftKeyboardBeenCreated is false.
            if (!AppSession.SoftKeyboard.HasSoftKeyboardBeenCreated)
            {
                var material = (pstouch.Droid.OnScreenKeyboard)((pstouch.Droid.OnScreenKeyboard)AppSession.SoftKeyboard).GetFragmentViewFromHashMap(2131296429);
                material.CreateSoftKeyboardByMapping(AppSession.MethodForEditor.EditorCustomKeyboardElements);
            }

            ((TextView)SetBiPotPotential).TextChanged += OnSetBiPotPotentialTextChanged;
            SetBiPotPotentialValidation = (TextView)FindViewById(2131296453);

            BtnSetBiPotPotential = (Button)FindViewById(Resource.Id.TechniqueSettingsSetDCPotBtn);
            // Touch fires for every touch event on the button, such as down and up, not once per
            // click.
            BtnSetBiPotPotential.Touch += BtnSetBiPotPotentialOnClick;

            // BiPot potential mode

            if (AppSession.Capabilities.AllowVoltageOffset || AppSession.Capabilities.AllowFixedVoltage)
            {
                RadioOffsetPotential = (RadioButton)FindViewById(2131296484);
                RadioFixedPotential = (RadioButton)FindViewById(2131296480);

                int potentMode;
                // Both FixedVoltage and FixedVoltage_r2 map to the fixed radio, and every other
                // mode maps to the offset radio.
                if (AppSession.MethodForEditor.BipotModePS == Method.EnumCalnoRenBipotMode.FixedVoltage || AppSession.MethodForEditor.BipotModePS == Method.EnumCalnoRenBipotMode.FixedVoltage_r2)
                {
                    potentMode = ((View)RadioFixedPotential).Id;
                }
                else
                {
                    potentMode = ((View)RadioOffsetPotential).Id;
                };

                RadioGrpBiPotPotentialMode = (RadioGroup)FindViewById(2131296622);
                // The handler is attached before Check, so selecting the method's mode runs
                // OnRadioGrpBiPotPotentialModeChanged once. Any exception from Check is swallowed
                // and the group stays as it was.
                RadioGrpBiPotPotentialMode.CheckedChange += OnRadioGrpBiPotPotentialModeChanged;

                try
                {
                    RadioGrpBiPotPotentialMode.Check(potentMode);
                }
                catch
                {
                }
                // Each radio is shown only when its capability allows it, and the outer check
                // ensures at least one of them is allowed.
                RadioOffsetPotential.Visibility = AppSession.Capabilities.AllowVoltageOffset ? ViewStates.Visible : ViewStates.Gone;
                RadioFixedPotential.Visibility = AppSession.Capabilities.AllowFixedVoltage ? ViewStates.Visible : ViewStates.Gone;
            }

            //Smooth level drop down.
            ArrayAdapter adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.smooth_level, Android.Resource.Layout.SimpleSpinnerItem);
            Spinner spnr = (Spinner)FindViewById(2131296674);
            spnr.Adapter = adapter;
            // The method's SmoothLevel is used as the adapter position, so the resource array must
            // list the levels in index order.
            spnr.SetSelection(AppSession.MethodForEditor.Peaksettings.SmoothLevel);
            spnr.ItemSelected += (s, e) =>
            {
                // One event is skipped while IgnoreSmoothLevelSelected is true, and the flag is
                // then cleared. For example, if the flag is set, the first selection leaves
                // SmoothLevel unchanged and the next one writes its position.
                if (!IgnoreSmoothLevelSelected)
                {
                    AppSession.MethodForEditor.Peaksettings.SmoothLevel = ((Spinner)s).SelectedItemPosition;
                }
                IgnoreSmoothLevelSelected = false;
            };

            // Subscribes this activity to the session manager's MethodForMeasurementChanged event.
            AppSession.SessionManager.MethodForMeasurementChanged += SessionManager_MethodForMeasurementChanged;

            // AppMode 0 hides two views and any other mode shows them.
            if ((int)AppSession.AppMode == 0)
            {
                FindViewById(2131296567).Visibility = ViewStates.Gone;
                FindViewById(2131296568).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById(2131296567).Visibility = ViewStates.Visible;
                FindViewById(2131296568).Visibility = ViewStates.Visible;
            }

            // Loads the method's values into the views built above. The view limits are then shown
            // for the selected technique, and the limits checker is told the technique may have
            // changed.
            LoadMethod();
            //Set view limits for each technique
            MethodEditorViewLimitsGroup.DisplayPsTechnique(AppSession.SelectedTechnique);
            //To change options for limitsschecker. 
            AppSession.LimitsChecker.AppSessionSelectedTechniqueChanged();
        }
    }
}
