/*
 * Sides for placing an element, such as the chart in a video export, numbered 0 to 3.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum PositionEnum
    {
        [Description("Top")]
        Top = 0,

        [Description("Bottom")]
        Bottom = 1,

        [Description("Left")]
        Left = 2,

        [Description("Right")]
        Right = 3,
    }
}
