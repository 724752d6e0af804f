/*
 * Exposes the Impulse data format as a plugin: each Parser call builds a new ImpulseParser that
 * shares the injected logger and refers back to this plugin.
 */
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;

namespace CyraVan.ImpulseParser;

public class ImpulsePlugin : INexusDataPlugin
{
    private ILogger _logger;

    public ImpulsePlugin(ILogger log)
    {
        _logger = log;
    }

    public Guid Id()
    {
        // Parsed from a fixed string, so the plugin reports the same Id on every call and every
        // run.
        return Guid.Parse("57902269-7c52-4741-bd4b-79545e37d589");
    }

    public string Name()
    {
        return "Impulse";
    }

    public IDataParser Parser()
    {
        return new ImpulseParser(_logger, this);
    }

    public ISignalProcessor SignalProcessor()
    {
        return null;
    }
}
