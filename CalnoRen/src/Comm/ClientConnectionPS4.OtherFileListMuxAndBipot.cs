using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;


namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {
        #region device specific functions

        /// <summary>
        /// Retrieve device serial number.
        /// </summary>
        /// <returns></returns>
        internal async Task<DeviceSerial> GetDeviceSerialAsync()
        {
            // The decoded serial is cached once it has been read, so later calls never query the
            // device again; clearing the field forces a re-read.
            if (m_ps4DeviceSerial == null)
            {
                var value = await GetDeviceInfoAsync(CommandCode.SerNum);
                m_ps4DeviceSerial = new DeviceSerialV2();

                // Bit layout of the 32-bit value: type in bits 28-31, year in bits 21-27, batch in
                // bits 16-20, number in bits 0-15. Example: 0x1A2B0042 gives type 1, year 81,
                // batch 11, number 66.
                uint type = (value >> 28) & 0b1111;
                uint year = (value >> (16 + 5)) & 0b1111111;
                uint batch = (value >> 16) & 0b11111;
                uint number = value & 0b1111111111111111;

                m_ps4DeviceSerial.DeviceId = "PS-";
                m_ps4DeviceSerial.Type = (int)type;
                m_ps4DeviceSerial.Year = (int)year;
                m_ps4DeviceSerial.Batch = (int)batch;
                m_ps4DeviceSerial.Number = (int)number;
            }

            return m_ps4DeviceSerial;
        }

        /// <summary>
        /// Reads a hexadecimal value with the given index from the device.
        /// </summary>
        /// <param name="index">Index of the value</param>
        /// <returns></returns>
        internal async Task<long> ReadDeviceNumberAsync(int index)
        {
            // The request is bracketed by 'J' and 'j'; the closing 'j' is skipped if reading the
            // response throws.
            await SendCommandAsync('J');

            string commandText = StringTable.Get(-932516889) + index.ToString(StringTable.Get(-932516872)) + Method.PowerFreq.ToString(StringTable.Get(-932516872));
            await WriteMessageAsync(commandText);

            string hexValue = await ReadResponseAsync('a', 8, 1000, true, null);

            await SendCommandAsync('j');

            // Parsing as UInt32 means a response above eight hex digits or with non-hex characters
            // throws rather than truncating.
            return Convert.ToUInt32(hexValue, 16);
        }

        /// <summary>
        /// Sets the multiplexer configuration.
        /// </summary>
        /// <param name="muxType">Type of the MUX</param>
        /// <param name="muxSettings">Configuration of the MUX</param>
        /// <returns></returns>
        internal async Task SetMuxAsync(MuxType muxType, Method.MuxSettings muxSettings)
        {
            this.m_lastMuxSettings = muxSettings;
            // The MUX type fills the top byte and the settings bits the lower 24; settings bits
            // above bit 23 are dropped by the mask.
            await SetDeviceInfoAsync(CommandCode.Mux, ((uint)muxType & 0xFF) << 24 | muxSettings.GetBits(muxType) & 0xFFFFFF);
        }




        /// <summary>
        /// Retrieves the list of files on the internal storage of the device.
        /// </summary>
        /// <param name="path">The folder on the device</param>
        internal async Task<List<DeviceFile>> GetDeviceFileListAsync(string path)
        {
            string resp;
            string[] names;

            var deviceFileList = new List<DeviceFile>();

            // Devices without the 'f' command get an empty list instead of an error.
            if (!Capabilities.SupportedCommands.Contains('f'))
                return deviceFileList;

            try
            {
                await WriteMessageAsync("f");
                await ReadResponseAsync('f', 0, null);

                await WriteMessageAsync(StringTable.Get(-932519163) + path + StringTable.Get(-932516961));

                resp = await ReadLineAsync('\u001C', 30000, true, null);
                names = resp.Split('\n');

                // Empty entries from consecutive or trailing newlines are skipped; sizes are
                // unknown here and stored as 0.
                foreach (var name in names)
                    if (!string.IsNullOrEmpty(name))
                        deviceFileList.Add(new DeviceFile(path, name, 0, false));

                await ReadResponseAsync('\n', 0, null);
            }
            finally
            {
                // The closing command is sent even after a failure, and its own failure is
                // swallowed so the original exception is the one that propagates.
                try
                {
                    await WriteMessageAsync(StringTable.Get(-932519051));
                }
                catch { }
            }

            return deviceFileList;
        }
        #endregion

        #region bipot

        /// <summary>
        /// Sets the current range of the second working electrode.
        /// </summary>
        /// <param name="currentRange">The current range to apply</param>
        internal async Task SetBiPotCurrentRangeAsync(CurrentRange currentRange)
        {
            uint param = await GetDeviceInfoAsync(CommandCode.Bipot);

            // Bits 3-5 hold the range and bits 6-7 the mode; both are cleared so old values cannot
            // combine with the new ones.
            param &= ~0b00111000u;
            param &= ~0b11000000u;

            // A negative CRbyte sets only bit 7 instead of a range value.
            if (currentRange.CRbyte < 0)
                param |= 0b10000000;
            else
                param |= (uint)(currentRange.CRbyte << 3);

            await SetDeviceInfoAsync(CommandCode.Bipot, param);
            this.BiPotCurrentRange = currentRange;
        }

        /// <summary>
        /// Sets the applied potential of the second working electrode.
        /// </summary>
        /// <param name="potential">The potential in V</param>
        internal async Task SetBipotPotentialAsync(float potential)
        {
            uint dac = (uint)Capabilities.DACBiPot.ToRaw(potential, isBipot: true);
            await SetDeviceInfoAsync(CommandCode.BiPotPot, dac);
            this.BipotPotential = potential;
        }

        #endregion
    }
}
