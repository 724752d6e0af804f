/*
 * Runs a time measurement that steps through a list of potential levels and repeats the list for
 * nCycles cycles. StepCounter carries the progress: reading PlottableFinished advances it, and the
 * level index, the progress message and _correctedPotential all follow from it. ExecuteCommand
 * sends the device command once and afterwards only reports the cycle and step. Each packet either
 * becomes a point tagged with the TimeData index where its step began, or, for levels left out by
 * selective recording, only updates status and charge.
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
	public class MultiPotTimeMeasMS : PotTimeMeasMS, IMultiStepMeasMS
	{
		/// <summary>
		/// Expected potential for each level in Levels order; it becomes _correctedPotential
		/// whenever a recorded step begins.
		/// </summary>
		private float[] MultioutputPotentials { get; set; }

		/// <summary>
		/// Flips to true after the first command so that later calls skip the base command.
		/// </summary>
		private bool IsConditionsSet { get; set; }

		/// <summary>
		/// Steps completed over all cycles; PlottableFinished increments it and
		/// TechniqueSpecificInit zeroes it.
		/// </summary>
		private int StepCounter { get; set; }

		/// <summary>
		/// Number of points recorded, and thus the TimeData position of the next recorded point.
		/// </summary>
		private int TimeDataTargetIndex { get; set; }

		/// <summary>
		/// TimeData position of the first point of the step now being recorded.
		/// </summary>
		private int StepStartIndex { get; set; }

		public MultiPotTimeMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff)
			: base(conn, method, muxChannel, measType, measBuff)
		{
		}

		public MultiPotTimeMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff, TaskBarrier taskBarrier)
			: base(conn, method, muxChannel, measType, measBuff, taskBarrier)
		{
		}

		private Multistep _MethodAsMultiStep
		{
			get
			{
				return Method as Multistep;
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
			// Alternating mux picks the Y array belonging to this channel; any other mux setting
			// takes the last array.
			DataArray yArray = Method.MuxMethod == MuxMethod.Alternatingly ? DataSet.GetDataArrays(Method.DefaultYAxis)[channel] : DataSet.GetDataArrays(Method.DefaultYAxis).Last();
			Curve curve = new Curve(TimeData, yArray, title, false);
			curve.MeasuredStepStartIndex = MeasuredStepStartIndex;
			// The curve keeps its own channel without mux, gets LastMuxChannel for sequential mux,
			// and gets this channel for alternating mux.
			curve.MuxChannel = Method.MuxMethod == MuxMethod.None ? curve.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
			AddCurve(curve);
			LiveCurves.Add(curve);
			InitExtraValueCurves(suffix, channel);
			// Each level's magnitude is rounded to MethodSCRIPT precision, turned into raw DAC
			// units, multiplied back by StepSize and given the level's sign. Unlike the current
			// variant, no range factor applies.
			MultioutputPotentials = new float[_MethodAsMultiStep.Levels.Count];
			for (int i = 0; i < _MethodAsMultiStep.Levels.Count; i++)
			{
				MultioutputPotentials[i] = Math.Sign(_MethodAsMultiStep.Levels[i].Level)
					* Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(_MethodAsMultiStep.Levels[i].Level)))
					* Conn.Capabilities.DACPotential.StepSize;
			}
			// StepCounter is 0 here, so the first level's potential is used.
			_correctedPotential = MultioutputPotentials[_currentStep];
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
			// Announces the current cycle and step on every call; only the first call also runs
			// the base command.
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
			// The cycle is counted from 1. For example, 4 levels and StepCounter 9 give
			// floor(9/4)+1 = 3, and _currentStep 9%4 = 1 is shown as step 2.
			int cycle = (int)(Math.Floor((double)StepCounter / _MethodAsMultiStep.Levels.Count) + 1d);
			Conn.RaiseMessageObject(string.Format(ResourceStrings.GetString(-932521594), cycle, _currentStep + 1, isSkipped ? ResourceStrings.GetString(-932521890) : string.Empty));
		}

		/// <summary>
		/// Each read ends one step by incrementing StepCounter, so it must be read once per step
		/// boundary. With 4 levels and 3 cycles it becomes true after 12 reads.
		/// </summary>
		protected override bool PlottableFinished
		{
			get
			{
				StepCounter++;
				// Skipped levels and the final step leave StepStartIndex and _correctedPotential
				// unchanged.
				if ((!_MethodAsMultiStep.UseSelectiveRecord || _MethodAsMultiStep.Levels[_currentStep].Record) && StepCounter < _MethodAsMultiStep.Levels.Count * _MethodAsMultiStep.nCycles)
				{
					StepStartIndex = TimeDataTargetIndex;
					_correctedPotential = MultioutputPotentials[_currentStep];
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
				// Maps the overall step count onto a level index; for example, 4 levels and
				// StepCounter 6 give 2.
				return StepCounter % _MethodAsMultiStep.Levels.Count;
			}
		}

		protected override void ParseMeasurePacket(string p, float intervalTime, ref int nPointsAdded)
		{
			// For a non-recorded level no point is stored, but _pointIndex still advances so that
			// time keeps running. The status event is still raised, and the charge array, if any,
			// still gets the segment.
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
				// Adds a time only when TimeData has no entry yet at this point's position.
				if (TimeData.Count == TimeDataTargetIndex)
				{
					// Time is _startTime plus one interval per packet seen. For example, 0 + 0.2 *
					// 5 gives 1, counting skipped packets too.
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
