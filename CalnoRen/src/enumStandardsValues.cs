/*
 * Numbered 1 and 2; zero, the default value, names no member.
 */
namespace CalnoRen
{
	public enum enumStandardsValues
	{
		ConcentrationsAddedToSample = 1,
		VolumesAddedToCell = 2
	}
}
