/*
 * Private helpers that turn one device setting or query into command traffic: either a text
 * command followed by a response read for an expected leading character, or ident reads and writes
 * keyed by CommandCode.
 */
using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {
        async Task<double[]> GetAutoSetRangesAsync()
        {
            await SendCommandAsync(@"GET_CAL_WE_CURRENT_RANGE_INFO");
            await ReadResponseAsync('c', 0, 5000L, true, null);
            return new double[0];
        }

        async Task SetSerialAsync(DeviceSerialV2 serial)
        {
            // Packs Type into bits 28-31, Year into 21-27, Batch into 16-20 and Number into 0-15,
            // with masks so no field spills into its neighbour. Example: Type 1, Year 20, Batch 3,
            // Number 100 gives 0x10000000 | 0x02800000 | 0x00030000 | 0x64 = 0x12830064.
            uint ser = (uint)(((int)serial.Type & 0xF) << 28);
            ser |= (uint)((serial.Year & 0x7F) << 21);
            ser |= (uint)((serial.Batch & 0x1F) << 16);
            ser |= (uint)(serial.Number & 0xFFFF);
            await SetIdentAsync(CommandCode.IDF_SERIAL_NUMBER, ser);
        }

        async Task SetBipotModeAsync(Method.EnumCalnoRenBipotMode mode)
        {
            // Read-modify-write: only bit 0x100 changes and every other bipot option bit is
            // written back as read.
            uint bipot = await GetIdentAsync(CommandCode.IDF_BIPOT_OPTIONS);
            switch (mode)
            {
                case Method.EnumCalnoRenBipotMode.constant:
                    bipot &= ~0x100u;
                    break;
                case Method.EnumCalnoRenBipotMode.offset:
                    bipot |= 0x100u;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
            await SetIdentAsync(CommandCode.IDF_BIPOT_OPTIONS, bipot);
            // Set only after the write completes, so a failed write leaves BipotMode unchanged.
            BipotMode = mode;
        }

        async Task SelectOutputLineAsync(int OutputLine)
        {
            // Stored before the hardware call, so it changes even if that call fails.
            currentOutputLine = OutputLine;
            if (Capabilities.MuxType != MuxType.none)
                await SetIdentAsync(CommandCode.IDF_MUX_CONTROL_LINE, (uint)OutputLine);
            else
            {
                await SetDigitalOutputAsync(OutputLine);
            }
        }

        // Config flags

        async Task SendChangeConfigFlagAsync()
        {
            if (!Capabilities.SupportedCommands.Contains(@"EC"))
                throw new NotImplementedException();

            await SendCommandAsync(@"C");
            await ReadResponseAsync('b', 0, null);
        }

        async Task<int> GetMaxScanPointsAsync(string buffer)
        {
            ushort maxscanpoints = 0;
            try
            {
                await SendCommandAsync(@"GetMaxScanPoints");
                await SendCommandAsync(buffer);
                await ReadResponseAsync('L', 0, 10000L, true, null);
            }
            catch (Exception ex)
            {
                OnCommError(ex);
            }
            return maxscanpoints;
        }

        async Task<uint> ReadEepromDwordAsync(byte address)
        {
            // The value at address becomes the upper 16 bits and the value at address+1 is ORed
            // into the low bits. Example: address 0x10 reads 0x10, then 0x11.
            uint value = (uint)await ReadEepromAsync(address++) << 16;
            return value | await ReadEepromAsync(address);
        }
    }
}
