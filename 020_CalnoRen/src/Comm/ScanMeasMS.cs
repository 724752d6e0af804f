using CalnoRen.Comm;
using CalnoRen.Data;

namespace CalnoRen.Comm
{
	public abstract class ScanMeasMS : CommMeasurementMS
	{
		/// <summary>
		/// Scan direction.
		/// </summary>
		protected int _dir;
	}
}
