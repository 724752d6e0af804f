using System.ComponentModel;

namespace Nexus.Enums
{
    /// <summary>
    /// Bootstrap tooltip placement, written lower-case to data-bs-placement.
    /// </summary>
    public enum TooltipPosition
    {
        [Description("Top")]
        Top,
        [Description("Bottom")]
        Bottom,
        [Description("Left")]
        Left,
        [Description("Right")]
        Right,
    }
}
