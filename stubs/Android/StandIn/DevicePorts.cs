// Stand-in for the hardware behind Android's USB host and Bluetooth APIs: a device is a byte pipe.
// A test or a simulated instrument attaches one with UsbDevices.Attach / BluetoothDevices.Add, giving
// the host end of a Stream (e.g. from DuplexPipe.Create); the app's reads and writes go through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;

namespace Android.StandIn
{
    /// <summary>A thread-safe byte queue with blocking, timed reads.</summary>
    public sealed partial class ByteQueue
    {
        readonly Queue<byte> q = new Queue<byte>();
        bool closed;

        public int Count { get { lock (q) return q.Count; } }
        public bool IsClosed { get { lock (q) return closed && q.Count == 0; } }

        public void Write(byte[] buffer, int offset, int count)
        {
            lock (q)
            {
                for (int i = 0; i < count; i++) q.Enqueue(buffer[offset + i]);
                Monitor.PulseAll(q);
            }
        }

        public void Close() { lock (q) { closed = true; Monitor.PulseAll(q); } }

        /// <summary>Reads what is there (at most count), waiting up to timeout for the first byte; 0 on timeout or end.</summary>
        public int Read(byte[] buffer, int offset, int count, int timeoutMillis)
        {
            var end = Environment.TickCount64 + (timeoutMillis < 0 ? int.MaxValue : timeoutMillis);
            lock (q)
            {
                while (q.Count == 0 && !closed)
                {
                    var left = end - Environment.TickCount64;
                    if (left <= 0) return 0;
                    Monitor.Wait(q, (int)Math.Min(left, int.MaxValue));
                }
                int n = Math.Min(count, q.Count);
                for (int i = 0; i < n; i++) buffer[offset + i] = q.Dequeue();
                return n;
            }
        }
    }

    /// <summary>Two connected stream ends: what one writes, the other reads.</summary>
    public static partial class DuplexPipe
    {
        public static (Stream hostEnd, Stream deviceEnd) Create()
        {
            var a = new ByteQueue();
            var b = new ByteQueue();
            return (new End(a, b), new End(b, a));
        }

        /// <summary>The host end of a pipe whose far end a text device serves: what the host sends goes to
        /// deviceWrite, and what deviceRead returns (polled) comes back (e.g. a simulated instrument's Write/Read).</summary>
        public static Stream Serve(Action<string> deviceWrite, Func<string> deviceRead)
        {
            var (host, device) = Create();
            var end = (End)device;
            new Thread(() =>
            {
                var buf = new byte[4096];
                int n;
                while ((n = end.input.Read(buf, 0, buf.Length, Timeout.Infinite)) > 0)
                    deviceWrite(System.Text.Encoding.ASCII.GetString(buf, 0, n));
            }) { IsBackground = true, Name = "device-in" }.Start();
            new Thread(() =>
            {
                while (!end.output.IsClosed)
                {
                    var reply = deviceRead();
                    if (!string.IsNullOrEmpty(reply)) { var b = System.Text.Encoding.ASCII.GetBytes(reply); end.output.Write(b, 0, b.Length); }
                    else Thread.Sleep(2);
                }
            }) { IsBackground = true, Name = "device-out" }.Start();
            return host;
        }

        sealed class End : Stream
        {
            internal readonly ByteQueue input, output;
            public End(ByteQueue input, ByteQueue output) { this.input = input; this.output = output; }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override bool CanTimeout => true;
            public override int ReadTimeout { get; set; } = Timeout.Infinite;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count)
            {
                var n = input.Read(buffer, offset, count, ReadTimeout);
                if (n == 0 && !input.IsClosed && ReadTimeout != Timeout.Infinite) throw new TimeoutException();
                return n;
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                if (output.IsClosed) throw new IOException("pipe closed");
                output.Write(buffer, offset, count);
            }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            protected override void Dispose(bool disposing) { output.Close(); input.Close(); base.Dispose(disposing); }
        }
    }

    /// <summary>The host end of a device: writes go to the stream; a reader thread queues what comes back.</summary>
    public sealed partial class DevicePort
    {
        readonly Stream stream;
        readonly ByteQueue incoming = new ByteQueue();
        readonly Thread reader;

        public DevicePort(Stream stream)
        {
            this.stream = stream;
            reader = new Thread(Pump) { IsBackground = true, Name = "device-port" };
            reader.Start();
        }

        void Pump()
        {
            var buf = new byte[4096];
            try
            {
                while (true)
                {
                    int n;
                    try { n = stream.Read(buf, 0, buf.Length); }
                    catch (TimeoutException) { continue; }
                    if (n <= 0) break;
                    incoming.Write(buf, 0, n);
                }
            }
            catch (Exception) { }
            incoming.Close();
        }

        public int Available => incoming.Count;
        public bool IsClosed => incoming.IsClosed;
        public int Read(byte[] buffer, int offset, int count, int timeoutMillis) => incoming.Read(buffer, offset, count, timeoutMillis);
        public void Write(byte[] buffer, int offset, int count) { lock (stream) { stream.Write(buffer, offset, count); stream.Flush(); } }
        public void Close() { try { stream.Dispose(); } catch (Exception) { } }
    }

    public enum UsbKind
    {
        /// <summary>A USB CDC (ACM) device: a communication interface and a CDC data interface with bulk endpoints.</summary>
        Cdc,
        /// <summary>An FTDI serial chip: one vendor-specific interface with bulk endpoints.</summary>
        Ftdi,
    }

    /// <summary>The USB bus: devices attached for the stand-in's UsbManager.</summary>
    public static partial class UsbDevices
    {
        static readonly object gate = new object();
        static readonly List<UsbDevice> attached = new List<UsbDevice>();
        static int nextAddress = 1;

        /// <summary>What the user answers to a permission request.</summary>
        public static bool GrantOnRequest { get; set; } = true;

        public static IReadOnlyList<UsbDevice> Attached { get { lock (gate) return attached.ToList(); } }

        /// <summary>Plugs in a device whose data goes through pipe and broadcasts USB_DEVICE_ATTACHED.</summary>
        public static UsbDevice Attach(UsbKind kind, int vendorId, int productId, string productName, string serialNumber, Stream pipe, bool permissionGranted = false)
        {
            int address;
            lock (gate) address = nextAddress++;
            var dev = new UsbDevice($"/dev/bus/usb/001/{address:000}", 1000 + address, vendorId, productId, productName, serialNumber, kind, new DevicePort(pipe))
            {
                PermissionGranted = permissionGranted,
            };
            lock (gate) attached.Add(dev);
            var intent = new Intent(UsbManager.ActionUsbDeviceAttached).PutExtra(UsbManager.ExtraDevice, dev);
            Host.SendBroadcast(intent);
            return dev;
        }

        /// <summary>Unplugs the device: its pipe is closed and USB_DEVICE_DETACHED is broadcast.</summary>
        public static void Detach(UsbDevice dev)
        {
            lock (gate) attached.Remove(dev);
            dev.Port.Close();
            Host.SendBroadcast(new Intent(UsbManager.ActionUsbDeviceDetached).PutExtra(UsbManager.ExtraDevice, dev));
        }

        public static void DetachAll() { foreach (var d in Attached) Detach(d); }
    }

    /// <summary>Bluetooth devices in range of the stand-in's adapter.</summary>
    public static partial class BluetoothDevices
    {
        static readonly object gate = new object();
        static readonly List<BluetoothDevice> devices = new List<BluetoothDevice>();

        public static IReadOnlyList<BluetoothDevice> InRange { get { lock (gate) return devices.ToList(); } }

        /// <summary>Adds a device in range (paired or not) whose RFCOMM data goes through pipe.</summary>
        public static BluetoothDevice Add(string name, string address, Stream pipe, bool paired = true, BluetoothDeviceType type = BluetoothDeviceType.Classic)
        {
            var dev = new BluetoothDevice(address, name, type, paired ? Bond.Bonded : Bond.None, pipe == null ? null : new DevicePort(pipe));
            lock (gate) { devices.RemoveAll(d => d.Address == address); devices.Add(dev); }
            return dev;
        }

        /// <summary>Takes the device out of range: its link drops (ACL_DISCONNECTED).</summary>
        public static void Remove(string address)
        {
            BluetoothDevice dev;
            lock (gate) { dev = devices.FirstOrDefault(d => d.Address == address); if (dev != null) devices.Remove(dev); }
            if (dev == null) return;
            dev.Port?.Close();
            Host.SendBroadcast(new Intent(BluetoothDevice.ActionAclDisconnected).PutExtra(BluetoothDevice.ExtraDevice, dev));
        }

        internal static BluetoothDevice Find(string address) { lock (gate) return devices.FirstOrDefault(d => d.Address == address); }
    }
}
