/*
 * Still image export options; Quality, Layout and FileType have no initializer, so they start at
 * their zero values: Undefined, Undefined and Png.
 */
using Nexus.Core.Shared.ViewersSettings;

namespace Nexus.Core.Shared.Export
{
    public class ExportImage2DParameters : ExportParametersBase
    {
        public VideoQualityEnum Quality { get; set; }
        public LayoutEnum Layout { get; set; }
        public FileImageFormat FileType { get; set; }
        public FontSize AnnotationFontSize { get; set; } = FontSize.Medium; 
    }
}
