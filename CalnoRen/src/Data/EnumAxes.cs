/*
 * Axis identifiers 0, 1 and 2; an unset value reads as Xaxis.
 */
namespace CalnoRen.Data
{
	public enum EnumAxes
	{
		Xaxis = 0,
		Yaxis = 1,
		Zaxis = 2,
	}
}
