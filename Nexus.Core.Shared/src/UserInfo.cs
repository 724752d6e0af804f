/*
 * Holds a user's profile fields and flags. GetName builds a display name from the given name plus
 * the initials of the family name.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Nexus.Core.Shared
{
    public class UserInfo
    {
        public DateTime LastAcquireTokenUtc { get; set; }
        public bool IsNotNewsletterSubscribed { get; set; }
        public Guid IdSub { get; set; }
        public Guid IdOid { get; set; }
        public bool IsAgreeTerms { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Organization { get; set; }
        public string Country { get; set; }
        public string Name { get; set; } = "unknown user";
        public string Email { get; set; } = "unknown.email@mail.com";

        public string GetName()
        {
            string? name = GivenName ?? "";

            if (!string.IsNullOrEmpty(FamilyName))
            {
                name += " ";
                // Each family-name word becomes its first letter and a dot, and empty entries from
                // repeated spaces are dropped. For example, GivenName "X" and FamilyName "Ab  Cd"
                // give "X A. C.". A null GivenName with a family name gives a leading space.
                name += string.Join(" ", FamilyName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Substring(0, 1) + "."));
            }
            // Falls back to Name, which defaults to "unknown user"; "Unknown user" appears only
            // when Name was set to null.
            if (string.IsNullOrEmpty(name))
            {
                name = Name ?? "Unknown user";
            }

            return name;
        }
    }
}
