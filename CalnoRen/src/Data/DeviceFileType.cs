/*
 * Two kinds of device file; an unset, zero value reads as Measurement.
 */
namespace CalnoRen.Data
{
	public enum DeviceFileType
	{
		Measurement = 0,
		Folder = 1,
	}
}
