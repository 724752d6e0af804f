/*
 * Decides from DeviceCapabilities whether a measurement counts as fast.
 */
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    public interface IFastMeasurement
    {
        bool IsFastMeasurement(DeviceCapabilities capab);
    }
}
