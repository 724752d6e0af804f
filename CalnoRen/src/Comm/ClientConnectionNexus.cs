using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Connect to an instrument through MethodSCRIPT (Nexus).
    /// </summary>
    public partial class ClientConnectionNexus : ClientConnectionMS
    {
        public ClientConnectionNexus() { }

        public ClientConnectionNexus(bool empty, Device device, string versionString) : base(empty, device, versionString) { }

        /// <summary>
        /// Creates and initializes the ClientConnectionNexus object.
        /// MethodSCRIPT is automatically initialized and processed the version information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="versionString">The version string.</param>
        /// <param name="forceNoEEPROM">Force using emulated EEPROM</param>
        /// <param name="timeOutInMilliSeconds">Time out in milli seconds.</param>
        /// <param name="resetInstrumentState">Reset the instrument state when connecting to the device.</param>
        public ClientConnectionNexus(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false) : base(device, versionString, forceNoEEPROM, timeOutInMilliSeconds)
        {
            // The base constructor has already set up MethodSCRIPT by this point. A failed mount
            // is ignored so the rest of construction continues.
            try //EmStat Pico Module: the mount command gives an error but takes care that the FS is mounted the next time the device is rebooted, lets call it anyway for the cases where this happens.
            {
                MountFS();
            }
            catch { }

            // The supported line modes are stored only when the query succeeds. Otherwise
            // DeviceCapabilities keeps its existing values.
            if (TryGetSupportedDigitalLineModes(out uint supportedLineModes, out uint supportedPolarities))
            {
                DeviceCapabilities.SupportedLineModes = supportedLineModes;
                DeviceCapabilities.SupportedPolarities = supportedPolarities;
            }

            // The instrument state is reset last, after the file system and line-mode steps.
            if (resetInstrumentState)
            {
                SetDefaultInstrumentState();
            }
        }

        /// <summary>
        /// Creates and initializes the ClientConnectionNexus object asynchronously.
        /// MethodSCRIPT is automatically initialized and processed the version information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="versionString">The version string.</param>
        /// <param name="forceNoEEPROM">Force using emulated EEPROM</param>
        /// <param name="timeOutInMilliSeconds">Time out in milli seconds.</param>
        /// <param name="resetInstrumentState">Reset the instrument state when connecting to the device.</param>
        public static async Task<ClientConnectionNexus> ClientConnectionNexusAsync(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            // The object is created without any connection work. All communication happens in the
            // Init call that follows.
            ClientConnectionNexus nexus = new ClientConnectionNexus();
            await nexus.InitClientConnectionNexusAsync(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
            return nexus;
        }

        /// <summary>
        /// Creates and initializes the ClientConnectionNexus object asynchronously.
        /// MethodSCRIPT is automatically initialized and processed the version information.
        /// </summary>
        /// <param name="empty">Pass <see langword="false"/> to use this method</param>
        /// <param name="device">The device.</param>
        /// <param name="versionString">The version string.</param>
        public static async Task<ClientConnectionNexus> ClientConnectionNexusAsync(bool empty, Device device, string versionString)
        {
            // The object is created empty and then initialised through the overload that takes the
            // empty flag.
            ClientConnectionNexus nexus = new ClientConnectionNexus();
            await nexus.InitClientConnectionNexusAsync(empty, device, versionString);
            return nexus;
        }

        /// <summary>
        /// Initializes the connection asynchronously.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="versionString">The version string.</param>
        /// <param name="forceNoEEPROM">Force using emulated EEPROM</param>
        /// <param name="timeOutInMilliSeconds">Time out in milli seconds.</param>
        /// <param name="resetInstrumentState">Reset the instrument state when connecting to the device.</param>
        public async Task InitClientConnectionNexusAsync(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            // The base MethodSCRIPT initialisation must finish before the mount and line-mode
            // queries, which depend on it.
            await InitClientConnectionAsync(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);

            try //EmStat Pico Module: the mount command gives an error but takes care that the FS is mounted the next time the device is rebooted, lets call it anyway for the cases where this happens.
            {
                // Mount errors are swallowed so initialisation goes on to the line-mode query.
                await MountFSAsync();
            }
            catch { }

            (bool success, uint supportedLineModes, uint supportedPolarities) = await TryGetSupportedDigitalLineModesAsync();
            // DeviceCapabilities is updated only when the query reports success.
            if (success)
            {
                DeviceCapabilities.SupportedLineModes = supportedLineModes;
                DeviceCapabilities.SupportedPolarities = supportedPolarities;
            }

            // The reset runs last, matching the synchronous constructor.
            if (resetInstrumentState)
            {
                await SetDefaultInstrumentStateAsync();
            }
        }

        /// <summary>
        /// Initializes the connection asynchronously.
        /// </summary>
        /// <param name="empty">Pass <see langword="false"/> to use this method</param>
        /// <param name="device">The device.</param>
        /// <param name="versionString">The version string.</param>
        public async Task InitClientConnectionNexusAsync(bool empty, Device device, string versionString)
        {
            // Only the base initialisation runs here. No mount, line-mode query or reset is
            // performed.
            await InitClientConnectionAsync(empty, device, versionString);
        }

        /// <summary>
        /// Sends idle package to prevent the instrument from going into sleep mode.
        /// </summary>
        protected override void SendIdlePackageMScript()
        {
            try //this operation can fail on GPs but isn't nessesary, so catch the exception
            {
                // The register read also serves as traffic that keeps the instrument awake. Any
                // exception is dropped so the base idle package below is still sent.
                CheckPermission(); //a packate should be send to prevent the device to go in sleep mode.
            }
            catch { }
            // The base idle package is sent whether or not the check above succeeded.
            base.SendIdlePackageMScript();
        }

        /// <summary>
        /// Sends idle package to prevent the instrument from going into sleep mode.
        /// </summary>
        protected override async Task SendIdlePackageMScriptAsync()
        {
            try //this operation can fail on GPs but isn't nessesary, so catch the exception
            {
                // Exceptions from the check are discarded so that the base idle package is always
                // sent afterwards.
                await CheckPermissionAsync(); //a package should be send to prevent the device to go in sleep mode.
            }
            catch { }
            await base.SendIdlePackageMScriptAsync();
        }

        private void CheckPermission()
        {
            // Reading the warning register throws when any warning bit is set. Its callers in the
            // idle path swallow that exception.
            byte[] a = GetReg((byte)NexusReg.REG_SYSTEM_WARN);

            // Validate that the system warning register holds no error
            RaiseExceptionOnMethodScriptError(a);
        }

        private async Task CheckPermissionAsync()
        {
            byte[] a = await GetRegAsync((byte)NexusReg.REG_SYSTEM_WARN);

            // Validate that the system warning register holds no error
            RaiseExceptionOnMethodScriptError(a);
        }

        /// <summary>
        /// Validates a 4 byte register value to try and detect an MethodSCRIPT error.
        /// Throws a <see cref="InvalidMethodScriptException"/> when a non-zero value is encountered.
        /// </summary>
        /// <param name="registerBytes">Byte array containing the register bytes in big endian.</param>
        private static void RaiseExceptionOnMethodScriptError(byte[] registerBytes)
        {
            // The array is reversed in place, so the caller's buffer is left in host order
            // afterwards. The register is read as a big-endian 32-bit value, e.g. 00 00 00 01
            // gives 1. A buffer shorter than 4 bytes makes ToUInt32 throw.
            if (BitConverter.IsLittleEndian) { Array.Reverse(registerBytes); }

            uint value = BitConverter.ToUInt32(registerBytes, 0);

            // Any set bit counts as an error. Only an all-clear register returns normally.
            if (value != 0)
            {
                string msg = value.ToString("08X");
                throw InvalidMethodScriptException.MethodScriptValidationError(msg, string.Empty);
            }
        }

        /// <summary>
        /// Get the device serial number.
        /// </summary>
        /// <returns></returns>
        public override DeviceSerial GetDeviceSerial()
        {
            // The serial is read from the instrument only once and then cached in _deviceSerial.
            // Later calls return the cached object without any device traffic.
            if (_deviceSerial == null)
            {
                byte[] _regSerial = GetReg((byte)NexusReg.REG_SERIAL);
                _deviceSerial = new DeviceSerialV3(_regSerial);
            }
            return _deviceSerial;
        }

        /// <summary>
        /// Get the device serial number
        /// </summary>
        public override async Task<DeviceSerial> GetDeviceSerialAsync()
        {
            // This shares the cache with GetDeviceSerial, so a serial read by either method serves
            // both.
            if (_deviceSerial == null)
            {
                byte[] _regSerial = await GetRegAsync((byte)NexusReg.REG_SERIAL);
                _deviceSerial = new DeviceSerialV3(_regSerial);
            }
            return _deviceSerial;
        }

        /// <summary>
        /// Sets the serial number with a DeviceSerial object.
        /// This method is not supported for Nexus since a lot of information needs to be entered.
        /// </summary>
        /// <param name="serial">Device serial as a DeviceSerialV2 object.</param>
        /// <returns></returns>
        public override void SetSerial(DeviceSerialV2 serial)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the serial number with a DeviceSerial object.
        /// </summary>
        /// <param name="serial">Device serial as a DeviceSerialV2 object.</param>
        public override async Task SetSerialAsync(DeviceSerialV2 serial)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported for this connection, always returns an empty string.
        /// </summary>
        /// <returns></returns>
        public override string GetSupportedCommands()
        {
            // This always returns an empty string rather than throwing.
            return string.Empty;
        }

        /// <summary>
        /// Not supported for this connection.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public override async Task<string> GetSupportedCommandsAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the hardware ID
        /// </summary>
        /// <returns></returns>
        public override byte[] GetLicenseHWID()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the hardware ID
        /// </summary>
        /// <returns></returns>
        public override async Task<byte[]> GetLicenseHWIDAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read mux settings from instrument.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public override void ReadMuxInfo()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read mux settings from instrument.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public override Task ReadMuxInfoAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set mux settings
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="sett">Sett.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        public override void SetMuxSettings(MuxType type, Method.MuxSettings sett)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set mux settings
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="sett">Sett.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        public override async Task SetMuxSettingsAsync(MuxType type, Method.MuxSettings sett)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes byte to eeprom
        /// </summary>
        /// <param name="address">address of the eeprom to write to</param>
        /// <param name="value">value to wite</param>
        public override void WriteEeprom(byte address, ushort value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes byte to eeprom.
        /// </summary>
        /// <param name="address">address of the eeprom to write to</param>
        /// <param name="value">value to wite</param>
        public override async Task WriteEepromAsync(byte address, ushort value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes a uint32 value in the EEPROM at the specified register
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="val"></param>
        public override void WriteEepromUint32(byte addr, uint val)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes a uint32 value in the EEPROM at the specified register
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="val"></param>
        public override async Task WriteEepromUint32Async(byte addr, uint val)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read from eeprom.
        /// </summary>
        public override ushort ReadEeprom(byte address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read from eeprom.
        /// </summary>
        public override async Task<ushort> ReadEepromAsync(byte address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read a Uint32 from the EEPROM at the specified register
        /// </summary>
        /// <param name="address"></param>
        public override uint ReadEepromUint32(byte address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read a Uint32 from the EEPROM at the specified register
        /// </summary>
        /// <param name="address"></param>
        public override async Task<uint> ReadEepromUint32Async(byte address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reloads EEPROM data from device
        /// </summary>
        public override void ReloadData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reloads EEPROM data from device.
        /// </summary>
        public override async Task ReloadDataAsync()
        {
            throw new NotImplementedException();
        }

        private byte[] nxnexusInitKey() => new byte[]
        {
             0x00, 0x00,
             0x00, 0x00,
             0x00, 0x00,
             0x00, 0x00,
             0x00, 0x00,
             0x00, 0x00,
             0x00, 0x00,
             0x00, 0x00,
        }.Select(a => { return (byte)(a ^ 0xb2); }).ToArray();

        /// <summary>
        /// Gets the unique KEY of the device
        /// </summary>
        public override ulong GetLicence()
        {
            //generate a random code
            byte[] nonce = Encryption.GetSecureRandom(16);
            // The request is "rn", then the 16 nonce bytes as 32 upper-case hex digits, then a
            // newline: 35 characters in all. For example, bytes 0A FF ... give "rn0AFF...\n".
            string s1 = "rn";
            foreach (byte b in nonce)
            {
                s1 += b.ToString("X2");
            }
            s1 += "\n";

            WriteMessage(s1);
            // The reply is read up to the newline and decoded from hex before decryption.
            string response = ReadResponse('a', '\n', true);
            byte[] bytes = ClientConnection.FromHex(response);
            // The decrypted reply must hold at least 24 bytes: the first 16 echo the nonce that
            // was sent and the next 8 are the instrument key.
            var result = Encryption.CCMDecrypt(bytes, nxnexusInitKey());
            var resultNonce = result.Take(16);
            // A reply produced for a different request carries a different nonce and is rejected
            // here, before any key bytes are read.
            bool nonceEqual = nonce.SequenceEqual(resultNonce);
            if (!nonceEqual)
            {
                throw new UnauthorizedAccessException("NONCE does not match");
            }
            // The key bytes arrive most significant first. They are reversed on little-endian
            // hosts so BitConverter reads them in order, e.g. 00 00 00 00 00 00 01 02 gives 258.
            // If the reply is shorter than 24 bytes, fewer than 8 bytes remain and ToUInt64
            // throws.
            var bCRC = result.Skip(16).Take(8).ToArray();
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bCRC);
            }

            ulong CRC = BitConverter.ToUInt64(bCRC, 0);
            return CRC;
        }

        /// <summary>
        /// Gets the unique KEY of the device
        /// </summary>
        public override async Task<ulong> GetLicenceAsync()
        {
            //generate a random code
            byte[] nonce = Encryption.GetSecureRandom(16);
            // The request format is "rn", 32 hex digits of the nonce, then a newline, identical to
            // the synchronous version.
            string s1 = "rn";
            foreach (byte b in nonce)
            {
                s1 += b.ToString("X2");
            }
            s1 += "\n";
            await SendCommandAsync(s1);

            string response = await ReadResponseAsync('a', '\n', true);
            byte[] bytes = ClientConnection.FromHex(response);
            // The reply has the same layout as in GetLicence: a 16-byte nonce echo followed by an
            // 8-byte big-endian key.
            var result = Encryption.CCMDecrypt(bytes, nxnexusInitKey());
            var resultNonce = result.Take(16);
            bool nonceEqual = nonce.SequenceEqual(resultNonce);
            if (!nonceEqual)
            {
                throw new UnauthorizedAccessException("NONCE does not match");
            }
            // The byte order is reversed on little-endian hosts, as in GetLicence. A plaintext
            // shorter than 24 bytes makes ToUInt64 throw.
            var bCRC = result.Skip(16).Take(8).ToArray();
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bCRC);
            }

            ulong CRC = BitConverter.ToUInt64(bCRC, 0);
            return CRC;
        }

        /// <summary>
        /// Reads the status of digital line D0. Returns true when high and false when low;
        /// </summary>
        /// <returns></returns>
        public override bool ReadDigitalLineD0()
        {
            // D0 is bit 4 of the value read for line 16. For example, 0x13 gives true and 0x03
            // gives false.
            bool result = ((ReadDigitalLine(16) & 0x10) >> 4) == 0x1;
            return result;
        }

        /// <summary>
        /// Reads the status of digital line D0. Returns true when high and false when low;
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> ReadDigitalLineD0Async()
        {
            uint value = await ReadDigitalLineAsync(16);
            // The same bit 4 test is used as in the synchronous version.
            bool result = (value & 0x10) == 0x10;
            return result;
        }

        /// <summary>
        /// Check status of device.
        /// </summary>
        /// <returns></returns>
        public override async Task<string> CheckDeviceStatusAsync()
        {
            // This always returns an empty string without contacting the device.
            string result = String.Empty;
            return result;
        }

        #region measuring

        /// <summary>
        /// Gets the current range of the PCK based on the metadata.
        /// </summary>
        /// <param name="pckContents"></param>
        /// <returns></returns>
        protected override CurrentRange GetCRFromPckMetaData(string[] pckContents)
        {
            CurrentRange cr;

            string metaDataLine = FindMetaField(pckContents, MethodScriptDeviceCapabilities.MetaFieldIndex.ADC_RANGE_BIT); // Read meta data containing gain/offset info

            // The gain/offset metadata must be exactly 3 characters. Character 1 is the offset and
            // character 2 is the range index, each one hex digit.
            if (metaDataLine != null && metaDataLine.Length == 3)
            {
                // A non-hex character makes Parse throw a FormatException.
                sbyte offset = sbyte.Parse(metaDataLine.Substring(1, 1), System.Globalization.NumberStyles.HexNumber);
                int IntID = int.Parse(metaDataLine.Substring(2, 1), System.Globalization.NumberStyles.HexNumber);

                // The index is shifted up by one, except for offset 1 with index 0, which keeps
                // slot 0. For example, "x10" maps to slot 0, "x00" to slot 1 and "x13" to slot 4.
                if (IntID == 0 && offset == 1) { IntID = 0; } else { IntID++; }

                // The slot must exist in the available current ranges. An index past its end throws.
                cr = DeviceCapabilities.GetAvailableCurrentRanges()[IntID];
                cr.SetOffset(offset);
            }
            else
            {
                // When the metadata is absent or has the wrong length, the 1 uA range is used.
                cr = new CurrentRange(CurrentRanges.cr1uA);
            }

            return cr;
        }

        /// <summary>
        /// Records a single reading of the specified acquisition channel.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="settlingTime"></param>
        /// <param name="samplingTimeMs">optional parameter to report this time to the instrument.</param>
        public float ReadAcqChannel(MethodScriptDeviceCapabilities.PckIDs id, float settlingTime, int samplingTimeMs = 0)
        {
            // The timeout allows 1 s, plus the settling time converted to ms, plus the sampling
            // time. For example, settling 0.5 s with sampling 200 ms gives 1700 ms.
            string s = StartGetterMethodScript(new PotentialMeasurementScript(DeviceCapabilities, id, settlingTime, samplingTimeMs).ToString(), 1000 + (int)(settlingTime * 1000) + samplingTimeMs, false, 500);
            // The first and last characters of the reply are dropped before parsing, so the reply
            // must be at least 2 characters long.
            ReadPotential2(new string[] { s.Substring(1, s.Length - 2) }, out VoltageReading vr, ReadingStatus.Unknown, id, 1);
            return (float)vr.Value;
        }

        /// <summary>
        /// Records a single bi-potentiometric measurement and applies the current range obtained from the meta data.
        /// </summary>
        /// <param name="settlingTime"></param>
        /// <param name="samplingTimeMs">optional parameter to report this time to the instrument.</param>
        public double ReadBiPotCurrent(float settlingTime, int samplingTimeMs = 0)
        {
            // The timeout is computed the same way as in ReadAcqChannel, e.g. settling 1 s with no
            // sampling time gives 2000 ms.
            string s = StartGetterMethodScript(new PotentialMeasurementScript(DeviceCapabilities, MethodScriptDeviceCapabilities.PckIDs.CURRENT_BIPOT, settlingTime, samplingTimeMs).ToString(), 1000 + (int)(settlingTime * 1000) + samplingTimeMs, false, 500);
            // The reply is trimmed of its first and last characters. The current is taken in range
            // units and narrowed to float.
            ReadCurrentById(new string[] { s.Substring(1, s.Length - 2) }, out CurrentReading cr, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.CURRENT_BIPOT, 1);
            return (float)cr.ValueInRange;
        }

        /// <summary>
        /// Records a single bi-potentiometric current reading.
        /// </summary>
        /// <returns></returns>
        public override double ReadBiPotCurrent()
        {
            // This uses a fixed 2500 ms timeout, with no settling time to add.
            string s = StartGetterMethodScript(new BipotCurrentScript(DeviceCapabilities).ToString(), 2500, false, 500);
            // The outer characters are stripped as in the other single readings.
            ReadCurrentById(new string[] { s.Substring(1, s.Length - 2) }, out CurrentReading cr, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.CURRENT_BIPOT, 1);
            return (float)cr.ValueInRange;
        }

        /// <summary>
        /// Sends the cell on and appropriate ranging commands to the device based on the specified mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="cellOn"></param>
        /// <param name="cr"></param>
        /// <param name="pr"></param>
        public override void SendModeCellStateRanges(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            MethodScript ms = GetModeCellStateRangesScript(mode, cellOn, cr, pr);
            // The script is run as a setter with a 5000 ms timeout.
            StartSetterMethodScript(ms.ToString(), 5000);
        }

        #endregion measuring
    }

    /// <summary>
    /// All the registers as described in the Nexus datasheet
    /// </summary>
    public partial class ClientConnectionNexus
    {
        /// <summary>
        /// Values are register addresses. The FIRST/LAST entries are aliases that share the numbers
        /// of real registers, so they mark inclusive ranges.
        /// </summary>
        public enum NexusReg : int
        {
            /// <summary>
            /// This is the control register for the CPU and the acquisition. Be careful with this register because if for example acquisition is
            /// 0 it will brick the device. Feel free to build in all kind of checks and prevent users from doing so.
            /// </summary>
            REG_CFG = 0x01,
            /// <summary>Permission register for digital I/O</summary>
            REG_PERMISSION = 0x02,
            /// <summary>
            /// The instrument key (unique number which represents the instrument so licence can be calculated)
            /// </summary>
            REG_LICENCE = 0x04,
            /// <summary>Unique ID to verify the licence for each system. REG_LICENCE = Algo(REG_SERIAL..?)</summary>
            REG_UUID = 0x05,
            /// <summary>Serialcode of the instrument</summary>
            REG_SERIAL = 0x06,
            /// <summary>HW_rev should indicate changes in the HW (implying new fx).</summary>
            REG_HW_REV = 0x07,

            // AUTOMATIC SCRIPT SUPPORT

            /// <summary>Method stored in Flash to automatically run when MethodSCRIPT is ready. Maximum size of 255 bytes</summary>
            REG_MSCR_AUTORUN = 0x08,
            /// <summary>Can be extended to specify instrument options that are not based on the hardware itself <para>Bitmask: 0 Bluetooth (yes/no)</para></summary>
            REG_OPT_BITS = 0x09,
            /// <summary>Flags corresponding to supported data rates</summary>
            REG_MAX_DATARATE = 0x0A,

            // CPU SYSTEM INTERFACE

            /// <summary> Write anything to reset the processor. Keep in mind that this might take a few seconds</summary>
            REG_RESET = 0x0B,
            /// <summary>
            /// Runtime configuration that can be controlled from MethodSCRIPT.<para />
            /// -bitfield (b0 = sleep mode; b1 nc; b2 nc; b3 only connected when the unit is enumerated)
            /// </summary>
            REG_RUNTIME_CFG = 0x0C,
            /// <summary>
            /// Write command sets the guid used when multiple instruments are connected.
            /// Read returns the guid of the instrument
            /// </summary>
            REG_MULTIDEVICE = 0x0D,

            /// <summary>
            /// Stores the time in seconds in the RTC or retrieves it from the RTC memory.<para/>
            /// The current time is stored in nanoseconds.
            /// </summary>
            REG_DATE_TIME = 0x0E,

            /// <summary>
            /// Masks of the GPIO state that defines which pins can be used as outputs (mask set to
            /// 0xFFFF for testing environment only!).<para />
            /// Functionality vs Hardware:<para />
            /// - GPIO0... GPIO15: yes.<para />
            /// - Only GPIO2 and GPIO3 can be input as PWM D2 and D3 are connected to GPIO2 and GPIO3
            /// </summary>
            REG_GPIO_DEFAULT = 0x0F,

            /// <summary>Bit-field with warnings pertaining to the complete MSCore</summary>
            REG_SYSTEM_WARN = 0x10,

            // FREQUENCY COMPENSATION 0x50 - 0x7E
            REG_FREQ_COMP_FIRST_ADDR = 0x50,
            REG_FREQ_COMP_ACQ_I_GAIN_1 = 0x50,
            REG_FREQ_COMP_ACQ_I_GAIN_10 = 0x51,
            REG_FREQ_COMP_ACQ_I_GAIN_100 = 0x52,
            REG_FREQ_COMP_ACQ_I_GAIN_1000 = 0x53,
            REG_FREQ_COMP_ACQ_E_GAIN_1 = 0x54,
            REG_FREQ_COMP_ACQ_E_GAIN_10 = 0x55,
            REG_FREQ_COMP_ACQ_E_GAIN_100 = 0x56,
            REG_FREQ_COMP_ACQ_E_GAIN_1000 = 0x57,
            REG_FREQ_COMP_ACQ_3_GAIN_1 = 0x58,
            REG_FREQ_COMP_ACQ_3_GAIN_10 = 0x59,
            REG_FREQ_COMP_ACQ_3_GAIN_100 = 0x5A,
            REG_FREQ_COMP_ACQ_3_GAIN_1000 = 0x5B,

            REG_FREQ_COMP_CF_RES_2G = 0x5C,
            REG_FREQ_COMP_CF_RES_200M = 0x5D,
            REG_FREQ_COMP_CF_RES_20M = 0x5E,
            REG_FREQ_COMP_CF_RES_2M = 0x5F,
            REG_FREQ_COMP_CF_RES_200k = 0x60,
            REG_FREQ_COMP_CF_RES_20k = 0x61,
            REG_FREQ_COMP_CF_RES_2k = 0x62,
            REG_FREQ_COMP_CF_RES_200 = 0x63,
            REG_FREQ_COMP_CF_RES_100_SHUNT = 0x64,
            REG_FREQ_COMP_CF_RES_10_SHUNT = 0x65,
            REG_FREQ_COMP_CF_RES_1_SHUNT = 0x66,
            REG_FREQ_COMP_CF_RES_100m_SHUNT = 0x67,

            REG_FREQ_COMP_BIPOT_CF_RES_1G = 0x68,
            REG_FREQ_COMP_BIPOT_CF_RES_100M = 0x69,
            REG_FREQ_COMP_BIPOT_CF_RES_10M = 0x6A,
            REG_FREQ_COMP_BIPOT_CF_RES_1M = 0x6B,
            REG_FREQ_COMP_BIPOT_CF_RES_100k = 0x6C,
            REG_FREQ_COMP_BIPOT_CF_RES_10k = 0x6D,
            REG_FREQ_COMP_BIPOT_CF_RES_1k = 0x6E,
            REG_FREQ_COMP_BIPOT_CF_RES_100 = 0x6F,

            REG_FREQ_COMP_SECOND_SENSE = 0x70,

            REG_FREQ_COMP_ELECTROMETER = 0x71,

            // Reserved 0x72 - 0x79

            REG_FREQ_COMP_TEST_CELL_RANDAL = 0x7A,
            REG_FREQ_COMP_TEST_CELL_100M = 0x7B,
            REG_FREQ_COMP_TEST_CELL_1M = 0x7C,
            REG_FREQ_COMP_TEST_CELL_10k = 0x7D,
            REG_FREQ_COMP_TEST_CELL_100 = 0x7E,
            /// <summary>
            /// The frequency compensation block spans 0x50 to 0x7E inclusive, with 0x72 to 0x79
            /// left unnamed.
            /// </summary>
            REG_FREQ_COMP_LAST_ADDR = 0x7E,

            /// <summary>Write anything to format eeprom, note that it doesnt clear the memory and this might take a while.</summary>
            REG_EEPROM_FORMAT = 0x80,
            /// <summary>Write anything to restore factory calibration. This will delete all calibration and unit specific registers as safety feature.</summary>
            REG_FACTORY_RESTORE = 0x81,
            /// <summary>mac address, can only be set once. write access is restricted to 5 times</summary>
            REG_MAC_ADDRESS = 0x82,
            /// <summary>Write anything to format whole EEPROM range. This removes files as well as sets and clears registers.</summary>
            REG_EEPROM_DELETE = 0x83,
            /// <summary>Write anything to update/commit changes in calibration or register settings.</summary>
            REG_CAL_COMMIT = 0x84,
            REG_IP_ADDRESS = 0x85,
            REG_SELF_CAL = 0x88,

            // Manual gains and cells
            /// <summary>Value to set the current feedback resistor. It is clamped within the range of its registered capacitors.</summary>
            REG_CF_RES = 0x90,
            /// <summary>Value to set the current feedback capacitor. It is clamped within the range of its registered resistors.</summary>
            REG_CF_CAP = 0x91,
            /// <summary>Current ACQ amplifier gain</summary>
            REG_ACQ_I_GAIN = 0x92,
            /// <summary>Potential (E) ACQ amplifier gain</summary>
            REG_ACQ_E_GAIN = 0x93,
            /// <summary>External ACQ amplifier gain</summary>
            REG_ACQ_3_GAIN = 0x94,
            /// <summary>Sign/potential ACQ amplifier gain</summary>
            REG_SP_GAIN = 0x95,
            /// <summary>Set internal DAC (general DC) range (range index - RA_AUTO consistent with ADC ranges)</summary>
            REG_DC_DAC_RANGE = 0x96,

            /// <summary>Integrated cd+rd+rm</summary>
            REG_IRCOMP_CAP = 0x97,

            /// <summary>Resistor value used for first stage of gain during galvanostic mode</summary>
            REG_GSTAB_RES = 0x98,

            /// <summary>Gain trimming of ACQ amplifier currents</summary>
            REG_ACQ_I_TRIM = 0x99,
            /// <summary>Gain trimming of ACQ amplifier potential (E)</summary>
            REG_ACQ_E_TRIM = 0x9A,
            /// <summary>Gain trimming of ACQ external amplifier</summary>
            REG_ACQ_3_TRIM = 0x9B,

            REG_BIPOT_CF_RES = 0x9C,
            REG_BIPOT_CF_CAP = 0x9D,

            REG_CAL_FIRST_ADDR = 0xB0,

            REG_CAL_CF_RES_2G = 0xB0,
            REG_CAL_CF_RES_200M = 0xB1,
            REG_CAL_CF_RES_20M = 0xB2,
            REG_CAL_CF_RES_2M = 0xB3,
            REG_CAL_CF_RES_200k = 0xB4,
            REG_CAL_CF_RES_20k = 0xB5,
            REG_CAL_CF_RES_2k = 0xB6,
            REG_CAL_CF_RES_200 = 0xB7,
            REG_CAL_CF_RES_100_SHUNT = 0xB8,
            REG_CAL_CF_RES_10_SHUNT = 0xB9,
            REG_CAL_CF_RES_1_SHUNT = 0xBA,
            REG_CAL_CF_RES_100m_SHUNT = 0xBB,

            REG_CAL_BIPOT_CF_RES_1G = 0xBC,
            REG_CAL_BIPOT_CF_RES_100M = 0xBD,
            REG_CAL_BIPOT_CF_RES_10M = 0xBE,
            REG_CAL_BIPOT_CF_RES_1M = 0xBF,
            REG_CAL_BIPOT_CF_RES_100k = 0xC0,
            REG_CAL_BIPOT_CF_RES_10k = 0xC1,
            REG_CAL_BIPOT_CF_RES_1k = 0xC2,
            REG_CAL_BIPOT_CF_RES_100 = 0xC3,

            REG_CAL_ACQ_I_GAIN_1 = 0xC4,
            REG_CAL_ACQ_I_GAIN_10 = 0xC5,
            REG_CAL_ACQ_I_GAIN_100 = 0xC6,
            REG_CAL_ACQ_I_GAIN_1000 = 0xC7,

            REG_CAL_ACQ_E_GAIN_1 = 0xC8,
            REG_CAL_ACQ_E_GAIN_10 = 0xC9,
            REG_CAL_ACQ_E_GAIN_100 = 0xCA,
            REG_CAL_ACQ_E_GAIN_1000 = 0xCB,

            REG_CAL_ACQ_3_GAIN_1 = 0xCC,
            REG_CAL_ACQ_3_GAIN_10 = 0xCD,
            REG_CAL_ACQ_3_GAIN_100 = 0xCE,
            REG_CAL_ACQ_3_GAIN_1000 = 0xCF,

            REG_CAL_DC_DAC_2500m = 0xD0,
            REG_CAL_DC_DAC_5 = 0xD1,
            REG_CAL_DC_DAC_10 = 0xD2,

            REG_CAL_GSTAT_FEEDBACK = 0xD3,

            REG_CAL_SETPOINT_1 = 0xD4,
            REG_CAL_SETPOINT_100m = 0xD5,
            REG_CAL_ELECTROMETER = 0xD6,

            // CE DAC range (10k ohm, 200 mA range (max voltage), all at once) upon which the rest of the CE DAC is approximated (if exist).
            REG_CAL_CE = 0xD7,

            /// <summary>Auxiliary UC ADC calibration range (10k -- 200 mA range, such that the gain is known)</summary>
            REG_CAL_AUX_UC_ADC = 0xD8,
            /// <summary>Auxiliary ACQ amplifier calibration range (10k -- 200 mA range relative to expected ACQLI response)</summary>
            REG_CAL_AUX_ACQ = 0xD9,
            /// <summary>Auxiliary UC DAC calibration range (10k -- 200 mA range such that the CE compliance is known)</summary>
            REG_CAL_AUX_DAC = 0xDA,
            /// <summary>Main UC DAC calibration range (internal 100 Ohm UC test resistor)</summary>
            REG_CAL_UC_DAC = 0xDB,
            /// <summary>UC-DAC calibration at the point of the one-hot odd and/or even harmonic of the minimum frequency (internal 100 Ohm UC test resistor)</summary>
            REG_CAL_SINE_WAVE_GEN = 0xDC,
            /// <summary>High-frequency gain of the unit ('4' testing + square wave) (internal 100 Ohm UC test resistor)</summary>
            REG_CAL_SQUARE_WAVE_GEN = 0xDD,
            /// <summary>Uncompensated resistance (using the test cell 1M shunt mode, 25%/75% with calibrated electrometer).</summary>
            REG_CAL_IR_COMP = 0xDE,

            REG_CAL_BIPOT_DAC_RE = 0xE0,

            /// <summary>50/100/200 mA ranges based UC DAC calibration</summary>
            REG_CAL_BIPOT_DAC_S = 0xE1,

            REG_CAL_SECOND_SENSE_RE = 0xE2,

            /// <summary>Current trimming of the 100 A range</summary>
            REG_CAL_SECOND_SENSE_S = 0xE3,

            // Acq trimming
            /// <summary>Additional trim adjustment for gain 1</summary>
            REG_CAL_ACQ_TRIM_I_GAIN_1 = 0xE4,
            /// <summary>Additional trim adjustment for gain 10</summary>
            REG_CAL_ACQ_TRIM_I_GAIN_10 = 0xE5,
            /// <summary>Additional trim adjustment for gain 100</summary>
            REG_CAL_ACQ_TRIM_I_GAIN_100 = 0xE6,
            /// <summary>Additional trim adjustment for gain 1000</summary>
            REG_CAL_ACQ_TRIM_I_GAIN_1000 = 0xE7,

            /// <summary>Additional trim adjustment for gain 1</summary>
            REG_CAL_ACQ_TRIM_E_GAIN_1 = 0xE8,
            /// <summary>Additional trim adjustment for gain 10</summary>
            REG_CAL_ACQ_TRIM_E_GAIN_10 = 0xE9,
            /// <summary>Additional trim adjustment for gain 100</summary>
            REG_CAL_ACQ_TRIM_E_GAIN_100 = 0xEA,
            /// <summary>Additional trim adjustment for gain 1000</summary>
            REG_CAL_ACQ_TRIM_E_GAIN_1000 = 0xEB,

            /// <summary>Additional trim adjustment for gain 1</summary>
            REG_CAL_ACQ_TRIM_3_GAIN_1 = 0xEC,
            /// <summary>Additional trim adjustment for gain 10</summary>
            REG_CAL_ACQ_TRIM_3_GAIN_10 = 0xED,
            /// <summary>Additional trim adjustment for gain 100</summary>
            REG_CAL_ACQ_TRIM_3_GAIN_100 = 0xEE,
            /// <summary>Additional trim adjustment for gain 1000</summary>
            REG_CAL_ACQ_TRIM_3_GAIN_1000 = 0xEF,

            /// <summary>
            /// The calibration range ends at 0xF9, although the last named calibration register in
            /// it is 0xEF.
            /// </summary>
            REG_CAL_LAST_ADDR = 0xF9,

            // Test cells
            REG_CAL_TEST_CELL_FIRST = 0xFA,
            REG_CAL_TEST_CELL_RANDAL = 0xFA,
            REG_CAL_TEST_CELL_100M = 0xFB,
            REG_CAL_TEST_CELL_1M = 0xFC,
            REG_CAL_TEST_CELL_10k = 0xFD,
            REG_CAL_TEST_CELL_100 = 0xFE,
            /// <summary>
            /// The test cell calibration block spans 0xFA to 0xFE inclusive.
            /// </summary>
            REG_CAL_TEST_CELL_LAST = 0xFE
        }
    }
}
