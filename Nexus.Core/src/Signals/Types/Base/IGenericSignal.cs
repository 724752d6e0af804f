/*
 * Non-generic signal contract, which lets ExperimentSignal hold any signal and switch on TypeName.
 */
using System;

namespace Nexus.Core.Signals.Types.Base
{
    public interface IGenericSignal
    {
        Guid Id { get; set; }
        Guid PluginId { get; set; }
        SignalType TypeName { get; }
        string GetGenericType();
        bool IsValidSignal();
    }
}
