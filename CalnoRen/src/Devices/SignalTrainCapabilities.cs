using System.Collections.Generic;
using System.Linq;

namespace CalnoRen.Devices
{
    /// <summary>
    /// Limits of one signal train (PGStat mode) of a MethodSCRIPT instrument: its potential window,
    /// potential DAC, fastest online interval and the current ranges it can use.
    /// </summary>
    public abstract class SignalTrainCapabilities
    {
        protected abstract int[] SupportedCurrentRangeIDs { get; }
        public abstract float MinPotential { get; }
        public abstract float MaxPotential { get; }
        public virtual float MaxPotentialRange => MaxPotential - MinPotential;
        public abstract float MinOnlineIntervalTime { get; }
        public abstract AnalogComponent DACPotential { get; }

        /// <summary>
        /// The instrument's ranges (keyed by range id) that this signal train supports, in id order.
        /// </summary>
        public List<CurrentRange> GetSupportedCurrentRanges(Dictionary<int, CurrentRange> availableRanges) =>
            SupportedCurrentRangeIDs.Where(availableRanges.ContainsKey).Select(id => availableRanges[id]).ToList();
    }
}
