/*
 * Mode result; Undefinited when no Mode value starts with TEM or STEM.
 */
namespace CyraVan.TiaParser.Models.Emi;

internal enum FileType
{
    TEM,
    STEM,
    Undefinited,
}
