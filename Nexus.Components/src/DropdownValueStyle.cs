namespace Nexus.Components
{
    /// <summary>
    /// Background of the InsDropdown's value button.
    /// </summary>
    public enum DropdownValueStyle
    {
        Text,
        Warning,
        Error,
    }
}
