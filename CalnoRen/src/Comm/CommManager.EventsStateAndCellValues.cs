using System;
using System.Threading;
using System.Threading.Tasks;

using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Class to support high level communication with supported instruments
    /// </summary>
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// Event that is raised when parsing CE curve begins, event arguments contain the empty CE curve in curve.data_arrays[0]
        /// </summary>
        public event CurveEventHandler BeginReceiveCurve
        {
            // Backed by curveChanged, which RaiseBeginReceiveCurve raises.
            add { curveChanged += value; }
            remove { curveChanged -= value; }
        }

        /// <summary>
        /// Event that is raised when receiving a complete, parsed EIS point. EISData is contained in data_arrays[0] , data_arrays[1] of the EventArgs.Curve.
        /// </summary>
        public event EISDataEventHandler BeginReceiveEISData
        {
            add { eisDataHandler += value; }
            remove { eisDataHandler -= value; }
        }

        /// <summary>
        /// Event that is raised when parsing CE curve finishes, event arguments contain the parsed data in curve.data_arrays.
        ///  Depending on the technique, curve.data_arrays[0], curve.data_arrays[1], … [,curve.data_arrays[5] contain the parsed data for potential, current, real impedance, imaginary impedance, magnitude Z, phase Z, respectively.
        ///  Processed data is only available after complete receiving and parsing of the full measurement, which is generally slower than the optimized CurveEventHandler.
        ///  Curves that are still parsing while measurement is running are still raising events, see Curve.IsRunning.
        /// </summary>
        public event CurveEventHandler ReceiveCurve
        {
            // Backed by curveUpdated, which RaiseReceiveCurve raises.
            add { curveUpdated += value; }
            remove { curveUpdated -= value; }
        }

        /// <summary>
        /// Event that is raised when receiving a Status or CV notification, see EventArgs.Status, EventArgs.Notification and EventArgs.Curve.
        /// </summary>
        public event StatusEventHandler ReceiveStatus
        {
            // Subscriptions are forwarded straight to ClientConnection, so they require
            // ClientConnection to be set first.
            add { ClientConnection.ReceiveStatus += value; }
            remove { ClientConnection.ReceiveStatus -= value; }
        }

        /// <summary>
        /// Event that is raised when receiving a status or CV notification
        /// </summary>
        public event AsyncEventHandler<StatusEventArgsAsync> ReceiveStatusAsync
        {
            add { statusReceivedAsync += value; }
            remove { statusReceivedAsync -= value; }
        }

        /// <summary>
        /// A status goes down only one path. If async subscribers exist, they receive a copy tagged
        /// with ChannelIndex and the synchronous OnReceiveStatus is skipped. With no async
        /// subscribers, the synchronous handler runs instead.
        /// </summary>
        private Task OnReceiveStatusAsync(object sender, StatusEventArgsAsync e)
        {
            if (statusReceivedAsync != null)
                return statusReceivedAsync(sender, new StatusEventArgsAsync(e.GetStatus(), e.Device, e.DeviceType, e.CellOn, e.DeviceState, e.Capabilities, e.Mode, e.BiPotOn, e.LastBiPotCurrent, e.BiPotCR, e.AuxiliaryInputType, ChannelIndex));

            OnStatusReceived(sender, e);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Event that is raised when sending debug information
        /// </summary>
        public event DebugEventHandler DebugHandler
        {
            add { debugInformation += value; }
            remove { debugInformation -= value; }
        }

        /// <summary>
        /// Event is raised when unexpected bytes are found.
        /// </summary>
        public event UnknownDataEventHandler UnknownDataEvent
        {
            add { unknownData += value; }
            remove { unknownData -= value; }
        }

        /// <summary>
        /// Triggers cell state changed event
        /// </summary>
        private void RaiseCellValueChanged(EventArgs e)
        {
            potentialOrCurrentChanged?.Invoke(this, e);
        }

        private void RaiseBeginReceiveCurve(Curve curve)
        {
            curveChanged?.Invoke(this, new CurveEventArgs(curve));
        }

        private void RaiseReceiveCurve(Curve curve)
        {
            curveUpdated?.Invoke(this, new CurveEventArgs(curve));
        }

        /// <summary>
        /// Event is raised when instrument is doing versus OCP measurement
        /// </summary>
        public event VersusOCPEventHandler DeterminingVersusOCP
        {
            add { ClientConnection.DeterminingVersusOCP += value; }
            remove { ClientConnection.DeterminingVersusOCP -= value; }
        }

        /// <summary>
        /// Class to support high level communication with supported instruments
        /// </summary>
        /// <param name="d">Device with its communication object associated.</param>
        /// <param name="timeout"></param>
        /// <param name="resetInstrumentState"></param>
        /// <returns></returns>
        public static async Task<CommManager> CommManagerAsync(Device d, int timeout = 6000, bool resetInstrumentState = false)
        {
            // The device is initialised before the connection object is built on top of it; the
            // manager then attaches the async connection events.
            await d.InitAsync();
            var manager = new CommManager(await ClientConnection.FromDeviceAsync(d, false, timeout, resetInstrumentState), true);
            manager.ClientConnection.CommError += manager.HandleCommError;
            return manager;
        }

        #region HighlevelCommands
        public string Text
        {
            get => lastMessage;
            set => lastMessage = value;
        }

        /// <summary>
        /// Method timer period, it determines the polling rate of new bytes received from the device
        /// </summary>
        public int TimerPeriod
        {
            get => timerPeriodMs;
            set
            {
                // A period of -1 makes the timer one-shot: it fires once after value ms. Setting
                // this property while parsing is paused starts the timer again.
                pollTimer.Change(value, -1);
                timerPeriodMs = value;
            }
        }


        /// <summary>
        /// Async timer period, it determines the polling rate of the async parsing socket.
        /// </summary>
        public int TimerPeriodAsync
        {
            get => timerPeriodAsyncMs;
            set
            {
                pollTimer.Change(value, -1);
                timerPeriodAsyncMs = value;
            }
        }

        /// <summary>
        /// InvalidMethodScriptException is handled silently: the state is not set to Error, no
        /// disconnect is started, and ActiveMeasurement is cleared afterwards. Every other
        /// exception counts as a real communication failure.
        /// </summary>
        private void HandleCommError(Exception e) => HandleCommError(e, e is InvalidMethodScriptException);

        /// <summary>
        /// The state is set to Error before commErrorOccurred is raised, so its handlers already
        /// see DeviceState.Error. commErrorOccurred is raised in both the silent and the non-silent
        /// case.
        /// </summary>
        private void HandleCommError(Exception e, bool silent)
        {
            if (!silent)
                ClientConnection.SetStateSilently(DeviceState.Error);

            commErrorOccurred?.Invoke(this, e);

            // The disconnect runs on a pool thread and is not awaited, so this handler returns
            // before the device is closed.
            if (silent == false)
                Task.Run(() => DisconnectAsync());

            //If a measurement is running, we need to update the UI
            if (ActiveMeasurement == null) return;

            if (isAsync)
            {
                // In async mode the end of the measurement is reported about 2000 ms later on a
                // pool thread. ActiveMeasurement is read when the error occurs, so the silent case
                // clearing it below does not lose the end.
                ActiveMeasurement measurement = ActiveMeasurement;
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    measurement.OnMeasurementEnded();
                });
            }
            else ActiveMeasurement.OnMeasurementEnded();

            //Clean references to the ActiveMeasurement
            if (silent)
                ActiveMeasurement = null;
        }


        //Returns connected Device details
        public Device Device => ClientConnection.Device;

        //Returns instrument capabilities
        public DeviceCapabilities Capabilities => ClientConnection.Capabilities;

        //Returns current measured buffer
        public Curve CurrentCurve => ActiveMeasurement == null || ActiveMeasurement.nCurves == 0 ? null : ActiveMeasurement[ActiveMeasurement.nCurves - 1];

        //Disconnect from device
        public void Disconnect(bool silent = false)
        {
            try
            {
                //stops parsing task and gracefully shuts down external communications.
                if (pollTimer != null)
                {
                    // Parsing stops and the timer is disposed before the semaphore is taken, so no
                    // parse tick runs while the device closes.
                    PauseParsing();
                    //stop the timer
                    pollTimer.Dispose();
                    pollTimer = null;
                }

                if (ClientConnection != null)
                    ClientConnection.Semaphore.Wait();

                Device.Close();

                // afterDisconnected is raised only when disconnected also has subscribers and
                // silent is false.
                if (!silent && disconnected != null)
                {
                    disconnected(this, EventArgs.Empty);
                    afterDisconnected?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                // The finally block always releases and disposes the connection semaphore. After
                // this call the instance cannot send further commands.
                this.ClientConnection.Semaphore.Release();
                this.ClientConnection.Semaphore.Dispose();
            }
        }

        public async Task DisconnectAsync(bool silent = false, bool fromCommTimer = false)
        {
            if (ClientConnection == null) return;

            //stops parsing task and gracefully shuts down external communications.
            if (pollTimer != null)
            {
                PauseParsing();
                //stop the timer
                TimerPeriod = Timeout.Infinite;
                TimerPeriodAsync = Timeout.Infinite;
                pollTimer.Dispose();
                pollTimer = null;
            }

            await ClientConnection.Semaphore.WaitAsync();
            if (ClientConnection.Device != null)
                await ClientConnection.Device.CloseAsync();

            if (!silent && disconnected != null)
            {
                disconnected(this, EventArgs.Empty);
                afterDisconnected?.Invoke(this, EventArgs.Empty);
            }
            // The semaphore is disposed while this call still holds it, so no later command on
            // this connection can acquire it.
            this.ClientConnection.Semaphore.Dispose();
        }

        #endregion

        #region RemainingTime
        /// <summary>
        /// Retrieve remaining time for the ending of the current measurement
        /// </summary>
        /// <returns></returns>
        public TimeSpan RemainingMeasurementTime => ActiveMeasurement.RemainingTime;
        #endregion

        #region Dispose

        /// <summary>
        /// Unsubscribes exactly the ten handlers attached in CommManagerAsync; keep both lists the
        /// same when adding a handler. The poll timer is only paused here, not disposed, and the
        /// device is not closed. Closing the device is left to Disconnect or DisconnectAsync.
        /// </summary>
        public void Dispose()
        {
            // Dispose and set to null all resources
            if (pollTimer != null)
                PauseParsing();

            if (asyncPollTimer != null)
            {
                asyncPollTimer.Dispose();
                asyncPollTimer = null;
            }

            if (ClientConnection != null)
            {
                ClientConnection.ReceiveStatus -= OnStatusReceived;
                ClientConnection.ReceiveStatusAsync -= OnReceiveStatusAsync;
                ClientConnection.DebugInformation -= OnDebugInformation;
                ClientConnection.DeviceReset -= OnDeviceReset;
                ClientConnection.DeviceResetAsync -= OnDeviceResetAsync;
                ClientConnection.CommError -= HandleCommError;
                ClientConnection.BeginMeasurement -= HandleBeginMeasurement;
                ClientConnection.BeginMeasurementAsync -= HandleBeginMeasurementAsync;
                ClientConnection.StateChanged -= RaiseStateChanged;
                ClientConnection.StateChangedAsync -= RaiseStateChangedAsync;
            }

            // Clearing the backing fields drops every external subscriber of these events.
            // ReceiveStatus and DeterminingVersusOCP subscriptions live on ClientConnection and
            // are not cleared here.
            curveUpdated = null;
            commErrorOccurred = null;
            statusReceivedAsync = null;
            beginMeasurement = null;
            beginMeasurementAsync = null;
            stateChanged = null;
            stateChangedAsync = null;
            curveChanged = null;
            eisDataHandler = null;
            measurementStarted = null;
            endMeasurement = null;
            endMeasurementAsync = null;
            measurementEnding = null;
        }

        #endregion

        /// <summary>
        /// Retrieves the device serial
        /// </summary>
        public DeviceSerial DeviceSerial => ClientConnection.GetDeviceSerial();

        /// <summary>
        /// Retrieves the device serial
        /// </summary>
        public async Task<DeviceSerial> GetDeviceSerialAsync() => await ClientConnection.GetDeviceSerialAsync();
        public override string ToString() => ClientConnection.ToString();

        void OnDebugInformation(object sender, DebugInformationEventArgs e)
        {
            debugInformation?.Invoke(this, e.Text);
        }

        /// <summary>
        /// ErrorMessage is set on the last curve before OnMeasurementEnded, so end-of-measurement
        /// handlers can read it. ActiveMeasurement is not cleared here.
        /// </summary>
        void OnDeviceReset(object sender, EventArgs e)
        {
            if (ActiveMeasurement != null)
            {
                if (CurrentCurve != null)
                    CurrentCurve.ErrorMessage = Resources.S.DeviceReset; 

                ActiveMeasurement.OnMeasurementEnded();
            }
        }

        async Task OnDeviceResetAsync(object sender, EventArgs e)
        {
            if (ActiveMeasurement != null)
            {
                if (CurrentCurve != null)
                    CurrentCurve.ErrorMessage = Resources.S.DeviceReset;

                // The 2000 ms delay is awaited, so in async mode this handler completes only after
                // the measurement has been ended.
                if (isAsync) await Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    ActiveMeasurement.OnMeasurementEnded();
                });
                else ActiveMeasurement.OnMeasurementEnded();
            }
        }


        /// <summary>
        /// Resumes the thread that periodically parses the communication buffer
        /// </summary>
        public void ResumeParsing()
        {
            bipotOn = false;
            // Re-arms the one-shot timer with the stored period. It stays stopped if timerPeriodMs
            // is Timeout.Infinite. bipotOn is false while parsing runs and true while it is
            // paused.
            pollTimer?.Change(timerPeriodMs, -1);
        }

        /// <summary>
        /// Pauses the thread that periodically parses the communication buffer
        /// </summary>
        public void PauseParsing()
        {
            bipotOn = true;
            // Stops the timer without disposing it, so ResumeParsing can restart it.
            pollTimer?.Change(-1, -1);
        }

        /// <summary>
        /// Temporarily remove all internal RaiseEvent handlers
        /// </summary>
        public void HoldEvents()
        {
            // Precondition: beginMeasurement and stateChanged must each have at least one
            // subscriber, because GetInvocationList on a null delegate throws
            // NullReferenceException. The removed handlers are kept in handlerListSync and
            // handlerListAsync so that ResumeEvents can add them back.
            handlerListSync = beginMeasurement.GetInvocationList();
            foreach (BeginMeasurementEventHandler handler in handlerListSync)
                BeginMeasurement -= handler;

            handlerListAsync = stateChanged.GetInvocationList();
            foreach (StatusChangedEventHandler handler in handlerListAsync)
                StateChanged -= handler;
        }

        /// <summary>
        /// Reattach all internal RaiseEvent handlers
        /// </summary>
        public void ResumeEvents()
        {
            // Requires an earlier HoldEvents call; otherwise the saved lists are null and the
            // foreach throws.
            foreach (BeginMeasurementEventHandler handler in handlerListSync)
                BeginMeasurement += handler;

            foreach (StatusChangedEventHandler handler in handlerListAsync)
                StateChanged += handler;
        }

        /// <summary>
        /// Communication status (Idle, Measurement running, Errors)
        /// </summary>
        public Status Status => currentStatus;

        /// <summary>
        /// Gets or sets a value indicating whether to close the cell (0) or open the cell (1), as the default state,
        /// when the instrument is idle in between measurements.
        /// </summary>
        /// <returns></returns>
        public bool StatusWhenIdle
        {
            // Returns the cached value from the last set, not a query of the device; use
            // GetStatusWhenIdleAsync to read the instrument. The setter stores the value only
            // after SetCommMode returns, so an exception leaves the cache unchanged.
            get => isBusy;
            set
            {
                ClientConnection.SetCommMode(value ? ClientConnection.CommMode.Idle_OpenCellWhenIdle : ClientConnection.CommMode.Idle_CloseCellWhenIdle);
                isBusy = value;
            }
        }

        /// <summary>
        /// Returns if the instrument is in an idle state, by open cell (true) or close cell (false) state.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetStatusWhenIdleAsync()
        {
            // Only the exact reply "o" means open cell. Any other reply, including an empty one,
            // yields false (closed cell).
            return (await ClientConnection.SubmitCommandWhenIdle(ClientMessages.GetDeviceModeIdle)) == "o";
        }

        /// <summary>
        /// Gets or sets a value indicating whether to close the cell (0) or open the cell (1), as the default state,
        /// when the instrument is idle in between measurements.
        /// </summary>
        /// <returns></returns>
        public async Task SetStatusWhenIdleAsync(bool value)
        {
            // The cached idle state is invalidated before the new mode is sent. isBusy is updated
            // only after the command completes.
            ClientConnection.InvalidateIdleState(); //Invalidate previous idle state by either close cell or open cell
            await ClientConnection.SubmitCommandWhenIdle(value ? ClientMessages.SetDeviceModeIdleMessageOpenCell : ClientMessages.SetDeviceModeIdleMessageCloseCell);
            isBusy = value;
        }

        /// <summary>
        /// Returns the current state of the active connection
        /// </summary>
        public DeviceState State
        {
            get => ClientConnection.State;
            set => ClientConnection.State = value;
        }

        /// <summary>
        /// Returns the current state of the active connection
        /// </summary>
        public async Task<DeviceState> GetStateAsync() => await ClientConnection.GetStateAsync();

        /// <summary>
        /// Changes the device state and notifies the state listeners
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private async Task OnStateChangedAsync(DeviceState s)
        {
            await ClientConnection.SetDeviceStateAsync(s);
        }

        /// <summary>
        /// Gets current cell potential
        /// </summary>
        public float Potential
        {
            get
            {
                // Every access to this property reads the potential from the instrument.
                var v = ClientConnection.ReadPotential();
                return v;
            }
            set
            {
                ClientConnection.SetPotential(value);
                // Cell-value listeners are notified only after SetPotential returns.
                RaiseCellValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets current cell potential
        /// </summary>
        public async Task<float> GetPotentialAsync()
        {
            var v = await ClientConnection.ReadPotentialAsync();
            return v;
        }

        /// <summary>
        /// Sets the cell potential of the cell, this can be done through applied potential or when idle in open cell mode.
        /// </summary>
        /// <param name="potential">Potential in Volts to be set</param>

        /// <summary>
        /// Calibrates the instrument (zero offsets, dac, etc). Cell needs to be open!
        /// </summary>
        public void Calibrate(out double[] values)
        {
            ClientConnection.Calibrate(out values);
        }

        public async Task<double[]> CalibrateReturnResultAsync()
        {
            return await ClientConnection.CalibrateResultAsync();
        }

        /// <summary>
        /// Calibrates the instrument (zero offsets, dac, etc). Cell needs to be open!
        /// </summary>
        public void Calibrate()
        {
            Calibrate(out _);
        }


        /// <summary>
        /// Gets the current measured by the instrument
        /// </summary>
        public float Current
        {
            // The raw reading is scaled by the range factor; for example, a raw 2.5 with Factor
            // 0.001 gives 0.0025. The setter divides instead, so 0.0025 / 0.001 sends 2.5.
            get =>
                ClientConnection.ReadCurrent() * CurrentRange.Factor;

            set
            {
                ClientConnection.SetCurrent(value / CurrentRange.Factor);
                RaiseCellValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the current measured by the instrument
        /// </summary>
        public async Task<float> GetCurrentAsync()
        {
            var i = (await ClientConnection.ReadCurrentAsync()) * CurrentRange.Factor;
            return i;
        }


        /// <summary>
        /// Gets or sets the current bipotential
        /// </summary>
        public float BiPotPotential
        {
            get
            {
                return ClientConnection.BipotPotential;
            }
            set
            {
                ClientConnection.SetBiPotPotential(value);
            }
        }

        /// <summary>
        /// Gets or sets the current bipotential
        /// </summary>
        public async Task SetBiPotPotentialAsync(float potential) => await ClientConnection.SetBiPotPotentialAsync(potential);

        public void SetBipotOnAndCurrentRange(CurrentRange currentRange)
        {
            ClientConnection.SetBiPotOnAndCR(currentRange);
            // Cell-state listeners are notified after the bipot and current range command returns.
            OnCellStateChanged();
        }


        public void SetBipotCurrentRange(CurrentRange currentRange)
        {
            ClientConnection.SetBipotCR(currentRange);
            OnCellStateChanged();
        }
    }
}
