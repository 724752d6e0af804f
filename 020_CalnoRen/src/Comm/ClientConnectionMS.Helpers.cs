using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS
    {
        /// <summary>Prefix of a register command; a register write is answered by an empty line.</summary>
        protected const string LineBreak = "";
        /// <summary>Terminator of a command line.</summary>
        protected const string NewLine = "\n";

        /// <summary>The multiplexer did not answer as an MUX8R2 in protocol mode.</summary>
        public class Mux8R2NotFoundException : System.Exception
        {
            public Mux8R2NotFoundException() : base("No MUX8R2 multiplexer found.") { }
        }

        /// <summary>Reads bytes from a string of hex digits, two digits a byte.</summary>
        private sealed class HexByteReader
        {
            public string HexString { get; set; } = string.Empty;
            public byte ReadByte(int index) => System.Convert.ToByte(HexString.Substring(index, 2), 16);
        }

        /// <summary>Which buffer a line is read from: the connection's own (BuffA) or a fresh read buffer (BuffB).</summary>
        protected enum ReturnBuffer { BuffA, BuffB }

        /// <summary>Reads up to the character from the buffer given, else from the connection's buffer.</summary>
        protected Task<string> ReadLineAsync(char character, Buffer Buffer = null, ReturnBuffer PrevBuffer = ReturnBuffer.BuffA, long DefTimeOut = -1)
            => ReadLineAsync(character, DefTimeOut < 0 ? _timeOutInMilliSeconds : DefTimeOut, true, Buffer);
    }
}
