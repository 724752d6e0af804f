using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.CalbeNia.Comm
{
    /// <summary>
    /// A class to discover Android devices - USB or Bluetooth (classic and LE)
    /// NOTE: Device scan requires Location permission.
    /// </summary>
    public class DeviceDiscoverer : IDisposable
    {
        /// <summary>
        /// An event that is fired when a device scan has started.
        /// </summary>
        public event EventHandler ScanStarted;

        /// <summary>
        /// An event that is fired when the device scan has completed
        /// </summary>
        public event EventHandler ScanCompleted;

        /// <summary>
        /// An event that is fired when a device has been discovered
        /// Requires <see cref="Discover(bool, bool, CancellationToken?)"/> to be called to start device discovery
        /// </summary>
        public event EventHandler<Device> DeviceDiscovered;

        /// <summary>
        /// An event that is fired when a device has been lost
        /// Requires <see cref="Discover(bool, bool, CancellationToken?)"/> to be called to start device discovery
        /// </summary>
        public event EventHandler<Device> DeviceRemoved;

        private BluetoothBroadcastReceiver btBroadcastReceiver;
        private BluetoothAdapter btAdapter;
        private volatile bool bluetoothDiscoveryRunning;

        private UsbManager usbManager;
        private UsbReceiver usbBroadCastReceiver;
        private Action<Device> btDeviceFoundHandler;
        private Action btDiscoveryFinishedHandler;
        private Action<UsbDevice> usbDeviceAttachHandler;
        private Action<UsbDevice> usbDeviceDetachHandler;
        private CancellationTokenSource cancellationTokenSource;

        #region Types

        private enum PID
        {
            PID_PS = 0xD180,
            PID_ES = 0xD181,
            PID_PICO = 0x6015,
            PID_PS4 = 0xD182,
            PID_ES4_LR = 0x0000,
            PID_ES4_HR = 0x0001,  
            PID_ES4X_LR = 0x2003,
            PID_ES4X_HR = 0x2004,
            PID_MES4_LR = 0x0006,
            PID_MES4_HR = 0x0007
        }

        private const int VID_CALVOLOR = 0x0403;
        private const int VID_CALNOREN = 0x300A;

        #endregion

        #region variables

        /// <summary>
        /// The bluetooth service prefix string. All bluetooth device names will start with this string. Value: "PSLink" 
        /// </summary>
        public static string BluetoothFilterPrefix = "PSLink";
        #endregion

        /// <summary>
        /// Constructor for device discovery class; intialized broadcast receivers and device object for
        /// corresponding Android OS.
        /// </summary>
        public DeviceDiscoverer()
        {     
            // USB and Bluetooth setup are in separate try blocks, so a failure in one still lets
            // the other be set up. Failures are swallowed, and the affected fields stay null.
            try
            {
                // Save usb manager for OTG devices
                usbManager = (UsbManager)Application.Context.GetSystemService(global::StringResources.Lookup(-1615339949));
                // Only these three product IDs are registered with CALVOLORDevice. They are the same
                // IDs that GetDeviceFromUsbDevice turns into CALVOLORDevice instances.
                CALVOLORDevice.RegisterPIDVID(Application.Context, VID_CALVOLOR, (int)PID.PID_ES);
                CALVOLORDevice.RegisterPIDVID(Application.Context, VID_CALVOLOR, (int)PID.PID_PS);
                CALVOLORDevice.RegisterPIDVID(Application.Context, VID_CALVOLOR, (int)PID.PID_PICO);

                // Set up usb device change broadcast receiver
                IntentFilter filters = new IntentFilter();
                filters.AddAction(UsbManager.ActionUsbDeviceAttached);
                filters.AddAction(UsbManager.ActionUsbDeviceDetached);
                usbBroadCastReceiver = new UsbReceiver();
                // The receiver stays registered for the object's lifetime, until Dispose
                // unregisters it. Handlers are attached per scan.
                Application.Context.RegisterReceiver(usbBroadCastReceiver, filters);
            }
            catch { }

            try
            {
                // Initialize bluetooth adapter and bluetooth broadcast receiver for all bluetooth devices
                BluetoothManager btService = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
                btAdapter = btService.Adapter;

                btBroadcastReceiver = new BluetoothBroadcastReceiver();
                IntentFilter filter = new IntentFilter(BluetoothDevice.ActionFound);
                Application.Context.RegisterReceiver(btBroadcastReceiver, filter);

                // The same receiver is registered a second time for the "discovery finished"
                // intent. OnReceive tells the two apart by the intent's action.
                filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
                Application.Context.RegisterReceiver(btBroadcastReceiver, filter);

            }
            catch { }
        }

        /// <summary>
        /// Discover compatible physical devices - USB and Bluetooth
        /// Specify a cancellation token for device scan duration (default = 20s) to stop device scanning.
        /// </summary>
        /// <param name="usb">False: exclude USB devices</param>
        /// <param name="bluetooth">False: exclude bluetooth devices</param>
        /// <param name="timeOut">Optional timeout parameter (milliseconds)</param>
        /// <returns>A <see cref="List{Device}"/> that were discovered.</returns>
        public async Task<List<Device>> Discover(bool usb = true, bool bluetooth = true, int timeOut = 20000)
        {
            // The timeout source is disposed only after the awaited scan has finished with its
            // token.
            using var cancellationTokenSource = new CancellationTokenSource(timeOut);
            return await this.Discover(usb, bluetooth, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Discover compatible physical devices - USB and Bluetooth
        /// Specify a cancellation token for device scan duration (default = 20s) to stop device scanning.
        /// </summary>
        /// <param name="usb">False: exclude USB devices</param>
        /// <param name="bluetooth">False: exclude bluetooth devices</param>
        /// <param name="cancellationToken">Cancellation token (default = 20 seconds)</param>
        /// <returns>A <see cref="List{Device}"/> that were discovered.</returns>
        public async Task<List<Device>> Discover(bool usb = true, bool bluetooth = true, CancellationToken? cancellationToken = null)
        {
            bluetoothDiscoveryRunning = false;
            // The internal source is what Cancel() signals. It gets the 20 s timeout only when no
            // caller token is given; with a caller token it has no timeout of its own, so the scan
            // then ends only when the caller's token or Cancel() fires.
            this.cancellationTokenSource = cancellationToken.HasValue ? new CancellationTokenSource() :
                new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // With a caller token, the linked source cancels when either the caller's token or
            // Cancel() fires. Without one, the same source serves both roles, and the finally
            // block relies on that identity check.
            CancellationTokenSource cancellationTokenSource = cancellationToken.HasValue ?
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Value, this.cancellationTokenSource.Token) :
                this.cancellationTokenSource;
            CancellationToken ct = cancellationTokenSource.Token;
            CancellationTokenRegistration? completionRegistration = null;
            CancellationTokenRegistration? usbRegistration = null;
            CancellationTokenRegistration? bluetoothRegistration = null;

            try
            {
                var taskCompletionSource = new TaskCompletionSource<bool>();
                List<Device> foundDevices = new List<Device>();
                // The scan has no natural end. Awaiting this source is the only way out past
                // setup, so the method returns only once the token is cancelled.
                completionRegistration = ct.Register(() => taskCompletionSource.SetResult(true));

                //USB stuff
                if (usb)
                {
                    // Both USB handlers capture this scan's list. They are stored in fields so the
                    // cancellation callback can remove exactly these delegates.
                    usbDeviceAttachHandler = (usbDevice) =>
                    {
                        Device device = GetDeviceFromUsbDevice(usbDevice);

                        if(device != null)
                        {
                            foundDevices.Add(device);
                            DeviceDiscovered?.Invoke(this, device);
                        }
                    };
                    
                    usbDeviceDetachHandler = (usbDevice) =>
                    {
                        // A detached device is matched by its Android DeviceId against the
                        // USB-backed entries only. Bluetooth entries never match.
                        Device device = foundDevices.FirstOrDefault(localDevice =>
                        {
                            switch(localDevice)
                            {
                                case CALVOLORDevice calvolorDev:
                                    return calvolorDev.UsbDevice.DeviceId == usbDevice.DeviceId;
                                case UsbCdcDevice usbDev:
                                    return usbDev.UsbDevice.DeviceId == usbDevice.DeviceId;
                                default:
                                    return false;
                            }
                        });
                        if (device != null)
                        {
                            // A detach is reported only for devices that were found in this scan.
                            // Other detaches produce no event.
                            foundDevices.Remove(device);
                            DeviceRemoved?.Invoke(this, device);
                        }
                    };
                    
                    usbBroadCastReceiver.AddAttachedHandler(usbDeviceAttachHandler);
                    usbBroadCastReceiver.AddDetachedHandler(usbDeviceDetachHandler);

                    // Handlers stay attached to the shared receiver until the token is cancelled.
                    // Attach and detach events that arrive during the wait are therefore reflected
                    // in the returned list.
                    usbRegistration = ct.Register(() =>
                    {
                        usbBroadCastReceiver.RemoveAttachedHandler(usbDeviceAttachHandler);
                        usbBroadCastReceiver.RemoveDetachedHandler(usbDeviceDetachHandler);
                    });

                    // Search through all connected usb devices. As long the device is in the usbmanager list,
                    // the app will have permission to access the device
                    foreach (UsbDevice usbDev in usbManager.DeviceList.Values)
                    {
                        Device foundDevice = GetDeviceFromUsbDevice(usbDev);

                        if (foundDevice != null)
                        {
                            foundDevices.Add(foundDevice);
                            DeviceDiscovered?.Invoke(this, foundDevice);
                        }

                        // If cancellation arrives while the attached devices are being enumerated,
                        // the method returns at once. Bluetooth discovery is skipped and the
                        // completion source is never awaited.
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            return foundDevices;
                        }
                    }
                }

                // Bluetooth Stuff
                if (bluetooth && btAdapter != null && btAdapter.IsEnabled && !btAdapter.IsDiscovering)
                {
                    // Logic to handle bluetooth discovery intents
                    // Adds device when the system sends a 'bluetooth device found' intent (if name is valid).
                    //    Devices that were already found are ignored
                    // Restarts discovery when the system sends a 'discovery finished' intent, until the scan is cancelled

                    bluetoothDiscoveryRunning = true;
                    btDeviceFoundHandler = (device) =>
                    {
                        // Devices already in the list are ignored, judged by the Device type's
                        // equality. The same remote device is reported many times across the
                        // repeated discovery runs.
                        if (!foundDevices.Contains(device))
                        {
                            foundDevices.Add(device);
                            DeviceDiscovered?.Invoke(this, device);
                        }
                    };
                    // Restarting on each "discovery finished" intent keeps discovery going for the
                    // whole scan duration. The cancellation check stops it from restarting once
                    // the scan is over.
                    btDiscoveryFinishedHandler = () =>
                    {
                        if (!ct.IsCancellationRequested)
                        {
                            btAdapter.StartDiscovery();
                        }
                    };

                    btBroadcastReceiver.AddDeviceFoundHandler(btDeviceFoundHandler);
                    btBroadcastReceiver.AddScanFinishedHandler(btDiscoveryFinishedHandler);

                    // On cancellation, discovery is stopped and both handlers are detached. A
                    // later "discovery finished" intent then cannot restart discovery for a scan
                    // that has ended.
                    bluetoothRegistration = ct.Register(() =>
                    {
                        btAdapter.CancelDiscovery();
                        btBroadcastReceiver.RemoveDeviceFoundHandler(btDeviceFoundHandler);
                        btBroadcastReceiver.RemoveScanFinishedHandler(btDiscoveryFinishedHandler);
                    });

                    btAdapter.StartDiscovery();
                }

                await taskCompletionSource.Task;

                return foundDevices;
            }
            finally
            {
                // The registrations are disposed before the token sources they belong to.
                completionRegistration?.Dispose();
                usbRegistration?.Dispose();
                bluetoothRegistration?.Dispose();
                cancellationTokenSource?.Dispose();
                // The internal source is disposed separately only when it differs from the linked
                // one. When they are the same object, it is covered by the dispose just above.
                if (this.cancellationTokenSource != cancellationTokenSource)
                {
                    this.cancellationTokenSource.Dispose();
                }
                // Clearing the field makes Cancel() a no-op until the next scan assigns a new
                // source.
                this.cancellationTokenSource = null;
                // This fires on every exit, including the early return from the USB loop and
                // exceptions thrown during setup.
                this.ScanCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private Device GetDeviceFromUsbDevice(UsbDevice usbDevice)
        {
            Device returnedDevice = null;
            // Both vendor IDs accept any product ID listed in PID. The product ID alone decides
            // whether an CALVOLORDevice or a UsbCdcDevice is built.
            if (usbDevice.VendorId == VID_CALVOLOR || usbDevice.VendorId == VID_CALNOREN)
            {
                // ProductId is an int, matching the enum's underlying type. Unknown product IDs
                // therefore return null rather than reaching the switch.
                if (Enum.IsDefined(typeof(PID), usbDevice.ProductId))
                {
                    switch (usbDevice.ProductId)
                    {
                        case (int)PID.PID_PS:
                        case (int)PID.PID_ES:
                        case (int)PID.PID_PICO:
                            returnedDevice = new CALVOLORDevice(usbDevice, usbManager);
                            break;

                        case (int)PID.PID_PS4:
                        case (int)PID.PID_ES4_LR:
                        case (int)PID.PID_ES4_HR:
                        case (int)PID.PID_ES4X_LR:
                        case (int)PID.PID_ES4X_HR:
                        case (int)PID.PID_MES4_LR:
                        case (int)PID.PID_MES4_HR:
                            returnedDevice = new UsbCdcDevice(usbManager, usbDevice);
                            break;
                    }
                }
            }
            // Null means the device is not a supported instrument, and callers skip it.
            return returnedDevice;
        }

        /// <summary>
        /// Cancel a device discovery
        /// </summary>
        public void Cancel()
        {
            // This does nothing when no scan is running, because the field is null between scans.
            this.cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Disposable method for DeviceDiscoverer
        /// </summary>
        public void Dispose()
        {
            // Only DeviceDiscovered is cleared here; the other events keep their subscribers.
            DeviceDiscovered = null;
            if (this.cancellationTokenSource != null)
            {
                // Cancelling first lets a running scan detach its handlers and complete before the
                // receivers are unregistered.
                this.Cancel();
            }
            if (usbBroadCastReceiver != null)
            {
                Application.Context.UnregisterReceiver(usbBroadCastReceiver);
                usbBroadCastReceiver.Dispose();
            }
            if (btBroadcastReceiver != null)
            {
                Application.Context.UnregisterReceiver(btBroadcastReceiver);
                btBroadcastReceiver.Dispose();
                btAdapter = null;
            }
            usbManager = null;
        }

        private sealed class BluetoothBroadcastReceiver : BroadcastReceiver
        {
            private readonly object handlerLock = new object();
            Action<Device> deviceFoundHandler;
            Action discoveryFinishedHandler;

            internal void AddDeviceFoundHandler(Action<Device> handler)
            {
                // The lock serializes adding and removing handlers. OnReceive reads the delegate
                // field without the lock, and because delegates are immutable it invokes a
                // consistent snapshot.
                lock (handlerLock)
                {
                    deviceFoundHandler += handler;
                }
            }

            internal void RemoveDeviceFoundHandler(Action<Device> handler)
            {
                lock (handlerLock)
                {
                    deviceFoundHandler -= handler;
                }
            }

            internal void AddScanFinishedHandler(Action handler)
            {
                lock (handlerLock)
                {
                    discoveryFinishedHandler += handler;
                }
            }

            internal void RemoveScanFinishedHandler(Action handler)
            {
                lock (handlerLock)
                {
                    discoveryFinishedHandler -= handler;
                }
            }

            /// <summary>
            /// Overrides OnReceive method. Handles receiving responses to bluetooth search. 
            /// </summary>
            /// <param name="context"></param>
            /// <param name="intent"></param>
            public override void OnReceive(Context context, Intent intent)
            {
                switch (intent.Action)
                {
                    case BluetoothDevice.ActionFound:
                        {
                            //Bluetooth device found, if the name matches the filter prefix pass it to the handler
                            BluetoothDevice device = (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu) ? 
                                (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice, Java.Lang.Class.FromType(typeof(BluetoothDevice))) :
                                (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                            // Names starting with "PSLink" are always accepted, whatever
                            // BluetoothFilterPrefix holds. The field is used as a case-insensitive
                            // prefix match on the name.
                            if (device?.Name != null && (device.Name.StartsWith("PSLink", StringComparison.OrdinalIgnoreCase)
                                || device.Name.StartsWith(DeviceDiscoverer.BluetoothFilterPrefix, StringComparison.OrdinalIgnoreCase)))
                            {
                                Device foundDevice;

                                // Every type other than LE, including dual-mode and unknown, is
                                // treated as a classic Bluetooth device.
                                if (device.Type != BluetoothDeviceType.Le)
                                {
                                    foundDevice = new BlueToothDevice(device);
                                }
                                else
                                {
                                    foundDevice = new BLEDevice(device);
                                }

                                deviceFoundHandler?.Invoke(foundDevice);
                            }
                        }
                        break;// End device found

                    case BluetoothAdapter.ActionDiscoveryFinished:
                        discoveryFinishedHandler?.Invoke();
                        break; // Discovery finished
                }
            }

            /// <summary>
            /// Actions executed when the bluetooth broadcast receiver is disposed
            /// </summary>
            /// <param name="disposing">Indicates whether this is a manual invocation</param>
            protected override void Dispose(bool disposing)
            {
                // Clearing the delegates means no handler runs after disposal, even if an intent
                // is still delivered.
                deviceFoundHandler = null;
                discoveryFinishedHandler = null;
                base.Dispose(disposing);
            }
        }

        private sealed class UsbReceiver : BroadcastReceiver
        {
            private readonly object handlerLock = new object();
            Action<UsbDevice> usbDeviceAttachedHandler;
            Action<UsbDevice> usbDeviceDetachedHandler;

            internal void AddAttachedHandler(Action<UsbDevice> handler)
            {
                lock (handlerLock)
                {
                    usbDeviceAttachedHandler += handler;
                }
            }

            internal void RemoveAttachedHandler(Action<UsbDevice> handler)
            {
                lock (handlerLock)
                {
                    usbDeviceAttachedHandler -= handler;
                }
            }

            internal void AddDetachedHandler(Action<UsbDevice> handler)
            {
                lock (handlerLock)
                {
                    usbDeviceDetachedHandler += handler;
                }
            }

            internal void RemoveDetachedHandler(Action<UsbDevice> handler)
            {
                lock (handlerLock)
                {
                    usbDeviceDetachedHandler -= handler;
                }
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // The action is read null-safely, so a null intent matches no case and is ignored.
                switch (intent?.Action)
                {
                    case UsbManager.ActionUsbDeviceAttached:
                        {
                            UsbDevice usbDevice = (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu) ? 
                                (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice))) : 
                                (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                            // The device may be null if the extra is missing; the attach handler
                            // passes it straight to GetDeviceFromUsbDevice.
                            usbDeviceAttachedHandler?.Invoke(usbDevice);
                        }
                        break;

                    case UsbManager.ActionUsbDeviceDetached:
                        UsbDevice detachedDevice = (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu) ?
                            (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice))) :
                            (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                        usbDeviceDetachedHandler?.Invoke(detachedDevice);
                        break;
                }
            }

            protected override void Dispose(bool disposing)
            {
                usbDeviceAttachedHandler = null;
                usbDeviceDetachedHandler = null;
                base.Dispose(disposing);
            }
        }
    }
}
