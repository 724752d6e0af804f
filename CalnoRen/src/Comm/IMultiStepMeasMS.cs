/*
 * Requires implementers to expose a readable and writable MeasuredStepStartIndex DataArray.
 */
using CalnoRen.Data;

namespace CalnoRen.Comm
{
	public interface IMultiStepMeasMS
	{
		DataArray MeasuredStepStartIndex { get; set; }
	}
}
