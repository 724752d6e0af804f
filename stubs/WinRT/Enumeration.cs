// Stands in for Windows.Devices.Enumeration (Windows Runtime device discovery, not available
// here). A watcher for Bluetooth LE devices finds the simulated instrument: one device, present
// when the CALNOREN_SIM setting names its endpoint ("127.0.0.1:port"), under the name in
// CALNOREN_SIM_BLE_NAME (default "MS_Sim").
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind { Unknown, DeviceInterface, DeviceContainer, Device, DeviceInterfaceClass, AssociationEndpoint, AssociationEndpointContainer, AssociationEndpointService }

    public enum DeviceAccessStatus { Unspecified, Allowed, DeniedByUser, DeniedBySystem }

    public class DeviceInformationPairing
    {
        public bool IsPaired { get; internal set; }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Properties = properties;
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
    }

    public class DeviceInformation
    {
        private readonly Dictionary<string, object> properties;

        internal DeviceInformation(string id, string name, Dictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            this.properties = properties;
        }

        public string Id { get; }
        public string Name { get; private set; }
        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();
        public IReadOnlyDictionary<string, object> Properties => properties;

        public void Update(DeviceInformationUpdate update)
        {
            foreach (KeyValuePair<string, object> p in update.Properties)
            {
                properties[p.Key] = p.Value;
                if (p.Key == "System.ItemNameDisplay") Name = (string)p.Value;
            }
        }

        /// <summary>Only Bluetooth LE selectors are known; the simulated device is unpaired.</summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            // kind is ignored here, whereas Windows Runtime uses it to choose which kind of device
            // objects the filter applies to.
            return new DeviceWatcher(aqsFilter, new List<string>(additionalProperties));
        }
    }

    public class DeviceWatcher
    {
        private readonly string filter;
        private readonly List<string> requested;

        internal DeviceWatcher(string filter, List<string> requested)
        {
            this.filter = filter;
            this.requested = requested;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        /// <summary>Enumerates on a pool thread: each device in range, then EnumerationCompleted.</summary>
        public void Start()
        {
            Task.Run(() =>
            {
                foreach (DeviceInformation info in Bluetooth.SimulatedLink.InRange(filter, requested))
                    Added?.Invoke(this, info);
                EnumerationCompleted?.Invoke(this, null);
            });
        }

        public void Stop()
        {
            // Only raises Stopped, at once; this stub never raises Updated or Removed, while a
            // Windows Runtime watcher reports changes and removals and raises Stopped only after
            // it has finished stopping.
            Stopped?.Invoke(this, null);
        }
    }
}
