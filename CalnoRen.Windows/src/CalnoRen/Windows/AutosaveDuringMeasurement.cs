/*
 * Saves periodic recovery copies of the measurement running on a CommManager. Start arms a
 * one-shot timer, and each tick clones the active measurement while holding the client
 * connection's semaphore. It then writes the clone as a session file to a fixed path and re-arms
 * the timer, so two saves never overlap. EndMeasurement and Disconnected both route to Stop, which
 * disposes the timer and unsubscribes both handlers.
 */
using System;
using System.Threading;

using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Comm;

namespace CalnoRen.Windows
{
    public class AutosaveDuringMeasurement
    {
        protected Timer _autosaveTimer;
        readonly protected float _intervalTimeMinutes;
        protected CommManager _comm;
        readonly protected string _saveFilePath;

        public AutosaveDuringMeasurement(CommManager comm, float interval, string filepath)
        {
            _comm = comm;
            _comm.EndMeasurement += new EventHandler(_comm_EndMeasurement);
            _comm.Disconnected += new EventHandler(_comm_Disconnected);

            // The check ignores case, so a path already ending in the extension in any casing is
            // kept as it is, while a bare "run" gets the extension appended.
            if (!filepath.ToLower().EndsWith(".pssession"))
                filepath += ".pssession";

            _saveFilePath = filepath;
            _intervalTimeMinutes = interval;
        }

        private void _comm_Disconnected(object sender, EventArgs e)
        {
            this.Stop();
        }

        public void Start()
        {
            // A non-null timer means autosave is already running, so a repeated Start does
            // nothing.
            if (_autosaveTimer != null)
                return;

            _autosaveTimer = new Timer(_autosaveTimer_Elapsed);
            // A period of 0 makes the timer fire only once, and each tick re-arms it. Minutes
            // become milliseconds, so 2.5 becomes 150000.
            _autosaveTimer.Change((int)(_intervalTimeMinutes * 60000), 0);
        }
        public virtual void Stop()
        {
            _autosaveTimer?.Dispose();
            _autosaveTimer = null;
            _comm.EndMeasurement -= new EventHandler(_comm_EndMeasurement);
            _comm.Disconnected -= new EventHandler(_comm_Disconnected);
        }

        protected void _comm_EndMeasurement(object sender, EventArgs e)
        {
            this.Stop();
        }

        protected virtual void _autosaveTimer_Elapsed(object state)
        {
            if (_comm?.ActiveMeasurement == null)
                return;

            Measurement meas = null;

            _comm.ClientConnection.Run(new Action(async () =>
            {
                try
                {
                    await _comm.ClientConnection.Semaphore.WaitAsync();

                    try
                    {
                        // Cloning while holding the semaphore gives a snapshot that acquisition
                        // cannot change during the save. A measurement with no curves and no EIS
                        // data leaves meas null, and SaveSessionFile skips it.
                        if (_comm.ActiveMeasurement != null && (_comm.ActiveMeasurement.nCurves > 0 || _comm.ActiveMeasurement.nEISdata > 0))
                            meas = _comm.ActiveMeasurement.Clone();
                    }
                    finally
                    {
                        _comm.ClientConnection.Semaphore.Release();
                    }

                    // The save runs after Release, so the file write does not hold the semaphore.
                    // The finally below re-arms the timer even if saving throws, unless Stop has
                    // cleared it.
                    SaveSessionFile(meas);
                }
                finally { _autosaveTimer?.Change((int)(this._intervalTimeMinutes * 60000), 0); }
            }));
        }

        protected virtual void SaveSessionFile(Measurement meas)
        {
            if (meas == null)
                return;

            var session = new SessionManager();
            
            session.AddMeasurement(meas, false, false);
            // The measurement's method is attached so that the saved session carries it too.
            session.MethodForEditor = meas.Method;

            LoadSaveHelperFunctions.SaveRecoveryFileOnBackGroundWorker(_saveFilePath, session);
             
        }
    }
}
