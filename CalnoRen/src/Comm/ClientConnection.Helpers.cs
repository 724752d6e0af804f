using System;
using System.Text;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        /// <summary>Ends a message the connection passes to its listeners: a line end, as in the protocol.</summary>
        internal const string EOM = "\n";

        /// <summary>A sequential multiplexer measurement was started with no channel selected.</summary>
        public class NoMuxChannelsEnabled : Exception
        {
            public NoMuxChannelsEnabled(ClientConnection connection) : base("No multiplexer channel is enabled.") { }
        }

        /// <summary>Raised (async) when communication fails.</summary>
        private AsyncEventHandler OnCommErrorAsync;

        /// <summary>
        /// Reads length bytes of the system EEPROM from startAddress; each address holds a 16-bit
        /// word, low byte first.
        /// </summary>
        public byte[] ReadSystemEEPROM(int startAddress, int length)
        {
            var data = new byte[length];
            for (int i = 0; i < length; i += 2)
            {
                ushort word = ReadPS3EEPROM(startAddress + i / 2);
                data[i] = (byte)word;
                if (i + 1 < length) data[i + 1] = (byte)(word >> 8);
            }
            return data;
        }

        /// <summary>Writes bytes to the system EEPROM from startAddress, two bytes a word, low byte first.</summary>
        public void WriteSystemEEPROM(int startAddress, byte[] data)
        {
            for (int i = 0; i < data.Length; i += 2)
            {
                int word = data[i] | (i + 1 < data.Length ? data[i + 1] << 8 : 0);
                WriteToPS3EEPROM(startAddress + i / 2, (ushort)word);
            }
        }

        /// <summary>Analog inputs of the instrument by signal.</summary>
        public enum AnalogInSignal { E = 0 }

        internal Task<CommManager.DeviceState> GetStateAsync() => Task.FromResult(State);

        /// <summary>Sends a command while the instrument idles and returns its one-line reply.</summary>
        internal async Task<string> SubmitCommandWhenIdle(string command)
        {
            await WriteMessageAsync(command).ConfigureAwait(false);
            return await ReadLineAsync('\n', _timeOutInMilliSeconds).ConfigureAwait(false);
        }

        /// <summary>Drops a pending idle reply so the next one is read fresh.</summary>
        internal void InvalidateIdleState() => GetBuffer().Clear();

        /// <summary>The connection carries no power report of the instrument.</summary>
        internal PowerStatus GetPowerStatus() => PowerStatus.Unknown;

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

    /// <summary>The instrument does not know the command it was sent.</summary>
    public class UnknownCommandException : CommException
    {
        public UnknownCommandException() { }
        public UnknownCommandException(string message) : base(message) { }
    }

    /// <summary>Optional instrument features.</summary>
    internal enum DeviceFeatures
    {
        /// <summary>The potential is set through the 'd' command.</summary>
        DPotControl,
    }

    internal static class DeviceFeatureExtensions
    {
        /// <summary>Whether the instrument lists the remote command the feature is driven by.</summary>
        internal static bool HasFeature(this Devices.DeviceCapabilities capabilities, DeviceFeatures feature) =>
            feature == DeviceFeatures.DPotControl && (capabilities.SupportedRemoteCommands ?? string.Empty).IndexOf('d') != -1;
    }

    internal static class SupportedTechniquesExtensions
    {
        /// <summary>Short name of a MethodSCRIPT technique code (e.g. "CV", "EIS"), for the titles of its curves.</summary>
        internal static string GetString(this int[] supportedTechniques, Devices.MethodScriptDeviceCapabilities.DeviceCapabilityCode code) => code.ToString();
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
