/*
 * Contract for a plugin service that takes a logger in Init, maps parser ids to names, lists file
 * extensions, and loads data files using UI prompts, job progress, known file hashes and state,
 * with an optional follow-up action. It also looks up a plugin's signal processor or script runner
 * by id.
 */
using Nexus.Core.Shared.Interfaces.Jobs;
using Serilog;
using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Interfaces.Plugins
{
    public interface IPluginsService
    {
        void Init(ILogger logger);

        string GetParserNameById(Guid id);

        Dictionary<string, string> GetAvailableExtensions();

        void LoadDataFiles(
            IEnumerable<string> selectedFiles,
            IEnumerable<DatasetHash> importedFilesHashes,
            IParserUIInteraction uii,
            IJobProgressService taskProgressService,
            IState state,
            Action afterLoadAction = null);

        ISignalProcessor PluginProcessor(Guid pluginId);

        IScriptsRunner scriptRunner(Guid pluginId);
    }
}
