/*
 * Runs a time measurement that steps through a list of current levels and repeats the list for
 * nCycles cycles. StepCounter is the shared progress counter: each read of PlottableFinished
 * advances it, and _currentStep, the status message and the expected current all derive from it.
 * The device command is sent only on the first ExecuteCommand call; later calls only announce the
 * new cycle and step. ParseMeasurePacket stores a point with its time and step start index, or,
 * for levels excluded by selective recording, only reports status and charge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;

namespace CalnoRen.Comm
{
	public class MultiGalvTimeMeasMS : GalvTimeMeasMS, IMultiStepMeasMS
	{
		/// <summary>
		/// Expected current for each level, indexed like Levels; TechniqueSpecificInit fills it,
		/// and it is copied into _correctedCurrent when a recorded step starts.
		/// </summary>
		private float[] MultioutputCurrents { get; set; }

		/// <summary>
		/// Set after the first command, so the base command is sent only once for this instance.
		/// </summary>
		private bool IsConditionsSet { get; set; }

		/// <summary>
		/// Number of steps finished so far across all cycles; TechniqueSpecificInit resets it and
		/// PlottableFinished advances it.
		/// </summary>
		private int StepCounter { get; set; }

		/// <summary>
		/// Count of recorded points so far, which is also the TimeData index the next recorded
		/// point takes.
		/// </summary>
		private int TimeDataTargetIndex { get; set; }

		/// <summary>
		/// TimeData index where the current recorded step began; every stored point copies it into
		/// MeasuredStepStartIndex.
		/// </summary>
		private int StepStartIndex { get; set; }

		public MultiGalvTimeMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff)
			: base(conn, method, muxChannel, measType, measBuff)
		{
		}

		public MultiGalvTimeMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff, TaskBarrier taskBarrier)
			: base(conn, method, muxChannel, measType, measBuff, taskBarrier)
		{
		}

		private MultistepPotentiometry _MethodAsMultiStep
		{
			get
			{
				return Method as MultistepPotentiometry;
			}
		}

		public DataArray MeasuredStepStartIndex { get; set; }

		protected override void TechniqueSpecificInit(int channel)
		{
			StepCounter = 0;
			string title = AddTitleSuffix(Method.ToShortString() + ResourceStrings.GetString(-932514119) + Method.DefaultYUnit.Abbreviation + ResourceStrings.GetString(-932521714), channel);
			string suffix = AddTitleSuffix(string.Empty, channel).ToLower().Replace(ResourceStrings.GetString(-932514119), string.Empty);
			GenericTechniqueSpecificInit(suffix);
			MeasuredStepStartIndex = new DataArray(ResourceStrings.GetString(-932521499), new CalnoRen.Units.Index(), DataArrayType.MeasuredStepStartIndex);
			DataSet.AddArray(DataArrayType.MeasuredStepStartIndex, MeasuredStepStartIndex, true);
			// With alternating mux each channel has its own Y array, so the one at this channel's
			// index is used; otherwise the most recently added array is used.
			DataArray yArray = Method.MuxMethod == MuxMethod.Alternatingly ? DataSet.GetDataArrays(Method.DefaultYAxis)[channel] : DataSet.GetDataArrays(Method.DefaultYAxis).Last();
			Curve curve = new Curve(TimeData, yArray, title, false);
			curve.MeasuredStepStartIndex = MeasuredStepStartIndex;
			// No mux keeps the curve's default channel, sequential mux uses LastMuxChannel, and
			// alternating mux uses the given channel.
			curve.MuxChannel = Method.MuxMethod == MuxMethod.None ? curve.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
			AddCurve(curve);
			LiveCurves.Add(curve);
			InitExtraValueCurves(suffix, channel);
			// Each level becomes its sign times its magnitude rounded to MethodSCRIPT precision,
			// converted to raw DAC units and back through StepSize, then scaled by the applied
			// current range factor. The stored value therefore follows the DAC's raw resolution
			// rather than the level as entered.
			MultioutputCurrents = new float[_MethodAsMultiStep.Levels.Count];
			for (int i = 0; i < _MethodAsMultiStep.Levels.Count; i++)
			{
				MultioutputCurrents[i] = Math.Sign(_MethodAsMultiStep.Levels[i].Level)
					* Conn.Capabilities.DACCurrent.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(_MethodAsMultiStep.Levels[i].Level)))
					* Conn.Capabilities.DACCurrent.StepSize
					* _MethodAsMultiStep.AppliedCurrentRange.Factor;
			}
			// StepCounter was just reset to 0, so this selects level 0.
			_correctedCurrent = MultioutputCurrents[_currentStep];
			TimeDataTargetIndex = 0;
		}

		protected override List<DataArray> GetTechniqueSpecificArrays()
		{
			List<DataArray> arrays = base.GetTechniqueSpecificArrays();
			arrays.Add(MeasuredStepStartIndex);
			return arrays;
		}

		internal override void ExecuteCommand(DeviceCapabilityCode code)
		{
			// Runs on every call so that each new step is announced, even though the device
			// command itself is sent only the first time.
			InitializeScriptConditions();
			if (!IsConditionsSet)
			{
				IsConditionsSet = true;
				base.ExecuteCommand(code);
			}
		}

		internal override Task ExecuteCommandAsync(DeviceCapabilityCode code)
		{
			InitializeScriptConditions();
			if (!IsConditionsSet)
			{
				IsConditionsSet = true;
				return base.ExecuteCommandAsync(code);
			}
			return Task.CompletedTask;
		}

		private void InitializeScriptConditions()
		{
			bool isSkipped = _MethodAsMultiStep.UseSelectiveRecord && !_MethodAsMultiStep.Levels[_currentStep].Record;
			// Gives a one-based cycle number. For example, with 3 levels and StepCounter 4,
			// floor(4/3)+1 = 2, and _currentStep+1 = 2 gives step 2 of that cycle.
			int cycle = (int)(Math.Floor((double)StepCounter / _MethodAsMultiStep.Levels.Count) + 1d);
			Conn.RaiseMessageObject(string.Format(ResourceStrings.GetString(-932521594), cycle, _currentStep + 1, isSkipped ? ResourceStrings.GetString(-932521890) : string.Empty));
		}

		/// <summary>
		/// The getter has a side effect: each read completes one step by incrementing StepCounter,
		/// so an extra read would skip a level. With 3 levels and 2 cycles it returns true on the
		/// sixth read.
		/// </summary>
		protected override bool PlottableFinished
		{
			get
			{
				StepCounter++;
				// Only a recorded step that is not the last one moves the step start and the
				// expected current. A skipped step leaves both at the values of the previous
				// recorded step.
				if ((!_MethodAsMultiStep.UseSelectiveRecord || _MethodAsMultiStep.Levels[_currentStep].Record) && StepCounter < _MethodAsMultiStep.Levels.Count * _MethodAsMultiStep.nCycles)
				{
					StepStartIndex = TimeDataTargetIndex;
					_correctedCurrent = MultioutputCurrents[_currentStep];
				}
				return StepCounter == _MethodAsMultiStep.Levels.Count * _MethodAsMultiStep.nCycles;
			}
		}

		private int _currentStep
		{
			get
			{
				if (StepCounter == 0)
				{
					return 0;
				}
				// Wraps StepCounter onto the level list; for example, 3 levels and StepCounter 5
				// give index 2.
				return StepCounter % _MethodAsMultiStep.Levels.Count;
			}
		}

		protected override void ParseMeasurePacket(string p, float intervalTime, ref int nPointsAdded)
		{
			// Packets from non-recorded levels still advance _pointIndex, so later timestamps keep
			// counting elapsed intervals. They also still feed the status event and, when a charge
			// array exists, the charge total.
			if (_MethodAsMultiStep.UseSelectiveRecord && !_MethodAsMultiStep.Levels[_currentStep].Record)
			{
				_pointIndex++;
				Status status = ClientConnectionMS.ParseStatus(p);
				Conn.RaiseStatus(new StatusEventArgs(status));
				DataSet.GetLastChargeDataArray()?.AddSegment(status.CurrentReading.Value, intervalTime);
			}
			else if (!string.IsNullOrEmpty(p))
			{
				GetTechniqueSpecificPck(p.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
				// A time value is added only when none exists yet at this point's index, so an
				// entry already present there is not duplicated.
				if (TimeData.Count == TimeDataTargetIndex)
				{
					// Time is derived from the packet count, not read from the packet. For
					// example, start 0, interval 0.1 and _pointIndex 7 give 0.7, and skipped
					// packets are included in that count.
					TimeData.Add(new GenericValue(_startTime + intervalTime * _pointIndex));
				}
				MeasuredStepStartIndex.Add(new GenericValue(StepStartIndex));
				_pointIndex++;
				TimeDataTargetIndex++;
				nPointsAdded++;
			}
		}
	}
}
