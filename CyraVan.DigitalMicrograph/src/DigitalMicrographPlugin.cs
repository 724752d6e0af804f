/*
 * Describes the DigitalMicrograph plugin to the host with a fixed GUID and name. Its factory
 * methods create a new parser or signal processor on each call and pass them the stored logger and
 * this plugin.
 */
using System;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;

namespace CyraVan.DigitalMicrograph;

public class DigitalMicrographPlugin : INexusDataPlugin
{
    private ILogger _log;
    public DigitalMicrographPlugin(ILogger log)
    {
        this._log = log;
    }

    public Guid Id()
    {
        // Same GUID that the file parser stores in its _typeId field.
        return Guid.Parse("cdb65dac-4e14-4706-bdcb-3a4e30459370");
    }

    public string Name()
    {
        return "DigitalMicrograph";
    }
    public Nexus.Core.Shared.Interfaces.IDataParser Parser()
    {
        return new DigitalMicrographParser(_log, this);
    }

    public ISignalProcessor SignalProcessor()
    {
        return new DigitalMicrographSignalProcessor(_log, this);
    }

}
