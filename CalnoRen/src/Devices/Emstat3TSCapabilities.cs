using System.Collections.Generic;
using System.Diagnostics;

namespace CalnoRen.Devices
{
    /*
     * Class representing the capabilities of the EmStat3 Terminal Series.
     */
    public class Emstat3TSCapabilities : Emstat3Capabilities
    {
        public Emstat3TSCapabilities()
            : base()
        { }

        public override string ToString()
        {
            // Display name of the model.
            return "EmStat3 TS";
        }

        /// <summary>
        /// Built once per instance with the eight ranges this model supports, from 1 nA to 2500 uA;
        /// SupportedRanges returns this list itself, not a copy.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        List<CurrentRange> iupackCurrentRanges = CurrentRange.GetRanges(new CurrentRanges[] { CurrentRanges.cr1nA, CurrentRanges.cr10nA, CurrentRanges.cr100nA, CurrentRanges.cr1uA, CurrentRanges.cr10uA, CurrentRanges.cr100uA, CurrentRanges.cr250uA, CurrentRanges.cr2500uA });

        /// <summary>
        /// Overriden property containing the subset of current ranges supported by the TS devices
        /// </summary>
        public sealed override List<CurrentRange> SupportedRanges
        {
            get { return iupackCurrentRanges; }
            // A derived class can swap in its own list, but it cannot override SupportedRanges,
            // because the property is sealed.
            protected set { iupackCurrentRanges = value; }
        }
    }
}
