namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Represents a plot generator which draws curves.
    /// </summary>
    public interface ICurvesGenerator : IPlotGenerator
    {
        /// <summary>
        /// Redraws the whole plot.
        /// </summary>
        void RedrawPlot();
    }
}
