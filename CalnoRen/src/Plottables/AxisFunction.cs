/*
 * Axis transforms; an unset value reads as Normal.
 */
namespace CalnoRen.Plottables
{
	public enum AxisFunction
	{
		Normal = 0,
		Derivative = 1,
		Log = 2,
		Power = 3,
		SecondDerivative = 4,
		Integral = 5,
		Anson = 6,
		Cottrell = 7,
	}
}
