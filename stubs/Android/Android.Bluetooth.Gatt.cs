// Stand-in for Android's Bluetooth LE GATT client (BluetoothGatt, BluetoothGattCallback, services,
// characteristics, descriptors). A BLE device in range (BluetoothDevices.Add(..., type:
// BluetoothDeviceType.Le)) offers one serial service: the bytes written to its write characteristic
// go down the device's pipe, and what the device sends back is notified on its notify characteristic
// (once its client configuration descriptor enables it) in packets of at most 20 bytes. Callbacks
// come on a thread of their own, as Android's binder threads deliver them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// BluetoothGatt shares a volatile connected flag with its pump thread. Notifications start
    /// only when SetCharacteristicNotification has marked the notify characteristic and its client
    /// configuration descriptor is then written with the enable value. Until then the pump only
    /// polls. A pipe that reads nothing and is closed ends the link with a Disconnected callback.
    /// </summary>
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public enum GattStatus { Success = 0, ConnectionCongested = 143, Failure = 257 }

    [Flags]
    public enum GattProperty { Read = 0x02, WriteNoResponse = 0x04, Write = 0x08, Notify = 0x10 }

    public abstract partial class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
    }

    public partial class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid, params BluetoothGattCharacteristic[] characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics;
            foreach (var c in characteristics) c.Service = this;
        }
        public UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics { get; }
        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public partial class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] value = Array.Empty<byte>();

        internal BluetoothGattCharacteristic(UUID uuid, GattProperty properties, params BluetoothGattDescriptor[] descriptors)
        {
            Uuid = uuid;
            Properties = properties;
            Descriptors = descriptors;
            foreach (var d in descriptors) d.Characteristic = this;
        }
        public UUID Uuid { get; }
        public GattProperty Properties { get; }
        public BluetoothGattService Service { get; internal set; }
        public IList<BluetoothGattDescriptor> Descriptors { get; }
        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
        public bool SetValue(byte[] value) { this.value = (byte[])value.Clone(); return true; }
        public byte[] GetValue() => value;
        internal bool Notifying { get; set; }
    }

    public partial class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly byte[] EnableNotificationValue = { 0x01, 0x00 };
        public static readonly byte[] DisableNotificationValue = { 0x00, 0x00 };

        byte[] value = Array.Empty<byte>();
        internal BluetoothGattDescriptor(UUID uuid) { Uuid = uuid; }
        public UUID Uuid { get; }
        public BluetoothGattCharacteristic Characteristic { get; internal set; }
        public bool SetValue(byte[] value) { this.value = (byte[])value.Clone(); return true; }
        public byte[] GetValue() => value;
    }

    public sealed partial class BluetoothGatt : Java.Lang.Object
    {
        const int PacketSize = 20;
        static readonly UUID ClientConfig = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        readonly BluetoothGattCallback callback;
        readonly BluetoothGattCharacteristic notify, write;
        readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
        readonly object gate = new object();
        volatile bool connected;
        bool notificationsEnabled;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
            notify = new BluetoothGattCharacteristic(UUID.FromString("6e400003-b5a3-f393-e0a9-e50e24dcca9e"), GattProperty.Notify,
                new BluetoothGattDescriptor(ClientConfig));
            write = new BluetoothGattCharacteristic(UUID.FromString("6e400002-b5a3-f393-e0a9-e50e24dcca9e"), GattProperty.Write | GattProperty.WriteNoResponse);
        }

        public BluetoothDevice Device { get; }
        public IList<BluetoothGattService> Services { get { lock (gate) return services.ToList(); } }

        void Callback(Action a) => Task.Run(a);

        internal void Connect()
        {
            var port = Device.Port;
            if (port == null || port.IsClosed || BluetoothDevices.Find(Device.Address) == null)
            {
                Callback(() => callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected));
                return;
            }
            connected = true;
            Callback(() => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected));
            new Thread(() => Pump(port)) { IsBackground = true, Name = "gatt-notify" }.Start();
        }

        /// <summary>What the device sends is notified in packets while notifications are on; a closed pipe is a lost link.</summary>
        void Pump(DevicePort port)
        {
            var buf = new byte[PacketSize];
            while (connected)
            {
                bool on;
                lock (gate) on = notificationsEnabled;
                if (!on) { Thread.Sleep(5); continue; }
                int n = port.Read(buf, 0, buf.Length, 50);
                if (n > 0)
                {
                    notify.SetValue(buf.Take(n).ToArray());
                    callback.OnCharacteristicChanged(this, notify);
                }
                else if (port.IsClosed)
                {
                    connected = false;
                    callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
                }
            }
        }

        public bool DiscoverServices()
        {
            if (!connected) return false;
            lock (gate) { if (services.Count == 0) services.Add(new BluetoothGattService(UUID.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e"), write, notify)); }
            Callback(() => callback.OnServicesDiscovered(this, GattStatus.Success));
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (!connected || !characteristic.Properties.HasFlag(GattProperty.Notify)) return false;
            characteristic.Notifying = enable;
            return true;
        }

        /// <summary>Writing the client configuration descriptor of the notify characteristic turns its notifications on or off.</summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            // Each call is accepted while connected; Android allows one outstanding GATT operation
            // and returns false for a write issued before the previous one's callback.
            if (!connected) return false;
            if (descriptor.Characteristic == notify && descriptor.Uuid.Equals(ClientConfig))
                lock (gate) notificationsEnabled = notify.Notifying && descriptor.GetValue().SequenceEqual(BluetoothGattDescriptor.EnableNotificationValue);
            Callback(() => callback.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!connected || characteristic != write) return false;
            var data = characteristic.GetValue();
            try { Device.Port.Write(data, 0, data.Length); }
            catch (Exception) { return false; }
            Callback(() => callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success));
            return true;
        }

        public void Disconnect()
        {
            if (!connected) return;
            connected = false;
            Callback(() => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close() { connected = false; }
    }

    public sealed partial class BluetoothDevice
    {
        /// <summary>Connects to the device's GATT server; the outcome comes to callback.OnConnectionStateChange.</summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            // autoConnect and context are ignored, and the connection is attempted at once.
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }
    }
}
