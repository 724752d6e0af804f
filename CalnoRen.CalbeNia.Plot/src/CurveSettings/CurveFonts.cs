namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Holds the different Fonts available in the <see cref="CurveSettings" />
    /// </summary>
    public enum CurveFonts
    {
        /// <summary>
        /// The font for the peak labels.
        /// </summary>
        PeakLabelFont=0,
        /// <summary>
        /// The font for the titles.
        /// </summary>
        TitleFont,
        /// <summary>
        /// Represents none of the above
        /// </summary>
        None // needs to be last
    }
}
