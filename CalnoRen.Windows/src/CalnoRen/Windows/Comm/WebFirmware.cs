using System.Security.Cryptography;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Comm
{
    /// <summary>
    /// Reads its image as Firmware does.
    /// </summary>
    public class WebFirmware : Firmware
    {
        public WebFirmware(System.IO.StreamReader file) : base(file) { }
    }
}
