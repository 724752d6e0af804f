/*
 * Tests of the method editor tab. OpenEditor waits until the app has built the editor and its
 * method, then switches to the tab. PickTechnique chooses a technique from the spinner. Input
 * finds a generated field by its label, and Type types into it and then lets the host go idle, so
 * the app copies the value into AppSession.MethodForEditor before the test reads it. The tests
 * check the method's properties, the validation messages and MethodHasErrors, the current range
 * bar, and a save and reload of a .psmethod file.
 */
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
    /// <summary>The method editor's jobs (001-B): edit a method (technique, fields, pretreatment, ranges), save and load a .psmethod.</summary>
    public class MethodEditorTests : AppTest
    {
        const string Technique = "LinearLayout_TechniqueSettings", Pretreatment = "LinearLayout_PretreatmentSettings";

        MethodEditorActivity OpenEditor()
        {
            // The app makes the editor itself once its start (resources, editor fields, last method) is done.
            WaitUntil(() => AppSession.MethodEditorActivity != null && AppSession.MethodForEditor != null);
            // The tab switch runs on the main thread. Idle then lets the work it queues finish
            // before the editor is returned.
            MainThread.Invoke(() => App.Main.TabHost.SetCurrentTabByTag("Method_Tab"));
            AppHost.Idle();
            return AppSession.MethodEditorActivity;
        }

        /// <summary>Picks the technique whose (hidden-string) name holds key in the technique spinner.</summary>
        void PickTechnique(string key)
        {
            var spinner = (Spinner)App.Find("TechniqueSettingsSelectTechnique");
            // Reads the adapter on the main thread and takes the first item whose text contains
            // key; if none does, First throws.
            int n = MainThread.Invoke(() => Enumerable.Range(0, spinner.Count).First(i => spinner.Adapter.GetItem(i).ToString().Contains(key)));
            App.Row("TechniqueSettingsSelectTechnique", n);
        }

        /// <summary>The input of the generated row labelled label (rows and their validation rows alternate).</summary>
        View Input(string layout, string label) => MainThread.Invoke(() =>
        {
            var l = (LinearLayout)App.Find(layout);
            // Steps by two because each field row is followed by its validation row. In a field
            // row, child 0 holds the label and child 1 holds the input.
            for (int i = 0; i < l.ChildCount; i += 2)
            {
                var row = (LinearLayout)l.GetChildAt(i);
                if (((LinearLayout)row.GetChildAt(0)).GetChildAt(0) is TextView t && t.Text == label)
                    return ((LinearLayout)row.GetChildAt(1)).GetChildAt(0);
            }
            // An unknown label, or a label that does not match exactly, throws from inside the
            // main-thread call.
            throw new ArgumentException("no row " + label);
        });

        void Type(string layout, string label, string text)
        {
            var field = (EditText)Input(layout, label);
            // The typing runs on the main thread, and Idle lets the editor's handling of the
            // change finish before the method is read.
            MainThread.Invoke(() => field.Type(text));
            AppHost.Idle();
        }

        [Fact]
        public void Method_is_edited_and_an_out_of_range_or_empty_field_is_flagged()
        {
            var editor = OpenEditor();
            PickTechnique("CVTechnique");
            Assert.IsType<CyclicVoltammetry>(AppSession.MethodForEditor);

            Type(Technique, "Scan rate", "0.25");
            Type(Pretreatment, "Conditioning potential", "0.4");
            Type(Pretreatment, "Conditioning time", "5");
            var cv = (CyclicVoltammetry)AppSession.MethodForEditor;
            // Typed text comes back as float fields, so "0.25" is checked as 0.25f.
            Assert.Equal(0.25f, cv.Scanrate);
            Assert.Equal(0.4f, cv.ConditioningPotential);
            Assert.Equal(5f, cv.ConditioningTime);

            // Ranges: the host lays the current range bar out; the upper thumb (found by touching along the bar from
            // its right end) is dragged to the end, the highest range.
            var bar = (com.calnoren.pstouch.Views.RangeSeekBar<CalnoRen.CurrentRange>)((ViewGroup)App.Find("LinearLayoutRanging")).GetChildAt(0);
            MainThread.Invoke(() =>
            {
                // The bar is given a 1000 by 100 size so touches at y = 50 fall along its middle.
                bar.Layout(0, 0, 1000, 100);
                // Steps left from x = 999 in 8-pixel steps until a Down press makes the bar report
                // Pressed. That grabs the thumb nearest the right end, which is then dragged to
                // 999 and released.
                for (int x = 999; x > 0 && !bar.Pressed; x -= 8)
                    bar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, 50));
                bar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, 999, 50));
                bar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 999, 50));
            });
            AppHost.Idle();
            // The upper thumb at the bar's end selects the last supported range as the method's
            // maximum current range.
            Assert.Equal(bar.SupportedRanges.Last(), AppSession.MethodForEditor.Ranging.MaximumCurrentRange);

            Type(Technique, "E vertex1", "5");
            // A value of 5 lies outside -2..2, so the range message is shown and the method is
            // flagged. An empty field gets the not-a-number message, and -1 clears the errors and
            // is stored.
            WaitFor("E vertex1 value must be between -2 and 2.");
            Assert.True(AppSession.MethodHasErrors);
            Type(Technique, "E vertex1", "");
            WaitFor("E vertex1 value is not a valid number.");
            Type(Technique, "E vertex1", "-1");
            Assert.False(AppSession.MethodHasErrors, App.Screen());
            Assert.Equal(-1f, ((CyclicVoltammetry)AppSession.MethodForEditor).Vtx1Potential);
            NoCrash();
        }

        [Fact]
        public void Method_is_saved_as_psmethod_and_loaded_back()
        {
            OpenEditor();
            PickTechnique("CVTechnique");
            Type(Technique, "Scan rate", "0.25");

            App.Menu("Save method");
            Assert.IsType<FilePickerActivity>(ActivityManager.Top);
            App.Type("file_name_input", "m1");
            App.Tap("btn_file_select");
            WaitFor("Method saved as");
            Assert.True(File.Exists(Path.Combine(AppSession.CurrentDirectory, "m1.psmethod")));

            // The scan rate is changed after saving, so reading 0.25 after the load shows it came
            // from the file.
            Type(Technique, "Scan rate", "0.5");
            App.Menu("Load method");
            App.Row("FilePickerList", App.RowOf("FilePickerList", "m1.psmethod"));
            App.Tap("btn_file_select");
            // The loaded method is applied asynchronously, so the test waits until it is a
            // CyclicVoltammetry with the saved scan rate, then checks the field text as well.
            WaitUntil(() => AppSession.MethodForEditor is CyclicVoltammetry m && m.Scanrate == 0.25f);
            Assert.Equal("0.25", ((EditText)Input(Technique, "Scan rate")).Text);
            NoCrash();
        }

        [Fact]
        public void Numbers_are_read_in_the_invariant_culture_and_integers_must_be_whole()
        {
            OpenEditor();
            PickTechnique("CVTechnique");
            // "0,5" is refused because the comma is not a decimal separator in the invariant
            // culture, and "1.5" is refused for an integer field. "1e-2" is accepted as exponent
            // notation, which gives 0.01.
            Type(Technique, "Scan rate", "0,5");
            WaitFor("Scan rate value is not a valid number.");
            Type(Technique, "Number of scans", "1.5");
            WaitFor("Number of scans value is not a valid number.");
            Type(Technique, "Number of scans", "3");
            Type(Technique, "Scan rate", "1e-2");
            Assert.False(AppSession.MethodHasErrors, App.Screen());
            Assert.Equal(3, ((CyclicVoltammetry)AppSession.MethodForEditor).nScans);
            Assert.Equal(0.01f, ((CyclicVoltammetry)AppSession.MethodForEditor).Scanrate);
        }
    }
}
