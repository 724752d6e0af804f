/*
 * Runs impedance measurements over a ClientConnection, with sync and async versions of each step
 * that match apart from the order of the parsing cases. The constructors pick the starting mux
 * channel and call Init, which records it and runs the technique-specific setup. While
 * equilibration is active, status packets are parsed until a non-status packet ends the phase.
 * During EIS, DUALEIS or GEIS loops, time-domain samples are collected into three shared arrays;
 * at loop end they become sine curves published through events. When the measurement ends, OCP is
 * stamped onto the arrays, the mux and cell are set for standby, and every EIS data object and
 * private curve is finished.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public abstract class ImpedimetricMeasBaseMS : CommMeasurementMS, IImpedimetricMeasurement
    {
        internal ImpedimetricMeasBaseMS(ClientConnection conn, Method meth, int channel, MeasType mType, Buffer mesBuff, bool needsProcessing) : base(conn, meth, channel, mType, mesBuff, false)
        {
            // Sequential mux starts on the selected channel after LastMuxChannel. None and
            // Alternatingly use the given channel. Any other MuxMethod value leaves Init uncalled
            // here.
            switch (base.Method.MuxMethod)
            {
                case MuxMethod.Sequentially:
                    //go to the first selected mux channel to start the measurement; don't capture the exception, the error might not be recoverable.
                    this.Init(base.Method, this.Method.GetNextSelectedMuxChannel(LastMuxChannel), true);
                    break;
                case MuxMethod.None:
                case MuxMethod.Alternatingly:
                    this.Init(base.Method, channel, true);
                    break;
            }
        }

        internal ImpedimetricMeasBaseMS(ClientConnection conn, Method meth, int channel, MeasType mType, bool init, Buffer mesBuff, TaskBarrier barrier) : base(conn, meth, channel, mType, false, mesBuff, barrier)
        {
            // Same channel choice as the other constructor. The init argument is not used in this
            // body.
            switch (base.Method.MuxMethod)
            {
                case MuxMethod.Sequentially:
                    //go to the first selected mux channel to start the measurement; don't capture the exception, the error might not be recoverable.
                    this.Init(base.Method, this.Method.GetNextSelectedMuxChannel(LastMuxChannel), true);
                    break;
                case MuxMethod.None:
                case MuxMethod.Alternatingly:
                    this.Init(base.Method, channel, true);
                    break;
            }
        }

        /// <summary>
        /// LastMuxChannel is stored before the technique-specific setup runs, so that setup and
        /// later channel lookups see the channel now in use.
        /// </summary>
        protected override void Init(Method method, int muxChannel, bool isAsync)
        {
            LastMuxChannel = muxChannel;
            TechniqueSpecificInit(muxChannel);
        }

        /// <summary>
        /// Backs DataSet and GetTechniqueSpecificArrays, so it must be set before either is read.
        /// </summary>
        protected EISData _currentEISdata;
        /// <summary>
        /// GenericLoopEnded reads _iFreq - 1 as the index of the frequency whose sine samples just
        /// arrived.
        /// </summary>
        protected int _iFreq;
        /// <summary>
        /// Samples per second for time-domain data. ProcessTDData divides the sample count by it to
        /// get each sample's time.
        /// </summary>
        protected double _tddSamplingRate;
        protected double _sineDuration;

        /// <summary>
        /// This is null when Method is not an ImpedimetricMethodBase. GenericLoopEnded and
        /// SetSineCurveVsXProperties dereference it without a check.
        /// </summary>
        private CalnoRen.Techniques.ImpedimetricMethodBase ImpedimetricMethodBase => Method as ImpedimetricMethodBase;

        /// <summary>
        /// Receives the ';'-separated fields of a 'P' packet, with empty entries removed, and turns
        /// them into the status that gets raised.
        /// </summary>
        abstract protected Status GetACEquilibrationStatus(string[] pcks);

        protected override void ParseDataUntillEndOfPreMeasurementState()
        {
            // The packet loop runs only while equilibrating on a device that reports AC
            // equilibration support; every other state goes to the base parser. The loop stops the
            // first time ParseDataPreMeasurement returns false.
            if (_activePreMeasurementState == PreMeasurementStates.Equilibrating && ClientConnectionMS.Capabilities.SupportsImpedimetricACEquilibration)
            {
                while (ParseDataPreMeasurement());
            }
            else
            {
                base.ParseDataUntillEndOfPreMeasurementState();
            }
        }

        protected override async Task ParseDataUntillEndOfPreMeasurementStateAsync()
        {
            if (_activePreMeasurementState == PreMeasurementStates.Equilibrating && ClientConnectionMS.Capabilities.SupportsImpedimetricACEquilibration)
            {
                while (await ParseDataPreMeasurementAsync());
            }
            else
            {
                await base.ParseDataUntillEndOfPreMeasurementStateAsync();
            }
        }

        //return false when finished
        private bool ParseDataPreMeasurement()
        {
            // Peek returns -1 when nothing is buffered, which ends the loop. An unknown leading
            // character also returns false and is left unread.
            int pk = _measBuff.Peek();
            if (pk != -1)
            {
                switch (pk)
                {
                    case '*':
                        {
                            _activeTechnique = null;
                            // A '*' line ends the script loop. The active technique is cleared
                            // before the loop-ended handler runs.
                            Conn.ReadResponseWithTimeout('*', '\n', 500, true, _measBuff, true);
                            ClientConnectionMS_ScriptLoopEnded(Conn, EventArgs.Empty);
                            return false;
                        }
                    case 'H':
                    case 'h':
                        {
                            Conn.ReadResponseWithTimeout((char)pk, '\n', 500, true, _measBuff, true);
                            return false;
                        }
                    case '!':
                        {
                            System.Threading.Thread.Sleep(55);
                            // A '!' line counts as a normal end only when this measurement was
                            // aborted and the text contains "aborted", in any case. Any other '!'
                            // line throws.
                            string rcvdtstring = Conn.ReadResponseWithTimeout('!', '\n', 500, true, _measBuff, true);
                            if (Aborted && rcvdtstring.ToLowerInvariant().Contains("aborted"))
                                return false;
                            throw new Exception("Error while sending abort to measurement:" + rcvdtstring);
                        }
                    case 'P':
                        {
                            // A non-empty 'P' packet is the only case that returns true, so
                            // equilibration parsing continues only while status packets keep
                            // arriving.
                            var respstr = Conn.ReadDeviceInfo(_measBuff);
                            if (!String.IsNullOrEmpty(respstr))
                            {
                                Status status = GetACEquilibrationStatus(respstr.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                ClientConnectionMS.RaiseStatus(new StatusEventArgs(status));
                                return true;
                            }
                            return false;
                        }
                    case 'Z':
                        {
                            // A 'Z' line is consumed before the script-aborted handler is called.
                            Conn.ReadResponseWithTimeout('Z', '\n', 500, true, _measBuff, true);
                            ClientConnectionMS_ScriptAborted(Conn, EventArgs.Empty);
                            return false;
                        }
                    case 'Y': //replay yes to save settings
                        {
                            Conn.ReadResponseWithTimeout('Y', '\n', 500, true, _measBuff, true);
                            return false;
                        }
                }
            }
            return false;
        }

        private async Task<bool> ParseDataPreMeasurementAsync()
        {
            //first check which message is in the buffer
            int currenttype = await _measBuff.PeekAsync();
            if (currenttype != -1)
            {
                switch (currenttype)
                {
                    case '*':
                        {
                            _activeTechnique = null;
                            await Conn.ReadResponseWithTimeoutAsync('*', '\n', 500, true, _measBuff, true);
                            await ClientConnectionMS_ScriptLoopEndedAsync(Conn, EventArgs.Empty);
                            return false;
                        }
                    case '!':
                        {
                            // This blocks the calling thread for 55 ms even inside the async path.
                            System.Threading.Thread.Sleep(55);
                            string rcvdtstring = await Conn.ReadResponseWithTimeoutAsync('!', '\n', 500, true, _measBuff, true);
                            if (Aborted && rcvdtstring.ToLowerInvariant().Contains("aborted"))
                                return false;
                            throw new Exception("Error while sending abort to measurement:" + rcvdtstring);
                        }
                    case 'P':
                        {
                            string rcvdtstring = await Conn.ReadDeviceInfoAsync(_measBuff);
                            if (!String.IsNullOrEmpty(rcvdtstring))
                            {
                                Status status = GetACEquilibrationStatus(rcvdtstring.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                await ClientConnectionMS.RaiseStatusAsync(new StatusEventArgs(status));
                                return true;
                            }
                            return false;
                        }
                    case 'Z':
                        {
                            await Conn.ReadResponseWithTimeoutAsync('Z', '\n', 500, true, _measBuff, true);
                            await ClientConnectionMS_ScriptAbortedAsync(Conn, EventArgs.Empty);
                            return false;
                        }
                    case 'Y': //replay yes to save settings
                        {
                            await Conn.ReadResponseWithTimeoutAsync('Y', '\n', 500, true, _measBuff, true);
                            return false;
                        }
                    case 'H':
                    case 'h':
                        {
                            await Conn.ReadResponseWithTimeoutAsync((char)currenttype, '\n', 500, true, _measBuff, true);
                            return false;
                        }
                }
            }

            return false;
        }

        protected override void StartMeasurement(bool init, bool OCPDetermined)
        {
            // The condition reduces to !IsVersusOCP || OCPDetermined. A measurement versus OCP
            // registers its EIS data only once OCP is known.
            if (!Method.IsVersusOCP || (Method.IsVersusOCP && OCPDetermined))
                AddEISdata(_currentEISdata, false);
            base.StartMeasurement(init, OCPDetermined);
        }

        /// <summary>
        /// Lets subclasses start the base measurement without registering _currentEISdata.
        /// </summary>
        protected void StartMeasurementBase(bool init, bool OCPDetermined)
        {
            base.StartMeasurement(init, OCPDetermined);
        }

        protected override Task StartMeasurementAsync(bool init, bool OCPDetermined)
        {
            // Same registration rule as StartMeasurement.
            if (!Method.IsVersusOCP || (Method.IsVersusOCP && OCPDetermined))
                AddEISdata(_currentEISdata, false);
            return base.StartMeasurementAsync(init, OCPDetermined);

        }

        protected Task StartMeasurementBaseAsync(bool init, bool OCPDetermined)
        {
            return base.StartMeasurementAsync(init, OCPDetermined);
        }

        protected double _startTime;
        protected double _lastIterationStartTime;

        /// <summary>
        /// A loop end while time-domain samples are arriving only closes that sine block and leaves
        /// the curve open. Otherwise the loop end marks both the curve and parsing as done.
        /// </summary>
        protected override void GenericLoopEnded(ref bool endOfCurveFound, ref bool doneParsing)
        {
            if (_receivingTDDvalues)
            {
                _receivingTDDvalues = false;
                if (!IsOffline)
                {
                    _sineArrayTime?.Finish();
                    _sineArrayPotential?.Finish();
                    _sineArrayCurrent?.Finish();

                    // The index is clamped at zero. For example, _iFreq 3 reads Freqs[2], and
                    // _iFreq 0 reads Freqs[0].
                    float freq = (float)ImpedimetricMethodBase.Freqs[Math.Max(_iFreq - 1, 0)];
                    // Both curves share the same time array, so the potential and current samples
                    // line up point for point.
                    SineCurve scp = new SineCurve(null, _sineArrayTime, _sineArrayPotential, freq, _sineDuration);
                    SineCurve sci = new SineCurve(null, _sineArrayTime, _sineArrayCurrent, freq, _sineDuration);

                    SetSineCurveVsXProperties(scp);
                    SetSineCurveVsXProperties(sci);

                    OnNewSineECurve(scp);
                    OnNewSineICurve(sci);
                    // Arguments go current first, then potential; no extra curve is supplied.
                    OnNewSineCurves(sci, scp, null);
                }
            }
            else
            {
                endOfCurveFound = true;
                doneParsing = true;
            }
        }

        protected void SetSineCurveVsXProperties(SineCurve sine)
        {
            // Only PGScan and TimeScan stamp a sweep coordinate: the DC value for the first, and
            // the time offset plus the last iteration start for the second. Fixed leaves the curve
            // as it is.
            var scanType = ImpedimetricMethodBase.ScanType;

            switch (scanType)
            {
                case enumScanType.PGScan:
                    sine.DC = _DC;
                    break;
                case enumScanType.TimeScan:
                    sine.Time = (float)(_timeOffset + _lastIterationStartTime);
                    break;
                case enumScanType.Fixed:
                    break;
                default:
                    break;
            }
        }

        protected DateTime _measurementStarted;

        public override void ProcessData()
        {
            // Marks the measurement as started the first time data is processed after pretreatment
            // is done.
            if (_started == false && IsPretreatmentDone)
                MeasuringStarted();

            base.ProcessData();
        }

        protected override void MeasuringStarted()
        {
            // The guard runs the base start and records the wall-clock start only once. Every call
            // refreshes _startTime as seconds since then, so the first call yields about 0.
            if (!_started)
            {
                _started = true;
                base.MeasuringStarted();
                _measurementStarted = DateTime.Now;
            }
            _startTime = (DateTime.Now - _measurementStarted).TotalSeconds;
        }

        public override async Task ProcessDataAsync()
        {
            if (_started == false && IsPretreatmentDone)
                await MeasuringStartedAsync();

            await base.ProcessDataAsync();
        }

        protected override async Task MeasuringStartedAsync()
        {
            // Same once-only start and elapsed-time refresh as MeasuringStarted.
            if (!_started)
            {
                _started = true;
                await base.MeasuringStartedAsync();
                _measurementStarted = DateTime.Now;
            }
            _startTime = (DateTime.Now - _measurementStarted).TotalSeconds;
        }

        public override void AddEISdataForGraphView()
        {
            // Registers the current EIS data without the second flag, the same call
            // StartMeasurement makes.
            AddEISdata(_currentEISdata, false);
        }

        internal override void ApplyDeviceCapabilities()
        {
            ((CalnoRen.Techniques.ImpedimetricMethodBase)Method).SetDeviceCapabilities(Conn.Capabilities);
            base.ApplyDeviceCapabilities();
        }

        /// <summary>
        /// Left empty, so adding points to active arrays does nothing here.
        /// </summary>
        protected override void OnNewDataAddedActiveArrays(int nPointsAdded)
        {
        }

        // ReSharper disable once InconsistentNaming
        protected override System.Collections.Generic.List<DataArray> GetTechniqueSpecificArrays()
        {
            // Throws if _currentEISdata has not been set.
            return _currentEISdata.GetDataSet().CompatibleArrays;
        }

        // ReSharper disable once InconsistentNaming
        protected bool _started = false;

        // ReSharper disable once InconsistentNaming
        protected bool _receivingTDDvalues = false;
        // ReSharper disable once InconsistentNaming
        protected DataArray _sineArrayTime = null;
        // ReSharper disable once InconsistentNaming
        protected DataArray _sineArrayPotential = null;
        // ReSharper disable once InconsistentNaming
        protected DataArray _sineArrayCurrent = null;
        // ReSharper disable once InconsistentNaming
        protected CalnoRen.Data.IDataValue _DC;

        protected override void GenericLoopStarted()
        {
            // Time-domain capture needs all of these: an EIS, DUALEIS or GEIS technique, a method
            // with ShowTDDMS set, and a device reporting SupportsEISTDD. Without them, loop ends
            // take the end-of-curve branch.
            if ((_activeTechnique == CalnoRen.Devices.MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS ||
                 _activeTechnique == CalnoRen.Devices.MethodScriptDeviceCapabilities.DeviceCapabilityCode.DUALEIS ||
                 _activeTechnique == CalnoRen.Devices.MethodScriptDeviceCapabilities.DeviceCapabilityCode.GEIS) &&
                this.Method is ImpedimetricMethodBase imp &&
                imp.ShowTDDMS &&
                Conn.Capabilities is MethodScriptDeviceCapabilities caps &&
                caps.SupportsEISTDD)
            {
                _receivingTDDvalues = true;
                // Offline runs set the flag but allocate no arrays. GenericLoopEnded and
                // ProcessTDData both skip work when offline.
                if (!IsOffline)
                {
                    _sineArrayTime = new DataArrayTime("_sineArrayTime");
                    _sineArrayPotential = new DataArrayPotentials("_sineArrayPotential", DataArrayType.Potential);
                    _sineArrayCurrent = new DataArrayCurrents("_sineArrayCurrent", DataArrayType.Current);
                }
            }
        }

        protected void ProcessTDData(string[] pcks)
        {
            if (IsOffline)
                return; // Simulated measurement do not have TD data

            // A false result means the packet could not be read as a time-domain reading, and it
            // throws.
            var start = ClientConnectionMS.ReadTddReadings(pcks, out CurrentReading iRead, out VoltageReading eRead);

            if (!start)
                throw new Exception("Bad TD data package");

            // The time comes from the count already stored. At 1000 samples per second the first
            // sample is at 0 s and the fourth at 0.003 s.
            GenericValue time = new GenericValue((1d / _tddSamplingRate) * _sineArrayTime.Count); //time in seconds.

            _sineArrayTime.Add(time);
            _sineArrayCurrent.Add(iRead);
            _sineArrayPotential.Add(eRead);
        }

        protected override void MeasurementEnded()
        {
            // Events are unsubscribed first, so no further data handlers run while the results are
            // closed out.
            UnsubscribeEvents();

            if (!float.IsNaN(GetOcpPotential()))
            {
                // Only arrays still holding NaN get the OCP value; values already set are kept.
                foreach (DataArray c in DataSet)
                {
                    if (float.IsNaN(c.OCPValue))
                        c.OCPValue = GetOcpPotential(); //For IWV and EIS add OCP to all curves.
                }
            }

            if (Method.CellOnAfterMeasurement)
            {
                //turn of mux first.
                if (Method.MuxMethod == MuxMethod.Sequentially)
                {
                    // For a sequential mux, the mux-finished script is sent before the
                    // potentiostat mode and standby potential are updated.
                    var scr = MethodScript.ConsecutiveMuxOnFinishedScript(Method, MSCapabilities);
                    ClientConnectionMS.StartSetterMethodScript(scr.ToString(), 500);
                }

                //Turn off cell
                if (Method.PGStatMode == MethodScript.PGStatModes.GalvanoStatic)
                    ClientConnectionMS.PGStatMode = MethodScript.PGStatModes.HighSpeed;
                // Records the standby potential as the last value set on the connection.
                ClientConnectionMS.LastPotentialSet = Method.StandbyPotential;
            }

            foreach (EISData e in EISdata)
            {
                // EIS data is finished before the private curves, and FinishMeasurement runs last.
                e.FinishWithHash(true);
            }

            foreach (var c in _privCurves)
                c.Finish(true);

            FinishMeasurement();
        }

        protected override async Task MeasurementEndedAsync()
        {
            // Mirrors MeasurementEnded, with the script send and the finish step awaited.
            UnsubscribeAsyncEvents();

            if (!float.IsNaN(GetOcpPotential()))
            {
                foreach (DataArray c in DataSet)
                {
                    if (float.IsNaN(c.OCPValue))
                        c.OCPValue = GetOcpPotential(); //For IWV and EIS add OCP to all curves.
                }
            }

            if (Method.CellOnAfterMeasurement)
            {
                //turn of mux first.
                if (Method.MuxMethod == MuxMethod.Sequentially)
                {
                    var scr = MethodScript.ConsecutiveMuxOnFinishedScript(Method, MSCapabilities);
                    // Sends the same mux-finished script as the sync path.
                    await ClientConnectionMS.StartSetterMethodScriptAsync(scr.ToString(), 500);
                }

                //Turn off cell
                if (Method.PGStatMode == MethodScript.PGStatModes.GalvanoStatic)
                    ClientConnectionMS.PGStatMode = MethodScript.PGStatModes.HighSpeed;
                ClientConnectionMS.LastPotentialSet = Method.StandbyPotential;
            }

            foreach (EISData e in EISdata)
            {
                e.FinishWithHash(true);
            }

            foreach (var c in _privCurves)
                c.Finish(true);

            // Awaited last, after every EIS data object and private curve is finished.
            await FinishMeasurementAsync();
        }

        /// <summary>
        /// Reads through _currentEISdata each time it is accessed.
        /// </summary>
        public override DataSetCommon DataSet => _currentEISdata.GetDataSet();

        /// <summary>
        /// Uses the same method and device checks as GenericLoopStarted but ignores the active
        /// technique.
        /// </summary>
        public bool SupportsScope => Method is ImpedimetricMethodBase method && method.ShowTDDMS && Conn.Capabilities is MethodScriptDeviceCapabilities caps && caps.SupportsEISTDD;

        /// <summary>
        /// Raised once per time-domain block with the potential sine curve.
        /// </summary>
        public event NewFreqCurveEventHandler NewSineECurve;

        protected void OnNewSineECurve(SineCurve c)
        {
            NewSineECurve?.Invoke(this, c);
        }

        /// <summary>
        /// Raised once per time-domain block with the current sine curve.
        /// </summary>
        public event NewFreqCurveEventHandler NewSineICurve;

        protected void OnNewSineICurve(SineCurve c)
        {
            NewSineICurve?.Invoke(this, c);
        }

        public event NewFreqCurvesEventHandler NewSineCurves;

        protected void OnNewSineCurves(SineCurve current, SineCurve potential, SineCurve extra)
        {
            // Handlers receive a tuple of current, potential and extra. GenericLoopEnded passes
            // null for extra.
            NewSineCurves?.Invoke(this, (current, potential, extra));
        }
    }
}
