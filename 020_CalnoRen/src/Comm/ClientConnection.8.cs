using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
	/// <summary>
	/// Represents a connection with a CalnoRen device.
	/// </summary>
	public partial class ClientConnection : INotifyPropertyChanged
	{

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
		/// Raises the asynchronous status event, reading the bipotentiostat current first where needed.
		/// </summary>
		protected async Task RaiseStatusAsync(StatusEventArgs statusArgs)
		{
			// The current is read here only in idle; in pretreatment it is sent only by devices
			// whose status package carries it.
			if (IsBipotOn && (State == CommManager.DeviceState.Idle || Capabilities.SupportsBiPotInIdleStatusPackage && State == CommManager.DeviceState.Pretreatment))
			{
				if (!Capabilities.SupportsBiPotInIdleStatusPackage)
				{
					try
					{
						double biPotReading = await ReadBiPotCurrentAsync();
						_biPotCurrent = biPotReading * BiPotCurrentRange.Factor;
					}
					catch (CommException)
					{
						// A failed read reports NaN rather than the previous value.
						_biPotCurrent = double.NaN;
					}
					catch (TimeoutException)
					{
						_biPotCurrent = double.NaN;
					}
				}
			}
			StatusEventArgsAsync asyncArgs = new StatusEventArgsAsync(statusArgs.GetStatus(), Device, DeviceType, IsCellOn, State, Capabilities, GetStatusInfo(), IsBipotOn, _biPotCurrent, BiPotCurrentRange, AuxInputSelected);
			if (ReceiveStatusAsync != null)
			{
				await ReceiveStatusAsync.InvokeAsync(this, asyncArgs);
			}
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
