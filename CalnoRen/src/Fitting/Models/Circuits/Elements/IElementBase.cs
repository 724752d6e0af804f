/*
 * Contract for one circuit element: its kind, connection state, name, symbol, ID and parent group.
 */
namespace CalnoRen.Fitting.Models.Circuits.Elements
{
	public interface IElementBase
	{
		ElementTypes ElementType { get; }
		ElementStat ElementStatus { get; set; }
		string Name { get; }
		string Symbol { get; }
		int ID { get; set; }
		ISubGroup GroupParent { get; set; }
	}
}
