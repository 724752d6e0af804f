/*
 * Overrides for a PS4 connection that run short command exchanges with the device. The first two
 * methods return early unless the reported capabilities include 'f'. Otherwise they send a fixed
 * opening sequence, do their work, and send a closing command in a finally block whose own failure
 * is ignored. The remaining methods read values through fje, pack four boot ID words into bytes,
 * and convert a voltage to a raw value for fjc.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {
        internal override async Task<uint> cqn()
        {
            // Returns 0 without contacting the device when 'f' is unsupported, so callers cannot
            // tell this apart from a real zero reading.
            if (!Capabilities.SupportedCommands.Contains('f'))
                return 0;

            try
            {
                await SendCommandAsync(LiteralStrings.Get(-932519091));
                await cqp('f');
                await SendCommandAsync(LiteralStrings.Get(-932518950));

                // Convert.ToUInt32 throws on a non-numeric or out-of-range reply, and the finally
                // block still runs.
                string response = await cqr('\n', 1000);
                await cqp('\n');

                return Convert.ToUInt32(response);
            }
            finally
            {
                // The closing send is wrapped so an error here cannot replace the result or
                // exception from the try block.
                try
                {
                    await SendCommandAsync(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
        }

        internal override async Task cqo(string prefix, string command, bool isEnabled)
        {
            if (!Capabilities.SupportedCommands.Contains('f'))
                return;

            try
            {
                await SendCommandAsync(LiteralStrings.Get(-932519091));
                await cqp('f');
                await SendCommandAsync(LiteralStrings.Get(-932519040) + prefix + LiteralStrings.Get(-932516961));
                await SendCommandAsync(command);

                // The extra command is sent only when enabling, and nothing is sent in its place
                // when disabling.
                if (isEnabled)
                    await SendCommandAsync(LiteralStrings.Get(-932516482));

                await SendCommandAsync(LiteralStrings.Get(-932516490));
                // The reply packet is awaited but its contents are discarded.
                await ReadPacketAsync('\n', 0, 3000);
            }
            finally
            {
                try
                {
                    await SendCommandAsync(LiteralStrings.Get(-932519051));
                }
                catch
                {
                }
            }
        }

        #region Memory

        internal override async Task<uint> cxz()
        {
            return await fje(CommandCode.IBA_VERSION_ID);
        }

        internal override async Task<byte[]> cyo()
        {
            uint[] values = new uint[4];

            values[0] = await fje(CommandCode.BOOT_ID_1);
            values[1] = await fje(CommandCode.BOOT_ID_2);
            values[2] = await fje(CommandCode.BOOT_ID_3);
            values[3] = await fje(CommandCode.BOOT_ID_4);

            // Four uint values give 16 bytes, and BlockCopy keeps the machine's byte order, so on
            // a little-endian host values[0]=1 becomes 01 00 00 00.
            byte[] bytes = new byte[values.Length * 4];
            System.Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        #endregion

        internal override async Task cyr(float voltage)
        {
            __n085caf76665757266b807ef5(voltage);
            uint rawValue = (uint)Capabilities.DACAuxiliary.ToRaw(voltage, true);

            await fjc(CommandCode.PSTAT_I_SYNCH, rawValue);
        }
    }
}
