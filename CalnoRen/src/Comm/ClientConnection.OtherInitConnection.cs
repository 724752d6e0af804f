/*
 * Identifies a connected device by asking for its version string up to five times, maps that
 * version to a device type, and builds the connection class that matches the type. Firmware
 * details from the version reply are then copied onto the new connection's capabilities. The same
 * partial class also holds two binary remote-control helpers: one reads a 16-bit calibration value
 * and one switches the bipotentiostat current range.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
namespace CalnoRen.Comm
{
	public partial class ClientConnection : INotifyPropertyChanged
	{
		/// <summary>
		/// Throws CommException when no usable device type is found, and InvalidOperationException
		/// when the detected type has no case in the switch below.
		/// </summary>
		public static async Task<ClientConnection> InitConnectionAsync(Device device, bool autoReconnect, int retryCount, bool logTraffic)
		{
			ClientConnection connection = null;
			string version = string.Empty;
			string firmwareTimeStamp = string.Empty;
			string specialFirmwareDescription = string.Empty;
			string customDeviceId = string.Empty;
			bool firmwareIsBeta = false;
			bool firmwareIsDebug = false;
			enumDeviceType deviceType = enumDeviceType.None;
			char deviceLetter = 't';
			// A device left in download mode is put back to normal-mode settings before it is
			// probed.
			if (device.InDownloadMode)
			{
				device.SetNormalModeSettings(enumDeviceType.Unknown);
			}
			// A reply with a non-empty version ends the loop early. An exception resets version so
			// that a failed attempt leaves no partial value behind.
			for (int attempt = 0; attempt < 5; attempt++)
			{
				try
				{
					string[] versionInfo = await device.GetVersionStringAsync();
					version = versionInfo[0];
					firmwareTimeStamp = versionInfo[1];
					firmwareIsBeta = versionInfo[2].Contains(StringTable.Get(-932514453));
					firmwareIsDebug = versionInfo[2].Contains(StringTable.Get(-932514461));
					specialFirmwareDescription = versionInfo[3];
					customDeviceId = versionInfo[4];
					if (!string.IsNullOrEmpty(version))
					{
						deviceType = ClientConnection.FindDeviceType(version);
						break;
					}
				}
				catch (Exception)
				{
					version = string.Empty;
				}
				// After a failed attempt, a device that supports downloading but is not in
				// download mode is switched to download-mode settings, so later attempts probe it
				// in that mode.
				if (device.SupportsDownloading && !device.InDownloadMode)
				{
					device.SetDownloadModeSettings(enumDeviceType.Unknown);
				}
			}
			// deviceType stays None if every attempt failed or gave an empty version, or if
			// FindDeviceType returned None.
			if (deviceType == enumDeviceType.None)
			{
				throw new CommException(string.Format(StringTable.Get(-932514533), deviceLetter, version));
			}
			device.SetDeviceConnectionSettingsIfMismatched(deviceType);
			switch (deviceType)
			{
				case enumDeviceType.CalnoRen:
				case enumDeviceType.EmStat1:
				case enumDeviceType.EmStat2:
				case enumDeviceType.CalnoRen3:
				case enumDeviceType.EmStat2BP:
				case enumDeviceType.EmStat3:
				case enumDeviceType.EmStat3P:
				case enumDeviceType.EmStat3BP:
					connection = await ClientConnection.ClientConnnectionAsync(device, version, autoReconnect, retryCount, logTraffic);
					break;
				case enumDeviceType.EmStat4LR:
				case enumDeviceType.EmStat4HR:
					connection = await ClientConnectionES4.ClientConnectionES4Async(device, version, autoReconnect, retryCount, logTraffic);
					break;
				case enumDeviceType.EmStat4Bootloader:
					// The flag is always true here because this case only matches
					// EmStat4Bootloader.
					connection = await ClientConnectionES4.ClientConnectionES4Async(deviceType == enumDeviceType.EmStat4Bootloader, device, version);
					break;
				case enumDeviceType.EmStatPico:
				case enumDeviceType.SensitWearable:
					connection = await ClientConnectionESP.ClientConnectionESPAsync(device, version, autoReconnect, retryCount, logTraffic);
					break;
				case enumDeviceType.EmStatPicoSim:
				case enumDeviceType.EmStatPicoBootLoader:
				case enumDeviceType.SensitWearableBootloader:
					// The flag is true for the two bootloader types and false for EmStatPicoSim.
					connection = await ClientConnectionESP.ClientConnectionESPAsync(deviceType == enumDeviceType.EmStatPicoBootLoader || deviceType == enumDeviceType.SensitWearableBootloader, device, version);
					break;
				case enumDeviceType.CalnoRen4:
					connection = await ClientConnectionPS4.ClientConnectionPS4Async(device, version, autoReconnect, retryCount, logTraffic);
					break;
				case enumDeviceType.SAMBAProgramPort:
					connection = await ClientConnection.ClientConnectionAsync(true, device, version);
					break;
				case enumDeviceType.Nexus:
					connection = await ClientConnectionNexus.ClientConnectionNexusAsync(device, version, autoReconnect, retryCount, logTraffic);
					break;
				case enumDeviceType.NexusBootloader:
					connection = await ClientConnectionNexus.ClientConnectionNexusAsync(deviceType == enumDeviceType.NexusBootloader, device, version);
					break;
				default:
					throw new InvalidOperationException(StringTable.Get(-932514365));
			}
			// These values come from the last successful version reply and are set only after the
			// type-specific connection exists.
			connection.Capabilities.FirmwareTimeStamp = firmwareTimeStamp;
			connection.Capabilities.FirmwareIsBeta = firmwareIsBeta;
			connection.Capabilities.FirmwareIsDebug = firmwareIsDebug;
			connection.Capabilities.SpecialFirmwareDescription = specialFirmwareDescription;
			connection.Capabilities.CustomDeviceID = customDeviceId;
			connection.cpc = device.OutgoingMessageDelay;
			// Only MethodScript capabilities receive the sampling-rate limit and the short name.
			MethodScriptDeviceCapabilities scriptCapabilities = connection.Capabilities as MethodScriptDeviceCapabilities;
			if (scriptCapabilities != null)
			{
				scriptCapabilities.SetMaxSamplingRateTime(device.MaxSamplingRateMS);
				scriptCapabilities.jnx(device.ShortName);
			}
			// On BLE devices, communication errors are routed to this connection's OnCommError.
			IBLEDevice bleDevice = connection.Device as IBLEDevice;
			if (bleDevice != null)
			{
				bleDevice.ThrowCommError = new Action<Exception>(connection.OnCommError);
			}
			return connection;
		}


		/// <summary>
		/// Sends command 'E' and reads four hex characters, low byte first. For example, "3412"
		/// gives low 0x34 and high 0x12, which combine to 0x1234 (4660). A reply shorter than four
		/// characters returns 0.
		/// </summary>
		private async Task<ushort> CalibrateResult_BinaryAsync(int remoteValue)
		{
			await this.RemoteControlAsync('E', (long)remoteValue, 0L);
			string responseText = await this.ReadPacketAsync('E', 4, (Buffer)null);
			int lowByte = 0;
			int highByte = 0;
			int combinedValue = 0;
			if (responseText.Length > 3)
			{
				int.TryParse(responseText.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lowByte);
				int.TryParse(responseText.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out highByte);
				combinedValue = lowByte + (highByte << 8);
			}
			return combinedValue <= 65535 ? (ushort)(lowByte + (highByte << 8)) : (ushort)0;
		}

		private async Task IBipotCurrentRange_SetAsync(CurrentRange value)
		{
			this.BiPotCurrentRange = value;
			// The range is sent as a single set bit. For example, CRbyte 3 gives 8. IsBipotOn is
			// set only after the command has been sent.
			await this.RemoteControlAsync('W', (long)(1 << value.CRbyte), 0L);
			this.IsBipotOn = true;
		}
	}
}
