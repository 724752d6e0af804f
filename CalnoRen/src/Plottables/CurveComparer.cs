using System.Collections.Generic;

namespace CalnoRen.Plottables
{
    /// <summary>
    /// Compares curves from mux experiments by the used channel
    /// </summary>
    public class CurveComparer : IComparer<Curve>
    {
        /// <summary>
        /// Orders curves by ascending mux channel; a negative result places x before y, so lower
        /// channels come first.
        /// </summary>
        public int Compare(Curve x, Curve y)
        {
            return x.MuxChannel - y.MuxChannel;
        }
    }
}
