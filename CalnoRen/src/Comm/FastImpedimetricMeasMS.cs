/*
 * Turns each fast potentiostatic impedance packet into one EIS data row at the method's fixed
 * frequency. It pairs the parsed current and impedance readings with a DC potential reading built
 * from the stored DC potential and the parsed potential status and range.
 */
using CalnoRen.Core.Techniques;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Numerics;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Class for hardware-triggered fast potentiostatic impedance measurements.
    /// </summary>
    public class FastImpedimetricMeasMS : ImpedimetricMeasMS
    {
        public FastImpedimetricMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff) { }
        internal FastImpedimetricMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, measBuff, barrier) { }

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

            // Every row is stamped with this fixed value rather than the parsed frequency.
            double fixedFrequency = FastImpedance.FixedFrequency;

            Complex zRaw = new Complex(rawRe, rawIm);
            // The start time replaces a NaN timestamp. Phase converts Complex.Phase from radians
            // (between -π and π) to degrees, so re 0 and im 2 give 90.
            _currentEISdata.AddRow(_iFreq, double.IsNaN(timeStamp) ? _startTime : timeStamp,
                new VoltageReading(_edc, potentialStatus, potentialRange, TimingStatus.Unknown),
                fixedFrequency, im, idc, rawRe, rawIm, zRaw.Phase * 180.0 / Math.PI, imVleadCorrected, re);
        }

        /// <summary>
        /// An as-cast: it is null when Method is of another type, which makes the FixedFrequency
        /// read throw.
        /// </summary>
        private FastImpedance FastImpedance => this.Method as FastImpedance;
    }
}
