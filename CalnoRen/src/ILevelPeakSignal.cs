/*
 * Exposes a settable enumSignal choice.
 */
namespace CalnoRen
{
	public interface ILevelPeakSignal
	{
		enumSignal Signal { get; set; } 
	}
}
