/*
 * Parses the data stream of a fast amperometric or potentiometric run into time, current and
 * potential series, in a blocking form and an awaitable form that follow the same steps. Each call
 * fills the connection buffer, turns the points found there into readings, and reports whether the
 * run has finished. Two wire formats are handled: a ClientConnectionPS4 sends one packet per
 * point, while other connections send a point count once and then lists of raw integers.
 * pointIndex is shared by both formats and gives each point its time. A terminator character in
 * the buffer either ends the run or moves it to the next multiplexer channel.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CalnoRen.Techniques
{
    public class FastMeasurement : CommMeasurement
    {
        /// <summary>
        /// Command letter used to request the point count, chosen from the device type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private char pointCountCommand;
        /// <summary>
        /// Count of points already stored. Its value before each increment, multiplied by the
        /// interval, gives the point's time. It is reset to zero when the point count arrives.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int pointIndex;
        // Created for the asynchronous run; the barrier coordinates tasks over connections.
        internal FastMeasurement(ClientConnection conn, Method method, int measID, MeasType measType, TaskBarrier taskBarrier) : base(conn, method, measID, measType, conn.GetBuffer(), false, taskBarrier)
        {
        }

        /// <summary>
        /// Blocking setup: the point-count command is picked here, 'V' for a CalnoRen device and
        /// 'S' otherwise.
        /// </summary>
        internal FastMeasurement(ClientConnection conn, Method method, int measID, MeasType measType) : base(conn, method, measID, measType, false, conn.GetBuffer())
        {
            this.pointCountCommand = base.Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen ? 'V' : 'S';
        }

        /// <summary>
        /// The awaitable constructor does not pick the point-count command, so it is chosen here
        /// with the same rule after the base run task completes.
        /// </summary>
        internal override async Task RunMeasurementTaskAsync()
        {
            await base.RunMeasurementTaskAsync();
            this.pointCountCommand = Conn.Capabilities.DeviceType == enumDeviceType.CalnoRen ? 'V' : 'S';
        }

        /// <summary>
        /// Returns true only when the terminator was found and the run ended. False means no data,
        /// a partial read or a switch to another multiplexer channel, and the caller is expected to
        /// call again.
        /// </summary>
        protected override bool TryProcessData()
        {
            Conn.GetBuffer().FillBuffer();

            // An empty buffer after filling means nothing has arrived yet, and returning false
            // lets the next call retry.
            if (Conn.GetBuffer().CharsInBuffer == 0)
            {
                return false;
            }
            if (Conn is ClientConnectionPS4 cm)
            {
                int i;
                // Reads one packet per point until the peeked character is the stop value or the
                // buffer is empty (-1). The terminator is left in place for the check after this
                // branch.
                while ((i = cm.GetBuffer().Peek()) != 42 && i != -1)
                {
                    // Any other leading character is unexpected data, and the run fails with a
                    // CommException carrying the buffered measurement text.
                    if (i != 80)
                    {
                        throw new CommException(StringTable.Get(-932517914), new UnknownDataException(_measBuff.ToString()));
                    }
                    string packet = cm.ReadDeviceInfo(null);
                    // An empty packet is treated as incomplete, so the loop stops and the
                    // remaining bytes wait for the next call.
                    if (string.IsNullOrEmpty(packet))
                    {
                        break;
                    }
                    float interval = ((FastAmperometry)Method).IntervalTimeF;
                    int index;
                    // Stores index+1 and keeps the old value, so with an interval of 0.01 the
                    // first three points get times 0, 0.01 and 0.02.
                    this.pointIndex = (index = pointIndex) + 1;
                    float time = interval * index;
                    TimeData?.Add(new GenericValue(time));
                    if (cm.TryGetCellCurrentReading(packet, out CurrentReading current))
                    {
                        CurrentData[0]?.Add(current);
                    }
                    else
                    {
                        // When the packet has no current reading, the method's set current and
                        // applied range are stored, so each point still gets one current value.
                        CurrentData[0]?.Add(new CurrentReading(((IPotentiometric)Method).Current, ((IPotentiometric)Method).AppliedCurrentRange, ReadingStatus.OK, TimingStatus.Unknown));
                    }
                    if (cm.TryGetPotentialReading(packet, out VoltageReading potential, ReadingStatus.Unknown))
                    {
                        PotentialData[0]?.Add(potential);
                    }
                    else
                    {
                        // Likewise, a missing potential falls back to the method's begin
                        // potential.
                        PotentialData[0]?.Add(new VoltageReading(Method.BeginPotential, ReadingStatus.OK, null, TimingStatus.Unknown));
                    }
                }
            }
            else
            {
                // -1 means the point count has not been read yet, and it is requested once per run
                // with a 4-character reply.
                if (nPoints == -1)
                {
                    string response = Conn.ReadPacketWithTimeout(pointCountCommand, 4, 10, false, null);
                    // With no reply yet, nPoints stays -1 and the next call asks again.
                    if (response == string.Empty)
                        return false;
                    nPoints = ClientConnection.HexToDec(response);
                    this.pointIndex = 0;
                }

                // Reads the next block of raw integers, and each one becomes one point.
                List<int> values = Conn.ReadIntegerList('Y', 4);
                foreach (int i in values)
                {
                    // Converts the raw ADC value. How it is then stored depends on whether the
                    // method controls current or potential.
                    double value = Conn.Capabilities.ADCCurrent.FromRaw(i, true);
                    float interval = ((FastAmperometry)Method).IntervalTimeF;
                    int index;
                    this.pointIndex = (index = pointIndex) + 1;
                    float time = interval * index;
                    TimeData?.Add(new GenericValue(time));
                    if (Method.MethodIsGalvanostatic)
                    {
                        // Galvanostatic: the measured value is a potential, and the current is the
                        // method's fixed setpoint.
                        PotentialData[0]?.Add(new VoltageReading(value, GetStatusFast(i), null, TimingStatus.Unknown));
                        CurrentData[0]?.Add(new CurrentReading(((IPotentiometric)Method).Current, ((IPotentiometric)Method).AppliedCurrentRange, ReadingStatus.OK, TimingStatus.Unknown));
                    }
                    else
                    {
                        // Potentiostatic: the converted value is scaled by the largest current
                        // range factor, so 0.5 with a factor of 0.001 gives 0.0005, and the
                        // potential is the begin potential.
                        value *= Method.Ranging.MaximumCurrentRange.Factor;
                        CurrentData[0]?.Add(new CurrentReading(value, Method.Ranging.MaximumCurrentRange, GetStatusFast(i), TimingStatus.Unknown));
                        PotentialData[0]?.Add(new VoltageReading(Method.BeginPotential, ReadingStatus.OK, null, TimingStatus.Unknown));
                    }
                }
            }
            // The terminator ends this block: listeners are told about the stored points and the
            // terminator is removed. The run then either moves to the next multiplexer channel
            // (return false) or ends (return true).
            if (Conn.GetBuffer().Peek() == (int)'*')
            {
                if (DataSet.NPoints > 0)
                {
                    DataSet.OnNewDataAdded(DataSet.NPoints);
                }
                Conn.GetBuffer().Pop(1, 0);
                // An aborted run skips the channel switch and ends at once.
                if (!Aborted && TryAdvanceMuxChannel(false))
                    return false;
                MeasurementEnded();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Awaitable form of TryProcessData with the same steps, return values and fallbacks; only
        /// the buffer, packet and channel calls are awaited.
        /// </summary>
        protected override async Task<bool> TryProcessDataAsync()
        {
            await Conn.GetBuffer().FillBufferAsync();

            if (Conn.GetBuffer().CharsInBuffer == 0)
            {
                return false;
            }
            if (Conn is ClientConnectionPS4 cm)
            {
                int i;
                while ((i = await cm.GetBuffer().PeekAsync()) != 42 && i != -1)
                {
                    if (i != 80)
                    {
                        throw new CommException(StringTable.Get(-932517914), new UnknownDataException(_measBuff.ToString()));
                    }
                    string packet = await cm.ReadDeviceInfoAsync(null);
                    if (string.IsNullOrEmpty(packet))
                    {
                        break;
                    }
                    float interval = ((FastAmperometry)Method).IntervalTimeF;
                    int index;
                    this.pointIndex = (index = pointIndex) + 1;
                    float time = interval * index;
                    TimeData?.Add(new GenericValue(time));
                    if (cm.TryGetCellCurrentReading(packet, out CurrentReading current))
                    {
                        CurrentData[0]?.Add(current);
                    }
                    else
                    {
                        CurrentData[0]?.Add(new CurrentReading(((IPotentiometric)Method).Current, ((IPotentiometric)Method).AppliedCurrentRange, ReadingStatus.OK, TimingStatus.Unknown));
                    }
                    if (cm.TryGetPotentialReading(packet, out VoltageReading potential, ReadingStatus.Unknown))
                    {
                        PotentialData[0]?.Add(potential);
                    }
                    else
                    {
                        PotentialData[0]?.Add(new VoltageReading(Method.BeginPotential, ReadingStatus.OK, null, TimingStatus.Unknown));
                    }
                }
            }
            else
            {
                if (nPoints == -1)
                {
                    // Same one-time point-count request as the blocking path, and an empty reply
                    // leaves nPoints at -1 for a retry.
                    string response = await Conn.ReadPacketWithTimeoutAsync(pointCountCommand, 4, 10, false, null);
                    if (response == string.Empty)
                        return false;
                    nPoints = ClientConnection.HexToDec(response);
                    this.pointIndex = 0;
                }

                List<int> values = await Conn.ReadIntegerListAsync('Y', 4);
                foreach (int i in values)
                {
                    double value = Conn.Capabilities.ADCCurrent.FromRaw(i, true);
                    float interval = ((FastAmperometry)Method).IntervalTimeF;
                    int index;
                    this.pointIndex = (index = pointIndex) + 1;
                    float time = interval * index;
                    TimeData?.Add(new GenericValue(time));
                    if (Method.MethodIsGalvanostatic)
                    {
                        PotentialData[0]?.Add(new VoltageReading(value, GetStatusFast(i), null, TimingStatus.Unknown));
                        CurrentData[0]?.Add(new CurrentReading(((IPotentiometric)Method).Current, ((IPotentiometric)Method).AppliedCurrentRange, ReadingStatus.OK, TimingStatus.Unknown));
                    }
                    else
                    {
                        value *= Method.Ranging.MaximumCurrentRange.Factor;
                        CurrentData[0]?.Add(new CurrentReading(value, Method.Ranging.MaximumCurrentRange, GetStatusFast(i), TimingStatus.Unknown));
                        PotentialData[0]?.Add(new VoltageReading(Method.BeginPotential, ReadingStatus.OK, null, TimingStatus.Unknown));
                    }
                }
            }
            // Same end handling: notify listeners, drop the terminator, then switch channel or end
            // the run.
            if (await Conn.GetBuffer().PeekAsync() == (int)'*')
            {
                if (DataSet.NPoints > 0)
                {
                    DataSet.OnNewDataAdded(DataSet.NPoints);
                }
                await Conn.GetBuffer().PopAsync(1, 0);
                if (!Aborted && await TryAdvanceMuxChannelAsync(false))
                    return false;
                await MeasurementEndedAsync();
                return true;
            }
            return false;
        }
    }
}
