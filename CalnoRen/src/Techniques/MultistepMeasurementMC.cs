/*
 * Runs a multistep measurement that holds each configured level for its duration and samples
 * current (amperometry) or potential (potentiometry) on a microsecond timer, optionally over
 * several multiplexer channels. InitScan builds the data arrays and curves for the present channel
 * setup. MeasureIterate, or its async twin, arms the device and starts the timer; each tick then
 * takes the connection semaphore, moves through levels with DoStep and appends one sample through
 * AddAmperometry. The level index, cycle counter, stopwatches and timer are shared fields, and the
 * semaphore keeps ticks, Cleanup and the abort paths from running over them at once. After the
 * last cycle, FinishMeasurement either restarts the scan on the next selected mux channel or puts
 * the cell in its after-measurement state and ends the run.
 */
using MicroLibrary;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Sync and async members come in matching pairs (MeasureIterate and MeasureIterateAsync,
    /// DoStep and DoStepAsync, and so on) that read and write the same fields.
    /// </summary>
    public class MultistepMeasurementMC : CustomMeasurement
    {
        // Separates the parts of curve titles (and is removed from array descriptions).
        private const string Delimiter = " ";

        /// <summary>
        /// Adds the time array to the data set and then builds the per-channel arrays and curves
        /// through InitScan.
        /// </summary>
        public MultistepMeasurementMC(ClientConnection conn, Method method, int muxChannel, MeasType measType)
            : base(conn, method, muxChannel, measType) 
        { 
            TimeData = new DataArrayTime(Resources.DataDescriptions.Time);
            DataSet.AddArray(DataArrayType.Time, TimeData, false);

            InitScan();
        }

        /// <summary>
        /// Creates the same data arrays and curves as the public constructor; the device
        /// information is loaded later by RunMeasurementTaskAsync.
        /// </summary>
        internal MultistepMeasurementMC(ClientConnection conn, Method method, int muxChannel, MeasType measType, TaskBarrier barrier = null) : base(conn, method, muxChannel, measType, barrier)
        {
            // Same steps as the public constructor; the optional barrier is only handed on to the
            // base class.
            TimeData = new DataArrayTime(Resources.DataDescriptions.Time);
            DataSet.AddArray(DataArrayType.Time, TimeData, false);

            InitScan();
        }

        /// <summary>
        /// Rebuilds the arrays and curves from scratch. FinishMeasurement calls it again for each
        /// new sequential mux channel, so the live curves of the previous channel are finished and
        /// all lists are emptied first. This keeps CurrentData and PotentialData indexed by the
        /// loop's channel index.
        /// </summary>
        protected virtual void InitScan()
        {
            foreach (Curve curve in LiveCurves)
            {
                curve.Finish(false);
            }
            DataSet.Clear(); // clear all curves before adding new curves
            PotentialData.Clear();
            CurrentData.Clear();
            LiveCurves.Clear();
            // Alternating mux runs get one set of arrays and one curve per channel, up to
            // MaxMuxChannelSelected; sequential and no-mux runs get one. Example: Alternatingly
            // with MaxMuxChannelSelected 4 gives indices 0 to 3.
            int channelCount = Multistep.MuxMethod == MuxMethod.Alternatingly ? Multistep.MaxMuxChannelSelected : 1;
            for (int muxchannelindex = 0; muxchannelindex < channelCount; muxchannelindex++)
            {
                // Titles are the method's short name plus Current or Potential, with the channel
                // title appended when a mux is used.
                string curveTitle = Multistep.ToShortString() + Resources.Data.Current;
                string curveTitle3 = Multistep.ToShortString() + Resources.Methods.Potential;
                string muxChannelName = string.Empty;
                if (Multistep.MuxMethod == MuxMethod.Alternatingly)
                {
                    muxChannelName = Curve.GetTitleForChannel(muxchannelindex);
                    curveTitle += Delimiter + Curve.GetTitleForChannel(muxchannelindex);
                    curveTitle3 += Delimiter + Curve.GetTitleForChannel(muxchannelindex);
                }
                // In sequential mode the loop runs once with index 0, so the title names
                // LastMuxChannel, the channel being measured, instead.
                if (Multistep.MuxMethod == MuxMethod.Sequentially)
                {
                    muxChannelName = Curve.GetTitleForChannel(LastMuxChannel);
                    curveTitle += Delimiter + Curve.GetTitleForChannel(LastMuxChannel);
                    curveTitle3 += Delimiter + Curve.GetTitleForChannel(LastMuxChannel);
                }

                //assemble curves
                string strippedChannelName = muxChannelName.ToLower().Replace(Delimiter, string.Empty);
                // The lowercased channel title with spaces removed becomes the array description;
                // with no mux it is empty, so the arrays fall back to the generic descriptions.
                DataArrayPotentials dataarray_potential = string.IsNullOrEmpty(muxChannelName) ? new DataArrayPotentials(Resources.Common.Potential, DataArrayType.Potential) : new DataArrayPotentials(strippedChannelName, DataArrayType.Potential);
                DataArrayCurrents dataarray_current = string.IsNullOrEmpty(muxChannelName) ? new DataArrayCurrents(Resources.Data.Current, DataArrayType.Current) : new DataArrayCurrents(strippedChannelName, DataArrayType.Current);

                PotentialData.Add(dataarray_potential);
                DataSet.AddArray(DataArrayType.Potential, dataarray_potential, false);

                CurrentData.Add(dataarray_current);
                DataSet.AddArray(DataArrayType.Current, dataarray_current, false);

                // Coulometric techniques also get a charge array built from the latest time array
                // and this channel's current array.
                if (Multistep.IsCoulometricTechnique)
                {
                    DataArray charge;
                    if (string.IsNullOrEmpty(strippedChannelName))
                        charge = new DataArrayCharge(DataSet.GetLastTimeDataArray(), dataarray_current, Resources.DataDescriptions.Charge);
                    else
                        charge = new DataArrayCharge(DataSet.GetLastTimeDataArray(), dataarray_current, strippedChannelName);
                    DataSet.AddArray(DataArrayType.Charge, charge, false);

                }
                Curve curve;
                // The y values are current for potentiostatic methods and potential for
                // galvanostatic ones. Both lists were just appended at muxchannelindex, so that
                // index picks this channel's array.
                if (!Multistep.MethodIsGalvanostatic)
                    curve = new Curve(DataSet.GetLastOfType(Multistep.DefaultXAxis), CurrentData[muxchannelindex], curveTitle);
                else
                    curve = new Curve(DataSet.GetLastOfType(Multistep.DefaultXAxis), PotentialData[muxchannelindex], curveTitle3);
                // MuxChannel keeps its default with no mux, takes the loop index when alternating
                // and LastMuxChannel when sequential.
                curve.MuxChannel = (Multistep.MuxMethod != MuxMethod.None ? (Multistep.MuxMethod != MuxMethod.Sequentially ? muxchannelindex : LastMuxChannel) : curve.MuxChannel);

                AddCurve(curve);
                LiveCurves.Add(curve);
            }

            // Each selected extra value gets its own array and curve; auxiliary input is only
            // added when the device reports auxiliary support.
            if (Multistep.ExtraValueMsk != ExtraValueMask.None)
            {
                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.AuxInput) && Conn.Capabilities.SupportsAuxiliary)
                    AddExtraValueDataArray(ExtraValueMask.AuxInput, new DataArray(Conn.AuxInputSelected.ToString(), Conn.AuxInputSelected.Unit, DataArrayType.AuxInput));
                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE))
                    AddExtraValueDataArray(ExtraValueMask.BipotWE, new DataArrayCurrents(Resources.DataDescriptions.BiPotCurrent, DataArrayType.BipotCurrent));
                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.CEPotential))
                    AddExtraValueDataArray(ExtraValueMask.CEPotential, new DataArrayPotentials(Resources.DataDescriptions.CEPotential, DataArrayType.CEPotential));
                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.PotentialExtraRE))
                    AddExtraValueDataArray(ExtraValueMask.PotentialExtraRE, new DataArrayPotentials(Resources.DataDescriptions.PotentialExtraRE, DataArrayType.PotentialExtraRE));
                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.CurrentExtraWE))
                    AddExtraValueDataArray(ExtraValueMask.CurrentExtraWE, new DataArrayCurrents(Resources.DataDescriptions.CurrentExtraWE, DataArrayType.CurrentExtraWE));
                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.DCcurrent))
                    AddExtraValueDataArray(ExtraValueMask.DCcurrent, new DataArrayCurrents(Resources.DataDescriptions.DCCurrent, DataArrayType.DCCurrent));
            }
        }

        /// <summary>
        /// One current array per channel built by InitScan, in channel-index order.
        /// </summary>
        protected List<DataArrayCurrents> CurrentData = new List<DataArrayCurrents>();
        /// <summary>
        /// One potential array per channel built by InitScan, in channel-index order.
        /// </summary>
        protected List<DataArrayPotentials> PotentialData = new List<DataArrayPotentials>();
        /// <summary>
        /// Keyed by extra-value flag and filled by AddExtraValueDataArray, which overwrites any
        /// earlier array for the same flag.
        /// </summary>
        protected Dictionary<ExtraValueMask, DataArray> ExtraValueData = new Dictionary<ExtraValueMask, DataArray>();
        /// <summary>
        /// Curves of the present scan; InitScan finishes and clears them before building new ones.
        /// </summary>
        protected List<Curve> LiveCurves = new List<Curve>();
        /// <summary>
        /// Extra-value curves keyed by flag, replaced on each InitScan.
        /// </summary>
        protected Dictionary<ExtraValueMask, Curve> LiveCurvesExtra = new Dictionary<ExtraValueMask, Curve>();
        public DataArrayTime TimeData { get; }


        /// <summary>
        /// Records the array under its flag, adds it to the data set and plots it against the
        /// method's default x-axis array. The curve is also stored by flag, overwriting entries
        /// left from an earlier InitScan.
        /// </summary>
        void AddExtraValueDataArray(ExtraValueMask extraValueType, DataArray extraDataArray)
        {
            ExtraValueData[extraValueType] = extraDataArray;
            DataSet.AddArray(extraDataArray.ArrayType, extraDataArray, false);
            string curveTitle = Multistep.ToShortString() + Delimiter + extraDataArray.Description;
            Curve curve = null;
            curve = AddCurve(new Curve(DataSet.GetLastOfType(Multistep.DefaultXAxis), extraDataArray, curveTitle));
            LiveCurvesExtra[extraValueType] = curve;
        }

        /// <summary>
        /// Views the base Method as a Multistep; the cast throws InvalidCastException if Method
        /// holds any other type.
        /// </summary>
        private Multistep Multistep => ((Multistep)this.Method);

        public enum State
        {
            NotStarted,
            Conditioning,
            Depositioning,
            Equilibrating,
            Measuring,
            Done
        }

        /// <summary>
        /// Waiting synchronously blocks the calling thread until any running tick releases the
        /// semaphore.
        /// </summary>
        public override void Abort()
        {
            // The timer is stopped before the base abort runs, so no tick samples while the abort
            // is in progress. Ticks sample under the connection semaphore, so the timers are
            // cleared under it too and a running tick finishes first.
            Conn.Semaphore.Wait();
            try { Cleanup(); } finally { Conn.Semaphore.Release(); }
            base.Abort();
        }

        /// <summary>
        /// Same order as Abort, but waits for the semaphore asynchronously.
        /// </summary>
        public override async Task AbortAsync()
        {
            await Conn.Semaphore.WaitAsync();
            try { Cleanup(); } finally { Conn.Semaphore.Release(); }
            await base.AbortAsync();
        }

        /// <summary>
        /// Reached from DoStep once all cycles have run. GetNextSelectedMuxChannel moves
        /// LastMuxChannel on to the next selected channel. An abort or a result of -1 ends the run;
        /// otherwise the whole scan restarts on the new channel.
        /// </summary>
        protected override void FinishMeasurement()
        {
            LastMuxChannel = Multistep.GetNextSelectedMuxChannel(LastMuxChannel);
            if (!Aborted && LastMuxChannel != -1)
            { 
                InitScan(); //shows next channel in gui
                Conn.SetMuxChannel(LastMuxChannel); //shows actual mux channel

                CurrentState = CustomMeasurement.State.NotStarted;
                // Clearing measureAmperometry makes the next MeasureIterate call arm the device
                // and create a fresh timer for this channel.
                measureAmperometry = false;
                MeasuringStarted();

                Conn.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
                NextState();
            }
            else
            {
                // With the cell left on, the standby potential is held and the bipotentiostat
                // stays on; otherwise the bipotentiostat is switched off.
                if (Multistep.CellOnAfterMeasurement)
                {
                    Conn.SetPotential(Multistep.StandbyPotential); //put in standby potential
                    if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE)) //try to always turn it on
                        Conn.SetBiPotOnAndCR(Multistep.BiPotCR); //set in standby mode
                }
                else
                {
                    if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE)) //try to always turn it off
                        Conn.SetBiPotOff(); //turn off Cbipot
                }
                //Always sent the correct mode
                Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, Multistep.CellOnAfterMeasurement, Multistep.Ranging.MaximumCurrentRange);
                // Blocks this thread for 125 ms between sending the mode and returning to normal
                // communication mode.
                System.Threading.Tasks.Task.Delay(125).Wait();
                Conn.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
                // Live curves are finished before the base class finishes the measurement.
                foreach (Curve curve in LiveCurves)
                {
                    curve.Finish(false);
                }
                base.FinishMeasurement();
            }
        }

        /// <summary>
        /// Async twin of FinishMeasurement with the same channel and cell handling. This version
        /// has no 125 ms pause and does not finish the live curves itself.
        /// </summary>
        protected override async Task FinishMeasurementAsync()
        {
            LastMuxChannel = Multistep.GetNextSelectedMuxChannel(LastMuxChannel);
            if (!Aborted && LastMuxChannel != -1)
            {
                InitScan(); //shows next channel in gui
                await Conn.SetMuxChannelAsync(LastMuxChannel); //shows actual mux channel

                CurrentState = CustomMeasurement.State.NotStarted;
                measureAmperometry = false;
                await MeasuringStartedAsync();

                await Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_NORMAL);
                await NextStateAsync();
            }
            else
            {
                if (Multistep.CellOnAfterMeasurement)
                {
                    await Conn.SetPotentialAsync(Multistep.StandbyPotential); //put in standby potential
                    if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE)) //try to always turn it on
                        await Conn.SetBiPotOnAndCRAsync(Multistep.BiPotCR); //set in standby mode
                }
                else
                {
                    if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE)) //try to always turn it off
                        await Conn.SetBiPotOffAsync(); //turn off Cbipot
                }

                //Always sent the correct mode
                await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, Multistep.CellOnAfterMeasurement, Multistep.Ranging.MaximumCurrentRange);
                await Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_NORMAL);

                await base.FinishMeasurementAsync();
            }
        }

        #region Old and Variable integration

        /// <summary>
        /// Only the first call after measureAmperometry is cleared does any work: it sets fast
        /// communication mode, applies the starting potential or current, arms the bipotentiostat
        /// and starts the timer. Later calls only report progress. They return true once aTimer is
        /// null, which happens after Cleanup or after a method-wide limit has stopped the timer.
        /// </summary>
        protected override bool MeasureIterate()
        {
            if (!measureAmperometry)
            {
                measureAmperometry = true;
                // An iCurrent of -1 makes the first DoStep enter the first level; stepCounter
                // counts completed cycles.
                this.iCurrent = -1;
                stepCounter = 0;
                Conn.SetCommMode(ClientConnection.CommMode.MODE_FAST);

                if (Multistep.Mode == (Multistep.EnumMode.Potentiometry))
                {
                    //set initial current
                    if (Multistep.PretreatmentDuration == 0f)
                    {
                        // The galvanostatic range, mode and first level's current are applied here
                        // only when PretreatmentDuration is exactly zero.
                        ActualCR = (Multistep as MultistepPotentiometry).AppliedCurrentRange;
                        SetInGalvMode();
                        Conn.SetCurrent(Multistep.Levels[0].Level);
                    }
                }
                else
                {       //Sets Potential, CR and sends mode
                    // Amperometric modes start at BeginPotential, with the cell on at ActualCR.
                    Conn.SetPotential(Multistep.BeginPotential);
                    Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, true, this.ActualCR);
                }

                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE))
                {
                    Conn.SetBiPotPotential(Multistep.BiPotPotential);
                    Conn.SetBiPotOnAndCR(Multistep.BiPotCR);
                }

                this.MeasurementStarted = DateTime.Now;
                aTimer = new MicroTimer();

                // IntervalTime times one million gives the MicroTimer interval in microseconds;
                // 0.1 gives 100000.
                aTimer.Interval = (long)(Multistep.IntervalTime * 1000000);
                // Each tick hands the sampling method for the mode to Conn.Run. Ticks arrive from
                // the timer, so the sampling methods take the connection semaphore themselves.
                if (Multistep.Mode == Multistep.EnumMode.Potentiometry)
                    aTimer.MicroTimerElapsed += new MicroTimer.MicroTimerElapsedEventHandler(aTimer_MicroTimerElapsedPotentiostatic);
                else
                    aTimer.MicroTimerElapsed += new MicroTimer.MicroTimerElapsedEventHandler((object sender, MicroTimerEventArgs args) => { Conn.Run(() => measureCurrent()); });
                // currentTimer times the whole run for sample timestamps, while sw times the
                // current level.
                currentTimer = new MicroStopwatch();
                sw = new Stopwatch();
                this.currentTimer.Start();
                this.aTimer.Start();

            }
            // True tells the caller that the sampling loop is over.
            return (this.aTimer == null);
        }

        /// <summary>
        /// Async twin of MeasureIterate. Both modes use lambdas here and call the async sampling
        /// methods.
        /// </summary>
        protected override async Task<bool> MeasureIterateAsync()
        {
            if (!measureAmperometry)
            {
                measureAmperometry = true;
                this.iCurrent = -1;
                stepCounter = 0;

                await Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_FAST);

                if (Multistep.Mode == (Multistep.EnumMode.Potentiometry))
                {
                    //set initial current
                    if (Multistep.PretreatmentDuration == 0f)
                    {
                        ActualCR = (Multistep as MultistepPotentiometry).AppliedCurrentRange;
                        await SetInGalvModeAsync();
                        await Conn.SetCurrentAsync(Multistep.Levels[0].Level);
                    }
                }
                else
                {       //Sets Potential, CR and sends mode
                    await Conn.SetPotentialAsync(Multistep.BeginPotential);
                    await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, true, ActualCR);
                }

                if (Multistep.ExtraValueMsk.HasFlag(ExtraValueMask.BipotWE))
                {
                    await Conn.SetBiPotPotentialAsync(Multistep.BiPotPotential);
                    await Conn.SetBiPotOnAndCRAsync(Multistep.BiPotCR);
                }

                this.MeasurementStarted = DateTime.Now;
                aTimer = new MicroTimer();

                aTimer.Interval = (long)(Multistep.IntervalTime * 1000000);
                if (Multistep.Mode == Multistep.EnumMode.Potentiometry)
                    aTimer.MicroTimerElapsed += (object sender, MicroTimerEventArgs args) => { Conn.Run(() => measurePotentiometryAsync());  };
                else
                    aTimer.MicroTimerElapsed += (object sender, MicroTimerEventArgs args) => { Conn.Run(() => measureCurrentAsync()); };
                currentTimer = new MicroStopwatch();
                sw = new Stopwatch();
                this.currentTimer.Start();
                this.aTimer.Start();

            }
            return (this.aTimer == null);
        }

        /// <summary>
        /// Named tick handler for the synchronous potentiometry path.
        /// </summary>
        private void aTimer_MicroTimerElapsedPotentiostatic(object sender, MicroTimerEventArgs timerEventArgs)
        {
            Conn.Run(() => measurePotentiometry());
        }

        //Only used for amperometry
        async void measureCurrent()
        {
            // Amperometry tick. It holds the semaphore for the whole sample so Cleanup and the
            // aborts cannot clear the timers midway. A null currentTimer means the run was
            // stopped, and the tick does nothing.
            await Conn.Semaphore.WaitAsync();
            try
            {
                if (this.currentTimer != null)
                {
                    // DoStep may change level or finish the run; false means no sample is taken.
                    if (DoStep())
                    {
                        // Elapsed milliseconds divided by 1000, so 2500 ms is stored as 2.5.
                        float time_ms = this.currentTimer.ElapsedMilliseconds / 1000f;
                        float current = Conn.ReadCurrent();
                        // AutoRanging supplies the reading status kept for AddAmperometry; the raw
                        // reading is then scaled by ActualCR.Factor.
                        iReading = AutoRanging(current);
                        current *= ActualCR.Factor;

                        // With limits on, a value outside them is dropped and the run is stopped
                        // or the level is cut short, as UseCurrentLimit decides. The early return
                        // still releases the semaphore in finally.
                        if (Multistep.UseLimits)
                        {
                            if (!this.UseCurrentLimit(current))
                                return;
                        }

                        this.AddAmperometry(time_ms, current);
                    }
                }
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        /// <summary>
        /// Async twin of measureCurrent; here the timestamp is read before the step check rather
        /// than after it.
        /// </summary>
        async void measureCurrentAsync()
        {
            await Conn.Semaphore.WaitAsync();
            try
            {
                if (this.currentTimer != null)
                {
                    float time_ms = this.currentTimer.ElapsedMilliseconds / 1000.0f;
                    if (await DoStepAsync())
                    {
                        var current = await Conn.ReadCurrentAsync();
                        iReading = await AutoRangingAsync(current);
                        current *= this.ActualCR.Factor;

                        if (Multistep.UseLimits)
                        {
                            if (!this.UseCurrentLimit(current))
                                return;
                        }
                        this.AddAmperometry(time_ms, current);
                    }
                }
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        //only used for potential
        async void measurePotentiometry()
        {
            // Potentiometry tick with the same flow as measureCurrent. It reads potential without
            // range scaling and passes it to the same limit check and to AddAmperometry.
            await Conn.Semaphore.WaitAsync();
            try
            {
                if (this.currentTimer != null)
                {
                    float time_ms = this.currentTimer.ElapsedMilliseconds / 1000.0f;
                    if (DoStep())
                    {
                        float potential = Conn.ReadPotential();

                        if (Multistep.UseLimits)
                        {
                            if (!this.UseCurrentLimit(potential))
                                return;
                        }

                        this.AddAmperometry(time_ms, potential);
                    }
                }
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        async void measurePotentiometryAsync()
        {
            // Async twin of measurePotentiometry.
            await Conn.Semaphore.WaitAsync();
            try
            {
                if (this.currentTimer != null)
                {
                    float time_ms = this.currentTimer.ElapsedMilliseconds / 1000.0f;
                    if (await DoStepAsync())
                    {
                        var potential = await Conn.ReadPotentialAsync();

                        if (Multistep.UseLimits)
                        {
                            if (!this.UseCurrentLimit(potential))
                                return;
                        }

                        this.AddAmperometry(time_ms, potential);
                    }
                }
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        /// <summary>
        /// Appends one timestamp and one reading, then notifies the data set once with every array
        /// that received a value. Only the first channel's array gets the reading.
        /// </summary>
        private void AddAmperometry(float time_ms, float yval)
        {
            List<DataArray> lda = new List<DataArray>();
            this.TimeData.Add(new GenericValue(time_ms) { });
            // In amperometry the value is stored as a current with the present range and status;
            // in other modes it is stored as a voltage.
            if (Multistep.Mode == Multistep.EnumMode.Amperometry)
            {
                this.CurrentData[0]?.Add(new CurrentReading(yval, ActualCR, iReading));
                lda.AddRange(this.CurrentData);
            }
            else
            {
                this.PotentialData[0]?.Add(new VoltageReading(yval, iReading));
                lda.AddRange(this.PotentialData);
            }
            // These equality checks match only when the mask holds exactly that one flag. With
            // several extra values selected, no extra sample is taken here.
            if (Multistep.ExtraValueMsk == ExtraValueMask.BipotWE)
            {
                var value = this.Conn.ReadBiPotCurrent();
                ExtraValueData[Multistep.ExtraValueMsk].Add(new CurrentReading(value, Multistep.BiPotCR, ReadingStatus.OK));
                lda.Add(ExtraValueData[Multistep.ExtraValueMsk]);
            }
            if (Multistep.ExtraValueMsk == ExtraValueMask.AuxInput)
            {
                // Reads analog input 0 and converts the value with the selected auxiliary input's
                // conversion.
                ExtraValueData[Multistep.ExtraValueMsk].Add(new GenericValue(Conn.AuxInputSelected.ConvertAuxValue(Conn.ReadAnalogInput(0))));
                lda.Add(ExtraValueData[Multistep.ExtraValueMsk]);
            }
            if (this.TimeData != null)
            {
                lda.Add(this.TimeData);
            }

            // Count 1 means one new point per listed array.
            DataSet.OnNewDataAdded(1, lda); //add new values to the curve
        }

        /// <summary>
        /// Stops and drops the run timers; a tick that sees currentTimer null afterwards skips
        /// sampling. Every caller here either holds the connection semaphore or runs inside a tick
        /// that holds it.
        /// </summary>
        private void Cleanup()
        {
            if (this.aTimer != null)
            {
                this.aTimer.Stop();
                this.currentTimer.Stop();
                this.sw.Stop();
                this.aTimer = null;
                this.currentTimer = null;
                this.sw = null;
            }
        }

        /// <summary>
        /// Drives the ticks; a null value means the run has stopped, and MeasureIterate reports
        /// exactly that.
        /// </summary>
        MicroTimer aTimer;
        MicroStopwatch currentTimer;
        Stopwatch sw;
        /// <summary>
        /// Counts cycles completed through all levels.
        /// </summary>
        int stepCounter;
        /// <summary>
        /// Planned time of the current level in milliseconds, less one interval.
        /// </summary>
        float estimatedDuration;
        bool measureAmperometry = false;
        /// <summary>
        /// Index of the active level, or -1 before the first level of a cycle.
        /// </summary>
        int iCurrent = -1;



        #region Level Management

        /// <summary>
        /// Advances the experiment unit the next valid step is reached.
        /// Returns True when a valid step is reached and False when the last step is reached.
        /// </summary>
        private bool DoStep()
        {
            // Time left in the level is the planned milliseconds minus milliseconds spent in it.
            // sw reads 0 until the first level starts it.
            this.currentTimerTimeLeft = this.estimatedDuration - this.sw.ElapsedMilliseconds;

            // All cycles are done: the timers are stopped, the mux is reset to channel 0 if the
            // last level used a trigger, and the measurement finishes. False tells the tick not to
            // sample.
            if (this.stepCounter == Multistep.nCycles)
            {
                Cleanup();
                if (Multistep.Levels[Multistep.nSteps - 1].UseTriggerOnStart)  //set channel back to 0 after last step with trigger.
                    Conn.SetMuxChannel(0);

                FinishMeasurement();
                return false;
            }

            else if (iCurrent == -1 || (this.currentTimerTimeLeft <= Multistep.IntervalTime))
            {
                // Moves to the next level when none is active yet or when the time left has
                // dropped to IntervalTime or below.
                this.iCurrent++;
                // Past the last level, a new cycle starts and the recursion either finishes the
                // run or enters level 0. Example with nSteps 3 and nCycles 2: levels run
                // 0,1,2,0,1,2, then stepCounter reaches 2 and the run ends.
                if (iCurrent == Multistep.nSteps)
                {
                    this.iCurrent = -1;
                    this.stepCounter++;
                    return DoStep();
                }

                // Level duration less one interval, in milliseconds: a 2 s level with a 0.1 s
                // interval gives 1900.
                this.estimatedDuration = ((Multistep.Levels[this.iCurrent].Duration - Multistep.IntervalTime) * 1000);

                // Amperometry applies each level as a potential; other modes apply it as a
                // current.
                if (Multistep.Mode == Multistep.EnumMode.Amperometry)
                    Conn.SetPotential(Multistep.Levels[this.iCurrent].Level);
                else
                    Conn.SetCurrent(Multistep.Levels[this.iCurrent].Level);

                //mux trigger on next step after delay time
                EndOfLevelWait();

                // The reading status is reset for the new level and the level stopwatch restarts
                // from zero.
                this.iReading = ReadingStatus.Unknown;
                sw.Reset();
                this.sw.Start();
            }
            return true;
        }

        /// <summary>
        /// Async twin of DoStep with the same counters and recursion.
        /// </summary>
        private async Task<bool> DoStepAsync()
        {
            this.currentTimerTimeLeft = this.estimatedDuration - this.sw.ElapsedMilliseconds;

            if (this.stepCounter == Multistep.nCycles)
            {
                Cleanup();
                if (Multistep.Levels[Multistep.nSteps - 1].UseTriggerOnStart)  //set channel back to 0 after last step with trigger.
                    await Conn.SetMuxChannelAsync(0);

                await FinishMeasurementAsync();
                return false;
            }

            else if (this.iCurrent == -1 || (this.currentTimerTimeLeft <= this.Multistep.IntervalTime))
            {
                this.iCurrent++;
                if (this.iCurrent == (this.Multistep.nSteps))
                {
                    this.iCurrent = -1;
                    this.stepCounter++;
                    return await DoStepAsync();
                }

                this.estimatedDuration = ((this.Multistep.Levels[this.iCurrent].Duration - this.Multistep.IntervalTime) * 1000.0f);

                if (Multistep.Mode == Multistep.EnumMode.Amperometry)
                    await Conn.SetPotentialAsync(Multistep.Levels[this.iCurrent].Level);
                else
                    await Conn.SetCurrentAsync(Multistep.Levels[this.iCurrent].Level);

                await EndOfLevelWaitAsync();

                this.iReading = ReadingStatus.Unknown;
                sw.Reset();
                this.sw.Start();
            }
            return true;
        }

        //mux trigger on next step after delay time
        private void EndOfLevelWait()
        {
            // Switches the mux to the level's trigger value when the level asks for a trigger on
            // start; runs right after the level's set point is applied.
            if (Multistep.Levels[iCurrent].UseTriggerOnStart)
                Conn.SetMuxChannel(Multistep.Levels[this.iCurrent].TriggerValueOnStart);
        }

        //mux trigger on next step after delay time
        private async Task EndOfLevelWaitAsync()
        {
            if (Multistep.Levels[iCurrent].UseTriggerOnStart)
                await Conn.SetMuxChannelAsync(Multistep.Levels[this.iCurrent].TriggerValueOnStart);
        }

        /// <summary>
        /// Returns false to drop the sample. Breaking a method-wide limit stops and clears the
        /// timer, so MeasureIterate reports the end. Breaking a per-level limit keeps the run going
        /// but zeroes estimatedDuration, so the next DoStep moves on; the unused level time is also
        /// taken off the ETA.
        /// </summary>
        private bool UseCurrentLimit(float current)
        {
            if ((this.Multistep.UseLimitMaxValue && current > this.Multistep.LimitMaxValue) || (this.Multistep.UseLimitMinValue && current < this.Multistep.LimitMinValue))
            {
                this.aTimer.Stop();
                this.aTimer = null;
                return false;
            }
            else if ((this.Multistep.Levels[this.iCurrent].UseMaxLimit && current > this.Multistep.Levels[this.iCurrent].MaxLimit) || (this.Multistep.Levels[this.iCurrent].UseMinLimit && current < this.Multistep.Levels[this.iCurrent].MinLimit))
            {
                // Only whole seconds are subtracted: 1500 ms left takes 1 second off.
                this.ETA = this.ETA.Subtract(new TimeSpan(0, 0, (int)(this.currentTimerTimeLeft / 1000f)));
                this.estimatedDuration = 0f;
                return false;
            }
            return true;
        }

        #endregion Level Management
        #endregion Old and Variable integration

        #region New integration


        /// <summary>
        /// Status from the last auto-ranging, stored with each reading; reset to Unknown at each
        /// level change.
        /// </summary>
        ReadingStatus iReading = ReadingStatus.Unknown;
        /// <summary>
        /// Milliseconds left in the current level, set by DoStep and read by UseCurrentLimit.
        /// </summary>
        private float currentTimerTimeLeft;

        /// <summary>
        /// Stage-based starting is not supported for this measurement; it always throws.
        /// </summary>
        public override void StartStage(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange overrideStartRange = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Async form of StartStage; it also always throws.
        /// </summary>
        public override Task StartStageAsync(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange overrideStartRange = null)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
