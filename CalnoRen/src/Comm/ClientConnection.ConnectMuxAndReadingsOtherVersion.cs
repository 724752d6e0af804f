// Another version of ClientConnection's SetMuxSettingsAsync, ConnectAsync, ReadBiPotCurrentAsync, ReadCurrentAsync and ReceiveMeasurementAsync.
// Left out of the build: ClientConnection.InstrumentControl.cs and ClientConnection.cs hold the built mux and read members; the rest use names that exist nowhere.
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
	public partial class ClientConnection : INotifyPropertyChanged
	{
		/// <summary>
		/// Sends the multiplexer settings to the device.
		/// </summary>
		public async Task SetMuxSettingsAsync(MuxType muxType, Method.MuxSettings muxSettings)
		{
			// Any failure while sending is swallowed, so callers cannot tell whether the device
			// took the settings.
			try
			{
				_muxSettings = muxSettings;
				// Packs 12 setting bits below a 4-bit mux type, e.g. type 2 and settings 0x345
				// give 0x2345; settings above 0xFFF are cut off.
				uint bits = (uint)((int)muxSettings.GetBits(muxType) & 0xFFF | ((int)muxType & 0xF) << 12);
				// The packed word goes out as two bytes, low byte first: 0x2345 is sent as 0x45
				// then 0x23.
				long firstValue = bits & 0xFF;
				long highByte = bits >> 8 & 0xFF;
				await RemoteControlAsync('s', firstValue, highByte);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets up the connection with the given device.
		/// </summary>
		protected async Task ConnectAsync(bool skipAbortAtConnect, Device device, string versionText)
		{
			_timeOutInMilliSeconds = 500;
			// An exclusive scheduler lets only one task run on it at a time.
			TaskScheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
			SetConnBuffer(new ConnBuffer(device));
			Device = device;
			VersionString = versionText;
			// Capabilities depend on the version text, so it must be set before this call and
			// applied before talking to the device.
			Capabilities = GetDeviceCapabilities.GetCapabilities(VersionString, device);
			ApplyCapabilities(Capabilities);
			if (!skipAbortAtConnect)
			{
				await AbortAtConnectAsync();
				await GetDeviceSerialAsync();
			}
		}

		/// <summary>
		/// Reads the corrected current of the second working electrode.
		/// </summary>
		public async Task<double> ReadBiPotCurrentAsync()
		{
			double rawCurrent = await ReadADChannelCurrentAsync(Capabilities.ChannelWE2);
			return _biPotCurrent = Capabilities.BiPotCalibration.GetCorrectedPSBiPotCurrent(rawCurrent);
		}

		/// <summary>
		/// Reads the current of the working electrode.
		/// </summary>
		public async Task<float> ReadCurrentAsync()
		{
			return await ReadADChannelCurrentAsync(Capabilities.ChannelCurrent);
		}

		/// <summary>
		/// Prepares the multiplexer and the bipotentiostat and starts receiving a measurement.
		/// </summary>
		public async Task<ActiveMeasurement> ReceiveMeasurementAsync(Method method, int channel, int muxChannel, MeasType measurementKind, TaskBarrier barrier)
		{
			// Counters and flags are reset before any device call so a thrown exception leaves no
			// state from the last run.
			_receivedBlockCount = 0;
			_measurementAborted = false;
			_measurementFinished = false;
			if (method.MuxMethod != MuxMethod.None && Capabilities.MuxType == MuxType.Protocol)
			{
				await SetMuxSettingsAsync(Capabilities.MuxType, method.MuxSett);
			}
			if (muxChannel != -1)
			{
				await SetMuxChannelAsync(muxChannel);
			}
			else if (method.MuxMethod == MuxMethod.Sequentially)
			{
				BitArray channelMask = method.UseMuxChannel;
				int channelCursor = 0;
				// Picks the lowest enabled channel; an all-false or empty mask throws.
				while (channelCursor < channelMask.Length && !channelMask[channelCursor])
				{
					channelCursor++;
				}
				if (channelCursor == channelMask.Length)
				{
					throw new NoMuxChannelsEnabled(this);
				}
				await SetMuxChannelAsync(channelCursor);
			}
			if (!Capabilities.EnableBipot && (method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
			{
				// Devices without bipotentiostat support have the flag cleared so the method does
				// not ask for it.
				method.ExtraValueMsk &= ~ExtraValueMask.BipotWE;
			}
			ActiveMeasurement measurement = await method.ReceiveMeasurementAsync(this, muxChannel, measurementKind, null, barrier);
			IsBipotOn = (method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE;
			if (IsBipotOn)
			{
				BiPotCurrentRange = method.BiPotCR;
				measurement.EndMeasurementAsync += OnBipotMeasurementEndedAsync;
			}
			else if (Capabilities.BiPotPresent)
			{
				// Switches a present bipotentiostat off so it does not stay on from an earlier
				// run.
				await SetBiPotOffAsync();
			}
			measurement.Channel = channel;
			return measurement;
		}
	}
}
