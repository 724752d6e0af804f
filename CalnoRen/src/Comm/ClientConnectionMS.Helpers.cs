using System.Linq;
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

        /// <summary>Text of the error when the instrument has no storage.</summary>
        private const string NoStorageAvailable = "The instrument has no storage.";

        /// <summary>Raised when the connection to the instrument is set up.</summary>
        public event AsyncEventHandler Connected;

        private bool _abortMeasurement;

        /// <summary>Sends the cell settings (mode, ranges, potential or current, cell on/off) to the instrument.</summary>
        private async Task ApplyCellSettingsAsync()
        {
            PGStatScript MS = new PGStatScript(DeviceCapabilities, PGStatMode, IsCellOn, GetCurrentRange(), GetPotentialRange(), LastPotentialSet, LastCurrentSet * GetCurrentRange().Factor * 1e-6f, Bandwidth, PGStatChannel, IsBipotOn, BiPotMode, BiPotCurrentRange, GetBipotPotentialValue());
            await StartSetterMethodScriptAsync(MS.ToString(), _timeOutInMilliSeconds);
            DisableIdleWhileCellOff(false);
            SetterSent = true;
        }

        /// <summary>The whole numbers in a reply, in order.</summary>
        private int[] ParseIntArray(string response) =>
            System.Text.RegularExpressions.Regex.Matches(response ?? string.Empty, @"-?\d+")
                .Select(m => int.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Register words: the first four bytes (big endian) and the next four.</summary>
        private static void ParseRegVal(ref uint value, byte[] data)
        {
            if (data != null && data.Length >= 4) value = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(data);
        }

        private static void ParseOpti(ref uint value, byte[] data)
        {
            if (data != null && data.Length >= 8) value = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(new System.ArraySegment<byte>(data, 4, 4));
        }

        protected Task<string> ReadLineAsync(char character, ReturnBuffer PrevBuffer, long DefTimeOut)
            => ReadLineAsync(character, DefTimeOut, true, null);

        /// <summary>Reads from the start character up to the terminator.</summary>
        protected Task<string> ReadLineAsync(char start, char terminator, long timeout, Buffer buffer, ReturnBuffer PrevBuffer)
            => ReadResponseWithTimeoutAsync(start, terminator, timeout, true, buffer, true);

        /// <summary>Reads up to the character from the buffer given, else from the connection's buffer.</summary>
        protected Task<string> ReadLineAsync(char character, Buffer Buffer = null, ReturnBuffer PrevBuffer = ReturnBuffer.BuffA, long DefTimeOut = -1)
            => ReadLineAsync(character, DefTimeOut < 0 ? _timeOutInMilliSeconds : DefTimeOut, true, Buffer);
    }
}
