using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;

// Helper types that StringResolver.cs (the obfuscator's string lookup and its left-overs) uses and
// the tree lacks. They hold no string table: StringResolver reads its strings from a resource that
// is not in the tree, so a lookup fails before any of these is reached.

internal static class TickSource
{
	internal static long zl()
	{
		return Stopwatch.GetTimestamp();
	}
}

/// <summary>A sequence of aii numbers, each the previous one times a constant plus one, from the seed.</summary>
internal abstract class SequenceSource<T>
{
	internal int aii;

	internal abstract SequenceEnumerator<T> __nf48ad0b91731de3629ca2a2e();
}

internal abstract class SequenceEnumerator<T>
{
	internal abstract bool __n5fb6927caf728b04f26179e3();

	internal abstract T __n79c5e97ded19cf3101c8d805();

	internal virtual void __nbd97823752e2d4fef16ccd1a()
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

	internal override SequenceEnumerator<int> __nf48ad0b91731de3629ca2a2e()
	{
		return new Enumerator(seed, aii);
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

		internal override bool __n5fb6927caf728b04f26179e3()
		{
			if (left <= 0)
				return false;
			left--;
			current = unchecked(current * 1103515245 + 1);
			return true;
		}

		internal override int __n79c5e97ded19cf3101c8d805()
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
	internal static List<PendingSegment> bof(bool firstFlag, bool secondFlag, bool thirdFlag, List<PendingSegment> segments, List<PendingSegment> otherSegments, bool lastFlag, DateTime timestamp)
	{
		throw new NotSupportedException();
	}
}

/// <summary>Socket-like base of StreamTransport (a left-over nothing creates).</summary>
internal abstract class SocketStreamBase : IDisposable
{
	public abstract int __na5b2e20e0995a4420baea151(byte[] buffer, int size, SocketFlags socketFlags);

	public abstract int __na5b2e20e0995a4420baea151(byte[] buffer, int offset, int size, SocketFlags socketFlags);

	public abstract int __na5b2e20e0995a4420baea151(byte[] buffer);

	public abstract void __na5b2e20e0995a4420baea151();

	protected abstract void __na5b2e20e0995a4420baea151(bool disposing);

	/// <summary>A stream has no socket options: only SocketFlags.None is taken.</summary>
	internal static void avw(SocketFlags socketFlags)
	{
		if (socketFlags != SocketFlags.None)
			throw new NotSupportedException();
	}

	public void Dispose()
	{
		__na5b2e20e0995a4420baea151(true);
	}
}
