using System;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using CalnoRen.Devices;
using CalnoRen.CalbeNia.Utils;
using static CalnoRen.CalbeNia.Comm.UsbChildActivity;

namespace CalnoRen.CalbeNia.Comm
{
    /// <summary>
    /// ChildActivity for USB device connection.
    /// Constructor has an optional autoConnectOnUSBDeviceAttached parameter for whether to auto connect when a USB device is attached to the Android device.
    /// This parameter is true by default, which means when a USB device is attached, it will automatically connect to it.
    /// You may want to set it to false if you don't want any device to automatically connect when the app is launched.
    /// For example, if you have a music player app and a device is also attached to the Android device, you don't want the app to connect to the device, which is not intended for your app.
    /// </summary>
    public class UsbChildActivity : ChildActivity
    {
        /// <summary>
        /// This string acts both as the filter action for the receiver and as the action of the
        /// permission PendingIntent, so the two must match.
        /// </summary>
        private static string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";

        //shenanigans to register the right vendor and product ids with Android for automatic launching of app
        private enum PID
        {
            PID_PS = 53632,
            PID_ES = 53633,
            PID_PS4 = 53634,
            PID_PICO = 24597,
            PID_ES4LR = 0,
            PID_ES4HR = 1,
            PID_MES4LR = 6,
            PID_MES4HR = 7,
            PID_ES4X_LR = 8195,
            PID_ES4X_HR = 8196
        }

        public event DeviceConnectedHandler DeviceConnected;
        public delegate void DeviceConnectedHandler(object sender, Device device);
        public event DeviceDisconnectedHandler DeviceDisconnected;
        public delegate void DeviceDisconnectedHandler(object sender, UsbDevice usbDevice);

        public bool IsAppStartedByUSB = false;
        public bool AutoConnectOnUSBDeviceAttached = true;

        private bool m_bRegistered = false;
        private BroadcastReceiver m_bReceiver;

        /// <summary>
        /// UsbChildActivity constructor
        /// </summary>
        /// <param name="autoConnectOnUSBDeviceAttached">
        /// Optional autoConnectOnUSBDeviceAttached parameter for whether to auto connect when a USB device is attached to the Android device.
        /// This parameter is true by default, which means when a USB device is attached, it will automatically connect to it.
        /// You may want to set it to false if you don't want any device to automatically connect when the app is launched, for example, if you have a music player app and a device is also attached to your device.
        /// You don't want the app to connect to the device, which is not intended for your app. In this case, set autoConnectOnUSBDeviceAttached to false.
        /// </param>
        public UsbChildActivity(bool autoConnectOnUSBDeviceAttached = true)
        {
            AutoConnectOnUSBDeviceAttached = autoConnectOnUSBDeviceAttached;
        }

        /// <summary>
        /// Child class may call this method first when overriding this method to execute
        /// connection initialization for devices
        /// </summary>
        /// <param name="bundle"></param>
        public override void OnCreate(Bundle bundle)
        {
            RegisterUsbEventsAndStuff();
        }

        /// <summary>
        /// Child class may call this method first when overriding this method to execute
        /// cleanup related to device connections
        /// </summary>
        public override void OnDestroy()
        {
            UnregisterReceivers();
        }

        /// <summary>
        /// Invoked when the USB device is attached to the Android device
        /// </summary>
        /// <param name="intent"></param>
        public override void OnNewIntent(Intent intent)
        {
            // Set on any new intent, even one that is not a USB attach.
            IsAppStartedByUSB = true;
            var intentAction = intent.Action;
            if (UsbManager.ActionUsbDeviceAttached.Equals(intentAction))
            {
                if (AutoConnectOnUSBDeviceAttached)
                {
                    // From API 33 the typed overload of GetParcelableExtra is used; older releases
                    // only offer the untyped one.
                    UsbDevice usbDevice = (int)Build.VERSION.SdkInt >= 33 ? (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice))) : (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                    ConnectToUsbDevice(usbDevice);
                }
            }
        }

        private void ConnectToUsbDevice(UsbDevice device)
        {
            // The flag is checked again here because the permission and attach broadcasts call
            // this method directly, bypassing the check in OnNewIntent.
            if (!AutoConnectOnUSBDeviceAttached || device == null)
            {
                return;
            }

            UsbManager usbManager = (UsbManager)ParentActivity.GetSystemService(Context.UsbService);
            Device d = null;

            // Only these two vendor IDs are considered; any other vendor leaves d null, so no
            // DeviceConnected event is raised.
            if (device.VendorId == 0x0403 || device.VendorId == 0x300A)
            {
                // The cast accepts any int, so an unlisted product ID becomes an unnamed PID
                // value, matches neither branch below, and d stays null.
                PID pid = (PID)device.ProductId;
                // These product IDs go through the CALVOLOR serial-chip driver; the second branch
                // sends the rest through the CDC driver. A new PID member must be added to one of
                // the branches or it is never connected.
                if (pid == PID.PID_PS || pid == PID.PID_ES || pid == PID.PID_PICO)
                {
                    d = new CALVOLORDevice(device, usbManager);
                }
                else if (pid == PID.PID_PS4 || pid == PID.PID_ES4LR || pid == PID.PID_ES4HR || pid == PID.PID_MES4LR
                    || pid == PID.PID_MES4HR || pid == PID.PID_ES4X_LR || pid == PID.PID_ES4X_HR)
                {
                    d = new UsbCdcDevice(usbManager, device);
                }
            }

            // DeviceConnected is raised only when one of the drivers above was built; unknown
            // devices are dropped silently.
            if (d != null)
                DeviceConnected?.Invoke(this, d);
        }

        /// <summary>
        /// The event passes the raw UsbDevice rather than the Device built on connect, so
        /// subscribers have to match it themselves.
        /// </summary>
        private void CheckDeviceDisconnected(UsbDevice e)
        {
            if (e == null)
                return;

            DeviceDisconnected?.Invoke(this, e);
        }

        private bool isRegisteredWithAndroid(UsbDevice device)
        {
            if (0x0403 == device.VendorId || 0x300A == device.VendorId)
            {
                // Enum.IsDefined checks the numeric value against the PID members, so any listed
                // product ID under either vendor counts, including the small values 0, 1, 6 and 7.
                return Enum.IsDefined(typeof(PID), device.ProductId);
            }

            return false;
        }

        /// <summary>
        /// Registers for USB device attached and detached events,
        /// and also looks through connected USB devices to check if there is a device
        /// that has been attached before the app starts, then invokes an event for the connection
        /// </summary>
        private void RegisterUsbEventsAndStuff()
        {
            if (!m_bRegistered)
            {
                // The flag is set first so a repeated OnCreate does not register a second
                // receiver; UnregisterReceivers clears it again.
                m_bRegistered = true;

                m_bReceiver = new UsbIntentReceiver(this);

                // register for future attach/detach events
                IntentFilter filter = new IntentFilter();
                filter.AddAction(UsbManager.ActionUsbDeviceAttached);
                filter.AddAction(UsbManager.ActionUsbDeviceDetached);
                filter.AddAction(ACTION_USB_PERMISSION);

                // The receiver is registered before the scan below, so a permission reply to a
                // request made during the scan is always received.
                ParentActivity.RegisterReceiver(m_bReceiver, filter, (ActivityFlags)ReceiverFlags.NotExported);

                //We register the appropriate vid/pid combinations so our app is automatically started
                //we don't yet connect to the device yet since we may be connecting over another driver type (e.g., Tickle or CDC)
                CALVOLORDevice.RegisterPIDVID(ParentActivity, 0x0403, (int)PID.PID_ES); //ES
                CALVOLORDevice.RegisterPIDVID(ParentActivity, 0x0403, (int)PID.PID_PS);

                if (AutoConnectOnUSBDeviceAttached)
                {
                    UsbManager usbManager = (UsbManager)ParentActivity.GetSystemService(Context.UsbService);

                    //Try to connect to existing device (e.g. if the app was started by USB) 
                    foreach (UsbDevice device in usbManager.DeviceList.Values)
                    {
                        if (isRegisteredWithAndroid(device))
                        {
                            if (usbManager.HasPermission(device))
                            {
                                ConnectToUsbDevice(device);
                                // The loop stops at the first registered device, whether it
                                // connects or a permission request is sent, so with two supported
                                // instruments attached only one is handled at start-up.
                                return;
                            }
                            else
                            {
                                Intent intent = new Intent(ACTION_USB_PERMISSION);
                                // The explicit package, together with the NotExported receiver
                                // flag below, keeps the permission broadcast inside this app.
                                intent.SetPackage(ParentActivity.PackageName);
                                // From API 23 the PendingIntent is Mutable so the system can add
                                // the device and the granted flag as extras.
                                var permissionIntent = (int)Build.VERSION.SdkInt >= 23
                                    ? PendingIntent.GetBroadcast(ParentActivity, 0, intent, PendingIntentFlags.Mutable)
                                    : PendingIntent.GetBroadcast(ParentActivity, 0, new Intent(ACTION_USB_PERMISSION), 0);
                                // The answer comes back as an ACTION_USB_PERMISSION broadcast to
                                // UsbIntentReceiver, which connects only when permission was
                                // granted.
                                usbManager.RequestPermission(device, permissionIntent);
                                return;
                            }
                        }
                    }
                }

                //If the device was attached while the app was not running
                //we'll get the intent when the app is launched
            }
        }

        /// <summary>
        /// Unregisters the BroadcastReceiver that has been registered for USB device attached and detached events
        /// </summary>
        private void UnregisterReceivers()
        {
            if (m_bRegistered)
            {
                m_bRegistered = false;

                // m_bReceiver is non-null here because it is only assigned while m_bRegistered is
                // set.
                ParentActivity.UnregisterReceiver(m_bReceiver);
                m_bReceiver = null;
            }
        }

        // this class automatically connects to the selected USB device if the app is started by plugging in a new
        // device, or if the app was started by selecting a USB device in case it's "pending" the connection...
        private sealed class UsbIntentReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Holds the owning UsbChildActivity to reach its private connect and disconnect
            /// methods and its ParentActivity.
            /// </summary>
            private UsbChildActivity m_parentActivity;

            public UsbIntentReceiver(UsbChildActivity parent)
            {
                m_parentActivity = parent;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                string LOGTAG = "UsbBroadcastReceiver.OnReceive";
                var action = intent.Action;
                // The three actions are tested in turn rather than with else, but an intent has
                // only one action, so at most one block runs.
                if (ACTION_USB_PERMISSION.Equals(action))
                {
                    UsbDevice device = (int)Build.VERSION.SdkInt >= 33 ? (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice))) : (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                    // If the extra is missing, access is treated as denied and only logged.
                    if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false))
                        m_parentActivity.ConnectToUsbDevice(device);
                    else
                        Android.Util.Log.Debug(LOGTAG, "permission denied for device " + device);

                }

                if (UsbManager.ActionUsbDeviceAttached.Equals(action))
                {
                    UsbDevice device = (int)Build.VERSION.SdkInt >= 33 ? (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice))) : (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                    UsbManager usbManager = (UsbManager)m_parentActivity.ParentActivity.GetSystemService(Context.UsbService);

                    // A null device from a missing extra would throw here, since
                    // isRegisteredWithAndroid reads VendorId without a null check.
                    if (m_parentActivity.isRegisteredWithAndroid(device))
                    {
                        if (usbManager.HasPermission(device))
                        {
                            m_parentActivity.ConnectToUsbDevice(device);
                        }
                        else
                        {
                            Intent permission = new Intent(ACTION_USB_PERMISSION);
                            permission.SetPackage(m_parentActivity.ParentActivity.PackageName);
                            var permissionIntent = (int)Build.VERSION.SdkInt >= 23
                                ? PendingIntent.GetBroadcast(m_parentActivity.ParentActivity, 0, permission, PendingIntentFlags.Mutable)
                                : PendingIntent.GetBroadcast(m_parentActivity.ParentActivity, 0, new Intent(ACTION_USB_PERMISSION), 0);
                            usbManager.RequestPermission(device, permissionIntent);
                        }
                    }
                }

                if (UsbManager.ActionUsbDeviceDetached.Equals(action))
                {
                    UsbDevice device = (int)Build.VERSION.SdkInt >= 33 ? (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice))) : (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

                    // Detach events for unsupported devices are ignored, so DeviceDisconnected
                    // only ever reports supported instruments.
                    if (m_parentActivity.isRegisteredWithAndroid(device))
                        m_parentActivity.CheckDeviceDisconnected(device);
                }
            }
        }
    }
}
