namespace CalnoRen.Windows.Devices
{
    using CalnoRen.Devices;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// A wireless device using a direct Bluetooth connection
    /// </summary>
    public class BLEDevice : Device
    {
        /// <summary>
        /// Information about the device
        /// </summary>
        private readonly BLEDeviceInfo deviceInfo;

        /// <summary>
        /// Open connection to device
        /// </summary>
        private static BleDeviceManager btmanager;

        /// <summary>
        /// Never assigned, so Baudrate always reports 0.
        /// </summary>
        private readonly int baudrate;

        /// <summary>
        /// Initializes a new instance of the <see cref="BLEDevice"/> class.
        /// </summary>
        /// <param name="deviceInfo">Information about the bluetooth device</param>
        public BLEDevice(BLEDeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;

            /// 2 KByte / s between PDA -> instrument (CDC interface is able to handle up to 10kB/s)
            this.MaxIncomingRate = 2048;
            /// For CDC interface the OutgoingMessageDelay can be set to 25 ms
            this.OutgoingMessageDelay = 25;
        }

        /// <inheritdoc/>
        public override int Baudrate => this.baudrate;

        /// <inheritdoc/>
        public override bool SupportsDownloading
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool IsProgramPortOnly => false;

        /// <inheritdoc/>
        public override bool IsWireless => true;


        /// <inheritdoc/>
        public override string ToString()
        {
            return this.deviceInfo.GetName() + "   " + "Native BLE";
        }

        /// <inheritdoc/>
        public override void Open()
        {
            // Blocks the calling thread until the connect attempt finishes. Running it through
            // Task.Run keeps the await inside OpenInternal from needing the caller's context,
            // which would otherwise deadlock on a UI thread.
            if (!Task.Run(() => this.OpenInternal()).Result)
            {
                throw new Exception("Could not open device");
            }
        }

        /// <inheritdoc/>
        public override async Task OpenAsync()
        {
            if (!await this.OpenInternal())
            {
                throw new Exception("Could not open device");
            }
        }

        /// <inheritdoc/>
        public override void Open(int baudrate)
        {
            // The baud rate is ignored, because a BLE link has no configurable rate.
            this.Open();
        }

        /// <inheritdoc/>
        public override void Close()
        {
            // Close throws when there is no Bluetooth radio, and otherwise drops the connection.
            if (!Task.Run(() => btmanager.CheckConnectionAsync()).Result)
            {
                throw new InvalidOperationException("Device not opened");
            }
            btmanager.ResetConnection();
        }

        /// <inheritdoc/>
        public override async Task CloseAsync()
        {
            if (!await btmanager.CheckConnectionAsync())
            {
                throw new InvalidOperationException("Device not opened");
            }
            btmanager.ResetConnection();
        }

        /// <inheritdoc/>
        public override void Write(string s)
        {
            Task.Run(() => btmanager.SendTextAsync(s)).Wait();
        }

        /// <inheritdoc/>
        public override async Task WriteAsync(string s)
        {
            await btmanager.SendTextAsync(s);
        }

        /// <inheritdoc/>
        public override string Read()
        {
            // Returns whatever text is buffered without waiting, possibly empty.
            return btmanager.DrainReceivedText();
        }

        /// <inheritdoc/>
        public override async Task<string> ReadAsync()
        {
            // Waits at most about 20 ms for data, polling every 5 ms, so roughly four attempts. It
            // returns an empty string if nothing arrives in that time.
            DateTime waitTime = DateTime.Now + TimeSpan.FromMilliseconds(20);
            string rcv = string.Empty;

            while (string.IsNullOrEmpty(rcv) && DateTime.Now < waitTime)
            {
                rcv = btmanager.DrainReceivedText();
                if (!string.IsNullOrEmpty(rcv))
                {
                    break;
                }

                await Task.Delay(5);
            }

            return rcv;
        }

        /// <summary>
        /// Discovers the available Bluetooth devices
        /// </summary>
        /// <param name="errors">Error string</param>
        /// <returns>List of devices</returns>
        public static List<Device> DiscoverDevices(ref string errors)
        {
            List<Device> devices = new List<Device>();
            // The manager is static and is replaced on every scan. Each BLEDevice therefore talks
            // through the manager from the most recent discovery, not the one that found it.
            btmanager = new BleDeviceManager(TaskScheduler.Current);
            /// async operation
            btmanager.StartScan();

            // Polls once a second until enumeration reports done, so a scan blocks the caller for
            // at least one second.
            while (!btmanager.IsEnumerationDone)
            {
                Task.Delay(1000).Wait();
            }
            btmanager.StopScan();
            foreach (BLEDeviceInfo device in btmanager.DiscoveredDevices)
            {
                // Only names starting with "MS_" or exactly "CalnoRen4" are kept. A device with a
                // null name would throw here.
                if (device.GetName().StartsWith("MS_") || device.GetName().Equals("CalnoRen4"))
                {
                    devices.Add(new BLEDevice(device));
                }
            }

            return devices;
        }

        /// <summary>
        /// Discovers the available Bluetooth devices
        /// </summary>
        /// <returns>List of devices</returns>
        public static async Task<List<Device>> DiscoverDevicesAsync()
        {
            string errors = string.Empty;
            // Runs the blocking discovery on the thread pool. The errors string is filled by the
            // call but discarded.
            return await Task.Run(() => DiscoverDevices(ref errors));
        }

        /// <summary>
        /// Opens the device
        /// </summary>
        /// <returns>True is successful, False otherwise</returns>
        private async Task<bool> OpenInternal()
        {
            // Connects by the Windows device Id through the shared manager. That manager exists
            // only after DiscoverDevices has run.
            return await btmanager.TryConnectAsync(this.deviceInfo.GetBluetoothId());
        }
    }
}
