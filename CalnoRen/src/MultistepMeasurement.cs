/*
 * Runs a multistep method as a chain of single-level time runs. The method's settings are copied
 * into an internal amperometric or potentiometric technique, the first level is encoded and sent,
 * and each '*' step end in the reply stream triggers sending the next level. TryProcessData and
 * its async twin drain the measurement buffer into current, potential, time, extra-value and
 * step-start index arrays, and store nothing for levels whose Record flag is off. Level, cycle and
 * point counters are instance fields used by both paths, while the bipotential counters are static
 * and shared by every instance. After the last level of the last cycle, the run restarts on the
 * next multiplexer channel or ends.
 */
using MicroLibrary;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// There are two ways to build it. The public constructor sets fast comm mode and prepares the
/// techniques at once. The internal constructor leaves that to InitializeAsync, which must run
/// before StartAsync.
/// </summary>
internal sealed class MultistepMeasurement : CommMeasurement
{
    /// <summary>
    /// Stored-point index at which the current recorded level began. Each stored point writes it
    /// into the step-start index array, so all points of one level share the same value.
    /// </summary>
    int _selectiveRecordCounter = 0;
    /// <summary>
    /// Number of points stored so far in this run. InitTechs resets it, and so does the end of a
    /// run. It is copied into _selectiveRecordCounter whenever a recorded level is sent.
    /// </summary>
    int _selectiveRecordIdx = 0;

    /// <summary>
    /// Step-start indexes, one entry per stored point. A new array is made on every InitScan, and
    /// AddCurve attaches it to each curve.
    /// </summary>
    DataArray _selectiveRecordNrArr;
    /// <summary>
    /// Set when the final step has been stopped or an aborted scan ends. Together with Aborted, it
    /// makes TryProcessData close the run.
    /// </summary>
    bool _stepsFinished = false;
    Multistep _mstep;
    /// <summary>
    /// AmperometricDetection or Potentiometry, chosen from the multistep mode. It holds the
    /// settings used to encode the first level and is handed to BuildEncodedMethod for later ones.
    /// </summary>
    TimeMethod _timeMethod;

    /// <summary>
    /// Position in the level list. After a level is sent it holds that level's index plus one, so
    /// Levels[_time_index - 1] is the level now running. It is reduced modulo the level count
    /// before each send.
    /// </summary>
    int _time_index = 0;
    /// <summary>
    /// Counts every received point, stored or not, so time stamps keep the real interval spacing
    /// across unrecorded levels. Example: with an interval of 0.1 s, five skipped points followed
    /// by one stored point give that point time 0.5.
    /// </summary>
    int _meas_index = 0;

    /// <summary>
    /// Zero-based count of completed cycles. It is incremented when a step end arrives while
    /// _time_index equals the level count.
    /// </summary>
    int _measnr = 0;

    /// <summary>
    /// The encoded first level, kept so that its options, including bit 512, are passed to
    /// BuildEncodedMethod for every later level.
    /// </summary>
    EncodedMethodV1 _encodedTimeMethod;

    /// <summary>
    /// Static, so shared by all instances. It counts '*' step ends since it was last reset by
    /// Start, StartAsync or MeasureNextWithoutGUI.
    /// </summary>
    static int _nBipotBoardsInMeasurement = 0;
    /// <summary>
    /// Static flag, set once the step-end count reaches ClientConnection.NBipotBoardsInMeasurement
    /// + 1. Until then, bipotential step ends do not send the next level.
    /// </summary>
    static bool _received1stCyclePiece = false;
    /// <summary>
    /// Static count, loaded from ClientConnection.NBipotBoardsInMeasurement when the first-piece
    /// flag is set. Offset mode decrements it on every send. In the other bipotential mode, the
    /// next level is sent only while it is zero.
    /// </summary>
    static int _nBipotBoardsToPopMid1stCycle = 0;

    /// <summary>
    /// True from Start until the first BuildEncodedMethod call, which receives it. Every later
    /// level sees false.
    /// </summary>
    bool _isFirstStep;
    /// <summary>
    /// A step end whose next level has not been sent yet. While it is true, TryProcessData skips
    /// reading the buffer and calls HandleStepEnd again.
    /// </summary>
    bool _scanErrorReceived = false;

    /// <summary>
    /// Started when the first level is sent and stopped in MeasurementEnded. Nothing in this class
    /// reads it.
    /// </summary>
    readonly MicroStopwatch fSWToPeak = new MicroStopwatch();

    /// <summary>
    /// Casts the method to Multistep, so any other Method type throws InvalidCastException here.
    /// The technique choice and InitTechs repeat what InitializeAsync does for the async path.
    /// </summary>
    public MultistepMeasurement(ClientConnection conn, Method meth, int _calibrateIndex, MeasType aType) :
            base(conn, meth, _calibrateIndex, aType, false, (CalnoRen.Comm.Buffer)conn.GetBuffer())
    {
        Conn.SetCommMode(ClientConnection.CommMode.MODE_FAST);
        _mstep = (Multistep)meth;
        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
            _timeMethod = new AmperometricDetection();
        else
            _timeMethod = new Potentiometry();
        InitTechs();
    }

    /// <summary>
    /// Constructor for the async path. It passes the barrier to the base and sets up nothing else,
    /// so InitializeAsync must be awaited before StartAsync, or _mstep and _timeMethod stay null.
    /// </summary>
    internal MultistepMeasurement(ClientConnection conn, Method meth, int _calibrateIndex, MeasType aType, TaskBarrier taskBarrier = null) :
            base(conn, meth, _calibrateIndex, aType, (CalnoRen.Comm.Buffer)conn.GetBuffer(), false, taskBarrier)
    {
    }

    public DataArray GetStepStartIndexArray()
    {
        return _selectiveRecordNrArr;
    }

    public void SetStepStartIndexArray(DataArray selectiveRecordNrArr)
    {
        _selectiveRecordNrArr = selectiveRecordNrArr;
    }

    /// <summary>
    /// Async counterpart of the public constructor's setup. It runs after the base initialisation,
    /// so Method and Conn are ready before the cast and InitTechs.
    /// </summary>
    internal override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_FAST);

        _mstep = (Multistep)Method;
        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
            _timeMethod = new AmperometricDetection();
        else
            _timeMethod = new Potentiometry();
        InitTechs();
    }

    protected override void InitScan(int nOf_VAR_XVAR_Vertix, string _description, bool isAQ_)
    {
        // Disposes the previous scan's array, so each scan gets a fresh one. The null-conditional
        // call covers the first scan, when no array exists yet.
        GetStepStartIndexArray()?.Dispose();

        _selectiveRecordCounter = 0;
        SetStepStartIndexArray(new DataArray(Localize.string_0_29, new CalnoRen.Units.Index(), DataArrayType.MeasuredStepStartIndex));

        // Registers the new array in the data set under its type. This is how AddCurve later finds
        // it through GetLastOfType.
        DataSet.AddArray(DataArrayType.MeasuredStepStartIndex, GetStepStartIndexArray(), true);

        base.InitScan(nOf_VAR_XVAR_Vertix, _description, isAQ_);
    }

    public override Curve AddCurve(Curve curve)
    {
        // Gives the curve the last step-start index array in the data set before the base adds the
        // curve.
        curve.MeasuredStepStartIndex = DataSet.GetLastOfType(DataArrayType.MeasuredStepStartIndex);

        Curve result = base.AddCurve(curve); 
        return result;
    }

    /// <summary>
    /// Resets all per-run counters and rebuilds the internal technique from the multistep settings.
    /// It is called from both setup paths and again before each multiplexer restart.
    /// </summary>
    void InitTechs()
    {
        _stepsFinished = false;
        Aborted = false;

        _time_index = 0;
        _measnr = 0;
        _meas_index = 0;
        _selectiveRecordIdx = 0;

        var msstringswr = new StringWriter();
        _mstep.Serialize(msstringswr);

        //copy over the settings to the internal techniques (AmDet / Potentio), so that the main procedures can work with it
        _timeMethod.Deserialize(msstringswr.ToString());
        // Trigger on start is used only when both the multistep and its first level enable it.
        // Trigger value, run time and level come from level 0 because Start sends only that level;
        // later levels are encoded separately. An empty level list throws here on Levels[0].
        _timeMethod.UseTriggerOnStart = _mstep.UseTriggerOnStart && _mstep.Levels[0].UseTriggerOnStart;
        _timeMethod.TriggerValueOnStart = _mstep.Levels[0].TriggerValueOnStart;
        _timeMethod.RunTime = _mstep.Levels[0].Duration;

        // Ranging settings come from the multistep itself, not from a level, so all levels share
        // them.
        _timeMethod.RangingPotential = _mstep.RangingPotential;
        _timeMethod.Ranging = _mstep.Ranging;
        // Amperometry applies level 0 as the potential. Potentiometry applies it as the current,
        // together with the applied current range. Levels[_time_index] is Levels[0] here because
        // _time_index was just reset.
        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
            _timeMethod.Potential = _mstep.Levels[0].Level;
        else
        {
            ((Potentiometry)_timeMethod).Current = _mstep.Levels[_time_index].Level;
            ((Potentiometry)_timeMethod).AppliedCurrentRange = ((IPotentiometric)_mstep).AppliedCurrentRange;
        }
    }

    /// <summary>
    /// Treats both the default bipotential mode value and offset as offset mode. That choice
    /// decides how HandleStepEnd and MeasureNextWithoutGUI pace step ends.
    /// </summary>
    bool IsOffsetMode()
    {
        return Conn.Capabilities.EmStatBiPotMode == default(DeviceCapabilities.EnumEmStatBipotMode)
            || Conn.Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.offset;
    }

    /// <summary>
    /// Any mode other than none counts as bipotential and sends step ends through the
    /// board-counting branch of HandleStepEnd.
    /// </summary>
    bool IsBiPotMode()
    {
        return Conn.Capabilities.EmStatBiPotMode != DeviceCapabilities.EnumEmStatBipotMode.none;
    }

    /// <summary>
    /// Sends cell mode and ranges, then the encoded first level with its limits. It then moves
    /// _time_index to 1 and reports step one. RestartBackgroundTime also reaches it for each new
    /// multiplexer channel.
    /// </summary>
    public override void Start()
    {
        // Only this static counter is reset per start. The first-cycle flag and pop count keep
        // their earlier values unless MeasureNextWithoutGUI cleared them.
        _nBipotBoardsInMeasurement = 0;
        // Amperometry runs potentiostatically with the method's start current range, keeping the
        // cell on only if it is already on and not reported off. Otherwise the run is
        // galvanostatic, with the cell off, the applied current range and the start potential
        // range.
        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
            Conn.SendModeCellStateRanges(EnumMode.Potentiostatic, (Conn.IsCellOn && Conn.GetCellState() != CellState.Off), Method.Ranging.StartCurrentRange, null);
        else
            Conn.SendModeCellStateRanges(EnumMode.Galvanostatic, false, ((IPotentiometric)_mstep).AppliedCurrentRange, Method.RangingPotential.StartPotentialRange);

        _encodedTimeMethod = (EncodedMethodV1)_timeMethod.ToHex(1, Conn.Capabilities);  //store encoded method for checking options during the runtime
        // Sets bit 512 in the stored options. BuildEncodedMethod receives these options, so every
        // later level carries the same bit.
        _encodedTimeMethod.options |= 512;

        // Choosing the minimum limit: when both the technique and level 0 have one, the larger,
        // tighter value wins; otherwise whichever one is enabled is used. Example: a technique
        // minimum of -1.0 and a level minimum of -0.5 give -0.5. With only the technique's -1.0
        // set, -1.0 is written. The true argument marks it as a minimum.
        if ((_timeMethod.UseLimitMinValue && _mstep.UseLimits && _mstep.Levels[0].UseMinLimit && _mstep.Levels[0].MinLimit > _timeMethod.LimitMinValue))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MinLimit, true);
        else if ((_timeMethod.UseLimitMinValue))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, _timeMethod.LimitMinValue, true);
        else if (_mstep.UseLimits && _mstep.Levels[0].UseMinLimit)
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MinLimit, true);

        // The same choice for the maximum, where the smaller value wins, and false marks it as a
        // maximum. Example: a technique maximum of 2.0 and a level maximum of 1.5 give 1.5.
        if ((_timeMethod.UseLimitMaxValue && _mstep.UseLimits && _mstep.Levels[0].UseMaxLimit && (_mstep.Levels[0].MaxLimit < _timeMethod.LimitMaxValue)))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MaxLimit, false);
        else if ((_timeMethod.UseLimitMaxValue))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, _timeMethod.LimitMaxValue, false);
        else if (_mstep.UseLimits && _mstep.Levels[0].UseMaxLimit)
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MaxLimit, false);

        // The limits are written into the encoded method before it is turned into command text, so
        // the sent command includes them.
        Conn.SendCommand(_encodedTimeMethod.ToString());

        _time_index++;

        fSWToPeak.Start();

        // The end-time estimate and UpdateStepInfo run after the command is sent, and after _time_index has
        // moved to 1, because UpdateStepInfo reads Levels[_time_index - 1].
        UpdateEstimatedEndTime(); 
        _isFirstStep = true;
        UpdateStepInfo();
        GeneralInit();
    }

    /// <summary>
    /// Async twin of Start with the same order of steps. It differs only in awaiting the connection
    /// calls and the optional barrier.
    /// </summary>
    public async override Task StartAsync()
    {
        _nBipotBoardsInMeasurement = 0;
        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
            await Conn.SendModeCellStateRangesAsync(EnumMode.Potentiostatic, (Conn.IsCellOn && Conn.GetCellState() != CellState.Off), Method.Ranging.StartCurrentRange, null);
        else
            await Conn.SendModeCellStateRangesAsync(EnumMode.Galvanostatic, false, ((IPotentiometric)_mstep).AppliedCurrentRange, Method.RangingPotential.StartPotentialRange);

        _encodedTimeMethod = (EncodedMethodV1)_timeMethod.ToHex(1, Conn.Capabilities);  //store encoded method for checking options during the runtime
        _encodedTimeMethod.options |= 512;

        if ((_timeMethod.UseLimitMinValue && _mstep.UseLimits && _mstep.Levels[0].UseMinLimit && _mstep.Levels[0].MinLimit > _timeMethod.LimitMinValue))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MinLimit, true);
        else if ((_timeMethod.UseLimitMinValue))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, _timeMethod.LimitMinValue, true);
        else if (_mstep.UseLimits && _mstep.Levels[0].UseMinLimit)
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MinLimit, true);

        if ((_timeMethod.UseLimitMaxValue && _mstep.UseLimits && _mstep.Levels[0].UseMaxLimit && (_mstep.Levels[0].MaxLimit < _timeMethod.LimitMaxValue)))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MaxLimit, false);
        else if ((_timeMethod.UseLimitMaxValue))
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, _timeMethod.LimitMaxValue, false);
        else if (_mstep.UseLimits && _mstep.Levels[0].UseMaxLimit)
            Method.SetLimitValue(_encodedTimeMethod, _timeMethod, Conn.Capabilities, ((Multistep)Method).Levels[0].MaxLimit, false);

        // When a barrier was supplied, this waits on it. The encoded method is built before the
        // wait, so only the send itself is held back until the barrier releases.
        if (TaskBarrier != null) await TaskBarrier.SignalAwait();
        await Conn.SendCommandAsync(_encodedTimeMethod.ToString());

        _time_index++;

        fSWToPeak.Start();

        UpdateEstimatedEndTime();
        _isFirstStep = true;
        UpdateStepInfo();
        await GeneralInitAsync();
    }

    /// <summary>
    /// Decides what follows a step end. After the final step it aborts and drains the closing '*'.
    /// In bipotential mode it waits for enough board step ends. Otherwise it sends the next level
    /// at once.
    /// </summary>
    void HandleStepEnd()
    {
        // Checked before _measnr is advanced, so it tests the counters as they stood when the
        // ending step was sent.
        if (stopped())
        {
            Abort();
            // Waits up to 2000 ms for the '*' that answers the abort and pops it, so that byte is
            // not read later as another step end.
            Conn.WaitForChar('*', 2000L, true, null);
            Conn.GetBuffer().Pop(1, 0);
            // Clears Aborted so this planned stop can still move to the next multiplexer channel.
            // TryProcessData only tries the next channel when Aborted is false and _stepsFinished
            // is set.
            Aborted = false;
            _stepsFinished = true;
        }
        else if (IsBiPotMode())
        {
            // Kept true so that, if the next level cannot be sent yet, the next TryProcessData
            // call comes back here instead of parsing new data.
            _scanErrorReceived = true;
            // The first time the step-end count reaches the board count plus one, the pop count is
            // loaded with the board count.
            if (!_received1stCyclePiece && _nBipotBoardsInMeasurement == ClientConnection.NBipotBoardsInMeasurement + 1)
            {
                _received1stCyclePiece = true;
                _nBipotBoardsToPopMid1stCycle = ClientConnection.NBipotBoardsInMeasurement;
            }

            // Until that first piece is in, nothing is sent and _scanErrorReceived stays set.
            if (_received1stCyclePiece)
            {
                // Offset mode sends on every step end once the first piece is in. The other mode
                // sends only while the pop count is zero.
                if (IsOffsetMode())
                {
                    // A step end while _time_index equals the level count closes a cycle. Example
                    // with three levels: sending levels 0, 1 and 2 leaves _time_index at 1, 2 and
                    // 3. The step end after level 2 raises _measnr, and then MeasureNextWithoutGUI
                    // wraps back to level 0.
                    if (_time_index == _mstep.Levels.Count)
                        _measnr++;
                    MeasureNextWithoutGUI();
                }
                else if (_nBipotBoardsToPopMid1stCycle == 0)
                {
                    if (_time_index == _mstep.Levels.Count)
                        _measnr++;
                    MeasureNextWithoutGUI();
                }
            }
        }
        else
        {
            // Without bipotential mode, every step end advances directly.
            if (_time_index == _mstep.Levels.Count)
                _measnr++;
            MeasureNextWithoutGUI();
        }
    }

    /// <summary>
    /// Async twin of HandleStepEnd, with the same branches and counter rules.
    /// </summary>
    async Task HandleStepEndAsync()
    {
        if (stopped())
        {
            await AbortAsync();
            await Conn.WaitForCharAsync('*', 2000L, true, null);
            await Conn.GetBuffer().PopAsync(1, 0);
            Aborted = false;
            _stepsFinished = true;
        }
        else if (IsBiPotMode())
        {
            _scanErrorReceived = true;
            if (!_received1stCyclePiece && _nBipotBoardsInMeasurement == ClientConnection.NBipotBoardsInMeasurement + 1)
            {
                _received1stCyclePiece = true;
                _nBipotBoardsToPopMid1stCycle = ClientConnection.NBipotBoardsInMeasurement;
            }

            if (_received1stCyclePiece)
            {
                if (IsOffsetMode())
                {
                    if (_time_index == _mstep.Levels.Count)
                        _measnr++;
                    await MeasureNextWithoutGUIAsync();
                }
                else if (_nBipotBoardsToPopMid1stCycle == 0)
                {
                    if (_time_index == _mstep.Levels.Count)
                        _measnr++;
                    await MeasureNextWithoutGUIAsync();
                }
            }
        }
        else
        {
            if (_time_index == _mstep.Levels.Count)
                _measnr++;
            await MeasureNextWithoutGUIAsync();
        }
    }

    /// <summary>
    /// True once the last cycle is running and _time_index has reached nSteps. Example: with
    /// nCycles 2, nSteps 3 and three levels, sending level 2 of the second cycle leaves _measnr at
    /// 1 and _time_index at 3, so the next step end stops the run.
    /// </summary>
    bool stopped()
    {
        return _measnr == _mstep.nCycles - 1 && _time_index == _mstep.nSteps;
    }

    /// <summary>
    /// Sends the level at _time_index and advances the counters. It relies on _time_index having
    /// been left one past the level last sent.
    /// </summary>
    void MeasureNextWithoutGUI()
    {
        // Wraps the index back to level 0 when a cycle has ended. The caller has already advanced
        // _measnr.
        _time_index %= _mstep.Levels.Count;
        // The stop flag tells the encoder whether the stop condition holds at the current
        // counters. The options and technique come from the first level's encoding.
        string methoddata = _mstep.BuildEncodedMethod(_time_index, _isFirstStep, stopped(), Conn.Capabilities, _encodedTimeMethod.options, _timeMethod);

        SendMsg(methoddata);

        // From here on, every level is encoded as a follow-up step.
        _isFirstStep = false;
        // Whenever IsOffsetMode holds, this send is counted against the pop count. Otherwise the
        // board count and the first-piece flag are cleared, so the next step end starts counting
        // from zero.
        if (IsOffsetMode())
            _nBipotBoardsToPopMid1stCycle--;
        else
        {
            _nBipotBoardsInMeasurement = 0;
            _received1stCyclePiece = false;
        }

        // The counter moves to the current stored-point count only when the level being sent will
        // be recorded, so its stored points form a new group. Example: a recorded level stores
        // indexes 0 to 2, the next level is skipped, and the level after that starts with counter
        // 3.
        if (!_mstep.UseSelectiveRecord || (_mstep.UseSelectiveRecord && _mstep.Levels[_time_index].Record))
            _selectiveRecordCounter = _selectiveRecordIdx;

        // Leaves _time_index one past the level just sent. UpdateStepInfo and the data parsers
        // read the running level as Levels[_time_index - 1].
        _time_index++;
        // Clears the pending step end now that the next level has gone out.
        _scanErrorReceived = false;
        UpdateStepInfo();
    }

    /// <summary>
    /// Async twin of MeasureNextWithoutGUI. The send is awaited before the counters change, the
    /// same order as the sync version.
    /// </summary>
    async Task MeasureNextWithoutGUIAsync()
    {
        _time_index %= _mstep.Levels.Count;
        string methoddata = _mstep.BuildEncodedMethod(_time_index, _isFirstStep, stopped(), Conn.Capabilities, _encodedTimeMethod.options, _timeMethod);

        await SendMsgAsync(methoddata);

        _isFirstStep = false;
        if (IsOffsetMode())
            _nBipotBoardsToPopMid1stCycle--;
        else
        {
            _nBipotBoardsInMeasurement = 0;
            _received1stCyclePiece = false;
        }

        if (!_mstep.UseSelectiveRecord || (_mstep.UseSelectiveRecord && _mstep.Levels[_time_index].Record))
            _selectiveRecordCounter = _selectiveRecordIdx;

        _time_index++;
        _scanErrorReceived = false;
        UpdateStepInfo();
    }

    /// <summary>
    /// Reports the cycle number counted from one and the step number as _time_index. A suffix is
    /// added only when the running level is not recorded. It needs _time_index to be at least 1.
    /// </summary>
    void UpdateStepInfo()
    {
        bool isStepNotRecorded = _mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record;
        Conn.RaiseMessage(string.Format(StringTable.Get(-932521594), _measnr + 1, _time_index, isStepNotRecorded ? StringTable.Get(-932521890) : string.Empty));
    }

    void SendMsg(string s)
    {
        Conn.SendCommand(s);
    }

    async Task SendMsgAsync(string s)
    {
        await Conn.SendCommandAsync(s);
    }

    /// <summary>
    /// Makes one polling pass over the measurement buffer. A pending step end is handled first,
    /// without reading. Otherwise bytes are consumed by their leading marker until '*' or an empty
    /// buffer. The points stored in this pass are announced once, and the run is closed or
    /// restarted when it is finished. Returns true only when the measurement has ended.
    /// </summary>
    protected override bool TryProcessData()
    {
        if (_scanErrorReceived)
        {
            HandleStepEnd();

            // If that retry aborted the run, the run is marked finished and the pending step end
            // is dropped. The close-down happens on a later pass, since this one returns false.
            if (Aborted)
            {
                _stepsFinished = true;
                _scanErrorReceived = false;
            }
            return false;
        }

        // Extra values from the status are stored when any mask bit is set, except that a mask
        // asking for the auxiliary input also needs auxiliary support. Example: a mask with only
        // AuxInput on a device without auxiliary support gives false.
        bool hasValueExtraValueDesired = (Method.ExtraValueMsk != 0) &&
            ((((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput) && Conn.Capabilities.SupportsAuxiliary) 
            || !((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput));

        bool gotData = false;
        // Last reading of this pass: current in amperometry, potential otherwise. The '*' case
        // checks it against the limits, and it stays NaN if no point arrived in this pass.
        float cur_val = float.NaN;
        bool scanErrorReceived = false;
        // Points stored in this pass, reported to the data set once after the loop.
        int nTotal = 0;

        // Runs until a step end or an empty buffer. Unknown markers throw rather than being
        // skipped.
        while (!gotData)
        {
            int headByte = _measBuff.Peek();
            switch (headByte)
            {
                // 'Y' is accepted and dropped only on a PS4 connection. On any other connection it
                // is treated as unknown data.
                case 'Y':
                {
                    if (!(Conn is ClientConnectionPS4))
                        throw new CommException(Localize.string_0_84, new UnknownDataException(_measBuff.ToString()));

                    _measBuff.Pop(1, 0);
                    break;
                }

                case 'U':
                {
                    // Parses one status point. A null result stores nothing and does not advance
                    // _meas_index.
                    Status s = Conn.ParseMeasurement(_mstep, null);

                    if (s != null)
                    {
                        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
                            cur_val = (float)s.CurrentReading.Value;
                        else
                            cur_val = (float)s.PotentialReading.Value;

                        // Levels[_time_index - 1] is the level now running, because _time_index
                        // sits one past it.
                        bool isSelectiveRecordOn = _mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record;
                        if (isSelectiveRecordOn) //don't save points, only the charge contribution if necessary
                        {
                            // Unrecorded points still reach status listeners. Their current is
                            // also added to the last charge array for one interval, so the
                            // accumulated charge includes them.
                            Conn.RaiseStatus(new StatusEventArgs(s));

                            DataArrayCharge chargeDA = DataSet.GetLastChargeDataArray();
                            if (chargeDA != null)
                                chargeDA.AddSegment(s.CurrentReading.Value, _mstep.IntervalTime);
                        }
                        else
                        {
                            //1) add selective record number point:
                            GetStepStartIndexArray().Add(new GenericValue(_selectiveRecordCounter));

                            //2) add time and value to arrays
                            double ti = _meas_index * _mstep.IntervalTime;
                            // Time is appended only when TimeData holds exactly as many entries as
                            // points stored so far. If it already holds more, for instance after
                            // _selectiveRecordIdx is reset to 0 while TimeData keeps its entries,
                            // no time is added until the counts match again.
                            if (TimeData.Count == _selectiveRecordIdx)
                                TimeData.Add(new GenericValue(ti));
                            // Only the first channel's current and potential arrays receive 'U'
                            // points.
                            CurrentData[0].Add(s.CurrentReading);
                            PotentialData[0].Add(s.PotentialReading);

                            // Extra values are stored under the whole mask as the key, not per
                            // bit.
                            if (hasValueExtraValueDesired)
                                ExtraValueData[Method.ExtraValueMsk].Add(GetDataValueFromStatus(s));

                            nTotal++;
                            // Advanced only for stored points, unlike _meas_index below.
                            _selectiveRecordIdx++;
                        }

                        _meas_index++;
                    }

                    break;
                }

                // On a PS4 connection, 'P' starts a device-info package that is parsed field by
                // field. On other connections it goes through the generic status parser.
                case 'P':
                {
                    if (Conn is ClientConnectionPS4 c)
                    {
                        string data = c.ReadDeviceInfo(_measBuff);
                        // An empty package stores nothing and leaves _meas_index unchanged.
                        if (!string.IsNullOrEmpty(data))
                        {
                            bool isSelectiveRecordOn = (_mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record);
                            if (isSelectiveRecordOn) //don't save points, only the charge contribution if necessary
                            {
                                // With alternating multiplexing, the package holds one current and
                                // one potential per channel. For an unrecorded level they only
                                // become status events.
                                if (Method.MuxMethod == MuxMethod.Alternatingly)
                                {
                                    // A package that cannot be split into channel readings throws,
                                    // which ends the pass.
                                    if (!c.TryGetMeasurementValues(data, out List<CurrentReading> curRenscaled, out List<VoltageReading> potRe))
                                        throw new InvalidOperationException(Localize.string_0_83);

                                    for (int i = 0; i < curRenscaled.Count; i++)
                                        Conn.RaiseStatus(new StatusEventArgs(new Status(
                                            potRe[i],
                                            curRenscaled[i],
                                            default(CurrentReading),
                                            0, 0,
                                            Status.EnumPretreatmentPhase.None,
                                            Conn.Capabilities
                                        )));
                                }
                                else
                                {
                                    // Aux and bipotential readings stay zero when they are not
                                    // requested or not found.
                                    uint auxRaw = 0;
                                    CurrentReading curWE = default;

                                    // Cell current and potential are both required; if either
                                    // cannot be read, NotImplementedException is thrown.
                                    if (!c.TryGetCellCurrentReading(data, out CurrentReading curRenscaled))
                                        throw new NotImplementedException();

                                    // In galvanostatic methods the potential is read with status
                                    // Unknown; otherwise it is read with status OK.
                                    ReadingStatus potentialStatus = _mstep.MethodIsGalvanostatic ? ReadingStatus.Unknown : ReadingStatus.OK;
                                    if (!c.TryGetPotentialReading(data, out VoltageReading potRe, potentialStatus))
                                        throw new NotImplementedException();

                                    if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary)
                                        c.TryGetElapsedTime(data, out auxRaw);

                                    if ((Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                                        c.TryGetBiPotCurrentReading(data, out curWE);

                                    if (_mstep.Mode == Multistep.EnumMode.Amperometry)
                                        cur_val = (float)curRenscaled.Value;
                                    else
                                        cur_val = (float)potRe.Value;

                                    // Builds a status from the parsed fields so listeners see the
                                    // unrecorded point.
                                    Status status = new Status(
                                        potRe,
                                        curRenscaled,
                                        curWE,
                                        (int)auxRaw,
                                        0,
                                        Status.EnumPretreatmentPhase.None,
                                        Conn.Capabilities
                                    );
                                    Conn.RaiseStatus(new StatusEventArgs(status));

                                    // Adds this point's current over one interval to the last
                                    // charge array, as the 'U' case does.
                                    DataArrayCharge chargeDA = DataSet.GetLastChargeDataArray();
                                    if (chargeDA != null)
                                        chargeDA.AddSegment(status.CurrentReading.Value, _mstep.IntervalTime);
                                }
                            }
                            else
                            {
                                // Recorded level with alternating multiplexing: channel i goes
                                // into CurrentData[i] and PotentialData[i], and a null array skips
                                // that channel.
                                if (Method.MuxMethod == MuxMethod.Alternatingly)
                                {
                                    if (!c.TryGetMeasurementValues(data, out List<CurrentReading> curRenscaled, out List<VoltageReading> potRe))
                                        throw new InvalidOperationException(Localize.string_0_83);

                                    for (int i = 0; i < curRenscaled.Count; i++)
                                    {
                                        CurrentData[i]?.Add(curRenscaled[i]);
                                        PotentialData[i]?.Add(potRe[i]);
                                    }
                                }
                                else
                                {
                                    if (!c.TryGetCellCurrentReading(data, out CurrentReading curRenscaled))
                                        throw new NotImplementedException();

                                    ReadingStatus potentialStatus = _mstep.MethodIsGalvanostatic ? ReadingStatus.Unknown : ReadingStatus.OK;
                                    if (!c.TryGetPotentialReading(data, out VoltageReading potRe, potentialStatus))
                                        throw new NotImplementedException();

                                    // Recorded single-channel package: the main current and
                                    // potential go to channel 0. Each requested extra value is
                                    // then stored under its own mask bit if it can be read.
                                    PotentialData[0]?.Add(potRe);
                                    CurrentData[0]?.Add(curRenscaled);

                                    if (_mstep.Mode == Multistep.EnumMode.Amperometry)
                                        cur_val = (float)curRenscaled.Value;
                                    else
                                        cur_val = (float)potRe.Value;

                                    bool auxInputDesired = (Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary;
                                    if (auxInputDesired)
                                    {
                                        if (c.TryGetElapsedTime(data, out uint auxRaw))
                                        {
                                            // The raw aux count is rescaled by the auxiliary ADC,
                                            // then converted by the selected aux input before it
                                            // is stored.
                                            float auxRenscaled = Conn.Capabilities.ADCAuxiliary.FromRaw(auxRaw, true);
                                            ExtraValueData[ExtraValueMask.AuxInput].Add(new GenericValue(Conn.AuxInputSelected.ConvertAuxValue(auxRenscaled)));
                                        }
                                    }

                                    // Each optional field is stored only when its bit is set and
                                    // the package contains it. A missing field is skipped without
                                    // error, so that extra array gets no entry for this point.
                                    bool bipotWEProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE;
                                    if (bipotWEProcessDesired)
                                    {
                                        if (c.TryGetBiPotCurrentReading(data, out CurrentReading rawbipotWe))
                                            ExtraValueData[ExtraValueMask.BipotWE].Add(rawbipotWe);
                                    }

                                    bool revCurrentProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.Reverse) == ExtraValueMask.Reverse;
                                    if (revCurrentProcessDesired)
                                    {
                                        if (c.TryGetRangeCurrentReading(data, out CurrentReading rawRev))
                                            ExtraValueData[ExtraValueMask.Reverse].Add(rawRev);
                                    }

                                    bool forCurrentProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.Forward) == ExtraValueMask.Forward;
                                    if (forCurrentProcessDesired)
                                    {
                                        if (c.TryGetFilterCurrentReading(data, out CurrentReading rawFwd))
                                            ExtraValueData[ExtraValueMask.Forward].Add(rawFwd);
                                    }

                                    bool potCEProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential;
                                    if (potCEProcessDesired)
                                    {
                                        if (c.TryGetOffsetPotentialReading(data, out VoltageReading renscaledCE, ReadingStatus.Unknown))
                                            ExtraValueData[ExtraValueMask.CEPotential].Add(renscaledCE);
                                    }

                                    bool potReProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE;
                                    if (potReProcessDesired)
                                    {
                                        if (c.TryGetEPotentialReading(data, out VoltageReading renscaledRE, ReadingStatus.Unknown))
                                            ExtraValueData[ExtraValueMask.PotentialExtraRE].Add(renscaledRE);
                                    }

                                    bool currWEProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE;
                                    if (currWEProcessDesired)
                                    {
                                        if (c.TryGetYCurrentReading(data, out CurrentReading rawCurrWE))
                                            ExtraValueData[ExtraValueMask.CurrentExtraWE].Add(rawCurrWE);
                                    }

                                    bool dcCurrentProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent;
                                    if (dcCurrentProcessDesired)
                                    {
                                        if (c.TryGetLowCurrentReading(data, out CurrentReading rawDC))
                                            ExtraValueData[ExtraValueMask.DCcurrent].Add(rawDC);
                                    }
                                }

                                // For both multiplexing layouts, one step-start index and at most
                                // one time value are added per package. So nTotal counts packages,
                                // not channels.
                                GetStepStartIndexArray().Add(new GenericValue(_selectiveRecordCounter));

                                double ti = _meas_index * _mstep.IntervalTime;
                                if (TimeData.Count == _selectiveRecordIdx)
                                    TimeData.Add(new GenericValue(ti));

                                nTotal++;
                                _selectiveRecordIdx++;
                            }

                            _meas_index++;
                        }
                    }
                    else
                    {
                        // Non-PS4 connection: the point is parsed as a status. For an unrecorded
                        // level it is only raised as an event, and no charge is added.
                        Status s = Conn.ParseMeasurement(_mstep, null);
                        if (s != null)
                        {
                            var isLimitedData = _mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record;
                            if (isLimitedData)
                            {
                                Conn.RaiseStatus(new StatusEventArgs(s));
                            }
                            else
                            {
                                //1) add selective record number point:
                                GetStepStartIndexArray().Add(new GenericValue(_selectiveRecordCounter));

                                //2) add time and value to arrays
                                double ti = _meas_index * _mstep.IntervalTime;
                                if (TimeData.Count == _selectiveRecordIdx)
                                    TimeData.Add(new GenericValue(ti));
                                CurrentData[0].Add(s.CurrentReading);
                                PotentialData[0].Add(s.PotentialReading);

                                if (hasValueExtraValueDesired)
                                    ExtraValueData[Method.ExtraValueMsk].Add(GetDataValueFromStatus(s));

                                nTotal++;
                                _selectiveRecordIdx++;
                            }

                            _meas_index++;
                        }
                    }

                    break;
                }

                // 'k' and the four bytes after it are dropped together.
                case 'k':
                {
                    Conn.GetBuffer().Pop(5, 0);
                    break;
                }

                // 'M' is a single-byte marker that is dropped without effect here, as '!' is
                // below.
                case 'M':
                {
                    Conn.GetBuffer().Pop(1, 0);
                    break;
                }

                // Step end: the marker is consumed. It counts as a real step end unless the run is
                // aborted and no limit was crossed; in that case the run is marked finished.
                case '*':
                {
                    Conn.GetBuffer().Pop(1, 0);
                    // cur_val is NaN when this pass stored no reading, so then only the charge
                    // limits can count as exceeded.
                    if (!Aborted || ScanErrorExceededRange(cur_val))
                    {
                        gotData = true;
                        scanErrorReceived = true;
                    }
                    else
                    {
                        _stepsFinished = true;
                    }
                    break;
                }

                case '!':
                {
                    Conn.GetBuffer().Pop(1, 0);
                    break;
                }

                // A -1 from Peek ends the pass without a step end, and any points stored in the
                // pass are still announced below.
                case -1:
                {
                    gotData = true; // terminate loop
                    break;
                }

                // Any other marker throws, with the buffer contents attached.
                default:
                    throw new CommException(Localize.string_0_84, new UnknownDataException(_measBuff.ToString()));
            }
        }

        // Listeners are told once per pass, with the number of points stored.
        if (nTotal > 0)
            DataSet.OnNewDataAdded(nTotal);

        if (scanErrorReceived)
        {
            // Each step end is counted for the bipotential pacing before HandleStepEnd reads the
            // count.
            _nBipotBoardsInMeasurement++;
            HandleStepEnd();
        }

        // Closes the run only once, guarded by IsFinished. The point counters are reset first, so
        // a restart begins with time 0 and stored index 0.
        if ((_stepsFinished || Aborted) && !IsFinished)
        {
            _meas_index = 0;
            _selectiveRecordIdx = 0;

            // An aborted run never advances the multiplexer. Otherwise, if another channel is
            // available, the same multistep restarts on it and the pass reports not finished.
            if (!Aborted && TryAdvanceMuxChannel(true))
            {
                RestartBackgroundTime();
                return false;
            }

            // Reached when the run was aborted or no channel is left: the measurement ends and the
            // caller gets true.
            MeasurementEnded();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Async twin of TryProcessData. It differs in how long the loop runs and in how '*' handles a
    /// crossed limit.
    /// </summary>
    protected override async Task<bool> TryProcessDataAsync()
    {
        if (_scanErrorReceived)
        {
            await HandleStepEndAsync();

            if (Aborted)
            {
                _stepsFinished = true;
                _scanErrorReceived = false;
            }
            return false;
        }

        bool hasValueExtraValueDesired = (Method.ExtraValueMsk != 0) &&
            ((((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput) && Conn.Capabilities.SupportsAuxiliary)
            || !((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput));

        bool gotData = false;
        float cur_val = float.NaN;
        bool scanErrorReceived = false;
        int nTotal = 0;

        // Keeps reading while text is buffered, or while nothing has been stored yet. Once at
        // least one point is stored and the text buffer is empty, the pass returns instead of
        // peeking again.
        while (!gotData && (_measBuff.TextBuilder.Length != 0 || nTotal <= 0))
        {
            int headByte = await Conn.GetBuffer().PeekAsync();
            switch (headByte)
            {
                case 'Y':
                    {
                        if (!(Conn is ClientConnectionPS4))
                            throw new CommException(Localize.string_0_84, new UnknownDataException(_measBuff.ToString()));

                        await _measBuff.PopAsync(1, 0);
                        break;
                    }

                case 'U':
                    {
                        Status s = await Conn.ParseMeasurementAsync(_mstep, Conn.GetBuffer());

                        if (s != null)
                        {
                            if (_mstep.Mode == Multistep.EnumMode.Amperometry)
                                cur_val = (float)s.CurrentReading.Value;
                            else
                                cur_val = (float)s.PotentialReading.Value;

                            bool isSelectiveRecordOn = _mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record;
                            if (isSelectiveRecordOn) //don't save points, only the charge contribution if necessary
                            {
                                await Conn.RaiseStatusAsync(new StatusEventArgs(s));

                                DataArrayCharge chargeDA = DataSet.GetLastChargeDataArray();
                                if (chargeDA != null)
                                    chargeDA.AddSegment(s.CurrentReading.Value, _mstep.IntervalTime);
                            }
                            else
                            {
                                //1) add selective record number point:
                                GetStepStartIndexArray().Add(new GenericValue(_selectiveRecordCounter));

                                //2) add time and value to arrays
                                double ti = _meas_index * _mstep.IntervalTime;
                                if (TimeData.Count == _selectiveRecordIdx)
                                    TimeData.Add(new GenericValue(ti));
                                CurrentData[0].Add(s.CurrentReading);
                                PotentialData[0].Add(s.PotentialReading);

                                if (hasValueExtraValueDesired)
                                    ExtraValueData[Method.ExtraValueMsk].Add(GetDataValueFromStatus(s));

                                nTotal++;
                                _selectiveRecordIdx++;
                            }

                            _meas_index++;
                        }

                        break;
                    }

                case 'P':
                    {
                        if (Conn is ClientConnectionPS4 c)
                        {
                            // Same package handling as the sync 'P' case; only the read is
                            // awaited.
                            string data = await c.ReadDeviceInfoAsync(_measBuff);
                            if (!string.IsNullOrEmpty(data))
                            {
                                bool isSelectiveRecordOn = (_mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record);
                                if (isSelectiveRecordOn) //don't save points, only the charge contribution if necessary
                                {
                                    if (Method.MuxMethod == MuxMethod.Alternatingly)
                                    {
                                        if (!c.TryGetMeasurementValues(data, out List<CurrentReading> curRenscaled, out List<VoltageReading> potRe))
                                            throw new InvalidOperationException(Localize.string_0_83);

                                        for (int i = 0; i < curRenscaled.Count; i++)
                                            await Conn.RaiseStatusAsync(new StatusEventArgs(new Status(
                                                potRe[i],
                                                curRenscaled[i],
                                                default(CurrentReading),
                                                0, 0,
                                                Status.EnumPretreatmentPhase.None,
                                                Conn.Capabilities
                                            )));
                                    }
                                    else
                                    {
                                        uint auxRaw = 0;
                                        CurrentReading curWE = default;

                                        if (!c.TryGetCellCurrentReading(data, out CurrentReading curRenscaled))
                                            throw new NotImplementedException();

                                        ReadingStatus potentialStatus = _mstep.MethodIsGalvanostatic ? ReadingStatus.Unknown : ReadingStatus.OK;
                                        if (!c.TryGetPotentialReading(data, out VoltageReading potRe, potentialStatus))
                                            throw new NotImplementedException();

                                        if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary)
                                            c.TryGetElapsedTime(data, out auxRaw);

                                        if ((Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                                            c.TryGetBiPotCurrentReading(data, out curWE);

                                        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
                                            cur_val = (float)curRenscaled.Value;
                                        else
                                            cur_val = (float)potRe.Value;

                                        await Conn.RaiseStatusAsync(new StatusEventArgs(new Status(
                                            potRe,
                                            curRenscaled,
                                            curWE,
                                            (int)auxRaw,
                                            0,
                                            Status.EnumPretreatmentPhase.None,
                                            Conn.Capabilities)));

                                        DataArrayCharge chargeDA = DataSet.GetLastChargeDataArray();
                                        if (chargeDA != null)
                                            chargeDA.AddSegment(curRenscaled.Value, _mstep.IntervalTime);
                                    }
                                }
                                else
                                {
                                    if (Method.MuxMethod == MuxMethod.Alternatingly)
                                    {
                                        if (!c.TryGetMeasurementValues(data, out List<CurrentReading> curRenscaled, out List<VoltageReading> potRe))
                                            throw new InvalidOperationException(Localize.string_0_83);

                                        for (int i = 0; i < curRenscaled.Count; i++)
                                        {
                                            CurrentData[i]?.Add(curRenscaled[i]);
                                            PotentialData[i]?.Add(potRe[i]);
                                        }
                                    }
                                    else
                                    {
                                        if (!c.TryGetCellCurrentReading(data, out CurrentReading curRenscaled))
                                            throw new NotImplementedException();

                                        ReadingStatus potentialStatus = _mstep.MethodIsGalvanostatic ? ReadingStatus.Unknown : ReadingStatus.OK;
                                        if (!c.TryGetPotentialReading(data, out VoltageReading potRe, potentialStatus))
                                            throw new NotImplementedException();

                                        PotentialData[0]?.Add(potRe);
                                        CurrentData[0]?.Add(curRenscaled);

                                        if (_mstep.Mode == Multistep.EnumMode.Amperometry)
                                            cur_val = (float)curRenscaled.Value;
                                        else
                                            cur_val = (float)potRe.Value;

                                        bool auxInputDesired = (Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary;
                                        if (auxInputDesired)
                                        {
                                            if (c.TryGetElapsedTime(data, out uint auxRaw))
                                            {
                                                float auxRenscaled = Conn.Capabilities.ADCAuxiliary.FromRaw(auxRaw, true);
                                                ExtraValueData[ExtraValueMask.AuxInput].Add(new GenericValue(Conn.AuxInputSelected.ConvertAuxValue(auxRenscaled)));
                                            }
                                        }

                                        bool bipotWEProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE;
                                        if (bipotWEProcessDesired)
                                        {
                                            if (c.TryGetBiPotCurrentReading(data, out CurrentReading rawbipotWe))
                                                ExtraValueData[ExtraValueMask.BipotWE].Add(rawbipotWe);
                                        }

                                        bool revCurrentProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.Reverse) == ExtraValueMask.Reverse;
                                        if (revCurrentProcessDesired)
                                        {
                                            if (c.TryGetRangeCurrentReading(data, out CurrentReading rawRev))
                                                ExtraValueData[ExtraValueMask.Reverse].Add(rawRev);
                                        }

                                        bool forCurrentProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.Forward) == ExtraValueMask.Forward;
                                        if (forCurrentProcessDesired)
                                        {
                                            if (c.TryGetFilterCurrentReading(data, out CurrentReading rawFwd))
                                                ExtraValueData[ExtraValueMask.Forward].Add(rawFwd);
                                        }

                                        bool potCEProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential;
                                        if (potCEProcessDesired)
                                        {
                                            if (c.TryGetOffsetPotentialReading(data, out VoltageReading renscaledCE, ReadingStatus.Unknown))
                                                ExtraValueData[ExtraValueMask.CEPotential].Add(renscaledCE);
                                        }

                                        bool potReProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE;
                                        if (potReProcessDesired)
                                        {
                                            if (c.TryGetEPotentialReading(data, out VoltageReading renscaledRE, ReadingStatus.Unknown))
                                                ExtraValueData[ExtraValueMask.PotentialExtraRE].Add(renscaledRE);
                                        }

                                        bool currWEProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE;
                                        if (currWEProcessDesired)
                                        {
                                            if (c.TryGetYCurrentReading(data, out CurrentReading rawCurrWE))
                                                ExtraValueData[ExtraValueMask.CurrentExtraWE].Add(rawCurrWE);
                                        }

                                        bool dcCurrentProcessDesired = (Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent;
                                        if (dcCurrentProcessDesired)
                                        {
                                            if (c.TryGetLowCurrentReading(data, out CurrentReading rawDC))
                                                ExtraValueData[ExtraValueMask.DCcurrent].Add(rawDC);
                                        }
                                    }

                                    GetStepStartIndexArray().Add(new GenericValue(_selectiveRecordCounter));

                                    double ti = _meas_index * _mstep.IntervalTime;
                                    if (TimeData.Count == _selectiveRecordIdx)
                                        TimeData.Add(new GenericValue(ti));

                                    nTotal++;
                                    _selectiveRecordIdx++;
                                }

                                _meas_index++;
                            }
                        }
                        else
                        {
                            Status s = await Conn.ParseMeasurementAsync(_mstep, null);
                            if (s != null)
                            {
                                bool isSelectiveRecordOn = _mstep.UseSelectiveRecord && !_mstep.Levels[_time_index - 1].Record;
                                if (isSelectiveRecordOn)
                                {
                                    await Conn.RaiseStatusAsync(new StatusEventArgs(s));
                                }
                                else
                                {
                                    //1) add selective record number point:
                                    GetStepStartIndexArray().Add(new GenericValue(_selectiveRecordCounter));

                                    //2) add time and value to arrays
                                    double ti = _meas_index * _mstep.IntervalTime;
                                    if (TimeData.Count == _selectiveRecordIdx)
                                        TimeData.Add(new GenericValue(ti));
                                    CurrentData[0].Add(s.CurrentReading);
                                    PotentialData[0].Add(s.PotentialReading);

                                    if (hasValueExtraValueDesired)
                                        ExtraValueData[Method.ExtraValueMsk].Add(GetDataValueFromStatus(s));

                                    nTotal++;
                                    _selectiveRecordIdx++;
                                }

                                _meas_index++;
                            }
                        }

                        break;
                    }

                case 'k':
                    {
                        await Conn.GetBuffer().PopAsync(5, 0);
                        break;
                    }

                case 'M':
                    {
                        await Conn.GetBuffer().PopAsync(1, 0);
                        break;
                    }

                // Here a crossed limit calls AbortAsync right away. If Aborted is set afterwards,
                // the run is marked finished; otherwise the marker is a normal step end.
                case '*':
                    {
                        await Conn.GetBuffer().PopAsync(1, 0);
                        if (ScanErrorExceededRange(cur_val))
                        {
                            await AbortAsync();
                            gotData = true;
                        }

                        if (!Aborted)
                        {
                            gotData = true;
                            scanErrorReceived = true;
                        }
                        else
                        {
                            _stepsFinished = true;
                        }
                        break;
                    }

                case '!':
                    {
                        await Conn.GetBuffer().PopAsync(1, 0);
                        break;
                    }

                case -1:
                    {
                        gotData = true; // terminate loop
                        break;
                    }

                default:
                    throw new CommException(Localize.string_0_84, new UnknownDataException(_measBuff.ToString()));
            }
        }

        // Same per-pass notification and step-end counting as the sync pass.
        if (nTotal > 0)
            DataSet.OnNewDataAdded(nTotal);

        if (scanErrorReceived)
        {
            _nBipotBoardsInMeasurement++;
            await HandleStepEndAsync();
        }

        if ((_stepsFinished || Aborted) && !IsFinished)
        {
            _meas_index = 0;
            _selectiveRecordIdx = 0;

            // Same close-down as the sync pass, split so the multiplexer call is awaited only for
            // a run that was not aborted.
            bool startMeas = !Aborted;
            if (startMeas)
                startMeas = await TryAdvanceMuxChannelAsync(true);

            if (startMeas)
            {
                await RestartBackgroundTimeAsync();
                return false;
            }
            else
            {
                await MeasurementEndedAsync();
                return true;
            }
        }

        return false;
    }

    void RestartBackgroundTime()
    {
        // this function is called when it is time to restart the measurement so that a new scan
        // is started.
        PretreatmentDone = false;
        // Switches to LastMuxChannel before InitTechs resets the counters and Start sends level 0
        // again.
        Conn.SetMuxChannel(LastMuxChannel);

        InitTechs();

        Start();
    }

    async Task RestartBackgroundTimeAsync()
    {
        // this function is called when it is time to restart the measurement so that a new scan
        // is started.
        PretreatmentDone = false;
        // Same order as RestartBackgroundTime: select the channel, rebuild the techniques, then
        // start.
        await Conn.SetMuxChannelAsync(LastMuxChannel);

        InitTechs();

        await StartAsync();
    }

    /// <summary>
    /// True when the last reading crossed an enabled limit of the multistep method itself. It is
    /// also true when the method supports charge limits and the last charge value, if not NaN,
    /// crossed an enabled one. Example: with an enabled maximum of 1.0, a reading of 1.2 returns
    /// true. A NaN reading never crosses a value limit, because comparisons with NaN are false.
    /// </summary>
    bool ScanErrorExceededRange(float cur)
    {
        // Methods without charge limits give null here, which skips the charge checks.
        IChargeLimits _vars = Method as IChargeLimits;

        return (Method.UseLimitMaxValue && cur > Method.LimitMaxValue) ||
               (Method.UseLimitMinValue && cur < Method.LimitMinValue) ||
               (_vars != null && ((_vars.UseChargeLimitMax && !double.IsNaN(_lastChargeValue) && _lastChargeValue > _vars.ChargeLimitMax) ||
                                  (_vars.UseChargeLimitMin && !double.IsNaN(_lastChargeValue) && _lastChargeValue < _vars.ChargeLimitMin)));
    }

    /// <summary>
    /// Stops the stopwatch and returns the connection to normal comm mode before the base end
    /// handling runs.
    /// </summary>
    protected override void MeasurementEnded()
    {
        fSWToPeak.Stop();

        Conn.SetCommMode(ClientConnection.CommMode.MODE_NORMAL);
        base.MeasurementEnded();
    }

    /// <summary>
    /// Async twin, with the same order: stopwatch, comm mode, then the base.
    /// </summary>
    protected async override Task MeasurementEndedAsync()
    {
        fSWToPeak.Stop();

        await Conn.SetCommModeAsync(ClientConnection.CommMode.MODE_NORMAL);
        await base.MeasurementEndedAsync();
    }

    /// <summary>
    /// Hold is reported as supported for this measurement type.
    /// </summary>
    public override bool SupportsHold()
    {
        return true;
    }
}
