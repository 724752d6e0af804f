/*
 * Export file types with their display text in Description attributes; Undefined is zero and
 * marked EnumIgnore.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum FileTypeEnum
    {
        [EnumIgnore]
        [Description("Undefined")]
        Undefined = 0,

        [Description("mp4")]
        mp4 = 1,

        [Description("Png")]
        png = 2,

        [Description("Tiff")]
        tiff = 3,
    }
}
