/*
 * Numbered from 1, so an unset, zero value is not a named member.
 */
namespace CalnoRen
{
	public enum enumDetermination
	{
		StandardAddition = 1,
		Calibration = 2
	}
}
