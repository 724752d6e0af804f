namespace CalnoRen.Comm
{
    /// <summary>Whether the cell (the output to the electrodes) is switched on.</summary>
    public enum CellState
    {
        Off,
        On,
    }
}
