/*
 * Upper and lower charge limits, each with its own on/off switch, plus an interval time.
 */
namespace CalnoRen.Techniques
{
    public interface IChargeLimits
    {
        bool UseChargeLimitMax { get; set; }
        bool UseChargeLimitMin { get; set; }
        float ChargeLimitMax { get; set; }
        float ChargeLimitMin { get; set; }
        float IntervalTime { get; set; }
    }
}
