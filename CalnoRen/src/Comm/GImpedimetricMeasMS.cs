/*
 * Handles incoming packets for a galvanostatic impedance measurement, turning each parsed reading
 * into a row of an EIS data set. TechniqueSpecificInit must run first, because it sets metaGstat,
 * the DC current setpoint and the data set that the packet handlers write into. Each regular
 * packet adds one row tagged with the current frequency index, while time-domain packets go to
 * ProcessTDData. When a plottable ends, PlottableFinished moves the DC setpoint to the next
 * current step for PGScan and resets the frequency index, keeping the measurement running until
 * the device stops it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;

namespace CalnoRen.Comm
{
    public class GImpedimetricMeasMS : ImpedimetricMeasBaseMS
    {
        public GImpedimetricMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff, false) { }
        internal GImpedimetricMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, false, measBuff, barrier) { }

        protected override void TechniqueSpecificInit(int channel)
        {
            metaGstat = Method as ImpedimetricGstatMethod;
            _idcInRange = metaGstat.BeginCurrent;
            //Init data
            _currentEISdata = new EISData(metaGstat.ScanType, metaGstat.FreqType, true, metaGstat.Freqs);
            // With no multiplexer the data set keeps its own channel; sequential multiplexing uses
            // LastMuxChannel, and any other mode uses the channel argument.
            _currentEISdata.MuxChannel = Method.MuxMethod == MuxMethod.None ? _currentEISdata.MuxChannel : (Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel);
            var title = EISData.GenerateTitle(Method as ImpedimetricMethodBase);            
            if (Method.MuxMethod != MuxMethod.None || channel != -1)
            {
                // LastMuxChannel is zero-based, so channel 0 appears as electrode 1 in the title.
                title = string.Format(Resources.MuxElectrodeX, LastMuxChannel + 1, title);
            }
            _currentEISdata.Title = title;
        }

        protected override Status GetACEquilibrationStatus(string[] pcks)
        {
            double freq;
            double zreal;
            double zimag;
            double starttime;
            double sampleratelin;
            CurrentRange I_gain;
            ReadingStatus acstat;
            ReadingStatus dcstat;
            PotentialRange potential_range;
            CurrentReading adcrddc;
            CurrentReading adcrdac;
            IDataValue adcrdac2;
            IDataValue adcrdDC;
            ClientConnectionMS.ParseEisReadings(pcks, out freq, out zreal, out zimag, out I_gain, out dcstat, out potential_range, out acstat, out starttime, out sampleratelin, out adcrdac, out adcrddc, out adcrdac2, out adcrdDC, false);

            // Only the DC potential and DC current from the packet go into the status, which is
            // marked as the equilibration phase.
            return new Status((VoltageReading)adcrdDC, adcrddc, default(CurrentReading), 0, 0, Status.EnumPretreatmentPhase.Equilibrating, ClientConnectionMS.Capabilities, null, double.NaN);
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            //TechniqueSpecific data
            double freq, zreal, zimag;
            CurrentRange I_gain;
            PotentialRange potential_range;
            ReadingStatus acstat = ReadingStatus.Unknown;
            ReadingStatus dcstat;
            double sampleratelin;
            double starttime;
            CurrentReading adcrddc;
            CurrentReading adcrdac;
            IDataValue adcrdac2;
            IDataValue adcrdDC;
            Complex Z;
            if (_receivingTDDvalues)
                ProcessTDData(pcks);
            else
            {
                ClientConnectionMS.ParseEisReadings(pcks, out freq, out zreal, out zimag, out I_gain, out dcstat, out potential_range, out acstat, out starttime, out sampleratelin, out adcrdac, out adcrddc, out adcrdac2, out adcrdDC, false);
                _tddSamplingRate = sampleratelin;
                // Period of one sine cycle in seconds: 100 Hz gives 0.01.
                _sineDuration = 1 / freq;
                // A packet without a start time (NaN) falls back to _startTime.
                var startTimeIteration = (double)(double.IsNaN(starttime) ? _startTime : starttime);
                _lastIterationStartTime = startTimeIteration;
                // The DC value is the setpoint _idcInRange in the applied range, not a measured
                // reading.
                _DC = new CurrentReading(_idcInRange, metaGstat.AppliedCurrentRange, dcstat, TimingStatus.Unknown);
                Z = new Complex(zreal, zimag);
                // Phase is converted from radians to degrees: zreal 100 and zimag -100 give -45.
                _currentEISdata.AddRow(_iFreq, startTimeIteration, _DC, freq, adcrddc, adcrdac, zreal, zimag, Z.Phase / Math.PI * 180, adcrdDC, adcrdac2);
                // Only a frequency scan advances the index; at a fixed frequency every row keeps
                // the same index.
                if (metaGstat.FreqType == enumFrequencyType.Scan)
                {
                    _iFreq++;
                }
            }
        }

        protected override bool PlottableFinished
        {
            get
            {
                switch (metaGstat.ScanType)
                {
                    case enumScanType.PGScan:
                        // The step count is absolute, not added to the last one: a fixed frequency
                        // uses the data set's point count, and a frequency scan uses its number of
                        // sub-scans.
                        AddCurrentStep(metaGstat.FreqType == enumFrequencyType.Fixed ? _currentEISdata.NPoints : _currentEISdata.GetSubScans().Count);
                        if (metaGstat.FreqType == enumFrequencyType.Scan)
                            _iFreq = 0;
                        return false; //Device-limited
                    case enumScanType.TimeScan:
                        if (metaGstat.FreqType == enumFrequencyType.Scan)
                            _iFreq = 0;
                        return false;  //Device-limited
                    default:
                    case enumScanType.Fixed:
                        return true;
                }
            }
        }

        /// <summary>
        /// Recomputes from BeginCurrent rather than adding to the last value, stepping toward
        /// EndCurrent: begin 1, end 0.5, step 0.1 and Step 2 give 1 - 0.2 = 0.8.
        /// </summary>
        void AddCurrentStep(int Step) => _idcInRange = metaGstat.BeginCurrent + Step * metaGstat.StepCurrent * (metaGstat.BeginCurrent > metaGstat.EndCurrent ? -1 : 1);


        ImpedimetricGstatMethod metaGstat;
        /// <summary>
        /// DC current setpoint for the current iteration, written into each row's DC column.
        /// </summary>
        protected float _idcInRange;
    }
}
