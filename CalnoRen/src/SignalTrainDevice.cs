/*
 * Describes fixed device limits: ten supported current range ids, the potential bounds, a minimum
 * online interval and the potential DAC component, each returned as a constant or from a field set
 * at construction.
 */
using System.Diagnostics;

internal sealed class SignalTrainDevice : CalnoRen.Devices.SignalTrainCapabilities
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected int[] RangeIds = new int[10] { 128, 129, 130, 131, 132, 133, 134, 135, 136, 137 };

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly CalnoRen.Devices.AnalogComponent dacPotential = new CalnoRen.Devices.AnalogComponent(12, 3.8183f, -10f, 1f, true);

	public SignalTrainDevice()
	{
	}

	protected override int[] SupportedCurrentRangeIDs
	{
		get
		{
			// The field itself is returned, so every caller shares one array.
			int[] result = RangeIds;
			return result;
		}
	}

	public override float MinPotential => -1.7f;

	public override float MaxPotential => 2f;

	public override float MaxPotentialRange => 2.6f;

	public override float MinOnlineIntervalTime => 0.009999f;

	public override CalnoRen.Devices.AnalogComponent DACPotential
	{
		get
		{
			SignalTrainDevice obj = this;
			CalnoRen.Devices.AnalogComponent result = obj.dacPotential;
			return result;
		}
	}
}
