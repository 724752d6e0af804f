/*
 * Direction is either -1 or 1; no member is 0, so default(EnumDirection) matches no named member.
 */
namespace CalnoRen.Data
{
	public enum EnumDirection
	{
		Descending = -1,
		Ascending = 1,
	}
}
