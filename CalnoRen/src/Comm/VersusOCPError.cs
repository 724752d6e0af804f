/*
 * Carries one immutable error report: the error kind, a parameter name and a float value, all
 * fixed once by the constructor.
 */
using System.Linq;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Error event argument from an automatic versus OCPMeasurement.
    /// </summary>
    public class VersusOCPError
    {
        public readonly EnumVersusOCPError ErrorType;
        public readonly string Parameter;
        public readonly float NewValue;

        public VersusOCPError(EnumVersusOCPError errorType, string parameter, float newValue)
        {
            this.ErrorType = errorType;
            this.Parameter = parameter;
            this.NewValue = newValue;
        }
    }
}
