/*
 * Wraps one discovered Bluetooth device as a socket-backed device using the InTheHand Bluetooth
 * library. Discovery scans nearby devices and keeps only those whose names pass a filter. Opening
 * connects a client to the serial port service, waits, and hands the client's socket to the base
 * class. While the device is open, a timer refreshes the device info every 2.5 seconds so the
 * Connected flag checked before each read stays current, and Close stops and disposes that timer.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using CalnoRen;
using CalnoRen.Devices;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;

namespace CalnoRen.Windows.Devices
{
    public class BluetoothDevice : SocketDevice
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BluetoothDeviceInfo m_Device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BluetoothClient m_BT;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NetworkStream m_Stream;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Timer m_RefreshTimer;

        /// <summary>
        /// Only stores the discovery result and sets transfer limits on the base class; no
        /// connection exists until OpenSocket runs.
        /// </summary>
        internal BluetoothDevice(BluetoothDeviceInfo device)
        {
            m_Device = device;
            MaxIncomingRate = 16384;
            MaxSamplingRateMS = 500;
            OutgoingMessageDelay = 25;
        }

        public override string ToString()
        {
            return this.m_Device.DeviceName + " [BT]";
        }


        #region Socket methods
        public override System.Net.Sockets.Socket OpenSocket()
        {
            // Refreshing before and after the connect keeps the cached device info, including
            // Connected, in line with the live link.
            m_Device.Refresh();

            m_BT = new BluetoothClient();
            // Connect blocks until the serial port service link is made, or it throws and no
            // socket is returned.
            m_BT.Connect(m_Device.DeviceAddress, BluetoothService.SerialPort);

            // wait 1.1 sec;
            Task.Delay(1100).Wait();

            m_Device.Refresh(); //refresh instance

            // The base class uses the client's underlying socket, while m_BT keeps holding the
            // client that owns it.
            return m_BT.Client;
        }

        public override async Task<System.Net.Sockets.Socket> OpenSocketAsync()
        {
            // Runs the blocking connect and the fixed delay on a thread-pool thread.
            return await Task.Run(() => OpenSocket());

        }

        /// <summary>
        /// Returns an empty list when the platform has no Bluetooth support; any other exception
        /// from discovery reaches the caller.
        /// </summary>
        public static List<Device> DiscoverDevices(ref string errors)
        {
            var result = new List<Device>();
            try
            {
                var bt = new BluetoothClient();
                BluetoothDeviceInfo[] devices;
                devices = bt.DiscoverDevices();
                for (int i = 0; i < devices.Length; i++)
                {
                    var dev = devices[i];

                    // Only devices whose names start with "CalnoRen", or match "AUTHOR3SE_BT"
                    // exactly, are kept.
                    if (dev.DeviceName.StartsWith("CalnoRen") || dev.DeviceName.Equals("AUTHOR3SE_BT"))
                    {
                        result.Add(new BluetoothDevice(dev));
                    }
                }
            }
            catch (PlatformNotSupportedException)
            {
                //bluetooth module not installed
            }
            return result;
        }
        public async static Task<List<Device>> DiscoverDevicesAsync()
        {
            var errors = string.Empty;
            // The local variable lets the ref parameter be passed from inside the lambda.
            return await Task.Run(() => DiscoverDevices(ref errors));
        }

        public override string Read()
        {
            // Connected is the value cached at the last Refresh, which the timer updates every 2.5
            // seconds while the device is open.
            if (!m_Device.Connected)
                throw new Exception("The device was disconnected.");
            return base.Read();
        }
        public async override Task<string> ReadAsync()
        {
            if (!m_Device.Connected)
                throw new Exception("The device was disconnected.");
            return await base.ReadAsync();
        }
        #endregion

        #region Device methods
        /// <summary>
        /// The value is fixed, and the baudrate arguments of Open and OpenAsync are ignored.
        /// </summary>
        public override int Baudrate
        {
            get { return 230400; }
        }
        public override void Open(int baudrate)
        {
            this.Open();
        }
        public async override Task OpenAsync(int baudrate)
        {
            await OpenAsync();
        }
        public override void Open()
        {
            base.Open();
            // This runs only after base.Open returns, so if it throws, the protocol is not set and
            // no timer is created.
            DeviceProtocol = DeviceProtocol.Firmata;

            // Create timer to update display of device
            m_RefreshTimer = new Timer();
            m_RefreshTimer.Interval = 2500.0;
            // Elapsed fires on a thread-pool thread, so Refresh can run at the same time as reads.
            m_RefreshTimer.Elapsed += m_RefreshTimer_Elapsed;
            m_RefreshTimer.Enabled = true;
            m_RefreshTimer.Start();
        }

        public async override Task OpenAsync()
        {
            await base.OpenAsync();
            DeviceProtocol = DeviceProtocol.Firmata;

            // Create timer to update display of device
            m_RefreshTimer = new Timer();
            m_RefreshTimer.Interval = 2500.0;
            m_RefreshTimer.Elapsed += m_RefreshTimer_Elapsed;
            m_RefreshTimer.Enabled = true;
            m_RefreshTimer.Start();
        }
        void m_RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_Device.Refresh();
        }

        public override void Close()
        {
            base.Close();
            // The timer is null when Close runs before any Open.
            if (m_RefreshTimer != null)
            {
                m_RefreshTimer.Stop();
                m_RefreshTimer.Dispose();
            }
        }
        public override bool IsWireless
        {
            get { return true; }
        }
        public override bool IsProgramPortOnly { get { return false; } }
        #endregion
    }
}
