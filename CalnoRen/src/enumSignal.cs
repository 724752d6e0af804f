/*
 * Starts at 1; an unset, zero value matches neither member.
 */
namespace CalnoRen
{
	public enum enumSignal
	{
		DC_Current = 1,
		Peak = 2
	}
}
