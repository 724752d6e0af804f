/*
 * Extra values as a bit mask, with each member taking one bit from 0x01 to 0x8000, plus an older
 * enum that uses plain numbers.
 */
using System;

namespace CalnoRen
{
    [Flags]
	public enum ExtraValueMask
	{
		None = 0x00,
        CurrentExtraWE = 0x01, // = 1
		PotentialExtraRE = 0x02, // = 2
        BipotWE = 0x04, // = 4
		PolyStatWE = 0x08, // = 8
		AuxInput = 0x10, // = 16
		Forward = 0x20,  // = 32
		Reverse = 0x40,    // = 64
        /// <summary>
        /// IForwardReverse is Forward|Reverse (0x20|0x40 = 0x60), so a HasFlag test for it is true
        /// only when both bits are set.
        /// </summary>
        IForwardReverse = 0x60,
        DCcurrent = 0x80,  // = 128
        CEPotential = 0x0100, // = 256
        BipotPotential = 0x0200, // = 512
        DualEIS = 0x0400, // = 1024
        WEvsCEPotential = 0x0800, // = 2048 
        REvsGNDPotential = 0x1000, // = 4096 
        SE2vsXPotential = 0x2000, // = 8192
        Temperature = 0x4000, // = 16384
        BoardTemperature = 0x8000, // = 32768
	}

	/// <summary>
	/// Plain sequential-style numbers rather than bits, so its values cannot be combined the way
	/// ExtraValueMask values can.
	/// </summary>
	public enum EnumExtraValueOld
	{
		None = 0,
		Current = 1,
		Potential = 2,
		WE2 = 3,
		AuxInput = 4,
		Reverse = 6,
		PolyStatWE = 7,
		DCcurrent = 8,
        CEPotential = 9,
	}
}
