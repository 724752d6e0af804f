/*
 * Asynchronous entry points of the communication manager (disconnect, calibrate, send a mode,
 * start an overlay measurement, read the auxiliary input and current ranges), plus the
 * event-argument classes, delegates and device-state enum that its events carry. Starting a
 * measurement goes through MeasureInternalAsync. It copies the caller's method and fits the copy
 * to the connected device's Capabilities. It then asks ClientConnection to create the measurement,
 * attaches this manager's handlers to it and starts it. Start errors come back as message strings
 * rather than exceptions, and the shared activeMethod and ActiveMeasurement fields track what is
 * running.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using CalnoRen.AuxInput;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// Asynchronously disconnects the device.
        /// </summary>
        public async Task DisconnectAsync()
        {
            // Delegates to the two-flag overload with both flags set to false.
            await DisconnectAsync(false, false);
        }


        /// <summary>
        /// Asynchronously calibrates the device.
        /// </summary>
        public async Task CalibrateAsync()
        {
            await ClientConnection.CalibrateAsync();
        }

        /// <summary>
        /// Asynchronously sends a mode to the device, using the current cell state and current range.
        /// </summary>
        /// <param name="mode">The mode to send.</param>
        public async Task SendModeAsync(EnumMode mode)
        {
            // OnModeChanged is raised only after the send completes; if SendModeCRAsync throws, no
            // mode-changed notification is raised.
            await SendModeCRAsync(mode, this.CellOn, this.CurrentRange);
            OnModeChanged();
        }

        /// <summary>
        /// Starts an overlay measurement.
        /// </summary>
        /// <returns>An empty string when started, otherwise the error message.</returns>
        internal async Task<string> MeasureOverlayAsync(Method technique, int channelIndex, TaskBarrier barrier)
        {
            return await MeasureInternalAsync(technique, channelIndex, MeasType.Overlay, barrier);
        }

        /// <summary>
        /// Returns the exception message if preparing or starting fails, otherwise an empty string.
        /// MeasurementStarted is raised here only when no barrier is supplied.
        /// </summary>
        private async Task<string> MeasureInternalAsync(Method technique, int channelIndex, MeasType measType, TaskBarrier barrier)
        {
            activeMethod = technique;
            Method currentMethod = null;
            if (barrier == null)
                OnMeasurementStarted();

            try
            {
                // Device adjustments below change only this copy. The OCP loop that follows runs
                // after the copy and writes NaN into the caller's technique, so currentMethod
                // keeps the OCP E values held before the call.
                CalnoRen.Method.CopyMethod(technique, ref currentMethod);
                for (int ocpIndex = 0; ocpIndex < technique.nOCPparameters; ocpIndex++)
                    technique.OCPSetEValue(ocpIndex, float.NaN);

                // Bitwise AND drops extra values the device cannot deliver; for example, a
                // requested mask of 0b0111 with a supported mask of 0b0101 leaves 0b0101.
                currentMethod.ExtraValueMsk &= Capabilities.GetSupportedExtraValues(currentMethod);
                // Only for EmStatPico capabilities is the PGStat mode determined and written back
                // into the shared Capabilities object as its active signal train configuration.
                if (Capabilities is EmStatPicoCapabilities)
                {
                    currentMethod.DeterminePGStatMode(Capabilities, false);
                    Capabilities.ActiveSignalTrainConfiguration = currentMethod.PGStatMode;
                }
                // The copy's ranging settings are limited to the current and potential ranges that
                // this device reports.
                currentMethod.Ranging.SupportedCurrentRanges = Capabilities.SupportedRanges;
                currentMethod.BipotRanging.SupportedCurrentRanges = Capabilities.SupportedBipotRanges;
                currentMethod.RangingPotential.SupportedPotentialRanges = Capabilities.SupportedPotentialRanges;

                // Only methods implementing IPotentiometric get their applied range adjusted to
                // the device.
                IPotentiometric potentiometric = currentMethod as IPotentiometric;
                if (potentiometric != null)
                    potentiometric.SetCompatibleAppliedRange(Capabilities);

                activeMethod = currentMethod;
                // Both this manager's ChannelIndex and the channelIndex argument are passed. If
                // this call throws, ActiveMeasurement keeps its previous value and the message is
                // returned.
                ActiveMeasurement = await ClientConnection.MeasureAsync(currentMethod, ChannelIndex, channelIndex, measType, barrier);
            }
            catch (Exception startError)
            {
                return startError.Message;
            }

            // Handlers are attached before StartAsync, so events raised while starting reach this
            // manager.
            ActiveMeasurement.EndMeasurementAsync += new AsyncEventHandler(this.ActiveMeasurement_EndMeasurementAsync);
            ActiveMeasurement.AfterEndMeasurementAsync += new AsyncEventHandler(this.ActiveMeasurement_AfterEndMeasurementAsync);
            ActiveMeasurement.MeasuringAsync += new AsyncEventHandler(this.ActiveMeasurement_MeasuringAsync);
            ActiveMeasurement.PretreatingAsync += new AsyncEventHandler(this.ActiveMeasurement_PretreatingAsync);
            ActiveMeasurement.AddAfterCurvesAddedHandler(new Measurement.CurveCollectionChangedEventHandler(this.ActiveMeasurement_CurveAdded));
            ActiveMeasurement.EISDataAdded += new Measurement.EISDataCollectionChangedEventHandler(this.OnEisDataAdded);

            try
            {
                await ActiveMeasurement.StartAsync();
            }
            catch (Exception runError)
            {
                // The failed measurement is dropped, but the handlers attached above stay on that
                // object.
                ActiveMeasurement = null;
                return runError.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Asynchronously reads the value (voltage) from the auxiliary input.
        /// </summary>
        /// <returns>The value (expressed in volt) on the auxiliary input.</returns>
        /// <exception cref="Exception">No cell is present or this instrument/method does not support this instrument.
        /// --or--
        /// Could not send or read data to and from the instrument
        /// --and--
        /// the cell is not on
        /// --or--
        /// data read from the instrument could not be decoded into valid results.
        /// </exception>
        /// <exception cref="ObjectDisposedException">The <see cref="MeasurementCommunicationHandler"/> has been disposed.</exception>
        /// <exception cref="OperationCanceledException">Processing was aborted.</exception>
        public async Task<float> GetAuxInputAsync()
        {
            // The selected input type is captured before the await, so conversion uses the type
            // selected at call time. Analog input 0 is read, scaled with the auxiliary ADC's
            // FromRaw, then converted by the input type.
            AuxiliaryInputType ait = AuxInputSelected;
            var aic = ClientConnection.Capabilities.ADCAuxiliary;
            var r = await ClientConnection.ReadAnalogInputAsync(0);
            return ait.ConvertAuxValue(aic.FromRaw(r, true));
        }

        /// <summary>
        /// Asynchronously gets the selected current range for the bipotentiostat.
        /// </summary>
        public async Task<CurrentRange> GetBiPotCurrentRangeAsync()
        {
            // There is no await, so this completes synchronously with the connection's current
            // bipotentiostat range.
            return ClientConnection.BiPotCurrentRange;
        }

        /// <summary>
        /// Asynchronously gets the selected current range.
        /// </summary>
        public async Task<CurrentRange> GetCurrentRangeAsync()
        {
            // Completes synchronously with the range the connection reports.
            return ClientConnection.GetCurrentRange();
        }

        /// <summary>
        /// Carried when a measurement begins: the new measurement, the device and whether the cell
        /// was on; all fields are readonly and set once in the constructor.
        /// </summary>
        public class BeginMeasurementEventArgsAsync
        {
            public readonly ActiveMeasurement NewMeasurement;
            public readonly Device Device;
            public readonly bool CellOn;

            public BeginMeasurementEventArgsAsync(ActiveMeasurement measurement, Device device, bool cellOn)
            {
                NewMeasurement = measurement;
                Device = device;
                CellOn = cellOn;
            }
        }

        /// <summary>
        /// Snapshot of the cell and bipotentiostat on/off state together with the device type.
        /// </summary>
        public class CellStateChangedAsyncEventArgs
        {
            public readonly bool CellOn;
            public readonly bool BiPotOn;
            public readonly enumDeviceType DeviceType;

            public CellStateChangedAsyncEventArgs(bool cellOn, bool biPotOn, enumDeviceType deviceType)
            {
                CellOn = cellOn;
                BiPotOn = biPotOn;
                DeviceType = deviceType;
            }
        }

        /// <summary>
        /// Sent when a measurement ends, with the cell state, bipotentiostat state, the method that
        /// ran and the device type.
        /// </summary>
        public class EndMeasurementAsyncEventArgs : EventArgs
        {
            public readonly bool CellOn;
            public readonly Method Method;
            public readonly bool BiPotOn;
            public readonly enumDeviceType DeviceType;

            public EndMeasurementAsyncEventArgs(bool cellOn, bool biPotOn, Method method, enumDeviceType deviceType)
            {
                CellOn = cellOn;
                this.Method = method;
                BiPotOn = biPotOn;
                DeviceType = deviceType;
            }
        }

        /// <summary>
        /// Sent after a mode change, carrying the new mode with the capabilities and current range
        /// in effect.
        /// </summary>
        public class ModeChangedAsyncEventArgs
        {
            public readonly EnumMode Mode;
            public readonly DeviceCapabilities Capabilities;
            public readonly CurrentRange CurrentRange;

            public ModeChangedAsyncEventArgs(EnumMode mode, DeviceCapabilities capabilities, CurrentRange currentRange)
            {
                Mode = mode;
                Capabilities = capabilities;
                this.CurrentRange = currentRange;
            }
        }

        /// <summary>
        /// Full state snapshot for state-change notifications; CurrentCurve and ActiveMeasurement
        /// may be whatever the sender holds at that moment.
        /// </summary>
        public class StateChangedAsyncEventArgs
        {
            public readonly CommManager.DeviceState State;
            public readonly Device Device;
            public readonly bool CellOn;
            public readonly Method Method;
            public readonly DeviceCapabilities Capabilities;
            public readonly Curve CurrentCurve;
            public readonly ActiveMeasurement ActiveMeasurement;

            public StateChangedAsyncEventArgs(CommManager.DeviceState state, Device device, bool cellOn, Method method, DeviceCapabilities capabilities, Curve currentCurve, ActiveMeasurement activeMeasurement)
            {
                State = state;
                Device = device;
                CellOn = cellOn;
                this.Method = method;
                Capabilities = capabilities;
                CurrentCurve = currentCurve;
                this.ActiveMeasurement = activeMeasurement;
            }
        }

        /// <summary>
        /// The constructor is internal, so only this assembly creates these; the data and packet
        /// count are exposed read-only.
        /// </summary>
        public class UnknownDataEventArgs : EventArgs
        {
            private string data;
            private int packetCount;

            internal UnknownDataEventArgs(string data, int packetCount)
            {
                this.data = data;
                this.packetCount = packetCount;
            }

            public string Data
            {
                get { return data; }
            }

            public int PacketCount
            {
                get { return packetCount; }
            }
        }

        /// <summary>
        /// Delegate signatures used by this manager's events; each passes the sender plus one
        /// payload.
        /// </summary>
        public delegate void BeginMeasurementEventHandler(object sender, ActiveMeasurement newMeasurement);

        public delegate void DebugEventHandler(object sender, string text);

        /// <summary>
        /// Unknown is the first member, so default(DeviceState) is Unknown.
        /// </summary>
        public enum DeviceState
        {
            Unknown,
            Idle,
            Measurement,
            Download,
            Pretreatment,
            Error,
            MeasOCP,
            Disconnected,
        }

        public delegate void EventHandlerCommErrorOccurred(object sender, Exception exception);

        public delegate void StatusChangedEventHandler(object sender, CommManager.DeviceState CurrentState);

        public delegate void UnknownDataEventHandler(object sender, CommManager.UnknownDataEventArgs e);

        public delegate void VersusOCPEventHandler(object sender, MeasureVersusOCP vsOCP);
    }
}
