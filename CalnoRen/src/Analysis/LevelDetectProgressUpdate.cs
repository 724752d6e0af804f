using System;
using System.Diagnostics;

namespace CalnoRen.Analysis
{
    /// <summary>
    /// Progress report for one step of level detection over a batch of curves; each constructor
    /// fills only the fields that apply to its stage.
    /// </summary>
    public class LevelDetectProgressUpdate
    {
        /// <summary>
        /// The number of curves in the job
        /// </summary>
        public readonly int NCurves;

        /// <summary>
        /// The number of remaining curves
        /// </summary>
        public readonly int NRemainingCurves;

        /// <summary>
        /// The title of the current curve being processed
        /// </summary>
        public readonly string CurveTitle;

        /// <summary>
        /// The process status
        /// </summary>
        public readonly EnumLevelDetectProgress Progress;

        /// <summary>
        /// Number of levels found in the current curve so far
        /// </summary>
        public readonly int LevelsFound;

        /// <summary>
        /// Hidden from the debugger; it is exposed through the Error property below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Exception error;

        /// <summary>
        /// Start of a single-curve job: one curve in total, one remaining, no levels yet.
        /// </summary>
        internal LevelDetectProgressUpdate()
            : this(EnumLevelDetectProgress.Started)
        {
            LevelsFound = 0;
            NCurves = 1;
            NRemainingCurves = 1;
        }

        internal LevelDetectProgressUpdate(int ncurves)
            : this(EnumLevelDetectProgress.Started)
        {
            LevelsFound = 0;
            NCurves = ncurves;
            NRemainingCurves = 1;
        }

        /// <summary>
        /// Fields not set by a chained constructor keep their defaults: 0 for counts and null for
        /// the title and error.
        /// </summary>
        internal LevelDetectProgressUpdate(EnumLevelDetectProgress status)
        {
            Progress = status;
        }

        internal LevelDetectProgressUpdate(string curveTitle)
            : this(EnumLevelDetectProgress.ProcessingCurve)
        {
            CurveTitle = curveTitle;
        }

        internal LevelDetectProgressUpdate(int levelsFound, EnumLevelDetectProgress status)
            : this(status)
        {
            LevelsFound = levelsFound;
        }

        internal LevelDetectProgressUpdate(int levelsFound, int ncurvesdone, EnumLevelDetectProgress status)
            : this(status)
        {
            LevelsFound = levelsFound;
            NRemainingCurves = ncurvesdone;
        }

        internal LevelDetectProgressUpdate(EnumLevelDetectProgress status, Exception error) : this(status)
        {
            // This overload exists to report a failure, so it rejects a null error.
            if (error == null)
                throw new ArgumentNullException(nameof(error));
            this.error = error;
        }

        /// <summary>
        /// The error reported with this update, if any
        /// </summary>
        public Exception Error => error;
    }
}
