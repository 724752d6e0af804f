/*
 * Base for measurements that plot a quantity against time. Its init builds the method's
 * default-axis arrays, takes one of them as the y data of a curve over TimeData, and then adds
 * extra value curves for the same description and channel.
 */
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Linq;
namespace CalnoRen.Comm
{
  public abstract class TimeMeasMS : CommMeasurementMS
  {
      protected TimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, bool needsProcessing) : base(conn, method, channel, measType, measBuff, needsProcessing) { }
      protected TimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, bool init, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, init, measBuff, barrier) { }

    protected override void TechniqueSpecificInit(int channel)
		{
			string text = AddTitleSuffix(Method.ToShortString() + " " + Method.DefaultYUnit.Abbreviation + ResourceStrings.GetString(-932521714), channel);
			string description = AddTitleSuffix(string.Empty, channel).ToLower().Replace(" ", string.Empty);
			GenericTechniqueSpecificInit(description);
			// Alternating multiplexing picks the array at the channel's index. Every other mode
			// takes the last array on that axis.
			DataArray array = (Method.MuxMethod == MuxMethod.Alternatingly) ? DataSet.GetDataArrays(Method.DefaultYAxis)[channel] : DataSet.GetDataArrays(Method.DefaultYAxis).Last<DataArray>();
			Curve curve = new Curve(TimeData, array, text, false);
			curve.MuxChannel = ((Method.MuxMethod == MuxMethod.None) ? curve.MuxChannel : ((Method.MuxMethod == MuxMethod.Sequentially) ? LastMuxChannel : channel));
			AddCurve(curve);
			LiveCurves.Add(curve);
			InitExtraValueCurves(description, channel);
		}
  }
}
