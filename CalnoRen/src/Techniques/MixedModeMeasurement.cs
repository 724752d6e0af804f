/*
 * Runs a multi-stage technique as a chain of child measurements, one per stage per cycle, and
 * copies each child's data into this measurement's own data set and curves. Start or StartAsync
 * puts the connection in fast mode, sets up the cell and calls StartNextStage, which advances the
 * stage and cycle indices, configures the stage, creates its child measurement, subscribes to its
 * events and starts it. When a child ends, the next stage is started. After the last cycle, the
 * next sequential mux channel is started, or the measurement ends and the connection returns to
 * normal mode. Three static bipot fields are shared by every instance. The sync and async paths
 * subscribe different event variants, so one run must stay on one path.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Acts as the parent measurement of a mixed-mode run: it owns no data processing of its own
    /// but forwards ProcessData to the child measurement of the active stage.
    /// </summary>
    public class MixedModeMeasurement : CommMeasurement, IMixedModeMeasurement
    {
        #region " Fields "

        /// <summary>
        /// The Method cast with "as" in InitializeDataArrays, so it is null when Method is not a
        /// MixedMode.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MixedMode mixedMode;

        /// <summary>
        /// Index into mixedMode.Stages of the active stage; starts at -1 so the first increment in
        /// StartNextStage lands on 0, and briefly equals Stages.Count before it wraps to the next
        /// cycle.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int stageIndex;

        /// <summary>
        /// Zero-based cycle counter; reaching mixedMode.nCycles means all cycles of the current mux
        /// channel are done.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int cycleIndex;

        /// <summary>
        /// Static, so shared by all instances; reset to 0 when a stage starts in a bipot mode other
        /// than offset, and compared with NBipotBoardsInMeasurement + 1 in HandleNextStage to
        /// switch the sync on.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int bipotSyncCount;

        /// <summary>
        /// Static sync flag; while false in bipot mode, HandleNextStage only marks the wait and
        /// starts no stage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static bool bipotSyncActive;

        /// <summary>
        /// Static count of bipot boards still to start their stage; decremented by each stage start
        /// in no-bipot or offset mode, and in other bipot modes the next stage starts only once it
        /// reaches 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int bipotStagesRemaining;

        /// <summary>
        /// When true, ProcessData calls HandleNextStage instead of forwarding to the child;
        /// StartNextStage and an abort clear it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool waitForNextStage;

        /// <summary>
        /// The measurement object to control the active stage
        /// </summary>
        public ActiveMeasurement StageMeasurement;

        /// <summary>
        /// EIS data of the running impedance stage, finished with FinishWithHash(true) when the
        /// next stage starts so it is closed before new data arrives.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CalnoRen.Plottables.EISData lastEisData;

        #endregion

        #region " Constructor / starting functions "

        // Created for the asynchronous run; the barrier coordinates tasks over connections.
        internal MixedModeMeasurement(ClientConnection conn, MixedMode mixedTechniqueMethod, int muxChannel, MeasType measType, TaskBarrier taskBarrier) : base(conn, mixedTechniqueMethod, muxChannel, measType, conn.GetBuffer(), false, taskBarrier)
        {
        }

        /// <summary>
        /// Unlike the internal constructor, which leaves the set-up to RunMeasurementTaskAsync,
        /// this one builds the curves and resets the indices at once.
        /// </summary>
        public MixedModeMeasurement(ClientConnection conn, MixedMode mixedTechniqueMethod, int muxChannel, MeasType measType) : base(conn, mixedTechniqueMethod, muxChannel, measType, false, conn.GetBuffer())
        {
            InitializeDataArrays(true);
        }

        /// <summary>
        /// Builds the curves for one mux channel. For the first channel it reuses the arrays
        /// already present; for a later one it adds new time, current and potential arrays plus a
        /// current curve. It then resets the stage and cycle indices so every cycle runs again on
        /// the new channel.
        /// </summary>
        private void InitializeDataArrays(bool firstChannel)
        {
            if (firstChannel)
            {
                // With sequential mux the first curve is tagged with the starting channel so each
                // channel's curves can be told apart.
                if (this.Method.MuxMethod == MuxMethod.Sequentially)
                    _privCurves[0].MuxChannel = LastMuxChannel;
            }
            else
            {
                TimeData = new DataArrayTime(StringTable.Get(-932519256));
                DataSet.AddDataArray(TimeData);
                // The array name is the channel title in lower case with a table string removed.
                CurrentData.Add(new DataArrayCurrents(Curve.GetTitleForChannel(LastMuxChannel).ToLower().Replace(StringTable.Get(-932514119), string.Empty), DataArrayType.Current));
                DataSet.AddDataArray(CurrentData.Last());
                PotentialData.Add(new DataArrayPotentials(Curve.GetTitleForChannel(LastMuxChannel).ToLower().Replace(StringTable.Get(-932514119), string.Empty), DataArrayType.Potential));
                DataSet.AddDataArray(PotentialData.Last());
                AddCurve(new Curve(TimeData, CurrentData.Last(), StringTable.Get(-932448998) + Curve.GetTitleForChannel(LastMuxChannel), false));
                _privCurves.Last().MuxChannel = LastMuxChannel;
            }

            // Sequential mux gives each channel its own potential curve labelled with that
            // channel; otherwise a single potential curve is added.
            if (this.Method.MuxMethod == MuxMethod.Sequentially)
            {
                AddCurve(new Curve(TimeData, PotentialData.Last(), StringTable.Get(-932449015) + Curve.GetTitleForChannel(LastMuxChannel), false));
                _privCurves.Last().MuxChannel = LastMuxChannel;
            }
            else
            {
                AddCurve(new Curve(TimeData, PotentialData.Last(), StringTable.Get(-932448964), false));
            }

            mixedMode = this.Method as MixedMode;
            // -1 so that the next StartNextStage call starts stage 0 of cycle 0.
            stageIndex = -1;
            cycleIndex = 0;
        }

        /// <summary>
        /// The asynchronous set-up, run once before the first stage: it makes the curves and resets
        /// the indices, as the synchronous constructor does.
        /// </summary>
        internal override async Task RunMeasurementTaskAsync()
        {
            await base.RunMeasurementTaskAsync();
            InitializeDataArrays(true);
        }

        /// <summary>
        /// True when the device has no bipot mode or its bipot mode is offset; false for any other
        /// bipot mode.
        /// </summary>
        private bool NoBipotOrOffsetMode()
        {
            return Conn.Capabilities.EmStatBiPotMode != DeviceCapabilities.EnumEmStatBipotMode.none
                ? Conn.Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.offset
                : true;
        }

        private bool HasBipotMode()
        {
            return Conn.Capabilities.EmStatBiPotMode != DeviceCapabilities.EnumEmStatBipotMode.none;
        }

        /// <summary>
        /// True only in the final cycle once stageIndex has run past the last stage; for example,
        /// with 3 cycles and 2 stages that is cycleIndex 2 and stageIndex 2.
        /// </summary>
        private bool IsLastStage()
        {
            return this.cycleIndex == mixedMode.nCycles - 1 && this.stageIndex == mixedMode.Stages.Count;
        }

        /// <summary>
        /// Reports the one-based cycle and stage; for example, cycleIndex 0 and stageIndex 1 give
        /// "cpyC;1;2" followed by the end-of-message marker.
        /// </summary>
        private void RaiseStageMessage()
        {
            this.Conn.RaiseMessage($"cpy{"C"};{cycleIndex + 1};{stageIndex + 1}{ClientConnection.EOM}");
        }

        public override void Start()
        {
            StartMeasurement(true);
        }

        /// <summary>
        /// The order matters: fast comm mode and the potentiostatic cell state with the starting
        /// current range are sent before the first stage starts. GeneralInit runs only for the
        /// first mux channel; later channels pass false.
        /// </summary>
        private void StartMeasurement(bool runGeneralInit)
        {
            this.Conn.SetCommMode(ClientConnection.CommMode.MODE_FAST);
            this.Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, false, mixedMode.Ranging.StartCurrentRange, null);
            this.StartNextStage();
            this.UpdateEstimatedEndTime();
            this.RaiseStageMessage();
            if (runGeneralInit)
                this.GeneralInit();
        }

        public override async Task StartAsync()
        {
            await this.StartMeasurementAsync(true);
        }

        /// <summary>
        /// Same order as StartMeasurement. When a barrier is present, each task waits at it after
        /// its device is set up, so the first stages start together.
        /// </summary>
        private async Task StartMeasurementAsync(bool runGeneralInit)
        {
            await this.Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_FAST);
            await this.Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, false, mixedMode.Ranging.StartCurrentRange, null);
            if (TaskBarrier != null)
            {
                await TaskBarrier.SignalAwait();
            }
            await this.StartNextStageAsync();
            this.UpdateEstimatedEndTime();
            this.RaiseStageMessage();
            if (runGeneralInit)
                await this.GeneralInitAsync();
        }

        #endregion

        #region " Starting and ending stages "

        /// <summary>
        /// Returns true when a stage or the next mux channel was started. It returns false when a
        /// stage fails validation or no channel is left, which OnStageEnded treats as the end of
        /// the measurement.
        /// </summary>
        private bool StartNextStage()
        {
            // In no-bipot or offset mode each stage start counts down the shared counter; other
            // bipot modes reset the sync so the next HandleNextStage waits for it again.
            if (NoBipotOrOffsetMode())
                bipotStagesRemaining--;
            else
            {
                bipotSyncCount = 0;
                bipotSyncActive = false;
            }
            stageIndex++;
            waitForNextStage = false;
            lastEisData?.FinishWithHash(true);
            lastEisData = null;
            // Wraps to the next cycle; with 3 stages, stageIndex going from 2 to 3 becomes stage 0
            // of cycleIndex + 1.
            if (stageIndex == mixedMode.Stages.Count)  //move to next cycle
            {
                cycleIndex++;
                stageIndex = 0;
            }
            // Once cycleIndex reaches nCycles this block is skipped and control passes to
            // StartNextMuxChannel.
            if (cycleIndex != mixedMode.nCycles)       //not all cycles are done
            {
                bool firstMeasurement = false;
                CurrentRange lastWEstartCurrentRange = null;
                // Detaches the previous child so it no longer feeds data or end events into this
                // measurement.
                if (StageMeasurement != null)   //clean previous measurement, if is exists
                {
                    StageMeasurement.DataSet.MultipleArraysNewDataAdded -= OnStageDataAdded;
                    StageMeasurement.EndMeasurement -= OnStageEnded;
                    StageMeasurement.EISDataAdded -= OnEISDataAdded;
                    StageMeasurement.Pretreating -= OnPretreating;
                    StageMeasurement.Measuring -= OnMeasuring;

                    // A previous impedance or potentiometry stage marks the new stage as a first
                    // measurement. After a potentiometry, its applied current range is clamped to
                    // the method's minimum or maximum range; lastWEstartCurrentRange stays null
                    // when the range is already within bounds.
                    firstMeasurement = StageMeasurement.Method is ImpedimetricMethodBase;
                    if (StageMeasurement.Method is Potentiometry pt)        // a potentiometry can have a different current range than the imp measurement
                    {
                        firstMeasurement = true;
                        if (pt.AppliedCurrentRange < Method.Ranging.MinimumCurrentRange) //make sure the imp measurement does not go OOR
                            lastWEstartCurrentRange = Method.Ranging.MinimumCurrentRange;
                        else if (pt.AppliedCurrentRange > Method.Ranging.MaximumCurrentRange)
                            lastWEstartCurrentRange = Method.Ranging.MaximumCurrentRange;
                    }
                }

                var stage = mixedMode.Stages[stageIndex];
                // Pretreatment (conditioning, deposition, stirrer) is copied from the method only
                // into stage 0 of cycle 0; every later stage gets zero conditioning and deposition
                // times so the pretreatment does not repeat.
                stage.CellOnAfterMeasurement = mixedMode.CellOnAfterMeasurement;
                if (cycleIndex + stageIndex == 0)           //only in first cycle, first stage
                {
                    stage.ConditioningTime = mixedMode.ConditioningTime;
                    stage.ConditioningPotential = mixedMode.ConditioningPotential;
                    stage.DepositionTime = mixedMode.DepositionTime;
                    stage.DepositionPotential = mixedMode.DepositionPotential;
                    stage.UseStirrer = mixedMode.UseStirrer;
                }
                else
                {
                    stage.ConditioningTime = 0;
                    stage.DepositionTime = 0;
                }

                // The child measurement always runs on the default mux channel; the channel switch
                // itself is done in StartNextMuxChannel.
                StageMeasurement = stage.ReceiveMeasurement(Conn, DefaultMuxChannel, MeasType, null);

                var mmStage = mixedMode.Stages[stageIndex] as IMixedModeStage;
                // For any stage but the very first, a stage with a VsEi property set gets its
                // controlled start value taken from the last measured point. An EIS stage also
                // gets its iteration potential set from the adjusted BeginPotential.
                if (mmStage != null && mmStage.VsEiPropertiesList.Any(i => i.Value) && (stageIndex > 0 || (stageIndex == 0 && cycleIndex > 0)))
                {
                    AdjustControlledStartValue(mixedMode.Stages[stageIndex]);
                    if (mixedMode.Stages[stageIndex] is MixedModeStageEIS)
                        ((ImpedimetricMeasurement)StageMeasurement).SetIterationPotential(mixedMode.Stages[stageIndex].BeginPotential);
                }

                // Point-count adjustment is enabled for every stage except stage 0 of cycle 0.
                mmStage.AdjustNPoints = stageIndex != 0 || cycleIndex != 0;

                StageMeasurement.EndMeasurement += OnStageEnded;

                //only give this event to 1 measurement, otherwise it would trigger for every measurement on every event
                if (cycleIndex == 0 && stageIndex == 0)
                {
                    StageMeasurement.Pretreating += OnPretreating;
                    StageMeasurement.Measuring += OnMeasuring;
                }

                // Impedance children report through EISDataAdded; other children report through
                // their data set's array event.
                if (StageMeasurement is ImpedimetricMeasurement)
                    StageMeasurement.EISDataAdded += OnEISDataAdded;
                else
                    StageMeasurement.DataSet.MultipleArraysNewDataAdded += OnStageDataAdded;

                // Continues the time axis from the last time point plus the new stage's interval;
                // for example, a last time of 10.0 s and an interval of 0.1 s give 10.1 s, and
                // with no time data the stage starts at 0.
                double startTime = DataSet.GetLastTimeDataArray().Count > 0 ? DataSet.GetLastTimeDataArray().Last().Value + mixedMode.Stages[stageIndex].GetIntervalTime(Conn.Capabilities) : 0;

                // Checks the stage against the device capabilities; any error text aborts the
                // whole measurement and sends "sckE" with the stage index.
                string errors = mixedMode.Stages[stageIndex].ValidationErrors(Conn.Capabilities, false);
                if (string.IsNullOrEmpty(errors))
                {
                    //notify that stage got started
                    OnStageStarting(stage);

                    // The third argument is true only for stage 0 of cycle 0.
                    StageMeasurement.StartStage(startTime, this.Method.ToString(), stageIndex == 0 && cycleIndex == 0, firstMeasurement, lastWEstartCurrentRange);
                }
                else
                {
                    this.Abort();
                    this.Conn.RaiseMessage(string.Format("sck{0}{1}", "E", stageIndex));
                    return false;
                }
                this.RaiseStageMessage();
                return true;
            }

            return this.StartNextMuxChannel();
        }

        /// <summary>
        /// Mirrors StartNextStage but awaits the child's creation and start, and subscribes the
        /// async event variants.
        /// </summary>
        private async Task<bool> StartNextStageAsync()
        {
            if (NoBipotOrOffsetMode())
                bipotStagesRemaining--;
            else
            {
                bipotSyncCount = 0;
                bipotSyncActive = false;
            }
            stageIndex++;
            waitForNextStage = false;
            lastEisData?.FinishWithHash(true);
            lastEisData = null;
            if (stageIndex == mixedMode.Stages.Count)  //move to next cycle
            {
                cycleIndex++;
                stageIndex = 0;
            }
            if (cycleIndex != mixedMode.nCycles)       //not all cycles are done
            {
                bool firstMeasurement = false;
                CurrentRange lastWEstartCurrentRange = null;
                if (StageMeasurement != null)   //clean previous measurement, if is exists
                {
                    StageMeasurement.DataSet.MultipleArraysNewDataAdded -= OnStageDataAdded;
                    StageMeasurement.EndMeasurementAsync -= OnStageEndedAsync;
                    StageMeasurement.EISDataAdded -= OnEISDataAdded;
                    StageMeasurement.PretreatingAsync -= OnPretreatingAsync;
                    StageMeasurement.MeasuringAsync -= OnMeasuringAsync;

                    firstMeasurement = StageMeasurement.Method is ImpedimetricMethodBase;
                    if (StageMeasurement.Method is Potentiometry pt)        // a potentiometry can have a different current range than the imp measurement
                    {
                        firstMeasurement = true;
                        if (pt.AppliedCurrentRange < Method.Ranging.MinimumCurrentRange) //make sure the imp measurement does not go OOR
                            lastWEstartCurrentRange = Method.Ranging.MinimumCurrentRange;
                        else if (pt.AppliedCurrentRange > Method.Ranging.MaximumCurrentRange)
                            lastWEstartCurrentRange = Method.Ranging.MaximumCurrentRange;
                    }
                }

                var stage = mixedMode.Stages[stageIndex];
                stage.CellOnAfterMeasurement = mixedMode.CellOnAfterMeasurement;
                if (cycleIndex + stageIndex == 0)           //only in first cycle, first stage
                {
                    stage.ConditioningTime = mixedMode.ConditioningTime;
                    stage.ConditioningPotential = mixedMode.ConditioningPotential;
                    stage.DepositionTime = mixedMode.DepositionTime;
                    stage.DepositionPotential = mixedMode.DepositionPotential;
                    stage.UseStirrer = mixedMode.UseStirrer;
                }
                else
                {
                    stage.ConditioningTime = 0;
                    stage.DepositionTime = 0;
                }

                StageMeasurement = await stage.ReceiveMeasurementAsync(Conn, DefaultMuxChannel, MeasType, null, null);

                var mmStage = mixedMode.Stages[stageIndex] as IMixedModeStage;
                if (mmStage != null && mmStage.VsEiPropertiesList.Any(i => i.Value) && (stageIndex > 0 || (stageIndex == 0 && cycleIndex > 0)))
                {
                    AdjustControlledStartValue(mixedMode.Stages[stageIndex]);
                }

                mmStage.AdjustNPoints = stageIndex != 0 || cycleIndex != 0;

                StageMeasurement.EndMeasurementAsync += OnStageEndedAsync;

                //only give this event to 1 measurement, otherwise it would trigger for every measurement on every event
                if (cycleIndex == 0 && stageIndex == 0)
                {
                    StageMeasurement.PretreatingAsync += OnPretreatingAsync;
                    StageMeasurement.MeasuringAsync += OnMeasuringAsync;
                }

                if (StageMeasurement is ImpedimetricMeasurement)
                    StageMeasurement.EISDataAdded += OnEISDataAdded;
                else
                    StageMeasurement.DataSet.MultipleArraysNewDataAdded += OnStageDataAdded;

                // This uses the interval of the stage that is about to start, as in the sync
                // version.
                double startTime = DataSet.GetLastTimeDataArray().Count > 0 ? DataSet.GetLastTimeDataArray().Last().Value + mixedMode.Stages[stageIndex].GetIntervalTime(Conn.Capabilities) : 0;

                string errors = mixedMode.Stages[stageIndex].ValidationErrors(Conn.Capabilities, false);
                if (string.IsNullOrEmpty(errors))
                {
                    //notify that stage got started
                    OnStageStarting(stage);

                    await StageMeasurement.StartStageAsync(startTime, this.Method.ToString(), stageIndex == 0 && cycleIndex == 0, firstMeasurement, lastWEstartCurrentRange);
                }
                else
                {
                    await this.AbortAsync();
                    this.Conn.RaiseMessage(string.Format("sck{0}{1}", "E", stageIndex));
                    return false;
                }
                this.RaiseStageMessage();
                return true;
            }

            return await this.StartNextMuxChannelAsync();
        }

        /// <summary>
        /// A channel value of -1 is treated as no further channel. For sequential mux, it builds
        /// new arrays and resets the indices, sends the channel select command, waits up to 1000
        /// for the reply packet, sets the channel and restarts the stages without GeneralInit.
        /// Returning false ends the measurement.
        /// </summary>
        private bool StartNextMuxChannel()
        {
            LastMuxChannel = Method.GetNextSelectedMuxChannel(LastMuxChannel);

            // Start the next channel if we have mux method Sequentially and we are not done.
            if (Method.MuxMethod == MuxMethod.Sequentially && LastMuxChannel != -1)
            {
                this.InitializeDataArrays(false);

                this.Conn.WriteMessage("sel_mux_chan");
                this.Conn.ReadPacketWithTimeout('*', 0, 1000L, true, null);
                this.Conn.SetMuxChannel(LastMuxChannel);

                this.StartMeasurement(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Async counterpart of StartNextMuxChannel, with the same order of steps.
        /// </summary>
        private async Task<bool> StartNextMuxChannelAsync()
        {
            LastMuxChannel = this.Method.GetNextSelectedMuxChannel(LastMuxChannel);
            if (Method.MuxMethod == MuxMethod.Sequentially && LastMuxChannel != -1)
            {
                this.InitializeDataArrays(false);
                await Conn.WriteMessageAsync("sel_mux_chan");
                await Conn.ReadPacketWithTimeoutAsync('*', 0, 1000L, true, null);
                await Conn.SetMuxChannelAsync(LastMuxChannel);
                await this.StartMeasurementAsync(false);
                return true;
            }
            return false;
        }

        #endregion

        #region " Data Handling and processing "

        /// <summary>
        /// Galvanostatic stages take the last current and others the last potential, cast to float;
        /// an empty array gives 0.
        /// </summary>
        private void AdjustControlledStartValue(Method stage)
        {
            var value = stage.MethodIsGalvanostatic ? (DataSet.GetLastCurrentDataArray().Count == 0  ? 0 : (float)DataSet.GetLastCurrentDataArray().Last().Value) 
                                                    : (DataSet.GetLastPotentialDataArray().Count == 0 ? 0 : (float)DataSet.GetLastPotentialDataArray().Last().Value);
            ((IMixedModeStage)stage).AdjustControlledStartValue(value);
        }

        /// <summary>
        /// Adds the child's EIS data without auto-created curves and keeps it for finishing at the
        /// next stage. Sequential mux prefixes the title with the one-based channel (index 2 gives
        /// "ch 3, ..."), and more than one cycle appends the cycle number.
        /// </summary>
        private void OnEISDataAdded(object sender, EISData data)
        {
            AddEISdata(data, false);    //disable auto creating of curves based on the Y-unit selection

            lastEisData = data;
            if (Method.MuxMethod == MuxMethod.Sequentially && LastMuxChannel > -1)
            {
                data.Title = $"ch {LastMuxChannel + 1}, {data.Title}";
                data.MuxChannel = LastMuxChannel;
            }

            if (mixedMode.nCycles > 1)
            {
                data.Title += $" cycle {cycleIndex + 1}";
            }

            // Each new EIS point copies its latest time, potential and current into this
            // measurement's arrays and reports one new point.
            data.NewDataAdded += (object o, CalnoRen.Plottables.EISData.NewDataEventArgs e) =>
            {
                if (TimeData != null)
                    TimeData.Add(e.EISData.GetDataSet().GetLastOfType(DataArrayType.Time).Last());
                PotentialData.Last().Add(e.EISData.GetDataSet().GetLastPotentialDataArray().Last());
                CurrentData.Last().Add(e.EISData.GetDataSet().GetLastCurrentDataArray().Last());

                DataSet.OnNewDataAdded(1);
            };
        }

        /// <summary>
        /// Copies indices StartIndex to StartIndex + Count - 1 of each child array into this data
        /// set's last array of the same type; for example, StartIndex 5 and Count 3 copy points 5,
        /// 6 and 7. This data set needs an array of each type the child holds; integrate arrays are
        /// skipped.
        /// </summary>
        private void OnStageDataAdded(object sender, ArrayDataAddedEventArgs e)
        {
            foreach (DataArray array in StageMeasurement.DataSet.GetDataArrays())
            {
                if (array is CalnoRen.Data.DataArrayIntegrate)
                    continue;
                for (int i = e.StartIndex; i < (e.StartIndex + e.Count); i++)
                {
                    DataSet.GetLastOfType(array.ArrayType).Add(array[i]);
                }
            }
            DataSet.OnNewDataAdded(e.Count);
        }

        /// <summary>
        /// Runs from ProcessData while waitForNextStage is set. After the last stage it aborts,
        /// then clears Aborted so the same measurement can run again. In a bipot mode it starts the
        /// next stage only once the sync is active and, outside no-bipot or offset mode, once
        /// bipotStagesRemaining reaches 0.
        /// </summary>
        private void HandleNextStage()
        {
            if (IsLastStage())
            {
                this.Abort(); //abort flag is true so hard abort will occur
                Aborted = false;    //put this flag back to false, so same measurement can be started again
            }
            else
            {
                if (stageIndex == mixedMode.Stages.Count)  //move to next cycle
                {
                    cycleIndex++;
                    stageIndex = 0;
                }
                else
                {
                    if (HasBipotMode())
                    {
                        //wait for overload if needed and start next stage
                        waitForNextStage = true;  //next stage should go into waiting state
                        // The sync switches on once the count equals the board count plus one, and
                        // every board must then start its stage.
                        if (!bipotSyncActive && bipotSyncCount == ClientConnection.NBipotBoardsInMeasurement + 1)
                        {
                            bipotSyncActive = true;
                            bipotStagesRemaining = ClientConnection.NBipotBoardsInMeasurement;
                        }
                        if (bipotSyncActive)
                        {
                            if (NoBipotOrOffsetMode())
                            {
                                this.StartNextStage();
                            }
                            else if (bipotStagesRemaining == 0)
                            {
                                this.StartNextStage();
                            }
                        }
                    }
                    else
                    {
                        this.StartNextStage();
                    }
                }
            }
        }

        /// <summary>
        /// Same decisions as HandleNextStage, written with early returns.
        /// </summary>
        private async Task HandleNextStageAsync()
        {
            if (IsLastStage())
            {
                await this.AbortAsync(); //abort flag is true so hard abort will occur
                Aborted = false;    //put this flag back to false, so same measurement can be started again
                return;
            }

            if (stageIndex == mixedMode.Stages.Count)  //move to next cycle
            {
                cycleIndex++;
                stageIndex = 0;
                return;
            }

            if (this.HasBipotMode())
            {
                //wait for overload if needed and start next stage
                waitForNextStage = true;  //next stage should go into waiting state
                if (!bipotSyncActive && bipotSyncCount == ClientConnection.NBipotBoardsInMeasurement + 1)
                {
                    bipotSyncActive = true;
                    bipotStagesRemaining = ClientConnection.NBipotBoardsInMeasurement;
                }
                if (bipotSyncActive)
                {
                    if (this.NoBipotOrOffsetMode())
                    {
                        await this.StartNextStageAsync();
                    }
                    else if (bipotStagesRemaining == 0)
                    {
                        await this.StartNextStageAsync();
                    }
                }
            }
            else
            {
                await this.StartNextStageAsync();
            }
        }

        /// <summary>
        /// Forwards to the child unless a stage change is pending; an abort during that change
        /// clears the wait so later calls forward again.
        /// </summary>
        public override void ProcessData()
        {
            if (waitForNextStage)
            {
                this.HandleNextStage();
                if (Aborted)
                {
                    waitForNextStage = false;
                }
            }
            else
                StageMeasurement.ProcessData();
        }

        public override async Task ProcessDataAsync()
        {
            if (waitForNextStage)
            {
                await this.HandleNextStageAsync();
                if (Aborted)
                    waitForNextStage = false;
            }
            else
            {
                await StageMeasurement.ProcessDataAsync();
            }
        }

        /// <summary>
        /// Always reports success, because the child measurement does the actual data processing.
        /// </summary>
        protected override bool TryProcessData()
        {
            return true;
        }

        protected override Task<bool> TryProcessDataAsync()
        {
            return Task.FromResult(true);
        }

        #endregion

        #region  " Handle abortion "

        /// <summary>
        /// The child is aborted first, then the flag is set before the base abort. StageMeasurement
        /// must already exist, so this is only valid after the first stage has been created.
        /// </summary>
        public override void Abort()
        {
            StageMeasurement.Abort();
            Aborted = true;
            base.Abort();
        }

        public override async Task AbortAsync()
        {
            await this.StageMeasurement.AbortAsync();
            Aborted = true;
            await base.AbortAsync();
        }

        #endregion

        #region " Handle measurement ended events "

        /// <summary>
        /// A pending abort, a validation failure or running out of channels ends the whole
        /// measurement; otherwise the next stage starts.
        /// </summary>
        private void OnStageEnded(object sender, EventArgs e)
        {
            //if abort was registered or last stage, go to normal mode
            if ((Aborted) || !this.StartNextStage())
            {
                MeasurementEnded();
            }
        }

        private async Task OnStageEndedAsync(object sender, EventArgs e)
        {
            if ((Aborted) || !await this.StartNextStageAsync())
            {
                await MeasurementEndedAsync();
            }
        }

        /// <summary>
        /// Subscribed only on the first child, so the pretreatment notice is raised once per run.
        /// </summary>
        private void OnPretreating(object sender, EventArgs e)
        {
            this.PretreatmentStarted();
        }

        private Task OnPretreatingAsync(object a, EventArgs b)
        {
            return this.PretreatmentStartedAsync();
        }

        /// <summary>
        /// Subscribed only on the first child, so the measuring notice is raised once per run.
        /// </summary>
        private void OnMeasuring(object a, EventArgs b)
        {
            this.MeasuringStarted();
        }

        private Task OnMeasuringAsync(object a, EventArgs b)
        {
            return this.MeasuringStartedAsync();
        }

        //when the overall multideviceTechnique is done
        protected override void MeasurementEnded()
        {
            // Detaches the last child's data handlers and then calls the base Abort, so the child
            // is not aborted again, before the connection returns to normal mode and the ended
            // event is raised.
            if (StageMeasurement != null)
            {
                StageMeasurement.DataSet.MultipleArraysNewDataAdded -= OnStageDataAdded;
                StageMeasurement.EndMeasurementAsync -= OnStageEndedAsync;
                StageMeasurement.EISDataAdded -= OnEISDataAdded;
            }
            base.Abort();
            //set the connected back to normal mode
            Conn.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
            //raise the event
            base.MeasurementEnded();
        }

        /// <summary>
        /// Async counterpart of MeasurementEnded, in the same order: detach the handlers, run the
        /// base abort, set normal mode, then raise the ended event.
        /// </summary>
        protected override async Task MeasurementEndedAsync()
        {
            if (StageMeasurement != null)
            {
                StageMeasurement.DataSet.MultipleArraysNewDataAdded -= OnStageDataAdded;
                StageMeasurement.EndMeasurementAsync -= OnStageEndedAsync;
                StageMeasurement.EISDataAdded -= OnEISDataAdded;
            }
            await base.AbortAsync();
            //set the connected back to normal mode
            await Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_NORMAL);
            await base.MeasurementEndedAsync();
        }

        #endregion

        #region " Event StageStarting "

        /// <summary>
        /// Raised when a new stage is started.
        /// </summary>
        public event EventHandler<MixedMode.EnumMixedModeStageType> StageStarting;

        /// <summary>
        /// Maps the stage's method type to a stage kind. The tests run in order and the first match
        /// wins, and a method that matches none raises no event.
        /// </summary>
        public void OnStageStarting(Method method)
        {
            if (method is AmperometricDetection)
            {
                this.StageStarting?.Invoke(this, MixedMode.EnumMixedModeStageType.ConstantE);
            }
            else if (method is OpenCircuitPotentiometry)
            {
                this.StageStarting?.Invoke(this, MixedMode.EnumMixedModeStageType.OpenCircuit);
            }
            else if (method is Potentiometry)
            {
                this.StageStarting?.Invoke(this, MixedMode.EnumMixedModeStageType.ConstantI);
            }
            else if (method is LinearSweep)
            {
                this.StageStarting?.Invoke(this, MixedMode.EnumMixedModeStageType.SweepE);
            }
            else if (method is ImpedimetricMethod)
            {
                this.StageStarting?.Invoke(this, MixedMode.EnumMixedModeStageType.Impedance);
            }
        }
        #endregion

    }
}
