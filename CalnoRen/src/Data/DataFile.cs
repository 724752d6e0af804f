using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using CalnoRen.Analysis;
using CalnoRen.Data;

namespace CalnoRen.Data
{
    /// <summary>
    /// Event handler for curve added/removed events.
    /// </summary>
    public delegate void CurveHandler(object sender, CurvesChangedEventArgs e);

    /// <summary>
    /// Event handler for measurement added/removed/cleared events on <see cref="DataFolder"/>.
    /// </summary>
	public delegate void MeasurementHandler(object sender, MeasurementsChangedEventArgs e);

    /// <summary>
    /// Event handler for peak found events.
    /// </summary>
	public delegate void PeakDetectHandler(object sender, PeakDetectEventArgs e);

    /// <summary>
    /// Event handler for level find events.
    /// </summary>
	public delegate void LevelDetectHandler(object sender, LevelDetectEventArgs e);

    /// <summary>
    /// Information about how to color a curve loaded in a session. 
    /// </summary>
    public enum LoadCurveColorAssignement
    {
        /// <summary>
        /// Colors are loaded from file if available (preferred).
        /// </summary>
        Default,
        /// <summary>
        /// Colors are always loaded from file. If no color is defined, the default is used.
        /// </summary>
        Force,
        /// <summary>
        /// Colors are always ignored, the next default color is used.
        /// </summary>
        Ignore
    }
}
