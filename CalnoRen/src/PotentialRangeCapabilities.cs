using CalnoRen.Devices;

/// <summary>
/// MethodSCRIPT Device capabilities for the stat base device.
/// </summary>
internal sealed class PotentialRangeCapabilities : SignalTrainCapabilities
{
    /// <summary>
    /// Hidden from the debugger view; the twelve entries list current range IDs 0 to 11.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    protected int[] CurrentRangeIndices = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly AnalogComponent UnitDacpe = new AnalogComponent(12, 2.2f, -10f, 1f, true);

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    public PotentialRangeCapabilities() { }

    /// <summary>
    /// The supported current range IDs.
    /// </summary>
	protected override int[] SupportedCurrentRangeIDs
    {
        get 
        {
            // The array is returned as is, so a caller that changes it also changes the supported
            // ranges.
            return CurrentRangeIndices;
        }
    }

    /// <summary>
    /// Smallest supported potential for this instrument.
    /// </summary>
    public override float MinPotential
    {
        get
        {
            // Together with MaxPotential this gives a span of 3.25, which is wider than the 2.2
            // full actuation range.
            return -1.25f;
        }
    }

    /// <summary>
    /// Highest supported potential for this instrument.
    /// </summary>
    public override float MaxPotential
    {
        get
        {
            return 2f;
        }
    }

    /// <summary>
    /// Maximum full actuation range of the potential.
    /// </summary>
    public override float MaxPotentialRange
    {
        get
        {
            // Caps how wide a single applied potential window may be, separately from the absolute
            // minimum and maximum.
            return 2.2f;
        }
    }

    /// <summary>
    /// Minimum time between samples that the instrument can measure at.
    /// </summary>
    public override float MinOnlineIntervalTime
    {
        get
        {
            // Just under 0.01, so that an interval of exactly 0.01 still passes a comparison
            // against this minimum.
            return 0.009999f;
        }
    }

    /// <summary>
    /// DAC Unit potential (DACpe) analog component properties.
    /// </summary>
    public override AnalogComponent DACPotential
    {
        get
        {
            return UnitDacpe;
        }
    }
}
