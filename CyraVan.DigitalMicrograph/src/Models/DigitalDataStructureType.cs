/*
 * Lists record structure kinds, with NotDefined as the default value.
 */
namespace CyraVan.DigitalMicrograph.Models
{
    internal enum DigitalDataStructureType
    {
        NotDefined,
        Raw,
        Folder,
        InSitu
    }
}
