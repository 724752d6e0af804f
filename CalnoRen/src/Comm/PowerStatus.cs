/*
 * Power states; an unset value is zero and so reads as Unknown.
 */
namespace CalnoRen.Comm
{
	public enum PowerStatus
	{
      Unknown = 0,
		Charging = 1,
		LowBattery = 2,
		Normal = 3,
	}
}
