/*
 * Font sizes Small, Medium and Large with display text; exports default to Medium.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared.ViewersSettings
{
    public enum FontSize
    {
        [Description("Small")]
        Small,

        [Description("Medium")]
        Medium,

        [Description("Large")]
        Large
    }
}
