namespace CalnoRen.Plottables
{
    /// <summary>
    /// Curve event handler.
    /// </summary>
    public delegate void CurveEventHandler(object sender, CurveEventArgs e);
}
