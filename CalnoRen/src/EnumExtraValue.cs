namespace CalnoRen
{
	public enum EnumExtraValue
	{
		None = 0,
		Current = 1,
		Potential = 2,
		WE2 = 3,
		AuxInput = 4,
		Reverse = 6,
		PolyStatWE = 7,
		DCcurrent = 8,
		CEPotential = 9
	}
}
