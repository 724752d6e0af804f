/*
 * Vertical annotation placement stored in one byte: Top is 0, Center 1 and Bottom 2.
 */
namespace Nexus.Core.Shared.ViewersSettings.ImageViewer
{
    public enum VerticalAlignment : byte
    {
        Top,
        Center,
        Bottom
    }
}
