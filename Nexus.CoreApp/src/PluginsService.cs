/*
 * Finds plugin assemblies in the application's base directory, creates their data and scripts
 * plugin types, and keeps them in static tables shared by every instance. Init must run first,
 * because it fills the data-plugin, scripts-plugin and file-extension tables that all other
 * members read. LoadDataFiles then gives the same file selection to each data plugin's parser,
 * each on its own thread. The lookup methods map a plugin Guid to its name, signal processor or
 * scripts runner, and return a fallback when the Guid is not registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Nexus.Core.Scripts.Shared;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;

namespace Nexus.CoreApp
{
    public class PluginsService : IPluginsService
    {
        #region Fields

        /// <summary>
        /// These tables are static, so all PluginsService instances share them, and the shown code
        /// never removes an entry.
        /// </summary>
        private static Dictionary<Guid, INexusDataPlugin> _dataPlugins = new();
        private static Dictionary<Guid, INexusScriptsPlugin> _scriptsPlugins = new();

        /// <summary>
        /// Maps extension keys to values as data plugin parsers report them; when two plugins
        /// report the same key, the plugin processed later wins.
        /// </summary>
        private static Dictionary<string, string> _extensions = new();

        #endregion

        #region Methods

        /// <summary>
        /// Get types that implement interface from all .NET assemblies.
        /// </summary>
        /// <param name="logger">The logger provides flexible, leveled logging framework ready for structured log capture.</param>
        public void Init(ILogger logger)
        {
            var plugins = new List<object>();

            // Only files whose names end in Plugin.dll in the application base directory are
            // scanned.
            var dlls = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "*Plugin.dll");

            foreach (var dll in dlls)
            {
                try
                {
                    // The assembly is loaded from bytes read into memory rather than from the file
                    // path.
                    var assembly = Assembly.Load(File.ReadAllBytes(dll));
                    var types = assembly.GetTypes()
                        .Where(x => x.GetInterface(nameof(INexusDataPlugin)) != null || x.GetInterface(nameof(INexusScriptsPlugin)) != null).ToArray();

                    foreach (var type in types)
                    {
                        // Each matching type needs a constructor that takes the logger. A failure
                        // here or in GetTypes skips the rest of that dll, but instances already
                        // added from it stay in the list.
                        plugins.Add(Activator.CreateInstance(type, logger));
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                }
            }

            foreach (var plugin in plugins)
            {
                if (plugin is INexusDataPlugin plgn)
                {
                    // Add throws on a duplicate plugin Id, and because this loop is outside the
                    // try block, that exception propagates out of Init.
                    _dataPlugins.Add(plgn.Id(), plgn);
                    foreach (var (key, value) in plgn.Parser().GetAvailableExtensions())
                    {
                        _extensions[key] = value;
                    }
                }

                // This is not an else branch, so a type implementing both interfaces is registered
                // in both tables.
                if (plugin is INexusScriptsPlugin scrPlgn)
                {
                    _scriptsPlugins.Add(scrPlgn.Id(), scrPlgn);
                }
            }
        }

        public void LoadDataFiles(IEnumerable<string> selectedFiles, IEnumerable<DatasetHash> importedFilesHashes, IParserUIInteraction uii, Core.Shared.Interfaces.Jobs.IJobProgressService jobProgressService, IState state, Action? afterLoadAction = null)
        {
            foreach (var parser in _dataPlugins)
            {
                var t = new Thread(async () =>
                {
                    // Each parser gets its own cache interaction, named by a fresh Guid.
                    var cacheInteraction = (ICacheInteraction) new CacheInteraction(Guid.NewGuid().ToString());
                    try
                    {
                        await parser.Value.Parser().LoadDataFiles(selectedFiles, importedFilesHashes, uii, jobProgressService, state, cacheInteraction, afterLoadAction);
                    }
                    catch (Exception e)
                    {
                        // A failed load still ends: the caller's after-load step runs, as after
                        // a parser's own failure.
                        Log.Error(e.ToString());
                        afterLoadAction?.Invoke();
                    }
                    return;
                });

                t.Start();
            }
        }

        #region Other implementations

        public string GetParserNameById(Guid id)
        {
            if(_dataPlugins.ContainsKey(id))
                return _dataPlugins[id].Name();
            return "Unknown type";
        }

        public Dictionary<string, string> GetAvailableExtensions()
        {
            // This returns the shared table itself, so a caller's changes are seen by every
            // instance.
            return _extensions;
        }

        public ISignalProcessor? PluginProcessor(Guid pluginId)
        {
            if (_dataPlugins.ContainsKey(pluginId))
            {
                return _dataPlugins[pluginId].SignalProcessor();
            }

            return null;
        }

        public IScriptsRunner? scriptRunner(Guid pluginId)
        {
            if (_scriptsPlugins.ContainsKey(pluginId))
            {
                return _scriptsPlugins[pluginId].Runner();
            }

            return null;
        }

        #endregion

        #endregion
    }
}
