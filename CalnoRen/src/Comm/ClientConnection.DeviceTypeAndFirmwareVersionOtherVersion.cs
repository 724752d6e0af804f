// Another version of ClientConnection's DeviceType and FirmwareVersion properties.
// Left out of the build: ClientConnection.cs holds the built ones.
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CalnoRen.Devices;
using System.ComponentModel;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Get device type enumeration
        /// </summary>
        public enumDeviceType DeviceType
        {
            get { return Device.DeviceType; }
        }

        /// <summary>
        /// Get a double. Version int.int.int
        /// </summary>
        public double FirmwareVersion
        {
            get { return this.Capabilities.FirmwareVersion; }
        }
    }
}
