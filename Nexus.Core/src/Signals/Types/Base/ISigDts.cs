using System.Collections.Generic;

namespace Nexus.Core.Signals.Types.Base
{
    /// <summary>
    /// A signal holding a series of timed values, each entry with its own time.
    /// </summary>
    public interface ISigDts<T> : IGenericSignal, IGenericSignalValue<List<ISigDt<T>>>
    {
    }
}
