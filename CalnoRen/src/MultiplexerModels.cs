/*
 * Multiplexer models and methods; MuxMethod.None is -1, so an unset value reads as Sequentially.
 */
namespace CalnoRen
{
	public enum MuxModel
	{
		MUX8 = 0,
		MUX16 = 1,
		MUX8R2 = 2,
		PicoMUX16 = 3,
		PicoMUX256 = 4
	}

	public enum MuxMethod
	{
		Sequentially = 0,
		Alternatingly = 1,
		None = -1
	}
}
