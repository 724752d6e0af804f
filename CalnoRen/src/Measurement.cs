using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using Newtonsoft.Json;

using CalnoRen.DataFiles;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen
{

    public partial class Measurement : IEnumerable, IDisposable
    {
        /// <summary>
        /// Occurs when a property of the measurement changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// The only curve store behind the indexers, enumeration and serialization.
        /// </summary>
        protected readonly List<Curve> _privCurves = new List<Curve>(0);

        /// <summary>
        /// The channel on which the measurement was performed.
        /// </summary>
        public int Channel = -1;

        #region GetValue CurveCollectionChanged event

        public delegate void CurveCollectionChangedEventHandler(object sender, Curve[] curves);

        /// <summary>
        /// Occurs when a new Curve collection is added
        /// </summary>
        public event CurveCollectionChangedEventHandler CurvesAdded;

        /// <summary>
        /// fires when a new curve set has been added.
        /// </summary>
        protected void OnCurvesAdded(Curve[] curves)
        {
            if (CurvesAdded != null)
            {
                CurvesAdded(this, curves);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CurveCollectionChangedEventHandler afterCurvesAdded;

        internal void AddAfterCurvesAddedHandler(CurveCollectionChangedEventHandler value)
        {
            // Lock-free subscribe. The new delegate is built from the one read, then swapped in
            // only if the field still holds that same delegate. If another thread changed it in
            // between, CompareExchange returns the newer delegate and the loop retries on it. The
            // casts to object make the loop test a reference comparison.
            CurveCollectionChangedEventHandler current = afterCurvesAdded;
            CurveCollectionChangedEventHandler previous;
            do
            {
                previous = current;
                CurveCollectionChangedEventHandler combined = (CurveCollectionChangedEventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref afterCurvesAdded, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        internal void RemoveAfterCurvesAddedHandler(CurveCollectionChangedEventHandler value)
        {
            // Same retry loop as the add, using Delegate.Remove. Removing a handler that is not
            // subscribed leaves the delegate unchanged, and the loop ends after one pass.
            CurveCollectionChangedEventHandler current = afterCurvesAdded;
            CurveCollectionChangedEventHandler previous;
            do
            {
                previous = current;
                CurveCollectionChangedEventHandler remaining = (CurveCollectionChangedEventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref afterCurvesAdded, remaining, previous);
            }
            while ((object)current != (object)previous);
        }

        protected void OnAfterCurvesAdded(Curve[] curves)
        {
            if (afterCurvesAdded != null)
            {
                afterCurvesAdded(this, curves);
            }
        }

        #endregion GetValue CurveCollectionChanged event
        #region GetValue and Fire CurvesChanged event

        public delegate void SingleCurveChangedEventHandler(object sender, Curve curve);

        public event SingleCurveChangedEventHandler CurveRemoved;
        #endregion
        #region GetValue and Fire EISDataChanged event
        public delegate void EISDataCollectionChangedEventHandler(object sender, EISData eisData);
        /// <summary>
        /// Occurs when a new EISData is added to measurement
        /// </summary>
        public event EISDataCollectionChangedEventHandler EISDataAdded;
        /// <summary>
        /// Occurs when EISData is removed from the measurement
        /// </summary>
        public event EISDataCollectionChangedEventHandler EISDataRemoved;
        #endregion
        #region GetValue and Fire EndMeasurement event
        /// <summary>
        /// Event is fired when the measurement is completely finished.
        /// </summary>
        public event EventHandler EndMeasurement;
        /// <summary>
        /// Event is fired when the measurement is completely finished.
        /// </summary>
        public event AsyncEventHandler EndMeasurementAsync;
        /// <summary>
        /// Event is fired when the measurement is completely finished and all work is done.
        /// </summary>
        public event EventHandler AfterEndMeasurement;
        /// <summary>
        /// Event is fired when the measurement is completely finished and all work is done.
        /// </summary>
        public event AsyncEventHandler AfterEndMeasurementAsync;

        /// <summary>
        /// Event is fired when the pretreatment step of the measurement starts.
        /// </summary>
        public event EventHandler Pretreating;
        /// <summary>
        /// Event is fired when the pretreatment step of the measurement starts.
        /// </summary>
        public event AsyncEventHandler PretreatingAsync;

        /// <summary>
        /// Finishes the measurement, using syncronous events
        /// </summary>
        protected virtual void FinishMeasurement()
        {
            // Order is EndMeasurement, then AfterEndMeasurement, then DataSet.Finish, so handlers
            // run before the data set is finished.
            if (EndMeasurement != null)
            {
                EndMeasurement(this, EventArgs.Empty);
            }
            if (AfterEndMeasurement != null) AfterEndMeasurement(this, EventArgs.Empty);
            DataSet.Finish();
        }


        /// <summary>
        /// Finishes the measurement, using async events
        /// </summary>
        protected virtual async Task FinishMeasurementAsync()
        {
            // EndMeasurementAsync is awaited before AfterEndMeasurementAsync is invoked, and
            // DataSet.Finish runs after both.
            if (EndMeasurementAsync != null) 
                await EndMeasurementAsync.InvokeAsync(this, EventArgs.Empty);
            
            if (AfterEndMeasurementAsync != null) 
                await AfterEndMeasurementAsync.InvokeAsync(this, EventArgs.Empty);
            DataSet.Finish();
        }

        /// <summary>
        /// Is the measurement completely finished?
        /// </summary>
        public bool IsFinished { get { return DataSet.IsFinished; } }

        /// <summary>
        /// Pretreatment started.
        /// Fires the PretreatmentEvent using sync handlers
        /// </summary>
        protected void PretreatmentStarted()
        {
            if (Pretreating != null) Pretreating(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pretreatment started.
        /// Fires the PretreatmentEvent Async
        /// </summary>
        protected async Task PretreatmentStartedAsync()
        {
            if (PretreatingAsync != null)
                await PretreatingAsync.InvokeAsync(this, EventArgs.Empty);
        }

        /// <summary>
        /// Measurement started.
        /// Fires the Measurement eventusing sync handlers
        /// </summary>
        protected virtual void MeasuringStarted()
        {
            if (Measuring != null) Measuring(this, EventArgs.Empty);
        }

        /// <summary>
        /// Measurement started.
        /// Fires the Measurement event using async handlers
        /// </summary>
        protected virtual async Task MeasuringStartedAsync()
        {
            if (MeasuringAsync != null) 
                await MeasuringAsync.InvokeAsync(this, EventArgs.Empty);
        }

        #region MeasurementStarted GetValue and Fire event
        /// <summary>
        /// Event is fired when the real measurment step starts, beyond pretreatment.
        /// </summary>
        public event EventHandler Measuring;
        /// <summary>
        /// Event is fired when the real measurment step starts, beyond pretreatment.
        /// </summary>
        public event AsyncEventHandler MeasuringAsync;
        #endregion MeasurementStarted event

        #region GetValue and Fire TitleChanged event

        /// <summary>
        /// Occurs when the measurement title changes
        /// </summary>
        public event EventHandler TitleChanged;
        /// <summary>
        /// fires when the measurement title has changed
        /// </summary>
        protected virtual void OnTitleChanged()
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region GetValue and Fire SavedToFileChanged event

        /// <summary>
        /// Occurs when the saved to file state changes
        /// </summary>
        public event EventHandler SavedToFileChanged;
        /// <summary>
        /// fires when the saved to file state has changed
        /// </summary>
        protected virtual void OnSavedToFileChanged()
        {
            if (SavedToFileChanged != null)
            {
                SavedToFileChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #endregion Events
        
        
        #region Other member variables and properties
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime measurementTimeStamp;
        public DateTime TimeStamp
        {
            get { return measurementTimeStamp; }
            set { measurementTimeStamp = value; }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CalnoRen.Comm.enumDeviceType deviceUsedType = Comm.enumDeviceType.None;
        public CalnoRen.Comm.enumDeviceType DeviceUsed
        {
            get { return deviceUsedType; }
        }

        /// <summary>
        /// Stores the firmware version of the Instr used for measurement.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string deviceFirmware = string.Empty;
        public string DeviceUsedFW
        {
            get { return deviceFirmware; }
        }

        /// <summary>
        /// Holds the instr serialnumber of the device used for recording the measurement.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string deviceSerial = string.Empty;
        public string DeviceUsedSerial
        {
            get { return deviceSerial; }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Method measurementMethod;
        public Method Method
        {
            get { return measurementMethod; }
            set
            {
                // Reference comparison, so assigning the same method does nothing. The handler
                // moves from the old method to the new one, so edits to a replaced method no
                // longer mark this measurement unsaved.
                if (value != measurementMethod)
                {
                    if (measurementMethod != null)
                        measurementMethod.PropertyChanged -= new PropertyChangedEventHandler(OnMethodPropertyChanged);

                    measurementMethod = value;
                    if (measurementMethod != null)
                        measurementMethod.PropertyChanged += new PropertyChangedEventHandler(OnMethodPropertyChanged);

                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(StringTable.Get(-932535250)));
                }
            }
        }

        void OnMethodPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the method marks the measurement unsaved.
            SavedToFile = false;
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DataSetCommon dataSetStorage;
        internal virtual void SetDataSet(DataSetCommon value)
        {
            dataSetStorage = value;
        }
        public virtual DataSetCommon DataSet { get { return dataSetStorage; } }

        /// <summary>
        /// Does the measurement have at least one blank curve
        /// </summary>
        /// <returns>true if at least one curve is of type blank</returns>
        public bool ContainsBlank()
        {
            foreach (Curve c in this)
            {
                if (c.MeasType == MeasType.Blank)
                    return true;
            }
            return false;
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String savedToFilePath;
        /// <summary>
        /// A null or empty path marks the measurement unsaved; any other path marks it saved.
        /// </summary>
        public string SavedToFilePath { get { return savedToFilePath; } set { savedToFilePath = value; SavedToFile = !string.IsNullOrEmpty(savedToFilePath); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool savedToFile;
        public bool SavedToFile 
        { 
            get { return savedToFile; }
            set 
            {
                bool oldValue = savedToFile;
                savedToFile = value;
                // SavedToFileChanged fires only when the flag actually changes.
                if (oldValue != savedToFile)
                    OnSavedToFileChanged();
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool saveToSession = true;
        public bool SaveToSession
        {
            get { return saveToSession; }
            set { saveToSession = value; }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<EISData> eisDataList;
        /// <summary>
        /// Returns true if this measurement has EISdata
        /// </summary>
        public bool ContainsEISdata { get { return eisDataList.Count > 0; } }

        /// <summary>
        /// Returns the EISdata of this measurement.
        /// </summary>
        public List<EISData> EISdata
        {
            get { return eisDataList; }
            set { eisDataList = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String measurementTitle;
        /// <summary>
        /// Gets/Sets a custom title this measurement.
        /// </summary>
        public string Title
        {
            get { return measurementTitle; }
            set { SetTitle(value); }
        }

        internal virtual void SetTitle(string value)
        {
            // Every assignment marks the measurement unsaved and fires TitleChanged, even if the
            // value is the same.
            measurementTitle = value;
            SavedToFile = false;
            OnTitleChanged();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Curve blankCurve;
        public Curve BlankCurve
        {
            get { return blankCurve; }
            set { blankCurve = value; }
        }

        public float OcpValue
        {
            get
            {
                // Lookup order is curves first, then EIS data, then the data set, taking the first
                // non-NaN OCP. Example: if all curves are NaN and the first EIS data holds 0.21,
                // the result is 0.21.
                float temp = _privCurves.FirstOrDefault(a => !float.IsNaN(a.OCPValue))?.OCPValue ?? eisDataList.FirstOrDefault(a => !float.IsNaN(a.OCPValue))?.OCPValue ?? float.NaN;

                if (float.IsNaN(temp))
                {
                    // FirstOrDefault yields 0 when no data array has a non-NaN value, so zero is
                    // reported as NaN. This also means a data set OCP of exactly 0 comes back as
                    // NaN.
                    temp = this.DataSet.Select(a => a?.OCPValue ?? float.NaN).FirstOrDefault(val => !float.IsNaN(val));
                    return temp == 0 ? float.NaN : temp;
                }

                return temp;
            }
        }
        #endregion

        #region Create And Convert To / From Streams and Byte Arrays
        /// <summary>
        /// Creates a new instance of a blank measurement.
        /// </summary>
        public Measurement()
            : base()
        {
            // The Title setter marks the measurement unsaved, so a new measurement starts unsaved.
            TimeStamp = DateTime.Now;
            eisDataList = new List<EISData>();
            dataSetStorage = new DataSetCommon();
            Title = StringTable.Get(-932535233);
        }

        /// <summary>
        /// creates a new instance of a measurement for given method.
        /// </summary>
        /// <param name="m"></param>
        public Measurement(Method m)
            : this()
        {
            this.Method = m;
            Title = string.Format(StringTable.Get(-932523861), this.Method);
        }

        /// <summary>
        /// Constructor for obtaining a measurement from a jsonbag
        /// </summary>
        /// <param name="bag">The JsonBag holding all the measurement properties</param>
        /// <param name="coreVersion">The core version that was used to create the jsonbag</param>
        public Measurement(JsonBag bag, Version coreVersion) : this()
        {
            DataSetCommon dataset = CalnoRen.Data.DataSet.FromJsonBag(bag.GetValue<JsonBag>(JsonKey.DataSet.ToString()), coreVersion) as DataSetCommon;

            // Assigned to the field directly, so an override of SetDataSet does not run when
            // loading from a JsonBag.
            this.dataSetStorage = dataset;

            Title = bag.GetValue<string>(JsonKey.Title.ToString());
            // Ticks are the local time written by the header. The UTC ticks are also written but
            // are not read back here, and the restored DateTime has Kind Unspecified.
            TimeStamp = new DateTime(bag.GetValue<long>(JsonKey.TimeStamp.ToString()));

            var dui = bag.GetValue<int>(JsonKey.DeviceUsed.ToString());
            // For core 5.9 files whose build number, formatted with the table format string,
            // starts with a two-digit value below 19, DeviceUsed is read as a bit flag and turned
            // into the position of its lowest set bit. Example: 8 (binary 1000) becomes 3, and 0
            // has no set bit so it becomes -1.
            if (coreVersion.Major == 5 && coreVersion.Minor == 9 && Convert.ToInt32(coreVersion.Build.ToString(StringTable.Get(-932535296)).Substring(0,2)) < 19) //pre release version of Core 5.9,  bug in sending correct flags
                dui = new System.Collections.BitArray(new int[] { dui }).Cast<bool>().Select(a => a ? 1 : 0).ToList().IndexOf(1);
            this.deviceUsedType = (Comm.enumDeviceType)dui;
            deviceSerial = bag.GetValue<string>(JsonKey.DeviceSerial.ToString());
            // DeviceFW and Channel may be absent; a missing Channel keeps -1.
            if (bag.ContainsKey(JsonKey.DeviceFW.ToString()))
                deviceFirmware = bag.GetValue<string>(JsonKey.DeviceFW.ToString());
            if (bag.ContainsKey(JsonKey.Channel.ToString()))
                Channel = bag.GetValue<int>(JsonKey.Channel.ToString());

            var methodString = bag.GetValue<string>(JsonKey.Method.ToString());
            this.Method = MethodFile2.Deserialize(methodString);


            // A curve that fails to load is dropped without notice. The data set is assigned
            // before this loop because every curve's MeasuredStepStartIndex is read from it.
            foreach (JsonBag curveBag in bag.GetValueArray<IEnumerable>(JsonKey.Curves.ToString()))
            {
                try
                {
                    var curve = new Curve(curveBag, coreVersion);
                    curve.Finish(true);
                    _privCurves.Add(curve);
                    curve.MeasuredStepStartIndex = DataSet.GetLastOfType(DataArrayType.MeasuredStepStartIndex);
                    curve.SavedToFileChanged += new EventHandler(OnPlottableSavedToFileChanged);
                }
                catch (Exception) { }
            }
            if (_privCurves.Count > 0)
                CurvesAdded?.Invoke(this, _privCurves.ToArray());

            foreach (JsonBag eisBag in bag.GetValueArray<IEnumerable>(JsonKey.EISDataList.ToString()))
            {
                try
                {
                    // The EIS parse depends on the method type, so the method has to be
                    // deserialized before this loop.
                    var eisdata = new EISData(eisBag, coreVersion, this.Method is ImpedimetricGstatMethod);
                    eisDataList.Add(eisdata);
                    eisdata.SavedToFileChanged += new EventHandler(OnPlottableSavedToFileChanged);
                }
                catch (Exception) { }
            }

            // Set last, because the Title and Method setters above mark the measurement unsaved.
            SavedToFile = true;
        }

        /// <summary>
        /// Constructor that is used for loading measurements.
        /// </summary>
        private Measurement(DataSetCommon a, List<Curve> b, List<EISData> c) : this()
        {
            // Loading constructor. Curves are marked saved and added straight to the list,
            // bypassing EnsureUniqueTitle, so duplicate titles from the file are kept. SavedToFile
            // for the measurement itself is left to the caller.
            SetDataSet(a);
            foreach (var l in b)
            {
                l.Finish(true);
                l.SavedToFile = true;
                _privCurves.Add(l);
                // The data set must be set first because each curve's MeasuredStepStartIndex is
                // taken from it.
                l.MeasuredStepStartIndex = DataSet.GetLastOfType(DataArrayType.MeasuredStepStartIndex);
                l.SavedToFileChanged += new EventHandler(OnPlottableSavedToFileChanged);
            }
            foreach (var l in c)
            {
                eisDataList.Add(l);
                l.SavedToFileChanged += new EventHandler(OnPlottableSavedToFileChanged);
            }
        }

        /// <summary>
        /// Clones this measurement. Curves are added silently.
        /// </summary>
        /// <returns>A clone of this measurement</returns>
        public Measurement Clone()
        {
            // An empty data set gives null rather than a clone, so callers must handle it.
            if (DataSet.NPoints == 0)
                return null;

            // The clone gets a fresh TimeStamp and the default title. Device type, serial,
            // firmware and channel are not copied. Curves and EIS data are copied without events,
            // which leaves the clone marked unsaved.
            var clone = new Measurement();
            Method cloneMethod = null;
            Method.CopyMethod(Method, ref cloneMethod);
            clone.Method = cloneMethod;
            clone.SetDataSet(this.DataSet.Clone());
            foreach (Curve curve in this)
                clone.AddCurveSilent(new Plottables.Curve(curve, true));
            foreach (var eis in this.EISdata)
                clone.AddEISdata(new Plottables.EISData(eis, true), silent: true);
            return clone;
        }

        /// <summary>
        /// Constructor for obtaining a measurement from a jsonreader
        /// </summary>
        /// <param name="jr">The jsonreader</param>
        public static async Task<Measurement> MeasurementFromJson(JsonReader jr, Version coreVersion, CancellationToken cancellationToken)
        {
            var loader = new MeasurementLoader
            {
                reader = jr,
                coreVersion = coreVersion,
                cancellationToken = cancellationToken,
                dataSet = null,
                title = string.Empty,
                timeStamp = DateTime.MinValue,
                deviceUsed = Comm.enumDeviceType.None,
                deviceSerial = string.Empty,
                deviceFirmware = string.Empty,
                channel = -1,
                method = null,
                curves = new List<Curve>(),
                eisDataList = new List<EISData>()
            };

            try
            {
                // ReadPropertyAsync fills the loader fields key by key. A plottable that fails to
                // load surfaces as PartialLoadException<Plottable>, and everything read up to that
                // point is still in the loader.
                await JsonReaderExtensions.ReadEnumPropertiesAsync<JsonKey>(loader.reader, loader.ReadPropertyAsync, false);
            }
            catch (PartialLoadException<Plottable>)
            {
                // The partial measurement is only built when both the data set and the method were
                // read. Otherwise the PartialLoadException is swallowed and loading goes on to the
                // full construction below.
                if (loader.dataSet != null && loader.method != null)
                    throw new PartialLoadException<Measurement>(
                        new Measurement(loader.dataSet, loader.curves, loader.eisDataList)
                        {
                            Method = loader.method,
                            Title = loader.title,
                            TimeStamp = loader.timeStamp,
                            SavedToFile = true,
                            deviceUsedType = loader.deviceUsed,
                            deviceSerial = loader.deviceSerial,
                            deviceFirmware = loader.deviceFirmware,
                            Channel = loader.channel ?? -1
                        });
            }

            // Object initializer assignments run after the constructor, in the order listed. The
            // Method and Title setters mark the measurement unsaved, so SavedToFile = true must
            // stay after them. A channel never read (null) maps to -1, which the header writer
            // omits.
            var m = new Measurement(loader.dataSet, loader.curves, loader.eisDataList)
            {
                Method = loader.method,
                Title = loader.title,
                TimeStamp = loader.timeStamp,
                SavedToFile = true,
                deviceUsedType = loader.deviceUsed,
                deviceSerial = loader.deviceSerial,
                deviceFirmware = loader.deviceFirmware,
                Channel = loader.channel ?? -1
            };
            return m;
        }

        /// <summary>
        /// Converts the measurement into json format, via a JsonWriter
        /// </summary>
        /// <param name="jw">A JsonWriter</param>
        public virtual async Task ToJsonWriterAsync(JsonWriter jw, CancellationToken cancellationToken)
        {
            // Write order is header, DataSet, Method, Curves, EISDataList. Method must come before
            // EISDataList because the reader picks how to parse EIS data from the method it has
            // already read.
            await this.WriteHeaderAsync(jw, cancellationToken).ConfigureAwait(false);
            
            await JsonWriteHelpers.WriteObjectAsync(jw, JsonKey.DataSet.ToString(),
                async (jw_, ct) =>
                    await this.DataSet.ToJsonWriterAsync(jw_, ct).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
            
            // The method is serialized to its own text and stored as one JSON string value, not as
            // a nested object. The reader deserializes that string with MethodFile2.
            using (var methodWriter = new StringWriter())
            {
                await MethodFile2.SerializeAsync(this.Method, methodWriter, cancellationToken).ConfigureAwait(false);
                await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.Method.ToString(), methodWriter.ToString(), cancellationToken).ConfigureAwait(false);
            }

            // Only curves with SaveToSession are written. The filtered list is taken before any
            // await, so the written set is fixed.
            var curves = this._privCurves.Where(a => a.SaveToSession).ToList();
            await JsonWriteHelpers.WriteArrayAsync(jw, JsonKey.Curves.ToString(), async (jw_, ct) =>
            {
                for (var i = 0; i < curves.Count; i++)
                {
                    // Checked per element with the caller's token; the helper's ct is passed down
                    // to each element writer.
                    cancellationToken.ThrowIfCancellationRequested();
                    var curve = curves[i];
                    // Array elements are written with an empty property name.
                    await JsonWriteHelpers.WriteObjectAsync(jw_, string.Empty,
                        async (jw__, ct2) =>
                            await curve.ToJsonWriterAsync(jw__, ct2).ConfigureAwait(false),
                        ct).ConfigureAwait(false);
                }
            }, cancellationToken).ConfigureAwait(false);

            var eises = this.eisDataList.Where(a => a.SaveToSession).ToList();
            await JsonWriteHelpers.WriteArrayAsync(jw, JsonKey.EISDataList.ToString(), async (jw_, ct) =>
            {
                for (var i = 0; i < eises.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var eisData = eises[i];
                    await JsonWriteHelpers.WriteObjectAsync(jw_, string.Empty,
                        async (jw__, ct2) =>
                            await eisData.ToJsonWriterAsync(jw__, ct2).ConfigureAwait(false),
                        ct).ConfigureAwait(false);
                }
            }, cancellationToken).ConfigureAwait(false);

        }

        private async Task WriteHeaderAsync(JsonWriter jw, CancellationToken cancellationToken)
        {
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.Title.ToString(), this.Title, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.TimeStamp.ToString(), this.TimeStamp.Ticks, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.UTCTimeStamp.ToString(), this.TimeStamp.ToUniversalTime().Ticks, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.DeviceUsed.ToString(), (int)this.DeviceUsed, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.DeviceSerial.ToString(), this.deviceSerial, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.DeviceFW.ToString(), this.deviceFirmware, cancellationToken).ConfigureAwait(false);
            // Channel is written only when set, that is above -1; readers default a missing key to
            // -1.
            if (this.Channel > -1)
                await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.Channel.ToString(), this.Channel, cancellationToken).ConfigureAwait(false);
            // Records the runtime type name, so a subclass instance is written under its own type.
            await JsonWriteHelpers.WritePropertyAsync(jw, JsonKey.Type.ToString(), this.GetType().ToString(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Serializes the measurement into a JsonBag.
        /// </summary>
        /// <returns></returns>
        public virtual JsonBag ToJsonBag()
        {
            var bag = this.ToJsonBagBase();
            bag[JsonKey.DataSet.ToString()] = this.DataSet.ToJsonBag();

            using (var methodWriter = new StringWriter())
            {
                MethodFile2.Serialize(this.Method, methodWriter);
                bag[JsonKey.Method.ToString()] = methodWriter.ToString();
            }
                
            // Where and Select are deferred, so the bag holds queries rather than lists. Curves
            // are filtered and converted only when the bag is enumerated, and reflect any changes
            // made after ToJsonBag returns.
            bag[JsonKey.Curves.ToString()] = this._privCurves.Where(a => a.SaveToSession).Select(a => a.ToJsonBag());
            bag[JsonKey.EISDataList.ToString()] = this.eisDataList.Where(a => a.SaveToSession).Select(a => a.ToJsonBag());
            return bag;
        }

        private JsonBag ToJsonBagBase()
        {
            var bag = new JsonBag();
            bag[JsonKey.Title.ToString()] = this.Title;
            bag[JsonKey.TimeStamp.ToString()] = this.TimeStamp.Ticks;
            bag[JsonKey.UTCTimeStamp.ToString()] = this.TimeStamp.ToUniversalTime().Ticks;
            bag[JsonKey.DeviceUsed.ToString()] = (int)this.DeviceUsed;
            bag[JsonKey.DeviceSerial.ToString()] = this.deviceSerial;
            bag[JsonKey.DeviceFW.ToString()] = this.deviceFirmware;
            if (Channel > -1)
                bag[JsonKey.Channel.ToString()] = Channel;
            bag[JsonKey.Type.ToString()] = this.GetType().ToString();
            return bag;
        }
        #endregion Create And Convert To / From Streams and Byte Arrays


        #region Handling Added and Removed Curves and other Plottables

        /// <summary>
        /// Check whether a specific curve is in this measurement
        /// </summary>
        /// <param name="c">The curve to check.</param>
        /// <returns>Returns true if given curve is in this measurement; false otherwise</returns>
        public bool ContainsCurve(Curve c)
        {
            return _privCurves.Contains(c);
        }

        /// <summary>
        /// Allows for direct index into the curve list
        /// </summary>
        /// <param name="i">index of the curve</param>
        /// <returns>Specified curve by index</returns>
        public Curve this[int i]
        {
            get { return _privCurves[i]; }
        }
        /// <summary>
        /// Clears all curves from measurement, silently.
        /// </summary>
        public void ClearCurvesSilent()
        {
            _privCurves.Clear();
        }
        /// <summary>
        /// Clears all curves from measurement, individually firing an event for currveRemoved.
        /// </summary>
        public void ClearCurves()
        {
            // RemoveCurve fires CurveRemoved before removing, so each handler still sees its curve
            // in the list. Curves go in list order.
            while (_privCurves.Count > 0)
            {
                this.RemoveCurve(_privCurves[0]);
            }
        }

        /// <summary>
        /// Clears all peaks from all curves in Measurement
        /// </summary>
        public void ClearAllPeaks()
        {
            foreach (Curve c in this._privCurves)
                c.ClearPeaks();
        }

        /// <summary>
        /// Clears all levels from all curves in Measurement
        /// </summary>
        public void ClearAllLevels()
        {
            foreach (Curve c in this._privCurves)
                c.ClearLevels();
        }

        /// <summary>
        /// Get the first curve of the specified measurement type. If set and no curve of the specified type is present, then the curve will be added to the measurement. If set and a curve of the specified type is present, then the existing curve will be replaced by the new curve.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Curve this[MeasType type]
        {
            get
            {
                foreach (Curve c in _privCurves)
                {
                    if (c.MeasType == type)
                        return c;
                }
                return null;
            }
            set
            {
                // Only the first curve of the type is replaced, and the new curve takes that type.
                // When none exists, the value is added with its own MeasType unchanged. Both paths
                // add silently, so CurvesAdded never fires here, though RemoveCurve does fire
                // CurveRemoved.
                bool found = false;
                for (int i = 0; i < _privCurves.Count; i++)
                {
                    if (this[i].MeasType == type)
                    {
                        found = true;
                        RemoveCurve(this[i]);
                        value.MeasType = type;
                        AddCurveSilent(value);
                        break;
                    }
                }
                if (!found)
                    AddCurveSilent(value);
            }
        }

        /// <summary>
        /// Get first curve of given title. If set and no curve of the given title is present, then the given curve will be added. If set and the present curve of that title is another curve, an exception is thrown.
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public Curve this[string title]
        {
            get
            {
                foreach (Curve c in _privCurves)
                {
                    if (c.Title.Equals(title))
                        return c;
                }
                return null;
            }
            set
            {
                // Titles are compared with string.Equals, which is case-sensitive and ordinal.
                // Setting the curve already stored under that title does nothing, and a different
                // curve with that title throws. Otherwise AddCurve runs and fires the add events.
                for (int i = 0; i < _privCurves.Count; i++)
                {
                    if (this[i].Title.Equals(title))
                    {
                        if (_privCurves[i] == value)
                            return;
                        else
                            throw (new Exception(StringTable.Get(-932535077)));
                    }
                }
                AddCurve(value);
            }
        }
        /// <summary>
        /// Removes a given Curve
        /// </summary>
        /// <param name="c">The curve to remove</param>
        public void RemoveCurve(Curve c)
        {
            // CurveRemoved fires even when c is not in this measurement; only the removal itself
            // checks membership.
            if (c != null && CurveRemoved != null)
                CurveRemoved(this, c);
            RemoveCurveSilent(c);
        }

        public void RemoveCurveSilent(Curve c)
        {
            if (_privCurves.Contains(c))
            {
                // Handlers attached to the curve's SavedToFileChanged stay attached after removal.
                _privCurves.Remove(c);
                this.SavedToFile = false;
            }
        }

        /// <summary>
        /// Must run before c is added, because a curve already in the list finds its own title and
        /// gets renamed. Numbering starts at 1 and counts up until a title is free. Example: with T
        /// and T+separator+"1" taken, the curve becomes T+separator+"2".
        /// </summary>
        void EnsureUniqueTitle(Curve c)
        {
            string newTitle = c.Title;
            if (this[newTitle] != null)
            {
                string curTitle = c.Title;
                int index = 1;
                do
                {
                    newTitle = curTitle + StringTable.Get(-932514119) + index.ToString();
                    index++;
                } while (this[newTitle] != null);
            }
            if (!newTitle.Equals(c.Title))
                c.Title = newTitle;
        }

        /// <summary>
        /// adds a given curve to measurement
        /// </summary>
        /// <param name="c">Curve to add</param>
        public void AddCurveSilent(Curve c)
        {
            EnsureUniqueTitle(c);
            _privCurves.Add(c);
            // Read from the data set at the moment the curve is added, so the data set must
            // already be assigned.
            c.MeasuredStepStartIndex = DataSet.GetLastOfType(DataArrayType.MeasuredStepStartIndex);
            this.SavedToFile = false;
            c.SavedToFileChanged += new EventHandler(OnPlottableSavedToFileChanged);
        }
        /// <summary>
        /// Adds a new curve
        /// </summary>
        /// <param name="c">Curve to add</param>
        public virtual Curve AddCurve(Curve c)
        {
            this.AddCurveSilent(c);
            if (c != null)
            {
                // CurvesAdded fires before the internal afterCurvesAdded handlers, and both get
                // the same one-element array.
                Plottables.Curve[] ccol = new Plottables.Curve[] { c };
                if (CurvesAdded != null)
                {
                    CurvesAdded(this, ccol);
                }
                OnAfterCurvesAdded(ccol);
            }
            return c;
        }

        /// <summary>
        /// Add a list of curves. More optimized than adding single curves, curveChanged is fired once for the entire set.
        /// </summary>
        /// <param name="ccol">Curves to add</param>
        public void AddCurves(Curve[] ccol)
        {
            // Fires CurvesAdded once with the whole array, even when it is empty. It never fires
            // the internal afterCurvesAdded handlers.
            foreach (Curve c in ccol)
                this.AddCurveSilent(c);
            CurvesAdded?.Invoke(this, ccol);
        }
        
        private void OnPlottableSavedToFileChanged(object sender, EventArgs e)
        {
            UpdateSavedToFile();
        }

        void UpdateSavedToFile()
        {
            // The measurement counts as saved only when every curve and every EIS data is saved.
            // With none of either, it becomes saved.
            foreach (var c in _privCurves)
            {
                if (!c.SavedToFile)
                {
                    SavedToFile = false;
                    return;
                }
            }
            foreach (var c in eisDataList)
            {
                if (!c.SavedToFile)
                {
                    SavedToFile = false;
                    return;
                }
            }
            SavedToFile = true;
        }
        /// <summary>
        /// Sort curves in measurement based on type or type  and counter. Thiswill always be the same order regardless of the order curves are added.
        /// </summary>
        public void SortCurves()
        {
            this._privCurves.Sort(0, this._privCurves.Count, new CurveComparer());
        }

        /// <summary>
        /// Number of normal curves in current measurement
        /// </summary>
        public int nCurves
        {
            get { return _privCurves.Count; }
        }

        /// <summary>
        /// Number of eisdata in current measurement
        /// </summary>
        public int nEISdata
        {
            get { return EISdata.Count; }
        }
        #endregion


        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Changing _privCurves during a foreach over this measurement makes List enumeration
            // throw InvalidOperationException.
            return (IEnumerator)_privCurves.GetEnumerator();
        }

        public Curve[] GetCurveArray()
        {
            return this._privCurves.ToArray();
        }

        public EISData[] GetEISDataArray()
        {
            return EISdata.ToArray();
        }

        public virtual void AddEISdataForGraphView()
        {
        }

        #endregion

        #region Analysis
        /// <summary>
        /// find peaks in all regular curves
        /// </summary>
        /// <param name="peakShoulders">Include peak shoulders in the peak.</param>
        /// <param name="mergeOverlappingPeaks">Should overlapping peaks be merged.</param>
        public void FindPeaks(bool peakShoulders = false, bool mergeOverlappingPeaks = true)
        {
            foreach (Curve c in _privCurves)
                this.FindPeaksInCurve(c, peakShoulders, mergeOverlappingPeaks);
        }

        void FindPeaksInCurve(Curve curve, bool peakShoulders, bool mergeOverlappingPeaks)
        {
            // Uses the method's peak limits, so Method must be set.
            curve.FindPeaks(this.Method.MinPeakWidth, this.Method.MinPeakHeight, peakShoulders, mergeOverlappingPeaks);
        }

        public bool ContainsBlankSubtractedCurves { get { return false; } }


        /// <summary>
        /// Find peak in all regular curves, using only the peak properties given for ScanMethod on class level.
        /// </summary>
        /// <param name="iAnalyte"></param>
        public void FindPeaksSingleAnalyte(int iAnalyte)
        {
            if (!(this.Method is ScanMethod))
                return;

            foreach (Curve c in _privCurves)
            {
                // FindPeaksSingleAnalyteSingleCurve calls InitAnalytePeaks without a null check,
                // so a missing peak list is created first.
                if (c.Peaks == null)
                    c.Peaks = new CalnoRen.Analysis.PeakList(c);

                FindPeaksSingleAnalyteSingleCurve(iAnalyte, c, false);
            }
        }
        /// <summary>
        /// Find peaks in all regular curves that have no peaks yet, using peak properties present in the ScanMethod.
        /// </summary>
        public void FindPeaksAllAnalytesAllCurves(bool peakShoulders = false)
        {
            if (this.Method == null || !(this.Method is ScanMethod))
                return;

            foreach (Curve c in _privCurves)
            {
                // Curves that already have a peak list are skipped.
                if (c.Peaks == null)
                    FindPeaksAllAnalytesSingleCurve(c, peakShoulders);
            }
        }

        /// <summary>
        /// Find peaks in given curve, using peak properties present in the ScanMethod.
        /// </summary>
        public void FindPeaksAllAnalytesSingleCurve(Curve c, bool peakShoulders = false)
        {
            if (!(this.Method is ScanMethod))
                return;
            ScanMethod m = (ScanMethod)this.Method;
            // Candidate peaks are found once, using the method's width and height limits and the
            // curve's X direction. The curve's own list is then replaced with an empty one.
            CalnoRen.Analysis.PeakList pl = new CalnoRen.Analysis.PeakList(c, m.MinPeakWidth, m.MinPeakHeight, c.GetDirection(Data.EnumAxes.Xaxis, 1), peakShoulders, true);

            c.Peaks = new CalnoRen.Analysis.PeakList(c);
            c.Peaks.InitAnalytePeaks();
            // There are four analyte slots, so the method's analyte arrays need at least four
            // entries. Null and empty names are skipped. Autodetect picks from the candidates;
            // otherwise the manual window is used.
            for (int i = 0; i < 4; i++)
            {
                if (m.AnalyteName[i] != null)
                {
                    if (m.AnalyteName[i].Length > 0 && m.AnalytePeakAutodetect[i])
                    {
                        FilterPeakForAnalyte(pl, c, m, i);
                    }
                    else if (m.AnalyteName[i] != string.Empty)
                    {
                        SetManualPeakForAnalyte(i, c);
                    }

                }
            }
        }
        /// <summary>
        /// Find peaks in given curve, using only the peak properties given for ScanMethod on class level.
        /// </summary>
        public void FindPeaksSingleAnalyteSingleCurve(int iAnalyte, Curve c, bool peakShoulders = false)
        {
            if (!(this.Method is ScanMethod))
                return;

            ScanMethod m = (ScanMethod)this.Method;
            CalnoRen.Analysis.PeakList pl = new CalnoRen.Analysis.PeakList(c, m.MinPeakWidth, m.MinPeakHeight, c.GetDirection(Data.EnumAxes.Xaxis, 1), peakShoulders, true);

            // c.Peaks must already exist here.
            c.Peaks.InitAnalytePeaks();
            if (m.AnalytePeakAutodetect[iAnalyte])
            {
                FilterPeakForAnalyte(pl, c, m, iAnalyte);
            }
            else
            {
                SetManualPeakForAnalyte(iAnalyte, c);
            }
        }

        public void FilterPeakForAnalyte(CalnoRen.Analysis.PeakList pl, Curve c, ScanMethod m, int iAnalyte)
        {

            foreach (CalnoRen.Analysis.Peak p in pl)
            {
                // This is an open interval: with EPeak 0.5 and window 0.1, only peaks with 0.4 < x
                // < 0.6 qualify. Each match overwrites the slot, so the last qualifying peak in
                // list order wins.
                if (m.AnalyteName[iAnalyte] != string.Empty && p.PeakX > m.EPeaks[iAnalyte] - m.PeakWindow && p.PeakX < m.EPeaks[iAnalyte] + m.PeakWindow)
                {
                    c.Peaks[iAnalyte] = p;
                    p.AnalyteName = m.AnalyteName[iAnalyte];
                }
            }
        }
        public void SetManualPeakForAnalyte(int iAnalyte, Curve c)
        {
            ScanMethod m = (ScanMethod)this.Method;
            float ePeakLeft = m.EPeakLeft[iAnalyte], ePeakRight = m.EPeakRight[iAnalyte];
            int left, right;

            left = c.FindNearestX(ePeakLeft);
            right = c.FindNearestX(ePeakRight);
            // Boundaries snap to the nearest data points and are swapped when left has the higher
            // index, so that left <= right as indices.
            if (left > right)
            {
                int t = right;
                right = left;
                left = t;
            }
            int pi = c.FindNearestX(m.EPeaks[iAnalyte]);

            float lowX = m.EPeaks[iAnalyte] - m.PeakWindow, highX = m.EPeaks[iAnalyte] + m.PeakWindow;
            // The search range is the peak window clipped to the X values at the two boundary
            // points. Example: EPeak 0.5, window 0.1, x(left) 0.45 and x(right) 0.7 give 0.45 to
            // 0.6.
            double lowXI = (lowX < c.GetXValue(left)) ? c.GetXValue(left) : lowX;
            double highXI = (highX > c.GetXValue(right)) ? c.GetXValue(right) : highX;
            var peak = CalnoRen.Analysis.GetManualPeak.GetPeak(c, lowXI, c.GetYValue(left), highXI, c.GetYValue(right), true);

            if (peak != null)
            {

                c.Peaks[iAnalyte] = new CalnoRen.Analysis.ManualPeak(c,
                (float)c.GetXValue(left), (float)c.GetYValue(left),
                (float)c.GetXValue(peak.PeakIndex),
                (float)c.GetXValue(pi),
                (float)c.GetXValue(right), (float)c.GetYValue(right), true);
                c.Peaks[iAnalyte].AnalyteName = m.AnalyteName[iAnalyte];
                
                // Only when a peak is found, the method's boundaries are overwritten with the
                // snapped X values. This changes the method that later calls use.
                m.EPeakLeft[iAnalyte] = (float)c.GetXValue(left);
                m.EPeakRight[iAnalyte] = (float)c.GetXValue(right);
            }
        }
        #endregion analysis
        #region EIS Measurement
        /// <summary>
        /// Adds EISdata to a measurement, fires an eisdata changed event by default (silent=false) 
        /// </summary>
        /// <param name="eis"></param>
        /// <param name="silent">silent parameter indicates whether an event should be fired when EISdata is added</param>
        public void AddEISdata(EISData eis, bool silent = false)
        {
            // Adding the same instance twice does nothing. A NaN OCP is filled in before adding:
            // an ActiveMeasurement supplies it through its own member, and any other measurement
            // uses OcpValue.
            if (!eisDataList.Contains(eis))
            {
                if (float.IsNaN(eis.OCPValue))
                {
                    if (this is Comm.ActiveMeasurement m)
                        eis.SetOcpValue(m.GetReferenceValue());
                    else
                        eis.SetOcpValue(this.OcpValue);
                }

                eisDataList.Add(eis);
                // EISDataAdded fires before the saved-state handler is attached and before the
                // measurement is marked unsaved.
                if (!silent && EISDataAdded != null)
                {
                    EISDataAdded(this, eis);
                }

                eis.SavedToFileChanged += new EventHandler(OnPlottableSavedToFileChanged);
                this.SavedToFile = false;
            }
        }
        /// <summary>
        /// Remove eisdata, fires an eis changed event 
        /// </summary>
        /// <param name="eis"></param>
        public void RemoveEISdata(EISData eis)
        {
            // EISDataRemoved fires and the measurement is marked unsaved even when eis was not in
            // the list.
            eisDataList.Remove(eis);
            if (EISDataRemoved != null)
            {
                EISDataRemoved(this, eis);
            }
            this.SavedToFile = false;
        }
        /// <summary>
        /// Removes EISdata silently.
        /// </summary>
        /// <param name="eis"></param>
        public void RemoveEISdataSilent(EISData eis)
        {
            // Leaves SavedToFile and the item's handler as they are.
            eisDataList.Remove(eis);
        }
        #endregion EIS Measurement
        
        public override string ToString()
        {
            // Returns the same text for every measurement; the title is not included.
            return StringTable.Get(-932535042);
        }

        public void Dispose()
        {
            // Only event wiring is torn down; curves, EIS data, the data set and the method
            // reference stay.
            AfterEndMeasurement = null;
            AfterEndMeasurementAsync = null;
            afterCurvesAdded = null;
            CurvesAdded = null;
            CurveRemoved = null;
            EISDataAdded = null;
            EISDataRemoved = null;
            EndMeasurement = null;
            EndMeasurementAsync = null;
            Measuring = null;
            MeasuringAsync = null;
            Pretreating = null;
            PretreatingAsync = null;
            PropertyChanged = null;
            TitleChanged = null;

            if (measurementMethod != null)
                measurementMethod.PropertyChanged -= new PropertyChangedEventHandler(OnMethodPropertyChanged);
            SavedToFileChanged = null;
        }

        private sealed partial class MeasurementLoader
        {
            public JsonReader reader;
            public Version coreVersion;
            public CancellationToken cancellationToken;
            public DataSetCommon dataSet;
            public string title;
            public DateTime timeStamp;
            public Comm.enumDeviceType deviceUsed;
            public string deviceSerial;
            public string deviceFirmware;
            public int? channel;
            public Method method;
            public List<Curve> curves;
            public List<EISData> eisDataList;

            /// <summary>
            /// Reads the value of one measurement property into the loader fields.
            /// </summary>
            internal async Task ReadPropertyAsync(JsonKey key)
            {
                cancellationToken.ThrowIfCancellationRequested();
                switch (key)
                {
                    case JsonKey.Title:
                        title = await reader.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                        break;
                    case JsonKey.TimeStamp:
                        await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                        timeStamp = new DateTime(Convert.ToInt64(reader.Value));
                        break;
                    case JsonKey.DeviceUsed:
                        deviceUsed = (Comm.enumDeviceType)(await reader.ReadAsInt32Async(cancellationToken).ConfigureAwait(false) ?? 0);
                        break;
                    case JsonKey.DeviceSerial:
                        deviceSerial = await reader.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                        break;
                    case JsonKey.DeviceFW:
                        deviceFirmware = await reader.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                        break;
                    case JsonKey.Channel:
                        channel = await reader.ReadAsInt32Async(cancellationToken).ConfigureAwait(false);
                        break;
                    case JsonKey.DataSet:
                        dataSet = await CalnoRen.Data.DataSet.FromJsonBagAsync(reader, coreVersion, cancellationToken).ConfigureAwait(false) as DataSetCommon;
                        break;
                    case JsonKey.Method:
                        method = MethodFile2.Deserialize(await reader.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
                        break;
                    case JsonKey.Curves:
                        await JsonReaderExtensions.ReadListAsync(reader, curves, ReadCurveAsync).ConfigureAwait(false);
                        break;
                    case JsonKey.EISDataList:
                        await JsonReaderExtensions.ReadListAsync(reader, eisDataList, ReadEisDataAsync).ConfigureAwait(false);
                        break;
                    default:
                        // Type and UTCTimeStamp are written for other readers; their values are skipped.
                        break;
                }
            }

            internal async Task<Curve> ReadCurveAsync()
            {
                // Depth is taken before reading so a failed element can be skipped up to its
                // closing EndObject. That leaves the reader positioned at the next array element.
                // Cancellation is rethrown so it is not treated as one bad element.
                int depth = reader.Depth;
                try
                {
                    return await Curve.CurveFromJson(reader, coreVersion, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    await JsonReaderExtensions.SkipToDepthAsync(reader, Newtonsoft.Json.JsonToken.EndObject, depth).ConfigureAwait(false);
                    return null;
                }
            }

            internal async Task<EISData> ReadEisDataAsync()
            {
                int depth = reader.Depth;
                try
                {
                    // Uses the method read so far. If the Method key has not been read yet, method
                    // is null and the EIS data is read as not belonging to an
                    // ImpedimetricGstatMethod.
                    return await EISData.ReadJsonAsync(reader, coreVersion, method is ImpedimetricGstatMethod, cancellationToken, null).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    await JsonReaderExtensions.SkipToDepthAsync(reader, Newtonsoft.Json.JsonToken.EndObject, depth).ConfigureAwait(false);
                    return null;
                }
            }
        }

        /// <summary>
        /// Keys are written and looked up by member name through ToString. Renaming a member
        /// changes its JSON key, and existing files then no longer match.
        /// </summary>
        private enum JsonKey
        {
            Type = 0,
            Title = 1,
            TimeStamp = 2,
            UTCTimeStamp = 3,
            DeviceUsed = 4,
            DeviceSerial = 5,
            DeviceFW = 6,
            DataSet = 7,
            Method = 8,
            Curves = 9,
            EISDataList = 10,
            Channel = 11,
        }
    }
}
