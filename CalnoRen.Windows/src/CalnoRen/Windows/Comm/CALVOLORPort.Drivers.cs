/*
 * Puts two USB-serial driver backends behind the same set of methods. Ftd2xxCom passes every
 * status from the CALVOLOR wrapper through CheckStatus, and LibCalvolor passes native integer
 * results through ErrorHandler, so failures surface as exceptions rather than return codes. Device
 * discovery yields CALVOLORDevice entries whose Open methods wrap a new backend object in a
 * CALVOLORPort, passing 9600. In LibCalvolor, GetNumBytesAvailable and Read share the pending
 * list: the first pulls driver data into it and the second serves bytes from its front in arrival
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FTD2XX_NET;

namespace CalnoRen.Windows.Comm
{
    // The driver ends of CALVOLORPort that CALVOLORPort.cs declares and calls: the D2XX driver
    // (Windows, through FTD2XX_NET) and libftdi (Unix, through the imports in CALVOLORPort.cs).
    public partial class CALVOLORPort
    {
        /// <summary>Errors reported by the CALVOLOR driver.</summary>
        public class CALVOLORException : Exception
        {
            public CALVOLORException(string message) : base(message) { }
        }

        internal enum CalvolorChipType
        {
            TYPE_AM, TYPE_BM, TYPE_2232C, TYPE_R, TYPE_2232H, TYPE_4232H, TYPE_232H, TYPE_230X
        }

        internal sealed partial class Ftd2xxCom
        {
            /// <summary>
            /// Any status other than FT_OK throws, so each Ftd2xxCom method either completes or
            /// raises FTD2XXException.
            /// </summary>
            private static void CheckStatus(CALVOLOR.FT_STATUS status)
            {
                if (status != CALVOLOR.FT_STATUS.FT_OK)
                    throw new FTD2XXException(status);
            }

            /// <summary>
            /// The count is fetched first and the node array is sized from it, so device i is built
            /// from node i. A count of zero gives an empty array. For example, a count of 2 yields
            /// devices[0] and devices[1], with the serial number and description copied from nodes
            /// 0 and 1.
            /// </summary>
            internal static CALVOLORDevice[] GetCALVOLORDevices()
            {
                CALVOLOR calvolor = new CALVOLOR();
                uint count = 0;
                CheckStatus(calvolor.GetNumberOfDevices(ref count));
                CALVOLOR.FT_DEVICE_INFO_NODE[] nodes = new CALVOLOR.FT_DEVICE_INFO_NODE[count];
                CheckStatus(calvolor.GetDeviceList(nodes));
                CALVOLORDevice[] devices = new CALVOLORDevice[count];
                for (uint i = 0; i < count; i++)
                    devices[i] = new Ftd2xxDeviceInfo(i, nodes[i].SerialNumber, nodes[i].Description);
                return devices;
            }

            public sealed partial class Ftd2xxDeviceInfo
            {
                public CALVOLORPort Open()
                {
                    // Each call constructs a new Ftd2xxCom from Description2.
                    return new CALVOLORPort(new Ftd2xxCom(Description2), 9600);
                }
            }

            public void SetRTS(bool enable) { CheckStatus(calvolor.SetRTS(enable)); }
            public void SetDTR(bool enable) { CheckStatus(calvolor.SetDTR(enable)); }
            // CBUS pins are driven in CBUS bit-bang mode: high nibble directions, low nibble levels.
            public void SetCBUS(byte msk) { CheckStatus(calvolor.SetBitMode((byte)(0xF0 | msk), 0x20)); }
            public void SetBaudrate(uint baudrate) { CheckStatus(calvolor.SetBaudRate(baudrate)); }
            public void GetComPortName(out string comportname) { CheckStatus(calvolor.GetCOMPort(out comportname)); }
            public void SetTimeouts(uint readtimeout, uint writetimeout) { CheckStatus(calvolor.SetTimeouts(readtimeout, writetimeout)); }
            public void Close() { CheckStatus(calvolor.Close()); }

            /// <summary>
            /// Returns the number of bytes the driver reports as read, which can be less than
            /// count.
            /// </summary>
            public uint Read(byte[] data, uint count)
            {
                uint read = 0;
                CheckStatus(calvolor.Read(data, count, ref read));
                return read;
            }

            public uint Write(byte[] data, int count)
            {
                uint written = 0;
                CheckStatus(calvolor.Write(data, count, ref written));
                return written;
            }

            public string SerialNumber()
            {
                CheckStatus(calvolor.GetSerialNumber(out string serial));
                return serial;
            }

            public string Description()
            {
                CheckStatus(calvolor.GetDescription(out string description));
                return description;
            }

            public int GetNumBytesAvailable()
            {
                uint count = 0;
                CheckStatus(calvolor.GetRxBytesAvailable(ref count));
                return (int)count;
            }

            public void SetBitMode(byte msk, byte mode) { CheckStatus(calvolor.SetBitMode(msk, mode)); }

            public byte GetPinStates()
            {
                byte pins = 0;
                CheckStatus(calvolor.GetPinStates(ref pins));
                return pins;
            }
        }

        private sealed partial class LibCalvolor
        {
            /// <summary>
            /// Every search pairs this vendor id with each product id in devicetypes.
            /// </summary>
            private const int VendorId = 0x0403;
            // libftdi has no "bytes waiting" call: reads go through this buffer.
            private readonly List<byte> pending = new List<byte>();

            /// <summary>devicetypes are the product ids to look for.</summary>
            internal static unsafe CALVOLORDevice[] GetAvailableDevices(uint[] devicetypes)
            {
                List<CALVOLORDevice> found = new List<CALVOLORDevice>();
                // One context serves all product searches, and the finally block deinitialises it
                // even when a search throws.
                CalvolorContext context = new CalvolorContext();
                CalvolorInit(ref context);
                try
                {
                    foreach (uint product in devicetypes)
                    {
                        CalvolorDeviceListNode* list = null;
                        // Only a positive result walks the returned list, following Next until
                        // null. For example, devicetypes {a, b} with 2 matches for a and 0 for b
                        // gives two handles.
                        if (CalvolorUsbFindAll(ref context, &list, VendorId, (int)product) > 0)
                            for (CalvolorDeviceListNode* node = list; node != null; node = node->Next)
                                found.Add(new LibCalvolorDeviceHandle(node->Device));
                    }
                }
                finally
                {
                    CalvolorDeinit(ref context);
                }
                return found.ToArray();
            }

            internal sealed partial class LibCalvolorDeviceHandle
            {
                public CALVOLORPort Open()
                {
                    return new CALVOLORPort(new LibCalvolor(devicehandle), 9600);
                }
            }

            /// <summary>
            /// Only negative results throw, so zero and positive byte counts from reads and writes
            /// pass through to the caller.
            /// </summary>
            private void ErrorHandler(int result)
            {
                if (result < 0)
                    throw new CALVOLORException(Marshal.PtrToStringAnsi(CalvolorGetErrorString(ref _calvolor)));
            }

            public void SetRTS(bool enable) { ErrorHandler(CalvolorSetrts(ref _calvolor, enable ? 1 : 0)); }
            public void SetDTR(bool enable) { ErrorHandler(CalvolorSetdtr(ref _calvolor, enable ? 1 : 0)); }
            public void SetCBUS(byte msk) { throw new NotSupportedException(); }
            public void SetBaudrate(uint baudrate) { ErrorHandler(CalvolorSetBaudrate(ref _calvolor, baudrate)); }
            /// <summary>
            /// Only the read timeout is stored; writetimeout has no effect in this backend.
            /// </summary>
            public void SetTimeouts(uint readtimeout, uint writetimeout) { _calvolor.ReadTimeout = readtimeout; }

            /// <summary>
            /// The device is closed before the context is deinitialised.
            /// </summary>
            public void Close()
            {
                ErrorHandler(CalvolorUsbClose(ref _calvolor));
                CalvolorDeinit(ref _calvolor);
            }

            /// <summary>
            /// Every call reads up to 4096 bytes from the driver and appends them to pending, so it
            /// consumes driver data rather than only counting it. For example, with 3 bytes pending
            /// and 5 arriving, it returns 8.
            /// </summary>
            public int GetNumBytesAvailable()
            {
                byte[] buf = new byte[4096];
                int n = CalvolorReadData(ref _calvolor, buf, buf.Length);
                ErrorHandler(n);
                for (int i = 0; i < n; i++) pending.Add(buf[i]);
                return pending.Count;
            }

            public uint Read(byte[] data, uint count)
            {
                // The driver is read at most once per call, so the result can be short or zero.
                // For example, with count 10, 4 bytes pending and 3 arriving, it copies 7 bytes
                // and leaves pending empty.
                if (pending.Count < count) GetNumBytesAvailable();
                int n = Math.Min((int)count, pending.Count);
                pending.CopyTo(0, data, 0, n);
                pending.RemoveRange(0, n);
                return (uint)n;
            }

            public uint Write(byte[] data, int count)
            {
                // A negative result throws through ErrorHandler, so the cast to uint only ever
                // sees a non-negative count.
                int n = CalvolorWriteData(ref _calvolor, data, count);
                ErrorHandler(n);
                return (uint)n;
            }

            // The device list of libftdi carries no strings; they are not read through this backend.
            public string SerialNumber() { throw new NotSupportedException(); }
            public string Description() { throw new NotSupportedException(); }
        }
    }
}
