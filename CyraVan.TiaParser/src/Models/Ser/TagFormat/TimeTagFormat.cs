/*
 * Tag variant with only the id and the time, matching a TimeOnly header.
 */
using CyraVan.TiaParser.Enums;

namespace CyraVan.TiaParser.Models.Ser.TagFormat;

internal class TimeTagFormat : TagFormatBase
{
    internal override TagType Type { get { return TagType.TimeOnly; } }
}
