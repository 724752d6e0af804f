namespace CalnoRen.CalbeNia.Plot.Wrappers
{
    /// <summary>
    /// Specifies where the text is located relative to its origin.
    /// </summary>
    public enum TextAlignment
    {
        LeftToRight = 0,
        UpToDown = 1
    }
}
