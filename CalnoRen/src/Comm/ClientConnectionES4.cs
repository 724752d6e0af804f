/*
 * Adds EmStat4-specific behaviour on top of the MethodScript connection and keeps the register
 * codes used to talk to the instrument. Construction runs in a fixed order: base init, a read of
 * REG_PR_RE_EN_MSK, capability setup chosen by serial type or FTDI description, an optional state
 * reset, and a file-system mount whose failure is ignored. The synchronous constructor and the
 * async factory plus InitClientConnectionES4Async follow the same steps. The device serial is read
 * once and cached in _deviceSerial. The licence query sends a random nonce, decrypts the hex
 * reply, checks that the nonce came back, and reads the speed as a big-endian 64-bit value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionES4 : ClientConnectionMS
    {
        /// <summary>
        /// Parameterless constructor used by both async factories. The instance has no device set
        /// up until one of the InitClientConnectionES4Async overloads has been awaited on it.
        /// </summary>
        public ClientConnectionES4() { }

        /// <summary>
        /// Hands the empty flag, device and version string to the base only. None of the register
        /// reads or capability setup done by the other constructor run here.
        /// </summary>
        public ClientConnectionES4(bool empty, Device device, string versionString) : base(empty, device, versionString) { }

        // Summary:
        //     The registers for EmStat4. Only used internally.
        public enum ES4Reg
        {
            
            /// <summary>
            /// Single control registers in the 0x80–0x89 range. Callers cast them to byte when
            /// passing them to GetReg or SetReg, as the constructor does with REG_PR_RE_EN_MSK.
            /// </summary>
            REG_CR_EN_MSK = 0x80,
            REG_NVM_COMMIT = 0x81,
            REG_PR_RE_EN_MSK = 0x82,

            REG_CAL_DO_AUTO_CAL = 0x83,
            REG_DEFAULT_SETT = 0x84,
            REG_FACTORY_SETT = 0x85,
            REG_FACTORY_STORE = 0x86,
            REG_MULTI_SERIAL = 0x87,

            REG_AUX_DAC_GAIN = 0x88,
            REG_CONF_BAUD = 0x89,


            // Constants used in Bulk set and get of floats

            REG_CAL_DC_DAC_GAIN = 0xA0,
            /// <summary>
            /// From REG_CAL_DC_DAC_GAIN onward each calibrated quantity takes two consecutive
            /// codes, gain then offset. Every gain code is even and its offset is the next odd
            /// code, for example REG_CAL_CR_1nA_GAIN 0xBE and REG_CAL_CR_1nA_OFFSET 0xBF.
            /// </summary>
            REG_CAL_DC_DAC_OFFSET = 0xA1,
            /// <summary>
            /// Codes 0xA2 and 0xA3 are not assigned, so the list jumps from the DC DAC pair to the
            /// AC DAC pair.
            /// </summary>
            REG_CAL_AC_DAC_GAIN = 0xA4,
            REG_CAL_AC_DAC_OFFSET = 0xA5,
            REG_CAL_AIN0_ADC_GAIN = 0xA6,
            REG_CAL_AIN0_ADC_OFFSET = 0xA7,
            REG_CAL_CE_ADC_GAIN = 0xA8,
            REG_CAL_CE_ADC_OFFSET = 0xA9,
            REG_CAL_PR_RE_10mV_GAIN = 0xAA,
            REG_CAL_PR_RE_10mV_OFFSET = 0xAB,
            REG_CAL_PR_RE_20mV_GAIN = 0xAC,
            REG_CAL_PR_RE_20mV_OFFSET = 0xAD,
            REG_CAL_PR_RE_50mV_GAIN = 0xAE,
            REG_CAL_PR_RE_50mV_OFFSET = 0xAF,
            REG_CAL_PR_RE_100mV_GAIN = 0xB0,
            REG_CAL_PR_RE_100mV_OFFSET = 0xB1,
            REG_CAL_PR_RE_200mV_GAIN = 0xB2,
            REG_CAL_PR_RE_200mV_OFFSET = 0xB3,
            REG_CAL_PR_RE_500mV_GAIN = 0xB4,
            REG_CAL_PR_RE_500mV_OFFSET = 0xB5,
            REG_CAL_PR_RE_1V_GAIN = 0xB6,
            REG_CAL_PR_RE_1V_OFFSET = 0xB7,
            /// <summary>
            /// Current-range pairs run from 100pA to 100mA in 1-2-5 steps, filling 0xB8 through
            /// 0xEF without gaps.
            /// </summary>
            REG_CAL_CR_100pA_GAIN = 0xB8,
            REG_CAL_CR_100pA_OFFSET = 0xB9,
            REG_CAL_CR_200pA_GAIN = 0xBA,
            REG_CAL_CR_200pA_OFFSET = 0xBB,
            REG_CAL_CR_500pA_GAIN = 0xBC,
            REG_CAL_CR_500pA_OFFSET = 0xBD,
            REG_CAL_CR_1nA_GAIN = 0xBE,
            REG_CAL_CR_1nA_OFFSET = 0xBF,
            REG_CAL_CR_2nA_GAIN = 0xC0,
            REG_CAL_CR_2nA_OFFSET = 0xC1,
            REG_CAL_CR_5nA_GAIN = 0xC2,
            REG_CAL_CR_5nA_OFFSET = 0xC3,
            REG_CAL_CR_10nA_GAIN = 0xC4,
            REG_CAL_CR_10nA_OFFSET = 0xC5,
            REG_CAL_CR_20nA_GAIN = 0xC6,
            REG_CAL_CR_20nA_OFFSET = 0xC7,
            REG_CAL_CR_50nA_GAIN = 0xC8,
            REG_CAL_CR_50nA_OFFSET = 0xC9,
            REG_CAL_CR_100nA_GAIN = 0xCA,
            REG_CAL_CR_100nA_OFFSET = 0xCB,
            REG_CAL_CR_200nA_GAIN = 0xCC,
            REG_CAL_CR_200nA_OFFSET = 0xCD,
            REG_CAL_CR_500nA_GAIN = 0xCE,
            REG_CAL_CR_500nA_OFFSET = 0xCF,
            REG_CAL_CR_1uA_GAIN = 0xD0,
            REG_CAL_CR_1uA_OFFSET = 0xD1,
            REG_CAL_CR_2uA_GAIN = 0xD2,
            REG_CAL_CR_2uA_OFFSET = 0xD3,
            REG_CAL_CR_5uA_GAIN = 0xD4,
            REG_CAL_CR_5uA_OFFSET = 0xD5,
            REG_CAL_CR_10uA_GAIN = 0xD6,
            REG_CAL_CR_10uA_OFFSET = 0xD7,
            REG_CAL_CR_20uA_GAIN = 0xD8,
            REG_CAL_CR_20uA_OFFSET = 0xD9,
            REG_CAL_CR_50uA_GAIN = 0xDA,
            REG_CAL_CR_50uA_OFFSET = 0xDB,
            REG_CAL_CR_100uA_GAIN = 0xDC,
            REG_CAL_CR_100uA_OFFSET = 0xDD,
            REG_CAL_CR_200uA_GAIN = 0xDE,
            REG_CAL_CR_200uA_OFFSET = 0xDF,
            REG_CAL_CR_500uA_GAIN = 0xE0,
            REG_CAL_CR_500uA_OFFSET = 0xE1,
            REG_CAL_CR_1mA_GAIN = 0xE2,
            REG_CAL_CR_1mA_OFFSET = 0xE3,
            REG_CAL_CR_2mA_GAIN = 0xE4,
            REG_CAL_CR_2mA_OFFSET = 0xE5,
            REG_CAL_CR_5mA_GAIN = 0xE6,
            REG_CAL_CR_5mA_OFFSET = 0xE7,
            REG_CAL_CR_10mA_GAIN = 0xE8,
            REG_CAL_CR_10mA_OFFSET = 0xE9,
            REG_CAL_CR_20mA_GAIN = 0xEA,
            REG_CAL_CR_20mA_OFFSET = 0xEB,
            REG_CAL_CR_50mA_GAIN = 0xEC,
            REG_CAL_CR_50mA_OFFSET = 0xED,
            REG_CAL_CR_100mA_GAIN = 0xEE,
            REG_CAL_CR_100mA_OFFSET = 0xEF,
            /// <summary>
            /// DC DAC current pairs cover only decade ranges, 10nA to 100mA, at 0xF0 through 0xF9.
            /// </summary>
            REG_CAL_DC_DAC_CURRENT_10nA_GAIN = 0xF0,
            REG_CAL_DC_DAC_CURRENT_10nA_OFFSET = 0xF1,
            REG_CAL_DC_DAC_CURRENT_1uA_GAIN = 0xF2,
            REG_CAL_DC_DAC_CURRENT_1uA_OFFSET = 0xF3,
            REG_CAL_DC_DAC_CURRENT_100uA_GAIN = 0xF4,
            REG_CAL_DC_DAC_CURRENT_100uA_OFFSET = 0xF5,
            REG_CAL_DC_DAC_CURRENT_10mA_GAIN = 0xF6,
            REG_CAL_DC_DAC_CURRENT_10mA_OFFSET = 0xF7,
            REG_CAL_DC_DAC_CURRENT_100mA_GAIN = 0xF8,
            REG_CAL_DC_DAC_CURRENT_100mA_OFFSET = 0xF9,

            /// <summary>
            /// The two trim registers are single codes and have no gain/offset pairing.
            /// </summary>
            REG_CAL_TRIM_DAC_I = 0xFA,
            REG_CAL_TRIM_DAC_E = 0xFB,

            /// <summary>
            /// This value lies outside the 0x80–0xFB byte range of every other member.
            /// </summary>
            REG_CAL_NONE = 0x7FFFFFFF
        }

        /// <summary>
        /// Create a ClientConnection instance for EmStat4 devices. 
        /// Initializes the device based on the version string. Not async.
        /// </summary>
        /// <param name="device">The device </param>
        /// <param name="versionString">version string of device</param>
        /// <param name="forceNoEEPROM">If true, assume there is no EEPROM on device.</param>
        /// <param name="timeOutInMilliSeconds">The timeout in milliseconds</param>
        /// <param name="resetInstrumentState">Reset the instrument to its default state during intit. </param>
        public ClientConnectionES4(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false) : base(device, versionString, forceNoEEPROM, timeOutInMilliSeconds)
        {
            // The base constructor has already done the generic initialisation. Only the last byte
            // of the register reply is kept as the sampling period, so an empty reply would make
            // Last throw InvalidOperationException.
            byte[] resp = GetReg((byte)ES4Reg.REG_PR_RE_EN_MSK);
            ((EmStat4CommonCapabilities)Capabilities).PotentialMonitorSamplingPeriod_us = resp.Last();

            //Handle device specific capabilities
            if (this._deviceSerial != null && (this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX16 || this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX16R2 || this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX8R3 || this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX8R4))
            {
                // The same settings are applied for all four mux serial types, MUX16, MUX16R2,
                // MUX8R3 and MUX8R4, and they replace whatever the base init put in these
                // capabilities.
                Capabilities.AverageCurrentSamplingPeriod_us = 6f;
                ((EmStat4CommonCapabilities)Capabilities).MuxModels = new MuxModel[] { MuxModel.MUX8R2 };
            }
            else if (this._deviceSerial != null && (this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUXBoard || this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUXBoard))
            {
                // The digital line masks are overwritten only when the query succeeds. Otherwise
                // both capability values keep what earlier initialisation set.
                if (this.TryGetSupportedDigitalLineModes(out uint digitalLineModesctrl, out uint digitalLineModesupported))
                {
                    DeviceCapabilities.DigitalLineModesSupportedControl = digitalLineModesctrl;
                    DeviceCapabilities.DigitalLineModesSupportedSupported = digitalLineModesupported;
                }
            }
            else if (Device is IFTDIDevice calvolor && (calvolor.Description.IndexOf("ES_FLEX", StringComparison.OrdinalIgnoreCase) != -1 || calvolor.Description.IndexOf("ES_MUX", StringComparison.OrdinalIgnoreCase) != -1))
            {
                // This fallback is chosen from the CALVOLOR description, matched case-insensitively on
                // "ES_FLEX" or "ES_MUX", and applies fixed masks. It runs only when neither
                // serial-type branch above matched.
                DeviceCapabilities.DigitalLineModesSupportedControl = 0x20;
                DeviceCapabilities.DigitalLineModesSupportedSupported = 0x08;
            }

            ((EmStat4CommonCapabilities)this.Capabilities).SerialDeviceType = (DeviceSerialV3.DeviceTypeSerialV3)_deviceSerial.Type;

            // The reset runs after the capabilities are filled in and before the file-system
            // mount.
            if (resetInstrumentState)
            {
                SetDefaultInstrumentState();
            }

            // Any exception from the mount is discarded, so the constructor still returns a usable
            // connection even when no file system was mounted.
            try
            {
                MountFS();
            }
            catch { /*No error checking, if this doesn't work things will not blow up*/ }
        }

        /// <summary>
        /// Async counterpart of the full constructor. An exception during init faults the returned
        /// task, and the half-built instance is never handed out.
        /// </summary>
        public static async Task<ClientConnectionES4> ClientConnectionES4Async(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            var result = new ClientConnectionES4();
            await result.InitClientConnectionES4Async(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);

            return result;
        }

        /// <summary>
        /// Async counterpart of the empty constructor; only the base init runs.
        /// </summary>
        public static async Task<ClientConnectionES4> ClientConnectionES4Async( bool empty,Device device, string versionString)
        {
            var result = new ClientConnectionES4();
            await result.InitClientConnectionES4Async(empty, device, versionString);
            return result;
        }

        /// <summary>
        /// The generic init is awaited first, then the same register read, capability branches,
        /// optional reset and mount as in the synchronous constructor. Keep the two sequences in
        /// step when changing either one.
        /// </summary>
        public async Task InitClientConnectionES4Async(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            await InitClientConnectionAsync(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);

            byte[] resp = await GetRegAsync((byte)ES4Reg.REG_PR_RE_EN_MSK);
            ((EmStat4CommonCapabilities)Capabilities).PotentialMonitorSamplingPeriod_us = resp.Last();

            //Handle device specific capabilities
            if (_deviceSerial != null && (_deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX16 || _deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX16R2 || _deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX8R3 || this._deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUX8R4))
            {
                Capabilities.AverageCurrentSamplingPeriod_us = 6f;
                ((EmStat4CommonCapabilities)Capabilities).MuxModels = new MuxModel[] { MuxModel.MUX8R2 };
            }
            else if (_deviceSerial != null && (_deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUXBoard || _deviceSerial.Type == (int)DeviceSerialV3.DeviceTypeSerialV3.MUXBoard))
            {
                // The tuple carries what the synchronous TryGetSupportedDigitalLineModes returns
                // through out parameters. Item1 is the success flag, Item2 the control mask and
                // Item3 the supported mask.
                var res = await TryGetSupportedDigitalLineModesAsync();

                if (res.Item1)
                {
                    DeviceCapabilities.DigitalLineModesSupportedControl = res.Item2;
                    DeviceCapabilities.DigitalLineModesSupportedSupported = res.Item3;
                }
            }
            else if (Device is IFTDIDevice calvolor && (calvolor.Description.IndexOf("ES_FLEX", StringComparison.OrdinalIgnoreCase) != -1 || calvolor.Description.IndexOf("ES_MUX", StringComparison.OrdinalIgnoreCase) != -1))
            {
                DeviceCapabilities.DigitalLineModesSupportedControl = 0x20;
                DeviceCapabilities.DigitalLineModesSupportedSupported = 0x08;
            }

            ((EmStat4CommonCapabilities)Capabilities).SerialDeviceType = (DeviceSerialV3.DeviceTypeSerialV3)_deviceSerial.Type;

            if (resetInstrumentState)
            {
                await SetDefaultInstrumentStateAsync();
            }

            try
            {
                await MountFSAsync();
            }
            catch { /*No error checking, if this doesn't work things will not blow up*/ }
        }

        /// <summary>
        /// Runs only the base empty init, matching the constructor that takes the empty flag.
        /// </summary>
        public async Task InitClientConnectionES4Async(bool empty, Device device, string versionString)
        {
            await InitClientConnectionAsync(empty, device, versionString);
        }

        /// <summary>
        /// Lazy cache: register 6 is read and parsed into a DeviceSerialV3 only while _deviceSerial
        /// is null. Later calls return the cached object with no device I/O.
        /// </summary>
        public override DeviceSerial GetDeviceSerial()
        {
            if (this._deviceSerial == null)
            {
                var data = GetReg(6);
                _deviceSerial = new DeviceSerialV3(data);
            }
            return this._deviceSerial;
        }

        /// <summary>
        /// Shares _deviceSerial with GetDeviceSerial, so whichever runs first fills the cache for
        /// both.
        /// </summary>
        public async override Task<DeviceSerial> GetDeviceSerialAsync()
        {
            if (this._deviceSerial == null)
            {
                var data = await GetRegAsync(6);
                _deviceSerial = new DeviceSerialV3(data);
            }
            return this._deviceSerial;
        }

        public override void SetSerial(DeviceSerialV2 serial)
        {
            throw new NotImplementedException();
        }

        public override async Task SetSerialAsync(DeviceSerialV2 serial)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The fixed list of MethodScript commands is stored in
        /// DeviceCapabilities.MSSupportedCommands as a side effect, replacing any earlier list. The
        /// returned string is empty, so callers read the list from the capabilities.
        /// </summary>
        public override string GetSupportedCommands()
        {
            MethodScriptDeviceCapabilities capabilities = DeviceCapabilities;

            capabilities.MSSupportedCommands = new List<MethodScriptDeviceCapabilities.MSCommands>
            {
                MethodScriptDeviceCapabilities.MSCommands.BeginScript,
                MethodScriptDeviceCapabilities.MSCommands.DeclareVariable,
                MethodScriptDeviceCapabilities.MSCommands.DeclareArray,
                MethodScriptDeviceCapabilities.MSCommands.SetPGStatMode,
                MethodScriptDeviceCapabilities.MSCommands.SetMaxBandwidth,
                MethodScriptDeviceCapabilities.MSCommands.SetRange,
                MethodScriptDeviceCapabilities.MSCommands.SetCellPotential,
                MethodScriptDeviceCapabilities.MSCommands.SetCellOn,
                MethodScriptDeviceCapabilities.MSCommands.SetCellOff,
                MethodScriptDeviceCapabilities.MSCommands.Wait,
                MethodScriptDeviceCapabilities.MSCommands.ChronoAmperometry,
                MethodScriptDeviceCapabilities.MSCommands.LinearSweepVoltammetry,
                MethodScriptDeviceCapabilities.MSCommands.SaveOnDevice,
                MethodScriptDeviceCapabilities.MSCommands.SendPacketHeader,
                MethodScriptDeviceCapabilities.MSCommands.SendPacketTrailer,
                MethodScriptDeviceCapabilities.MSCommands.SendPacketVariable,
                MethodScriptDeviceCapabilities.MSCommands.EndLoop,
                MethodScriptDeviceCapabilities.MSCommands.EndScript
            };

            return string.Empty;
        }

        public async override Task<string> GetSupportedCommandsAsync()
        {
            throw new NotImplementedException();
        }

        public override byte[] GetLicenseHWID()
        {
            throw new NotImplementedException();
        }

        public async override Task<byte[]> GetLicenseHWIDAsync()
        {
            throw new NotImplementedException();
        }

        public override void WriteEeprom(byte address, ushort value)
        {
            throw new NotImplementedException();
        }

        public async override Task WriteEepromAsync(byte address, ushort value)
        {
            throw new NotImplementedException();
        }

        public override void WriteEepromUint32(byte addr, uint val)
        {
            throw new NotImplementedException();
        }

        public async override Task WriteEepromUint32Async(byte addr, uint val)
        {
            throw new NotImplementedException();
        }

        public override ushort ReadEeprom(byte address)
        {
            throw new NotImplementedException();
        }

        public async override Task<ushort> ReadEepromAsync(byte address)
        {
            throw new NotImplementedException();
        }

        public override uint ReadEepromUint32(byte address)
        {
            throw new NotImplementedException();
        }

        public async override Task<uint> ReadEepromUint32Async(byte address)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The base auto-run change is made first, and then the fixed value is written to
        /// REG_NVM_COMMIT. The timeout of 5000 on that write is five times the constructor's
        /// default of 1000.
        /// </summary>
        public override void SetAutoRun(bool autoRun)
        {
            base.SetAutoRun(autoRun);

            //The code is slow because it's doing a flash write operation in the scripting coprocessor.
            SetReg((byte)ES4Reg.REG_NVM_COMMIT, 0x1234ABCDu, 5000);
        }

        /// <summary>
        /// Same two steps as SetAutoRun, both awaited in the same order.
        /// </summary>
        public async override Task SetAutoRunAsync(bool autoRun)
        {
            await base.SetAutoRunAsync(autoRun);

            //The code is slow because it's doing a flash write operation in the scripting coprocessor.
            await SetRegAsync((byte)ES4Reg.REG_NVM_COMMIT, 0x1234ABCDu, 5000);
        }
        public override void ReloadData()
        {
            throw new NotImplementedException();
        }

        public async override Task ReloadDataAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a new 16-byte key on each call by XORing every listed byte with 0xb2. GetLicence
        /// and GetLicenceAsync pass it to Encryption.CCMDecrypt.
        /// </summary>
        private byte[] GetEncSecret()
        {
            var nums = new List<byte>
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };
            byte[] secret = nums.Select(x => (byte)(x ^ 0xb2)).ToArray();

            return secret;
        }

        /// <summary>
        /// Round trip: a fresh 16-byte nonce goes out as hex. The hex reply is decoded and
        /// decrypted, and the plaintext must start with that nonce. Bytes 16 to 23 are then read as
        /// a big-endian unsigned 64-bit speed. A nonce mismatch throws UnauthorizedAccessException.
        /// </summary>
        public override ulong GetLicence()
        {
            //unauthorized error is thrown if the encrypted message is not from us

            //Decrypt the response which is formatted [NONCE-n][uint64 speed][NONCE-n]
            //It's important to verify the given nonce is the same as the initial nonce
            //If it is, change the byte[] into a ulong

            #region All of the code to send the 16 byte nonce to the instrument to get back the speed
            //Create a nonce to send to the EmStat. It's expected that this nonce will be echoed back in the encrypted message

            byte[] nonce = Encryption.GetSecureRandom(16);

            //Send the generated nonce
            string cmd = "licensing ";
            // Each byte becomes exactly two lowercase hex digits. A nonce beginning 0x0A, 0xFF
            // gives "licensing 0aff…", which is 32 hex characters for the 16 bytes, followed by a
            // newline.
            foreach(byte num in nonce)
            {
                cmd += num.ToString("x2");
            }
            cmd += "\n";
            WriteMessage(cmd);
            #endregion All of the code to send the 16 byte nonce to the instrument to get back the speed

            #region All of the code to decrypt the encrypted message
            // The reply must be a hex string, because it goes straight into FromHex before
            // decryption.
            var data = ReadResponse('a', '\n', true);
            var resp = data;

            //Convert the hex string into a byte array
            byte[] enc = FromHex(resp);

            // The plaintext layout read below, nonce then speed, depends on this call returning
            // the decrypted bytes with the same key the instrument used.
            byte[] decryptedMsg = Encryption.CCMDecrypt(enc, GetEncSecret());
            #endregion All of the code to decrypt the encrypted message

            #region All of the verification
            //Verify the response was generated by us. Remove the license speed and the last nonce. The final result should equal the original nonce.
            //I left this as System.Linq.Enumerable because ArraySegment does not directly support comparison
            var comparer = System.Linq.Enumerable.SequenceEqual(nonce, new ArraySegment<byte>(decryptedMsg, 0, 16));
            // No speed is parsed when the echo does not match, so a reply to a different or
            // earlier nonce is rejected.
            if (!comparer)
            {
                throw new UnauthorizedAccessException("The decrypted message response is unauthorized and thus the speed is not known");
            }
            #endregion All of the verification

            // The plaintext must hold at least 24 bytes, 16 for the nonce and 8 for the speed. A
            // shorter one makes the ArraySegment constructor throw ArgumentException.
            byte[] speedBytes = new ArraySegment<byte>(decryptedMsg, 16, sizeof(ulong)).ToArray();

            // The speed is big-endian, so little-endian hosts reverse it before BitConverter. For
            // example, bytes 00 00 00 00 00 00 01 00 give 256.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(speedBytes);
            }

            return BitConverter.ToUInt64(speedBytes, 0);
        }

        /// <summary>
        /// Same protocol as GetLicence. Only the write and the read are awaited; hex decoding,
        /// decryption and the nonce check run synchronously.
        /// </summary>
        public async override Task<ulong> GetLicenceAsync()
        {
            //unauthorized error is thrown if the encrypted message is not from us

            //Decrypt the response which is formatted [NONCE-n][uint64 speed][NONCE-n]
            //It's important to verify the given nonce is the same as the initial nonce
            //If it is, change the byte[] into a ulong

            #region All of the code to send the 16 byte nonce to the instrument to get back the speed
            //Create a nonce to send to the EmStat. It's expected that this nonce will be echoed back in the encrypted message

            byte[] nonce = Encryption.GetSecureRandom(16);

            //Send the generated nonce
            string cmd = "licensing ";
            foreach (byte num in nonce)
            {
                cmd += num.ToString("x2");
            }
            cmd += "\n";
            await WriteMessageAsync(cmd);
            #endregion All of the code to send the 16 byte nonce to the instrument to get back the speed

            #region All of the code to decrypt the encrypted message
            var data = await ReadResponseAsync('a', '\n', true);
            var resp = data;

            //Convert the hex string into a byte array
            byte[] enc = FromHex(resp);

            byte[] decryptedMsg = Encryption.CCMDecrypt(enc, GetEncSecret());
            #endregion All of the code to decrypt the encrypted message

            #region All of the verification
            //Verify the response was generated by us. Remove the license speed and the last nonce. The final result should equal the original nonce.
            //I left this as System.Linq.Enumerable because ArraySegment does not directly support comparison
            var comparer = System.Linq.Enumerable.SequenceEqual(nonce, new ArraySegment<byte>(decryptedMsg, 0, 16));
            if (!comparer)
            {
                throw new UnauthorizedAccessException("The decrypted message response is unauthorized and thus the speed is not known");
            }
            #endregion All of the verification

            byte[] speedBytes = new ArraySegment<byte>(decryptedMsg, 16, sizeof(ulong)).ToArray();

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(speedBytes);
            }

            return BitConverter.ToUInt64(speedBytes, 0);
        }

        /// <summary>
        /// Bit 4 is requested (0b00010000 equals 0x10), and only that bit of the result is tested.
        /// A reply of 0x13 yields true, while 0x0F yields false.
        /// </summary>
        public override bool ReadDigitalLineD0()
        {
            return (this.ReadDigitalLine(0b00010000) & 0x10) == 0x10;
        }

        /// <summary>
        /// Same bit-4 test as ReadDigitalLineD0, applied to the awaited result.
        /// </summary>
        public async override Task<bool> ReadDigitalLineD0Async()
        {
            return (await this.ReadDigitalLineAsync(0b00010000) & 0x10) == 0x10;
        }
    }
}
