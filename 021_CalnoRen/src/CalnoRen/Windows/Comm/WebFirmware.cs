using System.Security.Cryptography;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Comm
{
    /// <summary>
    /// Declares nothing beyond Firmware.
    /// </summary>
    public class WebFirmware : Firmware
    {
    }
}
