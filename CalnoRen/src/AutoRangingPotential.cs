/*
 * Sets up automatic potential ranging. Each constructor fills the supported range list, using
 * every available potential range when none is given, and two of them also set the minimum,
 * maximum and starting range.
 */
using System.Collections.Generic;
using System.Linq;
namespace CalnoRen
{
    public sealed class AutoRangingPotential : RangingPotential
    {
        public AutoRangingPotential(List<PotentialRange> supportedRanges = null)
        {
            // ToList gives this instance its own new list built from the available ranges.
            this.SupportedPotentialRanges = supportedRanges == null ? PotentialRange.AvailablePotentialRanges.ToList<PotentialRange>() : supportedRanges;
        }

        public AutoRangingPotential(PotentialRange minRange, PotentialRange maxRange, PotentialRange startRange, List<PotentialRange> supportedRanges = null)
        {
            this.SupportedPotentialRanges = supportedRanges == null ? PotentialRange.AvailablePotentialRanges.ToList<PotentialRange>() : supportedRanges;
            this.MinimumPotentialRange = minRange;
            this.MaximumPotentialRange = maxRange;
            this.StartPotentialRange = startRange;
        }

        public AutoRangingPotential(PotentialRange minRange, PotentialRange maxRange, List<PotentialRange> supportedRanges = null)
        {
            this.SupportedPotentialRanges = supportedRanges == null ? PotentialRange.AvailablePotentialRanges.ToList<PotentialRange>() : supportedRanges;
            this.MinimumPotentialRange = minRange;
            this.MaximumPotentialRange = maxRange;
            // With no start range given, ranging starts at maxRange, the top of the allowed span.
            this.StartPotentialRange = maxRange;
        }
    }
}
