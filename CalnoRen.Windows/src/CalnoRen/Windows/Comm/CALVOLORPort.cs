/*
 * Presents a USB serial bridge as a serial-port-like object. CALVOLORPort forwards line controls,
 * CBUS pins, timeouts and raw reads and writes to an IFtdComPort back end, and CALVOLORStream
 * exposes the same link as a Stream. GetAvailableDevices picks the back end by platform: the
 * libftdi wrapper LibCalvolor on Unix, and the FTD2XX_NET-based Ftd2xxCom elsewhere. Each returned
 * CALVOLORDevice has an Open that yields a port. The port owns its back end, so closing either the
 * port or its stream closes the device.
 */
using System;
using System.IO;
using System.Diagnostics;

using FTD2XX_NET;
using System.Runtime.InteropServices;

namespace CalnoRen.Windows.Comm
{
    public partial class CALVOLORPort
    {
        /// <summary>
        /// Back end that every member below forwards to; only the constructor assigns it.
        /// </summary>
        private IFtdComPort ftdCom;
        /// <summary>
        /// Stream view of this same port, so bytes read or written through it also go through
        /// ftdCom.
        /// </summary>
        public readonly Stream BaseStream;
        /// <summary>
        /// Last mask sent with SetCBUS, with bit 0 for CBUS0 up to bit 3 for CBUS3. It starts at
        /// zero, so the first pin setter also sends the other three bits as 0.
        /// </summary>
        private byte cbusState;
        /// <summary>
        /// Wraps an already opened CALVOLOR link and applies the baud rate before anything is read or
        /// written, so the stream never runs at the chip's default rate.
        /// </summary>
        internal CALVOLORPort(IFtdComPort c, uint d)
        {
            this.ftdCom = c;
            ftdCom.SetBaudrate(d);
            BaseStream = new CALVOLORStream(this);
        }
        public override string ToString()
        {
            return "CALVOLORPort";
        }
        //These properties/methods are the same as device.SerialPort Class because we are emulating serialport class
        public int DataAvailable
        {
            // Queried from the back end on every get and never cached, so two reads in a row can
            // differ.
            get { return ftdCom.GetNumBytesAvailable(); }
        }
        public string SerialNumber
        {
            get { return ftdCom.SerialNumber(); }
        }
        public string Description
        {
            get { return ftdCom.Description(); }
        }
        /// <summary>
        /// On Unix the libftdi path alone builds the list. Elsewhere an FTD2XX.dll must exist in
        /// the system directory and its FileVersion must begin with "2.02"; otherwise an empty
        /// array comes back rather than null.
        /// </summary>
        public static CALVOLORDevice[] GetAvailableDevices(uint[] devicetypes)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return LibCalvolor.GetAvailableDevices(devicetypes);
            }

            // Only the copy in Environment.SystemDirectory is checked; a DLL found elsewhere on
            // the search path does not count.
            string libDir = Environment.SystemDirectory;
            string dllP1 = Path.Combine(libDir, "FTD2XX.dll");
            if (File.Exists(dllP1) && FileVersionInfo.GetVersionInfo(dllP1).FileVersion.StartsWith("2.02"))
                return Ftd2xxCom.GetCALVOLORDevices();

            return new CALVOLORDevice[] { };

        }


        /// <summary>
        /// One enumerated device; Open returns a CALVOLORPort bound to it.
        /// </summary>
        public interface CALVOLORDevice
        {
            CALVOLORPort Open();
        }

        /// <summary>
        /// Operations each back end supplies. LibCalvolor answers SetBitMode, GetPinStates and
        /// GetComPortName with NotSupportedException, so the matching port members throw on Unix.
        /// </summary>
        public interface IFtdComPort
        {
            void SetRTS(bool enable);
            void SetDTR(bool enable);
            void SetCBUS(byte msk);
            void SetBaudrate(uint baudrate);
            void GetComPortName(out string comportname);

            void SetTimeouts(uint readtimeout, uint writetimeout);
            void Close();
            uint Read(byte[] data, uint count);
            uint Write(byte[] data, int count);

            string SerialNumber();
            string Description();
            int GetNumBytesAvailable();
            void SetBitMode(byte msk, byte mode);
            byte GetPinStates();
        }

        /// <summary>
        /// Changes the rate on the open link after the constructor has set the first one.
        /// </summary>
        public void SetBaudrate(uint baudrate)
        {
            ftdCom.SetBaudrate(baudrate);
        }

        /// <summary>
        /// Write-only: the line state is sent to the back end and is not stored or read back here.
        /// </summary>
        public bool DTR
        {
            set
            {
                ftdCom.SetDTR(value);
            }
        }

        /// <summary>
        /// Sets or clears bit 0 in cbusState and then sends the whole byte, so bits 1 to 3 keep
        /// their last values. Example: CBUS0=true then CBUS2=true sends 0x01 and then 0x05, and a
        /// later CBUS0=false sends 0x04.
        /// </summary>
        public bool CBUS0
        {
            set
            {
                if (value)
                    cbusState |= 0x01;
                else
                    cbusState &= 0xFE;
                ftdCom.SetCBUS(cbusState);
            }
        }

        /// <summary>
        /// Same pattern on bit 1: mask 0x02 to set and 0xFD to clear.
        /// </summary>
        public bool CBUS1
        {
            set
            {
                if (value)
                    cbusState |= 0x02;
                else
                    cbusState &= 0xFD;
                ftdCom.SetCBUS(cbusState);
            }
        }
        /// <summary>
        /// Same pattern on bit 2: mask 0x04 to set and 0xFB to clear.
        /// </summary>
        public bool CBUS2
        {
            set
            {
                if (value)
                    cbusState |= 0x04;
                else
                    cbusState &= 0xFB;
                ftdCom.SetCBUS(cbusState);
            }
        }
        /// <summary>
        /// Same pattern on bit 3: mask 0x08 to set and 0xF7 to clear.
        /// </summary>
        public bool CBUS3
        {
            set
            {
                if (value)
                    cbusState |= 0x08;
                else
                    cbusState &= 0xF7;
                ftdCom.SetCBUS(cbusState);
            }
        }


        /// <summary>
        /// Passed straight through to the back end; on the libftdi back end it throws
        /// NotSupportedException.
        /// </summary>
        public void SetBitMode(byte mask, byte mode)
        {
            ftdCom.SetBitMode(mask, mode);
        }

        public bool RTS
        {
            set
            {
                ftdCom.SetRTS(value);
            }
        }

        /// <summary>
        /// Closes only the back end and leaves BaseStream untouched, whereas closing BaseStream
        /// does call this method.
        /// </summary>
        public void Close()
        {
            ftdCom.Close();
        }


        public void SetTimeouts(uint readtimeout, uint writetimeout)
        {
            ftdCom.SetTimeouts(readtimeout, writetimeout);
        }

        /// <summary>
        /// Fills data from index 0 and returns the count the back end reports, which can be less
        /// than count.
        /// </summary>
        public uint Read(byte[] data, uint count)
        {
            return ftdCom.Read(data, count);
        }

        /// <summary>
        /// Sends from index 0 and returns the count the back end reports as written;
        /// CALVOLORStream.Write turns any shortfall into an exception.
        /// </summary>
        public uint Write(byte[] data, int count)
        {
            return ftdCom.Write(data, count);
        }

        public byte GetPinStates()
        {
            return ftdCom.GetPinStates();
        }

        /// <summary>
        /// Throws NotSupportedException on the libftdi back end, which reports no COM port name.
        /// </summary>
        public string GetComPortName()
        {
            string comport = string.Empty;
            ftdCom.GetComPortName(out comport);
            return comport;
        }

        internal sealed partial class Ftd2xxCom : IFtdComPort
        {
            /// <summary>
            /// FTD2XX_NET device object that one of the constructors opens and the interface
            /// members then use.
            /// </summary>
            private CALVOLOR calvolor;

            public sealed partial class Ftd2xxDeviceInfo : CALVOLORDevice
            {
                /// <summary>
                /// Zero-based device index; ToString shows it one-based.
                /// </summary>
                private uint index;
                /// <summary>
                /// Holds the serial argument given to the constructor.
                /// </summary>
                public string Description2;
                private string Description;

                internal Ftd2xxDeviceInfo(uint index, string serial, string desc)
                {
                    this.index = index;
                    this.Description2 = serial;
                    Description = desc;
                }
                public override string ToString()
                {
                    // Example: description "X" at index 0 gives "X (1)".
                    return this.Description + " (" + (index + 1) + ")";
                }
            }

            /// <summary>
            /// Opens the device with a matching serial number, then purges both the receive and the
            /// transmit buffers before any I/O happens.
            /// </summary>
            internal Ftd2xxCom(string serial)
            {
                calvolor = new CALVOLOR();
                // This call sits outside the try, so a failed open skips the Close in the catch.
                CheckStatus(calvolor.OpenBySerialNumber(serial));
                // Any exception from the purge or its status check reaches the catch, which closes
                // the just-opened device before rethrowing so it is not left held open.
                try
                {
                    //Purge both rx and tx buffers
                    CALVOLOR.FT_STATUS status = calvolor.Purge((uint)(FTD2XX_NET.CALVOLOR.FT_PURGE.FT_PURGE_RX | FTD2XX_NET.CALVOLOR.FT_PURGE.FT_PURGE_TX));
                    CheckStatus(status);
                }
                catch (Exception ex)
                {
                    ((IFtdComPort)this).Close();
                    throw ex;
                }
            }

            /// <summary>
            /// Runs the same open-then-purge sequence as the serial constructor, but picks the
            /// device by its enumeration index.
            /// </summary>
            internal Ftd2xxCom(uint devicenr)
            {
                calvolor = new CALVOLOR();

                CheckStatus(calvolor.OpenByIndex(devicenr));
                try
                {
                    //Purge both rx and tx buffers
                    CALVOLOR.FT_STATUS status = calvolor.Purge((uint)(FTD2XX_NET.CALVOLOR.FT_PURGE.FT_PURGE_RX | FTD2XX_NET.CALVOLOR.FT_PURGE.FT_PURGE_TX));
                    CheckStatus(status);
                }
                catch (Exception ex)
                {
                    ((IFtdComPort)this).Close();
                    throw ex;
                }
            }
        }

        private sealed partial class LibCalvolor : IFtdComPort
        {
            /// <summary>
            /// Native calvolor_ entry points in libftdi.so.1. The constructor passes the int
            /// results of its init and open calls to ErrorHandler.
            /// </summary>
            [DllImport("libftdi.so.1", EntryPoint = "calvolor_usb_open_dev")]
            internal static extern int CalvolorUsbOpenDev(ref CalvolorContext handle, IntPtr handle2);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_init")]
            internal static extern int CalvolorInit(ref CalvolorContext handle);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_deinit")]
            internal static extern void CalvolorDeinit(ref CalvolorContext handle);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_usb_open")]
            internal static extern int CalvolorUsbOpen(ref CalvolorContext handle, int vendor, int product);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_usb_open_desc")]
            internal static extern int CalvolorUsbOpenDesc(ref CalvolorContext handle, int vendor, int product, string description, string serial);
            [DllImport("libftdi.so.1", EntryPoint = "calvolor_get_error_string")]
            internal static extern IntPtr CalvolorGetErrorString(ref CalvolorContext handle);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_setdtr")]
            internal static extern int CalvolorSetdtr(ref CalvolorContext handle, int state);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_setrts")]
            internal static extern int CalvolorSetrts(ref CalvolorContext handle, int state);

            /// <summary>
            /// Writes a native linked list of CalvolorDeviceListNode through devices;
            /// CalvolorListFree takes that same list pointer to release it.
            /// </summary>
            [DllImport("libftdi.so.1", EntryPoint = "calvolor_usb_find_all")]
            internal static extern unsafe int CalvolorUsbFindAll(ref CalvolorContext handle, CalvolorDeviceListNode** devices, int vendor, int product);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_list_free")]
            internal static extern unsafe void CalvolorListFree(CalvolorDeviceListNode** devices);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_read_data")]
            internal static extern int CalvolorReadData(ref CalvolorContext handle, byte[] buf, int size);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_write_data")]
            internal static extern int CalvolorWriteData(ref CalvolorContext handle, byte[] buf, int size);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_usb_close")]
            internal static extern int CalvolorUsbClose(ref CalvolorContext handle);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_usb_purge_buffers")]
            internal static extern int CalvolorUsbPurgeBuffers(ref CalvolorContext handle);

            [DllImport("libftdi.so.1", EntryPoint = "calvolor_set_baudrate")]
            internal static extern int CalvolorSetBaudrate(ref CalvolorContext handle, uint size);

            /// <summary>
            /// Mirrors one node of that native list: Next points to the following node and Device
            /// holds a native device pointer.
            /// </summary>
            unsafe internal struct CalvolorDeviceListNode
            {
                internal CalvolorDeviceListNode* Next;
                internal IntPtr Device;
            }
            // This must match the first members of the calvolor_context struct in calvolor.h  up to at least usb_dev (follwing members will be initialized later by calvolor_init)
            // Not initializing these initially will not cause open to fail, but subsequent calls to usb functions will fail! 
            internal struct CalvolorContext
            {
                private IntPtr UsbDevice;
                internal int Interface;
                internal int ErrorCode;
                private CalvolorChipType Type;
                private int Baudrate;
                private byte BitbangEnabled;
                private IntPtr ReadBuffer;
                private uint ReadBufferOffset;
                internal uint ReadTimeout;
                private uint ReadBufferChunkSize;
                private uint WriteBufferChunkSize;
                private int MaxPacketSize;
                private int InterfaceId;
                private int Index;
                private int Endpoint;
                private byte BitbangMode;
                private IntPtr ErrorString;
            }

            /// <summary>
            /// Held by value and always passed by ref, so native calls update this field itself and
            /// not a copy.
            /// </summary>
            private CalvolorContext _calvolor;

            /// <summary>
            /// Order matters here: CalvolorInit must prepare _calvolor before CalvolorUsbOpenDev
            /// opens the given device pointer into it.
            /// </summary>
            unsafe internal LibCalvolor(IntPtr devicehandle)
            {
                this.ErrorHandler(CalvolorInit(ref _calvolor));
                this.ErrorHandler(CalvolorUsbOpenDev(ref _calvolor, devicehandle));
            }

            /// <summary>
            /// This back end does not implement these three members, and each one always throws.
            /// </summary>
            public void SetBitMode(byte mask, byte mode)
            {
                throw new NotSupportedException();
            }

            public byte GetPinStates()
            {
                throw new NotSupportedException();
            }

            public void GetComPortName(out string comportname)
            {
                throw new NotSupportedException();
            }

            internal sealed partial class LibCalvolorDeviceHandle : CALVOLORDevice
            {
                /// <summary>
                /// Native device pointer supplied by whoever creates this handle.
                /// </summary>
                private IntPtr devicehandle;
                internal LibCalvolorDeviceHandle(IntPtr h)
                {
                    devicehandle = h;
                }
            }
        }

        // This encapsulates the exception that might occur when communicating to the CALVOLOR hardware
        //  it can be handled elsewhere
        public class FTD2XXException : CALVOLORException
        {
            /// <summary>
            /// The exception message is the status name text that GetFTD2XXError returns.
            /// </summary>
            public FTD2XXException(CALVOLOR.FT_STATUS status) : base(GetFTD2XXError(status)) { }

            private static string GetFTD2XXError(CALVOLOR.FT_STATUS status)
            {
                switch (status)
                {
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_OK:
                        return "FT_OK";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_INVALID_HANDLE:
                        return "FT_INVALID_HANDLE";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_DEVICE_NOT_FOUND:
                        return "FT_DEVICE_NOT_FOUND";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_DEVICE_NOT_OPENED:
                        return "FT_DEVICE_NOT_OPENED";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_IO_ERROR:
                        return "FT_IO_ERROR";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_INSUFFICIENT_RESOURCES:
                        return "FT_INSUFFICIENT_RESOURCES";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_INVALID_PARAMETER:
                        return "FT_INVALID_PARAMETER";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_INVALID_BAUD_RATE:
                        return "FT_INVALID_BAUD_RATE";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_ERASE:
                        return "FT_DEVICE_NOT_OPENED_FOR_ERASE";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_WRITE:
                        return "FT_DEVICE_NOT_OPENED_FOR_WRITE";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_EEPROM_READ_FAILED:
                        return "FT_EEPROM_READ_FAILED";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_EEPROM_WRITE_FAILED:
                        return "FT_EEPROM_WRITE_FAILED";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_EEPROM_ERASE_FAILED:
                        return "FT_EEPROM_ERASE_FAILED";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_EEPROM_NOT_PRESENT:
                        return "FT_EEPROM_NOT_PRESENT";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_EEPROM_NOT_PROGRAMMED:
                        return "FT_EEPROM_NOT_PROGRAMMED";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_INVALID_ARGS:
                        return "FT_INVALID_ARGS";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_OTHER_ERROR:
                        return "FT_OTHER_ERROR";
                    case FTD2XX_NET.CALVOLOR.FT_STATUS.FT_FAILED_TO_WRITE_DEVICE:
                        return "FT_FAILED_TO_WRITE_DEVICE";
                    default:
                        return "FT_FAILED_TO_WRITE_DEVICE";
                }
            }
        }

    }

    // Implements a stream by encapsulating the CALVOLORPort class
    public class CALVOLORStream : Stream
    {
        /// <summary>
        /// The port that this stream's Read, Write and Close forward to.
        /// </summary>
        internal CALVOLORPort Port;

        internal CALVOLORStream(CALVOLORPort c)
        {
            this.Port = c;
        }

        /// <summary>
        /// This class buffers nothing, so there is nothing to flush; Write hands bytes to the port
        /// at once.
        /// </summary>
        public override void Flush() { }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The link is a one-way byte flow with no position, so seeking, Length, Position and
        /// SetLength all throw.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Closing the stream also closes the port and its device.
        /// </summary>
        public override void Close()
        {
            base.Close();
            Port.Close();
        }

        /// <summary>
        /// Port.Read always fills from index 0, so a nonzero offset goes through a temporary
        /// buffer. Example: with offset 4, count 10 and 6 bytes received, the bytes land in data[4]
        /// to data[9] and 6 is returned.
        /// </summary>
        public override int Read(byte[] data, int offset, int count)
        {
            if (offset == 0)
                return (int)Port.Read(data, (uint)count);
            else
            {
                byte[] buf = new byte[count];
                int readcount = (int)Port.Read(buf, (uint)count);
                Array.Copy(buf, 0, data, offset, readcount);
                return readcount;
            }
        }

        /// <summary>
        /// Port.Write also starts at index 0, so the bytes from offset on are first copied to a new
        /// array. Example: offset 2 and count 3 send data[2], data[3] and data[4].
        /// </summary>
        public override void Write(byte[] data, int offset, int count)
        {
            uint writecount;
            if (offset == 0)
                writecount = Port.Write(data, count);
            else
            {
                byte[] buf = new byte[count];
                Array.Copy(data, offset, buf, 0, count);
                writecount = Port.Write(buf, count);
            }
            // A short write throws here, because Stream.Write returns nothing that could report a
            // partial count.
            if (writecount != count)
                throw new Exception("Incomplete write: " + writecount + "/" + count + " bytes written");
        }
    }

}
