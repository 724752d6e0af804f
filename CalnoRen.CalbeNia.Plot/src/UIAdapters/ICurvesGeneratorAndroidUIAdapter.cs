namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    using CalnoRen.Plottables;

    /// <summary>
    /// Represents an adapter which interfaces between a <see cref="CurvesGenerator{T}"/> instance and an UI class. In this case Android.
    /// </summary>
    public interface ICurvesGeneratorAndroidUIAdapter : Plot.UIAdapters.IPlotGeneratorAndroidUIAdapter, Plot.UIAdapter.ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Gets or sets the direct canvas width height factor.
        /// </summary>
        /// <value>
        /// The direct canvas width height factor.
        /// </value>
        float DirectCanvasWidthHeightFactor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the new x axis bottom scale factor, bypassing any minimal distance restrictions.
        /// </summary>
        double NewXAxisBottomScaleFactor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the new y axis left scale factor, bypassing any minimal distance restrictions.
        /// </summary>
        double NewYAxisLeftScaleFactor
        {
            get;
            set;
        }
    }
}
