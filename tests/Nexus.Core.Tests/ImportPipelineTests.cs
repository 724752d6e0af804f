/*
 * Drives IDataParser.LoadDataFiles end to end with a tiny ".tv" parser and hand-made fakes for the
 * UI, the state, the cache and the job service. The fakes record what the pipeline does: which
 * files were parsed, which datasets and hashes were stored, how many commits and rollbacks
 * happened, and which errors were shown. The first test covers import, time-zone conversion and
 * skipping files that were already imported. The second uses the parser's After hook to cancel a
 * load or make it fail after parsing, then checks that nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Tests;

public class ImportPipelineTests
{
    /// <summary>A parser of ".tv" files: one "yyyy-MM-dd HH:mm:ss;value" line per sample, one dataset per file.</summary>
    private class TvParser : IDataParser, INexusDataPlugin
    {
        /// <summary>
        /// Names of the files that ParseData actually read, so a test can see which files the
        /// pipeline skipped.
        /// </summary>
        public readonly List<string> Parsed = new();
        /// <summary>
        /// Runs at the end of ParseData with the finished result and the job handler, so a test can
        /// cancel the job or mark the result failed.
        /// </summary>
        public Action<ParsingResult, IJobProgressHandler> After = (r, h) => { };
        public Guid Id() => new("6f1c7d0e-8c1e-4a51-9a59-3f7c3b1d2e11");
        public string Name() => "TV";
        public IDataParser Parser() => this;
        public ISignalProcessor SignalProcessor() => null;
        INexusDataPlugin IDataParser.Plugin() => this;
        public Dictionary<string, string> GetAvailableExtensions() => new() { { ".tv", "time/value" } };
        /// <summary>
        /// Matches the extension exactly and case-sensitively, so "x.csv" and "A.TV" are both left
        /// out.
        /// </summary>
        List<string> IDataParser.CanParse(IEnumerable<string> files) => files.Where(f => Path.GetExtension(f) == ".tv").ToList();

        Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> files, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
        {
            var result = new ParsingResult { Result = new(), ParsedFilesHashes = new() };
            foreach (var file in files)
            {
                // One step per file, with a range from 0 to 1.
                progressHandler.StartStep(Path.GetFileName(file), 0, 1);
                Parsed.Add(Path.GetFileName(file));
                var ds = new ExperimentDataSet(Id()) { Id = Guid.NewGuid(), Name = Path.GetFileName(file), Data = new() };
                ds.Data.Add(new ExperimentSignal
                {
                    ParameterName = "value",
                    Signal = new Sig0Dts<double>
                    {
                        Id = Guid.NewGuid(),
                        Value = File.ReadAllLines(file).Select(l => l.Split(';')).Select(p => (ISigDt<double>)new Sig0Dt<double>
                        {
                            // The parsed time has no zone; the test expects LoadDataFiles to treat
                            // it as local time in the zone the UI returns and store it as UTC.
                            Time = DateTime.ParseExact(p[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            Value = double.Parse(p[1], CultureInfo.InvariantCulture)
                        }).ToList()
                    }
                });
                result.Result.Add(ds);
                // The hash entry ties the file to the dataset it produced; in a later load,
                // LoadDataFiles compares these entries to skip files already imported.
                result.ParsedFilesHashes.Add(new DatasetHash { DatasetId = ds.Id, Hash = ((IDataParser)this).GetFileHash(file), FilePath = file });
            }
            result.IsSuccess = true;
            // Runs before the result is returned, so a cancel or failure set here is seen by
            // LoadDataFiles before anything is stored.
            After(result, progressHandler);
            return Task.FromResult(result);
        }
    }

    private class Ui : IParserUIInteraction
    {
        /// <summary>
        /// Fixed at two hours ahead of UTC, so local 10:00 must be stored as 08:00 UTC.
        /// </summary>
        public TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
        public Task Info(string title, string message, string buttonText) => Task.CompletedTask;
        public Task<bool> Confirm(string title, string message, string okButton, string cancelButton = "") => Task.FromResult(true);
        /// <summary>
        /// Prefixing "DS " shows in the stored names whether each dataset name went through this
        /// prompt.
        /// </summary>
        public Task<string> Prompt(string title, string message, string initialValue = "", bool requiredInput = false) => Task.FromResult("DS " + initialValue);
        /// <summary>
        /// Always picks the first offered option.
        /// </summary>
        public Task<Guid?> PromptForDateWithOptions(string message, Dictionary<Guid, DateTime> askOptions) => Task.FromResult<Guid?>(askOptions.Keys.First());
        public List<ParserErrorItem> Shown = new();
        /// <summary>
        /// Keeps every error the pipeline shows, so the failure test can check the messages and
        /// their order.
        /// </summary>
        public Task<bool> PromptExceptions(string title, string okButton, string cancelButton, List<ParserErrorItem> errors) { Shown.AddRange(errors); return Task.FromResult(true); }
        public Task<TimeZoneInfo> PromptForTimeZones(string message, DateTime datasetMinTime) => Task.FromResult(Zone);
        public Task<DateTime> PromptDate(string title, string message, DateTime defaultValue) => Task.FromResult(defaultValue);
    }

    private class State : IState
    {
        public readonly List<ExperimentDataSet> Sets = new();
        public readonly List<DatasetHash> Hashes = new();
        /// <summary>
        /// Stores datasets and hashes as given, so the test can count exactly what the pipeline
        /// committed to the state.
        /// </summary>
        public void AddDataset(IEnumerable<ExperimentDataSet> data, IEnumerable<DatasetHash> newFilesHashes) { Sets.AddRange(data); Hashes.AddRange(newFilesHashes); }
        public List<ExperimentDataSet> ExperimentDataSets() => Sets;
    }

    private class Cache : ICacheInteraction
    {
        /// <summary>
        /// Counts only; the tests tell committed loads from rolled-back ones by these numbers.
        /// </summary>
        public int Commits, Rollbacks;
        public void Commit() => Commits++;
        public void Rollback() => Rollbacks++;
    }

    private class Jobs : IJobProgressService
    {
        public readonly List<JobProgressHandlerParsers> Handlers = new();
        /// <summary>
        /// Keeps every handler created, so a test can check that the import job was marked
        /// completed.
        /// </summary>
        public IJobProgressHandler AddParsersHandler(string title) { var h = new JobProgressHandlerParsers(title); Handlers.Add(h); return h; }
        /// <summary>
        /// The import path should only ask for a parsers handler; any other call fails the test
        /// loudly.
        /// </summary>
        public IJobProgressHandler AddExportHandler(string title) => throw new NotSupportedException();
        public IJobProgressHandler AddScriptHandler(string title) => throw new NotSupportedException();
    }

    [Fact]
    public async Task LoadDataFiles_ImportsTwoFilesThenSkipsTheOneAlreadyImported()
    {
        // Touching TestFolders runs its static constructor, which points the signal cache and the
        // app data at temporary folders.
        TestFolders.Init();
        var dir = TestFolders.NewDir();
        string Write(string name, string text) { var p = Path.Combine(dir, name); File.WriteAllText(p, text); return p; }
        var a = Write("a.tv", "2024-05-01 10:00:00;1.5\n2024-05-01 10:00:10;2.5\n");
        var b = Write("b.tv", "2024-05-01 11:00:00;7\n");
        var c = Write("c.tv", "2024-05-02 08:00:00;3\n");
        var ignored = Write("x.csv", "not for this parser");
        IDataParser parser = new TvParser();
        var state = new State();
        var cache = new Cache();
        var jobs = new Jobs();

        // Passing null as the known hashes means nothing was imported before; x.csv is filtered
        // out by CanParse, so it is never parsed.
        await parser.LoadDataFiles(new[] { a, b, ignored }, null, new Ui(), jobs, state, cache);

        Assert.Equal(new[] { "a.tv", "b.tv" }, ((TvParser)parser).Parsed);
        Assert.Equal(new[] { "DS a.tv", "DS b.tv" }, state.Sets.Select(s => s.Name));
        Assert.Equal(2, state.Hashes.Count);
        // The file hash starts with the parser id and "|", which ties each hash to the parser that
        // produced it.
        Assert.StartsWith(((TvParser)parser).Id() + "|", state.Hashes[0].Hash);
        Assert.Equal(1, cache.Commits);
        Assert.True(jobs.Handlers.Single().IsCompleted);
        // Local times typed in UTC+2 are stored as UTC.
        var first = (Sig0Dts<double>)state.Sets[0].Data[0].Signal;
        // 10:00 typed in UTC+2 becomes 08:00 UTC.
        Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0), first.Value[0].Time);
        Assert.Equal(DateTimeKind.Utc, first.Value[0].Time.Kind);

        ((TvParser)parser).Parsed.Clear();
        // a.tv's hash is passed in as already known, so only c.tv is parsed, and the state grows
        // from 2 to 3 datasets with one more commit.
        await parser.LoadDataFiles(new[] { a, c }, state.Hashes.ToList(), new Ui(), jobs, state, cache);

        Assert.Equal(new[] { "c.tv" }, ((TvParser)parser).Parsed);
        Assert.Equal(3, state.Sets.Count);
        Assert.Equal(2, cache.Commits);
    }

    [Fact]
    public async Task CancelRollsBackAndFailureReportsErrorsWithoutAddingDatasets()
    {
        TestFolders.Init();
        var file = Path.Combine(TestFolders.NewDir(), "a.tv");
        File.WriteAllText(file, "2024-05-01 10:00:00;1\n");
        // Cancels the job after the file has been parsed, so the test sees the pipeline discard a
        // result that is already complete.
        var parser = new TvParser { After = (r, h) => h.CancelCts.Cancel() };
        var (state, cache, jobs, ui) = (new State(), new Cache(), new Jobs(), new Ui());
        var afterLoad = 0;

        await ((IDataParser)parser).LoadDataFiles(new[] { file }, null, ui, jobs, state, cache, () => afterLoad++);
        // A cancelled load rolls back once, does not commit, and still calls the after-load
        // callback.
        Assert.Equal((1, 0, 1), (cache.Rollbacks, cache.Commits, afterLoad));
        Assert.Empty(state.Sets);

        JobResult done = null;
        parser.After = (r, h) =>
        {
            ((JobProgressHandlerParsers)h).JobCompleted += (id, res) => done = res;
            r.IsSuccess = false;
            r.Exceptions.Add(new() { Message = "bad line" });
            r.Exceptions.Add(new() { Message = "bad time", InnerException = "inner" });
        };
        await ((IDataParser)parser).LoadDataFiles(new[] { file }, null, ui, jobs, state, cache, () => afterLoad++);
        // A failed parse ends with a commit rather than a rollback, yet no dataset reaches the
        // state, and the callback runs again.
        Assert.Equal((1, 1, 2), (cache.Rollbacks, cache.Commits, afterLoad));
        Assert.Empty(state.Sets);
        Assert.Equal(ResultType.Error, done.Type);
        // Both parser errors are passed to PromptExceptions in the order they were added.
        Assert.Equal(new[] { "bad line", "bad time" }, ui.Shown.Select(e => e.Message));
    }
}
