/*
 * Plain option classes for the image viewer's scale bar, annotation spacing and alignment, and
 * annotation colours, each with defaults for a new instance.
 */
using System.Drawing;

namespace Nexus.Core.Shared.ViewersSettings.ImageViewer
{
    public class ScaleBarSettings
    {
        public bool Show { get; set; } = false;        
        /// <summary>
        /// FromArgb with three arguments sets alpha to 255, so the default colours are fully
        /// opaque.
        /// </summary>
        public Color Color { get; set; } = Color.FromArgb(254, 254, 254);        
        public ScaleBarPosition Position { get; set; } = ScaleBarPosition.BottomLeft;
    }
    
    public class AnnotationAlignment
    {
        /// <summary>
        /// A byte, so the spacing ranges from 0 to 255.
        /// </summary>
        public byte Spacing { get; set; } = 10;
        public HorizontalAlignment HorizontalAlignment { get; set; }        
        public VerticalAlignment VerticalAlignment { get; set; }        
    }
    
    public class AnnotationColor
    {
        public bool AutoContrast { get; set; } = false;
        public Color TextColor { get; set; } = Color.FromArgb(1, 1, 1);
        public Color BackgroundColor { get; set; } = Color.FromArgb(254, 254, 254);
    }
}
