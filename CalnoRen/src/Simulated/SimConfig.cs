/*
 * Holds a public list of CommandResponse items, which is null until assigned.
 */
using System.Collections.Generic;

namespace CalnoRen.Simulated
{
	public class SimConfig
	{
		public IList<CommandResponse> CommandResponses;
	}
}
