using System.IO;
using System.Linq;
using Android.App;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using com.calnoren.pstouch;

namespace PSTouch.Tests
{
    /// <summary>The main screen's jobs: the start, connecting, data files, share, help, folder picker.</summary>
    public class MainJobTests : AppTest
    {
        [Fact]
        public void Start_shows_the_tabs_copies_help_and_demo_files_and_asks_the_first_start_questions()
        {
            // The start is treated as done once the Multiplexer dialog is shown; WaitFor returns
            // the screen text at that point.
            var screen = WaitFor("open dialog: Multiplexer");
            Assert.Equal(new[] { "Plot_Tab", "Method_Tab", "Analysis_Tab" }, App.Main.TabHost.Tabs.Select(t => t.Tag));
            Assert.Contains("Not connected", screen);
            // The help index and a demo method must have been copied into the app's directory
            // during the start.
            Assert.True(File.Exists(Path.Combine(AppSession.CurrentDirectory, "PSTouch_help", "index.html")));
            Assert.True(File.Exists(Path.Combine(AppSession.CurrentDirectory, "DemoFiles", "PSNoiseTest.psmethod")));
            NoCrash();
        }

        /// <summary>The simulated instrument holds no licence key: the connection stops at the licence exchange.</summary>
        [Fact]
        public void Usb_instrument_is_opened_and_refused_at_the_licence_exchange()
        {
            // The simulated USB instrument is opened and refused. The Disconnect menu item stays
            // hidden because no connection was made.
            App.PlugUsb();
            WaitFor("Failed to connect.");
            Assert.False(AppSession.IsConnected);
            Assert.False(App.Main.BuildOptionsMenu().FindItem(Resource.Id.mMenuMeasurementDisconnect).IsVisible);
            App.UnplugUsb();
            NoCrash();
        }

        [Fact]
        public void Bluetooth_instrument_is_picked_from_the_paired_list_and_refused_at_the_licence_exchange()
        {
            App.AddBluetooth();
            App.Menu("scan");
            // Scan opens the device list, Row picks the first paired device, and after the failure
            // the main activity is back on top.
            Assert.Equal("BTDeviceListActivity", ActivityManager.Top.GetType().Name);
            App.Row("paired_devices", 0);
            WaitFor("Failed to connect.");
            Assert.IsType<MainActivity>(ActivityManager.Top);
            Assert.False(AppSession.IsConnected);
            NoCrash();
        }

        [Fact]
        public void Help_shows_the_help_index()
        {
            App.Menu("Help");
            Assert.IsType<HelpViewerActivity>(ActivityManager.Top);
            Assert.Contains("PSTouch_help/index.html", App.Screen());
            NoCrash();
        }

        [Fact]
        public void Saving_or_exporting_without_curves_tells_there_is_nothing()
        {
            // With no curves loaded, each of the three menus answers with its own message.
            App.Menu("Save data");
            WaitFor("There is no data to save");
            App.Menu("Export data to CSV");
            WaitFor("There is no data to export");
            App.Menu("Share");
            WaitFor("There are no curves to share");
        }

        [Fact]
        public void Folder_picker_makes_a_folder_and_returns_it_to_the_settings()
        {
            App.Menu("Settings");
            App.Tap("checkboxAutoSave");
            App.Tap("btnTxtAutoSaveLocationBrowse");
            Assert.IsType<FolderPickerActivity>(ActivityManager.Top);
            // The name typed into the dialog is created as a folder and selected. The settings
            // then hold a path ending in "/runs/" that exists on disk.
            App.Type("txt_input_dialog", "runs");
            App.Tap("btn_Create_directory");
            App.Tap("btn_Select_Directory");
            Assert.IsType<SettingsActivity>(ActivityManager.Top);
            Assert.EndsWith("/runs/", AppSession.Settings.AutoSaveDirectory);
            Assert.True(Directory.Exists(AppSession.Settings.AutoSaveDirectory));
            NoCrash();
        }

        [Fact]
        public void Session_is_loaded_saved_added_exported_and_shared()
        {
            // The session is written into the folder the file picker lists.
            WriteSession(Path.Combine(AppSession.CurrentDirectory, "line.pssession"));

            PickFile("Load data", "line.pssession");
            Assert.Equal(1, AppSession.SessionManager.CurveCollection.Count);

            App.Menu("Save data");
            Assert.IsType<FilePickerActivity>(ActivityManager.Top);
            App.Type("file_name_input", "run1");
            App.Tap("btn_file_select");
            WaitFor("Data saved as");
            Assert.True(File.Exists(Path.Combine(AppSession.CurrentDirectory, "run1.pssession")));

            // Adding the saved copy keeps the first curve and adds one more, giving two.
            PickFile("Add data", "run1.pssession");
            Assert.Equal(2, AppSession.SessionManager.CurveCollection.Count);
            // The plot lists a row for each curve once it is drawn, and hides and shows them all.
            WaitUntil(() => AppSession.PlotActivity.CurvesAndRows.Count == 2);
            App.Tap("btn_hide_all");
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.TrueForAll(c => !c.Visible));
            App.Tap("btn_show_all");
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.TrueForAll(c => c.Visible));

            App.Menu("Export data to CSV");
            App.Type("file_name_input", "run1");
            App.Tap("btn_file_select");
            WaitFor("Data exported as");
            // Export takes the same base name but writes run1.csv, which must have at least one
            // line.
            Assert.NotEmpty(File.ReadAllLines(Path.Combine(AppSession.CurrentDirectory, "run1.csv")));

            App.Menu("Share");
            WaitFor("intent: android.intent.action.CHOOSER");
            // Share ends in the system chooser and leaves exactly one zip in Shared.
            Assert.Single(Directory.GetFiles(Path.Combine(AppSession.CurrentDirectory, "Shared"), "*.zip"));
            NoCrash();
        }

        /// <summary>Another app hands the app a session (a view intent to the running app): its curves are loaded.</summary>
        [Fact]
        public void Session_handed_over_by_another_app_is_loaded()
        {
            var path = Path.Combine(AppSession.CurrentDirectory, "line.pssession");
            WriteSession(path);
            // Open hands the path to the running app as a view intent; the loaded curve keeps the
            // title "line".
            App.Open(path);
            WaitUntil(() => AppSession.PlotActivity.CurvesAndRows.Count == 1);
            Assert.Equal("line", AppSession.SessionManager.CurveCollection.Single().Key.Title);

            // A path that does not exist must end in a "Could not load: " message rather than a
            // crash.
            App.Open(Path.Combine(AppSession.CurrentDirectory, "missing.pssession"));
            WaitFor("Could not load: ");
            NoCrash();
        }

        private void PickFile(string menu, string file)
        {
            App.Menu(menu);
            // RowOf looks up the file's row in the picker list, and Row selects it before the
            // select button is tapped.
            App.Row("FilePickerList", App.RowOf("FilePickerList", file));
            App.Tap("btn_file_select");
        }

        /// <summary>A session with one linear sweep curve i = 2E + 1 (µA), written by the core library.</summary>
        private static void WriteSession(string path)
        {
            var x = new DataArrayPotentials("Potential", DataArrayType.Potential);
            var y = new DataArrayCurrents("Current", DataArrayType.Current);
            // Writes 11 points with E from -0.5 to 0.5 in steps of 0.1 and i = 2E + 1. For
            // example, E = -0.5 gives 0 µA, E = 0 gives 1 µA and E = 0.5 gives 2 µA, all in the
            // 1000 µA range.
            for (int i = 0; i < 11; i++)
            {
                double e = -0.5 + 0.1 * i;
                x.Add(new VoltageReading(e, ReadingStatus.OK));
                y.Add(new CurrentReading(2 * e + 1, CurrentRange.FromMicroamps(1000), ReadingStatus.OK));
            }
            // Both arrays are finished before the curve is built on them.
            x.Finish();
            y.Finish();
            var curve = new Curve(x, y, "line");
            var m = new Measurement { Method = new LinearSweep(), Title = "line" };
            m.DataSet.AddDataArray(x);
            m.DataSet.AddDataArray(y);
            m.AddCurve(curve);
            var session = new SessionManager();
            session.AddMeasurement(m, true, true);
            // The session's editor method is set to the measurement's method before saving.
            session.MethodForEditor = m.Method;
            // The stream is closed when the method returns, after Save has written to it.
            using var stream = File.Create(path);
            session.Save(stream, path);
        }
    }
}
