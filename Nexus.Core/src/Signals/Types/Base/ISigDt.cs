/*
 * One value with a DateTime stamp, used as the list element of the series signals.
 */
using System;

namespace Nexus.Core.Signals.Types.Base
{
    public interface ISigDt<T> : IGenericSignal, IGenericSignalValue<T>
    {
        DateTime Time { get; set; }
    }
}
