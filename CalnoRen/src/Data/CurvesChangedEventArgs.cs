using System;

namespace CalnoRen.Data
{
    /// <summary>
    /// Event data listing the curves whose change raised the event.
    /// </summary>
    public class CurvesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the constructor's array itself, not a copy; readonly fixes the reference, not its
        /// elements.
        /// </summary>
        public readonly CalnoRen.Plottables.Curve[] ChangedCurves;

        public CurvesChangedEventArgs(CalnoRen.Plottables.Curve[] curves)
        {
            ChangedCurves = curves;
        }
    }
}
