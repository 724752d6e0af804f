/*
 * Carries what a chart export needs: panel settings, target folder and file name, resolution,
 * layout, file type and font size; unlike ExportChartParameters, it sets no defaults.
 */
using Nexus.Core.Shared.ViewersSettings;
using Nexus.Core.Shared.ViewersSettings.GraphViewerSettins;

namespace Nexus.Core.Shared.Export
{
    public class ExportChartDto
    {
        public PanelSettings ChartSettings { get; set; }
        public string FolderPath { get; set; }
        public string FileName { get; set; }
        public ChartQualityEnum Quality { get; set; }
        public LayoutEnum Layout { get; set; }
        public FileTypeEnum FileType { get; set; }
        public FontSize FontSize { get; set; }
    }
}
