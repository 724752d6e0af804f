using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Class that communicates with a PS4 using the text based communication protocol
    /// </summary>
    public partial class ClientConnectionPS4 : ClientConnection
    {
        /// <summary>
        /// Types of connected cell types
        /// </summary>
        public enum CellType : int
        {
            CT_EXTERNAL = 0,
            CT_TEST_SENSOR_LOAD_0 = 1,
            CT_TEST_SENSOR_LOAD_1 = 2,
            CT_TEST_SENSOR_LOAD_2 = 3,
            CT_TEST_SENSOR_LOAD_3 = 4,
            CT_UNDEF = 0xFF
        }

        /// <summary>
        /// Types of connected modules
        /// </summary>
        [FlagsAttribute]
        public enum ModuleType : int
        {
            MT_NONE = 0,
            MT_BIPOT = 0x1,
            MT_IR = 0x2,
            /// <summary>
            /// MT_BIPOT_IR is the combination of MT_BIPOT and MT_IR, matching the Flags layout.
            /// </summary>
            MT_BIPOT_IR = 0x3,
            MT_NOT_SET = 0xffff
        }

        /// <returns>The requested <see cref="DeviceFile" /> on success</returns>
        public override async Task<DeviceFile> FileDownload(string filename)
        {
            DeviceFile file = new DeviceFile(string.Empty, string.Empty, 0, false);

            // Without the 'f' capability no command is sent and an empty file with no directory,
            // name or content is returned.
            if(!Capabilities.SupportedCommands.Contains('f'))
            {
                return file;
            }

            string fname, fdir = Path.GetDirectoryName(filename); //directory
            string content = null;

            try
            {
                await SendCommandAsync(LiteralStrings.Get(-932519091));
                await GetResponseAsync('f', 0);
                await SendCommandAsync(LiteralStrings.Get(-932519154) + filename + LiteralStrings.Get(-932516961));

                fname = (await cqr('\n', 3000)); //Read file name and size

                file = new DeviceFile(fdir, fname, 0, false);

                // The read timeout grows with the file size: 3000 ms plus one ms per 10 bytes, so
                // a 50000-byte file allows 8000 ms. Size is the one DeviceFile parsed from the
                // reply line's ';' fields (0 when the line has fewer than four).
                content = await ReadResponseAsync('\x1C', (int)(3000 + file.Size / (ulong)10), true); //Read file content

                file.Content = content;
                // Content is cleared right after it is handed to the file.
                content = null;

                await GetResponseAsync('\n', 0); //wait for done

                fname = null;
            }
            finally
            {
                try
                {
                    // The closing command is sent even when the download throws, and its own
                    // failure is swallowed so the original exception is what propagates.
                    await SendCommandAsync(LiteralStrings.Get(-932519051));
                }
                catch { }
            }
            return file;
        }


        private async Task SendCommandAsync(uint argument)
        {
            await fjc(CommandCode.fjk, argument);
        }
    }
}
