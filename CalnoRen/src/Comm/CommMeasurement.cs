/*
 * Runs a live electrochemical measurement over a device connection. It builds the data arrays and
 * plot curves for each scan and mux channel, sends the method to the device, reads device
 * progress, and handles abort, hold, reverse and stage skipping. Most operations come as a
 * synchronous and an asynchronous twin that follow the same steps. Setup fills in the device info,
 * creates the time array and calls InitScan. StartMeasurement then sends the method, sometimes
 * after an open-circuit-potential run whose end handler calls StartMeasurement again. ProcessData
 * waits for the device's 'M' before passing data to the derived TryProcessData, and
 * MeasurementEnded smooths and finishes the curves.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using CalnoRen.Data;
using CalnoRen.Techniques;
using CalnoRen.Plottables;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Abstract class containing all the internal mechanisms of controlling and perform a local electrochemical measurement, using <see cref="CalnoRen.Method"/>.
    /// </summary>
    public abstract class CommMeasurement : ActiveMeasurement
    {
        #region Fields
        // Measurement control commands: abort, hold/resume, reverse the scan, skip pretreatment.
        protected const string CMD_STOP = "Z";
        protected const string CMD_HOLD = "H";
        protected const string CMD_REVERSE = "R";
        protected const string CMD_SKIP = "X";

        internal int PendingCount;

        /// <summary>
        /// Counts the status events seen by either pretreatment-limit handler; limit checks only
        /// begin once it exceeds 1, and both handlers share this one counter.
        /// </summary>
        private int statusEventCount;

        /// <summary>
        /// Latest cumulative charge value seen by a charge-limit handler; stays NaN until the first
        /// charge point arrives.
        /// </summary>
        protected double _lastChargeValue = double.NaN;

        /// <summary>
        /// Index of the scan that InitScan last set up; it is used in the titles of extra-value
        /// curves.
        /// </summary>
        protected int _iScan = 0;

        /// <summary>
        /// Source of device characters; an OfflineBuffer here makes IsOffline true and turns device
        /// commands into no-ops or exceptions.
        /// </summary>
        protected Buffer _measBuff;

        /// <summary>
        /// Extra-value curves keyed by their mask flag; each InitScan run replaces the entries for
        /// its flags.
        /// </summary>
        protected Dictionary<ExtraValueMask, CalnoRen.Plottables.Curve> LiveCurvesExtra = new Dictionary<ExtraValueMask, CalnoRen.Plottables.Curve>();

        /// <summary>
        /// Main live curves of the current scan, one per alternating mux channel or a single one
        /// otherwise; finished and cleared at the start of each scan.
        /// </summary>
        protected List<CalnoRen.Plottables.Curve> LiveCurves = new List<CalnoRen.Plottables.Curve>();

        /// <summary>
        /// Current arrays of the current scan, indexed like LiveCurves by mux channel position.
        /// </summary>
        protected List<DataArrayCurrents> CurrentData = new List<DataArrayCurrents>();

        /// <summary>
        /// Potential arrays of the current scan, indexed like CurrentData.
        /// </summary>
        protected List<DataArrayPotentials> PotentialData = new List<DataArrayPotentials>();

        /// <summary>
        /// Extra-value arrays keyed by mask flag, including a BipotPotential entry created only for
        /// some bipot layouts.
        /// </summary>
        protected Dictionary<ExtraValueMask, DataArray> ExtraValueData = new Dictionary<ExtraValueMask, DataArray>();

        /// <summary>
        /// The method cast to IChargeLimits, set when a charge array is created; null if the method
        /// does not implement that interface.
        /// </summary>
        private IChargeLimits chargelimitsmethod;

        /// <summary>
        /// Time array shared by all scans and channels; InitScan never removes it.
        /// </summary>
        protected DataArrayTime TimeData;

        /// <summary>
        /// Current sequential mux channel; -1 means none has been chosen yet, and a -1 from
        /// GetNextSelectedMuxChannel ends the channel sequence.
        /// </summary>
        protected int LastMuxChannel = -1;

        /// <summary>
        /// Copied from the last method hex that was sent; SupportsHold returns it.
        /// </summary>
        protected bool SendDataDuringMeasurement;

        /// <summary>
        /// Set once a stop has been sent or an offline run is aborted; the sync abort and the sync
        /// charge handler check it so they act only once.
        /// </summary>
        public bool Aborted = false;

        /// <summary>
        /// True between the two ToggleHold calls of a pause; it drives the ETA correction and makes
        /// Abort resume the device before stopping.
        /// </summary>
        protected bool _onHold = false;

        /// <summary>
        /// Moment the current hold began; used by CurrentHoldOverhead.
        /// </summary>
        protected DateTime _holdStart;

        /// <summary>
        /// False until the 'M' marker has been consumed; while false, ProcessData waits for that
        /// marker instead of parsing data.
        /// </summary>
        protected bool PretreatmentDone = false;

        /// <summary>
        /// Ensures PretreatmentStarted is raised once per pretreatment; reset together with
        /// PretreatmentDone when a mux channel starts.
        /// </summary>
        protected bool _pretreatmentAnnounced;

        /// <summary>
        /// Estimated end time of the measurement. It is moved later by holds and earlier by skipped
        /// stages; DateTime.MinValue means it has never been set.
        /// </summary>
        protected DateTime _eta;

        /// <summary>
        /// Point count; reset to -1 whenever the measurement moves to a new sequential mux channel.
        /// </summary>
        protected long nPoints = -1;

        /// <summary>
        /// Time of day at which the current pretreatment stage is expected to end; used to shorten
        /// _eta when that stage is skipped.
        /// </summary>
        private TimeSpan nextStageEta;

        /// <summary>
        /// Start potential chosen after an OCP run, either the OCP-relative begin potential or the
        /// plain begin potential.
        /// </summary>
        protected float _currentPotential = 0f;

        /// <summary>
        /// Device file name taken from the first sequential-mux start, so later channels resend the
        /// method under that same name.
        /// </summary>
        private string chronoMuxMethodDeviceFName;

        #endregion


        #region Constructors

        #region used in CommManager.StartMeasurement

        /// <summary>
        /// Synchronous setup path. When AdditionalInit is true it returns right after the base
        /// constructor, leaving the buffer, device info, time array and curves unset. Otherwise it
        /// fills them in and calls InitScan for scan 0 with isAsync false, which attaches the
        /// synchronous charge-limit handler.
        /// </summary>
        internal CommMeasurement(ClientConnection c, Method m, int potE, MeasType measType, bool AdditionalInit, Buffer measBuff) : base(m, c, potE, measType)
        {
            //InitMeasurement
            if (AdditionalInit == true) return;

            // A null measBuff means a live device run, so the connection's buffer is used. A
            // supplied buffer lets recorded data be replayed, and an OfflineBuffer marks the run
            // as offline.
            if (measBuff == null) //Real device measurement -> use the conn.measBuff
                _measBuff = Conn.GetBuffer();
            else //Offline measurement e.g. restore session... -> use the measBuff param
                _measBuff = measBuff;
            
            deviceUsedType = c.DeviceType;
            DeviceSerial serial = Conn.GetDeviceSerial();
            // A missing serial is stored as an empty string rather than null.
            deviceSerial = serial == null ? "" : serial.ToString();
            deviceFirmware = GetDeviceFW();

            // In sequential mux mode this moves from -1 to the first selected channel, so curve
            // titles and MuxChannel refer to a real channel from the start.
            if (m.MuxMethod == MuxMethod.Sequentially)
                LastMuxChannel = m.GetNextSelectedMuxChannel(LastMuxChannel);

            // The pretreatment-limit handler is attached only when at least one limit is enabled;
            // MeasurementEnded detaches it again.
            if (m.UsePretLimitMaxValue || m.UsePretLimitMinValue)
                c.ReceiveStatus += ReceiveStatusPretLimitEventHandler;
            // Created once here. InitScan removes every array except those of Time type, so this
            // array lasts across scans and mux channels.
            TimeData = new DataArrayTime("Time")
            {
                IntervalTime = m.GetIntervalTime(Conn.Capabilities)
            };
            DataSet.AddDataArray(TimeData);

            InitScan(0, string.Empty, false);
        }
        #endregion
        #region used in CommManager.StartMeasurementAsync

        /// <summary>
        /// Async setup path. Only the buffer is chosen here; the serial lookup must be awaited, so
        /// the rest of the setup, including the time array and curves, happens in
        /// RunMeasurementTaskAsync through InitializeAsync. The task barrier passed to the base is
        /// later awaited in StartMeasurementAsync.
        /// </summary>
        internal CommMeasurement(ClientConnection c, Method m, int potE, MeasType measType, Buffer measBuff, bool useTimer, TaskBarrier taskBarrier) : base(m, c, potE, measType, taskBarrier)
        {
            if (measBuff == null) //Real device measurement -> use the conn.measBuff
                _measBuff = Conn.GetBuffer();
            else //Offline measurement e.g. restore session... -> use the measBuff param
                _measBuff = measBuff;
        }

        /// <summary>The async part of setting up a measurement (see RunMeasurementTaskAsync).</summary>
        internal virtual Task InitializeAsync() => RunMeasurementTaskAsync();

        /// <summary>
        /// Does the same setup as the synchronous constructor, but awaits the serial, attaches the
        /// async pretreatment-limit handler, and calls InitScan with isAsync true so that a
        /// charge-limit stop is written under the connection semaphore.
        /// </summary>
        internal override async Task RunMeasurementTaskAsync()
        {
            deviceUsedType = Conn.DeviceType;
            DeviceSerial serial = await Conn.GetDeviceSerialAsync();
            deviceSerial = serial == null ? "" : serial.ToString();
            deviceFirmware = GetDeviceFW();

            if (Method.MuxMethod == MuxMethod.Sequentially)
                LastMuxChannel = Method.GetNextSelectedMuxChannel(LastMuxChannel);

            if (Method.UsePretLimitMaxValue || Method.UsePretLimitMinValue)
                Conn.ReceiveStatusAsync += ReceiveStatusPretLimitEventHandlerAsync;

            TimeData = new DataArrayTime("Time")
            {
                IntervalTime = Method.GetIntervalTime(Conn.Capabilities)
            };
            DataSet.AddDataArray(TimeData);

            InitScan(0, string.Empty, true);
        }
        #endregion
        #endregion

        /// <summary>
        /// Registers one extra-value array under its mask key, adds it to the data set and plots it
        /// as a live curve. The curve title joins the method's short string, the array description
        /// and optional channel and scan titles. The x array is normally the latest array of the
        /// method's default x-axis type. BipotWE on a potential x-axis is a special case, handled
        /// by the first two branches.
        /// </summary>
        private void CreateMeasLiveAndFinalCurve(ExtraValueMask key, DataArray data)
        {
            // Indexer assignment replaces any entry for the same key, so a later scan overwrites
            // the previous scan's array instead of throwing on a duplicate.
            ExtraValueData[key] = data;
            DataSet.AddDataArray(data);

            string seriesname = string.Empty;
            if (Method.MuxMethod == MuxMethod.Sequentially) seriesname = CalnoRen.Plottables.Curve.GetTitleForChannel(LastMuxChannel);

            // Example: sequential mux with nScans 2 gives the channel title, then " - ", then the
            // scan title. Without mux only the scan title is used. With nScans 1 and no mux the
            // name stays empty, and the live title then ends in " - ".
            if (Method.nScans > 1) seriesname += string.IsNullOrEmpty(seriesname) ? CalnoRen.Plottables.Curve.GetTitleForScan(_iScan) : " - " + CalnoRen.Plottables.Curve.GetTitleForScan(_iScan);

            string liveseriesname = Method.ToShortString() + " - " + data.Description + " - " + seriesname;

            CalnoRen.Plottables.Curve curve = null;
            // BipotWE on a potential axis is plotted against time unless the bipot mode is offset
            // or the configured bipot x-type is Potential; those two cases fall into the next
            // branch.
            if (Method.DefaultXAxis == DataArrayType.Potential && key == ExtraValueMask.BipotWE && Method.BipotModePS != Method.EnumCalnoRenBipotMode.offset && Method.DefaultXArrayTypeBipotPotential != DataArrayType.Potential)
            {
                curve = AddCurve(new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(DataArrayType.Time), data, liveseriesname));
            }
            else if (Method.DefaultXAxis == DataArrayType.Potential && key == ExtraValueMask.BipotWE && (Method.BipotModePS == Method.EnumCalnoRenBipotMode.offset || Method.DefaultXArrayTypeBipotPotential == DataArrayType.Potential))
            {
                // The BipotPotential array is stored in ExtraValueData under its own key. Only
                // when the bipot x-type is BipotPotential does the curve use it as x; otherwise
                // the curve uses the default x-axis.
                var s = new DataArrayPotentials("BipotPotential", DataArrayType.BipotPotential);
                ExtraValueData[ExtraValueMask.BipotPotential] = s;
                if (Method.DefaultXArrayTypeBipotPotential == DataArrayType.BipotPotential)
                {
                    curve = AddCurve(new CalnoRen.Plottables.Curve(s, data, liveseriesname));
                }
                else
                {
                    curve = AddCurve(new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), data, liveseriesname));
                }
            }
            else
            {
                curve = AddCurve(new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), data, liveseriesname));
            }

            // Stored by key so that MeasurementEnded can smooth and finish this curve and so that
            // InitScan can set its mux channel and OCP value.
            LiveCurvesExtra[key] = curve;
        }

        /// <summary>
        /// Resets data and curves for a new scan. It finishes the previous live curves, removes all
        /// non-time arrays, then creates a potential array, a current array, an optional charge
        /// array and a main curve for each alternating mux channel, or once in the other modes.
        /// Extra-value arrays then follow from the method's mask. For iScan above 0, each curve
        /// gets the reference value as its OCP. isAsync only decides which charge-limit handler is
        /// attached.
        /// </summary>
        protected virtual void InitScan(int iScan, string baseName, bool isAsync)
        {
            _iScan = iScan;
            foreach(var curve in LiveCurves)
                curve.Finish(true);
            // ToList takes a snapshot of the matching arrays before any removal, so the removals
            // do not act on the sequence being enumerated.
            foreach (var array in DataSet.GetDataArrays().Where(a => a.ArrayType != (int)DataArrayType.Time).ToList()) DataSet.Remove(array);
            PotentialData.Clear();
            CurrentData.Clear();
            LiveCurves.Clear();
            // Example: alternating mux with MaxMuxChannelSelected 4 yields four array pairs and
            // four curves indexed 0 to 3; None or Sequentially yields one of each.
            int totalmuxchannels = Method.MuxMethod == MuxMethod.Alternatingly ? Method.MaxMuxChannelSelected : 1;

            for (int c = 0; c < totalmuxchannels; c++)
            {
                String liveseriesname = Method.ToShortString() + " - Current vs Time";
                String livexyseriesnameC = Method.ToShortString() + " - Current vs Potential";
                String livexyseriesnameP = Method.ToShortString() + " - Potential vs Time";
                string seriesname = string.Empty;
                if (Method.nScans > 1)
                {
                    seriesname = CalnoRen.Plottables.Curve.GetTitleForScan(iScan);
                    liveseriesname += " - " + CalnoRen.Plottables.Curve.GetTitleForScan(iScan);
                    livexyseriesnameC += " - " + CalnoRen.Plottables.Curve.GetTitleForScan(iScan);
                    livexyseriesnameP += " - " + CalnoRen.Plottables.Curve.GetTitleForScan(iScan);
                }
                if (Method.MuxMethod == MuxMethod.Alternatingly)
                {
                    seriesname = CalnoRen.Plottables.Curve.GetTitleForChannel(c);
                    liveseriesname += " - " + CalnoRen.Plottables.Curve.GetTitleForChannel(c);
                    livexyseriesnameC += " - " +  CalnoRen.Plottables.Curve.GetTitleForChannel(c);
                    livexyseriesnameP += " - " + CalnoRen.Plottables.Curve.GetTitleForChannel(c);
                }
                // Runs after the alternating block and also whenever LastMuxChannel is above 0. In
                // either case, seriesname and all three titles end with the title of
                // LastMuxChannel.
                if (Method.MuxMethod == MuxMethod.Sequentially || LastMuxChannel > 0)
                {
                    seriesname = CalnoRen.Plottables.Curve.GetTitleForChannel(LastMuxChannel);
                    liveseriesname += " - " + CalnoRen.Plottables.Curve.GetTitleForChannel(LastMuxChannel);
                    livexyseriesnameC += " - " +  CalnoRen.Plottables.Curve.GetTitleForChannel(LastMuxChannel);
                    livexyseriesnameP += " - " + CalnoRen.Plottables.Curve.GetTitleForChannel(LastMuxChannel);
                }

                // The id is the lower-cased series name with every " - " separator removed. An
                // empty series name makes the arrays use the plain names Potential and Current
                // instead.
                var liveseriesnameId = seriesname.ToLower().Replace(" - ", "");
                DataArrayPotentials dataPotential = string.IsNullOrEmpty(seriesname) ? new DataArrayPotentials("Potential", DataArrayType.Potential) : new DataArrayPotentials(liveseriesnameId, DataArrayType.Potential);
                DataArrayCurrents dataCurrent = string.IsNullOrEmpty(seriesname) ? new DataArrayCurrents("Current", DataArrayType.Current) : new DataArrayCurrents(liveseriesnameId, DataArrayType.Current);
                PotentialData.Add(dataPotential);
                DataSet.AddDataArray(dataPotential);
                CurrentData.Add(dataCurrent);
                DataSet.AddDataArray(dataCurrent);
                
                // Charge is derived from the last time array and this channel's current array. The
                // limit handler is attached only if the method implements IChargeLimits and at
                // least one limit is enabled.
                if (Method.CreateChargeArray())
                {
                    DataArrayCharge _dataCharge = string.IsNullOrEmpty(liveseriesnameId) ? new DataArrayCharge(DataSet.GetLastTimeDataArray(), dataCurrent, "Charge") : new DataArrayCharge(DataSet.GetLastTimeDataArray(), dataCurrent, liveseriesnameId);

                    chargelimitsmethod = Method as IChargeLimits;

                    if (chargelimitsmethod != null && (chargelimitsmethod.UseChargeLimitMax || chargelimitsmethod.UseChargeLimitMin))
                    {
                        if (isAsync)
                        {
                            // Async handler as a lambda. It holds the connection semaphore around
                            // the stop write, as the other async writers in this class do, and the
                            // event's raiser does not wait for that write.
                            _dataCharge.NewDataAdded += async (a, b) =>
                            {
                                var charge = a as DataArrayCharge;
                                _lastChargeValue = charge.Last().Value;
                                // A stop is sent when the maximum is enabled and exceeded, or the
                                // minimum is enabled and undercut. Example: with only
                                // ChargeLimitMax 0.5 enabled, a value of 0.6 sends CMD_STOP and
                                // 0.4 does nothing; the check repeats on every new point.
                                if ((chargelimitsmethod.UseChargeLimitMax && _lastChargeValue > chargelimitsmethod.ChargeLimitMax) || (chargelimitsmethod.UseChargeLimitMin && _lastChargeValue < chargelimitsmethod.ChargeLimitMin))
                                {
                                    await Conn.Semaphore.WaitAsync();
                                    try
                                    {
                                        await Conn.WriteMessageAsync(CMD_STOP);
                                    }
                                    finally
                                    {
                                        Conn.Semaphore.Release();
                                    }
                                }
                            };
                        }
                        else
                        {
                            _dataCharge.NewDataAdded += ChargeEventHandler;
                        }
                        
                    }

                    DataSet.AddDataArray(_dataCharge);
                }

                CalnoRen.Plottables.Curve _curveThree;
                // Chooses the main curve. A constant-mode potential method on a non-main WE plots
                // this channel's current against time. Other non-galvanostatic methods plot
                // current against the default x-axis for scan methods, or the latest default-x and
                // default-y arrays otherwise. Galvanostatic methods plot this channel's potential.
                if (Method is PotentialMethod && Method.IsMainWE == false && Method.PolyStatMode == PolyEmStatMethodEx.enumEMode.constant)
                {
                    _curveThree = new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(DataArrayType.Time), CurrentData[c], liveseriesname);
                }
                else if (!Method.MethodIsGalvanostatic)
                {
                    if (Method is ScanMethod)
                        _curveThree = new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), CurrentData[c], livexyseriesnameC);
                    else
                        _curveThree = new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), DataSet.GetLastOfType(Method.DefaultYAxis), liveseriesname);
                }
                else
                {
                    if (Method is ScanMethod)
                        _curveThree = new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), PotentialData[c], livexyseriesnameP);
                    else
                        _curveThree = new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), PotentialData[c], liveseriesname);
                }

                // MuxChannel keeps its initial value without mux, becomes LastMuxChannel in
                // sequential mode and the loop index in alternating mode.
                _curveThree.MuxChannel = Method.MuxMethod == MuxMethod.None ? _curveThree.MuxChannel : (Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : c);

                AddCurve(_curveThree);

                LiveCurves.Add(_curveThree);
            }

            // The mask is a set of flags, and each test below is independent, so several extra
            // arrays can be created in one scan.
            if (Method.ExtraValueMsk != ExtraValueMask.None)
            {
                if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary)
                {
                    // Aux input is added only when the device supports an auxiliary input; the
                    // array takes its name and unit from the connection's selected aux input.
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.AuxInput, new DataArray(Conn.AuxInputSelected.ToString(), Conn.AuxInputSelected.Unit, DataArrayType.AuxInput));
                }

                if ((Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                {
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.BipotWE, new DataArrayCurrents("BipotCurrent", DataArrayType.BipotCurrent));
                }

                // When the device cannot send several extra values and the mask is exactly
                // IForwardReverse, both reverse and forward arrays are created; otherwise the
                // reverse and forward flags are tested separately.
                if (!Conn.Capabilities.SupportsMultipleExtraValues && Method.ExtraValueMsk == ExtraValueMask.IForwardReverse)
                {
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.Reverse, new DataArrayCurrents("ReverseCurrent", DataArrayType.ReverseCurrent));
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.Forward, new DataArrayCurrents("ForwardCurrent", DataArrayType.ForwardCurrent));
                }
                else
                {
                    if ((Method.ExtraValueMsk & ExtraValueMask.Reverse) == ExtraValueMask.Reverse)
                    {
                        CreateMeasLiveAndFinalCurve(ExtraValueMask.Reverse, new DataArrayCurrents("ReverseCurrent", DataArrayType.ReverseCurrent));
                    }
                    if ((Method.ExtraValueMsk & ExtraValueMask.Forward) == ExtraValueMask.Forward)
                    {
                        CreateMeasLiveAndFinalCurve(ExtraValueMask.Forward, new DataArrayCurrents("ForwardCurrent", DataArrayType.ForwardCurrent));
                    }
                }

                if ((Method.ExtraValueMsk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
                {
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.CEPotential, new DataArrayPotentials("CE Potential", DataArrayType.CEPotential));
                }
                if ((Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
                {
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.PotentialExtraRE, new DataArrayPotentials("PotentialExtraRE", DataArrayType.PotentialExtraRE));
                }
                if ((Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
                {
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.CurrentExtraWE, new DataArrayCurrents("CurrentExtraWE", DataArrayType.CurrentExtraWE));
                }
                if ((Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent)
                {
                    CreateMeasLiveAndFinalCurve(ExtraValueMask.DCcurrent, new DataArrayCurrents("DCcurrent", DataArrayType.DCCurrent));
                }
                foreach(var curve in LiveCurvesExtra.Values)
                {
                    // Extra curves take the sequential channel; in other mux modes their
                    // MuxChannel is left as it was.
                    curve.MuxChannel = Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : curve.MuxChannel;
                }    
            }

            // Later scans already have a reference value, so it is applied to the new main and
            // extra curves as their OCP; scan 0 skips this step.
            if (iScan > 0)
            {
                foreach (var curve in LiveCurves)
                {
                    curve.SetOcpValue(GetReferenceValue());
                }
                foreach (var curve in LiveCurvesExtra.Values)
                {
                    curve.SetOcpValue(GetReferenceValue());
                }
            }
        }

        /// <summary>
        /// Synchronous charge-limit handler with the same limit rule as the async lambda in
        /// InitScan. It also stops checking once Aborted is set, and it writes the stop without
        /// taking the semaphore.
        /// </summary>
        private void ChargeEventHandler(object sender, ArrayDataAddedEventArgs e)
        {
            var charge = sender as DataArrayCharge;
            _lastChargeValue = charge.Last().Value;

            if ((!Aborted && chargelimitsmethod.UseChargeLimitMax && _lastChargeValue > chargelimitsmethod.ChargeLimitMax) || (!Aborted && chargelimitsmethod.UseChargeLimitMin && _lastChargeValue < chargelimitsmethod.ChargeLimitMin))
                Conn.WriteMessage(CMD_STOP);
        }

        /// <summary>
        /// Is true if measurement is offline (i.e. does not involve device communication).
        /// </summary>
        public bool IsOffline => _measBuff is OfflineBuffer;

        private void ReceiveStatusPretLimitEventHandler(object sender, StatusEventArgs e)
        {
            // Limit checks start only from the third status event, because statusEventCount is 0 and 1 on the
            // first two calls. A reading above an enabled maximum, or below an enabled minimum,
            // then ends pretreatment.
            if (statusEventCount > 1 && ((Method.UsePretLimitMaxValue && e.GetStatus().CurrentReading.Value > Method.PretLimitMaxValue) || (Method.UsePretLimitMinValue && e.GetStatus().CurrentReading.Value < Method.PretLimitMinValue)))
            {
                // The skip goes out three times in a row; each call also shortens the ETA and
                // advances the phase through UpdateStageEtaAfterSkip. The handler then
                // unsubscribes itself, so the limit fires once.
                SkipPretreatment();
                SkipPretreatment();
                SkipPretreatment();
                Conn.ReceiveStatus -= ReceiveStatusPretLimitEventHandler;
            }
            statusEventCount++; // hack to wait for status 1, index 2 to avoid reading charge which is invalid in the initial status.
        }

        private async Task ReceiveStatusPretLimitEventHandlerAsync(object sender, StatusEventArgs e)
        {
            // Same rule as the sync handler. The statusEventCount counter is shared, so only one of the two
            // handlers should be subscribed for a given run.
            if (statusEventCount > 1 && ((Method.UsePretLimitMaxValue && e.GetStatus().CurrentReading.Value > Method.PretLimitMaxValue) || (Method.UsePretLimitMinValue && e.GetStatus().CurrentReading.Value < Method.PretLimitMinValue)))
            {
                // Each skip is awaited before the next one, and then the async handler
                // unsubscribes itself.
                await SkipPretreatmentAsync();
                await SkipPretreatmentAsync();
                await SkipPretreatmentAsync();
                Conn.ReceiveStatusAsync -= ReceiveStatusPretLimitEventHandlerAsync;
            }
            statusEventCount++; // hack to wait for status 1, index 2 to avoid reading charge which is invalid in the initial status.
        }

        /// <summary>
        /// Indicates whether the device supports reverse. Does not imply whether, on response to reverse, the measurement is not aborted.
        /// </summary>
        public override bool ReverseSupported
        {
            get
            {
                // Only square wave, and only on devices whose type is not CalnoRen.
                bool supported = this.Method is SquareWave && Conn.DeviceType != enumDeviceType.CalnoRen;
                return supported;
            }
        }

        /// <summary>
        /// Classifies a raw reading by fixed bounds. Example: 500 or 65001 gives Overload, 32000
        /// gives Underload, and 20000 gives OK. The bounds 536, 65000, 31500 and 34000 themselves
        /// count as OK.
        /// </summary>
        protected ReadingStatus GetStatusFast(int value)
        {
            ReadingStatus current_status;
            if (value < 536 || value > 65000) //3.78 uA - 4.1 mA
                current_status = ReadingStatus.Overload;
            else if (value > 31500 && value < 34000) //-3.78 uA - -4.1 mA
                current_status = ReadingStatus.Underload;
            else
                current_status = ReadingStatus.OK;

            return current_status;
        }

        #region Wait for char
        /// <summary>
        /// Looks for a command character at the head of the buffer. Each pass refills the buffer
        /// and checks its first character. An empty buffer returns false, and '*' finishes the
        /// measurement and returns false. Otherwise, while the head differs from cmd, the
        /// connection tries to consume a message from the buffer, and the loop ends when it cannot.
        /// The character is left in the buffer, so the caller must pop it.
        /// </summary>
        protected bool WaitForChar(char cmd)
        {
            int waitChar;

            do
            {
                _measBuff.FillBuffer();
                string s = _measBuff.ToString();

                waitChar = s.Length > 0 ? s[0] : -1;

                if (waitChar == -1)
                {
                    return false;
                }

                if (waitChar == '*')
                {
                    FinishMeasurement();
                    return false;
                }
            } while (waitChar != cmd && Conn.TryProcessMessage(_measBuff));

            // Peek reads the head without removing it; ProcessData pops the 'M' itself after a
            // true result.
            return _measBuff.Peek() == cmd ? true : false;
        }

        /// <summary>
        /// Async twin of WaitForChar, with the same loop, exits and result.
        /// </summary>
        protected async Task<bool> WaitForCharAsync(char cmd)
        {
            int waitChar;

            do
            {
                await _measBuff.FillBufferAsync();
                string s = _measBuff.ToString();

                waitChar = s.Length > 0 ? s[0] : -1;

                if (waitChar == -1)
                {
                    return false;
                }

                if (waitChar == '*')
                {
                    await FinishMeasurementAsync();
                    return false;
                }
            } while (waitChar != cmd && await Conn.TryProcessMessageAsync(_measBuff));

            return await _measBuff.PeekAsync() == cmd ? true : false;
        }
        #endregion
        /// <summary>
        /// Aborts the measurement.
        /// </summary>
        public override void Abort()
        {
            // Offline runs only set the flag, since no device command is needed.
            if (IsOffline)
            {
                Aborted = true;
            }
            else if (!Aborted)
            {
                // While an OCP pre-measurement runs or is held, the abort goes to it and Aborted
                // stays false. The OCP end handlers end the measurement when the result reports
                // IsAborted.
                if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
                {
                    VsOCP.Abort();
                    return;
                }
                //the "Holding..." string cannot be received while the Measurement has not started
                if (_onHold)
                    Conn.WriteMessage(CMD_HOLD);

                // A held measurement is first resumed with the hold toggle and then stopped.
                // Aborted is set last, so a second Abort call sends nothing.
                Conn.WriteMessage(CMD_STOP);
                Aborted = true;
            }
        }

        /// <summary>
        /// Async twin of Abort, with the same order of commands and the same flag handling.
        /// </summary>
        public override async Task AbortAsync()
        {
            if (IsOffline)
            {
                Aborted = true;
            }
            else if (!Aborted)
            {
                if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
                {
                    await VsOCP.AbortAsync();
                    return;
                }

                //the "Holding..." string cannot be received while the Measurement has not started
                if (_onHold)
                    await Conn.WriteMessageAsync(CMD_HOLD);

                await Conn.WriteMessageAsync(CMD_STOP);
                Aborted = true;
            }
        }
        /// <summary>
        /// Time spent on hold so far, measured from _holdStart's time of day to the current time of
        /// day.
        /// </summary>
        protected TimeSpan CurrentHoldOverhead()
        {
            DateTime now = DateTime.Now;
            TimeSpan ts = now.TimeOfDay;
            return ts.Subtract(_holdStart.TimeOfDay);
        }

        public override bool OnHold
        {
            get
            {
                return _onHold;
            }
        }
        #region Hold
        /// <summary>
        /// Pauses or resumes the run; it throws NotSupportedException offline and goes to the OCP
        /// run while one is active. When a hold starts, its time is recorded; when it ends, its
        /// length is added to _eta. Example: _eta 10:05, held from 10:00 to 10:02, so _eta becomes
        /// 10:07. The same command is sent in both directions.
        /// </summary>
        public override void ToggleHold()
        {
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");

            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
            {
                VsOCP.ToggleHold();
                return;
            }

            _onHold = !_onHold;

            if (_onHold)
            {
                _holdStart = DateTime.Now;
            }
            else
            {
                _eta = _eta.Add(CurrentHoldOverhead());
            }

            Conn.WriteMessage(CMD_HOLD);
        }

        /// <summary>
        /// Async twin of ToggleHold, with the same ETA bookkeeping and the same hold command.
        /// </summary>
        public override async Task ToggleHoldAsync()
        {
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");

            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
            {
                await VsOCP.ToggleHoldAsync();
                return;
            }

            _onHold = !_onHold;

            if (_onHold)
            {
                _holdStart = DateTime.Now;
            }
            else
            {
                _eta = _eta.Add(CurrentHoldOverhead());
            }

            await Conn.WriteMessageAsync(CMD_HOLD);
        }

        /// <summary>
        /// Hold is offered only when the last method sent reports that data is streamed during the
        /// measurement; this is false until StartMeasurement or StartStage has sent a method.
        /// </summary>
        public override bool SupportsHold()
        {
            return SendDataDuringMeasurement;
        }
        #endregion
        #region Reverse (SquareWave)

        /// <summary>
        /// Sends the reverse command if reverse is supported (<see cref="ReverseSupported"/>). Does not imply whether, on response to reverse, the measurement is not aborted.
        /// </summary>
        public virtual void Reverse()
        {
            // Offline runs throw. The command is sent without checking ReverseSupported, so
            // callers check that first.
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");

            Conn.WriteMessage(CMD_REVERSE);
        }

        /// <summary>
        /// Sends the reverse command asynchronously if reverse is supported (<see cref="ReverseSupported"/>). Does not imply whether, on response to reverse, the measurement is not aborted.
        /// </summary>
        public virtual async Task ReverseAsync()
        {
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");

            await Conn.WriteMessageAsync(CMD_REVERSE);
        }
        #endregion
        #region ProcessData

        /// <summary>
        /// Parses measurement data from _measBuff. ProcessData calls it on each call once
        /// PretreatmentDone is true.
        /// </summary>
        protected abstract bool TryProcessData();

        /// <summary>
        /// The default async parser consumes nothing and returns false; async runs need an override
        /// to handle any data.
        /// </summary>
        protected virtual async Task<bool> TryProcessDataAsync()
        {
            return false;
        }

        /// <summary>
        /// One step of a two-state loop. Before pretreatment is done, it announces pretreatment
        /// once, then waits for the 'M' marker, pops it and raises MeasuringStarted; offline runs
        /// skip the wait. After that, each call goes to TryProcessData. If WaitForChar returns
        /// false, the state stays the same and the next call waits again.
        /// </summary>
        public override void ProcessData()
        {
            if (!PretreatmentDone)
            {
                if (!_pretreatmentAnnounced)
                {
                    PretreatmentStarted();
                    _pretreatmentAnnounced = true;
                }

                if (IsOffline)
                {
                    PretreatmentDone = true;
                    MeasuringStarted();
                }
                else if (WaitForChar('M'))
                {
                    _measBuff.Pop(1);

                    PretreatmentDone = true;

                    MeasuringStarted();
                }
            }
            else
            {
                TryProcessData();
            }
        }

        /// <summary>
        /// Async twin of ProcessData, with the same two states and the same 'M' handling.
        /// </summary>
        public override async Task ProcessDataAsync()
        {
            if (!PretreatmentDone)
            {
                if (!_pretreatmentAnnounced)
                {
                    await PretreatmentStartedAsync();
                    _pretreatmentAnnounced = true;
                }

                if (IsOffline)
                {
                    PretreatmentDone = true;
                    await MeasuringStartedAsync();
                }
                else if (await WaitForCharAsync('M'))
                {
                    await _measBuff.PopAsync(1);

                    PretreatmentDone = true;

                    await MeasuringStartedAsync();
                }
            }
            else
            {
                await TryProcessDataAsync();
            }
        }

        /// <summary>
        /// Turns the status aux field into a reading. AC voltammetry and the Reverse or
        /// IForwardReverse masks read it as a current scaled by the status current-range factor.
        /// BipotWE uses the corrected bipot current times the method's bipot range factor. AuxInput
        /// and CEPotential convert it through the selected aux input. The switch matches the whole
        /// mask value, so any other value, including combined flags, throws
        /// InvalidOperationException.
        /// </summary>
        internal IDataValue GetDataValueFromStatus(Status status)
        {
            if (Method is ACVoltammetry)
            {
                var reading = new CurrentReading
                {
                    Value = Conn.Capabilities.ADCCurrent.FromRaw(status.AuxInput, true) * status.CurrentReading.CurrentRange.Factor,
                    CurrentRange = status.CurrentReading.CurrentRange
                };
                // The status is classified from ValueInRange, not from the scaled Value.
                reading.ReadingStatus = Conn.GetCurrentStatus(reading.ValueInRange);
                return reading;
            }
            else
            { // extravaluemasks
                switch (Method.ExtraValueMsk) //techniques -> SetLiveSession
                {
                    case ExtraValueMask.BipotWE:
                    {
                        return new CurrentReading(status.GetCorrectedBiPotCurrent() * Method.BiPotCR.Factor, Method.BiPotCR, Conn.GetCurrentStatus(status.GetCorrectedBiPotCurrent() * Method.BiPotCR.Factor));
                    }
                    case ExtraValueMask.Reverse:
                    case ExtraValueMask.IForwardReverse:
                    {
                        var reading = new CurrentReading
                        {
                            Value = Conn.Capabilities.ADCCurrent.FromRaw(status.AuxInput, true) * status.CurrentReading.CurrentRange.Factor,
                            CurrentRange = status.CurrentReading.CurrentRange
                        };
                        reading.ReadingStatus = Conn.GetCurrentStatus(reading.ValueInRange);
                        return reading;
                    }
                    case ExtraValueMask.AuxInput:
                    case ExtraValueMask.CEPotential:
                    {
                        return new GenericValue(Conn.AuxInputSelected.ConvertAuxValue(Conn.Capabilities.ADCAuxiliary.FromRaw(status.AuxInput, true)));
                    }
                    default: throw new InvalidOperationException("ExtraValueMask not recognized.");
                }
            }
        }

        #endregion
        #region Measure
        internal virtual void UpdateEstimatedEndTime()
        {
            // The maximum estimate is used when positive, otherwise the minimum, truncated to
            // whole seconds. Example: a maximum of 90.7 becomes 90, so _eta is now plus 1 min 30
            // s. A cast result of int.MinValue is treated as 0.
            int estimatedtime = (int)(Method.GetMaximumEstimatedMeasurementDuration(Conn.Capabilities, false) > 0 ? Method.GetMaximumEstimatedMeasurementDuration(Conn.Capabilities, false) : Method.GetMinimumEstimatedMeasurementDuration(Conn.Capabilities));
            if (estimatedtime == int.MinValue) estimatedtime = 0;

            var timespan = new TimeSpan(0, 0, estimatedtime);

            _eta = DateTime.Now.Add(timespan);
            // The phase is reset to None and then advanced to the first pretreatment stage that
            // has a positive duration.
            Phase = EnumPhase.None;
            AdvancePhase();
        }
        /// <summary>
        /// Moves Phase to the next stage with a positive duration and sets nextStageEta to the time
        /// of day it ends. The order is conditioning, deposition, equilibration, and conditioning
        /// is chosen only from None. Example: conditioning 0, deposition 30 and phase None give
        /// Depositing, ending at now plus 30 s. If no branch matches, Phase stays and nextStageEta
        /// is now. Fractional seconds are dropped.
        /// </summary>
        private void AdvancePhase()
        {
            float seconds = 0;
            if (Method.ConditioningTime > 0 && Phase == EnumPhase.None)
            {
                Phase = EnumPhase.Conditioning;
                seconds = Method.ConditioningTime;
            }

            else if (Method.DepositionTime > 0 && Phase < EnumPhase.Depositing)
            {
                Phase = EnumPhase.Depositing;
                seconds = Method.DepositionTime;
            }

            else if (Method.EquilibrationTime > 0 && Phase < EnumPhase.Equilibrating)
            {
                Phase = EnumPhase.Equilibrating;
                seconds = Method.EquilibrationTime;
            }
            
            nextStageEta = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 0, (int)seconds));
        }

        /// <summary>
        /// After a skip, the unused rest of the current stage is taken off the overall ETA.
        /// Example: the stage ends at 10:00:30 and is skipped at 10:00:10, so _eta moves 20 s
        /// earlier; the next stage is then chosen.
        /// </summary>
        private void UpdateStageEtaAfterSkip()
        {
            var now = DateTime.Now;
            _eta = _eta.Subtract(nextStageEta.Subtract(now.TimeOfDay));
            AdvancePhase();
        }

        /// <summary>
        /// While held, the ETA is pushed back by the hold time so far, so the remaining time does
        /// not fall during a pause. Otherwise it is _eta minus now, or zero if _eta was never set,
        /// and it turns negative once _eta has passed.
        /// </summary>
        public override TimeSpan RemainingTime
        {
            get
            {
                TimeSpan remaining;
                if (_onHold)
                {
                    DateTime dt = _eta.Add(CurrentHoldOverhead());
                    remaining = dt.Subtract(DateTime.Now);
                }
                else
                {
                    remaining = _eta > DateTime.MinValue ? _eta.Subtract(DateTime.Now) : new TimeSpan(0);
                }
                return remaining;
            }
        }
        /// <summary>
        /// Skips the current stage of measurement.
        /// </summary>
        public override void SkipPretreatment()
        {
            // Offline runs throw. During an OCP run the skip goes to that run and the ETA is left
            // unchanged; otherwise the skip command is sent and the stage remainder is taken off
            // the ETA.
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");

            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
            {
                VsOCP.SkipPhase();
                return;
            }

            Conn.WriteMessage(CMD_SKIP);
            UpdateStageEtaAfterSkip();
        }

        /// <summary>
        /// Skips the current stage of measurement asynchronously.
        /// </summary>
        public override async Task SkipPretreatmentAsync()
        {
            // Async twin of SkipPretreatment, with the same routing and the same ETA update.
            if (IsOffline)
                throw new NotSupportedException("Measurement is offline.");

            if (VsOCP != null && (VsOCP.IsRunning || VsOCP.IsOnHold))
            {
                await VsOCP.SkipPhaseAsync();
                return;
            }

            await Conn.WriteMessageAsync(CMD_SKIP);
            UpdateStageEtaAfterSkip();
        }
        
        /// <summary>
        /// Starts a sequential mux channel on the device. It selects the channel, then either
        /// starts a new OCP run, whose end handler resends the method, or waits for the device's
        /// 'M' response. The pretreatment flags are reset in every case, so ProcessData announces
        /// and waits for pretreatment again.
        /// </summary>
        protected internal void MeasureOnMuxChannel(int channel)
        {
            if (!IsOffline)
            {
                Conn.SetMuxChannel(channel);
                if (Method.IsVersusOCP)
                {
                    VsOCP = new MeasureVersusOCP(Method, this, Conn, DefaultMuxChannel, MeasType, null);
                    VsOCP.VersusOCPEnded += MuxChannelVersusOCPEnded;
                    VsOCP.Start();
                }
                else
                    Conn.ReadResponse('M');
            }
            PretreatmentDone = false;
            _pretreatmentAnnounced = false;
        }

        /// <summary>
        /// Runs inside Conn.Run. It stores the OCP as the reference value and applies it to the
        /// curves of the current channel. If the OCP run completed and may proceed, the start
        /// potential is chosen and the method hex resent; otherwise the measurement ends. The OCP
        /// object is disposed and cleared in both cases.
        /// </summary>
        private void MuxChannelVersusOCPEnded(object sender, VersusOCPResult vsOCPResult)
        {
            Conn.Run(() =>
            {
                SetReferenceValue(vsOCPResult.OCP);

                foreach (CalnoRen.Plottables.Curve curve in this)
                {
                    if (curve.MuxChannel == LastMuxChannel)
                        curve.SetOcpValue(vsOCPResult.OCP);
                }

                if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
                {
                    var _pm = Method as PotentialMethod;
                    // The OCP-relative begin potential is used only for a versus-OCP method whose
                    // indexed parameter 2 is set and whose value is a number; otherwise
                    // BeginPotential is used.
                    if (_pm != null)
                        _currentPotential = Method.IsVersusOCP && Method.OCPUseIndexedPar(2) && !float.IsNaN(_pm.VersusOCPBeginPotential) ? _pm.VersusOCPBeginPotential : _pm.BeginPotential;

                    var hexMethod = Method.ToHex(Conn.Capabilities.HexBlobVersion, Conn.Capabilities);
                    // When the method is saved on the device, the name kept at the first start
                    // replaces the hex's file name, so every channel's method carries that name.
                    if (Method.SaveOnDevice && !string.IsNullOrEmpty(hexMethod.DeviceFileName))
                        hexMethod.OverrideFileName(chronoMuxMethodDeviceFName);

                    Conn.SendCommandReadWord(hexMethod.ToString());
                }
                else
                {
                    OnMeasurementEnded();
                }
                VsOCP.Dispose();
                VsOCP = null;
            });
        }

        /// <summary>
        /// Async twin of MuxChannelVersusOCPEnded; it holds the connection semaphore for its whole
        /// body instead of using Conn.Run.
        /// </summary>
        private async Task MuxChannelVersusOCPEndedAsync(object sender, VersusOCPResult vsOCPResult)
        {
            await Conn.Semaphore.WaitAsync();
            try
            {
                SetReferenceValue(vsOCPResult.OCP);

                foreach (CalnoRen.Plottables.Curve curve in this)
                {
                    if (curve.MuxChannel == LastMuxChannel)
                        curve.SetOcpValue(vsOCPResult.OCP);
                }

                if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
                {
                    var _pm = Method as PotentialMethod;
                    if (_pm != null)
                        _currentPotential = Method.IsVersusOCP && Method.OCPUseIndexedPar(2) && !float.IsNaN(_pm.VersusOCPBeginPotential) ? _pm.VersusOCPBeginPotential : _pm.BeginPotential;

                    var hexMethod = Method.ToHex(Conn.Capabilities.HexBlobVersion, Conn.Capabilities);
                    if (Method.SaveOnDevice && !string.IsNullOrEmpty(hexMethod.DeviceFileName))
                        hexMethod.OverrideFileName(chronoMuxMethodDeviceFName);

                    await Conn.SendCommandReadWordAsync(hexMethod.ToString());
                }
                else
                {
                    await OnMeasurementEndedAsync();
                }
                VsOCP.Dispose();
                VsOCP = null;
            }
            finally
            {
                Conn.Semaphore.Release();
            }
        }

        /// <summary>
        /// End handler for the OCP run started by StartMeasurement. On success it stores the OCP as
        /// the reference value and picks the start potential: indexed parameter 2 for cyclic
        /// voltammetry, parameter 0 for other potential methods. It then calls StartMeasurement
        /// with OCPDetermined true, which skips the OCP branch. Otherwise the measurement ends.
        /// </summary>
        protected void VsOCP_VersusOCPEnded(object sender, VersusOCPResult vsOCPResult)
        {
            Conn.Run(() =>
            {
                if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
                {
                    SetReferenceValue(vsOCPResult.OCP);

                    var _cv = Method as CyclicVoltammetry;
                    if (_cv != null)
                    {
                        _currentPotential = Method.IsVersusOCP && Method.OCPUseIndexedPar(2) && !float.IsNaN(_cv.VersusOCPBeginPotential) ? _cv.VersusOCPBeginPotential : _cv.BeginPotential;
                    }
                    else
                    {
                        var _pm = Method as PotentialMethod;
                        if (_pm != null)
                            _currentPotential = Method.IsVersusOCP && Method.OCPUseIndexedPar(0) && !float.IsNaN(_pm.VersusOCPBeginPotential) ? _pm.VersusOCPBeginPotential : _pm.BeginPotential;
                    }
                    StartMeasurement(true, true); //OCPDetermined = TRUE!
                }
                else
                {
                    OnMeasurementEnded();
                }
                VsOCP.Dispose();
                VsOCP = null;
            });
        }

        /// <summary>
        /// Async twin of VsOCP_VersusOCPEnded; it is awaited directly rather than run through
        /// Conn.Run.
        /// </summary>
        protected async Task VsOCP_VersusOCPEndedAsync(object sender, VersusOCPResult vsOCPResult)
        {
            if (!vsOCPResult.IsAborted && vsOCPResult.ProceedWithMeasurement)
            {
                SetReferenceValue(vsOCPResult.OCP);

                var _cv = Method as CyclicVoltammetry;
                if (_cv != null)
                {
                    _currentPotential = Method.IsVersusOCP && Method.OCPUseIndexedPar(2) && !float.IsNaN(_cv.VersusOCPBeginPotential) ? _cv.VersusOCPBeginPotential : _cv.BeginPotential;
                }
                else
                {
                    var _pm = Method as PotentialMethod;
                    if (_pm != null)
                        _currentPotential = Method.IsVersusOCP && Method.OCPUseIndexedPar(0) && !float.IsNaN(_pm.VersusOCPBeginPotential) ? _pm.VersusOCPBeginPotential : _pm.BeginPotential;
                }
                await StartMeasurementAsync(true, true); //OCPDetermined = TRUE!
            }
            else
            {
                await OnMeasurementEndedAsync();
            }
            VsOCP.Dispose();
            VsOCP = null;
        }

        /// <summary>
        /// Async twin of MeasureOnMuxChannel, with the same channel selection and flag reset.
        /// </summary>
        protected internal async Task MeasureOnMuxChannelAsync(int channel)
        {
            if (!IsOffline)
            {
                await Conn.SetMuxChannelAsync(channel);
                if (Method.IsVersusOCP)
                {
                    VsOCP = new MeasureVersusOCP(Method, this, Conn, DefaultMuxChannel, MeasType, null);
                    VsOCP.VersusOCPEndedAsync += MuxChannelVersusOCPEndedAsync;
                    await VsOCP.StartAsync();
                }
                else
                    await Conn.ReadResponseAsync('M');
            }
            PretreatmentDone = false;
            _pretreatmentAnnounced = false;
        }
        #endregion
        #region Sequencer mode measurement
        /// <summary>
        /// Moves to the next selected channel after one finishes. It returns false when the mode is
        /// not sequential or no channel is left. Otherwise it resets the point count, rebuilds
        /// arrays and curves for scan 0 and, unless the OCP is already known, starts the channel.
        /// LastMuxChannel is updated even when the result is false.
        /// </summary>
        internal bool TryAdvanceMuxChannel(bool OCPDetermined)
        {
            Method m = this.Method;
            LastMuxChannel = m.GetNextSelectedMuxChannel(LastMuxChannel);

            if (m.MuxMethod != MuxMethod.Sequentially || LastMuxChannel == -1)
                return false;

            nPoints = -1;
            InitScan(0, string.Empty, false);
            if (!OCPDetermined)
                MeasureOnMuxChannel(LastMuxChannel);

            return true;
        }
        /// <summary>
        /// Async twin of TryAdvanceMuxChannel; it builds the new scan with isAsync true, so the
        /// async charge handler is attached.
        /// </summary>
        internal async Task<bool> TryAdvanceMuxChannelAsync(bool OCPDetermined)
        {
            Method m = this.Method;
            LastMuxChannel = m.GetNextSelectedMuxChannel(LastMuxChannel);

            if (!(m.MuxMethod == MuxMethod.Sequentially && LastMuxChannel != -1))
                return false;

            nPoints = -1;

            InitScan(0, string.Empty, true);
            if (!OCPDetermined)
                await MeasureOnMuxChannelAsync(LastMuxChannel);

            return true;
        }
        #endregion
        #region OnMeasurementEnded
        /// <summary>
        /// Final processing. Each curve from GetCurveArray and each extra curve has its
        /// current-type y data smoothed when SmoothLevel is above -1, and is then finished with a
        /// hash. The second flag is true for the GetCurveArray curves and false for the extra
        /// curves. The pretreatment handler is detached before the base finishing runs.
        /// </summary>
        protected virtual void MeasurementEnded()
        {
            CalnoRen.Plottables.Curve[] curves_screen = GetCurveArray();

            foreach (CalnoRen.Plottables.Curve c in curves_screen)
            {
                if (Method.SmoothLevel > -1)
                {
                    var list = new List<DataArrayType>()
                    {
                        DataArrayType.Current,
                        DataArrayType.DCCurrent,
                        DataArrayType.ForwardCurrent,
                        DataArrayType.ReverseCurrent,
                        DataArrayType.BipotCurrent
                    };
                    // Only current-type y arrays are smoothed; potential, charge and aux curves
                    // are finished unchanged.
                    if (list.Contains(c.YArrayType))
                        c.Smooth(Method.SmoothLevel);
                }
                c.FinishWithHash(true, true);
            }

            foreach (var c in LiveCurvesExtra.Values)
            {
                if (Method.SmoothLevel > -1)
                {
                    var list = new List<DataArrayType>()
                    {
                        DataArrayType.Current,
                        DataArrayType.DCCurrent,
                        DataArrayType.ForwardCurrent,
                        DataArrayType.ReverseCurrent,
                        DataArrayType.BipotCurrent
                    };
                    if (list.Contains(c.YArrayType))
                        c.Smooth(Method.SmoothLevel);
                }
                c.FinishWithHash(true, false);
            }

            Conn.ReceiveStatus -= ReceiveStatusPretLimitEventHandler;
            FinishMeasurement();
        }

        /// <summary>
        /// Async twin of MeasurementEnded; it detaches the async pretreatment handler instead of
        /// the sync one.
        /// </summary>
        protected virtual async Task MeasurementEndedAsync()
        {
            CalnoRen.Plottables.Curve[] curves_screen = GetCurveArray();

            foreach (CalnoRen.Plottables.Curve c in curves_screen)
            {
                if (Method.SmoothLevel > -1)
                {
                    var list = new List<DataArrayType>()
                    {
                        DataArrayType.Current,
                        DataArrayType.DCCurrent,
                        DataArrayType.ForwardCurrent,
                        DataArrayType.ReverseCurrent,
                        DataArrayType.BipotCurrent
                    };
                    if (list.Contains(c.YArrayType))
                        c.Smooth(Method.SmoothLevel);
                }
                c.FinishWithHash(true, true);
            }

            foreach (var c in LiveCurvesExtra.Values)
            {
                if (Method.SmoothLevel > -1)
                {
                    var list = new List<DataArrayType>()
                    {
                        DataArrayType.Current,
                        DataArrayType.DCCurrent,
                        DataArrayType.ForwardCurrent,
                        DataArrayType.ReverseCurrent,
                        DataArrayType.BipotCurrent
                    };
                    if (list.Contains(c.YArrayType))
                        c.Smooth(Method.SmoothLevel);
                }
                c.FinishWithHash(true, false);
            }

            Conn.ReceiveStatusAsync -= ReceiveStatusPretLimitEventHandlerAsync;
            await FinishMeasurementAsync();
        }
        #endregion

        #region Start
        /// <summary>
        /// Starts with init true and the OCP not yet known, so a versus-OCP method first runs its
        /// OCP measurement.
        /// </summary>
        public override void Start()
        {
            StartMeasurement(true, false);
        }

        /// <summary>
        /// Internal entry point to the protected StartMeasurement.
        /// </summary>
        internal void StartMeasurementSync(bool init, bool OCPDetermined)
        {
            StartMeasurement(init, OCPDetermined);
        }

        /// <summary>
        /// Start order: the OCP run comes first if needed, and its end handler calls back here with
        /// OCPDetermined true. Offline runs throw. The method hex is then built, the serialized
        /// method is written to device storage when storage is supported and a file name is set,
        /// and the hex is sent. The hold flag, ETA and start message follow, and GeneralInit runs
        /// only when init is true.
        /// </summary>
        protected virtual void StartMeasurement(bool init, bool OCPDetermined)
        {
            if (Method.IsVersusOCP && !OCPDetermined)
            {
                VsOCP = new MeasureVersusOCP(this.Method, this, Conn, DefaultMuxChannel, MeasType, null);
                VsOCP.VersusOCPEnded += VsOCP_VersusOCPEnded;
                VsOCP.Start();
                return;
            }

            if (IsOffline)
                throw new NotSupportedException("Device is offline.");

            var hexMethod = Method.ToHex(Conn.Capabilities.HexBlobVersion, Conn.Capabilities);

            if (Conn.Capabilities.SupportsStorage && Method.SaveOnDevice && !string.IsNullOrEmpty(hexMethod.DeviceFileName))
            {
                var tw = new System.IO.StringWriter();
                Method.Serialize(tw);
                if (Method.MuxMethod == MuxMethod.Sequentially)
                {
                    chronoMuxMethodDeviceFName = hexMethod.DeviceFileName; //We need to keep the original file name, but then only until all steps are measured
                    Conn.WriteDeviceFile(chronoMuxMethodDeviceFName, tw.ToString());
                }
                else Conn.WriteDeviceFile(hexMethod.DeviceFileName, tw.ToString());
            }

            Conn.SendCommandReadWord(hexMethod.ToString());

            // Copied from the method hex that was sent, so SupportsHold matches it.
            SendDataDuringMeasurement = hexMethod.SendDataDuringMeasurement;

            // The ETA and phase are set only after the method has been sent, so RemainingTime
            // counts from the device start.
            UpdateEstimatedEndTime();

            Conn.RaiseMessage(string.Format("Started measurement on device: {0}", this.Method));
            if (init) //only in battery/dacw (not in impedance etc.) -> inits in the derived class
                GeneralInit();
        }
        public override async Task StartAsync()
        {
            await StartMeasurementAsync(true, false);
        }
        /// <summary>
        /// Internal entry point to the protected StartMeasurementAsync.
        /// </summary>
        internal async Task BeginStartMeasurementAsync(bool init, bool OCPDetermined)
        {
            await StartMeasurementAsync(init, OCPDetermined);
        }

        /// <summary>
        /// Async twin of StartMeasurement, with one added step: a wait on the task barrier before
        /// the method is sent.
        /// </summary>
        protected virtual async Task StartMeasurementAsync(bool init, bool OCPDetermined)
        {
            if (Method.IsVersusOCP && !OCPDetermined)
            {
                VsOCP = new MeasureVersusOCP(this.Method, this, Conn, DefaultMuxChannel, MeasType, null);
                VsOCP.VersusOCPEndedAsync += VsOCP_VersusOCPEndedAsync;
                await VsOCP.StartAsync();
                return;
            }

            if (IsOffline)
                throw new NotSupportedException("Device is offline.");

            var hexMethod = Method.ToHex(Conn.Capabilities.HexBlobVersion, Conn.Capabilities);

            if (Conn.Capabilities.SupportsStorage && Method.SaveOnDevice && !string.IsNullOrEmpty(hexMethod.DeviceFileName))
            {
                var tw = new System.IO.StringWriter();
                Method.Serialize(tw);
                if (Method.MuxMethod == MuxMethod.Sequentially)
                {
                    chronoMuxMethodDeviceFName = hexMethod.DeviceFileName; //We need to keep the original file name, but then only until all steps are measured
                    await Conn.WriteDeviceFileAsync(chronoMuxMethodDeviceFName, tw.ToString());
                }
                else await Conn.WriteDeviceFileAsync(hexMethod.DeviceFileName, tw.ToString());
            }

            // Only init starts wait on the barrier, after the storage write and before sending.
            // The restart from VsOCP_VersusOCPEndedAsync also passes init true, so it waits there
            // too.
            if (init && TaskBarrier != null)
                await TaskBarrier.SignalAwait();

            await Conn.SendCommandReadWordAsync(hexMethod.ToString());

            SendDataDuringMeasurement = hexMethod.SendDataDuringMeasurement;

            UpdateEstimatedEndTime();

            Conn.RaiseMessage(string.Format("Started measurement on device: {0}", this.Method));
            
            if (init) //only in battery/dacw (not in impedance etc.) -> inits in the derived class
                await GeneralInitAsync();
        }
        #endregion
        #region StartStage
        /// <summary>
        /// Starts a measurement stage.
        /// </summary>
        public override void StartStage(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange overrideStartRange = null)
        {
            if(IsOffline)
                throw new NotSupportedException("Device is offline.");

            var hexMethod = Method.ToHex1TechniqueSpecific(Conn.Capabilities);
            Method.ApplyAdvancedTriggering(hexMethod);
            Method.ApplyAnalogSettings(hexMethod);

            if (firstStage || resetCR)
            {
                // For this device type only, the WE Rout field is set to 0.
                if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
                    hexMethod.SetInt8("WE Rout", 0);

                hexMethod.SetCurrentRange("Quickset Minimum Current Range", Method.Ranging.MinimumCurrentRange);
                hexMethod.SetCurrentRange("Quickset Maximum Current Range", Method.Ranging.MaximumCurrentRange);
                hexMethod.SetCurrentRange("Quickset Starting Current Range", overrideStartRange ?? Method.Ranging.StartCurrentRange);

                if (hexMethod.Capabilities.SupportedPotentialRanges.Count > 1)
                {
                    // Each potential range is converted to the device gain setting and stored as
                    // one byte.
                    hexMethod.SetInt8("Quickset Start Potential Range", (byte)hexMethod.Capabilities.PotentialRangeToGainSetting(Method.RangingPotential.StartPotentialRange.PR));
                    hexMethod.SetInt8("Quickset Minimum Potential Range", (byte)hexMethod.Capabilities.PotentialRangeToGainSetting(Method.RangingPotential.MinimumPotentialRange.PR));
                    hexMethod.SetInt8("Quickset Maximum Potential Range", (byte)hexMethod.Capabilities.PotentialRangeToGainSetting(Method.RangingPotential.MaximumPotentialRange.PR));
                }

                if (Conn.Capabilities.SupportsDisplayMethodName)
                {
                    hexMethod.Set("Name", name);
                }
            }

            if (!firstStage)
            {
                TimeOffset = timeOffsetInSec;
            }

            hexMethod.options |= (0x200); //next segment

            // After sending, the hold flag and ETA are refreshed from this segment, as in
            // StartMeasurement.
            Conn.SendCommandReadWord(hexMethod.ToString());

            SendDataDuringMeasurement = hexMethod.SendDataDuringMeasurement;

            UpdateEstimatedEndTime();
        }

        /// <summary>
        /// Starts a measurement stage asynchronously.
        /// </summary>
        public override async Task StartStageAsync(double timeOffsetInSec, string name, bool firstStage = false, bool resetCR = false, CurrentRange overrideStartRange = null)
        {
            if (IsOffline)
                throw new NotSupportedException("Device is offline.");

            var hexMethod = Method.ToHex1TechniqueSpecific(Conn.Capabilities);
            Method.ApplyAdvancedTriggering(hexMethod);
            Method.ApplyAnalogSettings(hexMethod);

            if (firstStage || resetCR)
            {
                if (Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
                    hexMethod.SetInt8("WE Rout", 0);

                hexMethod.SetCurrentRange("Quickset Minimum Current Range", Method.Ranging.MinimumCurrentRange);
                hexMethod.SetCurrentRange("Quickset Maximum Current Range", Method.Ranging.MaximumCurrentRange);
                hexMethod.SetCurrentRange("Quickset Starting Current Range", overrideStartRange ?? Method.Ranging.StartCurrentRange);

                if (hexMethod.Capabilities.SupportedPotentialRanges.Count > 1)
                {
                    hexMethod.SetInt8("Quickset Start Potential Range", (byte)hexMethod.Capabilities.PotentialRangeToGainSetting(Method.RangingPotential.StartPotentialRange.PR));
                    hexMethod.SetInt8("Quickset Minimum Potential Range", (byte)hexMethod.Capabilities.PotentialRangeToGainSetting(Method.RangingPotential.MinimumPotentialRange.PR));
                    hexMethod.SetInt8("Quickset Maximum Potential Range", (byte)hexMethod.Capabilities.PotentialRangeToGainSetting(Method.RangingPotential.MaximumPotentialRange.PR));
                }

                if (Conn.Capabilities.SupportsDisplayMethodName)
                {
                    hexMethod.Set("Name", name);
                }
            }

            if (!firstStage)
            {
                TimeOffset = timeOffsetInSec;
            }

            hexMethod.options |= (0x200); //next segment

            await Conn.SendCommandReadWordAsync(hexMethod.ToString());

            SendDataDuringMeasurement = hexMethod.SendDataDuringMeasurement;

            UpdateEstimatedEndTime();
        }
        #endregion
        /// <summary>
        /// Base finishing runs first, then the live curves are finished with false; InitScan
        /// instead finishes the previous scan's curves with true.
        /// </summary>
        protected override void FinishMeasurement()
        {
            base.FinishMeasurement();

            foreach (CalnoRen.Plottables.Curve c in LiveCurves)
                c.Finish(false);
        }
        /// <summary>
        /// Async twin of FinishMeasurement; it awaits the base before finishing the live curves.
        /// </summary>
        protected override async Task FinishMeasurementAsync()
        {
            await base.FinishMeasurementAsync();

            foreach (CalnoRen.Plottables.Curve c in LiveCurves)
                c.Finish(false);
        }
    }
}
