using System;

namespace CalnoRen.DataFiles
{
    /// <summary>A data file whose JSON content cannot be read.</summary>
    public class InvalidJsonException : Exception
    {
        public InvalidJsonException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
