/*
 * Runs one command line through "cmd.exe /c" with no window, captures both standard output and
 * standard error, waits for exit and returns each stream as a list of non-empty lines. The exit
 * code is not returned, so callers judge success only from the captured text. Start failure
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Nexus.Core.Scripts.cmd;

internal static class CMDHelper
{
    public static CmdOutputData ExecuteCommand(string command)
    {
        CmdOutputData res = new();
        var process = Process.Start(new ProcessStartInfo("cmd.exe", $"/c \"{command}\"")
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        });
        if (process == null)
        {
            throw new Exception("Failed to start CMD process.");
        }

        // Stderr is drained asynchronously while stdout is read synchronously. This keeps a full
        // stderr pipe from blocking the child while this thread waits on stdout.
        var errorTask = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        string error = errorTask.Result;
        process.WaitForExit();
        // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines, so "a\r\n\r\nb"
        // gives ["a","b"].
        res.Output = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        res.Error = error.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        return res;
    }
}

internal class CmdOutputData
{
    public List<string> Output;
    public List<string> Error;
}
