/*
 * Holds a Peak together with a CurveWithSettings in two settable properties; the constructor
 * stores both exactly as given, with no null checks.
 */
using CalnoRen.Analysis;
using CalnoRen.Plottables;

namespace CalnoRen.CalbeNia.Plot
{
    public class PeakWithSettings
    {
        public PeakWithSettings(CurveWithSettings curve, Peak peak)
        {
            Curve = curve;
            Peak = peak;
        }

        CurveWithSettings _curve;
        Peak _peak;
        public CurveWithSettings Curve { get => _curve; set => _curve = value; }
        public Peak Peak { get => _peak; set => _peak = value; }
    }
}
