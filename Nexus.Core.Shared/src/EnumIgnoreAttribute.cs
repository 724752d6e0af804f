using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Marks an enum member that is not offered for selection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumIgnoreAttribute : Attribute
    {
    }
}
