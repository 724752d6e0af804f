/*
 * Drives a measurement device over a text protocol: it sets and reads device registers, manages
 * the device's file store, replays stored measurements and consumes unsolicited incoming messages.
 * Register operations go through WriteRegister and ReadRegister with a CommandCode. Each
 * file-store operation first sends "f" and waits for an 'f' reply, then sends one sub-command and
 * reads its answer up to a terminator. A finally block then sends a closing message, even if the
 * exchange failed. Loading a stored file splits it at '*', parses the method part, wraps the data
 * part in an OfflineBuffer with its version tag stripped, and feeds that buffer to a measurement
 * until the measurement ends or stops consuming data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {
        /// <summary>
        /// Runs the synchronous setter on a thread-pool thread, so the device round-trip blocks a
        /// pool thread rather than the caller; most Async variants below follow the same pattern.
        /// </summary>
        public override Task SetPotentialOffset1VAsync(bool val)
        {
            return Task.Run(() => SetPotentialOffset1V(val));
        }

        //set polling interval (in ms)
        public override void SetReadInterval(uint timeMS)
        {
            // The value goes to the device unchanged in milliseconds; no range check is done here.
            WriteRegister(CommandCode.READ_INTERVAL, timeMS);
        }
        public override Task SetReadIntervalAsync(uint timeMS)
        {
            return WriteRegisterAsync(CommandCode.READ_INTERVAL, timeMS);
        }

        //raw D0 GPIO pin
        public override bool ReadDigitalLineD0()
        {
            uint i = ReadRegister(CommandCode.DIN);
            // Only bit 0 of the DIN register is tested, so a reading of 0x0003 gives true and
            // 0x0002 gives false.
            bool ret = (i & 0x0001) == 0x0001;
            return ret;
        }
        public override Task<bool> ReadDigitalLineD0Async()
        {
            return Task.Run(() => ReadDigitalLineD0());
        }

        //raw digital input port
        public override uint ReadAuxDigitalIn()
        {
            // Returns the whole DIN register, so bit 0 of this value is what ReadDigitalLineD0
            // reports.
            return ReadRegister(CommandCode.DIN);
        }

        public override Task<uint> ReadAuxDigitalInAsync()
        {
            return Task.Run(() => ReadAuxDigitalIn());
        }

        #region Private

        internal override long ReadRawAdc(int address)
        {
            // The order is fixed: wait for a 'J' response, send the request, read an 8-character
            // packet tagged 'a' within the connection timeout, then wait for 'j'.
            ReadResponse('J');
            // The command is "4" followed by the address and Method.PowerFreq in unpadded
            // uppercase hex; address 10 and PowerFreq 50 give "4A32".
            string str = "4" + address.ToString("X") + Method.PowerFreq.ToString("X");
            WriteMessage(str);
            string response = ReadPacketWithTimeout('a', 8, _timeOutInMilliSeconds, true, null);
            ReadResponse('j');
            // The reply is parsed as unsigned 32-bit hex, so "FFFFFFFF" becomes 4294967295, not
            // -1; non-hex text throws FormatException.
            long res = Convert.ToUInt32(response, 16);
            return res;
        }
        internal override Task<long> ReadRawAdcAsync(int address)
        {
            return Task.Run(() => ReadRawAdc(address));
        }

        /// <summary>
        /// The mode, cell state and ranges are applied through their own setters first. The MODE
        /// register is then read back, its bit fields are patched, and the result is written with
        /// SetMode, so the final write builds on the register state those setters left.
        /// </summary>
        public override void SendModeCellStateRanges(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            SetActiveMode(mode);
            IsCellOn = cellOn;

            SetCurrentRange(cr);

            // Without a potential range, the current one is applied again, but the Erange bits
            // below are only rewritten when pr is non-null.
            SetPotentialRange(pr ?? GetPotentialRange());

            uint val = GetMode();

            // Bits 16-18 hold the current range and bits 28-29 the override flags; both are
            // cleared first so old bits are not merged in by the ORs below.
            val &= ~(7u << 16);//clear current range
            val &= ~(3u << 28);//clear current range override
            if (cr.CRbyte < 0)
            { 
                // A negative CRbyte selects the override instead of a numeric range: bit 29 is set
                // and bits 16-18 stay zero.
                val |= (byte)1 << 29;//cr override = 1
            }
            else
            {
                // CRbyte 3 gives 3 << 16 = 0x30000; only values 0 to 7 stay inside the three bits
                // cleared above.
                val |= (uint)((uint)cr.CRbyte << 16);//current range
            }

            if (mode == EnumMode.Potentiostatic && pr != null)
            {
                //Erange for potentiostatic mode
                val &= ~(3u << 26);
                // The range value goes into bits 26-27; Capabilities must be a
                // CalnoRen4Capabilities, or the cast throws InvalidCastException.
                val |= ((CalnoRen4Capabilities)Capabilities).GetRangeValue(pr) << 26;
            }

            if (cellOn)
            {
                // Bits 6-8, 30 and 10-11 are cleared before the cell-on bits are set, so no
                // earlier setting survives in them.
                val &= ~(7u << 6);
                val &= ~(1u << 30);
                val &= ~(3u << 10);

                // cell On
                val |= ((uint)1 << 8);
                // With a starting value of 0, the cell on, potentiostatic mode and CRbyte 2, val
                // ends as 0x40000000 | 0x100 | 0x400 | 0x20000 = 0x40020500.
                val |= ((uint)1 << 30);
                if (mode == EnumMode.Potentiostatic)
                { 
                    val |= ((uint)1 << 10); //PS mode
                }
            }
            else
            {
                // Turning the cell off clears only bit 30; bits 6-8 and 10-11 keep whatever the
                // register already held.
                val &= ~(((uint)1 << 30));
            }
            SetMode(val);
        }

        public override Task SendModeCellStateRangesAsync(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            return Task.Run(() => SendModeCellStateRanges(mode, cellOn, cr, pr));
        }

        //mode
        public override void SetMode(uint value)
        {
            WriteRegister(CommandCode.MODE, value);
        }
        public override Task SetModeAsync(uint value)
        {
            return WriteRegisterAsync(CommandCode.MODE, value);
        }
        public override uint GetMode()
        {
            uint res = ReadRegister(CommandCode.MODE);
            return res;
        }
        public override Task<uint> GetModeAsync()
        {
            return ReadRegisterAsync(CommandCode.MODE);
        }

        //sinefreq
        public override void SetSineFreq(float freq)
        {
            // The frequency is sent in thousandths and truncated toward zero, so 12.3456 Hz is
            // written as 12345.
            uint freqx1000 = (uint)((double)freq * 1000);
            WriteRegister(CommandCode.SINE_FREQ, freqx1000);
        }
        public override Task SetSineFreqAsync(float freq)
        {
            return Task.Run(() => SetSineFreq(freq));
        }

        //mdac
        public override void SetMDAC(float fac)
        {
            // The factor is scaled to 16383 and rounded to nearest-even: 1.0 gives 16383 and 0.5
            // gives 8191.5, which rounds to 8192.
            ushort val = (ushort)Math.Round(16383f * fac);
            WriteRegister(CommandCode.MDAC, val);
        }

        public override Task SetMDACAsync(float fac)
        {
            return Task.Run(() => SetMDAC(fac));
        }

        public override uint GetCellType()
        {
            // The cell type shares the CE register with SetCellType, so this reads back what that
            // method wrote.
            uint res = ReadRegister(CommandCode.CE);
            return res;
        }
        public override Task<uint> GetCellTypeAsync()
        {
            return ReadRegisterAsync(CommandCode.CE);
        }

        public override void SetCellType(uint ct)
        {
            WriteRegister(CommandCode.CE, ct);
        }
        public override Task SetCellTypeAsync(uint ct)
        {
            return WriteRegisterAsync(CommandCode.CE, ct);
        }


        public override uint GetDeviceFree()
        {
            // A device that does not list 'f' gets 0 with no traffic, so a result of 0 can mean
            // "not supported" as well as "no free space".
            if (!Capabilities.SupportedCommands.Contains('f')) return 0;

            uint res;

            try
            {
                // Enters file mode with "f" and waits for its 'f' reply before sending the query.
                WriteMessage("f");
                ReadPacket('f', 0, null);
                WriteMessage(LiteralStrings.Get(-932519120));

                //read result
                string response = ReadLine('\n', 1000, true, null);

                // After the numeric line is read within 1 s, a packet ending in '\n' is consumed
                // so it is not left for the next command.
                ReadPacket('\n', 0, null);

                // The reply must be decimal text; other text throws FormatException, and the
                // finally block still runs first.
                res = Convert.ToUInt32(response);
            }
            finally
            {
                try
                {
                    // The closing message is always sent, and any failure while sending it is
                    // swallowed so it cannot replace the original exception.
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
            return res;
        }

        public override Task<uint> GetDeviceFreeAsync()
        {
            return Task.Run(() => GetDeviceFree());
        }

        /// <summary>Get device file system size</summary>
        /// <returns>Size of file system in bytes</returns>
        public override uint GetDeviceSize()
        {
            // Follows the same exchange as GetDeviceFree and differs only in the query sent; it
            // returns 0 when file commands are unsupported.
            if (!Capabilities.SupportedCommands.Contains('f')) return 0;

            uint res;

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);
                WriteMessage(LiteralStrings.Get(-932518950));

                //read result
                string response = ReadLine('\n', 1000, true, null);

                ReadPacket('\n', 0, null);

                res = Convert.ToUInt32(response);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
            return res;
        }

        public override Task<uint> GetDeviceSizeAsync()
        {
            return Task.Run(() => GetDeviceSize());
        }

        public override void ClearDeviceFiles()
        {
            // Returns silently when file commands are unsupported, so the caller cannot tell
            // whether anything was cleared.
            if (!Capabilities.SupportedCommands.Contains('f')) return;

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);
                WriteMessage(LiteralStrings.Get(-932519048));

                // Completion is only the '\n' packet; no count or status is parsed from it.
                ReadPacket('\n', 0, null);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
        }

        public override Task ClearDeviceFilesAsync()
        {
            return Task.Run(() => ClearDeviceFiles());
        }

        public override List<DeviceFile> GetDeviceFiles(string dir)
        {
            List<DeviceFile> ret = new List<DeviceFile>();
            // An unsupported device gives the same empty list as an empty directory.
            if (!Capabilities.SupportedCommands.Contains('f')) return ret;

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);

                // The listing request is "d", a NUL, the directory, then a carriage return.
                WriteMessage("d\0" + dir + "\r");

                //read result
                string[] files = ReadLine((char)0x1C, 30000, true, null).Split('\n');
                // Names are read up to char 0x1C within 30 s and split on '\n', and empty entries
                // are skipped, so "a\nb\n" gives two files.
                foreach (string file in files)
                {
                    if (!string.IsNullOrEmpty(file))
                    {
                        // Each entry gets the directory, the name, 0 and false; no contents are
                        // fetched here.
                        ret.Add(new DeviceFile(dir, file, 0, false));
                    }
                }
                ReadPacket('\n', 0, null);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }

            return ret;
        }

        public override Task<List<DeviceFile>> GetDeviceFilesAsync(string dir)
        {
            return Task.Run(() => GetDeviceFiles(dir));
        }

        /// <summary>
        /// Get device file
        /// </summary>
        public override DeviceFile GetDeviceFile(string filePath)
        {
            // Returns an empty placeholder instead of null when file commands are unsupported.
            if (!Capabilities.SupportedCommands.Contains('f'))
                return new DeviceFile(string.Empty, string.Empty, 0, false);

            DeviceFile df;
            string dir = Path.GetDirectoryName(filePath);

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);

                // The read request is "f", a NUL, the full path, then a carriage return.
                WriteMessage("f\0" + filePath + "\r");

                //get file size
                string filesize = ReadLine('\n', 3000, true, null);

                // The first line read is passed to DeviceFile as its second argument, and the
                // timeout below uses the Size that results.
                df = new DeviceFile(dir, filesize, 0, false);
                // The wait is 3 s plus 1 ms per 10 units of Size, so a Size of 50000 gives 8000
                // ms.
                long timeout = 3000 + (long)df.Size / 10;
                // Content is read up to char 28 (0x1C), the same separator WriteDeviceFile can
                // append.
                df.Content = ReadLine(Convert.ToChar(28), (int)timeout, true, null);

                ReadPacket('\n', 0, null);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
            return df;
        }

        public override Task<DeviceFile> GetDeviceFileAsync(string filePath)
        {
            return Task.Run(() => GetDeviceFile(filePath));
        }

        public override void DeleteDeviceFile(string filePath)
        {
            if (!Capabilities.SupportedCommands.Contains('f')) return;

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);

                // The request is "d", a NUL, the path, then a carriage return; a '\n' packet is
                // then awaited.
                WriteMessage("d\0" + filePath + "\r");

                ReadPacket('\n', 0, null);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
        }

        public override Task DeleteDeviceFileAsync(string filePath)
        {
            return Task.Run(() => DeleteDeviceFile(filePath));
        }

        public override void WriteDeviceFile(string path, string file, bool appendInternalStorageMeasurementMethodDelimiter = true)
        {
            if (!Capabilities.SupportedCommands.Contains('f')) return;

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);

                // "w", a NUL, the path and a carriage return open the target, and the content
                // follows as a separate message.
                WriteMessage("w\0" + path + "\r");

                WriteMessage(file);

                if (appendInternalStorageMeasurementMethodDelimiter)
                {
                    // 0x1C marks the end of a stored entry, and GetDeviceFile reads content up to
                    // this character.
                    WriteMessage("\x1C"); //IFS
                }
                // 0x03 ends the write; the device's '\n'-terminated reply must then arrive within
                // 3 s.
                WriteMessage("\x03"); //ctrl-c

                ReadPacketWithTimeout('\n', 0, 3000, true, null);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
        }

        public override Task WriteDeviceFileAsync(string path, string file, bool appendInternalStorageMeasurementMethodDelimiter = true)
        {
            return Task.Run(() => WriteDeviceFile(path, file, appendInternalStorageMeasurementMethodDelimiter));
        }

        public override Measurement LoadDeviceFile(DeviceFile file)
        {
            Measurement res = LoadDeviceFileInternal(file);
            return res;
        }

        protected override (string, string) SplitDeviceFileContents(DeviceFile file)
        {
            // Splits at the first '*' only, so "M*t1.2*data" gives method "M" and data
            // "t1.2*data"; later '*' characters stay in the data for CheckVersion.
            int mtd_dat_delimiter = file.Content.IndexOf('*');
            if (mtd_dat_delimiter < 0)
                throw new ArgumentException("Method part of the file not found");

            string fileContentsMethod = file.Content.Substring(0, mtd_dat_delimiter);
            string fileContentsData = file.Content.Substring(mtd_dat_delimiter + 1);
            // Content whose only '*' is its last character throws, while an empty method part
            // before the '*' is accepted.
            if (fileContentsData.Length == 0)
                throw new ArgumentException("Data part of the file is empty");

            return (fileContentsMethod, fileContentsData);
        }

        protected override Method GetMethodFromStorage(in string fileContentsMethod)
        {
            Method method;
            // The method text is turned into UTF-8 bytes so MethodFile2.FromStream can read it
            // through a StreamReader; both are disposed afterwards.
            using (var methstream = new MemoryStream(Encoding.UTF8.GetBytes(fileContentsMethod)))
            using (StreamReader sr = new StreamReader(methstream))
                method = DataFiles.MethodFile2.FromStream(sr);

            return method;
        }

        protected override OfflineBuffer CreateBufferFromFileContents(Method method, ref string fileContents, out float version)
        {
            OfflineBuffer buff;

            // Methods that report no device-storage support for these capabilities are rejected
            // before any data is parsed.
            if (!method.SupportsDeviceStorage(Capabilities))
                throw new System.IO.InvalidDataException("Stored method is not supported: " + method);

            buff = new OfflineBuffer(fileContents);
            // CheckVersion may replace buff through the ref parameter, so the buffer returned is
            // the one after any conversion.
            version = CheckVersion(ref buff);
            return buff;
        }

        /// <summary>
        /// Check version in buffer and strip the version tag
        /// </summary>
        protected float CheckVersion(ref OfflineBuffer buff)
        {
            float version;
            // Data that does not start with 't' is taken as version 1.5 and nothing is stripped
            // from it.
            if ((ushort)buff.Peek() != 't')
            {
                version = 1.5f;
            }
            else
            {
                // Pops everything up to and including the first '*' and drops the 't', so for
                // "t1.2*..." ParseVersion receives "1.2*".
                string s_version = buff.Pop(buff.IndexOf('*', 0) + 1, 0).Substring(1);
                version = (float)ParseVersion(s_version);
            }

            // Conversion runs only when the version is below the minimum by more than 0.0001: with
            // a minimum of 1.6, version 1.5 is converted, but a parsed 1.59999 is not.
            if (Capabilities.MinFirmwareVersionRequired - version > 0.0001)//convert old external memory format to the new one
                buff = ConvertMeasurementVersion(version, buff);
            
            return version;
        }

        protected override Measurement GetMeasurementFromStorage(Method method, OfflineBuffer buffer, DateTime timeStamp)
        {

            ActiveMeasurement meas = method.ReceiveMeasurement(this, -1, MeasType.Overlay, buffer);
            // The handler clears isInitialized when the measurement ends, which stops the loop
            // below.
            meas.EndMeasurement += new EventHandler(Meas_EndMeasurement);

            this.isInitialized = true;
            int prev_chars_in_buff;
            int loop = 0;
            // The loop ends on EndMeasurement, or after seven passes in a row where ProcessData
            // leaves CharsInBuffer unchanged (loop counts 0 to 5 pass, 6 breaks); any consumed
            // data resets the count.
            while (isInitialized)
            {
                prev_chars_in_buff = buffer.CharsInBuffer;
                meas.ProcessData();

                if(prev_chars_in_buff == buffer.CharsInBuffer)
                {
                    if(loop++ > 5)
                        break;
                }
                else
                    loop = 0;
            }
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added above.
            meas.EndMeasurement -= new EventHandler(Meas_EndMeasurement);

            // The time stamp comes from the caller, not from the stored data.
            meas.TimeStamp = timeStamp;
            Measurement res = meas;

            return res;
        }

        protected void Meas_EndMeasurement(object sender, EventArgs e)
        {
            // isInitialized is a field of the connection, so this handler ends the loop in
            // GetMeasurementFromStorage.
            isInitialized = false;
        }

        /// <summary>
        /// Format device file system
        /// </summary>
        /// <param name="timeout_ms">Command timeout in milliseconds.</param>
        /// <remarks>Default timeout = 5000 ms.</remarks>
        public override void FormatDeviceFS(uint timeout_ms = 5000)
        {
            if (!Capabilities.SupportedCommands.Contains('f')) return;

            try
            {
                WriteMessage("f");
                ReadPacket('f', 0, null);

                // Only the '\n' reply within timeout_ms marks completion; a slow format can exceed
                // it.
                WriteMessage(LiteralStrings.Get(-932519140));

                ReadPacketWithTimeout('\n', 0, timeout_ms, true, null);
            }
            finally
            {
                try
                {
                    WriteMessage(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The async default is 600000 ms, while the synchronous default is 5000 ms, so an async
        /// call with no argument waits far longer.
        /// </summary>
        public override Task FormatDeviceFSAsync(uint timeout_ms = 600000)
        {
            return Task.Run(() => FormatDeviceFS(timeout_ms));
        }

        public override void SetDateTime(ushort year, byte month, byte day, byte hour, byte min, byte sec)
        {
            // Each field is zero-padded to a fixed width, so month 4 becomes "04"; a year above
            // 9999 would add digits and shift the later fields.
            WriteMessage("y" + year.ToString("D4") + month.ToString("D2") + day.ToString("D2") + hour.ToString("D2") + min.ToString("D2") + sec.ToString("D2"));
            ReadPacket('y', 0, null); //response
        }

        public override Task SetDateTimeAsync(ushort year, byte month, byte day, byte hour, byte min, byte sec)
        {
            return Task.Run(() => SetDateTime(year, month, day, hour, min, sec));
        }

        internal override bool TryProcessMessage(Buffer buff = null)
        {
            // Falls back to the connection's own buffer when none is passed.
            if (buff == null)
                buff = GetBuffer();

            int tag;

            // Peek gives -1 when the buffer is empty; the method then returns false and consumes
            // nothing.
            tag = buff.Peek();

            if (tag != -1)
                switch (tag)
                {
                    case (int)'P': //packet
                    {
                        // A status packet runs to the first '\n'; tagend is that index plus one,
                        // so 0 means the line is not complete yet.
                        int tagend = buff.ToString().IndexOf('\n') + 1;
                        if (tagend > 0)
                        {
                            if (DeviceType != enumDeviceType.Unknown)
                            {
                                // The leading 'P' is dropped and the rest of the line is parsed;
                                // when the device type is unknown, the line is discarded instead.
                                Status st = ParseStatus(buff.Pop(tagend, 0).Substring(1));
                                RaiseStatus(new StatusEventArgs(st)); //updates dev status
                            }
                            else
                                buff.Pop(tagend, 0);//flush
                        }
                        else
                        {
                            // An incomplete status line leaves the buffer as it is, asks for more
                            // data and returns false.
                            buff.FillBuffer();
                            return false;
                        }
                        break;
                    }
                    case (int)'Q':
                    {
                        buff.Pop(1, 0);
                        // Each 'Q' is consumed and counted in _qcount.
                        _qcount++;
                        break;
                    }
                    case (int)'s':
                    {
                        buff.Pop(1, 0);
                        break;
                    }
                    case (int)'M':
                    {
                        // An 'M' is left in the buffer unconsumed, and the method still returns
                        // true.
                        break;
                    }

                    case (int)'!':
                    case (int)'#':
                    case (int)'?':
                    case (int)'X':
                    case (int)'h':
                        {
                            // These tags discard everything now in the buffer, including any bytes
                            // that follow them.
                            buff.Pop(buff.CharsInBuffer, 0);
                            break;
                        }
                    default:
                    {
                        // Any other character is dropped one at a time, so parsing can pick up at
                        // the next known tag.
                        buff.Pop(1, 0);
                        break;
                    }
                }
            else
                return false;

            // true means a tag was present and either handled, consumed or, for 'M', left in
            // place.
            return true;
        }

        internal override Task<bool> TryProcessMessageAsync(Buffer buff = null)
        {
            return Task.Run(() => TryProcessMessage(buff));
        }
        #endregion Private
    }
}
