/*
 * Sets up a potential-scan measurement for one channel. At init it builds a curve of that
 * channel's current against its potential, registers it both as a result curve and as a live
 * curve, and then creates the extra-value curves. Package parsing and array collection are passed
 * unchanged to the shared generic routines.
 */
using CalnoRen.Data;
using CalnoRen.Plottables;
using System.Collections.Generic;

namespace CalnoRen.Comm
{
    public class PotentialScanMeasMS : ScanMeasMS
    {
        internal PotentialScanMeasMS(ClientConnection CC, Method meth, int channel, MeasType measType, Buffer block)
            : base(CC, meth, channel, measType, block)
        {
        }

        internal PotentialScanMeasMS(ClientConnection CC, Method meth, int channel, MeasType measType, Buffer block, TaskBarrier barrier)
            : base(CC, meth, channel, measType, block, barrier)
        {
        }

        protected override void TechniqueSpecificInit(int channel)
        {
            //create curves and other channel specific stuff
            string title = this.AddTitleSuffix(Method.ToShortString() + ": ", channel);
            // This takes the same channel suffix as the title, but without the method prefix,
            // lowercased and with ": " removed. The resulting tag is shared by the generic init
            // and the extra-value curves.
            string titleExtraValue = this.AddTitleSuffix("", channel).ToLower().Replace(": ", "");
            GenericTechniqueSpecificInit(titleExtraValue);
            Curve curve = new Curve(PotentialData[channel], CurrentData[channel], title, false);

            // Without muxing the curve keeps its own channel; with muxing after every staircase
            // step it takes the measured channel, otherwise LastMuxChannel.
            curve.MuxChannel = (Method.MuxMethod == MuxMethod.None ? curve.MuxChannel : Method.MuxMethod == MuxMethod.AfterEveryStaircaseStep ? channel : LastMuxChannel);
            // The curve goes into both collections, so it is kept with the results and also
            // updated while data arrives.
            AddCurve(curve);
            LiveCurves.Add(curve);
            InitExtraValueCurves(titleExtraValue);
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            GetGenericTechniqueSpecificPck(pcks);
        }

        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            List<DataArray> arrays = GetGenericTechniqueSpecificArrays();
            return arrays;
        }
    }
}
