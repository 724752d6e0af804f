/*
 * Records the working-electrode potential against time, with one potential array per selected
 * channel under alternating mux. TechniqueSpecificInit creates the potential array and its time
 * curve, GetTechniqueSpecificPck fills the arrays from each packet's fields, and
 * GetTechniqueSpecificArrays hands back only those potential arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;

namespace CalnoRen.Comm
{
	public class OCPTimeMeasMS : TimeMeasMS
	{
	    public OCPTimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff, true) { }
	    internal OCPTimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, true, measBuff, barrier) { }

		protected override void TechniqueSpecificInit(int channel)
		{
			string title = AddTitleSuffix(Method.ToShortString() + ResourceStrings.GetString(-932514119) + Method.DefaultYUnit.Abbreviation + ResourceStrings.GetString(-932521714), channel);
			string suffix = AddTitleSuffix(string.Empty, channel).ToLower().Replace(ResourceStrings.GetString(-932514119), string.Empty);
			// When AddTitleSuffix yields no channel suffix, the array takes a default name from
			// resources instead.
			DataArrayPotentials potentials = string.IsNullOrEmpty(suffix)
				? new DataArrayPotentials(ResourceStrings.GetString(-932514055), DataArrayType.Potential)
				: new DataArrayPotentials(suffix, DataArrayType.Potential);
			PotentialData.Add(potentials);
			DataSet.AddArray(DataArrayType.Potential, potentials, false);
			// Alternating mux takes this channel's Y array; otherwise the last one added is used.
			DataArray yArray = Method.MuxMethod == MuxMethod.Alternatingly ? DataSet.GetDataArrays(Method.DefaultYAxis)[channel] : DataSet.GetDataArrays(Method.DefaultYAxis).Last();
			Curve curve = new Curve(TimeData, yArray, title, false);
			// The curve keeps its default channel without mux, uses LastMuxChannel for sequential
			// mux, and uses this channel otherwise.
			curve.MuxChannel = Method.MuxMethod == MuxMethod.None ? curve.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
			AddCurve(curve);
			LiveCurves.Add(curve);
			InitExtraValueCurves(suffix, channel);
		}

		protected override void GetTechniqueSpecificPck(string[] pcks)
		{
			VoltageReading reading;
			ReadingStatus status = ReadingStatus.Unknown;
			// Without alternating mux one potential is read with index 1 into the first array.
			// With alternating mux, index i + 1 fills array i for each selected channel.
			if (Method.MuxMethod != MuxMethod.Alternatingly)
			{
				ClientConnectionMS.TryReadWorkingElectrodePotential(pcks, out reading, status, 1);
				PotentialData[0]?.Add(reading);
			}
			else
			{
				for (int i = 0; i < Method.MaxMuxChannelSelected; i++)
				{
					ClientConnectionMS.TryReadWorkingElectrodePotential(pcks, out reading, status, i + 1);
					PotentialData[i]?.Add(reading);
				}
			}
			GetExtraValuePcks(pcks);
		}

		protected override List<DataArray> GetTechniqueSpecificArrays()
		{
			// Only the potential arrays are returned; no base arrays are added here.
			List<DataArray> arrays = new List<DataArray>();
			arrays.AddRange(PotentialData);
			return arrays;
		}
	}
}
