using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Nexus.Tests;

/// <summary>
/// Runs the Nexus start (Nexus.dll, built beside the tests with the test plug-in) in its own
/// process on a fresh folder: HOME (the recent-projects list), the data folder and the files
/// the tests write. Commands go to stdin, one a line.
/// </summary>
public sealed class NexusRun : IDisposable
{
    public NexusRun()
    {
        Folder = Path.Combine(Path.GetTempPath(), "nexus-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Folder, "home"));
    }

    public string Folder { get; }

    public string Home => Path.Combine(Folder, "home");

    /// <summary>Writes a ".nxt" file of the test plug-in and returns its path.</summary>
    public string WriteFile(string name, params string[] lines)
    {
        var path = Path.Combine(Folder, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    public string Run(params string[] commands)
    {
        var dir = AppContext.BaseDirectory;
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Folder,
        };
        info.ArgumentList.Add(Path.Combine(dir, "Nexus.dll"));
        info.ArgumentList.Add(Path.Combine(Folder, "data"));
        info.Environment["HOME"] = Home;

        using var process = Process.Start(info)!;
        var error = process.StandardError.ReadToEndAsync();
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(120_000), "Nexus did not end");
        Log = error.Result;
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    /// <summary>The log (stderr) of the last run.</summary>
    public string Log { get; private set; } = "";

    /// <summary>The project as printed after the last command.</summary>
    public static string LastProject(string output)
    {
        var lines = output.Split('\n').Select(x => x.TrimEnd('\r')).ToList();
        var start = lines.FindLastIndex(x => x.StartsWith("project "));
        return string.Join("\n", lines.Skip(start).TakeWhile((x, i) => i == 0 || x.StartsWith("  ")));
    }

    /// <summary>The ids printed after a word ("dataset", "signal", "frame") in a project print.</summary>
    public static List<Guid> Ids(string project, string word)
    {
        return Regex.Matches(project, $@"^\s+{word} ([0-9a-f-]{{36}})", RegexOptions.Multiline).Select(x => Guid.Parse(x.Groups[1].Value)).ToList();
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
