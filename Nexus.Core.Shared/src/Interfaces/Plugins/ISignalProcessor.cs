using Nexus.Core.Signals;
using Nexus.Core.Signals.Types.Base;
using System;

namespace Nexus.Core.Shared.Interfaces.Plugins
{
    /// <summary>
    /// Process returns a signal, so use the result rather than assuming the argument was changed in
    /// place.
    /// </summary>
    public interface ISignalProcessor
    {
        protected Guid PluginId();

        /// <summary>
        /// This method is called each time a new signal is created
        /// </summary>
        /// <param name="rawSignal">The base signal instance</param>
        IGenericSignal Process(IGenericSignal rawSignal);

        IExtendedData ExtendedDataActivator();
    }
}
