/*
 * Exception type that takes only a message and adds no members.
 */
using System;

namespace Nexus.Core.Shared.Exceptions
{
    public class SignalException : Exception
    {
        public SignalException(string message) : base(message)
        {
        }
    }
}
