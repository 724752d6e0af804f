using System;
using System.Text;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        /// <summary>
        /// Reads the reply to a command sent before: the packet that starts with code and holds
        /// length characters after it.
        /// </summary>
        protected Task<string> GetResponseAsync(char code = 's', int length = 0, long timeout = -1, bool throwTimeoutExceptions = true)
            => ReadPacketWithTimeoutAsync(code, length, timeout < 0 ? _timeOutInMilliSeconds : timeout, throwTimeoutExceptions, null);

        /// <summary>Reads the reply to a command sent before, from code up to the terminator.</summary>
        protected Task<string> GetResponseAsync(char code, char terminator, bool throwTimeoutExceptions)
            => ReadResponseAsync(code, terminator, throwTimeoutExceptions);
    }

    internal static class ProtocolTextExtensions
    {
        /// <summary>
        /// Replaces "#hh" escapes (two hex digits) by the ASCII character they stand for; other
        /// text is returned unchanged.
        /// </summary>
        internal static string HashtagToAscii(this string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('#') < 0)
                return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '#' && i + 2 < text.Length &&
                    Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    sb.Append((char)Convert.ToInt32(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    sb.Append(text[i]);
            }
            return sb.ToString();
        }
    }
}
