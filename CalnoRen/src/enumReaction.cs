/*
 * Starts at 1; default(enumReaction) is 0, which no member names.
 */
namespace CalnoRen
{
	public enum enumReaction
	{
		Reduction = 1,
		Oxidation = 2
	}
}
