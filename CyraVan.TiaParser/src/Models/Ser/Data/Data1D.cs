/*
 * One 1D element; ArrayBytes[i, j] is byte j of value i.
 */
using CyraVan.TiaParser.Enums;

namespace CyraVan.TiaParser.Models.Ser.Data;

internal class Data1D : DataBase
{
    internal byte[,] ArrayBytes { get; set; }
    internal override DataType Type { get { return CyraVan.TiaParser.Enums.DataType.T_1D; } }
}
