/*
 * Serves as the base of arrays computed from another array. It records the source as OrgDataArray,
 * which is the array itself when built from a description, bag or info. New points are reported
 * through OnFuncDataAdded, which derived arrays call after adding their computed values.
 */
using System;
using System.Diagnostics;

namespace CalnoRen.Data;

using Units;
using Bag = DataFiles.JsonBag;

public abstract class DataArrayFunc : DataArray, IFunctionDataArray
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataArray _orgDataArray;

    public DataArray OrgDataArray => _orgDataArray;

    protected abstract void FillArray();

    protected abstract void AddNewDataPoint(int index);

    public DataArrayFunc(DataArray orgDataArray, Unit newUnit) : base(string.Empty, newUnit, DataArrayType.Func)
    {
        SetOrgDataArray(orgDataArray);
    }

    internal DataArrayFunc(string description, Unit unit, DataArrayType type) : base(description, unit, type)
    {
        SetOrgDataArray(this);
    }

    public DataArrayFunc(Bag bag, Version coreVersion) : base(bag, coreVersion)
    {
        SetOrgDataArray(this);
    }

    internal DataArrayFunc(DataArrayInfo info) : base(info)
    {
        SetOrgDataArray(this);
    }

    private void SetOrgDataArray(DataArray orgDataArray)
    {
        _orgDataArray = orgDataArray;
    }

    /// <summary>
    /// Does nothing, because derived arrays report their new points through OnFuncDataAdded
    /// instead.
    /// </summary>
    public override void OnNewDataAdded(int nNewValuesAdded)
    {
    }

    public void OnFuncDataAdded(int startIndex, int nNewValuesAdded)
    {
        // The start index is stored first and the event is raised last, after the count has been
        // passed to UpdateMinMaxValues.
        _nextUpdateIndex = startIndex;
        UpdateMinMaxValues(nNewValuesAdded);
        RaiseOnNewDataAdded(new ArrayDataAddedEventArgs(startIndex, nNewValuesAdded));
    }
}
