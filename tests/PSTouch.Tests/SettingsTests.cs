/*
 * Drives the settings and auxiliary-input screens through the app host and checks both the widgets
 * and AppSession.Settings. The restart test changes settings, disposes the first host and starts a
 * second host on the same data directory, so the values it reads back came from storage. Aux tests
 * create and select a type with AddSelectedAuxType, then edit or delete it. They check the type
 * count, the selected index and the stored selected entry, a string starting with a flag and the
 * name joined by '|'. Widget reads go through MainThread.Invoke.
 */
using System.IO;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using com.calnoren.pstouch;
using PSTouchHost;

namespace PSTouch.Tests
{
    /// <summary>The settings screen's jobs: settings kept across a restart, aux input types.</summary>
    public class SettingsTests : AppTest
    {
        /// <summary>
        /// Each helper casts the view found under the id, so the id must name a checkable view or a
        /// text view respectively.
        /// </summary>
        bool IsChecked(AppHost app, string id) => MainThread.Invoke(() => ((CompoundButton)app.Find(id)).Checked);
        string TextOf(AppHost app, string id) => MainThread.Invoke(() => ((TextView)app.Find(id)).Text);

        [Fact]
        public void Settings_are_kept_across_a_restart()
        {
            App.Menu("Settings");
            Assert.IsType<SettingsActivity>(ActivityManager.Top);
            App.Tap("SixtyHertz");
            App.Tap("switchStirrer");
            App.Tap("checkboxAutoSave");
            App.Type("edittextPrefix", "run");
            // After the restart CSV is checked and PSTrace is not, so these two taps flip each box
            // away from how it started.
            App.Tap("checkboxCSVFormat");
            App.Tap("checkboxPSTraceFormat");
            App.Tap("switchMultiplexer");
            App.Back();
            NoCrash();

            // Keeps the data directory before disposing, so the second host opens the same stored
            // settings.
            var dataDir = Host.DataDir;
            App.Dispose();
            using var again = new AppHost(dataDir);
            again.Start();
            again.Menu("Settings");
            Assert.True(IsChecked(again, "SixtyHertz"));
            // Checking SixtyHertz leaves FiftyHertz unchecked after the restart.
            Assert.False(IsChecked(again, "FiftyHertz"));
            Assert.True(IsChecked(again, "switchStirrer"));
            Assert.True(IsChecked(again, "checkboxAutoSave"));
            Assert.Equal("run", TextOf(again, "edittextPrefix"));
            Assert.True(IsChecked(again, "switchMultiplexer"));
            // The autosave content layout is visible because auto save was checked before the
            // restart.
            Assert.Equal(ViewStates.Visible, MainThread.Invoke(() => again.Find("LayoutAutosaveContent").Visibility));
            Assert.False(IsChecked(again, "checkboxPSTraceFormat"));
            Assert.True(IsChecked(again, "checkboxCSVFormat"));
            again.Back();
            // The stored format setting is read after leaving the screen.
            Assert.Equal(2, AppSession.Settings.AutoSaveOutputFormats);
        }

        [Fact]
        public void Aux_input_type_added_and_selected_is_shown_in_the_settings()
        {
            App.Menu("Settings");
            App.Tap("buttonSettingsRecordAuxChange");
            Assert.IsType<AuxInputOptionsActivity>(ActivityManager.Top);
            // A fresh options screen shows the default auxiliary input name.
            Assert.Equal("Auxiliary input", TextOf(App, "txtViewAuxName"));
            App.Tap("btnAddAux");
            App.Type("txtEditAuxName", "Thermo");
            // An empty slope is rejected with a message; saving succeeds once a number is typed.
            App.Type("txtEditAuxSlope", "");
            App.Tap("btnSaveAux");
            WaitFor("Enter a number for offset and slope.");
            App.Type("txtEditAuxSlope", "0.5");
            App.Tap("btnSaveAux");
            App.Tap("btnSetSelectedAux");

            Assert.Equal("Thermo", TextOf(App, "textViewSettingsAuxSelected"));
            // The new type is appended, so its selected index is the last one in the list.
            Assert.StartsWith("False|Thermo|", AppSession.Settings.AuxInputTypeSelected);
            Assert.Equal(AppSession.Settings.AuxInputTypes.Count - 1, AppSession.Settings.AuxInputSelectedIndex);
            NoCrash();
        }

        [Fact]
        public void Aux_input_type_is_deleted_only_on_a_second_press_and_the_selection_falls_back_to_the_first()
        {
            int count = AddSelectedAuxType("Old");

            App.Tap("buttonSettingsRecordAuxChange");
            // The first press only asks for confirmation; the count stays the same until the
            // second press.
            App.Tap("btnDeleteAux");
            WaitFor("Remove Old? Press again to confirm.");
            Assert.Equal(count, AppSession.Settings.AuxInputTypes.Count);
            App.Tap("btnDeleteAux");
            Assert.Equal(count - 1, AppSession.Settings.AuxInputTypes.Count);
            // The deleted type was the selected one, so the selection falls back to index 0.
            Assert.Equal(0, AppSession.Settings.AuxInputSelectedIndex);
            NoCrash();
        }

        [Fact]
        public void Deleting_an_aux_input_type_listed_before_the_selected_one_keeps_the_selection()
        {
            int count = AddSelectedAuxType("Old");

            App.Tap("buttonSettingsRecordAuxChange");
            // Row 0 is a type listed before the selected "Old", which is last. Deleting it moves
            // Old from index count - 1 to count - 2 while keeping it selected.
            App.Row("spinnerAuxType", 0);
            App.Tap("btnDeleteAux");
            App.Tap("btnDeleteAux");
            Assert.Equal(count - 1, AppSession.Settings.AuxInputTypes.Count);
            Assert.Equal(count - 2, AppSession.Settings.AuxInputSelectedIndex);
            Assert.StartsWith("False|Old|", AppSession.Settings.AuxInputTypeSelected);
            NoCrash();
        }

        [Fact]
        public void Aux_input_types_cleared_and_refilled_are_saved_though_the_selected_one_was_last()
        {
            AddSelectedAuxType("Old");
            MainThread.Invoke(() =>
            {
                // Builds a new collection, clears it and saves a single type. The stored list then
                // holds only "New", and the selection resets to index 0 even though the old
                // selected type was last in the list.
                var types = new com.calnoren.pstouch.AuxInput.AuxiliaryInputCollection();
                types.Clear();
                types.Add(new CalnoRen.AuxInput.AuxiliaryInputType(false, "New", "d", 0, 1, new CalnoRen.Units.Volt()));
                types.SaveToSettings();
            });
            Assert.StartsWith("False|New|", Assert.Single(AppSession.Settings.AuxInputTypes));
            Assert.StartsWith("False|New|", AppSession.Settings.AuxInputTypeSelected);
            Assert.Equal(0, AppSession.Settings.AuxInputSelectedIndex);
        }

        /// <summary>Adds an aux input type named <paramref name="name"/> in the settings and selects it; returns the number of types.</summary>
        private int AddSelectedAuxType(string name)
        {
            App.Menu("Settings");
            App.Tap("buttonSettingsRecordAuxChange");
            App.Tap("btnAddAux");
            App.Type("txtEditAuxName", name);
            App.Tap("btnSaveAux");
            App.Tap("btnSetSelectedAux");
            // the first back only closes the soft keyboard that typing opened
            if (ActivityManager.Top is AuxInputOptionsActivity) App.Back();
            // Returns the count after the add, so callers can compare it with the count after
            // deleting.
            return AppSession.Settings.AuxInputTypes.Count;
        }

        [Fact]
        public void Autosave_folder_that_does_not_exist_is_flagged_and_still_kept()
        {
            App.Menu("Settings");
            App.Tap("checkboxAutoSave");
            // A subfolder named "nowhere" under the current directory, which the test expects not
            // to exist.
            var missing = Path.Combine(AppSession.CurrentDirectory, "nowhere");
            App.Type("edittextFilePath", missing);
            Assert.Equal(ViewStates.Visible, MainThread.Invoke(() => App.Find("TxtViewAutoSaveFolderValidation").Visibility));
            // The missing folder is flagged, yet it is still stored as the autosave directory.
            Assert.Equal(missing, AppSession.Settings.AutoSaveDirectory);

            App.Type("edittextFilePath", AppSession.CurrentDirectory);
            // An existing folder hides the validation label again.
            Assert.Equal(ViewStates.Gone, MainThread.Invoke(() => App.Find("TxtViewAutoSaveFolderValidation").Visibility));
            NoCrash();
        }

        [Fact]
        public void Multiplexer_model_sets_the_channel_count()
        {
            App.Menu("Settings");
            App.Tap("switchMultiplexer");
            App.Tap("RadioMux16");
            Assert.Equal(16, AppSession.Settings.MultiplexerChannels);
            // Mux16 sets 16 channels and hides the Mux8R2 defaults.
            Assert.Equal(ViewStates.Gone, MainThread.Invoke(() => App.Find("LayoutMux8R2DefaultSettings").Visibility));
            App.Tap("RadioMux8R2");
            Assert.Equal(8, AppSession.Settings.MultiplexerChannels);
            // Mux8R2 sets 8 channels and shows its default settings layout.
            Assert.Equal(ViewStates.Visible, MainThread.Invoke(() => App.Find("LayoutMux8R2DefaultSettings").Visibility));
            NoCrash();
        }
    }
}
