using System;
using System.IO;
using System.Text;

namespace CalnoRen.Windows.Comm
{
    /// <summary>The bootloader refused a command (NAK).</summary>
    public class DeviceErrorException : Exception
    {
    }

    public partial class SAMBAUploader
    {
        /// <summary>
        /// Talks to the monitor over the stream: text commands through a writer that flushes each
        /// write; bufferSize is the applet's RAM batch size.
        /// </summary>
        public SAMBAUploader(Stream s, int bufferSize, bool supportsCrcCommand)
        {
            Stream = s;
            SR = new StreamReader(s, Encoding.ASCII);
            SW = new StreamWriter(s, Encoding.ASCII) { AutoFlush = true };
            BufferSize = bufferSize;
            SupportsCrcCommand = supportsCrcCommand;
            mVersionCmd = new byte[5];
            mCrcCmd = new byte[0];
        }
    }
}
