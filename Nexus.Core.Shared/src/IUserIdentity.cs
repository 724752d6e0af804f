using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Two separate identifiers. Compare UserId with UserId and IdSub with IdSub, never one with
    /// the other.
    /// </summary>
    public interface IUserIdentity
    {
        /// <summary>
        /// Logged user id (only available when loging from our database)
        /// </summary>
        Guid UserId { get; }

        /// <summary>
        /// Full name of the logged user
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Email of the logged user
        /// </summary>
        string Email { get; }

        /// <summary>
        /// Id of the logged user (from IdentityServer)
        /// </summary>
        Guid IdSub { get; }
    }
}
