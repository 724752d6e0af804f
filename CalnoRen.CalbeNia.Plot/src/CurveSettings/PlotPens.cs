namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Holds the different pens available in the <see cref="PlotSettings"/>
    /// </summary>
    public enum PlotPens
    {
        /// <summary>
        /// Default pen setting.
        /// </summary>
        Default = 0,
        /// <summary>
        /// The pen used to draw the zoom boxes.
        /// </summary>
        PenZoomBox,
        /// <summary>
        /// The pen used to draw the selection line.
        /// </summary>
        PenSelectionLine,
        /// <summary>
        /// The pen used to draw the grid lines.
        /// </summary>
        PenGridLine,
        /// <summary>
        /// The pen used to draw the secondary axis grid lines.
        /// </summary>
        PenGridLineSecondaryAxis,
        /// <summary>
        /// The pen used to draw the ticker lines.
        /// </summary>
        PenTickerLine,
        /// <summary>
        /// Represents none of the above
        /// </summary>
        None
    }
}
