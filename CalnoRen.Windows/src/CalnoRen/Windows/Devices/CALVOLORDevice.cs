/*
 * Wraps one USB serial instrument behind the shared Device interface. The constructor keeps the
 * enumerated device entry, and each Open variant opens a port from it into the CALVOLORPort field,
 * which every other member then reads or writes. Open and OpenAsync match substrings of the port
 * description to choose a baud rate, control-line setup and DeviceProtocol, in some cases probing
 * the link and falling back. EnterDownloadMode and LeaveDownloadMode toggle RTS, DTR and CBUS
 * lines around a baud change. GetFirmwareUploader picks an uploader from the protocol then in
 * force, and Close marks the device closed so the async read and write swallow errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Windows.Comm;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Windows.Devices
{
    public partial class CALVOLORDevice : Device
    {
        protected CalnoRen.Windows.Comm.CALVOLORPort.CALVOLORDevice intdevice;
        /// <summary>
        /// Null until one of the Open methods or GetDescription/GetSerial runs; members that use it
        /// before then throw a NullReferenceException.
        /// </summary>
        protected CalnoRen.Windows.Comm.CALVOLORPort CALVOLORPort;
        public string Description;
        public string ID;
        /// <summary>
        /// Last rate passed to Setbaud, or the rate restored by EnterDownloadMode;
        /// LeaveDownloadMode reopens at this value.
        /// </summary>
        public int _baudrate;

        private byte[] readBuffer = new byte[1024 * 1024];

        public CALVOLORDevice(CalnoRen.Windows.Comm.CALVOLORPort.CALVOLORDevice intdevice)
        {
            this.intdevice = intdevice;
            this.Description = intdevice.ToString();
            // The cast requires the entry to be an Ftd2xxDeviceInfo; any other CALVOLORDevice
            // subtype throws InvalidCastException here, before the object exists.
            ID = ((CalnoRen.Windows.Comm.CALVOLORPort.Ftd2xxCom.Ftd2xxDeviceInfo)intdevice).Description2;
        }

        public override DeviceLicenseInfo GetLicenseInfo()
        {
            var info = DeviceLicenseInfo.None;

            // Needs an open port, since the serial number is read from CALVOLORPort rather than
            // from the enumerated entry.
            if (CALVOLORPort.SerialNumber.StartsWith("msk"))
                info |= DeviceLicenseInfo.MethodScript;
            return info;
        }

        public string GetDescription()
        {
            // Opens, reads and closes in one call, so it must not be used while a session is open:
            // Close shuts the shared port and sets the closed flag.
            CALVOLORPort = intdevice.Open();
            var res = CALVOLORPort.Description;
            Close();
            return res;
        }

        public string GetSerial()
        {
            CALVOLORPort = intdevice.Open();
            var res = CALVOLORPort.SerialNumber;
            Close();
            return res;
        }

        public override string ToString()
        {
            return Description;
        }

        public override int Baudrate
        {
            get
            {
                return _baudrate;
            }
        }

        public override void Open()
        {
            CALVOLORPort = intdevice.Open();
            DeviceProtocol = CalnoRen.Devices.DeviceProtocol.Original;

            // Branch order matters because the tests are substring matches: "emstat" must come
            // before "stat", and "es4"/"pssensit" before "stat"/"sensit", or those instruments
            // would fall into the generic 230400 branch without their CBUS setup.
            if (CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                Setbaud(2000000);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("mps4"))
            {
                Setbaud(2000000);

                // If the 2000000 link does not answer, the same instrument is assumed to speak the
                // MPS4 protocol at 115200.
                if (!TestConnection())
                {
                    Setbaud(115200);
                    DeviceProtocol = CalnoRen.Devices.DeviceProtocol.MPS4;
                }
            }
            else if (CALVOLORPort.Description.ToLower().Contains("capdac"))
            {
                Setbaud(57600);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("es4") ||
                     CALVOLORPort.Description.ToLower().Contains("pssensit"))
            {
                // Puts CBUS0 high and CBUS1 low, the idle state that EnterDownloadMode later
                // pulses from and returns to.
                CALVOLORPort.CBUS0 = true;
                CALVOLORPort.CBUS1 = false;

                Setbaud(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("stat") ||
                     CALVOLORPort.Description.ToLower().Contains("sensit"))
            {
                Setbaud(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("psens4"))
            {
                Setbaud(230400);
                DeviceProtocol = CalnoRen.Devices.DeviceProtocol.BTStat;
            }
            else
            {
                // Unrecognised descriptions try 230400 first and fall back to 57600 if the
                // connection test fails.
                Setbaud(230400);

                if (!TestConnection())
                {
                    Setbaud(57600);
                }
            }
        }

        public override async Task OpenAsync()
        {
            // Only the blocking open runs on the thread pool; the baud choice and awaited
            // connection tests then continue after the await.
            await Task.Run(() => OpenPort());

            DeviceProtocol = CalnoRen.Devices.DeviceProtocol.Original;

            // As in Open, "es4"/"pssensit" instruments get CBUS setup and "psens4" gets the BTStat
            // protocol. Any description containing "mps" is treated like an MPS4.
            if (CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                Setbaud(2000000);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("mps") ||
                     CALVOLORPort.Description.ToLower().Contains("mps4"))
            {
                Setbaud(2000000);

                if (!await TestConnectionAsync())
                {
                    Setbaud(115200);
                    DeviceProtocol = CalnoRen.Devices.DeviceProtocol.MPS4;
                }
            }
            else if ((CALVOLORPort.Description.ToLower().Contains("capdac")))
            {
                Setbaud(57600);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("es4") ||
                     CALVOLORPort.Description.ToLower().Contains("pssensit"))
            {
                CALVOLORPort.CBUS0 = true;
                CALVOLORPort.CBUS1 = false;

                Setbaud(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("stat") ||
                     CALVOLORPort.Description.ToLower().Contains("sensit"))
            {
                Setbaud(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("psens4"))
            {
                Setbaud(230400);
                DeviceProtocol = CalnoRen.Devices.DeviceProtocol.BTStat;
            }
            else
            {
                Setbaud(230400);

                if (!await TestConnectionAsync())
                {
                    Setbaud(57600);
                }
            }
        }

        /// <summary>
        /// Runs the MPS4 negotiation whatever the description says: 2000000 with the Original
        /// protocol, or 115200 with MPS4 if the test fails.
        /// </summary>
        public void OpenMPS4()
        {
            CALVOLORPort = intdevice.Open();
            DeviceProtocol = CalnoRen.Devices.DeviceProtocol.Original;

            Setbaud(2000000);

            if (!TestConnection())
            {
                Setbaud(115200);
                DeviceProtocol = CalnoRen.Devices.DeviceProtocol.MPS4;
            }
        }

        /// <summary>
        /// Sets the given rate with no connection test and always selects the Original protocol.
        /// </summary>
        public override void Open(int baudrate)
        {
            CALVOLORPort = intdevice.Open();
            Setbaud(baudrate);
            DeviceProtocol = CalnoRen.Devices.DeviceProtocol.Original;
        }

        public void OpenForSPI()
        {
            // Only opens the port: no baud rate, timeouts or protocol are set, so _baudrate and
            // DeviceProtocol keep their earlier values.
            CALVOLORPort = intdevice.Open();
        }

        public override async Task OpenAsync(int baudrate)
        {
            await Task.Run(() =>
            {
                CALVOLORPort = intdevice.Open();
                Setbaud(baudrate);
                DeviceProtocol = CalnoRen.Devices.DeviceProtocol.Original;
            });
        }

        /// <summary>
        /// Every rate change ends by draining pending input, so bytes received at the previous rate
        /// are not handed to the next reader.
        /// </summary>
        void Setbaud(int baud)
        {
            _baudrate = baud;

            CALVOLORPort.SetBaudrate((uint)baud);
            CALVOLORPort.SetTimeouts(1, 5000);

            // The text returned is discarded; the call only empties the receive queue.
            Read();
        }

        public override string Read()
        {
            // The buffer is sized from the bytes queued at this instant, so the call never waits;
            // with nothing queued it returns an empty string.
            byte[] data = new byte[CALVOLORPort.DataAvailable];

            if (data.Length > 0)
            {
                // A read that returns fewer bytes than were reported as available is treated as a
                // hard error.
                if (CALVOLORPort.Read(data, (uint)data.Length) != data.Length)
                    throw new Exception("Device: read error.");
                // ASCII decoding turns any byte above 127 into '?'; use ReadBytes when raw values
                // matter.
                return Encoding.ASCII.GetString(data);
            }
            else return string.Empty;
        }

        /// <summary>
        /// Same snapshot read as Read, but returns the bytes undecoded and an empty array when
        /// nothing is queued.
        /// </summary>
        public byte[] ReadBytes()
        {
            byte[] data = new byte[CALVOLORPort.DataAvailable];

            if (data.Length > 0)
            {
                if (CALVOLORPort.Read(data, (uint)data.Length) != data.Length)
                    throw new Exception("Device: read error.");
                return data;
            }
            else return new byte[0];
        }

        public byte GetPinStates()
        {
            return CALVOLORPort.GetPinStates();
        }

        public string GetComPortName()
        {
            return CALVOLORPort.GetComPortName();
        }

        public override async Task<string> ReadAsync()
        {
            return await Task.Run(() => ReadAsync2());
        }

        /// <summary>
        /// Waits briefly for data before reading, unlike Read.
        /// </summary>
        async Task<string> ReadAsync2()
        {
            try
            {
                // Despite its name, this is the deadline: polling stops about 10 ms after the call
                // starts.
                DateTime start = DateTime.Now + TimeSpan.FromMilliseconds(10);

                int n = CALVOLORPort.DataAvailable;

                // Polls every 2 ms; for example, if a reply arrives after 5 ms the loop ends on
                // the third poll, and if nothing arrives it ends after about 10 ms and an empty
                // string is returned.
                while (n == 0 && DateTime.Now < start )
                {
                    await Task.Delay(2);
                    n = CALVOLORPort.DataAvailable;
                    if (n > 0)
                        break;
                }

                byte[] data = new byte[CALVOLORPort.DataAvailable];

                if (data.Length > 0)
                {
                    uint bytesRead = CALVOLORPort.Read(data, (uint)data.Length);
                    // Only the bytes actually read are decoded, so a short read yields shorter
                    // text instead of the exception Read throws.
                    return Encoding.ASCII.GetString(data, 0, (int)bytesRead);
                }
            }
            catch (Exception e) { if (!_isClosed) throw e; }

            return string.Empty;
        }

        public override void Write(string s)
        {
            byte[] data = Encoding.ASCII.GetBytes(s);

            // A partial write raises an exception.
            if (CALVOLORPort.Write(data, data.Length) != data.Length)
                throw new Exception("Device: write error.");
        }

        public void Write(byte[] data)
        {
            if (CALVOLORPort.Write(data, data.Length) != data.Length)
                throw new Exception("Device: write error.");
        }

        /// <summary>
        /// Exceptions are swallowed once the device is closed, matching ReadAsync.
        /// </summary>
        public override async Task WriteAsync(string s)
        {
            try
            {
                await Task.Run(() =>
                {
                    byte[] data = Encoding.ASCII.GetBytes(s);
                    CALVOLORPort.Write(data, data.Length);
                });
            }
            catch (Exception e) { if (!_isClosed) throw e; }
        }

        public override void Close()
        {
            // The flag is set before closing so that concurrent async reads and writes failing on
            // the closing port see it and stay silent.
            _isClosed = true;

            try
            {
                // The null check lets Close run before any Open, and errors from the driver during
                // close are ignored.
                if (CALVOLORPort != null)
                    CALVOLORPort.Close();
            }
            catch (Exception)
            { }
        }

        public override void EnterDownloadMode()
        {
            if (CALVOLORPort.Description.ToLower().Contains("mps") ||
                CALVOLORPort.Description.ToLower().Contains("mini"))
            {
                // Setbaud overwrites _baudrate, so the working rate is saved and restored. For
                // example, at 2000000 the port drops to 115200 while _baudrate stays 2000000, and
                // LeaveDownloadMode reopens at 2000000.
                int workingBaud = _baudrate;
                Setbaud(115200);
                _baudrate = workingBaud;
                DeviceProtocol = CalnoRen.Devices.DeviceProtocol.MPS4;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("es4") ||
                CALVOLORPort.Description.ToLower().Contains("pssensit"))
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                // This 9600 goes straight to the port and bypasses Setbaud, leaving _baudrate
                // untouched for LeaveDownloadMode.
                CALVOLORPort.SetBaudrate(9600);

                // Pulses CBUS1 with CBUS0 held low, drains input, then returns to the CBUS0-high,
                // CBUS1-low idle state that Open set.
                CALVOLORPort.CBUS0 = false;
                Thread.Sleep(100);
                CALVOLORPort.CBUS1 = false;
                Thread.Sleep(1000);
                CALVOLORPort.CBUS1 = true;
                Read();

                Thread.Sleep(1000);

                CALVOLORPort.CBUS1 = false;
                Thread.Sleep(100);
                CALVOLORPort.CBUS0 = true;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("stat"))
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate((uint)_baudrate);

                // RTS is held high while CBUS0 is pulsed low for 100 ms, and is released only
                // after a second's wait and an input drain.
                CALVOLORPort.RTS = true;

                CALVOLORPort.CBUS0 = false;
                Thread.Sleep(100);
                CALVOLORPort.CBUS0 = true;

                Thread.Sleep(1000);
                Read();

                CALVOLORPort.RTS = false;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("sensit"))
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate((uint)_baudrate);

                // Ends with both CBUS0 and CBUS1 high, a different state from the es4 branch;
                // LeaveDownloadMode's sensit branch pulses CBUS1 again.
                CALVOLORPort.CBUS0 = false;
                CALVOLORPort.CBUS1 = false;
                Thread.Sleep(100);
                CALVOLORPort.CBUS1 = true;

                Thread.Sleep(1000);
                Read();

                CALVOLORPort.CBUS0 = true;
            }
            else
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate(9600);

                CALVOLORPort.RTS = true;

                Thread.Sleep(100);

                //DTR and RST high
                try { CALVOLORPort.CBUS0 = true; }
                catch (FTD2XX_NET.CALVOLOR.FT_EXCEPTION) { }
                CALVOLORPort.DTR = false;
                Thread.Sleep(1000);
                Read();


                //DTR and RST low
                CALVOLORPort.DTR = true;
                try { CALVOLORPort.CBUS0 = false; }
                catch (FTD2XX_NET.CALVOLOR.FT_EXCEPTION) { }

                Thread.Sleep(1000);

                //DTR high and RST low
                CALVOLORPort.DTR = false;
                try { CALVOLORPort.CBUS0 = true; }
                catch (FTD2XX_NET.CALVOLOR.FT_EXCEPTION) { }

                Thread.Sleep(100);
            }
        }

        public override void LeaveDownloadMode()
        {
            // Any description without "mps", "mini" or "sensit" takes this branch, so the later
            // branches run only for descriptions containing one of those three.
            if (!CALVOLORPort.Description.ToLower().Contains("mps") &&
                !CALVOLORPort.Description.ToLower().Contains("mini") &&
                !CALVOLORPort.Description.ToLower().Contains("sensit"))
            {
                CALVOLORPort.RTS = false;

                CALVOLORPort.DTR = true;

                try { CALVOLORPort.CBUS0 = false; }
                catch (FTD2XX_NET.CALVOLOR.FT_EXCEPTION) { }
                Thread.Sleep(100);

                CALVOLORPort.DTR = false;
                try { CALVOLORPort.CBUS0 = true; }
                catch (FTD2XX_NET.CALVOLOR.FT_EXCEPTION) { }
                Thread.Sleep(100);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("stat"))
            {
                CALVOLORPort.CBUS0 = false;
                Thread.Sleep(100);
                CALVOLORPort.CBUS0 = true;
                Thread.Sleep(1000);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("sensit"))
            {
                CALVOLORPort.CBUS1 = false;
                Thread.Sleep(100);
                CALVOLORPort.CBUS1 = true;
                Thread.Sleep(1000);
            }

            // The timeouts are reset and the saved rate is reapplied through Setbaud, which also
            // drains bytes left from the bootloader exchange; the protocol returns to Original.
            CALVOLORPort.SetTimeouts(1, 1000);
            Setbaud(_baudrate);
            DeviceProtocol = CalnoRen.Devices.DeviceProtocol.Original;
        }

        public void SetCBUS(int CBUS, bool value)
        {
            // Values outside 0 to 3 change nothing.
            switch (CBUS)
            {
                case 0:
                    this.CALVOLORPort.CBUS0 = value;
                    return;

                case 1:
                    CALVOLORPort.CBUS1 = value;
                    break;

                case 2:
                    CALVOLORPort.CBUS2 = value;
                    break;

                case 3:
                    CALVOLORPort.CBUS3 = value;
                    break;
            }
        }

        public void SetBitMode(byte iomask, byte mode)
        {
           CALVOLORPort.SetBitMode(iomask, mode);
        }

        public void SetBitMode(byte mode)
        {
            // A mask of 0xff applies the mode to all eight pins.
            CALVOLORPort.SetBitMode((byte)0xff, mode);
        }

        public static async Task<List<Device>> DiscoverDevicesAsync()
        {
            var devices = new List<Device>();
            // The synchronous discovery runs on the thread pool, and its list replaces the empty
            // placeholder.
            await Task.Run(() =>
            {
                devices = DiscoverDevices();
            });

            return devices;
        }

        public  override bool SupportsDownloading
        {
            get { return true; }
        }

        public override bool IsWireless
        {
            get { return false; }
        }

        public override bool IsProgramPortOnly
        {
            get { return false; }
        }

        public override FirmwareUploader GetFirmwareUploader()
        {
            // Depends on the protocol set by the last Open or EnterDownloadMode, so call it after
            // entering download mode. MPS4 gets a SAMBA uploader over the raw stream, BTStat an
            // HVGA uploader over the port, and everything else an ADUC uploader.
            switch (DeviceProtocol)
            {
                case CalnoRen.Devices.DeviceProtocol.BTStat:
                    return new HVGAUploader(CALVOLORPort);
                    
                case CalnoRen.Devices.DeviceProtocol.MPS4:
                    return new SAMBAUploader(CALVOLORPort.BaseStream, 
                        32768, 
                        true);
                    
                default:
                    return new ADUCUploader(CALVOLORPort.BaseStream);
            }
        }

         void OpenPort()
        {
            CALVOLORPort = intdevice.Open();
        }
    }
}
