/*
 * Private helpers for a connection that talk to the device in two ways: short text commands with a
 * matching reply, and logged 32-bit register reads and writes keyed by CommandCode. The poll
 * interval, command list and test-done helpers send a command and read its reply. The others read
 * or update a register and copy the result into connection state such as IsBipotOn or
 * Capabilities.
 */
using System;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// CalnoRen 4 Connection
    /// </summary>
    public partial class ClientConnectionPS4 : ClientConnection
    {
        async Task<string> GetCommunicationSettingsAsync()
        {
            string cmdargs = string.Empty;

            // From firmware 1.2, free space is compared with total size, and ",R2=0" is added when
            // less than 5% is free. For example, 4 free of 100 gives 0.04, which adds it.
            // Otherwise the result is an empty string.
            if (this.FirmwareVersion >= 1.2)
            {
                int num_reads = 0;
                int num_writes = 0;
                double w_frac_free = 1;

                var size_nor_core = await GetDeviceSizeAsync();
                num_reads = (int)size_nor_core;

                var num_free = await GetDeviceFreeAsync();
                num_writes = (int)num_free;

                // Min caps the ratio at 1 when free exceeds size.
                w_frac_free = Math.Min((double)num_writes / num_reads, 1);


                if ((num_reads > 0) && (w_frac_free < 0.05))
                {
                    cmdargs += ",R2=0";
                }
            }
            return cmdargs;

        }

        async Task Internal_TurnBipotOff()
        {
            uint flags = await LogReadUInt32Async(CommandCode.BipotControl);
            // Read-modify-write that clears only bit 30 and keeps every other flag as read.
            flags &= 0xBFFFFFFF;
            await LogWriteUInt32Async(CommandCode.BipotControl, flags);
            IsBipotOn = false;
        }

        async Task<ushort> GetPollInterval(byte command)
        {
            // The byte is written as four uppercase hex digits, so 0x1A sends "e001A"; the reply
            // is parsed back as hex.
            string command_text = "e" + command.ToString("X4");
            await SendCommandAsync(command_text);

            string response = await ReadResponseAsync('e', 4, 1000L, true, null);
            return Convert.ToUInt16(response, 16);
        }

        async Task<string> Internal_GetCommandList()
        {
            await SendCommandAsync("C");
            return await ReadUntilAsync('C', '*', true);
        }

        async Task<uint> Internal_GetStatus()
        {
            return await LogReadUInt32Async(CommandCode.MeasurementStatus);
        }

        async Task Internal_TestDone()
        {
            // Returns without sending when the device's command list lacks "r".
            if (!Capabilities.SupportedCommands.Contains("r"))
                return;

            string command = "r";
            await SendCommandAsync(command);
            await ReadResponseAsync('r', 0, null);
        }

        async Task Internal_SetCell(uint value)
        {
            await LogWriteUInt32Async(CommandCode.PstatCell, value);
        }

        protected async Task Internal_GetCapabilities()
        {
            //MUX(8)
            try
            {
                uint auxId = await LogReadUInt32Async(CommandCode.AuxId);
                // On a match in the low 16 bits, the high 16 bits give the mux channel count. A
                // mismatch or any read error falls through to the maximum channel count with
                // aux-address muxing.
                if ((auxId & 0xffff) == 0x3BB3)
                {
                    Capabilities.NumMuxChannels = ((int)auxId >> 16) & 0xffff;

                    Capabilities.MuxType = MuxType.Protocol;
                    return;
                }
            }
            catch (Exception)
            {
            }

            Capabilities.NumMuxChannels = Capabilities.MaxMuxChannels;
            Capabilities.MuxType = MuxType.AuxAddress;
        }

        async Task<uint> Internal_GetCell()
        {
            return await LogReadUInt32Async(CommandCode.PstatCell);
        }
    }
}
