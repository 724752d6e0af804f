/*
 * Pins a ranging potential to one range: the maximum, minimum and start ranges all read and write
 * the same PotentialRange, so setting any of them moves all three together.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen
{
    public class FixedPotentialRange : RangingPotential
    {
        public FixedPotentialRange(PotentialRange pr, List<PotentialRange> supportedRanges = null)
        {
            // A null list falls back to a new list copied from every available range, while a
            // supplied list is kept as given.
            SupportedPotentialRanges = supportedRanges == null ? PotentialRange.AvailablePotentialRanges.ToList() : supportedRanges;
            PotentialRange = pr;
        }

        public FixedPotentialRange()
        {
            // With no arguments, the 1V range is both the only supported range and the current
            // one.
            SupportedPotentialRanges = new List<PotentialRange> { new PotentialRange(PotentialRanges.pr1V) };
            PotentialRange = new PotentialRange(PotentialRanges.pr1V);
        }

        public override PotentialRange MaximumPotentialRange
        {
            get
            {
                var pr = PotentialRange;
                return pr;
            }
            set
            {
                PotentialRange = value;
            }
        }

        public override PotentialRange MinimumPotentialRange
        {
            get
            {
                var pr = PotentialRange;
                return pr;
            }
            set
            {
                PotentialRange = value;
            }
        }

        public override PotentialRange StartPotentialRange
        {
            get
            {
                var pr = PotentialRange;
                return pr;
            }
            set
            {
                PotentialRange = value;
            }
        }
    }
}
