namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Holds the different colors available in the <see cref="PlotSettings" />
    /// </summary>
    public enum PlotColors
    {
        /// <summary>
        /// The default plot color that should be used when no other color is valid.
        /// </summary>
        Default=0,
        /// <summary>
        /// The background color of the plot canvas.
        /// </summary>
        BackgroundColor,
        /// <summary>
        /// The color of the active axis label.
        /// </summary>
        ActiveAxisLabelColor,
        /// <summary>
        /// The color of the inactive axis label.
        /// </summary>
        InActiveAxisLabelColor,
        /// <summary>
        /// The color of a warning sign.
        /// </summary>
        WarningColor,
        /// <summary>
        /// The color of the plot origin lines.
        /// </summary>
        ShowOriginsColor,
        /// <summary>
        /// The gradient color 1.
        /// </summary>
        GradientColor1,
        /// <summary>
        /// The gradient color 2.
        /// </summary>
        GradientColor2,
        /// <summary>
        /// Represents the color of the grid lines.
        /// </summary>
        GridLineColor,
        /// <summary>
        /// Represents none of the above
        /// </summary>
        None // needs to be last
    }
}
