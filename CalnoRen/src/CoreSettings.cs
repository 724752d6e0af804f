/*
 * Holds one process-wide Assembly reference; it is null until some code assigns it.
 */
using System.Reflection;

namespace CalnoRen
{
	public static class CoreSettings
	{
		public static Assembly EntryAssembly;
	}
}
