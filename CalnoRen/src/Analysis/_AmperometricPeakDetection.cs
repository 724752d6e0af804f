/*
 * Carries progress reports for peak detection. PeakDetectProgress is a Progress sink whose Cancel
 * forwards to an internally assigned CancelAction hook, and each PeakDetectProgressUpdate is a
 * read-only report whose fields depend on which constructor built it.
 */
using System;
using CalnoRen.Data;
using System.Diagnostics;
using CalnoRen.Techniques;
namespace CalnoRen.Analysis
{
    public class PeakDetectProgress : Progress<PeakDetectProgressUpdate>
    {
        #region Build-in Properties       
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Action CancelAction = null;
        #endregion

        public PeakDetectProgress() : base() { }

        public void Cancel()
        {
            // Does nothing if no CancelAction has been assigned.
            CancelAction?.Invoke();
        }
    }

    public class PeakDetectProgressUpdate
    {
        /// <summary>
        /// Chains to the Started constructor, so a start report carries the curve count with every
        /// curve still remaining.
        /// </summary>
        internal PeakDetectProgressUpdate(int nCurves) : this(EnumPeakDetectProgress.Started)
        {
            NCurves = nCurves;
            NRemainingCurves = nCurves;
        }

        internal PeakDetectProgressUpdate(EnumPeakDetectProgress progress)
        {
            Progress = progress;
        }

        internal PeakDetectProgressUpdate(EnumPeakDetectProgress progress, string curveName) : this(progress)
        {
            CurveTitle = curveName;
        }

        /// <summary>
        /// The value is the peak count for PeakDetected and the remaining curve count for
        /// CurveProcessed; any other stage ignores it.
        /// </summary>
        internal PeakDetectProgressUpdate(EnumPeakDetectProgress progress, int value) : this(progress)
        {
            if (progress == EnumPeakDetectProgress.PeakDetected)
            {
                NPeaksFound = value;
            }
            else if (progress == EnumPeakDetectProgress.CurveProcessed)
            {
                NRemainingCurves = value;
            }
        }

        public readonly EnumPeakDetectProgress Progress;
        /// <summary>
        /// Fields the chosen constructor doesn't set keep these defaults.
        /// </summary>
        public readonly int NCurves = 0;
        public readonly int NRemainingCurves = 0;
        public readonly int NPeaksFound = 0;
        public readonly string CurveTitle = String.Empty;

    }
}
