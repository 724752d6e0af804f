// Another version of CommManager's GetBiPotCurrentRangeAsync, SetExternalOutputAsync, MeasureInternalAsync and GetCurrentRangeAsync.
// Left out of the build: CommManager.EventArgsDelegatesAndAsyncMeasure.cs and CommManager.MeasureAndCellOffTimer.cs hold the built ones.
using System;
using System.Linq;
using CalnoRen.Comm;
using CalnoRen.Techniques;
using CalnoRen.Data;
using CalnoRen.AuxInput;
using CalnoRen.Devices;
using CalnoRen.Comm.ProtocolV13.CommunicationMessages;
using CalnoRen.Comm.ProtocolV13.Resistance;
using System.Threading.Tasks;
using CalnoRen.Analytics;

namespace CalnoRen.Comm
{
    public partial class CommManager : IDisposable
    {
        /// <summary>
        /// These wrappers await the matching ClientConnection call and add no checks of their own.
        /// </summary>
        public async Task<CurrentRange> GetBiPotCurrentRangeAsync()
        {
            return await ClientConnection.GetBiPotCurrentRangeAsync();
        }

        public async Task SetExternalOutputAsync(float extoutput)
        {
            await ClientConnection.SetExternalOutputAsync(extoutput);
        }

        /// <summary>
        /// Runs a copy of m, fitted to the instrument's capabilities, through the connection's
        /// MeasureAsync, then attaches this manager's handlers and starts it. An empty string means
        /// the set-up went through; otherwise the text holds the exception's message and stack
        /// trace, so callers check the result instead of catching.
        /// </summary>
        private async Task<string> MeasureInternalAsync(Method m, int muxchannel, MeasType measType, TaskBarrier taskBarrier)
        {
            activeMethod = m;
            OnMeasurementStarted();

            Method clonedMethod = null;
            try
            {
                // The capability-driven changes below are made on the copy.
                CalnoRen.Method.CopyMethod(m, ref clonedMethod);

                //set OCPE_onstart to NaN to disable OCP measurement
                for (int i = 0; i < m.nOCPparameters; i++)
                    m.OCPSetEValue(i, float.NaN);

                //determine possible valid extra values
                clonedMethod.ExtraValueMsk &= Capabilities.GetSupportedExtraValues(clonedMethod);

                // Only for EmStatPicoCapabilities is the PGStat mode worked out from the copy and
                // stored as the capabilities' active signal train configuration.
                if (Capabilities is EmStatPicoCapabilities)
                {
                    clonedMethod.DeterminePGStatMode(this.Capabilities, false);
                    Capabilities.ActiveSignalTrainConfiguration = clonedMethod.PGStatMode;
                }

                // The copy's ranging objects get the instrument's supported current, bipot current
                // and potential ranges.
                clonedMethod.Ranging.SupportedCurrentRanges = this.Capabilities.SupportedRanges;
                clonedMethod.BipotRanging.SupportedCurrentRanges = Capabilities.SupportedBipotRanges;
                clonedMethod.RangingPotential.SupportedPotentialRanges = Capabilities.SupportedPotentialRanges;

                if (clonedMethod is IPotentiometric potentialMethod)
                    potentialMethod.SetCompatibleAppliedRange(this.Capabilities);

                // From here activeMethod is the adjusted copy rather than the caller's method set
                // before OnMeasurementStarted.
                activeMethod = clonedMethod;
                this.ActiveMeasurement = await this.ClientConnection.MeasureAsync(clonedMethod, this.ChannelIndex, muxchannel, measType, taskBarrier);
            }
            catch (Exception er)
            {
                // A failure up to here, including inside MeasureAsync, comes back as text,
                // ActiveMeasurement keeps its earlier value and no handlers are attached.
                return er.Message + er.StackTrace;
            }

            // Attached before Start, so events raised while the measurement starts already reach
            // this manager.
            this.ActiveMeasurement.EndMeasurement += Device_EndMeasurement;
            this.ActiveMeasurement.AfterEndMeasurement += Device_AfterEndMeasurement;
            this.ActiveMeasurement.Measuring += Device_Measuring;
            this.ActiveMeasurement.Pretreating += Device_Pretreating;
            this.ActiveMeasurement.AddAfterCurvesAddedHandler(new Measurement.CurveCollectionChangedEventHandler(Device_OnCurveAdded));
            this.ActiveMeasurement.EISDataAdded += new Measurement.EISDataCollectionChangedEventHandler(OnEisDataAdded);

            try
            {
                this.ActiveMeasurement.Start();
            }
            catch (Exception)
            {
                // A failed Start is not passed on: ActiveMeasurement is cleared and the method
                // still returns an empty string.
                this.ActiveMeasurement = null;
            }

            return string.Empty;
        }

        /// <summary>
        /// The current range is read through the connection on each call, with nothing cached by
        /// this manager.
        /// </summary>
        public async Task<CurrentRange> GetCurrentRangeAsync()
        {
            return await this.ClientConnection.GetCurrentRangeAsync();
        }
    }
}
