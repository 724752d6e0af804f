/*
 * Runs an impedance spectroscopy measurement on top of the shared impedimetric base. It picks the
 * DC begin and end potentials, which can be relative to the open circuit potential, and moves
 * through frequencies and potential steps between sine iterations. It decides when a run ends for
 * each scan type and chooses the current range and gain for each iteration. The synchronous and
 * asynchronous paths mirror each other, and the async OCP handler holds the connection semaphore.
 * The shared state includes _iterationMethod, _iFreq, _dir, _pgStart and LastMuxChannel. _dir must
 * be set in InitTechniqueSpecific before InitNextIteration and CheckFinished read it.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques.Impedance;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Implements ImpedimetricMeasurementBase used for Electrochemical Impedance Spectroscopy (EIS) type measurements.
    /// </summary>
    public class ImpedimetricMeasurement : ImpedimetricMeasurementBase
    {
        public ImpedimetricMeasurement(ClientConnection conn, Method method, int muxChannel, MeasType measType) : base(conn, method, muxChannel, measType)
        {
        }

        internal ImpedimetricMeasurement(ClientConnection conn, Method method, int muxChannel, MeasType measType, TaskBarrier taskBarrier) : base(conn, method, muxChannel, measType, taskBarrier)
        {
        }


        private ImpedimetricMethod I
        {
            [DebuggerStepThrough]
            get => Method as ImpedimetricMethod;
        }

        protected override void InitTechniqueSpecific()
        {
            var oirm = _iterationMethod as ImpedimetricIterationMethod;

            // An OCP-based potential is used only when versus-OCP is on, its indexed parameter (0
            // for begin, 1 for end) is enabled and the stored value is not NaN; otherwise the
            // plain method potential is used.
            oirm.BeginPotential = I.IsVersusOCP && I.OCPUseIndexedPar(0) && !float.IsNaN(I.VersusOCPPotential) ? I.VersusOCPPotential : I.BeginPotential;
            oirm.AuxPotential = I.IsVersusOCP && I.OCPUseIndexedPar(1) && !float.IsNaN(I.VersusOCPEndPotential) ? I.VersusOCPEndPotential : I.EndPotential;
            // Example for the direction set below: begin 0.2 and aux -0.5 give _dir = -1, so
            // potential steps go downward.
            oirm.MdacAmplitude = I.Eac;

            // Direction comes from the potentials chosen above, which may be OCP-based.
            _dir = oirm.BeginPotential <= oirm.AuxPotential ? 1 : -1;
        }

        protected override CurrentRange StartingCR => I.Ranging.MaximumCurrentRange;

        /// <summary>
        /// Handles the end of the OCP phase: on success the potentials are chosen again now that
        /// the reference is known, otherwise the measurement is ended.
        /// </summary>
        protected override void VsOCP_VersusOCPEnded(object sender, VersusOCPResult vsOCPResult) => Conn.Run(() =>
        {
            if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
            {

                // The measured OCP becomes the reference value before the potentials are
                // recomputed.
                SetReferenceValue(vsOCPResult.OCP);

                var oirm = _iterationMethod as ImpedimetricIterationMethod;

                // Unlike InitTechniqueSpecific, this does not test IsVersusOCP; only the indexed
                // flag and NaN decide.
                oirm.BeginPotential = I.OCPUseIndexedPar(0) && !float.IsNaN(I.VersusOCPPotential) ? I.VersusOCPPotential : I.BeginPotential;
                oirm.AuxPotential = I.OCPUseIndexedPar(1) && !float.IsNaN(I.VersusOCPEndPotential) ? I.VersusOCPEndPotential : I.EndPotential;

                StartMeasurement(true, true);
            }
            else
            {
                OnMeasurementEnded();
            }
            // The OCP helper is disposed and cleared on both branches, after the measurement has
            // been started or ended.
            VsOCP.Dispose();
            VsOCP = null;
        });

        protected override async Task VsOCP_VersusOCPEndedAsync(object sender, VersusOCPResult vsOCPResult)
        {
            // The whole sequence of setting the reference, choosing potentials and starting runs
            // under the connection semaphore, which the finally block releases even if a step
            // throws.
            await Conn.Semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
                {
                    SetReferenceValue(vsOCPResult.OCP);

                    var oirm = _iterationMethod as ImpedimetricIterationMethod;

                    oirm.BeginPotential = I.OCPUseIndexedPar(0) && !float.IsNaN(I.VersusOCPPotential) ? I.VersusOCPPotential : I.BeginPotential;
                    oirm.AuxPotential = I.OCPUseIndexedPar(1) && !float.IsNaN(I.VersusOCPEndPotential) ? I.VersusOCPEndPotential : I.EndPotential;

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

        /// <summary>
        /// Sets the iteration's Potential directly, without the OCP or direction logic.
        /// </summary>
        internal void SetIterationPotential(float potential) => _iterationMethod.Potential = potential;

        /// <summary>
        /// Only acts when the sine result is NotFinished. Example with nFrequencies = 3 and
        /// sequential mux: _iFreq goes 2 to 3 and equals nFrequencies, so it wraps to 0, the range
        /// goes back to maximum, the PGA gain goes to 0 and, for PGScan, BeginPotential moves by
        /// StepPotential * _dir.
        /// </summary>
        protected override void InitNextIteration(enumNewSineResult res)
        {
            if (res == enumNewSineResult.NotFinished)
            {
                if (I.FreqType == enumFrequencyType.Scan)
                {
                    if (I.MuxMethod == MuxMethod.Alternatingly)
                    {
                        // In alternating mode the frequency index only advances after channel 0,
                        // so every channel is measured at the same frequency.
                        if (LastMuxChannel == 0)
                            _iFreq++;
                    }
                    else
                    {
                        _iFreq++;
                    }

                    _needPretreatment = I.PretreatEachFreqMeas;
                    // In alternating mode _iFreq == 0 also takes the reset path, so range and gain
                    // are reset again.
                    if (_iFreq == I.nFrequencies || (_iFreq == 0 && I.MuxMethod == MuxMethod.Alternatingly))
                    {
                        _iFreq = 0;
                        ActualCR = StartingCR;
                        _iterationMethod.PGAgain = 0;

                        if (I.ScanType == enumScanType.PGScan)
                        {
                            _iterationMethod.BeginPotential += I.StepPotential * _dir;
                            _needPretreatment = I.PretreatEachScan;
                        }
                    }
                    else
                    {
                        // Later frequencies in the same scan skip equilibration; CheckFinished
                        // restores EquilibrationTime for PGScan.
                        _iterationMethod.EquilibrationTime = 0;
                    }
                }
                else
                {
                    if (I.ScanType == enumScanType.PGScan)
                    {
                        _iterationMethod.BeginPotential += I.StepPotential * _dir;
                    }
                    _needPretreatment = I.PretreatEachScan;
                }
            }
        }

        /// <summary>
        /// Returns true only in sequential mux mode when another channel is selected (-1 is treated
        /// as none left). In that case it starts a fresh measurement on that channel. Alternating
        /// mode always returns false here.
        /// </summary>
        protected override bool SetNextMUXChannel()
        {
            LastMuxChannel = I.GetNextSelectedMuxChannel(LastMuxChannel);

            if ((I.MuxMethod == MuxMethod.Sequentially) && (LastMuxChannel != -1))
            {
                // Each new channel gets new EISData, the NotStarted state and forced pretreatment.
                _currentEISdata = new EISData(I, Conn.AuxInputSelected.Name, Conn.AuxInputSelected.Unit);
                CurrentState = State.NotStarted;
                _needPretreatment = true;

                Conn.WriteMessage(StringTable.GetString(-932519240));
                // Waits up to 1000 for a '*' packet after the command.
                Conn.ReadPacketWithTimeout('*', 0, 1000, true, null);   // empty response expected

                if (I.ScanType == enumScanType.PGScan)
                {
                    // PGScan restarts its potential from the begin value for the new channel,
                    // using the same OCP rule as InitTechniqueSpecific.
                    _iterationMethod.BeginPotential = I.IsVersusOCP && I.OCPUseIndexedPar(0) && !float.IsNaN(I.VersusOCPPotential) ? I.VersusOCPPotential : I.BeginPotential;
                }

                //Also move the clock
                if (I.MuxNoTimeResetForNextChannel) TimeOffset += GetActualRunTime();
                // TimeOffset is updated before switching channels; when
                // MuxNoTimeResetForNextChannel is set it adds the elapsed run time, so the next
                // channel's time axis continues.
                Conn.SetMuxChannel(LastMuxChannel);

                StartMeasurement(false, false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Async mirror of SetNextMUXChannel, with the same order of steps.
        /// </summary>
        protected override async Task<bool> SetNextMUXChannelAsync()
        {
            LastMuxChannel = I.GetNextSelectedMuxChannel(LastMuxChannel);

            if ((I.MuxMethod == MuxMethod.Sequentially) && (LastMuxChannel != -1))
            {
                _currentEISdata = new EISData(I, Conn.AuxInputSelected.Name, Conn.AuxInputSelected.Unit);
                CurrentState = State.NotStarted;
                _needPretreatment = true;

                await Conn.WriteMessageAsync(StringTable.GetString(-932519240)).ConfigureAwait(false);
                await Conn.ReadPacketWithTimeoutAsync('*', 0, 1000, true, null).ConfigureAwait(false);   // empty response expected

                if (I.ScanType == enumScanType.PGScan)
                {
                    _iterationMethod.BeginPotential = I.IsVersusOCP && I.OCPUseIndexedPar(0) && !float.IsNaN(I.VersusOCPPotential) ? I.VersusOCPPotential : I.BeginPotential;
                }

                //Also move the clock
                if (I.MuxNoTimeResetForNextChannel) TimeOffset += GetActualRunTime();
                await Conn.SetMuxChannelAsync(LastMuxChannel).ConfigureAwait(false);

                await StartMeasurementAsync(false, false).ConfigureAwait(false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Backing field for PGStart; CheckFinished compares it with AuxPotential.
        /// </summary>
        private float _pgStart;
        protected override float PGStart
        {
            [DebuggerStepThrough]
            get => _pgStart;
            [DebuggerStepThrough]
            set => _pgStart = value;
        }

        /// <summary>
        /// PGScan ends once _pgStart reaches AuxPotential, in the direction of _dir and within a
        /// 0.0001 tolerance (e.g. _dir = 1, _pgStart 0.5 and aux 0.5 give 0.5001 &gt; 0.5, so it is
        /// finished). With a frequency scan it also has to be on the last index, nFrequencies - 1.
        /// </summary>
        protected override void CheckFinished(ref bool finished)
        {
            switch (I.ScanType)
            {
                case enumScanType.PGScan:
                    _iterationMethod.EquilibrationTime = I.EquilibrationTime;
                    finished = _dir == 1 ? _pgStart + 0.0001 > (_iterationMethod as ImpedimetricIterationMethod).AuxPotential : _pgStart - 0.0001 < (_iterationMethod as ImpedimetricIterationMethod).AuxPotential;
                    if (I.FreqType == enumFrequencyType.Scan)
                        finished = finished && _iFreq == (I.nFrequencies - 1);
                    break;

                case enumScanType.TimeScan:
                    // In alternating mode, channels other than 0 copy the finished flag that
                    // channel 0 last stored, so all channels stop together.
                    if (I.MuxMethod == MuxMethod.Alternatingly && LastMuxChannel != 0)
                    {
                        finished = _firstAlternatingScanFinished;
                    }
                    else
                    {
                        // For a time scan, the run ends once the series start time passes RunTime.
                        finished = _seriesStartTime > I.RunTime;
                        if (I.FreqType == enumFrequencyType.Scan)
                            finished = finished && _iFreq == (I.nFrequencies - 1);

                        if (I.MuxMethod == MuxMethod.Alternatingly)
                        {
                            _firstAlternatingScanFinished = finished;
                        }
                    }
                    break;
                case enumScanType.Fixed: // Fixed run will end when all scan frequencies are done
                    {
                        if (I.FreqType == enumFrequencyType.Scan)
                        finished = _iFreq == (I.nFrequencies - 1);
                        else
                        finished = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The begin potential of the given iteration method is used as the PG start value.
        /// </summary>
        protected override float GetPGStart(ImpedimetricIterationMethodBase method) => (method as ImpedimetricIterationMethod).BeginPotential;

        /// <summary>
        /// First autoranges at the current frequency, but only on the first scan of a series. If
        /// that changed neither range nor gain, it autoranges for the next frequency instead. orgCR
        /// returns the range byte from before any change, and the result tells whether range or
        /// gain changed.
        /// </summary>
        protected override bool AutoRange(SineCurve sineI, int idcDigital, bool firstScanOfSeries, out sbyte orgCR)
        {
            bool done = false;
            float f;
            string strWarning = string.Empty;
            bool rangingUsed = false;
            orgCR = ActualCR.CRbyte;
            byte tmpPGAgain = _iterationMethod.PGAgain, orgPGAgain = tmpPGAgain;

            f = I.FreqType == enumFrequencyType.Fixed ? I.FixedFrequency : (float)I.Freqs[_iFreq];   // current frequency
            if (firstScanOfSeries)
            {
                AutoRanging(sineI, f, ref tmpPGAgain, idcDigital, out done, out strWarning);

                // autoranging changed something? (if nothing changed: continue doing normal autoranging)
                rangingUsed = ActualCR.CRbyte != orgCR || tmpPGAgain != orgPGAgain;
            }

            if (!rangingUsed)
            {
                // check next freq
                if (I.FreqType == enumFrequencyType.Scan)
                    f = ((_iFreq + 1) == I.Freqs.Count) ? (float)I.Freqs[0] : (float)I.Freqs[_iFreq + 1];
                else
                    f = I.FixedFrequency;

                AutoRanging(sineI, f, ref tmpPGAgain, idcDigital, out done, out strWarning);

                // In this second pass a change counts only if AutoRanging reports done.
                rangingUsed = done && (ActualCR.CRbyte != orgCR || tmpPGAgain != orgPGAgain);
            }

            // Only the warning from the last AutoRanging call is raised.
            if (!string.IsNullOrEmpty(strWarning)) Conn.RaiseMessage(strWarning);

            // Gain and offset are stored only when they are not overridden on the iteration
            // method.
            if (!_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAgain)) _iterationMethod.PGAgain = tmpPGAgain;
            if (!_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAoffset)) _iterationMethod.PGAoffset = idcDigital;

            return rangingUsed;
        }


        /// <summary>
        /// A DC value is returned as a voltage reading whose status is always OK.
        /// </summary>
        protected override IDataValue GetDCEi(double value) => (IDataValue)new VoltageReading(value, ReadingStatus.OK);

    }
}
