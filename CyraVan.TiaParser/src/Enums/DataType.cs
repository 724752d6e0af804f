/*
 * Element layout taken from the series header; Unknown is the default value and ReadHeader never
 * produces it.
 */
namespace CyraVan.TiaParser.Enums;

internal enum DataType
{
    Unknown,
    T_1D,
    T_2D,
}
