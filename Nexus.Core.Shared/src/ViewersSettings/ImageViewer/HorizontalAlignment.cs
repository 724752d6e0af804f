/*
 * Horizontal annotation placement stored in one byte: Left is 0 and Right is 1.
 */
namespace Nexus.Core.Shared.ViewersSettings.ImageViewer
{
    public enum HorizontalAlignment : byte
    {
        Left,

        Right
    }
}
