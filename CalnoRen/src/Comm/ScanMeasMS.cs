/*
 * Abstract base for scan measurements: it adds only a protected scan-direction field, and each
 * constructor forwards its arguments unchanged to CommMeasurementMS.
 */
using CalnoRen.Comm;
using CalnoRen.Data;

namespace CalnoRen.Comm
{
	public abstract class ScanMeasMS : CommMeasurementMS
	{
	    protected ScanMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, bool needsProcessing) : base(conn, method, channel, measType, measBuff, needsProcessing) { }
	    /// <summary>
	    /// This overload also takes an init flag and a TaskBarrier.
	    /// </summary>
	    protected ScanMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, bool init, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, init, measBuff, barrier) { }

		/// <summary>
		/// Scan direction.
		/// </summary>
		protected int _dir;
	}
}
