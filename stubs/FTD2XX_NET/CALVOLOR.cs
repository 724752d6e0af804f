// Stands in for FTD2XX_NET's driver class (the FTDI D2XX wrapper, not served here).
// The USB chip is replaced by a TCP link: the one device listed is the simulated instrument at
// the endpoint named by the CALNOREN_SIM setting ("127.0.0.1:port"); with no setting, no device.
// Line states (DTR, RTS, bit-bang pins) are kept so that GetPinStates reports what was set.
using System;
using System.Net;
using System.Net.Sockets;

namespace FTD2XX_NET
{
    public class CALVOLOR
    {
        public enum FT_STATUS
        {
            FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES, FT_INVALID_PARAMETER, FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE, FT_DEVICE_NOT_OPENED_FOR_WRITE, FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED, FT_EEPROM_WRITE_FAILED, FT_EEPROM_ERASE_FAILED, FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED, FT_INVALID_ARGS, FT_OTHER_ERROR
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        public class FT_EXCEPTION : Exception
        {
            public FT_EXCEPTION(string message) : base(message) { }
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        // The simulated device's serial number and description.
        internal const string SimSerial = "SIM00001";
        internal static string SimDescription => Environment.GetEnvironmentVariable("CALNOREN_SIM_DESCRIPTION") ?? "CALVOLOR Simulated Instrument";

        private Socket socket;
        private uint readTimeout = 1, writeTimeout = 5000;
        private byte bitMode, pinStates;

        private static IPEndPoint SimEndPoint()
        {
            string setting = Environment.GetEnvironmentVariable("CALNOREN_SIM");
            return string.IsNullOrEmpty(setting) ? null : IPEndPoint.Parse(setting);
        }

        public FT_STATUS GetNumberOfDevices(ref uint count)
        {
            count = SimEndPoint() == null ? 0u : 1u;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] list)
        {
            uint count = 0;
            GetNumberOfDevices(ref count);
            if (list.Length < count) return FT_STATUS.FT_INVALID_ARGS;
            for (int i = 0; i < count; i++)
                list[i] = new FT_DEVICE_INFO_NODE { SerialNumber = SimSerial, Description = SimDescription };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            uint count = 0;
            GetNumberOfDevices(ref count);
            return index < count ? Connect() : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS OpenBySerialNumber(string serial)
        {
            return serial == SimSerial && SimEndPoint() != null ? Connect() : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        private FT_STATUS Connect()
        {
            if (socket != null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(SimEndPoint());
                return FT_STATUS.FT_OK;
            }
            catch (SocketException)
            {
                socket = null;
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
        }

        public FT_STATUS Close()
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            socket.Close();
            socket = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Purge(uint mask)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            // Only the receive bit has an effect, draining bytes waiting on the socket. The real
            // driver also clears its transmit buffer for FT_PURGE_TX.
            if ((mask & FT_PURGE.FT_PURGE_RX) != 0)
            {
                byte[] scratch = new byte[4096];
                while (socket.Available > 0) socket.Receive(scratch);
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint baudrate)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            // Only a zero rate is rejected, and no rate is applied to the TCP link. The real
            // driver programs the chip's baud rate.
            return baudrate == 0 ? FT_STATUS.FT_INVALID_BAUD_RATE : FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint read, uint write)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            readTimeout = read;
            writeTimeout = write;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetDTR(bool enable) => SetLine(0x10, enable);
        public FT_STATUS SetRTS(bool enable) => SetLine(0x20, enable);

        private FT_STATUS SetLine(byte bit, bool enable)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            pinStates = (byte)(enable ? pinStates | bit : pinStates & ~bit);
            return FT_STATUS.FT_OK;
        }

        /// <summary>In CBUS bit-bang mode (0x20) the low nibble of the mask holds the pin levels.</summary>
        public FT_STATUS SetBitMode(byte mask, byte mode)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            // The mode is only recorded and no pin is driven. The real driver switches the chip
            // into that mode.
            bitMode = mode;
            if (mode == 0x20) pinStates = (byte)((pinStates & 0xF0) | (mask & 0x0F));
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetPinStates(ref byte pins)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            // These are the levels last set through SetDTR, SetRTS and SetBitMode. The real driver
            // reads the levels from the device.
            pins = pinStates;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint count)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            count = (uint)socket.Available;
            return FT_STATUS.FT_OK;
        }

        /// <summary>Waits up to the read timeout for the asked bytes; returns what arrived.</summary>
        public FT_STATUS Read(byte[] data, uint count, ref uint read)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            read = 0;
            DateTime deadline = DateTime.Now.AddMilliseconds(readTimeout);
            while (read < count)
            {
                if (socket.Available > 0)
                {
                    read += (uint)socket.Receive(data, (int)read, (int)Math.Min(count - read, (uint)socket.Available), SocketFlags.None);
                    continue;
                }
                if (DateTime.Now >= deadline) break;
                // Poll is true with nothing to read only when the far end has closed.
                if (socket.Poll(1000, SelectMode.SelectRead) && socket.Available == 0) return FT_STATUS.FT_IO_ERROR;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] data, int count, ref uint written)
        {
            if (socket == null) return FT_STATUS.FT_INVALID_HANDLE;
            socket.SendTimeout = (int)writeTimeout;
            written = (uint)socket.Send(data, 0, count, SocketFlags.None);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetSerialNumber(out string serial)
        {
            serial = socket == null ? string.Empty : SimSerial;
            return socket == null ? FT_STATUS.FT_INVALID_HANDLE : FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDescription(out string description)
        {
            description = socket == null ? string.Empty : SimDescription;
            return socket == null ? FT_STATUS.FT_INVALID_HANDLE : FT_STATUS.FT_OK;
        }

        /// <summary>The simulated device has no virtual COM port.</summary>
        public FT_STATUS GetCOMPort(out string portName)
        {
            portName = string.Empty;
            return socket == null ? FT_STATUS.FT_INVALID_HANDLE : FT_STATUS.FT_OK;
        }
    }
}
