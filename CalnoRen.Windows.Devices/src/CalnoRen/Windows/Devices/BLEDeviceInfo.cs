namespace CalnoRen.Windows.Devices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using global::Windows.Devices.Enumeration;
    using global::Windows.UI.Xaml.Media.Imaging;

    /// <summary>
    /// Information about Bluetooth devices
    /// </summary>
    public class BLEDeviceInfo : INotifyPropertyChanged
    {
        private DeviceInformation deviceInfo;

        /// <summary>
        /// Nothing in this class assigns the image, so it stays null.
        /// </summary>
        private BitmapImage glyphBitmapImage;

        private event PropertyChangedEventHandler PropertyChangedInternal;

        /// <summary>
        /// Initializes a new instance of the <see cref="BLEDeviceInfo"/> class.
        /// </summary>
        /// <param name="deviceInformation">Information about the Bluetooth device</param>
        internal BLEDeviceInfo(DeviceInformation deviceInformation)
        {
            this.SetDeviceInformation(deviceInformation);
        }

        /// <summary>
        /// Gets gets the device information object used for device creation
        /// </summary>
        /// <returns>device information object used for device creation</returns>
        internal DeviceInformation GetDeviceInformation()
        {
            return this.deviceInfo;
        }

        /// <summary>
        /// Sets the device information object
        /// </summary>
        /// <param name="deviceInformation">The device information object</param>
        private void SetDeviceInformation(DeviceInformation deviceInformation)
        {
            this.deviceInfo = deviceInformation;
        }

        /// <summary>
        /// Get the GetBluetoothId
        /// </summary>
        /// <returns>gets the GetBluetoothId</returns>
        internal string GetBluetoothId()
        {
            // The Id is the key used to connect, so it must stay the same Id the scan reported.
            return this.GetDeviceInformation().Id;
        }

        /// <summary>
        /// gets the Bluetooth device name
        /// </summary>
        /// <returns>gets the Bluetooth device name</returns>
        internal string GetName()
        {
            return this.GetDeviceInformation().Name;
        }

        /// <summary>
        /// get the IsPaired status
        /// </summary>
        /// <returns>gets the IsPaired status</returns>
        internal bool IsPaired()
        {
            return this.GetDeviceInformation().Pairing.IsPaired;
        }

        /// <summary>
        /// Gets the IsConnected status.
        /// </summary>
        /// <returns>IsConnected status.</returns>
        internal bool IsConnected()
        {
            // The property may be missing or null, and the nullable comparison then yields false
            // instead of throwing on the cast.
            return this.GetDeviceInformation().Properties.TryGetValue("System.Devices.Aep.IsConnected", out object value) && (bool?)value == true;
        }

        /// <summary>
        /// Gets the IsPresent status
        /// </summary>
        /// <returns>IsPresent status.</returns>
        internal bool IsPresent()
        {
            // Missing or null presence is treated as not present.
            return this.GetDeviceInformation().Properties.TryGetValue("System.Devices.Aep.IsPresent", out object value) && (bool?)value == true;
        }

        /// <summary>
        /// Gets register notifications for the device
        /// </summary>
        public IReadOnlyDictionary<string, Object> Properties => this.GetDeviceInformation().Properties;

        /// <summary>
        /// Refreshes the device's info
        /// </summary>
        /// <param name="deviceInfoUpdate">The updated device info</param>
        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            // The wrapped DeviceInformation is updated in place, so every getter reads fresh
            // values afterwards.
            this.GetDeviceInformation().Update(deviceInfoUpdate);
            // Notify the view of any changes caused by the update
            this.OnPropertyChanged("System.Devices.Aep.IsPresent");
            // Notifications are raised for every watched key whether or not its value changed, so
            // listeners must tolerate repeats.
            this.OnPropertyChanged("System.Devices.Aep.IsConnected");
            this.OnPropertyChanged("System.Devices.Aep.Bluetooth.Le.IsConnectable");
            this.OnPropertyChanged("System.Devices.Aep.SignalStrength");
            this.OnPropertyChanged("System.Devices.Icon");
            this.OnPropertyChanged("System.Devices.GlyphIcon");
            this.OnPropertyChanged("System.Devices.Aep.IsPaired");
        }

        /// <summary>
        /// Will alert the UI thread that a specific value has been updated
        /// </summary>
        /// <param name="name">The name.</param>
        protected void OnPropertyChanged(string name)
        {
            // For performance, no need to fire the event if it wasn't declared.
            if (this.PropertyChangedInternal != null)
            {
                // The handler runs on whatever thread calls Update. Updates from a device watcher
                // may arrive off the UI thread.
                this.PropertyChangedInternal(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Gets the glyph image of the device
        /// </summary>
        public BitmapImage GlyphBitmapImage
        {
            get
            {
                return this.glyphBitmapImage;
            }

            private set
            {
                this.glyphBitmapImage = value;
            }
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // The public event forwards to the private one, so OnPropertyChanged can test for
                // subscribers and raise the event.
                this.PropertyChangedInternal += value;
            }

            remove
            {
                this.PropertyChangedInternal -= value;
            }
        }
    }
}
