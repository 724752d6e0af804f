using System.Threading.Tasks;
using Windows.Devices.Bluetooth;

// The parts of BleDeviceManager that PSCommBLE.Windows.cs and BLEDevice call and the tree lacks.
internal sealed partial class BleDeviceManager
{
    internal void StopScan()
    {
        deviceWatcher?.Stop();
    }

    /// <summary>Drops the connection: its characteristics, notification subscription, device and unread data.</summary>
    internal void ResetConnection()
    {
        if (PSCommunicateCharacteristic != null && subscribedForNotifications)
            PSCommunicateCharacteristic.ValueChanged -= Characteristic_ValueChanged;
        subscribedForNotifications = false;
        PSCommunicateCharacteristic = null;
        PSDataNotifyCharacteristic = null;
        PSService = null;
        s_btdevice?.Dispose();
        s_btdevice = null;
        while (NotifyBytesQueue.TryDequeue(out _)) { }
    }

    /// <summary>True when this machine has a Bluetooth LE radio.</summary>
    private static async Task<bool> GetBLEDevice()
    {
        BluetoothAdapter adapter = await BluetoothAdapter.GetDefaultAsync();
        return adapter != null && adapter.IsLowEnergySupported;
    }
}

namespace CalnoRen.Windows
{
    /// <summary>The instrument's Bluetooth LE UART service and its two characteristics.</summary>
    internal static class Constants
    {
        internal const string PSSERV = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        // Notifications from the instrument arrive on this one.
        internal const string COMMUUID = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        // Writes to the instrument go to this one.
        internal const string NOTIFYUUID = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
    }
}
