using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalnoRen.Devices;
using static CalnoRen.Devices.DeviceCapabilities;
using CalnoRen.Data;
using System.ComponentModel;
using CalnoRen;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {

        public virtual async Task WriteEepromUint32Async(byte addr, uint val)
        {
            // data[0] gets the lowest byte, but the write loop sends data[3] to addr. The value is
            // stored most significant byte first. Example: 0x12345678 puts 0x12 at addr, 0x34 at
            // addr+1, 0x56 at addr+2 and 0x78 at addr+3.
            byte[] data = new byte[4];
            int i;
            // Fill data
            for (i = 1; i <= 4; i++)
            {
                data[i - 1] = (byte)(val & 0xFF);
                val >>= 8;
            }
            for (i = 1; i <= 4; i++)
                await WriteEepromAsync((byte)(addr + i - 1), (ushort)data[4 - i]);
        }

        /// <summary>
        /// Low level function for Remote Control with argument 'a'.
        /// </summary>
        /// <param name="channel">Type of data to acquire, can be EnumADCData.CHANNEL0,  EnumADCData.CHANNEL1 or EnumADCData.CHANNELAUX</param>
        internal virtual long ReadRawAdc(int channel)
        {
            // The second argument carries the method's power frequency along with the channel.
            RemoteControl('a', channel, Method.PowerFreq);
            // The reply is 4 hex characters decoded low byte first, so the range is 0 to 65535.
            long val = HexToDec(ReadPacket('a', 4, null));
            return val;
        }
        internal virtual async Task<long> ReadRawAdcAsync(int channel)
        {
            await RemoteControlAsync('a', channel, Method.PowerFreq);
            long val = HexToDec(await ReadPacketAsync('a', 4));
            return val;
        }

        /// <summary>
        /// Read 16bit Potential data
        /// </summary>
        /// <param name="num">Type of data to acquire, can be EnumADCData.CHANNEL0,  EnumADCData.CHANNEL1 or EnumADCData.CHANNELAUX</param>
        /// <returns>The measurement value in V</returns>
        protected virtual float ReadADChannelPotential(int num)
        {
            // Four hex characters give at most 0xFFFF, so the cast to int cannot overflow.
            float p = Capabilities.ADCPotential.FromRaw((int)ReadRawAdc(num));
            return p;
        }
        protected virtual async Task<float> ReadADChannelPotentialAsync(int num)
        {
            float p = Capabilities.ADCPotential.FromRaw((int)await ReadRawAdcAsync(num));
            return p;
        }

        /// <summary>
        /// Reads the Analog Input 
        /// </summary>
        /// <param name="ain">0 = center pin, 1 = right pin</param>
        public virtual float ReadAnalogInput(int ain = 0)
        {

            // Returns the raw auxiliary channel count as a float. Unlike the potential and current
            // readers, no Capabilities conversion is applied.
            float p = (int)ReadRawAdc(Capabilities.ChannelAUX);
            return p;
        }
        public virtual async Task<float> ReadAnalogInputAsync(int ain = 0)
        {
            float p = (int)await ReadRawAdcAsync(Capabilities.ChannelAUX);
            return p;
        }

        /// <summary>
        /// Read 16bit current data
        /// </summary>
        /// <param name="num">Type of data to acquire, can be EnumADCData.CHANNEL0,  EnumADCData.CHANNEL1 or EnumADCData.CHANNELAUX</param>
        /// <returns>The measurement value in A</returns>
        protected virtual float ReadADChannelCurrent(int num)
        {
            float i = Capabilities.ADCCurrent.FromRaw((int)ReadRawAdc(num));
            return i;
        }
        protected virtual async Task<float> ReadADChannelCurrentAsync(int num)
        {
            float i = Capabilities.ADCCurrent.FromRaw((int)await ReadRawAdcAsync(num));
            return i;
        }

        /// <summary>
        /// Maps a current range table size to its cell flag. Sizes 0 to 3 add no flag, 6 to 9 share
        /// CR_hex6, and anything else throws.
        /// </summary>
        internal static CellFlags GetCellFlagsForRange(int tableSize)
        {
            CellFlags b;
            switch (tableSize)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    b = 0;
                    break;
                case 4:
                    b = CellFlags.CR_hex4;
                    break;
                case 5:
                    b = CellFlags.CR_hex5;
                    break;
                case 6:
                case 7:
                case 8:
                case 9:
                    b = CellFlags.CR_hex6;
                    break;
                default:
                    throw new CommException("Internal error - 78");
            }
            return b;
        }

        internal virtual EnumMode GetActiveMode() { return activeMode; }
        
        internal virtual void SetActiveMode(EnumMode mode) { activeMode = mode; }

        public virtual bool IsCellOn
        { get => cellOn; set { cellOn = value; if (!cellOn) IsBipotOn = false; } }

        internal virtual CellState GetCellState() { return IsCellOn ? CellState.On : CellState.Off; }

        internal virtual CurrentRange GetCurrentRange() { return currentRange; }
        
        internal virtual void SetCurrentRange(CurrentRange range) { currentRange = range; }
        
        internal virtual PotentialRange GetPotentialRange() { return potentialRange; }
        
        internal virtual void SetPotentialRange(PotentialRange range) { potentialRange = range; }

        internal virtual float GetStoredFloat() { return potentialOffset; }
        
        internal virtual void SetStoredFloat(float value) { potentialOffset = value; }
        
        internal virtual int GetStoredInt() { return sequenceNumber; }
        
        internal virtual void SetStoredInt(int value) { sequenceNumber = value; }

        /// <summary>
        /// Switches the instrument to a measurement mode and sets the specified maximal current range 
        /// for the cell power supply. Extended functionality of 'J' and F commands. The device will 
        /// first switch to the measurementmode, and set the CRNgeTable. This is allowed only before the 
        /// measurement is started. If cellon is false then the cell power supply will be switched off and 
        /// the remote control might return an error if any attempt to output voltage is made.
        /// </summary>
        /// <param name="mode">The measurement mode. e.g. Potentiostatic.</param>
        /// <param name="CellOn">Turn the cell on. Set this to 'false' if no cell is connected or no voltage needs 
        /// to be applied.</param>
        /// <param name="cr">The maximum allowed current range.</param>
        [Obsolete("Use SendModeCellStateRanges instead")]
        public void SendModeCR(EnumMode mode, bool CellOn, CurrentRange cr)
        {
            SendModeCellStateRanges(mode, CellOn, cr);
        }
        /// <summary>
        /// Switches the instrument to a measurement mode and sets the specified current range and potential range
        /// for the output.
        /// </summary>
        /// <param name="mode">The measurement mode. e.g. Potentiostatic.</param>
        /// <param name="cellOn">Turn the cell on. Set this to 'false' if no cell is connected or no voltage needs 
        /// to be applied.</param>
        /// <param name="cr">The current range to use</param>
        /// <param name="pr">The potential range to use</param>
        public virtual void SendModeCellStateRanges(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            // Local mode, cell and range state are stored before the command is sent. They stay
            // changed if GetCellFlagsForRange throws or RemoteControl drops the command.
            SetActiveMode(mode);
            IsCellOn = cellOn;
            SetCurrentRange(cr);
            // A null pr keeps the potential range already in use.
            SetPotentialRange(pr ?? GetPotentialRange());
            CellFlags b = 0;

            if (cellOn)
                b |= CellFlags.Cellon;
            else
                b |= CellFlags.Celloff;

            // Only non-potentiostatic modes consult the current range table size. An unsupported
            // CRbyte therefore throws only in those modes.
            if (mode == EnumMode.Potentiostatic)
                b |= CellFlags.NoI;
            else
                b |= GetCellFlagsForRange(cr.CRbyte);

            // CRbyte and the flags both travel as two hex digits, so each must be at most 0xFF.
            RemoteControl('G', cr.CRbyte, (int)b);
        }
        /// <summary>
        /// Switches the instrument to a measurement mode and sets the specified maximal current range 
        /// for the cell power supply. Extended functionality of 'J' and F commands. The device will 
        /// first switch to the measurementmode, and set the CRNgeTable. This is allowed only before the 
        /// measurement is started. If cellon is false then the cell power supply will be switched off and 
        /// the remote control might return an error if any attempt to output voltage is made.
        /// </summary>
        /// <param name="mode">The measurement mode. e.g. Potentiostatic.</param>
        /// <param name="CellOn">Turn the cell on. Set this to 'false' if no cell is connected or no voltage needs 
        /// to be applied.</param>
        /// <param name="cr">The maximum allowed current range.</param>
        [Obsolete("Use SendModeCellStateRangesAsync instead")]
        public Task SendModeCRAsync(EnumMode mode, bool CellOn, CurrentRange cr)
        {
            return SendModeCellStateRangesAsync(mode, CellOn, cr);
        }

        /// <summary>
        /// Switches the instrument to a measurement mode and sets the specified current range and potential range
        /// for the output.
        /// </summary>
        /// <param name="mode">The measurement mode. e.g. Potentiostatic.</param>
        /// <param name="cellOn">Turn the cell on. Set this to 'false' if no cell is connected or no voltage needs 
        /// to be applied.</param>
        /// <param name="cr">The current range to use</param>
        /// <param name="pr">The potential range to use</param>
        public virtual Task SendModeCellStateRangesAsync(EnumMode mode, bool cellOn, CurrentRange cr, PotentialRange pr = null)
        {
            SetActiveMode(mode);
            IsCellOn = cellOn;
            SetCurrentRange(cr);
            SetPotentialRange(pr ?? GetPotentialRange());
            CellFlags b = 0;

            if (cellOn)
                b |= CellFlags.Cellon;
            else
                b |= CellFlags.Celloff;

            if (mode == EnumMode.Potentiostatic)
                b |= CellFlags.NoI;
            else
                b |= GetCellFlagsForRange(cr.CRbyte);

            return RemoteControlAsync('G', cr.CRbyte, (int)b);
        }

        //----WRITE USER EEPROM----
        // note: address needs to be greater than 16
        public void WriteToPS3EEPROM(int address, ushort value)
        {
            // Addresses 16 and below are refused before anything is sent.
            if (address <= 16)
                throw new Exception("Address out of range");

            ReadResponse('E', 0, 500);
            int d1 = (value >> 8) & 0xFF;
            int d2 = (value) & 0xFF;

            // Message is "E", address, high byte, low byte, each two hex digits. An address above
            // 0xFF makes it 8 characters and the length check throws.
            string args = "E" + address.ToString("X").PadLeft(2, '0') + d1.ToString("X").PadLeft(2, '0') + d2.ToString("X").PadLeft(2, '0');

            if (args.Length != 7)
                throw new ArgumentException("Argument wrong length.");
            WriteMessage(args);
        }
        public async Task WriteToPS3EEPROMAsync(int address, ushort value)
        {
            //address greater than 16!
            if (address <= 16)
                throw new Exception("Address out of range");

            await ReadResponseAsync('E', 0, 500);
            int d1 = (value >> 8) & 0xFF;
            int d2 = (value) & 0xFF;

            string args = "E" + address.ToString("X").PadLeft(2, '0') + d1.ToString("X").PadLeft(2, '0') + d2.ToString("X").PadLeft(2, '0');

            if (args.Length != 7)
                throw new ArgumentException("Argument wrong length.");
            await WriteMessageAsync(args);
        }

        //----READ USER EEPROM----
        // note: address needs to be greater than 16
        public ushort ReadPS3EEPROM(int address)
        {
            RemoteControl('E', address, 0);
            string hex = ReadPacket('E', 4, null);
            int d1 = 0, d2 = 0;

            int Value = 0;
            // A reply shorter than 4 characters returns 0. A pair that fails to parse counts as 0.
            if (hex.Length > 3)
            {
                int.TryParse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out d1);
                int.TryParse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out d2);
                // The first pair is taken as the low byte. Example: "3412" gives 0x1234.
                Value = d1 + (d2 << 8);
            }

            return (Value <= 65535) ? (ushort)(d1 + (d2 << 8)) : (ushort)0;
        }
        public async Task<ushort> ReadPS3EEPROMAsync(int address)
        {
            await RemoteControlAsync('E', address, 0);
            string hex = await ReadPacketAsync('E', 4);
            int d1 = 0, d2 = 0;

            int Value = 0;
            if (hex.Length > 3)
            {
                int.TryParse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out d1);
                int.TryParse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out d2);
                Value = d1 + (d2 << 8);
            }

            return (Value <= 65535) ? (ushort)(d1 + (d2 << 8)) : (ushort)0;

        }

        public byte[] ReadEmStatEEPROM(int address)
        {
            RemoteControl('h', 0, address);
            string hex = ReadPacket('h', 8, null);

            byte[] data = new byte[4];

            for (int i = 0; i < 4; i++)
                data[i] = (byte)HexToDec(hex.Substring(i * 2, 2));

            return data;
        }
        public async Task<byte[]> ReadEmStatEEPROMAsync(int address)
        {
            await RemoteControlAsync('h', 0, address);
            string hex = await ReadPacketAsync('h', 8);

            byte[] data = new byte[4];

            for (int i = 0; i < 4; i++)
                data[i] = (byte)HexToDec(hex.Substring(i * 2, 2));

            return data;
        }
        public void SetESBiPotMode(EnumEmStatBipotMode mode)
        {
            RemoteControl('W', (int)mode);
            // The cached mode is only updated after the command returns without an exception.
            Capabilities.EmStatBiPotMode = mode;
        }
        public async Task SetESBiPotModeAsync(EnumEmStatBipotMode mode)
        {
            await RemoteControlAsync('W', (int)mode);
            Capabilities.EmStatBiPotMode = mode;
        }
        public EnumEmStatBipotMode GetESBipotMode()
        {
            // The mode is byte 0 of the 4 bytes read at address 0x4. The cached capability is
            // overwritten with it.
            var val = (EnumEmStatBipotMode)ReadEmStatEEPROM(0x4)[0];
            Capabilities.EmStatBiPotMode = val;
            return val;
        }
        public async Task<EnumEmStatBipotMode> GetESBipotModeAsync()
        {
            var val = (EnumEmStatBipotMode)(await ReadEmStatEEPROMAsync(0x4))[0];
            Capabilities.EmStatBiPotMode = val;
            return val;
        }

        public void SetFilterBytePS3(byte settings)
        {
        }

        public virtual Task<Measurement> LoadDeviceFileAsync(DeviceFile file)
        {
            // Runs the synchronous loader on the thread pool so the caller is not blocked.
            return Task.Run(() => LoadDeviceFile(file));
        }

        protected Measurement LoadDeviceFileInternal(DeviceFile file)
        {
            // Empty content is rejected before any parsing.
            if (file.Content.Length == 0)
                throw new ArgumentException("Device file has no content.");

            (string methodContents, string fileContents) = SplitDeviceFileContents(file);
            // The method is parsed first because building the buffer and the measurement both need
            // it.
            Method method = GetMethodFromStorage(in methodContents);
            OfflineBuffer buffer = CreateBufferFromFileContents(method, ref fileContents, out float version);
            Measurement measurement = GetMeasurementFromStorage(method, buffer, file.Timestamp);
            return measurement;
        }

        protected virtual void SetDefaultInstrumentState()
        {
            // Digital output is switched off before the external output is set to 0 V.
            SetDigitalOutput(0);
            SetExternalOutput(0f);
        }

        protected virtual async Task SetDefaultInstrumentStateAsync()
        {
            SetDigitalOutput(0);
            await SetExternalOutputAsync(0f);

        }

        //Sends a command to the instrument
        internal void SendSimpleCommand(char command)
        {
            RemoteControl(command, 0L, 0L);
        }
        internal async Task SendSimpleCommandAsync(char command)
        {
            await RemoteControlAsync(command, 0L, 0L);
        }

        /// <summary>
        /// Send remote control command with argument 1
        /// </summary>
        /// <param name="cmd">Remote control command character</param>
        /// <param name="arg1">Argment 1 value</param>
        protected void RemoteControl(char cmd, long arg1)
        {
            RemoteControl(cmd, arg1, 0);
        }
        protected async Task RemoteControlAsync(char cmd, long arg1)
        {
            await RemoteControlAsync(cmd, arg1, 0);
        }

        /// <summary>
        /// Send remote control command with argument 1 and argument 2
        /// </summary>
        /// <param name="cmd">Remote control command character</param>
        /// <param name="arg1">Argment 1 value</param>
        /// <param name="arg2">Argument 2 value</param>
        public void RemoteControl(char cmd, long arg1, long arg2)
        {
            // 'C' is always sent. Any other command the capabilities do not list is dropped
            // without error.
            if (cmd != 'C' && !SupportsRemoteCommand(cmd))
                return;

            try
            {
                ReadResponse('c');
            }
            catch (TimeoutException)
            {
                // If the 'c' response times out, the command is not sent and the timeout
                // propagates, as in the async version.
                throw;
            }
            // Each argument must fit in two uppercase hex digits (0 to 255), or the length check
            // throws. Negative values render as 16 digits and also throw. Example: ('a', 1, 50)
            // sends "a0132".
            string str = cmd + arg1.ToString("X").PadLeft(2, '0') + arg2.ToString("X").PadLeft(2, '0');

            if (str.Length != 5)
                throw new ArgumentException("Argument wrong length.");

            WriteMessage(str);
        }

        public async Task RemoteControlAsync(char cmd, long arg1, long arg2)
        {
            if (cmd != 'C' && !SupportsRemoteCommand(cmd))
                return;

            await ReadResponseAsync('c');
            string str = cmd + arg1.ToString("X").PadLeft(2, '0') + arg2.ToString("X").PadLeft(2, '0');

            if (str.Length != 5)
                throw new ArgumentException("Argument wrong length.");

            await WriteMessageAsync(str);
        }

        protected bool SupportsRemoteCommand(char c)
        {
            // A command is supported when its character appears in SupportedRemoteCommands.
            return Capabilities.SupportedRemoteCommands.IndexOf(c) != -1;
        }

        public static bool IsHex(string hex)
        {
            foreach (char c in hex)
            {
                // Only uppercase letters pass, so lowercase hex makes HexToDec return 0. An empty
                // string passes.
                if (!(Char.IsDigit(c) || c == 'A' || c == 'B' || c == 'C' || c == 'D' || c == 'E' || c == 'F'))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Gives the ASCII representation of a decimal number.
        /// </summary>
        /// <param name="v">decimal</param>
        /// <param name="n">the minimum number of characters for the conversion. Will be padded with zeros if neccessary.</param>
        public static string DecToHex(long v, int n)
        {
            string res = string.Empty;
            // n counts bytes, giving 2*n characters, least significant byte first. Example:
            // (0x1234, 3) gives "341200". Bytes above n are dropped.
            for (int i = 0; i < n; i++)
                res += Convert.ToString((int)((v >> (i * 8)) & 0xFF), 16).PadLeft(2, '0').ToUpper();

            return res;
        }

        public static string UDecToHex(uint v, int n)
        {
            string res = string.Empty;
            // Same layout as DecToHex, for unsigned values.
            for (int i = 0; i < n; i++)
                res += Convert.ToString((int)((v >> (i * 8)) & 0xFF), 16).PadLeft(2, '0').ToUpper();

            return res;
        }

        /// <summary>
        /// Converts an ASCII hex to the decimal representation.
        /// </summary>
        /// <param name="hex">ASCII string with the hex to be converted, will be truncated to a multiple of 2.</param>
        /// <returns>decimal representation of the argument.</returns>
        public static long HexToDec(string hex)
        {

            if (hex.Length == 1)
                return Convert.ToInt64(hex[0] - (hex[0] >= '0' && hex[0] <= '9' ? '0' : '7'));

            long res = 0;

            // Non-hex input returns 0 instead of throwing, so 0 cannot tell a bad reply from a
            // zero value.
            if (!IsHex(hex))
                return 0;

            // Pairs are read from the end, so the last pair becomes the most significant byte.
            // Example: "3412" gives 0x1234 = 4660, the reverse of DecToHex. With an odd length the
            // first character is skipped.
            for (int i = hex.Length - 2; i >= 0; i -= 2)
            {
                res = (res * 256) + ((HexToDec(hex[i].ToString()) << 4) + (HexToDec(hex[i + 1].ToString())));
            }

            return res;
        }

        /// <summary>
        /// Convert byte array to hex string
        /// </summary>
        /// <param name="data">byte array to convert</param>
        /// <returns>hex string</returns>
        public static string ToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Convert part of byte array to hex string
        /// </summary>
        /// <param name="data">byte array to convert part of</param>
        /// <param name="offset">offset into byte array</param>
        /// <param name="length">length to convert</param>
        /// <returns>hex string</returns>
        public static string ToHex(byte[] data, int offset, int length)
        {
            StringBuilder sb = new StringBuilder(length * 2);
            // ArraySegment throws if offset and length fall outside the array.
            foreach (byte b in new ArraySegment<byte>(data, offset, length))
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Convert hex string to byte array
        /// </summary>
        /// <param name="str">hex string</param>
        /// <returns>byte array, will be half length of input string</returns>
        public static byte[] FromHex(string str) => Enumerable.Range(0, str.Length / 2).Select(x => Convert.ToByte(str.Substring(x * 2, 2), 16)).ToArray();

        /// <summary>
        /// Convert part of hex string to byte array
        /// </summary>
        /// <param name="str">hex string</param>
        /// <param name="offset">offset into hex string</param>
        /// <param name="length">length to convert</param>
        /// <returns>byte array, will be half length of input</returns>
        public static byte[] FromHex(string str, int offset, int length) => Enumerable.Range(0, Math.Max(0, length / 2)).Select(x => Convert.ToByte(str.Substring(offset + x * 2, 2), 16)).ToArray();

    }
}
