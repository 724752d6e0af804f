using System;

namespace CalnoRen.Comm
{
    /// <summary>Current-range bits of the cell byte of the older command set (bit n for CR_hexn).</summary>
    [Flags]
    public enum CellFlags : byte
    {
        CR_hex4 = 1 << 4,
        CR_hex5 = 1 << 5,
        CR_hex6 = 1 << 6,
    }
}
