/*
 * Drives an instrument through a text protocol of register reads and writes, EEPROM access and
 * single commands, with nearly every operation offered as a blocking and an awaitable pair. The
 * constructor, or the async factory, probes the device in a fixed order: fast comm mode, the
 * supported commands and techniques, the licence, firmware version and hardware revision, a clock
 * sync, and the module type. It then switches to normal mode only when the firmware meets the
 * minimum. Higher-level setters convert values through the capability DAC converters and end in
 * WriteRegister. The mux and stirrer methods share muxSettings, connectionIndex and the cached
 * serial.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {
        /// <summary>
        /// Filled on the first call of GetDeviceSerial or GetDeviceSerialAsync; both methods read
        /// and set this one field, so whichever runs first decides the cached value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceSerialV2 cachedSerial;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isInitialized = false;

        /// <summary>
        /// Probes the device synchronously, in an order the later steps rely on: SupportedCommands
        /// must be applied before the 'y' check, and FirmwareVersion must be set before the
        /// module-type and minimum-version checks. The forceNoEEPROM parameter is not read in this
        /// body.
        /// </summary>
        public ClientConnectionPS4(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false) : base(false, device, versionString)
        {
            this._timeOutInMilliSeconds = timeOutInMilliSeconds;
            // Every probing exchange below runs in fast mode; normal mode is restored only at the
            // very end.
            SetCommMode(CommMode.MODE_FAST);
            Capabilities.ApplyRemoteCommands(GetSupportedCommands());
            Capabilities.ApplySupportedMethods(SupportedTechniques);
            try
            {
                // A failed licence read is swallowed, so reservedFlags keeps whatever value it had
                // and construction continues.
                Capabilities.reservedFlags = GetLicence();
            }
            catch (Exception)
            {

            }
            Capabilities.FirmwareVersion = ParseVersion(VersionString);
            Capabilities.SetHardwareRevision((int)GetHWRevision());

            // The clock is set from the host's local time only when the firmware lists the 'y'
            // command.
            if (Capabilities.SupportedCommands.Contains('y') == true)
            {
                DateTime n = DateTime.Now;
                SetDateTime((ushort)n.Year, (byte)n.Month, (byte)n.Day, (byte)n.Hour, (byte)n.Minute, (byte)n.Second);
            }

            // The 1.5999 threshold lets a version parsed as 1.6 pass despite floating-point
            // rounding; older firmware gets both module features forced off.
            if (Capabilities.FirmwareVersion >= 1.5999)
            {
                ModuleType type = (ModuleType)(int)ReadRegister(CommandCode.REGPS4_MODULETYPE);
                // An unset module register is treated as MT_NONE before the bit tests, so the two
                // flags come from MT_NONE's bits rather than from the unset value.
                if (type == ModuleType.MT_NOT_SET) { type = ModuleType.MT_NONE; }
                Capabilities.SupportsIRDropComp = (type & ModuleType.MT_IR) == ModuleType.MT_IR;
                Capabilities.BiPotPresent = (type & ModuleType.MT_BIPOT) == ModuleType.MT_BIPOT;
            }
            else
            {
                Capabilities.SupportsIRDropComp = false;
                Capabilities.BiPotPresent = false;
            }

            if (resetInstrumentState)
                SetDefaultInstrumentState();

            // The -0.0001 tolerance absorbs rounding: firmware 1.50 against a minimum of 1.60
            // gives -0.10 and returns early, leaving the connection in fast mode, while equal
            // versions continue.
            if (Capabilities.FirmwareVersion - Capabilities.MinFirmwareVersionRequired < -0.0001)
            {
                return;
            }

            SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
        }
        /// <summary>
        /// Performs no device I/O; the async factory uses it and then runs
        /// InitClientConnectionPS4Async.
        /// </summary>
        public ClientConnectionPS4() { }

        #region "Create Async"
        /// <summary>
        /// Builds an empty instance and awaits the same probing sequence as the blocking
        /// constructor, so callers get a connection without blocking their own thread.
        /// </summary>
        public static async Task<ClientConnectionPS4> ClientConnectionPS4Async(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            ClientConnectionPS4 clientConnection = new ClientConnectionPS4();

            await clientConnection.InitClientConnectionPS4Async(device, versionString, forceNoEEPROM, timeOutInMilliSeconds, resetInstrumentState).ConfigureAwait(false);

            return clientConnection;
        }

        /// <summary>
        /// Runs the constructor's probing steps unchanged inside Task.Factory.StartNew, still using
        /// the blocking register calls. The early return exits only the lambda, and the await
        /// completes normally in fast mode.
        /// </summary>
        public async Task InitClientConnectionPS4Async(Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 1000, bool resetInstrumentState = false)
        {
            await Task.Factory.StartNew(() =>
            {
                this._timeOutInMilliSeconds = timeOutInMilliSeconds;
                SetCommMode(CommMode.MODE_FAST);
                Capabilities.ApplyRemoteCommands(GetSupportedCommands());
                Capabilities.ApplySupportedMethods(SupportedTechniques);
                try
                {
                    Capabilities.reservedFlags = GetLicence();
                }
                catch (Exception)
                {

                }
                Capabilities.FirmwareVersion = ParseVersion(VersionString);
                Capabilities.SetHardwareRevision((int)GetHWRevision());

                if (Capabilities.SupportedCommands.Contains('y') == true)
                {
                    DateTime n = DateTime.Now;
                    SetDateTime((ushort)n.Year, (byte)n.Month, (byte)n.Day, (byte)n.Hour, (byte)n.Minute, (byte)n.Second);
                }

                if (Capabilities.FirmwareVersion >= 1.5999)
                {
                    ModuleType type = (ModuleType)(int)ReadRegister(CommandCode.REGPS4_MODULETYPE);
                    if (type == ModuleType.MT_NOT_SET) { type = ModuleType.MT_NONE; }
                    Capabilities.SupportsIRDropComp = (type & ModuleType.MT_IR) == ModuleType.MT_IR;
                    Capabilities.BiPotPresent = (type & ModuleType.MT_BIPOT) == ModuleType.MT_BIPOT;
                }
                else
                {
                    Capabilities.SupportsIRDropComp = false;
                    Capabilities.BiPotPresent = false;
                }

                if (resetInstrumentState)
                    SetDefaultInstrumentState();

                if (Capabilities.FirmwareVersion - Capabilities.MinFirmwareVersionRequired < -0.0001)
                {
                    return;
                }

                SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
            }).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Puts the cell into a known idle state: potentiostatic mode with a 1 µA current range and
        /// a 1 V potential range, potential and current at zero, the bipot reset only when the
        /// module reported one, and digital and external outputs at zero.
        /// </summary>
        protected override void SetDefaultInstrumentState()
        {
            SendModeCellStateRanges(EnumMode.Potentiostatic, false, CurrentRange.FromMicroamps(1), new PotentialRange(PotentialRanges.pr1V));
            SetPotential(0);
            SetCurrent(0);
            if (Capabilities.BiPotPresent)
            {
                SetBiPotOff();
                SetBipotCR(new CurrentRange(CurrentRanges.cr1uA));
                SetBiPotPotential(0);
                SetPSBiPotMode(Method.EnumCalnoRenBipotMode.constant);
            }

            SetDigitalOutput(0);
            SetExternalOutput(0);
        }

        /// <summary>
        /// Awaits the same steps in the same order as SetDefaultInstrumentState, one at a time, so
        /// no two commands overlap on the connection.
        /// </summary>
        protected async override Task SetDefaultInstrumentStateAsync()
        {
            await SendModeCellStateRangesAsync(EnumMode.Potentiostatic, false, CurrentRange.FromMicroamps(1), new PotentialRange(PotentialRanges.pr1V));
            await SetPotentialAsync(0);
            await SetCurrentAsync(0);
            if (Capabilities.BiPotPresent)
            {
                await SetBiPotOffAsync();
                await SetBipotCRAsync(new CurrentRange(CurrentRanges.cr1uA));
                await SetBiPotPotentialAsync(0);
                await SetPSBiPotModeAsync(Method.EnumCalnoRenBipotMode.constant);
            }

            await SetDigitalOutputAsync(0);
            await SetExternalOutputAsync(0);
        }

        /// <summary>
        /// The register read yields 32 bits, so the upper half of the returned ulong is always
        /// zero.
        /// </summary>
        public override ulong GetLicence()
        {
            ulong licence = ReadRegister(CommandCode.REGPS4_LICENSE);
            return licence;
        }

        public async override Task<ulong> GetLicenceAsync()
        {
            ulong licence = await ReadRegisterAsync(CommandCode.REGPS4_LICENSE);
            return licence;
        }

        public override uint GetHWRevision()
        {
            uint hw = ReadRegister(CommandCode.REGPS4_PCB_REV);
            return hw;
        }

        public async override Task<uint> GetHWRevisionAsync()
        {
            uint hw = await ReadRegisterAsync(CommandCode.REGPS4_PCB_REV);
            return hw;
        }

        /// <summary>
        /// Decodes the packed 32-bit serial register: type in bits 31–28, year in 27–21, batch in
        /// 20–16 and sequence in 15–0.
        /// </summary>
        public override DeviceSerial GetDeviceSerial()
        {
            if (cachedSerial == null)
            {
                // The cache is set only after the register read succeeds. Once set, it is returned
                // on every later call, and SetSerial does not refresh it.
                uint val = ReadRegister(CommandCode.REGPS4_SERIALNR);
                cachedSerial = new DeviceSerialV2();
                // Worked example: 0x12A50007 gives type 1, year (0x12A5 >> 5) & 0x7F = 21, batch
                // 0x12A5 & 0x1F = 5, and number 7.
                uint type    = ((val >> 28) & 0xF);
                uint year    = ((val >> 21) & 0x7F);
                uint batch   = ((val >> 16) & 0x1F);
                uint seq     = ((val >>  0) & 0xFFFF);

                // DeviceId is the same fixed string for every device; only the numeric fields come
                // from the register.
                cachedSerial.DeviceId = "Connect Device";
                cachedSerial.Type = (int)type;
                cachedSerial.Year = (int)year;
                cachedSerial.Batch = (int)batch;
                cachedSerial.Number = (int)seq;
            }

            return cachedSerial;
        }

        /// <summary>
        /// Same decoding and same shared cache as GetDeviceSerial.
        /// </summary>
        public async override Task<DeviceSerial> GetDeviceSerialAsync()
        {
            if (cachedSerial == null)
            {
                uint val = await ReadRegisterAsync(CommandCode.REGPS4_SERIALNR);
                cachedSerial = new DeviceSerialV2();
                uint type = ((val >> 28) & 0xF);
                uint year = ((val >> 21) & 0x7F);
                uint batch = ((val >> 16) & 0x1F);
                uint seq = ((val >> 0) & 0xFFFF);
                cachedSerial.DeviceId = "Connect Device";
                cachedSerial.Type = (int)type;
                cachedSerial.Year = (int)year;
                cachedSerial.Batch = (int)batch;
                cachedSerial.Number = (int)seq;
            }

            return cachedSerial;
        }

        /// <summary>
        /// Packs the fields in the layout GetDeviceSerial decodes, masking each to its width first.
        /// Number 70000 (0x11170) is stored as 0x1170 = 4464, and the low four bits of Type land in
        /// the top nibble.
        /// </summary>
        public override void SetSerial(DeviceSerialV2 serial)
        {
            uint val = (uint)(((serial.Type & 0xF) << 28));//device type
            val |= (uint)(((serial.Year & 0x7F) << 21));//device year
            val |= (uint)(((serial.Batch & 0x1F) << 16));//device batch
            val |= (uint)(serial.Number & 0xFFFF);//device serial

            WriteRegister(CommandCode.REGPS4_SERIALNR, val);
        }

        /// <summary>
        /// Awaitable counterpart of SetSerial with identical packing.
        /// </summary>
        public async override Task SetSerialAsync(DeviceSerialV2 serial)
        {
            uint val = (uint)(((serial.Type & 0xF) << 28));//device type
            val |= (uint)(((serial.Year & 0x7F) << 21));//device year
            val |= (uint)(((serial.Batch & 0x1F) << 16));//device batch
            val |= (uint)(serial.Number & 0xFFFF);//device serial

            await WriteRegisterAsync(CommandCode.REGPS4_SERIALNR, val);
        }

        /// <summary>
        /// Sends the technique bitstring request and reads the reply expected under code 'C'.
        /// </summary>
        public override string GetSupportedTechniques()
        {
            WriteMessage(Net.Bitstring);
            string techstr = ReadResponse('C', '*', true);
            return techstr;
        }

        /// <summary>
        /// Awaits the reply with only the 'C' code, without the extra arguments the blocking
        /// version passes to ReadResponse.
        /// </summary>
        public async override Task<string> GetSupportedTechniquesAsync()
        {
            await SendCommandAsync(Net.Bitstring);
            string techstr = await GetResponseAsync('C');
            return techstr;
        }

        /// <summary>
        /// Read by the constructor and passed to Capabilities.ApplyRemoteCommands; the checks on
        /// 'y', EEPReloadData and Reset all consult the result.
        /// </summary>
        public override string GetSupportedCommands()
        {
            WriteMessage(Net.BitstringSupportedCommands);
            string cmdstr = ReadResponse('C', '*', true);
            return cmdstr;
        }

        public async override Task<string> GetSupportedCommandsAsync()
        {
            await SendCommandAsync(Net.BitstringSupportedCommands);
            string cmdstr = await GetResponseAsync('C');
            return cmdstr;
        }

        /// <summary>
        /// Reads the four unique-ID registers and flattens them into 16 bytes. Buffer.BlockCopy
        /// copies raw memory, so each word's byte order follows the host; on little-endian,
        /// 0x11223344 becomes 44 33 22 11.
        /// </summary>
        public override byte[] GetLicenseHWID()
        {
            uint[] hwid = new uint[4];
            hwid[0] = (uint)ReadRegister(CommandCode.REGPS4_UNIQUEID_0);
            hwid[1] = (uint)ReadRegister(CommandCode.REGPS4_UNIQUEID_1);
            hwid[2] = (uint)ReadRegister(CommandCode.REGPS4_UNIQUEID_2);
            hwid[3] = (uint)ReadRegister(CommandCode.REGPS4_UNIQUEID_3);

            byte[] hwidbytes = new byte[(hwid.Length * 4)];
            System.Buffer.BlockCopy(hwid, 0, hwidbytes, 0, hwidbytes.Length);
            return hwidbytes;
        }

        /// <summary>
        /// Reads the four words sequentially, then flattens them exactly as GetLicenseHWID does.
        /// </summary>
        public async override Task<byte[]> GetLicenseHWIDAsync()
        {
            uint[] hwid = new uint[4];
            hwid[0] = (uint)await ReadRegisterAsync(CommandCode.REGPS4_UNIQUEID_0);
            hwid[1] = (uint)await ReadRegisterAsync(CommandCode.REGPS4_UNIQUEID_1);
            hwid[2] = (uint)await ReadRegisterAsync(CommandCode.REGPS4_UNIQUEID_2);
            hwid[3] = (uint)await ReadRegisterAsync(CommandCode.REGPS4_UNIQUEID_3);

            byte[] hwidbytes = new byte[(hwid.Length * 4)];
            System.Buffer.BlockCopy(hwid, 0, hwidbytes, 0, hwidbytes.Length);
            return hwidbytes;
        }

        /// <summary>
        /// Firmware at or above 1.599 uses the dedicated EEPROM write command; older firmware sends
        /// the same address and four-hex-digit value through the register-write command. The reply
        /// is awaited under code 'E'.
        /// </summary>
        public override void WriteEeprom(byte address, ushort value)
        {
            string cmdVal;

            if (FirmwareVersion >= 1.599)
            {
                cmdVal = Net.EEPWr + address.ToString(STR_FORMAT_HEX) + value.ToString(STR_FORMAT_HEX4);
            }
            else
            {
                cmdVal = Net.RegWr + address.ToString(STR_FORMAT_HEX) + value.ToString(STR_FORMAT_HEX4);
            }

            WriteMessage(cmdVal);
            ReadPacket('E', 0, null);
        }

        /// <summary>
        /// Same command selection; the reply is awaited with no expected code.
        /// </summary>
        public async override Task WriteEepromAsync(byte address, ushort value)
        {
            string cmdVal;

            if (FirmwareVersion >= 1.599)
            {
                cmdVal = Net.EEPWr + address.ToString(STR_FORMAT_HEX) + value.ToString(STR_FORMAT_HEX4);
            }
            else
            {
                cmdVal = Net.RegWr + address.ToString(STR_FORMAT_HEX) + value.ToString(STR_FORMAT_HEX4);
            }

            await SendCommandAsync(cmdVal);
            await GetResponseAsync();
        }

        /// <summary>
        /// Stores the high word at addr and the low word at addr + 1, matching ReadEepromUint32.
        /// For example, 0x12345678 at address 10 puts 0x1234 at 10 and 0x5678 at 11; address 255
        /// wraps the second write to 0 through the byte cast.
        /// </summary>
        public override void WriteEepromUint32(byte addr, uint val)
        {
            WriteEeprom(addr, (ushort)(val >> 16));
            WriteEeprom((byte)(addr + 1), (ushort)(val));
        }

        public async override Task WriteEepromUint32Async(byte addr, uint val)
        {
            await WriteEepromAsync(addr, (ushort)(val >> 16));
            await WriteEepromAsync((byte)(addr + 1), (ushort)(val));
        }

        /// <summary>
        /// Packs the name two characters per 16-bit word into up to 16 words starting at EEPROM
        /// address 176, first character in the high byte. "ABC" writes 0x4142 to 176 and 0x4300 to
        /// 177, then stops.
        /// </summary>
        public void WriteCustomDeviceID(string name)
        {
            byte a = 176;
            for (int i = 0; i < 32; i += 2)
            {
                // An even-length name gets an extra zero word as terminator, and an empty name
                // writes only 0 at 176; names of 32 or more characters fill all 16 words with no
                // terminator, and the rest is dropped.
                if (name.Length == i)
                {
                    WriteEeprom(a, 0);
                    break;
                }
                else if (name.Length == i + 1)
                {
                    WriteEeprom(a, (ushort)(name[i] << 8));
                    break;
                }
                else if (name.Length > i + 1)
                {
                    WriteEeprom(a, (ushort)(name[i] << 8 | name[i + 1]));
                }
                a++;
            }
        }
        /// <summary>
        /// Expects an 'e' reply with four hex digits within the configured timeout, parsed base 16;
        /// a non-hex reply makes Convert throw.
        /// </summary>
        public override ushort ReadEeprom(byte address)
        {
            string cmdVal = Net.EEPRd + address.ToString(STR_FORMAT_HEX);
            WriteMessage(cmdVal);

            ushort val = Convert.ToUInt16(ReadPacketWithTimeout('e', 4, _timeOutInMilliSeconds, true, null), 16);
            return val;
        }

        /// <summary>
        /// Same request and parsing, awaited.
        /// </summary>
        public async override Task<ushort> ReadEepromAsync(byte address)
        {
            string cmdVal = Net.EEPRd + address.ToString(STR_FORMAT_HEX);
            await SendCommandAsync(cmdVal);

            ushort val = Convert.ToUInt16(await GetResponseAsync('e', 4, _timeOutInMilliSeconds), 16);
            return val;
        }

        /// <summary>
        /// Combines two reads, high word first; incrementing a byte address of 255 wraps the second
        /// read to address 0.
        /// </summary>
        public override uint ReadEepromUint32(byte address)
        {
            uint data = (uint)(ReadEeprom(address) << 16);
            address++;
            data |= ReadEeprom(address);
            return data;
        }

        /// <summary>
        /// Awaitable counterpart; the two reads run strictly in sequence.
        /// </summary>
        public async override Task<uint> ReadEepromUint32Async(byte address)
        {
            uint data = (uint)((await ReadEepromAsync(address)) << 16);
            address++;
            data |= (await ReadEepromAsync(address));
            return data;
        }

        /// <summary>
        /// Uses a fixed 5000 ms timeout for the 'U' reply instead of the configured timeout.
        /// </summary>
        public void EEPROMCalcCRC()
        {
            WriteMessage(Net.EEPCalcCRC);
            ReadPacketWithTimeout('U', 0, 5000, true, null);
        }

        /// <summary>
        /// Returns silently when the firmware does not list the reload command, unlike Reset, which
        /// throws.
        /// </summary>
        public override void ReloadData()
        {
            if (Capabilities.SupportedCommands.Contains(Net.EEPReloadData) == false)
            {
                return;
            }
            WriteMessage(Net.EEPReloadData);
            ReadPacket('r', 0, null);
        }
        /// <summary>
        /// Same silent skip when unsupported; otherwise awaits the 'r' reply.
        /// </summary>
        public async override Task ReloadDataAsync()
        {
            if (Capabilities.SupportedCommands.Contains(Net.EEPReloadData) == false)
            {
                return;
            }
            await SendCommandAsync(Net.EEPReloadData);
            await GetResponseAsync('r');
        }

        /// <summary>
        /// Throws NotImplementedException when the command is not listed, before anything is sent.
        /// </summary>
        public override void Reset()
        {
            if (Capabilities.SupportedCommands.Contains(Net.Reset) == false)
            {
                throw new NotImplementedException("Firmware does not support Reset command");
            }

            WriteMessage(Net.Reset);
            ReadPacket('b', 0, null);
        }

        /// <summary>
        /// Same check as Reset; the reply is awaited without an expected code.
        /// </summary>
        public async override Task ResetAsync()
        {
            if (Capabilities.SupportedCommands.Contains(Net.Reset) == false)
            {
                throw new NotImplementedException("Firmware does not support Reset command");
            }

            await SendCommandAsync(Net.Reset);
            await GetResponseAsync();
        }

        /// <summary>
        /// The command code is truncated to a byte for the address; the value goes out as eight hex
        /// digits, and the call blocks for the 's' reply.
        /// </summary>
        private void WriteRegister(CommandCode addr, uint val)
        {
            byte addrVal = (byte)addr;
            string cmdVal = Net.RegWr + addrVal.ToString(STR_FORMAT_HEX) + val.ToString(STR_FORMAT_HEX8);
            WriteMessage(cmdVal);
            ReadPacket('s', 0, null);
        }

        /// <summary>
        /// Awaitable counterpart; the reply is awaited without an expected code rather than 's'.
        /// </summary>
        private async Task WriteRegisterAsync(CommandCode addr, uint val)
        {
            byte addrVal = (byte)addr;
            string cmdVal = Net.RegWr + addrVal.ToString(STR_FORMAT_HEX) + val.ToString(STR_FORMAT_HEX8);
            await SendCommandAsync(cmdVal);
            await GetResponseAsync();
        }

        /// <summary>
        /// Expects a 'g' reply with eight hex digits, parsed base 16; "0000001F" yields 31. Every
        /// probe and register-backed getter goes through here.
        /// </summary>
        private uint ReadRegister(CommandCode addr)
        {
            byte addrVal = (byte)addr;
            string cmdVal = Net.RegRd + addrVal.ToString(STR_FORMAT_HEX);
            WriteMessage(cmdVal);
            uint val = Convert.ToUInt32(ReadPacketWithTimeout('g', 8, _timeOutInMilliSeconds, true, null), 16);
            return val;
        }

        /// <summary>
        /// Same request and parsing, awaited.
        /// </summary>
        private async Task<uint> ReadRegisterAsync(CommandCode addr)
        {
            byte addrVal = (byte)addr;
            string cmdVal = Net.RegRd + addrVal.ToString(STR_FORMAT_HEX);
            await SendCommandAsync(cmdVal);
            uint val = Convert.ToUInt32(await GetResponseAsync('g', 8, _timeOutInMilliSeconds), 16);
            return val;
        }

        /// <summary>
        /// Records the requested value in _lastPotentialSet before the write, so a failed write
        /// still leaves the new value recorded.
        /// </summary>
        public override void SetPotential(float val)
        {
            uint v = (uint)(Capabilities.DACPotential.ToRaw(val, true));
            this._lastPotentialSet = val;
            WriteRegister(CommandCode.REGPS4_NEW_POTENTIAL_0, v);
        }

        /// <summary>
        /// Same ordering as SetPotential: record first, then convert and write.
        /// </summary>
        public async override Task SetPotentialAsync(float val)
        {
            uint v = (uint)(Capabilities.DACPotential.ToRaw(val, true));
            this._lastPotentialSet = val;
            await WriteRegisterAsync(CommandCode.REGPS4_NEW_POTENTIAL_0, v);
        }

        /// <summary>
        /// Waits up to 5000 ms for the 'c' reply; the offset array is always empty.
        /// </summary>
        public override void Calibrate(out double[] offset)
        {
            WriteMessage(Net.CellOffset);
            ReadPacketWithTimeout('c', 0, 5000, true, null);
            offset = new double[0];
        }

        /// <summary>
        /// Always returns an empty array once the 'c' reply arrives.
        /// </summary>
        public async override Task<double[]> CalibrateResultAsync()
        {
            await SendCommandAsync(Net.CellOffset);
            await GetResponseAsync('c', 0, 5000);
            return new double[0];
        }

        /// <summary>
        /// Stores the value as float, then scales it through DACCurrent with the same call form
        /// used for the potential.
        /// </summary>
        public override void SetCurrent(double val)
        {
            this._lastCurrentSet = (float)val;
            uint rawVal = (uint)(Capabilities.DACCurrent.ToRaw((float)val, true));
            WriteRegister(CommandCode.REGPS4_NEW_POTENTIAL_0, rawVal);
        }

        /// <summary>
        /// Same conversion and ordering as SetCurrent, awaited.
        /// </summary>
        public async override Task SetCurrentAsync(double val)
        {
            this._lastCurrentSet = (float)val;
            uint rawVal = (uint)(Capabilities.DACCurrent.ToRaw((float)val, true));
            await WriteRegisterAsync(CommandCode.REGPS4_NEW_POTENTIAL_0, rawVal);
        }

        /// <summary>
        /// Stores the requested value through SetStoredFloat before the auxiliary DAC conversion
        /// and write.
        /// </summary>
        public override void SetExternalOutput(float val)
        {
            SetStoredFloat(val);
            uint v = (uint)(Capabilities.DACAuxiliary.ToRaw(val, true));
            WriteRegister(CommandCode.REGPS4_AUX_0, v);
        }

        /// <summary>
        /// Awaitable counterpart with the same store-then-write order.
        /// </summary>
        public async override Task SetExternalOutputAsync(float val)
        {
            SetStoredFloat(val);
            uint v = (uint)(Capabilities.DACAuxiliary.ToRaw(val, true));
            await WriteRegisterAsync(CommandCode.REGPS4_AUX_0, v);
        }

        /// <summary>
        /// Sends the command and then the data as two messages, and waits up to 10 s for the 'L'
        /// reply. Errors go to OnCommError and are not rethrown; the result is always 0.
        /// </summary>
        internal override int SendCorrectionData(string correctionData)
        {
            ushort res = 0;
            try
            {
                WriteMessage(Net.CorrectionMatrix);
                WriteMessage(correctionData);
                ReadPacketWithTimeout('L', 0, 10000, true, null);
            }
            catch (Exception e123)
            {
                base.OnCommError(e123);
            }
            return res;
        }
        /// <summary>
        /// Awaitable counterpart of SendCorrectionData: the same two sends, the same 10 s wait for
        /// 'L', the same error handling and a constant 0 result.
        /// </summary>
        internal async override Task<int> SendCommandReadWordAsync(string correctionData)
        {
            ushort res = 0;
            try
            {
                await SendCommandAsync(Net.CorrectionMatrix);
                await SendCommandAsync(correctionData);
                await GetResponseAsync('L', 0, 10000);
            }
            catch (Exception e123)
            {
                base.OnCommError(e123);
            }
            return res;
        }



        /// <summary>
        /// connectionIndex is updated before any I/O. Without a mux type, the channel number is
        /// written as the digital-output bitmask, which also updates the stored int.
        /// </summary>
        public override void SetMuxChannel(int chan)
        {
            connectionIndex = chan;
            if (Capabilities.MuxType != MuxType.None)
            {
                WriteRegister(CommandCode.REGPS4_MUX_SELECT, (uint)chan);
            }
            else
            {
                SetDigitalOutput(chan);
            }
        }

        /// <summary>
        /// Same choice between the mux register and the digital output, awaited.
        /// </summary>
        public async override Task SetMuxChannelAsync(int chan)
        {
            connectionIndex = chan;
            if (Capabilities.MuxType != MuxType.None)
            {
                await WriteRegisterAsync(CommandCode.REGPS4_MUX_SELECT, (uint)chan);
            }
            else
            {
                await SetDigitalOutputAsync(chan);
            }
        }

        /// <summary>
        /// The bitmask is stored before the register write, so the stored value changes even if the
        /// write fails.
        /// </summary>
        public override void SetDigitalOutput(int bitmask)
        {
            SetStoredInt(bitmask);
            WriteRegister(CommandCode.REGPS4_DIGITAL_IO, (uint)bitmask);
        }

        public async override Task SetDigitalOutputAsync(int bitmask)
        {
            SetStoredInt(bitmask);
            await WriteRegisterAsync(CommandCode.REGPS4_DIGITAL_IO, (uint)bitmask);
        }

        /// <summary>
        /// Puts the mux type in the top byte and the settings bits in the low 24; a type with
        /// numeric value 2 and bits 0x000203 gives 0x02000203. muxSettings is kept for
        /// EnableStirrer.
        /// </summary>
        public override void SetMuxSettings(MuxType type, Method.MuxSettings sett)
        {
            muxSettings = sett;
            WriteRegister(CommandCode.REGPS4_MUX_SETTINGS, ((uint)type & 0xff) << 24 | (sett.GetBits(type) & 0x00FFFFFF));
        }

        /// <summary>
        /// Same packing and stored muxSettings as SetMuxSettings.
        /// </summary>
        public async override Task SetMuxSettingsAsync(MuxType type, Method.MuxSettings sett)
        {
            muxSettings = sett;
            await WriteRegisterAsync(CommandCode.REGPS4_MUX_SETTINGS, ((uint)type & 0xff) << 24 | (sett.GetBits(type) & 0x00FFFFFF));
        }

        /// <summary>
        /// A mux is recognised when the low 16 bits of its ID register match MUX_PROTOCOL_V1_ID;
        /// the high 16 bits give the channel count, so 0x0010 in the top half means 16 channels.
        /// </summary>
        public override void ReadMuxInfo()
        {
            uint regVal;
            bool protocolSupported;
            try
            {
                regVal = ReadRegister(CommandCode.REGPS4_MUX_ID);
                protocolSupported = ((regVal & 0xffff) == MUX_PROTOCOL_V1_ID);
                if (protocolSupported == true)
                {
                    Capabilities.NumMuxChannels = (int)((regVal >> 16) & 0xffff);
                    Capabilities.MuxType = MuxType.Protocol;
                    return;
                }
            }
            catch (Exception)
            {//ignore reponse error, go to next mux type
            }
            // Reached on a mismatch or a read error. Capabilities fall back to aux addressing with
            // the maximum channel count before the exception, so a caller that catches it still
            // has usable settings.
            Capabilities.NumMuxChannels = Capabilities.MaxMuxChannels;
            Capabilities.MuxType = MuxType.AuxAddress;
            throw new ClientConnectionMS.Mux8R2NotFoundException();
        }

        /// <summary>
        /// Same detection and fallback as ReadMuxInfo, awaited.
        /// </summary>
        public async override Task ReadMuxInfoAsync()
        {
            uint regVal;
            bool protocolSupported;
            try
            {
                regVal = await ReadRegisterAsync(CommandCode.REGPS4_MUX_ID);
                protocolSupported = ((regVal & 0xffff) == MUX_PROTOCOL_V1_ID);
                if (protocolSupported == true)
                {
                    Capabilities.NumMuxChannels = (int)((regVal >> 16) & 0xffff);
                    Capabilities.MuxType = MuxType.Protocol;
                    return;
                }
            }
            catch (Exception)
            {//ignore reponse error, go to next mux type
            }
            Capabilities.NumMuxChannels = Capabilities.MaxMuxChannels;
            Capabilities.MuxType = MuxType.AuxAddress;
            throw new ClientConnectionMS.Mux8R2NotFoundException();
        }

        /// <summary>
        /// With a protocol mux, the switch-box flag is changed in muxSettings, the settings are
        /// resent and the current channel is selected again. Otherwise 1 (on) or 2 (off) goes
        /// straight to the digital-IO register, bypassing SetStoredInt. Stirrer is updated only
        /// after the writes succeed.
        /// </summary>
        public override void EnableStirrer(bool val)
        {
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                muxSettings.SwitchBoxOn = val;
                SetMuxSettings(Capabilities.MuxType, muxSettings);
                SetMuxChannel(connectionIndex);
            }
            else
            {
                WriteRegister(CommandCode.REGPS4_DIGITAL_IO, val ? (uint)1 : (uint)2);
            }
            Stirrer = val;
        }

        /// <summary>
        /// The protocol-mux branch calls the blocking SetMuxSettings and SetMuxChannel, so that
        /// path runs synchronously on the caller's thread; only the digital-IO path is awaited.
        /// </summary>
        public async override Task EnableStirrerAsync(bool val)
        {
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                muxSettings.SwitchBoxOn = val;
                SetMuxSettings(Capabilities.MuxType, muxSettings);
                SetMuxChannel(connectionIndex);
            }
            else
            {
                await WriteRegisterAsync(CommandCode.REGPS4_DIGITAL_IO, val ? (uint)1 : (uint)2);
            }
            Stirrer = val;
        }
    }
}
