/*
 * Builds a curve of dt/dE readings against potential from measurement packets.
 * TechniqueSpecificInit creates the potential and inverse-derivative arrays and their curve.
 * Packets parsed before GenericLoopStarted give a point count and two potentials, which set the
 * step and the start potential. Packets after it give one dt/dE reading per loop index, kept in a
 * fixed buffer. GenericLoopEnded copies the buffered readings into the arrays, rebuilding each
 * potential from its slot index, and then ends the curve.
 */
using System.Collections.Generic;
using System.Diagnostics;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Units;
namespace CalnoRen.Comm
{
  public class SCPMeasMS : CommMeasurementMS, FastMeasMS
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataArrayPotentials potentialArray;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataArray inverseDerivativeArray;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool loopStarted = false;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int pointCount = 0;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double potentialStep = 0d;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double beginPotential = 0d;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VoltageReading potential1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VoltageReading potential2;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CurrentReading appliedCurrent;

    /// <summary>
    /// Indexed by each packet's loop index. Indices outside 0 to 4095 are dropped, and
    /// GenericLoopEnded scans the whole buffer.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VoltageReading[] derivativeReadings = new VoltageReading[4096];

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<DataArray> techniqueArrays;
    internal SCPMeasMS(ClientConnection connection, Method method, int channel, MeasType measType, Buffer buffer) : base(connection, method, channel, measType, buffer, true)
		{
			// Removes and disposes the time array made by the base constructor, so the data set
			// holds no time axis and the curve plots dt/dE against potential.
			DataSet.Remove(TimeData);
			TimeData.Dispose();
			TimeData = null;
		}
    internal SCPMeasMS(ClientConnection connection, Method method, int channel, MeasType measType, Buffer buffer, TaskBarrier taskBarrier) : base(connection, method, channel, measType, true, buffer, taskBarrier)
		{
			DataSet.Remove(TimeData);
			TimeData.Dispose();
			TimeData = null;
		}
    protected override bool IsFast
    {
      get
      {
        return true;
      }
    }
    protected override void TechniqueSpecificInit(int channel)
		{
			string text = AddTitleSuffix(Method.ToShortString() + ResourceStrings.GetString(-932521942), channel);
			string description = AddTitleSuffix(string.Format(ResourceStrings.IndexX, _iScan + 1), channel).ToLower().Replace(" ", string.Empty);
			potentialArray = new DataArrayPotentials(description, DataArrayType.Potential);
			inverseDerivativeArray = new DataArray(ResourceStrings.InverseDerivative, new FixedUnit("dt", "dt/dE", "dt/dE"), Method.DefaultYAxis);
			PotentialData.Add(potentialArray);
			DataSet.AddArray(DataArrayType.Potential, potentialArray, false);
			DataSet.AddArray(DataArrayType.InverseDerative_dtdE, inverseDerivativeArray, false);
			techniqueArrays = new List<DataArray>
			{
				potentialArray,
				inverseDerivativeArray
			};
			Curve curve = new Curve(potentialArray, inverseDerivativeArray, text, false);
			// No multiplexing keeps the curve's default channel, sequential multiplexing uses
			// LastMuxChannel, and any other mode uses the given channel.
			curve.MuxChannel = ((Method.MuxMethod == MuxMethod.None) ? curve.MuxChannel : ((Method.MuxMethod == MuxMethod.Sequentially) ? LastMuxChannel : channel));
			AddCurve(curve);
			LiveCurves.Add(curve);
		}
    protected override void GenericLoopStarted()
		{
			// Makes GetTechniqueSpecificPck store loop readings instead of setup values. Every
			// packet before this call counts as setup.
			loopStarted = true;
		}
    protected override void GenericLoopEnded(ref bool endOfCurveFound, ref bool doneParsing)
		{
			// num ends as the first index from 1 up whose value is above zero (0 if none), and
			// num2 as the last such index. Only slots strictly between them are emitted; with
			// positives at 3 through 7, slots 4 to 6 are added.
			int num = 0;
			int num2 = 0;
			for (int i = 0; i < derivativeReadings.Length; i++)
			{
				double value = derivativeReadings[i].Value;
				bool flag = value > 0.0;
				num2 = (flag ? i : num2);
				num = ((num == 0 & flag) ? i : num);
			}
			int j = num + 1;
			while (j < num2)
			{
				VoltageReading voltageReading = derivativeReadings[j];
				inverseDerivativeArray.Add(voltageReading);
				// With beginPotential 0.0025 and step 0.005, slot 10 gets 0.0525. Range and status
				// are copied from the reading.
				potentialArray.Add(new VoltageReading
				{
					Value = beginPotential + (double)j * potentialStep,
					Range = voltageReading.Range,
					ReadingStatus = voltageReading.ReadingStatus,
					TimingStatus = voltageReading.TimingStatus
				});
				j++;
			}
			// Setting both flags means a single loop end finishes the curve.
			doneParsing = true;
			endOfCurveFound = true;
		}
    protected override void ParseMeasurePacket(string p, float intervalTime, ref int nPointsAdded)
		{
			// A null or empty packet adds nothing. Other packets are split on ';' with empty
			// fields removed.
			bool flag = !string.IsNullOrEmpty(p);
			if (flag)
			{
				GetTechniqueSpecificPck(p.Split(new char[]
				{
					';'
				}, System.StringSplitOptions.RemoveEmptyEntries));
			}
		}
    protected override void GetTechniqueSpecificPck(string[] pcks)
		{
			bool flag = !loopStarted;
			if (flag)
			{
				ClientConnectionMS.TryParsePackedInt(pcks, MethodScriptDeviceCapabilities.PckIDs.COUNT, out pointCount);
				ClientConnectionMS.ReadPotential2(pcks, out potential1, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE, 1);
				ClientConnectionMS.ReadPotential2(pcks, out potential2, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE, 2);
				ClientConnectionMS.ReadCurrentById(pcks, out appliedCurrent, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT, 1);
				// For potential1 0.0, potential2 -0.5 and pointCount 100, the step is 0.005 (Abs
				// keeps it positive) and beginPotential is 0.0025, half a step past potential1.
				potentialStep = System.Math.Abs((potential1.Value - potential2.Value) / pointCount);
				beginPotential = potential1.Value + potentialStep / 2.0;
			}
			else
			{
				VoltageReading value;
				ClientConnectionMS.ReadPotential2(pcks, out value, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.DERIVATIVE_DTIME_DPOTENTIAL, 1);
				int num;
				ClientConnectionMS.TryParsePackedInt(pcks, MethodScriptDeviceCapabilities.PckIDs.LOOPINDEX, out num);
				// Guards the fixed buffer; out-of-range loop indices are silently skipped.
				if (num >= 0 && num < derivativeReadings.Length)
				{
					derivativeReadings[num] = value;
				}
			}
		}
    protected override List<DataArray> GetTechniqueSpecificArrays()
		{
			List<DataArray> list = techniqueArrays;
			return list;
		}
  }
}
