using System;

namespace CalnoRen
{
    /// <summary>
    /// Thrown when the power line frequency is set to another value than 50 or 60 Hz.
    /// </summary>
    public class InvalidPowerFreqException : Exception
    {
        public InvalidPowerFreqException(int frequency) : base("Invalid power line frequency: " + frequency + " Hz (50 or 60 Hz allowed).")
        {
            Frequency = frequency;
        }

        public int Frequency { get; }
    }

    /// <summary>
    /// Thrown when loading stopped part way; carries what was loaded up to that point.
    /// </summary>
    public class PartialLoadException<T> : Exception
    {
        public PartialLoadException(T partialResult, Exception innerException = null)
            : base("Loading was not completed.", innerException)
        {
            PartialResult = partialResult;
        }

        public T PartialResult { get; }
    }
}
