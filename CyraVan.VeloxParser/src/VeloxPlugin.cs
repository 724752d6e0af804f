/*
 * Describes the Velox plugin with a fixed identifier and name. Each call to Parser or
 * SignalProcessor builds a new instance that receives the shared logger and this plugin.
 */
using System;
using Nexus.Core.Shared.Interfaces.Plugins;

namespace CyraVan.VeloxParser;

public class VeloxPlugin : INexusDataPlugin {
    private Serilog.ILogger _logger;
    public VeloxPlugin(Serilog.ILogger log) {
        _logger = log;
    }

    public Guid Id() {
        return Guid.Parse("3da16151-4c87-451d-acde-4cc7867512c1");
    }

    public string Name() {
        return "Velox";
    }

    public Nexus.Core.Shared.Interfaces.IDataParser Parser() {
        return new VeloxParser(_logger, this);
    }

    public Nexus.Core.Shared.Interfaces.Plugins.ISignalProcessor SignalProcessor() {
        return new CyraVan.DigitalMicrograph.VeloxSignalProcessor(_logger, this);
    }
}
