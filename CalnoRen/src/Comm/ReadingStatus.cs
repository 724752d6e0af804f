/*
 * Reading states; Unknown is -1, so an unset zero value reads as OK.
 */
namespace CalnoRen.Comm
{
	public enum ReadingStatus
	{
		Unknown = -1,
		OK = 0,
		Overload = 1,
		Underload = 2,
		OverloadWarning = 3
	}

}
