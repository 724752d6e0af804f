/*
 * Drives a USB serial chip through the D2XX driver on Android, supplying the Open, Write,
 * InternalRead and OnClose overrides that ThreadedReadDevice calls. Opening first makes sure the
 * app holds USB permission; the async paths get it through a one-shot broadcast receiver that
 * completes a task when the system answers. It then opens and resets the chip with
 * InitFTDeviceFromUsb and sets a baud rate, either the caller's or one chosen from substrings of
 * the chip's description, sometimes also driving CBUS pins and setting DeviceProtocol. The dev,
 * manager, ftDev and baudrate fields carry state between these calls.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Android.Util;
using Com.Calvolor.J2xx;
using CalnoRen.Devices;

namespace CalnoRen.CalbeNia.Comm
{
    /// <summary>
    /// D2XX CALVOLOR driver
    /// </summary>
    public class CALVOLORDevice : ThreadedReadDevice, IDisposable
    {
        /// <summary>
        /// One action string is shared by the PendingIntent, the IntentFilter and the check in
        /// PermissionReceiver.OnReceive, so a permission answer is only recognised when all three
        /// use this same value.
        /// </summary>
        static string ACTION_USB_PERMISSION = "ExampleUsbPermissionAction";

        /// <summary>
        /// Connected USB device
        /// </summary>
        public UsbDevice UsbDevice => dev;

        private UsbDevice dev;
        /// <summary>
        /// Stays null when the one-argument constructor is used; GetPermission then treats
        /// permission as already granted.
        /// </summary>
        private UsbManager manager;
        private FT_Device ftDev;
        private PendingIntent permissionIntent;
        private IntentFilter permissionFilter;
        /// <summary>
        /// Starts at 2000000 and is overwritten by every Open path before base.Open runs, so
        /// Baudrate reports the rate actually set on the chip.
        /// </summary>
        private int baudrate = 2000000;

        /// <summary>
        /// Get baudrate
        /// </summary>
        public override int Baudrate => baudrate;

        /// <summary>
        /// CALVOLOR Devices do not support measurements to memory.
        /// </summary>
        public override bool SupportsDownloading => false;

        /// <summary>
        /// Check if the connection is wireless
        /// </summary>
        public override bool IsWireless => false;

        /// <summary>
        /// Access only programming port, measurement data is not accessible
        /// </summary>
        public override bool IsProgramPortOnly => false;

        /// <summary>
        /// Initialize a new instance of the CALVOLORDevice class
        /// </summary>
        public CALVOLORDevice(UsbDevice device)
        {
            dev = device;
            // SetPackage makes the broadcast explicit, so only this app's registered receiver gets
            // the permission result.
            var intent = new Intent(ACTION_USB_PERMISSION);
            intent.SetPackage(Application.Context.PackageName);
            // The Immutable flag is only used from API 23 onward; older versions get flags 0.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                permissionIntent = PendingIntent.GetBroadcast(Application.Context, 0, intent, PendingIntentFlags.Immutable);
            }
            else
            {
                permissionIntent = PendingIntent.GetBroadcast(Application.Context, 0, intent, 0);
            }
            permissionFilter = new IntentFilter(ACTION_USB_PERMISSION);
        }

        /// <summary>
        /// Use this overload whenever Open may run: the permission checks in Open, Open(int) and
        /// ToString call methods on manager.
        /// </summary>
        public CALVOLORDevice(UsbDevice device, UsbManager usbManager) : this(device)
        {
            manager = usbManager;
        }

        /// <summary>
        /// Register USB VID PID for device detection
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="vid">The vendor ID.</param>
        /// <param name="pid">The product ID.</param>
        public static void RegisterPIDVID(Context context, int vid, int pid)
        {
            D2xxManager usbManager;
            // API levels below 23 use GetInstance, and 23 and above use the override accessor;
            // InitFTDeviceFromUsb makes the same choice, so both act on the same kind of manager.
            if ((int)Build.VERSION.SdkInt < 23)
            {
                usbManager = D2xxManager.GetInstance(context);
            }
            else
            {
                usbManager = D2xxManager.GetD2xxManagerInstanceOverride(context);
            }
            // A failed registration is only logged, and the caller is not told.
            if (!usbManager.SetVIDPID(vid, pid))
                Log.Debug("EMstat", "couldn't set vid pid");
        }

        private FT_Device InitFTDeviceFromUsb(UsbDevice device)
        {
            D2xxManager ftdManager;
            if ((int)Build.VERSION.SdkInt < 23)
            {
                ftdManager = D2xxManager.GetInstance(Application.Context);
            }
            else
            {
                ftdManager = D2xxManager.GetD2xxManagerInstanceOverride(Application.Context);
            }
            // The device info list is rebuilt before OpenByUsbDevice, so a device attached after
            // the manager was created can be found.
            ftdManager.CreateDeviceInfoList(Application.Context);
            var ftDev = ftdManager.OpenByUsbDevice(Application.Context, device);
            // OpenByUsbDevice can return null, and Open turns that into an IOException. A device
            // that is returned but not open is handed back without any settings applied.
            if (ftDev != null)
            {
                if (ftDev.IsOpen)
                {
                    // Bit mode is reset to plain UART first, which clears any CBUS bit-bang mode
                    // left on the chip; Open may set it again later for some descriptions.
                    ftDev.SetBitMode(0, D2xxManager.FtBitmodeReset);
                    // set data characteristics, 8 bit, 1 stop bit, no parity
                    ftDev.SetDataCharacteristics(D2xxManager.FtDataBits8, D2xxManager.FtStopBits1, D2xxManager.FtParityNone);
                    ftDev.SetFlowControl(D2xxManager.FtFlowNone, 0x0b, 0x0d);
                    // The latency timer is set to zero here; the baud rate is set later, in Open,
                    // once the device type is known.
                    ftDev.SetLatencyTimer(0);
                }
            }
            return ftDev;
        }

        /// <summary>
        /// Opens serialPort connection
        /// </summary>
        /// <exception cref="IOException"/>
        public override void Open()
        {
            // Without permission this only starts the request and returns with the device still
            // closed, so Open has to be called again once the user has granted access.
            if (!manager.HasPermission(dev))
            {
                GetPermission();
                return;
            }
            ftDev = InitFTDeviceFromUsb(dev);
            if (ftDev == null)
            {
                throw new IOException("Couldn't find device");
            }

            // Lower-casing makes every match below case-insensitive. The branches are tested in
            // order and only the first match counts, which is why "peltevan smart" comes before
            // plain "peltevan". For example, "PeltEvan Smart" becomes "peltevan smart" and gets
            // 921600.
            var desc = ftDev.DeviceInfo.Description.ToLower();
            var needsPolarityChange = false;
            sbyte bits = 0x00;

            if (desc.Contains("stat") | desc.Contains("emstat"))
            {
                baudrate = 2000000;
            }
            else if (desc.Contains("ft232r"))
            {
                baudrate = 57600;
            }
            else if (desc.Contains("peltevan smart") || desc.Contains("brinotra"))
            {
                // bits becomes 0x01. Clearing 0x02 leaves it at 0x01, so both SetBitMode calls
                // send 0xf1 in CBUS bit-bang mode.
                bits |= 0x01;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                bits &= ~0x02;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 921600;
                needsPolarityChange = true;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else if (desc.Contains("bioan"))
            {
                bits |= 0x01;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                bits &= ~0x02;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 230400;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else if (desc.Contains("peltevan"))
            {
                bits |= 0x01;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                bits &= ~0x02;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 230400;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else if (desc.Contains("usbser usb serial converter") || desc.Contains("usbser usb serial chip"))
            {
                baudrate = 230400;
            }
            else if (desc.Contains("stripstat") || desc.Contains("emclamp"))
            {
                // 0xf7 OR 0x00 sends 0xf7, a different CBUS pattern from the 0xf1 used by the
                // branches above.
                ftDev.SetBitMode((sbyte)(0xf7 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 230400;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else
            {
                // For unrecognised descriptions 230400 is tried first, and the rate drops to 57600
                // when TestConnection returns false.
                baudrate = 230400;
                if (!TestConnection())
                    baudrate = 57600;
            }
            // Runs after the branch, so whichever rate was chosen is the one the chip uses.
            ftDev.SetBaudRate(baudrate);

            // Only the "peltevan smart"/"brinotra" branch sets this flag. Flow control is
            // re-applied with 0x0100 after the baud rate is set, replacing the 0 set during
            // initialization.
            if (needsPolarityChange)
            {
                ftDev.SetFlowControl(D2xxManager.FtFlowRtsCts, 0x0b, 0x0d);
            }
            // base.Open runs only after the chip is open and configured.
            base.Open();
        }

        protected override async Task OpenAsyncInternal()
        {
            // Unlike Open, this waits for the user's answer and throws if access is refused.
            if (!await GetPermission())
            {
                throw new Exception("Unable to find device permision for USB");
            }
            ftDev = InitFTDeviceFromUsb(dev);
            if (ftDev == null)
            {
                throw new IOException("Couldn't find device");
            }

            // Makes the same description-based choice as Open, with the same branch order, so the
            // two paths set the same rate, pin state and DeviceProtocol for a given chip.
            var desc = ftDev.DeviceInfo.Description.ToLower();
            var needsPolarityChange = false;
            sbyte bits = 0x00;

            if (desc.Contains("stat") || desc.Contains("emstat"))
            {
                baudrate = 2000000;
            }
            else if (desc.Contains("ft232r"))
            {
                baudrate = 57600;
            }
            else if (desc.Contains("peltevan smart") || desc.Contains("brinotra"))
            {
                bits |= 0x01;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                bits &= ~0x02;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 921600;
                needsPolarityChange = true;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else if (desc.Contains("bioan"))
            {
                bits |= 0x01;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                bits &= ~0x02;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 230400;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else if (desc.Contains("peltevan"))
            {
                bits |= 0x01;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                bits &= ~0x02;
                ftDev.SetBitMode((sbyte)(0xf0 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 230400;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else if (desc.Contains("usbser usb serial converter") || desc.Contains("usbser usb serial chip"))
            {
                baudrate = 230400;
            }
            else if (desc.Contains("stripstat") || desc.Contains("emclamp"))
            {
                ftDev.SetBitMode((sbyte)(0xf7 | bits), D2xxManager.FtBitmodeCbusBitbang);
                baudrate = 230400;
                DeviceProtocol = DeviceProtocol.EmStat;
            }
            else
            {
                baudrate = 230400;
                // Uses the async connection test, so the caller is not blocked while the 230400
                // rate is tried.
                if (!(await TestConnectionAsync()))
                {
                    baudrate = 57600;
                }
            }
            ftDev.SetBaudRate(baudrate);

            if (needsPolarityChange)
            {
                ftDev.SetFlowControl(D2xxManager.FtFlowRtsCts, 0x0b, 0x0d);
            }
            await base.OpenAsyncInternal();
        }


        /// <summary>
        /// Connects to the CALVOLOR device with a specific baudrate.
        /// </summary>
        /// <param name="baudrate">The baudrate.</param>
        /// <exception cref="IOException">No serial device was found.</exception>
        public override void Open(int baudrate)
        {
            // Without permission this only starts the request and returns without opening, as Open
            // does: the answer comes by broadcast on the main thread, which waiting here would block.
            var permissionTask = GetPermission();
            if (!permissionTask.IsCompleted)
                return;

            // The task is already complete at this point, so reading Result does not block.
            if (!permissionTask.Result)
            {
                throw new Exception("Unable to find device permision for USB");
            }

            // The field is set before the chip is opened, so Baudrate reports the requested rate
            // even if opening then fails.
            this.baudrate = baudrate;
            ftDev = InitFTDeviceFromUsb(dev);
            if (ftDev == null)
            {
                throw new IOException("Couldn't find device");
            }
            ftDev.SetBaudRate(this.baudrate);
            base.Open();
        }

        protected override async Task OpenAsyncInternal(int baudrate)
        {
            if (!await GetPermission())
            {
                throw new Exception("Unable to find device permision for USB");
            }
            this.baudrate = baudrate;
            ftDev = InitFTDeviceFromUsb(dev);
            if (ftDev == null)
            {
                throw new IOException("Couldn't find device");
            }
            ftDev.SetBaudRate(this.baudrate);
            // Finishes through the base OpenAsyncInternal, as Open(int) does through base.Open, so
            // the rate set above is kept.
            await base.OpenAsyncInternal();
        }

        /// <summary>
        /// Writes text
        /// </summary>
        public override void Write(string str)
        {
            // ASCII encoding turns any non-ASCII character into '?', so only 7-bit text reaches
            // the device unchanged.
            ftDev.Write(Encoding.ASCII.GetBytes(str));
        }

        /// <summary>
        /// Writes text
        /// </summary>
        protected override async Task WriteAsyncInternal(string s)
        {
            // The blocking D2XX write runs on a thread-pool thread so the caller's thread is not
            // held during the transfer.
            await Task.Run(() => Write(s));
        }

        /// <summary>
        /// Closes the CALVOLOR device if it is open.
        /// </summary>
        protected override void OnClose()
        {
            // Does nothing when no Open call has created ftDev or when it is already closed.
            if (ftDev?.IsOpen == true)
            {
                ftDev.Close();
            }
        }

        /// <summary>
        /// Read data to buffer and return number of bytes written to buffer.
        /// Note that read count &lt; buffer length if not enough data was read.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
        protected override int InternalRead(byte[] buffer, int maxCount)
        {
            // Returns -1 when nothing is queued, without calling Read.
            if (ftDev.QueueStatus <= 0)
                return -1;

            // Reads at most what is queued. For example, with maxCount 64 and 10 bytes queued, 10
            // are read; with 100 queued, 64 are read.
            int readLength = (maxCount < ftDev.QueueStatus) ? maxCount : ftDev.QueueStatus;

            return ftDev.Read(buffer, readLength);
        }

        /// <summary>
        /// Returns a string about the device settings
        /// </summary>
        /// <returns>string about the device settings</returns>
        public override string ToString()
        {
            if (dev != null)
            {
                // From API 29 the serial number can't be read without USB permission, so only the
                // product name is shown, or an empty string when there is none.
                if ((int)Build.VERSION.SdkInt >= 29 && !manager.HasPermission(dev))
                {
                    return dev.ProductName ?? string.Empty;
                }
                else
                {
                    return dev.ProductName + " (" + dev.SerialNumber + ")";
                }
            }
            return "Not initialized";
        }


        /// <summary>
        /// Obtains the permission for this application to open the USB.
        /// </summary>
        /// <returns></returns>
        protected async Task<bool> GetPermission()
        {
            // Completes at once when no manager was supplied or permission is already held;
            // Open(int) depends on this to go ahead synchronously.
            if (manager == null || manager.HasPermission(dev))
            {
                return true;
            }
            var tcs = new TaskCompletionSource<bool>();
            var receiver = new PermissionReceiver(tcs);
            // The receiver is registered before the request is made, so a quick answer cannot
            // arrive before anyone is listening. The finally block removes it once the task
            // completes, whether or not access was granted.
            Application.Context.RegisterReceiver(receiver, permissionFilter, ReceiverFlags.Exported);
            try
            {
                manager.RequestPermission(dev, permissionIntent);
                return await tcs.Task;
            }
            finally
            {
                Application.Context.UnregisterReceiver(receiver);
            }
        }

        private sealed class PermissionReceiver : BroadcastReceiver
        {
            private readonly TaskCompletionSource<bool> tcs;

            public PermissionReceiver(TaskCompletionSource<bool> tcs)
            {
                this.tcs = tcs;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Intents with any other action are ignored and leave the task waiting.
                if (intent.Action == ACTION_USB_PERMISSION)
                {
                    // API 33 added the typed GetParcelableExtra overload; older versions use the
                    // untyped one. The device read here is discarded.
                    if ((int)Build.VERSION.SdkInt < 33)
                    {
                        _ = (UsbDevice)intent.GetParcelableExtra("EXTRA_DEVICE_KEY");
                    }
                    else
                    {
                        _ = (UsbDevice)intent.GetParcelableExtra("EXTRA_DEVICE_KEY", Java.Lang.Class.FromType(typeof(UsbDevice)));
                    }
                    // A missing extra counts as refused, so GetPermission returns false.
                    bool granted = intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false);
                    tcs.SetResult(granted);
                }
            }
        }
    }
}
