namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Represents an adapter which interfaces between a <see cref="CurvesGenerator{T}"/> instance and It's UI.
    /// </summary>
    public interface ICurvePointLabelAdapter<T> where T : Plot.UIAdapter.PlotGeneratorUIAdapterBase<ICurvesGenerator>, Plot.UIAdapter.ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Sets the curves generator to associate with this plot adapter.
        /// </summary>
        /// <param name="curvesGenerator">The curves generator.</param>
        void SetCurvesGenerator(Plot.CurvesGenerator<T> curvesGenerator);

        /// <summary>
        /// Adds the curve point label to the list of points to be drawn
        /// </summary>
        /// <param name="label">The curve with settings.</param>
        void AddCurvePointLabel(CalnoRen.CalbeNia.Plot.Marker label);

        /// <summary>
        /// Removes all curve point labels.
        /// </summary>
        void RemoveAllCurvePointLabels();

        /// <summary>
        /// Removes the curve point labels with the selected curve.
        /// </summary>
        /// <param name="curve">The curve.</param>
        void RemoveCurvePointLabelsByCurve(CalnoRen.CalbeNia.Plot.CurveWithSettings curve);

        /// <summary>
        /// Draws the given curve point label.
        /// </summary>
        /// <param name="label">The label to be drawn.</param>
        void DrawCurvePointLabel(CalnoRen.CalbeNia.Plot.Marker label);

        /// <summary>
        /// Draws the curve point labels.
        /// </summary>
        void DrawCurvePointLabels();
    }
}
