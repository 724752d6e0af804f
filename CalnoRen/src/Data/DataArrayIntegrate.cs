/*
 * Builds a running trapezoidal integral of a y array over an x array, starting from 0. Entry i is
 * entry i-1 plus (y[i] + y[i-1]) / 2 × (x[i] - x[i-1]). It follows y's events and computes only up
 * to the shorter of the two arrays. AddSegment gathers area from segments outside the arrays in
 * _pendingArea. The next computed point adds that area plus the trapezoid from the segment's last
 * y to the current y, then clears it to NaN.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CalnoRen.DataFiles;
using CalnoRen.Units;
using Bag = CalnoRen.DataFiles.JsonBag;

namespace CalnoRen.Data;

public class DataArrayIntegrate : DataArrayFunc
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DataArray _arrayX;

    protected readonly DataArray _arrayY;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _lastStep;

    /// <summary>
    /// NaN means there is no pending area; AddSegment sets it and AddNewDataPoint resets it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _pendingArea = double.NaN;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _lastY = double.NaN;

    internal DataArrayIntegrate()
        : base(string.Empty, null, DataArrayType.Integral)
    {
    }

    public DataArrayIntegrate(Bag bag, Version coreVersion)
        : base(bag, coreVersion)
    {
    }

    internal DataArrayIntegrate(DataArrayInfo info)
        : base(info)
    {
    }

    public DataArrayIntegrate(DataArray arrayX, DataArray arrayY, Unit unit)
        : base(arrayY, unit)
    {
        _arrayX = arrayX;
        _arrayY = arrayY;
        FillArray();
        if (!arrayY.IsFinished)
        {
            arrayY.NewDataAdded += OnSourceDataAdded;
            arrayY.Finished += OnSourceFinished;
        }
        else
        {
            Finish();
        }
    }

    /// <summary>
    /// Unlike the public constructor, this one does not call FillArray, so points already in the
    /// sources are picked up only when the next source event arrives.
    /// </summary>
    internal DataArrayIntegrate(DataArray dataArrayX, DataArray dataArrayY, string description, Unit unit)
        : base(description, unit, DataArrayType.Integral)
    {
        _arrayX = dataArrayX;
        _arrayY = dataArrayY;
        if (!dataArrayY.IsFinished)
        {
            dataArrayY.NewDataAdded += OnSourceDataAdded;
            dataArrayY.Finished += OnSourceFinished;
        }
        else
        {
            Finish();
        }
    }

    public static DataArray GetDataArrayIntegrate(DataArray dataArrayX, DataArray dataArrayY)
    {
        var unit = new IntegralUnit(dataArrayX.Unit, dataArrayY.Unit);
        var result = new DataArrayIntegrate(dataArrayX, dataArrayY, unit);
        return result;
    }

    private void OnSourceFinished(DataArray source)
    {
        Finish();
    }

    private void OnSourceDataAdded(object sender, ArrayDataAddedEventArgs e)
    {
        // The event's own indices are ignored. If x lags y, num can be zero or less, and those
        // points wait for a later event.
        int num = ((_arrayX.Count < _arrayY.Count) ? _arrayX.Count : _arrayY.Count) - Count;
        int startIndex = Count;
        // Continues from the current count.
        for (int i = startIndex; i < startIndex + num; i++)
        {
            AddNewDataPoint(i);
        }
        if (num > 0)
        {
            OnFuncDataAdded(startIndex, num);
        }
    }

    protected override void FillArray()
    {
        int num = ((_arrayX.Count < _arrayY.Count) ? _arrayX.Count : _arrayY.Count);
        for (int i = 0; i < num; i++)
        {
            AddNewDataPoint(i);
        }
    }

    protected override void AddNewDataPoint(int index)
    {
        if (index == 0)
        {
            if (double.IsNaN(_pendingArea))
            {
                Add(new GenericValue(0.0));
            }
            else
            {
                Add(new GenericValue(_pendingArea + (_arrayY[index].Value + _lastY) / 2.0 * _lastStep));
            }
        }
        else if (double.IsNaN(_pendingArea))
        {
            // For x = 0, 1, 3 and y = 2, 4, 4 the entries are 0, then 0 + 3 × 1 = 3, then 3 + 4 ×
            // 2 = 11.
            Add(new GenericValue(Enumerable.Last(this).Value + (_arrayY[index].Value + _arrayY[index - 1].Value) / 2.0 * (_arrayX[index].Value - _arrayX[index - 1].Value)));
        }
        else
        {
            Add(new GenericValue(Enumerable.Last(this).Value + _pendingArea + (_arrayY[index].Value + _lastY) / 2.0 * _lastStep));
        }
        _lastY = _arrayY[index].Value;
        _pendingArea = double.NaN;
    }

    internal void AddSegment(double xValue, double yValue)
    {
        // xValue is stored as the last y and yValue as the step. The first call after construction
        // only records them; each later call adds (previous + xValue) / 2 × yValue to the pending
        // area.
        if (!double.IsNaN(_lastY))
        {
            _pendingArea = (double.IsNaN(_pendingArea) ? ((_lastY + xValue) / 2.0 * yValue) : (_pendingArea + (_lastY + xValue) / 2.0 * yValue));
        }
        _lastY = xValue;
        _lastStep = yValue;
    }

    public override void Dispose()
    {
        if (_arrayY != null && !_arrayY.IsFinished)
        {
            _arrayY.NewDataAdded -= OnSourceDataAdded;
            _arrayY.Finished -= OnSourceFinished;
        }
        base.Dispose();
    }
}
