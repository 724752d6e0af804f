/*
 * Holds the image viewer's saved settings: the optional selected signal, scale bar visibility,
 * colour and corner, and for annotations the selected Guids, alignment, spacing, auto-contrast,
 * colours and name display.
 */
using Nexus.Core.Shared.ViewersSettings.ImageViewer;
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Data.ApplicationState
{
    public class ImageViewerSettingsSaveState
    {
        public Guid? SelectedSignalId { get; set; }
        public bool ShowScalebar { get; set; }
        public string ScalebarColor { get; set; }
        public ScaleBarPosition ScalebarPosition { get; set; }
        public List<Guid> SelectedAnnotations { get; set; }
        public HorizontalAlignment AnnotationHorizontalAlignment { get; set; }
        public VerticalAlignment AnnotationVerticalAlignment { get; set; }
        /// <summary>
        /// Stored as a byte, so spacing ranges from 0 to 255.
        /// </summary>
        public byte AnnotationSpacing { get; set; }
        public bool AnnotationAutoContrast { get; set; }
        /// <summary>
        /// Colours are kept as strings.
        /// </summary>
        public string AnnotationTextColor { get; set; }
        public string AnnotationBackgroundColor { get; set; }
        public bool AnnotationShowName { get; set; }
    }
}
