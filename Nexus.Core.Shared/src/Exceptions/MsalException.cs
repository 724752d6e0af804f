/*
 * Defines message-only exceptions; the user-removed and user-revoked cases share the abstract
 * MsalBaseException, so a single catch of the base handles both.
 */
using System;

namespace Nexus.Core.Shared.Exceptions
{
    public abstract class MsalBaseException : Exception
    {
        public MsalBaseException(string message) : base(message)
        {
        }
    }

    public class MsalUserRemovedException : MsalBaseException
    {
        public MsalUserRemovedException(string message) : base(message)
        {
        }
    }

    public class MsalUserRevokedException : MsalBaseException
    {
        public MsalUserRevokedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Derives from Exception directly rather than from MsalBaseException, so a catch of the base
    /// type does not catch it.
    /// </summary>
    public class MsalUserNotSignedInException : Exception
    {
        public MsalUserNotSignedInException(string message) : base(message)
        {
        }
    }
}
