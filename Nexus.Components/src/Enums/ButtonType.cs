namespace Nexus.Enums
{
    /// <summary>
    /// The five InsButton variants; each picks its CSS set and its one description class.
    /// </summary>
    public enum ButtonType
    {
        Menu,
        Gray,
        DarkGray,
        Green,
        Icon,
    }
}
