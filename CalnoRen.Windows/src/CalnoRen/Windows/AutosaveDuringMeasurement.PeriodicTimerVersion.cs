/*
 * Writes a recovery session file periodically while a measurement runs. Start creates a timer that
 * fires at once and then every interval minutes. Each tick after the first copies the active
 * measurement while holding the connection's semaphore, then saves it through a background save
 * helper. A second semaphore keeps saves from overlapping. Stop disposes the timer and
 * unsubscribes from the comm manager, and it runs by itself when the measurement ends or the
 * device disconnects.
 */
using System;
using System.Threading;
using CalnoRen.Comm;
using CalnoRen.Data;

namespace CalnoRen.Windows
{
    public class AutosaveDuringMeasurement
    {
        public AutosaveDuringMeasurement(CommManager comm, float interval, string filepath)
        {
            _comm = comm;
            _comm.EndMeasurement += _comm_EndMeasurement;
            _comm.Disconnected += _comm_Disconnected;

            // The path is lowercased before the comparison, and the extension is appended when
            // missing, so "run1" is saved as "run1" plus the session extension.
            if (!filepath.ToLower().EndsWith(Constants.FILE_EXTENSION_PSSESSION))
            {
                filepath += Constants.FILE_EXTENSION_PSSESSION;
            }
            _saveFilePath = filepath;
            _interval = interval;
        }

        private Timer _timer;
        private SemaphoreSlim _semaphoreFileSaving = new SemaphoreSlim(1,1);

        private readonly float _interval;
        /// <summary>
        /// Set by the first timer callback and never cleared, so only the first tick of an
        /// instance's lifetime is skipped.
        /// </summary>
        protected bool _skippedFirstTimerEvent;
        protected CommManager _comm;
        protected readonly string _saveFilePath;

        private void _comm_Disconnected(object sender, EventArgs e)
        {
            Stop();
        }

        public void Start()
        {
            if (_timer != null) { return; }

            // The interval is in minutes and is converted to milliseconds, truncated to an int:
            // 0.5 gives 30000. A due time of 0 makes the first callback fire immediately.
            _timer = new Timer(_autosaveTimer_Elapsed, null, 0, (int)(_interval * 60 * 1000));
        }

        public virtual void Stop()
        {
            // Can run more than once: disposal is null-conditional, and removing a handler that is
            // not subscribed has no effect.
            _timer?.Dispose();
            _timer = null;
            _comm.EndMeasurement -= _comm_EndMeasurement;
            _comm.Disconnected -= _comm_Disconnected;
        }

        protected void _comm_EndMeasurement(object sender, EventArgs e)
        {
            Stop();
        }

        protected virtual void _autosaveTimer_Elapsed(object state)
        {
            // The immediate first callback only sets the flag. Ticks with no active measurement
            // also return without saving.
            if (_comm.ActiveMeasurement is null || !_skippedFirstTimerEvent)
            {
                _skippedFirstTimerEvent = true;
                return;
            }

            Measurement meas = null;
            _comm.ClientConnection.Run(async () =>
            {
                // Ticks can overlap when a save outlasts the interval, so this semaphore allows
                // only one save at a time.
                await _semaphoreFileSaving.WaitAsync();
                try
                {
                    await _comm.ClientConnection.Semaphore.WaitAsync();
                    try
                    {
                        //keep the lock to the minimum since saving can take a while
                        //clone the measurement to be safe
                        Measurement active = _comm.ActiveMeasurement;
                        // A measurement with no curves and no EIS data is not cloned, so meas
                        // stays null and SaveSessionFile returns without writing.
                        if (active != null && (active.nCurves > 0 || active.nEISdata > 0))
                        {
                            meas = active.Clone();
                        }
                    }
                    finally
                    {
                        // Released before saving so that communication is not held up while the
                        // file is written.
                        _comm.ClientConnection.Semaphore.Release();
                    }

                    SaveSessionFile(meas);
                }
                finally
                {
                    _semaphoreFileSaving.Release();
                }
            });
        }

        protected virtual void SaveSessionFile(Measurement meas)
        {
            if (meas is null) { return; }

            // A fresh session holds only the cloned measurement and its method, so the recovery
            // file does not depend on the live session.
            SessionManager sessionManager = new SessionManager();
            sessionManager.AddMeasurement(meas, false, false);
            sessionManager.MethodForEditor = meas.Method;
            LoadSaveHelperFunctions.SaveRecoveryFileOnBackGroundWorker(_saveFilePath, sessionManager);
        }
    }
}
