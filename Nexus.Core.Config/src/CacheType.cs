namespace Nexus.Core.Config
{
    /// <summary>
    /// Where signal data is cached: File keeps each signal in its own file under SignalsConfig.CachePath.
    /// </summary>
    public enum CacheType
    {
        File
    }
}
