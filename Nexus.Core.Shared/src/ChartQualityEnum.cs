/*
 * Lists chart export resolutions, each value equal to its vertical pixel count, with the display
 * text in Description attributes; Undefined, the 4K entry and the 8K entry carry EnumIgnore.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum ChartQualityEnum
    {
        [EnumIgnore]
        [Description("Undefined")]
        Undefined = 0,

        [Description("400p")]
        Q_400 = 400,

        [Description("600p")]
        Q_600 = 600,

        [Description("720p HD")]
        Q_720 = 720,

        [Description("1080p Full HD")]
        Q_1080 = 1080,

        [Description("1440p 2K")]
        Q_1440 = 1440,

        [EnumIgnore]
        [Description("4K 2160p")]
        DCI_4K = 2160,

        [EnumIgnore]
        [Description("8K 4320p")]
        Q_8K = 4320
    }
}
