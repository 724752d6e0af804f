namespace Nexus.Core.Signals.Types.Base
{
    /// <summary>
    /// A signal holding one untimed value.
    /// </summary>
    public interface ISigD<T> : IGenericSignal, IGenericSignalValue<T>
    {
    }
}
