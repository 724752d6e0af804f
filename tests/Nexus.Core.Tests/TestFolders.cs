using System;
using System.IO;
using Nexus.Core.Config;
using Nexus.Core.Shared;

namespace Nexus.Core.Tests;

/// <summary>
/// One temporary signal cache and app-data folder for the whole run (both settings are process-wide).
/// </summary>
internal static class TestFolders
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "nexus-core-tests-" + Environment.ProcessId);

    static TestFolders()
    {
        SignalsConfig.Instance.CachePath = Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;
        AppSettings.Instance.AppDataPath = Directory.CreateDirectory(Path.Combine(Root, "appdata")).FullName;
    }

    public static void Init() { }

    public static string NewDir() => Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
}
