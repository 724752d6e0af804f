/*
 * Declares one call that estimates a minimum duration from device capabilities.
 */
using CalnoRen.Devices;
namespace CalnoRen.Techniques
{
    public interface ILevelStepOverhead
    {
        float GetMinimumEstimatedDurationWithOverhead(DeviceCapabilities capabilities);
    }
}
