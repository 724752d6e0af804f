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
using CalnoRen.CalbeNia.Utils;
using CalnoRen.DeviceSelect;
using CalnoRen.Devices;
using Instrument;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalnoRen.CalbeNia.Tests
{
    /// <summary>
    /// 022's connection jobs on the Android stand-in, with the simulated potentiostat (stubs/Instrument)
    /// plugged in through the stand-in's device hooks, as the app (001 MainActivity) joins them:
    /// a ParentActivity with the USB and Bluetooth child activities.
    /// </summary>
    public class CommJobTests : IDisposable
    {
        private readonly SimulatedPotentiostat instrument = new SimulatedPotentiostat();
        private readonly ParentActivity parent;

        public CommJobTests()
        {
            Host.DataDir = Path.Combine(Path.GetTempPath(), "calbenia-tests-" + Guid.NewGuid().ToString("N"));
            parent = ActivityManager.Launch<ParentActivity>();
        }

        public void Dispose()
        {
            UsbDevices.DetachAll();
            foreach (var d in BluetoothDevices.InRange) BluetoothDevices.Remove(d.Address);
            UsbDevices.GrantOnRequest = true;
            Host.Restart();
        }

        private Stream InstrumentPipe() => DuplexPipe.Serve(instrument.Write, instrument.Read);

        private static T Await<T>(Task<T> task) => task.Wait(TimeSpan.FromSeconds(10)) ? task.Result : throw new TimeoutException();

        private static void AssertAnswers(Device device)
        {
            device.Open();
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
            usb.DeviceConnected += (s, d) => connected.TrySetResult(d);
            MainThread.Invoke(() => parent.AddBackGroundActivity(usb));

            var plugged = UsbDevices.Attach(kind, vid, pid, name, "SIM-0001", InstrumentPipe());

            var device = Await(connected.Task);
            Assert.IsType(driver, device);
            var manager = (UsbManager)Application.Context.GetSystemService(Context.UsbService);
            Assert.True(manager.HasPermission(plugged));
            AssertAnswers(device);
        }

        [Fact]
        public void Bluetooth_scan_lists_the_instrument_and_connects()
        {
            BluetoothDevices.Add("PSLink-SIM", "00:06:66:AB:CD:EF", InstrumentPipe(), paired: false);
            var bt = new BlueToothChildActivity();
            var selected = new TaskCompletionSource<Device>();
            bt.DeviceSelected += (s, d) => selected.TrySetResult(d);
            MainThread.Invoke(() => parent.AddBackGroundActivity(bt));

            Assert.True(parent.SelectMenuItem(Resource.Id.scan));
            MainThread.WaitIdle();
            var list = Assert.IsType<BTDeviceListActivity>(ActivityManager.Top);
            MainThread.Invoke(() => list.FindViewById<Button>(Resource.Id.button_scan).Tap());
            var found = list.FindViewById<ListView>(Resource.Id.new_devices);
            SpinWait.SpinUntil(() => found.Count > 0, 5000);
            Assert.Equal("PSLink-SIM\n00:06:66:AB:CD:EF", found.Adapter.GetItem(0).ToString());

            MainThread.Invoke(() => found.PerformItemClick(null, 0, 0));

            var device = Assert.IsType<BlueToothDevice>(Await(selected.Task));
            Assert.Equal("00:06:66:AB:CD:EF", device.GetMACAddress());
            AssertAnswers(device);
        }

        [Fact]
        public void A_device_that_does_not_answer_fails_the_connection_test()
        {
            var (hostEnd, _) = DuplexPipe.Create();
            var plugged = UsbDevices.Attach(UsbKind.Cdc, 0x300A, 0x0001, "EmStat4 HR", "SIM-0002", hostEnd, permissionGranted: true);
            var device = new UsbCdcDevice((UsbManager)Application.Context.GetSystemService(Context.UsbService), plugged);
            device.Open();
            Assert.False(device.TestConnection());
            Assert.Throws<TimeoutException>(() => device.GetVersionString());
            device.Close();
        }
    }
}
