/*
 * Names the DigitalMicrograph file format versions; NotDefined is the default value.
 */
namespace CyraVan.DigitalMicrograph.Enums
{
    public enum DMFileVersion
    {
        NotDefined,
        DM3,
        DM4,
    }
}
