/*
 * Wraps a USB serial adapter reached through the FTD2XX library as a Device that can be opened,
 * read, written, reset and switched into a firmware download mode. Most operations branch on
 * substrings of the lower-cased port description; the first matching family wins and picks a baud
 * rate, control-pin pattern and protocol. A port handle is obtained from intdevice by one of the
 * Open variants and kept in CALVOLORPort, which nearly every other member uses, so an Open call
 * must come first. The DeviceProtocol chosen while opening or entering download mode decides which
 * uploader GetFirmwareUploader builds. The _isClosed flag tells an in-flight async read whether to
 * rethrow or swallow a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Windows.Comm;
using CalnoRen.Devices;
using FTD2XX_NET;


namespace CalnoRen.Windows.Devices
{
    /// <summary>
    /// CALVOLOR device.
    /// </summary>
    public class CALVOLORDevice : Device
    {
        /// <summary>
        /// The internal CALVOLOR device descriptor.
        /// </summary>
        protected CALVOLORPort.CALVOLORDevice intdevice;
        /// <summary>
        /// The CALVOLOR port.
        /// </summary>
        protected CALVOLORPort CALVOLORPort;

        /// <summary>
        /// The description of the device.
        /// </summary>
        public string Description;
        /// <summary>
        /// The global unique identifier of the device.
        /// </summary>
        public string ID;



        /// <summary>
        /// The speed of the device in bits per second.
        /// </summary>
        public int _baudrate;
        /// <inheritdoc/>
        public override int Baudrate
        {
            // Reports the last speed passed to the private SetBaudrate, not speeds set directly on
            // the port during download mode.
            get { return _baudrate; }
        }

        /// <summary>
        /// The default constructor with the internal <see cref="CALVOLORPort.CALVOLORDevice"/>.
        /// </summary>
        /// <param name="intdevice">Te internal CALVOLOR device.</param>
        public CALVOLORDevice(CALVOLORPort.CALVOLORDevice intdevice)
        {
            // Only the descriptor is stored here; no port is opened until an Open variant or
            // GetDescription/GetSerial runs.
            this.intdevice = intdevice;
            this.Description = intdevice.ToString();
            // The descriptor is cast through object to DeviceInfo, so a descriptor of another
            // runtime type throws InvalidCastException here, before ID is assigned.
            this.ID = ((CALVOLORPort.D2xxPort.DeviceInfo)(object)intdevice).SerialNumber2;
        }

        /// <inheritdoc/>
        public override DeviceLicenseInfo GetLicenseInfo()
        {
            // default for the flags enum is the value with no flags set, which is what
            // non-matching serials return.
            DeviceLicenseInfo licenseinfo = default;
            // Requires an open port because CALVOLORPort is null before Open. Serial numbers starting
            // with "7043" get BuiltInCurveFit, and all others get no flags.
            if (this.CALVOLORPort.SerialNumber.StartsWith("7043"))
            {
                licenseinfo |= DeviceLicenseInfo.BuiltInCurveFit;
            }

            return licenseinfo;
        }

        /// <summary>
        /// Gets the CALVOLOR device description.
        /// </summary>
        public string GetDescription()
        {
            // Each call opens a fresh port into CALVOLORPort and Close then marks the device
            // closed, so afterwards the device is in the closed state even if it was open before.
            CALVOLORPort = intdevice.Open();
            string r = CALVOLORPort.Description;
            this.Close();
            return r;
        }

        /// <summary>
        /// Gets the CALVOLOR device serial number.
        /// </summary>
        public string GetSerial()
        {
            // Same open, read and close pattern as GetDescription, with the same effect on the
            // open state.
            CALVOLORPort = intdevice.Open();
            string r = CALVOLORPort.SerialNumber;
            this.Close();
            return r;
        }

        /// <summary>
        /// Gets the CALVOLOR device description.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        /// <inheritdoc/>
        public override void Open()
        {
            // Opening resets the protocol to Invalid; only the mps3 fallback and the ezzy/deltax
            // branch set another value, which later steers GetFirmwareUploader.
            CALVOLORPort = intdevice.Open();
            _isClosed = false;

            this.DeviceProtocol = DeviceProtocol.Invalid;

            //set default baudrate

            if (CALVOLORPort.Description.ToLower().Contains("mps4"))
            {
                //MPS4 test
                SetBaudrate(2000000);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("mps3"))
            {
                // Example: an mps3 unit that does not answer at 2,000,000 is reset to 115200 with
                // MPS3_MSB, so GetFirmwareUploader will return a SAMBAUploader.
                SetBaudrate(2000000);
                this.OutgoingMessageDelay = 15;
                if (!TestConnection())
                {
                    // The speed must be switched before the protocol is chosen so that SetBaudrate
                    // drains the buffer at the new speed.
                    SetBaudrate(115200);
                    DeviceProtocol = DeviceProtocol.MPS3_MSB;
                }
            }
            else if (CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                // Any description containing emstat stops here, so the nexus branch below only
                // ever runs for descriptions containing nexus.
                SetBaudrate(57600);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("nexus") || CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                // Both CBUS pins are set before the baud rate so that the buffer drain in
                // SetBaudrate happens after the pins are set.
                this.CALVOLORPort.CBUS0 = true;
                this.CALVOLORPort.CBUS1 = false;
                SetBaudrate(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("ezzy") || CALVOLORPort.Description.ToLower().Contains("deltax"))
            {
                // Bit mode is set before the baud rate; MPS3_LSB makes GetFirmwareUploader choose
                // HVGAUploader.
                SetBitMode(0xF3, 0x20);
                SetBaudrate(230400);
                DeviceProtocol = DeviceProtocol.MPS3_LSB;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("minion") || CALVOLORPort.Description.ToLower().Contains("minvolta"))
            {
                // Only minvolta descriptions get the 5 ms outgoing delay; minion descriptions keep
                // whatever delay was set before.
                if (CALVOLORPort.Description.ToLower().Contains("minvolta")) this.OutgoingMessageDelay = 5;
                SetBaudrate(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("monk"))
            {
                // Both lines are driven low, held for 100 ms, then DTR is raised again before the
                // speed is set.
                this.CALVOLORPort.RTS = false;
                this.CALVOLORPort.DTR = false;

                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.DTR = true;
                SetBaudrate(230400);
                this.OutgoingMessageDelay = 5;
            }
            else
            {
                //test for other ports at 230400, then switch to default baudrate
                SetBaudrate(230400); if (!TestConnection()) SetBaudrate(57600);
            }
        }

        /// <inheritdoc/>
        public async override Task OpenAsync()
        {
            // Only the blocking open and the connection tests are awaited; SetBaudrate and pin
            // writes still run synchronously on the caller's thread.
            CALVOLORPort = await Task.Run(() => intdevice.Open());
            _isClosed = false;

            this.DeviceProtocol = DeviceProtocol.Invalid;

            //set default baudrate

            if (CALVOLORPort.Description.ToLower().Contains("mps4"))
            {
                //MPS4 test
                SetBaudrate(2000000);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("mps3"))
            {
                // Here mps3 descriptions take the 2,000,000 probe with the
                // fallback to 115200 and MPS3_MSB.
                SetBaudrate(2000000);
                this.OutgoingMessageDelay = 15;
                if (!await this.TestConnectionAsync())
                {
                    SetBaudrate(115200);
                    DeviceProtocol = DeviceProtocol.MPS3_MSB;
                }
            }
            else if (CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                SetBaudrate(57600);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("nexus") || CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                this.CALVOLORPort.CBUS0 = true;
                this.CALVOLORPort.CBUS1 = false;
                SetBaudrate(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("ezzy") || CALVOLORPort.Description.ToLower().Contains("deltax"))
            {
                SetBitMode(0xF3, 0x20);
                SetBaudrate(230400);
                DeviceProtocol = DeviceProtocol.MPS3_LSB;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("minion") || CALVOLORPort.Description.ToLower().Contains("minvolta"))
            {
                if (CALVOLORPort.Description.ToLower().Contains("minvolta")) this.OutgoingMessageDelay = 5;
                SetBaudrate(230400);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("monk"))
            {
                this.CALVOLORPort.RTS = false;
                this.CALVOLORPort.DTR = false;
                // Task.Delay keeps the 100 ms low pulse without blocking the calling thread,
                // unlike Thread.Sleep in Open.
                await Task.Delay(100);
                this.CALVOLORPort.DTR = true;
                SetBaudrate(230400);
                this.OutgoingMessageDelay = 5;
            }
            else
            {
                //test for other ports at 230400, then switch to default baudrate
                SetBaudrate(230400); if (!await TestConnectionAsync()) SetBaudrate(57600);
            }
        }

        /// <summary>
        /// Open the MPS4.
        /// </summary>
        public void OpenMPS4()
        {
            // Skips description matching and always runs the 2,000,000 probe with the 115200
            // MPS3_MSB fallback.
            CALVOLORPort = intdevice.Open();
            _isClosed = false;

            this.DeviceProtocol = DeviceProtocol.Invalid;

            SetBaudrate(2000000);
            if (!TestConnection())
            {
                SetBaudrate(115200);
                DeviceProtocol = DeviceProtocol.MPS3_MSB;
            }
        }

        /// <inheritdoc/>
        public override void Open(int baudrate)
        {
            CALVOLORPort = intdevice.Open();
            _isClosed = false;

            // The baud rate is applied before the protocol is reset, and no connection test runs,
            // so the caller's speed is used as given.
            SetBaudrate(baudrate);

            this.DeviceProtocol = DeviceProtocol.Invalid;
        }

        /// <summary>
        /// Open the connection to the device.
        /// </summary>
        /// <exception cref="Exception">The device is already open.</exception>
        /// <exception cref="Exception">CALVOLOR error while trying to open the device.</exception>
        public void OpenForSPI()
        {
            // Only the port is opened: no baud rate, timeouts, buffer drain or protocol reset, so
            // _baudrate and DeviceProtocol keep any earlier values.
            CALVOLORPort = intdevice.Open();
            _isClosed = false;
        }

        /// <inheritdoc/>
        public async override Task OpenAsync(int baudrate)
        {
            // Runs the synchronous Open on a thread-pool thread, including its buffer drain.
            await Task.Run(() => Open(baudrate));
        }

        private void SetBaudrate(int baudrate)
        {
            // _baudrate is only written here. EnterDownloadMode's non-emstat/nexus branches call
            // CALVOLORPort.SetBaudrate directly, so _baudrate keeps the pre-download speed for
            // LeaveDownloadMode to restore.
            _baudrate = baudrate;

            // The uint cast is applied to the caller's value unchanged, so a negative speed would
            // become a very large unsigned value.
            CALVOLORPort.SetBaudrate((uint)baudrate);
            CALVOLORPort.SetTimeouts(1, 5000);

            // The drain goes through Read, so a short read from the port here throws instead of
            // completing the speed change.
            this.Read(); //clean buffer
        }

        /// <summary>
        /// Read all available bytes from the device as a <see cref="String"/>.
        /// </summary>
        public override string Read()
        {
            uint bytesread;

            // The buffer is sized from a single snapshot of DataAvailable; bytes arriving after it
            // are left for the next read.
            byte[] bytecopy = new byte[CALVOLORPort.DataAvailable];

            if (bytecopy.Length != 0)
            {
                bytesread = CALVOLORPort.Read(bytecopy, (uint)bytecopy.Length); // Read from the serial port
                // A read returning fewer bytes than the snapshot promised is treated as a failure
                // rather than returned partially.
                if (bytesread != bytecopy.Length) throw new Exception("CALVOLOR Error");

                // ASCII decoding turns any byte above 0x7F into a question mark, so binary data
                // should go through ReadBytes instead.
                return System.Text.Encoding.ASCII.GetString(bytecopy);
            }
            else
            {
                return String.Empty;
            }

        }

        /// <summary>
        /// Read all available bytes from the device as a <see cref="Byte"/> array.
        /// </summary>
        public Byte[] ReadBytes()
        {
            uint bytesread;

            byte[] bytecopy = new byte[CALVOLORPort.DataAvailable];

            if (bytecopy.Length != 0)
            {
                bytesread = CALVOLORPort.Read(bytecopy, (uint)bytecopy.Length); // Read from the serial port
                if (bytesread != bytecopy.Length) throw new Exception("CALVOLOR Error");

                return bytecopy;
            }
            else
            {
                // Returns an empty array instead of null when nothing is waiting, so callers can
                // check Length directly.
                return new byte[0];
            }
        }

        /// <summary>
        /// Get the current state of all pins.
        /// </summary>
        public byte GetPinStates()
        {
            // Passes straight to the port; like the other port calls it throws if no Open variant
            // has run yet.
            return this.CALVOLORPort.GetPinStates();
        }

        /// <summary>
        /// Get the comm port name of the CALVOLOR device.
        /// </summary>
        public string GetComPortName()
        {
            return this.CALVOLORPort.GetComPortName();
        }

        /// <inheritdoc/>
        public override Task<string> ReadAsync()
        {
            return ReadAvailableAsync();
        }

        private async Task<string> ReadAvailableAsync()
        {
            try
            {
                // Waits at most about 10 ms for the first byte, polling every 2 ms, then returns
                // whatever is there or an empty string.
                DateTime timeout = DateTime.Now + TimeSpan.FromMilliseconds(10);
                int datalen = await DataAvailable();

                while (datalen == 0 && DateTime.Now < timeout)
                {
                    datalen = await DataAvailable();
                    if (datalen == 0)
                    {
                        await Task.Delay(2);
                    }
                }


                // The count is read again after the loop so that bytes arriving during the last
                // poll are included.
                datalen = await DataAvailable();
                Byte[] bytecopy = new byte[datalen];
                if (bytecopy.Length != 0)
                {
                    uint bytesread = await Task.Run(() => CALVOLORPort.Read(bytecopy, (uint)bytecopy.Length)); // Read from the serial port

                    // Decodes only bytesread bytes, so a short read returns a shorter string here
                    // instead of throwing as Read does.
                    return Encoding.ASCII.GetString(bytecopy, 0, (int)bytesread);
                }
            }
            catch (Exception ex)
            {
                // Errors after Close has set _isClosed are swallowed and the method returns an
                // empty string; errors while open are rethrown.
                if (!this._isClosed) throw ex;
            }

            return string.Empty;
        }

        async Task<int> DataAvailable()
        {
            // The blocking DataAvailable query runs on the thread pool so polling does not block
            // the caller.
            return await Task.Run<int>(() => GetDataAvailable());
        }

        /// <inheritdoc/>
        public override void Write(string s)
        {
            // Characters outside ASCII are encoded as question marks before sending.
            byte[] data = Encoding.ASCII.GetBytes(s);


            // A partial write is reported as an exception; no retry of the remaining bytes is
            // attempted.
            if (CALVOLORPort.Write(data, data.Length) != data.Length) // Write to the serial port
            {
                throw new Exception("CALVOLOR Error");
            }
        }

        /// <summary>
        /// Write raw bytes to the device.
        /// </summary>
        /// <param name="data">The <see cref="byte"/> array to write.</param>
        public void Write(byte[] data)
        {
            if (CALVOLORPort.Write(data, data.Length) != data.Length) // Write to the serial port
            {
                throw new Exception("CALVOLOR Error");
            }
        }

        /// <inheritdoc/>
        public override async Task WriteAsync(string s)
        {
            // Runs the synchronous write on a thread-pool thread, so the same partial-write
            // exception surfaces through the task.
            await Task.Run(() => Write(s));
        }

        /// <inheritdoc/>
        public override void Close()
        {
            // The flag is set before the port closes so that an in-flight ReadAvailableAsync
            // swallows its failure. CALVOLORPort may be null when Open was never called, and errors
            // from closing are ignored.
            _isClosed = true;

            try
            {
                if (CALVOLORPort != null) CALVOLORPort.Close();
            }
            catch (Exception) { }
        }

        /// <inheritdoc/>
        public void Reset()
        {
            // Each family gets its own control-pin pulse; any bytes sent during the pulse are
            // drained by Read before the line is released.
            if (CALVOLORPort.Description.ToLower().Contains("nexus") || CALVOLORPort.Description.ToLower().Contains("emstat"))
            {
                this.CALVOLORPort.CBUS1 = false;
                System.Threading.Thread.Sleep(1000);
                this.CALVOLORPort.CBUS1 = true;
                this.Read();

                System.Threading.Thread.Sleep(1000);
                this.CALVOLORPort.CBUS1 = false;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("ezzy"))
            {
                this.CALVOLORPort.CBUS0 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS0 = true;
                System.Threading.Thread.Sleep(1000);
                this.Read();
            }
            else if (CALVOLORPort.Description.ToLower().Contains("minion") ||CALVOLORPort.Description.ToLower().Contains("minvolta"))
            {
                this.CALVOLORPort.CBUS1 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS1 = true;
                System.Threading.Thread.Sleep(1000);

                this.Read();
            }
            else if (CALVOLORPort.Description.ToLower().Contains("monk"))
            {
                // Resetting a monk device always throws NotImplementedException.
                throw new NotImplementedException();
            }
            else
            {
                //MPS2
                try { CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }
                // CBUS0 writes that throw FT_EXCEPTION are ignored so the DTR low-high-low
                // sequence still runs on adapters where that call fails.
                CALVOLORPort.DTR = false;
                System.Threading.Thread.Sleep(1000);

                this.Read();

                CALVOLORPort.DTR = true;
                try { CALVOLORPort.CBUS0 = false; } catch (CALVOLOR.FT_EXCEPTION) { }

                System.Threading.Thread.Sleep(1000);
                CALVOLORPort.DTR = false;
                try { CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }

                System.Threading.Thread.Sleep(100);
            }

        }

        /// <inheritdoc/>
        public override void EnterDownloadMode()
        {
            if (CALVOLORPort.Description.ToLower().Contains("emstat") || CALVOLORPort.Description.ToLower().Contains("nexus"))
            {
                // This goes through SetBaudrate, so _baudrate becomes 115200 and LeaveDownloadMode
                // later restores that same speed; MPS3_MSB selects SAMBAUploader.
                SetBaudrate(115200); DeviceProtocol = DeviceProtocol.MPS3_MSB;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("ezzy") || CALVOLORPort.Description.ToLower().Contains("deltax"))
            {
                // Timeouts and speed are set on the port directly, leaving _baudrate at its
                // pre-download value for LeaveDownloadMode.
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate(9600);
                this.CALVOLORPort.CBUS0 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS1 = false;
                System.Threading.Thread.Sleep(1000);
                this.CALVOLORPort.CBUS1 = true;
                this.Read();
                System.Threading.Thread.Sleep(1000);
                this.CALVOLORPort.CBUS1 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS0 = true;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("minion"))
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                // Minion descriptions stay at 230400 during download; RTS is held high while CBUS0
                // is pulsed and released after the drain.
                CALVOLORPort.SetBaudrate(230400);
                this.CALVOLORPort.RTS = true;

                this.CALVOLORPort.CBUS0 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS0 = true;
                System.Threading.Thread.Sleep(1000);

                this.Read();
                this.CALVOLORPort.RTS = false;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("minion") || CALVOLORPort.Description.ToLower().Contains("minvolta"))
            {
                // Since the branch above already takes every minion description, this one only
                // runs for descriptions containing minvolta.
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate(230400);
                this.CALVOLORPort.CBUS0 = false;
                this.CALVOLORPort.CBUS1 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS1 = true;
                System.Threading.Thread.Sleep(1000);

                this.Read();
                this.CALVOLORPort.CBUS0 = true;
            }
            else if (CALVOLORPort.Description.ToLower().Contains("monk"))
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate(9600);
                this.CALVOLORPort.RTS = true;

                System.Threading.Thread.Sleep(100);

                try { CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }
                // Monk uses DTR high, then low, then high, the inverse of the default branch
                // below.
                CALVOLORPort.DTR = true;

                System.Threading.Thread.Sleep(1000);

                this.Read();
                this.CALVOLORPort.DTR = false;

                try { CALVOLORPort.CBUS0 = false; } catch (CALVOLOR.FT_EXCEPTION) { }

                System.Threading.Thread.Sleep(1000);
                CALVOLORPort.DTR = true;
                try { CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }

                System.Threading.Thread.Sleep(100);
            }
            else
            {
                CALVOLORPort.SetTimeouts(3000, 1000);
                CALVOLORPort.SetBaudrate(9600);
                this.CALVOLORPort.RTS = true;

                System.Threading.Thread.Sleep(100);

                try { CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }
                // Default sequence: DTR low for 1 s, drain, DTR high for 1 s, then DTR low with
                // CBUS0 high, each CBUS0 failure ignored.
                CALVOLORPort.DTR = false;

                System.Threading.Thread.Sleep(1000);

                this.Read();
                this.CALVOLORPort.DTR = true;

                try { CALVOLORPort.CBUS0 = false; } catch (CALVOLOR.FT_EXCEPTION) { }

                System.Threading.Thread.Sleep(1000);
                CALVOLORPort.DTR = false;
                try { CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }

                System.Threading.Thread.Sleep(100);
            }
        }

        /// <inheritdoc/>
        public override void LeaveDownloadMode()
        {
            // Every description without emstat, nexus or minion takes this pin sequence: RTS low,
            // then a 100 ms DTR/CBUS0 pulse.
            if (!CALVOLORPort.Description.ToLower().Contains("emstat") && !CALVOLORPort.Description.ToLower().Contains("nexus") &&
                !CALVOLORPort.Description.ToLower().Contains("minion"))
            {
                CALVOLORPort.RTS = false;
                this.CALVOLORPort.DTR = true;
                try { this.CALVOLORPort.CBUS0 = false; } catch (CALVOLOR.FT_EXCEPTION) { }
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.DTR = false;
                try { this.CALVOLORPort.CBUS0 = true; } catch (CALVOLOR.FT_EXCEPTION) { }
                System.Threading.Thread.Sleep(100);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("ezzy"))
            {
                this.CALVOLORPort.CBUS0 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS0 = true;
                System.Threading.Thread.Sleep(1000);
            }
            else if (CALVOLORPort.Description.ToLower().Contains("minion") || CALVOLORPort.Description.ToLower().Contains("minvolta"))
            {
                // Reached by minion descriptions, which receive a CBUS1 pulse before the speed is
                // restored.
                this.CALVOLORPort.CBUS1 = false;
                System.Threading.Thread.Sleep(100);
                this.CALVOLORPort.CBUS1 = true;
                System.Threading.Thread.Sleep(1000);
            }

            CALVOLORPort.SetTimeouts(1, 1000);
            // Example: a device opened at 230400 and put in download mode at 9600 is brought back
            // to 230400 here, with the buffer drained again.
            SetBaudrate(_baudrate);
            // After leaving download mode the protocol is Invalid, so GetFirmwareUploader falls
            // back to ADUCUploader until the device is reopened.
            this.DeviceProtocol = DeviceProtocol.Invalid;
        }

        /// <summary>
        /// Set the status of a CBUS pin.
        /// </summary>
        /// <param name="CBUS">The number of the CBUS (0-3).</param>
        /// <param name="value">The new value.</param>
        public void SetCBUS(int CBUS, bool value)
        {
            // Values outside 0 to 3 match no case and are ignored without an error.
            switch (CBUS)
            {
                case 0: this.CALVOLORPort.CBUS0 = value; break;
                case 1: this.CALVOLORPort.CBUS1 = value; break;
                case 2: this.CALVOLORPort.CBUS2 = value; break;
                case 3: this.CALVOLORPort.CBUS3 = value; break;
            }
        }

        /// <summary>
        /// Sets the bit mode.
        /// </summary>
        public void SetBitMode(byte iomask, byte mode)
        {
            CALVOLORPort.SetBitMode(iomask, mode);
        }

        /// <summary>
        /// Sets the bit mode.
        /// </summary>
        public void SetBitMode(byte mode)
        {
            // A mask of 0xff is passed with the mode.
            CALVOLORPort.SetBitMode(0xff, mode);
        }






        /// <summary>
        /// Discovers the available devices.
        /// </summary>
        /// <returns>An array of found devices.</returns>
        public static async Task<List<CalnoRen.Devices.Device>> DiscoverDevicesAsync()
        {
            List<CalnoRen.Devices.Device> devices = new List<CalnoRen.Devices.Device>();
            // A throwaway port object enumerates adapters on a thread-pool thread; each entry is
            // cast to Device, which throws InvalidCastException for any that are not.
            await Task.Run(() =>
            {
                devices.AddRange(new CALVOLORPort().GetDeviceList().Select(d => (CalnoRen.Devices.Device)d));
            });
            return devices;
        }

        /// <inheritdoc/>
        public override bool SupportsDownloading
        {
            get
            {
                // Download support is reported for every device, whatever its description.
                return true;
            }
        }

        /// <inheritdoc/>
        public override bool IsWireless
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool IsProgramPortOnly
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override FirmwareUploader GetFirmwareUploader()
        {
            // Reads the protocol left by the last Open or EnterDownloadMode; Invalid and any
            // unlisted value fall through to ADUCUploader.
            switch (this.DeviceProtocol)
            {
                case DeviceProtocol.MPS3_LSB:
                    return new HVGAUploader(CALVOLORPort);
                case DeviceProtocol.MPS3_MSB:
                    return new SAMBAUploader(CALVOLORPort.BaseStream, 32768, true);
                default:
                    return new ADUCUploader(CALVOLORPort.BaseStream);
            }
        }


        private int GetDataAvailable()
        {
            // Synchronous count of waiting bytes, wrapped by DataAvailable for the async read
            // path.
            return this.CALVOLORPort.DataAvailable;
        }
    }
}
