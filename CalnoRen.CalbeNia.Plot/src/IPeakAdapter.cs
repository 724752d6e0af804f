namespace CalnoRen.CalbeNia.Plot
{
    using CalnoRen.Plottables;
    using System.Collections.Concurrent;
    using System.Drawing;

    /// <summary>
    /// Represents an adapter which interfaces between a <see cref="CurvesGenerator"/> instance and It's UI.
    /// </summary>
    public interface IPeakAdapter<T> where T : Plot.UIAdapter.PlotGeneratorUIAdapterBase<ICurvesGenerator>, Plot.UIAdapter.ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Gets or sets the selected peak.
        /// </summary>
        /// <value>
        /// The selected peak.
        /// </value>
        PeakWithSettings SelectedPeak
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the curves generator to associate with this plot adapter.
        /// </summary>
        /// <param name="curvesGenerator">The curves generator.</param>
        void SetCurvesGenerator(Plot.CurvesGenerator<T> curvesGenerator);

        /// <summary>
        /// Draws the peaks on the canvas.
        /// </summary>
        /// <param name="curve"></param>
        void DrawPeaks(CurveWithSettings curve);

        /// <summary>
        /// Draws the peak and level labels.
        /// </summary>
        void DrawPeakAndLevelLabels();

        /// <summary>
        /// Determines whether a specified mouse position is a peak label
        /// </summary>
        /// <param name="point"></param>
        /// <param name="peak"></param>
        bool IsPeakLabelClicked(PointF point, ref PeakWithSettings peak);

        /// <summary>
        /// Selects the peak.
        /// </summary>
        void SelectPeak(PeakWithSettings peak);

        /// <summary>
        /// Deselects the peak.
        /// </summary>
        /// <param name="redraw">if set to <c>true</c> [redraw].</param>
        void DeselectPeak(bool redraw = true);

        /// <summary>
        /// Occurs when a peak label has been selected.
        /// </summary>
        event CalnoRen.CalbeNia.Plot.PeakDefaultAdapter<T>.PeakLabelSelectedEvent PeakLabelSelected;

        /// <summary>
        /// Occurs when a peak label has been deselected.
        /// </summary>
        event CalnoRen.CalbeNia.Plot.PeakDefaultAdapter<T>.PeakLabelDeselectedEvent PeakLabelDeselected;

        /// <summary>
        /// Gets the peaks count.
        /// </summary>
        /// <value>
        /// The peaks count.
        /// </value>
        int PeaksCount
        {
            get;
        }
    }
}
