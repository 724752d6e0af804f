/*
 * Reports which DualEISModes the implementer supports, as a read-only value.
 */
using CalnoRen.Techniques.Impedance;

namespace CalnoRen.Devices
{
	public interface IDualEISCapabilities
	{
		DualEISModes SupportedDualEisModes { get; }
    }
}
