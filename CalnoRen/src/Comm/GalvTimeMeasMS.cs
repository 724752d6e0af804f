/*
 * Runs a galvanostatic measurement over time on a MethodSCRIPT connection, adding one potential
 * point and one current point per received packet. InitScan works out the applied current as the
 * device can actually set it. GetTechniqueSpecificPck falls back to that value whenever a packet
 * has no current reading. With alternating multiplexing, one packet fills the arrays of every
 * selected channel.
 */
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using static CalnoRen.MethodScript;
using System;
using System.Collections.Generic;

namespace CalnoRen.Comm
{
    public class GalvTimeMeasMS : TimeMeasMS
    {
        public GalvTimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff, true) { }
        internal GalvTimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, true, measBuff, barrier) { }

        /// <summary>
        /// The set current after rounding to MethodSCRIPT precision and to DAC counts, converted
        /// back through the DAC step size and the range factor; it is recomputed for every scan.
        /// </summary>
        protected float _correctedCurrent;

        private IPotentiometric PotM => Method as IPotentiometric;

        protected override void InitScan(int iScan, string baseName, bool isAsync)
        {
            base.InitScan(iScan, baseName, isAsync);
            this._correctedCurrent = (Math.Sign(PotM.Current) * Conn.Capabilities.DACCurrent.ToRawBiPolar((float)ConvertToMethodSCRIPTPrecision(Math.Abs(PotM.Current))) * Conn.Capabilities.DACCurrent.StepSize * PotM.AppliedCurrentRange.Factor);
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            ReadingStatus readingStatus = ReadingStatus.Unknown;
            if (!ClientConnectionMS.ReadCurrentById(pcks, out CurrentReading i, ReadingStatus.Unknown))
                i = new CurrentReading(_correctedCurrent, PotM.AppliedCurrentRange, ReadingStatus.Unknown, TimingStatus.Unknown);
            // In modes other than alternating multiplexing, only the first arrays are filled, with
            // the potential read under id 1.
            if (Method.MuxMethod != MuxMethod.Alternatingly)
            {
                ClientConnectionMS.TryReadWorkingElectrodePotential(pcks, out VoltageReading v, readingStatus, 1);
                PotentialData[0]?.Add(v);
                CurrentData[0]?.Add(i);
            }
            else
            {
                // Channel j's potential is read under id j + 1, while the single current reading
                // is added to every channel.
                for (int j = 0; j < Method.MaxMuxChannelSelected; j++)
                {
                    ClientConnectionMS.TryReadWorkingElectrodePotential(pcks, out VoltageReading v, readingStatus, j + 1);
                    PotentialData[j]?.Add(v);
                    CurrentData[j]?.Add(i);
                }
            }
            GetExtraValuePcks(pcks);
        }

        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            List<DataArray> res = GetGenericTechniqueSpecificArrays();
            return res;
        }
    }
}
