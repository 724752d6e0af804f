/*
 * Wraps a ClientConnection and re-raises its device notifications as the manager's own events,
 * with the manager as sender. The constructor's async flag picks which set of connection events it
 * subscribes to: the plain ones or their Async counterparts. It also picks which poll callback the
 * timer runs. Each public event is backed by a private delegate field through explicit add/remove
 * accessors. When a measurement begins, subscribers are told first, and then each of its curves is
 * announced and watched for completion.
 */
using System;
using System.Threading;
using System.Diagnostics;
using CalnoRen.Data;
using CalnoRen.Plottables;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// Backing delegates for the events declared below; each stays null until its first
        /// subscriber is added, which is why every raise site checks for null.
        /// </summary>
        private EventHandlerCommErrorOccurred commErrorOccurred;
        private System.EventHandler disconnected;
        private System.EventHandler afterDisconnected;
        private StatusChangedEventHandler stateChanged;
        private AsyncEventHandler<StateChangedAsyncEventArgs> stateChangedAsync;
        private System.EventHandler cellStateChanged;
        private AsyncEventHandler<CellStateChangedAsyncEventArgs> cellStateChangedAsync;
        private System.EventHandler potentialOrCurrentChanged;
        private BeginMeasurementEventHandler beginMeasurement;
        private AsyncEventHandler<BeginMeasurementEventArgsAsync> beginMeasurementAsync;
        private System.EventHandler endMeasurement;
        private Action<CommManager, Measurement> measurementEnding;
        private AsyncEventHandler<EndMeasurementAsyncEventArgs> endMeasurementAsync;
        private EventHandler<Measurement> afterEndMeasurement;
        private AsyncEventHandler<Measurement> afterEndMeasurementAsync;
        private System.EventHandler measurementStarted;
        private CurveEventHandler curveChanged;
        private EISDataEventHandler eisDataHandler;
        private CurveEventHandler curveUpdated;
        private AsyncEventHandler<StatusEventArgsAsync> statusReceivedAsync;
        private DebugEventHandler debugInformation;
        private UnknownDataEventHandler unknownData;
        private string lastMessage;

        public ActiveMeasurement ActiveMeasurement;

        public readonly ClientConnection ClientConnection;

        private Delegate[] handlerListSync;
        private Delegate[] handlerListAsync;

        /// <summary>
        /// Assigned exactly once in the constructor, with either the sync or the async poll
        /// callback.
        /// </summary>
        internal System.Threading.Timer pollTimer;

        Status currentStatus;

        bool isBusy;

        Method activeMethod;

        bool isRunning;

        bool isInitialized;

        private System.EventHandler modeChanged;
        private EventHandler<ModeChangedAsyncEventArgs> modeChangedAsyncHandler;

        private System.Threading.Timer asyncPollTimer;

        /// <summary>
        /// Fixed at construction; it records which of the two subscription sets below is wired to
        /// ClientConnection.
        /// </summary>
        private readonly bool isAsync;

        /// <summary>
        /// Values are in milliseconds: 33 ms gives about 30 ticks per second, and 60 ms about 16.
        /// </summary>
        private int timerPeriodMs = 33;
        private int timerPeriodAsyncMs = 60;

        /// <summary>
        /// Volatile, so a read on a timer or pool thread sees the latest write and not a cached
        /// copy.
        /// </summary>
        volatile bool cellOn = false;

        bool bipotOn = false;

        /// <summary>
        /// Starts at -1, which is not a valid zero-based index.
        /// </summary>
        private int activeCellIndex = -1;

        /// <summary>
        /// Created but not started, so its elapsed time stays zero until something calls Start.
        /// </summary>
        private readonly Stopwatch elapsedTimer = new Stopwatch();

        /// <summary>
        /// The two if blocks test opposite conditions, so exactly one handler set is attached.
        /// DebugInformation is the only connection event subscribed in both modes.
        /// </summary>
        public CommManager(ClientConnection clientConnection, bool async = false)
        {
            this.ClientConnection = clientConnection;
            this.isAsync = async;
            if (!async)
            {
                this.ClientConnection.ReceiveStatus += OnStatusReceived;
                this.ClientConnection.DebugInformation += OnDebugInformation;
                this.ClientConnection.DeviceReset += OnDeviceReset;
                this.ClientConnection.BeginMeasurement += HandleBeginMeasurement;
                this.ClientConnection.StateChanged += RaiseStateChanged;
                // With a period of Timeout.Infinite, the timer fires only once after TimerPeriod.
                // A further tick happens only if the timer is rescheduled. The callback runs on a
                // thread-pool thread and can fire before the caller has subscribed to any event
                // here.
                this.pollTimer = new System.Threading.Timer(OnPollTimerTick, null, TimerPeriod, Timeout.Infinite);
            }
            if (async)
            {
                this.ClientConnection.ReceiveStatusAsync += OnReceiveStatusAsync;
                this.ClientConnection.DebugInformation += OnDebugInformation;
                this.ClientConnection.DeviceResetAsync += OnDeviceResetAsync;
                this.ClientConnection.BeginMeasurementAsync += HandleBeginMeasurementAsync;
                this.ClientConnection.StateChangedAsync += RaiseStateChangedAsync;
                // Same one-shot scheduling as the sync branch, but using TimerPeriodAsync and the
                // async poll step.
                this.pollTimer = new System.Threading.Timer(PollDataStepAsync, null, TimerPeriodAsync, Timeout.Infinite);
            }
        }

        public event EventHandlerCommErrorOccurred CommErrorOccurred
        {
            add { commErrorOccurred += value; }
            remove { commErrorOccurred -= value; }
        }

        public event System.EventHandler Disconnected
        {
            add { disconnected += value; }
            remove { disconnected -= value; }
        }

        public event System.EventHandler AfterDisconnected
        {
            add { afterDisconnected += value; }
            remove { afterDisconnected -= value; }
        }

        public event StatusChangedEventHandler StateChanged
        {
            add { stateChanged += value; }
            remove { stateChanged -= value; }
        }

        /// <summary>
        /// Forwards the connection's state change and replaces its sender with this manager. The
        /// null-conditional call reads the delegate once, so no subscribers means nothing happens.
        /// </summary>
        private void RaiseStateChanged(object sender, DeviceState e)
        {
            stateChanged?.Invoke(this, e);
        }

        public event AsyncEventHandler<StateChangedAsyncEventArgs> StateChangedAsync
        {
            add { stateChangedAsync += value; }
            remove { stateChangedAsync -= value; }
        }

        public event System.EventHandler CellStateChanged
        {
            add { cellStateChanged += value; }
            remove { cellStateChanged -= value; }
        }

        /// <summary>
        /// Virtual so a subclass can change or extend how the event is raised; it passes
        /// EventArgs.Empty because the state is read from the manager itself.
        /// </summary>
        protected virtual void OnCellStateChanged()
        {
            if (cellStateChanged != null)
                cellStateChanged(this, EventArgs.Empty);
        }

        public event AsyncEventHandler<CellStateChangedAsyncEventArgs> CellStateChangedAsync
        {
            add { cellStateChangedAsync += value; }
            remove { cellStateChangedAsync -= value; }
        }

        /// <summary>
        /// The args capture CellOn, IsBipotOn and DeviceType as they are at the moment of raising,
        /// so handlers get a snapshot rather than live values.
        /// </summary>
        protected virtual void OnCellStateChangedAsync()
        {
            if (cellStateChangedAsync != null)
                cellStateChangedAsync(this, new CellStateChangedAsyncEventArgs(CellOn, IsBipotOn, DeviceType));
        }

        public event System.EventHandler PotentialOrCurrentChanged
        {
            add { potentialOrCurrentChanged += value; }
            remove { potentialOrCurrentChanged -= value; }
        }

        public event BeginMeasurementEventHandler BeginMeasurement
        {
            add { beginMeasurement += value; }
            remove { beginMeasurement -= value; }
        }

        /// <summary>
        /// Order matters: BeginMeasurement subscribers see the whole measurement before any
        /// per-curve notification. For a measurement with two curves, RaiseBeginReceiveCurve runs
        /// twice and each curve gets its own Finished handler.
        /// </summary>
        private void HandleBeginMeasurement(object sender, ActiveMeasurement e)
        {
            if (beginMeasurement != null)
                beginMeasurement(this, e);
            // This loop runs even when no one subscribes to BeginMeasurement, so curve tracking
            // does not depend on outside listeners.
            foreach (Curve curve in e)
            {
                RaiseBeginReceiveCurve(curve);
                curve.Finished += newCurve_Finished;
            }
        }

        public event AsyncEventHandler<BeginMeasurementEventArgsAsync> BeginMeasurementAsync
        {
            add { beginMeasurementAsync += value; }
            remove { beginMeasurementAsync -= value; }
        }

        public event System.EventHandler EndMeasurement
        {
            add { endMeasurement += value; }
            remove { endMeasurement -= value; }
        }

        /// <summary>
        /// Unlike the other events, subscribers receive the manager typed as CommManager and the
        /// Measurement directly, with no EventArgs wrapper.
        /// </summary>
        public event Action<CommManager, Measurement> MeasurementEnding
        {
            add { measurementEnding += value; }
            remove { measurementEnding -= value; }
        }

        public event AsyncEventHandler<EndMeasurementAsyncEventArgs> EndMeasurementAsync
        {
            add { endMeasurementAsync += value; }
            remove { endMeasurementAsync -= value; }
        }

        public event EventHandler<Measurement> AfterEndMeasurement
        {
            add { afterEndMeasurement += value; }
            remove { afterEndMeasurement -= value; }
        }

        public event AsyncEventHandler<Measurement> AfterEndMeasurementAsync
        {
            add { afterEndMeasurementAsync += value; }
            remove { afterEndMeasurementAsync -= value; }
        }

        public event System.EventHandler MeasurementStarted
        {
            add { measurementStarted += value; }
            remove { measurementStarted -= value; }
        }

        /// <summary>
        /// Public and virtual, so code outside the connection callbacks can raise
        /// MeasurementStarted. It does nothing when there are no subscribers.
        /// </summary>
        public virtual void OnMeasurementStarted()
        {
            if (measurementStarted != null)
                measurementStarted(this, EventArgs.Empty);
        }
    }
}
