namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Control characters that plot texts carry: a line break inside a subscript label, and the
    /// plain line break it is measured as.
    /// </summary>
    public static class CharsExtension
    {
        public const int Return = '\n';
        public const int SubscriptReturn = '\u2028';
    }
}
