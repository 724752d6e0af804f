/*
 * Opens a GATT connection, lets the callback find a serial service and switch on its
 * notifications, and then serves the byte reads and text writes of the threaded read base. Open
 * blocks on the ready event, which the callback sets when the link drops, when no service fits,
 * when no configuration descriptor exists, or when the descriptor write finishes; linkUp tells
 * success from failure. Notification payloads go into a concurrent queue that InternalRead drains,
 * and a partly read array stays in pending across calls. Each written packet waits for the
 * callback to release writeDone.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using CalnoRen.Devices;
using Java.Util;

namespace CalnoRen.CalbeNia.Comm
{
    /// <summary>
    /// Bluetooth low energy serial link over GATT: the first service with a notify and a write
    /// characteristic carries the data. Incoming notifications are queued for the read thread;
    /// outgoing text is written in packets of 20 bytes, each one after the previous write is
    /// confirmed. A lost link is reported through ThrowCommError.
    /// </summary>
    public class BLEDevice : ThreadedReadDevice, IBLEDevice
    {
        private const int PacketSize = 20;
        private const int TimeoutMs = 5000;
        private static readonly UUID ClientCharacteristicConfig = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        private readonly BluetoothDevice device;
        private readonly ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Open resets this event before connecting, so a set left from an earlier attempt cannot
        /// end the wait early.
        /// </summary>
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        /// <summary>
        /// The semaphore starts at zero, and each write callback adds one count, so each wait in
        /// Write is matched by one confirmation.
        /// </summary>
        private readonly SemaphoreSlim writeDone = new SemaphoreSlim(0);
        private BluetoothGatt gatt;
        private BluetoothGattCharacteristic writeCharacteristic;
        private BluetoothGattCharacteristic notifyCharacteristic;
        /// <summary>
        /// The payload being consumed; bytes from pendingOffset onwards are returned by the next
        /// InternalRead.
        /// </summary>
        private byte[] pending;
        private int pendingOffset;
        /// <summary>
        /// This flag is written on the GATT callback thread and read by Open and Write's callers,
        /// hence volatile.
        /// </summary>
        private volatile bool linkUp;
        private Action<Exception> throwCommError;

        public BLEDevice(BluetoothDevice device)
        {
            this.device = device;
        }

        public Action<Exception> ThrowCommError { set => throwCommError = value; }

        public override bool SupportsDownloading => false;
        public override bool IsWireless => true;
        public override bool IsProgramPortOnly => false;

        public override void Open()
        {
            ready.Reset();
            linkUp = false;
            gatt = device.ConnectGatt(Android.App.Application.Context, false, new GattCallback(this));
            // The wait can end with ready set but the link down (disconnect, no usable service or
            // a failed descriptor write), and a 5000 ms timeout also leaves linkUp false.
            if (!ready.Wait(TimeoutMs) || !linkUp)
            {
                gatt.Close();
                gatt = null;
                throw new IOException("Could not connect to " + device.Name);
            }
            base.Open();
        }

        protected override async Task OpenAsyncInternal()
        {
            await Task.Run(Open);
        }

        public override void Write(string s)
        {
            var bytes = Encoding.ASCII.GetBytes(s);
            // For example, 45 bytes go out as packets at offsets 0, 20 and 40, holding 20, 20 and
            // 5 bytes.
            for (int i = 0; i < bytes.Length; i += PacketSize)
            {
                writeCharacteristic.SetValue(bytes.Skip(i).Take(PacketSize).ToArray());
                if (!gatt.WriteCharacteristic(writeCharacteristic))
                    throw new IOException("BLE write failed");
                if (!writeDone.Wait(TimeoutMs))
                    throw new TimeoutException("BLE write timeout");
            }
        }

        protected override Task WriteAsyncInternal(string s)
        {
            return Task.Run(() => Write(s));
        }

        protected override int InternalRead(byte[] buffer, int maxCount)
        {
            int count = 0;
            while (count < maxCount)
            {
                if (pending == null || pendingOffset >= pending.Length)
                {
                    // TryDequeue leaves pending null on an empty queue, so the loop stops with the
                    // bytes copied so far.
                    if (!received.TryDequeue(out pending))
                        break;
                    pendingOffset = 0;
                }
                // For example, with maxCount 30, 20 bytes pending and offset 15, n = min(30, 5) =
                // 5 and the array is used up.
                int n = Math.Min(maxCount - count, pending.Length - pendingOffset);
                Array.Copy(pending, pendingOffset, buffer, count, n);
                pendingOffset += n;
                count += n;
            }
            // -1 when nothing arrived, like the other Android transports.
            return count > 0 ? count : -1;
        }

        protected override void OnClose()
        {
            linkUp = false;
            // Null-conditional calls cover a failed Open, which has already closed and cleared
            // gatt.
            gatt?.Disconnect();
            gatt?.Close();
            gatt = null;
        }

        public override string ToString()
        {
            return device.Name;
        }

        public string GetMACAddress()
        {
            return device.Address;
        }

        public override bool Equals(object obj)
        {
            // Identity is the device address, matching GetHashCode, so two wrappers of one device
            // compare equal.
            return obj is BLEDevice other && other.device.Address == device.Address;
        }

        public override int GetHashCode()
        {
            return device.Address.GetHashCode();
        }

        private sealed class GattCallback : BluetoothGattCallback
        {
            private readonly BLEDevice owner;

            public GattCallback(BLEDevice owner)
            {
                this.owner = owner;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                // A connected state with a failing status does not start discovery, so Open waits
                // out its timeout.
                if (newState == ProfileState.Connected && status == GattStatus.Success)
                {
                    gatt.DiscoverServices();
                    return;
                }
                if (newState == ProfileState.Disconnected)
                {
                    // A loss is only reported when the link had been fully up, so a drop during
                    // Open just wakes Open.
                    bool wasUp = owner.linkUp;
                    owner.linkUp = false;
                    owner.ready.Set();
                    if (wasUp)
                        owner.throwCommError?.Invoke(new IOException("Bluetooth LE connection lost"));
                }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
            {
                foreach (var service in gatt.Services)
                {
                    // Services are tried in order, and the first one with both a notifying and a
                    // writable characteristic is used.
                    var notify = service.Characteristics.FirstOrDefault(c => c.Properties.HasFlag(GattProperty.Notify));
                    var write = service.Characteristics.FirstOrDefault(c => c.Properties.HasFlag(GattProperty.Write) || c.Properties.HasFlag(GattProperty.WriteNoResponse));
                    if (notify == null || write == null)
                        continue;
                    owner.notifyCharacteristic = notify;
                    owner.writeCharacteristic = write;
                    gatt.SetCharacteristicNotification(notify, true);
                    // When this descriptor exists, success is decided later in OnDescriptorWrite.
                    // Without it, the link counts as up at once.
                    var config = notify.GetDescriptor(ClientCharacteristicConfig);
                    if (config != null)
                    {
                        config.SetValue(BluetoothGattDescriptor.EnableNotificationValue);
                        gatt.WriteDescriptor(config);
                        return;
                    }
                    owner.linkUp = true;
                    owner.ready.Set();
                    return;
                }
                // No serial service: the link is not usable.
                owner.ready.Set();
            }

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
            {
                // The link counts as up only if enabling notifications succeeded.
                owner.linkUp = status == GattStatus.Success;
                owner.ready.Set();
            }

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                // Notifications from any other characteristic are ignored.
                if (characteristic == owner.notifyCharacteristic)
                    owner.received.Enqueue(characteristic.GetValue());
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
            {
                // The count is released whatever the status, so Write moves on after a failed
                // write as well.
                owner.writeDone.Release();
            }
        }
    }
}
