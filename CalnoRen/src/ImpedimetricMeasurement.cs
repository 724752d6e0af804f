/*
 * Collects the raw samples of one impedimetric measurement from a device connection and turns them
 * into time, current and potential data. TryProcessData and its async twin first fill the shared
 * buffer and then parse one of two formats. On a PS4 connection the data comes as line-ended
 * status packets, each carrying current and potential. On other connections a hex point count
 * comes once, followed by hex current values. A terminator byte ends the run through
 * FinishMeasurement, which sets the flag that IsFinished reports, and StartAsync clears that flag
 * again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

internal sealed class ImpedimetricMeasurement : CalnoRen.Comm.CommMeasurement
{
	/// <summary>
	/// All writes go through SetFinished. The flag is true once FinishMeasurement or
	/// FinishMeasurementAsync has run, and false after construction or StartAsync.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool finished;

	public ImpedimetricMeasurement(CalnoRen.Comm.ClientConnection connection, CalnoRen.Method method, int index, CalnoRen.MeasType measType)
		: base(connection, method, index, measType, false, (CalnoRen.Comm.Buffer)connection.GetBuffer())
	{
		SetFinished(false);
	}

	/// <summary>
	/// A call with four arguments binds to the first overload, because C# prefers the candidate
	/// that needs no omitted optional parameters.
	/// </summary>
	public ImpedimetricMeasurement(CalnoRen.Comm.ClientConnection connection, CalnoRen.Method method, int index, CalnoRen.MeasType measType, CalnoRen.TaskBarrier barrier = null)
		: base(connection, method, index, measType, (CalnoRen.Comm.Buffer)connection.GetBuffer(), false, barrier)
	{
		SetFinished(false);
	}

	public override async Task StartAsync()
	{
		await base.StartAsync();
		// The flag is cleared only after the base start completes, so a reused instance reports
		// unfinished for the new run.
		SetFinished(false);
	}

	public CalnoRen.Techniques.ImpedimetricIterationMethodBase GetImpedimetricMethod()
	{
		// The cast goes through object, so a Method of another type throws InvalidCastException.
		CalnoRen.Techniques.ImpedimetricIterationMethodBase result = (CalnoRen.Techniques.ImpedimetricIterationMethodBase)(object)Method;
		return result;
	}

	public bool IsFinished()
	{
		return finished;
	}

	// The impedance series starts each next sine through these (StartMeasurement is protected).
	internal void StartIteration(bool init, bool ocpDetermined) => StartMeasurement(init, ocpDetermined);

	internal Task StartIterationAsync(bool init, bool ocpDetermined) => StartMeasurementAsync(init, ocpDetermined);

	/// <summary>
	/// Takes one status packet ('P' up to and including the line end) from the buffer and returns
	/// it without the 'P'; empty when the packet has not fully arrived.
	/// </summary>
	private static string ReadStatusPacket(CalnoRen.Comm.Buffer buffer)
	{
		// When no line end is buffered, IndexOf gives -1 and end becomes 0. Nothing is popped, so
		// a partial packet waits for the next call. For "Pab\n" the index is 3 and end is 4, so
		// four characters are popped and "ab\n" is returned.
		int end = buffer.ToString().IndexOf('\n') + 1;
		return end > 0 ? buffer.Pop(end, 0).Substring(1) : string.Empty;
	}

	internal void SetFinished(bool value)
	{
		finished = value;
	}

	protected override bool TryProcessData()
	{
		// Filling first lets each Peek below see everything received so far.
		Conn.GetBuffer().FillBuffer();
		if (Conn is CalnoRen.Comm.ClientConnectionPS4)
		{
			CalnoRen.Comm.ClientConnectionPS4 cCPS = (CalnoRen.Comm.ClientConnectionPS4)Conn;
			while (true)
			{
				int num = cCPS.GetBuffer().Peek();
				// Byte 42 is the terminator handled after the loop, and -1 means no byte is
				// available; either one stops the packet loop.
				if (num == 42 || num == -1)
				{
					break;
				}
				// Any byte other than 80, which opens a status packet, aborts the read as unknown
				// data.
				if (num != 80)
				{
					throw new CalnoRen.Comm.CommException(StringTable.Get(-932517914), new CalnoRen.Comm.UnknownDataException(_measBuff.ToString()));
				}
				string text = ReadStatusPacket(cCPS.GetBuffer());
				if (string.IsNullOrEmpty(text))
				{
					// An incomplete packet ends the loop with its bytes still buffered. The
					// terminator check then returns false, so the caller polls again.
					break;
				}
				CalnoRen.Data.CurrentReading currentReading = new CalnoRen.Data.CurrentReading(CalnoRen.Comm.ReadingStatus.Unknown, CalnoRen.Comm.TimingStatus.Unknown);
				currentReading.CurrentRange = GetImpedimetricMethod().Ranging.CurrentRange;
				cCPS.TryUpdateCurrentReading(text, ref currentReading);
				CalnoRen.Data.VoltageReading voltageReading = new CalnoRen.Data.VoltageReading(CalnoRen.Comm.ReadingStatus.Unknown, CalnoRen.Comm.TimingStatus.Unknown);
				cCPS.TryUpdatePotentialReading(text, ref voltageReading);
				// Time is the sample index times 1/Frequency, taken before the add, so at
				// Frequency 100 the points get 0, 0.01 and 0.02. When TimeData is null, ?. skips
				// the argument as well, so Count is never read.
				TimeData?.Add((CalnoRen.Data.IDataValue)new CalnoRen.Data.GenericValue(1.0 / GetImpedimetricMethod().Frequency * TimeData.Count));
				CurrentData[0]?.Add((CalnoRen.Data.IDataValue)currentReading);
				PotentialData[0]?.Add((CalnoRen.Data.IDataValue)voltageReading);
			}
			// Only the terminator completes the measurement. It is popped so it is not parsed
			// again, then listeners are notified and the finished flag is set.
			if (Conn.GetBuffer().Peek() == 42)
			{
				Conn.GetBuffer().Pop(1);
				DataSet.OnNewDataAdded(CurrentData.Count);
				FinishMeasurement();
				return true;
			}
			return false;
		}
		// nPoints stays -1 until an 'H' header is buffered. If ReadResponse returns empty, the
		// header is tried again on the next call.
		if (nPoints == -1L && Conn.GetBuffer().IndexOf('H') != -1)
		{
			string text2 = Conn.ReadResponse('H', 4, 10L);
			if (!(text2 == string.Empty))
			{
				nPoints = CalnoRen.Comm.ClientConnection.HexToDec(text2);
			}
		}
		if (nPoints != -1)
		{
			List<int> list = Conn.ReadIntegerList('h', 4);
			foreach (int item in list)
			{
				// Raw values from 100 to 65525 inclusive count as OK. For example, 99 and 65526
				// are Overload, while 65525 is OK.
				CalnoRen.Comm.ReadingStatus rStatus = ((item >= 100 && item <= 65525) ? CalnoRen.Comm.ReadingStatus.OK : CalnoRen.Comm.ReadingStatus.Overload);
				TimeData?.Add((CalnoRen.Data.IDataValue)new CalnoRen.Data.GenericValue(1.0 / GetImpedimetricMethod().Frequency * TimeData.Count));
				CurrentData[0]?.Add((CalnoRen.Data.IDataValue)new CalnoRen.Data.CurrentReading(item, GetImpedimetricMethod().Ranging.CurrentRange, rStatus));
			}
		}
		if (Conn.GetBuffer().Peek() == 42)
		{
			Conn.GetBuffer().Pop(1);
			DataSet.OnNewDataAdded(CurrentData.Count);
			FinishMeasurement();
			return true;
		}
		return false;
	}

	/// <summary>
	/// This mirrors TryProcessData step for step, with ReadPacketWithTimeoutAsync and
	/// ReadHexListAsync in place of ReadResponse and ReadIntegerList. A parsing change must be made
	/// in both methods.
	/// </summary>
	protected override async Task<bool> TryProcessDataAsync()
	{
		await Conn.GetBuffer().FillBufferAsync();
		if (Conn is CalnoRen.Comm.ClientConnectionPS4)
		{
			CalnoRen.Comm.ClientConnectionPS4 cCPS = (CalnoRen.Comm.ClientConnectionPS4)Conn;
			while (true)
			{
				int num = await cCPS.GetBuffer().PeekAsync();
				if (num == 42 || num == -1)
				{
					break;
				}
				if (num != 80)
				{
					throw new CalnoRen.Comm.CommException(StringTable.Get(-932517914), new CalnoRen.Comm.UnknownDataException(_measBuff.ToString()));
				}
				string text = ReadStatusPacket(cCPS.GetBuffer());
				if (string.IsNullOrEmpty(text))
				{
					break;
				}
				CalnoRen.Data.CurrentReading currentReading = new CalnoRen.Data.CurrentReading(CalnoRen.Comm.ReadingStatus.Unknown, CalnoRen.Comm.TimingStatus.Unknown);
				currentReading.CurrentRange = GetImpedimetricMethod().Ranging.CurrentRange;
				cCPS.TryUpdateCurrentReading(text, ref currentReading);
				CalnoRen.Data.VoltageReading voltageReading = new CalnoRen.Data.VoltageReading(CalnoRen.Comm.ReadingStatus.Unknown, CalnoRen.Comm.TimingStatus.Unknown);
				cCPS.TryUpdatePotentialReading(text, ref voltageReading);
				TimeData?.Add((CalnoRen.Data.IDataValue)new CalnoRen.Data.GenericValue(1.0 / GetImpedimetricMethod().Frequency * TimeData.Count));
				CurrentData[0]?.Add((CalnoRen.Data.IDataValue)currentReading);
				PotentialData[0]?.Add((CalnoRen.Data.IDataValue)voltageReading);
			}
			if (await Conn.GetBuffer().PeekAsync() == 42)
			{
				await Conn.GetBuffer().PopAsync(1, 0);
				DataSet.OnNewDataAdded(CurrentData.Count);
				await FinishMeasurementAsync();
				return true;
			}
			return false;
		}
		if (nPoints == -1L && Conn.GetBuffer().IndexOf('H') != -1)
		{
			string text2 = await Conn.ReadPacketWithTimeoutAsync('H', 4, 10L, false, null);
			if (text2 != string.Empty)
			{
				nPoints = CalnoRen.Comm.ClientConnection.HexToDec(text2);
			}
		}
		if (nPoints != -1)
		{
			List<int> list = await Conn.ReadHexListAsync('h', 4);
			foreach (int item in list)
			{
				CalnoRen.Comm.ReadingStatus rStatus = ((item >= 100 && item <= 65525) ? CalnoRen.Comm.ReadingStatus.OK : CalnoRen.Comm.ReadingStatus.Overload);
				TimeData?.Add((CalnoRen.Data.IDataValue)new CalnoRen.Data.GenericValue(1.0 / GetImpedimetricMethod().Frequency * TimeData.Count));
				CurrentData[0]?.Add((CalnoRen.Data.IDataValue)new CalnoRen.Data.CurrentReading(item, GetImpedimetricMethod().Ranging.CurrentRange, rStatus));
			}
		}
		if (await Conn.GetBuffer().PeekAsync() == 42)
		{
			await Conn.GetBuffer().PopAsync(1, 0);
			DataSet.OnNewDataAdded(CurrentData.Count);
			await FinishMeasurementAsync();
			return true;
		}
		return false;
	}

	protected override void FinishMeasurement()
	{
		base.FinishMeasurement();
		SetFinished(true);
	}

	protected override async Task FinishMeasurementAsync()
	{
		await base.FinishMeasurementAsync();
		SetFinished(true);
	}
}
