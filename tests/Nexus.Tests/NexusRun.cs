using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Nexus.Tests;

/// <summary>
/// Runs the Nexus start (Nexus.dll, built beside the tests with the test plug-in) in its own
/// process on a fresh folder: HOME (the recent-projects list), the data folder and the files
/// the tests write. Send gives one command and returns its answer (up to the empty line that
/// ends each answer).
/// </summary>
public sealed class NexusRun : IDisposable
{
    private Process _process;
    private readonly StringBuilder _log = new();

    public NexusRun()
    {
        Folder = Path.Combine(Path.GetTempPath(), "nexus-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
    }

    public string Folder { get; }

    public string Home => Path.Combine(Folder, "home");

    /// <summary>The log (stderr) so far.</summary>
    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    /// <summary>Writes a ".nxt" file of the test plug-in (or any text file) and returns its path.</summary>
    public string WriteFile(string name, params string[] lines)
    {
        var path = Path.Combine(Folder, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>Starts the program (again, after Exit) and returns its first answer.</summary>
    public string Start()
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Folder,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Nexus.dll"));
        info.ArgumentList.Add(Path.Combine(Folder, "data"));
        info.Environment["HOME"] = Home;

        _process = Process.Start(info)!;
        _process.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
        return ReadAnswer();
    }

    public string Send(string command)
    {
        if (_process == null)
            Start();
        _process.StandardInput.WriteLine(command);
        return ReadAnswer();
    }

    /// <summary>Ends the program by closing its input, as the end of a piped command list does.</summary>
    public void Exit()
    {
        _process.StandardInput.Close();
        Assert.True(_process.WaitForExit(60_000), "Nexus did not end");
        Assert.Equal(0, _process.ExitCode);
        _process.Dispose();
        _process = null;
    }

    private string ReadAnswer()
    {
        var answer = new StringBuilder();
        var read = _process.StandardOutput.ReadLineAsync();
        while (read.Wait(120_000) && read.Result is { Length: > 0 } line)
        {
            answer.AppendLine(line);
            read = _process.StandardOutput.ReadLineAsync();
        }
        Assert.True(read.IsCompleted, "Nexus did not answer");
        return answer.ToString();
    }

    /// <summary>The ids printed after a word ("dataset", "signal", "frame") in a project print.</summary>
    public static List<Guid> Ids(string answer, string word)
    {
        return Regex.Matches(answer, $@"^\s+{word} ([0-9a-f-]{{36}})", RegexOptions.Multiline).Select(x => Guid.Parse(x.Groups[1].Value)).ToList();
    }

    /// <summary>The project print of an answer.</summary>
    public static string Project(string answer)
    {
        return answer.Substring(answer.IndexOf("project \"", StringComparison.Ordinal));
    }

    public void Dispose()
    {
        if (_process != null)
        {
            _process.Kill();
            _process.Dispose();
        }
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
