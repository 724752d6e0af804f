/*
 * Saves finished measurements to disk automatically, and can also keep a periodic recovery copy
 * while a measurement runs. Assigning Comm subscribes AutoSave to the manager's start and end
 * events, so it has to be set before a measurement starts. On start, if recovery is enabled, a new
 * AutosaveDuringMeasurement is created and started; its timer clones the active measurement and
 * writes a recovery session file until the measurement ends or the device disconnects. On end, the
 * measurement is written as session files, CSV files or both. AppSession.Settings is read afresh
 * inside each handler, so settings changes take effect at the next event.
 */
using Android.Content;
using Android.Widget;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.CalbeNia;
using CalnoRen.Techniques;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using System.IO;

namespace com.calnoren.pstouch
{
    class AutoSave
    {
        protected CommManager _comm;

        /// <summary>
        /// Replaced on every measurement start; the earlier instance is not stopped here but stops
        /// itself on end of measurement, disconnect or a failed save.
        /// </summary>
        internal AutosaveDuringMeasurement AutosaveDuringMeasurement;

        
        #region Events
        public delegate void EventHandlerWarning(string warning);
        public event EventHandlerWarning WarningMessage;
        protected virtual void OnWarningMessage(string warning)
        {
            // With no subscribers the warning is dropped silently.
            if (null != WarningMessage)
                WarningMessage(warning);
        }
        #endregion

        public AutoSave()
        {
        }

        public virtual CommManager Comm
        {
            get
            {
                return _comm;
            }
            set
            {
                // Handlers are removed only when null is assigned, so moving to another manager
                // means assigning null first to drop the old subscriptions.
                if (value == null && _comm != null)
                {
                    _comm.AfterEndMeasurementAsync -= _comm_AfterEndMeasurement;
                    _comm.MeasurementStarted -= _comm_MeasurementStarted;
                }

                _comm = value;

                if (_comm != null)
                {
                    _comm.AfterEndMeasurementAsync += _comm_AfterEndMeasurement;
                    _comm.MeasurementStarted += _comm_MeasurementStarted;
                }
            }
        }

        private void _comm_MeasurementStarted(object sender, EventArgs e)
        {
            if (AppSession.Settings.AutosaveUseRecovery)
            {
                // The recovery constructor appends ".pssession", so a recovery path of "/data"
                // becomes "/data/RECOVERY.pssession".
                string AutoSaveFilePath = AppSession.Settings.AutoSaveRecoveryFilePath + "/RECOVERY";
                // The interval setting is in minutes; Start converts it to milliseconds.
                this.AutosaveDuringMeasurement = new AutosaveDuringMeasurement(_comm, AppSession.Settings.AutosaveRecoveryInterval, AutoSaveFilePath);
                this.AutosaveDuringMeasurement.Start();
            }
        }

        /// <summary>
        /// Nothing is awaited here, so SaveData runs synchronously on whatever thread raises the
        /// event.
        /// </summary>
        private async Task _comm_AfterEndMeasurement(object sender, Measurement e)
        {
            if (AppSession.Settings.AutoSaveUse)
            {
                SaveData(e);
            }
        }

        /// <summary>
        /// The output-formats setting is cast to this enum, so a stored value of 3 writes both
        /// session and CSV files.
        /// </summary>
        [Flags]
        public enum EnumAutosaveOutputFileTypes
        {
            PSTrace = 1,
            CSV=2
        }

        protected virtual void SaveData(Measurement m)
        {

            // A missing directory is reported through WarningMessage instead of an exception, and
            // nothing is written.
            if (!Directory.Exists(AppSession.Settings.AutoSaveDirectory))
            {
                OnWarningMessage($"{AppSession.Settings.AutoSaveDirectory} does not exist. Check autosave Settings!");
                return;
            }

            // Directory and prefix are joined with no separator, so any trailing path separator
            // must already be part of AutoSaveDirectory; the extension is added later.
            string filename = AppSession.Settings.AutoSaveDirectory + AppSession.Settings.AutoSavePrefix;

            SaveData(filename, m);
        }

        private void SaveData(string filename, Measurement meas)
        {
            var fileTypesToSave = (EnumAutosaveOutputFileTypes)AppSession.Settings.AutoSaveOutputFormats;
            // One try covers every format, so the first failure skips the remaining writes and is
            // always reported as a permissions problem.
            try
            {

                if (fileTypesToSave.HasFlag(EnumAutosaveOutputFileTypes.PSTrace))
                {

                    if (!AppSession.Settings.AutosaveSeparateCurves) //Save all curves to one session file
                    {
                        using (SessionManager session = new SessionManager())
                        {
                            // All curves stay in one measurement, so the single session file holds
                            // the whole measurement with its method.
                            session.AddMeasurement(meas, false, false);
                            session.MethodForEditor = meas.Method;
                            LoadSaveHelperFunctions.SaveSessionFile(LoadSaveHelperFunctions.GetNextAvailableDataFilename(filename, ".pssession"), session);
                        }
                    }
                    else //Save each curve seperatly into single session files
                    {
                        // Impedance measurements keep their data in EISdata, not in curves, so
                        // they are split by EIS data set.
                        if (meas.Method is ImpedimetricMethod)
                            SaveEISToSingleSessions(filename, meas);
                        else
                        {
                            SaveCurvesToSingleSessions(filename, meas);
                        }
                    }
                }

                if (fileTypesToSave.HasFlag(EnumAutosaveOutputFileTypes.CSV))
                {
                    if (meas.Method is ImpedimetricMethod)
                        SaveEISDataToCSV(filename, meas);
                    else
                        SaveCurvesToCSV(filename, meas);
                }
            }
            catch
            {
                // FileInfo is used only to get the folder name for the message.
                FileInfo fileInfo = new System.IO.FileInfo(filename);
                Toast.MakeText(AppSession.MainActivity, string.Format("Insufficient permissions to save to this folder: {0}", fileInfo.Directory), ToastLength.Long).Show();
            }
        }

        protected void SaveCurvesToSingleSessions(string filename, Measurement meas)
        {
            Curve[] curves= meas.GetCurveArray();

            foreach (var curve in curves)
            {
                string path = LoadSaveHelperFunctions.GetNextAvailableDataFilename(ChangeFilename(filename, curve, meas.Method), ".pssession");
                using (SessionManager session = new SessionManager())
                {
                    // The clone keeps method and settings; clearing its curves and adding one
                    // curve gives a session with exactly one curve per file.
                    Measurement singleCurveMeasurement = meas.Clone();
                    singleCurveMeasurement.ClearCurves();
                    singleCurveMeasurement.Title = meas.Title; // The curve also has a title but we want to save the actual measurement title.
                    singleCurveMeasurement.AddCurve(curve);
                    session.AddMeasurement(singleCurveMeasurement, false, false);
                    session.MethodForEditor = singleCurveMeasurement.Method;
                    LoadSaveHelperFunctions.SaveSessionFile(path, session);
                }
            }
        }

        protected void SaveEISToSingleSessions(string filename, Measurement meas)
        {
            EISData[] eisdata = meas.GetEISDataArray();

            foreach (var data in eisdata)
            {
                string path = LoadSaveHelperFunctions.GetNextAvailableDataFilename(ChangeFilename(filename, data, meas.Method), ".pssession");
                using (SessionManager session = new SessionManager())
                {
                    Measurement singleEisMeasurement = meas.Clone();
                    // Same pattern as the curve version, but with the EIS data list emptied
                    // instead.
                    singleEisMeasurement.EISdata.Clear();
                    singleEisMeasurement.Title = meas.Title; // The curve also has a title but we want to save the actual measurement title.

                    singleEisMeasurement.AddEISdata(data);
                    session.AddMeasurement(singleEisMeasurement, false, false);
                    session.MethodForEditor = singleEisMeasurement.Method;
                    LoadSaveHelperFunctions.SaveSessionFile(path, session);
                }
            }
        }

        protected void SaveCurvesToCSV(string filename, Measurement meas)
        {
            // A measurement with a single curve takes the else branch whatever the setting, so its
            // file name also gets the mux and scan parts from ChangeFilename.
            if (meas.GetCurveArray().Length > 1 && !AppSession.Settings.AutosaveSeparateCurves ) //Save all curves to one CSV file
            {
                string path = LoadSaveHelperFunctions.GetNextAvailableDataFilename(filename, ".csv");
                Dictionary<Curve, Measurement> curves = new Dictionary<Curve, Measurement>();
                // Each curve maps to the same measurement, giving one CSV file with all curves
                // side by side.
                foreach (Curve c in meas)
                {
                    curves.Add(c, meas);
                }

                LoadSaveHelperFunctions.SaveCurvesCSV(path, curves, false);
            }
            else
            {
                foreach (Curve curve in meas.GetCurveArray()) //Save each curve into single CSV files
                {
                    string path = LoadSaveHelperFunctions.GetNextAvailableDataFilename(ChangeFilename(filename, curve, meas.Method), ".csv");
                    Dictionary<Curve, Measurement> curves = new Dictionary<Curve, Measurement>();
                    curves.Add(curve, meas);
                    LoadSaveHelperFunctions.SaveCurvesCSV(path, curves, false);
                }
            }
        }

        protected void SaveEISDataToCSV(string filename, Measurement meas)
        {
            EISData[] eisdata = meas.EISdata.ToArray();
            // As with curves, a single EIS data set is written through the per-item branch with a
            // decorated file name.
            if (eisdata.Length > 1 && !AppSession.Settings.AutosaveSeparateCurves )
            {
                string path = LoadSaveHelperFunctions.GetNextAvailableDataFilename(filename, ".csv");

                // Save all EISdatas to one CSV file
                Dictionary<Measurement, List<EISData>> eisdatas = new Dictionary<Measurement, List<EISData>>();
                List<EISData> dataList = new List<EISData>();
                foreach (EISData d in eisdata)
                {
                    dataList.Add(d);
                }
                eisdatas.Add(meas, dataList);

                // The column set comes from settings as an integer cast to the CSV column flags.
                LoadSaveHelperFunctions.SaveEISDataCSV(path, eisdatas, (CSVDataFile.EnumEISDataColumns)AppSession.Settings.EISCSVOutputColumns, false);
            }
            else
            {
                foreach (var data in eisdata) //Save each curve into single CSV files
                {
                    string path = LoadSaveHelperFunctions.GetNextAvailableDataFilename(ChangeFilename(filename, data, meas.Method), ".csv"); ;
                    Dictionary<Measurement, List<EISData>> eisdatas = new Dictionary<Measurement, List<EISData>>();
                    eisdatas.Add(meas, new List<EISData>() { data });
                    LoadSaveHelperFunctions.SaveEISDataCSV(path, eisdatas, (CSVDataFile.EnumEISDataColumns)AppSession.Settings.EISCSVOutputColumns, false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the base path by inserting tags between directory and prefix. With directory
        /// "/d/", prefix "run", mux channel 0 and curve title "Scan 2" in cyclic voltammetry: the
        /// two splits leave "", which becomes "muxCH1-scan2-", and the result is
        /// "/d/muxCH1-scan2-run".
        /// </summary>
        protected string ChangeFilename(string orgPath, Plottable plottable, Method method)
        {
            string filename = orgPath.Split(new string[] { AppSession.Settings.AutoSaveDirectory }, StringSplitOptions.None).Last()
                .Split(new string[] { AppSession.Settings.AutoSavePrefix }, StringSplitOptions.None).First();
            // A channel of -1 means no multiplexer; the channel number shown in the name is
            // one-based.
            if (plottable.MuxChannel > -1)
            {
                filename += string.Format("muxCH{0}-", plottable.MuxChannel + 1);
            }

            if (method is CyclicVoltammetry)
            {
                // A title without "Scan" yields the whole title with spaces removed.
                string scannum = plottable.Title.Split(new string[] { "Scan" }, StringSplitOptions.None).Last().Replace(" ", "");
                filename += "scan" + scannum + "-";
            }

            return AppSession.Settings.AutoSaveDirectory + filename + AppSession.Settings.AutoSavePrefix;
        }
    }

    /// <summary>
    /// One instance serves one measurement: the constructor subscribes to the manager, and Stop
    /// disposes the timer and unsubscribes.
    /// </summary>
    class AutosaveDuringMeasurement
    {
        Timer _autosaveTimer;
        readonly float _intervalTimeMinutes;
        /// <summary>
        /// The timer's first callback fires at once; skipping it means the first recovery save
        /// happens one interval after the start.
        /// </summary>
        protected bool _skippedFirstTimerEvent;
        protected CommManager _comm;
        protected readonly string _saveFilePath;
        /// <summary>
        /// Lets only one save run at a time when timer callbacks overlap.
        /// </summary>
        private SemaphoreSlim semaphoreSave = new SemaphoreSlim(1, 1);

        public AutosaveDuringMeasurement(CommManager comm, float interval, string filepath)
        {
            _comm = comm;
            _comm.EndMeasurementAsync += _comm_EndMeasurement;
            _comm.Disconnected += _comm_Disconnected;

            //Add pssession to the filepath
            if (!filepath.ToLower().EndsWith(".pssession"))
                filepath += ".pssession";

            _saveFilePath = filepath;
            _intervalTimeMinutes = interval;
        }

        private void _comm_Disconnected(object sender, EventArgs e)
        {
            Stop();
        }

        public void Start()
        {
            // Calling Start again while a timer exists does nothing.
            if (_autosaveTimer != null)
                return;

            //Total milliseconds
            int interval = (int)(_intervalTimeMinutes * 60000);
            // For example, 0.5 minutes becomes 30000 ms. A result of 0 makes the timer fire only
            // once, on the skipped first callback.
            _autosaveTimer = new Timer(_autosaveTimer_Elapsed, null, 0, interval);
        }

        public virtual void Stop()
        {
            // Safe to call repeatedly, since the timer is null-checked and removing a handler that
            // is not attached does nothing.
            _autosaveTimer?.Dispose();
            _autosaveTimer = null;

            _comm.EndMeasurementAsync -= _comm_EndMeasurement;
            _comm.Disconnected -= _comm_Disconnected;
        }

        private async Task _comm_EndMeasurement(object sender, CommManager.EndMeasurementAsyncEventArgs e)
        {
            Stop();
        }

        protected virtual void _autosaveTimer_Elapsed(object state)
        {
            // Ticks with no active measurement also set the skip flag, so saving begins at the
            // first tick after a measurement is present and the first tick has passed.
            if (_comm.ActiveMeasurement == null || !_skippedFirstTimerEvent)
            {
                _skippedFirstTimerEvent = true;
                return;
            }

            Measurement clone = null;
            // The clone and the write run as async work passed to ClientConnection.Run instead of
            // on the timer thread.
            _comm.ClientConnection.Run(async () =>
            {
                await semaphoreSave.WaitAsync();
                try
                {
                    // The connection semaphore is held only while cloning; the file is written
                    // after it is released, so the write does not hold up the connection.
                    await _comm.ClientConnection.Semaphore.WaitAsync();
                    try
                    {
                        // While the measurement has no curves and no EIS data, the clone stays
                        // null and SaveSessionFile returns without writing.
                        if (_comm.ActiveMeasurement.nCurves > 0 || _comm.ActiveMeasurement.nEISdata > 0)
                        {
                            clone = _comm.ActiveMeasurement.Clone();
                        }

                    }
                    finally
                    {
                        _comm.ClientConnection.Semaphore.Release();
                    }
                    SaveSessionFile(clone);
                }
                finally
                {
                    semaphoreSave.Release();
                }
            });
  
        }

        protected virtual void SaveSessionFile(Measurement meas)
        {
            if (meas == null)
                return;

            try
            {
                SessionManager curSessionRecovery = new SessionManager();
                curSessionRecovery.AddMeasurement(meas, false, false);
                curSessionRecovery.MethodForEditor = meas.Method;
                // Every tick writes to the same fixed recovery path.
                LoadSaveHelperFunctions.SaveRecoveryFileOnBackGroundWorker(_saveFilePath, curSessionRecovery);
            }
            catch
            {
                // A failed save stops the timer and drops the subscriptions, so no further
                // recovery saves are attempted for this measurement.
                Stop();
                FileInfo fileInfo = new System.IO.FileInfo(_saveFilePath);
                Toast.MakeText(AppSession.MainActivity, string.Format("Insufficient permissions to save to this folder: {0}", fileInfo.Directory), ToastLength.Long).Show();
            }
        }
    }
}
