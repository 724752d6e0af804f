/*
 * Contract with a single ClearBuffer call that takes no arguments and returns nothing.
 */
namespace CalnoRen.Devices
{
    public interface IAndroidDevice
    {
        void ClearBuffer();
    }
}
