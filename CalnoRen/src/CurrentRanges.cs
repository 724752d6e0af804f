/*
 * Current range identifiers with explicit numbers that do not follow range size; for example,
 * cr2uA is 10 while cr100mA is 9.
 */
namespace CalnoRen
{
	public enum CurrentRanges
	{
		cr100pA = 0,
		cr1nA = 1,
		cr10nA = 2,
		cr100nA = 3,
		cr1uA = 4,
		cr10uA = 5,
		cr100uA = 6,
		cr1mA = 7,
		cr10mA = 8,
		cr100mA = 9,
		cr2uA = 10,
		cr4uA = 11,
		cr8uA = 12,
		cr16uA = 13,
		cr32uA  = 14,
		cr63uA = 26,
		cr125uA = 17,
		cr250uA = 18,
		cr500uA = 19,
		cr5mA = 20,
		cr6uA = 21,
		cr13uA = 22,
		cr25uA = 23,
		cr50uA = 24,
		cr200uA = 25,
		cr1mA_shunt = 27,
		cr10mA_shunt = 28,
		cr100mA_shunt = 29,
		cr1A = 30,
		cr2500uA = 31,
		cr5A = 32,
		cr10A = 33,
	}
}
