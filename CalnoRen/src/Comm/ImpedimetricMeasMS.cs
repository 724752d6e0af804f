/*
 * Tracks a running MethodScript impedance measurement and collects its results into one EISData
 * set. Initialisation builds that set from the method's scan type, frequency type and frequencies,
 * then sets its mux channel, OCP value and title. Each incoming packet set is handled as
 * time-domain data or parsed into one EIS row, stored with the current DC potential held in _edc.
 * Reading PlottableFinished moves to the next DC step or resets the frequency index, and
 * SetOcpPotential recomputes the DC potential.
 */
using System;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;

namespace CalnoRen.Comm
{
    ///
    /// Represents a running impedimetric measurement of the MethodScript type.
    /// 
    public class ImpedimetricMeasMS : ImpedimetricMeasBaseMS
    {
        protected ImpedimetricMethod _eisMethod;
        /// <summary>
        /// DC potential stored with each row; it starts at BeginPotential and is recomputed by
        /// UpdateDcPotential.
        /// </summary>
        protected float _edc;

        internal ImpedimetricMeasMS(ClientConnection conn, Method m, int nCurve, MeasType measType, Buffer buffer) : base(conn, m, nCurve, measType, buffer, false) { }
        internal ImpedimetricMeasMS(ClientConnection conn, Method m, int nCurve, MeasType measType, Buffer buffer, TaskBarrier barrier) : base(conn, m, nCurve, measType, false, buffer, barrier) { }

        protected override void TechniqueSpecificInit(int channel)
        {
            _eisMethod = Method as ImpedimetricMethod;
            _edc = _eisMethod?.BeginPotential ?? 0;
            enumScanType scanType = (enumScanType?)_eisMethod?.ScanType ?? enumScanType.PGScan;
            enumFrequencyType frequencyType = (enumFrequencyType?)_eisMethod?.FreqType ?? enumFrequencyType.Scan;
            _currentEISdata = new EISData(scanType, frequencyType, false, _eisMethod.Freqs);
            // Without multiplexing the default channel is kept; sequential mode uses
            // LastMuxChannel; any other mode uses the channel argument.
            _currentEISdata.MuxChannel = Method.MuxMethod == MuxMethod.None ? _currentEISdata.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
            // The OCP value is stored only when the method is versus OCP and a non-NaN potential
            // is available.
            if (_eisMethod.IsVersusOCP && !float.IsNaN(GetOcpPotential()))
                _currentEISdata.SetOcpValue(GetOcpPotential());
            string title = EISData.GenerateTitle(Method as ImpedimetricMethodBase);
            // The prefix shows LastMuxChannel as a 1-based number, so channel 0 is shown as 1.
            if (Method.MuxMethod != MuxMethod.None || channel != -1)
                title = string.Format(ResourceStrings.GetString(-932521270), LastMuxChannel + 1, title);
            _currentEISdata.Title = title;
        }

        internal override float GetOcpPotential()
        {
            return base.GetOcpPotential();
        }

        internal override void SetOcpPotential(float ocpPotential)
        {
            // After storing the new OCP, the DC potential is reset to step 0 so that an OCP offset
            // from OCPUseIndexedPar takes effect.
            _currentEISdata.SetOcpValue(ocpPotential);
            base.SetOcpPotential(ocpPotential);
            UpdateDcPotential(0);
        }

        protected override Status GetACEquilibrationStatus(string[] pcks)
        {
            ReadingStatus curReadingStatus = ReadingStatus.Unknown;
            ReadingStatus potReadingStatus = ReadingStatus.Unknown;
            // Only the potential value and AC reading go into the status; the current passed in is
            // a default reading.
            this.ClientConnectionMS.ParseEisReadings(pcks, out var _, out var _, out var _, out var _, out potReadingStatus, out var _, out curReadingStatus, out var _, out var _, out var dcurReading, out var acReading, out var zReading, out var potValue, false);
            return new Status((VoltageReading)potValue, acReading, default(CurrentReading), 0, 0.0, Status.EnumPretreatmentPhase.Equilibrating, ClientConnectionMS.Capabilities, null, double.NaN);
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            double freq;
            double acAmp;
            double acPhase;
            double time;
            double samplingRate;
            if (_receivingTDDvalues)
            {
                ProcessTDData(pcks);
            }
            else
            {
                ReadingStatus curStatus = ReadingStatus.Unknown;
                ReadingStatus potStatus = ReadingStatus.Unknown;
                ClientConnectionMS.ParseEisReadings(pcks, out freq, out acAmp, out acPhase, out var _, out curStatus, out var potRange, out potStatus, out time, out samplingRate, out var dcurReading, out var acReading, out var zReading, out var potValue, false);
                _tddSamplingRate = samplingRate;
                // One sine period in seconds, e.g. 1000 Hz gives 0.001 s.
                _sineDuration = 1.0 / freq;
                // A NaN device time falls back to the measurement start time.
                _lastIterationStartTime = (double.IsNaN(time) ? _startTime : time);
                _DC = new VoltageReading(_edc, potStatus, potRange, TimingStatus.Unknown);
                // Degrees from atan2(acPhase, acAmp), e.g. acAmp 1 and acPhase 1 give 45.
                double phase = new System.Numerics.Complex(acAmp, acPhase).Phase / Math.PI * 180.0;
                _currentEISdata.AddRow(_iFreq, _lastIterationStartTime, _DC, freq, acReading, dcurReading, acAmp, acPhase, phase, potValue, zReading);
                // In scan mode the index advances per row and is reset when the plottable ends.
                if (_eisMethod.FreqType == enumFrequencyType.Scan)
                    _iFreq++;
            }
        }

        /// <summary>
        /// The getter has side effects: for PGScan it moves _edc to the next step, and in scan
        /// frequency mode it resets _iFreq before the next plottable.
        /// </summary>
        protected override bool PlottableFinished
        {
            get
            {
                switch (_eisMethod.ScanType)
                {
                    case enumScanType.PGScan:
                        // The next step index is the number of sub-scans in scan mode,
                        // or the number of rows collected so far otherwise.
                        UpdateDcPotential(_eisMethod.FreqType == enumFrequencyType.Scan ? _currentEISdata.GetSubScans().Count : _currentEISdata.NPoints);
                        if (_eisMethod.FreqType == enumFrequencyType.Scan)
                            _iFreq = 0;
                        return false;
                    case enumScanType.TimeScan:
                        if (_eisMethod.FreqType == enumFrequencyType.Scan)
                            _iFreq = 0;
                        return false;
                    default:
                        // Only PGScan and TimeScan keep the plottable open; every other scan type
                        // ends it.
                        return true;
                }
            }
        }

        private void UpdateDcPotential(int stepIndex)
        {
            // Begin and end each get the OCP added when their indexed parameter is versus OCP.
            float num = _eisMethod.OCPUseIndexedPar(0) ? _eisMethod.BeginPotential + GetOcpPotential() : _eisMethod.BeginPotential;
            float num2 = _eisMethod.OCPUseIndexedPar(1) ? _eisMethod.EndPotential + GetOcpPotential() : _eisMethod.EndPotential;
            // Steps toward the end potential, e.g. begin 0.1, end -0.2, step 0.05 and stepIndex 2
            // give 0.1 - 2 × 0.05 = 0.0.
            _edc = num + (float)stepIndex * _eisMethod.StepPotential * ((num > num2) ? (-1) : 1);
        }
    }
}
