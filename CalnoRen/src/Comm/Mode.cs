/*
 * Operating modes, with -1 for a mode not yet known.
 */
namespace CalnoRen.Comm
{
	public enum Mode
	{
		Undetermined = -1,
		Galvanostatic = 0,
		Potentiostatic = 1
	}
}
