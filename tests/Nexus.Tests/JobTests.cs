/*
 * Drives a running Nexus through NexusRun. Each test writes small input files into its folder,
 * sends text commands and checks the answers, which list the open project with its datasets,
 * signals and frames. The tests cover loading data files through the plug-ins, and saving a
 * project in both layouts and opening it again. They also cover keeping a saved project when a
 * later save fails, and the recent projects list. Further tests group image frames into sequences,
 * normalise their scale, remove items, and check the answers for missing or unreadable input.
 */
using System;
using System.IO;
using System.Linq;

namespace Nexus.Tests;

/// <summary>
/// The ApplicationCore jobs, each run from the Nexus start on files the tests write.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own NexusRun, disposed when
    /// the test ends.
    /// </summary>
    private readonly NexusRun _nexus = new();

    public void Dispose() => _nexus.Dispose();

    /// <summary>
    /// The first two image lines share a time and 1 px sizes; the third comes 5 s later with 0.5 nm
    /// by 0.25 nm pixels, which the grouping and scale tests rely on.
    /// </summary>
    private string Sample() => _nexus.WriteFile("sample.nxt",
        "img;2026-01-02T10:00:00Z;1;px;1;px",
        "img;2026-01-02T10:00:00Z;1;px;1;px",
        "img;2026-01-02T10:00:05Z;0.5;nm;0.25;nm");

    /// <summary>
    /// Two values a second apart, which load as one signal of two points.
    /// </summary>
    private string Values() => _nexus.WriteFile("values.nxt",
        "val;2026-01-02T10:00:00Z;1.5",
        "val;2026-01-02T10:00:01Z;2.5");

    /// <summary>
    /// Writes a metadata log with the given start date and a 10:00 start, beside a one-row data
    /// file, and returns the data file, the only path passed to LoadDataFile.
    /// </summary>
    private string Impulse(string run, string date)
    {
        _nexus.WriteFile(run + "_Metadata.log", $"Experiment date, \"{date}\"", "Experiment time, \"10:00:00\"");
        return _nexus.WriteFile(run + "_data.csv", "TimeStamp,Temperature [C]", "10:00:00.500,20.5");
    }

    [Fact]
    public void LoadDataFile_ParsesThroughThePlugins()
    {
        Assert.Contains(".nxt Nexus test file", _nexus.Start());
        // The Impulse plug-in reads the start's datasets while it parses its second file.
        var answer = _nexus.Send($"LoadDataFile {Sample()} {Values()} {Impulse("RunA", "13-12-2026")} {Impulse("RunB", "14-12-2026")}");

        // Loading prompts for a dataset name, and the answer shows the name taken from the file.
        Assert.Contains("prompt \"Dataset name\": New dataset name -> sample", answer);
        var project = NexusRun.Project(answer);
        // The new project has no name and is marked changed, with one dataset for each of the four
        // files.
        Assert.StartsWith("project \"\" changed True datasets 4 files 4", project);
        Assert.Contains("\"RunB_data.csv\" Impulse signals 1", project);
        Assert.Contains("\"sample\" Text signals 3", project);
        Assert.Contains("\"values\" Text signals 1", project);
        Assert.Contains("sig0Dts \"value\"", project);
        Assert.Contains("value 2026-01-02T10:00:01.000 2.5", project);
        // The third image line gives the 2x2, 4-byte frame with its nm pixel sizes.
        Assert.Contains("2x2 pixel 0.5 nm / 0.25 nm bytes 4", project);
    }

    [Theory]
    [InlineData("AllInOne", ".isgpack")]
    [InlineData("SplitFiles", ".isg")]
    public void SaveProjectFile_ThenLoadProjectFile_GivesTheSameProject(string saveType, string extension)
    {
        // The listing from the load is kept to compare with the reopened project.
        var loaded = NexusRun.Project(_nexus.Send($"LoadDataFile {Sample()} {Values()}"));
        Assert.Contains("saved: True", _nexus.Send($"SaveProjectFile {_nexus.Folder} saved {saveType}"));
        _nexus.Exit();
        var file = Path.Combine(_nexus.Folder, "saved" + extension);
        Assert.True(File.Exists(file));
        if (saveType == "SplitFiles")
            Assert.Equal(3, Directory.GetFiles(Path.Combine(_nexus.Folder, "saved", "data_files")).Length);

        var answer = _nexus.Send($"LoadProjectFile {file}");
        var opened = NexusRun.Project(answer);
        Assert.Contains("state: {\"WorkspaceState\":null", answer);
        // The reopened project takes the saved file's name and is not marked changed.
        Assert.StartsWith("project \"saved\" changed False datasets 2 files 2", opened);
        // Same datasets, signals, frames and image bytes (the datasets may come back in another order).
        Assert.Equal(Sorted(loaded), Sorted(opened));
    }

    [Fact]
    public void SaveProjectFile_ThenLoadProjectFile_KeepsTheDatasetNote()
    {
        // The note line attaches a note to the dataset, which must survive save, close and reopen.
        var file = _nexus.WriteFile("noted.nxt", "note;first run", "val;2026-01-02T10:00:00Z;1");
        Assert.Contains("note \"first run\"", _nexus.Send($"LoadDataFile {file}"));
        _nexus.Send($"SaveProjectFile {_nexus.Folder} noted AllInOne");
        _nexus.Send("CloseProject");

        Assert.Contains("note \"first run\"", _nexus.Send($"LoadProjectFile {Path.Combine(_nexus.Folder, "noted.isgpack")}"));
    }

    [Theory]
    [InlineData("AllInOne", ".isgpack")]
    [InlineData("SplitFiles", ".isg")]
    public void SaveProjectFile_FailingOverASavedProject_KeepsTheSavedProject(string saveType, string extension)
    {
        var loaded = NexusRun.Project(_nexus.Send($"LoadDataFile {Sample()}"));
        _nexus.Send($"SaveProjectFile {_nexus.Folder} kept {saveType}");
        // Without the cached image bytes the second save fails part way.
        foreach (var cached in Directory.GetFiles(Path.Combine(_nexus.Folder, "data", "cache"), "*.refc"))
            File.Delete(cached);
        // The earlier save of the same name must stay readable after this failed overwrite.
        Assert.Contains("error:", _nexus.Send($"SaveProjectFile {_nexus.Folder} kept {saveType}"));

        var opened = NexusRun.Project(_nexus.Send($"LoadProjectFile {Path.Combine(_nexus.Folder, "kept" + extension)}"));
        // The reopened project matches the one loaded before either save.
        Assert.StartsWith("project \"kept\" changed False datasets 1 files 1", opened);
        Assert.Equal(Sorted(loaded), Sorted(opened));
    }

    [Fact]
    public void SaveProjectFile_WithMoreFailingImagesThanWrittenAtOnce_AnswersTheError()
    {
        var files = new[] { "a", "b", "c" }.Select((name, i) => _nexus.WriteFile(name + ".nxt", $"img;2026-01-02T10:00:0{i}Z;1;px;1;px"));
        // Each file makes a dataset of one image, so three datasets with images are due to be
        // written.
        Assert.Contains("datasets 3", _nexus.Send($"LoadDataFile {string.Join(" ", files)}"));
        // Without the cached image bytes each of the three datasets fails to be written.
        foreach (var cached in Directory.GetFiles(Path.Combine(_nexus.Folder, "data", "cache"), "*.refc"))
            File.Delete(cached);

        Assert.Contains("error:", _nexus.Send($"SaveProjectFile {_nexus.Folder} failing AllInOne"));
    }

    [Fact]
    public void LoadProjectFile_WithoutItsImageFiles_Answers()
    {
        _nexus.Send($"LoadDataFile {Sample()}");
        _nexus.Send($"SaveProjectFile {_nexus.Folder} split SplitFiles");
        _nexus.Exit();
        // The three images of the one dataset are no longer beside the project.
        foreach (var image in Directory.GetFiles(Path.Combine(_nexus.Folder, "split", "data_files")))
            File.Delete(image);

        // The failed open is answered with its error, and nothing of the project is opened.
        var answer = _nexus.Send($"LoadProjectFile {Path.Combine(_nexus.Folder, "split.isg")}");
        Assert.Contains("error:", answer);
        // The listing in the answer is of an empty project.
        Assert.Contains("project \"\" changed False datasets 0", answer);
    }

    /// <summary>
    /// Drops the first line, which holds the project name, changed flag and counts, and sorts the
    /// rest ordinally, so listings compare regardless of dataset order.
    /// </summary>
    private static string[] Sorted(string project) =>
        project.Split('\n').Skip(1).OrderBy(x => x, StringComparer.Ordinal).ToArray();

    [Fact]
    public void RecentProjects_ListedAfterSave_RemovedOnRequest()
    {
        var file = Path.Combine(_nexus.Folder, "recent.isgpack");
        _nexus.Send($"LoadDataFile {Values()}");
        _nexus.Send($"SaveProjectFile {_nexus.Folder} recent AllInOne");

        var listed = _nexus.Send("GetRecentProjects");
        // The entry lists the project name, its file path and an owner field.
        Assert.Contains($"recent \"recent\" {file} owner - ", listed);
        Assert.Contains("valid True", listed);
        _nexus.Send($"RemoveFromRecentProjects {file}");
        Assert.DoesNotContain("recent \"recent\"", _nexus.Send("GetRecentProjects"));
        // The list is written although File.Encrypt cannot run here (the failure is logged).
        Assert.Equal("[]", File.ReadAllText(Path.Combine(_nexus.Home, "nexus.usr")).Trim());
        Assert.Contains("error encrypt file nexus.usr", _nexus.Log);
    }

    [Fact]
    public void NormalizeTo2DtsRemoveAndClose()
    {
        // Ids collects the ids of one kind from an answer, and the sample file gives exactly one
        // dataset.
        var dataset = NexusRun.Ids(_nexus.Send($"LoadDataFile {Sample()}"), "dataset").Single();

        // Frames at times A, A, B group greedily into {A, B} and {A}.
        var project = NexusRun.Project(_nexus.Send($"To2Dts {dataset}"));
        Assert.Contains("signals 2", project);
        Assert.Contains("sig2Dts \"sample (0)\"", project);
        // The first listed signal is the one that is normalised and then removed below.
        var sequence = NexusRun.Ids(project, "signal")[0];
        var frames = NexusRun.Ids(project, "frame");
        Assert.Equal(3, frames.Count);

        // The unscaled frame takes the size of the later scaled one.
        var answer = _nexus.Send($"NormalizeScale {sequence}");
        Assert.Contains("normalized: True", answer);
        // The 1 px frame of the sequence takes 0.5 nm by 0.25 nm and its later frame already had
        // it, so that size appears twice.
        Assert.Equal(2, answer.Split("pixel 0.5 nm / 0.25 nm").Length - 1);

        answer = _nexus.Send($"RemoveItemById {frames[0]}");
        Assert.Contains("removed: True", answer);
        // The removed frame's id is gone from the listing while the next frame remains.
        Assert.DoesNotContain(frames[0].ToString(), NexusRun.Project(answer));
        Assert.Contains(frames[1].ToString(), answer);

        answer = _nexus.Send($"RemoveItemById {sequence}");
        Assert.Contains("removed: True", answer);
        // Removing the sequence leaves the dataset with its other signal.
        Assert.Contains("signals 1", answer);

        answer = _nexus.Send($"RemoveItemById {dataset}");
        Assert.Contains("removed: True", answer);
        Assert.Contains("datasets 0 files 0", answer);
        // A second removal of the same id finds nothing and answers False.
        Assert.Contains("removed: False", _nexus.Send($"RemoveItemById {dataset}"));

        _nexus.Send($"LoadDataFile {Values()}");
        // Closing drops the dataset just loaded and leaves an empty, unchanged project.
        Assert.Contains("project \"\" changed False datasets 0 files 0", _nexus.Send("CloseProject"));
    }

    [Fact]
    public void MissingDataFile_IsNamed_AndNothingLoads()
    {
        var missing = Path.Combine(_nexus.Folder, "missing.dm3");

        // One missing path rejects the whole command, so Values is not loaded either.
        Assert.Contains($"no such file: {missing}", _nexus.Send($"LoadDataFile {Values()} {missing}"));
        // GetRecentProjects is used here for the project listing its answer carries.
        Assert.Contains("datasets 0 files 0", _nexus.Send("GetRecentProjects"));
    }

    [Fact]
    public void UnknownFile_AndMissingProject_AnsweredAsTheCodeDoes()
    {
        var unknown = _nexus.WriteFile("notes.txt", "nothing a plug-in reads");
        var missing = Path.Combine(_nexus.Folder, "missing.isgpack");

        // No plug-in takes the file: nothing is loaded and nothing is said.
        var answer = _nexus.Send($"LoadDataFile {unknown}");
        Assert.Contains("project \"\" changed False datasets 0 files 0", answer);
        Assert.DoesNotContain("error:", answer);

        // The open failure is logged and answered with its error; the open project stays.
        answer = _nexus.Send($"LoadProjectFile {missing}");
        // The error names the exception type.
        Assert.Contains("error: FileNotFoundException", answer);
        Assert.Contains("project \"\" changed False datasets 0", answer);
    }
}
