using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    #region Communication Low-level
    /// <summary>
    /// Class for ClientConnection PS4 series
    /// </summary>
    public partial class ClientConnectionPS4 : ClientConnection
    {
        #region overrides
        /// <summary>
        /// Switch the stirrer, through the mux settings on devices with a protocol mux.
        /// </summary>
        /// <param name="stirrerOn">Whether the stirrer is switched on.</param>
        public async Task RegainState(bool stirrerOn)
        {
            if (Capabilities.MuxType == MuxType.Protocol)
            {
                // The switch-box flag is kept in the cached mux settings, so the settings are
                // resent with it and the cached channel is then selected again.
                currentMuxSettings.SwitchBoxOn = stirrerOn;
                await SetMuxSettingsAsync(Capabilities.MuxType, currentMuxSettings);
                await SetMuxChannelAsync(currentMuxChannel);
            }
            else
            {
                // The stirrer is switched on with 1 and off with 2.
                await SetValueAsync(CommandCode.SETCELLSTIRSTART, stirrerOn ? 1u : 2u);
            }
            Stirrer = stirrerOn;
        }

        /// <summary>
        /// Send a stirrer value to the instrument.
        /// </summary>
        /// <param name="value">The value to send.</param>
        public async Task SetStirrerAsync(int value)
        {
            ValidateStirrerValue(value);
            await SetValueAsync(CommandCode.SETCELLSTIRSTART, (uint)value);
        }

        /// <summary>
        /// Set the potential.
        /// </summary>
        /// <param name="potential">The potential in V.</param>
        public async Task SetPotentialAsync(float potential)
        {
            // The potential is stored only after ToRaw returns, so a failed conversion leaves
            // _lastPotentialSet unchanged.
            uint rawValue = (uint)Capabilities.DACPotential.ToRaw(potential, true);
            _lastPotentialSet = potential;
            await SetValueAsync(CommandCode.SETPOTENTIAL, rawValue);
        }

        /// <summary>
        /// Read a value from the instrument.
        /// </summary>
        /// <returns>Awaitable Task that returns the value.</returns>
        public async Task<ulong> ReadValueAsync()
        {
            return await GetValueAsync(CommandCode.READVALUE);
        }
        #endregion
        #region low level commands Set_Command, Get_Response, Clear_Error, Get_Error

        /// <summary>
        /// Returns a response from the instrument.
        /// </summary>
        /// <returns>Awaitable Task that returns the response from the instrument as string.</returns>
        public async Task<string> GetResponse()
        {
            await SendCommand(LiteralStrings.Get(-932518969));
            return await Receive('C', '*', true);
        }

        /// <summary>
        /// Get the last error.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="readBuffer">Buffer to read into.</param>
        /// <returns>Awaitable Task that returns the last error in an Error object.</returns>
        public async Task<Status> GetError(Method mode, Buffer readBuffer)
        {
            string qs = await Receive('P', '\n', 10000L, true, readBuffer, true);
            return GetStatus(qs);
        }
        #endregion
        #region BIPot

        /// <summary>
        /// Set current range of the bipotentiostat.
        /// </summary>
        /// <param name="range">The current range to apply.</param>
        public async Task SetBiPotCurrentRangeAsync(CurrentRange range)
        {
            BiPotCurrentRange = range;
            // Read the current register first so the update keeps the bits outside the
            // current-range field and only rewrites that field.
            uint rangeValue = await GetValueAsync(CommandCode.BIPOTCURRRANGE);
            // Bits 3 to 5 hold the range index and bits 6 to 7 hold the extra flags; both fields
            // are cleared before the new value goes in.
            rangeValue &= ~0x38u;
            rangeValue &= ~0xC0u;
            // A negative CRbyte cannot be shifted into the index field, so it sets bit 7 alone and
            // leaves the index field zero.
            if (range.CRbyte < 0)
            {
                rangeValue |= 0x80u;
            }
            else
            {
                // The index is shifted into bits 3 to 5; for example, a CRbyte of 2 gives 0x10.
                rangeValue |= (uint)(range.CRbyte << 3);
            }
            rangeValue |= 0x40000000u;
            await SetValueAsync(CommandCode.BIPOTCURRRANGE, rangeValue);

            IsBipotOn = true;
        }

        #endregion
        #region EEPROM
        /// <summary>
        /// Write a 32-bit value to two consecutive EEPROM addresses.
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="data"></param>
        public async Task WriteEepromAsync(byte startAddress, uint data)
        {
            // The high 16 bits go to startAddress and the low 16 bits to the next address; for
            // example, 0x12345678 writes 0x1234, then 0x5678.
            await WriteEepromAsync(startAddress, (ushort)(data >> 16));
            // The byte addition wraps, so a startAddress of 255 writes its low half to address 0.
            await WriteEepromAsync((byte)(startAddress + 1), (ushort)data);
        }
        #endregion
    }
    #endregion
}
