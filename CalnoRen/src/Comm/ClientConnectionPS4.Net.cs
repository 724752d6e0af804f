namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4
    {
        /// <summary>Command letters of the CalnoRen4 protocol; each reply starts with the same letter.</summary>
        internal static class Net
        {
            internal const string Bitstring = "C";
            internal const string BitstringSupportedCommands = "B";
            internal const string EEPWr = "E";
            internal const string EEPRd = "e";
            internal const string EEPCalcCRC = "k";
            internal const string EEPReloadData = "r";
            internal const string RegWr = "s";
            internal const string RegRd = "g";
            internal const string CellOffset = "c";
            internal const string CorrectionMatrix = "L";
            internal const string Reset = "!";
        }

        /// <summary>Modules fitted to a CalnoRen4 (bits of the module type register).</summary>
        [System.Flags]
        private enum ModuleType
        {
            MT_NONE = 0,
            MT_IR = 1 << 0,
            MT_BIPOT = 1 << 1,
            MT_NOT_SET = unchecked((int)0xFFFFFFFF),
        }

        /// <summary>Formats of the hex fields of a command: register/address byte, 16-bit and 32-bit values.</summary>
        private const string STR_FORMAT_HEX = "X2";
        private const string STR_FORMAT_HEX4 = "X4";
        private const string STR_FORMAT_HEX8 = "X8";
    }
}
