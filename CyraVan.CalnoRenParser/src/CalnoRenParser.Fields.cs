/*
 * Fields shared by this partial parser's other parts: a Serilog logger, the data plug-in and a
 * string-to-string map.
 */
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;
using System.Collections.Generic;

namespace CyraVan.CalnoRenParser;

internal partial class CalnoRenParser
{
    private readonly ILogger _log;
    private readonly INexusDataPlugin _plugin;
    private readonly Dictionary<string, string> _extensions;
}
