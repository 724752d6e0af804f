using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm;

/// <summary>
/// Base for a live run on a connected instrument. Subclasses supply the synchronous operations, and
/// the default async methods here just call them.
/// </summary>
public abstract class ActiveMeasurement : Measurement
{
    #region Constructor

    /// <summary>
    /// This constructor is used for connected instruments
    /// </summary>
    /// <param name="method">The settings used to initiate the measurement.</param>
    /// <param name="conn">connection to the (PS4) instrument</param>
    /// <param name="muxChannel">The MUX-8 channel (1-8) is only relevant for PS3 instruments. PS4 instruments always return -1.</param>
    /// <param name="measType">Type of measurement.</param>
    /// <param name="taskBarrier">Task barrier to synchronize threads, when running multiple measurements in parallel.</param>
    protected ActiveMeasurement(Method method, ClientConnection conn, int muxChannel, MeasType measType, TaskBarrier taskBarrier = null) : this(method, muxChannel, measType, taskBarrier)
    {
        // The private constructor is reached only through this one, so the connection used by
        // GeneralInit and GetDeviceFW is always assigned here.
        Conn = conn;
    }

    private ActiveMeasurement(Method method, int muxChannel, MeasType measType, TaskBarrier taskBarrier) : base(method)
    {
        // Used for the curves only when the method has no mux method.
        DefaultMuxChannel = muxChannel;
        MeasType = measType;
        TaskBarrier = taskBarrier;
    }

    #endregion

    #region Members

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ClientConnection conn;

    protected ClientConnection Conn
    {
        get { return conn; }
        set { conn = value; }
    }

    protected int DefaultMuxChannel;
    protected MeasType MeasType;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float possibleTemperature = float.NaN;
    protected TaskBarrier TaskBarrier = null;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PhaseChangedHandler phaseChanged;

    /// <summary>
    /// Occurs when changed to a new measurement phase.
    /// </summary>
    public event PhaseChangedHandler PhaseChanged
    {
        // Lock-free subscribe. Delegates are immutable, so Combine builds a new list, and the swap
        // is retried if another thread changed the field between the read and CompareExchange.
        add
        {
            PhaseChangedHandler oldHandler, currentHandler;
            currentHandler = phaseChanged;
            do
            {
                oldHandler = currentHandler;
                PhaseChangedHandler newHandler = (PhaseChangedHandler)Delegate.Combine(oldHandler, value);
                currentHandler = Interlocked.CompareExchange(ref phaseChanged, newHandler, oldHandler);
            }
            while (currentHandler != oldHandler);
        }
        // Same retry loop as add. Removing a handler that was never added leaves the list
        // unchanged.
        remove
        {
            PhaseChangedHandler oldHandler, currentHandler;
            currentHandler = phaseChanged;
            do
            {
                oldHandler = currentHandler;
                PhaseChangedHandler newHandler = (PhaseChangedHandler)Delegate.Remove(oldHandler, value);
                currentHandler = Interlocked.CompareExchange(ref phaseChanged, newHandler, oldHandler);
            }
            while (currentHandler != oldHandler);
        }
    }

    /// <summary>
    /// Writing this field directly skips PhaseChanged.
    /// </summary>
    protected EnumPhase _phase;

    /// <summary>
    /// Gets or sets the current measurement phase; setting it raises <see cref="PhaseChanged"/>.
    /// </summary>
    public virtual EnumPhase Phase
    {
        get { return _phase; }
        set
        {
            _phase = value;
            // The field is read once, so a handler removed concurrently cannot cause a null call.
            // Handlers run on the setter's thread and fire even when the phase value is unchanged.
            phaseChanged?.Invoke(this, value);
        }
    }

    public MeasureVersusOCP VsOCP = null;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal double TimeOffset;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool generalInitDone = false;

    #endregion

    #region Methods

    /// <summary>
    /// Called at end of measurement.
    /// </summary>
    public void OnMeasurementEnded()
    {
        FinishMeasurement();
    }

    /// <summary>
    /// Async version of <see cref="OnMeasurementEnded"/>.
    /// </summary>
    public async Task OnMeasurementEndedAsync()
    {
        await FinishMeasurementAsync();
    }

    /// <summary>
    /// Virtual so a subclass can supply its own reference. Returning NaN means none is set.
    /// </summary>
    internal virtual float GetReferenceValue()
    {
        return possibleTemperature;
    }

    internal virtual void SetReferenceValue(float possibleTemperature)
    {
        this.possibleTemperature = possibleTemperature;
    }

    /// <summary>
    /// Starts the active measurement
    /// </summary>
    /// <exception cref="MeasurementAbortException"></exception>
    public abstract void Start();

    /// <summary>
    /// Asynchonously starts the active measurement.
    /// </summary>
    /// <exception cref="MeasurementAbortException"></exception>
    public virtual async Task StartAsync()
    {
        // NOTE: keep this entire block in sync with StartStageAsync
        // overriden methods are kept in sync. If something changes, do it in all subclasses
        // start measurement
        try
        {
            // The default runs Start synchronously on the caller's thread, and subclasses override
            // it for real async work.
            Start();
        }
        catch (Exception ex)
        {
            // overload to provide instrument type for messaging
            throw ex;
        }
    }

    /// <summary>
    /// Starts a next measurement stage.
    /// </summary>
    /// <param name="timeOffsetInSec">Offset time count from start measurement (when time drift changes or multi stage).</param>
    /// <param name="name">The name for the new stage.</param>
    /// <param name="firstStage">Specify true if this stage is the first stage of a multi-stage measurement.</param>
    /// <param name="resetCR">Specify true to reset the current range first</param>
    /// <param name="overrideStartRange">Optinally specify a start current range override.</param>
    public abstract void StartStage(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange overrideStartRange = null);

    /// <summary>
    /// Async version of <see cref="StartStage(double, string, bool, bool, CurrentRange)"/>.
    /// </summary>
    /// <param name="timeOffsetInSec">Offset time count from start measurement (when time drift changes or multi stage).</param>
    /// <param name="name">The name for the new stage.</param>
    /// <param name="firstStage">Specify true if this stage is the first stage of a multi-stage measurement.</param>
    /// <param name="resetCR">Specify true to reset the current range first</param>
    /// <param name="overrideStartRange">Optinally specify a start current range override.</param>
    public virtual async Task StartStageAsync(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange overrideStartRange = null)
    {
        // NOTE: keep this entire block in sync with StartAsync
        // overriden methods are kept in sync. If something changes, do it in all subclasses
        // start measurement
        try
        {
            StartStage(timeOffsetInSec, name, firstStage, resetCR, overrideStartRange);
        }
        catch (Exception ex)
        {
            // overload to provide instrument type for messaging
            throw ex;
        }
    }

    /// <summary>
    /// RemainingTime is an estimation of how much time is left for the measurement
    /// </summary>
    public abstract TimeSpan RemainingTime { get; }

    internal abstract Task RunMeasurementTaskAsync();

    /// <summary>
    /// Aborts the current measurement.
    /// </summary>
    public abstract void Abort();

    /// <summary>
    /// Aborts the current measurement asynchronously.
    /// </summary>
    public virtual async Task AbortAsync()
    {
        // The default completes synchronously, so the returned task has already finished when it
        // is returned.
        Abort();
    }

    /// <summary>
    /// Skip the rest of the pretreatment.
    /// </summary>
    public abstract void SkipPretreatment();

    /// <summary>
    /// Async version of <see cref="SkipPretreatment"/>.
    /// </summary>
    public virtual async Task SkipPretreatmentAsync()
    {
        SkipPretreatment();
    }

    /// <summary>
    /// Check if instrument supports pausing/holding of measurements.
    /// </summary>
    /// <returns></returns>
    public abstract bool SupportsHold();

    /// <summary>
    /// Gets if instrument supports reverse mode.
    /// </summary>
    public abstract bool ReverseSupported { get; }

    /// <summary>
    /// Check if instrument is in hold mode.
    /// </summary>
    public abstract bool OnHold { get; }

    /// <summary>
    /// Toggle for hold/play measurement
    /// </summary>
    public abstract void ToggleHold();

    /// <summary>
    /// Toggle for hold/play measurement
    /// </summary>
    public virtual async Task ToggleHoldAsync()
    {
        ToggleHold();
    }

    public abstract void ProcessData();

    /// <summary>
    /// Async version of <see cref="ProcessData"/>.
    /// </summary>
    public virtual async Task ProcessDataAsync()
    {
        ProcessData();
    }

    /// <summary>
    /// Runs at most once per instance. The flag is set before the work, so if a step throws, a
    /// later call will not retry it.
    /// </summary>
    protected void GeneralInit()
    {
        if (!generalInitDone)
        {
            generalInitDone = true;

            // The guard keeps an empty curve list from being indexed, and only the first curve
            // receives MeasType. When the method has no mux method, each curve below takes
            // DefaultMuxChannel; otherwise it keeps its own channel.
            if (nCurves > 0 && this[0] != null)
                this[0].MeasType = MeasType;

            // for each curve with mux
            foreach (Plottables.Curve curve in this)
            {
                //By default, set all curves to the default mux channel
                curve.MuxChannel = (Method.MuxMethod == MuxMethod.None ? DefaultMuxChannel : Method.MuxMethod != MuxMethod.None ? curve.MuxChannel : -1);

                if (!float.IsNaN(GetReferenceValue()))
                    curve.SetOcpValue(GetReferenceValue());
            }

            // Raised only after every curve has its channel and OCP value, so listeners see the
            // prepared curves.
            Conn.RaiseBeginMeasurement(this);

            // Keeps the host awake for the length of the run.
            PowerManagement.PreventSleep();
        }
    }

    /// <summary>
    /// Executes the necessary steps before the measurement can start.
    /// </summary>
    protected async Task GeneralInitAsync()
    {
        // Must stay in step with GeneralInit. Both share generalInitDone, so whichever runs first
        // blocks the other.
        if (!generalInitDone)
        {
            generalInitDone = true;

            if (nCurves > 0 && this[0] != null)
                this[0].MeasType = MeasType;

            // for each curve with mux
            foreach (Plottables.Curve curve in this)
            {
                //By default, set all curves to the default mux channel
                curve.MuxChannel = (Method.MuxMethod == MuxMethod.None ? DefaultMuxChannel : Method.MuxMethod != MuxMethod.None ? curve.MuxChannel : -1);

                if (!float.IsNaN(GetReferenceValue()))
                    curve.SetOcpValue(GetReferenceValue());
            }

            // Awaited, so the sleep prevention below happens only after the begin-measurement
            // notification completes.
            await Conn.RaiseBeginMeasurementAsync(this);

            PowerManagement.PreventSleep();
        }
    }

    /// <summary>
    /// A firmware version of 0 is treated as unknown and gives a fixed label. Otherwise, version 12
    /// with timestamp "T" gives "12 T", and with an empty timestamp it gives "12".
    /// </summary>
    protected string GetDeviceFW()
    {
        string deviceFW = string.Empty;

        if (Conn.Capabilities.FirmwareVersion != 0)
        {
            deviceFW = Conn.Capabilities.FirmwareVersion.ToString();
            if (!string.IsNullOrEmpty(Conn.Capabilities.FirmwareTimeStamp))
                deviceFW += " " + Conn.Capabilities.FirmwareTimeStamp;
        }
        else
        {
            deviceFW = "EmStat/Emstat 2/Stat shield N/A";
        }

        return deviceFW;
    }

    #endregion

    #region Embedded enum

    /// <summary>
    /// None is -1 so it sorts before the real phases. The later members count up from Conditioning
    /// = 0 to Measuring = 3.
    /// </summary>
    public enum EnumPhase
    {
        None = -1,
        Conditioning = 0,
        Depositing,
        Equilibrating,
        Measuring,
    }

    #endregion

    #region Embedded delegate

    public delegate void PhaseChangedHandler(object sender, EnumPhase state);

    #endregion
}
