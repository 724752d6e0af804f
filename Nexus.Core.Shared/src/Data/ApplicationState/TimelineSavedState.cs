/*
 * Stores the timeline's current time and range plus the Guids of the signals drawn on it.
 */
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Data.ApplicationState
{
    public class TimelineSavedState
    {
        public TimeWithRanges CurrentTimeWithRange { get; set; }

        public List<Guid> DrawedSignals { get; set; }
    }
}
