/*
 * Holds the fields read for one data array, such as type, label, unit, values, count, scale, sign
 * and offset, through plain getters and setters, and chooses the reader for its JSON values.
 * GetParser resolves the final type from the stored type, count and first index and writes it back
 * into the data type field. It then builds a value parser that is kept for later calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.Data;
using CalnoRen.Units;

internal sealed class DataArrayInfo
{
    /// <summary>
    /// Every field starts null and stays null until its setter is called, so readers must treat
    /// null as "not given".
    /// </summary>
    private string dataType = null;
    private int? firstIndex = default(int?);
    private string label = null;
    private Unit unit = null;
    private List<IDataValue> values = null;
    private string format = null;
    private int? count = default(int?);
    private float? scale = default(float?);
    private bool? isSigned = default(bool?);
    private float? offset = default(float?);
    private DataArray.JsonValueParser parser = null;

    public DataArrayInfo()
    {
    }

    public string GetDataType()
    {
        return dataType;
    }

    public void SetDataType(string value)
    {
        dataType = value;
    }

    public int? GetFirstIndex()
    {
        return firstIndex;
    }

    public void SetFirstIndex(int? value)
    {
        firstIndex = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public Unit GetUnit()
    {
        return unit;
    }

    public void SetUnit(Unit value)
    {
        unit = value;
    }

    public List<IDataValue> GetValues()
    {
        return values;
    }

    public void SetValues(List<IDataValue> value)
    {
        values = value;
    }

    public string GetFormat()
    {
        return format;
    }

    public void SetFormat(string value)
    {
        format = value;
    }

    public int? GetCount()
    {
        return count;
    }

    public void SetCount(int? value)
    {
        count = value;
    }

    public float? GetScale()
    {
        return scale;
    }

    public void SetScale(float? value)
    {
        scale = value;
    }

    public bool? GetIsSigned()
    {
        return isSigned;
    }

    public void SetIsSigned(bool? value)
    {
        isSigned = value;
    }

    public float? GetOffset()
    {
        return offset;
    }

    public void SetOffset(float? value)
    {
        offset = value;
    }

    public DataArray.JsonValueParser GetParser()
    {
        // The parser is created only once, so changing the data type or count after the first call
        // does not change the parser returned.
        if (parser != null)
            return parser;

        // As a side effect this overwrites the stored data type with the resolved one, so
        // GetDataType returns the resolved type after this call.
        SetDataType(DataArray.DataArrayTypeFromJsonBag(GetDataType(), GetCount(), GetFirstIndex()));
        string type = GetDataType();

        // Two resolved types get the voltage and current readers, and any other type, including
        // null, falls back to the generic reader.
        if (type == StringTable.Get(-932523658))
        {
            parser = DataArray.JsonValueParser.Factory(new Func<JsonReader, Task<IDataValue>>(DataArray.ReadVoltageValueAsync));
        }
        else if (type == StringTable.Get(-932523748))
        {
            parser = DataArray.JsonValueParser.Factory(new Func<JsonReader, Task<IDataValue>>(DataArray.ReadCurrentValueAsync));
        }
        else
        {
            parser = DataArray.JsonValueParser.Factory(new Func<JsonReader, Task<IDataValue>>(DataArray.ReadGenericValueAsync));
        }
        return parser;
    }
}
