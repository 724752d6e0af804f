using CalnoRen.AuxInput;
using CalnoRen.Calibration;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using static CalnoRen.Method;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Base class handling the low level communication with a CalnoRen instrument.
    /// <para>
    /// It provides basic methods for establishing connection, sending and parsing commands, MUX support, and reading AD channels.
    /// </para>
    /// <para>
    /// No real measurements are possible via this class, for that <see cref="CommManager"/>
    /// must be used which inherits from <see cref="ClientConnection"/>. In most cases it is the only
    /// class that should be used.
    /// </para>
    /// </summary>
    /// <seealso cref="CommManager"/>
    public partial class ClientConnection :  INotifyPropertyChanged
    {
        private bool bipotOn;
        private CalnoRen.Devices.Device device;
        private static DeviceCapabilities connectedCapabilities;
        private DeviceCapabilities capabilities;
        private string versionString;
        public static int NBipotBoardsInMeasurement;
        private double bipotCurrentScratch;
        private System.Threading.Tasks.TaskScheduler taskScheduler;
        private MessageEventHandler messageHandler;
        private StatusEventHandler receiveStatusHandler;
        private AsyncEventHandler<StatusEventArgsAsync> statusAsyncHandler;
        private DebugInformationEventHandler debugInformationHandler;
        private EventHandler deviceResetHandler;
        private AsyncEventHandler asyncVoidHandler;
        private CommManager.VersusOCPEventHandler versusOcpHandler;
        private CommManager.BeginMeasurementEventHandler beginMeasurementHandler;
        private AsyncEventHandler<ActiveMeasurement> activeMeasurementHandler;
        private CommManager.StatusChangedEventHandler stateChangedHandler;
        private AsyncEventHandler<CommManager.DeviceState> deviceStateHandler;
        private ConnBuffer buffer;
        protected int _qcount;
        private int outgoingMessageDelay;
        private DeviceSerial deviceSerial;
        private PropertyChangedEventHandler propertyChanged;
        private bool isSerialRead;
        private int measureStep;
        private bool abortRequested;
        private bool eepromLoaded;
        private EventHandler potentialOrCurrentChanged;
        protected const uint MUX_PROTOCOL_V1_ID = 15291u;
        internal MuxSettings muxSettings;
        public const int UINT24_MIN = 0;
        private CurrentRange biPotRange = new CurrentRange(CurrentRanges.cr1uA);
        private float bipotPotential = 0f;
        private EnumCalnoRenBipotMode bipotMode = EnumCalnoRenBipotMode.constant;
        private double lastBipotCurrentRead = 0d;
        private AuxiliaryInputType auxInput = new AuxiliaryInputType(true, string.Empty, string.Empty, 0f, 1f, null);
        private CommManager.DeviceState state = CommManager.DeviceState.Idle;
        /// <summary>
        /// Count and maximum are both 1, so at most one caller holds it at a time.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
        protected internal int _timeOutInMilliSeconds = 500;
        protected readonly Stopwatch _stopwatch = new Stopwatch();
        protected float _lastCurrentSet = 0f;
        protected float _lastPotentialSet = 0f;
        internal int connectionIndex = -1;
        private EnumMode activeMode = EnumMode.Potentiostatic;
        private bool cellOn = false;
        private CurrentRange currentRange = new CurrentRange(CurrentRanges.cr1uA);
        private PotentialRange potentialRange = new PotentialRange(PotentialRanges.pr1V);
        private float potentialOffset = 0f;
        private int sequenceNumber = 0;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public ClientConnection()
        {
        }

        /// <summary>
        /// Designer constructor
        /// </summary>
        /// <param name="empty">Not used</param>
        /// <param name="device">Device type</param>
        /// <param name="versionString">Device firmware version</param>
        public ClientConnection(bool empty, CalnoRen.Devices.Device device, string versionString)
        {
            _timeOutInMilliSeconds = 500;

            if (System.Threading.SynchronizationContext.Current != null)
            {
                TaskScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            }
            else
            {
                TaskScheduler = new System.Threading.Tasks.ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            }

            // The buffer must exist before any remote command is sent.
            SetBuffer(new ConnBuffer(device));

            Device = device;

            VersionString = versionString;
            Capabilities = GetDeviceCapabilities.GetCapabilities(VersionString, device);
            SetConnectedCapabilities(Capabilities);

            // With empty set, the device is never contacted: no abort and no serial read.
            if(!empty)
            {
                AbortAtConnect();
                GetDeviceSerial();
            }
        }
        /// <summary>
        /// Called internally after optaining a connection. Initialized device state so that it's ready to perform measurements.
        /// </summary>
        /// <param name="versionString">Device firmware version</param>
        public ClientConnection(CalnoRen.Devices.Device device, string versionString, bool forceNoEEPROM = false, int timeOutInMilliSeconds = 500, bool resetInstrumentState = false)
        {
            _timeOutInMilliSeconds = timeOutInMilliSeconds;

            if (System.Threading.SynchronizationContext.Current != null)
            {
                TaskScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            }
            else
            {
                TaskScheduler = new System.Threading.Tasks.ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            }

            SetBuffer(new ConnBuffer(device));

            VersionString = versionString;
            Device = device;

            // In download mode Capabilities stays null. DeviceType copes with that by returning 0,
            // but members that dereference Capabilities do not.
            if (!device.InDownloadMode)
            {
                Capabilities = GetDeviceCapabilities.GetCapabilities(VersionString, device);
                // Replaces the capability default with the version parsed from the device's own
                // string.
                Capabilities.FirmwareVersion = ParseVersion(VersionString); //Allows update of the firmware version at this stage in the init process

                if (DeviceType != enumDeviceType.CalnoRen)
                {
                    SetCommMode(CommMode.MODE_FAST);
                }

                if (resetInstrumentState)
                {
                    SetDefaultInstrumentState();
                }

                // Devices without 10mA support get a maximum range list ending at cr1mA, and their
                // ID string is overwritten.
                if (Capabilities is CalnoRenCapabilities emstat2 && !Supports10mA())
                {
                    emstat2.MaximumCurrentRange = CurrentRange.GetRanges(new[] { CurrentRanges.cr1nA,
                            CurrentRanges.cr10nA, CurrentRanges.cr100nA, CurrentRanges.cr1uA, CurrentRanges.cr10uA,
                            CurrentRanges.cr100uA, CurrentRanges.cr1mA });
                    ((CalnoRenCapabilities)Capabilities).DeviceID = "EmStat2-1"; //Change the device ID string, do not want it to be emstat2.1 
                }


                // Each command is followed at once by its response read, so the two 'C' replies
                // are consumed in order and never mixed. This is skipped for CalnoRen devices,
                // whose capabilities keep their defaults.
                if (Capabilities.DeviceType != enumDeviceType.CalnoRen)
                {
                    RemoteControl('C', 67, 0x00);
                    Capabilities.ApplyRemoteCommands(ReadResponse('C', '*', true));
                }

                if (Capabilities.DeviceType != enumDeviceType.CalnoRen)
                {
                    RemoteControl('C', 82, 0x00);
                    Capabilities.SupportedRemoteCommands = ReadResponse('C', '*', true);
                }

                Capabilities.ApplySupportedMethods(SupportedTechniques);

                // forceNoEEPROM skips every EEPROM read here, including EIS calibration, hardware
                // settings and bipot calibration.
                if (!forceNoEEPROM && Capabilities is CalnoRen3Capabilities ps3c)
                {
                    Capabilities.EISCalibration.ReadValuesFromEEPROM(this);

                    var hwsettings = ReadPS3EEPROM(32);
                    ps3c.SetHardwareSettings((CalnoRen3Capabilities.EnumHardwareSettings)hwsettings);

                    // Bipot calibration is read only when the hardware reports a bipot, after the
                    // hardware settings have been applied.
                    if (ps3c.BipotInstalled())
                    {
                        Capabilities.BiPotCalibration = CalnoRenBiPotCalibration.GetCalnoRenBiPotCalibration(this);
                    }
                }
                else if (DeviceType == enumDeviceType.CalnoRen)
                {
                    Capabilities.BiPotCalibration = CalnoRenBiPotCalibration.GetCalnoRenBiPotCalibration(this);
                }

                // Publishes the capabilities only after all EEPROM and remote-command adjustments,
                // so the static copy includes them.
                SetConnectedCapabilities(Capabilities);
                GetDeviceSerial();

                // The 0.0001 tolerance absorbs rounding in parsed versions. For example, 2.99999
                // against a minimum of 3.0 gives -0.00001, which counts as meeting the minimum.
                if (Capabilities.FirmwareVersion - Capabilities.MinFirmwareVersionRequired < -0.0001)
                {
                // We cannot continue when the firmware version is too old
                }

                else if (DeviceType != enumDeviceType.CalnoRen)
                {
                    // Fast mode was switched on for the init exchange and is switched back here
                    // only when the firmware meets the minimum.
                    SetCommMode(CommMode.MODE_NORMAL);
                }
            }

        }

        #region Bipot

        /// <summary>
        /// Current range the bipot circuit will apply.
        /// </summary>
        public CurrentRange BiPotCurrentRange
        {
            get { return biPotRange; }
            set { biPotRange = value; }
        }

        /// <summary>
        /// Boolean that is true when bipot is on.
        /// </summary>
        public virtual bool IsBipotOn
        {
            get { return bipotOn; }
            set { bipotOn = value; }
        }

        /// <summary>
        /// Potential to be appplied in bipot mode
        /// </summary>
        public virtual float BipotPotential
        {
            get { return bipotPotential; }
            set { bipotPotential = value; }
        }
        /// <summary>
        /// Bipot measurement mode on CalnoRen.
        /// </summary>
        public virtual EnumCalnoRenBipotMode BipotMode
        {
            get { return bipotMode; }
            set { bipotMode = value; }
        }

        /// <summary>
        /// Set the current bipot potential.
        /// </summary>
        /// <param name="val">The vertex potential in volts.</param>
        public virtual void SetBiPotPotential(float val)
        {
            BipotPotential = val;

            // BipotPotential keeps the requested value; only the transmitted value is
            // calibration-corrected and negated before DAC conversion.
            val = Capabilities.BiPotCalibration.GetCorrectedPSBiPotPotential(val);
            int l_potential_raw = Capabilities.DACBiPot.ToRaw(-val, true);

            // The raw DAC value goes out as low byte then second byte, and bits above 16 are
            // dropped. Raw 4660 (0x1234) is sent as 52 (0x34) and 18 (0x12).
            RemoteControl('d', l_potential_raw & 0xFF, (l_potential_raw & 0xFF00) / 0x100);
        }

        /// <summary>
        /// Set the current bipot potential. (Asynchronous)
        /// </summary>
        /// <param name="val">The vertex potential in volts.</param>
        public virtual async Task SetBiPotPotentialAsync(float val)
        {
            BipotPotential = val;

            val = Capabilities.BiPotCalibration.GetCorrectedPSBiPotPotential(val);
            int l_potential_raw = Capabilities.DACBiPot.ToRaw(-val, true);

            await RemoteControlAsync('d', l_potential_raw & 0xFF, (l_potential_raw & 0xFF00) / 0x100);
        }

        /// <summary>
        /// Turn the bipot (current to voltage converter) off.
        /// </summary>
        public virtual void SetBiPotOff()
        {
            // IsBipotOn is cleared only after the command returns; if RemoteControl throws, the
            // flag is left unchanged.
            RemoteControl('W', 0b10111100, 0);
            IsBipotOn = false;
        }

        /// <summary>
        /// Turn the bipot (current to voltage converter) off. (Asynchronous)
        /// </summary>
        public virtual async Task SetBiPotOffAsync()
        {
            await RemoteControlAsync('W', 0b10111100);
            IsBipotOn = false;
        }

        /// <summary>
        /// Turn on the bipot and set the current range.
        /// </summary>
        /// <param name="val">The current range.</param>
        public virtual void SetBiPotOnAndCR(CurrentRange val)
        {
            BiPotCurrentRange = val;

            // The range selects a single bit. A CRbyte of 3 sends 1 << 3 = 8 (0b1000).
            RemoteControl('W', 1 << val.CRbyte, 0);
            IsBipotOn = true;
        }

        /// <summary>
        /// Turn on the bipot and set the current range. (Asynchronous)
        /// </summary>
        /// <param name="val">The current range.</param>
        public virtual async Task SetBiPotOnAndCRAsync(CurrentRange val)
        {
            BiPotCurrentRange = val;

            await RemoteControlAsync('W', 1 << val.CRbyte);
            IsBipotOn = true;
        }

        /// <summary>
        /// Set the bipot current range.
        /// </summary>
        /// <param name="val">The current range.</param>
        public virtual void SetBipotCR(CurrentRange val)
        {
            // Only stores the range and sends nothing; it reaches the device on the next
            // SetBiPotOnAndCR call.
            BiPotCurrentRange = val;
        }

        /// <summary>
        /// Set the bipot current range. (Asynchronous)
        /// </summary>
        /// <param name="val">The current range.</param>
        public virtual async Task SetBipotCRAsync(CurrentRange val)
        {
            BiPotCurrentRange = val;
        }

        public double LastBiPotCurrentRead => lastBipotCurrentRead;

        /// <summary>
        /// Measures the bipot current.
        /// </summary>
        public virtual double ReadBiPotCurrent()
        {
            // Reads the WE2 channel, applies bipot calibration and caches the result for
            // LastBiPotCurrentRead.
            double rawcurrent = ReadADChannelCurrent(Capabilities.ChannelWE2);
            rawcurrent = Capabilities.BiPotCalibration.GetCorrectedPSBiPotCurrent(rawcurrent);
            lastBipotCurrentRead = rawcurrent;
            return rawcurrent;
        }

        /// <summary>
        /// Measures the bipot current. (Asynchronous)
        /// </summary>
        public virtual async Task<double> ReadBiPotCurrentAsync()
        {
            double rawcurrent = await ReadADChannelCurrentAsync(Capabilities.ChannelWE2);
            rawcurrent = Capabilities.BiPotCalibration.GetCorrectedPSBiPotCurrent(rawcurrent);
            lastBipotCurrentRead = rawcurrent;
            return rawcurrent;
        }

        /// <summary>
        /// Configures the bipot mode.
        /// </summary>
        /// <param name="mode">The bipot mode.</param>
        public virtual void SetPSBiPotMode(EnumCalnoRenBipotMode mode)
        {
            byte opt;

            switch (mode)
            {
                case EnumCalnoRenBipotMode.constant:
                    opt = 0b11100000;
                    break;
                case EnumCalnoRenBipotMode.offset:
                    opt = 0b01100000;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }

            // The mode byte is sent first and the bipot is then re-enabled with the stored range.
            // BipotMode changes only after both commands return, so a throwing command leaves the
            // old mode recorded. The two mode bytes differ only in the top bit.
            RemoteControl('W', opt);
            SetBiPotOnAndCR(BiPotCurrentRange);
            BipotMode = mode;
        }

        /// <summary>
        /// Configures the bipot mode. (Asynchronous)
        /// </summary>
        /// <param name="mode">The bipot mode.</param>
        public virtual async Task SetPSBiPotModeAsync(EnumCalnoRenBipotMode mode)
        {
            byte opt;

            switch (mode)
            {
                case EnumCalnoRenBipotMode.constant:
                    opt = 0b11100000;
                    break;
                case EnumCalnoRenBipotMode.offset:
                    opt = 0b01100000;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }

            await RemoteControlAsync('W', opt);
            await SetBiPotOnAndCRAsync(BiPotCurrentRange);
            BipotMode = mode;
        }
        #endregion

        /// <summary>
        /// Event is triggered when the connection encountered an exception that
        /// the task that was communicating with the device has handled.
        /// </summary>
        public event EventHandlerCommError CommError;
        /// <summary>
        /// Raises the <see cref="CommError"/> event.
        /// </summary>
        /// <param name="exception">The exception that was encountered.</param>
        protected virtual void OnCommError(Exception exception)
        {
            // With no subscriber the exception is thrown to the caller instead of being swallowed.
            if (CommError != null)
            {
                CommError(exception);
            }
            else
            {
                throw exception;
            }
        }

        /// <summary>
        /// Gets current connected CalnoRen device.
        /// </summary>
        public CalnoRen.Devices.Device Device
        {
            get { return device; }
            private set { device = value; }
        }

        /// <summary>
        /// Gets the current connected CalnoRen device type.
        /// </summary>
        public enumDeviceType DeviceType => (enumDeviceType)(Capabilities == null ? 0 : (int)Capabilities.DeviceType);

        /// <summary>
        /// Gets the device capabilities of the most recently connected device.
        /// </summary>
        /// <remarks>
        /// You should almost never use this. This property is meant to be used in situations when you would otherwise need to
        /// connect to a device just to obtain its capabilities. Whenever possible, you should obtain the device capabilities from
        /// the <see cref="ClientConnection"/>, e.g. from the <see cref="CommManager.CurrentConnection">CommManager.CurrentConnection</see>
        /// in the CalnoRen.Windows application.
        /// </remarks>
        public static DeviceCapabilities ConnectedDeviceCapabilities => connectedCapabilities;

        /// <summary>
        /// The value is static and shared by every connection; the most recently constructed
        /// connection overwrites it.
        /// </summary>
        private static void SetConnectedCapabilities(DeviceCapabilities value)
        {
            connectedCapabilities = value;
        }

        /// <summary>
        /// Gets the detailed capabilities of a given instrument
        /// </summary>
        public DeviceCapabilities Capabilities
        {
            get { return capabilities; }
            private set { capabilities = value; }
        }

        public string VersionString
        {
            get { return versionString; }
            private set { versionString = value; }
        }

        public double FirmwareVersion => Capabilities.FirmwareVersion;

        /// <summary>
        ///  Selected Auxiliary input
        /// </summary>
        public AuxiliaryInputType AuxInputSelected
        {
            get
            {
                // Never returns null. When unset, a fresh instance is returned but not stored, so
                // changes made to it are not kept.
                return auxInput ?? new AuxiliaryInputType(true, string.Empty, string.Empty, 0f, 1f, null);
            }
            set
            {
                auxInput = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="ReadingStatus">ReadingStatus</see> for a given current.
        /// </summary>
        /// <param name="current">The current.</param>
        public ReadingStatus GetCurrentStatus(double current)
        {
            // Overload means above 90% of MaxCurrent; with a MaxCurrent of 10, anything above 9
            // counts. The 0.05 underload bound is fixed and does not scale with MaxCurrent.
            if (Math.Abs(current) > Capabilities.MaxCurrent * 0.9)
            {
                return ReadingStatus.Overload;
            }
            else if (Math.Abs(current) < 0.05)
            {
                return ReadingStatus.Underload;
            }
            else
            {
                return ReadingStatus.OK;
            }
        }

        /// <summary>
        /// Gets or sets the current <see cref="TaskScheduler">TaskScheduler</see> of this connection.
        /// </summary>
        public TaskScheduler TaskScheduler
        {
            get { return taskScheduler; }
            set { taskScheduler = value; }
        }

        /// <summary>
        ///  Gets current state of device
        ///  <para>
        ///  Setting it updates the cell state and raises the state changed event.
        ///  </para>
        /// </summary>
        public virtual CommManager.DeviceState State
        {
            get
            {
                return state;
            }
            internal set
            {
                // Assigning the current state is a no-op, with no cell change and no event.
                // Pretreatment turns the cell on and MeasOCP turns it off; other states leave the
                // cell as it is. The cell is updated before the event, so handlers see both
                // changes.
                if (state == value)
                    return;

                if (value == CommManager.DeviceState.Pretreatment)
                {
                    IsCellOn = true;
                }
                else if (value == CommManager.DeviceState.MeasOCP)
                {
                    IsCellOn = false;
                }

                state = value;

                stateChangedHandler?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Changes the state without touching the cell and without raising the state changed event.
        /// </summary>
        internal void SetStateSilently(CommManager.DeviceState v)
        {
            state = v;
        }
        /// <summary>
        /// Sets the state of device and triggers the <see cref="CommManager.StateChanged">StateChanged</see> event.
        /// </summary>
        /// <param name="value"></param>
        internal virtual async Task SetStateAsync(CommManager.DeviceState value)
        {
            // Mirrors the State setter. Nothing is awaited, so the returned task is already
            // complete.
            if (State == value)
                return;

            if(value == CommManager.DeviceState.Pretreatment)
            {
                IsCellOn = true;
            }
            else if(value == CommManager.DeviceState.MeasOCP)
            {
                IsCellOn = false;
            }

            state = value;

            stateChangedHandler?.Invoke(this, value);
        }

        /// <summary>
        /// Starts the given task with the connection's task scheduler.
        /// </summary>
        /// <param name="task">Task to start</param>
        /// <returns>The task</returns>
        public Task Run(Task task)
        {
            // Task.Start throws if the task was already started or has completed, so only tasks
            // made with the Task constructor may be passed in.
            task.Start(this.TaskScheduler);
            return task;
        }

        /// <summary>
        /// Starts the given task with the connection's task scheduler.
        /// </summary>
        /// <param name="task">Task to start</param>
        /// <returns>The task</returns>
        public Task<T> Run<T>(Task<T> task)
        {
            task.Start(this.TaskScheduler);
            return task;
        }

        /// <summary>
        /// Starts the given task with the connection's task scheduler.
        /// </summary>
        /// <param name="action">Action to execute in the task</param>
        /// <returns>The running task</returns>
        public Task Run(Action action)
        {
            var task = new Task(action);
            task.Start(this.TaskScheduler);
            return task;
        }

        /// <summary>
        /// Creates an asynchronous task with the connection's scheduler that will
        /// wait the for the given task to finish.
        /// </summary>
        /// <param name="task">Task to work with</param>
        /// <returns>The wait task</returns>
        public async Task RunAsync(Task task)
        {
            await task;
            // The empty task completes only when the connection's scheduler gets to run it, so
            // RunAsync does not return before that scheduler has taken a turn. An exception from
            // the awaited task surfaces before that task is queued.
            await Task.Factory.StartNew(() => { }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler);
        }

        /// <summary>
        /// Creates an asynchronous task with the connection's scheduler that will
        /// wait the for the given task to finish.
        /// </summary>
        /// <param name="func">Task to work with</param>
        /// <returns>The wait task</returns>
        public async Task RunAsync(Func<Task> func)
        {
            await func();
            await Task.Factory.StartNew(() => { }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler);
        }

        /// <summary>
        /// Creates an asynchronous task with the connection's scheduler that will
        /// wait the for the given task to finish.
        /// </summary>
        /// <param name="func">Task to work with</param>
        /// <returns>The wait task</returns>
        public async Task<T> RunAsync<T>(Func<Task<T>> func)
        {
            T t = await func();
            await Task.Factory.StartNew(() => { }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler);
            return t;
        }

        /// <summary>
        /// Creates an asynchronous task with the connection's scheduler that will
        /// wait the for the given task to finish.
        /// </summary>
        /// <param name="task">Task to work with</param>
        /// <returns>The wait task</returns>
        public async Task<T> RunAsync<T>(Task<T> task)
        {
            T t = await task;
            await Task.Factory.StartNew(() => { }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler);
            return t;
        }

        /// <summary>
        /// Creates an asynchronous task with the connection's scheduler that will
        /// wait the for the given task to finish.
        /// </summary>
        /// <param name="action">Action to execute</param>
        /// <returns>The wait task</returns>
        public async Task RunAsync(Action action)
        {
            // The action itself runs on the connection's scheduler, followed by the same
            // empty-task turn as the other overloads.
            await Task.Factory.StartNew(action, new CancellationToken(), TaskCreationOptions.None, TaskScheduler);
            await Task.Factory.StartNew(() => { }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler);
        }

        internal void RaiseMessage(string msg)
        {
            if (messageHandler != null)
            {
                messageHandler(this, msg);
            }
        }

        internal void RaiseStatus(object e)
        {
            // The argument must be a StatusEventArgs, or the cast throws. Handlers run
            // synchronously on the caller's thread.
            if(receiveStatusHandler != null)
                receiveStatusHandler(this, (StatusEventArgs)e);
        }


        /// <summary>
        /// Passes text that is no package the connection reads (e.g. notes on a running script) to
        /// the listeners of DebugInformation.
        /// </summary>
        internal void GenerateUnknownBytesPckEvent(string data)
        {
            debugInformationHandler?.Invoke(this, new DebugInformationEventArgs(data));
        }

        internal void RaiseMessageObject(object e)
        {
            if (messageHandler != null)
            {
                // The argument must be a string, or the cast throws.
                messageHandler(this, (string)e);
            }
        }
    }
}
