/*
 * Runs a galvanostatic linear sweep over a MethodSCRIPT connection, turning each received data
 * packet into a potential point and a current point on one live curve. TechniqueSpecificInit must
 * run first. It stores the sweep direction, and the start current and step in raw DAC counts, and
 * it creates the data arrays and the curve. GetTechniqueSpecificPck then uses those stored values
 * to rebuild the applied current whenever a packet carries no current reading.
 */
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using static CalnoRen.MethodScript;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen.Comm
{
    public class GalvScanMeasMS : ScanMeasMS
    {
        public GalvScanMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff, true) { }
        internal GalvScanMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, true, measBuff, barrier) { }

        private int _beginCurrent;
        /// <summary>
        /// Step in raw DAC counts, never negative; the sign of the sweep is kept in _dir instead.
        /// </summary>
        private int _stepSize;

        private LinearSweepPotentiometry lsp => Method as LinearSweepPotentiometry;

        protected override void TechniqueSpecificInit(int channel)
        {
            // +1 for a rising sweep; a falling sweep, or begin equal to end, gives -1.
            int npots = lsp.BeginCurrent < lsp.EndCurrent ? 1 : -1;


            _dir = npots;

            // The magnitude is rounded and converted to DAC counts, and the sign is applied
            // afterwards, so negative begin currents convert the same way as positive ones.
            int current = Math.Sign(lsp.BeginCurrent) * Conn.Capabilities.DACCurrent.ToRawBiPolar((float)ConvertToMethodSCRIPTPrecision(Math.Abs(lsp.BeginCurrent)));
            _beginCurrent = current;

            int stepSize = Math.Abs(Conn.Capabilities.DACCurrent.ToRawBiPolar((float)ConvertToMethodSCRIPTPrecision(lsp.StepCurrent)));
            _stepSize = stepSize;

            string curveName = AddTitleSuffix(Method.ToShortString() + " curve", channel);
            string tagladd = AddTitleSuffix(string.Empty, channel).ToLower().Replace("ch.", string.Empty);
            GenericTechniqueSpecificInit(tagladd);
            Curve curve = new Curve(CurrentData.Last(), PotentialData.Last(), curveName, finish: false);
            curve.MuxChannel = Method.MuxMethod != MuxMethod.None ? (Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel) : curve.MuxChannel;
            AddCurve(curve);
            LiveCurves.Add(curve);
            InitExtraValueCurves(tagladd, channel);
        }


        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            ClientConnectionMS.TryReadWorkingElectrodePotential(pcks, out VoltageReading v, ReadingStatus.Unknown, 1);

            if (!ClientConnectionMS.ReadCurrentById(pcks, out CurrentReading i, ReadingStatus.Unknown))
            {
                // The number of points already stored is this point's index. For example, begin
                // 100, _dir -1, step 5 and three stored points give 100 - 15 = 85 counts, which
                // are then scaled by the range factor and the DAC step size.
                int currentDac = _beginCurrent + _dir * CurrentData[0].Count * _stepSize;
                i = new CurrentReading(currentDac * lsp.AppliedCurrentRange.Factor * Conn.Capabilities.DACCurrent.StepSize, lsp.AppliedCurrentRange, ReadingStatus.Unknown, TimingStatus.Unknown);
            }
            PotentialData[0]?.Add(v);
            CurrentData[0]?.Add(i);
            GetExtraValuePcks(pcks);
        }
        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            List<DataArray> res = GetGenericTechniqueSpecificArrays();
            return res;
        }
    }
}
