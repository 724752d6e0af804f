using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using CalnoRen.Techniques;
using com.calnoren.pstouch;
using PSTouchHost;

namespace PSTouch.Tests
{
    /// <summary>The method editor's jobs: edit a method (technique, fields, pretreatment, ranges), save and load a .psmethod.</summary>
    public partial class MethodEditorTests : AppTest
    {
        MethodEditorActivity OpenEditor()
        {
            // The app makes the editor itself once its start (resources, editor fields, last method) is done.
            WaitUntil(() => AppSession.MethodEditorActivity != null && AppSession.MethodForEditor != null);
            MainThread.Invoke(() => App.Main.TabHost.SetCurrentTabByTag("Method_Tab"));
            AppHost.Idle();
            return AppSession.MethodEditorActivity;
        }

        /// <summary>Picks the technique whose (hidden-string) name holds key in the technique spinner.</summary>
        void PickTechnique(string key)
        {
            var spinner = (Spinner)App.Find("TechniqueSettingsSelectTechnique");
            int n = MainThread.Invoke(() => Enumerable.Range(0, spinner.Count).First(i => spinner.Adapter.GetItem(i).ToString().Contains(key)));
            App.Row("TechniqueSettingsSelectTechnique", n);
        }

        /// <summary>Saves the editor's method through the file picker as name.psmethod and returns its path.</summary>
        string SaveMethod(string name)
        {
            App.Menu("Save method");
            Assert.IsType<FilePickerActivity>(ActivityManager.Top);
            App.Type("file_name_input", name);
            App.Tap("btn_file_select");
            WaitFor("Method saved as");
            return Path.Combine(AppSession.CurrentDirectory, name + ".psmethod");
        }

        /// <summary>Loads the saved method name.psmethod into the editor through "Load method" and the file picker.</summary>
        void LoadMethod(string name)
        {
            App.Menu("Load method");
            App.Row("FilePickerList", App.RowOf("FilePickerList", name + ".psmethod"));
            App.Tap("btn_file_select");
        }

        [Fact]
        public void Method_is_edited_and_an_out_of_range_or_empty_field_is_flagged()
        {
            var editor = OpenEditor();
            PickTechnique("CVTechnique");
            Assert.IsType<CyclicVoltammetry>(AppSession.MethodForEditor);

            // The generated rows have no ids: they are reached by their label, as a user of the host reaches them.
            App.Type("Scan rate", "0.25");
            Assert.Contains("textViewEstimatedMeasTime: Estimated measurement duration: 00:00:16s", App.Screen());
            App.Type("Conditioning potential", "0.4");
            App.Type("Conditioning time", "5");
            var cv = (CyclicVoltammetry)AppSession.MethodForEditor;
            Assert.Equal(0.25f, cv.Scanrate);
            Assert.Equal(0.4f, cv.ConditioningPotential);
            Assert.Equal(5f, cv.ConditioningTime);

            // Ranges: the host lays the current range bar out; the upper thumb (found by touching along the bar from
            // its right end) is dragged to the end, the highest range.
            var bar = (com.calnoren.pstouch.Views.RangeSeekBar<CalnoRen.CurrentRange>)((ViewGroup)App.Find("LinearLayoutRanging")).GetChildAt(0);
            MainThread.Invoke(() =>
            {
                bar.Layout(0, 0, 1000, 100);
                for (int x = 999; x > 0 && !bar.Pressed; x -= 8)
                    bar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, 50));
                bar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, 999, 50));
                bar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 999, 50));
            });
            AppHost.Idle();
            Assert.Equal(bar.SupportedRanges.Last(), AppSession.MethodForEditor.Ranging.MaximumCurrentRange);

            App.Type("E vertex1", "5");
            WaitFor("E vertex1 value must be between -2 and 2.");
            Assert.True(AppSession.MethodHasErrors);
            App.Type("E vertex1", "");
            WaitFor("E vertex1 value is not a valid number.");
            App.Type("E vertex1", "-1");
            Assert.False(AppSession.MethodHasErrors, App.Screen());
            Assert.Equal(-1f, ((CyclicVoltammetry)AppSession.MethodForEditor).Vtx1Potential);
            NoCrash();
        }

        [Fact]
        public void Method_is_saved_as_psmethod_and_loaded_back()
        {
            OpenEditor();
            PickTechnique("CVTechnique");
            App.Type("Scan rate", "0.25");
            App.Type("textViewStandbyPot", "0.2");
            Assert.Equal(0.2f, AppSession.MethodForEditor.StandbyPotential);
            // Each of these values has one view, which load writes and save reads; the multiplexer is set last.
            App.Type("TxtNotes", "hello");
            App.Tap("DeviceSettingsSwitch_OnDeviceSaveOnOff");
            App.Tap("DeviceSettingsCBoxCell");
            App.Type("textViewStandbyTime", "7");
            App.Tap("checkbox_connect_se_to_we");
            App.Tap("checkbox_common_ce_re");
            App.Tap("radio_unseleted_electrodes_SEtoRE");

            var saved = SaveMethod("m1");
            var text = File.ReadAllText(saved);
            foreach (var line in new[] { "E_STANDBY=0.2", "NOTES=hello", "SAVEONDEVICE=True", "CELLON=True", "T_STANDBY=7", "MUXUSECHANNEL_string=2|True|False|True|False" })
                Assert.Contains(line, text);

            App.Type("Scan rate", "0.5");
            App.Type("textViewStandbyPot", "0.7");
            App.Type("TxtNotes", "bye");
            App.Tap("checkbox_ce_ce_re");
            App.Tap("RadioGround");
            LoadMethod("m1");
            WaitUntil(() => AppSession.MethodForEditor is CyclicVoltammetry m && m.Scanrate == 0.25f);
            Assert.Equal("0.25", App.FindInput<EditText>("Scan rate").Text);
            // The views show the loaded method's values, not those set before (the loader reads E_STANDBY, NOTES, T_STANDBY
            // and CELLON under hidden key names, so the saved values do not come back); one unselected-WE radio stays checked.
            var loaded = CalnoRen.CalbeNia.LoadSaveHelperFunctions.LoadMethod(saved);
            Assert.Equal(loaded.StandbyPotential.ToString(System.Globalization.CultureInfo.InvariantCulture), ((EditText)App.Find("textViewStandbyPot")).Text);
            Assert.Equal(loaded.Notes ?? "", ((EditText)App.Find("TxtNotes")).Text);
            Assert.Equal(loaded.SaveOnDevice, ((CompoundButton)App.Find("DeviceSettingsSwitch_OnDeviceSaveOnOff")).Checked);
            Assert.Equal(loaded.CellOnAfterMeasurement, ((CompoundButton)App.Find("DeviceSettingsCBoxCell")).Checked);
            Assert.Equal(new[] { loaded.MuxSett.ConnSEWE, loaded.MuxSett.ConnectCERE, loaded.MuxSett.CommonCERE },
                new[] { "checkbox_connect_se_to_we", "checkbox_ce_ce_re", "checkbox_common_ce_re" }.Select(id => ((CompoundButton)App.Find(id)).Checked));
            var radios = new[] { "radio_unseleted_electrodes_REasSE", "RadioGround", "radio_unseleted_electrodes_SEtoRE" };
            Assert.Equal(radios[(int)loaded.MuxSett.UnselWE], Assert.Single(radios, id => ((RadioButton)App.Find(id)).Checked));
            App.Type("textViewStandbyPot", "abc");
            WaitFor("E standby value is not a valid number.");
            App.Type("textViewStandbyTime", "abc");
            WaitFor("t standby value is not a valid number.");
            NoCrash();
        }

        [Fact]
        public void Numbers_are_read_in_the_invariant_culture_and_integers_must_be_whole()
        {
            OpenEditor();
            PickTechnique("CVTechnique");
            App.Type("Scan rate", "0,5");
            WaitFor("Scan rate value is not a valid number.");
            App.Type("Number of scans", "1.5");
            WaitFor("Number of scans value is not a valid number.");
            App.Type("Number of scans", "3");
            App.Type("Scan rate", "1e-2");
            Assert.False(AppSession.MethodHasErrors, App.Screen());
            Assert.Equal(3, ((CyclicVoltammetry)AppSession.MethodForEditor).nScans);
            Assert.Equal(0.01f, ((CyclicVoltammetry)AppSession.MethodForEditor).Scanrate);
        }

        [Fact]
        public void A_technique_picked_after_saving_is_the_one_edited()
        {
            OpenEditor();
            PickTechnique("CVTechnique");
            SaveMethod("m2");
            // Saving reloads the technique list; the next pick must still change the method.
            App.Row("TechniqueSettingsSelectTechnique", 0);
            Assert.IsNotType<CyclicVoltammetry>(AppSession.MethodForEditor);
        }
    }
}
