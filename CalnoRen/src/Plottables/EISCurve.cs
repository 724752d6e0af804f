using System.Diagnostics;

namespace CalnoRen.Plottables
{
    public class EISCurve : Curve
    {
        /// <summary>
        /// -1 means no frequency index has been set yet; only code in this assembly can assign one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Freq = -1;

        public EISCurve(CalnoRen.Data.DataArray xDataArray, CalnoRen.Data.DataArray yDataArray, string title, bool finish) : base(xDataArray, yDataArray, title, finish)
        {
        }

        /// <summary>
        /// Get the frequency index that this curve corresponds with
        /// </summary>
        public int iFreq
        {
            get
            {
                return _Freq;
            }
        }

        /// <summary>
        /// Sets the frequency index that this curve corresponds with
        /// </summary>
        internal void SetFrequency(int iFreq)
        {
            // The value is stored without range checking, so callers must pass a valid frequency
            // index.
            _Freq = iFreq;
        }
    }
}
