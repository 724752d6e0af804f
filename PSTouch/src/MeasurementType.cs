using CalnoRen;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// The analysis measurements after the sample, in order: the curves' MeasType values 4 to 7
    /// (Standard_1 to Standard_4).
    /// </summary>
    public enum MeasurementType
    {
        Ac1 = MeasType.Standard_1,
        Ac2 = MeasType.Standard_2,
        Ac3 = MeasType.Standard_3,
        Ac4 = MeasType.Standard_4,
    }
}
