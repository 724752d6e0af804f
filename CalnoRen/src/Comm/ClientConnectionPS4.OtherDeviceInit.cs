/*
 * Brings a freshly opened instrument connection into a known state. It switches to fast
 * communication mode, then asks the device for its commands, techniques, licence, firmware
 * version, hardware revision and serial, and stores the answers in Capabilities. Later steps
 * depend on those answers: the clock sync, the module query and the final switch back to normal
 * mode are each gated by them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
	public partial class ClientConnectionPS4 : ClientConnection
	{
		/// <summary>
		/// Sends the register's byte code in a formatted request and parses the reply as
		/// hexadecimal, so "1A" yields 26. A non-hex reply makes Convert throw.
		/// </summary>
		private async Task<uint> ReadHexValue(CommandCode register)
		{
			byte code = (byte)register;
			string request = LiteralStrings.Get(-932518954) + code.ToString(LiteralStrings.Get(-932516872));
			await WriteAsync(request);
			string response = await ReadUntilAsync('g', 8, _timeOutInMilliSeconds, true, null);
			return Convert.ToUInt32(response, 16);
		}

		/// <summary>
		/// Does nothing unless the device lists the 'f' command.
		/// </summary>
		private async Task FirmwareProbe(uint timeout)
		{
			if (!Capabilities.SupportedCommands.Contains('f'))
				return;

			try
			{
				await WriteAsync(LiteralStrings.Get(-932519091));
				await ReadUntilAsync('f', 0, null);
				await WriteAsync(LiteralStrings.Get(-932519140));
				await ReadUntilAsync('\n', 0, timeout, true, null);
			}
			finally
			{
				// The closing request is sent even if the exchange fails; its own errors are
				// swallowed so the original exception propagates.
				try
				{
					await WriteAsync(LiteralStrings.Get(-932519051));
				}
				catch
				{
				}
			}
		}

		internal async Task InitializeDevice(Device device, string connectionString, bool useFastMode, int timeout, bool setDefaultState)
		{
			await InitClientConnectionAsync(true, device, connectionString);
			_timeOutInMilliSeconds = timeout;
			await SetCommModeAsync(ClientConnection.CommMode.MODE_FAST);

			Capabilities.SetSupportedCommands(await GetSupportedCommandsAsync());
			Capabilities.SetSupportedTechniques(await SupportedTechniquesAsync());

			// A failed licence query is ignored and leaves Licence unchanged.
			try
			{
				Capabilities.Licence = await GetLicenceAsync();
			}
			catch (Exception)
			{
			}

			Capabilities.FirmwareVersion = ClientConnection.ParseVersion(VersionString);
			Capabilities.SetHardwareRevision((int)await GetHWRevisionAsync());
			await GetDeviceSerialAsync();

			if (Capabilities.SupportedCommands.Contains('y'))
			{
				DateTime now = DateTime.Now;
				await SetDateTimeAsync((ushort)now.Year, (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
			}

			// Only firmware from 1.5999 up is asked for its module bits; older firmware gets both
			// flags false.
			if (Capabilities.FirmwareVersion >= 1.5999)
			{
				uint moduleBits = await ReadHexValue(CommandCode.InstalledModules);
				ModuleType modules = (ModuleType)moduleBits;
				if (modules == ModuleType.MT_NOT_SET)
					modules = ModuleType.MT_NONE;
				Capabilities.SupportsIRDropComp = (modules & ModuleType.MT_IR) == ModuleType.MT_IR;
				Capabilities.BiPotPresent = (modules & ModuleType.MT_BIPOT) == ModuleType.MT_BIPOT;
			}
			else
			{
				Capabilities.SupportsIRDropComp = false;
				Capabilities.BiPotPresent = false;
			}

			if (setDefaultState)
				await SetDefaultInstrumentStateAsync();

			// Firmware more than 0.0001 below the minimum returns here and stays in fast mode. For
			// example, 1.4 against 1.5 gives -0.1.
			if (Capabilities.FirmwareVersion - Capabilities.MinFirmwareVersionRequired < -0.0001)
				return;

			await SetCommModeAsync(ClientConnection.CommMode.MODE_NORMAL);
		}
	}
}
