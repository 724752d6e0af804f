/*
 * Acts as the host program in tests of real plug-in dlls. Load builds the plug-in from the dll's
 * bytes, and LoadFiles hands this one object to the parser as UI, state, cache and job service.
 * Each interface member answers with a fixed reply or records what it receives in the public
 * lists, so a test can read the host afterwards. NewDir moves the process-wide signal cache into a
 * fresh folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Nexus.Core.Config;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Serilog;

namespace Nexus.Plugins.Tests;

/// <summary>
/// Loads a plug-in dll as PluginsService.Init does (bytes, type by interface name, logger
/// constructor) and plays the program's part in a load: answers the prompts, keeps the state.
/// </summary>
internal class CsvAndResultPluginHost : IParserUIInteraction, IState, ICacheInteraction, IJobProgressService
{
    /// <summary>
    /// Everything AddDataset has stored.
    /// </summary>
    public readonly List<ExperimentDataSet> Sets = new();
    public readonly List<DatasetHash> Hashes = new();
    /// <summary>
    /// Messages shown through Info.
    /// </summary>
    public readonly List<string> Infos = new();
    public readonly List<ParserErrorItem> Errors = new();
    /// <summary>
    /// One result for each completed parsers job.
    /// </summary>
    public readonly List<JobResult> Results = new();
    public int Commits;

    public static INexusDataPlugin Load(string dll)
    {
        // Loads from bytes, so the dll file is not held open.
        var assembly = Assembly.Load(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, dll)));
        // Single throws unless exactly one type in the dll implements INexusDataPlugin.
        var type = assembly.GetTypes().Single(x => x.GetInterface(nameof(INexusDataPlugin)) != null);
        // The plug-in type needs a constructor taking an ILogger.
        return (INexusDataPlugin)Activator.CreateInstance(type, (ILogger)new LoggerConfiguration().CreateLogger());
    }

    public static async Task<CsvAndResultPluginHost> LoadFiles(INexusDataPlugin plugin, params string[] files)
    {
        var host = new CsvAndResultPluginHost();
        // Null known hashes, so every accepted file is parsed.
        await plugin.Parser().LoadDataFiles(files, null, host, host, host, host);
        return host;
    }

    /// <summary>
    /// A new folder for a test's files, with the signal cache (which every ExperimentSignal writes
    /// to when its Signal is set) in its "cache" subfolder.
    /// </summary>
    public static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "nexus-plugins-tests", Guid.NewGuid().ToString("N"));
        // Changes the process-wide cache path on each call, so signals written afterwards land in
        // this folder.
        SignalsConfig.Instance.CachePath = Directory.CreateDirectory(Path.Combine(dir, "cache")).FullName;
        return dir;
    }

    public Task Info(string title, string message, string buttonText) { Infos.Add(message); return Task.CompletedTask; }
    public Task<bool> Confirm(string title, string message, string okButton, string cancelButton = "") => Task.FromResult(true);
    /// <summary>
    /// Returns the suggested value unchanged, so dataset names are those the parser proposes.
    /// </summary>
    public Task<string> Prompt(string title, string message, string initialValue = "", bool requiredInput = false) => Task.FromResult(initialValue);
    public Task<Guid?> PromptForDateWithOptions(string message, Dictionary<Guid, DateTime> askOptions) => Task.FromResult<Guid?>(askOptions.Keys.First());
    public Task<bool> PromptExceptions(string title, string okButton, string cancelButton, List<ParserErrorItem> errors) { Errors.AddRange(errors); return Task.FromResult(true); }
    /// <summary>
    /// UTC leaves parsed times unchanged.
    /// </summary>
    public Task<TimeZoneInfo> PromptForTimeZones(string message, DateTime datasetMinTime) => Task.FromResult(TimeZoneInfo.Utc);
    public Task<DateTime> PromptDate(string title, string message, DateTime defaultValue) => Task.FromResult(defaultValue);

    public void AddDataset(IEnumerable<ExperimentDataSet> data, IEnumerable<DatasetHash> newFilesHashes) { Sets.AddRange(data); Hashes.AddRange(newFilesHashes); }
    /// <summary>
    /// Returns a copy, so the parser cannot change Sets through this list.
    /// </summary>
    public List<ExperimentDataSet> ExperimentDataSets() => Sets.ToList();

    public void Commit() => Commits++;
    /// <summary>
    /// Rollbacks are ignored.
    /// </summary>
    public void Rollback() { }

    public IJobProgressHandler AddParsersHandler(string title)
    {
        var h = new JobProgressHandlerParsers(title);
        // Records each job result when the handler reports completion.
        h.JobCompleted += (id, result) => Results.Add(result);
        return h;
    }
    public IJobProgressHandler AddExportHandler(string title) => throw new NotSupportedException();
    public IJobProgressHandler AddScriptHandler(string title) => throw new NotSupportedException();
}
