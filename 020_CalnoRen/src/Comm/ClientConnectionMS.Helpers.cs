using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS
    {
        /// <summary>Prefix of a register command; a register write is answered by an empty line.</summary>
        protected const string LineBreak = "";
        /// <summary>Terminator of a command line.</summary>
        protected const string NewLine = "\n";

        /// <summary>Which buffer a line is read from: the connection's own (BuffA) or a fresh read buffer (BuffB).</summary>
        protected enum ReturnBuffer { BuffA, BuffB }

        /// <summary>Reads up to the character from the buffer given, else from the connection's buffer.</summary>
        protected Task<string> ReadLineAsync(char character, Buffer Buffer = null, ReturnBuffer PrevBuffer = ReturnBuffer.BuffA, long DefTimeOut = -1)
            => ReadLineAsync(character, DefTimeOut < 0 ? _timeOutInMilliSeconds : DefTimeOut, true, Buffer);
    }
}
