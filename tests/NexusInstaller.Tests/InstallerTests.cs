using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NexusInstaller.Tests
{
    /// <summary>
    /// Each job runs the installer's form in a child under Mono on the virtual display (Driver.cs), from the test output
    /// folder, where the build puts the installer with its embedded pack and the powershell stand-in.
    /// </summary>
    public class InstallerTests : IClassFixture<InstallerTests.VirtualDisplay>
    {
        /// <summary>
        /// One Xvfb for every job; with -displayfd it prints its display number once it takes connections. It must not
        /// reset when a job's last connection closes, or the next job's connection is refused while it does.
        /// </summary>
        public sealed class VirtualDisplay : IDisposable
        {
            readonly Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -noreset") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });

            public VirtualDisplay()
            {
                xvfb.BeginErrorReadLine();
                Name = ":" + xvfb.StandardOutput.ReadLine();
            }

            public static string Name { get; private set; }

            public void Dispose()
            {
                xvfb.Kill();
                xvfb.WaitForExit();
            }
        }

        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        // The install job ends by clicking Exit; what is left of the pack is looked at as soon as it ends.
        static readonly Lazy<(Dictionary<string, string> Seen, int Code, bool ItmLeft, bool PackLeft)> Install = new(() =>
        {
            var (seen, code) = Run("install");
            return (seen, code, Directory.Exists(Path.Combine(Dir, "itm")), File.Exists(Path.Combine(Dir, "res.pack")));
        });

        static (Dictionary<string, string> Seen, int Code) Run(string job)
        {
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(Dir, "NexusInstaller.Tests.exe")}\" {job}")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["DISPLAY"] = VirtualDisplay.Name;
            using var p = Process.Start(psi);
            var lines = p.StandardOutput.ReadToEnd().Split('\n').Where(l => l.Contains("="));
            p.WaitForExit();
            return (lines.ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1).TrimEnd('\r')), p.ExitCode);
        }

        [Fact]
        public void Window_opens_with_the_packs_version_in_its_title()
        {
            Assert.Equal("Nexus v1.0.0.0", Run("title").Seen["title"]);
        }

        [Fact]
        public void Licence_window_shows_the_agreement()
        {
            var seen = Run("licence").Seen;
            Assert.Equal("Licence agreement", seen["licence.title"]);
            Assert.Equal("LICENCE AGREEMENT (placeholder)", seen["licence.text"]);
        }

        [Fact]
        public void Install_is_refused_until_the_agreement_is_accepted()
        {
            var seen = Run("refuse").Seen;
            Assert.Equal("False", seen["install.enabled"]);
            Assert.Equal("stepWelcome", seen["step"]);
            Assert.Equal("True", seen["accepted.install.enabled"]);
            Assert.Equal("False", seen["unaccepted.install.enabled"]);
        }

        [Fact]
        public void Install_extracts_runs_the_setup_and_enables_Exit()
        {
            var seen = Install.Value.Seen;
            Assert.Equal("stepInstallMsix", seen["step"]);
            Assert.Equal("Insight_1.0.0.0_x64.msix,setup.ps1", seen["extracted"]);
            Assert.EndsWith("Success: Your app was successfully installed.|", seen["log"]);
            Assert.Equal("True", seen["exit.enabled"]);
        }

        [Fact]
        public void Exit_removes_what_was_extracted()
        {
            Assert.Equal(0, Install.Value.Code);
            Assert.NotEmpty(Install.Value.Seen["extracted"]);
            Assert.False(Install.Value.ItmLeft);
            Assert.False(Install.Value.PackLeft);
        }
    }
}
