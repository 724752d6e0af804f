/*
 * Runs the FTDI D2xx binding against a simulated USB device whose data goes through an in-memory
 * duplex pipe. The test gets the manager, builds the device list, opens and configures the device,
 * and sends bytes both ways through the pipe. The host end of the pipe goes to the attached device
 * and the test plays the instrument on the other end. The device is detached in a finally block,
 * and test parallelization is turned off for this assembly, so one test's attached device cannot
 * be seen by another test.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.StandIn;
using Com.Calvolor.J2xx;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Android.Tests
{
    public class J2xxTests
    {
        /// <summary>The FTDI path as CalnoRen.CalbeNia's CALVOLORDevice takes it: the binding's manager, the device list, open, configure, write, read.</summary>
        [Fact]
        public void D2xxManager_opens_the_attached_ftdi_device_and_moves_bytes_through_its_pipe()
        {
            var (hostEnd, deviceEnd) = DuplexPipe.Create();
            var usb = UsbDevices.Attach(UsbKind.Ftdi, 0x0403, 0xD180, "Simulated stat", "SIM0001", hostEnd, permissionGranted: true);
            try
            {
                var context = Application.Context;
                var manager = D2xxManager.GetD2xxManagerInstanceOverride(context);
                // The manager is a single shared instance, so a second request for the same
                // context returns the same object.
                Assert.Same(manager, D2xxManager.GetD2xxManagerInstanceOverride(context));
                Assert.True(manager.SetVIDPID(0x0403, 0xD180));
                Assert.True(manager.CreateDeviceInfoList(context) >= 1);

                var ft = manager.OpenByUsbDevice(context, usb);
                Assert.NotNull(ft);
                Assert.True(ft.IsOpen);
                Assert.Equal("Simulated stat", ft.DeviceInfo.Description);
                Assert.True(ft.SetBitMode(0, 0));
                Assert.True(ft.SetDataCharacteristics(8, 0, 0));
                Assert.True(ft.SetBaudRate(230400));

                // Write returns the number of bytes sent, here the two bytes of "t\n", and the
                // device end then reads those same bytes back.
                Assert.Equal(2, ft.Write(Encoding.ASCII.GetBytes("t\n")));
                var got = new byte[2];
                Assert.Equal(2, deviceEnd.Read(got, 0, 2));
                Assert.Equal("t\n", Encoding.ASCII.GetString(got));

                deviceEnd.Write(Encoding.ASCII.GetBytes("ok\n"), 0, 3);
                // Bytes written at the device end reach the driver's queue asynchronously, so the
                // test polls QueueStatus for up to five seconds until all three bytes are queued.
                var until = DateTime.UtcNow.AddSeconds(5);
                while (ft.QueueStatus < 3 && DateTime.UtcNow < until) Thread.Sleep(5);
                var reply = new byte[8];
                // The read asks for exactly the queued count (3) into an 8-byte buffer, so only
                // the first three bytes are checked.
                Assert.Equal(3, ft.Read(reply, ft.QueueStatus));
                Assert.Equal("ok\n", Encoding.ASCII.GetString(reply, 0, 3));

                ft.Close();
                Assert.False(ft.IsOpen);
            }
            finally
            {
                // Detaching in finally removes the device even when an assertion fails.
                UsbDevices.Detach(usb);
            }
        }
    }
}
