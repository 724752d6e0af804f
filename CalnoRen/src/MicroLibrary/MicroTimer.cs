using System;
using System.Diagnostics;
#if WIN
#endif
using System.Threading;

namespace MicroLibrary
{
    public class MicroStopwatch : Stopwatch
    {
        private readonly double _microSecPerTick = 1000000D / Frequency;

        /// <summary>
        /// Create a new instance of the MicroStopwatch
        /// </summary>
        public MicroStopwatch()
        {
            //check if device has high resolution counter
            if (!IsHighResolution) { throw new Exception(nameof(MicroStopwatch) + ".cs : On this system the high-resolution performance counter is not available"); }
        }

        /// <summary>
        /// Gets the number of microseconds elapased that have passed since the stopwatch was started
        /// </summary>
        public long ElapsedMicroseconds
        {
            get
            {
                return (long)(ElapsedTicks * _microSecPerTick);
            }
        }
    }

    public class MicroTimer
    {
        public delegate void MicroTimerElapsedEventHandler(object sender, MicroTimerEventArgs timerEventArgs);
        public event MicroTimerElapsedEventHandler MicroTimerElapsed;

        long _ignoreEventIfLateBy = long.MaxValue;
        long _timerIntervalInMicroSec;
        CalnoRen.PSThread thread = null;
        bool _stopped = true;

        /// <summary>
        /// Create a new instance of the MicroTimer class
        /// </summary>
        public MicroTimer() { }

        /// <summary>
        /// Create a new instance of the MicroTimer class
        /// </summary>
        /// <param name="timerIntervalInMicroseconds">The interval of the timer before it fires -or- elapses</param>
        public MicroTimer(long timerIntervalInMicroseconds)
        {
            Interval = timerIntervalInMicroseconds;
        }

        /// <summary>
        /// Gets or sets the interval in which the timer "fires" -or- elapses in microseconds
        /// </summary>
        public long Interval
        {
            get { return _timerIntervalInMicroSec; }
            set { _timerIntervalInMicroSec = value; }
        }

        /// <summary>
        /// Gets or sets the maximum acceptable lateness before a timer tick can be ignored. 
        /// The timer will "fire" -or- elapse on a thread. Sometimes when the system is under heavy load or garbage collecting the timer may elapse late or out of order, 
        /// the IngoreEventIfLateByInMicroSeconds property allows MicroTimer to ignore the event (if it's happening late) instead of processing it.
        /// This property is typically set to the same value as the Interval property
        /// </summary>
        public long IgnoreEventIfLateBy
        {
            get { return _ignoreEventIfLateBy; }
            set
            {
                if (value <= 0) { _ignoreEventIfLateBy = long.MaxValue; }
                else { _ignoreEventIfLateBy = value; }
            }
        }

        /// <summary>
        /// Check if the timer is running or not
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (thread != null && thread.IsAlive);
            }
            set
            {
                if (value) { Start(); }
                else { Stop(); }
            }
        }

        /// <summary>
        /// Starts the Timer
        /// </summary>
        /// <remarks>Timer resolution is in microseconds however windows timer resoultion is set to 1ms because of this when you make a timer with an interval less then 1 ms then
        /// some multi-media magic starts happenning. I was unable to find .NET equilevient to timeGetDevCaps and timeBeginPeriod 
        /// (see win mm timer documentation for more information http://msdn.microsoft.com/en-us/library/dd757624(v=vs.85).aspx) using DLLImports</remarks>
        public void Start()
        {
            //check if timer is already running if so ignore (don't start another) if interval is 0 then don't bother starting timer
            if (Enabled || Interval <= 0) { return; }

            //wether the timer is stopped
            _stopped = false;

            //start thread
            thread = new CalnoRen.PSThread(new CalnoRen.PSRun(TimerThread));

            // High speed thread to keep as closely in sync as possible with the CPU. 
            // Drawback, it may be deprioritised for today's processing.
            thread.Priority = CalnoRen.PSThread.ThreadPriorities.Highest;

            thread.Start();
        }

        /// <summary>
        /// Stops the Timer
        /// </summary>
        public void Stop()
        {
            //flag thread to finish on next iteration
            _stopped = true;

            //don't abort the thread just incase the service is running - aborting CLR threads can cause serious host issues including out of memory exceptions
            //wait for thread to exit
            //make sure this isnt called from the timer thread - if so just let ride and thread will exit after elapsed event returns
            if (thread != null && thread.ThreadId == CalnoRen.PSThread.CurrentThread.ThreadId) { return; }

            while (Enabled) { CalnoRen.PSThread.SpinWait(10); }
        }

        #region Timer Thread
        private void NotificationTimer(long timerIntervalInMicroSec, long ignoreEventIfLateBy, ref bool stopTimer)
        {
            int timerCount = 0;
            long nextNotification = 0;

            //create stop watch instance to keep track of time since start
            MicroStopwatch sw = new MicroStopwatch();

            //start stop watch
            sw.Start();

            while (!stopTimer)
            {
                //time spent since the previous notification was due
                long callbackFunctionExecutionTime = sw.ElapsedMicroseconds - nextNotification;

                //increment next notification with new value
                nextNotification += timerIntervalInMicroSec;
                timerCount++;

                //loop until time has elapsed
                long elapsedMicroseconds = 0;
                while ((elapsedMicroseconds = sw.ElapsedMicroseconds) < nextNotification && !stopTimer)
                {
                    CalnoRen.PSThread.SpinWait(10);
                }
                //check if we have been told to stop, so that we don't fire the event
                if (stopTimer) { break; }

                //calculate how behind we are
                long timerLateBy = elapsedMicroseconds - (timerCount * timerIntervalInMicroSec);
                //check to see if we need to tell anyone we missed this event because were running late (e.g. garbage collection, cpu running slow)
                if (timerLateBy >= ignoreEventIfLateBy) { continue; }

                //notify subscribers that interval time has elasped but also pass how much time has elapsed for if due to heavy load the callback execution has drifted
                MicroTimerEventArgs microElapsedEventArgs = new MicroTimerEventArgs(timerCount, elapsedMicroseconds, timerLateBy, callbackFunctionExecutionTime);
                MicroTimerElapsed(this, microElapsedEventArgs);
            }
            sw.Stop();
        }

        private void TimerThread()
        {
            NotificationTimer(Interval, IgnoreEventIfLateBy, ref _stopped);
        }
        #endregion
    }
}
