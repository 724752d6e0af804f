/*
 * License features as combinable bits, so for example SDK|MethodScript is 0x05; the enum is marked
 * Obsolete.
 */
using System;

namespace CalnoRen.Devices
{

	[Flags]
	[Obsolete]
	public enum DeviceLicenseInfo
	{
		None = 0x0,
		SDK = 0x1,
		AnalyticalMode = 0x02,
		MethodScript = 0x04,
	}

}
