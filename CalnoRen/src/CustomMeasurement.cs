using CalnoRen.Comm;
using CalnoRen.Techniques;
using System;
using System.Threading.Tasks;

namespace CalnoRen
{
	/// <summary>
	/// A custom measurement base, extended by EIS and certain DC measurement types.
	/// </summary>
	public abstract class CustomMeasurement : ActiveMeasurement
	{
		/// <summary>
		/// The states of a custom measurement.
		/// </summary>
		public enum State
		{
			/// <summary>
			/// Measurement was not started yet.
			/// </summary>
			NotStarted,
			/// <summary>
			/// Conditioning potential is applied.
			/// </summary>
			Conditioning,
			/// <summary>
			/// Deposition potential is applied.
			/// </summary>
			Depositioning,
			/// <summary>
			/// Applying start potential.
			/// </summary>
			Equilibrating,
			/// <summary>
			/// Measurement is in progress.
			/// </summary>
			Measuring,
			/// <summary>
			/// Measurement is done.
			/// </summary>
			Done
		}

		/// <summary>
		/// The start time of the measurement.
		/// </summary>
		public DateTime MeasurementStarted;
		/// <summary>
		/// The estimated finish time.
		/// </summary>
		public DateTime ETA;
		/// <summary>
		/// The last measured mux channel.
		/// </summary>
		public int LastMuxChannel = -1;
		/// <summary>
		/// The counter of consecutive underload readings, used to range down after 5 readings.
		/// </summary>
		int underloadCounter = 0;
		/// <summary>
		/// The counter of readings between current range checks in galvanostatic pretreatment.
		/// </summary>
		int rangingCounter = 0;
		/// <summary>
		/// The current measurement state.
		/// </summary>
		private State state = State.NotStarted;
		/// <summary>
		/// Gets or sets the current measurement state.
		/// </summary>
		public State CurrentState { get => state; set => state = value; }
		/// <summary>
		/// Indicates whether the measurement was aborted.
		/// </summary>
		protected bool Aborted = false;
		/// <summary>
		/// The actual current range used for the last samples.
		/// </summary>
		protected CurrentRange ActualCR;

		/// <summary>
		/// Gets if reverse is supported.
		/// </summary>
		public override bool ReverseSupported => false;
		/// <summary>
		/// Gets the remaining time for this measurement.
		/// </summary>
		public override TimeSpan RemainingTime => ETA == DateTime.MinValue ? TimeSpan.Zero : ETA.Subtract(DateTime.Now);
		/// <summary>
		/// Counts the elapsed seconds of the current delay.
		/// </summary>
		int safetyCounter = 0;
		/// <summary>
		/// Delay time before measuring points.
		/// </summary>
		private float delay;
		/// <summary>
		/// Delay start time.
		/// </summary>
		private DateTime delayStarted;

		/// <summary>
		/// Creates a new instance of a CustomMeasurement.
		/// </summary>
		/// <param name="conn">The connection.</param>
		/// <param name="method">The method.</param>
		/// <param name="muxChannel">The mux channel number.</param>
		/// <param name="measType">Type of the meas.</param>
		/// <param name="taskBarrier"></param>
		protected CustomMeasurement(ClientConnection conn, Method method, int muxChannel, MeasType measType, TaskBarrier taskBarrier = null) : base(method, conn, muxChannel, measType, taskBarrier)
		{ }

		/// <summary>
		/// Creates a new instance of a CustomMeasurement and loads the device information.
		/// </summary>
		/// <param name="conn">The connection.</param>
		/// <param name="method">The method.</param>
		/// <param name="muxChannel">The mux channel number.</param>
		/// <param name="measType">Type of the meas.</param>
		protected CustomMeasurement(ClientConnection conn, Method method, int muxChannel, MeasType measType) : base(method, conn, muxChannel, measType, null)
		{
			deviceUsedType = conn.DeviceType;
			DeviceSerial s = Conn.GetDeviceSerial();
			if (s != null)
			{
				deviceSerial = s.ToString();
			}

			deviceFirmware = GetDeviceFW();

			// for sequential measurement start with the first channel
			if (method.MuxMethod == MuxMethod.Sequentially)
			{
				LastMuxChannel = method.GetNextSelectedMuxChannel(-1);
			}
		}

		/// <summary>
		/// Loads the device information and selects the first mux channel.
		/// </summary>
		/// <returns></returns>
		internal override async Task RunMeasurementTaskAsync()
		{
			this.deviceUsedType = Conn.DeviceType;
			DeviceSerial s = await Conn.GetDeviceSerialAsync();
			if (s != null)
			{
				deviceSerial = s.ToString();
			}

			deviceFirmware = GetDeviceFW();

			// for sequential measurement start with the first channel
			if (Method.MuxMethod == MuxMethod.Sequentially)
			{
				LastMuxChannel = Method.GetNextSelectedMuxChannel(-1);
			}
		}

		/// <summary>
		/// For the given current value, do AutoRanging.
		/// </summary>
		/// <param name="y">The measured current.</param>
		protected ReadingStatus AutoRanging(float y)
		{
			ReadingStatus status = ReadingStatus.OK;
			if (Math.Abs(y) < 0.05)
			{
				underloadCounter++;
				status = ReadingStatus.Underload;
			}
			else { underloadCounter = 0; }

			if (underloadCounter == 5 && Method.Ranging.MinimumCurrentRange < ActualCR)//Ranging down
			{
				ActualCR = ActualCR.Lower(Method.Ranging);
				Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, true, ActualCR);
				underloadCounter = 0;
			}

			//Ranging up
			if (Math.Abs(y) > 1.6 && Method.Ranging.MaximumCurrentRange > ActualCR)
			{
				ActualCR = ActualCR.Higher(Method.Ranging);
				Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, true, ActualCR);
				status = ReadingStatus.Overload;
			}

			return status;
		}

		/// <summary>
		/// For the given current value, do AutoRangingAsync.
		/// </summary>
		/// <param name="y">The measured current.</param>
		protected async Task<ReadingStatus> AutoRangingAsync(float y)
		{
			ReadingStatus status = ReadingStatus.OK;
			if (Math.Abs(y) < 0.05)
			{
				underloadCounter++;
				status = ReadingStatus.Underload;
			}
			else { underloadCounter = 0; }

			if (underloadCounter == 5 && Method.Ranging.MinimumCurrentRange < ActualCR)//Ranging down
			{
				ActualCR = ActualCR.Lower(Method.Ranging);
				await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, true, ActualCR);
				underloadCounter = 0;
			}

			//Ranging up
			if (Math.Abs(y) > 1.6 && Method.Ranging.MaximumCurrentRange > ActualCR)
			{
				ActualCR = ActualCR.Higher(Method.Ranging);
				await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, true, ActualCR);
				status = ReadingStatus.Overload;
			}

			return status;
		}

		internal void UpdateEta()
		{
			ETA = DateTime.Now.AddSeconds((int)Method.GetMaximumEstimatedMeasurementDuration(Conn.Capabilities));
		}

		/// <summary>
		/// Starts measuring.
		/// </summary>
		public override void Start()
		{
			ActualCR = Method.Ranging.MaximumCurrentRange;

			if (Method.PretreatmentDuration > 0) //apply pretreatment potential
			{
				if (Method.MethodIsGalvanostatic)
				{
					SetInGalvMode();
				}
				else
				{
					Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, true, ActualCR);
				}
			}

			UpdateEta();

			base.MeasuringStarted();

			NextState();

			Conn.RaiseMessage(string.Format(Resources.Verbose_StartingMeasurement,Method));
			GeneralInit();
		}

		/// <summary>
		/// Starts measuring asynchronously.
		/// </summary>
		public override async Task StartAsync()
		{
			ActualCR = Method.Ranging.MaximumCurrentRange;

			if (Method.PretreatmentDuration > 0) //apply pretreatment potential
			{
				if (Method.MethodIsGalvanostatic)
				{
					await SetInGalvModeAsync();
				}
				else
				{
					await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, true, ActualCR);
				}
			}

			if (TaskBarrier != null)
				await TaskBarrier.SignalAwait();

			UpdateEta();

			await MeasuringStartedAsync();

			await NextStateAsync();

			Conn.RaiseMessage(string.Format(Resources.Verbose_StartingMeasurement, Method));
			await GeneralInitAsync();
		}

		/// <summary>
		/// Sets the instrument in galvanostatic mode with zero current for safe startup/switching/stopping.
		/// </summary>
		protected void SetInGalvMode()
		{
			Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, false, ActualCR);
			Conn.SetCurrent(0);
			Conn.SendModeCellStateRanges(EnumMode.Galvanostatic, true, ActualCR);
		}

		/// <summary>
		/// Sets the instrument in galvanostatic mode with zero current for safe startup/switching/stopping.
		/// </summary>
		protected async Task SetInGalvModeAsync()
		{
			await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, false, ActualCR);
			await Conn.SetCurrentAsync(0);
			await Conn.SendModeCellStateRangesAsync(EnumMode.Galvanostatic, true, ActualCR);
		}

		/// <summary>
		/// Finishes the measurement.
		/// </summary>
		protected override void FinishMeasurement()
		{
			base.FinishMeasurement();
		}

		/// <summary>
		/// Finishes the measurement.
		/// </summary>
		protected override async Task FinishMeasurementAsync()
		{
			await base.FinishMeasurementAsync();
		}

		/// <summary>
		/// Aborts the measurement.
		/// </summary>
		public override void Abort()
		{
			Aborted = true;
			CurrentState = State.Done;

			FinishMeasurement();
		}
		/// <summary>
		/// Aborts the measurement asynchronously.
		/// </summary>
		public override async Task AbortAsync()
		{
			Aborted = true;
			CurrentState = State.Done;

			await FinishMeasurementAsync();
		}

		/// <summary>
		/// Gets if the measurement is on hold.
		/// </summary>
		public override bool OnHold => false;

		/// <summary>
		/// Toggles the Hold. Throws <see cref="NotImplementedException"/> if not supported.
		/// </summary>
		public override void ToggleHold()
		{
			if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
				VsOCP.ToggleHold();
			else
				throw new NotImplementedException();
		}
		/// <summary>
		/// Toggles the Hold asynchronously. Throws <see cref="NotImplementedException"/> if not supported.
		/// </summary>
		public override async Task ToggleHoldAsync()
		{
			if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
				await VsOCP.ToggleHoldAsync();
			else
				throw new NotImplementedException();
		}

		/// <summary>
		/// Returns true if <see cref="ToggleHold"/> is supported.
		/// </summary>
		public override bool SupportsHold()
		{
			return false;
		}
		/// <summary>
		/// Checks whether the delay of the current state has elapsed.
		/// </summary>
		/// <returns></returns>
		bool CheckTime()
		{
			if (DateTime.Now.Subtract(delayStarted).TotalSeconds > safetyCounter)
			{
				safetyCounter++;
			}
			return DateTime.Now.Subtract(delayStarted).TotalSeconds >= delay;
		}
		/// <summary>
		/// Sets the next state.
		/// </summary>
		protected virtual void NextState()
		{
			CurrentState++;
			safetyCounter = 0;
			delayStarted = DateTime.Now;

			if (CurrentState == State.Conditioning)
			{
				PretreatmentStarted();
				if (Method.ConditioningTime > 0)
				{
					Conn.SetPotential(Method.ConditioningPotential);
					delay = Method.ConditioningTime;
				}
				else
				{
					CurrentState++;
				}
			}

			if (CurrentState == State.Depositioning)
			{
				if (Method.DepositionTime > 0)
				{
					Conn.SetPotential(Method.DepositionPotential);
					delay = Method.DepositionTime;
				}
				else
				{
					CurrentState++;
				}
			}

			if (CurrentState == State.Equilibrating)
			{
				if (Method.EquilibrationTime > 0)
				{
					if (this.Method is MultistepPotentiometry mp)
						Conn.SetCurrent(mp.Levels[0].Level);
					else
						Conn.SetPotential(Method.BeginPotential);
					delay = Method.EquilibrationTime;
				}
				else
				{
					CurrentState++;
				}
			}

			if (CurrentState == State.Measuring)
			{
				base.MeasuringStarted();
			}

			if (CurrentState == State.Done)
			{
				FinishMeasurement();
			}
		}
		/// <summary>
		/// Sets the next state asynchronously.
		/// </summary>
		protected virtual async Task NextStateAsync()
		{
			CurrentState++;
			safetyCounter = 0;
			delayStarted = DateTime.Now;

			if (CurrentState == State.Conditioning)
			{
				await PretreatmentStartedAsync();
				if (Method.ConditioningTime > 0)
				{
					await Conn.SetPotentialAsync(Method.ConditioningPotential);
					delay = Method.ConditioningTime;
				}
				else
				{
					CurrentState++;
				}
			}

			if (CurrentState == State.Depositioning)
			{
				if (Method.DepositionTime > 0)
				{
					await Conn.SetPotentialAsync(Method.DepositionPotential);
					delay = Method.DepositionTime;
				}
				else
				{
					CurrentState++;
				}
			}

			if (CurrentState == State.Equilibrating)
			{
				if (Method.EquilibrationTime > 0)
				{
					if (this.Method is MultistepPotentiometry mp)
						await Conn.SetCurrentAsync(mp.Levels[0].Level);
					else
						await Conn.SetPotentialAsync(Method.BeginPotential);
					delay = Method.EquilibrationTime;
				}
				else
				{
					CurrentState++;
				}
			}

			if (CurrentState == State.Measuring)
			{
				await base.MeasuringStartedAsync();
			}

			if (CurrentState == State.Done)
			{
				await FinishMeasurementAsync();
			}
		}
		/// <summary>
		/// Processes the data while running a measurement.
		/// </summary>
		public override void ProcessData()
		{
			switch (CurrentState)
			{
				case State.Conditioning:
				case State.Depositioning:
				case State.Equilibrating:
					Conn.ProcessData();
					if (Method.MethodIsGalvanostatic)
					{
						rangingCounter++;
						if (rangingCounter == 10)
						{
							AutoRanging(Conn.ReadCurrent());
							rangingCounter = 0;
						}
					}

					if (CheckTime())
						NextState();
					break;
				case State.Measuring:
					if (MeasureIterate())
						NextState();
					break;
				case State.Done:
					break;
				default:
					throw new Exception(Resources.Exception_CustomMeasurement_InvalidState);
			}
		}

		/// <summary>
		/// Processes the data while running a measurement asynchronously.
		/// </summary>
		public override async Task ProcessDataAsync()
		{
			switch (CurrentState)
			{
				case State.Conditioning:
				case State.Depositioning:
				case State.Equilibrating:
					await Conn.ProcessDataAsync();
					if (Method.MethodIsGalvanostatic)
					{
						rangingCounter++;
						if (rangingCounter == 10)
						{
							float current = await Conn.ReadCurrentAsync();
							await AutoRangingAsync(current);
							rangingCounter = 0;
						}
					}

					if (CheckTime())
						await NextStateAsync();
					break;
				case State.Measuring:
					if (await MeasureIterateAsync())
						await NextStateAsync();
					break;
				case State.Done:
					break;
				default:
					throw new Exception(Resources.Exception_CustomMeasurement_InvalidState);
			}
		}

		/// <summary>
		/// Measures points.
		/// </summary>
		/// <returns>True if finished; otherwise false.</returns>
		protected abstract bool MeasureIterate();
		/// <summary>
		/// Measures points asynchronously.
		/// </summary>
		/// <returns>True if finished; otherwise false.</returns>
		protected virtual async Task<bool> MeasureIterateAsync()
		{
			return false;
		}

		/// <summary>
		/// Adjust the countdown.
		/// </summary>
		protected void AdjustCountdown()
		{
			if (CurrentState != State.Measuring)
			{
				switch (CurrentState)
				{
					case State.Conditioning:
						ETA = DateTime.Now.AddSeconds((int)(Method.GetMaximumEstimatedMeasurementDuration(Conn.Capabilities) - Method.ConditioningTime));
						break;
					case State.Depositioning:
						ETA = DateTime.Now.AddSeconds((int)(Method.GetMaximumEstimatedMeasurementDuration(Conn.Capabilities) - Method.DepositionTime - Method.ConditioningTime));
						break;
					case State.Equilibrating:
						ETA = DateTime.Now.AddSeconds((int)(Method.GetMaximumEstimatedMeasurementDuration(Conn.Capabilities) - Method.DepositionTime - Method.ConditioningTime - Method.EquilibrationTime));
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Skips the pretreatment of the measurement.
		/// </summary>
		public override void SkipPretreatment()
		{
			AdjustCountdown();

			if (CurrentState != State.Measuring)
				NextState();
		}
		/// <summary>
		/// Skips the pretreatment of the measurement asynchronously.
		/// </summary>
		public override async Task SkipPretreatmentAsync()
		{
			AdjustCountdown();

			if (CurrentState != State.Measuring)
				await NextStateAsync();
		}
	}
}
