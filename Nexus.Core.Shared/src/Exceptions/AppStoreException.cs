/*
 * Exception type that takes only a message and adds no members.
 */
using System;

namespace Nexus.Core.Shared.Exceptions
{
    public class AppStoreException : Exception
    {
        public AppStoreException(string message) : base(message)
        {
        }
    }
}
