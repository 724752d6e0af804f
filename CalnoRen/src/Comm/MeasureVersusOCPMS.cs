/*
 * Runs a measurement that holds a cell at open-circuit potential until it settles, driving a
 * MethodScript-mode client connection. The constructor subscribes to the client's status,
 * pretreatment-reset and cell-power events, and SetPreMeasurementState picks which phase the
 * incoming status packets update. In the depositing and conditioning phases each packet reports
 * elapsed seconds, excluding time spent on hold. In the VsOCP phase each packet records the
 * potential, checks it for stability and raises progress. The phase ends when enough readings in a
 * row are stable, on a newline from the device, or on abort, and a proceeding end rewrites the
 * method's potentials from the measured OCP and validates them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace CalnoRen.Comm
{
    public class MeasureVersusOCPMS : MeasureVersusOCP
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly CommMeasurementMS _measurementMS;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly MethodScriptParameters _parameters;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _holdStartTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TimeSpan _holdDuration = new TimeSpan(0L);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _isOnHold = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ClientConnectionMS _client;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PreMeasurementStates _preMeasurementState;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _phaseStartTime;
        /// <summary>
        /// Constructor, assumes the client is already in MethodSCript mode.
        /// </summary>
        public MeasureVersusOCPMS(CommMeasurementMS measMS, Method method, ClientConnection conn,
            int muxChannel, MeasType measType, TaskBarrier taskBarrier = null, bool isOffline = false)
            : base(method, measMS, conn, muxChannel, measType, taskBarrier, isOffline)
        {
            // Events are attached only for a MethodScript connection; otherwise _client stays null
            // and Client() returns null.
            if (conn is ClientConnectionMS)
            {
                SubscribeReceiveEvents((ClientConnectionMS)conn);
            }
            _parameters = new MethodScriptParameters(Client().DeviceCapabilities);
            _measurementMS = measMS;
            _isRunning = true;
            _isOnHold = false;
        }

        /// <summary>
        /// Measures
        /// </summary>
        public override void Start()
        {
            // Builds the VsOCP script from the method and device capabilities and sends it as one
            // command; results then arrive through the subscribed status events, not through this
            // call.
            MethodScript script = MethodScript.VersusOCPScript(Method, Client().Capabilities as Devices.MethodScriptDeviceCapabilities, Client());
            Client().SendCommandReadWord(script.ToString());
        }
        public override Task StartAsync()
        {
            MethodScript script = MethodScript.VersusOCPScript(Method, Client().Capabilities as Devices.MethodScriptDeviceCapabilities, Client());
            // Returns the send task directly, so callers awaiting it wait only for the command
            // exchange, not for the OCP phase to finish.
            var task = Client().SendCommandReadWordAsync(script.ToString());
            return task;
        }

        /// <summary>
        /// Abort measurement
        /// </summary>
        public override void Abort()
        {
            // A user abort: the method is not updated from the OCP, and the client's aborted
            // notification is raised.
            AbortTemplate(false, true);
        }

        /// <summary>
        /// Tells the client the OCP is stable and move on
        /// </summary>
        public void OCPStable()
        {
            // Stability reached: stops the script the same way as an abort, but proceeds with the
            // OCP-based potentials and does not raise the aborted notification.
            AbortTemplate(true, false);
        }

        private void AbortTemplate(bool proceed, bool isaborted)
        {
            // Cleared first so status packets that arrive while stopping are ignored by
            // OnReceiveStatus.
            _isRunning = false;
            Client().WriteMessage(((CalnoRen.Devices.MethodScriptDeviceCapabilities)Client().Capabilities).MSScriptCommand(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.Abort) + "\n");
            // If the response read is empty, the code waits for a '*' packet with a timeout;
            // otherwise it pauses 55 ms before continuing.
            string echoString = Client().ReadResponse('Z', '\n', false);
            bool echoReceived = string.IsNullOrEmpty(echoString);
            if (echoReceived)
            {
                Client().ReadPacketWithTimeout('*', 2, 100L, false, null);
            }
            else
            {
                System.Threading.Thread.Sleep(55);
            }
            if (isaborted)
            {
                Client().OnAborted();
            }
            // The pretreatment reset is raised on both paths, after the optional aborted
            // notification, and before the end handler applies or discards the new potentials.
            Client().OnPretreatmentReset();
            OnVersusOCPEndedNoLock(OCP, proceed, isaborted);
        }

        public override Task AbortAsync()
        {
            var task = AbortTemplateAsync(false, true);
            return task;
        }

        public Task OCPStableAsync()
        {
            var task = AbortTemplateAsync(true, false);
            return task;
        }

        /// <summary>
        /// Same sequence as AbortTemplate, awaiting each client step in turn so their order is
        /// kept.
        /// </summary>
        private async Task AbortTemplateAsync(bool proceed, bool isaborted)
        {
            _isRunning = false;
            await Client().WriteMessageAsync(((CalnoRen.Devices.MethodScriptDeviceCapabilities)Client().Capabilities).MSScriptCommand(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.Abort) + "\n");
            string echoString = await Client().ReadResponseAsync('Z', '\n', false);
            bool echoReceived = string.IsNullOrEmpty(echoString);
            if (echoReceived)
            {
                await Client().ReadPacketWithTimeoutAsync('*', 2, 100L, false, null);
            }
            else
            {
                await Task.Delay(55);
            }
            if (isaborted)
            {
                await Client().OnAbortedAsync();
            }
            await Client().OnPretreatmentResetAsync();
            await OnVersusOCPEndedNoLockAsync(OCP, proceed, isaborted);
        }

        public override void SkipPhase()
        {
            _measurementMS.SkipPretreatment();
        }
        public override async Task SkipPhaseAsync()
        {
            await _measurementMS.SkipPretreatmentAsync();
        }

        public override void ToggleHold()
        {
            // The flag is flipped locally at once; _OnHoldChanged later overwrites it with the
            // value the cell-power event reports.
            _isOnHold = !_isOnHold;
            _measurementMS.ToggleHold();
        }

        public override async Task ToggleHoldAsync()
        {
            _isOnHold = !_isOnHold;
            await _measurementMS.ToggleHoldAsync();
        }
        public override bool IsOnHold { get { return _isOnHold; } }

        /// <summary>
        /// Keeps _isOnHold and the paused time in step with the cell power. For example, a phase
        /// starting at 0 s with power off from 10 s to 15 s reports 15 s at 20 s. A hold still in
        /// progress is not subtracted until power returns.
        /// </summary>
        private void _OnHoldChanged(object sender, bool val)
        {
            _isOnHold = val;
            if (IsOnHold)
            {
                _holdStartTime = DateTime.Now;
            }
            else
            {
                _holdDuration += DateTime.Now - _holdStartTime;
            }
        }

        private ClientConnectionMS Client()
        {
            return _client;
        }

        /// <summary>
        /// Subscribe or unsubscribe to receive events, performs null check so can be safely called while detatching
        /// </summary>
        private void SubscribeReceiveEvents(ClientConnectionMS newconn)
        {
            if (_client != null)
            {
                // Removing a freshly built delegate works because delegates with the same target
                // and method compare equal.
                Client().ReceiveStatus -= new StatusEventHandler(OnReceiveStatus);
                Client().ReceiveStatusAsync -= new AsyncEventHandler<StatusEventArgsAsync>(OnReceiveStatusAsync);
                Client().RemovePretreatmentResetHandler(new EventHandler(OnNewlineReceived));
                Client().RemovePretreatmentResetAsyncHandler(new AsyncEventHandler(OnNewlineReceivedAsync));
                Client().RemoveCellPowerChangedHandler(new EventHandler<bool>(_OnHoldChanged));
            }
            _client = newconn;
            if (_client != null)
            {
                Client().ReceiveStatus += new StatusEventHandler(OnReceiveStatus);
                Client().ReceiveStatusAsync += new AsyncEventHandler<StatusEventArgsAsync>(OnReceiveStatusAsync);
                Client().AddPretreatmentResetHandler(new EventHandler(OnNewlineReceived));
                Client().AddPretreatmentResetAsyncHandler(new AsyncEventHandler(OnNewlineReceivedAsync));
                Client().AddCellPowerChangedHandler(new EventHandler<bool>(_OnHoldChanged));
            }
        }

        internal void OnReceiveStatus(object sender, StatusEventArgs e)
        {
            if (!(IsRunning))
            {
                return;
            }
            // Other states fall through with no effect, so packets before the first
            // SetPreMeasurementState call only matter if the default state is one of these.
            switch (_preMeasurementState)
            {
                case PreMeasurementStates.Depositing:
                case PreMeasurementStates.Conditioning:
                    if (!IsOffline)
                    {
                        // Reported as whole seconds; the cast truncates, and a hold that is still
                        // running is not subtracted.
                        OnPretreatmentProgressUpdated((int)(DateTime.Now - _phaseStartTime - _holdDuration).TotalSeconds);
                    }
                    break;
                case PreMeasurementStates.VsOCP:
                    _ocpValue = (float)e.GetStatus().PotentialReading.Value;
                    if (!IsOffline)
                    {
                        // The step between consecutive readings is scaled by dividing by 0.0002
                        // before comparing with the stability criterion. For example, readings of
                        // 0.1000 and 0.1001 give 0.0001 / 0.0002 = 0.5.
                        float potentialchange = Math.Abs(_prevPotential - _ocpValue) / 0.0002f;
                        if (potentialchange < Method.OCPStabilityCriterion)
                        {
                            // Counts consecutive stable readings; any reading at or above the
                            // criterion resets it to zero. Once it passes 4 the phase is ended as
                            // stable.
                            _stabCount++;
                            if (_stabCount > 4)
                            {
                                OCPStable();
                                // Leaves before _prevPotential is updated and before progress is
                                // reported for this final reading.
                                break;
                            }
                        }
                        else
                        {
                            _stabCount = 0;
                        }
                        _prevPotential = _ocpValue;
                        if (!IsOffline)
                        {
                            OnVersusOCPProgressUpdated(potentialchange, OCP, (int)(DateTime.Now - _phaseStartTime - _holdDuration).TotalSeconds);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors OnReceiveStatus, but returns the OCPStableAsync task so the event's caller can
        /// await the stop sequence.
        /// </summary>
        private Task OnReceiveStatusAsync(object sender, StatusEventArgs e)
        {
            Task t;
            if (!_isRunning)
            {
                t = Task.CompletedTask;
                return t;
            }
            switch (_preMeasurementState)
            {
                case PreMeasurementStates.Depositing:
                case PreMeasurementStates.Conditioning:
                    if (!IsOffline)
                    {
                        OnPretreatmentProgressUpdated((int)(DateTime.Now - _phaseStartTime - _holdDuration).TotalSeconds);
                    }
                    break;
                case PreMeasurementStates.VsOCP:
                    _ocpValue = (float)e.GetStatus().PotentialReading.Value;
                    if (!IsOffline)
                    {
                        float potentialchange = Math.Abs(_prevPotential - _ocpValue) / 0.0002f;
                        if (potentialchange < Method.OCPStabilityCriterion)
                        {
                            _stabCount++;
                            if (_stabCount > 4)
                            {
                                t = OCPStableAsync();
                                return t;
                            }
                        }
                        else
                        {
                            _stabCount = 0;
                        }
                        _prevPotential = _ocpValue;
                        if (!IsOffline)
                        {
                            OnVersusOCPProgressUpdated(potentialchange, OCP, (int)(DateTime.Now - _phaseStartTime - _holdDuration).TotalSeconds);
                        }
                    }
                    break;
            }
            t = Task.CompletedTask;
            return t;
        }

        /// <summary>
        /// Called through the pretreatment-reset event. In the VsOCP phase it treats the device's
        /// newline as the script ending on its own, and ends the phase with proceed set and no
        /// abort.
        /// </summary>
        internal void OnNewlineReceived(object sender, System.EventArgs e)
        {
            if (_preMeasurementState == PreMeasurementStates.VsOCP && _isRunning == true)
            {
                if (!IsOffline)
                {
                    // Online, the next buffered byte must be the newline, which is popped so it
                    // isn't parsed as data. Any other byte throws and leaves _isRunning set.
                    char c = (char)Client().GetBuffer().Peek();
                    if (c == '\n')
                    {
                        Client().GetBuffer().Pop(1, 0);
                    }
                    else
                    {
                        throw new Exception("Unable to continue OCP measurement (MethodScript echo failure).");
                    }
                }
                _isRunning = false;
                OnVersusOCPEndedNoLock(OCP, true, false);
            }
        }

        internal async Task OnNewlineReceivedAsync(object sender, EventArgs e)
        {
            if (_preMeasurementState == PreMeasurementStates.VsOCP && _isRunning == true)
            {
                if (!IsOffline)
                {
                    char c = (char)(await Client().GetBuffer().PeekAsync());
                    if (c == '\n')
                    {
                        await Client().GetBuffer().PopAsync(1, 0);
                    }
                    else
                    {
                        throw new Exception("Unable to continue OCP measurement (MethodScript echo failure).");
                    }
                }
                _isRunning = false;
                await OnVersusOCPEndedNoLockAsync(OCP, true, false);
            }
        }

        /// <summary>
        /// Starting a phase clears the elapsed-time baseline and hold state, so durations and hold
        /// time never carry over between phases.
        /// </summary>
        internal void SetPreMeasurementState(PreMeasurementStates state)
        {
            _phaseStartTime = DateTime.Now;
            _holdDuration = TimeSpan.Zero;
            _isOnHold = false;
            _preMeasurementState = state;
            if (!IsOffline)
            {
                switch (_preMeasurementState)
                {
                    case PreMeasurementStates.Depositing:
                        // Depositing is announced as Cond2 and conditioning as Cond1.
                        OnPhaseStarted(EnumCurrentPhase.Cond2);
                        break;
                    case PreMeasurementStates.Conditioning:
                        OnPhaseStarted(EnumCurrentPhase.Cond1);
                        break;
                    case PreMeasurementStates.VsOCP:
                        OnPhaseStarted(EnumCurrentPhase.MeasE);
                        break;
                }
            }
        }

        protected override void OnVersusOCPEndedNoLock(float ocp, bool proceed, bool isAborted)
        {
            // The proceed value passed to the base class is the one _OnVersusOCPEndedNoLock
            // returns, not the caller's.
            proceed = _OnVersusOCPEndedNoLock(proceed);
            base.OnVersusOCPEndedNoLock(ocp, proceed, isAborted); ;
        }
        protected override Task OnVersusOCPEndedNoLockAsync(float ocp, bool proceed, bool isAborted)
        {
            proceed = _OnVersusOCPEndedNoLock(proceed);
            var task = base.OnVersusOCPEndedNoLockAsync(ocp, proceed, isAborted);
            return task;
        }
        /// <summary>
        /// When proceeding, it writes potentials derived from the measured OCP into the method and
        /// validates the method against the client's capabilities. Validation errors raise an error
        /// event and clear ProceedAfterError. The method always returns ProceedAfterError, so when
        /// proceed is false the result is whatever that property already holds.
        /// </summary>
        private bool _OnVersusOCPEndedNoLock(bool proceed)
        {
            if (proceed)
            {
                // Apply some new values
                SetNewEvalues(_ocpValue);
                ApplyNewEvalues();
                // Now validate method...
                string errors = Method.ValidationErrors(Client().Capabilities, true);
                if (!string.IsNullOrEmpty(errors))
                {
                    OnVersusOCPErrorOccurred(EnumVersusOCPError.InvalidMethod, errors, Client().Capabilities.MaxPotential);
                    ProceedAfterError = false;
                }
            }
            return ProceedAfterError;
        }

        public override void Dispose()
        {
            // Detaches from the client before base cleanup, so client events no longer reach this
            // instance.
            SubscribeReceiveEvents(null);
            base.Dispose();
        }
    }
}
