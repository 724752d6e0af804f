/*
 * Chart export options on top of the folder and file name, defaulting to 720p, the original
 * layout, PNG and a medium font.
 */
using Nexus.Core.Shared.ViewersSettings;

namespace Nexus.Core.Shared.Export
{
    public class ExportChartParameters : ExportParametersBase
    {
        public ChartQualityEnum Quality { get; set; } = ChartQualityEnum.Q_720;
        public LayoutEnum Layout { get; set; } = LayoutEnum.Original;
        public FileTypeEnum FileType { get; set; } = FileTypeEnum.png;
        public FontSize FontSize { get; set; } = FontSize.Medium;
    }
}
