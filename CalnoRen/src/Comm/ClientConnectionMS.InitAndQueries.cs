/*
 * Sets up a MethodScript device connection and provides small query helpers. Initialization runs
 * the base setup, stores the timeout, then reads commands, techniques, licence and firmware
 * version into the capabilities. Outdated firmware stops early in fast mode, before cell settings
 * and the device clock are set. A failed cell-settings step also falls back to fast mode, but the
 * clock is still set.
 */
using CalnoRen.Devices;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        public async Task InitClientConnectionAsync(Device device, string deviceName, bool isFlagSet, int timeoutInMilliseconds, bool isReady)
        {
            await InitClientConnectionAsync(false, device, deviceName);

            _timeOutInMilliSeconds = timeoutInMilliseconds;
            // The `as` cast leaves DeviceCapabilities null when Capabilities is not a
            // MethodScriptDeviceCapabilities.
            DeviceCapabilities = Capabilities as MethodScriptDeviceCapabilities;
            GetSupportedCommands();
            DeviceCapabilities cap = Capabilities;

            var techniqueIds = await GetSupportedTechniquesMSAsync();
            cap.AddSupportedTech(techniqueIds);

            DeviceCapabilities capabilities = Capabilities;
            ulong num = await GetLicenceAsync();
            capabilities.Licence = num;
            Capabilities.FirmwareVersion = ParseVersion(VersionString);
            // Both versions are scaled by ten and truncated to whole tenths, so firmware 1.9
            // against a minimum of 2.0 gives 19 - 20 = -1, which is below -0.9 and marks it
            // outdated.
            _firmwareOutdated = (int)(Capabilities.FirmwareVersion * 10d) - (int)(Capabilities.MinFirmwareVersionRequired * 10f) < -0.9;
            if (_firmwareOutdated)
            {
                _mode = CommMode.MODE_FAST;
                return;
            }
            try
            {
                await ApplyCellSettingsAsync();
            }
            catch (Exception)
            {
                _mode = CommMode.MODE_FAST;
                // The exception is swallowed and initialization continues on to the clock
                // settings.
                await Task.Delay(50);
            }

            DateTime now = DateTime.UtcNow;
            await SetDateTimeAsync((ushort)now.Year, (byte)now.Month, (byte)now.Day,
                                    (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
            await SetTimeZoneOffsetAsync((short)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes);
        }

        public async Task SetCommunicationModeAsync(CommMode mode)
        {
            _mode = mode;
        }

        public async Task<uint> ReadUIntResponseAsync()
        {
            var response = await ReadLineAsync('*', _timeOutInMilliSeconds);

            var lines = Regex.Split(response, "\n");
            // Takes the third line of the reply read up to '*'; a shorter reply yields null, which
            // uint.Parse rejects with an exception.
            string line = lines.ElementAtOrDefault(2);
            uint num = Convert.ToUInt32(uint.Parse(line));
            return num;
        }

        public async Task<bool> GetDeviceStatusAsync()
        {
            uint devstatus = await ReadDigitalLineAsync(1);
            return (devstatus & 1u) == 1u;
        }

        public async Task OnConnectedAsync()
        {
            if (Connected != null)
            {
                await AsyncEventHandlerExtensions.InvokeAsync(Connected, this, EventArgs.Empty);
            }
        }

        public async Task<float> ReadADChannelCurrentAsync()
        {
            return await ReadADChannelCurrentAsync(Capabilities.ChannelCurrent);
        }


        public async Task SendSettingValue(int index, int length, int? optionalTimeout = null)
        {
            // This overwrites the shared timeout that later reads use as well, defaulting to 1000
            // ms.
            _timeOutInMilliSeconds = optionalTimeout ?? 1000;
            var setterCommand = new SetterCommand(DeviceCapabilities, index, length);
            string msScript = setterCommand.ToString();
            await StartSetterMethodScriptAsync(msScript, _timeOutInMilliSeconds);
        }
    }
}
