/*
 * Tag variant that adds two 8-byte positions after the time; it is read when the header declares
 * PositionAndTime.
 */
using CyraVan.TiaParser.Enums;
using Generic = CyraVan.TiaParser.Models.Ser;

namespace CyraVan.TiaParser.Models.Ser.TagFormat;

internal class TimePositionTagFormat : TagFormatBase
{
    internal double PositionX { get; set; }
    internal double PositionY { get; set; }
    internal override TagType Type { get { return TagType.PositionAndTime; } }
}
