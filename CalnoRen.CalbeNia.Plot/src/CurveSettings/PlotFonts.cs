namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Holds the different Fonts available in the <see cref="PlotSettings"/>
    /// </summary>
    public enum PlotFonts
    {
        /// <summary>
        /// Default font setting.
        /// </summary>
        Default = 0,
        /// <summary>
        /// The font for the axis label.
        /// </summary>
        AxisLabelsFont,
        /// <summary>
        /// The font for the axis label when active.
        /// </summary>
        AxisLabelsFontActive,
        /// <summary>
        /// The font for the axis values.
        /// </summary>
        AxisValuesFont,
        /// <summary>
        /// Represents none of the above
        /// </summary>
        None,

        // The names the app reads the fonts under, joined to the fonts above.
        Normal = Default,
        LabelFont = AxisLabelsFont,
        AxisLabelFont = AxisLabelsFont,
        ValuesText = AxisValuesFont
    }
}
