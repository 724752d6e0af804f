namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Holds the different pens available in the <see cref="CurveSettings" />
    /// </summary>
    public enum CurvePens
    {
        /// <summary>
        /// Represents the pen which is used to draw the curve lines
        /// </summary>
        PenCurveLines = 0,
        /// <summary>
        /// Represents the pen which is used to draw the level lines
        /// </summary>
        PenLevelLines,
        /// <summary>
        /// Represents the pen which is used to draw polygons with
        /// </summary>
        PolygonPen,
        /// <summary>
        /// Represents none of the above
        /// </summary>
        None // needs to be last
    }
}
