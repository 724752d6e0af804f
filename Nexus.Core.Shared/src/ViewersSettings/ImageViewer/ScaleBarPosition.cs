/*
 * Scale bar corners stored in one byte, numbered 0 to 3.
 */
namespace Nexus.Core.Shared.ViewersSettings.ImageViewer
{
    public enum ScaleBarPosition : byte
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
