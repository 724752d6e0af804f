/*
 * Picks the capabilities object for an instrument from its firmware version string.
 * Device.FindDeviceType classifies the string, and the switch maps each device type to a
 * capabilities class, with several types sharing one class.
 */
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    /// <summary>The capabilities object of the instrument a firmware version string names.</summary>
    internal static class GetDeviceCapabilities
    {
        internal static DeviceCapabilities GetCapabilities(string versionString, Device device)
        {
            // The whole decision rests on FindDeviceType; the switch only groups its results. For
            // example, all four bootloader types get the same EmStat4BLCapabilities.
            switch (Device.FindDeviceType(versionString))
            {
                case enumDeviceType.EmStatPico:
                case enumDeviceType.EmStatPicoSim:
                case enumDeviceType.SensitWearable:
                    return new EmStatPicoCapabilities();
                case enumDeviceType.EmStat4LR:
                    return new EmStat4LRCapabilities();
                case enumDeviceType.EmStat4HR:
                    return new EmStat4HRCapabilities();
                case enumDeviceType.EmStat4Bootloader:
                case enumDeviceType.EmStatPicoBootLoader:
                case enumDeviceType.SensitWearableBootloader:
                case enumDeviceType.NexusBootloader:
                    return new EmStat4BLCapabilities();
                case enumDeviceType.CalnoRen4:
                    return new CalnoRen4Capabilities();
                case enumDeviceType.CalnoRen3:
                    // The device argument is used only here; every other case builds its object
                    // from the type alone.
                    return new CalnoRen3Capabilities(device);
                case enumDeviceType.EmStat3:
                case enumDeviceType.EmStat3P:
                    return new Emstat3Capabilities();
                case enumDeviceType.EmStat3BP:
                    return new Emstat3BPCapabilities();
                case enumDeviceType.EmStat1:
                case enumDeviceType.EmStat2:
                case enumDeviceType.EmStat2BP:
                    return new EmstatCapabilities();
                // Any device type not listed above falls back to DefaultCapabilities instead of
                // failing, so a new type needs its own case to get a specific class.
                default:
                    return new DefaultCapabilities();
            }
        }
    }
}
