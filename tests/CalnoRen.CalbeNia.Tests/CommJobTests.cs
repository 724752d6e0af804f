using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using Android.StandIn;
using Android.Widget;
using CalnoRen.CalbeNia.Comm;
using CalnoRen.Comm;
using CalnoRen.CalbeNia.Utils;
using CalnoRen.DeviceSelect;
using CalnoRen.Devices;
using Instrument;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalnoRen.CalbeNia.Tests
{
    /// <summary>
    /// CalnoRen.CalbeNia's connection jobs on the Android stand-in, with the simulated potentiostat (stubs/Instrument)
    /// plugged in through the stand-in's device hooks, as the app (PSTouch's MainActivity) joins them:
    /// a ParentActivity with the USB and Bluetooth child activities.
    /// </summary>
    public class CommJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test has its own instrument,
        /// and every pipe made by InstrumentPipe serves that same one.
        /// </summary>
        private readonly SimulatedPotentiostat instrument = new SimulatedPotentiostat();
        private readonly ParentActivity parent;

        public CommJobTests()
        {
            // A unique temp folder keeps files and preferences written by one test from being seen
            // by the next.
            Host.DataDir = Path.Combine(Path.GetTempPath(), "calbenia-tests-" + Guid.NewGuid().ToString("N"));
            parent = ActivityManager.Launch<ParentActivity>();
        }

        public void Dispose()
        {
            UsbDevices.DetachAll();
            foreach (var d in BluetoothDevices.InRange) BluetoothDevices.Remove(d.Address);
            // The FTDI permission test sets GrantOnRequest to false, so it is put back to true for
            // the tests that rely on permission being granted.
            UsbDevices.GrantOnRequest = true;
            Host.Restart();
        }

        /// <summary>
        /// Writes to the returned stream go to the instrument and reads come from its replies.
        /// </summary>
        private Stream InstrumentPipe() => DuplexPipe.Serve(instrument.Write, instrument.Read);

        /// <summary>
        /// Waits at most ten seconds. If the delay finishes first, Await throws TimeoutException;
        /// otherwise GetResult returns the value or rethrows the task's own exception rather than
        /// an AggregateException.
        /// </summary>
        private static T Await<T>(Task<T> task) => Task.WhenAny(task, Task.Delay(10000)).Result == task ? task.GetAwaiter().GetResult() : throw new TimeoutException();

        /// <summary>Opens the device as the app does (OpenAsync) and asks the instrument its version.</summary>
        private static void AssertAnswers(Device device)
        {
            // Wait returns false on timeout, and any failure inside OpenAsync comes out wrapped in
            // an AggregateException.
            Assert.True(device.OpenAsync().Wait(TimeSpan.FromSeconds(10)));
            try
            {
                Assert.Equal(enumDeviceType.EmStatPico, Device.FindDeviceType(device.GetVersionString()[0]));
            }
            finally
            {
                device.Close();
            }
        }

        [Theory]
        [InlineData(UsbKind.Cdc, 0x300A, 0x0000, "EmStat4 LR", typeof(UsbCdcDevice))]
        [InlineData(UsbKind.Ftdi, 0x0403, 0xD181, "EmStat3 stat", typeof(CALVOLORDevice))]
        public void Attached_usb_instrument_is_permitted_and_connected(UsbKind kind, int vid, int pid, string name, Type driver)
        {
            var usb = new UsbChildActivity(true);
            var connected = new TaskCompletionSource<Device>();
            // TrySetResult keeps a second connection event from throwing once the first has set
            // the result.
            usb.DeviceConnected += (s, d) => connected.TrySetResult(d);
            MainThread.Invoke(() => parent.AddBackGroundActivity(usb));

            // The device is attached only after the child activity is in place, so the connection
            // has to follow from the attach itself.
            var plugged = UsbDevices.Attach(kind, vid, pid, name, "SIM-0001", InstrumentPipe());

            var device = Await(connected.Task);
            // The driver class depends on the USB kind: CDC gives UsbCdcDevice and FTDI gives
            // CALVOLORDevice.
            Assert.IsType(driver, device);
            var manager = (UsbManager)Application.Context.GetSystemService(Context.UsbService);
            // Attach is called without permissionGranted here, so the permission is expected to
            // come from the request that the child activity makes, which GrantOnRequest answers.
            Assert.True(manager.HasPermission(plugged));
            AssertAnswers(device);
        }

        [Theory]
        [InlineData(BluetoothDeviceType.Classic, typeof(BlueToothDevice))]
        [InlineData(BluetoothDeviceType.Le, typeof(BLEDevice))]
        public void Bluetooth_scan_lists_the_instrument_and_connects(BluetoothDeviceType type, Type driver)
        {
            // The device is added unpaired, so it can only be found by scanning.
            BluetoothDevices.Add("PSLink-SIM", "00:06:66:AB:CD:EF", InstrumentPipe(), paired: false, type: type);
            var bt = new BlueToothChildActivity();
            var selected = new TaskCompletionSource<Device>();
            bt.DeviceSelected += (s, d) => selected.TrySetResult(d);
            MainThread.Invoke(() => parent.AddBackGroundActivity(bt));

            // Selecting the scan menu item opens BTDeviceListActivity, and WaitIdle lets that
            // launch finish before the test reads the top activity.
            Assert.True(parent.SelectMenuItem(Resource.Id.scan));
            MainThread.WaitIdle();
            var list = Assert.IsType<BTDeviceListActivity>(ActivityManager.Top);
            MainThread.Invoke(() => list.FindViewById<Button>(Resource.Id.button_scan).Tap());
            var found = list.FindViewById<ListView>(Resource.Id.new_devices);
            // Discovery results arrive asynchronously. SpinUntil's result is ignored, so an empty
            // list fails at GetItem instead.
            SpinWait.SpinUntil(() => found.Count > 0, 5000);
            // Each found entry is shown as the device name, a newline, then the address.
            Assert.Equal("PSLink-SIM\n00:06:66:AB:CD:EF", found.Adapter.GetItem(0).ToString());

            // Clicking position 0 picks the first found device, and that pick should raise
            // DeviceSelected.
            MainThread.Invoke(() => found.PerformItemClick(null, 0, 0));

            var device = Await(selected.Task);
            Assert.IsType(driver, device);
            // ToString of the connected device gives its Bluetooth name.
            Assert.Equal("PSLink-SIM", device.ToString());
            AssertAnswers(device);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Ftdi_device_asks_for_permission_when_opened(bool userGrants)
        {
            // GrantOnRequest stands for the user's answer to the permission prompt that opening
            // the device raises.
            UsbDevices.GrantOnRequest = userGrants;
            var plugged = UsbDevices.Attach(UsbKind.Ftdi, 0x0403, 0xD180, "CalnoRen stat", "SIM-0003", InstrumentPipe());
            var manager = (UsbManager)Application.Context.GetSystemService(Context.UsbService);
            CALVOLORDevice.RegisterPIDVID(Application.Context, 0x0403, 0xD180);
            var device = new CALVOLORDevice(plugged, manager);
            if (userGrants)
            {
                AssertAnswers(device);
            }
            else
            {
                // ThrowsAny is used because Wait wraps the failure in an AggregateException; the
                // next line reads the inner message when there is one.
                var refused = Assert.ThrowsAny<Exception>(() => device.OpenAsync().Wait(TimeSpan.FromSeconds(10)));
                Assert.Contains("permision for USB", refused.InnerException?.Message ?? refused.Message);
            }
        }

        [Fact]
        public void Ftdi_device_opened_with_a_baud_rate_on_the_main_thread_leaves_it_free_for_the_permission_answer()
        {
            var plugged = UsbDevices.Attach(UsbKind.Ftdi, 0x0403, 0xD180, "CalnoRen stat", "SIM-0006", InstrumentPipe());
            var manager = (UsbManager)Application.Context.GetSystemService(Context.UsbService);
            CALVOLORDevice.RegisterPIDVID(Application.Context, 0x0403, 0xD180);
            var device = new CALVOLORDevice(plugged, manager);

            // Open runs on the main thread, started from a worker so the test itself does not
            // block it. It must return within ten seconds, and WaitIdle returning true shows the
            // main thread is then free to handle the permission answer.
            var open = Task.Run(() => MainThread.Invoke(() => device.Open(230400)));
            Assert.True(open.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(MainThread.WaitIdle());

            // Granted, the user opens again and the instrument answers.
            MainThread.Invoke(() => device.Open(230400));
            try
            {
                Assert.Equal(enumDeviceType.EmStatPico, Device.FindDeviceType(device.GetVersionString()[0]));
            }
            finally
            {
                device.Close();
            }
        }

        [Fact]
        public void Ftdi_device_opened_async_with_a_baud_rate_keeps_that_rate()
        {
            // Permission is granted at attach, so OpenAsync meets no prompt.
            var plugged = UsbDevices.Attach(UsbKind.Ftdi, 0x0403, 0xD180, "CalnoRen stat", "SIM-0007", InstrumentPipe(), permissionGranted: true);
            CALVOLORDevice.RegisterPIDVID(Application.Context, 0x0403, 0xD180);
            var device = new CALVOLORDevice(plugged, (UsbManager)Application.Context.GetSystemService(Context.UsbService));

            Assert.True(device.OpenAsync(230400).Wait(TimeSpan.FromSeconds(10)));
            device.Close();
            // The rate passed to OpenAsync is still reported after Close.
            Assert.Equal(230400, device.Baudrate);
        }

        [Fact]
        public void DeviceDiscoverer_lists_instruments_in_bluetooth_range_but_stops_at_the_hidden_usb_service_name()
        {
            BluetoothDevices.Add("PSLink-SIM", "00:06:66:AB:CD:EF", InstrumentPipe());
            // This device has no stream and is not an instrument, and the single-result assertion
            // below expects discovery to leave it out.
            BluetoothDevices.Add("Headset", "00:06:66:00:00:01", null);
            using var discoverer = new DeviceDiscoverer();

            var found = Await(discoverer.Discover(usb: false, bluetooth: true, timeOut: 1000));
            Assert.Equal("PSLink-SIM", Assert.IsType<BlueToothDevice>(Assert.Single(found)).ToString());

            // The USB manager is looked up under a hidden string (StringResources.Lookup), so there is none.
            Assert.Throws<NullReferenceException>(() => Await(discoverer.Discover(usb: true, bluetooth: false, timeOut: 1000)));
        }

        /// <summary>
        /// CommExtensionMethods.Run runs a measurement on a connection (CommManager). Connecting over the
        /// stand-in's USB reaches the instrument, but it holds no licence key: the licence exchange
        /// refuses it (its answer 0033), so no connection and no Run.
        /// </summary>
        [Fact]
        public void Connecting_to_measure_stops_at_the_licence_exchange_of_the_unlicensed_instrument()
        {
            var plugged = UsbDevices.Attach(UsbKind.Cdc, 0x300A, 0x0000, "EmStat4 LR", "SIM-0004", InstrumentPipe(), permissionGranted: true);
            var device = new UsbCdcDevice((UsbManager)Application.Context.GetSystemService(Context.UsbService), plugged);
            // As PSTouch's MainActivity.Connect: open the device, then build the connection on it.
            Assert.True(device.OpenAsync().Wait(TimeSpan.FromSeconds(10)));
            // Await rethrows the original exception, so its message can be checked directly; the
            // device is closed only when the check passes.
            var refused = Assert.ThrowsAny<Exception>(() => Await(CommManager.CommManagerAsync(device, 5000)));
            Assert.EndsWith("0033", refused.Message);
            device.Close();
        }

        [Fact]
        public void Opening_an_open_usb_device_again_keeps_it_connected()
        {
            var plugged = UsbDevices.Attach(UsbKind.Cdc, 0x300A, 0x0000, "EmStat4 LR", "SIM-0005", InstrumentPipe(), permissionGranted: true);
            var device = new UsbCdcDevice((UsbManager)Application.Context.GetSystemService(Context.UsbService), plugged);
            Assert.True(device.OpenAsync().Wait(TimeSpan.FromSeconds(10)));
            // AssertAnswers opens the already-open device a second time, and the instrument must
            // still answer.
            AssertAnswers(device);
        }

        [Fact]
        public void Another_bluetooth_device_dropping_leaves_the_link_up()
        {
            var sim = BluetoothDevices.Add("PSLink-SIM", "00:06:66:AB:CD:EF", InstrumentPipe());
            BluetoothDevices.Add("Headset", "00:06:66:00:00:01", null);
            var device = new BlueToothDevice(sim);
            Assert.True(device.OpenAsync().Wait(TimeSpan.FromSeconds(10)));
            BluetoothDevices.Remove("00:06:66:00:00:01");
            // WaitIdle lets the removal notification run before the link is used again.
            MainThread.WaitIdle();
            Assert.Equal(enumDeviceType.EmStatPico, Device.FindDeviceType(device.GetVersionString()[0]));
            device.Close();
        }

        [Fact]
        public void A_device_that_does_not_answer_fails_the_connection_test()
        {
            // The device end of the pipe is thrown away, so nothing ever answers the host's
            // writes.
            var (hostEnd, _) = DuplexPipe.Create();
            var plugged = UsbDevices.Attach(UsbKind.Cdc, 0x300A, 0x0001, "EmStat4 HR", "SIM-0002", hostEnd, permissionGranted: true);
            var device = new UsbCdcDevice((UsbManager)Application.Context.GetSystemService(Context.UsbService), plugged);
            device.Open();
            // An unanswered device fails TestConnection, and a direct version request then times
            // out.
            Assert.False(device.TestConnection());
            Assert.Throws<TimeoutException>(() => device.GetVersionString());
            device.Close();
        }
    }
}
