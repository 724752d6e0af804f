/*
 * Identifies the kind of instrument, numbered 0 to 30 with no gaps and no [Flags] attribute.
 */
namespace CalnoRen.Comm
{
    /// <summary>
    /// Supported device types
    /// </summary>
    public enum enumDeviceType
    {
        Unknown = 0,
        CalnoRen = 1,
        EmStat1 = 2,
        EmStat2 = 3,
        CalnoRen3 = 4,
        EmStat2BP = 5,
        EmStat3 = 6,
        EmStat3P = 7,
        EmStat3BP = 8,
        CalnoRen4 = 9,
        SAMBAProgramPort = 10,
        EmStatPico = 11,
        EmStatPicoSim = 12,
        EmStatPicoBootLoader = 13,
        EmStat4LR = 14,
        EmStat4HR = 15,
        EmStat4Bootloader = 16,
        Nexus = 17,
        NexusBootloader = 18,
        /// <summary>
        /// None (19) is a different member from Unknown (0), and an unset, zero value reads as
        /// Unknown.
        /// </summary>
        None = 19,
        SensitWearable = 20,
        SensitWearableBootloader = 21,
        MultiCalnoRen3 = 22,
        MultiCalnoRen4 = 23,
        MultiCalnoRen45 = 24,
        MultiCalnoRen46 = 25,
        MultiEmStat3 = 26,
        EmStat3Green = 27,
        MultiEmStat3Green = 28,
        IvIumStat = 29,
        /// <summary>
        /// Every member has an explicit number, so a new member needs an unused one, such as 31, to
        /// keep the existing values unchanged.
        /// </summary>
        Audrino = 30,
    }
}
