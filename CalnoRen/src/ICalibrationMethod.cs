/*
 * Contract that turns a Curve into a float signal.
 */
using CalnoRen.Plottables;

namespace CalnoRen
{
	public interface ICalibrationMethod
	{
		float CalculateSignal(Curve c);
	}
}
