/*
 * Talks to a USB device over the bulk endpoints of its CDC data interface, feeding the threaded
 * read base. Open finds the first CDC data interface, claims it, records its IN and OUT endpoints
 * and then starts the base polling. If the app lacks USB permission, the synchronous Open only
 * fires a permission request and returns, while OpenAsync awaits the answer and retries opening.
 * Permission answers arrive as a broadcast caught by a receiver registered only while the request
 * is pending. Writes send ASCII bytes with a 5 s timeout, and each poll reads up to one packet
 * with a 20 ms timeout.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Hardware.Usb;
using Android.Content;
using Android.OS;

namespace CalnoRen.CalbeNia.Comm
{
    public class UsbCdcDevice : ThreadedReadDevice, IDisposable
    {
        const string ACTION_USB_PERMISSION = "com.cor.calnoren.USB_PERMISSION";

        private readonly UsbManager manager;
        private readonly UsbDevice device;
        private UsbDeviceConnection connection;
        private UsbInterface usbInterface;
        private UsbEndpoint endpointOut;
        private UsbEndpoint endpointIn;
        /// <summary>
        /// Receive buffer sized to the IN endpoint's max packet size; InternalRead copies from it
        /// into the caller's array.
        /// </summary>
        private byte[] inBuff;
        private PendingIntent permissionIntent;
        private IntentFilter permissionIntentFilter;

        public UsbCdcDevice(UsbManager manager, UsbDevice device)
        {
            this.manager = manager;
            this.device = device;

            var permsissionIntent = new Intent(ACTION_USB_PERMISSION);
            permsissionIntent.SetPackage(Application.Context.PackageName);
            // From Android M on, the intent is limited to this package and marked mutable so the
            // system can add the device and grant extras to it; older versions use an intent
            // without a package and no flags.
            permissionIntent = Build.VERSION.SdkInt >= BuildVersionCodes.M ?
                PendingIntent.GetBroadcast(Application.Context, 0, permsissionIntent, Android.App.PendingIntentFlags.Mutable) :
                PendingIntent.GetBroadcast(Application.Context, 0, new Intent(ACTION_USB_PERMISSION), 0);

            permissionIntentFilter = new IntentFilter(ACTION_USB_PERMISSION);
        }

        public UsbDevice UsbDevice => device;

        public override int Baudrate => 0;
        public override bool SupportsDownloading => false;
        public override bool IsWireless => false;
        public override bool IsProgramPortOnly => false;

        public override void Open()
        {
            if (connection != null)
                Close();
            connection = manager.OpenDevice(device);

            for (int i = 0; i < device.InterfaceCount; i++)
            {
                UsbInterface tmpInterface = device.GetInterface(i);
                if (tmpInterface.InterfaceClass == UsbClass.CdcData)
                {
                    // Without permission the request is started but not awaited, and Open returns
                    // without claiming the interface or starting the read timer.
                    if (!manager.HasPermission(device))
                    {
                        _ = GetPermission();
                        return;
                    }

                    // If claiming fails the search stops without recording endpoints for this
                    // interface.
                    if (!connection.ClaimInterface(tmpInterface, true))
                        break;

                    usbInterface = tmpInterface;

                    // The last OUT and last IN endpoint found are kept; the IN endpoint's packet
                    // size fixes the receive buffer.
                    for (int e = 0; e < tmpInterface.EndpointCount; e++)
                    {
                        UsbEndpoint tmpEndpoint = tmpInterface.GetEndpoint(e);
                        if (tmpEndpoint.Direction == UsbAddressing.Out)
                        {
                            endpointOut = tmpEndpoint;
                        }
                        else if (tmpEndpoint.Direction == UsbAddressing.In)
                        {
                            endpointIn = tmpEndpoint;
                            inBuff = new byte[endpointIn.MaxPacketSize];
                        }
                    }
                    break;
                }
            }
            if (endpointOut == null || endpointIn == null)
            {
                throw new IOException("Not a CalnoRen USB device.");
            }
            base.Open();
        }
        protected override async Task OpenAsyncInternal()
        {
            if (connection != null)
                Close();
            connection = manager.OpenDevice(device);

            for (int i = 0; i < device.InterfaceCount; i++)
            {
                UsbInterface tmpInterface = device.GetInterface(i);
                if (tmpInterface.InterfaceClass == UsbClass.CdcData)
                {                    
                    if (!manager.HasPermission(device))
                    {
                        // Waits for the grant flag from the permission broadcast; a refusal
                        // throws.
                        bool result = await GetPermission();
                        if (!result)
                        {
                            throw new Exception("CalnoRen does not have USB permission.");
                        }

                        // The connection opened before permission was held may be null, so after a
                        // 50 ms pause it is retried up to 3 times, 50 ms apart; e.g. if the second
                        // retry succeeds, the wait is about 150 ms.
                        int attempts = 3;
                        await Task.Delay(50);
                        //try reopen
                        while (connection == null && attempts > 0)
                        {
                            connection = manager.OpenDevice(device);
                            --attempts;
                            await Task.Delay(50);
                        }
                    }

                    if (!connection.ClaimInterface(tmpInterface, true))
                        break;

                    usbInterface = tmpInterface;

                    for (int e = 0; e < tmpInterface.EndpointCount; e++)
                    {
                        UsbEndpoint tmpEndpoint = tmpInterface.GetEndpoint(e);
                        if (tmpEndpoint.Direction == UsbAddressing.Out)
                        {
                            endpointOut = tmpEndpoint;
                        }
                        else if (tmpEndpoint.Direction == UsbAddressing.In)
                        {
                            endpointIn = tmpEndpoint;
                            inBuff = new byte[endpointIn.MaxPacketSize];
                        }
                    }
                    break;
                }
            }
            if (endpointOut == null || endpointIn == null)
            {
                throw new IOException("Not a CalnoRen USB device.");
            }
            await base.OpenAsyncInternal();
        }

        public override void Write(string str)
        {
            // ASCII gives one byte per character, so str.Length is the byte count; fewer bytes
            // sent within 5000 ms, or a negative result on failure, throws a timeout.
            if (connection.BulkTransfer(endpointOut, Encoding.ASCII.GetBytes(str), str.Length, 5000) != str.Length)
            {
                throw new TimeoutException("CalnoRen write timeout: " + str);
            }
        }
        protected override async Task WriteAsyncInternal(string str)
        {
            if (await connection.BulkTransferAsync(endpointOut, Encoding.ASCII.GetBytes(str), str.Length, 5000) != str.Length)
            {
                throw new TimeoutException("CalnoRen write timeout: " + str);
            }
        }

        /// <summary>
        /// Called by the base Close after the read timer is stopped; the claimed interface is
        /// released before the connection is closed.
        /// </summary>
        protected override void OnClose()
        {
            connection.ReleaseInterface(usbInterface);
            connection.Close();
        }
        protected override int InternalRead(byte[] buffer, int maxCount)
        {
            // Reads at most one packet or maxCount bytes, whichever is smaller, waiting up to 20
            // ms; a zero or negative result is passed on and ends the base read loop.
            int bytesRead = connection.BulkTransfer(endpointIn, inBuff, inBuff.Length < maxCount ? inBuff.Length : maxCount, 20);
            if (bytesRead <= 0)
                return bytesRead;

            Array.Copy(inBuff, buffer, bytesRead);
            return bytesRead;

        }
        public override string ToString()
        {
            if (device != null)
            {
                if ((Build.VERSION.SdkInt >= BuildVersionCodes.Q) && !manager.HasPermission(device))
                {
                    //if the app has no permission, SerialNumber will fail ==> must ask for permission to avoid crash.
                    return device.ProductName ?? string.Empty;
                }
                return device.ProductName + " (" + device.SerialNumber + ")";
            }
            return "nullptr?";
        }
        /// <summary>
        /// Completes true at once when there is no manager or permission is already held; otherwise
        /// registers the receiver, asks the system and completes with the broadcast's grant flag,
        /// unregistering in finally even if the request throws.
        /// </summary>
        protected async Task<bool> GetPermission()
        {
            if (manager == null || manager.HasPermission(device))
                return true;

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            BroadcastReceiver permissionReceiver = new PermissionReceiver(tcs);
            Application.Context.RegisterReceiver(permissionReceiver, permissionIntentFilter, ActivityFlags.ReceiverExported);
            try
            {
                manager.RequestPermission(device, permissionIntent);
                return await tcs.Task;
            }
            finally
            {
                Application.Context.UnregisterReceiver(permissionReceiver);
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
                // Broadcasts with another action are ignored and leave the task pending.
                if (intent.Action == ACTION_USB_PERMISSION)
                {
                    // On Tiramisu and later the typed overload is used; either way the device
                    // extra is discarded and only the grant flag, false when absent, sets the
                    // result.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                    {
                        _ = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                    }
                    else
                    {
                        _ = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice)));
                    }
                    bool granted = intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false);
                    tcs.SetResult(granted);
                }
            }
        }
    }
}
