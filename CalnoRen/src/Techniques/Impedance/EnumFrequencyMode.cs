/*
 * Declares three enums; each member has an explicit integer value starting at zero.
 */
namespace CalnoRen.Techniques.Impedance
{
    public enum EnumFrequencyMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public enum enumScanType
    {
        PGScan = 0,
        TimeScan = 1,
        Fixed = 2
    }
    public enum enumFrequencyType
    {
        Fixed = 0,
        Scan = 1,
    }
}
