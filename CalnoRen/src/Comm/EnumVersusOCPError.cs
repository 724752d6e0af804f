/*
 * Three error codes numbered 0 to 2; an unset value reads as TooHigh, the zero member.
 */
namespace CalnoRen.Comm
{
	public enum EnumVersusOCPError
	{
		TooHigh = 0,
		TooLow = 1,
		InvalidMethod = 2,
	}
}
