// Another version of CommManager's SetDigitalOutputAsync(byte, byte, byte), SetBiPotPotentialAsync and DisconnectAsync(bool, bool).
// Left out of the build: CommManager.BipotMeasureAndIo.cs and CommManager.EventsStateAndCellValues.cs hold the built ones.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
	public partial class CommManager : IDisposable
	{
		/// <summary>
		/// Sets a digital output.
		/// </summary>
		/// <param name="index">The zero-based index of the output.</param>
		/// <param name="value">The value to set.</param>
		/// <param name="duration">For a blinking output, specifies the on time in milliseconds.</param>
		public async Task SetDigitalOutputAsync(byte index, byte value, byte duration)
		{
			if (ClientConnection is ClientConnectionMS msCon)
				await msCon.SetDigitalOutputAsync(index, value, duration);
			else throw new NotSupportedException("SetDigitalOutput is not supported by this model.");
		}

		/// <summary>
		/// Sets the bipot output state.
		/// </summary>
		/// <param name="voltage">The bipot potential.</param>
		public async Task SetBiPotPotentialAsync(float voltage)
		{
			await ClientConnection.SetBiPotPotentialAsync(voltage);
		}

		/// <summary>
		/// Runs at most once at a time: a call made while another is in progress sets wasSkipped
		/// and releases nothing. The semaphore is released and disposed only by the call that did
		/// the work.
		/// </summary>
		async Task DisconnectAsync(bool suppressClosedEvent, bool keepConnected)
		{
			bool wasSkipped = false;
			try
			{
				if (!isDisconnecting)
				{
					isDisconnecting = true;

					if (deviceReader != null)
					{
						PauseParsing();
						deviceReader.Dispose();
						deviceReader = null;

						if (ClientConnection != null && !keepConnected)
						{
							// With keepConnected the semaphore is not awaited here, but the
							// finally block still releases it.
							await ClientConnection.Semaphore.WaitAsync();
						}
						try
						{
							// Close errors are swallowed so that the closed events still fire and
							// the finally block still runs.
							Device.Close();
						}
						catch { }

						if (!suppressClosedEvent && Disconnected != null)
						{
							Disconnected(this, EventArgs.Empty);
							Closed?.Invoke(this, EventArgs.Empty);
						}
					}
				}
				else wasSkipped = true;
			}
			finally
			{
				if (!wasSkipped)
				{
					ClientConnection.Semaphore.Release();
					ClientConnection.Semaphore.Dispose();
				}
			}
		}
	}
}
