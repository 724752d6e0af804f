/*
 * Adds Y calibration and height to the base; ArrayBytes holds all pixels as raw bytes, with rows
 * flipped so the last row in the file comes first.
 */
using CyraVan.TiaParser.Enums;

namespace CyraVan.TiaParser.Models.Ser.Data;

internal class Data2D : DataBase
{
    internal override DataType Type { get { return CyraVan.TiaParser.Enums.DataType.T_2D; } }
    internal double CalibrationOffsetY { get; set; }
    internal double CalibrationDeltaY { get; set; }
    internal int CalibrationElementY { get; set; }
    internal int ArraySizeY { get; set; }
    internal byte[] ArrayBytes { get; set; }    
}
