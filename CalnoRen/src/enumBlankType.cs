/*
 * Ways of handling a blank; an unset value reads as None.
 */
namespace CalnoRen
{
	public enum enumBlankType
	{
		None = 0,
		SeperateMeasurement = 1,
		SubstractiveStripping = 2,
	}
}
