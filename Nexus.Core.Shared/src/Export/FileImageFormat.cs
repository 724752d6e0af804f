/*
 * Still image formats for 2D export; Png is zero, so it is the default.
 */
namespace Nexus.Core.Shared.Export
{
    public enum FileImageFormat
    {
        Png,
        Tiff
    }
}
