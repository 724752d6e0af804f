using CalnoRen.Comm.ExceptionHandling;
using CalnoRen.Core.Interfaces.SimpleIO;
using System;
using System.Buffers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Calibration;
using CalnoRen.Data.DataBaseTypes.Notes;
using CalnoRen.Devices;
using CalnoRen.Shared.LowLevel.Methods;
using CalnoRen.SimpleIO;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Asynchronously opens a client connection to the specified device and returns the created client connection.
        /// </summary>
        /// <param name="device">The device to connect to.</param>
        /// <param name="versionString">The version string reported by the device.</param>
        /// <param name="skipEisCalibration">Skips reading the EIS calibration and hardware settings of a CalnoRen 3.</param>
        /// <param name="timeOutMilliseconds">The communication time-out in milliseconds.</param>
        /// <param name="applyDefaultInstrumentState">Sets the instrument to its default state after connecting.</param>
        /// <returns>The created client connection.</returns>
        public static async Task<ClientConnection> OpenClientConnectionAsync(CalnoRen.Devices.Device device, string versionString, bool skipEisCalibration, int timeOutMilliseconds, bool applyDefaultInstrumentState)
        {
            // Without a synchronization context, an exclusive scheduler is used so tasks run on
            // this scheduler never run at the same time.
            bool hasSyncContext = SynchronizationContext.Current != null; 
            ClientConnection client = new ClientConnection
            {
                TaskScheduler = hasSyncContext ? TaskScheduler.FromCurrentSynchronizationContext() : new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler,
                _timeOutInMilliSeconds = timeOutMilliseconds,
            };

            client.InitializeBuffer(new ConnBuffer(device));
            client.VersionString = versionString;
            client.Device = device;

            //when falling back to download mode no version string is returned.
            if (device.InDownloadMode)
            {
                // In download mode, capabilities, serial number and comm mode are all left unset,
                // so callers get a client with only the buffer, version string and device.
                return client;
            }

            client.Capabilities = GetDeviceCapabilities.GetCapabilities(client.VersionString, device);
            client.Capabilities.FirmwareVersion = ParseVersion(client.VersionString);

            // Fast comm mode is only for the bulk of the reads below and is switched back to
            // normal at the end.
            if (client.DeviceType == enumDeviceType.CalnoRen)
                await client.SetCommModeAsync(CommMode.MODE_FAST);

            if (applyDefaultInstrumentState)
            {
                await client.SetDefaultInstrumentStateAsync();
            }

            // Only instruments whose capabilities are CalnoRenCapabilities and that lack 10mA
            // support get the capped current range and the single-channel device ID.
            if (client.Capabilities is CalnoRenCapabilities calnoRenCapabilities && !client.Supports10mA())
            {
                //Systems that do not support the 10mA module are limited to a max DC current range of 1mA.
                calnoRenCapabilities.SetMaxDCCurrentRange(CurrentRange.GetRanges(new CurrentRanges[] { CurrentRanges.cr1nA, CurrentRanges.cr10nA, CurrentRanges.cr100nA, CurrentRanges.cr1uA, CurrentRanges.cr10uA, CurrentRanges.cr100uA, CurrentRanges.cr1mA }));

                ((CalnoRenCapabilities)client.Capabilities).DeviceID = SR.GetString($"DeviceType{(int)CalnoRenCapabilities.EnumCalnoRen4Type.CalnoRen4SingleChannel}");
            }

            if (client.Capabilities.DeviceType == enumDeviceType.CalnoRen)
            {
                // The 'C','C' command must come before the '*' read, since that read returns the
                // reply to the last command sent; the same holds for 'C','R' below.
                await client.RemoteControlAsync('C', 'C', 0);

                DeviceCapabilities psCapabilities = client.Capabilities;
                string result = await client.ReadRemoteStringAsync('C', '*', true);
                psCapabilities.ParsePS4Id(result);

                await client.RemoteControlAsync('C', 'R', 0);
                string cellPowerVersionInformation = await client.ReadRemoteStringAsync('C', '*', true);
                psCapabilities.SupportedRemoteCommands = cellPowerVersionInformation;
            }

            client.Capabilities.SetSupportedTechniques(await client.SupportedTechniquesAsync());

            // A CalnoRen3 with the skip flag set falls through to the else branch, which only
            // applies to CalnoRen devices.
            if (!skipEisCalibration && client.Capabilities is CalnoRen3Capabilities calnoRen3Capabilities)
            {
                await client.Capabilities.EISCalibration.ReadValuesFromEEPROMAsync(client);

                //these are special capabilities that are specifically for PS3 only
                calnoRen3Capabilities.SetHardwareSettings((CalnoRen3Capabilities.EnumHardwareSettings)(await client.ReadPS3EEPROMAsync(32)));

                if (calnoRen3Capabilities.BipotInstalled())
                {
                    client.Capabilities.BiPotCalibration = (await CalnoRenBiPotCalibration.GetCalnoRenBiPotCalibrationAsync(client));
                }
            }
            else if (client.DeviceType == enumDeviceType.CalnoRen)
            {
                client.Capabilities.BiPotCalibration = (await CalnoRenBiPotCalibration.GetCalnoRenBiPotCalibrationAsync(client));
            }

            // Capabilities are published before the serial read, and the firmware check below
            // reads them back through ConnectedDeviceCapabilities.
            SetConnectedDeviceCapabilities(client.Capabilities);

            await client.GetDeviceSerialAsync();

            // Firmware older than the required minimum returns here, before the switch back to
            // normal comm mode; the 0.0001 margin keeps an equal version, stored as a
            // floating-point number, from counting as older.
            if (ConnectedDeviceCapabilities.FirmwareVersion - ConnectedDeviceCapabilities.MinFirmwareVersionRequired < -0.0001)
            {
                return client;
            }

            if (client.DeviceType == enumDeviceType.CalnoRen)
                await client.SetCommModeAsync(CommMode.MODE_NORMAL);

            return client;
        }

        static async Task<CalnoRen.Devices.DeviceCapabilities.EnumEmStatBipotMode> ReadEmStatBiPotModeAsync(ClientConnection client)
        {
            byte[] hibipotResult = await client.ReadEmStatEEPROMAsync(4);
            // Only the first EEPROM byte sets the bipot mode; an empty result throws.
            CalnoRen.Devices.DeviceCapabilities.EnumEmStatBipotMode bipotMode = (CalnoRen.Devices.DeviceCapabilities.EnumEmStatBipotMode)hibipotResult[0];
            client.Capabilities.EmStatBiPotMode = bipotMode;
            return bipotMode;
        }

        /// <summary>
        /// Runs one operation at a time through the client's semaphore; the finally releases it
        /// even if the action throws.
        /// </summary>
        static async Task RunExclusiveAsync(Func<Task> action, ClientConnection client)
        {
            await client.Semaphore.WaitAsync();
            try
            {
                await action();
            }
            finally
            {
                client.Semaphore.Release();
            }
        }
    }
}
