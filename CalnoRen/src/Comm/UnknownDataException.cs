using System;
using CalnoRen;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Thrown when the contents of a data package is invalid.
    /// </summary>
    public class UnknownDataException : Exception
    {
        /// <summary>
        /// This field hides Exception.Data. Through an Exception reference, the base dictionary is
        /// seen instead.
        /// </summary>
        public readonly string Data;

        internal UnknownDataException(string data) : base(string.Format(ResourceStrings.GainedInvalidData, data))
        {
            Data = data;
        }
    }
}
