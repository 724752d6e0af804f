/*
 * Protocols; the members up to SCPI count from 0 to 7, and each later member takes one higher bit,
 * from 0x08 to 0x400, with no [Flags] attribute.
 */
namespace CalnoRen.Devices
{
    public enum DeviceProtocol
    {
        Unknown = 0,
        CalnoRen = 1,
        SAMBA = 2,
        HVGA = 3,
        ADUCUPLOAD = 4,
        SPSTH = 5,
        Firmata = 6,
        SCPI = 7,
        PicoFT = 0x08,
        PicoHVGA = 0x10,
        DFU_MSPnoYS_SAMBA = 0x20,
        DFU_MSPnoYS_HVGA = 0x40,
        Original = 0x80,
        MPS4 = 0x100,
        BTStat = 0x200,
        EmStat = 0x400,
    }
}
