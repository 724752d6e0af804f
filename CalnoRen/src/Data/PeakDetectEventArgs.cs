/*
 * Event data wrapping one PeakDetectProgress in a readonly field that only the constructor sets.
 */
using CalnoRen.Analysis;
using System;

namespace CalnoRen.Data
{
    public class PeakDetectEventArgs : EventArgs
    {
        public readonly PeakDetectProgress PeakDetectProgress;

        public PeakDetectEventArgs(PeakDetectProgress peakDetectProgress)
        {
            this.PeakDetectProgress = peakDetectProgress;
        }
    }
}
