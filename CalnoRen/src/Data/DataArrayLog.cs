/*
 * Builds an array of base-10 logarithms of the absolute values of a source array. It fills from
 * the points already present, then follows the source's events until the source finishes. The unit
 * becomes a Log10Current when the source is in MicroAmpere and a Log10Unit otherwise.
 */
using System;
using System.Diagnostics;
using CalnoRen.Units;

namespace CalnoRen.Data;

public class DataArrayLog : DataArrayFunc, IDisposable
{
    internal DataArrayLog(DataArrayInfo info) : base(info) { }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DataArray _sourceArray;

    /// <summary>
    /// Returns the same object that was passed to the base constructor as the source.
    /// </summary>
    public DataArray OrgDataArray => _sourceArray;

    private DataArrayLog(DataArray sourceArray, Unit newUnit) : base(sourceArray, newUnit)
    {
        string text = sourceArray.Description;
        _sourceArray = sourceArray;
        // The description keeps a trailing space, so a source described as "Current" gives "Log
        // Current ".
        Description = "Log " + text + " ";
        FillArray();
        if (!sourceArray.IsFinished)
        {
            sourceArray.NewDataAdded += OnSourceDataAdded;
            sourceArray.Finished += OnSourceFinished;
        }
        else
        {
            Finish();
        }
    }

    public static DataArray GetDataArrayLog(DataArray sourceArray)
    {
        Unit unit = sourceArray.Unit;
        bool flag = sourceArray.Unit is MicroAmpere;
        if (flag)
        {
            unit = new Log10Current(sourceArray.Unit, 1000f);
        }
        else
        {
            unit = new Log10Unit(unit);
        }
        DataArray result = new DataArrayLog(sourceArray, unit);
        return result;
    }

    private void OnSourceFinished(DataArray source)
    {
        Finish();
    }

    private void OnSourceDataAdded(object sender, ArrayDataAddedEventArgs e)
    {
        // New points are computed at the event's own indices and reported together as one batch.
        for (int i = 0; i < e.Count; i++)
        {
            AddNewDataPoint(e.StartIndex + i);
        }
        OnFuncDataAdded(e.StartIndex, e.Count);
    }

    protected override void FillArray()
    {
        int count = _sourceArray.Count;
        for (int i = 0; i < count; i++)
        {
            AddNewDataPoint(i);
        }
    }

    protected override void AddNewDataPoint(int index)
    {
        IDataValue dataValue = _sourceArray[index];
        // The sign is dropped, so -250 and 250 both give about 2.398. Zero gives negative
        // infinity, which is replaced by -6, while NaN stays NaN.
        double num = Math.Log10(Math.Abs(dataValue.Value));
        if (double.IsNegativeInfinity(num))
        {
            num = -6.0;
        }
        Add(new GenericValue(num));
    }

    public override void Dispose()
    {
        if (_sourceArray != null && !_sourceArray.IsFinished)
        {
            _sourceArray.NewDataAdded -= OnSourceDataAdded;
            _sourceArray.Finished -= OnSourceFinished;
        }
        base.Dispose();
    }
}
