using CalnoRen.Devices;

/// <summary>
/// Extended signal train capabilities.
/// </summary>
/// <seealso cref="CalnoRen.Devices.SignalTrainCapabilities" />
internal sealed class ExtendedSignalTrainCapabilities : SignalTrainCapabilities
{
    /// <summary>
    /// Supported current range IDs.
    /// </summary>
    protected int[] currentRangeIds = new int[] { 128, 129, 130, 131, 132, 133, 134, 135, 136, 137 };

    private readonly AnalogComponent dacPotential = new AnalogComponent(12, 1.6182715f, -10f, 1f, true);

    public ExtendedSignalTrainCapabilities()
    {
    }

    /// <summary>
    /// Gets the supported current range IDs.
    /// </summary>
    protected override int[] SupportedCurrentRangeIDs => currentRangeIds;

    /// <summary>
    /// Gets the minimum potential supported by the device.
    /// </summary>
    public override float MinPotential => -1.7f;

    /// <summary>
    /// Gets the maximum potential supported by the device.
    /// </summary>
    public override float MaxPotential => 2f;

    /// <summary>
    /// Gets the maximum potential range supported by the device.
    /// </summary>
    public override float MaxPotentialRange => 1.214f;

    /// <summary>
    /// Gets the minimum data interval supported by the device.
    /// </summary>
    public override float MinOnlineIntervalTime => 0.0009999f;

    /// <summary>
    /// <para>Gets the properties of the DAC chip to control the potential.</para>
    /// <para>For a DAC of 12-bit, the minimum value 0 corresponds to <see cref="MinPotential"/> and the maximum value 4095 corresponds to <see cref="MaxPotential"/>.</para>
    /// </summary>
    public override AnalogComponent DACPotential => dacPotential;
}
