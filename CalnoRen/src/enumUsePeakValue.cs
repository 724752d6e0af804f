/*
 * Peak measures numbered 0 to 2; an unset value reads as PeakHeight.
 */
namespace CalnoRen
{
	public enum enumUsePeakValue
	{
		PeakHeight=0,
		PeakArea=1,
		PeakSumSlopes=2,
	}
}
