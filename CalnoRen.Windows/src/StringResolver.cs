/*
 * Maps integer ids to strings stored in encoded form in a manifest resource of the executing
 * assembly, and keeps each result in a cache. The file also defines a stream-backed socket
 * transport, an options holder and a fixed-size key struct. LookupString takes the cache lock and
 * returns a cached string, or calls ResolveString. On first use, ResolveString opens the resource,
 * reads its key header and derives keySeed; every call then seeks to a per-id offset, unmasks the
 * entry and may decompress it. The static constructor and that first resolve both inspect the call
 * stack and fold the result into entropy, flags and state. Those values decide whether real text,
 * a fixed marker or a formatted number comes back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal static class StringResolver
{
	/// <summary>
	/// Set only by the static constructor from the caller check; ResolveString tests one bit of it
	/// at the end of its setup.
	/// </summary>
	private static global::StringResolver.CacheFlags flags;
	/// <summary>
	/// Key used by every entry, read once when the resource header gives a nonzero length; while
	/// null, each entry supplies its own key.
	/// </summary>
	private static byte[] sharedKey;
	/// <summary>
	/// Token of the executing assembly, with an empty token stored as null; when used, it is XORed
	/// over each decoded payload.
	/// </summary>
	private static byte[] publicKeyToken;
	/// <summary>
	/// Derived once during setup and reused by every later lookup; it also unmasks per-entry key
	/// bytes.
	/// </summary>
	private static int keySeed;
	private static global::StringResolver.ResourceReader reader;
	/// <summary>
	/// Added to by the static constructor, then read and zeroed by the first resolve, so it feeds
	/// exactly one key derivation.
	/// </summary>
	private static int entropy;
	private static global::StringResolver.StringCache cache;
	/// <summary>
	/// Mixed by setup steps; particular values send lookups to the marker path or the numeric-text
	/// path.
	/// </summary>
	private static int state;
	/// <summary>
	/// Read only when the header gives no shared key; -1 means each entry stores its own length
	/// prefix.
	/// </summary>
	private static short keyLength;

	/// <summary>
	/// Runs once, before the first lookup. It sizes the cache, then classifies the declaring type
	/// of the frame that triggered initialization. Each case XORs a different constant into value
	/// and sets a different flag, and the result is added to entropy, so the key derived later
	/// depends on which case ran.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	static StringResolver()
	{
		int seed = 855403707;
		int mask = seed + -2096325015;
		cache = new global::StringResolver.StringCache((2064290913 ^ seed) + mask);
		int skip = 2;
		StackFrame frame;
		// Skipping two frames and then reading frame 0 gives the initializer's caller; if that
		// frame is missing, the full trace is read from index 1.
		StackTrace trace = new StackTrace(skip, fNeedFileInfo: false);
		skip -= 2;
		frame = trace.GetFrame(skip);
		int frameIndex = skip;
		if (frame == null)
		{
			trace = new StackTrace();
			frameIndex = 1;
			frame = trace.GetFrame(frameIndex);
		}
		int value = ~-~-~-(-~~-~(820747550 + seed - mask)) ^ ~-(-~-~~-~-~(-1907812871 - seed ^ mask));
		MethodBase method = frame != null ? frame.GetMethod() : null;
		if (frame != null)
		{
			value ^= -~~-~-(-~-~~(seed + 71338017 + mask));
		}
		Type callerType = method != null ? method.DeclaringType : null;
		// A caller declared on RuntimeMethodHandle is marked ReflectionCaller.
		if (callerType == typeof(RuntimeMethodHandle))
		{
			flags = global::StringResolver.CacheFlags.ReflectionCaller | flags;
			value ^= (seed ^ -2064293136) - mask + skip;
		}
		else if (callerType == null)
		{
			// With no declaring type, IsTrustedCaller checks the assembly of the following frame
			// and picks KnownCaller or UnverifiedCaller.
			if (IsTrustedCaller(trace, frameIndex))
			{
				value ^= -~-~~-(-~~(2096300980 - seed + mask)) - skip;
				flags |= global::StringResolver.CacheFlags.KnownCaller;
			}
			else
			{
				value ^= ~-~-(-~~-~(-2096362064 + seed - mask));
				flags = global::StringResolver.CacheFlags.UnverifiedCaller | flags;
			}
		}
		else
		{
			flags = global::StringResolver.CacheFlags.KnownCaller | flags;
			value ^= ~-(-~-~-~~-~((seed ^ 2064316995) + mask)) - skip;
		}
		entropy += value;
	}

	/// <summary>
	/// The whole find-or-resolve runs under the cache's monitor, so ResolveString's shared static
	/// fields are entered by one thread at a time along this path; results are cached because
	/// cacheResult is true.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static string LookupString(int id)
	{
		global::StringResolver.StringCache obj = cache;
		Monitor.Enter(obj);
		string result;
		try
		{
			string cached = cache.Find(id);
			result = cached ?? ResolveString(id, true);
		}
		finally
		{
			Monitor.Exit(obj);
		}
		return result;
	}

	/// <summary>
	/// Loops so that a redirect entry can replace id and try again; from the second pass on, the
	/// new id is looked up in the cache first.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static string ResolveString(int id, bool cacheResult)
	{
		int seed = 1889125903;
		int mask = 476365126 ^ seed;
		string text;
		bool checkCache = false;
		while (true)
		{
			if (checkCache)
			{
				text = cache.Find(id);
				if (text != null)
				{
					return text;
				}
			}
			checkCache = true;
			int key;
			// First-use setup: opens the resource named by the encoded character pairs, repeats
			// the caller check into state, reads the key header and derives keySeed. Later calls
			// take keySeed as it stands.
			if (reader == null)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				state |= seed + 578929962 + mask;
				StringBuilder builder = new StringBuilder();
				int part = (seed ^ -60497572) - mask;
				builder.Append((char)(part >> 16)).Append((char)part);
				part = seed + -597794508 ^ mask;
				builder.Append((char)(part >> 16)).Append((char)part);
				part = (seed ^ -39919295) - mask;
				builder.Append((char)(part >> 16)).Append((char)part);
				part = seed + -597532356 ^ mask;
				builder.Append((char)part).Append((char)(part >> 16));
				part = (seed ^ -39984827) - mask;
				builder.Append((char)(part >> 16)).Append((char)part);
				part = seed + 1114788523 + mask;
				builder.Append((char)(part >> 16)).Append((char)part);
				part = -577311395 - seed ^ mask;
				builder.Append((char)part);
				Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(builder.ToString());
				int skip = 2;
				StackTrace stackTrace = new StackTrace(skip, fNeedFileInfo: false);
				state ^= seed + -60597632 - mask | skip;
				skip -= 2;
				StackFrame stackFrame = stackTrace.GetFrame(skip);
				int frameIndex = skip;
				if (stackFrame == null)
				{
					stackTrace = new StackTrace();
					frameIndex = 1;
					stackFrame = stackTrace.GetFrame(frameIndex);
				}
				MethodBase methodBase = stackFrame != null ? stackFrame.GetMethod() : null;
				state ^= skip + (476365254 ^ seed ^ mask);
				Type type = methodBase != null ? methodBase.DeclaringType : null;
				if (stackFrame == null)
				{
					state ^= -577100277 - seed - mask;
				}
				bool untrusted = type == typeof(RuntimeMethodHandle);
				state ^= seed ^ 476365286 ^ mask;
				if (!untrusted)
				{
					untrusted = type == null;
					if (untrusted)
					{
						if (IsTrustedCaller(stackTrace, frameIndex))
						{
							untrusted = false;
						}
						else
						{
							state ^= seed + 577538875 + mask;
						}
					}
				}
				// stackTrace is non-null here, so bit 32 is toggled exactly when the caller was
				// classified as untrusted.
				if (untrusted == (stackTrace != null))
				{
					state ^= 32;
				}
				state ^= -577313090 - seed - mask | 1 + skip;
				reader = new global::StringResolver.ResourceReader(manifestResourceStream);
				// A nonzero value is the length of the shared key; zero means the next Int16 is a
				// fixed per-entry key length.
				short keyHeader = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(-60602205 + seed ^ mask))));
				if (keyHeader == 0)
				{
					keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-(-~~(60580324 - seed + mask))));
				}
				else
				{
					sharedKey = reader.ReadBytes(keyHeader);
				}
				AssemblyName assemblyName = GetAssemblyName(executingAssembly);
				publicKeyToken = GetPublicKeyToken(assemblyName);
				// The key combines the constructor's entropy, the low 32 bits of the timestamp,
				// constants and the result of the seeded sequence loop.
				key = entropy;
				entropy = 0;
				long ticks = Stopwatch.GetTimestamp();
				key ^= (int)(uint)ticks;
				key ^= -525058269 + seed ^ mask;
				int mixSeed = (seed ^ 589026338) - mask ^ key;
				int accumulator = 0;
				int mix = mixSeed * (60609395 - seed + mask) % ((507351865 ^ seed) - mask);
				int count = mix;
				// mix sets the sequence length, and each element is folded back into mix through
				// the running accumulator.
				SequenceEnumerator<int> sequence = new SeedSequence(seed + 577319590 + mask) { Count = count }.GetEnumerator();
				try
				{
					while (sequence.MoveNext())
					{
						int item = sequence.GetCurrent();
						mix ^= item + accumulator;
						accumulator += mix >> 3;
					}
				}
				finally
				{
					if (sequence != null)
					{
						sequence.Dispose();
					}
				}
				key ^= (-577653622 - seed ^ mask) + -~~-(-~-~-~~(seed + 577319288 + mask));
				key ^= ~-(-~~-~-~((-2064669412 ^ seed) - mask));
				key += mix;
				keySeed = key;
				state = state & seed + 845754906 + mask ^ (-577313828 - seed ^ mask);
				// If flags lacks the tested bit, state is replaced by a fixed value.
				if (((int)flags & -~-~~-(-~~(seed + -60604117 - mask))) == 0)
				{
					state = (seed ^ -476421506) + mask;
				}
			}
			else
			{
				key = keySeed;
			}
			// At this state value, every lookup returns a three-character marker without reading
			// the resource.
			if (state == (-577277182 - seed ^ mask))
			{
				char[] marker = new char[3];
				marker[0] = (char)((seed ^ 476365230) - mask);
				marker[1] = '0';
				marker[2] = (char)(seed + 577319680 + mask);
				text = new string(marker);
				return text;
			}
			// The entry's stream offset is the id XORed with the key and two constants, so ids are
			// not plain offsets.
			int position = id ^ (-155234673 ^ seed ^ mask) ^ key;
			position ^= 773954993 - seed - mask;
			reader.GetStream().Position = position;
			byte[] entryKey;
			if (sharedKey != null)
			{
				entryKey = sharedKey;
			}
			else
			{
				short entryKeyLength;
				if (keyLength == -1)
				{
					// The per-entry length prefix is unmasked with the entry's own position; a
					// length of 0 leaves entryKey null.
					entryKeyLength = (short)(reader.ReadInt16() ^ (-60580676 + seed ^ mask) ^ position);
				}
				else
				{
					entryKeyLength = keyLength;
				}
				if (entryKeyLength == 0)
				{
					entryKey = null;
				}
				else
				{
					entryKey = reader.ReadBytes(entryKeyLength);
					for (int i = 0; i != entryKey.Length; i++)
					{
						// Each key byte is XORed with one byte of keySeed, cycling from low to
						// high every four bytes: i=0 uses bits 0–7, and i=5 uses bits 8–15.
						entryKey[i] ^= (byte)(keySeed >> ((3 & i) << 3));
					}
				}
			}
			// After unmasking, the low bits of the header hold the payload length and three higher
			// bits hold flags; one exact value marks a redirect instead.
			int header = reader.ReadInt32() ^ position ^ -~-~-~~-~(-1815874753 - seed - mask) ^ key;
			if (header == (-476365128 ^ seed ^ mask))
			{
				byte[] redirect = reader.ReadBytes(4);
				id = 1815874754 + seed + mask ^ key;
				// The four redirect bytes are ordered 1, 3, 0, 2 from most to least significant,
				// then XORed with the negated key-derived value to give the next id.
				id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
				continue;
			}
			bool isAnsi = (header & (1013236038 ^ seed ^ mask)) != 0;
			bool isCompressed = (header & 1134345926 - seed + mask) != 0;
			bool skipCache = (header & seed + 2086879546 - mask) != 0;
			header &= 329039557 - seed + mask;
			byte[] keyBytes = entryKey;
			byte[] data = reader.ReadBytes(header);
			byte keyByte = keyBytes[1];
			int dataLength = data.Length;
			// Seeds the chaining byte from length and key byte 1: with dataLength 4 and keyByte 0,
			// previous = 15 ^ 7 = 8.
			byte previous = (byte)(11 + dataLength ^ 7 + keyByte);
			uint generator = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
			ushort keystream = 0;
			// The linear congruential generator advances once per two bytes and yields 16 bits,
			// low byte first. Each output byte also mixes key byte 1 and the previous encoded byte
			// plus 3, so every byte depends on the one before it.
			for (int j = 0; j < dataLength; j++)
			{
				if ((j & 1) == 0)
				{
					generator = generator * (uint)((496602441 ^ seed) - mask) + (uint)(seed + -62794885 ^ mask);
					keystream = (ushort)(generator >> 16);
				}
				byte low = (byte)keystream;
				keystream >>= 8;
				byte current = data[j];
				data[j] = (byte)(keyByte ^ current ^ previous + 3 ^ low);
				previous = current;
			}
			// With a token present, this runs only while state equals that constant. Token bytes
			// cycle every 8 and are rotated left by 3: 0x81 becomes 0x0C.
			if ((publicKeyToken != null) != !(state == -575711778 - seed - mask))
			{
				for (int k = 0; k < header; k++)
				{
					byte tokenByte = publicKeyToken[k & 7];
					tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
					data[k] = (byte)(data[k] ^ tokenByte);
				}
			}
			// check is tested twice: a match allows the ANSI path, and a mismatch afterwards
			// replaces the text with a number.
			int check = state - 12;
			byte[] bytes;
			int textLength;
			if (!isCompressed)
			{
				bytes = data;
				textLength = header;
			}
			else
			{
				// A compressed payload starts with a 4-byte length whose bytes run 1, 0, 3, 2 from
				// most significant; the compressed data follows at offset 4.
				textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
				bytes = new byte[textLength];
				Decompress(data, 4, bytes);
			}
			// The ANSI path widens each byte to one char; the other path decodes UTF-16LE.
			if (isAnsi && check == (seed ^ -478001346) + mask)
			{
				char[] chars = new char[textLength];
				for (int l = 0; l < textLength; l++)
				{
					chars[l] = (char)bytes[l];
				}
				text = new string(chars);
			}
			else
			{
				text = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
			}
			check += seed + -60603975 - mask + (check & 3) << 5;
			if (check != (-477997218 ^ seed) + mask)
			{
				// On a mismatch, text becomes a number derived from id, header and check,
				// formatted with a one-character format string.
				int value = id + header ^ -59667534 + seed - mask ^ check & 60605395 - seed + mask;
				StringBuilder format = new StringBuilder();
				format.Append((char)(byte)(476365086 ^ seed ^ mask));
				text = value.ToString(format.ToString());
			}
			// Interned and cached unless the entry's flag or the caller opts out. When the cache
			// reaches a fixed count, the stream and key material are released, and reader being
			// null makes a later miss run setup again.
			if (!skipCache & cacheResult)
			{
				text = string.Intern(text);
				cache.Add(id, text);
				if (cache.GetCount() == 60605124 - seed + mask)
				{
					reader.CloseStream();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
			}
			return text;
		}
	}

	/// <summary>
	/// Falls back to parsing FullName when GetName throws.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		AssemblyName result;
		try
		{
			result = assembly.GetName();
		}
		catch
		{
			result = new AssemblyName(assembly.FullName);
		}
		return result;
	}

	/// <summary>
	/// Treats an empty token like an absent one so callers test only for null.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace trace, int index)
	{
		// Looks one frame past index and accepts only an 8-byte token whose first and last bytes
		// match the given values.
		StackFrame frame = trace.GetFrame(index + 1);
		Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			AssemblyName assemblyName = GetAssemblyName(assembly);
			byte[] token = GetPublicKeyToken(assemblyName);
			if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Byte-oriented LZ decoder. Each control byte flags the next eight tokens, lowest bit first. A
	/// set bit means a two-byte back-reference: 0x08 0x05 gives count (8&gt;&gt;2)+3 = 5 and
	/// distance 0x805 &amp; 0x3FF = 5. A clear bit copies one literal. Copies go byte by byte, so
	/// overlapping runs repeat. A distance reaching before the start stops decoding and leaves the
	/// rest zero.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int position = 0;
		int control = 0;
		int bit = 128;
		int length = target.Length;
		while (position < length)
		{
			if ((bit <<= 1) == 256)
			{
				bit = 1;
				control = source[offset++];
			}
			if ((control & bit) != 0)
			{
				int count = (source[offset] >> 2) + 3;
				int distance = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				int from = position - distance;
				if (from < 0)
				{
					return;
				}
				while ((count = count - 1) >= 0 && position < length)
				{
					target[position++] = target[from++];
				}
			}
			else
			{
				target[position++] = source[offset++];
			}
		}
	}

	/// <summary>
	/// Combined with OR by the static constructor; only one bit is later tested in ResolveString.
	/// </summary>
	[Flags]
	internal enum CacheFlags
	{
		UnverifiedCaller = 1,
		ReflectionCaller = 4,
		KnownCaller = 16
	}

	/// <summary>
	/// Open-addressed table with linear probing, keyed directly by id. Its size is always a power
	/// of two, so hash &amp; (length - 1) picks the start slot.
	/// </summary>
	internal sealed class StringCache
	{
		private global::StringResolver.StringCache.CacheEntry[] entries;

		private int count;

		public StringCache()
		{
			entries = new global::StringResolver.StringCache.CacheEntry[16];
		}

		/// <summary>
		/// Doubles capacity and rounds up to a power of two of at least 16: 20 becomes 40 and then
		/// 64; overflow falls back to 16.
		/// </summary>
		public StringCache(int capacity)
		{
			int num = 16;
			capacity <<= 1;
			while (num < capacity && num > 0)
			{
				num <<= 1;
			}
			if (num < 0)
			{
				num = 16;
			}
			entries = new global::StringResolver.StringCache.CacheEntry[num];
		}

		public int GetCount()
		{
			return count;
		}

		/// <summary>
		/// Doubles the table and reinserts each non-null value with the new mask; if doubling
		/// overflows, the table stays as it is.
		/// </summary>
		private void Grow()
		{
			var oldEntries = entries;
			int num6 = oldEntries.Length;
			int num7 = num6 * 2;
			if (num7 <= 0)
			{
				return;
			}

			var newEntries = new global::StringResolver.StringCache.CacheEntry[num7];
			var num8 = 0;
			for (var i = 0; i < num6; i++)
			{
				string value = oldEntries[i].Value;
				if (value == null)
				{
					continue;
				}

				var hash = oldEntries[i].Hash;
				var num2 = hash & (num7 - 1);
				while (true)
				{
					if (newEntries[num2].Value == null)
					{
						newEntries[num2].Value = value;
						newEntries[num2].Hash = hash;
						num8++;
						break;
					}

					num2++;
					if (num2 >= num7)
					{
						num2 = 0;
					}
				}
			}

			entries = newEntries;
			count = num8;
		}

		/// <summary>
		/// Probes from the start slot until the hash matches or a slot is empty; keeping the table
		/// at most half full guarantees an empty slot. Id 0 matches an empty slot's default Hash
		/// and yields null unless stored.
		/// </summary>
		public string Find(int hash)
		{
			var entries = this.entries;
			var num = entries.Length;
			var num2 = hash & (num - 1);
			string result = null;
			while (true)
			{
				if (entries[num2].Hash == hash)
				{
					result = entries[num2].Value;
					break;
				}

				if (entries[num2].Value == null)
				{
					break;
				}

				num2++;
				if (num2 >= num)
				{
					num2 = 0;
				}
			}

			return result;
		}

		/// <summary>
		/// Overwrites a slot holding the same hash, or else takes the first empty slot; only a new
		/// slot raises count, and 16 slots grow on the ninth entry.
		/// </summary>
		public void Add(int hash, string value)
		{
			var entries = this.entries;
			var num = entries.Length;
			var num2 = num >> 1;
			var num3 = hash & (num - 1);
			while (true)
			{
				var entryHash = entries[num3].Hash;
				bool flag = entries[num3].Value == null;
				if (entryHash == hash || flag)
				{
					entries[num3].Value = value;
					if (flag)
					{
						entries[num3].Hash = hash;
						this.count++;
						if (this.count > num2)
						{
							Grow();
						}
					}
					break;
				}

				num3++;
				if (num3 >= num)
				{
					num3 = 0;
				}
			}
		}

		internal struct CacheEntry
		{
			public int Hash;

			public string Value;
		}
	}

	/// <summary>
	/// Wraps the resource stream with little-endian reads through a 4-byte buffer. Fill throws at
	/// end of stream, while ReadBytes returns a shorter array instead.
	/// </summary>
	private sealed class ResourceReader
	{
		private Stream stream;
		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
			return (short)(buffer[0] | (buffer[1] << 8));
		}

		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
		}

		private void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void Fill(int count)
		{
			int num = 0;
			int num2;
			if (count == 1)
			{
				num2 = stream.ReadByte();
				if (num2 == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)num2;
				return;
			}
			do
			{
				num2 = stream.Read(buffer, num, count - num);
				if (num2 == 0)
				{
					ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < count);
		}

		/// <summary>
		/// Nulls the stream and buffer, so any later read through this instance fails.
		/// </summary>
		public void CloseStream()
		{
			Stream stream = this.stream;
			this.stream = null;
			if (stream != null)
			{
				stream.Close();
			}
			buffer = null;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int num = 0;
			do
			{
				int num2 = stream.Read(array, num, count);
				if (num2 == 0)
				{
					break;
				}
				num += num2;
				count -= num2;
			}
			while (count > 0);
			if (num != array.Length)
			{
				var array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}
}

/// <summary>
/// Immutable holder of transfer settings; BuildSegments passes its arguments unchanged to
/// OptionsFactory.
/// </summary>
internal class TransferOptions
{
	public readonly DateTime Timestamp;

	public readonly int Priority;

	public readonly bool IsActive;

	public readonly bool IsSecure;

	public readonly bool IsCompressed;

	public readonly bool IsEncrypted;

	public TransferOptions(int priority, bool isActive, bool isSecure, bool isCompressed, bool isEncrypted, DateTime timestamp)
	{
		Priority = priority;
		IsActive = isActive;
		IsSecure = isSecure;
		IsCompressed = isCompressed;
		IsEncrypted = isEncrypted;
		Timestamp = timestamp;
	}

	public static global::System.Collections.Generic.List<global::PendingSegment> BuildSegments(bool firstFlag, bool secondFlag, bool thirdFlag, global::System.Collections.Generic.List<global::PendingSegment> segments, global::System.Collections.Generic.List<global::PendingSegment> otherSegments, bool lastFlag, global::System.DateTime timestamp)
	{
		return global::OptionsFactory.BuildSegments(firstFlag, secondFlag, thirdFlag, segments, otherSegments, lastFlag, timestamp);
	}
}

/// <summary>
/// Adapts a Stream that can both read and write to SocketStreamBase, with exception messages
/// obtained through LookupString.
/// </summary>
internal abstract class StreamTransport : SocketStreamBase
{
	private readonly Stream stream;

	protected StreamTransport(Stream stream)
	{
		if (stream == null)
		{
			throw new ArgumentNullException(StringResolver.LookupString(-1962106046));
		}
		if (!stream.CanRead || !stream.CanWrite)
		{
			throw new ArgumentException(StringResolver.LookupString(-1962105993));
		}
		this.stream = stream;
	}

	public override int Receive(byte[] buffer, int size, SocketFlags socketFlags)
	{
		return Receive(buffer, 0, size, socketFlags);
	}

	public override int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
	{
		SocketStreamBase.CheckSocketFlags(socketFlags);
		// Flags are validated by the base class and not otherwise used; the return value is
		// whatever the stream reads, which may be less than size.
		return stream.Read(buffer, offset, size);
	}

	/// <summary>
	/// Writes the whole buffer and reports its full length.
	/// </summary>
	public override int Send(byte[] buffer)
	{
		stream.Write(buffer, 0, buffer.Length);
		return buffer.Length;
	}

	public override void Close()
	{
		Dispose();
	}

	/// <summary>
	/// The stream is closed only on explicit disposal, not from a finalizer path.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			stream.Close();
		}
	}
}

/// <summary>
/// Marshals as 32 bytes, two inline 16-byte arrays; Clear drops the references without zeroing
/// their contents.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct KeyMaterial2
{
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
	internal byte[] Header;

	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
	internal byte[] Footer;

	private void Clear()
	{
		Footer = null;
		Header = null;
	}
}
