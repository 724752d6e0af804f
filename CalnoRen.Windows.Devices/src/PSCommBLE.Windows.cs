/*
 * Discovers unpaired Bluetooth LE devices with a DeviceWatcher, connects to one device's GATT
 * service, and exchanges text with it. Devices with a name go into an observable list. Devices
 * without a name wait in a side list until an update gives them one. Watcher callbacks are
 * serialized through RunExclusive and a lock on this instance. TryConnectAsync must run after
 * StartScan has yielded a device id and before SendTextAsync or DrainReceivedText. Incoming
 * notifications from the communicate characteristic are queued as byte arrays and drained as ASCII
 * text. Outgoing text is written in chunks to the data-notify characteristic.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;using System.Collections.ObjectModel;using System.Threading.Tasks;
using System.Linq;using Windows.Devices.Bluetooth;using Windows.Devices.Enumeration;using Windows.Devices.Bluetooth.GenericAttributeProfile;using System.Threading;using Windows.Storage.Streams;using Windows.Foundation;using Windows.Security.Cryptography;using CalnoRen.Windows.Devices;
using System.Text;

internal sealed partial class BleDeviceManager
{
    /// <summary>
    /// Holds the named devices from the current scan; StartScan clears it, and the Added, Updated
    /// and Removed handlers edit it.
    /// </summary>
    internal ObservableCollection<BLEDeviceInfo> DiscoveredDevices = new ObservableCollection<BLEDeviceInfo>();

    /// <summary>
    /// StartScan sets this to false, and it becomes true once the current watcher reports that
    /// enumeration has completed.
    /// </summary>
    internal bool IsEnumerationDone;


    /// <summary>
    /// Static, so it is shared by every instance; TryConnectAsync sets it and the static
    /// GetGattCharacteristic reads it, so it must be set before any characteristic lookup.
    /// </summary>
    private static GattDeviceService PSService;
    private GattCharacteristic PSCommunicateCharacteristic;
    private GattCharacteristic PSDataNotifyCharacteristic;

    private DeviceWatcher deviceWatcher;
    /// <summary>
    /// Once true, RegisterValueChanged skips attaching the handler again, so a repeated subscribe
    /// does not double-queue each notification.
    /// </summary>
    private bool subscribedForNotifications;
    private static BluetoothLEDevice s_btdevice;

    private readonly string MAUIService = CalnoRen.Windows.Constants.PSSERV;
    private readonly string CharacteristicCommunicationUUIDforMAUI = CalnoRen.Windows.Constants.COMMUUID;
    private readonly string CharacteristicDataNotifyUUIDForMAUI = CalnoRen.Windows.Constants.NOTIFYUUID;

    //QUEUE for asynchronous processing & signaling
    List<DeviceInformation> deviceinfoNameless = new List<DeviceInformation>();

    /// <summary>
    /// The ValueChanged handler fills this and DrainReceivedText empties it; a concurrent queue is
    /// used because those two can run on different threads.
    /// </summary>
    private ConcurrentQueue<byte[]> NotifyBytesQueue = new ConcurrentQueue<byte[]>();


    /// <summary>
    /// HRESULT values compared with ex.HResult in WriteBuffer; unchecked is required because these
    /// hex literals exceed int.MaxValue.
    /// </summary>
    private readonly int E_BluetoothAttWriteNotPermitted = unchecked((int)0x80650003);
    private readonly int E_BluetoothAttInvalidPdu = unchecked((int)0x80650004);
    private readonly int E_AccessDenied = unchecked((int)0x80070005);
    private readonly int E_DeviceNotAvailable = unchecked((int)0x800710df);
    public BleDeviceManager(System.Threading.Tasks.TaskScheduler s)
    {
    }

    /// <summary>
    /// Has one slot, so at most one RunExclusive action runs at a time.
    /// </summary>
    SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Waits for the slot, runs the action on the thread pool and awaits it, then releases in
    /// finally so a throwing action cannot leave the semaphore held; the exception still reaches
    /// the caller.
    /// </summary>
    public async Task RunExclusive(Func<Task> action)
    {
        await semaphore.WaitAsync();
        try
        {
            // call all related sub methods inside
            await Task.Run(action);
        }
        finally
        {
            semaphore.Release();
        }
    }


    internal void StartScan()
    {
        IsEnumerationDone = false;

        string[] _requestedProperties = { "System.ItemNameDisplay", "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" };

        // The selector limits results to unpaired LE devices returned as association endpoints,
        // with name, address and connection state requested.
        deviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(false), _requestedProperties, DeviceInformationKind.AssociationEndpoint);
        // Handlers are attached before Start so no early events are missed; each handler ignores
        // senders other than the current deviceWatcher, so a replaced watcher's events are
        // dropped.
        deviceWatcher.Added += deviceWatcher_Added;
        deviceWatcher.Updated += deviceWatcher_Updated;
        deviceWatcher.Removed += deviceWatcher_Removed;
        deviceWatcher.EnumerationCompleted += deviceWatcher_EnumerationCompleted;
        deviceWatcher.Stopped += deviceWatcher_Stopped;

        // Initial state
        DiscoveredDevices.Clear();

        deviceWatcher.Start();
    }

    /// <summary>
    /// Steps run in order and return false at the first one that fails: reset, service lookup,
    /// communicate characteristic, notification subscription, data-notify characteristic;
    /// exceptions thrown by the helpers propagate.
    /// </summary>
    internal async Task<bool> TryConnectAsync(string deviceid)
    {
        ResetConnection();

        PSService = await GetGattService(deviceid, MAUIService);

        if (PSService == null)
            return false;

        this.PSCommunicateCharacteristic = await GetGattCharacteristic(CharacteristicCommunicationUUIDforMAUI);
        if (this.PSCommunicateCharacteristic == null)
            return false;

        // This must follow the lookup above because SubscribeNotifydata reads
        // PSCommunicateCharacteristic.
        if (!await SubscribeNotifydata())
        {
            return false;
        }

        this.PSDataNotifyCharacteristic = await GetGattCharacteristic(CharacteristicDataNotifyUUIDForMAUI);
        if (this.PSDataNotifyCharacteristic == null)
            return false;

        return true;

    }

    internal async Task<bool> CheckConnectionAsync()
    {
        return await GetBLEDevice();
    }


    /// <summary>
    /// Continues only when GetBLEDevice returns true, then opens the device by id and lists its
    /// services uncached. A non-success status throws, and no matching service returns null.
    /// </summary>
    private async Task<GattDeviceService> GetGattService(string deviceId, string uuid)
    {
        if (await GetBLEDevice())
        {
            try
            {
                s_btdevice = await Windows.Devices.Bluetooth.BluetoothLEDevice.FromIdAsync(deviceId);
            }
            catch (Exception e)
            {
                throw new Exception("Pairing failed for " + deviceId + " error:" + e.Message);
            }

            if (s_btdevice == null)
                return null;

            GattDeviceServicesResult result = null;
            try
            {
                result = await s_btdevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
            }
            catch (Exception e)
            {
                throw new Exception("GetGattServicesAsync error:" + e.Message);
            }



            if (result.Status == GattCommunicationStatus.Success)
            {
                var services = result.Services;

                foreach (var service in services)
                {

                    // Substring match on the Guid's default lowercase "D" form, so the constant
                    // may hold part of a UUID but must be lowercase to match.
                    if (service.Uuid.ToString().Contains(uuid))
                    {

                        DeviceAccessStatus accessStatus = await service.RequestAccessAsync();

                        if (accessStatus == DeviceAccessStatus.Allowed)
                        {
                            return service;
                        }

                        // Access is requested only for the first matching service; if it is denied
                        // the method returns null without checking later services.
                        return null;

                    }
                    else
                    {
                        continue;
                    }

                }

            }
            else
            {
                throw new Exception($"Failed to access services for device {s_btdevice?.Name} with outcome {result.Status}.");
            }
            return null;

        }

        return null;
    }


    /// <summary>
    /// Lists characteristics uncached from PSService and returns the first whose UUID string
    /// contains uuid; AccessDenied throws, while other failures and no match return null.
    /// </summary>
    private static async Task<GattCharacteristic> GetGattCharacteristic(string uuid)
    {
        GattCharacteristicsResult result = null;

        try
        {
            result = await PSService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
        }
        catch (Exception ex)
        {
            throw new Exception("Accessing your device's list of services has been blocked! Error has reported this: " + ex.Message);
        }

        if (result.Status == GattCommunicationStatus.Success)
        {
            foreach (var ch in result.Characteristics)
            {
                if (ch.Uuid.ToString().Contains(uuid))
                {
                    return ch;
                }

            }
        }
        else if (result.Status == GattCommunicationStatus.AccessDenied)
        {
            throw new Exception("Accessing your device's list of services has been blocked! Have you enabled Bluetooth for this app? ");
        }
        return null;
    }


    /// <summary>
    /// First reads the descriptors, returning false on any non-success status. It then writes
    /// Notify to the client configuration descriptor and attaches the ValueChanged handler only
    /// after that write succeeds.
    /// </summary>
    private async Task<bool> SubscribeNotifydata()
    {
        GattDescriptorsResult gattRemDescriptorsResult = null;

        try
        {
            gattRemDescriptorsResult = await PSCommunicateCharacteristic.GetDescriptorsAsync(BluetoothCacheMode.Uncached);
        }
        catch (Exception e)
        {
            throw new Exception("GetDescriptorsAsync error:" + e.Message);
        }

        if (gattRemDescriptorsResult.Status != GattCommunicationStatus.Success)
        {
            return false;
        }

        try
        {
            GattCommunicationStatus status = await PSCommunicateCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);

            if (status == GattCommunicationStatus.Success)
            {
                RegisterValueChanged();
                return true;
            }
        }
        catch (Exception e)
        {
            throw new Exception("WriteClientCharacteristicConfigurationDescriptorAsync error:" + e.Message);
        }

        return false;

    }

    private void RegisterValueChanged()
    {
        if (!subscribedForNotifications)
        {
            PSCommunicateCharacteristic.ValueChanged += Characteristic_ValueChanged;
            subscribedForNotifications = true;
        }
    }



    /// <summary>
    /// The preallocated array is replaced by the out argument of CopyToByteArray; each notification
    /// becomes one queue entry.
    /// </summary>
    private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
    {
        byte[] datarev = new byte[args.CharacteristicValue.Length];

        CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out datarev);

        NotifyBytesQueue.Enqueue(datarev);
    }


    /// <summary>
    /// Splits the string into pieces of at most 20 characters; for 45 characters that gives offsets
    /// 0, 20 and 40 with lengths 20, 20 and 5.
    /// </summary>
    internal async Task SendTextAsync(string datastring)
    {
        if (String.IsNullOrEmpty(datastring))
        {
            return;
        }

        for (int i = 0; i < datastring.Length; i += 20)
        {
            int length = Math.Min(20, datastring.Length - i);
            string piece = datastring.Substring(i, length);

            // ASCII encoding turns any non-ASCII character into '?', and ASCII bytes are valid
            // UTF-8, so each buffer holds one byte per character, at most 20.
            byte[] data = Encoding.ASCII.GetBytes(piece);

            var bufferstring = CryptographicBuffer.ConvertStringToBinary(Encoding.UTF8.GetString(data), BinaryStringEncoding.Utf8);

            await WriteBuffer(bufferstring);
        }
    }


    /// <summary>
    /// Writes with response to PSDataNotifyCharacteristic and returns true only on Success; the
    /// three listed HRESULTs yield false, and any other exception propagates.
    /// </summary>
    private async Task<bool> WriteBuffer(IBuffer buffer)
    {
        bool returnresult;

        try
        {
            // BT_Code: Writes the value from the buffer to the characteristic.
            var result = await PSDataNotifyCharacteristic.WriteValueWithResultAsync(buffer);
            if (result.Status == GattCommunicationStatus.Success)
            {
                returnresult = true;
            }
            else
            {
                returnresult = false;
            }
        }
        catch (Exception ex) when (ex.HResult == E_BluetoothAttInvalidPdu)
        {
            // E_BLUETOOTH_ATT_INVALID_PDU
            returnresult = false;
        }
        catch (Exception ex) when (ex.HResult == E_BluetoothAttWriteNotPermitted || ex.HResult == E_AccessDenied)
        {
            // E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED or E_ACCESSDENIED
            returnresult = false;
        }

        return returnresult;
    }


    /// <summary>
    /// Takes the count once, so items enqueued during the loop wait for the next call. Each array
    /// is decoded as ASCII and appended in arrival order. Any exception returns an empty string and
    /// discards the text already built.
    /// </summary>
    public string DrainReceivedText()
    {
        try
        {
            if (NotifyBytesQueue.Count == 0)
                return string.Empty;

            int arraysize = NotifyBytesQueue.Count;
            StringBuilder str = new StringBuilder();

            for (int i = 0; i < arraysize; i++)
            {


                byte[] data;
                if (NotifyBytesQueue.TryDequeue(out data))
                {
                    str.Append(Encoding.ASCII.GetString(data, 0, data.Length));
                }
                else
                {
                    break;
                }

            }

            return str.ToString();

        }
        catch (Exception)
        {
            return string.Empty;
        }



    }

    /// <summary>
    /// Async void watcher callback that is serialized by RunExclusive and the lock. A device whose
    /// id is already in DiscoveredDevices is ignored. A device with a non-empty name is wrapped and
    /// listed, and a device with an empty name waits in deviceinfoNameless.
    /// </summary>
    private async void deviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
    {
        await RunExclusive(async () =>
        {
            // Make sure device isn't already present in the list.
            lock (this)
            {
                if (deviceWatcher == sender)
                {
                    if (FindKnownDevice(deviceInfo.Id) == null)
                    {
                        if (deviceInfo.Name != String.Empty)
                        {
                            DiscoveredDevices.Add(new BLEDeviceInfo(deviceInfo));
                        }
                        else
                        {
                            deviceinfoNameless.Add(deviceInfo);

                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// A listed device is updated in place. Otherwise a matching nameless entry is updated, and if
    /// it now has a name it is wrapped, added to DiscoveredDevices and removed from the nameless
    /// list.
    /// </summary>
    private async void deviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
    {
        await RunExclusive(async () =>
        {
            // Find the corresponding updated DeviceInformation in the collection and pass the update object to the Update method of the existing DeviceInformation. This automatically updates the object properties.
            lock (this)
            {
                if (deviceWatcher == sender)
                {
                    BLEDeviceInfo bleDeviceInfo = FindKnownDevice(deviceInfoUpdate.Id);
                    if (bleDeviceInfo != null)
                    {
                        bleDeviceInfo.Update(deviceInfoUpdate);
                    }
                    else
                    {
                        var devicenameLess = FindUnknownDevices(deviceInfoUpdate.Id);
                        if (devicenameLess != null)
                        {
                            devicenameLess.Update(deviceInfoUpdate);
                            if (devicenameLess.Name != String.Empty)
                            {
                                DiscoveredDevices.Add(new BLEDeviceInfo(devicenameLess));
                                deviceinfoNameless.Remove(devicenameLess);

                            }
                        }

                    }
                }
            }
        });
    }

    /// <summary>
    /// Removes the id from both lists, because a device could sit in either one.
    /// </summary>
    private async void deviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate obj)
    {
        await RunExclusive(async () =>
        {
            lock (this)
            {
                if (deviceWatcher == sender)
                {
                    // Find the corresponding DeviceInformation in the collection and remove it.
                    BLEDeviceInfo bleDeviceInfo = FindKnownDevice(obj.Id);
                    if (bleDeviceInfo != null)
                    {
                        DiscoveredDevices.Remove(bleDeviceInfo);
                    }

                    var devicenameLess = FindUnknownDevices(obj.Id);
                    if (devicenameLess != null)
                    {
                        deviceinfoNameless.Remove(devicenameLess);
                    }

                }
            }
        });
    }

    /// <summary>
    /// Only the current watcher can set the flag; the work still goes through RunExclusive so it is
    /// ordered with the other handlers.
    /// </summary>
    private async void deviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
    {
        await RunExclusive(async () =>
        {
            if (deviceWatcher == sender)
            {

                IsEnumerationDone = true;


            }
        });
    }

    private async void deviceWatcher_Stopped(DeviceWatcher sender, object args)
    {
        await RunExclusive(async () =>
        {
        });
    }

    /// <summary>
    /// Linear scan comparing GetBluetoothId() with id; returns the first match, or null.
    /// </summary>
    private BLEDeviceInfo FindKnownDevice(String id)
    {
        foreach (BLEDeviceInfo bleDeviceInfo in DiscoveredDevices)
        {
            if (bleDeviceInfo.GetBluetoothId() == id)
            {
                return bleDeviceInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear scan of the nameless list by DeviceInformation.Id; returns the first match, or null.
    /// </summary>
    private DeviceInformation FindUnknownDevices(String id)
    {
        foreach (DeviceInformation bleDeviceInfo in deviceinfoNameless)
        {
            if (bleDeviceInfo.Id == id)
            {
                return bleDeviceInfo;
            }
        }

        return null;
    }
}
