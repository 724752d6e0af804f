using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Analysis;
using CalnoRen.Calculations;
using CalnoRen.DataFiles;
using CalnoRen.ExternalInterfaces.Reporting;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;
namespace CalnoRen.Data
{
    /// <summary>
    /// Represents the session.
    /// </summary>
  public class SessionManager : ISessionManager, IEnumerable<Measurement>, IEnumerable, IDisposable
  {
    /// <summary>
    /// Gets the generic collection of measurements in the session
    /// </summary>
    public List<Measurement> Measurements => this.measurements;

    /// <summary>
    /// Measurements are kept in insertion order. The Measurements property returns this live list,
    /// not a copy.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<Measurement> measurements = new List<Measurement>();
    /// <summary>
    /// Dictionary to which all available curves are added (key) with the associated <see cref="T:CalnoRen.Data.Measurement">Measurement</see> (value).
    /// </summary>
    public readonly Dictionary<Curve, Measurement> CurveCollection = new Dictionary<Curve, Measurement>();
    /// <summary>
    /// Dictionary to which all available EIS data is added (key) with the associated <see cref="T:CalnoRen.Data.Measurement">Measurement</see> (value).
    /// </summary>
    public readonly Dictionary<EISData, Measurement> EISDataCollection = new Dictionary<EISData, Measurement>();
    /// <summary>
    /// Active peak detection progress.
    /// </summary>
    public readonly Dictionary<Curve, List<PeakDetectProgress>> ActivePeakDetectionProgress = new Dictionary<Curve, List<PeakDetectProgress>>();
    /// <summary>
    /// Active level detection progress.
    /// </summary>
    public readonly Dictionary<Curve, List<LevelDetectProgress>> ActiveLevelDetectionProgress = new Dictionary<Curve, List<LevelDetectProgress>>();
    /// <summary>
    /// Event that fires when a new measurement is added to a session.
    /// </summary>
    public event MeasurementHandler MeasurementsAdded;
    /// <summary>
    /// Event that fires just before measurements are removed from a session.
    /// </summary>
    public event MeasurementHandler MeasurementsBeginRemoving;
    /// <summary>
    /// Event that fires when a new measurement is removed from a session.
    /// </summary>
    public event EventHandler MeasurementRemoved;
    /// <summary>
    /// Event that fires when all measurements are cleared from a session.
    /// </summary>
    public event EventHandler MeasurementsCleared;
    /// <summary>
    /// Event that fires when the selected curve changes.
    /// </summary>
    public event EventHandler SelectedCurveChanged;
    /// <summary>
    /// Event that fires when the selected EIS data changes.
    /// </summary>
    public event EventHandler SelectedEISDataChanged;
    /// <summary>
    /// Event that fires when the selected measurement changes.
    /// </summary>
    public event EventHandler SelectedMeasurementChanged;
    /// <summary>
    /// Event that fires when the method for the measurements changes.
    /// </summary>
    public event EventHandler MethodForMeasurementChanged;
    /// <summary>
    /// Event that fires when curves are added.
    /// </summary>
    public event CurveHandler CurveAdded;
    /// <summary>
    /// Event that fires when curves are removed.
    /// </summary>
    public event CurveHandler CurveRemoved;
    /// <summary>
    /// Event that fires when curves are finished.
    /// </summary>
    public event CurveHandler CurveFinished;
    /// <summary>
    /// Event that fires when curves are just about to be removed.
    /// </summary>
    public event CurveHandler CurvesBeginRemoving;
    /// <summary>
    /// Event that fires when a peak detection request (with progress info) is made.
    /// </summary>
    public event PeakDetectHandler PeakDetectionRequest;
    /// <summary>
    /// Event that fires when a level detection request (with progress info) is made.
    /// </summary>
    public event LevelDetectHandler LevelDetectionRequest;
    /// <summary>
    /// Event that fires when a session file is about to be saved.
    /// </summary>
    public event EventHandler SavingToSessionFile;
    /// <summary>
    /// Event that fires when a session file has been saved.
    /// </summary>
    public event EventHandler SavedToSessionFile;
    /// <summary>
    /// Event that fires when a session file is cancelled.
    /// </summary>
    public event EventHandler CancelledToSessionFile;
    /// <summary>
    /// Event that fires when the <see cref="P:CalnoRen.Data.SessionManager.SavedToSession" /> property changes.
    /// </summary>
    public event EventHandler SavedToSessionFileChanged;
    /// <summary>
    /// Event that fires when the available data in the session changes.
    /// </summary>
    public event EventHandler AvailableDataChanged;
    /// <summary>
    /// Event that fires when the <see cref="M:CalnoRen.Data.SessionManager.OrderMeasurements" /> method is called.
    /// </summary>
    public event EventHandler MeasurementsOrdered;

        /// <summary>
        /// Occurs when the available data changes.
        /// </summary>
        protected virtual void OnAvailableDataChanged()
        {
            // The handler is copied to a local before the null check so that an unsubscribe
            // between the check and the call cannot leave a null delegate to invoke. The other On…
            // methods below follow the same pattern.
            EventHandler eventHandler = this.AvailableDataChanged;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs just before curves are removed.
        /// </summary>
        /// <param name="e">The <see cref="T:CalnoRen.Data.CurvesChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnCurvesBeginRemoving(CurvesChangedEventArgs e)
        {
            CurveHandler curveHandler = this.CurvesBeginRemoving;
            if (curveHandler == null)
                return;
            curveHandler((object)this, e);
        }

        /// <summary>
        /// Occurs when the selected measurement changes.
        /// </summary>
        protected virtual void OnSelectedMeasurementChanged()
        {
            EventHandler eventHandler = this.SelectedMeasurementChanged;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the selected curve changes.
        /// </summary>
        protected virtual void OnSelectedCurveChanged()
        {
            EventHandler eventHandler = this.SelectedCurveChanged;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the <see cref="P:CalnoRen.Data.SessionManager.SelectedEISData" /> changes.
        /// </summary>
        protected virtual void OnSelectedEISDataChanged()
        {
            EventHandler eventHandler = this.SelectedEISDataChanged;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when a measurement has been removed.
        /// </summary>
        protected virtual void OnMeasurementRemoved()
        {
            EventHandler eventHandler = this.MeasurementRemoved;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when all measurements have been cleared.
        /// </summary>
        protected virtual void OnMeasurementsCleared()
        {
            EventHandler eventHandler = this.MeasurementsCleared;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the method for the measurement changes.
        /// </summary>
        protected virtual void OnMethodForMeasurementChanged()
        {
            EventHandler eventHandler = this.MethodForMeasurementChanged;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when a curve is added.
        /// </summary>
        /// <param name="curves">The added curves.</param>
        protected virtual void OnCurveAdded(Curve[] curves)
        {
            CurveHandler curveHandler = this.CurveAdded;
            if (curveHandler == null)
                return;
            curveHandler((object)this, new CurvesChangedEventArgs(curves));
        }

        /// <summary>
        /// Occurs when a curve is removed.
        /// </summary>
        /// <param name="curves">The removed curves.</param>
        protected virtual void OnCurveRemoved(Curve[] curves)
        {
            CurveHandler curveHandler = this.CurveRemoved;
            if (curveHandler == null)
                return;
            curveHandler((object)this, new CurvesChangedEventArgs(curves));
        }

        /// <summary>
        /// Occurs when a curve measurement is done.
        /// </summary>
        /// <param name="curves">The finished curves.</param>
        protected virtual void OnCurveFinished(Curve[] curves)
        {
            CurveHandler curveHandler = this.CurveFinished;
            if (curveHandler == null)
                return;
            curveHandler((object)this, new CurvesChangedEventArgs(curves));
        }

        /// <summary>
        /// Raises the <see cref="E:PeakDetectionRequest" /> event.
        /// </summary>
        /// <param name="curve">The curve to be analyzed.</param>
        /// <param name="peakDetectProgress">The peak detect progress.</param>
        protected virtual void OnPeakDetectionRequest(Curve curve, PeakDetectProgress peakDetectProgress)
        {
            // Several detections may run on one curve at once, so each curve keeps a list of its
            // active progress objects rather than a single one.
            List<PeakDetectProgress> first;
            if (this.ActivePeakDetectionProgress.TryGetValue(curve, out first))
                first.Add(peakDetectProgress);
            else
                this.ActivePeakDetectionProgress[curve] = new List<PeakDetectProgress>()
        {
          peakDetectProgress
        };
            // The variable is declared before the lambda is assigned so the lambda can refer to
            // itself and unsubscribe once detection ends.
            EventHandler<PeakDetectProgressUpdate> eventHandler = null;
            eventHandler = (o, e) =>
            {
                // Only a Cancelled or Finished update ends tracking. Intermediate updates leave
                // the entry in place.
                if (e.Progress != EnumPeakDetectProgress.Cancelled && e.Progress != EnumPeakDetectProgress.Finished)
                    return;
                peakDetectProgress.ProgressChanged -= eventHandler;
                List<PeakDetectProgress> peakDetectProgressList;
                // The curve may already be gone, because RemoveCurveFromCurveCollection drops the
                // whole entry when a curve is removed.
                if (!this.ActivePeakDetectionProgress.TryGetValue(curve, out peakDetectProgressList))
                    return;
                peakDetectProgressList.Remove(peakDetectProgress);
                // The curve's key is dropped only when its last progress is done, so
                // ActivePeakDetectionProgress never holds an empty list.
                if (peakDetectProgressList.Count != 0)
                    return;
                this.ActivePeakDetectionProgress.Remove(curve);
            };
            // The subscription is made before the request event is raised, so an update fired from
            // inside a listener is still seen.
            peakDetectProgress.ProgressChanged += eventHandler;
            this.PeakDetectionRequest?.Invoke((object)this, new PeakDetectEventArgs(peakDetectProgress));
        }

        /// <summary>
        /// Raises the <see cref="E:LevelDetectionRequest" /> event.
        /// </summary>
        /// <param name="curve">The curve to be analyzed.</param>
        /// <param name="levelDetectProgress">The level detect progress.</param>
        protected virtual void OnLevelDetectionRequest(Curve curve, LevelDetectProgress levelDetectProgress)
        {
            List<LevelDetectProgress> first;
            if (this.ActiveLevelDetectionProgress.TryGetValue(curve, out first))
                first.Add(levelDetectProgress);
            else
                this.ActiveLevelDetectionProgress[curve] = new List<LevelDetectProgress>()
        {
          levelDetectProgress
        };
            EventHandler<LevelDetectProgressUpdate> eventHandler = null;
            eventHandler = (o, e) =>
            {
                // Unlike peak detection, level detection also ends tracking on Error.
                if (e.Progress != EnumLevelDetectProgress.Cancelled && e.Progress != EnumLevelDetectProgress.Finished && e.Progress != EnumLevelDetectProgress.Error)
                    return;
                levelDetectProgress.ProgressChanged -= eventHandler;
                List<LevelDetectProgress> levelDetectProgressList;
                if (!this.ActiveLevelDetectionProgress.TryGetValue(curve, out levelDetectProgressList))
                    return;
                levelDetectProgressList.Remove(levelDetectProgress);
                if (levelDetectProgressList.Count != 0)
                    return;
                this.ActiveLevelDetectionProgress.Remove(curve);
            };
            levelDetectProgress.ProgressChanged += eventHandler;
            this.LevelDetectionRequest?.Invoke((object)this, new LevelDetectEventArgs(levelDetectProgress));
        }

        /// <summary>
        /// Occurs when the session is saving.
        /// </summary>
        protected virtual void OnSavingToSessionFile()
        {
            EventHandler eventHandler = this.SavingToSessionFile;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the session has been saved.
        /// </summary>
        protected virtual void OnSavedToSessionFile()
        {
            EventHandler eventHandler = this.SavedToSessionFile;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the session has been cancelled.
        /// </summary>
        protected virtual void OnCancelledToSessionFile()
        {
            EventHandler eventHandler = this.CancelledToSessionFile;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>Occurs when [saved to session file changed].</summary>
        protected void OnSavedToSessionFileChanged()
        {
            EventHandler eventHandler = this.SavedToSessionFileChanged;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when measurements are reordered.
        /// </summary>
        protected virtual void OnMeasurementsOrdered()
        {
            EventHandler eventHandler = this.MeasurementsOrdered;
            if (eventHandler == null)
                return;
            eventHandler((object)this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when <see cref="T:CalnoRen.Plottables.Curve.MeasType">MeasType</see> has changed.
        /// </summary>
        public event SessionManager.CurveMeasTypeChangedEventHandler CurveMeasTypeChanged;

        /// <summary>
        /// Raises the <see cref="E:CalnoRen.Data.SessionManager.CurveMeasTypeChanged" /> event.
        /// </summary>
        /// <param name="c">The curve.</param>
        /// <param name="measType">The curve measurement type.</param>
        protected virtual void OnCurveMeasTypeChanged(Curve c, MeasType measType)
        {
            // The curve is passed as the first argument, not this session.
            SessionManager.CurveMeasTypeChangedEventHandler measTypeChangedEvent = this.CurveMeasTypeChanged;
            if (measTypeChangedEvent == null)
                return;
            measTypeChangedEvent(c, measType);
        }

        /// <summary>
        /// Determines whether core peak detection disabled or not.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool disableCorePeakDetection = false;

        /// <summary>
        /// Gets all curves in the  <see cref="T:CalnoRen.Data.Session" />.  
        /// Should only be called after the reference curves has been initialized.
        /// These are all curve that are available in <see cref="P:CalnoRen.Data.SessionManager.CurveCollection" />.
        /// </summary>
        /// <returns>Copy of all the curves.</returns>
        public IList<Curve> GetAllCurves() => (IList<Curve>) this.CurveCollection.Keys.ToList<Curve>();

        /// <summary>
        /// Gets all the EIS data in the <see cref="T:CalnoRen.Data.Session" />.
        /// </summary>
        /// <returns>Copy of all the EIS data.</returns>
        public IList<EISData> GetAllEISData() => (IList<EISData>) this.EISDataCollection.Keys.ToList<EISData>();

        /// <summary>
        /// Gets or sets a value indicating whether [disable core peak detection].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [disable core peak detection]; otherwise, <c>false</c>.
        /// </value>
        public bool DisableCorePeakDetection
        {
            // When true, peaks for LinearSweep, CyclicVoltammetry and FastCyclicVoltammetry go to
            // SemiDerivativePeakDetection in one batch instead of Curve.FindPeaks per curve.
            get => this.disableCorePeakDetection;
            set => this.disableCorePeakDetection = value;
        }

        /// <summary>
        /// Changed only through SavedToSession, so that SavedToSessionFileChanged stays in step
        /// with it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isSaved;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Curve _selectedCurve;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EISData _selectedEISData;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Measurement _SelectedMeasurement;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Method _methodForMeasurement;
        /// <summary>
        /// Holds at most one curve per MeasType. New and Overlay are never stored, so this count
        /// excludes plain curves.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<MeasType, Curve> reservedCurves = new Dictionary<MeasType, Curve>();

        /// <summary>
        /// The data type selected by the user.
        /// </summary>
        public SessionManager.SelectableDataTypes UserSelectedDataType;

        /// <summary>
        /// Handles a change of the measurement type of a curve.
        /// </summary>
        /// <param name="c">The curve.</param>
        /// <param name="measType">The new measurement type.</param>
        public delegate void CurveMeasTypeChangedEventHandler(Curve c, MeasType measType);

        public enum ModesPSTrace
        {
            Scientific,
            Analytical,
            Corrosion,
        }

        /// <summary>
        /// The selectable data types.
        /// </summary>
        public enum SelectableDataTypes
        {
            CurveData,
            EisData,
            MeasurementData,
        }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="T:CalnoRen.Data.SessionManager" /> was saved to session.
    /// If the session was saved to session file and some change is made this value should become false.
    /// </summary>
    public bool SavedToSession
    {
      get => this.isSaved;
      set
      {
        // The old value is captured first so that the event fires only on an actual change.
        // Setting the same value twice raises it once.
        bool isSaved = this.isSaved;
        this.isSaved = value;
        if (isSaved == this.isSaved)
          return;
        this.OnSavedToSessionFileChanged();
      }
    }

    /// <summary>
    /// Gets or sets the selected curve for analysis and further processing.
    /// </summary>
    public Curve SelectedCurve
    {
      get => this._selectedCurve;
      set
      {
        // This raises SelectedCurveChanged on every set, even when the value is unchanged or
        // already null.
        this._selectedCurve = value;
        this.OnSelectedCurveChanged();
      }
    }

    /// <summary>
    /// Gets or sets the selected EIS data for analysis and further processing.
    /// </summary>
    public EISData SelectedEISData
    {
      get => this._selectedEISData;
      set
      {
        this._selectedEISData = value;
        this.OnSelectedEISDataChanged();
      }
    }

    /// <summary>Gets or sets the selected measurement.</summary>
    public Measurement SelectedMeasurement
    {
      get => this._SelectedMeasurement;
      set
      {
        // Unlike SelectedCurve and SelectedEISData, this raises its event only when the reference
        // differs.
        bool flag = this._SelectedMeasurement != value;
        this._SelectedMeasurement = value;
        if (!flag)
          return;
        this.OnSelectedMeasurementChanged();
      }
    }

    /// <summary>
    /// Gets the method that will be shown in the method editor.
    /// </summary>
    public Method MethodForEditor
    {
      get => this._methodForMeasurement;
      set
      {
        this._methodForMeasurement = value;
        this.OnMethodForMeasurementChanged();
      }
    }

    /// <summary>
    /// Gets or sets the ColorAssignementOnLoad property.
    /// </summary>
    public LoadCurveColorAssignement ColorAssignementOnLoad { get; set; }
    /// <summary>
    /// Saves the specified file stream.
    /// </summary>
    /// <param name="fileStream">The file stream.</param>
    /// <param name="filepath">File path of the session.</param>
    public void Save(Stream fileStream, string filepath)
    {
      // Wait blocks the caller until the write ends, and a failure arrives wrapped in an
      // AggregateException.
      this.OnSavingToSessionFile();
      new SessionFile(this.measurements.ToArray(), this.MethodForEditor, (JsonBag) null).SaveAsync(fileStream, filepath, CancellationToken.None, (IProgress<bool>) null, true).Wait();
      this.OnSavedToSessionFile();
      this.OnSavedToSessionFileChanged();
    }

    /// <summary>Saves the specified file stream.</summary>
    /// <param name="fileStream">Output stream.</param>
    /// <param name="filepath">File path of the session.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="progress">IProgress.</param>
    public async Task SaveAsync(
      Stream fileStream,
      string filepath,
      CancellationToken cancellationToken,
      IProgress<bool> progress)
    {
      this.OnSavingToSessionFile();
      try
      {
        // The list is copied with ToArray, so measurements added or removed during the await do
        // not change what is written.
        await new SessionFile(this.measurements.ToArray(), this.MethodForEditor, (JsonBag) null).SaveAsync(fileStream, filepath, cancellationToken, progress, true).ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
        this.OnCancelledToSessionFile();
        throw;
      }
      this.OnSavedToSessionFile();
      this.OnSavedToSessionFileChanged();
    }

    /// <summary>Loads the specified file stream.</summary>
    /// <param name="fileStream">The file stream.</param>
    /// <param name="filepath">Session file path.</param>
    /// <param name="add">Should the current session repleased or appended with current measurements?</param>
    public void Load(Stream fileStream, string filepath, bool add = false)
    {
      SessionFile sessionFile = new SessionFile();
      sessionFile.Load(fileStream);
      this.Load(sessionFile, filepath, add);
    }

    /// <summary>Loads a session file (.pssession) from a given path.</summary>
    /// <param name="filepath"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<SessionFile> LoadFilesAsync(
      string filepath,
      CancellationToken cancellationToken)
    {
      // This only parses the file and returns it. Nothing is added to the session until the result
      // is passed to Load(SessionFile, …).
      SessionFile sessionFile = new SessionFile();
      using (StreamReader streamReader = new StreamReader(filepath, Encoding.Unicode))
        await sessionFile.LoadAsync(streamReader.BaseStream, cancellationToken).ConfigureAwait(false);
      return sessionFile;
    }

    /// <summary>Loads the specified file stream.</summary>
    /// <param name="fileStream">The file stream.</param>
    /// <param name="filepath">session file path.</param>
    /// <param name="cancellationToken"></param>
    /// <param name="add">Should the current session repleased or appended with current measurements?</param>
    /// <returns></returns>
    public async Task LoadAsync(
      Stream fileStream,
      string filepath,
      CancellationToken cancellationToken,
      bool add = false)
    {
      SessionFile sessionFile = new SessionFile();
      await sessionFile.LoadAsync(fileStream, cancellationToken).ConfigureAwait(false);
      this.Load(sessionFile, filepath, add);
    }

    /// <summary>Loads the specified session file.</summary>
    /// <param name="file">The session file</param>
    /// <param name="filepath">Seesion file path.</param>
    /// <param name="add">Should the current session repleased or appended with current measurements?</param>
    public void Load(SessionFile file, string filepath, bool add)
    {
      // Without add, the current session is cleared first. This disposes every measurement, curve
      // and EIS data object it held.
      if (!add)
        this.ClearMeasurements();
      int nCurves = 0;
      // The editor method is replaced before the null check on Measurements. A file with a method
      // but no measurements still changes MethodForEditor, and it returns without raising
      // MeasurementsAdded.
      if (file.MethodForEditor != null)
      {
        this.MethodForEditor = file.MethodForEditor;
        this.MethodForEditor.MethodFilename = filepath;
      }
      if (file.Measurements == null)
        return;
      // Titles are changed before AddMeasurements, so the duplicate-name check compares against
      // the final titles.
      if (this.AppendDateTimeToMeasurementTitleOnLoad)
        SessionManager.AppendDateTimeToMeasurementTitle(file.Measurements);
      List<Curve> curveList = new List<Curve>();
      // This is silent, so MeasurementsAdded is raised once below for the whole file rather than
      // once per measurement. Peak detection (if AutoPeaks is on) runs here, before
      // SavedToFilePath is set.
      this.AddMeasurements(file.Measurements, true);
      foreach (Measurement measurement in file.Measurements)
      {
        measurement.SavedToFilePath = filepath;
        curveList.AddRange((IEnumerable<Curve>) measurement.GetCurveArray());
        foreach (Curve curve in (IEnumerable) measurement)
        {
          this.SetCurveAppearanceOnLoad(curve.Appearance);
          curve.SavedToFilePath = filepath;
        }
        foreach (EISData eisData in measurement.EISdata)
        {
          if (eisData.HasSubScans)
          {
            foreach (EISDataSubScan subScan in eisData.GetSubScans())
              this.SetCurveAppearanceOnLoad(subScan.Appearance);
          }
          else
            this.SetCurveAppearanceOnLoad(eisData.Appearance);
          eisData.SavedToFilePath = filepath;
        }
        // A positive curve total is the condition for raising CurveAdded below. EIS-only files
        // skip it.
        nCurves += measurement.nCurves;
      }
      this.MeasurementsAdded?.Invoke((object) this, new MeasurementsChangedEventArgs(file.Measurements));
      if (nCurves <= 0)
        return;
      // CurveAdded was already raised per measurement inside AddMeasurementToSessionManager. This
      // raises it once more for the whole loaded set.
      this.CurveAdded?.Invoke((object) this, new CurvesChangedEventArgs(curveList.ToArray()));
    }

    public static void AppendDateTimeToMeasurementTitle(Measurement[] measurements)
    {
      foreach (Measurement measurement in measurements)
      {
        // The title is left unchanged when it already holds the timestamp in the dd-MM-yyyy
        // HH:mm:ss form. Otherwise "_" and the timestamp in that same form are appended.
        if (!measurement.Title.Contains(measurement.TimeStamp.ToString("dd-MM-yyyy HH:mm:ss")))
          measurement.Title += string.Format("_{0}", (object) measurement.TimeStamp.ToString("dd-MM-yyyy HH:mm:ss"));
      }
    }

    private void SetCurveAppearanceOnLoad(VisualSettings visual)
    {
      switch (this.ColorAssignementOnLoad)
      {
        // Default keeps the AutoAssignColor value that came with the loaded curve. Force keeps the
        // stored colors by turning auto assignment off, and Ignore turns it on.
        case LoadCurveColorAssignement.Default:
          visual.AutoAssignColor = visual.AutoAssignColor;
          break;
        case LoadCurveColorAssignement.Force:
          visual.AutoAssignColor = false;
          break;
        case LoadCurveColorAssignement.Ignore:
          visual.AutoAssignColor = true;
          break;
      }
    }

    /// <summary>
    /// Appends and adds a new measurement to the session.
    /// </summary>
    /// <param name="m">The m or measurement to be added.</param>
    /// <param name="silent">Don't raise the MeasurementsAdded event.</param>
    /// <param name="noPeaks">Don't add peaks in measurement.</param>
    public void AddMeasurement(Measurement m, bool silent = false, bool noPeaks = false)
    {
      // Detection runs before the measurement joins the session. Only curves already finished are
      // processed; unfinished ones are handled later by measurement_EndMeasurement.
      if (this.autoPeaks && !noPeaks)
        this.FindPeaksOrLevelsInCurves(new Dictionary<Curve[], Method>()
        {
          {
            m.GetCurveArray(),
            m.Method
          }
        });
      this.AddMeasurementToSessionManager(m);
      // Method must be non-null here, because ToShortString is called on it whether or not
      // reporting is active.
      ReportingService.Service?.SessionDataUsageMetrics.OnMeasurementAdded((object) this, m.Method.ToShortString());
      ReportingService.Service?.SessionDataUsageMetrics.OnMaxConcurrentMeasurementsOpenUpdated((object) this, this.measurements.Count);
      if (silent)
        return;
      this.MeasurementsAdded?.Invoke((object) this, new MeasurementsChangedEventArgs(new Measurement[1]
      {
        m
      }));
    }

    /// <summary>
    /// Adds an array of measurements.
    /// </summary>
    /// <param name="measurements">The measurements.</param>
    public void AddMeasurements(Measurement[] measurements, bool silent = false)
    {
      if (this.autoPeaks)
      {
        // Detection for all measurements is gathered into one call, and AddMeasurement is then
        // called with noPeaks set so it is not repeated per measurement.
        Dictionary<Curve[], Method> peakAddQueue = new Dictionary<Curve[], Method>();
        foreach (Measurement measurement in measurements)
        {
          // Null entries are skipped only for detection. The loop below still passes each entry to
          // AddMeasurement.
          if (measurement != null)
            peakAddQueue.Add(measurement.GetCurveArray(), measurement.Method);
        }
        if (peakAddQueue.Count > 0)
          this.FindPeaksOrLevelsInCurves(peakAddQueue);
      }
      foreach (Measurement m in measurements)
        this.AddMeasurement(m, silent, true);
    }

    /// <summary>Adds the measurement.</summary>
    /// <param name="m">The measurement.</param>
    private void AddMeasurementToSessionManager(Measurement m)
    {
      // The title is made unique before the measurement is added to the list, otherwise it would
      // match its own title.
      this.CheckMeasurementNameDuplicates(m);
      this.measurements.Add(m);
      // CurveCollection.Add throws if a curve is already registered, so a curve cannot belong to
      // two measurements in this session.
      this.AddMeasurementCurvesToSessionManager(m.GetCurveArray(), m);
      if (m.GetCurveArray().Length != 0)
        this.OnCurveAdded(m.GetCurveArray());
      this.AddMeasurementEISDataToSessionManager(m.GetEISDataArray(), m);
      // Handlers are attached after the existing curves and EIS data are registered, so data
      // already present is not registered a second time through them.
      m.CurvesAdded += new Measurement.CurveCollectionChangedEventHandler(this.measurement_CurvesAdded);
      m.CurveRemoved += new Measurement.SingleCurveChangedEventHandler(this.measurement_CurveRemoved);
      m.EISDataAdded += new Measurement.EISDataCollectionChangedEventHandler(this.measurement_EISDataAdded);
      m.EISDataRemoved += new Measurement.EISDataCollectionChangedEventHandler(this.measurement_EISDataRemoved);
      m.EndMeasurement += new EventHandler(this.measurement_EndMeasurement);
      m.EndMeasurementAsync += new AsyncEventHandler(this.measurement_EndMeasurementAsync);
      m.SavedToFileChanged += new EventHandler(this.measurement_SavedToFileChanged);
    }

    /// <summary>Reorders the measurements.</summary>
    /// <remarks>
    /// The lastest <see cref="T:CalnoRen.Data.Measurement">Measurement</see> finished is added to the end of <see cref="P:CalnoRen.Data.SessionManager.Measurements" />. 
    /// Therefore, you can use this method to change the order in which the EIS measurements are accessed through the properties: <see cref="P:CalnoRen.Data.SessionManager.SelectedEISData" /> or <see cref="P:CalnoRen.Data.SessionManager.EISDataCollection" /> 
    /// (keys collection of <see cref="P:CalnoRen.Data.SessionManager.EISDataCollection" />).
    /// </remarks>
    public void OrderMeasurements() => this.OnMeasurementsOrdered();
    /// <summary>
    /// Handles the EndMeasurement event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs">EventArgs</see> instance containing the event data.</param>
    protected void measurement_EndMeasurement(object sender, EventArgs e)
    {
      Measurement measurement = sender as Measurement;
      // Empty curves are collected first and removed afterward. Removing them while enumerating
      // the measurement would change the collection under the enumerator.
      List<Curve> curveList = new List<Curve>();
      foreach (Curve curve in (IEnumerable) measurement)
      {
        if (curve.NPoints == 0)
          curveList.Add(curve);
      }
      // With deleteEmptyMeasurement set, a measurement whose curves were all empty and which has
      // no EIS data is removed from the session here.
      this.RemoveCurves(curveList.ToArray(), true);
      // Detection runs when the mode is Analytical or AutoPeaks is on. Other modes with AutoPeaks
      // off skip it.
      if (this.PSTraceMode != SessionManager.ModesPSTrace.Analytical && !this.AutoPeaks)
        return;
      this.FindPeaksOrLevelsInCurves(new Dictionary<Curve[], Method>()
      {
        {
          measurement.GetCurveArray(),
          measurement.Method
        }
      });
    }

    /// <summary>
    /// Handles the EndMeasurement event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs">EventArgs</see> instance containing the event data.</param>
    protected virtual Task measurement_EndMeasurementAsync(object sender, EventArgs e)
    {
      this.measurement_EndMeasurement(sender, e);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the EISDataRemoved event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="eisData">The EIS data.</param>
    protected virtual void measurement_EISDataRemoved(object sender, EISData eisData)
    {
      this.EISDataCollection.Remove(eisData);
      this.OnAvailableDataChanged();
    }

    /// <summary>
    /// Handles the EISDataAdded event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="eisData">The eis data.</param>
    protected virtual void measurement_EISDataAdded(object sender, EISData eisData)
    {
      this.EISDataCollection.Add(eisData, sender as Measurement);
      ReportingService.Service?.SessionDataUsageMetrics.OnMaxConcurrentPlottablesOpenUpdated((object) this, this.EISDataCollection.Count + this.CurveCollection.Count);
      this.OnAvailableDataChanged();
    }

    /// <summary>
    /// Handles the CurveRemoved event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="curve">The curve.</param>
    protected virtual void measurement_CurveRemoved(object sender, Curve curve)
    {
      // The reserved MeasType slot is released before the curve leaves CurveCollection, so
      // GetCurveForMeasType cannot return a removed curve.
      this.SetCurveMeasType(MeasType.New, curve);
      this.RemoveCurveFromCurveCollection(curve);
      this.OnCurveRemoved(new Curve[1] { curve });
      this.OnAvailableDataChanged();
    }

    private void RemoveCurveFromCurveCollection(Curve c)
    {
      this.CurveCollection.Remove(c);
      List<PeakDetectProgress> peakDetectProgressList;
      if (this.ActivePeakDetectionProgress.TryGetValue(c, out peakDetectProgressList))
      {
        // Each running detection is cancelled. A throwing Cancel is ignored so that the rest are
        // still cancelled and the entry is still removed.
        foreach (PeakDetectProgress peakDetectProgress in peakDetectProgressList)
        {
          try
          {
            peakDetectProgress.Cancel();
          }
          catch
          {
          }
        }
        // The whole entry is dropped here. The completion handlers from OnPeakDetectionRequest
        // then find no list and return.
        this.ActivePeakDetectionProgress.Remove(c);
      }
      List<LevelDetectProgress> levelDetectProgressList;
      if (this.ActiveLevelDetectionProgress.TryGetValue(c, out levelDetectProgressList))
      {
        foreach (LevelDetectProgress levelDetectProgress in levelDetectProgressList)
        {
          try
          {
            levelDetectProgress.Cancel();
          }
          catch
          {
          }
        }
        this.ActiveLevelDetectionProgress.Remove(c);
      }
    }

    /// <summary>
    /// Handles the CurvesAdded event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="curves">The curves.</param>
    protected virtual void measurement_CurvesAdded(object sender, Curve[] curves)
    {
      // The sender may not be a Measurement. Method is then null, and the curves are registered
      // against a null measurement.
      Method method = (sender as Measurement)?.Method;
      if (this.autoPeaks)
        this.FindPeaksOrLevelsInCurves(new Dictionary<Curve[], Method>()
      {
        {
          curves,
          method
        }
      });
      // Detection runs before registration. CurveAdded and AvailableDataChanged therefore fire
      // after any synchronous peaks have been found.
      this.AddMeasurementCurvesToSessionManager(curves, sender as Measurement);
      this.OnCurveAdded(curves);
      this.OnAvailableDataChanged();
    }

    /// <summary>
    /// Handles the SavedToFileChanged event of the measurement control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs">EventArgs</see> instance containing the event data.</param>
    protected virtual void measurement_SavedToFileChanged(object sender, EventArgs e)
    {
      this.CheckIfAllMeasurementsRelatedToAFile();
    }

    /// <summary>
    /// Determines whether all the measurements are related to a session file (<see cref="P:CalnoRen.Data.Measurement.SavedToFile" /> is true).
    /// If true the session is considered saved to a file (<see cref="P:CalnoRen.Data.SessionManager.SavedToSession" />). Use this function when the Session Manager is loaded from an external source to
    /// determined if previous peak detections are to be redone or skipped.
    /// </summary>
    private void CheckIfAllMeasurementsRelatedToAFile()
    {
      // An empty session counts as saved, since no measurement fails the check.
      foreach (Measurement measurement in this.measurements)
      {
        if (!measurement.SavedToFile)
        {
          this.SavedToSession = false;
          return;
        }
      }
      this.SavedToSession = true;
    }

    /// <summary>
    /// Handles the Finished event of the curve control.
    /// </summary>
    /// <param name="sender">The source of the event.
    /// </param>
    /// <param name="e">The <see cref="T:System.EventArgs">EventArgs</see> instance containing the event data.</param>
    protected virtual void Curve_Finished(object sender, EventArgs e)
    {
      Curve curve1 = sender as Curve;
      if (curve1.NPoints > 0)
      {
        // A blanked copy is made only for a non-blank curve when a Blank curve is reserved,
        // UseBlankIfAvailable is set, and the curve's X and Y array types match its method's
        // default axes.
        if (curve1.MeasType != MeasType.Blank && this.GetCurveForMeasType(MeasType.Blank) != null && (this.UseBlankIfAvailable && this.GetMeasurementForCurve(curve1).Method.DefaultXAxis == curve1.XArrayType) && this.GetMeasurementForCurve(curve1).Method.DefaultYAxis == curve1.YArrayType)
        {
          Curve curve2 = MathFunctions.AddSubtractCurves(curve1, this.GetCurveForMeasType(MeasType.Blank), MathFunctions.enumOperator.Subtract);
          if (curve2 != null)
          {
            // The copy's title is the source title plus "_Blanked", for example "CV 1" becomes "CV
            // 1_Blanked".
            curve2.Title = curve1.Title + "_Blanked";
            this.GetMeasurementForCurve(curve1).AddCurve(curve2);
          }
        }
      }
      // CurveFinished is raised for every finished curve, including empty ones and ones not
      // blanked.
      this.OnCurveFinished(new Curve[1] { curve1 });
    }

    /// <summary>
    /// Performs peak detection on curves in the session.
    /// </summary>
    /// <param name="forceAdd">If true, overwrite existing peaks.</param>
    public void FindPeaksOrLevelsInAllMeasurements(bool forceAdd = false)
    {
      Dictionary<Curve[], Method> peakAddQueue = new Dictionary<Curve[], Method>();
      foreach (Measurement measurement in this.measurements)
        peakAddQueue.Add(measurement.GetCurveArray(), measurement.Method);
      this.FindPeaksOrLevelsInCurves(peakAddQueue, forceAdd);
    }

    /// <summary>
    /// Performs peak detection on the selected curve.
    /// </summary>
    /// <param name="forceAdd">If true, overwrite existing peaks.</param>
    public void FindPeaksOrLevelsInSelectedCurve(bool forceAdd = false)
    {
      // The Contains check guards the CurveCollection indexer below, which would throw
      // KeyNotFoundException for a curve not in this session.
      if (this.SelectedCurve == null || !this.CurveCollection.Keys.Contains<Curve>(this.SelectedCurve))
        return;
      Dictionary<Curve[], Method> measurements = new Dictionary<Curve[], Method>();
      measurements.Add(new Curve[1]
      {
        this.SelectedCurve
      }, this.CurveCollection[this.SelectedCurve].Method);
      this.FindPeaksOrLevelsInCurves(measurements, forceAdd);
    }

    /// <summary>Erase all measurements peaks.</summary>
    public void RemoveAllPeaksOrLevels()
    {
      foreach (Measurement measurement in this.measurements)
      {
        measurement.ClearAllPeaks();
        measurement.ClearAllLevels();
      }
    }

    /// <summary>Erase selected measurements peaks</summary>
    public void RemoveAllPeaksOrLevelsSelectedCurve()
    {
      if (this.SelectedCurve == null)
        return;
      this.SelectedCurve.ClearLevels();
      this.SelectedCurve.ClearPeaks();
    }

    /// <summary>
    /// Perform peak/level detection on a list of curves that correspond to a single measurement.
    /// </summary>
    /// <param name="results">A list of curves and their respective measurement, for every measurement.</param>
    /// <param name="forceAdd">If set to <c>true</c> will overwrite the existing peaks.</param>
    private void FindPeaksOrLevelsInCurves(Dictionary<Curve[], Method> results, bool forceAdd = false)
    {
      // This collects curves for batched semi-derivative detection, with each curve's
      // MinPeakHeight as its value. Dictionary.Add throws if the same curve appears twice in one
      // call.
      Dictionary<Curve, double> dictionary1 = new Dictionary<Curve, double>();
      foreach (KeyValuePair<Curve[], Method> result in results)
      {
        Method key = result.Value;
        // This is true only when core detection is disabled and the method is one of the three
        // sweep types.
        bool flag1 = this.disableCorePeakDetection ? key is LinearSweep || key is CyclicVoltammetry || key is FastCyclicVoltammetry : false;
        ILevelPeakSignal levelPeakSignal = key as ILevelPeakSignal;
        // Levels are searched only when the method is an ILevelPeakSignal set to DC_Current. Every
        // other method goes to peak detection.
        if (levelPeakSignal == null || levelPeakSignal.Signal != enumSignal.DC_Current)
        {
          foreach (Curve c in result.Key)
          {
            ILevelPeakSignal levelPeakSignal1;
            // A curve qualifies when it is finished, has no peaks yet (or forceAdd is set), and
            // either plots µA against V or its method asks for the Peak signal.
            if (c.IsFinished && (forceAdd || c.Peaks == null) && (c.YUnit is MicroAmpere && c.XUnit is Volt || (levelPeakSignal1 = key as ILevelPeakSignal) != null && levelPeakSignal1.Signal == enumSignal.Peak))
            {
              if (flag1)
                dictionary1.Add(c, (double) key.MinPeakHeight);
              else
                c.FindPeaks(key.MinPeakWidth, key.MinPeakHeight, this.FindPeakShoulders, this.MergeOverlappingPeaks);
            }
          }
        }
        else
        {
          Dictionary<Curve, double[]> dictionary2 = new Dictionary<Curve, double[]>();
          foreach (Curve c in result.Key)
          {
            if (c.IsFinished && (forceAdd || c.Levels == null))
              dictionary2.Add(c, new double[2]
              {
                key.MinPeakWidth,
                key.MinPeakHeight
              });
          }
          if (dictionary2.Count > 0)
          {
            CFALevelList cfaLevelList = new CFALevelList();
            // One progress object is shared by every curve of this method's batch. Each curve
            // registers it, and each curve's entry is released when it completes.
            LevelDetectProgress levelDetectProgress = new LevelDetectProgress();
            foreach (KeyValuePair<Curve, double[]> keyValuePair in dictionary2)
              this.OnLevelDetectionRequest(keyValuePair.Key, levelDetectProgress);
            // Detection starts only after every curve is registered, so an early Finished update
            // finds its tracking entry.
            cfaLevelList.FindLevelsInCurves(dictionary2, levelDetectProgress);
          }
        }
      }
      if (dictionary1.Count <= 0)
        return;
      SemiDerivativePeakDetection derivativePeakDetection = new SemiDerivativePeakDetection();
      // A single progress object covers the whole batch across all methods in this call.
      PeakDetectProgress peakDetectProgress = new PeakDetectProgress();
      foreach (KeyValuePair<Curve, double> keyValuePair in dictionary1)
        this.OnPeakDetectionRequest(keyValuePair.Key, peakDetectProgress);
      derivativePeakDetection.GetNonOverlappingPeaks(dictionary1, peakDetectProgress);
    }

    private void AddMeasurementCurvesToSessionManager(Curve[] curves, Measurement measurement)
    {
      foreach (Curve curve in curves)
      {
        this.CurveCollection.Add(curve, measurement);
        ReportingService.Service?.SessionDataUsageMetrics.OnMaxConcurrentPlottablesOpenUpdated((object) this, this.EISDataCollection.Count + this.CurveCollection.Count);
        curve.Finished += new EventHandler<Plottable.FinishedEventArgs>(this.Curve_Finished);
        // Curves arriving with a reserved type take over that slot. Any curve already holding it
        // is demoted to Overlay by SetCurveMeasType.
        if (curve.MeasType != MeasType.New)
          this.SetCurveMeasType(curve.MeasType, curve);
      }
      this.OnAvailableDataChanged();
    }

    private void AddMeasurementEISDataToSessionManager(
      EISData[] eisDatas,
      Measurement measurement)
    {
      foreach (EISData eisData in eisDatas)
      {
        // The title is made unique before this entry is added to EISDataCollection, so the entry
        // cannot match its own title.
        this.SetEISDataTitle(eisData);
        this.EISDataCollection.Add(eisData, measurement);
        ReportingService.Service?.SessionDataUsageMetrics.OnMaxConcurrentPlottablesOpenUpdated((object) this, this.EISDataCollection.Count + this.CurveCollection.Count);
      }
      this.OnAvailableDataChanged();
    }

    /// <summary>
    /// Sets the measurement type of the curve. The latest curve of the same measurement type is kept and the other is set to measType=New.
    /// </summary>
    /// <param name="measType">The type.</param>
    /// <param name="curve">The curve.</param>
    public void SetCurveMeasType(MeasType measType, Curve curve)
    {
      // This releases any slot the curve already holds. The loop breaks right after Remove,
      // because continuing to enumerate a changed dictionary would throw.
      foreach (KeyValuePair<MeasType, Curve> keyValuePair in this.reservedCurves)
      {
        KeyValuePair<MeasType, Curve> curve1 = keyValuePair;
        if (curve1.Value == curve)
        {
          this.reservedCurves.Remove(curve1.Key);
          break;
        }
      }
      // New and Overlay are never reserved. Setting either one only frees the curve's slot.
      if (measType != MeasType.New && measType != MeasType.Overlay)
      {
        if (!this.reservedCurves.Keys.Contains<MeasType>(measType))
          this.reservedCurves.Add(measType, curve);
        else if (this.reservedCurves[measType] != null)
        {
          // The previous holder becomes Overlay by direct assignment, without raising
          // CurveMeasTypeChanged. For example, with Blank held by A, setting B to Blank leaves A
          // as Overlay and B reserved.
          this.reservedCurves[measType].MeasType = MeasType.Overlay;
          this.reservedCurves.Remove(measType);
          this.reservedCurves.Add(measType, curve);
        }
      }
      curve.MeasType = measType;
      this.OnCurveMeasTypeChanged(curve, measType);
    }

    /// <summary>
    /// Gets the last curve in the session with the specified measurement type. Returns null if no such curve is found.
    /// </summary>
    /// <param name="measType">The measurement type of the curve to find.</param>
    /// <returns></returns>
    public Curve GetCurveForMeasType(MeasType measType) => !this.reservedCurves.Keys.Contains<MeasType>(measType) || this.reservedCurves[measType] == null ? (Curve) null : this.reservedCurves[measType];

    /// <summary>
    /// Returns the measurements of a particular curve if available, null otherwise.
    /// </summary>
    /// <param name="c">The curve.</param>
    /// <returns></returns>
    public Measurement GetMeasurementForCurve(Curve c) => !this.CurveCollection.Keys.Contains<Curve>(c) ? (Measurement) null : this.CurveCollection[c];

    /// <summary>
    /// Returns the measurement of a particular EISData if available, null otherwise.
    /// </summary>
    /// <param name="eisData">The eis data.</param>
    /// <returns></returns>
    public Measurement GetMeasurementForEISData(EISData eisData) => !this.EISDataCollection.Keys.Contains<EISData>(eisData) ? (Measurement) null : this.EISDataCollection[eisData];

    /// <summary>
    /// Returns the amount of curves that are available in the session
    /// </summary>
    /// <returns>
    /// An int.
    /// </returns>
    public int GetAvailableAnalysisCurvesCount() => this.reservedCurves.Count;

    /// <summary>
    /// Removes the measurement from the session.
    /// </summary>
    /// <param name="m">The curve to be removed.</param>
    /// <param name="triggerAvailableDataChanged">if set to <c>true</c> the AvailableDataChanged event is fired.
    /// </param>
    public void RemoveMeasurement(Measurement m, bool triggerAvailableDataChanged = true)
    {
      // Listeners are told before removal, while the curves and EIS data are still registered and
      // not yet disposed.
      this.MeasurementsBeginRemoving?.Invoke((object) this, new MeasurementsChangedEventArgs(new Measurement[1]
      {
        m
      }));
      this.RemoveMeasurementFromMeasurementsCollection(m);
      if (!triggerAvailableDataChanged)
        return;
      this.OnAvailableDataChanged();
    }

    /// <summary>
    /// Removes collection of measurements from the session.
    /// </summary>
    /// <param name="measurements">The measurements.</param>
    /// <param name="triggerAvailableDataChanged">if set to <c>true</c> the AvailableDataChanged event is fired.
    /// </param>
    public void RemoveMeasurements(
      IEnumerable<Measurement> measurements,
      bool triggerAvailableDataChanged = true)
    {
      // The sequence is enumerated several times. Passing the live Measurements list would change
      // it during the loop, so pass a copy such as GetCollection().
      if (measurements.Count<Measurement>() > 0)
        this.MeasurementsBeginRemoving?.Invoke((object) this, new MeasurementsChangedEventArgs(measurements.ToArray<Measurement>()));
      foreach (Measurement m in measurements)
        this.RemoveMeasurementFromMeasurementsCollection(m);
      if (!triggerAvailableDataChanged)
        return;
      this.OnAvailableDataChanged();
    }

    /// <summary>Removes all measurements from the session.</summary>
    public void RemoveAllMeasurementsWithCurves()
    {
      // This gathers each measurement that owns at least one curve, once each. Measurements
      // holding only EIS data stay.
      List<Measurement> m2Remove = new List<Measurement>();
      foreach (Curve key in this.CurveCollection.Keys)
      {
        if (!m2Remove.Contains(this.CurveCollection[key]))
          m2Remove.Add(this.CurveCollection[key]);
      }
      // Listeners get MeasurementsBeginRemoving once for the batch here, and again per measurement
      // from RemoveMeasurement.
      this.MeasurementsBeginRemoving?.Invoke((object) this, new MeasurementsChangedEventArgs(m2Remove.ToArray()));
      foreach (Measurement m in m2Remove)
        this.RemoveMeasurement(m, false);
      this.OnAvailableDataChanged();
      this.CheckIfAllMeasurementsRelatedToAFile();
    }

    /// <summary>Removes all measurements from the session.</summary>
    public void RemoveAllMeasurementsWithEIS()
    {
      // This gathers each measurement that owns at least one EIS data object. Curve-only
      // measurements stay.
      List<Measurement> m2Remove = new List<Measurement>();
      foreach (EISData key in this.EISDataCollection.Keys)
      {
        if (!m2Remove.Contains(this.EISDataCollection[key]))
          m2Remove.Add(this.EISDataCollection[key]);
      }
      this.MeasurementsBeginRemoving?.Invoke((object) this, new MeasurementsChangedEventArgs(m2Remove.ToArray()));
      foreach (Measurement m in m2Remove)
        this.RemoveMeasurement(m, false);
      this.OnAvailableDataChanged();
      this.CheckIfAllMeasurementsRelatedToAFile();
    }

    /// <summary>Clears all measurements from the session.</summary>
    public void ClearMeasurements()
    {
      // An empty session returns here without raising any event, including MeasurementsCleared.
      if (this.measurements.Count == 0)
        return;
      this.MeasurementsBeginRemoving?.Invoke((object) this, new MeasurementsChangedEventArgs(this.measurements.ToArray()));
      // Reserved slots are released first, using a copy because SetCurveMeasType changes
      // reservedCurves.
      foreach (Curve curve in this.reservedCurves.Values.ToArray<Curve>())
        this.SetCurveMeasType(MeasType.New, curve);
      // This cancels running detections before the curves they use are disposed below.
      foreach (Curve c in this.CurveCollection.Keys.ToArray<Curve>())
        this.RemoveCurveFromCurveCollection(c);
      foreach (Measurement measurement in this.measurements)
      {
        foreach (Curve curve in measurement.GetCurveArray())
          curve.Dispose();
        foreach (EISData eisData in measurement.GetEISDataArray())
          eisData.Dispose();
        measurement.Dispose();
      }
      // Selection is cleared after disposal. These setters always raise their change events, even
      // when the value was already null.
      this.SelectedCurve = (Curve) null;
      this.SelectedEISData = (EISData) null;
      this.SelectedMeasurement = (Measurement) null;
      this.CurveCollection.Clear();
      this.EISDataCollection.Clear();
      this.measurements.Clear();
      this.OnMeasurementsCleared();
      this.OnAvailableDataChanged();
      this.OnSavedToSessionFileChanged();
    }

    /// <summary>
    /// Performs a clear on all collections of curves and EIS data.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    private void RemoveMeasurementFromMeasurementsCollection(Measurement measurement)
    {
      // Each curve is deselected, cancelled, and released from its slot before it is disposed, so
      // listeners never get a disposed curve through these events.
      foreach (Curve curve in (IEnumerable) measurement)
      {
        if (this._selectedCurve == curve)
          this.SelectedCurve = (Curve) null;
        this.RemoveCurveFromCurveCollection(curve);
        this.SetCurveMeasType(MeasType.New, curve);
        curve.Dispose();
      }
      foreach (EISData eisData in measurement.EISdata)
      {
        if (this._selectedEISData == eisData)
          this.SelectedEISData = (EISData) null;
        this.EISDataCollection.Remove(eisData);
        eisData.Dispose();
      }
      // The measurement leaves the list before SelectedMeasurement is cleared, so a
      // SelectedMeasurementChanged listener no longer finds it in Measurements.
      this.measurements.Remove(measurement);
      if (this.SelectedMeasurement == measurement)
        this.SelectedMeasurement = (Measurement) null;
      measurement.Dispose();
      this.OnMeasurementRemoved();
    }

    /// <summary>
    /// Gets the measurement at the specified index in the session.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    public Measurement this[int index] => this.measurements[index];

    /// <summary>
    /// Gets all measurements in the session.
    /// </summary>
    /// <returns>An array of all measurements.</returns>
    public Measurement[] GetCollection() => this.measurements.ToArray();

    /// <summary>
    /// Gets the number of measurements in the session.
    /// </summary>
    public int Count => this.measurements.Count;

    /// <summary>The PSTrace mode.</summary>
    public SessionManager.ModesPSTrace PSTraceMode = SessionManager.ModesPSTrace.Scientific;

    /// <summary>
    /// Enables automatic peak detection for new measurements.
    /// </summary>
    public bool AutoPeaks
    {
      // When set, detection runs as measurements or curves are added and when a measurement ends.
      get => this.autoPeaks;
      set => this.autoPeaks = value;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to append the DateTime to the Title of a whole session measurement on load.
    /// </summary>
    public bool AppendDateTimeToMeasurementTitleOnLoad
    {
      get => this.appendDateTimeToMeasurementTitleOnLoad;
      set => this.appendDateTimeToMeasurementTitleOnLoad = value;
    }

    /// <summary>
    /// Uses the blank curve for signal normalization if available.
    /// </summary>
    public bool UseBlankIfAvailable;
    /// <summary>
    /// Gets or sets a value indicating whether [find peak shoulders] during automatic peak detection (default false).
    /// </summary>
    /// <value>
    ///   <c>true</c> if [find peak shoulders]; otherwise, <c>false</c>.
    /// </value>
    public bool FindPeakShoulders = false;
    /// <summary>
    /// Gets or sets a value indicating whether to merge overlapping peaks during automatic peak detection (default true).
    /// </summary>
    /// <value>
    ///   <c>true</c> if [merge overlapping peaks]; otherwise, <c>false</c>.
    /// </value>
    public bool MergeOverlappingPeaks = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool autoPeaks = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool appendDateTimeToMeasurementTitleOnLoad;
    /// Makes sure the added measurement has a unique name, appends number if necessary.
    private void CheckMeasurementNameDuplicates(Measurement m)
    {
      // A suffix is added to the original title, not stacked. With "CV" and "CV_1" present, a new
      // "CV" becomes "CV_2", not "CV_1_1".
      string origTitle = m.Title;
      string str = m.Title;
      int num = 0;
      bool flag;
      do
      {
        flag = false;
        foreach (Measurement measurement in this.measurements)
        {
          if (measurement.Title == origTitle)
          {
            flag = true;
            break;
          }
        }
        if (flag)
        {
          ++num;
          origTitle = string.Format("{0}_{1}", (object) str, (object) num);
        }
      }
      while (flag);
      if (origTitle.Equals(m.Title))
        return;
      m.Title = origTitle;
    }

    /// <summary>
    /// Modifies the title of the EIS Data to be unique among others.
    /// </summary>
    /// <param name="eisData"></param> The EIS data of which to modify the title.
    public void SetEISDataTitle(EISData eisData)
    {
      // This uses the same numbering as for measurements but checks only titles already in
      // EISDataCollection.
      string origTitle = eisData.Title;
      string str = eisData.Title;
      int num = 0;
      bool flag;
      do
      {
        flag = false;
        foreach (KeyValuePair<EISData, Measurement> eisData1 in this.EISDataCollection)
        {
          if (eisData1.Key.Title == origTitle)
          {
            flag = true;
            break;
          }
        }
        if (flag)
        {
          ++num;
          origTitle = string.Format("{0}_{1}", (object) str, (object) num);
        }
      }
      while (flag);
      if (origTitle.Equals(eisData.Title))
        return;
      eisData.Title = origTitle;
    }

    /// <summary>Sets the curve title.</summary>
    /// <param name="c">The curve.</param>
    public void SetCurveTitle(Curve c)
    {
      Measurement measurementForCurve = this.GetMeasurementForCurve(c);
      string str = c.Title;
      // Only measurements whose title ends in "_Loaded" change the curve title. The text after the
      // last '[' is appended, or the whole title if there is none. For example, measurement
      // "Scan[3]_Loaded" with curve "I" gives "I_0_cycle_3]_Loaded".
      if (measurementForCurve != null && measurementForCurve.Title.EndsWith("_Loaded"))
      {
        string[] strArray = measurementForCurve.Title.Split('[');
        str = str + "_0_cycle_" + strArray.Last<string>();
      }
      if (str.Equals(c.Title))
        return;
      c.Title = str;
    }

    /// <summary>Remove curves from <see cref="T:CalnoRen.Data.Measurement">Measurement</see>.</summary>
    /// <param name="curves">Array of curves.</param>
    /// <param name="deleteEmptyMeasurement">Should remove <see cref="T:CalnoRen.Data.Measurement">Measurement</see> if empty.</param>
    public void RemoveCurves(Curve[] curves, bool deleteEmptyMeasurement)
    {
      // CurvesBeginRemoving is raised once for the whole array before any curve is removed.
      this.OnCurvesBeginRemoving(new CurvesChangedEventArgs(curves));
      foreach (Curve curve in curves)
      {
        Measurement measurementForCurve = this.GetMeasurementForCurve(curve);
        if (measurementForCurve != null)
        {
          measurementForCurve.RemoveCurve(curve);
          if (this._selectedCurve == curve)
            this.SelectedCurve = (Curve) null;
          // A measurement is removed only when it is left with no curves and no EIS data.
          if (deleteEmptyMeasurement && measurementForCurve.nCurves == 0 && measurementForCurve.nEISdata == 0)
            this.RemoveMeasurement(measurementForCurve);
        }
        // Slot release, detection cancel and disposal run even when no measurement in this session
        // owns the curve.
        this.SetCurveMeasType(MeasType.New, curve);
        this.RemoveCurveFromCurveCollection(curve);
        curve.Dispose();
      }
    }

    /// <summary>
    /// Remove EIS data from <see cref="T:CalnoRen.Data.Measurement">Measurement</see>.
    /// </summary>
    /// <param name="eisDatas">Array of eisdatas.</param>
    /// <param name="deleteEmptyMeasurement">Should remove <see cref="T:CalnoRen.Data.Measurement">Measurement</see> if empty.</param>
    public void RemoveEISData(EISData[] eisDatas, bool deleteEmptyMeasurement)
    {
      // Unlike RemoveCurves, no begin-removing event is raised for EIS data.
      foreach (EISData eisData in eisDatas)
      {
        Measurement dataForEisData = this.GetMeasurementForEISData(eisData);
        if (dataForEisData != null)
        {
          dataForEisData.RemoveEISdata(eisData);
          if (deleteEmptyMeasurement && dataForEisData.nCurves == 0 && dataForEisData.nEISdata == 0)
            this.RemoveMeasurement(dataForEisData);
        }
        if (this._selectedEISData == eisData)
          this.SelectedEISData = (EISData) null;
        this.EISDataCollection.Remove(eisData);
        eisData.Dispose();
      }
    }

    /// <summary>Gets the enumerator.</summary>
    public IEnumerator<Measurement> GetEnumerator() => (IEnumerator<Measurement>) this.measurements.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.measurements.GetEnumerator();

    /// <summary>Releases all resources used by this class.</summary>
    public void Dispose()
    {
      // This only detaches subscribers. Measurements, curves and EIS data are not disposed here;
      // ClearMeasurements does that.
      this.SavingToSessionFile = (EventHandler) null;
      this.SavedToSessionFile = (EventHandler) null;
      this.SavedToSessionFileChanged = (EventHandler) null;
      this.MeasurementsAdded = (MeasurementHandler) null;
      this.MeasurementsBeginRemoving = (MeasurementHandler) null;
      this.MeasurementRemoved = (EventHandler) null;
      this.MeasurementsCleared = (EventHandler) null;
      this.SelectedCurveChanged = (EventHandler) null;
      this.SelectedEISDataChanged = (EventHandler) null;
      this.SelectedMeasurementChanged = (EventHandler) null;
      this.MethodForMeasurementChanged = (EventHandler) null;
      this.CurveAdded = (CurveHandler) null;
      this.CurveRemoved = (CurveHandler) null;
      this.PeakDetectionRequest = (PeakDetectHandler) null;
    }
  }
}
