using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen.Comm
{
    /// <summary>Receivers whose technique runs in the instrument's fast (high speed) mode.</summary>
    public interface FastMeasMS { }

    /// <summary>
    /// A measurement run by a MethodSCRIPT instrument. The method is sent as a script; the
    /// instrument echoes "e", then answers one line at a time: "M" + technique code when a
    /// measurement loop starts, "P" + ';'-separated value packages for each data point, "+"/"-"
    /// around a scan of a cyclic voltammetry, "*" when a loop ends, "!" + code on an error and an
    /// empty line when the script is done. The techniques read their values in
    /// GetTechniqueSpecificPck.
    /// </summary>
    public abstract class CommMeasurementMS : CommMeasurement
    {
        private bool _loopCodePending;
        private bool _initialised;

        /// <summary>Pre-measurement step the instrument is in (none once measuring).</summary>
        protected PreMeasurementStates _activePreMeasurementState = PreMeasurementStates.None;
        /// <summary>Technique of the running measurement loop; null between loops.</summary>
        protected DeviceCapabilityCode? _activeTechnique;
        /// <summary>Time (s) at which the current loop started, added to its time stamps.</summary>
        protected double _timeOffset;
        /// <summary>Index of the next point and the time (s) the points count from (multistep receivers).</summary>
        protected int _pointIndex;
        protected double _startTime;
        private float _potentialOffset = float.NaN;
        private float _ocpPotential = float.NaN;

        internal CommMeasurementMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, bool needsProcessing)
            : base(conn, method, channel, measType, needsProcessing, measBuff)
        {
            // The base skips its own set-up when asked; the buffer is still needed.
            _measBuff ??= measBuff ?? Conn.GetBuffer();
        }

        internal CommMeasurementMS(ClientConnection conn, Method method, int channel, MeasType measType, bool init, Buffer measBuff, TaskBarrier barrier)
            : base(conn, method, channel, measType, measBuff, init, barrier) { }

        /// <summary>The connection as a MethodSCRIPT connection (it reads the packages).</summary>
        protected ClientConnectionMS ClientConnectionMS => Conn as ClientConnectionMS;

        protected MethodScriptDeviceCapabilities MSCapabilities => Conn.Capabilities as MethodScriptDeviceCapabilities;

        /// <summary>The script variable names the instrument reports the values under.</summary>
        protected MethodScriptParameters Parameters => new MethodScriptParameters(MSCapabilities);

        #region technique hooks
        protected abstract void TechniqueSpecificInit(int channel);
        protected virtual void GetTechniqueSpecificPck(string[] pcks) { }
        protected virtual List<DataArray> GetTechniqueSpecificArrays() => GetGenericTechniqueSpecificArrays();

        protected virtual void GenericLoopStarted() { }
        protected virtual void GenericLoopEnded(ref bool endOfCurveFound, ref bool doneParsing) { endOfCurveFound = true; }
        protected virtual void CyclicVoltammetryIterationStarted() { }
        protected virtual void CyclicVoltammetryIterationEnded(ref bool endOfCurveFound, ref bool doneParsing) { }
        protected virtual void ParseMeasurePacket(string p, float intervalTime, ref int nPointsAdded)
        {
            GetTechniqueSpecificPck(p.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            nPointsAdded++;
        }
        protected virtual void OnNewDataAddedActiveArrays(int nPointsAdded) { }
        protected virtual bool PlottableFinished => true;
        protected virtual bool IsFast => false;
        public virtual bool IsPretreatmentDone => PretreatmentDone;
        protected virtual Status GetACEquilibrationStatus(string[] pcks) => null;
        protected virtual void ParseDataUntillEndOfPreMeasurementState() { }
        protected virtual Task ParseDataUntillEndOfPreMeasurementStateAsync() { ParseDataUntillEndOfPreMeasurementState(); return Task.CompletedTask; }
        protected virtual void Init(Method method, int muxChannel, bool isAsync) { }
        internal virtual void TechniqueStarted(DeviceCapabilityCode technique) { }
        internal virtual Task TechniqueStartedAsync(DeviceCapabilityCode technique) { TechniqueStarted(technique); return Task.CompletedTask; }
        internal virtual void ProcessStage(DeviceCapabilityCode technique) { }
        internal virtual Task ProcessStageAsync(DeviceCapabilityCode technique) { ProcessStage(technique); return Task.CompletedTask; }
        internal virtual void ExecuteCommand(DeviceCapabilityCode code) { }
        internal virtual Task ExecuteCommandAsync(DeviceCapabilityCode code) { ExecuteCommand(code); return Task.CompletedTask; }
        internal virtual void ApplyDeviceCapabilities() { }
        /// <summary>Applies the ADC gain of the technique once its pretreatment is done (fast techniques).</summary>
        protected virtual void ApplyADCGain(DeviceCapabilityCode technique) => ExecuteCommand(technique);

        internal virtual float PotentialOffset { get => _potentialOffset; set => _potentialOffset = value; }
        internal virtual float GetPotentialOffset() => _potentialOffset;
        internal virtual void SetPotentialOffset(float value) => _potentialOffset = value;
        internal virtual float GetOcpPotential() => _ocpPotential;
        internal virtual void SetOcpPotential(float ocpPotential) => _ocpPotential = ocpPotential;
        #endregion

        /// <summary>The instrument ended a measurement loop ("*").</summary>
        protected virtual void ClientConnectionMS_ScriptLoopEnded(object sender, EventArgs e)
        {
            bool endOfCurve = false, doneParsing = false;
            GenericLoopEnded(ref endOfCurve, ref doneParsing);
            if (endOfCurve)
                foreach (var curve in LiveCurves)
                    curve.Finish(true);
        }

        protected virtual Task ClientConnectionMS_ScriptLoopEndedAsync(object sender, EventArgs e)
        {
            ClientConnectionMS_ScriptLoopEnded(sender, e);
            return Task.CompletedTask;
        }

        /// <summary>The instrument reported that the script was aborted ("Z").</summary>
        protected virtual void ClientConnectionMS_ScriptAborted(object sender, EventArgs e)
        {
            Aborted = true;
        }

        protected virtual Task ClientConnectionMS_ScriptAbortedAsync(object sender, EventArgs e)
        {
            ClientConnectionMS_ScriptAborted(sender, e);
            return Task.CompletedTask;
        }

        /// <summary>Detaches what the measurement subscribed to on the connection.</summary>
        protected virtual void UnsubscribeEvents() { }
        protected virtual void UnsubscribeAsyncEvents() { }

        /// <summary>Whether the first measurement loop has started.</summary>
        protected bool measureStarted;

        /// <summary>Handles the replies to commands sent during the measurement.</summary>
        protected void ProcessCommandFeedback() => TryProcessData();

        /// <summary>Runs the async set-up so the measurement receives data.</summary>
        internal Task ContinueMeasurementAsync() => RunMeasurementTaskAsync();

        /// <summary>Attaches the versus-OCP pre-measurement that runs before this one.</summary>
        internal void SetSecondaryMeasurement(MeasureVersusOCPMS versusOCP) => VsOCP = versusOCP;

        #region helpers for the techniques
        /// <summary>Adds the channel to a title when the method runs on more than one mux channel.</summary>
        protected string AddTitleSuffix(string title, int channel)
        {
            if (Method.MuxMethod == MuxMethod.Alternatingly)
                return title + " " + Curve.GetTitleForChannel(channel);
            if (Method.MuxMethod == MuxMethod.Sequentially)
                return title + " " + Curve.GetTitleForChannel(LastMuxChannel);
            return title;
        }

        /// <summary>Makes the time, potential and current arrays the techniques fill.</summary>
        protected void GenericTechniqueSpecificInit(string description)
        {
            int channels = Method.MuxMethod == MuxMethod.Alternatingly ? Method.MaxMuxChannelSelected : 1;
            TimeData = new DataArrayTime("Time") { IntervalTime = Method.GetIntervalTime(Conn.Capabilities) };
            DataSet.AddDataArray(TimeData);
            for (int c = 0; c < channels; c++)
            {
                var potentials = new DataArrayPotentials("Potential" + description, DataArrayType.Potential);
                var currents = new DataArrayCurrents("Current" + description, DataArrayType.Current);
                DataSet.AddDataArray(potentials);
                DataSet.AddDataArray(currents);
                PotentialData.Add(potentials);
                CurrentData.Add(currents);
            }
        }

        /// <summary>Curves for the extra values (bipot, aux, ...) the method asks for.</summary>
        protected void InitExtraValueCurves(string description, int channel)
        {
            foreach (ExtraValueMask mask in Enum.GetValues(typeof(ExtraValueMask)))
            {
                if (mask == ExtraValueMask.None || !Method.ExtraValueMsk.HasFlag(mask) || ExtraValueData.ContainsKey(mask))
                    continue;
                DataArray data = mask == ExtraValueMask.BipotWE || mask == ExtraValueMask.IForwardReverse || mask == ExtraValueMask.Reverse
                    ? (DataArray)new DataArrayCurrents(mask + description, DataArrayType.ExtraValue) : new DataArrayPotentials(mask + description, DataArrayType.ExtraValue);
                DataSet.AddDataArray(data);
                ExtraValueData[mask] = data;
            }
        }

        /// <summary>Reads the extra values of a data point into their arrays.</summary>
        protected void GetExtraValuePcks(string[] pcks)
        {
            foreach (var kv in ExtraValueData)
            {
                switch (kv.Key)
                {
                    case ExtraValueMask.BipotWE:
                        if (ClientConnectionMS.ReadCurrentById(pcks, out CurrentReading bipot, ReadingStatus.Unknown, PckIDs.CURRENT_BIPOT, 1))
                            kv.Value.Add(bipot);
                        break;
                    case ExtraValueMask.CEPotential:
                        if (ClientConnectionMS.ReadVoltage(PckIDs.POTENTIAL_WE_CE, pcks, out VoltageReading ce, ReadingStatus.Unknown, 1))
                            kv.Value.Add(ce);
                        break;
                    case ExtraValueMask.AuxInput:
                        if (ClientConnectionMS.ReadVoltage(PckIDs.AIN0, pcks, out VoltageReading aux, ReadingStatus.Unknown, 1))
                            kv.Value.Add(aux);
                        break;
                }
            }
        }

        protected List<DataArray> GetGenericTechniqueSpecificArrays()
        {
            var arrays = new List<DataArray>();
            if (TimeData != null) arrays.Add(TimeData);
            arrays.AddRange(PotentialData);
            arrays.AddRange(CurrentData);
            arrays.AddRange(ExtraValueData.Values);
            return arrays;
        }
        #endregion

        #region run
        protected override void StartMeasurement(bool init, bool OCPDetermined)
        {
            if (IsOffline)
                throw new NotSupportedException("Device is offline.");
            var script = Method.ToMethodScript(MSCapabilities, ClientConnectionMS);
            _loopCodePending = false;
            _initialised = false;
            Conn.WriteMessage(script.ToString());
            UpdateEstimatedEndTime();
        }

        protected override async Task StartMeasurementAsync(bool init, bool OCPDetermined)
        {
            if (IsOffline)
                throw new NotSupportedException("Device is offline.");
            var script = Method.ToMethodScript(MSCapabilities, ClientConnectionMS);
            _loopCodePending = false;
            _initialised = false;
            if (init && TaskBarrier != null)
                await TaskBarrier.SignalAwait();
            await Conn.WriteMessageAsync(script.ToString());
            UpdateEstimatedEndTime();
        }

        protected override void MeasuringStarted()
        {
            // ProcessData took the 'M'; the technique code follows on the same line.
            _loopCodePending = true;
            base.MeasuringStarted();
        }

        protected override Task MeasuringStartedAsync()
        {
            _loopCodePending = true;
            return base.MeasuringStartedAsync();
        }

        /// <summary>Takes one complete line (without its '\n') from the buffer, or null.</summary>
        private string NextLine()
        {
            _measBuff.FillBuffer();
            int end = _measBuff.IndexOf('\n');
            if (end < 0)
                return null;
            return _measBuff.Pop(end + 1).TrimEnd('\n', '\r');
        }

        protected override bool TryProcessData()
        {
            bool done = ReadLines();
            if (done)
            {
                FinishCurves();
                MeasurementEnded();
                ThrowDeviceError();
            }
            return done;
        }

        protected override async Task<bool> TryProcessDataAsync()
        {
            bool done = ReadLines();
            if (done)
            {
                FinishCurves();
                await MeasurementEndedAsync();
                ThrowDeviceError();
            }
            return done;
        }

        /// <summary>Handles the complete lines that have arrived; true when the script has ended.</summary>
        private bool ReadLines()
        {
            bool done = false;
            int nPointsAdded = 0;
            string line;
            while (!done && (line = NextLine()) != null)
                done = ProcessLine(line, ref nPointsAdded);
            if (nPointsAdded > 0)
                OnNewDataAddedActiveArrays(nPointsAdded);
            return done;
        }

        /// <summary>The error line ("!...") that ended the script, if any.</summary>
        private string _deviceError;

        private void ThrowDeviceError()
        {
            if (_deviceError != null)
                throw new CommException("Device error " + _deviceError + " during measurement.");
        }

        /// <summary>Handles one reply line; true when the script has ended.</summary>
        private bool ProcessLine(string line, ref int nPointsAdded)
        {
            if (_loopCodePending)
            {
                _loopCodePending = false;
                LoopStarted(line);
                return false;
            }
            if (line.Length == 0)
                return true;
            switch (line[0])
            {
                case 'e':
                    break;
                case 'M':
                    LoopStarted(line.Substring(1));
                    break;
                case 'P':
                    ParseMeasurePacket(line.Substring(1), 0f, ref nPointsAdded);
                    break;
                case '+':
                    CyclicVoltammetryIterationStarted();
                    break;
                case '-':
                    bool endOfCurve = false, doneParsing = false;
                    CyclicVoltammetryIterationEnded(ref endOfCurve, ref doneParsing);
                    break;
                case '*':
                    _activeTechnique = null;
                    ClientConnectionMS_ScriptLoopEnded(Conn, EventArgs.Empty);
                    break;
                case '!':
                    // After an abort the instrument may report it as an error; that ends nothing.
                    if (Aborted && line.ToLowerInvariant().Contains("aborted"))
                        break;
                    // The error ends the script: the instrument sends nothing after it.
                    _deviceError = line.Substring(1);
                    return true;
                case 'Z':
                    ClientConnectionMS_ScriptAborted(Conn, EventArgs.Empty);
                    break;
            }
            return false;
        }

        private void LoopStarted(string code)
        {
            int.TryParse(code.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int c);
            if (!_initialised)
            {
                _initialised = true;
                TechniqueSpecificInit(DefaultMuxChannel);
            }
            _activeTechnique = (DeviceCapabilityCode)c;
            _activePreMeasurementState = PreMeasurementStates.None;
            _timeOffset = TimeData != null && TimeData.Count > 0 ? TimeData.Last().Value : 0;
            TechniqueStarted((DeviceCapabilityCode)c);
            GenericLoopStarted();
        }

        private void FinishCurves()
        {
            foreach (var curve in LiveCurves)
                curve.Finish(true);
        }

        public override void Abort()
        {
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");
            Conn.WriteMessage(MSCapabilities.MSScriptCommand(MSCommands.Abort) + "\n");
            Aborted = true;
        }

        public override async Task AbortAsync()
        {
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");
            await Conn.WriteMessageAsync(MSCapabilities.MSScriptCommand(MSCommands.Abort) + "\n");
            Aborted = true;
        }
        #endregion
    }
}
