using System;
using System.Diagnostics;

namespace CalnoRen.Plottables
{
    /// <summary>
    /// Arguments for the events
    /// </summary>
    public class CurveEventArgs : EventArgs
    {
        /// <summary>
        /// Hidden from the debugger view. It is assigned once in the constructor and never changes,
        /// so every handler sees the same curve.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Curve curve;

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveEventArgs(Curve Curve)
        {
            curve = Curve;
        }
        
        /// <summary>
        /// Retruns the curve associated with these event arguments
        /// </summary>
        public Curve GetCurve()
        {
            // Returns the same instance passed to the constructor, not a copy.
            return curve;
        }
    }
}
