using System;
using System.Threading;
using System.Threading.Tasks;


namespace CalnoRen.Comm
{
	public partial class CommManager : IDisposable
	{
		public async Task<string> RunMeasurementAsync(Method method, MeasType measType, int channel, TaskBarrier barrier)
		{
			if (method.MuxMethod == MuxMethod.Sequentially)
			{
				// Starts from -1 so that the first selected channel is used and the channel
				// argument is ignored.
				return await MeasureInternalAsync(method, method.GetNextSelectedMuxChannel(-1), measType, barrier);
			}
			else
			{
				return await MeasureInternalAsync(method, channel, measType, barrier);
			}
		}


		/// <summary>
		/// Update the cell relais to the given current range when it differs from the connection's current range.
		/// </summary>
		/// <param name="range">The desired current range.</param>
		public async Task UpdateCellAsync(CurrentRange range)
		{
			// The relais are switched only when the range changes, so an unchanged range sends
			// nothing and raises no event.
			if (range != ClientConnection.GetCurrentRange())
			{
				await SendModeCRAsync(Mode, CellOn, range);
				OnPropertyUpdated(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the result of a calibration
		/// </summary>
		public async Task<double[]> CalibrateResultAsync()
		{
			return await ClientConnection.CalibrateResultAsync();
		}

		async Task StartCellOffTimerAsync(int delaySeconds)
		{
			// Fires once, as the period is Timeout.Infinite. For example, 30 seconds gives a due
			// time of 30000 ms.
			cellOffTimer = new Timer(OnCellOffTimer, null, (int)(delaySeconds * 1000d), Timeout.Infinite);
		}

		/// <summary>
		/// Sets the external output state
		/// </summary>
		/// <param name="state">The state value.</param>
		public async Task SetExternalOutputAsync(float state)
		{
			await ClientConnection.SetExternalOutputAsync(state);
		}



		async Task OnPretreatmentRequested(object sender, EventArgs e)
		{
			await OnStateChangedAsync(DeviceState.Pretreatment);
		}

		async void OnCellOffTimer(object sender)
		{
			DeviceState state;
			// Holds the connection semaphore so the state query and the cell switching cannot
			// interleave with other commands on the connection.
			await ClientConnection.Semaphore.WaitAsync();
			try
			{
				state = await GetStateAsync();
				// The cell is switched off only when the device is idle; in any other state the
				// timer is simply dropped.
				if (state == DeviceState.Idle)
				{
					try
					{
						// The bipot is switched off before the cell itself.
						if (IsBipotOn) await SetBipotOffAsync();
						await SetCellOnAsync(false);
					}
					catch (Exception e) { }
				}
				if (cellOffTimer != null)
				{
					cellOffTimer.Dispose();
					cellOffTimer = null;
				}
			}
			finally
			{ ClientConnection.Semaphore.Release(); }
		}
	}
}
