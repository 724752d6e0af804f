/*
 * Shared X calibration, size and raw element type code (1 to 8) for one data element; Type tells
 * whether the object is a Data1D or a Data2D.
 */
using CyraVan.TiaParser.Enums;

namespace CyraVan.TiaParser.Models.Ser.Data;

internal abstract class DataBase
{
    internal double CalibrationOffsetX { get; set; }
    internal double CalibrationDeltaX { get; set; }
    internal int CalibrationElementX { get; set; }
    internal byte DataType { get; set; }
    internal int ArraySizeX { get; set; }
    internal abstract DataType Type { get; }    
}
