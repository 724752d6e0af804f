/*
 * Lists measurement kinds, mixing roles such as blank, sample and standards with EIS plot kinds
 * and voltammetry techniques; values run 0 to 17.
 */
namespace CalnoRen
{
	public enum MeasType
	{
		New = 0,
		Overlay = 1,
		Blank = 2,
		Sample = 3,
		Standard_1 = 4,
		Standard_2 = 5,
		Standard_3 = 6,
		Standard_4 = 7,
		EISnyquist = 8,
		EISbode = 9,
		EISnyBode = 10,
		EISMoott = 11,
		EISnyMoott = 12,
		SquareWaveVoltammetry = 13,
		DifferentialPulseVoltammetry = 14,
		CyclicVoltammetry = 15,
		LinearSweepVoltammetry = 16,
		StrippingChronoPotentiometry = 17
	}
}
