/*
 * Exception with a message, which can optionally wrap the exception that caused it as
 * InnerException.
 */
using System;

namespace Nexus.Core.Shared.Exceptions
{
    public class InvalidFileException : Exception
    {
        public InvalidFileException(string message, Exception ex) : base(message, ex)
        {
        }

        public InvalidFileException(string message) : base(message)
        {
        }
    }
}
