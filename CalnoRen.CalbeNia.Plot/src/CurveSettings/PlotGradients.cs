namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Holds the different gradients available in the <see cref="PlotSettings"/>
    /// </summary>
    public enum PlotGradients
    {
        /// <summary>
        /// The background gradient
        /// </summary>
        BackgroundGradient = 0
    }
}
