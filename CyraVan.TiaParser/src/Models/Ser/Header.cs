/*
 * Holds the fixed start of a series file as ReadHeader reads it, in file order, and keeps each raw
 * id next to the enum it maps to. OffsetArrayOffset is a long so that both the 4-byte Old layout
 * and the 8-byte New layout fit.
 */
using CyraVan.TiaParser.Enums;
using Generic = CyraVan.TiaParser.Models.Ser;

namespace CyraVan.TiaParser.Models.Ser;

internal class Header
{
    internal short ByteOrder { get; set; }
    internal short SeriesId { get; set; }
    internal short SeriesVersion { get; set; }
    internal FileVersion Version { get; set; }
    internal int DataTypeId { get; set; }
    internal DataType DataType { get; set; }
    internal int TagTypeId { get; set; }
    internal TagType TagType { get; set; }
    internal int TotalNumberElements { get; set; }
    internal int ValidNumberElements { get; set; }
    internal long OffsetArrayOffset { get; set; }
    internal int NumberDimensions { get; set; }

    /// <summary>
    /// Member-wise copy; every property is a value type, so the copy shares nothing with the
    /// original.
    /// </summary>
    internal Header Copy()
    {
        return new Header()
        {
            ByteOrder = this.ByteOrder,
            SeriesId = this.SeriesId,
            SeriesVersion = this.SeriesVersion,
            Version = this.Version,
            DataTypeId = this.DataTypeId,
            DataType = this.DataType,
            TagTypeId = this.TagTypeId,
            TagType = this.TagType,
            TotalNumberElements = this.TotalNumberElements,
            ValidNumberElements = this.ValidNumberElements,
            OffsetArrayOffset = this.OffsetArrayOffset,
            NumberDimensions = this.NumberDimensions
        };
    }
}
