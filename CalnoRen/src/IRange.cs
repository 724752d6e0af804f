/*
 * Range contract with a text description and a float factor.
 */
namespace CalnoRen
{
	public interface IRange
	{
		string Description { get; }
		float Factor { get; }
	}
}
