/*
 * Computes the point-by-point derivative dy/dx of one array against another with
 * MathFunctions.Gradient, and follows the y array as it grows. While y is still running, the last
 * entry is held back, so the derivative stays one point shorter than y. Each batch of new points
 * recomputes that held-back entry from a window reaching two points back. Finish then adds the
 * final entry from the last two points, and the unit is a DerivativeUnit of the x and y units.
 */
using System;
using System.Diagnostics;

namespace CalnoRen.Data;

using Units;
using Bag = DataFiles.JsonBag;
using Calculations;

public class DataArrayDerivative :DataArrayFunc, IDisposable
{
    internal DataArrayDerivative(DataArrayInfo info) : base(info) { }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DataArray _xArray;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DataArray _yArray;

    private DataArrayDerivative(DataArray xDataArray, DataArray yDataArray, Unit derivativeUnit)
        : base(yDataArray, derivativeUnit)
    {
        _xArray = xDataArray;
        _yArray = yDataArray;
        Description = "Derivative";
        FillArray();
        if (!yDataArray.IsFinished)
        {
            yDataArray.NewDataAdded += OnSourceDataAdded;
            yDataArray.Finished += OnSourceFinished;
        }
        else
        {
            // The base Finish is called directly because FillArray has already added every entry,
            // and the override would add one more.
            base.Finish();
        }
    }

    public static DataArray GetDataArrayDerivative(DataArray xDataArray, DataArray yDataArray)
    {
        Unit unit = new DerivativeUnit(xDataArray.Unit, yDataArray.Unit);
        DataArray result = new DataArrayDerivative(xDataArray, yDataArray, unit);
        return result;
    }

    private void OnSourceFinished(DataArray source)
    {
        Finish();
    }

    private void OnSourceDataAdded(object sender, ArrayDataAddedEventArgs e)
    {
        // The first batch that brings y to at least two points fills from scratch; while y has
        // fewer than two, nothing can be computed yet.
        if (Count == 0 && _yArray.Count > 1)
        {
            FillArray();
            OnFuncDataAdded(0, Count);
        }
        else
        {
            if (Count <= 0)
            {
                return;
            }
            // The window starts two points back so the held-back end entry is computed with a
            // neighbour on each side; x must hold as many points as y.
            double[] values = _xArray.GetValues(0.0, e.StartIndex - 2, e.Count + 2, false);
            double[] values2 = _yArray.GetValues(0.0, e.StartIndex - 2, e.Count + 2, false);
            double[] array = MathFunctions.Gradient(values, values2);
            // Window entry i matches source index StartIndex - 2 + i, so entries 1..Count cover
            // StartIndex - 1 onward. For example, when y grows from 5 to 7 points (StartIndex 5),
            // the window spans 3..6, entries for 4 and 5 are added, and 6 is held back.
            for (int i = 1; i < e.Count + 1; i++)
            {
                Add(new GenericValue(array[i]));
            }
            OnFuncDataAdded(e.StartIndex - 1, e.Count);
        }
    }

    protected override void FillArray()
    {
        if (_yArray.Count < 2)
        {
            return;
        }
        double[] array = MathFunctions.Gradient(_xArray.GetValues(), _yArray.GetValues());
        if (_yArray.IsFinished)
        {
            foreach (double num in array)
            {
                Add(new GenericValue(num));
            }
            return;
        }
        // Stopping one short leaves the last entry for the next batch or for Finish.
        for (int j = 0; j < array.Length - 1; j++)
        {
            Add(new GenericValue(array[j]));
        }
    }

    protected override void AddNewDataPoint(int index)
    {
        throw new NotSupportedException();
    }

    public override void Finish()
    {
        if (_yArray.Count > 1)
        {
            int beginIndex = ((_xArray.Count < _yArray.Count) ? _xArray.Count : _yArray.Count) - 2;
            double[] values = _xArray.GetValues(0.0, beginIndex, 2, false);
            double[] values2 = _yArray.GetValues(0.0, beginIndex, 2, false);
            double[] array = MathFunctions.Gradient(values, values2);
            Add(new GenericValue(array[1]));
            OnFuncDataAdded(Count - 1, 1);
        }
        base.Finish();
    }

    public override void Dispose()
    {
        if (_yArray != null && !_yArray.IsFinished)
        {
            _yArray.NewDataAdded -= OnSourceDataAdded;
            _yArray.Finished -= OnSourceFinished;
        }
        base.Dispose();
    }
}
