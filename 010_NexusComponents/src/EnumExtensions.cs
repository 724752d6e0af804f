using System;
using System.ComponentModel;
using System.Reflection;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// An enum value's [Description] text, else its name. Internal: 010 does not reference
    /// Nexus.Core.Shared (015), whose callers use the same extension.
    /// </summary>
    internal static class EnumExtensions
    {
        public static string ToDescriptionString(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
