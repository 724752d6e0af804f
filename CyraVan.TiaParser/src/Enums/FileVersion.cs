/*
 * Series header version; New files store offsets as 8 bytes, Old files as 4.
 */
namespace CyraVan.TiaParser.Enums;

internal enum FileVersion
{
    Unknown,
    Old,
    New,
}
