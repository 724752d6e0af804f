/*
 * Contract for a data plugin that exposes its id, name, parser and signal processor.
 */
using Nexus.Core.Signals;
using System;

namespace Nexus.Core.Shared.Interfaces.Plugins
{
    public interface INexusDataPlugin
    {
        Guid Id();

        string Name();

        IDataParser Parser();

        ISignalProcessor SignalProcessor();
    }
}
