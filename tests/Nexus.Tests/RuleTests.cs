using System;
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
        var output = _nexus.Run($"LoadDataFile {file}", $"LoadDataFile {file}");

        Assert.Contains("datasets 1 files 1", NexusRun.LastProject(output));
    }

    [Fact]
    public void JobsOnWrongItems_AnswerAsWritten()
    {
        var file = _nexus.WriteFile("mixed.nxt", "img;2026-01-02T10:00:00Z;1;px;1;px", "val;2026-01-02T10:00:00Z;1");
        var dataset = NexusRun.Ids(NexusRun.LastProject(_nexus.Run($"LoadDataFile {file}")), "dataset").Single();

        var output = _nexus.Run($"LoadDataFile {file}", $"To2Dts {dataset}", $"To2Dts {Guid.Empty}", $"NormalizeScale {Guid.Empty}",
            $"NormalizeScale {dataset}");
        var steps = output.Split("> ");

        Assert.Contains("error: InvalidDatasetException: Not all signals in the dataset are images", steps[2]);
        Assert.Contains($"error: DatasetNotFoundException: Dataset with given id \"{Guid.Empty}\" was not found", steps[3]);
        Assert.Contains("normalized: False", steps[4]);
        // A dataset is normalised signal by signal, and a single image is no image sequence.
        Assert.Contains("error: InvalidCastException", steps[5]);
    }

    [Fact]
    public void SaveOverAnExistingProject_ReplacesIt()
    {
        var first = _nexus.WriteFile("first.nxt", "val;2026-01-02T10:00:00Z;1");
        var second = _nexus.WriteFile("second.nxt", "val;2026-01-02T10:00:00Z;2");
        _nexus.Run($"LoadDataFile {first}", $"SaveProjectFile {_nexus.Folder} p SplitFiles");
        _nexus.Run($"LoadDataFile {second}", $"SaveProjectFile {_nexus.Folder} p SplitFiles");

        var output = _nexus.Run($"LoadProjectFile {System.IO.Path.Combine(_nexus.Folder, "p.isg")}");
        Assert.Contains("\"second\"", NexusRun.LastProject(output));
        Assert.DoesNotContain("\"first\"", output);
        Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(_nexus.Folder, "p-aux")));
    }
}
