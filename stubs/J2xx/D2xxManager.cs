// Stand-in for the Java class com.calvolor.j2xx.D2xxManager (the FTDI D2xx driver's device
// manager, not in the tree): the members CalnoRen.CalbeNia calls through the Com.Calvolor.J2xx binding. It lists the USB devices of
// the stand-in's UsbManager whose vendor/product ids it knows, and opens them as FT_Device.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.StandIn;
using Java.Util;

namespace J2xx.Jar
{
    [JavaClass("com/calvolor/j2xx/D2xxManager")]
    public sealed class D2xxManager
    {
        const string ActionUsbPermission = "com.calvolor.j2xx";

        // static state of the Java class (the binding's override writes these through JNI)
        static D2xxManager mInstance;
        static Context mContext;
        static PendingIntent mPendingIntent;
        static IntentFilter mPermissionFilter;
        static BroadcastReceiver mUsbDevicePermissions = new PermissionReceiver();
        static UsbManager mUsbManager;

        BroadcastReceiver mUsbPlugEvents;
        JavaArrayList mCalvolorDevices = new JavaArrayList();
        readonly List<FtDeviceInfoListNode> infoList = new List<FtDeviceInfoListNode>();

        /// <summary>Vendor/product ids the driver opens: FTDI's own chips, plus those added by setVIDPID.</summary>
        readonly List<(int vid, int pid)> vidPid = new List<(int, int)>
        {
            (0x0403, 0x6001), (0x0403, 0x6010), (0x0403, 0x6011), (0x0403, 0x6014), (0x0403, 0x6015),
        };

        D2xxManager() { }

        public static D2xxManager GetInstance(Context parentContext)
        {
            if (parentContext == null) return null;
            if (mInstance == null)
            {
                mInstance = new D2xxManager();
                mUsbManager = (UsbManager)parentContext.GetSystemService(Context.UsbService)
                    ?? throw new global::Java.IO.IOException("D2xx init failed: Can not find UsbManager!");
            }
            if (mContext != parentContext)
            {
                mContext = parentContext;
                mPendingIntent = PendingIntent.GetBroadcast(parentContext.ApplicationContext, 0, new Intent(ActionUsbPermission), PendingIntentFlags.Mutable);
                mPermissionFilter = new IntentFilter(ActionUsbPermission);
                parentContext.ApplicationContext.RegisterReceiver(mUsbDevicePermissions, mPermissionFilter);
            }
            return mInstance;
        }

        UsbManager Usb => mUsbManager ?? (UsbManager)Application.Context.GetSystemService(Context.UsbService);

        public bool SetVIDPID(int vendorId, int productId)
        {
            if (vendorId == 0 || productId == 0) return false;
            if (!vidPid.Contains((vendorId, productId))) vidPid.Add((vendorId, productId));
            return true;
        }

        public int[][] GetVIDPID() => new[] { vidPid.Select(v => v.vid).ToArray(), vidPid.Select(v => v.pid).ToArray() };

        public bool IsFtDevice(UsbDevice dev) => dev != null && vidPid.Contains((dev.VendorId, dev.ProductId));

        FT_Device FindDevice(UsbDevice dev)
        {
            lock (mCalvolorDevices)
                return mCalvolorDevices.Items.OfType<FT_Device>().FirstOrDefault(d => d.GetUsbDevice().DeviceId == dev.DeviceId);
        }

        /// <summary>Adds a known device (one FT_Device an interface); returns how many were added.</summary>
        public int AddUsbDevice(UsbDevice dev)
        {
            if (!IsFtDevice(dev) || FindDevice(dev) != null) return 0;
            int added = 0;
            for (int i = 0; i < dev.InterfaceCount; i++)
            {
                var ft = new FT_Device(mContext ?? Application.Context, Usb, dev, dev.GetInterface(i));
                lock (mCalvolorDevices) mCalvolorDevices.Add(ft);
                added++;
            }
            return added;
        }

        /// <summary>Builds the list of attached known devices; returns its length.</summary>
        public int CreateDeviceInfoList(Context parentContext)
        {
            var attached = Usb.DeviceList.Values.Where(IsFtDevice).ToList();
            lock (mCalvolorDevices)
            {
                foreach (var gone in mCalvolorDevices.Items.OfType<FT_Device>().Where(d => !attached.Any(a => a.DeviceId == d.GetUsbDevice().DeviceId)).ToList())
                {
                    gone.Close();
                    mCalvolorDevices.Remove(gone);
                }
            }
            foreach (var dev in attached) AddUsbDevice(dev);
            infoList.Clear();
            lock (mCalvolorDevices)
                foreach (var d in mCalvolorDevices.Items.OfType<FT_Device>()) infoList.Add(d.GetDeviceInfo());
            return infoList.Count;
        }

        public int GetDeviceInfoList(int numDevs, FtDeviceInfoListNode[] deviceList)
        {
            int n = System.Math.Min(numDevs, System.Math.Min(infoList.Count, deviceList.Length));
            for (int i = 0; i < n; i++) deviceList[i] = infoList[i];
            return n;
        }

        public FtDeviceInfoListNode GetDeviceInfoListDetail(int index) => index >= 0 && index < infoList.Count ? infoList[index] : null;

        public FT_Device OpenByUsbDevice(Context parentContext, UsbDevice dev) => OpenByUsbDevice(parentContext, dev, null);

        /// <summary>Opens the listed device; null when it is not listed or the app has no permission for it.</summary>
        public FT_Device OpenByUsbDevice(Context parentContext, UsbDevice dev, object parameters)
        {
            if (dev == null || !IsFtDevice(dev)) return null;
            var ft = FindDevice(dev);
            if (ft == null) return null;
            if (!Usb.HasPermission(dev))
            {
                if (mPendingIntent != null) Usb.RequestPermission(dev, mPendingIntent);
                return null;
            }
            if (!ft.IsOpen()) ft.Open();
            return ft;
        }

        /// <summary>The permission answer for a device the driver asked about: the device is then listed.</summary>
        sealed class PermissionReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action != ActionUsbPermission || !intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false)) return;
                if (intent.GetParcelableExtra(UsbManager.ExtraDevice) is UsbDevice dev) mInstance?.AddUsbDevice(dev);
            }
        }
    }

    /// <summary>Java side of D2xxManager.FtDeviceInfoListNode: public fields only.</summary>
    [JavaClass("com/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode")]
    public sealed class FtDeviceInfoListNode
    {
        public short bcdDevice;
        public int breakOnParam;
        public string description;
        public int flags;
        public int handle;
        public int id;
        public sbyte iSerialNumber;
        public short lineStatus;
        public int location;
        public short modemStatus;
        public string serialNumber;
        public int type;
    }
}
