namespace CalnoRen.CalbeNia.Plot.UXElements
{
    /// <summary>
    /// Colour components of the plot as hex strings: alpha, the grey of default lines and tickers,
    /// and the background (red and blue share one value).
    /// </summary>
    public static class Configuration
    {
        public const string AlphaHex = "FF";
        public const string DefaultComponentHex = "00";
        public const string BackgroundRedBlueHex = "FF";
        public const string BackgroundGreenHex = "FF";
    }
}
