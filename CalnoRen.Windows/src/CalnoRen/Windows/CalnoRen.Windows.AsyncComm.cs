/*
 * Wraps device calls of a CommManager so that each one runs while holding a slot of its
 * connection's semaphore. Every public method follows the same sequence. It awaits a
 * SynchronizationContextRemover, waits on Comm.ClientConnection.Semaphore, and awaits one
 * operation, either on CommManager or directly on its ClientConnection. It then releases the
 * semaphore in a finally block. The methods share only the Comm field and that semaphore, and none
 * calls another, so they may be used in any order. Overlapping calls queue on the semaphore once
 * its slots are taken.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;

namespace CalnoRen.Windows;

public class AsyncComm
{
	/// <summary>
	/// Must be assigned before any method is called. A null value, or a null ClientConnection,
	/// shows up as a NullReferenceException in the returned task rather than at the call site,
	/// because each method is async and stores its exceptions in its task.
	/// </summary>
	public CommManager Comm;

	/// <summary>
	/// Reads the potential through CommManager. When the semaphore's slots are used up, a second
	/// overlapping call to this or any other method here resumes only after an earlier one releases
	/// in its finally block.
	/// </summary>
	public async Task<float> GetPotential()
	{
		// Awaited first in every method, before the semaphore is requested, so the wait and the
		// device call both run after it completes.
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.GetPotentialAsync();
		}
		finally
		{
			// Released in finally so that a device call that throws still returns its slot.
			// Without it, each failure would keep a slot taken, and later callers could wait on
			// WaitAsync indefinitely.
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetPotential(float potential)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetPotentialAsync(potential);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<float> GetCurrent()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.GetCurrentAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetCurrent(float current)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetCurrentAsync(current);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	/// <summary>
	/// Unlike GetCurrent, this goes straight to ClientConnection.ReadCurrentAsync instead of
	/// through a CommManager method, but under the same semaphore.
	/// </summary>
	public async Task<float> GetCurrentInRange()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.ClientConnection.ReadCurrentAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetCurrentRange(CurrentRange cr)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetCurrentRangeAsync(cr);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetPotentialRange(PotentialRange pr)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetPotentialRangeAsync(pr);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetPGStatMode(MethodScript.PGStatModes pGStatMode)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			// If the connection is not a ClientConnectionMS, the cast throws InvalidCastException
			// inside the try. The semaphore is still released, and the exception ends up in the
			// returned task.
			await ((ClientConnectionMS)Comm.ClientConnection).SetPGStatModeAsync(pGStatMode);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetPGStatChannel(PotentionstatChannels channel)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			// Uses the same cast as SetPGStatMode, so only a ClientConnectionMS connection can
			// take a channel change.
			await ((ClientConnectionMS)Comm.ClientConnection).SetPGStatChannelAsync(channel);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<float> GetAnalogInput()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.AnalogInputAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetExternalOutput(float extoutput)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetExternalOutputAsync(extoutput);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetCurrentMuxChannel(int channel)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetMuxChannelAsync(channel);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetMuxSettings(MuxType type, Method.MuxSettings sett)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			// Both arguments go unchanged to the connection's own SetMuxSettingsAsync rather than
			// through CommManager.
			await Comm.ClientConnection.SetMuxSettingsAsync(type, sett);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetCurrentDigitalOutput(int val)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetDigitalOutputAsync(val);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<DeviceSerial> GetDeviceSerial()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.GetDeviceSerialAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetStatusWhenIdle(bool on)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetStatusWhenIdleAsync(on);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetCell(bool cellOn)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetCellOnAsync(cellOn);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SendModeCR(EnumMode mode, bool CellOn, CurrentRange cr)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			// Mode, cell state and current range travel in one CommManager call, so all three are
			// sent within a single hold of the semaphore instead of three separate waits.
			await Comm.SendModeCRAsync(mode, CellOn, cr);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SetStirrer(bool on)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SetStirrerAsync(on);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	/// <summary>
	/// Abort waits on the same semaphore as every other call, so it is sent only after a slot
	/// frees. A long operation already holding the slots delays it.
	/// </summary>
	public async Task Abort()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.AbortAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task SkipPretreatment()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.SkipPretreatmentAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<bool> ReadDigitalLineD0()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.ClientConnection.ReadDigitalLineD0Async();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<List<DeviceFile>> GetDeviceFiles(string dir)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			// The directory string is passed through unchanged, and the file list comes straight
			// from the connection.
			return await Comm.ClientConnection.GetDeviceFilesAsync(dir);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<uint> GetDeviceSize()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.ClientConnection.GetDeviceSizeAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	/// <summary>
	/// Size and free space are separate calls, each with its own hold of the semaphore, so another
	/// caller's operation can run between them.
	/// </summary>
	public async Task<uint> GetDeviceFree()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.ClientConnection.GetDeviceFreeAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task<DeviceFile> GetDeviceFile(string filePath)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			return await Comm.ClientConnection.GetDeviceFileAsync(filePath);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task DeleteDeviceFile(string filePath)
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			await Comm.ClientConnection.DeleteDeviceFileAsync(filePath);
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}

	public async Task FormatDeviceFS()
	{
		await new SynchronizationContextRemover();
		await Comm.ClientConnection.Semaphore.WaitAsync();
		try
		{
			// Formatting runs under the same semaphore, so it cannot start while other wrapped
			// calls hold all of its slots.
			await Comm.ClientConnection.FormatDeviceFSAsync();
		}
		finally
		{
			Comm.ClientConnection.Semaphore.Release();
		}
	}
}
