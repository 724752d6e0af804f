/*
 * Runs an impedance measurement as a chain of single-frequency sine iterations on a connected
 * device, with matching synchronous and asynchronous paths. A start either hands off to a
 * versus-OCP pre-measurement or resets the frequency index and scan counter, builds the EISData
 * curve, runs pretreatment and calls MeasureNextIteration. That call sets up the shared
 * _iterationMethod through StartNewSineCurve and starts a sub-measurement. When the
 * sub-measurement ends, the end handler runs ProcessNewSineReceived (DFT, impedance correction,
 * autoranging, one stored row) and then redoes, continues, switches channel or finishes. In
 * alternating multiplexer mode, per-channel dictionaries save and restore timing, scan count,
 * current range and iteration method so channels take turns.
 */
using CalnoRen.Calculations;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Derived techniques supply the starting range, autoranging, the finish test, per-iteration
    /// stepping, channel stepping, the DC value of a row and the versus-OCP end handlers. Either
    /// the public constructor or RunMeasurementTaskAsync must have filled _iterationMethod and the
    /// curve fields before Start or StartAsync is called.
    /// </summary>
    public abstract class ImpedimetricMeasurementBase : CustomMeasurement, IImpedimetricMeasurement
    {
        /// <summary>
        /// Static, so one value is shared by every measurement instance in the process; it starts
        /// at -1, the value of CalibrationTypes.None.
        /// </summary>
        public static int CalibrationType = -1;

        /// <summary>Kind of calibration measurement running (<see cref="CalibrationType"/>); None outside a calibration.</summary>
        public enum CalibrationTypes
        {
            None = -1,
            Latest = 0,
        }

        /// <summary>
        /// Per-channel state keyed by multiplexer channel index. These dictionaries are created
        /// only when MuxMethod is Alternatingly and stay null otherwise. The end handlers write the
        /// running values into them before leaving a channel and read them back on return, so each
        /// channel keeps its own scan clock, scan count and current range.
        /// </summary>
        protected Dictionary<int, ImpedimetricIterationMethodBase> _alternatingChannelIterationMethod;
        /// <summary>
        /// Filled lazily by StartMeasurement the first time a channel is measured, so a key here
        /// means that channel has already begun; the end handlers test exactly that to choose
        /// between starting a channel and resuming it.
        /// </summary>
        protected Dictionary<int, CalnoRen.Plottables.EISData> _alternatingChannelEISData;
        protected Dictionary<int, DateTime> _alternatingChannelStartingTime;
        protected Dictionary<int, int> _alternatingChannelNScans;
        protected Dictionary<int, float> _alternatingChannelSeriesStartTime;
        /// <summary>
        /// The range is stored as its raw CRbyte and rebuilt with new CurrentRange(byte) when the
        /// channel is resumed.
        /// </summary>
        protected Dictionary<int, sbyte> _alternatingChannelActualCRByte;

        /// <summary>
        /// Raised from ProcessNewSineReceived with the mean-removed, scaled potential curve;
        /// NewSineICurve gets the current curve and NewSineCurves gets both as a tuple with null in
        /// third place.
        /// </summary>
        public event NewFreqCurveEventHandler? NewSineECurve;
        public event NewFreqCurveEventHandler? NewSineICurve;
        public event NewFreqCurvesEventHandler? NewSineCurves;

        /// <summary>
        /// The curve that receives rows. In alternating mode it is swapped for the stored curve of
        /// whichever channel is active. DataSet reads through it, so it throws until the
        /// constructor or StartMeasurement has assigned it.
        /// </summary>
        protected CalnoRen.Plottables.EISData _currentEISdata;
        public override DataSetCommon DataSet => _currentEISdata.GetDataSet();

        /// <summary>
        /// One iteration method object reused for every sine iteration of the active channel.
        /// StartNewSineCurve rewrites frequency, sine type, current range and pretreatment times on
        /// it before each sub-measurement, and in alternating mode it is replaced by the channel's
        /// own entry.
        /// </summary>
        protected ImpedimetricIterationMethodBase _iterationMethod { get; set; }

        public bool SupportsScope => true;

        /// <summary>
        /// Start of the current series. GetActualRunTime measures from this value. Unlike
        /// MeasurementStarted, which is set only on the first start, it is reset on every later
        /// start and when the first scan of a time scan begins.
        /// </summary>
        public DateTime MeasurementStarted2;
        /// <summary>
        /// Index into Freqs for frequency scans; StartMeasurement resets it to 0. A value of 0
        /// marks the first frequency of a scan, which is when _nScans is counted and when
        /// _scanStarted can become true.
        /// </summary>
        protected int _iFreq;

        protected int _dir = 1;

        /// <summary>
        /// Number of completed scans, incremented in ProcessNewSineReceived whenever a row is
        /// stored while _iFreq is 0.
        /// </summary>
        protected int _nScans;
        /// <summary>
        /// Seconds after MeasurementStarted2 at which the current scan began. Added to TimeOffset
        /// it becomes the time of every row in that scan, and time scans subtract it from the run
        /// time to get the wait until the next interval.
        /// </summary>
        protected float _seriesStartTime = 0f;

        /// <summary>
        /// True until the first SineI iteration of a method without versus-OCP takes the
        /// conditioning and deposition times; later iterations run with those times set to zero.
        /// </summary>
        protected bool _needPretreatment = true;

        public long MeasTimeMilliseconds = 0;
        /// <summary>
        /// Created only on the first synchronous start of a time scan and used to wait out the scan
        /// interval; the asynchronous path uses waitTimer instead.
        /// </summary>
        private MicroLibrary.MicroTimer timer;
        public MicroLibrary.MicroStopwatch stopwatch = new();

        /// <summary>
        /// Sub-measurement for the sine iteration in progress. StartNewSineCurve disposes the
        /// previous one and creates a new one, and the end handlers dispose it and set it to null,
        /// so it is null between an end and the next start.
        /// </summary>
        internal global::ImpedimetricMeasurement? currentMeasurement;
        /// <summary>
        /// Set by ProcessNewSineReceived when a current limit trips or CheckFinished reports
        /// completion; MeasureIterate returns it to the base loop.
        /// </summary>
        private bool _exit = false;
        /// <summary>
        /// One-shot timer for asynchronous time-scan waits; StartWaitTimer disposes any earlier
        /// one, so at most one wait is pending.
        /// </summary>
        private System.Threading.Timer? waitTimer = null;
        /// <summary>
        /// Set by StartStage. While true, FinishMeasurement sends no end command and leaves the
        /// cell state and potential untouched.
        /// </summary>
        private bool _stageMode = false;
        /// <summary>
        /// Cleared by the first start, so only that start sets MeasurementStarted and, on the
        /// synchronous path, creates the time-scan timer.
        /// </summary>
        private bool _isFirstStart = true;
        /// <summary>
        /// Recomputed in MeasureNextIteration and read in the start-iteration methods to decide
        /// whether the scan clock moves.
        /// </summary>
        private bool _scanStarted;
        protected bool _firstAlternatingScanFinished = false;

        /// <summary>
        /// Copies the method settings onto the iteration method, applies PGA defaults, lets the
        /// derived class adjust them, and then sets up either the per-channel tables or a single
        /// EIS curve.
        /// </summary>
        public ImpedimetricMeasurementBase(ClientConnection conn, Method method, int muxChannel, MeasType measType) : base(conn, method, muxChannel, measType)
        {
            // Note the mappings that do not match by name: StandbyPotential takes Potential and
            // SineStep takes MaxEqTime.
            _iterationMethod = GetImpedimetricMethod().IterationMethodOverrides;
            _iterationMethod.Frequency = GetImpedimetricMethod().FixedFrequency;
            _iterationMethod.EquilibrationTime = method.EquilibrationTime;
            _iterationMethod.DepositionTime = method.DepositionTime;
            _iterationMethod.ConditioningTime = method.ConditioningTime;
            _iterationMethod.DepositionPotential = method.DepositionPotential;
            _iterationMethod.ConditioningPotential = method.ConditioningPotential;
            // Forced true for every iteration. Whether the cell stays on after the whole
            // measurement is decided separately in FinishMeasurement from the outer method's own
            // flag.
            _iterationMethod.CellOnAfterMeasurement = true;
            _iterationMethod.UseStirrer = GetImpedimetricMethod().UseStirrer;
            _iterationMethod.SampleInterval = GetImpedimetricMethod().SamplingTime;
            _iterationMethod.StandbyPotential = GetImpedimetricMethod().Potential;
            _iterationMethod.SineStep = GetImpedimetricMethod().MaxEqTime;
            _iterationMethod.UseTriggerOnEquil = GetImpedimetricMethod().UseTriggerOnEquil;
            _iterationMethod.TriggerValueOnEquil = GetImpedimetricMethod().TriggerValueOnEquil;
            _iterationMethod.UseTriggerOnStart = GetImpedimetricMethod().UseTriggerOnStart;
            _iterationMethod.TriggerValueOnStart = GetImpedimetricMethod().TriggerValueOnStart;

            // Negative range bytes on either limit are replaced by range 0. For example, a minimum
            // range with CRbyte -1 becomes new CurrentRange(0), and a limit with CRbyte 0 or above
            // is kept. This writes back into the caller's method object.
            method.Ranging.MinimumCurrentRange = method.Ranging.MinimumCurrentRange.CRbyte < 0 ? new CurrentRange((sbyte)0) : method.Ranging.MinimumCurrentRange;
            method.Ranging.MaximumCurrentRange = method.Ranging.MaximumCurrentRange.CRbyte < 0 ? new CurrentRange((sbyte)0) : method.Ranging.MaximumCurrentRange;

            // Defaults apply only where the user has not overridden the value. A PGA gain of 1
            // makes GetCurrentFactor return 10^0 = 1, so no gain correction is applied.
            if (!_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAgain))
                _iterationMethod.PGAgain = 1;
            if (!_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAoffset))
                _iterationMethod.PGAoffset = 0x8000;

            // Runs after the shared settings and before the multiplexer setup, so a derived class
            // can change any value copied above.
            InitTechniqueSpecific();

            // GetNextSelectedMuxChannel(-1) returns the first selected channel, each later call
            // returns the channel after the one given, and -1 ends the walk. For example, with
            // channels 0, 2 and 5 selected, the tables get keys 0, 2 and 5.
            if (GetImpedimetricMethod().MuxMethod == MuxMethod.Alternatingly)
            {
                _alternatingChannelIterationMethod = new Dictionary<int, ImpedimetricIterationMethodBase>();
                _alternatingChannelEISData = new Dictionary<int, CalnoRen.Plottables.EISData>();
                _alternatingChannelStartingTime = new Dictionary<int, DateTime>();
                _alternatingChannelNScans = new Dictionary<int, int>();
                _alternatingChannelSeriesStartTime = new Dictionary<int, float>();
                _alternatingChannelActualCRByte = new Dictionary<int, sbyte>();

                // The first channel uses _iterationMethod itself. Each channel's range byte starts
                // at the clamped minimum range, and the EIS-data and scan-count tables stay empty
                // until StartMeasurement fills them.
                LastMuxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(-1);
                _alternatingChannelIterationMethod.Add(LastMuxChannel, _iterationMethod);
                _alternatingChannelStartingTime.Add(LastMuxChannel, DateTime.Now);
                _alternatingChannelSeriesStartTime.Add(LastMuxChannel, 0);
                _alternatingChannelActualCRByte.Add(LastMuxChannel, method.Ranging.MinimumCurrentRange.CRbyte);

                int muxChannel2 = GetImpedimetricMethod().GetNextSelectedMuxChannel(LastMuxChannel);
                while (muxChannel2 != -1)
                {
                    // CopyMethod fills method2 from _iterationMethod, and the result is cast back
                    // to the iteration method type for this channel's entry. SampleInterval is set
                    // again on that object.
                    Method? method2 = null;
                    Method.CopyMethod(_iterationMethod, ref method2);
                    ((method2 as ImpedimetricIterationMethodBase)!).SampleInterval = GetImpedimetricMethod().SamplingTime;
                    _alternatingChannelIterationMethod.Add(muxChannel2, (method2 as ImpedimetricIterationMethodBase)!);
                    _alternatingChannelStartingTime.Add(muxChannel2, DateTime.Now);
                    _alternatingChannelSeriesStartTime.Add(muxChannel2, 0);
                    _alternatingChannelActualCRByte.Add(muxChannel2, method.Ranging.MinimumCurrentRange.CRbyte);
                    muxChannel2 = GetImpedimetricMethod().GetNextSelectedMuxChannel(muxChannel2);
                }
            }
            else
            {
                // Non-alternating modes use one EISData curve for the whole run, labelled with the
                // selected auxiliary input's name and unit; the ! asserts that an auxiliary input
                // is selected.
                DefaultMuxChannel = muxChannel;
                _currentEISdata = new CalnoRen.Plottables.EISData(GetImpedimetricMethod(), Conn.AuxInputSelected!.Name, Conn.AuxInputSelected.Unit);
            }
        }

        /// <summary>
        /// Does nothing beyond the base constructor; on this path the iteration method, the curve
        /// and the channel tables stay unset until RunMeasurementTaskAsync runs.
        /// </summary>
        internal ImpedimetricMeasurementBase(ClientConnection conn, Method method, int muxChannel, MeasType measType, TaskBarrier? taskBarrier = null) : base(conn, method, muxChannel, measType, taskBarrier)
        {
        }

        /// <summary>
        /// Performs the same setup as the public constructor after the base task has run, reading
        /// every value through GetImpedimetricMethod. It does not assign DefaultMuxChannel.
        /// </summary>
        internal override async Task RunMeasurementTaskAsync()
        {
            await base.RunMeasurementTaskAsync();

            _iterationMethod = GetImpedimetricMethod().IterationMethodOverrides;
            _iterationMethod.Frequency = GetImpedimetricMethod().FixedFrequency;
            _iterationMethod.EquilibrationTime = GetImpedimetricMethod().EquilibrationTime;
            _iterationMethod.DepositionTime = GetImpedimetricMethod().DepositionTime;
            _iterationMethod.ConditioningTime = GetImpedimetricMethod().ConditioningTime;
            _iterationMethod.DepositionPotential = GetImpedimetricMethod().DepositionPotential;
            _iterationMethod.ConditioningPotential = GetImpedimetricMethod().ConditioningPotential;
            _iterationMethod.CellOnAfterMeasurement = true;
            _iterationMethod.UseStirrer = GetImpedimetricMethod().UseStirrer;
            _iterationMethod.SampleInterval = GetImpedimetricMethod().SamplingTime;
            _iterationMethod.StandbyPotential = GetImpedimetricMethod().Potential;
            _iterationMethod.SineStep = GetImpedimetricMethod().MaxEqTime;
            _iterationMethod.UseTriggerOnEquil = GetImpedimetricMethod().UseTriggerOnEquil;
            _iterationMethod.TriggerValueOnEquil = GetImpedimetricMethod().TriggerValueOnEquil;
            _iterationMethod.UseTriggerOnStart = GetImpedimetricMethod().UseTriggerOnStart;
            _iterationMethod.TriggerValueOnStart = GetImpedimetricMethod().TriggerValueOnStart;

            GetImpedimetricMethod().Ranging.MinimumCurrentRange = GetImpedimetricMethod().Ranging.MinimumCurrentRange.CRbyte < 0 ? new CurrentRange((sbyte)0) : GetImpedimetricMethod().Ranging.MinimumCurrentRange;
            GetImpedimetricMethod().Ranging.MaximumCurrentRange = GetImpedimetricMethod().Ranging.MaximumCurrentRange.CRbyte < 0 ? new CurrentRange((sbyte)0) : GetImpedimetricMethod().Ranging.MaximumCurrentRange;

            if (!_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAgain))
                _iterationMethod.PGAgain = 1;
            if (!_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAoffset))
                _iterationMethod.PGAoffset = 0x8000;

            InitTechniqueSpecific();

            if (GetImpedimetricMethod().MuxMethod == MuxMethod.Alternatingly)
            {
                _alternatingChannelIterationMethod = new Dictionary<int, ImpedimetricIterationMethodBase>();
                _alternatingChannelEISData = new Dictionary<int, CalnoRen.Plottables.EISData>();
                _alternatingChannelStartingTime = new Dictionary<int, DateTime>();
                _alternatingChannelNScans = new Dictionary<int, int>();
                _alternatingChannelSeriesStartTime = new Dictionary<int, float>();
                _alternatingChannelActualCRByte = new Dictionary<int, sbyte>();

                LastMuxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(-1);
                _alternatingChannelIterationMethod.Add(LastMuxChannel, _iterationMethod);
                _alternatingChannelStartingTime.Add(LastMuxChannel, DateTime.Now);
                _alternatingChannelSeriesStartTime.Add(LastMuxChannel, 0);
                _alternatingChannelActualCRByte.Add(LastMuxChannel, Method.Ranging.MinimumCurrentRange.CRbyte);

                int muxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(LastMuxChannel);
                while (muxChannel != -1)
                {
                    // Each further channel starts from a fresh Method of the same method ID, which
                    // CopyMethod then fills from the shared iteration method.
                    Method? method = Method.FromMethodID(_iterationMethod.GetMethodID());
                    Method.CopyMethod(_iterationMethod, ref method);
                    ((method as ImpedimetricIterationMethodBase)!).SampleInterval = GetImpedimetricMethod().SamplingTime;
                    _alternatingChannelIterationMethod.Add(muxChannel, (method as ImpedimetricIterationMethodBase)!);
                    _alternatingChannelStartingTime.Add(muxChannel, DateTime.Now);
                    _alternatingChannelSeriesStartTime.Add(muxChannel, 0);
                    _alternatingChannelActualCRByte.Add(muxChannel, Method.Ranging.MinimumCurrentRange.CRbyte);
                    muxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(muxChannel);
                }
            }
            else
            {
                _currentEISdata = new CalnoRen.Plottables.EISData(GetImpedimetricMethod(), Conn.AuxInputSelected!.Name, Conn.AuxInputSelected.Unit);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if Method is not an ImpedimetricMethodBase; it is
        /// re-evaluated on every call, so it always reflects the current Method.
        /// </summary>
        private ImpedimetricMethodBase GetImpedimetricMethod()
        {
            return (ImpedimetricMethodBase)Method;
        }

        protected abstract void InitTechniqueSpecific();


        #region Measurement control
        /// <summary>
        /// A period of -1 (Timeout.Infinite) makes the timer fire once after delayInMs; disposing
        /// the previous timer first prevents two pending waits from both starting an iteration.
        /// </summary>
        private void StartWaitTimer(TimerCallback callback, int delayInMs)
        {
            if (waitTimer != null)
                waitTimer.Dispose();
            waitTimer = new System.Threading.Timer(callback, null, delayInMs, -1);
        }

        /// <summary>
        /// Returns the time elapsed since the start of the series in seconds.
        /// </summary>
        /// <returns>Actual runtime in seconds.</returns>
        protected float GetActualRunTime()
        {
            // Wall-clock difference from MeasurementStarted2 in seconds. For example, a start 2.5
            // s ago gives 2.5f.
            DateTime dtNow = DateTime.Now;
            TimeSpan interval = dtNow.Subtract(MeasurementStarted2);
            float runTime = (float)(interval.TotalMilliseconds / 1000);
            return runTime;
        }

        /// <summary>
        /// Floats hold integers exactly only up to 2^24, so larger values round; for example,
        /// 16777217 becomes 16777216.
        /// </summary>
        public static float IntToFloat(uint i) => (float)i;

        /// <summary>
        /// Passing OCPDetermined false means methods measured versus OCP run MeasureVersusOCP
        /// before any sine iteration.
        /// </summary>
        public override void Start()
        {
            StartMeasurement(init: true, OCPDetermined: false);
        }

        /// <summary>
        /// Used for the initial start (init true) and for later stage and channel starts (init
        /// false). The versus-OCP branch only starts VsOCP and returns; the sine loop begins on a
        /// call with OCPDetermined true or for a method that is not measured versus OCP.
        /// </summary>
        protected void StartMeasurement(bool init, bool OCPDetermined)
        {
            if ((Method as ImpedimetricMethodBase)!.IsVersusOCP && !OCPDetermined)
            {
                VsOCP = new MeasureVersusOCP((Method as ImpedimetricMethodBase)!, this, Conn, DefaultMuxChannel, MeasType);
                VsOCP.VersusOCPEnded += VsOCP_VersusOCPEnded;
                VsOCP.Start();
            }
            else
            {
                // Every start resets the frequency index and scan count and takes the derived
                // class's starting range.
                _iFreq = 0;
                _nScans = 0;
                ActualCR = StartingCR;

                // Dictionary.Add throws ArgumentException on a duplicate key, so this branch may
                // run only once per channel. The end handler calls StartMeasurement for a channel
                // only while that channel has no EIS data yet.
                if (GetImpedimetricMethod().MuxMethod == MuxMethod.Alternatingly)
                {
                    _currentEISdata = new CalnoRen.Plottables.EISData((Method as ImpedimetricMethodBase)!, Conn.AuxInputSelected!.Name, Conn.AuxInputSelected.Unit);
                    _alternatingChannelEISData.Add(LastMuxChannel, _currentEISdata);
                    _alternatingChannelNScans.Add(LastMuxChannel, _nScans);
                }
                // Channels are shown 1-based. For example, LastMuxChannel 2 and a generated title
                // "EIS" give "Scan title: Channel 3 EIS". Only alternating mode switches the
                // multiplexer here.
                _currentEISdata!.Title = CalnoRen.Plottables.EISData.GenerateTitle((Method as ImpedimetricMethodBase)!);
                if (GetImpedimetricMethod().MuxMethod != MuxMethod.None)
                {
                    _currentEISdata.Title = string.Format("Scan title: Channel {0} {1}", LastMuxChannel + 1, _currentEISdata.Title);
                    _currentEISdata.MuxChannel = LastMuxChannel;
                    if (GetImpedimetricMethod().MuxMethod == MuxMethod.Alternatingly)
                        Conn.SetMuxChannel(LastMuxChannel);
                }
                else if (DefaultMuxChannel != -1)
                    _currentEISdata.Title = string.Format("Scan title: Channel {0} {1}", DefaultMuxChannel + 1, _currentEISdata.Title);
                // Registers the curve with the second argument false before pretreatment starts.
                AddEISdata(_currentEISdata, false);

                // Only the first start creates the time-scan timer and sets MeasurementStarted.
                // Later stage or channel starts reattach the time-scan handler and reset
                // MeasurementStarted2.
                if (_isFirstStart)
                {
                    // The first start sets MeasurementStarted and MeasurementStarted2 to the same
                    // instant, so the following GetActualRunTime gives a _seriesStartTime close to
                    // 0.
                    _isFirstStart = false;
                    if ((Method as ImpedimetricMethodBase)!.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
                    {
                        timer = new MicroLibrary.MicroTimer();
                        timer.MicroTimerElapsed += Timer_MicroTimerElapsed;
                    }

                    UpdateEta();
                    PretreatmentStarted();
                    MeasurementStarted = MeasurementStarted2 = DateTime.Now;
                    _seriesStartTime = GetActualRunTime();
                }
                else
                {
                    if ((Method as ImpedimetricMethodBase)!.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
                    {
                        // Removing the handler before adding it leaves exactly one subscription
                        // whether or not FinishMeasurement already removed it, so one timer tick
                        // cannot start two iterations.
                        timer.MicroTimerElapsed -= Timer_MicroTimerElapsed;
                        timer.MicroTimerElapsed += Timer_MicroTimerElapsed;
                    }
                    PretreatmentStarted();
                    MeasurementStarted2 = DateTime.Now;
                    _seriesStartTime = GetActualRunTime();
                }

                // Passing true for a time scan skips the interval wait, so the first point is
                // measured at once.
                MeasureNextIteration((Method as ImpedimetricMethodBase)!.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan);

                // General initialisation happens only on the initial start, after the first
                // iteration has been set in motion.
                if (init)
                    GeneralInit();
            }
        }

        public override async Task StartAsync()
        {
            await StartMeasurementAsync(init: true, OCPDetermined: false);
        }

        /// <summary>
        /// Mirrors StartMeasurement without a MicroTimer, since waits go through waitTimer. On the
        /// initial start it also awaits TaskBarrier.SignalAwait, when a barrier was given, between
        /// pretreatment and the first iteration.
        /// </summary>
        protected async Task StartMeasurementAsync(bool init, bool OCPDetermined)
        {
            if (GetImpedimetricMethod().IsVersusOCP && !OCPDetermined)
            {
                VsOCP = new MeasureVersusOCP(GetImpedimetricMethod(), this, Conn, DefaultMuxChannel, this.MeasType);
                VsOCP.VersusOCPEndedAsync += VsOCP_VersusOCPEndedAsync;
                await VsOCP.StartAsync();
            }
            else
            {
                _iFreq = 0;
                _nScans = 0;
                ActualCR = StartingCR;

                if (GetImpedimetricMethod().MuxMethod == MuxMethod.Alternatingly)
                {
                    _currentEISdata = new CalnoRen.Plottables.EISData(GetImpedimetricMethod(), Conn.AuxInputSelected!.Name, Conn.AuxInputSelected.Unit);
                    _alternatingChannelEISData!.Add(LastMuxChannel, _currentEISdata);
                    _alternatingChannelNScans!.Add(LastMuxChannel, _nScans);
                }
                _currentEISdata!.Title = CalnoRen.Plottables.EISData.GenerateTitle(GetImpedimetricMethod());
                if (GetImpedimetricMethod().MuxMethod != MuxMethod.None)
                {
                    _currentEISdata.Title = string.Format("Scan title: Channel {0} {1}", LastMuxChannel + 1, _currentEISdata.Title);
                    _currentEISdata.MuxChannel = LastMuxChannel;
                    if (GetImpedimetricMethod().MuxMethod == MuxMethod.Alternatingly)
                        await Conn.SetMuxChannelAsync(LastMuxChannel);
                }
                else if (DefaultMuxChannel != -1)
                    _currentEISdata.Title = string.Format("Scan title: Channel {0} {1}", DefaultMuxChannel + 1, _currentEISdata.Title);

                AddEISdata(_currentEISdata, false);

                if (_isFirstStart)
                {
                    _isFirstStart = false;
                    UpdateEta();
                    await PretreatmentStartedAsync();
                    MeasurementStarted2 = MeasurementStarted = DateTime.Now;
                    _seriesStartTime = GetActualRunTime();
                }
                else
                {
                    await PretreatmentStartedAsync();
                    MeasurementStarted2 = DateTime.Now;
                    _seriesStartTime = GetActualRunTime();
                }

                if (init && TaskBarrier != null)
                    await TaskBarrier.SignalAwait();

                await MeasureNextIterationAsync(GetImpedimetricMethod().ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan);

                if (init)
                    await GeneralInitAsync();
            }
        }

        /// <summary>
        /// Marks stage mode so FinishMeasurement leaves device and cell alone. TimeOffset is set
        /// only for stages after the first and is added to every row time. The OCP step is treated
        /// as already done.
        /// </summary>
        public override void StartStage(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange? overrideStartRange = null)
        {
            _stageMode = true;
            if (!firstStage)
                TimeOffset = timeOffsetInSec;
            StartMeasurement(init: false, OCPDetermined: true);
        }

        public override async Task StartStageAsync(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange? overrideStartRange = null)
        {
            _stageMode = true;
            if (!firstStage)
                TimeOffset = timeOffsetInSec;
            await StartMeasurementAsync(init: false, OCPDetermined: true);
        }

        /// <summary>
        /// StartNewSineCurve prepares the sub-measurement first; then it either starts at once or
        /// the time-scan timer is armed. _scanStarted is true at the first frequency of a frequency
        /// scan after at least one scan has completed, and for every iteration of a fixed-frequency
        /// time scan.
        /// </summary>
        protected void MeasureNextIteration(bool skipIntervalWait = false)
        {
            bool startTimer = false;
            StartNewSineCurve(SineCurve.EnumSine.SineI);

            _scanStarted = (GetImpedimetricMethod().FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan && _iFreq == 0 && _nScans > 0) || (GetImpedimetricMethod().ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan && GetImpedimetricMethod().FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed);
            if (!skipIntervalWait && GetImpedimetricMethod().ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan && _scanStarted)
            {
                float actualRunTime = GetActualRunTime() - _seriesStartTime;
                if (actualRunTime < GetImpedimetricMethod().IntervalTime)
                {
                    startTimer = true;
                    // The MicroTimer interval is in microseconds. For example, IntervalTime 10 s
                    // and a scan that began 7.5 s ago give (10 − 7.5) × 1e6 = 2,500,000. Once the
                    // interval has already passed, the iteration starts at once.
                    timer.Interval = (long)((GetImpedimetricMethod().IntervalTime - actualRunTime) * 1e6);
                }
            }

            if (!startTimer)
                itermeasurement_StartNewMeasurement();
            else
                timer.Start();
        }

        /// <summary>
        /// Same decision as MeasureNextIteration, but the wait is in milliseconds on waitTimer.
        /// </summary>
        protected async Task MeasureNextIterationAsync(bool skipIntervalWait = false)
        {
            bool startTimer = false;
            int delayInMs = 0;
            await StartNewSineCurveAsync(SineCurve.EnumSine.SineI);

            _scanStarted = (GetImpedimetricMethod().FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan && _iFreq == 0 && _nScans > 0) || (GetImpedimetricMethod().ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan && GetImpedimetricMethod().FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed);

            if (!skipIntervalWait && GetImpedimetricMethod().ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan && _scanStarted)
            {
                float actualRunTime = GetActualRunTime() - _seriesStartTime;
                if (actualRunTime < GetImpedimetricMethod().IntervalTime)
                {
                    startTimer = true;
                    // For example, 10 − 7.5 gives 2500 ms; the int cast truncates, so 2.0004 s
                    // gives 2000 ms.
                    delayInMs = (int)((GetImpedimetricMethod().IntervalTime - actualRunTime) * 1000d);
                }
            }
            if (!startTimer)
                await itermeasurement_StartNewMeasurementAsync();
            else
                StartWaitTimer(WaitTimer_Elapsed, delayInMs);
        }

        /// <summary>
        /// For frequency scans the frequency is Freqs[_iFreq], so _iFreq must be a valid index;
        /// otherwise it is FixedFrequency. ReservedCounter is the estimated duration rounded up;
        /// for example, 2.3 gives 3.
        /// </summary>
        private void StartNewSineCurve(SineCurve.EnumSine sine)
        {
            _iterationMethod.Frequency = (Method as ImpedimetricMethodBase)!.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan ? (float)(Method as ImpedimetricMethodBase)!.Freqs[_iFreq] : (Method as ImpedimetricMethodBase)!.FixedFrequency;
            _iterationMethod.ReservedCounter = (int)Math.Ceiling((double)Conn.Capabilities.GetEstimatedFrequencyDuration(_iterationMethod.Frequency, (Method as ImpedimetricMethodBase)!));
            _iterationMethod.SineType = sine;
            _iterationMethod.Ranging.CurrentRange = ActualCR;

            // Only CalnoRen3 computes and uploads a sine table before each frequency. The upload
            // is tried at most four times, one try plus three retries, and a failure after the
            // last try is not reported.
            if (Conn.DeviceType == enumDeviceType.CalnoRen3)
            {
                _iterationMethod.DetermineSine((Conn.Capabilities.EISsettings as EISSettingsPS3)!);
                int retry = 3;
                while (!Conn.SendSine(_iterationMethod.SineTable) && retry > 0)
                    retry--;
            }

            // Only the first SineI iteration of a method without versus-OCP gets the method's
            // conditioning and deposition times. On this synchronous path EquilibrationTime is
            // left as it was, so on that first call it still holds the value copied during setup.
            if (sine == SineCurve.EnumSine.SineI && _needPretreatment && !(Method as ImpedimetricMethodBase)!.IsVersusOCP)
            {
                _needPretreatment = false;
                _iterationMethod.IsLastIteration = false;
                _iterationMethod.ConditioningTime = GetImpedimetricMethod().ConditioningTime;
                _iterationMethod.DepositionTime = (Method as ImpedimetricMethodBase)!.DepositionTime;
            }
            else
            {
                _iterationMethod.ConditioningTime = 0;
                _iterationMethod.DepositionTime = 0;
                // Every other iteration runs without conditioning or deposition. Equilibration is
                // kept only for a SineI iteration while _needPretreatment is still true, which is
                // the case for versus-OCP methods because the branch above never clears the flag
                // for them.
                _iterationMethod.EquilibrationTime = sine == SineCurve.EnumSine.SineI && _needPretreatment ? GetImpedimetricMethod().EquilibrationTime : 0;
            }

            // The previous sub-measurement is disposed before a new one replaces it.
            if (currentMeasurement != null)
                currentMeasurement.Dispose();

            // The cast throws if the received measurement is not the expected type. The
            // Pretreating handler forwards only while this measurement is not yet Measuring, so
            // pretreatment phases of later iterations do not restart the pretreatment state.
            currentMeasurement = (global::ImpedimetricMeasurement)_iterationMethod.ReceiveMeasurement(Conn, -1, MeasType.Overlay, null);
            currentMeasurement.EndMeasurement += itermeasurement_EndMeasurement;
            currentMeasurement.Pretreating += (object o, EventArgs a) =>
            {
                if (CurrentState != State.Measuring)
                {
                    PretreatmentStarted();
                }
            };
            currentMeasurement.Measuring += itermeasurement_Measuring;
        }

        /// <summary>
        /// Asynchronous mirror of StartNewSineCurve. Its first-iteration branch also copies the
        /// method's EquilibrationTime explicitly.
        /// </summary>
        private async Task StartNewSineCurveAsync(SineCurve.EnumSine sine)
        {
            _iterationMethod.Frequency = (Method as ImpedimetricMethodBase)!.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan ? (float)(Method as ImpedimetricMethodBase)!.Freqs[_iFreq] : (Method as ImpedimetricMethodBase)!.FixedFrequency;
            _iterationMethod.SineType = sine;
            _iterationMethod.Ranging.CurrentRange = ActualCR;

            if (Conn.DeviceType == enumDeviceType.CalnoRen3)
            {
                _iterationMethod.DetermineSine((Conn.Capabilities.EISsettings as EISSettingsPS3)!);
                int retry = 3;
                while (!await Conn.SendSineAsync(_iterationMethod.SineTable) && retry > 0)
                    retry--;
            }

            if (sine == SineCurve.EnumSine.SineI && _needPretreatment && !(Method as ImpedimetricMethodBase)!.IsVersusOCP)
            {
                _needPretreatment = false;
                _iterationMethod.IsLastIteration = false;
                _iterationMethod.ConditioningTime = GetImpedimetricMethod().ConditioningTime;
                _iterationMethod.DepositionTime = (Method as ImpedimetricMethodBase)!.DepositionTime;
                _iterationMethod.EquilibrationTime = (Method as ImpedimetricMethodBase)!.EquilibrationTime;
            }
            else
            {
                _iterationMethod.ConditioningTime = 0;
                _iterationMethod.DepositionTime = 0;
                _iterationMethod.EquilibrationTime = sine == SineCurve.EnumSine.SineI && _needPretreatment ? GetImpedimetricMethod().EquilibrationTime : 0;
            }

            if (currentMeasurement != null)
                currentMeasurement.Dispose();

            currentMeasurement = (global::ImpedimetricMeasurement)await _iterationMethod.ReceiveMeasurementAsync(Conn, -1, MeasType.Overlay, null, null);
            currentMeasurement.EndMeasurementAsync += itermeasurement_EndMeasurementAsync;
            currentMeasurement.PretreatingAsync += async (object a, EventArgs b) =>
            {
                if (CurrentState != State.Measuring)
                {
                    await PretreatmentStartedAsync();
                }
            };
            currentMeasurement.MeasuringAsync += itermeasurement_MeasuringAsync;
        }

        /// <summary>
        /// Each sub-measurement raises Measuring; the state check makes MeasuringStarted run only
        /// on the first transition, not once per frequency.
        /// </summary>
        private void itermeasurement_Measuring(object sender, EventArgs e)
        {
            if (CurrentState != State.Measuring)
            {
                CurrentState = State.Measuring;
                MeasuringStarted();
            }
        }

        private async Task itermeasurement_MeasuringAsync(object sender, EventArgs e)
        {
            if (CurrentState != State.Measuring)
            {
                CurrentState = State.Measuring;
                await MeasuringStartedAsync();
            }
        }

        /// <summary>
        /// Stopping the timer first makes each armed wait fire once. The start is handed to
        /// Conn.Run, and StartNewMeasurementLocked then takes the connection semaphore.
        /// </summary>
        private void Timer_MicroTimerElapsed(object sender, MicroLibrary.MicroTimerEventArgs e)
        {
            timer.Stop();
            Conn.Run(StartNewMeasurementLocked);
        }

        /// <summary>
        /// Disposes the one-shot timer, then holds Conn.Semaphore while the iteration starts. The
        /// finally block releases it even if the start throws.
        /// </summary>
        private async void WaitTimer_Elapsed(object? state)
        {
            waitTimer!.Dispose();
            await Conn.Semaphore.WaitAsync();
            try
            {
                await itermeasurement_StartNewMeasurementAsync();
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        /// <summary>
        /// Gives the synchronous time-scan start the same semaphore protection as the asynchronous
        /// path.
        /// </summary>
        private async void StartNewMeasurementLocked()
        {
            await Conn.Semaphore.WaitAsync();
            try
            {
                itermeasurement_StartNewMeasurement();
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        /// <summary>
        /// Nothing starts after an abort. At the start of a scan the clock moves: before any scan
        /// has completed, MeasurementStarted2 restarts and _seriesStartTime becomes 0. Later scans
        /// record the elapsed time instead; for example, a second fixed-frequency point starting at
        /// 10.02 s stores 10.02, which becomes its row time.
        /// </summary>
        private void itermeasurement_StartNewMeasurement()
        {
            if (!Aborted)
            {
                if (_scanStarted && _nScans == 0)
                {
                    MeasurementStarted2 = DateTime.Now;
                    _seriesStartTime = 0;
                }
                else if (_scanStarted)
                {
                    _seriesStartTime = GetActualRunTime();
                }
                currentMeasurement!.StartIteration(false, true);
            }
        }

        private async Task itermeasurement_StartNewMeasurementAsync()
        {
            if (!Aborted)
            {
                if (_scanStarted && _nScans == 0)
                {
                    MeasurementStarted2 = DateTime.Now;
                    _seriesStartTime = 0;
                }
                else if (_scanStarted)
                {
                    _seriesStartTime = GetActualRunTime();
                }
                await currentMeasurement!.StartIterationAsync(false, true);
            }
        }

        /// <summary>
        /// The sine is processed only if the run was not aborted and the sub-measurement returned
        /// points; otherwise the result is Redo. In alternating mode a Redo stays on the same
        /// channel. Any other result saves the channel state and moves on: a channel not yet
        /// started is started fresh and the handler returns without InitNextIteration.
        /// </summary>
        protected void itermeasurement_EndMeasurement(object sender, EventArgs e)
        {
            var nextResult = (!Aborted && currentMeasurement!.DataSet.NPoints > 0) ? ProcessNewSineReceived() : enumNewSineResult.Redo;
            currentMeasurement!.Dispose();
            currentMeasurement = null;

            if ((Method as ImpedimetricMethodBase)!.MuxMethod == MuxMethod.Alternatingly && nextResult != enumNewSineResult.Redo)
            {
                _alternatingChannelStartingTime![LastMuxChannel] = MeasurementStarted2;
                _alternatingChannelSeriesStartTime![LastMuxChannel] = _seriesStartTime;
                _alternatingChannelNScans![LastMuxChannel] = _nScans;
                _alternatingChannelActualCRByte![LastMuxChannel] = ActualCR.CRbyte;
                LastMuxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(LastMuxChannel);
                // For example, with channels 0 and 2 where only 0 has started, finishing a point
                // on 0 moves to 2, and StartMeasurement creates channel 2's curve.
                if (LastMuxChannel > -1 && !_alternatingChannelEISData!.ContainsKey(LastMuxChannel))
                {
                    _iterationMethod = _alternatingChannelIterationMethod![LastMuxChannel];
                    StartMeasurement(init: false, OCPDetermined: false);
                    return;
                }
                else if ((nextResult == enumNewSineResult.NotFinished || (nextResult == enumNewSineResult.Finished && LastMuxChannel > -1)) && (_alternatingChannelEISData!.ContainsKey(LastMuxChannel) || LastMuxChannel == -1))
                {
                    // Reached when the next channel has data already or the walk ran past the last
                    // channel (-1), which wraps to the first channel. The result is forced to
                    // NotFinished, so a Finished result with channels left moves on to the next
                    // channel. Only a Finished result on the last channel in order falls through
                    // unchanged.
                    if (LastMuxChannel == -1)
                        LastMuxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(-1);
                    Conn.SetMuxChannel(LastMuxChannel);
                    nextResult = enumNewSineResult.NotFinished;
                    _currentEISdata = _alternatingChannelEISData![LastMuxChannel];
                    _iterationMethod = _alternatingChannelIterationMethod![LastMuxChannel];
                    MeasurementStarted2 = _alternatingChannelStartingTime![LastMuxChannel];
                    _seriesStartTime = _alternatingChannelSeriesStartTime![LastMuxChannel];
                    _nScans = _alternatingChannelNScans![LastMuxChannel];
                    // Restores every saved value of the resumed channel so its scan clock, scan
                    // count and range continue where they stopped.
                    ActualCR = new CurrentRange(_alternatingChannelActualCRByte![LastMuxChannel]);
                }
            }

            // InitNextIteration sees the result after any channel change.
            InitNextIteration(nextResult);

            // Redo repeats without the interval wait. A Finished or aborted run asks the derived
            // class for the next channel and finishes when none is set or the run was aborted.
            if (!Aborted && nextResult != enumNewSineResult.Finished)
                MeasureNextIteration(nextResult == enumNewSineResult.Redo);
            else if (Aborted || !SetNextMUXChannel())
                FinishMeasurement();
        }

        /// <summary>
        /// Asynchronous mirror of itermeasurement_EndMeasurement with the same channel decisions
        /// and order of steps.
        /// </summary>
        protected async Task itermeasurement_EndMeasurementAsync(object sender, EventArgs e)
        {
            var nextResult = (!Aborted && currentMeasurement!.DataSet.NPoints > 0) ? await ProcessNewSineReceivedAsync() : enumNewSineResult.Redo;
            currentMeasurement!.Dispose();
            currentMeasurement = null;

            if ((Method as ImpedimetricMethodBase)!.MuxMethod == MuxMethod.Alternatingly && nextResult != enumNewSineResult.Redo)
            {
                _alternatingChannelStartingTime![LastMuxChannel] = MeasurementStarted2;
                _alternatingChannelSeriesStartTime![LastMuxChannel] = _seriesStartTime;
                _alternatingChannelNScans![LastMuxChannel] = _nScans;
                _alternatingChannelActualCRByte![LastMuxChannel] = ActualCR.CRbyte;
                LastMuxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(LastMuxChannel);
                if (LastMuxChannel > -1 && !_alternatingChannelEISData!.ContainsKey(LastMuxChannel))
                {
                    _iterationMethod = _alternatingChannelIterationMethod![LastMuxChannel];
                    await StartMeasurementAsync(init: false, OCPDetermined: false);
                    return;
                }
                else if ((nextResult == enumNewSineResult.NotFinished || (nextResult == enumNewSineResult.Finished && LastMuxChannel > -1)) && (_alternatingChannelEISData!.ContainsKey(LastMuxChannel) || LastMuxChannel == -1))
                {
                    if (LastMuxChannel == -1)
                        LastMuxChannel = GetImpedimetricMethod().GetNextSelectedMuxChannel(-1);
                    await Conn.SetMuxChannelAsync(LastMuxChannel);
                    nextResult = enumNewSineResult.NotFinished;
                    _currentEISdata = _alternatingChannelEISData![LastMuxChannel];
                    _iterationMethod = _alternatingChannelIterationMethod![LastMuxChannel];
                    MeasurementStarted2 = _alternatingChannelStartingTime![LastMuxChannel];
                    _seriesStartTime = _alternatingChannelSeriesStartTime![LastMuxChannel];
                    _nScans = _alternatingChannelNScans![LastMuxChannel];
                    ActualCR = new CurrentRange(_alternatingChannelActualCRByte![LastMuxChannel]);
                }
            }

            InitNextIteration(nextResult);

            if (!Aborted && nextResult != enumNewSineResult.Finished)
                await MeasureNextIterationAsync(nextResult == enumNewSineResult.Redo);
            else if (Aborted || !await SetNextMUXChannelAsync())
                await FinishMeasurementAsync();
        }

        /// <summary>
        /// Data is processed by the sub-measurement, whose end event runs ProcessNewSineReceived;
        /// the returned _exit tells the base loop whether to stop.
        /// </summary>
        protected override bool MeasureIterate()
        {
            currentMeasurement!.ProcessData();
            return _exit;
        }

        protected override async Task<bool> MeasureIterateAsync()
        {
            await currentMeasurement!.ProcessDataAsync();
            return _exit;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this tests for 'Z' at any time, or for '*' once the
        /// sub-measurement is finished. Either character is popped and ends the run as aborted; any
        /// other input goes to the sub-measurement.
        /// </summary>
        public override void ProcessData()
        {
            if (Conn.GetBuffer().Peek() == 'Z' || (currentMeasurement?.IsFinished() ?? false) && Conn.GetBuffer().Peek() == '*')
            {
                Conn.GetBuffer().Pop(1, 0);
                Aborted = true;
                FinishMeasurement();
            }
            else
                currentMeasurement?.ProcessData();
        }

        /// <summary>
        /// Same test as ProcessData; the second peek for '*' runs only if the first character was
        /// not 'Z' and the sub-measurement is finished.
        /// </summary>
        public override async Task ProcessDataAsync()
        {
            var res = await Conn.GetBuffer().PeekAsync();
            if (res == 'Z' || (currentMeasurement?.IsFinished() ?? false) && await Conn.GetBuffer().PeekAsync() == '*')
            {
                await Conn.GetBuffer().PopAsync(1, 0);
                Aborted = true;
                await FinishMeasurementAsync();
            }
            else if (currentMeasurement is not null)
            {
                await currentMeasurement.ProcessDataAsync();
            }
        }

        /// <summary>
        /// While the versus-OCP pre-measurement runs or is on hold, only it is aborted. Otherwise
        /// Aborted makes the end handler skip processing and finish.
        /// </summary>
        public override void Abort()
        {
            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
                VsOCP.Abort();
            else
            {
                Aborted = true;
                timer?.Stop();
                currentMeasurement?.Abort();
            }
        }

        /// <summary>
        /// Asynchronous abort disposes waitTimer where the synchronous one stops the MicroTimer.
        /// </summary>
        public override async Task AbortAsync()
        {
            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
                await VsOCP.AbortAsync();
            else
            {
                Aborted = true;
                if (waitTimer is not null)
                    waitTimer.Dispose();
                if (currentMeasurement is not null)
                    await currentMeasurement.AbortAsync();
            }
        }

        /// <summary>
        /// Forwards to the versus-OCP phase while that runs; otherwise it sends the StringTable
        /// command to the device and adjusts the countdown.
        /// </summary>
        public override void SkipPretreatment()
        {
            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
            {
                VsOCP.SkipPhase();
            }
            else
            {
                Conn.WriteMessage(StringTable.Get(-932519464));
                AdjustCountdown();
            }
        }

        public override async Task SkipPretreatmentAsync()
        {
            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
            {
                await VsOCP.SkipPhaseAsync();
            }
            else
            {
                await Conn.WriteMessageAsync(StringTable.Get(-932519464));
                AdjustCountdown();
            }
        }

        /// <summary>
        /// Stops the time-scan timer and detaches its handler. Outside stage mode, a normal end
        /// sends the end command and reads a '*' packet with timeout value 1000. The cell is then
        /// left on at the standby potential, or switched off when the method asks for that or the
        /// run was aborted. All curves are finalised before the base class finishes.
        /// </summary>
        protected override void FinishMeasurement()
        {
            Conn.RaiseMessage("Measurement ended, ResetCommunication");
            if ((Method as ImpedimetricMethodBase)!.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
            {
                timer.Stop();
                timer.MicroTimerElapsed -= Timer_MicroTimerElapsed;
                timer.Enabled = false;
            }

            // The cell-off command here covers normal ends; the aborted case is handled in the
            // block below, so the cell is not switched off twice.
            if (!Aborted && !_stageMode)
            {
                Conn.WriteMessage(StringTable.Get(-932519240));
                Conn.ReadPacketWithTimeout('*', 0, 1000L, true, null);
                if (!(Method as ImpedimetricMethodBase)!.CellOnAfterMeasurement)
                    Conn.SendModeCellStateRanges(CalnoRen.Comm.EnumMode.Potentiostatic, false, ActualCR, null);
            }
            if (!_stageMode)
            {
                if ((Method as ImpedimetricMethodBase)!.CellOnAfterMeasurement)
                {
                    Conn.SetPotential(GetImpedimetricMethod().StandbyPotential);
                    Conn.SendModeCellStateRanges(CalnoRen.Comm.EnumMode.Potentiostatic, true, ActualCR, null);
                }
                else if (Aborted)
                    Conn.SendModeCellStateRanges(CalnoRen.Comm.EnumMode.Potentiostatic, false, ActualCR, null);
            }

            // Each EIS curve and each of its sub-scans is finalised with FinishWithHash(true),
            // then each private curve with Finish(true).
            foreach (var c in EISdata)
            {
                c.FinishWithHash(true);
                if (c.HasSubScans)
                {
                    var l = c.GetSubScans();
                    foreach (var curve in l)
                        curve.FinishWithHash(true);
                }
            }

            foreach (var c in _privCurves)
            {
                c.Finish(true);
            }
            base.FinishMeasurement();
        }

        /// <summary>
        /// Asynchronous mirror of FinishMeasurement; for time scans it disposes waitTimer instead
        /// of stopping the MicroTimer.
        /// </summary>
        protected override async Task FinishMeasurementAsync()
        {
            Conn.RaiseMessage("Measurement ended, ResetCommunication");
            if ((Method as ImpedimetricMethodBase)!.ScanType == CalnoRen.Techniques.Impedance.enumScanType.TimeScan)
            {
                if (waitTimer != null)
                    waitTimer.Dispose();
            }

            if (!Aborted && !_stageMode)
            {
                await Conn.WriteMessageAsync(StringTable.Get(-932519240));
                await Conn.ReadPacketWithTimeoutAsync('*', 0, 1000L, true, null);
                if (!(Method as ImpedimetricMethodBase)!.CellOnAfterMeasurement)
                    await Conn.SendModeCellStateRangesAsync(CalnoRen.Comm.EnumMode.Potentiostatic, false, ActualCR, null);
            }
            if (!_stageMode)
            {
                if ((Method as ImpedimetricMethodBase)!.CellOnAfterMeasurement)
                {
                    await Conn.SetPotentialAsync(GetImpedimetricMethod().StandbyPotential);
                    await Conn.SendModeCellStateRangesAsync(CalnoRen.Comm.EnumMode.Potentiostatic, true, ActualCR, null);
                }
                else if (Aborted)
                    await Conn.SendModeCellStateRangesAsync(CalnoRen.Comm.EnumMode.Potentiostatic, false, ActualCR, null);
            }

            foreach (var c in EISdata)
            {
                c.FinishWithHash(true);
                if (c.HasSubScans)
                {
                    var l = c.GetSubScans();
                    foreach (var curve in l)
                        curve.FinishWithHash(true);
                }
            }

            foreach (var c in _privCurves)
            {
                c.Finish(true);
            }
            await base.FinishMeasurementAsync();
        }

        /// <summary>
        /// Reads the DC current straight from the ADC; CalnoRen3 reads the channel without PGA
        /// gain.
        /// </summary>
        private int GetDCCurrentHW()
        {
            CalnoRen3Capabilities? ps3Cap;
            // For range bytes below 3, a RemoteControl command is sent and the thread then sleeps
            // 250 / 10^CRbyte ms: 250 ms at byte 0, 25 ms at byte 1 and 2 ms at byte 2, since 2.5
            // is truncated.
            if (ActualCR.CRbyte < 3)
            {
                Conn.RemoteControl('I', 4L, 0L);
                //let ADC catch up after switching range
                PSThread.Sleep((int)(250 / Math.Pow(10, ActualCR.CRbyte)));
            }

            // The raw ADC reading is cast to int and used as the digital DC current.
            ps3Cap = Conn.Capabilities as CalnoRen3Capabilities;
            if (ps3Cap != null)
                return (int)Conn.ReadRawAdc(ps3Cap.ChannelCurrentNoPGA);
            else
                return (int)Conn.ReadRawAdc(Conn.Capabilities.ChannelCurrent);
        }

        /// <summary>
        /// Asynchronous mirror of GetDCCurrentHW; the pause after the range command uses the same
        /// PSThread.Sleep.
        /// </summary>
        private async Task<int> GetDCCurrentHWAsync()
        {
            CalnoRen3Capabilities? ps3Cap;
            if (ActualCR.CRbyte < 3)
            {
                await Conn.RemoteControlAsync('I', 4L, 0L);
                //let ADC catch up after switching range
                PSThread.Sleep((int)(250 / Math.Pow(10, ActualCR.CRbyte)));
            }

            ps3Cap = Conn.Capabilities as CalnoRen3Capabilities;
            if (ps3Cap != null)
                return (int)await Conn.ReadRawAdcAsync(ps3Cap.ChannelCurrentNoPGA);
            else
                return (int)await Conn.ReadRawAdcAsync(Conn.Capabilities.ChannelCurrent);
        }

        /// <summary>
        /// Turns one received sine into a stored row. It aligns the potential and current curves,
        /// raises the curve events and computes impedance values. If autoranging asks for a repeat,
        /// it returns before storing anything or counting a scan; otherwise it stores the row,
        /// checks the limits and the finish test, and returns Finished or NotFinished.
        /// </summary>
        protected enumNewSineResult ProcessNewSineReceived()
        {
            SineCurve sineCurvei_nopga = new SineCurve(currentMeasurement!.GetImpedimetricMethod(), currentMeasurement.DataSet.GetLastTimeDataArray(), currentMeasurement.DataSet.GetLastCurrentDataArray());
            // Overloads are counted on the raw current samples before the curves are shifted.
            bool IOvl = sineCurvei_nopga.GetNOverloads() > 0;

            SineCurve sineCurvei_pga;

            // On CalnoRen3 the potential curve comes from the iteration method; other devices take
            // the potential samples from the data set.
            if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                sineCurvei_pga = currentMeasurement.GetImpedimetricMethod().GetSineCurve();
            else
                sineCurvei_pga = new SineCurve(currentMeasurement.GetImpedimetricMethod(), currentMeasurement.DataSet.GetLastTimeDataArray(), currentMeasurement.DataSet.GetLastPotentialDataArray());

            // Both curves shift by the same number of points, taken from the potential curve, so
            // the phase between them is kept.
            int sineXPointsShift = sineCurvei_pga.GetSineXPointsShift();
            sineCurvei_pga = sineCurvei_pga.ShiftCurve(sineXPointsShift);
            sineCurvei_nopga = sineCurvei_nopga.ShiftCurve(sineXPointsShift);

            DataArray sineCurvei_pgaMD = new DataArray(sineCurvei_pga.YAxisDataArray.Description, sineCurvei_pga.YAxisDataArray.Unit, sineCurvei_pga.YAxisDataArray.ArrayType),
                      sineCurvei_nopgaMD = new DataArray(sineCurvei_nopga.YAxisDataArray.Description, sineCurvei_nopga.YAxisDataArray.Unit, sineCurvei_nopga.YAxisDataArray.ArrayType);

            DataArray sineXValues = new DataArray(sineCurvei_pga.XAxisDataArray.Description, sineCurvei_pga.XAxisDataArray.Unit, sineCurvei_pga.XAxisDataArray.ArrayType);

            // One period is spread over the points. For example, 100 Hz and 50 points give 1 /
            // (100 × 50) = 0.0002 s per point, so the time axis runs from 0 to 0.0098 s.
            float timeinc = 1.0f / (_iterationMethod.Frequency * sineCurvei_pga.NPoints);

            for (int i = 0; i < sineCurvei_pga.NPoints; i++)
            {
                // Each sample has its mean removed and is scaled by the ADC resolution; current
                // samples are also multiplied by the active range factor.
                sineCurvei_pgaMD.Add(new GenericValue((sineCurvei_pga.YAxisDataArray[i].Value - sineCurvei_pga.Ymean) * Conn.Capabilities.ADCPotential.Resolution));
                sineCurvei_nopgaMD.Add(new GenericValue((sineCurvei_nopga.YAxisDataArray[i].Value - sineCurvei_nopga.Ymean) * Conn.Capabilities.ADCCurrent.Resolution * ActualCR.Factor)); //[uA]
                sineXValues.Add(new GenericValue((i * timeinc))); //time (secs)
            }

            // PGStart is refreshed before SetSineCurveXValue and the stored row, both of which
            // read it through GetDCEi.
            PGStart = GetPGStart(_iterationMethod);

            SineCurve sineCurve_PGA = new SineCurve(sineCurvei_pga.Method, sineXValues, sineCurvei_pgaMD, sineCurvei_pga.Frequency);
            SineCurve sineCurve_noPGA = new SineCurve(sineCurvei_nopga.Method, sineXValues, sineCurvei_nopgaMD, sineCurvei_nopga.Frequency);

            SetSineCurveXValue(sineCurve_PGA);
            SetSineCurveXValue(sineCurve_noPGA);

            // The events fire before the autorange check, so subscribers also receive curves from
            // iterations that are then discarded as Redo.
            this.NewSineECurve?.Invoke(this, sineCurve_PGA);
            this.NewSineICurve?.Invoke(this, sineCurve_noPGA);
            this.NewSineCurves?.Invoke(this, (sineCurve_noPGA, sineCurve_PGA, null));

            int idcDigital;
            // CalnoRen3 measures the DC current separately; other devices use the rounded mean of
            // the raw current samples.
            if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                idcDigital = GetDCCurrentHW();
            else
                idcDigital = (int)Math.Round(sineCurvei_nopga.Ymean); //calculate average at mid digital value

            // Real and Imag come back rebuilt from the calibrated magnitude and phase; Iac and
            // Idcdata have the PGA factor divided out.
            CalculateCorrectedValues(
                sineCurvei_pga,
                sineCurvei_nopga,
                out double Real,
                out double Imag,
                out double Phi,
                out double Iac,
                idcDigital,
                out double Idcdata,
                out double Vdcdata,
                out double Vac);

            // True at the first frequency of a frequency scan, or for a fixed frequency before any
            // scan has completed.
            bool firstAlternatingScanOfSeries = (((Method as ImpedimetricMethodBase)!.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan && _iFreq == 0) || ((Method as ImpedimetricMethodBase)!.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed && _nScans == 0));

            // A true return discards this sine as Redo. Otherwise orgCR becomes the range attached
            // to both current readings below.
            bool returnValue = AutoRange(sineCurvei_nopga, idcDigital, firstAlternatingScanOfSeries, out sbyte orgCR);

            if (returnValue)
            {
                return enumNewSineResult.Redo;
            }

            // Overload takes precedence over underload. Underload means a raw peak-to-peak span
            // below MaxRawValue × LowResolutionADC; for example, 1000 × 0.05 flags spans under 50
            // counts.
            ReadingStatus status = ReadingStatus.OK;

            if (IOvl)
                status = ReadingStatus.Overload;
            else if (sineCurvei_nopga.MaxY - sineCurvei_nopga.MinY < Conn.Capabilities.ADCCurrent.MaxRawValue * Conn.Capabilities.EISsettings.LowResolutionADC)
                status = ReadingStatus.Underload;

            // A scan is counted when its first-frequency row is stored.
            if (_iFreq == 0)
                _nScans++;

            // The auxiliary input is read only when the extra-value mask includes it; otherwise
            // NaN is stored.
            float aux = (GetImpedimetricMethod().ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput
                ? Conn.AuxInputSelected!.ConvertAuxValue(Conn.Capabilities.ADCAuxiliary.FromRaw(Conn.ReadAnalogInput(0), true))
                : float.NaN;

            CurrentRange currentRange = new(orgCR);
            // Every row of one scan carries the same time, TimeOffset plus the scan start. The DC
            // current is multiplied by the factor of the range in orgCR.
            _currentEISdata!.AddRow(_iFreq,
                   TimeOffset + _seriesStartTime,
                   GetDCEi(PGStart),
                   _iterationMethod.Frequency,
                   new CurrentReading(Idcdata * currentRange.Factor, currentRange, status, TimingStatus.Unknown),
                   new CurrentReading(Iac, currentRange, status, TimingStatus.Unknown),
                   Real,
                   Imag,
                   Phi,
                   Vdcdata,
                   Vac,
                   _iterationMethod,
                   sineCurvei_nopga.Ymean,
                   aux
                   );

            //auto abort
            _exit = (GetImpedimetricMethod().UseLimitMinValue && GetImpedimetricMethod().LimitMinValue > Iac);
            // Each limit applies only when enabled. For example, LimitMaxValue 5 with Iac 6 sets
            // _exit, and the result is Finished.
            _exit |= (GetImpedimetricMethod().UseLimitMaxValue && GetImpedimetricMethod().LimitMaxValue < Iac);

            // The derived finish test runs only when no limit has tripped.
            if (!_exit)
                CheckFinished(ref _exit);

            var returnVal = _exit ? enumNewSineResult.Finished : enumNewSineResult.NotFinished;
            return returnVal;
        }

        /// <summary>
        /// Asynchronous mirror of ProcessNewSineReceived, with the same order of steps and the same
        /// Redo point before any row is stored.
        /// </summary>
        protected async Task<enumNewSineResult> ProcessNewSineReceivedAsync()
        {
            SineCurve sineCurvei_nopga = new SineCurve(currentMeasurement!.GetImpedimetricMethod(), currentMeasurement.DataSet.GetLastTimeDataArray(), currentMeasurement.DataSet.GetLastCurrentDataArray());
            bool IOvl = sineCurvei_nopga.GetNOverloads() > 0;

            SineCurve sineCurvei_pga;

            if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                sineCurvei_pga = currentMeasurement.GetImpedimetricMethod().GetSineCurve();
            else
                sineCurvei_pga = new SineCurve(currentMeasurement.GetImpedimetricMethod(), currentMeasurement.DataSet.GetLastTimeDataArray(), currentMeasurement.DataSet.GetLastPotentialDataArray());

            int sineXPointsShift = sineCurvei_pga.GetSineXPointsShift();
            sineCurvei_pga = sineCurvei_pga.ShiftCurve(sineXPointsShift);
            sineCurvei_nopga = sineCurvei_nopga.ShiftCurve(sineXPointsShift);

            DataArray
                sineCurvei_pgaMD = new(sineCurvei_pga.YAxisDataArray.Description, sineCurvei_pga.YAxisDataArray.Unit, sineCurvei_pga.YAxisDataArray.ArrayType),
                sineCurvei_nopgaMD = new(sineCurvei_nopga.YAxisDataArray.Description, sineCurvei_nopga.YAxisDataArray.Unit, sineCurvei_nopga.YAxisDataArray.ArrayType);

            DataArray sineXValues = new(sineCurvei_pga.XAxisDataArray.Description, sineCurvei_pga.XAxisDataArray.Unit, sineCurvei_pga.XAxisDataArray.ArrayType);

            float timeinc = 1.0f / (_iterationMethod.Frequency * sineCurvei_pga.NPoints);

            for (int i = 0; i < sineCurvei_pga.NPoints; i++)
            {
                sineCurvei_pgaMD.Add(new GenericValue((sineCurvei_pga.YAxisDataArray[i].Value - sineCurvei_pga.Ymean) * Conn.Capabilities.ADCPotential.Resolution));
                sineCurvei_nopgaMD.Add(new GenericValue((sineCurvei_nopga.YAxisDataArray[i].Value - sineCurvei_nopga.Ymean) * Conn.Capabilities.ADCCurrent.Resolution * ActualCR.Factor)); //[uA]
                sineXValues.Add(new GenericValue((i * timeinc))); //time (secs)
            }

            PGStart = GetPGStart(_iterationMethod);

            SineCurve sineCurve_PGA = new(sineCurvei_pga.Method, sineXValues, sineCurvei_pgaMD, sineCurvei_pga.Frequency);
            SineCurve sineCurve_noPGA = new(sineCurvei_nopga.Method, sineXValues, sineCurvei_nopgaMD, sineCurvei_nopga.Frequency);

            SetSineCurveXValue(sineCurve_PGA);
            SetSineCurveXValue(sineCurve_noPGA);

            this.NewSineECurve?.Invoke(this, sineCurve_PGA);
            this.NewSineICurve?.Invoke(this, sineCurve_noPGA);
            this.NewSineCurves?.Invoke(this, (sineCurve_noPGA, sineCurve_PGA, null));

            int idcDigital;
            if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                idcDigital = await GetDCCurrentHWAsync();
            else
                idcDigital = (int)Math.Round(sineCurvei_nopga.Ymean); //calculate average at mid digital value

            double Real, Imag, Phi, Iac, Idcdata, Vdcdata, Vac;
            CalculateCorrectedValues(sineCurvei_pga, sineCurvei_nopga, out Real, out Imag, out Phi, out Iac, idcDigital, out Idcdata, out Vdcdata, out Vac);

            bool firstAlternatingScanOfSeries = (((Method as ImpedimetricMethodBase)!.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan && _iFreq == 0) || ((Method as ImpedimetricMethodBase)!.FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed && _nScans == 0));
            sbyte orgCR;
            bool returnValue = AutoRange(sineCurvei_nopga, idcDigital, firstAlternatingScanOfSeries, out orgCR);

            if (returnValue)
            {
                return enumNewSineResult.Redo;
            }

            ReadingStatus status = ReadingStatus.OK;
            if (IOvl)
                status = ReadingStatus.Overload;
            else if ((sineCurvei_nopga.MaxY - sineCurvei_nopga.MinY) < (Conn.Capabilities.ADCCurrent.MaxRawValue * Conn.Capabilities.EISsettings.LowResolutionADC))
                status = ReadingStatus.Underload;

            if (_iFreq == 0)
                _nScans++;

            float aux = float.NaN;
            if ((GetImpedimetricMethod().ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput)
            {
                var auxInput = Conn.AuxInputSelected!;
                var auxChannel = Conn.Capabilities.ADCAuxiliary;
                var raw = await Conn.ReadAnalogInputAsync(0);
                aux = auxInput.ConvertAuxValue(auxChannel.FromRaw(raw, true));
            }
            else
                aux = float.NaN;

            CurrentRange currentRange = new CurrentRange(orgCR);
            _currentEISdata!.AddRow(_iFreq,
                    TimeOffset + _seriesStartTime,
                    GetDCEi(PGStart),
                    _iterationMethod.Frequency,
                    new CurrentReading(Idcdata * currentRange.Factor, currentRange, status, TimingStatus.Unknown),
                    new CurrentReading(Iac, currentRange, status, TimingStatus.Unknown),
                    Real,
                    Imag,
                    Phi,
                    Vdcdata,
                    Vac,
                    _iterationMethod,
                    sineCurvei_nopga.Ymean,
                    aux
                    );

            //auto abort
            _exit = (GetImpedimetricMethod().UseLimitMinValue && GetImpedimetricMethod().LimitMinValue > Iac);
            _exit |= (GetImpedimetricMethod().UseLimitMaxValue && GetImpedimetricMethod().LimitMaxValue < Iac);

            if (!_exit)
                CheckFinished(ref _exit);

            var returnVal = _exit ? enumNewSineResult.Finished : enumNewSineResult.NotFinished;
            return returnVal;
        }

        /// <summary>
        /// The x value attached to a sine depends on the scan type: the DC value for PG scans, the
        /// series time for time scans, and nothing for fixed scans.
        /// </summary>
        private void SetSineCurveXValue(SineCurve sine)
        {
            switch ((Method as ImpedimetricMethodBase)!.ScanType)
            {
                case CalnoRen.Techniques.Impedance.enumScanType.PGScan: sine.DC = GetDCEi(PGStart); break;
                case CalnoRen.Techniques.Impedance.enumScanType.TimeScan: sine.Time = (float)TimeOffset + _seriesStartTime; break;
                case CalnoRen.Techniques.Impedance.enumScanType.Fixed: break;
            }
        }

        /// <summary>
        /// Returns 10^(gain − 1): gain 1 gives 1, 2 gives 10 and 3 gives 100. A gain of 0 leaves
        /// the factor at 1.
        /// </summary>
        private double GetCurrentFactor()
        {
            double current;
            current = 1;
            if (_iterationMethod.PGAgain > 0)
                current = Math.Pow(10, _iterationMethod.PGAgain - 1);
            return current;
        }

        /// <param name="ac_pga">PG AC</param>
        /// <param name="ac">AC</param>
        /// <param name="dc">IdcDigital</param>
        private void CalculateCorrectedValues(SineCurve ac_pga, SineCurve ac, out double Real, out double Imag, out double Phi, out double Iac, int dc, out double Idcdata, out double Vdcdata, out double Vac)
        {
            // Computes AC and DC current, potential on supported devices, and impedance from the
            // DFTs of both curves. Magnitude and phase go through the device calibration, and the
            // rectangular parts are then rebuilt from them.
            double PGAgain;

            DeviceCapabilities cap = Conn.Capabilities;

            // The RMS of the raw current is scaled to physical units and then divided by the PGA
            // factor; a gain factor of 10 divides Iac by 10.
            MathFunctions.GetACRMS(ac, out Iac);
            Iac = Iac * cap.ADCCurrent.Resolution * cap.ADCCurrent.Gain * ActualCR.Factor;
            PGAgain = GetCurrentFactor();
            Iac = Iac / PGAgain;

            Idcdata = cap.ADCCurrent.FromRaw(dc, true);
            Idcdata = Idcdata / PGAgain;

            // Only CalnoRen4 capabilities provide AC and DC potential; other devices store NaN.
            if (cap is CalnoRen4Capabilities)
            {
                MathFunctions.GetACRMS(ac_pga, out Vac);
                Vac = Vac * cap.ADCPotential.Resolution;
                Vdcdata = cap.ADCPotential.FromRaw(ac_pga.Ymean, true);
            }
            else
            {
                Vac = double.NaN;
                Vdcdata = double.NaN;
            }

            double Vr, Vi, A;
            // Both curves go through the same DFT, so their ratio gives the impedance at the sine
            // frequency.
            MathFunctions.DFT(ac_pga, out Vr, out Vi);
            double Ir, Ii;
            MathFunctions.DFT(ac, out Ir, out Ii);

            // CalnoRen4 converts both DFT results before dividing them. The current chain yields
            // µA, hence the /1e6, and the PGA factor is divided out.
            if (cap.DeviceType == enumDeviceType.CalnoRen4)
            {
                Vr = Vr * cap.ADCPotential.Resolution * cap.ADCPotential.Gain;
                Vi = Vi * cap.ADCPotential.Resolution * cap.ADCPotential.Gain;
                Ir = Ir * cap.ADCCurrent.Resolution * cap.ADCCurrent.Gain * ActualCR.Factor / 1e6 / PGAgain;
                Ii = Ii * cap.ADCCurrent.Resolution * cap.ADCCurrent.Gain * ActualCR.Factor / 1e6 / PGAgain;
            }

            // Impedance is the complex quotient of potential over current, and A is its magnitude;
            // for example, Real 3 and Imag 4 give A = 5.
            MathFunctions.DivComplex(Vr, Vi, Ir, Ii, out Real, out Imag);
            A = Math.Sqrt(Math.Pow(Real, 2) + Math.Pow(Imag, 2));

            // CalnoRen3 scales the magnitude after the division by the MDAC factor, the PGA factor
            // and the range. Example: MDAC 8192 gives 0.5 × 0.3495 / 2.1 ≈ 0.0832. Atan here
            // yields −90 to +90 degrees, while the other branch uses Atan2 over the full circle.
            if (cap.DeviceType == enumDeviceType.CalnoRen3)
            {
                int MDAC = _iterationMethod.MDAC;
                double MDAFactor;
                MDAFactor = (MDAC / 16384f) * 0.3495;
                MDAFactor = (MDAFactor) / (2.1f);

                A = A * MDAFactor;
                A = A * PGAgain;
                A = A / ActualCR.Factor * 1e6;
                // For example, Real 3 and Imag −3 give Atan(−1) = −45°, while Atan2 with Real −3
                // and Imag 3 gives 135°.
                Phi = Math.Atan(Imag / Real) * 360.0 / 2.0 / Math.PI;
            }
            else
                Phi = Math.Atan2(Imag, Real) * 360.0 / 2.0 / Math.PI;

            // The calibration may adjust magnitude and phase. Real and Imag are then recomputed
            // from the corrected A and Phi, so they always match the corrected polar values.
            Conn.Capabilities.EISCalibration.CorrectMeasuredValue(_iterationMethod, Conn.Capabilities.HardwareRevision, ref Real, ref Imag, Vr, Vi, Ir, Ii, ref Phi, ref A);
            Real = GetRealPart(A, Phi);
            Imag = GetImaginaryPart(A, Phi);
        }

        /// <summary>
        /// Phi is in degrees; for example, A 5 and Phi 53.13° give a real part of 3.0 and, below,
        /// an imaginary part of 4.0.
        /// </summary>
        internal static double GetRealPart(double A, double Phi) => A * Math.Cos(Phi / 360.0 * 2.0 * Math.PI);

        internal static double GetImaginaryPart(double A, double Phi) => A * Math.Sin(Phi / 360.0 * 2.0 * Math.PI);

        /// <summary>
        /// NotFinished continues, Finished ends the run or the channel cycle, and Redo repeats the
        /// iteration without the interval wait.
        /// </summary>
        protected enum enumNewSineResult { NotFinished, Finished, Redo, MeasureE };

        /// <summary>
        /// Assigned to ActualCR on every start, including stage and channel starts.
        /// </summary>
        protected abstract CurrentRange StartingCR { get; }

        protected abstract void VsOCP_VersusOCPEnded(object sender, VersusOCPResult vsOCPResult);

        protected abstract Task VsOCP_VersusOCPEndedAsync(object sender, VersusOCPResult vsOCPResult);

        /// <summary>
        /// Called after any channel switch and before the next iteration or the finish.
        /// </summary>
        protected abstract void InitNextIteration(enumNewSineResult res);

        /// <summary>
        /// Sets the next MUX channel.
        /// </summary>
        /// <returns>True if the next channel was set correctly or False if no channel was set due to Conn problems.</returns>
        protected abstract bool SetNextMUXChannel();

        protected abstract System.Threading.Tasks.Task<bool> SetNextMUXChannelAsync();

        /// <summary>
        /// Supplies the DC value for each stored row and for the x value of PG-scan sine curves.
        /// </summary>
        protected abstract IDataValue GetDCEi(double value);
        protected abstract float PGStart { get; set; }
        protected abstract float GetPGStart(ImpedimetricIterationMethodBase method);

        /// <summary>
        /// Returns true to discard the current sine and measure it again.
        /// </summary>
        protected abstract bool AutoRange(SineCurve sineI, int idcDigital, bool firstScanOfSeries, out sbyte orgCR);

        /// <summary>
        /// Called only when neither current limit has tripped.
        /// </summary>
        protected abstract void CheckFinished(ref bool finished);

        /// <summary>
        /// Helper for derived classes that picks the next current range and PGA gain from one
        /// current sine. ActualCR is changed directly. The new gain is written back through PGAgain
        /// only when it differs and is not overridden. IOvl reports whether any sample overloaded.
        /// </summary>
        protected void AutoRanging(SineCurve sineI, double nextFreq, ref byte PGAgain, int IdcDigital, out bool IOvl, out string error)
        {
            error = string.Empty;

            EISSettings eisSettings = Conn.Capabilities.EISsettings;
            DeviceCapabilities cap = Conn.Capabilities;

            int oldPGA = PGAgain;
            sbyte orgCR = ActualCR.CRbyte;

            // check for overload status bits
            IOvl = sineI.GetNOverloads() > 0;

            // Range steps stay within the method's minimum and maximum current range.
            bool canDecreaseRange = ActualCR > GetImpedimetricMethod().Ranging.MinimumCurrentRange;
            bool canIncreaseRange = ActualCR < GetImpedimetricMethod().Ranging.MaximumCurrentRange;

            // lowRes and highRes compare the raw peak-to-peak span with fractions of the ADC
            // maximum; the two thresholds come from the EIS settings.
            bool lowRes = (sineI.MaxY - sineI.MinY) < (cap.ADCCurrent.MaxRawValue * (eisSettings.LowResolutionADC));
            bool highRes = (sineI.MaxY - sineI.MinY) > (cap.ADCCurrent.MaxRawValue * (eisSettings.HighResolutionADC));

            bool increaseRange = false;
            bool decreaseRange = false;
            bool fitsInWindow = false;

            // check whether lower range would fit
            bool fitsLowerRange = false;
            // Half-amplitude above the mean, used to test whether the signal would fit one range
            // lower.
            double mardiff = (sineI.MaxY - sineI.Ymean);
            if (canDecreaseRange)
            {
                // A lower range is allowed only when the next frequency is below that range's
                // maximum frequency.
                fitsLowerRange = nextFreq < (eisSettings.GetMaxFreqForRange(ActualCR.CRbyte - 1));
                int mid = (cap.ADCCurrent.MaxRawValue / 2);
                // DC ± amplitude is magnified ten times around mid-scale and must stay between 10%
                // and 90% of the ADC maximum. For example, MaxRawValue 1000, IdcDigital 510 and
                // mardiff 20 give 400 and 800, which fit between 100 and 900; with mardiff 45,
                // idc2 is 1050 and does not fit.
                int idc1 = (int)((IdcDigital - mardiff - mid) * 10 + mid);
                int idc2 = (int)((IdcDigital + mardiff - mid) * 10 + mid);
                int sx1 = (int)(cap.ADCCurrent.MaxRawValue * 0.1); //to accommodate low resolution
                int sx2 = (int)(cap.ADCCurrent.MaxRawValue * 0.9); //to accommodate low resolution
                // reduce sides from 10% each
                fitsInWindow = idc1 > sx1 && idc2 < sx2;

                fitsLowerRange &= fitsInWindow;
            }

            // If lower PGA (x10) would fit, then no need to change PGA, only CR
            bool fitLowerPGA = PGAgain < GetImpedimetricMethod().MaxPGAgain && (((PGAgain + 1) <= eisSettings.GetMaxPGAgain((float)nextFreq, ActualCR)) & fitsInWindow);

            // Overload wins, then too large a span, then too small a span, so at most one of
            // increaseRange and decreaseRange is set. fitLowerPGA above also needs the same window
            // fit and a gain limit for the next frequency.
            if (IOvl)
                increaseRange = true;
            else if (highRes)
                increaseRange = true;
            else if (lowRes)
                decreaseRange = true;

            // To go less sensitive, one PGA step is dropped first if the gain is above 1,
            // otherwise the range goes up one step. At the maximum range only an error text is
            // set, and which text depends on whether the device supports the next higher range.
            if (increaseRange)
            {
                if (PGAgain > 1)
                    oldPGA = PGAgain - 1;
                else if (canIncreaseRange)
                    orgCR = (sbyte)(ActualCR.CRbyte + 1);
                else
                    error = Conn.Capabilities.SupportsRange(ActualCR.Higher(GetImpedimetricMethod().Ranging)) ? "The data may contain overloaded samples." : string.Format("This overload will not be fixed at this point, since EIS measurements at {0} are not supported by {1}.", ActualCR.Higher(GetImpedimetricMethod().Ranging), Conn.Capabilities);
            }
            // To go more sensitive, a lower range is preferred when it fits; otherwise the PGA
            // goes up one step if that fits.
            if (decreaseRange)
            {
                if (fitsLowerRange)
                    orgCR = (sbyte)(ActualCR.CRbyte - 1);
                else if (fitLowerPGA)
                    oldPGA = PGAgain + 1;

                if (!canDecreaseRange && ActualCR.CRbyte > 0)
                    error = "Data may be lost due to downranging.";
            }

            // CalnoRen4 only: when the signal is within limits but would also fit one range lower,
            // one PGA step is traded for one range step.
            if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen4 && !decreaseRange && !increaseRange && fitsLowerRange && PGAgain > 1)
            {
                orgCR = (sbyte)(ActualCR.CRbyte - 1);
                oldPGA = PGAgain - 1;
            }

            // After a range change the gain is capped at the maximum for the new range and next
            // frequency; for example, a wanted gain of 3 with a maximum of 2 becomes 2.
            if (orgCR != ActualCR.CRbyte)
            {
                ActualCR = CurrentRange.FromCRByte(orgCR);
                var maxPGAgain = eisSettings.GetMaxPGAgain((float)nextFreq, ActualCR);
                if (oldPGA > maxPGAgain)
                    oldPGA = maxPGAgain;
            }
            // An overridden PGA gain is never changed here, although the range still changes.
            if (oldPGA != PGAgain && !_iterationMethod.IsOverridden(ImpedimetricIterationMethodBase.EnumOverrides.PGAgain))
                PGAgain = (byte)oldPGA;
        }
        #endregion
    }
}
