/*
 * Video export options with defaults of 720p, the original layout, 1 x speed, MP4 and a medium
 * font; ExportChart starts false, and ChartPanelId and ChartPosition, which defaults to Right, go
 * with it.
 */
using Nexus.Core.Shared.ViewersSettings;
using System;

namespace Nexus.Core.Shared.Export
{
    public class ExportVideoParameters : ExportParametersBase
    {
        public VideoQualityEnum Quality { get; set; } = VideoQualityEnum.HD720p;
        public LayoutEnum Layout { get; set; } = LayoutEnum.Original;
        public PlaybackSpeedEnum PlaybackSpeed { get; set; } = PlaybackSpeedEnum.x1;
        public bool ShowPlaybackSpeedAnnotation { get; set; }
        public FileTypeEnum FileType { get; set; } = FileTypeEnum.mp4;
        public bool ExportChart { get; set; }
        public Guid ChartPanelId { get; set; }
        public PositionEnum ChartPosition { get; set; } = PositionEnum.Right;
        public FontSize AnnotationFontSize { get; set; } = FontSize.Medium;
    }
}
