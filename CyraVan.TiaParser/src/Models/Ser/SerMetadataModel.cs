/*
 * Everything ReadMetadata collects before any data is read: the header, one DimensionsFormat per
 * declared dimension, and the data and tag offset arrays, each TotalNumberElements long.
 */
using CyraVan.TiaParser.Models.Ser;
using Generic = CyraVan.TiaParser.Models.Ser;

namespace CyraVan.TiaParser.Models.Ser;

internal class SerMetadataModel
{
    internal SerMetadataModel()
    {
        DimensionsFormat = new List<DimensionsFormat>();
    }

    internal Header Header { get; set; }
    internal List<DimensionsFormat> DimensionsFormat { get; set; }
    internal long[] DataOffset;
    internal long[] TagOffset;
}
