/*
 * Gathers the saved workspace, image viewer settings, per-chart settings keyed by Guid, timeline
 * state and an optional series colour index into one object.
 */
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Data.ApplicationState
{
    public class ApplicationState
    {
        public WorkspaceSavingState WorkspaceState { get; set; }
        public ImageViewerSettingsSaveState ImageViewerSettings { get; set; }
        public Dictionary<Guid, ChartsSettingsSaveState> ChartsSettings { get; set; }
        public TimelineSavedState Timeline { get; set; }
        public int? SeriesColorIndex { get; set; }
    }
}
