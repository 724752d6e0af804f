// Stand-in for Mono.Android's Android.Hardware.Usb (UsbManager, UsbDevice, connections with bulk
// transfers) and Android.Bluetooth (adapter, discovery, bonding, RFCOMM sockets). The devices are the
// ones attached through Android.StandIn.UsbDevices / BluetoothDevices; their data is a byte pipe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Hardware.Usb
{
    public enum UsbClass { PerInterface = 0, Audio = 1, Comm = 2, Hid = 3, Printer = 7, MassStorage = 8, Hub = 9, CdcData = 10, VendorSpec = 255 }

    public enum UsbAddressing { Out = 0, In = 128, DirMask = 128, NumberMask = 15, XferControl = 0, XferIsochronous = 1, XferBulk = 2, XferInterrupt = 3 }

    public sealed partial class UsbEndpoint : Java.Lang.Object
    {
        internal UsbEndpoint(int address, UsbAddressing type, int maxPacketSize) { Address = address; Type = type; MaxPacketSize = maxPacketSize; }
        public int Address { get; }
        public UsbAddressing Direction => (UsbAddressing)(Address & 0x80);
        public UsbAddressing Type { get; }
        public int MaxPacketSize { get; }
    }

    public sealed partial class UsbInterface : Java.Lang.Object
    {
        readonly UsbEndpoint[] endpoints;
        internal UsbInterface(int id, UsbClass cls, params UsbEndpoint[] endpoints) { Id = id; InterfaceClass = cls; this.endpoints = endpoints; }
        public int Id { get; }
        public UsbClass InterfaceClass { get; }
        public int EndpointCount => endpoints.Length;
        public UsbEndpoint GetEndpoint(int index) => endpoints[index];
    }

    public sealed partial class UsbDevice : Java.Lang.Object, IParcelable
    {
        readonly UsbInterface[] interfaces;

        internal UsbDevice(string name, int id, int vendorId, int productId, string productName, string serial, UsbKind kind, DevicePort port)
        {
            DeviceName = name; DeviceId = id; VendorId = vendorId; ProductId = productId; ProductName = productName; serialNumber = serial; Kind = kind; Port = port;
            // The interface and endpoint layout here is fixed by kind, whereas Android builds it
            // from the device's descriptors.
            interfaces = kind == UsbKind.Cdc
                ? new[] { new UsbInterface(0, UsbClass.Comm, new UsbEndpoint(0x83, UsbAddressing.XferInterrupt, 16)),
                          new UsbInterface(1, UsbClass.CdcData, new UsbEndpoint(0x02, UsbAddressing.XferBulk, 64), new UsbEndpoint(0x81, UsbAddressing.XferBulk, 64)) }
                : new[] { new UsbInterface(0, UsbClass.VendorSpec, new UsbEndpoint(0x81, UsbAddressing.XferBulk, 64), new UsbEndpoint(0x02, UsbAddressing.XferBulk, 64)) };
        }

        readonly string serialNumber;
        internal UsbKind Kind { get; }
        internal DevicePort Port { get; }
        internal bool PermissionGranted { get; set; }

        public string DeviceName { get; }
        public int DeviceId { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public string ProductName { get; }
        /// <summary>From Android 10 on reading the serial number needs the app to hold permission for the device.</summary>
        public string SerialNumber => PermissionGranted || Build.VERSION.SdkInt < BuildVersionCodes.Q ? serialNumber
            : throw new Java.Lang.SecurityException("User has not given permission to device " + DeviceName);
        public int InterfaceCount => interfaces.Length;
        public UsbInterface GetInterface(int index) => interfaces[index];
        public override string ToString() => $"UsbDevice[mName={DeviceName},mVendorId={VendorId},mProductId={ProductId},mProductName={ProductName}]";
    }

    public sealed partial class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        internal UsbManager() { }

        public IDictionary<string, UsbDevice> DeviceList => UsbDevices.Attached.ToDictionary(d => d.DeviceName);

        public bool HasPermission(UsbDevice device) => device != null && device.PermissionGranted;

        /// <summary>The system asks the user; the answer (UsbDevices.GrantOnRequest) comes back as the pending intent's broadcast.</summary>
        public void RequestPermission(UsbDevice device, PendingIntent pi)
        {
            var granted = device.PermissionGranted || UsbDevices.GrantOnRequest;
            device.PermissionGranted = granted;
            // The pending intent is sent before RequestPermission returns, unlike Android, which
            // sends it only after the user answers the dialog.
            pi.Send(Application.Context, Result.Ok, new Intent().PutExtra(ExtraDevice, device).PutExtra(ExtraPermissionGranted, granted));
        }

        /// <summary>Null without permission or once the device is gone.</summary>
        public UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            if (device == null || !device.PermissionGranted || !UsbDevices.Attached.Contains(device)) return null;
            return new UsbDeviceConnection(device);
        }
    }

    public sealed partial class UsbDeviceConnection : Java.Lang.Object
    {
        readonly UsbDevice device;
        readonly HashSet<int> claimed = new HashSet<int>();
        bool closed;

        internal UsbDeviceConnection(UsbDevice device) { this.device = device; }

        public string Serial => device.SerialNumber;

        /// <summary>
        /// The force flag is ignored here; on Android it makes the system detach a kernel driver
        /// that holds the interface.
        /// </summary>
        public bool ClaimInterface(UsbInterface intf, bool force) { if (closed) return false; claimed.Add(intf.Id); return true; }
        public bool ReleaseInterface(UsbInterface intf) => claimed.Remove(intf.Id);

        /// <summary>Control requests (line coding, baud rate, modem lines) are accepted; the pipe carries data only.</summary>
        public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length, int timeout)
            => closed ? -1 : length;
        /// <summary>
        /// Neither overload touches buffer, so a device-to-host request leaves it unchanged, unlike
        /// Android, which fills it with the device's reply.
        /// </summary>
        public int ControlTransfer(int requestType, int request, int value, int index, byte[] buffer, int length, int timeout)
            => closed ? -1 : length;

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout) => BulkTransfer(endpoint, buffer, 0, length, timeout);

        /// <summary>OUT: the bytes go down the pipe; IN: up to length bytes that came back within timeout (ms). -1 on failure or timeout.</summary>
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            if (closed || endpoint.Type != UsbAddressing.XferBulk || device.Port.IsClosed && endpoint.Direction == UsbAddressing.In) return -1;
            if (endpoint.Direction == UsbAddressing.Out)
            {
                try { device.Port.Write(buffer, offset, length); return length; }
                catch (Exception) { return -1; }
            }
            var n = device.Port.Read(buffer, offset, Math.Min(length, buffer.Length - offset), timeout <= 0 ? int.MaxValue : timeout);
            return n > 0 ? n : -1;
        }

        public Task<int> BulkTransferAsync(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
            => Task.Run(() => BulkTransfer(endpoint, buffer, 0, length, timeout));

        public void Close() { closed = true; claimed.Clear(); }
    }
}

namespace Android.Bluetooth
{
    public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }

    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }

    public sealed partial class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager() { }
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed partial class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; private set; } = true;
        public bool IsDiscovering { get; private set; }
        public State State => IsEnabled ? State.On : State.Off;
        public string Name => "stand-in";
        /// <summary>
        /// Enable and Disable switch at once, with no TurningOn or TurningOff step and no
        /// state-change broadcast, unlike Android, where the change is asynchronous.
        /// </summary>
        public bool Enable() { IsEnabled = true; return true; }
        public bool Disable() { IsEnabled = false; return true; }

        /// <summary>
        /// Only devices in range are listed, whereas Android lists every paired device whether or
        /// not it can be reached.
        /// </summary>
        public ICollection<BluetoothDevice> BondedDevices => BluetoothDevices.InRange.Where(d => d.BondState == Bond.Bonded).ToList();

        /// <summary>
        /// Any string is accepted here, whereas Android throws IllegalArgumentException for an
        /// address that is not a valid Bluetooth address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
            => BluetoothDevices.Find(address) ?? new BluetoothDevice(address, null, BluetoothDeviceType.Unknown, Bond.None, null);

        /// <summary>Reports each device in range (ACTION_FOUND) and then DISCOVERY_FINISHED, as a scan would.</summary>
        public bool StartDiscovery()
        {
            if (!IsEnabled) return false;
            // No DISCOVERY_STARTED broadcast is sent here, unlike Android.
            IsDiscovering = true;
            Task.Run(async () =>
            {
                foreach (var d in BluetoothDevices.InRange)
                {
                    await Task.Delay(20);
                    if (!IsDiscovering) return;
                    Host.SendBroadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, d).PutExtra(BluetoothDevice.ExtraName, d.Name));
                }
                await Task.Delay(100);
                if (!IsDiscovering) return;
                IsDiscovering = false;
                Host.SendBroadcast(new Intent(ActionDiscoveryFinished));
            });
            return true;
        }

        public bool CancelDiscovery()
        {
            if (IsDiscovering)
            {
                IsDiscovering = false;
                Host.SendBroadcast(new Intent(ActionDiscoveryFinished));
            }
            return true;
        }
    }

    public sealed partial class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraName = "android.bluetooth.device.extra.NAME";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";

        internal BluetoothDevice(string address, string name, BluetoothDeviceType type, Bond bond, DevicePort port)
        {
            Address = address; Name = name; Type = type; BondState = bond; Port = port;
        }

        internal DevicePort Port { get; }
        public string Address { get; }
        public string Name { get; }
        public BluetoothDeviceType Type { get; }
        public Bond BondState { get; private set; }

        /// <summary>The serial port profile only.</summary>
        public ParcelUuid[] GetUuids() => Port == null ? null : new[] { new ParcelUuid(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB")) };

        /// <summary>
        /// The uuid is ignored; on Android it picks, through an SDP lookup, the service that the
        /// socket connects to.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

        /// <summary>Pairs (the user accepts) and broadcasts BOND_STATE_CHANGED.</summary>
        public bool CreateBond()
        {
            if (BondState != Bond.None) return false;
            BondState = Bond.Bonding;
            // Only the final state is broadcast, whereas Android also broadcasts BOND_BONDING when
            // pairing starts.
            Task.Run(async () =>
            {
                await Task.Delay(20);
                BondState = BluetoothDevices.Find(Address) != null ? Bond.Bonded : Bond.None;
                Host.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this).PutExtra(ExtraBondState, (int)BondState));
            });
            return true;
        }

        public override bool Equals(object obj) => obj is BluetoothDevice d && d.Address == Address;
        public override int GetHashCode() => Address.GetHashCode();
        public override string ToString() => Address;
    }

    public sealed partial class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        internal BluetoothSocket(BluetoothDevice device)
        {
            this.device = device;
            InputStream = new SocketInput(this);
            OutputStream = new SocketOutput(this);
        }

        public bool IsConnected { get; private set; }
        public Stream InputStream { get; }
        public Stream OutputStream { get; }

        /// <summary>Connects when the device is in range and answers on RFCOMM; else throws as Android does.</summary>
        public void Connect()
        {
            // The adapter's IsEnabled is not checked, so a connect can succeed with Bluetooth off,
            // unlike Android.
            if (device.Port == null || device.Port.IsClosed || BluetoothDevices.Find(device.Address) == null)
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            IsConnected = true;
        }

        public Task ConnectAsync() => Task.Run(Connect);

        public void Close() { IsConnected = false; }

        internal int Available => device.Port?.Available ?? 0;

        sealed class SocketInput : Stream
        {
            readonly BluetoothSocket s;
            public SocketInput(BluetoothSocket s) { this.s = s; }
            public int Available => s.Available;
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!s.IsConnected) throw new Java.IO.IOException("socket closed");
                var n = s.device.Port.Read(buffer, offset, count, int.MaxValue);
                if (n == 0) throw new Java.IO.IOException("bt socket closed, read return: -1");
                return n;
            }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }

        sealed class SocketOutput : Stream
        {
            readonly BluetoothSocket s;
            public SocketOutput(BluetoothSocket s) { this.s = s; }
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!s.IsConnected) throw new Java.IO.IOException("socket closed");
                try { s.device.Port.Write(buffer, offset, count); }
                catch (Exception e) when (!(e is Java.IO.IOException)) { throw new Java.IO.IOException("Broken pipe"); }
            }
        }

        /// <summary>Bytes waiting in a socket's input stream.</summary>
        internal static int AvailableOf(Stream s) => s is SocketInput i ? i.Available : 0;
    }

    /// <summary>IsDataAvailable of Mono.Android's InputStreamInvoker: whether a read would not block.</summary>
    public static partial class StreamAvailability
    {
        public static bool IsDataAvailable(this Stream stream) => BluetoothSocket.AvailableOf(stream) > 0;
    }
}
