/*
 * Runs a timed OCP determination on a connected client. There are optional conditioning and
 * deposition phases at fixed potentials, then repeated potential reads until the change per tick
 * stays below a stability criterion or a maximum time passes. The measured value is then added to
 * the method's OCP-relative potentials. Start or StartAsync picks the first phase and starts a
 * periodic timer once the client's shared Semaphore is acquired. Each tick advances phases by
 * elapsed time and, in the measuring phase, tests stability. Hold, skip and abort act on the same
 * timer and phase state, with _localsemamore keeping them from overlapping a tick and _semClient
 * serializing device commands.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Flags such as _isAborted, _stabCount and ProceedAfterError are never reset in this class, so
    /// each instance carries its state through one run.
    /// </summary>
    public class MeasureVersusOCP
    {
        /// <summary>
        /// Handler types for the progress, error and result events, each receiving this instance as
        /// sender.
        /// </summary>
        public delegate void VersusOCPProgressHandler(object sender, VersusOCPProgress vsOCPProgress);

        public delegate void VersusOCPErrorHandler(object sender, VersusOCPError vsOCPerror);

        public delegate void VersusOCPResultHandler(object sender, VersusOCPResult vsOCPResult);

        /// <summary>
        /// Set only by the constructor; when true, the constructor skips announcing this instance
        /// to the client.
        /// </summary>
        protected readonly bool IsOffline = false;

        /// <summary>
        /// Timer period in milliseconds; it is also the base of the stability-rate divisor, where
        /// 200 / 1000000f gives 0.0002.
        /// </summary>
        private int _updateDelay = 200;

        /// <summary>
        /// Set only by Abort and AbortAsync. SetTimerToChangeStateAsync checks it after acquiring
        /// the client Semaphore, so an abort that lands first hands the semaphore back instead of
        /// starting the timer.
        /// </summary>
        private bool _isAborted = false;

        /// <summary>
        /// Passed to every end event; cleared when the method fails validation after the new
        /// potentials are applied, and nothing here sets it back to true.
        /// </summary>
        public bool ProceedAfterError = true;

        /// <summary>
        /// Starts at 0, so the first measuring tick compares against 0 and usually resets
        /// _stabCount unless the first reading is close to zero.
        /// </summary>
        protected float _prevPotential;

        /// <summary>
        /// Counts consecutive ticks below the stability criterion; any tick at or above it resets
        /// the count to 0.
        /// </summary>
        protected int _stabCount;

        /// <summary>
        /// Stays 0 until ReadPotentialCallback stores a reading; Abort passes whatever it holds to
        /// the end event.
        /// </summary>
        protected float _ocpValue;

        /// <summary>
        /// Three slots for the shifted potentials computed per OCP parameter index; unused indices
        /// keep their unshifted value from the method.
        /// </summary>
        public readonly float[] NewEvalues = new float[3];

        protected bool _isRunning = false;

        /// <summary>
        /// Set at the start of a tick and cleared in its finally, so a timer callback that fires
        /// while a previous tick is still running returns at once instead of queueing.
        /// </summary>
        private bool _localsub = false;

        /// <summary>
        /// True while this instance has the stirrer switched on; it stops Cond1 and Cond2 from
        /// sending a second switch-on and tells MeasE whether to switch it off.
        /// </summary>
        private bool _stirrerWaitTime = false;

        /// <summary>
        /// True while this instance holds the client's Semaphore, from SetTimerToChangeStateAsync
        /// until an end method releases it, so the release happens at most once.
        /// </summary>
        private bool _addedSemaphore = false;

        /// <summary>
        /// Set when an end method releases the client Semaphore it held; Abort treats it as a sign
        /// the run already ended and returns without sending more commands.
        /// </summary>
        private bool _holdSemaphoreTaken = false;

        private ClientConnection _client;

        /// <summary>
        /// Created stopped by Start or StartAsync; SetTimerToStart and SetTimerToPause switch it,
        /// and a null timer means the run has not started or was disposed.
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// Moment the current hold began; on resume, ToggleHold pushes _specialTime forward by the
        /// length of the hold.
        /// </summary>
        private DateTime _holdTime;

        public EnumCurrentPhase CurrentPhase;

        /// <summary>
        /// Drives the tick state machine, SkipPhase and SetPhase.
        /// </summary>
        private EnumCurrentPhase _currentPhase;

        /// <summary>
        /// Start of the current phase. SetPhase resets it, and the whole seconds elapsed since it
        /// decide when a timed phase ends and are reported as progress.
        /// </summary>
        private DateTime _specialTime;

        /// <summary>
        /// Only an online instance announces itself to the client through
        /// RaiseDeterminingVersusOCP; IsOffline is readonly, so it can only be assigned here.
        /// </summary>
        public MeasureVersusOCP(Method method, Measurement m, ClientConnection conn, int muxChannel, MeasType measType, TaskBarrier taskBarrier = null, bool isOffline = false)
        {
            nullifyMethod(method);
            nullifyMeasurement(m);
            _client = conn;
            if (!isOffline)
                _client.RaiseDeterminingVersusOCP(this);
            _muxChannel = muxChannel;
            _measType = measType;
            _taskBarrier = taskBarrier;
            IsOffline = isOffline;
        }

        public Method Method { get; private set; }

        private void nullifyMethod(Method method)
        {
            Method = method;
        }

        public Measurement Measurement { get; private set; }

        private void nullifyMeasurement(Measurement value)
        {
            Measurement = value;
        }

        /// <summary>
        /// The cast to int drops any fraction, and the tick compares whole elapsed seconds against
        /// the result, so the measuring phase ends at the first tick with at least that many full
        /// seconds.
        /// </summary>
        private int getTOCPMaxOCPTimes()
        {
            int oCPMaxOCPTime = (int)this.Method.OCPMaxOCPTime;
            return oCPMaxOCPTime;
        }

        /// <summary>
        /// Threshold for delta_mV_s; a tick counts as stable only when the rate is strictly below
        /// it.
        /// </summary>
        private float getTOCPMaxStabilityCriterions()
        {
            float oCPStabilityCriterion = this.Method.OCPStabilityCriterion;
            return oCPStabilityCriterion;
        }

        protected int _muxChannel;

        protected MeasType _measType;

        protected TaskBarrier _taskBarrier;

        /// <summary>
        /// Serializes this instance's device commands (potential, cell, stirrer, comm mode and
        /// reads), so commands from ticks, skip and abort go to _client one at a time.
        /// </summary>
        private SemaphoreSlim _semClient = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Held for a whole tick and by SkipPhase and Abort, so phase changes from those calls
        /// cannot run in the middle of a tick.
        /// </summary>
        private SemaphoreSlim _localsemamore = new SemaphoreSlim(1, 1);

        public float OCP
        {
            get { return _ocpValue; }
        }

        /// <summary>
        /// False before the timer first starts, while on hold, and after the final reading pauses
        /// the timer.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// seconds completed
        /// </summary>
        public event EventHandler<int> PretreatmentProgressUpdated;

        /// <summary>
        /// Raised on every tick in Cond1 or Cond2 with the whole seconds elapsed in that phase,
        /// hold time excluded.
        /// </summary>
        protected void OnPretreatmentProgressUpdated(int tRunCurrentPhase)
        {
            EventHandler<int> handler = this.PretreatmentProgressUpdated;
            if (handler != null)
                handler(this, tRunCurrentPhase);
        }

        #region OCP
        /// <summary>
        /// Raised while performing multiple OCP's
        /// </summary>
        public event VersusOCPProgressHandler VersusOCPProgressUpdated;

        /// <summary>
        /// Raised on each measuring tick except the one that ends on stability, before
        /// _prevPotential is updated; tRunOCP is whole seconds in the measuring phase.
        /// </summary>
        protected void OnVersusOCPProgressUpdated(float delta_mV_s, float newPotential, int tRunOCP)
        {
            VersusOCPProgressHandler handler = this.VersusOCPProgressUpdated;
            if (handler != null)
                handler(this, new VersusOCPProgress(delta_mV_s, newPotential, tRunOCP));
        }

        /// <summary>
        /// Raised when a new phase is started
        /// </summary>
        public event EventHandler<EnumCurrentPhase> PhaseStarted;

        protected void OnPhaseStarted(EnumCurrentPhase phase)
        {
            EventHandler<EnumCurrentPhase> handler = this.PhaseStarted;
            if (handler != null)
                handler(this, phase);
        }

        public event VersusOCPErrorHandler VersusOCPErrorOccurred;

        /// <summary>
        /// newValue carries the limit involved: the capability bound a potential was clamped to, or
        /// MaxPotential when the method failed validation.
        /// </summary>
        protected void OnVersusOCPErrorOccurred(EnumVersusOCPError error, string parameter, float newValue)
        {
            VersusOCPErrorHandler handler = this.VersusOCPErrorOccurred;
            if (handler != null)
                handler(this, new VersusOCPError(error, parameter, newValue));
        }
        #endregion

        /// <summary>
        /// Raised when MeasureVersusOCP is finished
        /// </summary>
        public event VersusOCPResultHandler VersusOCPEnded;

        /// <summary>
        /// The client Semaphore is released, only if this instance holds it, before VersusOCPEnded
        /// is raised, so subscribers can start other work on the same client. Setting
        /// _holdSemaphoreTaken marks the run as ended for Abort.
        /// </summary>
        private void EndVersusOCP(float ocp, bool proceed, bool isAborted)
        {
            if (_addedSemaphore)
            {
                _client.Semaphore.Release();
                _holdSemaphoreTaken = true;
                _addedSemaphore = false;
            }

            VersusOCPResultHandler handler = this.VersusOCPEnded;
            if (handler != null)
                handler(this, new VersusOCPResult(ocp, proceed, isAborted, this.Method, _muxChannel, _measType, _taskBarrier));
        }

        /// <summary>
        /// Raises the same result as EndVersusOCP but leaves the client Semaphore, _addedSemaphore
        /// and _holdSemaphoreTaken untouched.
        /// </summary>
        protected virtual void OnVersusOCPEndedNoLock(float ocp, bool proceed, bool isAborted)
        {
            VersusOCPResultHandler handler = this.VersusOCPEnded;
            if (handler != null)
                handler(this, new VersusOCPResult(ocp, proceed, isAborted, this.Method, _muxChannel, _measType, _taskBarrier));
        }

        public event AsyncEventHandler<VersusOCPResult> VersusOCPEndedAsync;

        /// <summary>
        /// Same release-then-notify order as EndVersusOCP, awaiting the async subscribers through
        /// InvokeAsync.
        /// </summary>
        private async Task EndVersusOCPAsync(float ocp, bool proceed, bool isAborted)
        {
            if (_addedSemaphore)
            {
                _client.Semaphore.Release();
                _holdSemaphoreTaken = true;
                _addedSemaphore = false;
            }

            if (this.VersusOCPEndedAsync != null)
                await this.VersusOCPEndedAsync.InvokeAsync(this, new VersusOCPResult(ocp, proceed, isAborted, this.Method, _muxChannel, _measType, _taskBarrier));
        }

        protected virtual async Task OnVersusOCPEndedNoLockAsync(float ocp, bool proceed, bool isAborted)
        {
            if (this.VersusOCPEndedAsync != null)
                await this.VersusOCPEndedAsync.InvokeAsync(this, new VersusOCPResult(ocp, proceed, isAborted, this.Method, _muxChannel, _measType, _taskBarrier));
        }

        /// <summary>
        /// Raised when hold function is triggered
        /// </summary>
        public event EventHandler HoldToggled;

        /// <summary>
        /// Raised after each pause and each resume; subscribers can read IsOnHold for the new
        /// state.
        /// </summary>
        protected void OnHoldToggled()
        {
            EventHandler handler = this.HoldToggled;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The first phase is the earliest one with a nonzero time: Cond1 when ConditioningTime
        /// &gt; 0, else Cond2 when DepositionTime &gt; 0, else MeasE straight away. SetPhase sends
        /// its commands at once, but ticking waits for the client Semaphore.
        /// </summary>
        public virtual void Start()
        {
            // Due time Infinite keeps the timer idle until SetTimerToStart; only the period is set
            // now.
            _timer = new System.Threading.Timer(new System.Threading.TimerCallback(timer_Tick), null, System.Threading.Timeout.Infinite, _updateDelay);

            if (this.Method.ConditioningTime > 0)
                SetPhase(EnumCurrentPhase.Cond1);
            else if (this.Method.DepositionTime > 0)
                SetPhase(EnumCurrentPhase.Cond2);
            else
                SetPhase(EnumCurrentPhase.MeasE);

            // Not awaited, so Start returns while the semaphore wait is pending. The phase clock
            // is already running, so a 3 s wait means the first tick already sees secondsInPhase
            // 3.
            SetTimerToChangeStateAsync();
        }

        private void SetTimerToStart()
        {
            // Due time 0 fires the first tick at once, then one every _updateDelay ms.
            _timer.Change(0, _updateDelay);
            _isRunning = true;
        }

        private void SetTimerToPause()
        {
            // Stops further ticks but keeps the timer, so SetTimerToStart can resume it; a tick
            // already running still finishes.
            _timer.Change(System.Threading.Timeout.Infinite, _updateDelay);
            _isRunning = false;
        }

        /// <summary>
        /// Same phase choice as Start, but the first phase's commands are awaited before the
        /// semaphore wait is launched and its task discarded.
        /// </summary>
        public virtual async Task StartAsync()
        {
            _timer = new System.Threading.Timer(timer_TickAsync, null, System.Threading.Timeout.Infinite, _updateDelay);

            if (this.Method.ConditioningTime > 0)
                await SetPhaseAsync(EnumCurrentPhase.Cond1);
            else if (this.Method.DepositionTime > 0)
                await SetPhaseAsync(EnumCurrentPhase.Cond2);
            else
                await SetPhaseAsync(EnumCurrentPhase.MeasE);

            _ = SetTimerToChangeStateAsync();
        }

        /// <summary>
        /// Waits for the client's shared Semaphore, which this run then holds until an end method
        /// releases it. If Abort ran meanwhile, the semaphore is handed straight back and the timer
        /// never starts.
        /// </summary>
        private async Task SetTimerToChangeStateAsync()
        {
            await _client.Semaphore.WaitAsync();
            if (_isAborted)
            {
                _client.Semaphore.Release();
                return;
            }
            _addedSemaphore = true;
            SetTimerToStart();
        }

        /// <summary>
        /// PhaseStarted is raised before any command, and _specialTime is reset so the new phase's
        /// elapsed time starts at zero. ApplyVsOCP computes and writes the shifted potentials and
        /// ends the run.
        /// </summary>
        private void SetPhase(EnumCurrentPhase phase)
        {
            this.OnPhaseStarted(phase);
            _specialTime = DateTime.Now;
            _currentPhase = phase;
            switch (phase)
            {
                case EnumCurrentPhase.Cond1:
                    //Notify client is in cell on state
                    _client.State = CommManager.DeviceState.Pretreatment;

                    //Turn stirrer on
                    if (!_stirrerWaitTime && this.Method.UseStirrer)
                    {
                        // The flag check switches the stirrer on only once even when Cond1 is
                        // followed by Cond2, and only if the method uses it.
                        _stirrerWaitTime = true;
                        SetStirrer(_stirrerWaitTime);
                    }

                    SetPotential(this.Method.ConditioningPotential);
                    SetCell(true);
                    break;

                case EnumCurrentPhase.Cond2:
                    //Notify client is in cell on state
                    _client.State = CommManager.DeviceState.Pretreatment;

                    //Turn stirrer on
                    if (!_stirrerWaitTime && this.Method.UseStirrer)
                    {
                        _stirrerWaitTime = true;
                        SetStirrer(_stirrerWaitTime);
                    }

                    SetPotential(this.Method.DepositionPotential);
                    SetCell(true);
                    break;

                case EnumCurrentPhase.MeasE:
                    //Notify client measuring OCP
                    _client.State = CommManager.DeviceState.MeasOCP;

                    //Turn stirrer off
                    if (_stirrerWaitTime)
                    {
                        _stirrerWaitTime = false;
                        SetStirrer(_stirrerWaitTime);
                    }

                    // The cell is switched off before the fast comm mode is set, so every tick in
                    // this phase reads the potential with the cell off.
                    SetCell(false);

                    _semClient.Wait();
                    try
                    {
                        _client.SetCommMode(ClientConnection.CommMode.MODE_FAST);
                    }
                    finally
                    {
                        _semClient.Release();
                    }
                    break;

                // Reached with _ocpValue already set by ReadPotentialCallback; the comm mode goes
                // back to normal before the method is changed.
                case EnumCurrentPhase.ApplyVsOCP:
                    _semClient.Wait();
                    try
                    {
                        _client.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
                    }
                    finally
                    {
                        _semClient.Release();
                    }

                    // Shifts every used OCP-relative potential by _ocpValue, then writes them into
                    // the method; any clamping errors are raised during the first call.
                    SetNewEvalues(_ocpValue);
                    ApplyNewEvalues();

                    // Validation runs on the already-updated method, so a non-empty message turns
                    // proceeding off even though the potentials were written.
                    string val = this.Method.ValidationErrors(_client.Capabilities,false);
                    if (!string.IsNullOrEmpty(val))
                    {
                        this.OnVersusOCPErrorOccurred(EnumVersusOCPError.InvalidMethod, val, _client.Capabilities.MaxPotential);
                        ProceedAfterError = false;
                    }

                    // The end event fires even after a validation error; ProceedAfterError tells
                    // subscribers whether to continue.
                    this.EndVersusOCP(this.OCP, ProceedAfterError, _isAborted);
                    break;
            }
        }

        /// <summary>
        /// Async mirror of SetPhase: the client state goes through SetStateAsync instead of the
        /// State setter, and each command is awaited in order.
        /// </summary>
        private async Task SetPhaseAsync(EnumCurrentPhase phase)
        {
            this.OnPhaseStarted(phase);
            _specialTime = DateTime.Now;
            _currentPhase = phase;
            switch (phase)
            {
                case EnumCurrentPhase.Cond1:
                    //Notify client is in cell on state
                    await _client.SetStateAsync(CommManager.DeviceState.Pretreatment);

                    //Turn stirrer on
                    if (!_stirrerWaitTime && this.Method.UseStirrer)
                    {
                        _stirrerWaitTime = true;
                        await SetStirrerAsync(_stirrerWaitTime);
                    }

                    await SetPotentialAsync(this.Method.ConditioningPotential);
                    await SetCellAsync(true);
                    break;

                case EnumCurrentPhase.Cond2:
                    //Notify client is in cell on state
                    await _client.SetStateAsync(CommManager.DeviceState.Pretreatment);

                    //Turn stirrer on
                    if (!_stirrerWaitTime && this.Method.UseStirrer)
                    {
                        _stirrerWaitTime = true;
                        await SetStirrerAsync(_stirrerWaitTime);
                    }

                    await SetPotentialAsync(this.Method.DepositionPotential);
                    await SetCellAsync(true);
                    break;

                case EnumCurrentPhase.MeasE:
                    //Notify client measuring OCP
                    await _client.SetStateAsync(CommManager.DeviceState.MeasOCP);

                    //Turn stirrer off
                    if (_stirrerWaitTime)
                    {
                        _stirrerWaitTime = false;
                        await SetStirrerAsync(_stirrerWaitTime);
                    }

                    await SetCellAsync(false);

                    await _semClient.WaitAsync();
                    try
                    {
                        await _client.SetCommModeAsync(ClientConnection.CommMode.MODE_FAST);
                    }
                    finally
                    {
                        _semClient.Release();
                    }
                    break;

                case EnumCurrentPhase.ApplyVsOCP:
                    await _semClient.WaitAsync();
                    try
                    {
                        await _client.SetCommModeAsync(ClientConnection.CommMode.MODE_NORMAL);
                    }
                    finally
                    {
                        _semClient.Release();
                    }

                    SetNewEvalues(_ocpValue);
                    ApplyNewEvalues();

                    string val = this.Method.ValidationErrors(_client.Capabilities, false);
                    if (!string.IsNullOrEmpty(val))
                    {
                        this.OnVersusOCPErrorOccurred(EnumVersusOCPError.InvalidMethod, val, _client.Capabilities.MaxPotential);
                        ProceedAfterError = false;
                    }

                    await this.EndVersusOCPAsync(this.OCP, ProceedAfterError, _isAborted);
                    break;
            }
        }

        /// <summary>
        /// Fills NewEvalues for each of the method's nOCPparameters indices; it only computes, and
        /// ApplyNewEvalues writes the values back.
        /// </summary>
        protected void SetNewEvalues(float EOCP)
        {
            for (int i = 0; i < this.Method.nOCPparameters; i++)
                SetNewEvalue(i, EOCP);
        }

        /// <summary>
        /// For a used index the result is the stored value plus the OCP, clamped into the client's
        /// MinPotential to MaxPotential range with a TooHigh or TooLow error naming the parameter.
        /// With MaxPotential 1.0, value 0.8 and OCP 0.5 give 1.3, so 1.0 is stored and TooHigh
        /// raised. An unused index keeps the stored value.
        /// </summary>
        private void SetNewEvalue(int i, float ocpval)
        {
            float val = this.Method.OCPGetEValue(i);
            bool use = this.Method.OCPUseIndexedPar(i);

            if (use)
            {
                if (val + ocpval > _client.Capabilities.MaxPotential)
                {
                    this.OnVersusOCPErrorOccurred(EnumVersusOCPError.TooHigh, this.Method.OCPGetLabelIndexedPar(i), _client.Capabilities.MaxPotential);
                    NewEvalues[i] = _client.Capabilities.MaxPotential;
                }
                else if (val + ocpval < _client.Capabilities.MinPotential)
                {
                    this.OnVersusOCPErrorOccurred(EnumVersusOCPError.TooLow, this.Method.OCPGetLabelIndexedPar(i), _client.Capabilities.MinPotential);
                    NewEvalues[i] = _client.Capabilities.MinPotential;
                }
                else
                    NewEvalues[i] = val + ocpval;
            }
            else
                NewEvalues[i] = val;
        }

        /// <summary>
        /// Only used indices are written back, so unused parameters in the method stay untouched.
        /// </summary>
        protected void ApplyNewEvalues()
        {
            for (int i = 0; i < this.Method.nOCPparameters; i++)
                if (this.Method.OCPUseIndexedPar(i))
                    this.Method.OCPSetEValue(i, NewEvalues[i]);
        }

        /// <summary>
        /// Does nothing unless running, which is why SkipPhase forces _isRunning first. It pauses
        /// the timer before reading, and a null argument means reading the potential now instead of
        /// taking the tick's value.
        /// </summary>
        private void ReadPotentialCallback(float? ocp)
        {
            if (!_isRunning) return;

            SetTimerToPause();
            _ocpValue = ocp ?? GetPotential();
            SetPhase(EnumCurrentPhase.ApplyVsOCP);
        }

        private async Task ReadPotentialCallbackAsync(float? ocp)
        {
            if (!_isRunning) return;

            SetTimerToPause();
            _ocpValue = ocp ?? await GetPotentialAsync();
            await SetPhaseAsync(EnumCurrentPhase.ApplyVsOCP);
        }

        /// <summary>
        /// One step of the phase state machine, run every _updateDelay ms on a timer thread. In
        /// MeasE each tick reads the potential and tests stability. The run ends after five
        /// consecutive stable ticks or at the maximum time.
        /// </summary>
        private void timer_Tick(object state)
        {
            // _localsub drops overlapping callbacks, and _localsemamore then keeps SkipPhase and
            // Abort out until this tick's finally runs.
            if (!_isRunning || _localsub) return;
            _localsub = true;

            _localsemamore.Wait();

            try
            {
                DateTime t = DateTime.Now;

                TimeSpan elapsed = t.Subtract(_specialTime);
                // Truncated to whole seconds, so 4.9 s elapsed counts as 4.
                int secondsInPhase = (int)elapsed.TotalSeconds;

                //update progress
                if (_currentPhase == EnumCurrentPhase.Cond1 || _currentPhase == EnumCurrentPhase.Cond2)
                    this.OnPretreatmentProgressUpdated(secondsInPhase);

                switch (_currentPhase)
                {
                    case EnumCurrentPhase.Cond1:
                        // The cast drops any fraction of ConditioningTime. With 5, the phase
                        // changes at the first tick after 5 whole seconds, roughly 5 to 5.2 s in
                        // at 200 ms ticks.
                        if (secondsInPhase >= (int)this.Method.ConditioningTime)
                        {
                            if(this.Method.DepositionTime > 0)
                                SetPhase(EnumCurrentPhase.Cond2);
                            else
                                SetPhase(EnumCurrentPhase.MeasE);
                        }
                        break;

                    case EnumCurrentPhase.Cond2:
                        if (secondsInPhase >= (int)this.Method.DepositionTime)
                            SetPhase(EnumCurrentPhase.MeasE);
                        break;

                    case EnumCurrentPhase.MeasE:

                        float newPotential = GetPotential();
                        // Rate between this reading and the previous one. The divisor is 200 /
                        // 1000000f = 0.0002, so a difference of 0.001 between readings gives 5.
                        float delta_mV_s = Math.Abs(_prevPotential - newPotential) / (_updateDelay / 1000000f);

                        if (delta_mV_s < getTOCPMaxStabilityCriterions())
                        {
                            _stabCount = _stabCount + 1;
                            // More than 4 means five consecutive stable ticks, about one second at
                            // 200 ms. The return skips the progress event and the _prevPotential
                            // update, but the finally still releases the locks.
                            if (_stabCount > 4)
                            {
                                ReadPotentialCallback(newPotential);
                                return;
                            }
                        }
                        else
                            _stabCount = 0;

                        this.OnVersusOCPProgressUpdated(delta_mV_s, newPotential, secondsInPhase);

                        _prevPotential = newPotential;
                        // At the maximum time the current reading becomes the OCP whether or not
                        // it is stable.
                        if (secondsInPhase >= getTOCPMaxOCPTimes())
                            ReadPotentialCallback(newPotential);

                        break;

                    default:
                        break;
                }
            }
            finally
            {
                _localsemamore.Release();
                _localsub = false;
            }
        }

        /// <summary>
        /// Async void so it fits the TimerCallback signature. The callback returns at its first
        /// await, and _localsub, set before that await, turns later callbacks away until this pass
        /// finishes.
        /// </summary>
        private async void timer_TickAsync(object state)
        {
            if (!_isRunning || _localsub) return;
            _localsub = true;

            await _localsemamore.WaitAsync();
            try
            {
                DateTime t = DateTime.Now;
                TimeSpan elapsed = t.Subtract(_specialTime);
                int secondsInPhase = (int)elapsed.TotalSeconds;

                //update progress
                if (_currentPhase == EnumCurrentPhase.Cond1 || _currentPhase == EnumCurrentPhase.Cond2)
                    this.OnPretreatmentProgressUpdated(secondsInPhase);

                switch (_currentPhase)
                {
                    case EnumCurrentPhase.Cond1:
                        if (secondsInPhase >= (int)this.Method.ConditioningTime)
                        {
                            if (this.Method.DepositionTime > 0)
                                await SetPhaseAsync(EnumCurrentPhase.Cond2);
                            else
                                await SetPhaseAsync(EnumCurrentPhase.MeasE);
                        }
                        break;

                    case EnumCurrentPhase.Cond2:
                        if (secondsInPhase >= (int)this.Method.DepositionTime)
                            await SetPhaseAsync(EnumCurrentPhase.MeasE);
                        break;

                    case EnumCurrentPhase.MeasE:

                        float newPotential = await GetPotentialAsync();
                        float delta_mV_s = Math.Abs(_prevPotential - newPotential) / (_updateDelay / 1000000f);

                        if (delta_mV_s < getTOCPMaxStabilityCriterions())
                        {
                            _stabCount = _stabCount + 1;
                            if (_stabCount > 4)
                            {
                                await ReadPotentialCallbackAsync(newPotential);
                                return;
                            }
                        }
                        else
                            _stabCount = 0;

                        this.OnVersusOCPProgressUpdated(delta_mV_s, newPotential, secondsInPhase);

                        _prevPotential = newPotential;
                        if (secondsInPhase >= getTOCPMaxOCPTimes())
                            await ReadPotentialCallbackAsync(newPotential);

                        break;

                    default:
                        break;
                }
            }
            finally
            {
                _localsemamore.Release();
                _localsub = false;
            }
        }

        public virtual bool IsOnHold
        {
            // True whenever a timer exists and is not ticking, which also covers the wait for the
            // client Semaphore and the time after the final reading paused the timer.
            get { return _timer != null && !_isRunning; }
        }

        /// <summary>
        /// Ignored before Start. Resuming shifts _specialTime forward by the hold length. A phase
        /// started at t = 0, held at t = 30 s and resumed at t = 60 s gets _specialTime = 30 s and
        /// continues from 30 elapsed seconds.
        /// </summary>
        public virtual void ToggleHold()
        {
            if (_timer == null) return;

            if (!_isRunning)
            {
                _specialTime = _specialTime + DateTime.Now.Subtract(_holdTime);
                SetTimerToStart();
            }
            else
            {
                _holdTime = DateTime.Now;
                SetTimerToPause();
            }

            OnHoldToggled();
        }

        public virtual async Task ToggleHoldAsync()
        {
            // Runs the synchronous toggle; nothing is awaited.
            ToggleHold();
        }

        /// <summary>
        /// Takes _localsemamore so it cannot interleave with a tick. In MeasE it ends the
        /// measurement with a fresh reading. Otherwise it moves _currentPhase to the next enum
        /// value, passing over Cond2 when DepositionTime is 0. Once in ApplyVsOCP nothing happens.
        /// </summary>
        public virtual void SkipPhase()
        {
            _localsemamore.Wait();
            try
            {
                if (_currentPhase == EnumCurrentPhase.MeasE && _timer != null)
                {
                    // Forcing _isRunning lets ReadPotentialCallback proceed even while the run is
                    // on hold.
                    if (!_isRunning)
                        _isRunning = true;

                    ReadPotentialCallback(null);
                }
                else
                {
                    if (_currentPhase != EnumCurrentPhase.ApplyVsOCP)
                    {
                        _currentPhase++;
                        if (_currentPhase == EnumCurrentPhase.Cond2 && this.Method.DepositionTime == 0)
                            _currentPhase++;
                        // SetPhase resets _specialTime, so the phase skipped into gets its full
                        // time.
                        SetPhase(_currentPhase);
                    }
                }
            }
            finally
            {
                _localsemamore.Release();
            }
        }

        /// <summary>
        /// Same rules as SkipPhase, awaiting the async callback and the phase change.
        /// </summary>
        public virtual async Task SkipPhaseAsync()
        {
            await _localsemamore.WaitAsync();
            try
            {
                if (_currentPhase == EnumCurrentPhase.MeasE && _timer != null)
                {
                    if (!_isRunning)
                        _isRunning = true;

                    await ReadPotentialCallbackAsync(null);
                }
                else
                {
                    if (_currentPhase != EnumCurrentPhase.ApplyVsOCP)
                    {
                        _currentPhase++;
                        if (_currentPhase == EnumCurrentPhase.Cond2 && this.Method.DepositionTime == 0)
                            _currentPhase++;
                        await SetPhaseAsync(_currentPhase);
                    }
                }
            }
            finally
            {
                _localsemamore.Release();
            }
        }

        /// <summary>
        /// Pausing first stops further ticks from doing work. The _holdSemaphoreTaken check runs
        /// twice: before anything is sent, and again under _localsemamore, because a tick may end
        /// the run while Abort waits.
        /// </summary>
        public virtual void Abort()
        {
            SetTimerToPause();

            if (_holdSemaphoreTaken) return;

            _semClient.Wait();
            try
            {
                // The comm mode goes back to normal before the second check, so it is sent even if
                // a tick ends the run meanwhile.
                _client.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
            }
            finally
            {
                _semClient.Release();
            }

            _localsemamore.Wait();
            try
            {
                if (_holdSemaphoreTaken) return;

                // Setting _isAborted also makes a pending SetTimerToChangeStateAsync release the
                // client Semaphore rather than start the timer.
                _isAborted = true;
                this.SetCell(false);
                this.EndVersusOCP(_ocpValue, ProceedAfterError, _isAborted);
            }
            finally
            {
                _localsemamore.Release();
            }
        }

        /// <summary>
        /// Same sequence as Abort; the comm mode reset is the synchronous call, while the cell and
        /// end steps are awaited.
        /// </summary>
        public virtual async Task AbortAsync()
        {
            SetTimerToPause();

            if (_holdSemaphoreTaken) return;

            await _semClient.WaitAsync();
            try
            {
                _client.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
            }
            finally
            {
                _semClient.Release();
            }

            await _localsemamore.WaitAsync();
            try
            {
                if (_holdSemaphoreTaken) return;

                _isAborted = true;
                await this.SetCellAsync(false);
                await this.EndVersusOCPAsync(_ocpValue, ProceedAfterError, _isAborted);
            }
            finally
            {
                _localsemamore.Release();
            }
        }

        /// <summary>
        /// Disposes and drops the timer, clears every event, and sets _client, Method and
        /// Measurement to null.
        /// </summary>
        public virtual void Dispose()
        {
            _client = null;
            nullifyMethod(null);
            nullifyMeasurement(null);
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
            PhaseStarted = null;
            PretreatmentProgressUpdated = null;
            VersusOCPProgressUpdated = null;
            VersusOCPEnded = null;
            VersusOCPEndedAsync = null;
            VersusOCPErrorOccurred = null;
            HoldToggled = null;
        }

        /// <summary>
        /// Resends the client's current active mode with the requested cell state and the method's
        /// starting current range.
        /// </summary>
        private void SetCell(bool cellOn)
        {
            _semClient.Wait();
            try
            {
                _client.SendModeCellStateRanges(_client.GetActiveMode(), cellOn, this.Method.Ranging.StartCurrentRange, null);
            }
            finally
            {
                _semClient.Release();
            }
        }

        private async Task SetCellAsync(bool cellOn)
        {            
            await _semClient.WaitAsync();
            try
            {
                await _client.SendModeCellStateRangesAsync(_client.GetActiveMode(), cellOn, this.Method.Ranging.StartCurrentRange, null);
            }
            finally
            {
                _semClient.Release();
            }
        }

        private void SetPotential(float potential)
        {
            _semClient.Wait();
            try
            {
                _client.SetPotential(potential);
            }
            finally
            {
                _semClient.Release();
            }
        }

        private async Task SetPotentialAsync(float potential)
        {
            await _semClient.WaitAsync();
            try
            {
                await _client.SetPotentialAsync(potential);
            }
            finally
            {
                _semClient.Release();
            }
        }

        /// <summary>
        /// Reads the potential while holding _semClient; an exception from the read still releases
        /// the lock through the finally.
        /// </summary>
        private float GetPotential()
        {
            float returnval = 0;
            _semClient.Wait();
            try
            {
                returnval = _client.ReadPotential();
            }
            finally
            {
                _semClient.Release();
            }
            return returnval;
        }

        /// <summary>
        /// Same read as GetPotential, with the lock taken and the read awaited without blocking the
        /// calling thread.
        /// </summary>
        private async Task<float> GetPotentialAsync()
        {
            await _semClient.WaitAsync();
            try
            {
                float potential = await _client.ReadPotentialAsync();
                return potential;
            }
            finally
            {
                _semClient.Release();
            }
        }

        private void SetStirrer(bool s)
        {
            _semClient.Wait();
            try
            {
                _client.EnableStirrer(s);
            }
            finally
            {
                _semClient.Release();
            }
        }

        /// <summary>
        /// Awaits the client's stirrer command while holding _semClient.
        /// </summary>
        private async Task SetStirrerAsync(bool s)
        {
            _semClient.Wait();
            try
            {
                await _client.EnableStirrerAsync(s);
            }
            finally
            {
                _semClient.Release();
            }
        }
    }
}
