namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Represents a peak together with the curve it belongs to.
    /// </summary>
    internal interface IPeakWithCurve
    {
        /// <summary>
        /// Gets or sets the curve.
        /// </summary>
        CalnoRen.CalbeNia.Plot.CurveWithSettings Curve
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the peak.
        /// </summary>
        CalnoRen.Analysis.Peak Peak
        {
            get;
            set;
        }
    }
}
