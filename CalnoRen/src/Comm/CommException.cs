using System;

namespace CalnoRen.Comm
{
    /// <summary>Communication with the instrument failed or gave an unexpected reply.</summary>
    public class CommException : Exception
    {
        public CommException() { }
        public CommException(string message) : base(message) { }
        public CommException(string message, Exception innerException) : base(message, innerException) { }
    }
}
