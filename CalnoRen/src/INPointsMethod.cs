using System.Linq;
using CalnoRen.Devices;

namespace CalnoRen
{
    /// <summary>
    /// Additional methods for a measurement technique.
    /// </summary>
    public interface INPointsMethod
    {
        /// <summary>
        /// Number of points for this method read from the scans and internal fields, or after <see cref="GetNPoints(DeviceCapabilities)"/> has been called.
        /// For example, in AC voltammetry, the number of points per AC amplitude.
        /// </summary>
        int nPoints { get; }

        /// <summary>
        /// Number of points for this method taken into account device specific metadata.
        /// For example, in AC voltammetry, the number of potential steps taking into account the measurement bandwidth of the device.
        /// </summary>
        int GetNPoints(DeviceCapabilities capabilities);
    }

}
