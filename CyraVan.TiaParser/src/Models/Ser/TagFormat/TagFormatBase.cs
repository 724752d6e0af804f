/*
 * Common part of a per-element tag: the id read from the file and a 32-bit time value.
 */
using CyraVan.TiaParser.Enums;
using Generic = CyraVan.TiaParser.Models.Ser;

namespace CyraVan.TiaParser.Models.Ser.TagFormat;

internal abstract class TagFormatBase
{
    internal short TypeId { get; set; }
    internal int UnixTimeSeconds { get; set; }
    internal abstract TagType Type { get; }
}
