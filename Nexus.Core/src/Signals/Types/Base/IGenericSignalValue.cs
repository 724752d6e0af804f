/*
 * Generic Value accessor that ISigDt combines with the non-generic IGenericSignal contract.
 */
namespace Nexus.Core.Signals.Types.Base
{
    public interface IGenericSignalValue<T>
    {
        T Value { get; set; }
    }
}
