/*
 * Video playback speeds numbered 1 to 10 in rising order, with the multiplier given in each
 * Description. The stored value is an index, not the speed, so x2 is 5.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum PlaybackSpeedEnum
    {
        [EnumIgnore]
        [Description("Undefined")]
        Undefined = 0,

        [Description("0.05 x")]
        x005 = 1,

        [Description("0.1 x")]
        x01 = 2,

        [Description("0.5 x")]
        x05 = 3,

        [Description("1 x")]
        x1 = 4,

        [Description("2 x")]
        x2 = 5,

        /// <summary>
        /// The 3 x speed is marked EnumIgnore, like Undefined.
        /// </summary>
        [EnumIgnore]
        [Description("3 x")]
        x3 = 6,

        [Description("4 x")]
        x4 = 7,

        [Description("5 x")]
        x5 = 8,

        [Description("10 x")]
        x10 = 9,

        [Description("100 x")]
        x100 = 10,
    }
}
