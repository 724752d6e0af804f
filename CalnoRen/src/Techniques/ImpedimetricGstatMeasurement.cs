using System;
using CalnoRen.Data;
using CalnoRen.Comm;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using CalnoRen.Techniques.Impedance;
using CalnoRen.Plottables;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Linq;

namespace CalnoRen.Techniques
{
    /// <summary>
    ///    Measurements to perform impedance measurements using galvanostat excitation. Inherits from ImpedimetricMeasurementBase
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class ImpedimetricGstatMeasurement : ImpedimetricMeasurementBase
    {
        public ImpedimetricGstatMeasurement(ClientConnection conn, Method method, int muxChannel, MeasType measType) : base(conn, method, muxChannel, measType)
        {
        }

        internal ImpedimetricGstatMeasurement(ClientConnection conn, Method method, int muxChannel, MeasType measType, TaskBarrier taskBarrier) : base(conn, method, muxChannel, measType, taskBarrier)
        {
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float pgstart;

        /// <summary>
        /// Get the impedance method from the generic method
        /// </summary>
        private ImpedimetricGstatMethod getMethod()
        {
            return (ImpedimetricGstatMethod)Method;
        }

        protected override void InitTechniqueSpecific()
        {
            // The 'as' cast yields null for any other iteration-method type, so the assignments
            // below require _iterationMethod to be an ImpedimetricGstatIterationMethod and fail
            // otherwise.
            ImpedimetricGstatIterationMethod IGstatIterMethod = _iterationMethod as ImpedimetricGstatIterationMethod;
            IGstatIterMethod.GEquilibrationTime = getMethod().GEquilibrationTime;
            IGstatIterMethod.outputCurrentAmplitude = getMethod().Iac;
            IGstatIterMethod.AppliedCurrentRange = getMethod().AppliedCurrentRange;
            IGstatIterMethod.BeginCurrent = getMethod().BeginCurrent;
            IGstatIterMethod.EndCurrent = getMethod().EndCurrent;
            // Scan direction for the current steps: BeginCurrent 1.0 and EndCurrent 0.2 give -1
            // (descending); equal or rising values give +1.
            this._dir = getMethod().BeginCurrent > getMethod().EndCurrent ? -1 : 1;
        }

        // The applied current needs no potentials from the OCP step: the measurement starts with
        // the OCP as its reference value, or ends when the OCP step was aborted.
        protected override void VsOCP_VersusOCPEnded(object sender, VersusOCPResult vsOCPResult) => Conn.Run(() =>
        {
            if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
            {
                SetReferenceValue(vsOCPResult.OCP);
                StartMeasurement(true, true);
            }
            else
            {
                OnMeasurementEnded();
            }
            // The OCP helper is disposed and cleared in both branches, only after the measurement
            // has been started or ended.
            VsOCP.Dispose();
            VsOCP = null;
        });

        protected override async Task VsOCP_VersusOCPEndedAsync(object sender, VersusOCPResult vsOCPResult)
        {
            // The semaphore is held across the whole handler, including the start of the
            // measurement, and the finally block releases it even when starting or ending throws.
            await Conn.Semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
                {
                    SetReferenceValue(vsOCPResult.OCP);
                    await StartMeasurementAsync(true, true).ConfigureAwait(false);
                }
                else
                {
                    await OnMeasurementEndedAsync().ConfigureAwait(false);
                }
                VsOCP.Dispose();
                VsOCP = null;
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        protected override CurrentRange StartingCR
        {
            // Galvanostat measurements have a fixed current range; InitNextIteration restores
            // ActualCR to this value whenever a frequency scan wraps around.
            get { return getMethod().AppliedCurrentRange; }
        }

        /// <summary>
        /// Nothing is prepared when the result is anything but NotFinished.
        /// </summary>
        protected override void InitNextIteration(enumNewSineResult res)
        {
            if (res == enumNewSineResult.NotFinished)
            {
                if (getMethod().FreqType == enumFrequencyType.Scan)
                {
                    if (getMethod().MuxMethod == MuxMethod.Alternatingly)
                    {
                        // With alternating multiplexing, the frequency index only advances on
                        // iterations where LastMuxChannel is 0.
                        if (LastMuxChannel == 0)
                        {
                            _iFreq++;
                        }
                    }
                    else
                    {
                        _iFreq++;
                    }
                    _needPretreatment = getMethod().PretreatEachFreqMeas;
                    // Wrap example with nFrequencies 5: _iFreq goes 4 to 5, is reset to 0 and the
                    // next current step begins; otherwise the next frequency of the same scan
                    // follows with the equilibration time set to 0, which CheckFinished restores
                    // for PGScan.
                    if ((_iFreq == getMethod().nFrequencies) ||
                        (_iFreq == 0 && getMethod().MuxMethod == MuxMethod.Alternatingly))
                    {
                        _iFreq = 0;
                        ActualCR = StartingCR;
                        this._iterationMethod.PGAgain = 0;

                        if (getMethod().ScanType == enumScanType.PGScan)
                        {
                            // Steps the applied DC current once per completed frequency scan;
                            // BeginCurrent 1.0, StepCurrent 0.2 and _dir -1 give 0.8.
                            this._iterationMethod.BeginCurrent += getMethod().StepCurrent * this._dir;
                            _needPretreatment = getMethod().PretreatEachScan;
                        }
                    }
                    else
                    {
                        (_iterationMethod as ImpedimetricGstatIterationMethod).GEquilibrationTime = 0;
                    }
                }
                else
                {
                    // With a single frequency, every unfinished iteration is one scan, so a PGScan
                    // steps the current each time.
                    if (getMethod().ScanType == enumScanType.PGScan)
                        this._iterationMethod.BeginCurrent += getMethod().StepCurrent * this._dir;
                    _needPretreatment = getMethod().PretreatEachScan;
                }
            }
        }

        protected override bool SetNextMUXChannel()
        {
            // A result of -1 means no further channel is selected; SetNextMUXChannel then returns
            // false and nothing is started.
            LastMuxChannel = getMethod().GetNextSelectedMuxChannel(LastMuxChannel);
            if (getMethod().MuxMethod == MuxMethod.Alternatingly && LastMuxChannel != -1)
            {
                // Each channel gets its own EISData set and is pretreated again before it is
                // measured.
                _currentEISdata = new EISData(getMethod(), this.Conn.AuxInputSelected.Name, this.Conn.AuxInputSelected.Unit);
                this.CurrentState = CustomMeasurement.State.NotStarted;
                _needPretreatment = true;
                // The instrument's reply packet is read, with a timeout argument of 1000, before
                // the channel is switched and the measurement restarted.
                Conn.WriteMessage("Z");
                Conn.ReadPacketWithTimeout('*', 0, 1000L, true, null);
                if (getMethod().ScanType == enumScanType.PGScan)
                {
                    // Every channel starts the current scan from the method's BeginCurrent rather
                    // than from the value reached on the previous channel.
                    _iterationMethod.BeginCurrent = getMethod().BeginCurrent;
                }
                if (getMethod().MuxNoTimeResetForNextChannel)
                    TimeOffset += GetActualRunTime();
                this.Conn.SetMuxChannel(LastMuxChannel);
                this.StartMeasurement(false, false);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override async Task<bool> SetNextMUXChannelAsync()
        {
            // Async counterpart of SetNextMUXChannel with the same steps in the same order.
            LastMuxChannel = getMethod().GetNextSelectedMuxChannel(LastMuxChannel);
            if (getMethod().MuxMethod == MuxMethod.Alternatingly && LastMuxChannel != -1)
            {
                _currentEISdata = new EISData(getMethod(), this.Conn.AuxInputSelected.Name, this.Conn.AuxInputSelected.Unit);
                this.CurrentState = CustomMeasurement.State.NotStarted;
                _needPretreatment = true;
                await Conn.WriteMessageAsync("Z");
                await Conn.ReadPacketWithTimeoutAsync('*', 0, 1000L, true, null);
                if (getMethod().ScanType == enumScanType.PGScan)
                {
                    _iterationMethod.BeginCurrent = getMethod().BeginCurrent;
                }
                if (getMethod().MuxNoTimeResetForNextChannel)
                    TimeOffset += GetActualRunTime();
                await this.Conn.SetMuxChannelAsync(LastMuxChannel);
                await this.StartMeasurementAsync(false, false);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override float PGStart
        {
            // Backing value read by CheckFinished to decide when the applied current has passed
            // EndCurrent.
            get { return pgstart; }
            set { pgstart = value; }
        }

        protected override float GetPGStart(ImpedimetricIterationMethodBase method)
        {
            // Returns null-dereference failure unless method is an
            // ImpedimetricGstatIterationMethod; the start value is the current iteration's
            // BeginCurrent.
            var bc = (method as ImpedimetricGstatIterationMethod).BeginCurrent;

            return bc;
        }

        protected override bool AutoRange(SineCurve sineI, int idcDigital, bool firstScanOfSeries, out sbyte orgCR)
        {
            // Auto-ranging is disabled: the reported range is always the applied current range,
            // and false is returned.
            orgCR = getMethod().AppliedCurrentRange.CRbyte;
            return false;
        }

        protected override void CheckFinished(ref bool finished)
        {
            switch (getMethod().ScanType)
            {
                // Also resets the equilibration time that InitNextIteration zeroed within a
                // frequency scan.
                case enumScanType.PGScan:
                    {
                        ((ImpedimetricGstatIterationMethod)_iterationMethod).GEquilibrationTime = getMethod().GEquilibrationTime;

                        // A 1E-4 tolerance absorbs float error in the stepped current: with _dir
                        // 1, EndCurrent 1.0 and pgstart 0.99995, 0.99995 + 0.0001 > 1.0, so the
                        // scan counts as finished.
                        finished = _dir == 1 ? pgstart + 1E-4 > (_iterationMethod as ImpedimetricGstatIterationMethod).EndCurrent :
                            pgstart - 1E-4 < (_iterationMethod as ImpedimetricGstatIterationMethod).EndCurrent;
                        if (getMethod().FreqType == enumFrequencyType.Scan)
                        {
                            // With a frequency scan, finishing also requires the last frequency
                            // index, nFrequencies - 1.
                            finished = finished && _iFreq == getMethod().nFrequencies - 1;
                        }
                    }
                    break;

                case enumScanType.TimeScan:
                    {
                        // In alternating multiplexing, channels other than 0 take over the
                        // decision made on channel 0, so all channels stop after the same series.
                        if (getMethod().MuxMethod == MuxMethod.Alternatingly && LastMuxChannel != 0)
                        {
                            finished = _firstAlternatingScanFinished;
                        }
                        else
                        {
                            // A time scan ends once a series starts after RunTime has elapsed.
                            finished = _seriesStartTime > getMethod().RunTime;
                            if (getMethod().FreqType == enumFrequencyType.Scan)
                            {
                                finished = finished && _iFreq == getMethod().nFrequencies - 1;
                            }
                            if (getMethod().MuxMethod == MuxMethod.Alternatingly)
                            {
                                // Stores channel 0's decision for the other channels to reuse.
                                _firstAlternatingScanFinished = finished;
                            }
                        }
                    }
                    break;

                case enumScanType.Fixed:
                    {
                        if (getMethod().FreqType == enumFrequencyType.Scan)
                        {
                            // A fixed scan measures one series: it ends at the last frequency, or
                            // after the single frequency.
                            finished = _iFreq == getMethod().nFrequencies - 1;
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    break;
            }
        }

        protected override IDataValue GetDCEi(double value)
        {
            // The DC current is reported in the applied range with status OK and unknown timing.
            return new CurrentReading(value, getMethod().AppliedCurrentRange, CalnoRen.Comm.ReadingStatus.OK, TimingStatus.Unknown);
        }
    }
}
