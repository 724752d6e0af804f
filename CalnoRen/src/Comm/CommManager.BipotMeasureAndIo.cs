/*
 * Forwards bipot, range, digital and analog I/O, stirrer and measurement requests to
 * ClientConnection, and some of these calls then raise cell-state or cell-value notifications. The
 * Measure overloads pick a mux channel and measurement type, then MeasureInternal copies the
 * method, adapts the copy to the device's capabilities, starts the measurement and hooks its
 * events to this manager's handlers. Shared state lives in activeMethod, ActiveMeasurement,
 * isRunning and isInitialized. Abort and SkipPretreatment act on whatever ActiveMeasurement the
 * latest measure call left behind.
 */
using System;
using System.Linq;
using CalnoRen.Comm;
using CalnoRen.Techniques;
using CalnoRen.Data;
using CalnoRen.AuxInput;
using CalnoRen.Devices;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Used to handle low level communication with MEs.
    /// </summary>
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// Set the current range of the second working channel.
        /// </summary>
        public async Task SetBipotCurrentRangeAsync(CurrentRange currentRange)
        {
            // Nothing here is awaited, so the range command and the cell-state notification both
            // run before the returned task completes.
            ClientConnection.SetBipotCR(currentRange);
            OnCellStateChanged();
        }

        /// <summary>
        /// Set the BiPot off
        /// </summary>
        public void SetBipotOff()
        {
            // OnCellStateChanged is called after the off command, so listeners see the state as it
            // is after the change.
            ClientConnection.SetBiPotOff();
            OnCellStateChanged();
        }

        /// <summary>
        /// Set the BiPot off
        /// </summary>
        public async Task SetBipotOffAsync()
        {
            // The notification waits until the asynchronous off command has completed.
            await ClientConnection.SetBiPotOffAsync();
            OnCellStateChanged();
        }

        /// <summary>
        /// Set the current range for the bipot.
        /// </summary>
        public CurrentRange BiPotCurrentRange
        {
            get
            {
                return ClientConnection.BiPotCurrentRange;
            }
            set
            {
                // On PS4 and MuxStat connections the range is sent with SetBipotCR. On every
                // connection type, a bipot that is on also gets SetBiPotOnAndCR, so a PS4 or
                // MuxStat with the bipot on receives both commands. Other connection types with
                // the bipot off receive nothing. No cell-state notification is raised.
                bool changedRange = (this.ClientConnection is ClientConnectionPS4 || this.ClientConnection is ClientConnectionMS);
                if (changedRange)
                {
                    ClientConnection.SetBipotCR(value);
                }
                if (this.IsBipotOn)
                {
                    ClientConnection.SetBiPotOnAndCR(value);
                }
            }
        }


        public CurrentRange GetBiPotCurrentRange()
        {
            return ClientConnection.BiPotCurrentRange;
        }

        public double GetBiPotCurrent()
        {
            return ClientConnection.ReadBiPotCurrent();
        }

        public async Task SetBiPotCurrentRangeAsync(CurrentRange cr)
        {
            // Unlike SetBipotCurrentRangeAsync, this awaits the asynchronous range command and
            // raises no cell-state notification.
            await ClientConnection.SetBipotCRAsync(cr);
        }

        /// <summary>
        /// Read last-transferred Working Electrode 2 (second Potentiostat/Galvanostat) current in A.
        /// </summary>
        public double LastBiPotCurrentRead
        {
            // Returns the value from the last transfer without starting a new read, unlike
            // ReadBiPotCurrent.
            get => ClientConnection.LastBiPotCurrentRead;
        }

        /// <summary>
        /// The status is worked out from the last transferred current, not from a fresh reading.
        /// </summary>
        public ReadingStatus LastBiPotReadingStatus => ClientConnection.GetCurrentStatus(LastBiPotCurrentRead);

        /// <summary>
        /// Read current from Working Electrode 2 (second Potentiostat/Galvanostat).
        /// </summary>
        public double ReadBiPotCurrent => ClientConnection.ReadBiPotCurrent();

        /// <summary>
        /// Reads current from Working Electrode 2 (second Potentiostat/Galvanostat).
        /// </summary>
        public async Task<double> ReadBiPotCurrentAsync()
        {
            return await ClientConnection.ReadBiPotCurrentAsync();
        }

        public float ExternalOutput
        {
            // The getter returns the connection's stored float rather than reading the output back
            // from the device.
            get { return ClientConnection.GetStoredFloat(); }
            set { ClientConnection.SetExternalOutput(value); }
        }


        /// <summary>
        /// starts measurement
        /// </summary>
        public string Measure(Method m)
        {
            //check if sequential mux8, then lowest channel will be measured
            if (m.MuxMethod == MuxMethod.Sequentially)
            {
                // Passing -1 to GetNextSelectedMuxChannel gives the first selected channel, and a
                // sequential run is started as a new measurement.
                return MeasureInternal(m, m.GetNextSelectedMuxChannel(-1), MeasType.New);
            }
            else
            {
                // A non-sequential run goes through Measure(m, -1), which uses MeasType.Overlay
                // with mux channel -1.
                return Measure(m, -1);
            }
        }

        public async Task<string> MeasureAsync(Method m, TaskBarrier taskBarrier = null)
        {
            //check if sequential mux8, then lowest channel will be measured
            if (m.MuxMethod == MuxMethod.Sequentially)
            {
                return await MeasureInternalAsync(m, m.GetNextSelectedMuxChannel(-1), MeasType.New, taskBarrier);
            }
            else
            {
                return await MeasureAsync(m, -1, taskBarrier);
            }
        }

        public string Measure(Method m, int muxchannel)
        {
            // This overload always uses MeasType.Overlay for the given channel.
            return MeasureInternal(m, muxchannel, MeasType.Overlay);
        }

        public async Task<string> MeasureAsync(Method m, int muxchannel, TaskBarrier taskBarrier = null)
        {
            return await MeasureInternalAsync(m, muxchannel, MeasType.Overlay, taskBarrier);
        }

        public string Measure(Method m, MeasType measType, int muxchannel = -1)
        {
            // For sequential mux methods the caller's muxchannel is replaced by the first selected
            // channel.
            if (m.MuxMethod == MuxMethod.Sequentially)
            {
                muxchannel = m.GetNextSelectedMuxChannel(-1);
            }
            return MeasureInternal(m, muxchannel, measType);
        }

        public async Task<string> MeasureAsync(Method m, MeasType measType, int muxchannel = -1, TaskBarrier taskBarrier = null)
        {
            if (m.MuxMethod == MuxMethod.Sequentially)
            {
                // As in the synchronous overload, sequential mux methods ignore the muxchannel
                // argument.
                muxchannel = m.GetNextSelectedMuxChannel(-1);
            }
            return await MeasureInternalAsync(m, muxchannel, measType, taskBarrier);
        }

        private string MeasureInternal(Method m, int muxchannel, MeasType measType)
        {
            // During OnMeasurementStarted, activeMethod still refers to the caller's method. It
            // points to the adapted copy only from the assignment further down.
            activeMethod = m;
            OnMeasurementStarted();

            Method clonedMethod = null;
			
            try
            {
                // All later capability adjustments, and the measurement itself, use clonedMethod
                // as filled in by CopyMethod.
                CalnoRen.Method.CopyMethod(m, ref clonedMethod);

                //set OCPE_onstart to NaN to disable OCP measurement
                for (int i = 0; i < m.nOCPparameters; i++)
                    m.OCPSetEValue(i, float.NaN);

                //determine possible valid extra values
                clonedMethod.ExtraValueMsk &= Capabilities.GetSupportedExtraValues(clonedMethod);

                // Only on EmStatPico capabilities is the PGStat mode determined, and it is written
                // into the shared Capabilities object as its active signal train configuration.
                if (this.Capabilities is CalnoRen.Devices.EmStatPicoCapabilities)
                {
                    clonedMethod.DeterminePGStatMode(this.Capabilities, false);
                    this.Capabilities.ActiveSignalTrainConfiguration = clonedMethod.PGStatMode;
                }

                // The ranging settings of the copy are limited to the ranges this device reports
                // for the main channel, the bipot and potential.
                clonedMethod.Ranging.SupportedCurrentRanges = this.Capabilities.SupportedRanges;
                clonedMethod.BipotRanging.SupportedCurrentRanges = this.Capabilities.SupportedBipotRanges;
                clonedMethod.RangingPotential.SupportedPotentialRanges = this.Capabilities.SupportedPotentialRanges;

                // Potentiometric methods get an applied range that is compatible with these
                // capabilities.
                if (clonedMethod is IPotentiometric potMethod)
                    potMethod.SetCompatibleAppliedRange(this.Capabilities);

                // From here on, the Method property returns the adapted copy.
                activeMethod = clonedMethod;
                this.ActiveMeasurement = this.ClientConnection.Measure(clonedMethod, this.ChannelIndex, muxchannel, measType);
            }
            catch (Exception er)
            {
                // Any setup failure is returned as the message followed by the stack trace. In
                // that case no handlers are attached and ActiveMeasurement keeps whatever value it
                // had.
                return er.Message + er.StackTrace;
            }

            // Handlers are attached before Start, so any event raised during Start reaches them.
            this.ActiveMeasurement.EndMeasurement += ActiveMeasurement_EndMeasurement;
            this.ActiveMeasurement.AfterEndMeasurement += ActiveMeasurement_AfterEndMeasurement;
            this.ActiveMeasurement.Measuring += ActiveMeasurement_Measuring;
            this.ActiveMeasurement.Pretreating += ActiveMeasurement_Pretreating;
            this.ActiveMeasurement.AddAfterCurvesAddedHandler(new Measurement.CurveCollectionChangedEventHandler(ActiveMeasurement_CurveAdded));
            this.ActiveMeasurement.EISDataAdded += new Measurement.EISDataCollectionChangedEventHandler(OnEisDataAdded);

            try
            {
                this.ActiveMeasurement.Start();
            }
            catch (Exception)
            {
                // A failed start clears ActiveMeasurement but still returns an empty string.
                // Callers can tell it apart from a successful start only by checking
                // ActiveMeasurement.
                this.ActiveMeasurement = null;
            }
            return string.Empty;
        }


        private void OnEisDataAdded(object sender, CalnoRen.Plottables.EISData e)
        {
            // EIS data is passed on only when a handler has been registered.
            eisDataHandler?.Invoke(sender, e);
        }

        public PotentialRange PotentialRange
        {
            get { return ClientConnection.GetPotentialRange(); }
            set
            {
                // The comparison is made before SendModePR, against the range the connection
                // reports at that moment. The command is sent with the current Mode and CellOn
                // even when the range has not changed. For example, setting range R while R is
                // already active sends the command but raises no event.
                bool changedRange = (value != ClientConnection.GetPotentialRange());
                SendModePR(this.Mode, this.CellOn, value);
                if (changedRange)
                {
                    RaiseCellValueChanged(EventArgs.Empty);
                }
            }
        }

        public async Task SetPotentialRangeAsync(PotentialRange pr)
        {
            // The change is checked before the asynchronous send, and the event is raised only
            // after that send completes.
            bool changedRange = pr != ClientConnection.GetPotentialRange();
            await SendModePRAsync(this.Mode, this.CellOn, pr);
            if (changedRange)
                RaiseCellValueChanged(EventArgs.Empty);
        }

        public CurrentRange CurrentRange
        {
            get { return ClientConnection.GetCurrentRange(); }
            set
            {
                // The same rule applies as for PotentialRange: the command is always sent, and an
                // event is raised only if the range differs from the connection's previous value.
                bool changedRange = (value != ClientConnection.GetCurrentRange());
                SendModeCR(this.Mode, this.CellOn, value);
                if (changedRange)
                {
                    RaiseCellValueChanged(EventArgs.Empty);
                }
            }
        }


        public async Task SetCurrentRangeAsync(CurrentRange cr)
        {
            bool changedRange = cr != ClientConnection.GetCurrentRange();
            // The event is raised after SendModeCRAsync completes, and only when the range
            // differed.
            await SendModeCRAsync(Mode, CellOn, cr);
            if (changedRange)
                RaiseCellValueChanged(EventArgs.Empty);
        }

        public int QCount => ClientConnection.QCount;

        public double Version => ClientConnection.FirmwareVersion;

        public enumDeviceType DeviceType => ClientConnection.Capabilities.DeviceType;

        public string VersionString => ClientConnection.VersionString;

        /// <summary>
        /// Every state other than Idle counts as busy, including Error.
        /// </summary>
        public bool Busy => State != DeviceState.Idle;

        public async Task<bool> IsBusyAsync()
        {
            // Returns synchronously with the same result as Busy.
            return State != DeviceState.Idle;
        }

        public bool Active
        {
            get
            {
                // Only the Error state counts as inactive. Idle and every other state return true.
                switch (State)
                {
                    default:
                        return true;
                    case CommManager.DeviceState.Error:
                        return false;
                }
            }
        }

        public async Task<bool> IsActiveAsync()
        {
            switch (State)
            {
                default:
                    return true;
                case CommManager.DeviceState.Error:
                    return false;
            }
        }

        public PowerStatus PowerStatus => ClientConnection.GetPowerStatus();
        public long CalnoRenType => ClientConnection.CalnoRenType;

        /// <summary>
        /// Get or set the mux channel for mux8.
        /// </summary>
        public int MuxChannel
        {
            get
            {
                // The getter reports the connection's connectionIndex rather than a value cached
                // by this setter.
                return ClientConnection.connectionIndex;
            }
            set
            {
                ClientConnection.SetMuxChannel(value);
            }
        }


        public int DigitalOutput
        {
            get { return ClientConnection.GetStoredInt(); }
            set
            {
                // The value is sent first and then recorded with SetStoredInt, which is what the
                // getter returns.
                ClientConnection.SetDigitalOutput(value);
                ClientConnection.SetStoredInt(value);
            }
        }

        /// <summary>
        /// Set the digital I/O channels.
        /// </summary>
        /// <param name="channel">an integer between 1 and 2</param>
        public async Task SetDigitalOutputAsync(int channel)
        {
            // Only the device command is sent here. SetStoredInt is not called, so the
            // DigitalOutput getter does not reflect values set through this method.
            await ClientConnection.SetDigitalOutputAsync(channel);
        }

        /// <summary>
        /// Set the digital output. Using this method applies only the non-zero bits and leaves the otherbits is their last output value.
        /// </summary>
        /// <param name="modifiedValue">The new output value.</param>
        /// <param name="modifiedValueMask">A bit mask to indicate which bits are modified.</param>
        /// <param name="digitalOutputMask">A bit mask which indicates which bits should be set high.</param>
        public void SetDigitalOutput(byte modifiedValue, byte modifiedValueMask, byte digitalOutputMask)
        {
            // Connections other than MuxStat get a NotSupportedException.
            if (ClientConnection is ClientConnectionMS cMS1)
            {
                cMS1.SetDigitalOutput(modifiedValue, modifiedValueMask, digitalOutputMask);
            }
            else
            {
                throw new NotSupportedException("This function is only supported for MuxStats.");
            }
        }

        /// <summary>
        /// Set the digital output. Using this method applies only the non-zero bits and leaves the otherbits is their last output value.
        /// </summary>
        /// <param name="modifiedValue">The new output value.</param>
        /// <param name="modifiedValueMask">A bit mask to indicate which bits are modified.</param>
        /// <param name="digitalOutputMask">A bit mask which indicates which bits should be set high.</param>
        public async Task SetDigitalOutputAsync(byte modifiedValue, byte modifiedValueMask, byte digitalOutputMask)
        {
            // The direct cast throws InvalidCastException on connections that are not MuxStat. The
            // first two bytes are widened to int.
            await ((ClientConnectionMS)ClientConnection).SetDigitalOutputAsync((int)modifiedValue, (int)modifiedValueMask, digitalOutputMask);
        }

        /// <summary>
        /// Read analog input.
        /// </summary>
        public async Task<int> ReadAnalogInputAsync()
        {
            // Reads auxiliary channel 0 and returns the raw value cast to int, without the
            // conversion AnalogInput applies.
            return (int)await ClientConnection.ReadAnalogInputAsync(0);
        }

        public bool Stirrer
        {
            // Returns the flag cached by the setter, not a value read from the connection.
            get { return isRunning; }
            set
            {
                this.isRunning = value;
                ClientConnection.EnableStirrer(value);
            }
        }

        public async Task<bool> GetStirrerAsync()
        {
            // Reads ClientConnection.Stirrer rather than isRunning, so it can differ from the
            // Stirrer property. SetStirrerAsync also leaves isRunning unchanged.
            return ClientConnection.Stirrer;
        }

        public async Task SetStirrerAsync(bool value)
        {
            await ClientConnection.SetStirrerAsync(value);
        }

        public bool PotentialOffset1V
        {
            get 
            {
                // The value is cached in isInitialized, which is updated only by this setter.
                return isInitialized; 
            }
            set
            {
                this.isInitialized = value;
                ClientConnection.SetPotentialOffset1V(value);
            }
        }

        public async Task<bool> GetPotentialOffset1VAsync()
        {
            // The answer comes from IsPotentialOffset1VPositiveAsync, not from the isInitialized
            // field the synchronous property uses.
            return await IsPotentialOffset1VPositiveAsync();
        }

        public async Task GetPotentialOffset1VAsync(bool value)
        {
            // Passes the value to SetPotentialOffset1VAsync. The method reads nothing.
            await SetPotentialOffset1VAsync(value);
        }

        /// <summary>
        /// After a measure call this is the adapted copy when setup succeeded, and the caller's
        /// method when setup failed first.
        /// </summary>
        public Method Method => activeMethod;

        public void Abort()
        {
            // Does nothing when no measurement is active.
            if (this.ActiveMeasurement != null)
                this.ActiveMeasurement.Abort();
        }


        public void SkipPretreatment()
        {
            // Only the Pretreatment and MeasOCP states are accepted. Any other state throws a
            // plain Exception.
            if (!(State == DeviceState.Pretreatment || State == DeviceState.MeasOCP))
                throw new Exception("Device  is not measuring pretreatment");
            else
                this.ActiveMeasurement.SkipPretreatment();
        }

        /// <summary>
        /// Skips OCP measurement.
        /// </summary>
        public async Task SkipPretreatmentAsync()
        {
            // Same state check as SkipPretreatment, then the skip is awaited on the active
            // measurement.
            if (!(State == DeviceState.Pretreatment || State == DeviceState.MeasOCP))
                throw new Exception("Device  is not measuring pretreatment");
            else
                await this.ActiveMeasurement.SkipPretreatmentAsync();
        }

        public bool DigitalLine(byte bitmask)
        {
            uint buttons = ClientConnection.ReadDigitalLine(bitmask);
            // True only when every bit in the mask is set. For example, mask 0x03 with a reading
            // of 0x01 gives 0x01, which is false, while a reading of 0x07 gives 0x03, which is
            // true. A mask of 0 always gives true.
            return ((buttons & bitmask) == bitmask);
        }

        public async Task<bool> DigitalLineAsync(byte bitmask)
        {
            uint buttons = await ClientConnection.ReadDigitalLineAsync(bitmask);
            return ((buttons & bitmask) == bitmask);
        }

        public bool DigitalLineD0 => ClientConnection.ReadDigitalLineD0();

        public bool DigitalLineD1 => ClientConnection.ReadDigitalLineD1();

        public async Task<bool> DigitalLineD0Async()
        {
            return await ClientConnection.ReadDigitalLineD0Async();
        }

        /// <summary>
        /// Returns the converted reading of an auxilary input port channel 1.
        /// </summary>
        public float AnalogInput => AuxInputSelected.ConvertAuxValue(ClientConnection.Capabilities.ADCAuxiliary.FromRaw(ClientConnection.ReadAnalogInput(0), true));

        /// <summary>
        /// Returns the converted reading of an auxilary input port channel 1.
        /// </summary>
        public async Task<float> AnalogInputAsync()
        {
            // The raw channel 0 value is first turned into a value by the auxiliary ADC's FromRaw
            // and then converted for the selected auxiliary input type.
            return AuxInputSelected.ConvertAuxValue(ClientConnection.Capabilities.ADCAuxiliary.FromRaw(await ClientConnection.ReadAnalogInputAsync(0), true));
        }

        public AuxiliaryInputType AuxInputSelected
        {
            get
            {
                // This selection lives on the connection and sets the conversion used by
                // AnalogInput and AnalogInputAsync.
                return ClientConnection.AuxInputSelected;
            }
            set
            {
                ClientConnection.AuxInputSelected = value;
            }
        }

        #region Device_Events

        public event EventHandler ModeChanged
        {
            // Subscriptions are stored in the modeChanged delegate field that OnModeChanged
            // invokes.
            add { modeChanged += value; }
            remove { modeChanged -= value; }
        }

        protected virtual void OnModeChanged()
        {
            // Handlers are invoked synchronously with empty arguments, and only when at least one
            // is subscribed.
            if (modeChanged != null)
            {
                modeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ModeChangedAsyncEventArgs> ModeChangedAsync
        {
            add { modeChangedAsyncHandler += value; }
            remove { modeChangedAsyncHandler -= value; }
        }

        protected virtual void OnModeChangedAsync()
        {
            if (modeChangedAsyncHandler != null)
            {
                // The arguments capture Mode, Capabilities and CurrentRange at the moment of
                // raising. CurrentRange is queried from the connection through its getter, and the
                // handlers run synchronously on the calling thread.
                modeChangedAsyncHandler(this, new ModeChangedAsyncEventArgs(Mode, Capabilities, CurrentRange));
            }
        }
        #endregion
    }
}
