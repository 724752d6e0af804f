/*
 * Turns enum values into display text by reflecting over the enum's declared fields.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Nexus.Core.Shared
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description] text, else its name.
        /// </summary>
        public static string ToDescriptionString(this Enum value)
        {
            // A combined or undefined value names no field, so its ToString text is returned.
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
