// Stand-in for the Java class com.calvolor.j2xx.FT_Device (one open FTDI serial port of the D2xx
// driver, not in the tree): the members CalnoRen.CalbeNia calls. Data goes through the USB device's bulk endpoints
// (the stand-in UsbDeviceConnection, whose far end is the attached device's byte pipe); a reader
// thread fills the receive queue that getQueueStatus/read serve, as the driver's in-task does.
using System;
using System.Threading;
using Android.Content;
using Android.Hardware.Usb;
using Android.StandIn;

namespace J2xx.Jar
{
    [JavaClass("com/calvolor/j2xx/FT_Device")]
    public sealed class FT_Device
    {
        const int DefaultReadTimeout = 5000;
        const int DefaultWriteTimeout = 5000;

        readonly UsbManager usbManager;
        readonly UsbDevice usbDevice;
        readonly UsbInterface usbInterface;
        readonly FtDeviceInfoListNode info;
        readonly ByteQueue rx = new ByteQueue();
        UsbDeviceConnection connection;
        UsbEndpoint bulkIn, bulkOut;
        Thread reader;
        volatile bool open;

        int baudRate = 9600;
        sbyte dataBits = 8, stopBits, parity, bitMode, bitMask, latency = 16;
        short flowControl;

        public FT_Device(Context parentContext, UsbManager usbManager, UsbDevice dev, UsbInterface itf)
        {
            this.usbManager = usbManager;
            usbDevice = dev;
            usbInterface = itf;
            info = new FtDeviceInfoListNode
            {
                id = (dev.VendorId << 16) | dev.ProductId,
                location = (dev.DeviceId << 4) | (itf.Id & 0xf),
                description = dev.ProductName,
                serialNumber = usbManager.HasPermission(dev) ? dev.SerialNumber : null,
                type = dev.ProductId == 0x6015 ? 9 /* FT_DEVICE_X_SERIES */ : 5 /* FT_DEVICE_232R */,
            };
        }

        public UsbDevice GetUsbDevice() => usbDevice;
        public FtDeviceInfoListNode GetDeviceInfo() => info;
        public bool IsOpen() => open;

        internal bool Open()
        {
            connection = usbManager.OpenDevice(usbDevice);
            if (connection == null || !connection.ClaimInterface(usbInterface, false)) return false;
            for (int i = 0; i < usbInterface.EndpointCount; i++)
            {
                var ep = usbInterface.GetEndpoint(i);
                if (ep.Type != UsbAddressing.XferBulk) continue;
                if (ep.Direction == UsbAddressing.In) bulkIn = ep; else bulkOut = ep;
            }
            if (bulkIn == null || bulkOut == null) { connection.Close(); return false; }
            info.serialNumber = usbDevice.SerialNumber;
            info.flags = 1; // FT_FLAGS_OPENED
            open = true;
            reader = new Thread(ReadTask) { IsBackground = true, Name = "ft-device-in" };
            reader.Start();
            return true;
        }

        void ReadTask()
        {
            var packet = new byte[bulkIn.MaxPacketSize];
            while (open)
            {
                var n = connection.BulkTransfer(bulkIn, packet, packet.Length, 50);
                if (n > 0) rx.Write(packet, 0, n);
                else if (n < 0) Thread.Sleep(5);
            }
        }

        public void Close()
        {
            if (!open) return;
            open = false;
            reader?.Join(500);
            connection.ReleaseInterface(usbInterface);
            connection.Close();
            info.flags = 0;
        }

        /// <summary>Bytes received and not yet read.</summary>
        public int GetQueueStatus() => open ? rx.Count : -1;

        public int Read(byte[] data) => Read(data, data.Length, DefaultReadTimeout);
        public int Read(byte[] data, int length) => Read(data, length, DefaultReadTimeout);

        /// <summary>Waits up to wait_ms for length bytes; returns how many were read (fewer on timeout), -1 when closed.</summary>
        public int Read(byte[] data, int length, long wait_ms)
        {
            if (!open) return -1;
            if (length <= 0) return -2;
            length = Math.Min(length, data.Length);
            var end = Environment.TickCount64 + wait_ms;
            int got = 0;
            while (got < length)
            {
                var left = (int)Math.Max(0, end - Environment.TickCount64);
                var n = rx.Read(data, got, length - got, left);
                got += n;
                if (n == 0) break;
            }
            return got;
        }

        public int Write(byte[] data) => Write(data, data.Length, true);
        public int Write(byte[] data, int length) => Write(data, length, true);

        public int Write(byte[] data, int length, bool wait)
        {
            if (!open) return -1;
            // The wait argument is ignored in this stub, and each call goes through one
            // BulkTransfer limited by DefaultWriteTimeout, whereas the D2xx driver's write with
            // wait false returns without waiting for the transfer to finish.
            var n = connection.BulkTransfer(bulkOut, data, Math.Min(length, data.Length), DefaultWriteTimeout);
            return n;
        }

        public bool Purge(sbyte flags)
        {
            if (!open) return false;
            // Only the receive bit (1) is acted on here: a transmit purge (2) does nothing in this
            // stub, unlike the D2xx driver, which also purges the chip's transmit buffer.
            if ((flags & 1) != 0) { var b = new byte[256]; while (rx.Read(b, 0, b.Length, 0) > 0) { } }
            return true;
        }

        // line settings: the chip takes them as control requests; the pipe carries data only
        bool Control(int request, int value)
            => open && connection.ControlTransfer(0x40, request, value, usbInterface.Id + 1, null, 0, 0) >= 0;

        public bool SetBaudRate(int baudRate)
        {
            if (baudRate <= 0 || !Control(3, 3000000 / baudRate)) return false;
            this.baudRate = baudRate;
            return true;
        }

        public bool SetDataCharacteristics(sbyte dataBits, sbyte stopBits, sbyte parity)
        {
            if (!Control(4, (byte)dataBits | ((byte)parity << 8) | ((byte)stopBits << 11))) return false;
            this.dataBits = dataBits; this.stopBits = stopBits; this.parity = parity;
            return true;
        }

        public bool SetFlowControl(short flowControl, sbyte xon, sbyte xoff)
        {
            if (!Control(2, ((byte)xoff << 8) | (byte)xon)) return false;
            this.flowControl = flowControl;
            return true;
        }

        public bool SetBitMode(sbyte mask, sbyte bitMode)
        {
            if (!Control(11, ((byte)bitMode << 8) | (byte)mask)) return false;
            bitMask = mask; this.bitMode = bitMode;
            return true;
        }

        public bool SetLatencyTimer(sbyte latency)
        {
            if (!Control(9, (byte)latency)) return false;
            this.latency = latency;
            return true;
        }

        public sbyte GetLatencyTimer() => latency;
        public sbyte GetBitMode() => bitMode;
        public int GetReadTimeout() => DefaultReadTimeout;
    }
}
