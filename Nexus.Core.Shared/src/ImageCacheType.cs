using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Flags start at 1, so there is no zero member. Combine them with | to ask for several cache
    /// forms.
    /// </summary>
    [Flags]
    public enum ImageCacheType
    {
        /// <summary>
        /// Is a way to provide a faster image. The preview is only downsampled.
        /// </summary>
        Preview = 1 << 0,

        /// <summary>
        /// It's the raw binary dump of the file.
        /// </summary>
        RawBinary = 1 << 1,

        /// <summary>
        /// It's the full point deconvoluted image
        /// </summary>
        FullImage = 1 << 2
    }
}
