/*
 * Stores impedance measurement data as a plottable object. A DataSetEIS holds per-point arrays
 * such as time, frequency, potential, currents, impedance parts and phase. A second structure,
 * keyed by frequency index, tracks each frequency's values against an X quantity, which is time,
 * DC potential or scaled DC current. AddRow appends rows to the data set, detects swept
 * frequencies and, when sub-scans apply, opens a new sub-scan whenever the first frequency recurs;
 * it then feeds the per-frequency arrays through AddFrequencyPoint. GenerateCurves builds plot
 * curves on demand and caches them per plot mode. JSON reading and writing store sub-scans when
 * present and the whole data set otherwise, and Finish must run once data is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Plottables
{
    /// <summary>
    /// Object for Electrochemical Impedance Spectroscopy (EIS) Data.
    /// </summary>
    public partial class EISData : Plottable
    {
        /// <summary>
        /// Event is called when <see cref="FrequencyCurves" /> change. For example when visual settings are changed.
        /// </summary>
        public event EventHandler FrequencyCurvesChanged;

        /// <summary>
        /// Called when <see cref="FrequencyCurvesChanged"/> is invoked.
        /// </summary>
        protected virtual void OnFrequencyCurvesChanged()
        {
            // Raised at the end of GenerateFrequencyCurves, after the frequency index to curve
            // dictionary has been rebuilt. The null check skips the call when no handler is
            // attached.
            if (FrequencyCurvesChanged != null) FrequencyCurvesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Server event stating that a new scan frequency scan is added to existing data.
        /// </summary>
        public event NewFreqScanAddedEventHandler NewSubScanAdded;

        /// <summary> Delegator that stats a new freqScan is added.</summary>
        /// <param name="newFreqScan">The newly-added scan index.</param>
        protected virtual void OnNewSubScanAdded(EISData newFreqScan)
        {
            // Called from AddRow right after a new sub-scan is opened. The sender is this parent
            // object and the event args carry the new sub-scan.
            if (NewSubScanAdded != null) NewSubScanAdded(this, new NewFreqScanEventArgs(newFreqScan));
        }

        /// <summary> Server event stating that new data is added.</summary>
        public event NewDataEventHandler NewDataAdded;

        /// <summary> Delegator that stats new data is added.</summary>
        /// <param name="index">The newly-added index.</param>
        protected virtual void OnNewDataAdded(int index)
        {
            // Reached through OnFrequencyDataAdded, which forwards the start index from the last
            // data-set array's own NewDataAdded event. The args carry this object together with
            // that index.
            if (NewDataAdded != null) NewDataAdded(this, new NewDataEventArgs(this, index));
        }

        /// <summary> Event data used when new-data is added. </summary>
        public class NewDataEventArgs : EventArgs
        {
            /// <summary> EIS data </summary>
            public readonly EISData EISData;
            /// <summary> Event data index</summary>
            public int Index;

            /// <summary>
            /// Internal, so only this assembly creates these args; the fields are set once here.
            /// </summary>
            internal NewDataEventArgs(EISData d, int i)
            {
                EISData = d;
                Index = i;
            }
        }

        /// <delegate> Delegate that stats new-data is added.</delegate>
        public delegate void NewDataEventHandler(object sender, NewDataEventArgs e);

        /// <summary> Event data used when new scan is added. </summary>
        public class NewFreqScanEventArgs : EventArgs
        {
            /// <summary> The new scan. </summary>
            public readonly EISData AddedScan;

            /// <summary>
            /// Holds the sub-scan passed to OnNewSubScanAdded; the field is readonly after
            /// construction.
            /// </summary>
            internal NewFreqScanEventArgs(EISData a)
            {
                AddedScan = a;
            }
        }

        /// <delegate> Delegate that is called when a new scan is added./// </delegate>
        public delegate void NewFreqScanAddedEventHandler(object sender, NewFreqScanEventArgs e);

        /// <summary>
        /// Keys used when storing EIS data as json.
        /// </summary>
        private enum EISJsonKey
        {
            /// <summary>
            /// Member names are written through ToString as JSON property names in AddJsonFields
            /// and WriteEISDataAsync and are matched against this enum in ReadJsonAsync. Renaming a
            /// member therefore changes the stored key, and files written under the old name no
            /// longer map to it when read.
            /// </summary>
            Type,
            ScanType,
            FreqType,
            SubScans,
            DataSet,
            CDC,
            FitValues,
            OcpValue,
            AppearanceFrequencySubScanCurves,
            TitleFrequencySubScanCurves,
        }

        /// <summary>
        /// Types of internal debug-variables.
        /// </summary>
        public enum DebugValueType
        {
            /// <summary>
            /// GetDebugValue maps each member to the data array of the same name. AddRow fills
            /// those four arrays together, and only when an iteration method is supplied.
            /// </summary>
            nPointsAC,
            realtintac,
            ymean,
            debugtext,
        }

        /// <summary>
        /// Types of EIS values.
        /// </summary>
        public enum EISValueType
        {
            /// <summary>
            /// Selects values in GetDataValue and also serves as keys in the per-frequency arrays.
            /// GetDataValue handles every member from X through AuxInput except miDC; miDC is used
            /// only as a per-frequency key, and the members from Other onward throw
            /// ArgumentOutOfRangeException there.
            /// </summary>
            X,
            Freq,
            Logf,
            LogZ,
            Edc,
            mEdc,
            Eac,
            Time,
            Idc,
            Iac,
            miDC,
            ZRe,
            ZIm,
            Z,
            MinPhase,
            Rct,
            LogY,
            YRe,
            YIm,
            Y,
            Cs,
            CsRe,
            CsIm,
            iDCinRange,
            AuxInput,
            Other, Point, YConcentration, YRadial, E_real, E_imag, Z_Mag, DataSpacing, Alpha, Permittivity, ComplexCapacitance, ComplexPermittivity, FlowCircuit, E_Mag, ComplexTanDelta,
        }

        /// <summary>
        /// Get the scan-type: potentialScan, currentScan or timeScan.
        /// </summary>
        public CalnoRen.Techniques.Impedance.enumScanType ScanType => eisScanType;

        /// <summary>
        /// Gets the frequency-type: fixed or scan.
        /// </summary>
        public CalnoRen.Techniques.Impedance.enumFrequencyType FreqType => eisFrequencyType;

        /// <summary> Checks if the EISdata has subscans. </summary>
        /// <value> A value indicating whether the EIS has subscans if true; otherwise false. </value>
        public bool HasSubScans => FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan && ScanType != CalnoRen.Techniques.Impedance.enumScanType.Fixed;

        /// <summary>
        /// Gets an array with the curves (for frequency-scans) that correspond to the data at a certain frequency;
        /// [0] = X vs -Z
        /// [1] = X vs Phase.
        /// </summary>
        public Dictionary<int, List<Curve>> FrequencyCurves => frequencyCurves;

        /// <summary>
        /// OCP Value of EIS measurement.
        /// </summary>
        public override float OCPValue
        {
            // Reads the OCP from the first Z array of the data set and returns NaN when there is
            // no data set or that entry is null. AddJsonFields and WriteEISDataAsync test this
            // value and skip writing OCP when it is NaN.
            get
            {
                CalnoRen.Data.DataArray ocparray;
                if (GetDataSet() == null) return float.NaN;
                // Index 0 of the Z arrays is the one that carries the OCP; SetOcpValue writes to
                // the same entry, so the two stay paired.
                ocparray = GetDataSet().GetDataArrays(CalnoRen.Data.DataArrayType.Z)[0];// the first Z is the ocp z
                if (ocparray == null) return float.NaN;
                else return ocparray.OCPValue;
            }
        }

        /// <summary>
        /// Counterpart of the OCPValue getter that writes into the same first Z array. It does
        /// nothing when no data set is attached. InitializeFromJson calls it only when the stored
        /// value is not NaN.
        /// </summary>
        internal override void SetOcpValue(float value)
        {
            CalnoRen.Data.DataArray ocparray;
            if (GetDataSet() == null)
            {
                return;
            }
            ocparray = GetDataSet().GetDataArrays(CalnoRen.Data.DataArrayType.Z)[0];// the first Z is the ocp z
            if (ocparray != null) ocparray.OCPValue = value;
        }

        /// <summary>
        /// Gets the number of points.
        /// </summary>
        public int NPoints
        {
            // Delegates to the data set's point count, so a data set must be assigned before this
            // is read. GetIQRValues and GetNPoints build on this count.
            get
            {
                return GetDataSet().NPoints;
            }
        }

        /// <summary>
        /// Single accessor for the current data set. Constructors and InitializeFromJson replace
        /// the underlying field through SetDataSet, so a reference taken before those steps can
        /// point to a discarded set.
        /// </summary>
        internal CalnoRen.Data.DataSetEIS GetDataSet()
        {
            return eisDataSet;
        }

        /// <summary>
        /// Only constructors and InitializeFromJson call this; it swaps the whole set without
        /// moving event subscriptions across.
        /// </summary>
        private void SetDataSet(CalnoRen.Data.DataSetEIS a)
        {
            this.eisDataSet = a;
        }

        /// <summary>
        /// Gets the EIS data set.
        /// </summary>
        public CalnoRen.Data.DataSetEIS EISDataSet => GetDataSet();

        /// <summary>
        /// Gets the number of frequencies of the loaded EIS-dta.
        /// </summary>
        public virtual int NFrequencies
        {
            // Counts the frequency list. With sub-scans or a fixed frequency, AddRow adds one
            // entry per new frequency index. For a single swept spectrum it adds one entry per
            // row, so the count then equals the number of points.
            get { return frequencies.Count; }
        }

        /// <summary>
        /// Gets the data-array values vs X, with respect to the frequency given by the index. A dictionary of arrays. EISdata.
        /// </summary>
        /// <param name="freq">The frequency for which to retrieve the data.</param>
        /// <returns>A data-array with values. Vs X.</returns>
        public Dictionary<EISValueType, CalnoRen.Data.DataArray> GetDataArrayVsX(int freq)
        {
            // The dictionary indexer throws KeyNotFoundException when CreateArraysVsX has not yet
            // been run for this frequency index.
            return arraysVsX[freq];
        }

        /// <summary>
        /// Get and sets the Formatted CDC.
        /// </summary>
        public string CDC
        {
            get
            {
                return cdc;
            }
            set
            {
                // String equality decides this, so assigning an equal CDC leaves SavedToFile
                // untouched, while any real change marks the data unsaved.
                if (cdc != value) SavedToFile = false;
                cdc = value;
            }
        }

        /// <summary>
        /// Gets and sets an array of CDC-values.
        /// </summary>
        public double[] CDCValues
        {
            get
            {
                // Returns an empty array instead of null, so callers such as the clone constructor
                // and the JSON writers can use Length and CopyTo directly. The field itself can
                // still be null, because InitializeFromJson writes it without this setter.
                return cdcValues == null ? new double[] { } : cdcValues;
            }
            set
            {
                // Arrays compare by reference, so assigning a new array always marks the data
                // unsaved, even when its contents equal the old ones.
                if (cdcValues != value) SavedToFile = false;
                cdcValues = value;
            }
        }

        /// <summary>
        /// Sub-scan that receives each new row in AddRow. It is replaced every time a new sub-scan
        /// opens and stays null until the first one opens, which only happens when HasSubScans is
        /// true.
        /// </summary>
        private EISDataSubScan currentSubScan;

        /// <summary>
        /// EIS data constructor.
        /// </summary>
        protected EISData() { }

        /// <summary>
        /// EIS data constructor.
        /// </summary>
        /// <param name="method">EIS method for which the data is being recoerded.</param>
        /// <param name="auxInputName">Name of Auxiliary Input (only valid when <see cref="CalnoRen.Techniques.ImpedimetricMethodBase.ExtraValueMask"/> contains CalnoRen.Techniques.ExtraValueMask.AuxInput</param>
        /// <param name="auxUnit">Unit of Auxiliary Input (only valid when <see cref="CalnoRen.Techniques.ImpedimetricMethodBase.ExtraValueMask"/> contains CalnoRen.Techniques.ExtraValueMask.AuxInput</param>
        public EISData(CalnoRen.Techniques.ImpedimetricMethodBase method, string auxInputName, CalnoRen.Units.Unit auxUnit) :
            this(method.ScanType, method.FreqType, method is CalnoRen.Techniques.ImpedimetricGstatMethod, method.Freqs)
        {
            // Bitwise mask test: true only when the AuxInput flag is set in the method's extra
            // value mask.
            bool withauxinput = (method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput;
            if (withauxinput)
            {
                // Adds a named AuxInput array to the data set. AddRow writes aux values into it
                // whenever a non-NaN aux value is passed, and new sub-scans receive a clone of it.
                GetDataSet().AddArray(CalnoRen.Data.DataArrayType.AuxInput, new CalnoRen.Data.DataArray(auxInputName, auxUnit, CalnoRen.Data.DataArrayType.AuxInput), false);
            }
        }


        /// <summary>
        /// Sets the scan and frequency types, the frequency list and one empty title pair and one
        /// default appearance pair per preset frequency. This keeps index i of all three lists
        /// aligned, which GenerateFrequencyCurves relies on. It then attaches the data set, wires
        /// events and picks the X unit.
        /// </summary>
        internal EISData(CalnoRen.Techniques.Impedance.enumScanType scanType, CalnoRen.Techniques.Impedance.enumFrequencyType freqType, CalnoRen.Data.DataSetEIS data, bool IsGSTAT, List<double> freqs = null)
        {
            eisScanType = scanType;
            eisFrequencyType = freqType;
            // The passed list is kept by reference, not copied, so later AddRow calls append to
            // the caller's list as well.
            frequencies = freqs != null ? freqs : new List<double>();
            for (int i = 0; i < frequencies.Count; i++)
            {
                // One title and appearance pair per preset frequency keeps the three lists the
                // same length.
                frequencyTitles.Add(new ValueTuple<string, string>(string.Empty, string.Empty));
                frequencyAppearances.Add(new ValueTuple<VisualSettings, VisualSettings>(new VisualSettings(), new VisualSettings()));
            }

            SetDataSet(data);

            // Only the last array of the data set is watched; its NewDataAdded is forwarded as
            // this object's NewDataAdded. LINQ Last throws on an empty sequence, so the data set
            // must already contain arrays. Finish removes this handler again.
            GetDataSet().arrays.Last().NewDataAdded += OnFrequencyDataAdded;
            // Lets changes to this plottable's own appearance spread to cached curves through
            // OnAppearanceVisualSettingsChanged.
            Appearance.VisualSettingsChanged += OnAppearanceVisualSettingsChanged;
            // Time is the X unit for every scan type except PGScan. For PGScan it is volts when
            // not galvanostatic and microamperes when it is. For example, TimeScan gives Time and
            // a potentiostatic PGScan gives Volt. CreateArraysVsX and AddFrequencyPoint test for
            // Volt to choose potential or current as X.
            XUnit = scanType != CalnoRen.Techniques.Impedance.enumScanType.PGScan ? (CalnoRen.Units.Unit)new CalnoRen.Units.Time() :
                    !IsGSTAT ? new CalnoRen.Units.Volt() : new CalnoRen.Units.MicroAmpere();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EISData" /> class for cloning.
        /// </summary>
        /// <param name="eis">The eis.</param>
        /// <param name="cloneData">if set to <c>true</c> [clone data].</param>
        public EISData(EISData eis, bool cloneData = true)
        {
            // Cloning copies the scan and frequency types first, because HasSubScans is derived
            // from them and decides which rebuild path runs below.
            eisScanType = eis.eisScanType;
            eisFrequencyType = eis.eisFrequencyType;
            // Copies the frequencies into a new list, so edits on the clone never reach the
            // source's list.
            var copiedFrequencies = new double[eis.frequencies.Count];
            eis.frequencies.CopyTo(copiedFrequencies);
            frequencies = copiedFrequencies.ToList();
            // Each appearance pair is cloned, so curves of the clone can change colours and
            // symbols without touching the source.
            frequencyAppearances = eis.frequencyAppearances.Select((r) => (r.Item1.Clone(), r.Item2.Clone())).ToList();
            frequencyTitles = eis.frequencyTitles.Select((a) => (a.Item1, a.Item2)).ToList();
            // This and the following assignments go through the property setters. The CDCValues
            // assignment always marks SavedToFile false, because a new array reference never
            // equals the field's current value.
            CDC = eis.CDC;
            // Safe even when the source has no fit values, because the CDCValues getter returns an
            // empty array instead of null.
            CDCValues = new double[eis.CDCValues.Length];
            eis.CDCValues.CopyTo(CDCValues, 0);
            XUnit = eis.XUnit;
            if (HasSubScans)
            {// we need to make sure the dataset is for all subscans, so make EIS-dataset
                // Starts from an empty DataSetEIS. Only array types this fresh set already
                // contains receive data below; other types in the source sub-scans are skipped.
                SetDataSet(new CalnoRen.Data.DataSetEIS());
                subScans = new List<EISDataSubScan>();
                foreach (var s in eis.subScans)
                {
                    // Each source sub-scan is cloned with this object as parent. Its arrays are
                    // then appended to the matching arrays of the combined data set, so the
                    // combined set is the sub-scans concatenated in order.
                    var ss = new EISDataSubScan(this, s, cloneData);
                    //loop all data and select the values from the original subscan dataset.
                    subScans.Add(ss);
                    foreach (var data in ss.GetDataSet())
                    {
                        if (GetDataSet().ContainsArrayType(data.ArrayType))
                        {
                            // With cloneData false, the source sub-scan's array is handed to
                            // AddRange directly instead of a cloned copy.
                            GetDataSet().GetLastOfType(data.ArrayType).AddRange(cloneData ? data.Clone(true) : data);
                        }
                    }
                }
                // Here the frequency count and values come from the first sub-scan.
                for (int i = 0; i < subScans.First().NPoints; i++)
                {
                    // Frequency count and values come from the first sub-scan, and First throws if
                    // there are none. For each index i, missing frequency, appearance and title
                    // entries are filled first, then the per-frequency arrays are created.
                    if (frequencies.Count < i + 1) frequencies.Add(subScans.First().GetDataValue(EISValueType.Freq, i));
                    // Relies on the source's appearance and title lists being at least as long as
                    // the first sub-scan's point count.
                    if (frequencyAppearances.Count < i + 1) this.frequencyAppearances.Add((eis.frequencyAppearances[i].Item1.Clone(), eis.frequencyAppearances[i].Item2.Clone()));
                    if (frequencyTitles.Count < i + 1) this.frequencyTitles.Add((eis.frequencyTitles[i].Item1, eis.frequencyTitles[i].Item2));
                    // CreateArraysVsX adds its inner keys with Dictionary.Add, so it may run only
                    // once per index. This new instance starts with an empty dictionary, so each
                    // index is created exactly once here.
                    CreateArraysVsX(i);
                    // Frequency index and data index are both i, because point i of every sub-scan
                    // is frequency i. For example, three sub-scans of five frequencies give five
                    // keys, each holding three X points in sub-scan order.
                    foreach (var freqscan in subScans) { AddFrequencyPoint(i, i, freqscan); }
                }
            }
            else
            {
                // Without sub-scans, the source's arrays are copied into a fresh set under the
                // same type filter as above.
                SetDataSet(new CalnoRen.Data.DataSetEIS());
                foreach (var data in eis.GetDataSet())
                {
                    if (GetDataSet().ContainsArrayType(data.ArrayType))
                    {
                        GetDataSet().GetLastOfType(data.ArrayType).AddRange(cloneData ? data.Clone(true) : data);
                    }
                }
                // HasSubScans is false here, so a non-Fixed scan type means a fixed frequency
                // tracked over time or DC level. Every point then belongs to frequency index 0.
                // For example, a 20-point time scan yields one frequency entry and 20 X points in
                // the per-frequency arrays for index 0.
                if (ScanType != CalnoRen.Techniques.Impedance.enumScanType.Fixed)
                {
                    if (frequencies.Count < 1) frequencies.Add(GetDataValue(EISValueType.Freq, 0));
                    if (frequencyAppearances.Count < 1) this.frequencyAppearances.Add((eis.frequencyAppearances[0].Item1.Clone(), eis.frequencyAppearances[0].Item2.Clone()));
                    if (frequencyTitles.Count < 1) this.frequencyTitles.Add((eis.frequencyTitles[0].Item1, eis.frequencyTitles[0].Item2));
                    CreateArraysVsX(0);
                    for (int i = 0; i < GetDataSet().NPoints; i++)
                        AddFrequencyPoint(0, i, this);
                }
                else
                    for (int i = 0; i < GetDataSet().NPoints; i++)
                    {
                        // Fixed scan type means a single spectrum, and the list is filled with
                        // each point's own frequency.
                        if (frequencies.Count < i + 1) frequencies.Add(GetDataValue(EISValueType.Freq, i));
                    }
            }

            // The hash bytes are copied into a new array instead of sharing the source's array.
            Hash = eis.Hash == null ? (byte[])null : new byte[eis.Hash.Length];
            if (eis.Hash != null) eis.Hash.CopyTo(Hash, 0);
            // Finishes the rebuilt data set and curves and raises OnFinished, as for freshly
            // measured data.
            this.Finish();
        }

        /// <summary>
        /// Generates a title from an impedimetricMethod.
        /// </summary>
        /// <param name="impedimetricMethod">The impedimetric method.</param>
        /// <returns>Title formatted string for the plottable.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">impedimetricMethod</exception>
        /// <remarks>Currently this is used only for scan title generation.</remarks>
        public static string GenerateTitle(CalnoRen.Techniques.ImpedimetricMethodBase impedimetricMethod)
        {
            // Prefix: one formatted fixed frequency in hertz, or the frequency count. For example,
            // a time scan over 25 frequencies gives "Time Scan, 25 frequencies, EIS".
            string title = impedimetricMethod.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed ? new CalnoRen.Units.Hertz().Format(impedimetricMethod.FixedFrequency) + ", EIS" : $"{impedimetricMethod.nFrequencies} frequencies, EIS";

            string retval;
            switch (impedimetricMethod.ScanType)
            {
                case CalnoRen.Techniques.Impedance.enumScanType.PGScan:
                    // PGScan is labelled "PG Scan" for ImpedimetricMethod and "GStat Scan" for any
                    // other method type.
                    retval = (impedimetricMethod is CalnoRen.Techniques.ImpedimetricMethod) ? "PG Scan, " + title : "GStat Scan, " + title; break;
                case CalnoRen.Techniques.Impedance.enumScanType.TimeScan:
                    retval = "Time Scan, " + title; break;
                case CalnoRen.Techniques.Impedance.enumScanType.Fixed:
                    retval = title; break;
                // Any scan type outside the three handled cases throws.
                default: throw new ArgumentOutOfRangeException(nameof(impedimetricMethod));
            }
            return retval;
        }

        /// <summary>
        /// Gets the scan type for an impedimetricMethod.
        /// </summary>
        /// <param name="impedimetricMethod">The impedimetric method.</param>
        /// <returns>The scan type of the impedimetric method.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">impedimetricMethod</exception>
        public static string GetScanTypeString(CalnoRen.Techniques.ImpedimetricMethodBase impedimetricMethod)
        {
            switch (impedimetricMethod.ScanType)
            {
                case CalnoRen.Techniques.Impedance.enumScanType.PGScan:
                    // PGScan is labelled "PG Scan" for ImpedimetricMethod and "EGStat Scan"
                    // otherwise; other scan types throw at the default case.
                    return impedimetricMethod is CalnoRen.Techniques.ImpedimetricMethod ? "PG Scan" : "EGStat Scan";
                case CalnoRen.Techniques.Impedance.enumScanType.TimeScan:
                    return "Time Scan";
                case CalnoRen.Techniques.Impedance.enumScanType.Fixed:
                    return "Fixed Frequency";
                default: throw new ArgumentOutOfRangeException(nameof(impedimetricMethod));
            }
        }

        /// <summary>
        /// Reads one JSON object. Keys that match DisplayProperty go to the base Plottable reader,
        /// and keys that match EISJsonKey are collected into locals. InitializeFromJson then
        /// applies everything in one step, so the order of keys in the file does not matter. A
        /// passed destination is filled in place; otherwise one is created with the protected
        /// constructor.
        /// </summary>
        internal async static Task<EISData> ReadJsonAsync(Newtonsoft.Json.JsonReader jr, System.Version version, bool isGstat, System.Threading.CancellationToken cancellationToken, EISData dest)
        {
            // Defaults used when a key is missing: fixed scan and frequency types, empty CDC, null
            // fit values and NaN OCP. InitializeFromJson treats NaN OCP as absent.
            var scanType = CalnoRen.Techniques.Impedance.enumScanType.Fixed;
            var freqType = CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed;
            string cdc = string.Empty;
            double[] fitValues = null;
            var subScanList = new List<EISDataSubScan>();
            CalnoRen.Data.DataSetEIS dataSet = null;
            float ocp = float.NaN;
            dest = dest ?? new EISData();
            var appearances = new List<(VisualSettings, VisualSettings)>();
            var titles = new List<(string, string)>();

            await JsonReaderExtensions.ReadEnumPairAsync<DisplayProperty, EISJsonKey>(jr,
                (property) => Plottable.FromJsonReaderAsync(jr, dest, property),
                async (key) =>
                {
                    switch (key)
                    {
                        case EISJsonKey.ScanType:
                            // A null or missing integer falls back to Fixed; the frequency type
                            // below falls back to the enum's zero value instead.
                            scanType = (CalnoRen.Techniques.Impedance.enumScanType)(await jr.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault((int)CalnoRen.Techniques.Impedance.enumScanType.Fixed);
                            break;
                        case EISJsonKey.FreqType:
                            freqType = (CalnoRen.Techniques.Impedance.enumFrequencyType)(await jr.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault();
                            break;
                        case EISJsonKey.SubScans:
                            // Each sub-scan is loaded with dest as its parent, before dest itself
                            // is initialised.
                            await JsonReaderExtensions.ReadListAsync(jr, subScanList, () => EISDataSubScan.LoadFromJsonAsync(jr, version, dest, isGstat, cancellationToken)).ConfigureAwait(false);
                            break;
                        case EISJsonKey.DataSet:
                            dataSet = (CalnoRen.Data.DataSetEIS)await CalnoRen.Data.DataSetEIS.DataSetEISFromJson(jr, version, cancellationToken).ConfigureAwait(false);
                            break;
                        case EISJsonKey.CDC:
                            cdc = await jr.ReadAsStringAsync().ConfigureAwait(false);
                            break;
                        case EISJsonKey.FitValues:
                            var values = new List<double>();
                            // Null list entries are read as NaN, so the fit-value array keeps one
                            // slot per stored entry.
                            await JsonReaderExtensions.ReadListAsync(jr, values, () => Task.FromResult(((double?)jr.Value).GetValueOrDefault(double.NaN))).ConfigureAwait(false);
                            fitValues = values.ToArray();
                            break;
                        case EISJsonKey.OcpValue:
                            // Any OCP value read here is applied only after the data set exists,
                            // in InitializeFromJson.
                            ocp = await JsonReaderExtensions.ReadSingleAsync(jr).ConfigureAwait(false);
                            break;
                        case EISJsonKey.AppearanceFrequencySubScanCurves:
                            // Each entry is a nested list of visual settings, and its first two
                            // elements become the pair. An entry with fewer than two elements
                            // throws from the list indexer.
                            await JsonReaderExtensions.ReadListAsync(jr, appearances, async () =>
                            {
                                var settings = new List<VisualSettings>();
                                await JsonReaderExtensions.ReadListAsync(jr, settings, () => VisualSettings.VisualSettingsFromJson(jr)).ConfigureAwait(false);
                                return (settings[0], settings[1]);
                            }).ConfigureAwait(false);
                            break;
                        case EISJsonKey.TitleFrequencySubScanCurves:
                            await JsonReaderExtensions.ReadListAsync(jr, titles, async () =>
                            {
                                var pair = new List<string>();
                                // Null strings become empty, so UseDefaultPrimaryTitle and
                                // UseDefaultSecondaryTitle treat them as unset and generate the
                                // default titles.
                                await JsonReaderExtensions.ReadListAsync(jr, pair, () => Task.FromResult((string)jr.Value ?? string.Empty)).ConfigureAwait(false);
                                return (pair[0], pair[1]);
                            }).ConfigureAwait(false);
                            break;
                    }
                },
                false).ConfigureAwait(false);

            // Runs only after the whole object has been read, because HasSubScans and the X unit
            // depend on the scan and frequency types, which may appear anywhere in the object.
            dest.InitializeFromJson(scanType, freqType, cdc, fitValues, subScanList, dataSet, ocp, appearances, titles, isGstat);
            return dest;
        }

        /// <summary>
        /// Types are set first, since HasSubScans and the X unit depend on them. The appearance and
        /// title lists read from the file are adopted as they are. The frequency list and
        /// per-frequency arrays are always rebuilt from the data instead of being read.
        /// </summary>
        private void InitializeFromJson(CalnoRen.Techniques.Impedance.enumScanType scanType, CalnoRen.Techniques.Impedance.enumFrequencyType freqType, string cdc, double[] fitvalues, List<EISDataSubScan> subscan, CalnoRen.Data.DataSetEIS dataset, float ocpvalue, List<(VisualSettings, VisualSettings)> appearanceAC, List<(string, string)> titles, bool isgstat)
        {
            eisScanType = scanType;
            eisFrequencyType = freqType;
            this.cdc = cdc;
            cdcValues = fitvalues;
            frequencies = new List<double>();
            this.frequencyAppearances = appearanceAC;
            this.frequencyTitles = titles;
            // Same X unit rule as the internal constructor: Time unless PGScan, then Volt or, for
            // galvanostatic data, MicroAmpere.
            XUnit = scanType != CalnoRen.Techniques.Impedance.enumScanType.PGScan ? (CalnoRen.Units.Unit)new CalnoRen.Units.Time() : !isgstat ? new CalnoRen.Units.Volt() : new CalnoRen.Units.MicroAmpere();
            if (HasSubScans)
            {
                // The loaded sub-scans are adopted directly, and their arrays are appended to the
                // combined set without cloning.
                SetDataSet(new CalnoRen.Data.DataSetEIS());
                subScans = new List<EISDataSubScan>();
                foreach (var s in subscan)
                {
                    subScans.Add(s);
                    foreach (var data in s.GetDataSet())
                    {
                        if (GetDataSet().ContainsArrayType(data.ArrayType))
                        {
                            GetDataSet().GetLastOfType(data.ArrayType).AddRange(data);
                        }
                    }
                }
                for (int i = 0; i < subScans.First().NPoints; i++)
                {
                    // Frequencies come from the first sub-scan. Missing appearance and title
                    // entries are padded with defaults, so a file with fewer entries than
                    // frequencies still keeps every index valid for curve generation.
                    frequencies.Add(subScans.First().GetDataValue(EISValueType.Freq, i));
                    if (frequencyAppearances.Count < i + 1) frequencyAppearances.Add(new ValueTuple<VisualSettings, VisualSettings>(new VisualSettings(), new VisualSettings()));
                    if (frequencyTitles.Count < i + 1) frequencyTitles.Add(new ValueTuple<string, string>(string.Empty, string.Empty));
                    CreateArraysVsX(i);
                    foreach (var freqscan in subScans) { AddFrequencyPoint(i, i, freqscan); }
                }
            } // base object
            else
            {
                // Adopts the data set read from the DataSet key. If that key was absent the set is
                // null, and the NPoints access on the next line throws, so non-sub-scan data
                // requires a stored DataSet.
                SetDataSet(dataset);
                // With no points, no frequency entry and no per-frequency arrays are created, so
                // GenerateFrequencyCurves later finds none.
                if (ScanType != CalnoRen.Techniques.Impedance.enumScanType.Fixed && GetDataSet().NPoints > 0)
                {
                    frequencies.Add(GetDataValue(EISValueType.Freq, 0));
                    // Ensures index 0 exists in both lists. When appearances are missing a title
                    // is added as well, and the check below adds a title only if it is still
                    // missing, so a title list that already has one entry is not padded again.
                    if (frequencyAppearances.Count < 1)
                    {
                        frequencyAppearances.Add(new ValueTuple<VisualSettings, VisualSettings>(new VisualSettings(), new VisualSettings()));
                        frequencyTitles.Add(new ValueTuple<string, string>(string.Empty, string.Empty));
                    }
                    if (frequencyTitles.Count < 1) frequencyTitles.Add(new ValueTuple<string, string>(string.Empty, string.Empty));
                    CreateArraysVsX(0);
                    for (int i = 0; i < GetDataSet().NPoints; i++)
                        AddFrequencyPoint(0, i, this);
                }
                else
                {
                    // Single spectrum: one frequency entry per point.
                    for (int i = 0; i < GetDataSet().NPoints; i++)
                    {
                        frequencies.Add(GetDataValue(EISValueType.Freq, i));
                    }
                }
            }
            // NaN marks that the file carried no OCP, so any OCP already held by the data set is
            // kept.
            if (!float.IsNaN(ocpvalue))
            {
                SetOcpValue(ocpvalue);
            }
            // Finish runs last, once the data set, sub-scans and frequency arrays are complete.
            Finish();
        }

        /// <summary>
        /// Converts the json.
        /// </summary>
        /// <returns>The json object.</returns>
        public override CalnoRen.DataFiles.JsonBag ToJsonBag()
        {
            // Base fields come first, then the EIS fields. After that come either the SubScans
            // list or the whole DataSet, matching the two keys ReadJsonAsync accepts.
            CalnoRen.DataFiles.JsonBag json = base.ToJsonBag();
            AddJsonFields(json);

            if (HasSubScans)
            {
                // GetSubScans splits the data on first use when no sub-scans are stored yet. The
                // Select is not materialised here, so the sub-scan bags are built when the value
                // is enumerated.
                json[EISJsonKey.SubScans.ToString()] = GetSubScans().Select(x => x.ToJsonBag());
            }
            else
            {
                json[EISJsonKey.DataSet.ToString()] = GetDataSet().ToJsonBag();
            }
            return json;
        }

        private void AddJsonFields(CalnoRen.DataFiles.JsonBag json)
        {
            // Stores the full runtime type name, so a subclass instance records its own type.
            json[EISJsonKey.Type.ToString()] = this.GetType().ToString();
            json[EISJsonKey.ScanType.ToString()] = (int)eisScanType;
            json[EISJsonKey.FreqType.ToString()] = (int)eisFrequencyType;
            json[EISJsonKey.CDC.ToString()] = CDC;
            json[EISJsonKey.FitValues.ToString()] = CDCValues;
            // OCP is omitted when NaN; on reading, the NaN default then leaves the OCP unset
            // again.
            if (!float.IsNaN(OCPValue))
                json[EISJsonKey.OcpValue.ToString()] = OCPValue;
            // Each appearance pair becomes a two-element array, which ReadJsonAsync reads back as
            // settings[0] and settings[1].
            json[EISJsonKey.AppearanceFrequencySubScanCurves.ToString()] = frequencyAppearances.Select((r) => new CalnoRen.DataFiles.JsonBag[] { r.Item1.ToJsonBag(), r.Item2.ToJsonBag() }).ToArray();
            json[EISJsonKey.TitleFrequencySubScanCurves.ToString()] = frequencyTitles.Select((a) => new string[] { a.Item1, a.Item2 }).ToArray();
        }

        /// <summary>
        /// Converts a json To eis data.
        /// </summary>
        /// <param name="jw">The <see cref="Newtonsoft.Json.JsonWriter"/>.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        public override async Task ToJsonWriterAsync(Newtonsoft.Json.JsonWriter jw, System.Threading.CancellationToken cancellationToken)
        {
            // Streams the same layout as ToJsonBag. Cancellation is checked after the header
            // fields and before each sub-scan, so a large file can stop between sub-scans.
            await base.ToJsonWriterAsync(jw, cancellationToken).ConfigureAwait(false);
            await WriteEISDataAsync(jw, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            if (HasSubScans)
            {
                await JsonWriteHelpers.WriteArrayAsync(jw, EISJsonKey.SubScans.ToString(), async (w, c) =>
                {
                    var allSubScans = GetSubScans();
                    for (int i = 0; i < allSubScans.Count; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var subScan = allSubScans[i];
                        // Each sub-scan is written as an unnamed object inside the SubScans array.
                        await JsonWriteHelpers.WriteObjectAsync(w, string.Empty, (sw, sc) => subScan.ToJsonWriterAsync(sw, sc), c).ConfigureAwait(false);
                    }
                }, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Without sub-scans the whole data set is written under the DataSet key.
                await JsonWriteHelpers.WriteObjectAsync(jw, EISJsonKey.DataSet.ToString(), (w, c) => GetDataSet().ToJsonWriterAsync(w, c), cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes the scalar EIS fields and the per-frequency appearance and title arrays in the
        /// same order and with the same keys as AddJsonFields.
        /// </summary>
        private async Task WriteEISDataAsync(Newtonsoft.Json.JsonWriter jw, System.Threading.CancellationToken cancellationToken)
        {
            await JsonWriteHelpers.WritePropertyAsync(jw, EISJsonKey.Type.ToString(), GetType().ToString(), cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, EISJsonKey.ScanType.ToString(), (int)eisScanType, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, EISJsonKey.FreqType.ToString(), (int)eisFrequencyType, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, EISJsonKey.CDC.ToString(), CDC, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WriteValuesAsync(jw, EISJsonKey.FitValues.ToString(), CDCValues, cancellationToken).ConfigureAwait(false);
            if (!float.IsNaN(OCPValue))
                await JsonWriteHelpers.WritePropertyAsync(jw, EISJsonKey.OcpValue.ToString(), OCPValue, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WriteArrayAsync(jw, EISJsonKey.AppearanceFrequencySubScanCurves.ToString(), WriteAppearancePairsAsync, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WriteArrayAsync(jw, EISJsonKey.TitleFrequencySubScanCurves.ToString(), WriteTitlePairsAsync, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes one inner array per frequency index, holding the primary and secondary appearance
        /// bags in that order.
        /// </summary>
        private async Task WriteAppearancePairsAsync(Newtonsoft.Json.JsonWriter jw, System.Threading.CancellationToken cancellationToken)
        {
            foreach (var bags in frequencyAppearances.Select((r) => new CalnoRen.DataFiles.JsonBag[] { r.Item1.ToJsonBag(), r.Item2.ToJsonBag() }))
            {
                await JsonWriteHelpers.WriteArrayAsync(jw, string.Empty, async (w, c) =>
                {
                    foreach (var bag in bags)
                        await JsonWriteHelpers.WriteBagAsync(w, string.Empty, bag, c).ConfigureAwait(false);
                }, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes one two-string array per frequency index, primary title first; the reader turns
        /// nulls back into empty strings.
        /// </summary>
        private async Task WriteTitlePairsAsync(Newtonsoft.Json.JsonWriter jw, System.Threading.CancellationToken cancellationToken)
        {
            foreach (var titles in frequencyTitles.Select((a) => new string[] { a.Item1, a.Item2 }))
            {
                await JsonWriteHelpers.WriteValuesAsync(jw, string.Empty, titles, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Get array with IQR-values of X and Y to calculate the IQR-values.
        /// </summary>
        /// <returns>Y values.</returns>
        protected override double[] GetIQRValues()
        {
            // Returns ZRe and ZIm at the lower and upper quartile positions as [ZRe q1, ZIm q1,
            // ZRe q3, ZIm q3], or null when there are no points.
            double[] iqrs;
            int q3Index, q1Index;

            if (NPoints == 0) return null;

            iqrs = new double[4];

            // The divisions run on integers before Ceiling is applied. For 10 points, q1 is 10/4 =
            // 2 and q3 is 30/4 = 7; for 1 point both indices are 0.
            q1Index = (int)Math.Ceiling((double)(NPoints / 4));
            q3Index = (int)Math.Ceiling((double)(3 * NPoints / 4));

            iqrs[0] = GetDataValue(EISValueType.ZRe, q1Index);
            iqrs[1] = GetDataValue(EISValueType.ZIm, q1Index);
            iqrs[2] = GetDataValue(EISValueType.ZRe, q3Index);
            iqrs[3] = GetDataValue(EISValueType.ZIm, q3Index);

            return iqrs;
        }

        /// <summary>
        /// Gets the size of the cyclic-voltammogram.
        /// </summary>
        /// <returns>Size of the loaded cyclic-voltammogrma.</returns>
        protected override int GetNPoints()
        {
            // Point count of the data set, the same value NPoints gives.
            int npoints = NPoints;

            return npoints;
        }


        /// <summary>
        /// Retrieves a point from the last point.
        /// </summary>
        public void Finish()
        {
            // Finishes the data set, detaches the forwarded add-data handler and finishes
            // sub-scans and cached curves. It then computes hashes when GenHash is set and raises
            // OnFinished.
            GetDataSet().Finish();
            // After this, additions to the data set no longer raise NewDataAdded. Removing a
            // handler that was never attached, as in the clone path, has no effect.
            GetDataSet().arrays.Last().NewDataAdded -= OnFrequencyDataAdded;
            if (subScans != null) { foreach (var freqscan in subScans) { freqscan.Finish(); } }
            // Unfinished curves other than the last get Finish(false). The last curve, and any
            // curve already finished, get Finish(true).
            if (primaryCurves != null) { foreach (var c in primaryCurves) { if (!c.IsFinished && primaryCurves.Last() != c) c.Finish(false); else c.Finish(true); } }
            if (secondaryCurves != null) { foreach (var c in secondaryCurves) { if (!c.IsFinished && secondaryCurves.Last() != c) c.Finish(false); else c.Finish(true); } }

            // Sub-scan hashes are computed before this object's own hash.
            if (GenHash)
            {
                //first, generate the hashes for all the sub-scans.
                if (HasSubScans)
                    foreach (var freqscan in subScans) { freqscan.Hash = freqscan.ComputeHashBytes(); }
                Hash = ComputeHashBytes();
            }

            OnFinished(true);
        }

        /// <summary>
        /// GenHash is set only for this call and reset afterwards, so later plain Finish calls do
        /// not compute hashes.
        /// </summary>
        internal void FinishWithHash(bool hashisneeded)
        {
            GenHash = hashisneeded;
            Finish();
            GenHash = false;
        }

        /// <summary>
        /// Bridges the data-array event to this object's NewDataAdded, passing the first new index.
        /// </summary>
        private void OnFrequencyDataAdded(object sender, CalnoRen.Data.ArrayDataAddedEventArgs e)
        {
            OnNewDataAdded(e.StartIndex);
        }

        /// <summary>
        /// Gets the <see cref="Units.Unit"/> of the X-axis.
        /// </summary>
        /// <value>The <see cref="Units.Unit"/> of the x-axis.</value>
        public CalnoRen.Units.Unit XUnit
        {
            get
            {
                return xUnit;
            }
            protected set
            {
                // Changing the unit later does not rebuild per-frequency arrays that already
                // exist, because their X array was chosen from the unit when they were created.
                this.xUnit = value;
            }
        }

        /// <summary>
        /// Generates and retrieves the <see cref="Curve"/>s needed for plotting.
        /// </summary>
        /// <param name="plotMode">Plot mode.</param>
        /// <param name="secondaryPlot">Set to true to get secondary plot.</param>
        /// <param name="onlyIfExists">if set to true, null will be returned if the curves have not been generated.</param>
        /// <returns>An array with one curve for primary plot and array with two curves for secondary plot.</returns>
        public Curve[] GenerateCurves(EISPlotModes plotMode, bool secondaryPlot = false, bool onlyIfExists = false)
        {
            // Returns the cached curves for the primary or secondary slot when the requested mode
            // matches the cached mode. Otherwise the cached curves are disposed and new ones are
            // built and cached together with the mode.
            Curve curve;
            List<Curve> curves;
            CalnoRen.Data.DataArray logFArray, Phase, zre, zim, zarray;
            Curve[] outCurves;

            // A cache exists, so onlyIfExists is not consulted. A different mode regenerates the
            // curves even when onlyIfExists is true.
            if (!secondaryPlot && primaryCurves != null)
            {
                if (plotMode == primaryPlotMode)
                {
                    return primaryCurves;
                }
                else
                {
                    foreach (var c in primaryCurves)
                        c.Dispose();
                }
            }
            else if (secondaryPlot && secondaryCurves != null)
            {
                if (plotMode == secondaryPlotMode)
                {
                    return secondaryCurves;
                }
                else
                {
                    foreach (var c in secondaryCurves)
                        c.Dispose();
                }
            }
            else if (onlyIfExists)
            {
                // Only when the requested slot has no cache does onlyIfExists short-circuit,
                // returning an empty array.
                return new Curve[0];
            }

            curves = new List<Curve>();
            // The frequency-curve dictionary is cleared on every rebuild, including modes that do
            // not use it.
            if (frequencyCurves != null) frequencyCurves.Clear();

            // Despite its name this is the linear frequency array; the log version is derived from
            // it just below.
            logFArray = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Frequency);
            Phase = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Phase);
            zre = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZRe);
            zim = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZIm);
            zarray = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Z);
            // Log-scaled view of the frequency array, shared as the X data by all the log f modes
            // below.
            CalnoRen.Data.DataArray logfarray = CalnoRen.Data.DataArrayLog.GetDataArrayLog(logFArray);
            switch (plotMode)
            {
                // None yields an empty curve array, which is still cached together with its mode.
                case EISPlotModes.None:
                    break;
                case EISPlotModes.ZZvsX:
                case EISPlotModes.ZPhasevsX:
                case EISPlotModes.RctvsX:
                case EISPlotModes.YYvsX:
                case EISPlotModes.YvsX:
                case EISPlotModes.CvsX:
                case EISPlotModes.CCvsX:
                    // The versus-X modes build one or two curves per frequency index. RctvsX
                    // produces none.
                    curves = GenerateFrequencyCurves(plotMode);
                    break;
                case EISPlotModes.LogZvsLogF:                   //Spectrum
                    // Spectrum: log of |Z| against log f, drawn with circle symbols.
                    curve = new Curve(logfarray, CalnoRen.Data.DataArrayLog.GetDataArrayLog(zarray), Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                    curves.Add(curve);
                    break;
                case EISPlotModes.LogZPhasevsLogF:              //Bode
                    // Bode: log |Z| on the left axis and phase on the right axis. The second curve
                    // copies the first curve's colour so the two read as one data set.
                    curve = new Curve(logfarray, CalnoRen.Data.DataArrayLog.GetDataArrayLog(zarray), Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                    curves.Add(curve);
                    Curve curve2 = new Curve(logfarray, Phase, Title, false);
                    curve2.Appearance.CopyAppearance(this.Appearance, false, true);
                    curve2.Appearance.Color = curve.Appearance.Color;
                    curve2.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                    curve2.YAxis = Curve.EnumYAxis.Right;
                    curves.Add(curve2);
                    break;
                case EISPlotModes.ZvsZ:                         //Nyquist
                    // Nyquist: ZRe against the ZIm array. AddRow stores the negated imaginary
                    // part, so the Y values are -Zim.
                    curve = new Curve(zre, zim, Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                    curves.Add(curve);
                    break;
                case EISPlotModes.YvsY:
                    // Admittance: YRe against YIm, with triangle symbols like the impedance
                    // Nyquist plot.
                    curve = new Curve(GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YRe), GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YIm), Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                    curves.Add(curve);
                    break;
                case EISPlotModes.YYvsLogF:
                    // Real admittance on the left axis and imaginary admittance on the right axis,
                    // both against log f, with matching colours.
                    curve = new Curve(logfarray, GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YRe), Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                    curves.Add(curve);
                    Curve curve2Y = new Curve(logfarray, GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YIm), Title, false);
                    curve2Y.YAxis = Curve.EnumYAxis.Right;
                    curve2Y.Appearance.CopyAppearance(this.Appearance, false, true);
                    curve2Y.Appearance.Color = curve.Appearance.Color;
                    curve2Y.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                    curves.Add(curve2Y);
                    break;
                case EISPlotModes.LogYvsLogF:
                    // Log of |Y| against log f, a single curve.
                    var logY = CalnoRen.Data.DataArrayLog.GetDataArrayLog(GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Y));
                    curve = new Curve(logfarray, logY, Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                    curves.Add(curve);
                    break;
                case EISPlotModes.CsImvsCsRe:
                    // Imaginary against real series capacitance, a single curve with circle
                    // symbols.
                    curve = new Curve(GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.CsRe), GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.CsIm), Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                    curves.Add(curve);
                    break;
                case EISPlotModes.ZPhasevsLogF:
                    // Linear |Z| on the left axis and phase on the right axis, both against log f.
                    curve = new Curve(logfarray, zarray, Title, false);
                    curve.Appearance.CopyAppearance(this.Appearance, true, true);
                    curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                    curves.Add(curve);
                    curve2 = new Curve(logfarray, Phase, Title, false);
                    curve2.Appearance.CopyAppearance(this.Appearance, false, true);
                    curve2.Appearance.Color = curve.Appearance.Color;
                    curve2.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                    curve2.YAxis = Curve.EnumYAxis.Right;
                    curves.Add(curve2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(plotMode), plotMode, null);
            }

            if (!secondaryPlot)
            {
                // New curves take this plottable's current visibility; later changes arrive
                // through the Visible setter.
                foreach (var c in curves) c.Visible = Visible;
                primaryCurves = curves.ToArray();
                primaryPlotMode = plotMode;
                outCurves = primaryCurves;
            }
            else
            {
                foreach (var c in curves) c.Visible = Visible;
                // Secondary curves are cached separately with their own mode, so primary and
                // secondary plots can show different modes at the same time.
                secondaryCurves = curves.ToArray();
                secondaryPlotMode = plotMode;
                outCurves = secondaryCurves;
            }
            return outCurves;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the curve is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the curve is visible; otherwise, <c>false</c>.
        /// </value>
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                // Visibility is pushed to every cached primary and secondary curve, including
                // per-frequency curves when a versus-X mode is cached.
                base.Visible = value;
                if (primaryCurves != null)
                {
                    foreach (var c in primaryCurves)
                        c.Visible = value;
                }
                if (secondaryCurves != null)
                {
                    foreach (var c in secondaryCurves)
                        c.Visible = value;
                }
            }
        }

        /// <summary>
        /// Gets the plotting mode.
        /// </summary>
        public EISPlotModes PlotMode => primaryPlotMode;

        /// <summary>
        /// Gets the secondary plot mode.
        /// </summary>
        public EISPlotModes SecondaryPlotMode => secondaryPlotMode;

        /// <summary>
        /// Builds the versus-X curves for each frequency index. Each curve uses arraysVsX[i][X] as
        /// X data and a quantity array as Y data. The curves share the stored appearance objects,
        /// so appearance edits on a curve change frequencyAppearances and get saved. TitleChanged
        /// handlers write edited titles back into frequencyTitles.
        /// </summary>
        private List<Curve> GenerateFrequencyCurves(EISPlotModes plotMode)
        {
            Curve curve;
            EISCurve eisCurve;
            int i;
            string s;
            List<Curve> allfreqsaslist, freqscan;
            CalnoRen.Units.Hertz hertzformat;
            CalnoRen.Data.DataArray freqarrayFreqs;
            double freqvalue;
            int freqIndex;

            if (frequencyCurves == null)
                frequencyCurves = new Dictionary<int, List<Curve>>();
            else
                frequencyCurves.Clear();
            hertzformat = new CalnoRen.Units.Hertz();
            allfreqsaslist = new List<Curve>();
            // A Fixed scan type is a single spectrum with no versus-X data, so an empty list is
            // returned and the dictionary stays empty.
            if (ScanType == CalnoRen.Techniques.Impedance.enumScanType.Fixed)
            {
                return allfreqsaslist;
            }
            // When no per-frequency arrays exist, one set is created for each frequency entry
            // before the curves are built.
            if (arraysVsX.Count == 0)
                for (freqIndex = 0; freqIndex < NFrequencies; freqIndex++)
                {
                    CreateArraysVsX(freqIndex);
                }

            for (i = 0; i < frequencies.Count; i++)
            {
                // Frequency indices that have no arrays get no dictionary entry and no curves.
                if (!arraysVsX.ContainsKey(i))
                    continue;

                freqarrayFreqs = arraysVsX[i][EISValueType.X];
                freqscan = new List<Curve>();
                // Each index's curves are also grouped in frequencyCurves under that index; the
                // dictionary was cleared above, so Add cannot meet a duplicate key.
                frequencyCurves.Add(i, freqscan);
                freqvalue = frequencies[i];
                switch (plotMode)
                {
                    case EISPlotModes.ZZvsX://spectrum
                        // An empty or null stored title gives "f= " followed by the frequency
                        // formatted without a unit prefix and " Hz". Otherwise the user's stored
                        // primary title is used.
                        s = UseDefaultPrimaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz" : frequencyTitles[i].Item1;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.ZRe], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        // The tuple is a value type, so it is read, changed and stored back into
                        // the list. Without the reassignment the edited title would be lost. The
                        // index comes from the sender's iFreq, set through SetFrequency.
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item1 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        // The stored settings object is assigned, not a copy, so the symbol change
                        // on the next line also updates the stored appearance.
                        curve.Appearance = frequencyAppearances[i].Item1;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        s = UseDefaultSecondaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz" : frequencyTitles[i].Item2;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.ZIm], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item2 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        // Secondary quantity on the right axis, with its own stored appearance and
                        // title in the Item2 slots.
                        curve.YAxis = Curve.EnumYAxis.Right;
                        curve.Appearance = frequencyAppearances[i].Item2;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        break;
                    case EISPlotModes.ZPhasevsX:        //spectrum bode
                        // |Z| with default suffix " Hz |Z|", paired with the phase curve on the
                        // right axis.
                        s = UseDefaultPrimaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz |Z|" : frequencyTitles[i].Item1;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.Z], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item1 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.Appearance = frequencyAppearances[i].Item1;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        s = UseDefaultSecondaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz Z_Phase" : frequencyTitles[i].Item2;
                        // The MinPhase array is built from the Phase data-set array, which AddRow
                        // stores negated.
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.MinPhase], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item2 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.YAxis = Curve.EnumYAxis.Right;
                        curve.Appearance = frequencyAppearances[i].Item2;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        break;
                    case EISPlotModes.RctvsX:
                        // RctvsX creates an empty entry in frequencyCurves but no curves.
                        break;
                    case EISPlotModes.YYvsX:            //spectrum bode
                        // Real admittance on the left axis and imaginary admittance on the right
                        // axis, with the same title and appearance handling as the impedance pair.
                        s = UseDefaultPrimaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz real(Y)" : frequencyTitles[i].Item1;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.YRe], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item1 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.Appearance = frequencyAppearances[i].Item1;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        s = UseDefaultSecondaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz imag(Y)" : frequencyTitles[i].Item2;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.YIm], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item2 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.YAxis = Curve.EnumYAxis.Right;
                        curve.Appearance = frequencyAppearances[i].Item2;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        break;
                    case EISPlotModes.YvsX:
                        // Only one curve per frequency, so only the primary title and appearance
                        // slots are used.
                        s = UseDefaultPrimaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz Y" : frequencyTitles[i].Item1;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.Y], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item1 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.Appearance = frequencyAppearances[i].Item1;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        break;
                    case EISPlotModes.CvsX:             //spectrum bode
                        // Series capacitance, one curve per frequency using the primary slots.
                        s = UseDefaultPrimaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz Cs" : frequencyTitles[i].Item1;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.Cs], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item1 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.Appearance = frequencyAppearances[i].Item1;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        break;
                    case EISPlotModes.CCvsX:            //spectrum bode
                        // Real and imaginary series capacitance on the left and right axes.
                        s = UseDefaultPrimaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz Cs,real" : frequencyTitles[i].Item1;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.CsRe], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item1 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.Appearance = frequencyAppearances[i].Item1;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Circle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        s = UseDefaultSecondaryTitle(i) ? "f= " + hertzformat.FormatNoPrefix(freqvalue) + " Hz Cs,imag" : frequencyTitles[i].Item2;
                        eisCurve = new EISCurve(freqarrayFreqs, arraysVsX[i][EISValueType.CsIm], s, false);
                        eisCurve.SetFrequency(i);
                        curve = eisCurve;
                        curve.TitleChanged += (object sender, EventArgs e) => { var titled = sender as EISCurve; (string, string) tuple = frequencyTitles[titled.iFreq]; tuple.Item2 = titled.Title ?? string.Empty; frequencyTitles[titled.iFreq] = tuple; };
                        curve.YAxis = Curve.EnumYAxis.Right;
                        curve.Appearance = frequencyAppearances[i].Item2;
                        curve.Appearance.SymbolType = VisualSettings.Symbol.Triangle;
                        allfreqsaslist.Add(curve);
                        freqscan.Add(curve);
                        break;
                }
            }
            // Listeners are notified once, after all frequency indices have been processed.
            OnFrequencyCurvesChanged();
            return allfreqsaslist;
        }

        private bool UseDefaultPrimaryTitle(int i)
        {
            // Null or empty means no user title, so the generated frequency title is used.
            return string.IsNullOrEmpty(frequencyTitles[i].Item1);
        }

        private bool UseDefaultSecondaryTitle(int i)
        {
            return string.IsNullOrEmpty(frequencyTitles[i].Item2);
        }


        /// <summary>
        /// Gets the CurrentRange.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>CurrentRange of Cyclic Vol.</returns>
        public CurrentRange GetCurrentRange(int index)
        {
            // Current range of the point at this index, taken from the data set's last current
            // array.
            var cr = GetDataSet().GetLastCurrentDataArray().GetValue(index).CurrentRange;
            return cr;
        }

        /// <summary>
        /// Gets an internal debug-variable.
        /// </summary>
        /// <param name="valueType">value-type of the debug-variable</param>
        /// <param name="index">index of the debug-variable to get.</param>
        /// <returns>The IDataValue with the required information.</returns>
        public CalnoRen.Data.IDataValue GetDebugValue(DebugValueType valueType, int index)
        {
            // Returns an empty GenericValue when there is no nPointsAC array or the index lies
            // beyond it. Only nPointsAC's length is checked; AddRow fills the four debug arrays
            // together, so they share that length.
            return GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.nPointsAC) == null || index >= GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.nPointsAC).Count ? new CalnoRen.Data.GenericValue() :
                (valueType) switch { DebugValueType.nPointsAC => GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.nPointsAC)[index], DebugValueType.realtintac => GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.realtintac)[index], DebugValueType.ymean => GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ymean)[index], DebugValueType.debugtext => GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.debugtext)[index], _ => throw new ArgumentOutOfRangeException(nameof(valueType), valueType, null) };
        }

        /// <summary>
        /// Gets an EIS value.
        /// </summary>
        /// <param name="valueType">EIS value type.</param>
        /// <param name="index">index of the EIS value to get.</param>
        /// <returns>The EIS data value.</returns>
        public double GetDataValue(EISValueType valueType, int index)
        {
            // Maps each value type to the last data-set array of the matching type and reads the
            // point at index. Some types are derived from others (logs) or fall back to NaN or 0
            // when their array is missing.
            double retval;
            CalnoRen.Data.DataArray data;
            CalnoRen.Data.CurrentReading cr;
            switch (valueType)
            {
                case EISValueType.X:
                    // For PGScan X is always the potential, even for galvanostatic data; every
                    // other scan type uses time.
                    retval = ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan ? GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Potential)[index].Value : GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Time)[index].Value;
                    break;
                case EISValueType.Freq:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Frequency)[index].Value;
                    break;
                case EISValueType.Logf:
                    // Math.Log10 returns negative infinity for zero and NaN for negative input,
                    // and these pass through unchanged.
                    retval = System.Math.Log10(GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Frequency)[index].Value);
                    break;
                case EISValueType.LogZ:
                    retval = System.Math.Log10(GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Z)[index].Value);
                    break;
                case EISValueType.Edc:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Potential)[index].Value;
                    break;
                case EISValueType.mEdc:
                    data = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.mEdc);
                    // mEdc and Eac are optional, so a missing array or an index beyond its length
                    // gives NaN instead of an exception.
                    if (data != null && data.Count > index)
                    {
                        retval = data[index].Value;
                    }
                    else
                    {
                        retval = double.NaN;
                    }
                    break;
                case EISValueType.Eac:
                    data = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Eac);
                    if (data != null && data.Count > index)
                    {
                        retval = data[index].Value;
                    }
                    else
                    {
                        retval = double.NaN;
                    }
                    break;
                case EISValueType.Time:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Time)[index].Value;
                    break;
                case EISValueType.Idc:
                    // Prefers a non-empty miDC array and returns the reading's ValueInRange;
                    // otherwise it uses the last current array. iDCinRange below always reads the
                    // last current array and returns Value.
                    if (GetDataSet().ContainsArrayType(CalnoRen.Data.DataArrayType.miDC) && GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.miDC).Count > 0)
                    {
                        cr = (CalnoRen.Data.CurrentReading)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.miDC)[index];
                    }
                    else
                    {
                        cr = (CalnoRen.Data.CurrentReading)GetDataSet().GetLastCurrentDataArray()[index];
                    }
                    retval = cr.ValueInRange;
                    break;
                case EISValueType.iDCinRange:
                    cr = (CalnoRen.Data.CurrentReading)GetDataSet().GetLastCurrentDataArray()[index];
                    retval = cr.Value;
                    break;
                case EISValueType.Iac:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Iac)[index].Value;
                    break;
                case EISValueType.ZRe:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZRe)[index].Value;
                    break;
                case EISValueType.ZIm:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZIm)[index].Value;
                    break;
                case EISValueType.Z:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Z)[index].Value;
                    break;
                case EISValueType.MinPhase:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Phase)[index].Value;
                    break;
                case EISValueType.Rct:
                    // Rct has no backing array and always reads as NaN.
                    retval = Double.NaN;
                    break;
                case EISValueType.LogY:
                    // Derived from the Y value through a recursive call, with the same Log10 edge
                    // cases as above.
                    retval = Math.Log10(GetDataValue(EISValueType.Y, index));
                    break;
                case EISValueType.YRe:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YRe)[index].Value;
                    break;
                case EISValueType.YIm:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YIm)[index].Value;
                    break;
                case EISValueType.Y:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Y)[index].Value;
                    break;
                case EISValueType.Cs:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Cs)[index].Value;
                    break;
                case EISValueType.CsRe:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.CsRe)[index].Value;
                    break;
                case EISValueType.CsIm:
                    retval = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.CsIm)[index].Value;
                    break;
                case EISValueType.AuxInput:
                    var auxdata = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.AuxInput);
                    // Returns 0, not NaN, when no AuxInput array exists.
                    retval = auxdata != null ? auxdata[index].Value : 0;
                    break;
                default:
                    // Reached by miDC and by every member from Other onward.
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, "This value type is not supported by PSEIS file format");
            }
            return retval;
        }

        /// <summary>
        /// Gets the selected EIS frequency spectrum at a given time.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The selected EIS frequency spectrum at a given time.</returns>
        public EISDataSubScan GetFreqScanSelectedSeries(int index)
        {
            // Builds a sub-scan from every point whose time lies within 0.001 of the time at
            // index. For example, with times 0, 0, 0, 5, 5, index 3 collects points 3 and 4.
            int i;
            EISDataSubScan freqscan = new EISDataSubScan(this, eisScanType, eisFrequencyType, false);
            freqscan.XUnit = XUnit;
            double timevalue = GetDataValue(EISValueType.Time, index);
            for (i = 0; i < NPoints; i++)
            {
                if (Math.Abs(GetDataValue(EISValueType.Time, i) - timevalue) < 0.001)
                {
                    // Only arrays with one value per point are copied. Aux and debug arrays can be
                    // shorter, because AddRow fills them only for some rows, and indexing them at
                    // i could then fail.
                    foreach (var data in GetDataSet().GetDataArrays().Where(HasAllPoints))
                    {
                        if (freqscan.GetDataSet().ContainsArrayType(data.ArrayType))
                        {
                            // Only types the new sub-scan's data set already contains receive
                            // values.
                            freqscan.GetDataSet().GetLastOfType(data.ArrayType).Add(data[i]);
                        }
                    }
                }
            }
            return freqscan;
        }

        private bool HasAllPoints(CalnoRen.Data.DataArray array)
        {
            // True when the array has exactly one entry per data-set point.
            return array.Count == GetDataSet().NPoints;
        }

        /// <summary>
        /// if the frequency scan was swept then this will break up the data into the set with individual frequencies.
        /// </summary>
        /// <returns>List of EIS data objects. Each with unique freqscan.</returns>
        public List<EISDataSubScan> GetSubScans()
        {
            // When no sub-scans exist yet, the data is split by time and the result is cached in
            // subScans. A new group starts when a point's time differs from the current group's
            // time by at least 0.001. The MinValue start makes the first point always open a
            // group. Times 0, 0, 5, 5, 10 give three sub-scans.
            if (subScans == null)
            {
                List<EISDataSubScan> allsets = new List<EISDataSubScan>();

                double nextTime = double.MinValue;
                for (var i = 0; i < GetDataSet().NPoints; i++)
                {
                    if (Math.Abs(GetDataValue(EISValueType.Time, i) - nextTime) >= 0.001)
                    {
                        nextTime = GetDataValue(EISValueType.Time, i);
                        allsets.Add(GetFreqScanSelectedSeries(i));
                    }
                }
                subScans = allsets;
            }
            return subScans;
        }

        /// <summary>
        /// Gets the all EIS datas.
        /// </summary>
        /// <returns>List of EIS data objects. Each with unique freqscan.</returns>

        public EISData[] GetAllEISDatas()
        {
            EISData[] output;
            // With sub-scans, each one is returned as its own entry; otherwise the single entry is
            // this object.
            if (HasSubScans)
            {
                EISData[] subscans = GetSubScans().ToArray();
                output = subscans;
            }
            else
            {
                output = new EISData[] { this };
            }
            return output;
        }

        /// <summary>
        /// Returns a string that represents the final plottable.
        /// </summary>
        /// <returns>A string that represents the object.</returns>
        public override string ToString()
        {
            // The title doubles as the display text.
            return Title;
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public override string Title
        {
            get { return base.Title; }
            set { base.Title = value; }
        }

        /// <summary>
        /// Removes the EIS data-point given by the index.
        /// </summary>
        /// <param name="index">indexer</param>
        public void RemovePoint(int index)
        {
            // Removes the point from every array of the data set. Per-frequency arrays, the
            // frequency list and sub-scans are left as they are.
            GetDataSet().RemoveDataPointFromAllArrays(index);
        }

        /// <summary>
        /// Adds an EIS data row, to the data-table.
        /// </summary>
        /// <param name="iFreq">Frequency index.</param>
        /// <param name="seriesStartTime">Start time of the series to which this datapoint corresponds.</param>
        /// <param name="appliedDC">Applied DC potential or current in eDC.</param>
        /// <param name="frequency">Measured frequency in Hz.</param>
        /// <param name="idc">Measured DC current in idc.</param>
        /// <param name="iac">Measured AC current in iac.</param>
        /// <param name="zRe">Real part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="zIm">Imaginary part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="phase">Phase of complex impedance in radians.</param>
        /// <param name="mEdc">Measured DC potential in Edc. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <param name="eac">Applied AC potential in Eac. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <remarks>Units are measured in 1 of CalnoRen-5</remarks>
        public void AddRow(int iFreq, double seriesStartTime, CalnoRen.Data.IDataValue appliedDC, double frequency, CalnoRen.Data.CurrentReading idc, CalnoRen.Data.CurrentReading iac, double zRe, double zIm, double phase, double mEdc = double.NaN, double eac = double.NaN)
        {
            // Convenience overload: no iteration method, NaN ymean and NaN aux, so the debug and
            // aux arrays receive nothing.
            AddRow(iFreq, seriesStartTime, appliedDC, frequency, idc, iac, zRe, zIm, phase, mEdc, eac, null, double.NaN, float.NaN);
        }

        /// <summary>
        /// Adds an EIS data row, to the data-table
        /// </summary>
        /// <param name="iFreq">Frequency index.</param>
        /// <param name="seriesStartTime">Start time of the series to which this datapoint corresponds.</param>
        /// <param name="appliedDC">Applied DC potential or current in eDC.</param>
        /// <param name="frequency">Measured frequency in Hz.</param>
        /// <param name="idc">Measured DC current in idc.</param>
        /// <param name="iac">Measured AC current in iac.</param>
        /// <param name="zRe">Real part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2).</param>
        /// <param name="zIm">Imaginary part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="phase">Phase of complex impedance in radians.</param>
        /// <param name="mEdc">Measured DC potential in Edc. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <param name="eac">Applied AC potential in Eac. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <remarks>Units are measured in 1 of CalnoRen-5</remarks>
        public void AddRow(int iFreq, double seriesStartTime, CalnoRen.Data.IDataValue appliedDC, double frequency, CalnoRen.Data.CurrentReading idc, CalnoRen.Data.CurrentReading iac, double zRe, double zIm, double phase, CalnoRen.Data.IDataValue mEdc, CalnoRen.Data.IDataValue eac)
        {
            // Same defaults as the overload above, but mEdc and eac are passed through as reading
            // objects.
            AddRow(iFreq, seriesStartTime, appliedDC, frequency, idc, iac, zRe, zIm, phase, mEdc, eac, null, double.NaN, float.NaN);
        }

        /// <summary>
        /// Adds an EIS data row, to the data-table
        /// </summary>
        /// <param name="iFreq">Frequency index.</param>
        /// <param name="seriesStartTime">Start time of the series to which this datapoint corresponds.</param>
        /// <param name="appliedDC">Applied DC potential or current in eDC.</param>
        /// <param name="frequency">Measured frequency in Hz.</param>
        /// <param name="idc">Measured DC current in idc.</param>
        /// <param name="iac">Measured AC current in iac.</param>
        /// <param name="zRe">Real part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="zIm">Imaginary part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="phase">Phase of complex impedance in radians.</param>
        /// <param name="mEdc">Measured DC potential in Edc. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <param name="eac">Applied AC potential in Eac. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <param name="iterationMethod">The ImpedimetricIterationMethod</param>
        /// <param name="ymean">Indicates whether the y-mean is substracted - only valid for GEIS-type 2: the ShortImport-External-Saturation.</param>
        /// <param name="auxValue">The aux-input value.</param>
        public void AddRow(int iFreq, double seriesStartTime, CalnoRen.Data.IDataValue appliedDC, double frequency, CalnoRen.Data.CurrentReading idc, CalnoRen.Data.CurrentReading iac, double zRe, double zIm, double phase, double mEdc, double eac, CalnoRen.Techniques.ImpedimetricIterationMethodBase iterationMethod, double ymean, float auxValue)
        {
            // Wraps the double mEdc and eac values in GenericValue, then continues in the full
            // overload.
            AddRow(iFreq, seriesStartTime, appliedDC, frequency, idc, iac, zRe, zIm, phase, new CalnoRen.Data.GenericValue(mEdc), new CalnoRen.Data.GenericValue(eac), iterationMethod, ymean, auxValue);
        }

        /// <summary>
        /// Adds an EIS data row, to the data-table
        /// </summary>
        /// <param name="iFreq">Frequency index.</param>
        /// <param name="seriesStartTime">Start time of the series to which this datapoint corresponds.</param>
        /// <param name="appliedDC">Applied DC potential or current in eDC.</param>
        /// <param name="frequency">Measured frequency in Hz.</param>
        /// <param name="idc">Measured DC current in idc.</param>
        /// <param name="iac">Measured AC current in iac.</param>
        /// <param name="zRe">Real part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="zIm">Imaginary part of complex impedance in Ohm (Z = Zre + jZim); modulus = sqrt(Zre^2 + Zim^2)</param>
        /// <param name="phase">Phase of complex impedance in radians.</param>
        /// <param name="mEdc">Measured DC potential in Edc. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <param name="eac">Applied AC potential in Eac. Required for GEIS type 1, DAC0-SHORT.</param>
        /// <param name="iterationMethod">The ImpedimetricIterationMethod</param>
        /// <param name="ymean">Indicates whether the y-mean is substracted - only valid for GEIS-type 2: the ShortImport-External-Saturation.</param>
        /// <param name="auxValue">The AuxInput.</param>
        public void AddRow(int iFreq, double seriesStartTime, CalnoRen.Data.IDataValue appliedDC, double frequency, CalnoRen.Data.CurrentReading idc, CalnoRen.Data.CurrentReading iac, double zRe, double zIm, double phase, CalnoRen.Data.IDataValue mEdc, CalnoRen.Data.IDataValue eac, CalnoRen.Techniques.ImpedimetricIterationMethodBase iterationMethod, double ymean, float auxValue)
        {
            // For sweeps (Scan or Time), we don't know the frequency type until we have enough info
            if (double.IsNaN(referenceFrequency))
                referenceFrequency = frequency;
            // The first row sets the reference. A later frequency lower by more than 1e-9 switches
            // the type to Scan. For example, 1000 Hz followed by 500 Hz gives 500 and a Scan type.
            // A rising pair such as 10 then 100 gives a negative difference and leaves the type
            // unchanged.
            if (referenceFrequency - frequency > 1e-9) // If a difference is detected, we know it is a sweep
                eisFrequencyType = CalnoRen.Techniques.Impedance.enumFrequencyType.Scan;

            // Modulus from the two parts; for example zRe 3 and zIm 4 give 5.
            double z = Math.Sqrt(Math.Pow(zRe, 2) + Math.Pow(zIm, 2));
            // When calcImpedancePhase is set, the phase is recomputed in degrees with Atan2. For
            // example, zRe 1 and zIm -1 give -45, which is stored as 45 after the negation below.
            if (calcImpedancePhase)
                phase = Math.Atan2(zIm, zRe) * 180.0 / Math.PI;

            //add to the datatables.
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Time).Add(new CalnoRen.Data.GenericValue(seriesStartTime));
            // Measured frequency
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Frequency).Add(new CalnoRen.Data.GenericValue(frequency));
            // For an applied voltage, Potential gets the applied value and Current gets the
            // measured idc. For an applied current, Potential gets the measured mEdc and Current
            // gets the applied value. Any other reading type adds to neither array.
            if (appliedDC is CalnoRen.Data.VoltageReading)
            {
                // Applied DC potential
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Potential).Add(appliedDC);
                // Measured DC current
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Current).Add(idc);
            }
            else if (appliedDC is CalnoRen.Data.CurrentReading)
            {
                // Applied DC potential
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Potential).Add(mEdc);
                // Measured DC current
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Current).Add(appliedDC);
            }
            // Measured AC current
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Iac).Add(iac);
            // Real part of complex impedance 
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZRe).Add(new CalnoRen.Data.GenericValue(zRe));
            // Imaginary part of complex impedance in Ohm. Note that the negative imaginary impedance is stored!  
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZIm).Add(new CalnoRen.Data.GenericValue(-zIm));
            // Modulus zmod = sqrt(zre^2 + zim^2) 
            // (modulus or absolute value is always positive)
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Z).Add(new CalnoRen.Data.GenericValue(z));
            // Phase of complex impedance in radians. Note that the negative imaginary impedance is stored! 
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Phase).Add(new CalnoRen.Data.GenericValue(-phase));
            // Measured DC potential in Edc. 
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.mEdc).Add((CalnoRen.Data.IDataValue)mEdc);
            // Applied AC potential in Vrms.
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Eac).Add((CalnoRen.Data.IDataValue)eac);
            // miDC receives the measured idc for every row, whatever kind of DC value was applied.
            GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.miDC).Add(idc);
            // AuxInput receives a value only when one is given, so it can be shorter than the
            // other arrays.
            if (!float.IsNaN(auxValue)) GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.AuxInput).Add(new CalnoRen.Data.GenericValue(auxValue));
            // The debug arrays are filled only with an iteration method, all four together; ymean
            // is truncated to an integer.
            if (iterationMethod != null)
            {
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.nPointsAC).Add(new CalnoRen.Data.GenericValue(iterationMethod.nPointsac));
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.realtintac).Add(new CalnoRen.Data.GenericValue(iterationMethod.realtIntac));
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ymean).Add(new CalnoRen.Data.GenericValue(((int)ymean)));
                var dv = new CalnoRen.Data.GenericValue() { Text = iterationMethod.ToHex1String };
                GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.debugtext).Add(dv);
            }
            // Now that we've got at at least one data-point, we can add the new data-set to the ready-list.
            if ((HasSubScans) || FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
            {
                // With sub-scans or a fixed frequency, the first row seen for a frequency index
                // registers its frequency, appearance and title, keeping the three lists aligned.
                // A single swept spectrum instead appends every row's frequency.
                if (NFrequencies < iFreq + 1)
                {
                    frequencies.Add(frequency);
                    frequencyAppearances.Add(new ValueTuple<VisualSettings, VisualSettings>(new VisualSettings(), new VisualSettings()));
                    frequencyTitles.Add(new ValueTuple<string, string>(string.Empty, string.Empty));
                }
                // Needed because CreateArraysVsX adds its inner keys with Dictionary.Add and would
                // throw on a second call for the same index.
                if (!arraysVsX.Keys.Contains(iFreq)) CreateArraysVsX(iFreq);
            }
            else
            {
                frequencies.Add(frequency);
            }
            //we are done with adding the data to the dataarrays, now call the newdata event.
            var dataarrays = GetDataSet().Where((a) => !(a is CalnoRen.Data.IFunctionDataArray)).ToList();
            // Notifies one new point for the non-function arrays. The same filtered list is copied
            // into the current sub-scan below.
            GetDataSet().OnNewDataAdded(1, dataarrays);
            // The very first row fixes the frequency that marks the start of each sub-scan.
            if (GetDataSet().NPoints == 1)
            {
                firstFrequency = frequency;
            }
            // Whenever a row's frequency equals the first frequency within 1e-9, a new sub-scan
            // opens, including on the very first row. For example, frequencies 100, 50, 10, 100,
            // 50 open sub-scans at rows 0 and 3. The title names the DC level for PGScan or the
            // start time otherwise.
            if (HasSubScans && Math.Abs(frequency - firstFrequency) < 1e-9)
            {
                //add new scan.
                currentSubScan = new EISDataSubScan(this, CalnoRen.Techniques.Impedance.enumScanType.Fixed, CalnoRen.Techniques.Impedance.enumFrequencyType.Scan, false);
                currentSubScan.XUnit = XUnit;
                if (subScans == null) subScans = new List<EISDataSubScan>();
                subScans.Add(currentSubScan);
                if (ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                    currentSubScan.Title = appliedDC is CalnoRen.Data.VoltageReading ? $"{appliedDC.GetFormattedValue()} PG Scan" : $"PG Scan at Idc {((CalnoRen.Data.CurrentReading)appliedDC).Value}{((CalnoRen.Data.CurrentReading)appliedDC).CurrentRange}";
                else
                    currentSubScan.Title = $"{seriesStartTime}s time scan";

                // When the parent records aux input, the new sub-scan gets a cloned AuxInput array
                // as well.
                if (EISDataSet.ContainsArrayType(CalnoRen.Data.DataArrayType.AuxInput))
                {
                    currentSubScan.EISDataSet.AddDataArray(EISDataSet.GetLastOfType(CalnoRen.Data.DataArrayType.AuxInput).Clone(false));
                }

                OnNewSubScanAdded(currentSubScan);
            }
            // Each row after a sub-scan opens is copied into it: the last value of every non-empty
            // array goes to the sub-scan array of the same type, and that array's event is raised.
            // AddFrequencyPoint then uses iFreq as the position within the sub-scan, so rows must
            // arrive with iFreq equal to their place in the scan.
            if (currentSubScan != null)
            {
                //Add to scan.
                var updatedarrays = new List<CalnoRen.Data.DataArray>();
                foreach (var a in dataarrays)
                {
                    if (a.Count > 0)
                    {
                        var s = currentSubScan.GetDataSet().GetLastOfType(a.ArrayType);
                        s.Add(a.Last());
                        updatedarrays.Add(s);
                    }
                }
                currentSubScan.GetDataSet().OnNewDataAdded(1, updatedarrays);
                AddFrequencyPoint(iFreq, iFreq, currentSubScan);
            }
            // For a fixed frequency every row belongs to index 0, and the newest point is appended
            // there.
            if (FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                AddFrequencyPoint(0, GetDataSet().NPoints - 1, this);
        }


        /// <summary>
        /// Appends one point, taken from the given data object, to the per-frequency arrays at
        /// freqindex. It returns early when that object holds no more than freqindex points. Value
        /// types without an array at that index are skipped by AddValueVsX.
        /// </summary>
        private void AddFrequencyPoint(int freqindex, int dataindex, EISData eisdata)
        {
            if (eisdata.NPoints <= freqindex) return;
            // X is Edc for PGScan in volts, the in-range DC current times its range factor for
            // PGScan otherwise, and time for any other scan type. For example, an in-range value
            // of 2.5 with factor 0.001 gives 0.0025.
            CalnoRen.Data.IDataValue xveq = ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan ? XUnit is CalnoRen.Units.Volt ? new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Edc, dataindex)) : new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.iDCinRange, dataindex) * ((CalnoRen.Data.CurrentReading)eisdata.GetDataSet().GetLastCurrentDataArray()[dataindex]).CurrentRange.Factor) : new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Time, dataindex));
            AddValueVsX(freqindex, EISValueType.X, xveq);
            AddValueVsX(freqindex, EISValueType.ZRe, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.ZRe, dataindex)));
            AddValueVsX(freqindex, EISValueType.ZIm, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.ZIm, dataindex)));
            AddValueVsX(freqindex, EISValueType.Z, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Z, dataindex)));
            AddValueVsX(freqindex, EISValueType.MinPhase, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.MinPhase, dataindex)));
            AddValueVsX(freqindex, EISValueType.Y, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Y, dataindex)));
            AddValueVsX(freqindex, EISValueType.YRe, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.YRe, dataindex)));
            AddValueVsX(freqindex, EISValueType.YIm, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.YIm, dataindex)));
            AddValueVsX(freqindex, EISValueType.Cs, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Cs, dataindex)));
            AddValueVsX(freqindex, EISValueType.CsRe, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.CsRe, dataindex)));
            AddValueVsX(freqindex, EISValueType.CsIm, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.CsIm, dataindex)));
            // Iac and miDC are copied as reading objects instead of being wrapped as plain values;
            // miDC falls back to the last current array when no miDC array exists.
            AddValueVsX(freqindex, EISValueType.Iac, eisdata.EISDataSet.GetLastOfType(CalnoRen.Data.DataArrayType.Iac)[dataindex].Copy());
            AddValueVsX(freqindex, EISValueType.miDC, eisdata.EISDataSet.ContainsArrayType(CalnoRen.Data.DataArrayType.miDC) ? eisdata.EISDataSet.GetLastOfType(CalnoRen.Data.DataArrayType.miDC)[dataindex].Copy() : eisdata.EISDataSet.GetLastCurrentDataArray()[dataindex].Copy());
            AddValueVsX(freqindex, EISValueType.Idc, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Idc, dataindex)));
            AddValueVsX(freqindex, EISValueType.Eac, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Eac, dataindex)));
            AddValueVsX(freqindex, EISValueType.Edc, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.Edc, dataindex)));
            AddValueVsX(freqindex, EISValueType.mEdc, new CalnoRen.Data.GenericValue(eisdata.GetDataValue(EISValueType.mEdc, dataindex)));
        }

        /// <summary>
        /// Missing keys are ignored, which covers the optional Eac, mEdc and miDC arrays. Otherwise
        /// the value is appended and the array raises its own new-data event for one point, so
        /// listeners on that array see the point.
        /// </summary>
        private void AddValueVsX(int a, EISValueType b, CalnoRen.Data.IDataValue c)
        {
            //check if this value exists.
            if (!arraysVsX[a].ContainsKey(b)) { return; }
            var arrayfreqs = arraysVsX[a][b];
            arrayfreqs.Add(c);

            arrayfreqs.OnNewDataAdded(1);
        }

        /// <summary>
        /// Creates the inner dictionary when missing, then adds one array per value type, each
        /// cloned from the data set's last array of that type. Because Add throws on duplicate
        /// keys, this may run only once per index. X is Potential or Current for PGScan, depending
        /// on whether the unit is Volt, and Time otherwise.
        /// </summary>
        private void CreateArraysVsX(int iFreq)
        {
            if (!arraysVsX.ContainsKey(iFreq))
                arraysVsX.Add(iFreq, new Dictionary<EISValueType, CalnoRen.Data.DataArray>());
            if (ScanType == CalnoRen.Techniques.Impedance.enumScanType.PGScan)
                arraysVsX[iFreq].Add(EISValueType.X, this.XUnit is CalnoRen.Units.Volt ? (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Potential).Clone(false) : (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Current).Clone(false));
            else
                arraysVsX[iFreq].Add(EISValueType.X, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Time).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.Z, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Z).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.ZRe, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZRe).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.ZIm, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.ZIm).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.YRe, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YRe).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.YIm, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.YIm).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.Y, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Y).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.MinPhase, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Phase).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.Cs, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Cs).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.CsRe, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.CsRe).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.CsIm, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.CsIm).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.Iac, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Iac).Clone(false));
            // Idc and Edc arrays are cloned from the Current and Potential arrays, matching the
            // arrays AddRow fills.
            arraysVsX[iFreq].Add(EISValueType.Idc, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Current).Clone(false));
            arraysVsX[iFreq].Add(EISValueType.Edc, (CalnoRen.Data.DataArray)GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Potential).Clone(false));
            CalnoRen.Data.DataArray arraydata;
            arraydata = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.Eac);
            // Eac, mEdc and miDC are created only when the data set has them, which is why
            // AddValueVsX checks for the key.
            if (arraydata != null) arraysVsX[iFreq].Add(EISValueType.Eac, arraydata.Clone(false));
            arraydata = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.mEdc);
            if (arraydata != null) arraysVsX[iFreq].Add(EISValueType.mEdc, arraydata.Clone(false));
            arraydata = GetDataSet().GetLastOfType(CalnoRen.Data.DataArrayType.miDC);
            if (arraydata != null) arraysVsX[iFreq].Add(EISValueType.miDC, arraydata.Clone(false));
        }

        /// <summary>
        /// Called when data is disposed.
        /// </summary>
        public override void Dispose()
        {
            // Disposes cached curves, every data array, every per-frequency array and both
            // appearance objects of each frequency. The frequency curves share those appearance
            // objects, so they must not be used afterwards.
            base.Dispose();

            if (primaryCurves != null)
            {
                foreach (var c in primaryCurves)
                    c.Dispose();
            }
            if (secondaryCurves != null)
            {
                foreach (var c in secondaryCurves)
                    c.Dispose();
            }

            foreach (var da in GetDataSet().GetDataArrays())
            {
                da.Dispose();
            }

            // Looks up keys 0 to Count-1 by value, bounded by both the frequency count and the
            // number of per-frequency entries. For a single spectrum the frequency count equals
            // the point count, but the entry count bound stops any lookup beyond the created keys.
            for (int i = 0; i < NFrequencies; i++)
            {
                if (i < arraysVsX.Count)
                {
                    foreach (var array in arraysVsX[i])
                    {
                        array.Value.Dispose();
                    }
                }
            }

            if (frequencyAppearances != null)
            {
                foreach (var c in frequencyAppearances)
                {
                    c.Item1?.Dispose();
                    c.Item2?.Dispose();
                }
            }

            GetDataSet().Dispose();

            // Dropping the handlers releases subscribers to the sub-scan and new-data events.
            NewSubScanAdded = null;
            NewDataAdded = null;
        }

        /// <summary>
        /// Called when the appearance is changed.
        /// </summary>
        protected override void OnAppearanceChanged()
        {
            // After the base handling, the handler is attached to the current Appearance object so
            // that its later visual-setting changes reach the cached curves.
            base.OnAppearanceChanged();
            Appearance.VisualSettingsChanged += OnAppearanceVisualSettingsChanged;
        }

        private void OnAppearanceVisualSettingsChanged(object sender, EventArgs e)
        {
            // Copies colour, line width, line hiding, symbol fill and symbol size to cached
            // curves; symbol type is not copied, so circles and triangles stay as they are.
            // Secondary curves are updated only when primary curves exist.
            if (primaryCurves == null) return;
            foreach (var c in primaryCurves)
            {
                c.Appearance.Color = Appearance.Color;
                c.Appearance.LineWidth = Appearance.LineWidth;
                c.Appearance.HideCurveLine = Appearance.HideCurveLine;
                c.Appearance.SymbolFill = Appearance.SymbolFill;
                c.Appearance.SymbolSize = Appearance.SymbolSize;
            }
            if (secondaryCurves == null) return;
            foreach (var c in secondaryCurves)
            {
                c.Appearance.Color = Appearance.Color;
                c.Appearance.LineWidth = Appearance.LineWidth;
                c.Appearance.HideCurveLine = Appearance.HideCurveLine;
                c.Appearance.SymbolFill = Appearance.SymbolFill;
                c.Appearance.SymbolSize = Appearance.SymbolSize;
            }
        }

        #region private vars

        /// <summary>The EIS-scan-type.</summary>
        CalnoRen.Techniques.Impedance.enumScanType eisScanType;
        /// <summary>The frequency-type, fixed or scan.</summary>
        CalnoRen.Techniques.Impedance.enumFrequencyType eisFrequencyType;

        /// <summary>When subscans are existent, contains information about every frequency-spectrum.</summary>
        private List<EISDataSubScan> subScans;



        /// <summary>Contains Line/Symbol appearance settings for all frequencies.</summary>
        List<(VisualSettings, VisualSettings)> frequencyAppearances = new List<(VisualSettings, VisualSettings)>();

        /// <summary>Contains title for all Frequencies</summary>
        List<(string, string)> frequencyTitles = new List<(string, string)>();

        /// <summary>Dictionary containing all <see cref="Curve"/>s needed for plotting.
        /// First level: the frequency index.
        /// Second level: list of curves needed for freq vs x axis.
        /// </summary>
        Dictionary<int, List<Curve>> frequencyCurves;

        /// <summary>
        /// Current data set; constructors and InitializeFromJson replace it through SetDataSet.
        /// </summary>
        private CalnoRen.Data.DataSetEIS eisDataSet;
        /// <summary>
        /// Per-frequency data: frequency index, then value type, then that quantity's points versus
        /// X. Entries come from CreateArraysVsX and are filled by AddFrequencyPoint, one point per
        /// sub-scan, or one per row for a fixed frequency.
        /// </summary>
        private Dictionary<int, Dictionary<EISValueType, CalnoRen.Data.DataArray>> arraysVsX = new Dictionary<int, Dictionary<EISValueType, CalnoRen.Data.DataArray>>();
        /// <summary>Frequency list</summary>.
        List<double> frequencies;

        /// <summary>
        /// Formatted CDC text; the CDC setter marks the data unsaved on change.
        /// </summary>
        private string cdc;
        /// <summary>
        /// Fit values; can be null, and the CDCValues getter hides that by returning an empty
        /// array.
        /// </summary>
        double[] cdcValues;
        /// <summary>
        /// X axis unit chosen from the scan type and galvanostatic flag.
        /// </summary>
        private CalnoRen.Units.Unit xUnit;

        /// <summary>Contains all <see cref="Curve"/>s needed for generating the main plot.</summary>
        Curve[] primaryCurves;
        /// <summary>Contains all <see cref="Curve"/>s needed for generating the secondary plot (if the option is selected in graph-settings for split graph display).</summary>
        Curve[] secondaryCurves;
        /// <summary>
        /// None until GenerateCurves runs; the cached curves are reused only while the requested
        /// mode equals this value.
        /// </summary>
        EISPlotModes primaryPlotMode = EISPlotModes.None;
        /// <summary>
        /// Mode of the cached secondary curves, compared in the same way as the primary mode.
        /// </summary>
        EISPlotModes secondaryPlotMode = EISPlotModes.None;

        /// <summary>Frequency of the first data point, used for detecting the start of a new sub-scan.</summary>
        double firstFrequency = Double.NaN;
        /// <summary>Variable to store a reference frequency, used for determining the frequency type.</summary>
        double referenceFrequency = double.NaN;

        #endregion
    }
}
