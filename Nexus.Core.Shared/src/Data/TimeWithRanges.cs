using System;

namespace Nexus.Core.Shared.Data
{
    /// <summary>
    /// Cannot change after construction. Either end may be null.
    /// </summary>
    public class TimeRange
    {
        public DateTime? Start { get; private set; }
        public DateTime? End { get; private set; }

        public TimeRange(DateTime? start = null, DateTime? end = null)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>
    /// Unlike TimeRange, every member is settable. The parameterless constructor leaves CurrentTime
    /// at DateTime.MinValue.
    /// </summary>
    public class TimeWithRanges
    {
        /// <summary>
        /// Current position of Timeline
        /// </summary>
        public DateTime CurrentTime { get; set; }

        /// <summary>
        /// Start of time range for an experiment data. Is only filled if the Dataset is selected in the minimap
        /// </summary>
        public DateTime? Start { get; set; }

        /// <summary>
        /// End of time range for an experiment data. Is only filled if the Dataset is selected in the minimap
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// Nothing checks that start precedes end or that current lies between them.
        /// </summary>
        public TimeWithRanges(DateTime current, DateTime? start, DateTime? end)
        {
            CurrentTime = current;
            this.Start = start;
            this.End = end;
        }

        public TimeWithRanges()
        {
        }
    }
}
