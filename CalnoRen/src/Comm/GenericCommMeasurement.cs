/*
 * Reads a potentiostat's streamed measurement text from a buffer and turns each packet into
 * current, potential, time and optional extra-value readings in the measurement's data arrays.
 * Construction, either directly or through CreateAsync and then RunMeasurementTaskAsync, sets the
 * starting potential, the sweep direction and the step size. For cyclic voltammetry on the
 * CalnoRen device type it also sets a per-scan point limit. Each call of TryProcessData or
 * TryProcessDataAsync fills the buffer, may read a point-count header, then dispatches on the next
 * character until the buffer runs dry or a scan ends. New points are reported to DataSet in one
 * batch per call. At a scan end the code starts the next scan, moves to the next mux channel, or
 * ends the measurement and returns true; _currentPotential and _scanDirection carry the sweep
 * state between calls, so the stream must be processed in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System.Threading.Tasks;
using System.Linq;

namespace CalnoRen.Comm
{
    /// <summary>
    /// A high speed data aquisition with no intervention by the software in the 
    /// chain of command. Only the hardware end point is taken into account.
    /// </summary>
    public class GenericCommMeasurement : CommMeasurement
    {
        /// <summary>
        /// Amount added to _currentPotential, multiplied by _scanDirection, each time a point's
        /// potential is computed locally instead of read from the device.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float _stepPotential;
        /// <summary>
        /// Sweep sign, either 1 or -1; it is flipped when a cyclic voltammetry sweep would pass a
        /// vertex, and it multiplies every potential step.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float _scanDirection;
        /// <summary>
        /// Number of points after which a scan is treated as complete; the default of -1 switches
        /// that check off, and only cyclic voltammetry on the CalnoRen device type sets it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _pointsPerScan = -1;

        /// <exclude />
        internal GenericCommMeasurement(ClientConnection conn, Method method, int capacity, MeasType measType, Buffer bufStart = null)
            : base(conn, method, capacity, measType, false, bufStart)
        {
            // A descending method starts with a sign of -1, so each step lowers the computed
            // potential instead of raising it.
            _scanDirection = method.XDirection == CurveDirection.Ascending ? 1 : -1;

            // The first locally computed point carries the method's begin potential; later points
            // add one step each.
            this._currentPotential = method.BeginPotential;
            PotentialMethod meth = method as PotentialMethod;

            // Potential methods use the step reported by GetRealStepPotential for the connection's
            // capabilities, so the computed potentials follow what the hardware can actually
            // apply.
            if (meth != null)
            {
                SetStepPotential(meth.GetRealStepPotential(Conn.Capabilities));
            }
            else if (method is AmperometricDetection)
            {
                // For amperometric detection the step field takes the method's IntervalTime; any
                // other method type leaves the step at its default of zero, so the computed
                // potential stays at the begin potential.
                SetStepPotential(((AmperometricDetection)Method).IntervalTime);
            }

            CyclicVoltammetry cv = Method as CyclicVoltammetry;
            // Points per scan is twice the number of steps between the two vertices. For example,
            // vertices at -0.5 and 0.5 with a 0.01 step give 1.0 / 0.01 = 100, and 100 * 2 = 200.
            // Convert.ToUInt16 rounds the quotient to the nearest whole number and throws
            // OverflowException above 65535.
            if (cv != null && DeviceUsed == enumDeviceType.CalnoRen)
            {
                SetPointsPerScan(Convert.ToUInt16(Math.Abs(cv.Vtx2Potential - cv.Vtx1Potential) / cv.GetRealStepPotential(conn.Capabilities)) * 2);
            }
        }


        /// <summary>
        /// Only forwards its arguments to the base, including the TaskBarrier; the sweep state
        /// stays unset until RunMeasurementTaskAsync runs, which is why CreateAsync calls it
        /// straight after construction.
        /// </summary>
        internal GenericCommMeasurement(ClientConnection conn, Method meth, int cap, MeasType measType, Buffer bufStart = null, TaskBarrier synco = null)
            : base(conn, meth, cap, measType, bufStart, false, synco)
        {
        }

        /// <summary>Creates the measurement and runs its async set-up.</summary>
        internal static async Task<GenericCommMeasurement> CreateAsync(ClientConnection conn, Method meth, int cap, MeasType measType, Buffer bufStart = null, TaskBarrier synco = null)
        {
            // The object is built first, and its sweep state is only ready once the awaited set-up
            // below has completed; callers get the instance back only after that.
            var measurement = new GenericCommMeasurement(conn, meth, cap, measType, bufStart, synco);
            await measurement.RunMeasurementTaskAsync().ConfigureAwait(false);
            return measurement;
        }

        /// <exclude />
        internal override async Task RunMeasurementTaskAsync()
        {
            // The base set-up is awaited before any sweep state is set, so the initialisation
            // below runs after it has finished.
            await base.RunMeasurementTaskAsync();

            // Repeats the first constructor's initialisation of direction, begin potential, step
            // size and points per scan, for objects built through the TaskBarrier constructor.
            _scanDirection = Method.XDirection == CurveDirection.Ascending ? 1 : -1;

            this._currentPotential = Method.BeginPotential;
            PotentialMethod meth = Method as PotentialMethod;

            if (meth != null)
            {
                SetStepPotential(meth.GetRealStepPotential(Conn.Capabilities));
            }
            else if (Method is AmperometricDetection)
            {
                SetStepPotential(((AmperometricDetection)Method).IntervalTime);
            }

            CyclicVoltammetry cv = Method as CyclicVoltammetry;
            if (cv != null && DeviceUsed == enumDeviceType.CalnoRen)
            {
                // Same vertex-span formula as in the first constructor, using the capabilities of
                // this measurement's connection.
                SetPointsPerScan(Convert.ToUInt16(Math.Abs(cv.Vtx2Potential - cv.Vtx1Potential) / cv.GetRealStepPotential(Conn.Capabilities)) * 2);
            }
        }

        /// <summary>
        /// Private accessors for the per-scan limit and the step size; the processing methods read
        /// the fields only through these.
        /// </summary>
        int GetPointsPerScan()
        {
            return _pointsPerScan;
        }
        void SetPointsPerScan(int value)
        {
            _pointsPerScan = value;
        }
        float GetStepPotential()
        {
            return _stepPotential;
        }
        void SetStepPotential(float value)
        {
            _stepPotential = value;
        }

        /// <exclude />
        protected override bool TryProcessData()
        {
            // Pulls whatever the connection has delivered into the measurement buffer before
            // anything is parsed.
            _measBuff.FillBuffer();

            // An empty buffer means nothing arrived, so the call reports that the measurement has
            // not ended.
            if (_measBuff.CharsInBuffer == 0)
                return false;

            // A point-count header is expected only when data is not being sent during the
            // measurement, no count has been read yet (nPoints is -1), and the connection is
            // neither the PS4 nor the MS type.
            bool readFirst = !SendDataDuringMeasurement && nPoints == -1 && !(Conn is ClientConnectionPS4) && !(Conn is ClientConnectionMS);
            if (readFirst)
            {
                //get Nr of Points
                if (_measBuff.Peek() == 'S' && _measBuff.CharsInBuffer > 5)
                {
                    // Drops the 'S' marker, then reads the next four characters as the point
                    // count. The buffer must hold more than five characters, so at least one
                    // character follows the header.
                    _measBuff.Pop(1);
                    string hex_npoints = _measBuff.Pop(4);
                    nPoints = ClientConnection.HexToDec(hex_npoints);
                }
                else if (_measBuff.Peek() == 's')
                {
                    // A lower-case 's' is consumed and the call returns, leaving the rest of the
                    // buffer for the next call.
                    _measBuff.Pop(1);
                    return false;
                }
                else
                {
                    // Any other leading character is left in the buffer unread, so parsing waits
                    // until a header shows up.
                    return false;
                }

            }

            // True when any extra value is requested, except when the aux-input bit is set and the
            // device does not support auxiliary input.
            bool extraValues = Method.ExtraValueMsk != 0 && ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) != ExtraValueMask.AuxInput || Conn.Capabilities.SupportsAuxiliary || (Method.ExtraValueMsk & ExtraValueMask.AuxInput) != ExtraValueMask.AuxInput);

            // isSendData ends the parsing loop; isLimitHandler marks that a scan boundary was
            // reached and the scan-end logic below must run.
            bool isSendData = false;//send data 
            bool isLimitHandler = false;

            int maxMuxChannelSelected = Method.MaxMuxChannelSelected;
            var intervalTime = Method.GetIntervalTime(Conn.Capabilities);
            // Sweep bounds for the vertex check; for methods other than cyclic voltammetry they
            // stay at zero and are not used.
            float low = 0; float high = 0;
            if (Method is CyclicVoltammetry cv)
            {
                if (!Method.IsVersusOCP)
                {
                    low = Math.Min(cv.Vtx1Potential, cv.Vtx2Potential);
                    high = Math.Max(cv.Vtx1Potential, cv.Vtx2Potential);
                }
                else
                {
                    // In versus-OCP mode each vertex takes its OCP-relative value only when that
                    // parameter is flagged for OCP use and is a number; otherwise the plain vertex
                    // potential is used.
                    float vtx1 = cv.OCPUseIndexedPar(0) && !float.IsNaN(cv.VersusOCPVtx1Potential) ? cv.VersusOCPVtx1Potential : cv.Vtx1Potential;
                    float vtx2 = cv.OCPUseIndexedPar(1) && !float.IsNaN(cv.VersusOCPVtx2Potential) ? cv.VersusOCPVtx2Potential : cv.Vtx2Potential;
                    low = Math.Min(vtx1, vtx2);
                    high = Math.Max(vtx1, vtx2);
                }
            }

            // Counts the points parsed in this call, so DataSet is told how many new entries to
            // pick up.
            int dataPoints = 0;
            while (!isSendData)
            {
                int peek = _measBuff.Peek();
                if (Method is CyclicVoltammetry method)
                {
                    // The direction flips when half a step ahead would leave the bounds. For
                    // example, with bounds -0.5 and 0.5, a step of 0.01 and the potential at 0.5
                    // rising, 0.505 is above 0.5, so the sign becomes -1 and the next computed
                    // point is 0.49.
                    float nextPotential = _currentPotential + method.StepPotential * _scanDirection / 2;
                    if (nextPotential > high || nextPotential < low)
                    {
                        _scanDirection = -_scanDirection;
                    }
                }
                switch (peek)
                {
                    // A 'Y' packet carries only a raw current; its potential and time are computed
                    // here rather than read from the device.
                    case 'Y'://potentiostat
                        {
                            // On a PS4 connection a 'Y' character is discarded without reading a
                            // packet.
                            if (Conn is ClientConnectionPS4)
                            {
                                _measBuff.Pop(1);
                                break;
                            }
                            // Reads four characters of the 'Y' packet; a result of any other
                            // length adds no point and leaves the counters unchanged.
                            string hex_answer = Conn.ReadPacketWithTimeout('Y', 4, 10, false, _measBuff);
                            if (hex_answer.Length == 4)
                            {
                                dataPoints++;
                                PendingCount++;
                                int dec_answer = (int)ClientConnection.HexToDec(hex_answer);
                                // The raw value is converted by the current ADC, scaled by the
                                // minimum current range factor, and tagged with the maximum
                                // current range. Its status is taken from the raw value, cast to
                                // ushort.
                                CurrentData[0]?.Add(new CurrentReading(Method.Ranging.MinimumCurrentRange.Factor * Conn.Capabilities.ADCCurrent.FromRaw(dec_answer), Method.Ranging.MaximumCurrentRange, GetStatusFast((ushort)dec_answer)));
                                PotentialData[0]?.Add(new VoltageReading(_currentPotential, ReadingStatus.OK));
                                // The point just stored gets the current potential, and only then
                                // does the potential move one step in the sweep direction.
                                _currentPotential += GetStepPotential() * _scanDirection;
                                // PendingCount is raised before the time is computed, so the first
                                // 'Y' point of a scan gets TimeOffset plus one interval. For
                                // example, with an interval of 0.1 and an offset of 0, the third
                                // point gets 0.3.
                                TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                            }
                        }
                        break;
                    case 'U':
                        {
                            // ParseMeasurement reads a full status update from the buffer; a null
                            // result adds nothing and the loop peeks again.
                            Status update = Conn.ParseMeasurement(Method, _measBuff);
                            if (update != null)
                            {
                                CurrentReading ir = update.CurrentReading;
                                // A reading with no current range is given the maximum range, and
                                // its value is multiplied by that range's factor.
                                if (ir.CurrentRange == null)
                                {
                                    ir.CurrentRange = Method.Ranging.MaximumCurrentRange;
                                    ir.Value *= ir.CurrentRange.Factor;
                                }

                                // A time is appended only while TimeData holds exactly one entry
                                // per point counted so far. PendingCount is raised afterwards, so
                                // the first 'U' point of a scan gets TimeOffset plus zero
                                // intervals.
                                if (TimeData.Count == PendingCount)
                                {
                                    TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                                }

                                PotentialData[0]?.Add(update.PotentialReading);

                                CurrentData[0]?.Add(ir);

                                if (extraValues)
                                {
                                    // In forward/reverse mode both currents are kept as extra
                                    // values, and the main current array gets their difference.
                                    // For example, forward 5 and reverse 2 store 3.
                                    if (Method.ExtraValueMsk == ExtraValueMask.IForwardReverse)
                                    {
                                        var reverseReading = GetDataValueFromStatus(update);
                                        ExtraValueData[ExtraValueMask.Forward]?.Add(ir);
                                        ExtraValueData[ExtraValueMask.Reverse]?.Add(reverseReading);
                                        CurrentData[0][CurrentData[0].Count - 1] = new CurrentReading(ir.Value - reverseReading.Value, ir.CurrentRange, ir.ReadingStatus); // add forward - reverse to CurrentData
                                    }
                                    else
                                    {
                                        // Any other mask stores the single value taken from the
                                        // status under the mask itself as the dictionary key.
                                        ExtraValueData[Method.ExtraValueMsk].Add(GetDataValueFromStatus(update));

                                        if (Method.DefaultXAxis == DataArrayType.Potential && Method.ExtraValueMsk == ExtraValueMask.BipotWE)
                                        {
                                            if (Method.BipotModePS == Method.EnumCalnoRenBipotMode.offset)
                                            {
                                                // In offset mode the second working electrode's
                                                // potential is the main potential plus
                                                // BiPotPotential. For example, 0.2 V and 0.1 V give
                                                // 0.3 V.
                                                ExtraValueData[ExtraValueMask.BipotPotential].Add(new VoltageReading(update.PotentialReading.Value + Method.BiPotPotential, update.PotentialReading.ReadingStatus));
                                            }
                                        }
                                    }
                                }

                                PendingCount++;
                                dataPoints++;

                                // Once the per-scan limit is reached, sending during the
                                // measurement is forced on, the loop stops and scan-end handling
                                // runs. With the 200-point example this happens at the 200th 'U'
                                // point.
                                if (GetPointsPerScan() > -1 && PendingCount == GetPointsPerScan())
                                {
                                    SendDataDuringMeasurement = true; //force sending possible pending messages
                                    isSendData = true;
                                    isLimitHandler = true;
                                }
                            }
                        }
                        break;
                    case 'P'://multimeasurement
                        {
                            // A PS4 'P' packet is read as device info and decoded by the
                            // connection's TryGet methods instead of the fixed hex layout below.
                            if (Conn is ClientConnectionPS4)
                            {
                                ClientConnectionPS4 ps4Conn = Conn as ClientConnectionPS4;
                                string hex_answer = ps4Conn.ReadDeviceInfo(_measBuff);
                                if (!string.IsNullOrEmpty(hex_answer))
                                {
                                    // In alternating mux mode one packet holds readings for
                                    // several channels, and reading i goes to channel i. A failed
                                    // parse throws InvalidOperationException.
                                    if (Method.MuxMethod == MuxMethod.Alternatingly)
                                    {
                                        if (!ps4Conn.TryGetMeasurementValues(hex_answer, out List<CurrentReading> currents, out List<VoltageReading> potentials))
                                            throw new InvalidOperationException("Parsing of mux response failed");
                                        for (int ch = 0; ch < currents.Count; ch++)
                                        {
                                            CurrentData[ch]?.Add(currents[ch]);
                                            PotentialData[ch]?.Add(potentials[ch]);
                                        }
                                    }
                                    else
                                    {
                                        // In non-alternating mode the cell current must decode, or
                                        // NotImplementedException is thrown; for open circuit
                                        // potentiometry the current is stored as zero.
                                        if (!ps4Conn.TryGetCellCurrentReading(hex_answer, out CurrentReading current))
                                            throw new NotImplementedException();
                                        if (Method is OpenCircuitPotentiometry)
                                        {
                                            current.Value = 0;
                                        }
                                        // When the packet has no potential, the locally tracked
                                        // potential is used and advanced by one step, like a 'Y'
                                        // point.
                                        if (!ps4Conn.TryGetPotentialReading(hex_answer, out VoltageReading potential, Method.MethodIsGalvanostatic ? ReadingStatus.Unknown : ReadingStatus.OK))
                                        {
                                            potential = new VoltageReading(_currentPotential, ReadingStatus.OK);
                                            _currentPotential += GetStepPotential() * _scanDirection;
                                        }
                                        PotentialData[0]?.Add(potential);
                                        CurrentData[0]?.Add(current);

                                        // Each extra value is stored only when its bit is set in
                                        // the mask and the packet decodes it; a value that fails
                                        // to decode is skipped without stopping the point.
                                        if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary)
                                        {
                                            if (ps4Conn.TryGetElapsedTime(hex_answer, out uint raw))
                                                ExtraValueData[ExtraValueMask.AuxInput].Add(new GenericValue(Conn.AuxInputSelected.ConvertAuxValue(Conn.Capabilities.ADCAuxiliary.FromRaw(raw))));
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                                        {
                                            if (ps4Conn.TryGetBiPotCurrentReading(hex_answer, out CurrentReading bipotcurrent))
                                            {
                                                ExtraValueData[ExtraValueMask.BipotWE].Add(bipotcurrent);
                                                if (Method.DefaultXAxis == DataArrayType.Potential && Method.BipotModePS == Method.EnumCalnoRenBipotMode.offset)
                                                {
                                                    // Same offset rule as for 'U' updates, using the
                                                    // potential decoded from the PS4 packet.
                                                    ExtraValueData[ExtraValueMask.BipotPotential].Add(new VoltageReading(potential.Value + Method.BiPotPotential, potential.ReadingStatus));
                                                }
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.Reverse) == ExtraValueMask.Reverse)
                                        {
                                            if (ps4Conn.TryGetRangeCurrentReading(hex_answer, out CurrentReading rev))
                                            {
                                                ExtraValueData[ExtraValueMask.Reverse].Add(rev);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.Forward) == ExtraValueMask.Forward)
                                        {
                                            if (ps4Conn.TryGetFilterCurrentReading(hex_answer, out CurrentReading forw))
                                            {
                                                ExtraValueData[ExtraValueMask.Forward].Add(forw);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
                                        {
                                            if (ps4Conn.TryGetOffsetPotentialReading(hex_answer, out VoltageReading ce, ReadingStatus.Unknown))
                                            {
                                                ExtraValueData[ExtraValueMask.CEPotential].Add(ce);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
                                        {
                                            if (ps4Conn.TryGetEPotentialReading(hex_answer, out VoltageReading re, ReadingStatus.Unknown))
                                            {
                                                ExtraValueData[ExtraValueMask.PotentialExtraRE].Add(re);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
                                        {
                                            if (ps4Conn.TryGetYCurrentReading(hex_answer, out CurrentReading wej))
                                            {
                                                ExtraValueData[ExtraValueMask.CurrentExtraWE].Add(wej);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent)
                                        {
                                            if (ps4Conn.TryGetLowCurrentReading(hex_answer, out CurrentReading outp))
                                            {
                                                ExtraValueData[ExtraValueMask.DCcurrent].Add(outp);
                                            }
                                        }
                                    }

                                    // Same time rule as for 'U' points; one time entry and one
                                    // counted point per packet, whatever the channel count.
                                    if (TimeData.Count == PendingCount)
                                    {
                                        TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                                    }

                                    PendingCount++;
                                    dataPoints++;

                                }
                                break;
                            }
                            // A plain 'P' packet holds eight characters per selected mux channel.
                            // For example, with two channels the read asks for 16 characters, and
                            // an empty result adds nothing.
                            string hex_answer2 = Conn.ReadPacketWithTimeout('P', (int)maxMuxChannelSelected * 8, 10, false, _measBuff);
                            if (hex_answer2 != string.Empty)
                            {
                                for (int i = 0; i < hex_answer2.Length; i += 8)
                                {
                                    // Each eight-character group belongs to one channel. For
                                    // example, the group starting at offset 8 is channel 1.
                                    int channel = i / 8;
                                    string hex_potstat = hex_answer2.Substring(i, 8);
                                    sbyte hex_bl = (sbyte)ClientConnection.HexToDec(hex_potstat.Substring(6, 1));
                                    sbyte hex_cr = (sbyte)ClientConnection.HexToDec(hex_potstat.Substring(7, 1));
                                    var readedCR = CurrentRange.FromCRByte(hex_cr);
                                    ReadingStatus crStatus = ReadingStatus.OK;
                                    // Characters 0 to 3 hold the raw ADC value, character 6 holds
                                    // the status flags and character 7 holds the current range
                                    // code.
                                    int dec_answer = (int)ClientConnection.HexToDec(hex_potstat.Substring(0, 4));

                                    // In galvanostatic mode the raw value is a potential, and the
                                    // stored current is the method's applied current and range
                                    // with OK status.
                                    if (Method.MethodIsGalvanostatic)
                                    {
                                        crStatus = GetStatusFast(dec_answer);
                                        float ePot = Conn.Capabilities.ADCPotential.FromRaw(dec_answer);
                                        PotentialData[channel].Add(new VoltageReading(ePot, crStatus));
                                        CurrentData[channel].Add(new CurrentReading(((IPotentiometric)Method).Current, ((IPotentiometric)Method).AppliedCurrentRange, ReadingStatus.OK));
                                    }
                                    else
                                    {
                                        // Flag bit 2 marks overload and bit 4 marks underload;
                                        // underload is checked second, so it wins when both bits
                                        // are set.
                                        if ((hex_bl & 2) == 2) crStatus = ReadingStatus.Overload;
                                        if ((hex_bl & 4) == 4) crStatus = ReadingStatus.Underload;

                                        float iCell = Conn.Capabilities.ADCCurrent.FromRaw(dec_answer);
                                        // The ADC current is scaled by the factor of the range
                                        // read from the packet, and that range is stored with the
                                        // reading.
                                        iCell *= readedCR.Factor;

                                        CurrentData[channel].Add(new CurrentReading(iCell, readedCR, crStatus));

                                        crStatus = GetStatusFast(dec_answer);
                                        // Potentiostatic multi-channel points record the method's
                                        // begin potential, with a status derived from the raw
                                        // value.
                                        PotentialData[channel].Add(new VoltageReading(Method.BeginPotential, crStatus));
                                    }
                                }

                                if (TimeData.Count == PendingCount)
                                {
                                    TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                                }

                                PendingCount++;
                                dataPoints++;
                            }
                        }
                        break;
                    // '*' ends the current scan: it is consumed, the computed potential returns to
                    // the begin potential, and the scan-end handling below runs.
                    case '*'://start again
                        _measBuff.Pop(1);
                        isSendData = true;
                        isLimitHandler = true;
                        _currentPotential = Method.BeginPotential;
                        break;
                    case '!'://curvetype change
                    // These markers carry no data and are dropped.
                    case 'Q':
                        _measBuff.Pop(1);
                        break;
                    default:
                        // A peek result of -1 means the buffer is exhausted and the loop stops;
                        // any other unknown character throws CommException with the buffer
                        // contents.
                        if (peek != -1)
                            throw new CommException(Resources.Messages.InvalidData, new UnknownDataException(_measBuff.ToString()));
                        isSendData = true;
                        break;
                }
            }

            // All current, potential, extra-value and time arrays are handed to DataSet in one
            // call, together with the number of points added in this call.
            if (dataPoints > 0)
            {
                List<DataArray> dataArrayList = new List<DataArray>();
                dataArrayList.AddRange(CurrentData);
                dataArrayList.AddRange(PotentialData);

                foreach (DataArray da in ExtraValueData.Values)
                {
                    dataArrayList.Add(da);
                }

                if (TimeData != null)
                    dataArrayList.Add(TimeData);

                DataSet.OnNewDataAdded(dataPoints, dataArrayList);
            }

            // Scan-end handling resets the pending point count and clears nPoints to -1, so a
            // header is looked for again where one is expected.
            if (isLimitHandler)
            {
                PendingCount = 0;
                nPoints = -1;

                //check if more measurement is done, or if another scan has to be performed
                if (!Aborted)
                {
                    // The scan counter advances only when the next buffered character is not
                    // another '*'.
                    if (_measBuff.Peek() != '*')
                    {
                        _iScan++;
                        if (_iScan < Method.nScans)
                        {
                            // While scans remain, the next scan is set up and the call returns
                            // false, so processing continues.
                            InitScan(_iScan, string.Empty, false);
                            return false;
                        }
                    }

                    // With all scans done, a remaining mux channel keeps the measurement running.
                    if (TryAdvanceMuxChannel(false))//if multimeasurement and not all cells are measured
                        return false;

                }

                // An aborted measurement skips the scan and channel checks and ends here; the true
                // result tells the caller the measurement is over.
                MeasurementEnded();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Async twin of TryProcessData with the same packet handling, awaiting every buffer and
        /// connection call and returning true only when the measurement has ended.
        /// </summary>
        async protected override Task<bool> TryProcessDataAsync()
        {
            // The buffer is filled asynchronously before parsing, and an empty buffer returns
            // false as in the synchronous path.
            await _measBuff.FillBufferAsync();

            if (_measBuff.CharsInBuffer == 0)
                return false;

            // Same header rule as the synchronous path, including the exclusion for the MS
            // connection.
            bool readFirst = !SendDataDuringMeasurement && nPoints == -1 && !(Conn is ClientConnectionPS4) && !(Conn is ClientConnectionMS);
            if (readFirst)
            {
                //get Nr of Points
                if (await _measBuff.PeekAsync() == 'S' && _measBuff.CharsInBuffer > 5)
                {
                    await _measBuff.PopAsync(1);
                    string hex_npoints = await _measBuff.PopAsync(4);
                    nPoints = ClientConnection.HexToDec(hex_npoints);
                }
                else if (await _measBuff.PeekAsync() == 's')
                {
                    await _measBuff.PopAsync(1);
                    return false;
                }
                else
                {
                    return false;
                }
            }

            // Same rule as the synchronous path: extra values are handled unless only unsupported
            // auxiliary input would make them apply.
            bool extraValues = Method.ExtraValueMsk != 0 && ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) != ExtraValueMask.AuxInput || Conn.Capabilities.SupportsAuxiliary || (Method.ExtraValueMsk & ExtraValueMask.AuxInput) != ExtraValueMask.AuxInput);

            bool isSendData = false;//send data 
            bool isLimitHandler = false;

            int maxMuxChannelSelected = Method.MaxMuxChannelSelected;
            var intervalTime = Method.GetIntervalTime(Conn.Capabilities);

            // Lower and upper vertex bounds used by the reversal check; they stay at zero for
            // other methods.
            float potstart = 0, potend = 0;

            if (Method is CyclicVoltammetry cv)
            {
                if (!Method.IsVersusOCP)
                {
                    potstart = Math.Min(cv.Vtx1Potential, cv.Vtx2Potential);
                    potend = Math.Max(cv.Vtx1Potential, cv.Vtx2Potential);
                }
                else
                {
                    float vtx1 = cv.OCPUseIndexedPar(0) && !float.IsNaN(cv.VersusOCPVtx1Potential) ? cv.VersusOCPVtx1Potential : cv.Vtx1Potential;
                    float vtx2 = cv.OCPUseIndexedPar(1) && !float.IsNaN(cv.VersusOCPVtx2Potential) ? cv.VersusOCPVtx2Potential : cv.Vtx2Potential;
                    potstart = Math.Min(vtx1, vtx2);
                    potend = Math.Max(vtx1, vtx2);
                }
            }

            int nr = 0;

            // The loop also stops once at least one point has been parsed and the buffer's text is
            // empty; before the first point it keeps peeking until the buffer returns -1.
            while (!isSendData && (_measBuff.TextBuilder.Length != 0 || nr <= 0))
            {
                int next = await _measBuff.PeekAsync();
                if (Method is CyclicVoltammetry)
                {
                    // Reversal uses half of the step from GetStepPotential against the vertex
                    // bounds.
                    float nextPotential = _currentPotential + GetStepPotential() * _scanDirection / 2;
                    if (nextPotential > potend || nextPotential < potstart)
                    {
                        _scanDirection = -_scanDirection;
                    }
                }
                switch (next)
                {
                    case 'Y'://potentiostat
                        {
                            if (Conn is ClientConnectionPS4)
                            {
                                _= await _measBuff.PopAsync(1);
                                break;
                            }
                            // Reads the four-character 'Y' packet asynchronously; points are built
                            // as in the synchronous path.
                            string s_answer = await Conn.ReadPacketWithTimeoutAsync('Y', 4, 10, false, _measBuff);
                            if (s_answer.Length == 4)
                            {
                                nr++;
                                PendingCount++;
                                int i_answer = (int)ClientConnection.HexToDec(s_answer);
                                CurrentData[0]?.Add(new CurrentReading(Method.Ranging.MinimumCurrentRange.Factor * Conn.Capabilities.ADCCurrent.FromRaw(i_answer), Method.Ranging.MaximumCurrentRange, GetStatusFast((ushort)i_answer)));
                                PotentialData[0]?.Add(new VoltageReading(_currentPotential, ReadingStatus.OK));
                                _currentPotential += GetStepPotential() * _scanDirection;
                                TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                            }
                        }
                        break;
                    case 'U':
                        {
                            // Status updates are parsed asynchronously; a null result adds
                            // nothing.
                            Status update = await Conn.ParseMeasurementAsync(Method, _measBuff);
                            if (update != null)
                            {
                                CurrentReading ir = update.CurrentReading;
                                if (ir.CurrentRange == null)
                                {
                                    ir.CurrentRange = Method.Ranging.MaximumCurrentRange;
                                    ir.Value *= ir.CurrentRange.Factor;
                                }

                                if (TimeData.Count == PendingCount)
                                {
                                    TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                                }

                                VoltageReading pr;
                                // For Emstat3BP capabilities in constant PolyStat mode, the stored
                                // potential is the negated BiPotPotential with OK status instead
                                // of the potential in the update.
                                if (Conn.Capabilities is Emstat3BPCapabilities && Method.PolyStatMode == PolyEmStatMethodEx.enumEMode.constant)
                                {
                                    pr = new VoltageReading(Method.BiPotPotential * -1, ReadingStatus.OK);
                                }
                                else
                                {
                                    pr = update.PotentialReading;
                                }

                                PotentialData[0]?.Add(pr);
                                CurrentData[0]?.Add(ir);

                                if (extraValues)
                                {
                                    if (Method.ExtraValueMsk == ExtraValueMask.IForwardReverse)
                                    {
                                        var reverseReading = GetDataValueFromStatus(update);
                                        ExtraValueData[ExtraValueMask.Forward]?.Add(ir);
                                        ExtraValueData[ExtraValueMask.Reverse]?.Add(reverseReading);
                                        CurrentData[0][CurrentData[0].Count - 1] = new CurrentReading(ir.Value - reverseReading.Value, ir.CurrentRange, ir.ReadingStatus); // add forward - reverse to CurrentData
                                    }
                                    else
                                    {
                                        ExtraValueData[Method.ExtraValueMsk].Add(GetDataValueFromStatus(update));

                                        if (Method.DefaultXAxis == DataArrayType.Potential && Method.ExtraValueMsk == ExtraValueMask.BipotWE)
                                        {
                                            if (Method.BipotModePS == Method.EnumCalnoRenBipotMode.offset)
                                                ExtraValueData[ExtraValueMask.BipotPotential].Add(new VoltageReading(update.PotentialReading.Value + Method.BiPotPotential, update.PotentialReading.ReadingStatus));
                                        }
                                    }
                                }

                                PendingCount++;
                                nr++;

                                // Reaching the per-scan point limit ends the scan just as in the
                                // synchronous path.
                                if (GetPointsPerScan() > -1 && PendingCount == GetPointsPerScan())
                                {
                                    SendDataDuringMeasurement = true; //force sending possible pending messages
                                    isSendData = true;
                                    isLimitHandler = true;
                                }
                            }
                        }
                        break;
                    case 'P'://multimeasurement
                        {
                            if (Conn is ClientConnectionPS4)
                            {
                                ClientConnectionPS4 ps4Conn = Conn as ClientConnectionPS4;
                                // PS4 packets are read asynchronously and decoded as in the
                                // synchronous path.
                                string ps4_answer = await ps4Conn.ReadDeviceInfoAsync(_measBuff);
                                if (!string.IsNullOrEmpty(ps4_answer))
                                {
                                    if (Method.MuxMethod == MuxMethod.Alternatingly)
                                    {
                                        if (!ps4Conn.TryGetMeasurementValues(ps4_answer, out List<CurrentReading> currents, out List<VoltageReading> potentials))
                                            throw new InvalidOperationException("Parsing of mux response failed");
                                        for (int ch = 0; ch < currents.Count; ch++)
                                        {
                                            CurrentData[ch]?.Add(currents[ch]);
                                            PotentialData[ch]?.Add(potentials[ch]);
                                        }
                                    }
                                    else
                                    {
                                        if (!ps4Conn.TryGetCellCurrentReading(ps4_answer, out CurrentReading current))
                                            throw new NotImplementedException();
                                        if (Method is OpenCircuitPotentiometry)
                                        {
                                            current.Value = 0;
                                        }
                                        if (!ps4Conn.TryGetPotentialReading(ps4_answer, out VoltageReading potential, Method.MethodIsGalvanostatic ? ReadingStatus.Unknown : ReadingStatus.OK))
                                        {
                                            potential = new VoltageReading(_currentPotential, ReadingStatus.OK);
                                            _currentPotential += GetStepPotential() * _scanDirection;
                                        }
                                        PotentialData[0]?.Add(potential);
                                        CurrentData[0]?.Add(current);

                                        if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput && Conn.Capabilities.SupportsAuxiliary)
                                        {
                                            if (ps4Conn.TryGetElapsedTime(ps4_answer, out uint raw))
                                                ExtraValueData[ExtraValueMask.AuxInput].Add(new GenericValue(Conn.AuxInputSelected.ConvertAuxValue(Conn.Capabilities.ADCAuxiliary.FromRaw(raw))));
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                                        {
                                            if (ps4Conn.TryGetBiPotCurrentReading(ps4_answer, out CurrentReading bipotcurrent))
                                            {
                                                ExtraValueData[ExtraValueMask.BipotWE].Add(bipotcurrent);
                                                if (Method.DefaultXAxis == DataArrayType.Potential && Method.BipotModePS == Method.EnumCalnoRenBipotMode.offset)
                                                {
                                                    ExtraValueData[ExtraValueMask.BipotPotential].Add(new VoltageReading(potential.Value + Method.BiPotPotential, potential.ReadingStatus));
                                                }
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.Reverse) == ExtraValueMask.Reverse)
                                        {
                                            if (ps4Conn.TryGetRangeCurrentReading(ps4_answer, out CurrentReading rev))
                                            {
                                                ExtraValueData[ExtraValueMask.Reverse].Add(rev);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.Forward) == ExtraValueMask.Forward)
                                        {
                                            if (ps4Conn.TryGetFilterCurrentReading(ps4_answer, out CurrentReading forw))
                                            {
                                                ExtraValueData[ExtraValueMask.Forward].Add(forw);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
                                        {
                                            if (ps4Conn.TryGetOffsetPotentialReading(ps4_answer, out VoltageReading ce, ReadingStatus.Unknown))
                                            {
                                                ExtraValueData[ExtraValueMask.CEPotential].Add(ce);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.PotentialExtraRE) == ExtraValueMask.PotentialExtraRE)
                                        {
                                            if (ps4Conn.TryGetEPotentialReading(ps4_answer, out VoltageReading re, ReadingStatus.Unknown))
                                            {
                                                ExtraValueData[ExtraValueMask.PotentialExtraRE].Add(re);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.CurrentExtraWE) == ExtraValueMask.CurrentExtraWE)
                                        {
                                            if (ps4Conn.TryGetYCurrentReading(ps4_answer, out CurrentReading wej))
                                            {
                                                ExtraValueData[ExtraValueMask.CurrentExtraWE].Add(wej);
                                            }
                                        }

                                        if ((Method.ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent)
                                        {
                                            if (ps4Conn.TryGetLowCurrentReading(ps4_answer, out CurrentReading outp))
                                            {
                                                ExtraValueData[ExtraValueMask.DCcurrent].Add(outp);
                                            }
                                        }
                                    }

                                    if (TimeData.Count == PendingCount)
                                    {
                                        TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                                    }

                                    PendingCount++;
                                    nr++;
                                }
                                break;
                            }
                            // Non-PS4 multi-channel packet read asynchronously, eight characters
                            // per selected channel.
                            string s_answer = await Conn.ReadPacketWithTimeoutAsync('P', (int)maxMuxChannelSelected * 8, 10, false, _measBuff);
                            if (s_answer != string.Empty)
                            {
                                for (int i = 0; i < s_answer.Length; i += 8)
                                {
                                    int channel = i / 8;
                                    string hex_potstat = s_answer.Substring(i, 8);
                                    sbyte hex_bl = (sbyte)ClientConnection.HexToDec(hex_potstat.Substring(6, 1));
                                    sbyte hex_cr = (sbyte)ClientConnection.HexToDec(hex_potstat.Substring(7, 1));
                                    var readedCR = CurrentRange.FromCRByte(hex_cr);
                                    ReadingStatus crStatus = ReadingStatus.OK;

                                    int dec_answer = (int)ClientConnection.HexToDec(hex_potstat.Substring(0, 4));

                                    if (Method.MethodIsGalvanostatic)
                                    {
                                        crStatus = GetStatusFast(dec_answer);
                                        float ePot = Conn.Capabilities.ADCPotential.FromRaw(dec_answer);
                                        PotentialData[channel].Add(new VoltageReading(ePot, crStatus));
                                        CurrentData[channel].Add(new CurrentReading(((IPotentiometric)Method).Current, ((IPotentiometric)Method).AppliedCurrentRange, ReadingStatus.OK));
                                    }
                                    else
                                    {
                                        // Bit 2 sets overload and bit 4 sets underload, with
                                        // underload winning when both are set.
                                        if ((hex_bl & 2) == 2) crStatus = ReadingStatus.Overload;
                                        if ((hex_bl & 4) == 4) crStatus = ReadingStatus.Underload;

                                        float iCell = Conn.Capabilities.ADCCurrent.FromRaw(dec_answer);
                                        iCell *= readedCR.Factor;

                                        CurrentData[channel].Add(new CurrentReading(iCell, readedCR, crStatus));

                                        crStatus = GetStatusFast(dec_answer);
                                        // The begin potential is stored with OK status for each
                                        // channel.
                                        PotentialData[channel].Add(new VoltageReading(Method.BeginPotential, ReadingStatus.OK));
                                    }
                                }

                                if (TimeData.Count == PendingCount)
                                {
                                    TimeData.Add(new GenericValue(TimeOffset + intervalTime * PendingCount));
                                }

                                PendingCount++;
                                nr++;
                            }
                        }
                        break;
                    // Scan end: consumes '*', resets the computed potential and triggers scan-end
                    // handling.
                    case '*'://start again
                        await _measBuff.PopAsync(1);
                        isSendData = true;
                        isLimitHandler = true;
                        _currentPotential = Method.BeginPotential;
                        break;
                    case '!'://curvetype change
                    case 'Q':
                        await _measBuff.PopAsync(1);
                        break;
                    default:
                        if (next != -1)
                            throw new CommException(Resources.Messages.InvalidData, new UnknownDataException(_measBuff.ToString()));
                        isSendData = true;
                        break;
                }
            }

            // Newly parsed points are reported to DataSet in one batch.
            if (nr > 0)
            {
                List<DataArray> dataArrayList = new List<DataArray>();

                dataArrayList.AddRange(CurrentData);
                dataArrayList.AddRange(PotentialData);
                foreach (DataArray da in ExtraValueData.Values)
                {
                    dataArrayList.Add(da);
                }

                if (TimeData != null)
                    dataArrayList.Add(TimeData);

                DataSet.OnNewDataAdded((int)nr, dataArrayList);
            }

            // Pending count and nPoints are reset before deciding between another scan, another
            // channel or the end.
            if (isLimitHandler)
            {
                PendingCount = 0;
                nPoints = -1;

                //check if more measurement is done, or if another scan has to be performed
                if (!Aborted)
                {
                    // The scan counter advances only when the next character is not another '*'.
                    if (await _measBuff.PeekAsync() != '*')
                    {
                        _iScan++;
                        if (_iScan < Method.nScans)
                        {
                            // Sets up the next scan and returns false so processing continues.
                            InitScan(_iScan, string.Empty, true);
                            return false;
                        }
                    }

                    // A remaining mux channel keeps the measurement running.
                    if (await TryAdvanceMuxChannelAsync(false))//if multimeasurement and not all cells are measured
                        return false;

                }
                // The measurement is ended asynchronously, and true tells the caller that
                // processing is finished.
                await MeasurementEndedAsync();
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
