/*
 * Checks the rules behind Nexus's jobs by sending text commands to a running Nexus through
 * NexusRun and matching parts of each answer, such as "datasets 1 files 1", or the log. xUnit
 * builds a new instance of the class for each test, so each test talks to its own NexusRun, and
 * Dispose releases it when the test ends. Input files are written with WriteFile in the line
 * format the test plug-in parses.
 */
using System;
using System.IO;
using System.Linq;

namespace Nexus.Tests;

/// <summary>
/// Rules and error answers the jobs rest on, run from the Nexus start.
/// </summary>
public class RuleTests : IDisposable
{
    private readonly NexusRun _nexus = new();

    public void Dispose() => _nexus.Dispose();

    [Fact]
    public void SameFileLoadedTwice_IsImportedOnce()
    {
        var file = _nexus.WriteFile("a.nxt", "val;2026-01-02T10:00:00Z;1");
        _nexus.Send($"LoadDataFile {file}");

        // The repeated load of the same file still answers with one dataset and one file, so the
        // second load adds nothing.
        Assert.Contains("datasets 1 files 1", _nexus.Send($"LoadDataFile {file}"));
    }

    [Fact]
    public void FileAPluginFailsOn_IsLogged_AndTheStartGoesOn()
    {
        // "no time" cannot be parsed as a time by the plug-in, which throws FormatException; the
        // answer then counts nothing, and the log names the exception.
        var broken = _nexus.WriteFile("broken.nxt", "val;no time;1");
        Assert.Contains("datasets 0 files 0", _nexus.Send($"LoadDataFile {broken}"));
        Assert.Contains("FormatException", _nexus.Log);

        // A good file loaded after the failed one is still imported, which shows the failure did
        // not end the start.
        var file = _nexus.WriteFile("a.nxt", "val;2026-01-02T10:00:00Z;1");
        Assert.Contains("datasets 1 files 1", _nexus.Send($"LoadDataFile {file}"));
    }

    [Fact]
    public void JobsOnWrongItems_AnswerAsWritten()
    {
        // One image line and one value line give a single dataset with an image signal and a value
        // series, so not every signal is an image.
        var file = _nexus.WriteFile("mixed.nxt", "img;2026-01-02T10:00:00Z;1;px;1;px", "val;2026-01-02T10:00:00Z;1");
        // Ids pulls the dataset ids out of the answer, and Single fails unless there is exactly
        // one.
        var dataset = NexusRun.Ids(_nexus.Send($"LoadDataFile {file}"), "dataset").Single();

        Assert.Contains("error: InvalidDatasetException: Not all signals in the dataset are images", _nexus.Send($"To2Dts {dataset}"));
        Assert.Contains($"error: DatasetNotFoundException: Dataset with given id \"{Guid.Empty}\" was not found", _nexus.Send($"To2Dts {Guid.Empty}"));
        Assert.Contains("normalized: False", _nexus.Send($"NormalizeScale {Guid.Empty}"));
        // A dataset is normalised signal by signal, and a single image is no image sequence.
        Assert.Contains("error: InvalidCastException", _nexus.Send($"NormalizeScale {dataset}"));
    }

    [Fact]
    public void SaveOverAnExistingProject_ReplacesIt()
    {
        var first = _nexus.WriteFile("first.nxt", "val;2026-01-02T10:00:00Z;1");
        var second = _nexus.WriteFile("second.nxt", "val;2026-01-02T10:00:00Z;2");
        _nexus.Send($"LoadDataFile {first}");
        _nexus.Send($"SaveProjectFile {_nexus.Folder} p SplitFiles");
        // Closing the project makes the second load start a new project, which is then saved under
        // the same name p in the same folder.
        _nexus.Send("CloseProject");
        _nexus.Send($"LoadDataFile {second}");
        _nexus.Send($"SaveProjectFile {_nexus.Folder} p SplitFiles");

        // Only the second dataset may be named in the reloaded project, and no p-aux folder may
        // remain beside p.isg.
        var answer = _nexus.Send($"LoadProjectFile {Path.Combine(_nexus.Folder, "p.isg")}");
        Assert.Contains("\"second\"", answer);
        Assert.DoesNotContain("\"first\"", answer);
        Assert.False(Directory.Exists(Path.Combine(_nexus.Folder, "p-aux")));
    }
}
