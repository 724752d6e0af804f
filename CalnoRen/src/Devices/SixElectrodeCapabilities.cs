namespace CalnoRen.Devices
{
    /// <summary>The six-electrode cell of an instrument: none, or six internal electrodes.</summary>
    public enum SixElectrodeCapabilities
    {
        None,
        SixInternalElectrodes
    }
}
