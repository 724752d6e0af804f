/*
 * Potentiometric settings plus begin, end and step currents as floats.
 */
namespace CalnoRen.Techniques
{
    public interface ICurrentScan : IPotentiometric
    {
        float BeginCurrent { get; set; }
        float EndCurrent { get; set; }
        float StepCurrent { get; set; }
    }
}
