/*
 * Collects pairs of potential and time from the instrument and plots time against potential on a
 * live curve. Two wire formats are handled: a ClientConnectionPS4 streams 'P' lines ended by '*',
 * while other connections send a hex point count and then one block of hex time values on an
 * evenly stepped potential axis. InitScan must run before data arrives, because it creates the
 * time array and the curve that TryProcessData and TryProcessDataAsync fill. Both processing
 * methods return false while data is incomplete or another mux channel follows, and true after
 * ending the measurement.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using System;

using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    public class ChronoPotStrippingMeasurement : CommMeasurement
    {   
        /// <summary>
        /// Time values for the current scan; replaced on each InitScan call and registered in
        /// DataSet under the InverseDerative_dtdE type, not under Time.
        /// </summary>
        private DataArray _timeArray;

        // Created for the asynchronous run; the barrier coordinates tasks over connections.
        internal ChronoPotStrippingMeasurement(ClientConnection conn, Method method, int nSamples,MeasType measType, TaskBarrier taskBarrier) : base(conn, method, nSamples, measType, conn.GetBuffer(), false, taskBarrier)
        {
        }

        /// <summary>
        /// Unlike the barrier constructor, this one drops any Time-typed array from DataSet and
        /// clears TimeData at once; the asynchronous path does the same only after the base run in
        /// RunMeasurementTaskAsync.
        /// </summary>
        internal ChronoPotStrippingMeasurement(ClientConnection conn, Method method, int nSamples,MeasType measType) : base(conn, method, nSamples, measType, false, conn.GetBuffer())
        {
            DataSet.RemoveType(DataArrayType.Time);
            TimeData = null;
        }

        internal override async Task RunMeasurementTaskAsync()
        {
            // Removal follows the base run, so any Time array present during the run is dropped
            // afterwards, leaving _timeArray as the time data.
            await base.RunMeasurementTaskAsync();

            DataSet.RemoveType(DataArrayType.Time);
            TimeData = null;
        }

        public override void Abort()
        {
            // Set before the base abort so the mux check at the end of TryProcessData sees it and
            // ends the measurement instead of moving to the next channel.
            Aborted = true;
            base.Abort();
        }

        public override async Task AbortAsync()
        {
            Aborted = true;
            await base.AbortAsync();
        }

        protected override bool TryProcessData()
        {
            // A ClientConnectionPS4 selects the streaming line format; any other connection uses
            // the hex block format below.
            Comm.ClientConnectionPS4 conn = Conn is Comm.ClientConnectionPS4 ? Conn as Comm.ClientConnectionPS4 : null;
            if (conn != null)
            {
                bool more = true;
                while (more)
                {
                    // Refilled on each pass; a Peek of -1 means the buffer is empty and false is
                    // returned so the call is retried later.
                    _measBuff.FillBuffer();
                    int firstChar = _measBuff.Peek();
                    switch (firstChar)
                    {
                        case -1:
                            {
                                return false;
                            }
                        case '!':
                        case '?':
                            {
                                throw new CommException(Resources.DataCommThreadRestart);
                            }
                        case 'P':
                            {
                                // An empty reading means the line is not complete yet, so false is
                                // returned and points already added stay in the arrays.
                                string reading = conn.ReadDeviceInfo(_measBuff);
                                if (!string.IsNullOrEmpty(reading))
                                {
                                    
                                    VoltageReading potential;
                                    // Each 'P' line carries both the potential and the time;
                                    // failing to parse either throws.
                                    if (!conn.TryGetPotentialReading(reading, out potential, ReadingStatus.Unknown))
                                        throw new NotImplementedException();             
                                    GenericValue time;
                                    if (!conn.TryGetGenericValue(reading, out time))
                                        throw new NotImplementedException();

                                    // One pair per line: potential into the first potential array,
                                    // time into the current _timeArray.
                                    PotentialData[0]?.Add(potential);
                                    _timeArray.Add(time);
                                
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            }
                        // '*' terminates the stream: it is consumed and the loop ends, falling
                        // through to smoothing and the end-of-measurement check.
                        case '*':
                            _measBuff.Pop(1);
                            more = false;
                            break;
                        default:
                            throw new CommException(Resources.UnknownResponseReceived, new UnknownDataException(_measBuff.ToString()));
                    }
                }
            }
            else
            {
                // nPoints of -1 means the header has not been read; after it is set, calls that
                // return false on a short buffer skip straight to waiting for the data block.
                if (nPoints == -1)
                {
                    string nVals = Conn.ReadPacketWithTimeout('W', 4, 10, false, null);
                    if (nVals == string.Empty)
                        return false;
                    // The hex count is halved, e.g. "0010" gives 16 / 2 = 8, and the increment
                    // below makes 9.
                    nPoints = Convert.ToInt16(ClientConnection.HexToDec(nVals) / 2);

                    // Counts above 0x4000 (16384) are treated as zero, which the increment turns
                    // into one point.
                    if (nPoints > 0b100_0000_0000_0000/*0x4000*/)
                        nPoints = 0;

                    nPoints++;
                }

                Conn.GetBuffer().FillBuffer();
                // Five chars for the start potential and its separator, five per point, plus one
                // more: for 9 points, 9 * 5 + 6 = 51 chars must be buffered before anything is
                // popped.
                int nDataBytes = (((int)nPoints) * 5) + 6;

                // 4 hex + newline = 5 chars per point
                if (nPoints > 0 && Conn.GetBuffer().CharsInBuffer >= nDataBytes)
                {
                    string data = Conn.GetBuffer().Pop((((int)nPoints) * 5) + 6);
                    // work around bug in firmware
                    if (nPoints > 3)
                        nPoints -= 3;
                    // Potential is not sent per point: it starts at the raw ADC value in the first
                    // 4 chars and grows by GetPotentialStep for each point.
                    float potentialStart = Conn.Capabilities.ADCPotential.FromRaw((int)ClientConnection.HexToDec(data.Substring(0, 4)));
                    float potentialStep = Conn.Capabilities.GetPotentialStep();
                    // With 9 points popped, the adjustment above leaves 6 parsed; the last three
                    // slots are read from the buffer but not stored.
                    for (int i = 0; i < nPoints; i++)
                    {
                        // Point i sits at offset 5 + 5i, so point 0 is chars 5-8 and point 1 is
                        // chars 10-13; its hex value divided by GetTimeDivisor gives the time.
                        string valStr = data.Substring(i * 5 + 5, 4);
                        float time = Convert.ToSingle(ClientConnection.HexToDec(valStr) / Conn.Capabilities.GetTimeDivisor());


                        PotentialData[0].Add(new CalnoRen.Data.GenericValue(potentialStart));
                        _timeArray.Add(new CalnoRen.Data.GenericValue(time));
                        potentialStart += potentialStep;
                    }
                }
                else
                {
                    return false;
                }
            }
            // Smooth(3) runs over the whole _timeArray after each completed stream or block, then
            // listeners get the new count.
            _timeArray.Smooth(3);
            DataSet.OnNewDataAdded(_timeArray.Count);

            // If not aborted and another mux channel is available, this channel's live curve is
            // closed and false keeps the measurement going; otherwise the measurement ends and
            // true is returned.
            if (!Aborted && TryAdvanceMuxChannel(false))
            {
                LiveCurves[0].Finish(true);
                return false;
            }
            MeasurementEnded();
            return true;
        }

        protected override async Task<bool> TryProcessDataAsync()
        {
            // Same two formats and the same parsing as TryProcessData, using the asynchronous
            // buffer and connection calls.
            Comm.ClientConnectionPS4 conn = Conn is Comm.ClientConnectionPS4 ? Conn as Comm.ClientConnectionPS4 : null;
            if (conn != null)
            {
                // Filled once before the loop rather than on each pass; a PeekAsync of -1 returns
                // false so the call is retried later.
                await _measBuff.FillBufferAsync();
                bool more = true;
                while (more)
                {
                    int firstChar = await _measBuff.PeekAsync();
                    switch (firstChar)
                    {
                        case -1:
                            {
                                return false;
                            }
                        case '!':
                        case '?':
                            {
                                throw new CommException(Resources.DataCommThreadRestart);
                            }
                        case 'P':
                            {
                                string reading = await conn.ReadDeviceInfoAsync(_measBuff);
                                if (!string.IsNullOrEmpty(reading))
                                {

                                    VoltageReading potential;
                                    if (!conn.TryGetPotentialReading(reading, out potential, ReadingStatus.Unknown))
                                        throw new NotImplementedException();
                                    GenericValue time;
                                    if (!conn.TryGetGenericValue(reading, out time))
                                        throw new NotImplementedException();

                                    PotentialData[0]?.Add(potential);
                                    _timeArray.Add(time);

                                }
                                else
                                {
                                    return false;
                                }
                                break;
                            }
                        case '*':
                            await _measBuff.PopAsync(1);
                            more = false;
                            break;
                        default:
                            throw new CommException(Resources.UnknownResponseReceived, new UnknownDataException(_measBuff.ToString()));
                    }
                }
            }
            else
            {
                // Header and block handling match TryProcessData, including the 0x4000 cap, the
                // 5-chars-per-point size and dropping three points from counts above 3.
                if (nPoints == -1)
                {
                    string nVals = await Conn.ReadPacketWithTimeoutAsync('W', 4, 10, false, null);
                    if (nVals == string.Empty)
                        return false;
                    nPoints = Convert.ToInt16(ClientConnection.HexToDec(nVals) / 2);

                    if (nPoints > 0b100_0000_0000_0000/*0x4000*/)
                        nPoints = 0;

                    nPoints++;
                }

                await Conn.GetBuffer().FillBufferAsync();
                int nDataBytes = (((int)nPoints) * 5) + 6;

                // 4 hex + newline = 5 chars per point
                if (nPoints > 0 && Conn.GetBuffer().CharsInBuffer >= nDataBytes)
                {
                    string data = await Conn.GetBuffer().PopAsync((((int)nPoints) * 5) + 6);
                    // work around bug in firmware
                    if (nPoints > 3)
                        nPoints -= 3;
                    float potentialStart = Conn.Capabilities.ADCPotential.FromRaw((int)ClientConnection.HexToDec(data.Substring(0, 4)));
                    float potentialStep = Conn.Capabilities.GetPotentialStep();
                    for (int i = 0; i < nPoints; i++)
                    {
                        string valStr = data.Substring(i * 5 + 5, 4);
                        float time = Convert.ToSingle(ClientConnection.HexToDec(valStr) / Conn.Capabilities.GetTimeDivisor());


                        PotentialData[0].Add(new CalnoRen.Data.GenericValue(potentialStart));
                        _timeArray.Add(new CalnoRen.Data.GenericValue(time));
                        potentialStart += potentialStep;
                    }
                }
                else
                {
                    return false;
                }
            }
            _timeArray.Smooth(3);
            DataSet.OnNewDataAdded(_timeArray.Count);

            // Same mux decision as the synchronous path: false while another channel follows, true
            // once MeasurementEndedAsync has run.
            if (!Aborted && await TryAdvanceMuxChannelAsync(false))
            {
                LiveCurves[0].Finish(true);
                return false;
            }
            await MeasurementEndedAsync();
            return true;
        }

        protected override void InitScan(int iScan, string baseName, bool isAsync)
        {
            // The potential array is titled baseName, or the default potential title when baseName
            // is null or empty.
            DataArrayPotentials potentialData = string.IsNullOrEmpty(baseName) ?
                new DataArrayPotentials(Resources.PotentialAxisTitle, DataArrayType.Potential) : new DataArrayPotentials(baseName, DataArrayType.Potential);

            // The time array uses a fixed seconds unit and is placed on Method.DefaultYAxis.
            _timeArray = new DataArray(Resources.TimeAxisTitle, new Units.FixedUnit(Resources.UnitStringS, Resources.UnitStringS, Resources.UnitStringS), Method.DefaultYAxis);
            PotentialData.Add(potentialData);
            DataSet.AddArray(DataArrayType.Potential, potentialData, false);
            // Registered under InverseDerative_dtdE, which keeps it apart from the Time type that
            // the constructor and RunMeasurementTaskAsync remove.
            DataSet.AddArray(DataArrayType.InverseDerative_dtdE, _timeArray, false);

            // The curve plots the latest DataSet array of Method.DefaultXAxis type against
            // _timeArray and is also kept in LiveCurves, whose first entry is finished when a mux
            // channel advances.
            CalnoRen.Plottables.Curve curve = new CalnoRen.Plottables.Curve(DataSet.GetLastOfType(Method.DefaultXAxis), _timeArray, baseName);
            AddCurve(curve);
            LiveCurves.Add(curve);
        }
    }
}
