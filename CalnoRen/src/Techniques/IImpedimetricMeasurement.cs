/*
 * Declares the contract for impedance measurements, with delegates that pass either one sine curve
 * or a named tuple of three curves, plus method, title, scope support and device type.
 */
namespace CalnoRen.Techniques
{
    public delegate void NewFreqCurveEventHandler(object sender, SineCurve c);
    public delegate void NewFreqCurvesEventHandler(object sender, (SineCurve zreal, SineCurve zimag, SineCurve frequeny) curves);

    public interface IImpedimetricMeasurement
    {
        bool SupportsScope { get; }
        Method Method { get; set; }
        string Title { get; set; }

        event NewFreqCurveEventHandler NewSineECurve;
        event NewFreqCurveEventHandler NewSineICurve;
        event NewFreqCurvesEventHandler NewSineCurves;

        Comm.enumDeviceType DeviceUsed { get; }
    }
}
