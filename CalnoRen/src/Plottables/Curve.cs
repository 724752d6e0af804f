using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MathNet.Numerics;
using CalnoRen.Analysis;
using CalnoRen.Calculations;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using CalnoRen.Units;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JsonToken = Newtonsoft.Json.JsonToken;

namespace CalnoRen.Plottables;

public class Curve : Plottable
{
    /// <summary>
    /// Error message string in case of an exception
    /// </summary>
    public string ErrorMessage = null;

    #region "Event"

    public event EventHandler<MeasTypeChangedEventArgs> MeasTypeChanged;

    protected virtual void OnMeasTypeChanged(MeasType previous, MeasType current)
    {
        MeasTypeChanged?.Invoke(this, new MeasTypeChangedEventArgs(previous, current));
    }

    /// <summary>
    /// Called when the data arrays starts changing.
    /// An instance of the object that is changing is provided as a parameter
    /// It can be used to restore a changed setting when the object changes
    /// used in CVSweep, PlotFunctions,...
    /// </summary>
    public event Action<Curve> DataArrayChanging;
    private void OnDataArrayChanging() => DataArrayChanging?.Invoke(this);

    /// <summary>
    /// This event is called when the data has changed
    /// </summary>
    public event Action DataArrayChanged;
    private void OnDataArrayChanged() => DataArrayChanged?.Invoke();

    public delegate void NewDataAddedEventHandler(object sender, CalnoRen.Data.ArrayDataAddedEventArgs e);

    public event NewDataAddedEventHandler NewDataAdded;
    private void NewDataAdded_Handler(object o, ArrayDataAddedEventArgs e)
    {
        // The reported range runs from the last reported count up to the shorter of the two
        // arrays, so a point is announced only once both X and Y hold it. Example: last count 10,
        // X has 15 points and Y has 14, so the event gets start 10 and count 4.
        int count = YAxisDataArray.Count > XAxisDataArray.Count ? XAxisDataArray.Count : YAxisDataArray.Count;

        NewDataAddedEventHandler eventHandler = NewDataAdded;
        if (!(eventHandler == null))
            eventHandler(this, new ArrayDataAddedEventArgs(_lastNotifiedCount, count - _lastNotifiedCount));

        // Remembered so that the next event starts where this one ended; SetAxesFunction resets it
        // when the Y array is swapped.
        _lastNotifiedCount = count;
    }

    private void OnYDataArrayFinished(DataArray array)
    {
        // The handler is removed first so the finish runs only once. The hash is generated, but
        // there is no redraw.
        array.Finished -= OnYDataArrayFinished;
        FinishWithHash(true, false);
    }
    #endregion

    private float _referenceElectrodePotential = 0.0f;
    private float _xOffset = 0.0f;
    private int _lastNotifiedCount = 0;
    /// <summary>
    /// Name of the reference electrode
    /// </summary>
    private string _referenceElectrodeName = null;
    private PeakList _peaks = null;
    private int[] _corrosionButlerVolmer = new int[2];
    /// <summary>
    /// Indices for Tafel analysis
    /// </summary>
    private int[] _corrosionTafel = new int[4];
    private MeasType _measType;

    public CFALevelList Levels;

    public float ReferenceElectrodePotential
    {
        get => _referenceElectrodePotential;
        set => _referenceElectrodePotential = value;
    }

    public float XOffset { get => _xOffset; set => _xOffset = value; }

    /// <summary>Name of the reference electrode (if used)</summary>
    public string ReferenceElectrodeName { get => _referenceElectrodeName; set => _referenceElectrodeName = value; }

    /// <summary>The type of measurement that this curve represents</summary>
    public MeasType MeasType
    {
        get => _measType;
        set
        {
            // The old value is kept so the event carries both old and new. The event fires even
            // when the value does not change.
            MeasType meastype = _measType;
            _measType = value;
            OnMeasTypeChanged(meastype, _measType);
        }
    }
    private DataArray _xAxisDataArray;
    private DataArray _yAxisDataArray;
    public DataArray XAxisDataArray => _xAxisDataArray;

    private void SetXDataArray(DataArray value)
    {
        // Changing fires while the old array is still in place, so subscribers can read and
        // restore settings from it; Changed fires after the swap.
        OnDataArrayChanging();
        _xAxisDataArray = value;
        OnDataArrayChanged();
    }

    public DataArray YAxisDataArray => _yAxisDataArray;

    private void SetYDataArray(DataArray value)
    {
        OnDataArrayChanging();
        _yAxisDataArray = value;
        OnDataArrayChanged();
    }

    /// <summary>
    /// Perform a double moving average filter
    /// </summary>
    /// <param name="smoothLevel">1, 2, 3 or 4</param>
    /// <returns></returns>
    public bool Smooth(int smoothLevel)
    {
        // Validity is read before the data changes; the hash is regenerated only if it was valid
        // before.
        bool genhash = ValidHash;
        // The smoothing is done on a clone assigned straight to the field, so
        // DataArrayChanging/DataArrayChanged are not raised. If smoothing fails, the clone stays
        // in place and the hash is left as it was.
        _yAxisDataArray = YAxisDataArray.Clone(true);
        if (!_yAxisDataArray.Smooth(smoothLevel, true))
            return false;
        if (genhash)
            Hash = ComputeHashBytes();
        return true;
    }

    /// <summary>
    /// Perform a Savitsky-Golay smooth
    /// </summary>
    /// <param name="windowSize">Number of points on either side</param>
    /// <returns></returns>
    public void SavitskyGolay(int windowSize)
    {
        bool genhash = ValidHash;
        _yAxisDataArray = YAxisDataArray.Clone(true);
        // The second argument selects the method: false here for Savitzky-Golay, true in Smooth
        // for the moving average.
        _yAxisDataArray.Smooth(windowSize, false);
        if (genhash)
            Hash = ComputeHashBytes();
    }

    /// <summary>
    /// Returns the correctend X values (using the X offset) in a new array
    /// </summary>
    /// <returns></returns>
    public double[] GetXValues()
    {
        return XAxisDataArray.GetValues(XOffset);
    }

    /// <summary>
    /// Returns the Y values in a new array
    /// </summary>
    /// <returns></returns>
    public double[] GetYValues(bool inverse = false)
    {
        return YAxisDataArray.GetValues(inverse);
    }

    /// <summary>
    /// Returns the first DataArray for the xaxis that is not of type DataArrayFunc.
    /// Use of the original data array is needed to prevent having to recalculation the data to display.
    /// </summary>
    /// <returns></returns>
    public DataArray GetOriginalXAxisDataArray()
    {
        return GetOriginalDataArrayOrDefault(XAxisDataArray);
    }

    /// <summary>
    /// Returns the first DataArray for the yaxis that is not of type DataArrayFunc.
    /// Use of the original data array is needed to prevent having to recalculation the data to display.
    /// </summary>
    /// <returns></returns>
    public DataArray GetOriginalYAxisDataArray()
    {
        return GetOriginalDataArrayOrDefault(YAxisDataArray);
    }

    /// <summary>
    /// Returns the first DataArray for the axis that is not of type DataArrayFunc.
    /// Use of the original data array is needed to prevent having to recalculation the data to display.
    /// </summary>
    /// <returns></returns>
    public static DataArray GetOriginalDataArrayOrDefault(DataArray array)
    {
        var func = array as DataArrayFunc;
        return func is not null ? func.OrgDataArray : array;
    }

    /// <summary>
    /// Returns the unit for the X axis
    /// </summary>
    public Unit XUnit => XAxisDataArray.Unit;

    /// <summary>
    /// Returns the unit for the Y axis
    /// </summary>
    public Unit YUnit => YAxisDataArray.Unit;

    public CalnoRen.Data.DataArrayType XArrayType => (CalnoRen.Data.DataArrayType)XAxisDataArray.ArrayType;

    public CalnoRen.Data.DataArrayType YArrayType => (CalnoRen.Data.DataArrayType)YAxisDataArray.ArrayType;

    public Unit ZUnit { get; set; }

    /// <summary>
    /// The value of the OCP is used by CA to set the Apply before value
    /// </summary>
    public override float OCPValue
    {
        // Y's OCP takes priority; X's is used only when Y's is NaN and an X array exists. Without
        // a Y array the result is NaN.
        get => YAxisDataArray != null ? (float.IsNaN(YAxisDataArray.OCPValue) && XAxisDataArray != null ? XAxisDataArray.OCPValue : YAxisDataArray.OCPValue) : float.NaN;
    }

    internal override void SetOcpValue(float value)
    {
        if (YAxisDataArray == null)
            return;
        YAxisDataArray.OCPValue = value;
    }

    #region Constructors Serialization Instantiation

    private Curve() { }

    public Curve(JsonBag bag, System.Version coreVersion) : base(bag, coreVersion)
    {
        // Each optional section is read in its own try block, so a missing or unreadable section
        // keeps its default without stopping the load.
        var xbag = bag.GetValue<JsonBag>(CurveDataField.XAxisDataArray.ToString());
        _xAxisDataArray = DataArray.FromJsonBag(xbag, coreVersion, DataArray.GetArrayType(xbag));
        var ybag = bag.GetValue<JsonBag>(CurveDataField.YAxisDataArray.ToString());
        _yAxisDataArray = DataArray.FromJsonBag(ybag, coreVersion, DataArray.GetArrayType(ybag));

        MeasType = (MeasType)bag.GetValue<int>(CurveDataField.MeasType.ToString());
        try { if (bag.ContainsKey(CurveDataField.PeakList.ToString())) Peaks = PeakList.FromJsonBag(bag.GetValueArray<JsonBag>(CurveDataField.PeakList.ToString()), this); } catch (Exception) { }
        try { if (bag.ContainsKey(CurveDataField.CorrosionTafel.ToString())) _corrosionTafel = bag.GetValueArray<int>(CurveDataField.CorrosionTafel.ToString()); } catch (Exception) { }
        try { if (bag.ContainsKey(CurveDataField.CorrosionButlerVolmer.ToString())) _corrosionButlerVolmer = bag.GetValueArray<int>(CurveDataField.CorrosionButlerVolmer.ToString()); } catch (Exception) { }
        try { if (bag.ContainsKey(CurveDataField.LevelsList.ToString())) Levels = new CFALevelList(bag.GetValueArray<JsonBag>(CurveDataField.LevelsList.ToString()), this); } catch (Exception) { };

        // A curve loaded from a bag is always complete, so it is finished at once.
        OnFinished(true);
    }

    public Curve(DataArray xDataArray, DataArray yDataArray, string title = "Curve", bool finish = true)
    {
        Title = title;
        if (xDataArray == null || yDataArray == null)
            throw new ArgumentNullException(StringTable.Get(-932547270));
        _xAxisDataArray = xDataArray;
        _yAxisDataArray = yDataArray;
        // An unfinished curve follows Y's new points through NewDataAdded; Dispose removes the
        // handler.
        if (finish)
        {
            OnFinished(true);
            return;
        }
        YAxisDataArray.NewDataAdded += NewDataAdded_Handler;
    }

    public Curve(Curve curve, bool cloneData = true)
    {
        //Fill in all values
        _xAxisDataArray = cloneData ? curve.GetOriginalXAxisDataArray().Clone(true) : curve.GetOriginalXAxisDataArray();
        _yAxisDataArray = cloneData ? curve.GetOriginalYAxisDataArray().Clone(true) : curve.GetOriginalYAxisDataArray();
        MeasuredStepStartIndex = cloneData ? curve.MeasuredStepStartIndex?.Clone(true) : curve.MeasuredStepStartIndex;

        Appearance = curve.Appearance;
        Title = curve.Title;

        _measType = curve._measType;

        // The hash is copied into a new array, so the two curves never share the bytes.
        Hash = curve.Hash == null ? null : new byte[curve.Hash.Length];
        curve.Hash?.CopyTo(Hash, 0);

        // A cloned or already finished source gives a finished copy. Otherwise the copy shares the
        // live arrays and finishes itself when the Y array raises Finished.
        if (cloneData || curve.IsFinished)
        {
            OnFinished(true);
            return;
        }
        YAxisDataArray.NewDataAdded += NewDataAdded_Handler;
        YAxisDataArray.Finished += OnYDataArrayFinished;
    }

    /// <summary>
    /// Load a curve from a JsonReader
    /// </summary>
    /// <param name="jr"></param>
    /// <param name="coreVersion"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async static Task<Curve> CurveFromJson(JsonReader jr, System.Version coreVersion, CancellationToken cancellationToken)
    {
        var Curvey = new Curve();                                           //our storage object
        // This depth is where SkipToDepthAsync resumes after a section fails, so the rest of the
        // curve can still be read.
        int depth = jr.Depth;                                               //remember this for when we fail out

        async Task metaProcessJson(DisplayProperty a)
        {
            await Plottable.FromJsonReaderAsync(jr, Curvey, a).ConfigureAwait(false);
        }

        async Task curveProcessJson(CurveDataField a)
        {
            switch (a)
            {
                case CurveDataField.XAxisDataArray:
                    Curvey.SetXDataArray(await DataArray.FromJsonBagAsync(jr, coreVersion, cancellationToken).ConfigureAwait(false));
                    break;
                case CurveDataField.YAxisDataArray:
                    Curvey.SetYDataArray(await DataArray.FromJsonBagAsync(jr, coreVersion, cancellationToken).ConfigureAwait(false));
                    break;
                case CurveDataField.ZAxisDataValue:
                    break;
                case CurveDataField.ZAxisDataValueType:
                    break;
                case CurveDataField.MeasType:
                    // A null value reads as 0.
                    Curvey.MeasType = (MeasType)(await jr.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault();
                    break;
                case CurveDataField.PeakList:
                    try
                    {
                        var peaks = new List<Peak>();
                        await JsonReaderExtensions.ReadListAsync<Peak>(jr, peaks, () => PeakList.PeakFromJson(jr, Curvey)).ConfigureAwait(false);
                        // Peaks is assigned only after the whole list has been read, so a failed
                        // read leaves the previous Peaks as it was.
                        Curvey.Peaks = new CalnoRen.Analysis.PeakList(Curvey);
                        foreach (var peak in peaks)
                            Curvey.Peaks.AddPeak(peak);
                    }
                    catch (Exception)
                    {
                        await JsonReaderExtensions.SkipToDepthAsync(jr, JsonToken.EndObject, depth).ConfigureAwait(false);
                    }
                    break;
                case CurveDataField.CorrosionButlerVolmer:
                    try
                    {
                        var peaks = new List<int>();
                        // Json.NET returns integer tokens as long, so they are unboxed as long and
                        // then narrowed; null becomes 0.
                        await JsonReaderExtensions.ReadListAsync<int>(jr, peaks, () => Task.FromResult((int?)(long?)jr.Value ?? 0)).ConfigureAwait(false);
                        Curvey._corrosionButlerVolmer = peaks.ToArray();
                    }
                    catch (Exception)
                    {
                        await JsonReaderExtensions.SkipToDepthAsync(jr, JsonToken.EndObject, depth).ConfigureAwait(false);
                    }
                    break;
                case CurveDataField.CorrosionTafel:
                    try
                    {
                        var peaks = new List<int>();
                        await JsonReaderExtensions.ReadListAsync<int>(jr, peaks, () => Task.FromResult((int?)(long?)jr.Value ?? 0)).ConfigureAwait(false);
                        Curvey._corrosionTafel = peaks.ToArray();
                    }
                    catch (Exception)
                    {
                        await JsonReaderExtensions.SkipToDepthAsync(jr, JsonToken.EndObject, depth).ConfigureAwait(false);
                    }
                    break;
                case CurveDataField.LevelsList:
                    try
                    {
                        // Levels is assigned before reading, so a failure partway leaves the
                        // levels read up to that point.
                        Curvey.Levels = new CFALevelList(Curvey);
                        await JsonReaderExtensions.ReadListAsync<Level>(jr, Curvey.Levels, () => Level.ReadFromJsonAsync(jr, Curvey)).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        await JsonReaderExtensions.SkipToDepthAsync(jr, JsonToken.EndObject, depth).ConfigureAwait(false);
                    }
                    break;
                // No value is taken from these fields here.
                case CurveDataField.XAxis:
                case CurveDataField.YAxis:
                    break;
            }
        }

        await JsonReaderExtensions.ReadEnumPairAsync<DisplayProperty, CurveDataField>(jr, metaProcessJson, curveProcessJson, false).ConfigureAwait(false);
        // The curve is finished only after every field has been read.
        Curvey.OnFinished(true);
        return Curvey;
    }

    #endregion

    #region "BaseClass implementation"

    public override string ToString() => Title;

    public override void Dispose()
    {
        base.Dispose();

        NewDataAdded = null;
        MeasTypeChanged = null;
        DataArrayChanging = null;
        DataArrayChanged = null;
        YAxisDataArray.NewDataAdded -= NewDataAdded_Handler;
        Appearance.Dispose();
    }

    #endregion

    /// <summary>
    /// Return the title for channel index
    /// </summary>
    /// <param name="channel">Channel index</param>
    public static string GetTitleForChannel(int channel)
    {
        // Channel indices are zero-based; the title shows them from 1.
        return string.Format(StringTable.Get(-932547115), (channel + 1));
    }

    /// <summary>
    /// Return the title for scan index
    /// </summary>
    /// <param name="scan">Scan index</param>
    public static string GetTitleForScan(int scan)
    {
        // Scan indices are zero-based; the title shows them from 1.
        return string.Format(StringTable.Get(-932547077), scan + 1);
    }

    #region "Set Data"

    // NOTE:
    // This region contains serveral shortcuts to retrieve data directly from the current Curve object
    // These are mainly utilized in the GUI part / plotting when it's using a Curve

    /// <summary>
    /// Returns the (raw) float value for the given X index
    /// </summary>
    /// <param name="index">Index.</param>
    public double GetXValue(int index)
    {
        // An index out of range gives 0 instead of throwing. The X offset is subtracted, so 0.5
        // with an offset of 0.1 gives 0.4.
        return (index < 0 || index >= XAxisDataArray.Count) ? 0 : XAxisDataArray[index].Value - XOffset;
    }

    /// <summary>
    /// Returns the (raw) float value for the given Y index
    /// </summary>
    /// <param name="index">Index.</param>
    public double GetYValue(int index)
    {
        return (index < 0 || index >= YAxisDataArray.Count) ? 0 : YAxisDataArray[index].Value;
    }

    public string GetFormattedXValue(int index)
    {
        return XAxisDataArray[index].GetFormattedValue();
    }

    public string GetFormattedYValue(int index)
    {
        return YAxisDataArray[index].GetFormattedValue();
    }

    /// <summary>
    /// Return the scan direction of the X axis, based on the first value in the dataset.
    /// </summary>
    /// <returns>Returns 1 for Ascending, -1 for Descending.</returns>
    public Data.EnumDirection GetXDirection()
    {
        // Only the first two points are used. Equal values count as Descending, and fewer than two
        // points count as Ascending.
        if (XAxisDataArray.Count > 1)
            return XAxisDataArray[1].Value - XAxisDataArray[0].Value > 0 ? Data.EnumDirection.Ascending : Data.EnumDirection.Descending;
        else
            return Data.EnumDirection.Ascending;
    }

    public EnumDirection GetDirection(EnumAxes axis, int index)
    {
        DataArray da;

        switch (axis)
        {
            case EnumAxes.Xaxis:
                da = XAxisDataArray;
                break;
            case EnumAxes.Yaxis:
                da = YAxisDataArray;
                break;

            default:
                throw new InvalidOperationException(StringTable.Get(-932547094));
        }

        // A point is compared with the next one; a flat step walks back to the previous step until
        // a change is found. Example: values 0,1,1 at index 1 are flat, so index 0 decides, giving
        // Ascending.
        if (da.Count > index + 1)
        {
            double diff = da[index + 1].Value - da[index].Value;
            if (diff > 0)
                return Data.EnumDirection.Ascending;
            else if (diff < 0)
                return Data.EnumDirection.Descending;
            else if (diff == 0 && index > 0)
                return GetDirection(axis, index - 1);
        }
        else if (da.Count == index + 1)
        {
            double diff = da[index].Value - da[index - 1].Value;
            if (diff > 0)
                return Data.EnumDirection.Ascending;
            else if (diff < 0)
                return Data.EnumDirection.Descending;
            else if (diff == 0 && index > 0)
                return GetDirection(axis, index - 1);
        }
        // Indices past the end, and data that is flat back to index 0, are treated as Ascending.
        return Data.EnumDirection.Ascending;
    }

    /// <summary>
    /// Returns the maximum value of the X-axis in float
    /// </summary>
    public double MaxX
    {
        get
        {
            int npoints = this.NPoints;
            return XAxisDataArray.MaxValue - XOffset;
        }
    }

    /// <summary>
    /// Returns the maximum value of the Y axis in float.
    /// </summary>
    public double MaxY
    {
        get
        {
            int npoints = this.NPoints;
            return YAxisDataArray.MaxValue;
        }
    }

    /// <summary>
    /// Returns the minimum value of the x axis in float
    /// </summary>
    public double MinX
    {
        get
        {
            int npoints = this.NPoints;
            return XAxisDataArray.MinValue - XOffset;
        }
    }

    /// <summary>
    /// Returns the minimum value of the Y axis in float
    /// </summary>
    public double MinY
    {
        get
        {
            int npoints = this.NPoints;
            return YAxisDataArray.MinValue;
        }
    }



    /// <summary>
    /// Returns the nummber of points in this curve
    /// </summary>
    public int NPoints
    {
        get
        {
            // The point count is the shorter of the two arrays, so a partial X/Y pair is never
            // counted.
            if (XAxisDataArray.Count >= YAxisDataArray.Count)
                return YAxisDataArray.Count;
            return XAxisDataArray.Count;
        }
    }

    /// <summary>
    /// Peaks that have been found
    /// Clear by setting = null
    /// </summary>
    public virtual PeakList Peaks
    {
        get
        {
            return _peaks;
        }
        set
        {
            _peaks = value;
            // Any assignment, including null or the same list, marks the curve as unsaved.
            SavedToFile = false;
        }
    }

    public int[] CorrosionButlerVolmer
    {
        get => _corrosionButlerVolmer;
        set
        {
            // The arrays are compared by reference, so editing the contents in place does not mark
            // the curve as unsaved.
            if (_corrosionButlerVolmer != value)
                SavedToFile = false;
            _corrosionButlerVolmer = value;
        }
    }

    /// <summary>
    /// Indices for Tafel analysis
    /// </summary>
    public int[] CorrosionTafel
    {
        get
        {
            return _corrosionTafel;
        }
        set
        {
            if (_corrosionTafel != value)
                SavedToFile = false;
            _corrosionTafel = value;
        }
    }

    #endregion

    #region "Cyclic methods"

    private int[] _vertexIndices;

    public int[] GetVertexIndicesForCV()
    {
        // The result is cached, and only CorrectIndicesCV clears the cache; other changes to the
        // data keep the cached value.
        if (_vertexIndices != null)
            return _vertexIndices;

        // Entries are the index of the last point before each of the first two turns in X
        // direction, because GetDirection(k) compares point k with k+1. Example: X = 0,1,2,1,0,1
        // gives {1, 3}, while the turning points are 2 and 4. An entry that is not found stays
        // NPoints - 1, so with no turn both entries are equal, and with no points both are -1.
        int[] ret = new int[] { NPoints - 1, NPoints - 1 };
        int i = 0;
        for (int k = 1; k < NPoints; k++)
        {
            if (GetDirection(EnumAxes.Xaxis, k) != GetDirection(EnumAxes.Xaxis, k - 1))
            {
                ret[i++] = (k - 1);
                if (i == 2)
                    break;
            }
        }
        _vertexIndices = ret;
        return ret;
    }

    public void CorrectIndicesCV()
    {
        DataArray new_xs = new DataArray(XAxisDataArray.Description, XUnit, XAxisDataArray.ArrayType);
        DataArray new_ys = new DataArray(YAxisDataArray.Description, YUnit, YAxisDataArray.ArrayType);
        List<IDataValue> hide_idtyvals_xs = new List<IDataValue>(), hide_idtyvals_ys = new List<IDataValue>();
        List<IDataValue> cand_idtyvals_xs_upd = new List<IDataValue>(), cand_idtyvals_ys_upd = new List<IDataValue>();
        List<IDataValue> cand_idtyvals_xs_dwn = new List<IDataValue>(), cand_idtyvals_ys_dwn = new List<IDataValue>();
        // Rotates a cyclic sweep so the data starts right after the first turn, joining the
        // leading partial sweep onto the rest at a vertex.
        int lower_vi = GetVertexIndicesForCV()[0];
        int upper_vi = GetVertexIndicesForCV()[1];
        // This is the direction of the sweep that starts just after the first turn, and it decides
        // which segment goes first.
        var first_ascends = GetDirection(EnumAxes.Xaxis, lower_vi + 1) == EnumDirection.Ascending;

        /*A triangular potential signal is applied with a start and an end value of 0 V. Hence, the current-potential representation 
        consists of two curves, one for the downward curve and one for the upward curve. In consequence, two peaks occur: 
        one for the reduction at the cathodic curve and one for the oxidation at the anodic curve.*/
        if (lower_vi != 0 && upper_vi != NPoints - 1)
        {

            //Some multi-cycle measurements have initial potential not within a lower and an upper bound.
            //Thus, we have to take the initial sweep and glue it to the end. This will join them up in the vertices.

            int idx_min, idx_max;

            //S1: start to first vertex
            idx_min = 0;
            // GetRange takes a start and a count; S1 starts at 0, so its count is lower_vi + 1.
            idx_max = lower_vi + 1;
            // GetRange makes a shallow copy, so the reordered arrays hold the same IDataValue
            // objects as the old ones.
            hide_idtyvals_xs.AddRange(XAxisDataArray.Values.GetRange(idx_min, idx_max));
            hide_idtyvals_ys.AddRange(YAxisDataArray.Values.GetRange(idx_min, idx_max));
            
            //S2: second vertex to end
            idx_min = upper_vi + 1;
            idx_max = NPoints;
            cand_idtyvals_xs_dwn.AddRange(XAxisDataArray.Values.GetRange(idx_min, idx_max - idx_min));
            cand_idtyvals_ys_dwn.AddRange(YAxisDataArray.Values.GetRange(idx_min, idx_max - idx_min));
            
            //S3: first vertex to second vertex
            idx_min = lower_vi + 1;
            idx_max = upper_vi + 1;
            cand_idtyvals_xs_upd.AddRange(XAxisDataArray.Values.GetRange(idx_min, idx_max - idx_min));
            cand_idtyvals_ys_upd.AddRange(YAxisDataArray.Values.GetRange(idx_min, idx_max - idx_min));
            

            // Example with 10 points and vertex indices {2, 6}: S1 = 0..2, S3 = 3..6, S2 = 7..9.
            // An ascending S3 gives the order 3..6, 7..9, 0..2; otherwise the order is 7..9, 0..2,
            // 3..6.
            if (first_ascends)
            {
                new_xs.AddRange(cand_idtyvals_xs_upd);
                new_ys.AddRange(cand_idtyvals_ys_upd);

                new_xs.AddRange(cand_idtyvals_xs_dwn);
                new_ys.AddRange(cand_idtyvals_ys_dwn);

                new_xs.AddRange(hide_idtyvals_xs);
                new_ys.AddRange(hide_idtyvals_ys);
            }
            else
            {
                new_xs.AddRange(cand_idtyvals_xs_dwn);
                new_ys.AddRange(cand_idtyvals_ys_dwn);

                new_xs.AddRange(hide_idtyvals_xs);
                new_ys.AddRange(hide_idtyvals_ys);

                new_xs.AddRange(cand_idtyvals_xs_upd);
                new_ys.AddRange(cand_idtyvals_ys_upd);
            }


            // Each setter raises its own DataArrayChanging/DataArrayChanged pair, so listeners are
            // told twice.
            SetXDataArray(new_xs);
            SetYDataArray(new_ys);


        }
        else
        {
            // This is reached when the first vertex index is 0 or the second is NPoints - 1. Only
            // an ascending sweep after the first turn is rotated; otherwise the data stays as it
            // is.
            if (first_ascends)
            {
                
                //move the part up to the first vertex behind the remaining data
                cand_idtyvals_xs_upd.AddRange(XAxisDataArray.Values.GetRange(lower_vi + 1, NPoints - lower_vi - 1));
                cand_idtyvals_ys_upd.AddRange(YAxisDataArray.Values.GetRange(lower_vi + 1, NPoints - lower_vi - 1));

                hide_idtyvals_xs.AddRange(XAxisDataArray.Values.GetRange(0, lower_vi + 1));
                hide_idtyvals_ys.AddRange(YAxisDataArray.Values.GetRange(0, lower_vi + 1));

                new_xs.AddRange(cand_idtyvals_xs_upd);
                new_ys.AddRange(cand_idtyvals_ys_upd);

                new_xs.AddRange(hide_idtyvals_xs);
                new_ys.AddRange(hide_idtyvals_ys);
                
                SetXDataArray(new_xs);
                SetYDataArray(new_ys);
                
            }
        }
        // The old vertex positions no longer match the new order, so the next call recomputes
        // them.
        _vertexIndices = null;
    }
    public bool HasMultipleDirections
    {
        get
        {
            // This is true after at least one turn in X direction, and false for a single sweep or
            // an empty curve.
            return (GetVertexIndicesForCV()[0] != GetVertexIndicesForCV()[1]);
        }
    }

    public bool SupportsPowerPlot
    {
        get
        {
            DataArrayFunc dtFnc_Yaxis = YAxisDataArray as DataArrayFunc;
            // When Y is already a function array, its original unit is checked, so a curve already
            // showing power still reports support.
            if (dtFnc_Yaxis == null)
                return XUnit is Volt && YUnit is MicroAmpere || YUnit is Volt && XUnit is MicroAmpere;
            return XUnit is Volt && dtFnc_Yaxis.OrgDataArray.Unit is MicroAmpere || XUnit is MicroAmpere && dtFnc_Yaxis.OrgDataArray.Unit is Volt;
        }
    }

    public bool SupportsAnsonPlot(Method method)
    {
        if (method == null || !((method is Chronocoulometry) || (method is MultistepAmperometry)))
            return false;
        DataArrayFunc srcXAxisFnc = XAxisDataArray as DataArrayFunc;
        DataArrayFunc srcYAxisFnc = YAxisDataArray as DataArrayFunc;
        if (srcXAxisFnc != null)
            return srcXAxisFnc.OrgDataArray.Unit is Time && YUnit is MicroCoulomb;
        return XUnit is Time && (srcYAxisFnc != null ? srcYAxisFnc.OrgDataArray.Unit is MicroCoulomb : YUnit is MicroCoulomb);
    }

    public bool SupportsCottrellPlot(Method method)
    {
        if (method == null || !((method is Chronocoulometry) || (method is MultistepAmperometry)))
            return false;
        DataArrayFunc srcXAxisFnc = XAxisDataArray as DataArrayFunc;
        DataArrayFunc srcYAxisFnc = YAxisDataArray as DataArrayFunc;
        if (srcXAxisFnc != null)
            return srcXAxisFnc.OrgDataArray.Unit is Time && YUnit is MicroAmpere;
        return XUnit is Time && (srcYAxisFnc != null ? srcYAxisFnc.OrgDataArray.Unit is MicroAmpere : YUnit is MicroAmpere);
    }

    #endregion

    #region "Axis function"

    /// <summary>
    /// X-axis postion of the plot (bottom or top).
    /// </summary>
    public EnumXAxis XAxis
    {
        get => _xAxis;
        set
        {
            _xAxis = value;
            OnTitleChanged();
        }
    }

    /// <summary>
    /// The y-axis position of the plot (left or right)
    /// </summary>
    public EnumYAxis YAxis
    {
        get => _yAxis;
        set
        {
            _yAxis = value;
            OnTitleChanged();
        }
    }

    public enum EnumXAxis
    {
        Bottom,
        Top,
    }

    public enum EnumYAxis
    {
        Left,
        Right,
    }

    private EnumXAxis _xAxis = EnumXAxis.Bottom;
    private EnumYAxis _yAxis = EnumYAxis.Left;

    public void SetAxesFunction(AxisFunction axisFunction)
    {
        // The Y array is about to be replaced, so the handler comes off the old one first; it is
        // attached to the new one at the end if the curve is still live.
        YAxisDataArray.NewDataAdded -= NewDataAdded_Handler;

        //remember old data so we can dispose them
        DataArrayFunc ox = YAxisDataArray as DataArrayFunc;
        DataArrayFunc oy = XAxisDataArray as DataArrayFunc;

        //restore the original data where a function array is in use
        SetXDataArray(RestoreOriginalDataArray(XAxisDataArray));
        SetYDataArray(RestoreOriginalDataArray(YAxisDataArray));

        //dispose our old copy function array
        if (ox != null && ox.OrgDataArray != ox)
            ox?.Dispose();
        if (oy != null && oy.OrgDataArray != oy)
            oy?.Dispose();

        switch (axisFunction)
        {
            case AxisFunction.Normal:
                break;
            case AxisFunction.Derivative:
                SetYDataArray(DataArrayDerivative.GetDataArrayDerivative(XAxisDataArray, YAxisDataArray));
                break;
            case AxisFunction.SecondDerivative:
                SetYDataArray(DataArraySecondDerivative.GetDataArraySecondDerivative(XAxisDataArray, YAxisDataArray));
                break;
            case AxisFunction.Integral:
                SetYDataArray(DataArrayIntegrate.GetDataArrayIntegrate(XAxisDataArray, YAxisDataArray));
                break;
            case AxisFunction.Log:
                SetYDataArray(DataArrayLog.GetDataArrayLog(YAxisDataArray));
                break;
            case AxisFunction.Power:
                // Power needs one axis in µA and the other in V; any other pairing throws.
                bool flag = (!(YAxisDataArray.Unit is MicroAmpere) || !(XAxisDataArray.Unit is Volt)) &&
                            (!(XAxisDataArray.Unit is MicroAmpere) || !(YAxisDataArray.Unit is Volt));
                if (flag)
                    throw new Exception(StringTable.Get(-932547184));
                // Each point becomes Y times X in µW. Example: 2 µA at 0.5 V gives 1 µW.
                SetYDataArray(new DataArrayCustomFunc(string.Empty, YAxisDataArray, 
                    (da, i) => new GenericValue(da[0][i].Value * da[1][i].Value), 
                    new[] { YAxisDataArray, XAxisDataArray }, 
                    new MicroWatt(YAxisDataArray.Unit)));
                break;
            case AxisFunction.Anson:
                SetXDataArray(new DataArrayCustomFunc(axisFunction.ToString(),
                    XAxisDataArray,
                    (da, i) => (IDataValue)new GenericValue(Math.Sqrt(GetTimeSinceStepStart(da, i))),
                    new DataArray[] { MeasuredStepStartIndex, XAxisDataArray },
                    new SquareRootTime()));
                SetYDataArray(new DataArrayCustomFunc(axisFunction.ToString(),
                    YAxisDataArray,
                    delegate (DataArray[] x, int i)
                    {
                        // Charge is taken relative to the charge at the start of the point's step.
                        // At the step start point itself the value is NaN, and at index 0 or
                        // without step indices the raw value is kept. Example: the step starts at
                        // index 5, Y[5] = 10 and Y[8] = 14, so point 8 gives 4.
                        IDataValue y = (x[1] == null || i == 0) ? x[0][i] : (((int)x[1][i].Value == i) ? (IDataValue)new GenericValue(double.NaN) : new GenericValue(x[0][i].Value - x[0][(int)x[1][i].Value].Value));
                        return y;
                    },

                    new[] { YAxisDataArray, MeasuredStepStartIndex },
                    YAxisDataArray.Unit.Clone()));
                break;
            case AxisFunction.Cottrell:
                // Cottrell changes only X, to 1/√t; Y keeps the current values.
                SetXDataArray(new DataArrayCustomFunc(axisFunction.ToString(),
                    XAxisDataArray,
                    (da, i) => (IDataValue)new GenericValue(1.0 / Math.Sqrt(GetTimeSinceStepStart(da, i))),
                    new DataArray[] { MeasuredStepStartIndex, XAxisDataArray },
                    new InverseSquareRootTime()));
                break;
            default:
                throw new ArgumentOutOfRangeException(StringTable.Get(-932547163), axisFunction, null);
        }

        // While data is still arriving, the new Y array is followed, and the count is reset to its
        // current size so the next event reports only points added after the switch.
        if (!IsFinished)
        {
            YAxisDataArray.NewDataAdded += NewDataAdded_Handler;
            _lastNotifiedCount = XAxisDataArray.Count < YAxisDataArray.Count ? XAxisDataArray.Count : YAxisDataArray.Count;
        }
    }

    private static double GetTimeSinceStepStart(DataArray[] arrays, int index)
    {
        // arrays[0] holds, per point, the index of its step start, and arrays[1] holds the times.
        // Without step indices, time is counted from 0.
        double stepStart = arrays[0] == null ? 0.0 : arrays[1][(int)arrays[0][index].Value].Value;
        double current = arrays[1][index].Value;
        // While the time array is still growing, or has fewer than two points, the nominal
        // interval from DataArrayTime is used. Otherwise the spacing of the first two samples is
        // used.
        double interval = !arrays[1].IsFinished || arrays[1].Count < 2 ? (arrays[1] as DataArrayTime).IntervalTime : arrays[1][1].Value - arrays[1][0].Value;
        // One interval is added so the first point of a step gives a positive time instead of 0,
        // which would make 1/√t infinite. Example: the step starts at 2.0 s, the point is at 2.3 s
        // and the interval is 0.1 s, so the length is 0.4 s and the Anson X is about 0.632.
        double length = current - stepStart + interval;
        return length;
    }

    private DataArray RestoreOriginalDataArray(DataArray array)
    {
        DataArray original = null;
        DataArrayFunc func = array as DataArrayFunc;
        // An array that is its own original, or that has none, is returned as it is and not
        // disposed.
        bool hasOriginal = func != null && func.OrgDataArray != null && !ReferenceEquals(func.OrgDataArray, array);
        if (hasOriginal)
        {
            original = func.OrgDataArray;
            func.Dispose();
        }
        return original ?? array;
    }

    public bool SupportsAxisFunction(AxisFunction function, Method method)
    {
        switch (function)
        {
            case AxisFunction.Normal:
            case AxisFunction.Derivative:
            case AxisFunction.Log:
            case AxisFunction.SecondDerivative:
            case AxisFunction.Integral:
                return true;

            case AxisFunction.Power:
                return SupportsPowerPlot;
            case AxisFunction.Anson:
                return SupportsAnsonPlot(method);
            case AxisFunction.Cottrell:
                return SupportsCottrellPlot(method);

            default:
                throw new ArgumentOutOfRangeException(StringTable.Get(-932547504), function, null);
        }
    }

    public PeakList FindPeaks(double minPeakWidth, double minPeakHeight, bool peakShoulders = false, bool mergeOverlappingPeaks = true)
    {
        // Returns null while data is still arriving.
        if (!IsFinished)
            return null;

        // For a cyclic curve the first search covers only the part before the first vertex index;
        // the two later ranges follow.
        int start = HasMultipleDirections ? 1 : 0;
        int end = HasMultipleDirections ? GetVertexIndicesForCV()[0] : NPoints;
        var peakList = new PeakList(this, minPeakWidth, minPeakHeight, start, end, GetXDirection(), peakShoulders, mergeOverlappingPeaks);

        if (HasMultipleDirections)
        {
            int iStart = GetVertexIndicesForCV()[0];
            int iEnd = GetVertexIndicesForCV()[1];

            if (iStart != iEnd)
            {
                var peaksOnDirectionChange = new PeakList(this, minPeakWidth, minPeakHeight, iStart, iEnd, GetDirection(EnumAxes.Xaxis, iStart + 1), peakShoulders, mergeOverlappingPeaks);
                foreach (Peak p in peaksOnDirectionChange)
                    peakList.AddManualPeak(p.LeftX, p.LeftY, p.RightX, p.RightY);
            }

            if (iEnd != NPoints - 1 && iEnd > 0)
            {
                var peaksOffVertex = new PeakList(this, minPeakWidth, minPeakHeight, iEnd, NPoints, GetDirection(EnumAxes.Xaxis, iEnd + 1), peakShoulders, mergeOverlappingPeaks);
                foreach (Peak p in peaksOffVertex)
                    peakList.AddManualPeak(p.LeftX, p.LeftY, p.RightX, p.RightY);
            }
        }

        // New peaks are appended to an existing list; the returned list holds only the peaks from
        // this call.
        if (this.Peaks == null)
            this.Peaks = peakList;
        else
        {
            foreach (Peak p in peakList)
                this.Peaks.AddPeak(p);
        }
        return peakList;
    }

    public void ClearPeaks()
    {
        if (Peaks != null)
            Peaks.Clear();
    }

    /// <summary>
    /// Finds the levels
    /// </summary>
    /// <param name="minWidth">Minimal width of the peak in pixels</param>
    /// <param name="minHeight">Minimal height of the peak in pixels</param>
    public void FindLevels(float minWidth, float minHeight)
    {
        Levels = new CFALevelList(this);
        Levels.FindLevelsAsync(minWidth, minHeight).GetAwaiter().GetResult();
    }

    public void ClearLevels()
    {
        if (Levels != null)
        {
            Levels.Clear();
        }
    }

    #endregion

    #region "Finder functions"

    /// <summary>
    /// Finds the point closest to x value
    /// </summary>
    /// <param name="x">Position in x value</param>
    /// <returns></returns>
    public int FindNearestX(double x)
    {
        int num = (int)(Math.Abs(x - GetXValue(0)) / (int)GetXDirection());
        if (num < 0)
            return 0;
        if (num >= NPoints)
            return NPoints - 1;
        return num;
    }

    /// <summary>
    /// Returns the close point (searching all points)
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public int FindNearest(double x, double y)
    {
        return FindNearest(x, y, 0, NPoints - 1);
    }

    /// <summary>
    /// Finds the point closest to x and y value in return units
    /// </summary>
    /// <param name="x">x position (in raw data values)</param>
    /// <param name="y">y position (in raw data values)</param>
    /// <param name="iStart">Start searching in this range</param>
    /// <param name="iEnd">Start searching in this range</param>
    /// <returns>Index in Curve</returns>
    public int FindNearest(double x, double y, int iStart, int iEnd)
    {
        double minDistX = double.MaxValue, minDistY = double.MaxValue;
        int closest = 0;
        for (int i = iStart; i <= iEnd; i++)
        {
            // Distance in X decides; distance in Y only breaks exact X ties. Both ends of the
            // range are included, and an empty range gives 0.
            if (Math.Abs(x - GetXValue(i)) < minDistX || (Math.Abs(x - GetXValue(i)) == minDistX && Math.Abs(y - GetYValue(i)) < minDistY))
            {
                minDistX = Math.Abs(x - GetXValue(i));
                minDistY = Math.Abs(y - GetYValue(i));
                closest = i;
            }
        }
        return closest;
    }

    /// <summary>
    /// Finds the point closest to x and y value in return units
    /// </summary>
    /// <param name="x">x position (in raw data values)</param>
    /// <param name="y">y position (in raw data values)</param>
    /// <param name="iMin">Start searching in this range</param>
    /// <param name="iMax">Start searching in this range</param>
    /// <returns>Index in Curve</returns>
    public int FindNearestXCV(double x, double y, int iMin, int iMax)
    {
        double minDistX = double.MaxValue, minDistY = double.MaxValue;
        int closest = 0;
        for (int i = iMin; i <= iMax; i++)
        {
            if (Math.Abs(x - GetXValue(i)) < minDistX || (Math.Abs(x - GetXValue(i)) == minDistX && Math.Abs(y - GetYValue(i)) < minDistY))
            {
                minDistX = Math.Abs(x - GetXValue(i));
                minDistY = Math.Abs(y - GetYValue(i));
                closest = i;
            }
        }

        return closest;
    }

    /// <summary>
    /// Normalizes the axis values between 0 and 1 and compares at a visual level.
    ///  
    /// (x, y) values of the pointer
    /// (xMax, xMin, yMax, yMin) are the min and max coordinates to normalize the values
    ///       
    /// dist = sqrt( (ypointer - y)^2 + (xpointer-x)^2 )/sqrt(2) 
    ///  
    /// </summary>
    /// <param name="x">x value of the pointer</param>
    /// <param name="y">y value of the pointer</param>
    /// <param name="xMin">xMin value for the AxisRange</param>
    /// <param name="xMax">xMax value for the AxisRange</param>
    /// <param name="yMin">yMin value for the AxisRange</param>
    /// <param name="yMax">yMax value for the AxisRange</param>
    /// <returns>Returns the index of the closest point in return units</returns>
    public int FindNearestVisual(double x, double y, double xMin, double xMax, double yMin, double yMax)
    {
        double[] xValues = GetXValues();
        double[] yValues = GetYValues();

        double[] normalizedxValues = MathFunctions.NormalizeArray(xValues, xMin, xMax);
        double[] normalizedyValues = MathFunctions.NormalizeArray(yValues, yMin, yMax);

        double xRange = (x - xMin) / (xMax - xMin);
        double yRange = (y - yMin) / (yMax - yMin);

        return MathFunctions.GetNearestIndex(normalizedxValues, normalizedyValues, xRange, yRange, 0, NPoints - 1);
    }

    #endregion

    #region Calculations

    /// <summary>
    /// Calculates the local slope.
    /// If the last and first index is the same the slope for the entire curve is calculated.
    /// </summary>
    /// <param name="f">First index</param>
    /// <param name="t">Last index</param>
    /// <returns>Slope in units per point</returns>
    public float CalculateSlope(int f, int t)
    {
        float a, b, c;
        LLS(f, t, out a, out b, out c);
        return b;
    }

    /// <summary>
    /// Calculated the linear regression over the whole curve
    /// </summary>
    /// <param name="a">Offset</param>
    /// <param name="b">Slope</param>
    /// <param name="corr">Coefficient of determination</param>
    public void LLS(out float a, out float b, out float corr)
    {
        LLS(0, NPoints, out a, out b, out corr);
    }

    /// <summary>
    /// Calculated the linear regression
    /// </summary>
    /// <param name="from">Start</param>
    /// <param name="to">End</param>
    /// <param name="offset">Offset</param>
    /// <param name="slope">Slope</param>
    /// <param name="CoefDet">Coefficient of determination</param>
    public void LLS(int from, int to, out float offset, out float slope, out float CoefDet)
    {
        int i;
        double sumX = 0, sumY = 0, sumXY = 0, sumX2 = 0, sumY2 = 0;
        // The range is [min(from, to), max(from, to)), so reversed bounds work. Equal bounds give
        // n = 0 and all outputs 0, so CalculateSlope(f, f) returns 0.
        int n = Math.Abs(to - from);
        if (n == 0)
        {
            offset = 0;
            slope = 0;
            CoefDet = 0;
            return;
        }
        int start = Math.Min(from, to);
        int end = Math.Max(from, to);

        // When the second vertex lies before the end, the sums come from a cloned curve reordered
        // by CorrectIndicesCV, so the indices refer to that order and this curve is left
        // unchanged.
        if (!HasMultipleDirections || (HasMultipleDirections && GetVertexIndicesForCV()[1] == NPoints - 1))
            for (i = start; i < end; i++)
            {
                sumX += GetXValue(i);
                sumY += GetYValue(i);
                sumXY += GetXValue(i) * GetYValue(i);
                sumX2 += GetXValue(i) * GetXValue(i);
                sumY2 += GetYValue(i) * GetYValue(i);
            }
        else
        {
            using (Curve curve = new Curve(this, true))
            {
                curve.CorrectIndicesCV();
                for (i = start; i < end; i++)
                {
                    sumX += curve.GetXValue(i);
                    sumY += curve.GetYValue(i);
                    sumXY += curve.GetXValue(i) * curve.GetYValue(i);
                    sumX2 += curve.GetXValue(i) * curve.GetXValue(i);
                    sumY2 += curve.GetYValue(i) * curve.GetYValue(i);
                }
            }
        }

        // This is ordinary least squares with D = nΣx² − (Σx)². Example: points (0,1), (1,3),
        // (2,5) give D = 6, offset 1, slope 2 and a coefficient of 1. If all X are equal, D is 0
        // and every output is 0.
        double determ = n * sumX2 - sumX * sumX;

        if (Math.Abs(determ) > 0 && !double.IsNaN(determ))
        {
            offset = (float)((sumY * sumX2 - sumXY * sumX) / determ);
            slope = (float)((n * sumXY - sumX * sumY) / determ);
            // R² = (aΣy + bΣxy − (Σy)²/n) / (Σy² − (Σy)²/n); in the example this is 8/8.
            CoefDet = (float)(offset * sumY + slope * sumXY - sumY * sumY / n);
            CoefDet = CoefDet / (float)(sumY2 - sumY * sumY / n);
        }
        else
        {
            offset = 0;
            slope = 0;
            CoefDet = 0;
        }
    }

    #endregion

    #region "Histogram"

    protected override double[] GetIQRValues()
    {
        if (NPoints == 0)
            return null;

        double[] values = new double[4];

        // The integer division happens before Ceiling, so Ceiling has no effect. Example: 10
        // points give i25 = 2 and i75 = 30/4 = 7.
        int i25 = (int)Math.Ceiling((double)(NPoints / 4));
        int i75 = (int)Math.Ceiling((double)(3 * NPoints / 4));

        // Original arrays are used, so axis functions and XOffset do not affect these values. The
        // order is x25, y25, x75, y75.
        values[0] = GetOriginalXAxisDataArray()[i25].Value;
        values[1] = GetOriginalYAxisDataArray()[i25].Value;
        values[2] = GetOriginalXAxisDataArray()[i75].Value;
        values[3] = GetOriginalYAxisDataArray()[i75].Value;

        return values;
    }

    protected override int GetNPoints() => this.NPoints;

    #endregion

    #region "Hash"

    /// <summary>
    /// Force generating the hash
    /// </summary>
    public void Finish(bool redraw = true)
    {
        // The hash is generated even when the curve is already finished, but only when GenHash is
        // set.
        if (GenHash)
        {
            Hash = ComputeHashBytes();
        }
        if (IsFinished)
            return;
        // No further points are reported once the curve is finished.
        YAxisDataArray.NewDataAdded -= NewDataAdded_Handler;
        OnFinished(redraw);
    }

    internal void FinishWithHash(bool generateHash, bool redraw)
    {
        // GenHash is set only for this call and then reset to false.
        GenHash = generateHash;
        Finish(redraw);
        GenHash = false;
    }
    #endregion

    /// <summary>
    /// Return a new Curve object that has an empty curve
    /// (xdata values of 0 and ydata value of 0).
    /// </summary>
    /// <returns></returns>
    public static Curve Empty()
    {
        var curve = new Curve(
            new DataArrayPotentials(StringTable.Get(-932514055), DataArrayType.Potential),
            new DataArrayPotentials(StringTable.Get(-932514055), DataArrayType.Potential),
            StringTable.Get(-932512829));

        return curve;
    }

    #region "Selection"

    /// <summary>
    /// Gets or sets an array of bools indicating whether a point has been selected or not.
    /// For easy access while plotting and deleting selected points it is stored in an array.
    /// Value is true if selected, else false.
    /// </summary>
    public bool[] SelectedPoints
    {
        get => _selectedPoints;
        set
        {
            // Null, or an array no longer than NPoints, is accepted; a longer one throws.
            if (((value != null) && (value.Length > NPoints)))
            {
                throw new Exception(StringTable.Get(-932547505));
            }

            _selectedPoints = value;
        }
    }
    #endregion

    private bool[] _selectedPoints = null;

    private DataArray _measuredStepStartIndex = null;

    /// <summary>
    /// For MMAM curve with peak module, this holds for each dP potential in the curve the index in Stepdata, to easy get 
    /// the associated E.
    /// </summary>
    public DataArray MeasuredStepStartIndex
    {
        get => _measuredStepStartIndex;
        set => _measuredStepStartIndex = value;
    }

    #region Serialization

    /// <summary>
    /// Writes the curve, its data arrays, peaks and levels to a JsonWriter
    /// </summary>
    /// <param name="jw"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public override async Task ToJsonWriterAsync(JsonWriter jw, CancellationToken cancellationToken)
    {
        await base.ToJsonWriterAsync(jw, cancellationToken).ConfigureAwait(false);
        await WriteHeaderAsync(jw, cancellationToken).ConfigureAwait(false);

        // Cancellation is checked between sections, so a cancelled write stops between two of
        // them.
        cancellationToken.ThrowIfCancellationRequested();
        // The original array is written instead of a function view, so the file holds raw data and
        // no axis function.
        DataArray xArray = XAxisDataArray is DataArrayFunc xFnc && xFnc.OrgDataArray is not null && !ReferenceEquals(XAxisDataArray, xFnc.OrgDataArray) ? xFnc.OrgDataArray : XAxisDataArray;
        await JsonWriteHelpers.WriteObjectAsync(jw, CurveDataField.XAxisDataArray.ToString(), (w, t) => xArray.ToJsonWriterAsync(w, t), cancellationToken).ConfigureAwait(false);

        cancellationToken.ThrowIfCancellationRequested();
        DataArray yArray = YAxisDataArray is DataArrayFunc yFnc && yFnc.OrgDataArray is not null && !ReferenceEquals(YAxisDataArray, yFnc.OrgDataArray) ? yFnc.OrgDataArray : YAxisDataArray;
        await JsonWriteHelpers.WriteObjectAsync(jw, CurveDataField.YAxisDataArray.ToString(), (w, t) => yArray.ToJsonWriterAsync(w, t), cancellationToken).ConfigureAwait(false);

        if (Peaks != null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            JsonBag[] peakBags = await Peaks.ToJsonBagAsync(cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, CurveDataField.PeakList.ToString(), peakBags, cancellationToken).ConfigureAwait(false);
        }

        if (Levels != null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            JsonBag[] levelBags = await Levels.ToJsonBagAsync(cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, CurveDataField.LevelsList.ToString(), levelBags, cancellationToken).ConfigureAwait(false);
        }
    }

    public override JsonBag ToJsonBag()
    {
        var bag = base.ToJsonBag();
        this.WriteHeaderToBag(bag);

        if (XAxisDataArray is DataArrayFunc fnc && fnc.OrgDataArray is not null && !ReferenceEquals(XAxisDataArray, fnc.OrgDataArray))
            bag[CurveDataField.XAxisDataArray.ToString()] = fnc.OrgDataArray.ToJsonBag();
        else
            bag[CurveDataField.XAxisDataArray.ToString()] = XAxisDataArray.ToJsonBag();
        if (YAxisDataArray is DataArrayFunc fnc2 && fnc2.OrgDataArray is not null && !ReferenceEquals(YAxisDataArray, fnc2.OrgDataArray))
            bag[CurveDataField.YAxisDataArray.ToString()] = fnc2.OrgDataArray.ToJsonBag();
        else
            bag[CurveDataField.YAxisDataArray.ToString()] = YAxisDataArray.ToJsonBag();
        if (Peaks != null)
            bag[CurveDataField.PeakList.ToString()] = Peaks.ToJsonBag();
        if (Levels != null)
            bag[CurveDataField.LevelsList.ToString()] = Levels.ToJsonBag();

        return bag;
    }

    private void WriteHeaderToBag(JsonBag bag)
    {
        // These keys and values must match WriteHeaderAsync, since a saved curve may come from
        // either path.
        bag[CurveDataField.Type.ToString()] = GetType().ToString();
        bag[CurveDataField.XAxis.ToString()] = (int)XAxis;
        bag[CurveDataField.YAxis.ToString()] = (int)YAxis;
        bag[CurveDataField.MeasType.ToString()] = (int)MeasType;
        bag[CurveDataField.CorrosionButlerVolmer.ToString()] = CorrosionButlerVolmer;
        bag[CurveDataField.CorrosionTafel.ToString()] = CorrosionTafel;
    }

    private async Task WriteHeaderAsync(JsonWriter jw, CancellationToken cancellationToken)
    {
        await JsonWriteHelpers.WritePropertyAsync(jw, CurveDataField.Type.ToString(), GetType().ToString(), cancellationToken).ConfigureAwait(false);
        await JsonWriteHelpers.WritePropertyAsync(jw, CurveDataField.XAxis.ToString(), (int)XAxis, cancellationToken).ConfigureAwait(false);
        await JsonWriteHelpers.WritePropertyAsync(jw, CurveDataField.YAxis.ToString(), (int)YAxis, cancellationToken).ConfigureAwait(false);
        await JsonWriteHelpers.WritePropertyAsync(jw, CurveDataField.MeasType.ToString(), (int)MeasType, cancellationToken).ConfigureAwait(false);
        await JsonWriteHelpers.WriteValuesAsync(jw, CurveDataField.CorrosionButlerVolmer.ToString(), CorrosionButlerVolmer, cancellationToken).ConfigureAwait(false);
        await JsonWriteHelpers.WriteValuesAsync(jw, CurveDataField.CorrosionTafel.ToString(), CorrosionTafel, cancellationToken).ConfigureAwait(false);
    }


    public new static Curve FromJsonBag(JsonBag bag, System.Version coreVersion)
    {
        // Both enums name the member Type, so the key matches what WriteHeaderToBag
        // writes. The stored name is a type name without an assembly, so Type.GetType resolves it
        // only from the calling assembly or mscorlib.
        var type = System.Type.GetType(bag.GetValue<string>(DisplayProperty.Type.ToString()));
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        if (!typeof(Curve).IsAssignableFrom(type))
            throw new InvalidCastException(type.FullName);
        // The type must derive from Curve and have a (JsonBag, Version) constructor.
        return (Curve)System.Activator.CreateInstance(type, new object[] { bag, coreVersion });
    }

    #endregion


    #region GetTotalOverload

    /// <summary>
    /// Return the number of underloads
    /// </summary>
    /// <returns>Number of underloads</returns>
    public int GetNUnderloads()
    {
        var dtFnc = YAxisDataArray as DataArrayCurrents;
        return dtFnc == null ? 0 : dtFnc.NUnderloads;
    }

    /// <summary>
    /// Return the number of overloads
    /// </summary>
    /// <returns>Number of overloads</returns>
    public int GetNOverloads()
    {
        var dtFnc = YAxisDataArray as DataArrayCurrents;
        return dtFnc == null ? 0 : dtFnc.NOverloads;
    }
    #endregion
}
