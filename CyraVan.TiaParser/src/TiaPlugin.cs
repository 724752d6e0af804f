/*
 * Registers the TIA format with the host: a fixed Guid and the name "TIA" identify it, and on
 * every call Parser and SignalProcessor each build a new object from the injected logger and this
 * plugin instance.
 */
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using CyraVan.DigitalMicrograph;
using Serilog;

namespace CyraVan.TiaParser;

public class TiaPlugin : INexusDataPlugin
{
    private ILogger _log;

    public TiaPlugin(ILogger log)
    {
        _log = log;
    }

    public Guid Id()
    {
        return System.Guid.Parse("a819606a-9c7f-4093-a2e0-cfc4d4279017");
    }

    public string Name()
    {
        return "TIA";
    }

    public IDataParser Parser()
    {
        return new TiaParser(_log, this);
    }

    public ISignalProcessor SignalProcessor()
    {
        return new TiaSignalProcessor(_log, this);
    }
}
