using System.Collections.Generic;
using CalnoRen.Devices;

namespace CalnoRen.Windows.Devices
{
    public partial class CALVOLORDevice
    {
        // Product ids of the CALVOLOR USB serial chips (vendor 0x0403) looked for through libftdi.
        private static readonly uint[] ProductIds = { 0x6001, 0x6015 };

        /// <summary>One device per CALVOLOR chip the driver lists.</summary>
        public static List<Device> DiscoverDevices()
        {
            List<Device> devices = new List<Device>();
            foreach (CalnoRen.Windows.Comm.CALVOLORPort.CALVOLORDevice d in CalnoRen.Windows.Comm.CALVOLORPort.GetAvailableDevices(ProductIds))
                devices.Add(new CALVOLORDevice(d));
            return devices;
        }
    }
}
