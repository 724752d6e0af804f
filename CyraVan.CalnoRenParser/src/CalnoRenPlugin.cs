/*
 * Plugin entry for the data host, supplying a fixed identity and name and creating the matching
 * parser.
 */
using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;
using System;

namespace CyraVan.CalnoRenParser;

public class CalnoRenPlugin : INexusDataPlugin
{
    private ILogger _log;
    public CalnoRenPlugin(ILogger log)
    {
        _log = log;
    }
    public Guid Id()
    {
        // A constant GUID, so the plugin keeps the same identity across runs.
        return Guid.Parse("0f66cf15-6425-4530-9726-fe1857035297");
    }

    public string Name()
    {
        return "CalnoRen";
    }

    public IDataParser Parser()
    {
        // Returns a new parser each call, bound to this plugin and its logger.
        return new CalnoRenParser(_log, this);
    }

    public ISignalProcessor SignalProcessor()
    {
        // This plugin provides no signal processor.
        return null;
    }
}
