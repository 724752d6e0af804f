/*
 * Time units used by saved chart settings; Seconds is zero.
 */
namespace Nexus.Core.Data
{
    public enum TimeUnit
    {
        Seconds,
        Minutes,
        Hours
    }
}
