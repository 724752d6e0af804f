// Stands in for InTheHand 32feet's Bluetooth classic client (not served here).
// There is no radio: the one device in range is the simulated instrument at the endpoint named by
// the CALNOREN_SIM setting ("127.0.0.1:port"), under the name in CALNOREN_SIM_BT_NAME
// (default "CalnoRen Sim"). Its serial-port (RFCOMM) service is a TCP connection to that endpoint.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly long value;

        public BluetoothAddress(long address) { value = address; }

        public override bool Equals(object obj) => obj is BluetoothAddress other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString("X12");
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        // The last serial-port connection made to each address.
        internal static readonly Dictionary<BluetoothAddress, Socket> Open = new Dictionary<BluetoothAddress, Socket>();

        internal BluetoothDeviceInfo(BluetoothAddress address, string name)
        {
            DeviceAddress = address;
            DeviceName = name;
        }

        public BluetoothAddress DeviceAddress { get; }
        public string DeviceName { get; }
        public bool Connected { get; private set; }

        /// <summary>Reads the connection state again.</summary>
        public void Refresh()
        {
            // A socket closed by its user reports Connected false.
            lock (Open) Connected = Open.TryGetValue(DeviceAddress, out Socket s) && s.Connected;
        }
    }

    public class BluetoothClient
    {
        internal static IPEndPoint SimEndPoint()
        {
            string setting = Environment.GetEnvironmentVariable("CALNOREN_SIM");
            return string.IsNullOrEmpty(setting) ? null : IPEndPoint.Parse(setting);
        }

        // The simulated device's address is made from its endpoint's port.
        internal static BluetoothAddress SimAddress(IPEndPoint ep) => new BluetoothAddress(0x00A0_5000_0000L | (uint)ep.Port);

        public Socket Client { get; private set; }

        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            IPEndPoint ep = SimEndPoint();
            if (ep == null) return new BluetoothDeviceInfo[0];
            var info = new BluetoothDeviceInfo(SimAddress(ep), Environment.GetEnvironmentVariable("CALNOREN_SIM_BT_NAME") ?? "CalnoRen Sim");
            info.Refresh();
            return new[] { info };
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            IPEndPoint ep = SimEndPoint();
            if (ep == null || !SimAddress(ep).Equals(address) || service != Bluetooth.BluetoothService.SerialPort)
                throw new SocketException((int)SocketError.HostNotFound);
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(ep);
            Client = socket;
            lock (BluetoothDeviceInfo.Open) BluetoothDeviceInfo.Open[address] = socket;
        }
    }
}
