/*
 * Script runner that PythonPlugin.Runner creates, passing a logger and the plugin itself; the
 * constructor keeps neither of these arguments.
 */
using Nexus.Core.Shared.Interfaces.Jobs;
using Serilog;
using Nexus.Core.Config;
using Nexus.Core.Shared.Interfaces.Plugins;

namespace CyraVan.PythonResultParser;

internal class PythonCodeRunner : IScriptsRunner
{
    public PythonCodeRunner(ILogger _log, INexusDataPlugin _plugin)
    {
    }

    public void Run(Guid projectId, AJobProgressHandler handler, string? environmentName = null)
    {
        throw new NotImplementedException();
    }
}
