namespace Nexus.Components
{
    /// <summary>
    /// Settings of an InsButton; each ButtonType accepts one implementing class.
    /// </summary>
    public interface IButtonDescription
    {
    }
}
