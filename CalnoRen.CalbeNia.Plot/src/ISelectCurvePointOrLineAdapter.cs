namespace CalnoRen.CalbeNia.Plot
{
    using CalnoRen.Plottables;

    /// <summary>
    /// Represents an adapter which interfaces between a <see cref="CurvesGenerator" /> instance and an UI class.
    /// </summary>
    public interface ISelectCurvePointOrLineAdapter<T> where T : Plot.UIAdapter.PlotGeneratorUIAdapterBase<ICurvesGenerator>, Plot.UIAdapter.ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Gets or sets the index of the point selected.
        /// </summary>
        /// <value>
        /// The index of the point selected.
        /// </value>
        int PointSelectedIndex { get; set; }

        /// <summary>
        /// Sets the curves generator to associate with this plot adapter.
        /// </summary>
        /// <param name="curvesGenerator">The curves generator.</param>
        void SetCurvesGenerator(Plot.CurvesGenerator<T> curvesGenerator);

        /// <summary>
        /// Deselects the point.
        /// </summary>
        /// <param name="redraw">if set to <c>true</c> [redraw].</param>
        void DeselectPoint(bool redraw = true);

        /// <summary>
        /// Selects the point.
        /// </summary>
         void SelectPoint(int pointIndex, CurveWithSettings curve, bool secondaryYAxis = false);

        /// <summary>
        /// Selects the next available point.
        /// </summary>
        void SelectNextPoint();

        /// <summary>
        /// Selects the previous available point.
        /// </summary>
        void SelectPreviousPoint();

        /// <summary>
        /// Occurs when a curve point has been selected.
        /// </summary>
        event SelectCurvePointOrLineDefaultAdapter<T>.CurvePointSelectedEvent CurvePointSelected;

        /// <summary>
        /// Occurs when a curve point has been deselected.
        /// </summary>
        event SelectCurvePointOrLineDefaultAdapter<T>.CurvePointDeSelectedEvent CurvePointDeSelected;
    }
}
