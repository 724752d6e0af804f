/*
 * Event data wrapping one LevelDetectProgress in a readonly field that only the constructor sets.
 */
using CalnoRen.Analysis;
using System;

namespace CalnoRen.Data
{
    public class LevelDetectEventArgs : EventArgs
    {
        public readonly LevelDetectProgress LevelDetectProgress;

        public LevelDetectEventArgs(LevelDetectProgress levelDetectProgress)
        {
            this.LevelDetectProgress = levelDetectProgress;
        }
    }
}
