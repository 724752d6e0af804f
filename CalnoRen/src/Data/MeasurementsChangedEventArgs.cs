/*
 * Event data carrying the array of changed Measurement objects, stored by reference exactly as
 * passed in.
 */
using System;

namespace CalnoRen.Data
{
    public class MeasurementsChangedEventArgs : EventArgs
    {
        public readonly Measurement[] ChangedMeasurements;

        public MeasurementsChangedEventArgs(Measurement[] measurements)
        {
            this.ChangedMeasurements = measurements;
        }
    }
}
