using System;
using System.Diagnostics;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Stores the Status CalnoRen.Comm.Status
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Status status;

        /// <summary>
        /// The status is stored as given, without a null check.
        /// </summary>
        internal StatusEventArgs(Status status)
        {
            this.status = status;
        }

        /// <summary>
        /// Returns CalnoRen.Comm.Status.
        /// </summary>
        /// <returns>The device status</returns>
        public Status GetStatus()
        {
            Status a = status;
            return a;
        }
    }

    /// <summary>
    /// Adds a snapshot of device state to the status. Every field is readonly and set only by the
    /// constructors.
    /// </summary>
    public class StatusEventArgsAsync : StatusEventArgs
    {
        /// <summary>
        /// The device.
        /// </summary>
        public readonly CalnoRen.Devices.Device Device;

        /// <summary>
        /// The device type. Same as CalnoRen.Devices.Device.DeviceType.
        /// </summary>
        public readonly CalnoRen.Comm.enumDeviceType DeviceType;

        /// <summary>
        /// Boolean indicating if the cell is turned on.
        /// </summary>
        public readonly bool CellOn;

        /// <summary>
        /// The CalnoRen.Comm.CommManager.DeviceState of the device.
        /// </summary>
        public readonly CalnoRen.Comm.CommManager.DeviceState DeviceState;

        /// <summary>
        /// The CalnoRen.Devices.DeviceCapabilities of the device.
        /// </summary>
        public readonly CalnoRen.Devices.DeviceCapabilities Capabilities;

        /// <summary>
        /// The <see cref="CalnoRen.Comm.EnumMode"/> in which the device currently is.
        /// </summary>
        public readonly CalnoRen.Comm.EnumMode Mode;

        /// <summary>
        /// Indicates if the bipotentiostat is turned on.
        /// </summary>
        public readonly bool BiPotOn;

        /// <summary>
        /// The last measured bipotentiostat current.
        /// </summary>
        public readonly double LastBiPotCurrent;

        /// <summary>
        /// The current range of the bipotentiostat.
        /// </summary>
        public readonly CurrentRange BiPotCR;

        /// <summary>
        /// The type of auxiliary input currently connected.
        /// </summary>
        public readonly CalnoRen.AuxInput.AuxiliaryInputType AuxiliaryInputType;

        /// <summary>
        /// The current channel.
        /// </summary>
        public readonly int Channel = -1;

        /// <summary>
        /// Without a channel argument, Channel keeps its initial value of -1.
        /// </summary>
        internal StatusEventArgsAsync(Status status, CalnoRen.Devices.Device device, CalnoRen.Comm.enumDeviceType deviceType, bool cellOn, CalnoRen.Comm.CommManager.DeviceState deviceState, CalnoRen.Devices.DeviceCapabilities capabilities, CalnoRen.Comm.EnumMode mode, bool biPotOn, double lastBiPotCurrent, CurrentRange biPotCR, CalnoRen.AuxInput.AuxiliaryInputType auxiliaryInputType) : base(status)
        {
            Device = device;
            DeviceType = deviceType;
            CellOn = cellOn;
            DeviceState = deviceState;
            Capabilities = capabilities;
            Mode = mode;
            BiPotOn = biPotOn;
            LastBiPotCurrent = lastBiPotCurrent;
            BiPotCR = biPotCR;
            AuxiliaryInputType = auxiliaryInputType;
        }

        /// <summary>
        /// This runs the shorter constructor first and then replaces the -1 default with the given
        /// channel.
        /// </summary>
        internal StatusEventArgsAsync(Status status, CalnoRen.Devices.Device device, CalnoRen.Comm.enumDeviceType deviceType, bool cellOn, CalnoRen.Comm.CommManager.DeviceState deviceState, CalnoRen.Devices.DeviceCapabilities capabilities, CalnoRen.Comm.EnumMode mode, bool biPotOn, double lastBiPotCurrent, CurrentRange biPotCR, CalnoRen.AuxInput.AuxiliaryInputType auxiliaryInputType, int channel) : this(status, device, deviceType, cellOn, deviceState, capabilities, mode, biPotOn, lastBiPotCurrent, biPotCR, auxiliaryInputType)
        {
            Channel = channel;
        }
    }
}
