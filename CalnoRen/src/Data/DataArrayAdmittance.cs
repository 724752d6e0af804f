/*
 * Builds an admittance array from two impedance arrays, a real part and an imaginary part, read at
 * the same index. The array type picks the output: magnitude, real part or imaginary part. The
 * constructor fills from the points already present, then either finishes at once or follows the
 * real-part array's events. Only the real-part array is watched, so the imaginary array must
 * already hold every index the real part reports.
 */
using System;
using System.Diagnostics;
using CalnoRen.Calculations;
using CalnoRen.DataFiles;
using CalnoRen.Units;
using Bag = CalnoRen.DataFiles.JsonBag;

namespace CalnoRen.Data;

public class DataArrayAdmittance : DataArrayFunc
{
    internal DataArrayAdmittance(DataArrayInfo info) : base(info) { }

    public DataArrayAdmittance(Bag bag, Version coreVersion) : base(bag, coreVersion) { }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DataArray _zRe;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DataArray _zIm;

    /// <summary>
    /// The description is the type name plus "-Admittance", for example "YRe-Admittance".
    /// </summary>
    public DataArrayAdmittance(DataArray zRe, DataArray zIm, DataArrayType type, Unit unit) : base($"{type}-Admittance", unit, type)
    {
        _zRe = zRe;
        _zIm = zIm;
        FillArray();
        if (!_zRe.IsFinished)
        {
            _zRe.NewDataAdded += OnSourceDataAdded;
            _zRe.Finished += OnSourceFinished;
        }
        else
        {
            Finish();
        }
    }

    private void OnSourceFinished(DataArray source)
    {
        Finish();
    }

    private void OnSourceDataAdded(object sender, ArrayDataAddedEventArgs e)
    {
        var startIndex = e.StartIndex;
        for (int i = startIndex; i < e.StartIndex + e.Count; i++)
        {
            AddNewDataPoint(i);
        }
        OnFuncDataAdded(startIndex, e.Count);
    }

    protected override void FillArray()
    {
        for (int i = 0; i < _zRe.Count; i++)
        {
            AddNewDataPoint(i);
        }
    }

    protected override void AddNewDataPoint(int i)
    {
        double value = _zRe[i].Value;
        double value2 = _zIm[i].Value;
        // Both parts are divided by re² + im², so re = 3, im = 4 gives 25, then YRe 0.12, YIm 0.16
        // and Y 0.2, and re = im = 0 gives 0/0, which is NaN. Any type other than Y, YRe or YIm
        // throws.
        switch ((DataArrayType)ArrayType)
        {
            default:
                throw new ArgumentOutOfRangeException();
            case DataArrayType.Y:
                {
                    double num = value / (Math.Pow(value, 2.0) + Math.Pow(value2, 2.0));
                    double num2 = value2 / (Math.Pow(value, 2.0) + Math.Pow(value2, 2.0));
                    Add(new GenericValue(Math.Sqrt(Math.Pow(num, 2.0) + Math.Pow(num2, 2.0))));
                    break;
                }
            case DataArrayType.YRe:
                Add(new GenericValue(value / (Math.Pow(value, 2.0) + Math.Pow(value2, 2.0))));
                break;
            case DataArrayType.YIm:
                Add(new GenericValue(value2 / (Math.Pow(value, 2.0) + Math.Pow(value2, 2.0))));
                break;
        }
    }

    /// <summary>
    /// Handlers are removed only while the source is still running; once it has finished, nothing
    /// is unsubscribed here.
    /// </summary>
    public override void Dispose()
    {
        if (_zRe != null && !_zRe.IsFinished)
        {
            _zRe.NewDataAdded -= OnSourceDataAdded;
            _zRe.Finished -= OnSourceFinished;
        }
        base.Dispose();
    }
}
