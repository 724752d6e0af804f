using System;

namespace CalnoRen.Comm
{
    /// <summary>Cell state and current-range bits of the cell byte of the older command set (bit n for CR_hexn).</summary>
    [Flags]
    public enum CellFlags : byte
    {
        Celloff = 0,
        Cellon = 1 << 0,
        NoI = 1 << 1,
        CR_hex4 = 1 << 4,
        CR_hex5 = 1 << 5,
        CR_hex6 = 1 << 6,
    }
}
