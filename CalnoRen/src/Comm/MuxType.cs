/*
 * Defines the mux types as integer codes, with None at -1 and the others numbered from zero.
 */
namespace CalnoRen.Comm
{
	public enum MuxType
	{
		None = -1,
		AuxAddress = 0,
		Protocol = 1,
		MUX_8R2 = 2,
    }
}
