/*
 * Timing states; an unset value is zero and so reads as Unknown.
 */
namespace CalnoRen.Comm
{
	public enum TimingStatus
	{
		Unknown=0,
		OK=1,
		OverStep=2
	}	
}
