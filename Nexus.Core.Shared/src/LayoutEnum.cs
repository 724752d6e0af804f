/*
 * Export layouts; Original is the only one without EnumIgnore, and Undefined is zero.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum LayoutEnum
    {
        [EnumIgnore]
        [Description("Undefined")]
        Undefined = 0,

        [Description("Original")]
        Original = 1,
    }
}
