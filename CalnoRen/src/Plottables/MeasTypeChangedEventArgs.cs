using System;

namespace CalnoRen.Plottables
{
    /// <summary>
    /// Event arguments used when the measurement type changes
    /// </summary>
    public class MeasTypeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The previous <see cref="MeasType"/>
        /// </summary>
        public readonly MeasType Previous;
        /// <summary>
        /// The current <see cref="MeasType"/>
        /// </summary>
        public readonly MeasType Current;
        /// <summary>
        /// Creates a new instance of the MeasTypeChangedEventArgs class
        /// </summary>
        public MeasTypeChangedEventArgs(MeasType previous, MeasType current)
        {
            // Both fields are readonly, so every handler sees the same fixed pair of values.
            this.Previous = previous;
            this.Current = current;
        }
    }
}
