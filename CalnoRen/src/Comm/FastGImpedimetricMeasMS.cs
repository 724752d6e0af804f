/*
 * Turns each fast galvanostatic impedance packet into one EIS data row at the method's fixed
 * frequency. The parsed readings supply the measured values, while the DC current column is built
 * from stored state and the method's applied current range.
 */
using CalnoRen.Core.Techniques;
using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.Numerics;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Class for hardware-triggered fast gstat impedance measurements.
    /// </summary>
    public class FastGImpedimetricMeasMS : GImpedimetricMeasMS
    {
        public FastGImpedimetricMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff) { }
        internal FastGImpedimetricMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, measBuff, barrier) { }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            double rawFreq;
            double rawRe, rawIm;
            double timeStamp;
            ClientConnectionMS.ParseEisReadings(pcks,
                out rawFreq, out rawRe, out rawIm,
                out CurrentRange currentRange, out ReadingStatus currentStatus,
                out PotentialRange potentialRange, out ReadingStatus potentialStatus,
                out timeStamp, out double limitDacValue,
                out CurrentReading idc, out CurrentReading im, out IDataValue re, out IDataValue imVleadCorrected, true);

            // The parsed frequency is not used; every row carries the method's fixed frequency
            // instead.
            double fixedFrequency = FastImpedance.FixedFrequency;           

            Complex zRaw = new Complex(rawRe, rawIm);
            // A NaN timestamp falls back to the measurement start time. Phase is the raw impedance
            // angle converted to degrees; for example, re 1 and im -1 give -45.
            _currentEISdata.AddRow(_iFreq, double.IsNaN(timeStamp) ? _startTime : timeStamp,
                new CurrentReading(_idcInRange, FastImpedance.AppliedCurrentRange, currentStatus, TimingStatus.Unknown),
                fixedFrequency, im, idc, rawRe, rawIm, zRaw.Phase * 180.0 / Math.PI, imVleadCorrected, re);
        }
        /// <summary>
        /// Null if Method is not a FastImpedanceGstat, in which case reading FixedFrequency throws.
        /// </summary>
        private FastImpedanceGstat FastImpedance => this.Method as FastImpedanceGstat;
    }
}
