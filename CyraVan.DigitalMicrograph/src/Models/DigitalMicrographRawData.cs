
namespace CyraVan.DigitalMicrograph.Models
{
    /// <summary>
    /// Values for one image read from a file. Offsets and sizes are unsigned 64-bit numbers.
    /// </summary>
    internal class DigitalMicrographRawData
    {
        public string RawDateTime { get; set; }
        /// <summary>
        /// Only code in this assembly can set it. It stays null until assigned.
        /// </summary>
        public TimeSpan? TimeToAdd { get; internal set; }
        public double FrameDuration { get; internal set; }
        /// <summary>
        /// A byte, so frame indexes are limited to 0–255.
        /// </summary>
        public byte FrameIndex { get; internal set; }

        /// <summary>
        /// recursion tag value.
        /// </summary>
        public DigitalDataStructureType StructureType { get; set; } = DigitalDataStructureType.NotDefined;

        /// <summary>
        /// parameter name.
        /// </summary>
        public string? ParameterName { get; set; }

        /// <summary>
        /// Stays Guid.Empty until assigned.
        /// </summary>
        public Guid SignalId { get; set; }

        public Guid ImageId { get; set; }

        /// <summary>
        /// Stack name is the folder name at master file.
        /// </summary>
        public string SignalName { get; set; }

        /// <summary>
        /// Image bit depth( 1=16 bit integers  2=32 bit real 3=complex image data pair 6=unsigned 8 bit image data) .
        /// </summary>
        public byte Depth { get; set; }

        /// <summary>
        /// Image Data Type.
        /// </summary>
        public byte DataType { get; set; }

        /// <summary>
        /// Color LUT.
        /// </summary>
        public byte[]? CLUT { get; set; }

        /// <summary>
        /// Offset Position of Lut length and depth in HI file.
        /// </summary>
        public ulong CLUTOffSet { get; set; }

        /// <summary>
        /// Lut length and depth.
        /// </summary>
        public ulong CLUTSize { get; set; }

        /// <summary>
        /// returns x dimension of image.
        /// </summary>
        public ulong XDimension { get; set; }

        /// <summary>
        /// returns y dimensions of the image.
        /// </summary>
        public ulong YDimension { get; set; }

        /// <summary>
        /// Returns the Pixel x-size.
        /// </summary>
        public double PixelSizeX { get; set; } = 0.0;

        /// <summary>
        /// Returns the Pixel Y-size.
        /// </summary>
        public double PixelSizeY { get; set; } = 0.0;

        /// <summary>
        /// Returns the Pixel x-size units
        /// </summary>
        public string? PixelUnitX { get; set; }

        /// <summary>
        /// Returns the Pixel y-size units.
        /// </summary>
        public string? PixelUnitY { get; set; }

        /// <summary>
        /// Offset Position of raw image data in HI file.
        /// </summary>
        public ulong ImageOffSet { get; set; }
        /// <summary>
        /// Size of raw image data  in HI file.
        /// </summary>
        public ulong ImageSize { get; set; }

        /// <summary>
        /// Full path for hi file with slice number.
        /// </summary>
        public string? DataFilePath { get; set; }
        /// <summary>
        /// Same nullable pair as DigitalMicrographImageSettings. Null means no estimate has been
        /// stored.
        /// </summary>
        public double? EstimatedMaxTrimPercentage { get; set; }
        public double? EstimatedMinTrimPercentage { get; set; }

    }
}
