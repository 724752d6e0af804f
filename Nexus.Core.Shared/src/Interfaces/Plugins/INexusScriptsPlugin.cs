/*
 * Contract for a scripts plugin that exposes its id and script runner.
 */
using System;

namespace Nexus.Core.Shared.Interfaces.Plugins
{
    public interface INexusScriptsPlugin
    {
        Guid Id();

        IScriptsRunner Runner();
    }
}
