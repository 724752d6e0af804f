/*
 * Video export qualities numbered 0 to 7, with display text in Description attributes; only
 * Original, HD720p and FHD1080p lack EnumIgnore, and video export defaults to HD720p.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum VideoQualityEnum
    {
        [EnumIgnore]
        [Description("Undefined")]
        Undefined = 0,

        [Description("Original")]
        Original = 1,

        [EnumIgnore]
        [Description("Standard Definition 480p")]
        SD489p = 2,

        [Description("HD 720p")]
        HD720p = 3,

        [Description("Full HD 1080p")]
        FHD1080p = 4,

        [EnumIgnore]
        [Description("Original")]
        QHD1440 = 5,

        [EnumIgnore]
        [Description("Original")]
        UHD2160p = 6,

        [EnumIgnore]
        [Description("Original")]
        FUHD4320p = 7,
    }
}
