// Stands in for Windows.Devices.Bluetooth and Windows.Devices.Bluetooth.GenericAttributeProfile
// (Windows Runtime Bluetooth LE, not available here). The simulated instrument's radio module is a
// UART-style GATT service: a write characteristic carries bytes to the instrument and a notify
// characteristic carries its replies; both ends are one TCP connection to the CALNOREN_SIM endpoint.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode { Cached, Uncached }

    public class BluetoothAdapter
    {
        /// <summary>
        /// Fixed at true in this stub; the Windows Runtime property reports what the actual radio
        /// supports.
        /// </summary>
        public bool IsLowEnergySupported => true;

        /// <summary>There is a radio only where the simulated instrument is set up.</summary>
        public static Task<BluetoothAdapter> GetDefaultAsync()
        {
            return Task.FromResult(SimulatedLink.EndPoint() == null ? null : new BluetoothAdapter());
        }
    }

    public class BluetoothLEDevice : IDisposable
    {
        private readonly SimulatedLink link;

        private BluetoothLEDevice(SimulatedLink link) { this.link = link; }

        public string Name => link.Name;

        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return "System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\" AND System.Devices.Aep.IsPaired:=" + (pairingState ? "System.StructuredQueryType.Boolean#True" : "System.StructuredQueryType.Boolean#False");
        }

        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return Task.FromResult(SimulatedLink.Id() == deviceId ? new BluetoothLEDevice(new SimulatedLink()) : null);
        }

        /// <summary>
        /// cacheMode is ignored here, unlike Windows Runtime, where Uncached reads the services
        /// from the device; here a refused TCP connect stands for an unreachable device.
        /// </summary>
        public Task<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            try
            {
                link.Connect();
                return Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Success, new[] { new GattDeviceService(link) }));
            }
            catch (SocketException)
            {
                return Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, new GattDeviceService[0]));
            }
        }

        public void Dispose() { link.Close(); }
    }

    /// <summary>The simulated instrument seen over Bluetooth LE.</summary>
    internal sealed class SimulatedLink
    {
        internal static readonly Guid Service = new Guid("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        internal static readonly Guid WriteCharacteristic = new Guid("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        internal static readonly Guid NotifyCharacteristic = new Guid("6e400003-b5a3-f393-e0a9-e50e24dcca9e");

        private Socket socket;
        private Thread receiver;
        internal event Action<byte[]> Received;

        internal static IPEndPoint EndPoint()
        {
            string setting = Environment.GetEnvironmentVariable("CALNOREN_SIM");
            return string.IsNullOrEmpty(setting) ? null : IPEndPoint.Parse(setting);
        }

        /// <summary>
        /// The id is built from the CALNOREN_SIM port rather than from a radio address: port 5000
        /// (0x1388) makes it end in 13:88.
        /// </summary>
        internal static string Id() => "BluetoothLE#BluetoothLE00:00:00:00:00:00-a0:50:00:00:" + ((EndPoint()?.Port ?? 0) >> 8).ToString("x2") + ":" + ((EndPoint()?.Port ?? 0) & 0xff).ToString("x2");

        internal string Name => Environment.GetEnvironmentVariable("CALNOREN_SIM_BLE_NAME") ?? "MS_Sim";

        internal static IEnumerable<DeviceInformation> InRange(string filter, List<string> requested)
        {
            // Only unpaired Bluetooth LE devices are asked for here, and the simulated one is unpaired.
            if (EndPoint() == null || !filter.Contains("IsPaired:=System.StructuredQueryType.Boolean#False"))
                yield break;
            var properties = new Dictionary<string, object>();
            foreach (string key in requested)
                properties[key] = key == "System.ItemNameDisplay" ? new SimulatedLink().Name : key == "System.Devices.Aep.IsConnected" ? (object)false : null;
            yield return new DeviceInformation(Id(), new SimulatedLink().Name, properties);
        }

        internal void Connect()
        {
            if (socket != null) return;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(EndPoint());
        }

        /// <summary>Starts the notifications: each chunk the instrument sends becomes one notification.</summary>
        internal void Listen()
        {
            if (receiver != null) return;
            receiver = new Thread(() =>
            {
                byte[] buf = new byte[20];
                try
                {
                    int n;
                    while ((n = socket.Receive(buf)) > 0)
                        Received?.Invoke(buf.AsSpan(0, n).ToArray());
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            receiver.Start();
        }

        internal void Send(byte[] data) { socket.Send(data); }

        internal void Close() { socket?.Close(); }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable, ProtocolError, AccessDenied }

    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public class GattDescriptorsResult
    {
        internal GattDescriptorsResult(GattCommunicationStatus status) { Status = status; }
        public GattCommunicationStatus Status { get; }
    }

    public class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status) { Status = status; }
        public GattCommunicationStatus Status { get; }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value) { CharacteristicValue = value; }
        public IBuffer CharacteristicValue { get; }
    }

    public class GattDeviceService
    {
        private readonly SimulatedLink link;

        internal GattDeviceService(SimulatedLink link) { this.link = link; }

        public Guid Uuid => SimulatedLink.Service;

        /// <summary>
        /// Always Allowed in this stub; on Windows Runtime the user or the system can deny access.
        /// </summary>
        public Task<DeviceAccessStatus> RequestAccessAsync() => Task.FromResult(DeviceAccessStatus.Allowed);

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            return Task.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Success, new[]
            {
                new GattCharacteristic(link, SimulatedLink.WriteCharacteristic),
                new GattCharacteristic(link, SimulatedLink.NotifyCharacteristic)
            }));
        }
    }

    public class GattCharacteristic
    {
        private readonly SimulatedLink link;

        internal GattCharacteristic(SimulatedLink link, Guid uuid)
        {
            this.link = link;
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>Only the notify characteristic has the client configuration descriptor.</summary>
        public Task<GattDescriptorsResult> GetDescriptorsAsync(BluetoothCacheMode cacheMode)
        {
            // Only a status is returned here, with no list of descriptors, whereas the Windows
            // Runtime result carries the descriptors.
            return Task.FromResult(new GattDescriptorsResult(Uuid == SimulatedLink.NotifyCharacteristic ? GattCommunicationStatus.Success : GattCommunicationStatus.ProtocolError));
        }

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            if (Uuid != SimulatedLink.NotifyCharacteristic || value != GattClientCharacteristicConfigurationDescriptorValue.Notify)
                return Task.FromResult(GattCommunicationStatus.ProtocolError);
            link.Received += data => ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(data)));
            link.Listen();
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value)
        {
            if (Uuid != SimulatedLink.WriteCharacteristic)
                return Task.FromResult(new GattWriteResult(GattCommunicationStatus.ProtocolError));
            link.Send(((ByteBuffer)value).Data);
            return Task.FromResult(new GattWriteResult(GattCommunicationStatus.Success));
        }
    }
}
