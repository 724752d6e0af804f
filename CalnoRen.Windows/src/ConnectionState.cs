/*
 * Holds one connection's settings and security state and is passed as event data. The public
 * constructor starts from a config in the not-connected state with no cipher, level or sequence.
 * The internal constructors either overlay mode, cipher, level and sequence from a snapshot, or
 * derive a child state from a source state, one depth deeper and tagged with a code. Mode, cipher,
 * level, sequence, depth and code are readonly after construction, while label, port, verified
 * flag, keys and closed flag are changed through setters.
 */
using System;

internal sealed class ConnectionState : EventArgs
{
    private readonly ConnectionConfig _config;
    private readonly ConnectionMode _mode;
    private readonly CipherKind _cipher;
    private readonly SecurityLevel _level;
    private readonly int? _sequence;
    private int? _port;
    private string _label;
    private bool? _verified;
    private byte[] _writeKey;
    private byte[] _readKey;
    private bool _closed;
    /// <summary>
    /// Zero for states made by the config or snapshot constructors; each derived state adds one to
    /// its source's depth.
    /// </summary>
    private readonly int _depth;
    private readonly int _code;

    public ConnectionState(ConnectionConfig config)
    {
        if (config == null)
        {
            throw new ArgumentNullException(StringResolver.LookupString(-1962090219));
        }

        _config = config;
        _mode = ConnectionMode.NotConnected;
        _cipher = CipherKind.None;
        _level = SecurityLevel.None;
        _sequence = null;
    }

    /// <summary>
    /// Runs the config constructor first, so its null check applies, then replaces the four
    /// defaults from the snapshot. A null snapshot makes Value throw, and a bgc that does not fit
    /// in an int throws OverflowException from the checked cast.
    /// </summary>
    internal ConnectionState(HandshakeContext context, ref ContextSnapshot? snapshot) : this(context)
    {
        _mode = snapshot.Value.bfz;
        _cipher = snapshot.Value.bgb;
        _level = snapshot.Value.bga;
        _sequence = checked((int)snapshot.Value.bgc);
    }

    /// <summary>
    /// Copies only config, level, mode, cipher and sequence; port, label, verified flag, keys and
    /// closed flag start at their defaults. Example: a source at depth 2 gives a new state at depth
    /// 3.
    /// </summary>
    internal ConnectionState(int code, ConnectionState source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(StringResolver.LookupString(-1962090210));
        }

        _config = source.GetConfig();
        _level = source._level;
        _mode = source._mode;
        _cipher = source._cipher;
        _sequence = source._sequence;
        _depth = source.GetDepth() + 1;
        _code = code;
    }

    public ConnectionConfig GetConfig()
    {
        return _config;
    }

    public CipherKind GetCipher()
    {
        return _cipher;
    }

    public SecurityLevel GetLevel()
    {
        return _level;
    }

    public ConnectionMode GetMode()
    {
        return _mode;
    }

    /// <summary>
    /// Null unless connected; when connected, true only for the three CBC ciphers and false for CTR
    /// and every other cipher.
    /// </summary>
    public bool? GetEncryptionFlag()
    {
        if (GetMode() != ConnectionMode.Connected)
        {
            return null;
        }
        switch (GetCipher())
        {
            case CipherKind.Aes128Cbc:
            case CipherKind.Aes192Cbc:
            case CipherKind.Aes256Cbc:
                return true;
            case CipherKind.Aes128Ctr:
            case CipherKind.Aes192Ctr:
            case CipherKind.Aes256Ctr:
                return false;
            default:
                return false;
        }
    }

    public int? GetSequence()
    {
        return _sequence;
    }

    public string FormatSequence()
    {
        if (GetSequence().HasValue)
        {
            // Inserts a looked-up string at index 3 of the formatted sequence, so the formatted
            // text must have at least three characters or Insert throws.
            return GetSequence().Value.ToString(StringResolver.LookupString(-1962090237))
                .Insert(3, StringResolver.LookupString(-1962090230));
        }
        return null;
    }

    public string GetLabel()
    {
        return _label;
    }

    public void SetLabel(string label)
    {
        _label = label;
    }

    public bool? GetVerified()
    {
        return _verified;
    }

    public void SetVerified(bool? verified)
    {
        _verified = verified;
    }

    public int? GetPort()
    {
        return _port;
    }

    public void SetPort(int? port)
    {
        _port = port;
    }

    /// <summary>
    /// Each key may be null or exactly 16 bytes; any other length throws before any field changes.
    /// </summary>
    public void SetKeys(byte[] deviceMac, byte[] aesCbcIv)
    {
        if (deviceMac != null && deviceMac.Length != 16)
        {
            throw new ArgumentException(StringResolver.LookupString(-1962090190), StringResolver.LookupString(-1962090127));
        }

        if (aesCbcIv != null && aesCbcIv.Length != 16)
        {
            throw new ArgumentException(StringResolver.LookupString(-1962090190), StringResolver.LookupString(-1962090118));
        }

        _writeKey = deviceMac;
        _readKey = aesCbcIv;
        // Stores copies, so later changes to the caller's arrays do not reach this state; null
        // inputs stay null.
        CloneArray(ref _writeKey);
        CloneArray(ref _readKey);
        // Marks the state verified even when both keys are null.
        _verified = true;
    }

    private void CloneArray<T>(ref T[] sourceArray) where T : struct
    {
        if (sourceArray == null)
        {
            return;
        }
        sourceArray = (T[])sourceArray.Clone();
    }

    /// <summary>
    /// Returns the held array directly, not a new copy.
    /// </summary>
    internal byte[] GetWriteKey()
    {
        return _writeKey;
    }

    internal byte[] GetReadKey()
    {
        return _readKey;
    }

    public bool IsClosed()
    {
        return _closed;
    }

    public void SetClosed(bool closed)
    {
        _closed = closed;
    }

    public int GetDepth()
    {
        return _depth;
    }

    public int GetCode()
    {
        return _code;
    }

    public uint GetCodeUnsigned()
    {
        // Reinterprets the bits, so in an unchecked context a code of -1 becomes 4294967295.
        return (uint)_code;
    }

    public bool IsHandshakeCode()
    {
        // True only when the code equals 1167; states built without a code hold 0 and return
        // false.
        return _code == 1167;
    }
}
