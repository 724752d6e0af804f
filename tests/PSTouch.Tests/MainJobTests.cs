using System.IO;
using System.Linq;
using Android.App;
using Android.StandIn;
using com.calnoren.pstouch;

namespace PSTouch.Tests
{
    /// <summary>The main screen's jobs (001-A): the start, connecting and disconnecting, data files, help, folder picker.</summary>
    public class MainJobTests : AppTest
    {
        [Fact]
        public void Start_shows_the_tabs_and_a_status_bar_without_instrument()
        {
            var screen = App.Screen();
            Assert.Equal(new[] { "Plot_Tab", "Method_Tab", "Analysis_Tab" }, App.Main.TabHost.Tabs.Select(t => t.Tag));
            Assert.Contains("Not connected", screen);
            Assert.True(File.Exists(Path.Combine(AppSession.CurrentDirectory, "PSTouch_help", "index.html")));
            NoCrash();
        }

        [Fact]
        public void Usb_instrument_connects_and_disconnects()
        {
            App.PlugUsb();
            WaitFor("Connected to EmStatPico");
            Assert.True(AppSession.IsConnected);

            App.Menu("Disconnect");
            WaitFor("Disconnected");
            Assert.False(AppSession.IsConnected);
            NoCrash();
        }

        [Fact]
        public void Bluetooth_instrument_is_picked_from_the_list_and_connects()
        {
            App.AddBluetooth();
            App.Menu("scan");
            Assert.IsType<CalnoRen.DeviceSelect.BTDeviceListActivity>(ActivityManager.Top);
            App.Row("paired_devices", 0);
            WaitFor("Connected to EmStatPico");
            Assert.IsType<CalnoRen.CalbeNia.Comm.BlueToothDevice>(AppSession.Comm.ClientConnection.Device);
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
        public void Saving_data_without_curves_tells_there_is_none()
        {
            App.Menu("Save data");
            WaitFor("There is no data to save");
            App.Menu("Export data to CSV");
            WaitFor("There is no data to export");
        }

        [Fact]
        public void Folder_picker_makes_a_folder_and_returns_it_to_the_settings()
        {
            App.Menu("Settings");
            App.Tap("btnTxtAutoSaveLocationBrowse");
            Assert.IsType<FolderPickerActivity>(ActivityManager.Top);
            App.Type("txt_input_dialog", "runs");
            App.Tap("btn_Create_directory");
            App.Tap("btn_Select_Directory");
            Assert.IsType<SettingsActivity>(ActivityManager.Top);
            Assert.EndsWith("/runs/", AppSession.Settings.AutoSaveDirectory);
            Assert.True(Directory.Exists(AppSession.Settings.AutoSaveDirectory));
            NoCrash();
        }

        [Fact]
        public void Measured_session_is_saved_loaded_added_exported_and_shared()
        {
            App.PlugUsb();
            WaitFor("Connected to EmStatPico");
            App.Menu("Start");
            WaitUntil(() => AppSession.SessionManager.CurveCollection.Count > 0 && !AppSession.IsMeasurementActive, 30000);

            App.Menu("Save data");
            Assert.IsType<FilePickerActivity>(ActivityManager.Top);
            App.Type("file_name_input", "run1");
            App.Tap("btn_file_select");
            WaitFor("Data saved as");
            var saved = Path.Combine(AppSession.CurrentDirectory, "run1.pssession");
            Assert.True(File.Exists(saved));
            int curves = AppSession.SessionManager.CurveCollection.Count;

            App.Menu("Load data");
            App.Row("FilePickerList", App.RowOf("FilePickerList", "run1.pssession"));
            App.Tap("btn_file_select");
            Assert.Equal(curves, AppSession.SessionManager.CurveCollection.Count);

            App.Menu("Add data");
            App.Row("FilePickerList", App.RowOf("FilePickerList", "run1.pssession"));
            App.Tap("btn_file_select");
            Assert.Equal(2 * curves, AppSession.SessionManager.CurveCollection.Count);

            App.Menu("Export data to CSV");
            App.Type("file_name_input", "run1");
            App.Tap("btn_file_select");
            WaitFor("Data exported as");
            Assert.NotEmpty(File.ReadAllLines(Path.Combine(AppSession.CurrentDirectory, "run1.csv")));

            App.Menu("Share");
            WaitFor("intent: android.intent.action.CHOOSER");
            Assert.Single(Directory.GetFiles(Path.Combine(AppSession.CurrentDirectory, "Shared"), "*.zip"));
            NoCrash();
        }
    }
}
