/*
 * Declares applied current settings for a potentiometric technique, with plain and Silent variants
 * for setting the range, and calls that pick a compatible range or bandwidth from device
 * capabilities.
 */
namespace CalnoRen.Techniques
{
    public interface IPotentiometric
    {
        CurrentRange AppliedCurrentRange { get; set; }
        void SetAppliedCurrentRangeSilent(CurrentRange range);

        float Current { get; set; }
        float GEquilibrationTime { get; set; }

        /// <summary>
        /// Nullable, so an implementation can hold no original range.
        /// </summary>
        CurrentRanges? OriginalAppliedCurrentRange { get; set; }

        void SetCompatibleAppliedRange(Devices.DeviceCapabilities capabilities);
        void SetCompatibleAppliedRangeSilent(Devices.DeviceCapabilities capabilities);

        float GetBandwidth(Devices.DeviceCapabilities capabilities);
    }
}
