using System;
using System.Collections.Generic;
using System.Net.Sockets;

// Helper types that StringResolver.cs (the obfuscator's string lookup and its left-overs) uses and
// the tree lacks. They hold no string table: StringResolver reads its strings from a resource that
// is not in the tree, so a lookup fails before any of these is reached.

/// <summary>A sequence of Count numbers, each the previous one times a constant plus one, from the seed.</summary>
internal abstract class SequenceSource<T>
{
	internal int Count;

	internal abstract SequenceEnumerator<T> GetEnumerator();
}

internal abstract class SequenceEnumerator<T>
{
	internal abstract bool MoveNext();

	internal abstract T GetCurrent();

	internal virtual void Dispose()
	{
	}
}

internal sealed class SeedSequence : SequenceSource<int>
{
	private readonly int seed;

	internal SeedSequence(int seed)
	{
		this.seed = seed;
	}

	internal override SequenceEnumerator<int> GetEnumerator()
	{
		return new Enumerator(seed, Count);
	}

	private sealed class Enumerator : SequenceEnumerator<int>
	{
		private int current;
		private int left;

		internal Enumerator(int seed, int count)
		{
			current = seed;
			left = count;
		}

		internal override bool MoveNext()
		{
			if (left <= 0)
				return false;
			left--;
			current = unchecked(current * 1103515245 + 1);
			return true;
		}

		internal override int GetCurrent()
		{
			return current;
		}
	}
}

internal sealed class PendingSegment
{
}

internal sealed class OptionsFactory
{
	/// <summary>Left-over of the obfuscator: only TransferOptions.BuildSegments calls it, and nothing calls that.</summary>
	internal static List<PendingSegment> BuildSegments(bool firstFlag, bool secondFlag, bool thirdFlag, List<PendingSegment> segments, List<PendingSegment> otherSegments, bool lastFlag, DateTime timestamp)
	{
		throw new NotSupportedException();
	}
}

/// <summary>Socket-like base of StreamTransport (a left-over nothing creates).</summary>
internal abstract class SocketStreamBase : IDisposable
{
	public abstract int Receive(byte[] buffer, int size, SocketFlags socketFlags);

	public abstract int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags);

	public abstract int Send(byte[] buffer);

	public abstract void Close();

	protected abstract void Dispose(bool disposing);

	/// <summary>A stream has no socket options: only SocketFlags.None is taken.</summary>
	internal static void CheckSocketFlags(SocketFlags socketFlags)
	{
		if (socketFlags != SocketFlags.None)
			throw new NotSupportedException();
	}

	public void Dispose()
	{
		Dispose(true);
	}
}
