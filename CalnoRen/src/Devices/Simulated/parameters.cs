/*
 * String constants whose values equal their own names; because they are const, each caller gets a
 * copy of the value at build time.
 */
namespace CalnoRen.Devices.Simulated
{
	public static class parameters
	{
		public const string technique = "technique";
		public const string Econd = "Econd";
		public const string tCond = "tCond";
		public const string EDep = "EDep";
		public const string tDep = "tDep";
		public const string tEquil = "tEquil";
		public const string tInt = "tInt";
		public const string nPoints = "nPoints";
		public const string Ebegin = "Ebegin";
	}

}
