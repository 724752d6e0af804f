/*
 * Kinds of data arrays; most are numbered 0 to 37, with None at -1 and further members at 0x3FFF,
 * 0x4000 and 0x7FFF.
 */
namespace CalnoRen.Data
{
	public enum DataArrayType
	{
		None = -1,
		Time = 0,
		Potential = 1,
		Current =  2,
		Charge = 3,
		ExtraValue = 4,
		Frequency =  5,
		Phase =  6,
		ZRe =  7,
		ZIm =  8,
		Iac = 9,
		Z = 10,
		Y = 11,
		YRe = 12,
		YIm = 13,
		Cs = 14,
		CsRe = 15,
		CsIm = 16,
		nPointsAC = 0x3FFF,
		Index = 17,
		Admittance = 18,
		Concentration = 19,
		Signal = 20,
		Func = 21,
		Integral = 22,
		AuxInput = 23,
		BipotCurrent = 24,
		BipotPotential = 25,
		ReverseCurrent = 26,
		CEPotential = 27,
		DCCurrent = 28,
		ForwardCurrent = 29,
		PotentialExtraRE = 30,
		CurrentExtraWE = 31,
		InverseDerative_dtdE = 32,
		mEdc = 33,
		Eac = 34,
		MeasuredStepStartIndex = 35,
		miDC = 36,
		SE2vsXPotential = 37,
		realtintac = 0x4000,
		/// <summary>
		/// ymean has no number of its own, so it is realtintac plus one (0x4001), and debugtext
		/// follows as 0x4002.
		/// </summary>
		ymean,
		debugtext,
		Generic = 0x7FFF,
	}
}
