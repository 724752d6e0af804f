using CalnoRen;
using System;
using System.Linq;

namespace MicroLibrary
{
    /// <summary>
    /// Object describing the event args passed to MicroTimer's timed handler event.
    /// </summary>
    public class MicroTimerEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor containing all args stored as public properties.
        /// </summary>
        /// <param name="timerCount">this is the current recurrent intervals timer count</param>
        /// <param name="elapsedMicroseconds">this is the current total elapsed microseconds time from the timer start</param>
        /// <param name="timerLateBy">this is how many microsends timer late for the current event, probably due to other High-Priority threads</param>
        /// <param name="callbackFunctionExecutionTime">this is the previous event handler execution time, if higher than the interval, events will be dropped</param>
        public MicroTimerEventArgs(int timerCount, long elapsedMicroseconds, long timerLateBy, long callbackFunctionExecutionTime)
        {
            // The values are stored exactly as passed, with no range checks. All four properties
            // are get-only, so one instance can go to every subscriber of a tick without being
            // changed. TimerCount counts intervals since the start, while the three long values
            // are in microseconds.
            this.TimerCount = timerCount;
            this.ElapsedMicroseconds = elapsedMicroseconds;
            this.TimerLateBy = timerLateBy;
            this.CallbackFunctionExecutionTime = callbackFunctionExecutionTime;
        }

        /// <summary>
        /// Current recurrent interval timer count from start.
        /// </summary>
        public int TimerCount { get; }

        /// <summary>
        /// Elapsed microseconds since the timer began.
        /// </summary>
        public long ElapsedMicroseconds { get; }

        /// <summary>
        /// How many microseconds timer is late for the current event, probably due to other high priority threads. 
        /// </summary>
        public long TimerLateBy { get; }

        /// <summary>
        /// the current recurrent interval handler event execution time, if execution time is higher than timer interval, events will startto drop!
        /// </summary>
        public long CallbackFunctionExecutionTime { get; }

    }

}
