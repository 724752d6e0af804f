/*
 * Extends ClientConnectionMS with device setup, licence retrieval and serial lookup, as blocking
 * and async twins that mirror each other step for step. The blocking constructor and the async
 * factory with InitClientConnectionESPAsync run the same sequence. First comes base
 * initialisation. Then, only when the firmware is not flagged outdated, come capability flags,
 * digital line masks, storage pin configuration, data rate and an optional state reset. The async
 * factories build with the parameterless constructor and then await initialisation, so they skip
 * the constructor's setup and rely on the Init methods. The serial is cached in _deviceSerial
 * after its first successful read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionESP : ClientConnectionMS
    {
        /// <summary>
        /// Does no setup at all; the async factories use it and then call
        /// InitClientConnectionESPAsync, which must run before the object is used.
        /// </summary>
        public ClientConnectionESP() { }

        /// <summary>
        /// Passes straight to the base and skips every device-specific step that the full
        /// constructor performs.
        /// </summary>
        public ClientConnectionESP(bool empty, Device device, string versionString) : base(empty, device, versionString) { }

        public ClientConnectionESP(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        : base(device, versionString, forceNoEEPROM, timeOutInMilliSeconds)
        {
            // Everything below depends on the base initialisation leaving _firmwareOutdated false;
            // otherwise capabilities stay at the base defaults.
            if (!_firmwareOutdated)
            {
                Capabilities.BiPotPresent = true;

                // The negated IndexOf test is true when the FTDI description contains "Lite" in
                // any letter case. Those units get fixed line masks and skip both the storage
                // setup and the line-mode query.
                if (Device is IFTDIDevice calvolorDevice && !(calvolorDevice.Description.IndexOf("Lite", StringComparison.OrdinalIgnoreCase) == -1))
                {
                    DeviceCapabilities.SetDigitalInputLineMask(16);
                    DeviceCapabilities.SetDigitalOutputLineMask(8);
                }
                else
                {
                    // Storage configuration runs before the line-mode query. If the query reports
                    // failure, the digital line masks are left as they were.
                    SetStorageGPIOConfig();
                    if (TryGetSupportedDigitalLineModes(out uint lowSpeedModes, out uint highSpeedModes))
                    {
                        DeviceCapabilities.SetDigitalInputLineMask(lowSpeedModes);
                        DeviceCapabilities.SetDigitalOutputLineMask(highSpeedModes);
                    }
                }
                // The device's maximum incoming rate is cast to ulong and sent as the data rate.
                SetDataRateSpeed((ulong)device.MaxIncomingRate);

                if (Device.ToString().StartsWith("EmStatPico", StringComparison.OrdinalIgnoreCase) ||
                    Device.ToString().StartsWith("MultiEmStatPico", StringComparison.OrdinalIgnoreCase))
                {
                    // This is a direct cast, so it throws InvalidCastException if Capabilities is
                    // not EmStatPicoCapabilities. The OR keeps every wake trigger already
                    // supported and adds GPIO.
                    EmStatPicoCapabilities tempVariable = (EmStatPicoCapabilities)Capabilities;
                    tempVariable.SetWakeOnTriggers(tempVariable.SupportedWakeOnTriggers | WakeOnTriggers.GPIO);
                }

                // The reset comes last, after all configuration above has been sent.
                if (resetInstrumentState)
                    SetDefaultInstrumentState();
            }
        }

        public static async Task<ClientConnectionESP> ClientConnectionESPAsync(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            var temp = new ClientConnectionESP();
            await temp.InitClientConnectionESPAsync (device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);
            return temp;
        }
        public static async Task<ClientConnectionESP> ClientConnectionESPAsync(bool empty, Device device, string versionString)
        {
            var temp = new ClientConnectionESP();
            await temp.InitClientConnectionESPAsync(empty, device, versionString);
            return temp;
        }

        public async Task InitClientConnectionESPAsync(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            // Mirrors the blocking constructor line for line; a change to one sequence needs the
            // same change in the other.
            await InitClientConnectionAsync(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState);

            if (!_firmwareOutdated)
            {
                Capabilities.BiPotPresent = true;

                if (Device is IFTDIDevice device1 && !(device1.Description.IndexOf("Lite", StringComparison.OrdinalIgnoreCase) == -1))
                {
                    DeviceCapabilities.SetDigitalInputLineMask(16);
                    DeviceCapabilities.SetDigitalOutputLineMask(8);
                }
                else
                {
                    await SetStorageGPIOConfigAsync();
                    // The tuple replaces the out parameters of the blocking
                    // TryGetSupportedDigitalLineModes.
                    var (res, loSpeedModes, hiSpeedModes) = await TryGetSupportedDigitalLineModesAsync();
                    if (res)
                    {
                        DeviceCapabilities.SetDigitalInputLineMask(loSpeedModes);
                        DeviceCapabilities.SetDigitalOutputLineMask(hiSpeedModes);
                    }
                }
                await SetDataRateSpeedAsync((ulong)device.MaxIncomingRate);

                if (Device.ToString().StartsWith("EmStatPico", StringComparison.OrdinalIgnoreCase) ||
                    Device.ToString().StartsWith("MultiEmStatPico", StringComparison.OrdinalIgnoreCase))
                {
                    EmStatPicoCapabilities tempVariable = (EmStatPicoCapabilities)Capabilities;
                    tempVariable.SetWakeOnTriggers(tempVariable.SupportedWakeOnTriggers | WakeOnTriggers.GPIO);
                }

                if (resetInstrumentState)
                    await SetDefaultInstrumentStateAsync();
            }
        }

        public async Task InitClientConnectionESPAsync(bool empty, Device device, string versionString)
        {
            await InitClientConnectionAsync(empty, device, versionString);
        }

        /// <summary>
        /// On success, the pin configuration and the mount both run and SupportsStorageSetter
        /// becomes true. A StorageException takes its StorageAvailable value instead, and if
        /// configuration throws, the mount is never attempted. Any other exception propagates to
        /// the constructor or Init method.
        /// </summary>
        private void SetStorageGPIOConfig()
        {
            try
            {
                SetInternalStorageGPIOConfig();
                MountFS();
                (Capabilities as EmStatPicoCapabilities).SupportsStorageSetter = true;
            }
            catch (StorageException ex)
            {
                (Capabilities as EmStatPicoCapabilities).SupportsStorageSetter = ex.StorageAvailable;
            }
        }
        private async Task SetStorageGPIOConfigAsync()
        {
            try
            {
                await SetInternalStorageGPIOConfigAsync();
                await MountFSAsync();
                (Capabilities as EmStatPicoCapabilities).SupportsStorageSetter = true;
            }
            catch (StorageException ex)
            {
                (Capabilities as EmStatPicoCapabilities).SupportsStorageSetter = ex.StorageAvailable;
            }
        }

        /// <summary>
        /// Setter function that sets the config for the second bank of GPIO pins (from P1.0 to P1.7). Only works for EmStat4S
        /// </summary>
        public void SetInternalStorageGPIOConfig()
        {
            // The script is built from the device capabilities, the name "Set_MAX14662_01" and the
            // argument 2.
            var script = new ScriptBuilder(DeviceCapabilities, "Set_MAX14662_01", 2);

            // Runs as a setter script bounded by the connection's stored timeout.
            StartSetterMethodScript(script.ToString(), _timeOutInMilliSeconds);
        }
        /// <summary>
        /// Setter function that sets the config for the second bank of GPIO pins (from P1.0 to P1.7). Only works for EmStat4S
        /// </summary>
        public async Task SetInternalStorageGPIOConfigAsync()
        {
            var script = new ScriptBuilder(DeviceCapabilities, "Set_MAX14662_01", 2);

            await StartSetterMethodScriptAsync(script.ToString(), _timeOutInMilliSeconds);
        }

        public override void ReadMuxInfo()
        {/*this is a stub*/}
        public override async Task ReadMuxInfoAsync()
        {/*this is a stub*/}

        /// <summary>
        /// Returns a new 16-byte array on each call, built by XORing each listed byte with 0xB2.
        /// </summary>
        private byte[] decryptionKey()
        {
            byte[] key = new List<byte>
            {
                0x00, // placeholder
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00
            }.Select(x=>(byte)(x ^ 0xB2)).ToArray();
            return key;
        }
        public override ulong GetLicence()
        {
            // The 16 fresh random bytes form the challenge that the decrypted reply must echo
            // back.
            var challenge = Encryption.GetSecureRandom(16);
            string serialcmd = "p";
            // The command is "p", then 32 lowercase hex characters, then a newline; a challenge
            // starting 0x0A 0xFF gives "p0aff…".
            foreach (byte b in challenge) serialcmd += b.ToString("x2");
            serialcmd += "\n";
            WriteMessage(serialcmd);
            
            var result = ReadResponse('a', '\n', true);
            var ecryptedResponse = FromHex(result);
            // The decrypted reply is expected to hold the challenge echo in bytes 0–15 and the
            // licence in bytes 16–23. A shorter plaintext makes the ArraySegment constructors
            // throw ArgumentException.
            var response = Encryption.CCMDecrypt(ecryptedResponse, decryptionKey());
            var checkedChallenge = new ArraySegment<byte>(response, 0, 16);
            // A mismatch throws UnauthorizedAccessException, so no licence is returned unless the
            // device proved it could decrypt this exact challenge.
            if (!challenge.SequenceEqual(checkedChallenge))
                throw new System.UnauthorizedAccessException("Failed to verify challenge.");
            byte[] licence = new ArraySegment<byte>(response, 16, 8).ToArray();
            // The licence bytes are big-endian. Reversing them on little-endian hosts makes bytes
            // 00 00 00 00 00 00 01 02 yield 258 on any machine.
            if (BitConverter.IsLittleEndian) Array.Reverse(licence);
            return BitConverter.ToUInt64(licence, 0);
        }
        /// <summary>
        /// Same exchange as GetLicence, with the write and read awaited.
        /// </summary>
        public override async Task<ulong> GetLicenceAsync()
        {
            var challenge = Encryption.GetSecureRandom(16);
            string serialcmd = "p";
            foreach (byte b in challenge) serialcmd += b.ToString("x2");
            serialcmd += "\n";
            await WriteMessageAsync(serialcmd);
            
            var result = await ReadResponseAsync('a', '\n', true);
            var ecryptedResponse = FromHex(result);
            var response = Encryption.CCMDecrypt(ecryptedResponse, decryptionKey());
            var checkedChallenge = new ArraySegment<byte>(response, 0, 16);
            if (!challenge.SequenceEqual(checkedChallenge))
                throw new System.UnauthorizedAccessException("Failed to verify challenge.");
            byte[] licence = new ArraySegment<byte>(response, 16, 8).ToArray();
            if (BitConverter.IsLittleEndian) Array.Reverse(licence);
            return BitConverter.ToUInt64(licence, 0);
        }

        /// <summary>
        /// Returns the serial number of the attached unit
        /// </summary>
        /// <returns>The serial number of the attached unit</returns>
        public override DeviceSerial GetDeviceSerial()
        {
            if (_deviceSerial == null)
            {
                // Register 6's bytes become the serial. If reading or parsing throws, the
                // exception propagates and nothing is cached.
                byte[] b = GetReg(6);
                _deviceSerial = new DeviceSerialV3(b);
            }
            return _deviceSerial;
        }

        /// <summary>
        /// Returns the serial number of the attached unit
        /// </summary>
        /// <returns></returns>
        public override async Task<DeviceSerial> GetDeviceSerialAsync()
        {
            if (_deviceSerial == null)
            {
                byte[] b = await GetRegAsync(6);
                // Unlike the blocking version, a failed parse is caught here. A default
                // DeviceSerialV3 is returned without being cached, so the next call reads register
                // 6 again.
                try
                {
                    _deviceSerial = new DeviceSerialV3(b);
                }
                catch
                {
                    return new DeviceSerialV3();
                }
            }
            return _deviceSerial;
        }

        /// <summary>
        /// Empty, ESPico currently doesn't read any supported commands
        /// </summary>
        public override string GetSupportedCommands()
        {
            // Assigns a fixed command list without querying the device, replacing any earlier list
            // each time it is called.
            DeviceCapabilities.MSSupportedCommands = new List<MethodScriptDeviceCapabilities.MSCommands>()
            {
                    MethodScriptDeviceCapabilities.MSCommands.BeginScript,
                    MethodScriptDeviceCapabilities.MSCommands.DeclareVariable,
                    MethodScriptDeviceCapabilities.MSCommands.DeclareArray,
                    MethodScriptDeviceCapabilities.MSCommands.SetPGStatMode,
                    MethodScriptDeviceCapabilities.MSCommands.SetMaxBandwidth,
                    MethodScriptDeviceCapabilities.MSCommands.SetRange,
                    MethodScriptDeviceCapabilities.MSCommands.SetRangeMinMax,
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
                    MethodScriptDeviceCapabilities.MSCommands.EndScript,
            };
            // Returns string.Empty on every call; the result lives in MSSupportedCommands, not in
            // the return value.
            return string.Empty;
        }


        /// <summary>
        /// Callers must not use external output on this connection. The async override is not
        /// marked async, so it throws at the call itself rather than returning a faulted task.
        /// </summary>
        public override void SetExternalOutput(float val)
        {
            throw new NotSupportedException();
        }
        public override Task SetExternalOutputAsync(float val)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only records the requested state in Stirrer; this method sends nothing to the device.
        /// </summary>
        public override void EnableStirrer(bool val)
        {
            Stirrer = val;
        }

        /// <summary>
        /// Ignores the packet contents and always reports a new pr1V potential range.
        /// </summary>
        protected override PotentialRange GetPRFromPckMetaData(string[] pckContents)
        {
            PotentialRange pr = new PotentialRange(PotentialRanges.pr1V);
            return pr;
        }
        /// <summary>
        /// Register addresses: the gain and offset pairs fill 0xA0–0xA7, with each gain at an even
        /// value and its offset at the next odd one. The auto-calibration register sits apart at
        /// 0x83.
        /// </summary>
        public enum ESPicoReg
        {
            // CURRENT
            REG_LSTIA_10M_CH0_GAIN = 0xA0,
            REG_LSTIA_10M_CH0_OFFSET = 0xA1,
            REG_LSTIA_10M_CH1_GAIN = 0xA2,
            REG_LSTIA_10M_CH1_OFFSET = 0xA3,
            REG_HSTIA_10M_GAIN = 0xA4,
            REG_HSTIA_10M_OFFSET = 0xA5,
            REG_HSTIA_1M_GAIN = 0xA6,
            REG_HSTIA_1M_OFFSET = 0xA7,
            // POTENTIAL
            REG_CAL_DO_AUTO_CAL = 0x83,
        }
    }
}
