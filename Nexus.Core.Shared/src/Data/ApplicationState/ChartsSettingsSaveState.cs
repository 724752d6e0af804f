/*
 * Holds one chart's saved settings: chart and X axis titles, time unit, moving-window flag and
 * visible time, whether each axis starts from zero, cycle splitting, legend type, the displayed Y
 * axes and the Guids of the selected signals.
 */
using Nexus.Core.Data;
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Data.ApplicationState
{
    public class ChartsSettingsSaveState
    {
        public string Title { get; set; }
        public string XAxesTitle { get; set; }
        public TimeUnit TimeUnit { get; set; }
        public bool MovingWindow { get; set; }
        public long VisibleTime { get; set; }
        public bool Axis1FromZero { get; set; }
        public bool Axis2FromZero { get; set; }
        public bool SplitCycles { get; set; }
        public string LegendType { get; set; }

        public string DisplayedYAxis1 { get; set; }
        public string DisplayedYAxis2 { get; set; }
        public List<Guid> SelectedSignals { get; set; }
    }
}
