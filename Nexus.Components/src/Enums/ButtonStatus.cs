namespace Nexus.Enums
{
    /// <summary>
    /// State of an icon button: Enabled and Active add a status class, Disabled disables it.
    /// </summary>
    public enum ButtonStatus
    {
        Enabled,
        Active,
        Disabled,
    }
}
