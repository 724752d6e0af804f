/*
 * Holds voltage readings in volts and counts overloads, underloads and timing oversteps as
 * readings are added. Add and AddRange update the counters for each VoltageReading and leave other
 * values uncounted. SetValues clears the list and the counters, then re-adds each item through Add
 * so the counts are recomputed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CalnoRen.Comm;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using Bag = CalnoRen.DataFiles.JsonBag;

namespace CalnoRen.Data;

/// <summary>
/// Contains the potentials array and keeps track of over/underload potentials.
/// </summary>
public class DataArrayPotentials : DataArray
{
    public DataArrayPotentials(string description, DataArrayType type) : base(description, new CalnoRen.Units.Volt(), typeof(VoltageReading).ToString(), (int)type) { }

    internal DataArrayPotentials(DataArrayInfo info) : base(info) { }

    public DataArrayPotentials(Bag bag, Version coreVersion) : base(bag, coreVersion) { }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _underloads;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _overloads;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _overSteps;

    protected override void ValuesFromBag(Bag[] bags, Version coreVersion)
    {
        Bag[] array = bags;
        foreach (Bag bag in array)
        {
            // Each bag becomes a VoltageReading that is appended straight to Values rather than
            // through Add.
            Values.Add(new VoltageReading(bag, coreVersion));
        }
    }

    internal override void SetValues(List<IDataValue> list)
    {
        Values = new List<IDataValue>();
        // The counters are zeroed before re-adding; otherwise counts from the replaced list would
        // carry over.
        _overloads = _underloads = _overSteps = 0;
        foreach (IDataValue item in list)
        {
            Add(item);
        }
    }

    public int NUnderloads => _underloads;

    public int NOverloads => _overloads;

    public int NOverSteps => _overSteps;

    public override void Add(IDataValue value)
    {
        if (value is VoltageReading voltageReading)
        {
            // Reading status and timing status are checked separately, so one reading can add to
            // the overload or underload count and to the overstep count at once. A single reading
            // never counts as both overload and underload.
            _overloads += ((voltageReading.ReadingStatus == ReadingStatus.Overload) ? 1 : 0);
            _underloads += ((voltageReading.ReadingStatus == ReadingStatus.Underload) ? 1 : 0);
            _overSteps += ((voltageReading.TimingStatus == TimingStatus.OverStep) ? 1 : 0);
        }
        base.Add(value);
    }

    public override void AddRange(IEnumerable<IDataValue> values)
    {
        foreach (IDataValue value in values)
        {
            if (value is VoltageReading voltageReading)
            {
                _overloads += ((voltageReading.ReadingStatus == ReadingStatus.Overload) ? 1 : 0);
                _underloads += ((voltageReading.ReadingStatus == ReadingStatus.Underload) ? 1 : 0);
                _overSteps += ((voltageReading.TimingStatus == TimingStatus.OverStep) ? 1 : 0);
            }
            // Each value goes through base.Add one at a time after its counters are updated,
            // rather than through the base AddRange.
            base.Add(value);
        }
    }
}
