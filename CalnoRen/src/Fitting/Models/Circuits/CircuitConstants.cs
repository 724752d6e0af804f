/*
 * Group kinds and connection states for circuit groups; each enum defaults to its zero member.
 */
namespace CalnoRen.Fitting.Models.Circuits
{
	public enum GroupTypes
	{
		ConnectorGroup = 0,
		ElementGroup = 1,
		ParallelGroup = 2
	}

	public enum StatConn
	{
		Unconnected = 0,
		Connected = 1
	}
}
