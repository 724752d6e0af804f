using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.DataFiles;

namespace CalnoRen.Data;

/// <summary>
/// Array of time values (s), which also keeps the interval time at which the values are measured.
/// </summary>
public class DataArrayTime : DataArray
{
    public DataArrayTime(string description) : base(description, new CalnoRen.Units.Time(), (int)DataArrayType.Time)
    {
    }

    internal DataArrayTime(DataArrayInfo info) : base(info)
    {
        IntervalTime = info.GetOffset() ?? IntervalTime;
    }

    public DataArrayTime(JsonBag bag, Version coreVersion) : base(bag, coreVersion)
    {
        if (bag.ContainsKey(DataArrayField.IntervalTime.ToString()))
            IntervalTime = bag.GetValue<float>(DataArrayField.IntervalTime.ToString());
    }

    /// <summary>Interval between the time values (s), known before the array is finished.</summary>
    public float IntervalTime { get; set; } = float.NaN;

    protected override JsonBag ToJsonBagInternal()
    {
        var bag = base.ToJsonBagInternal();
        if (!float.IsNaN(IntervalTime))
            bag[DataArrayField.IntervalTime.ToString()] = IntervalTime;
        return bag;
    }

    protected override async Task ToJsonWriterInternal(JsonWriter jw, CancellationToken cancellationToken)
    {
        await base.ToJsonWriterInternal(jw, cancellationToken).ConfigureAwait(false);
        if (!float.IsNaN(IntervalTime))
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.IntervalTime.ToString(), IntervalTime, cancellationToken).ConfigureAwait(false);
    }
}
