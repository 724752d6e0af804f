/*
 * Builds an asynchronous status event from a synchronous status, first re-reading the
 * bipotentiostat current when the status package cannot carry it, then awaits any registered async
 * handler with the snapshot.
 */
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
		/// Raises the asynchronous status event, reading the bipotentiostat current first where needed.
		/// </summary>
		internal async Task RaiseStatusAsync(StatusEventArgs statusArgs)
		{
			// Because of the inner check, a read only happens in Idle on devices without bipot
			// support in the status package.
			if (IsBipotOn && (State == CommManager.DeviceState.Idle || Capabilities.SupportsBiPotInIdleStatusPackage && State == CommManager.DeviceState.Pretreatment))
			{
				if (!Capabilities.SupportsBiPotInIdleStatusPackage)
				{
					try
					{
						double biPotReading = await ReadBiPotCurrentAsync();
						// Scales the raw reading by the range factor, e.g. 2 with factor 0.001
						// gives 0.002.
						lastBipotCurrentRead = biPotReading * BiPotCurrentRange.Factor;
					}
					catch (CommException)
					{
						// Failed reads store NaN instead of propagating, so the event is still
						// raised.
						lastBipotCurrentRead = double.NaN;
					}
					catch (TimeoutException)
					{
						lastBipotCurrentRead = double.NaN;
					}
				}
			}
			// When no read happened, lastBipotCurrentRead keeps its previous value.
			StatusEventArgsAsync asyncArgs = new StatusEventArgsAsync(statusArgs.GetStatus(), Device, DeviceType, IsCellOn, State, Capabilities, GetActiveMode(), IsBipotOn, lastBipotCurrentRead, BiPotCurrentRange, AuxInputSelected);
			if (statusAsyncHandler != null)
			{
				await statusAsyncHandler.InvokeAsync(this, asyncArgs);
			}
		}



	}
}
