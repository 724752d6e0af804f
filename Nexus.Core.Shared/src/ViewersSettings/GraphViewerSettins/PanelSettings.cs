/*
 * Settings for one graph panel: its title, the signals plotted on it, the visible time span, the
 * time unit and the axis and legend options.
 */
using Nexus.Core.Data;
using Nexus.Core.Shared.Data;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.ViewersSettings.GraphViewerSettins
{
    public class PanelSettings
    {
        /// <summary>
        /// A new panel gets this title until it is renamed.
        /// </summary>
        public string Title { get; set; } = "New graph";
        public string XAxesTitle { get; set; }
        /// <summary>
        /// This list and DrawedSignals start empty rather than null, so a new panel can be
        /// enumerated without null checks.
        /// </summary>
        public List<SettingsPlotParametersObject> Signals { get; set; } = new List<SettingsPlotParametersObject>();
        public long VisibleTime { get; set; } = 60;
        public TimeUnit TimeUnit { get; set; }
        public bool MovingWindow { get; set; }
        public bool Axis1FromZero { get; set; }
        public bool Axis2FromZero { get; set; }
        public bool SplitCycles { get; set; }
        public string LegendType { get; set; }
        public List<Guid> DrawedSignals { get; set; } = new List<Guid>();
        public string DisplayedYAxis1 { get; set; }
        public string DisplayedYAxis2 { get; set; }
    }
}
