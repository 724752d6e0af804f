/*
 * Exception type that takes only a message and adds no members.
 */
using System;

namespace Nexus.Core.Shared.Exceptions
{
    public class NotInitializedException : Exception
    {
        public NotInitializedException(string message) : base(message)
        {
        }
    }
}
