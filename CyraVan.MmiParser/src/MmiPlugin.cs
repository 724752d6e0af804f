/*
 * Exposes MMI support through the host's data-plugin interface: a constant identifier and name, a
 * parser built with the injected logger, and no signal processor.
 */
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;
using System;

namespace CyraVan.MmiParser;

public class MmiPlugin : INexusDataPlugin
{
    #region CONSTRUCTORS

    private ILogger _logger;
    public MmiPlugin(ILogger log)
    {
        _logger = log;
    }
    #endregion

    #region PUBLIC METHODS

    public Guid Id()
        => Guid.Parse("12fd56c5-6d50-4d9b-bc78-9efee3ba79f2");

    public string Name()=>"MMI";

    /// <summary>
    /// Each call returns a new parser that shares this plugin's logger and holds a reference back
    /// to the plugin.
    /// </summary>
    public IDataParser Parser() => new MmiParser(_logger,this);

    public ISignalProcessor? SignalProcessor()=> null;

    #endregion
}
