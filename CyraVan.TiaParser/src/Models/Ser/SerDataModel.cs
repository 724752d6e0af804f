/*
 * Results of one ReadDataByIndex call: both lists start empty and get one entry each for a valid
 * index, or stay empty otherwise.
 */
using CyraVan.TiaParser.Models.Ser.Data;
using CyraVan.TiaParser.Models.Ser.TagFormat;
using Generic = CyraVan.TiaParser.Models.Ser;

namespace CyraVan.TiaParser.Models.Ser;

internal class SerDataModel
{
    internal SerDataModel()
    {
        Data = new List<DataBase>();
        Tags = new List<TagFormatBase>();
    }

    internal List<DataBase> Data { get; set; }
    internal List<TagFormatBase> Tags { get; set; }
}
