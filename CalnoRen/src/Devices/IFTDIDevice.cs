/*
 * Contract that exposes a read-only Description string.
 */
namespace CalnoRen.Devices
{
    public interface IFTDIDevice
    {
        string Description { get; }
    }
}
