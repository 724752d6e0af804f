/*
 * Kind of tag stored for each element, chosen by the header's tag type id.
 */
namespace CyraVan.TiaParser.Enums;

internal enum TagType
{
    Unknown,
    TimeOnly,
    PositionAndTime,
}
