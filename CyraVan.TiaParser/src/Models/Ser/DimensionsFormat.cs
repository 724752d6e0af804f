/*
 * One dimension record from the series header; the two length fields are the byte counts of the
 * description and units text that follow them.
 */
namespace CyraVan.TiaParser.Models.Ser;

public class DimensionsFormat
{
    internal int DimensionSize { get; set; }
    internal double CalibrationOffset { get; set; }
    internal double CalibrationDelta { get; set; }
    internal int CalibrationElement { get; set; }
    internal int DescriptionLength { get; set; }
    internal string Description { get; set; }
    internal int UnitsLength { get; set; }
    internal string Units { get; set; }
}
