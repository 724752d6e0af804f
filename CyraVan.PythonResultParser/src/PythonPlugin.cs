using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;
using Nexus.Core.Config;

namespace CyraVan.PythonResultParser;

/// <summary>
/// Plugin that imports python script results
/// </summary>
public class PythonPlugin : INexusDataPlugin, INexusScriptsPlugin
{
    private ILogger log;

    public PythonPlugin(ILogger log)
    {
        this.log = log;
    }

    /// <summary>
    /// Specifies the plugin id, will be stored in the database.
    /// You can generate one with the dotnet core cli using this command : 
    /// dotnet new guid
    /// </summary>
    /// <returns>The Guid of the plugin</returns>
    public Guid Id()
    {
        // The id comes from configuration, so it matches the PluginId the parser stamps on
        // datasets and signals. Guid.Parse throws if the configured value is not a valid GUID.
        return Guid.Parse(PythonFeatureConfig.Instance.PythonPluginId);
    }

    /// <summary>
    /// Get the Name of the plugin
    /// </summary>
    /// <returns>Name of the plugin, displayed in Gui on demand</returns>
    public string Name() { return "PythonScriptResult"; }


    /// <summary>
    /// Gets the default parser of the plugin
    /// </summary>
    /// <returns>A python script result parser</returns>
    public IDataParser Parser()
    {
        // Each call builds a new parser bound to this plugin and its logger.
        return new PythonResultParser(log, this);
    }

    public ISignalProcessor SignalProcessor()
    {
        return new PythonResultSignalProcessor(log, this);
    }

    public IScriptsRunner Runner()
    {
        return new PythonCodeRunner(log, this);
    }
}
