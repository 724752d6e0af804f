using System;
using System.IO;
using System.Linq;

namespace Nexus.Tests;

/// <summary>
/// The ApplicationCore jobs, each run from the Nexus start on files the tests write.
/// </summary>
public class JobTests : IDisposable
{
    private readonly NexusRun _nexus = new();

    public void Dispose() => _nexus.Dispose();

    private string Sample() => _nexus.WriteFile("sample.nxt",
        "img;2026-01-02T10:00:00Z;1;px;1;px",
        "img;2026-01-02T10:00:00Z;1;px;1;px",
        "img;2026-01-02T10:00:05Z;0.5;nm;0.25;nm");

    private string Values() => _nexus.WriteFile("values.nxt",
        "val;2026-01-02T10:00:00Z;1.5",
        "val;2026-01-02T10:00:01Z;2.5");

    [Fact]
    public void LoadDataFile_ParsesThroughThePlugin()
    {
        var output = _nexus.Run($"LoadDataFile {Sample()} {Values()}");

        Assert.Contains("file types: .nxt Nexus test file", output);
        Assert.Contains("prompt \"Dataset name\": New dataset name -> sample", output);
        var project = NexusRun.LastProject(output);
        Assert.Contains("changed True datasets 2 files 2", project);
        Assert.Contains("\"sample\" Text signals 3", project);
        Assert.Contains("\"values\" Text signals 1", project);
        Assert.Contains("sig0Dts \"value\"", project);
        Assert.Contains("value 2026-01-02T10:00:01.000 2.5", project);
        Assert.Contains("2x2 pixel 0.5 nm / 0.25 nm bytes 4", project);
    }

    [Theory]
    [InlineData("AllInOne", ".isgpack")]
    [InlineData("SplitFiles", ".isg")]
    public void SaveProjectFile_ThenLoadProjectFile_GivesTheSameProject(string saveType, string extension)
    {
        var output = _nexus.Run($"LoadDataFile {Sample()} {Values()}", $"SaveProjectFile {_nexus.Folder} saved {saveType}");
        var saved = NexusRun.LastProject(output);
        Assert.Contains("saved: True", output);
        var file = Path.Combine(_nexus.Folder, "saved" + extension);
        Assert.True(File.Exists(file));
        if (saveType == "SplitFiles")
            Assert.Equal(3, Directory.GetFiles(Path.Combine(_nexus.Folder, "saved", "data_files")).Length);

        output = _nexus.Run($"LoadProjectFile {file}");
        var opened = NexusRun.LastProject(output);
        Assert.Contains("state: {\"WorkspaceState\":null", output);
        Assert.StartsWith("project \"saved\" changed False datasets 2 files 2", opened);
        // Same datasets, signals, frames and image bytes (the datasets may come back in another order).
        Assert.Equal(Sorted(saved), Sorted(opened));
    }

    private static string[] Sorted(string project) =>
        project.Split('\n').Skip(1).OrderBy(x => x, StringComparer.Ordinal).ToArray();

    [Fact]
    public void RecentProjects_ListedAfterSave_RemovedOnRequest()
    {
        var file = Path.Combine(_nexus.Folder, "recent.isgpack");
        var output = _nexus.Run($"LoadDataFile {Values()}", $"SaveProjectFile {_nexus.Folder} recent AllInOne", "GetRecentProjects",
            $"RemoveFromRecentProjects {file}", "GetRecentProjects");

        var listings = output.Split("> GetRecentProjects");
        Assert.Contains($"recent \"recent\" {file} owner - ", listings[1]);
        Assert.Contains("valid True", listings[1]);
        Assert.DoesNotContain("recent \"recent\"", listings[2]);
        // The list file is written although File.Encrypt cannot run here (the failure is logged).
        Assert.Equal("[]", File.ReadAllText(Path.Combine(_nexus.Home, "nexus.usr")).Trim());
        Assert.Contains("error encrypt file nexus.usr", _nexus.Log);
    }

    [Fact]
    public void NormalizeTo2DtsRemoveAndClose()
    {
        var output = _nexus.Run($"LoadDataFile {Sample()}");
        var dataset = NexusRun.Ids(NexusRun.LastProject(output), "dataset").Single();

        // Frames at times A, A, B group greedily into {A, B} and {A}.
        output = _nexus.Run($"LoadDataFile {Sample()}", $"To2Dts {dataset}");
        var project = NexusRun.LastProject(output);
        Assert.Contains("\"sample (0)\"", project);
        Assert.Contains("signals 2", project);
        var sequence = NexusRun.Ids(project, "signal")[0];
        var frames = NexusRun.Ids(project, "frame");

        // The unscaled frame takes the size of the later scaled one.
        output = _nexus.Run($"LoadDataFile {Sample()}", $"To2Dts {dataset}", $"NormalizeScale {sequence}");
        Assert.Contains("normalized: True", output);
        Assert.Equal(2, NexusRun.LastProject(output).Split("pixel 0.5 nm / 0.25 nm").Length - 1);

        output = _nexus.Run($"LoadDataFile {Sample()}", $"To2Dts {dataset}", $"RemoveItemById {frames[0]}");
        Assert.Contains("removed: True", output);
        Assert.DoesNotContain(frames[0].ToString(), NexusRun.LastProject(output));
        Assert.Contains(frames[1].ToString(), NexusRun.LastProject(output));

        output = _nexus.Run($"LoadDataFile {Sample()}", $"RemoveItemById {dataset}", $"RemoveItemById {dataset}", "CloseProject");
        var steps = output.Split("> ");
        Assert.Contains("removed: True", steps[2]);
        Assert.Contains("datasets 0 files 0", steps[2]);
        Assert.Contains("removed: False", steps[3]);
        Assert.Contains("project \"\" changed False datasets 0", steps[4]);
    }

    [Fact]
    public void UnknownFile_AndMissingProject_AnsweredAsTheCodeDoes()
    {
        var unknown = _nexus.WriteFile("notes.txt", "nothing a plug-in reads");
        var missing = Path.Combine(_nexus.Folder, "missing.isgpack");
        var output = _nexus.Run($"LoadDataFile {unknown}", $"LoadProjectFile {missing}");

        var steps = output.Split("> ");
        // No plug-in takes the file: nothing is loaded and nothing is said.
        Assert.Contains("project \"\" changed False datasets 0 files 0", steps[1]);
        // The open failure is logged and answered with an empty project named after the path.
        Assert.Contains("project \"missing\" changed False datasets 0", steps[2]);
        Assert.DoesNotContain("error:", output);
    }
}
