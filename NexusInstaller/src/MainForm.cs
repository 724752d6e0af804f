/*
 * Runs a two-step install wizard around a zip package embedded in the assembly. On load, a
 * background task writes the package to res.pack, reads a version for the title, and then enables
 * the accept box, which gates Install. Install unpacks the package into an itm folder beside the
 * executable and runs setup.ps1 through hidden PowerShell. Filtered output lines go to the log box
 * until a success line enables Exit, which removes the unpacked files and ends the process.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;

namespace NexusInstaller
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Set to the itm folder by btnStart_Click and empty until then; Directory.Exists in
        /// BtnExit_Click treats the empty path as absent.
        /// </summary>
        private string _resourcePath = "";
        /// <summary>
        /// A relative name, so ExtractResource and both OpenRead calls resolve it against the
        /// process's current working directory.
        /// </summary>
        private readonly string _resFile = "res.pack";
        private readonly string exePath;

        public MainForm()
        {
            // The extraction folder is placed next to this executable (the assembly: under Mono the
            // process's main module is the mono runtime).
            exePath = Assembly.GetExecutingAssembly().Location;
            InitializeComponent();
            // Install and accept stay disabled until MainForm_Load finishes extracting and
            // re-enables them on the UI thread.
            btnStart.Text = "Please wait ...";
            btnStart.Enabled = false;
            chkAccept.Enabled = false;
            Text = "Nexus installer - initialising...";
        }

        private void ExtractResource(string outFile)
        {
            var asm = Assembly.GetExecutingAssembly();
            // An assembly named NexusInstaller looks for a resource called
            // NexusInstaller.pack.zip.
            string resourceName = $"{asm.GetName().Name}.pack.zip";
            string destinationPath = outFile;

            using var resourceStream = asm.GetManifestResourceStream(resourceName);
            // With no such resource nothing is written, so res.pack is either missing or left from
            // an earlier run.
            if (resourceStream == null)
            {
                Console.WriteLine($"Resource '{resourceName}' not found.");
                return;
            }

            // FileMode.Create overwrites an existing res.pack, and the copy runs in 81920-byte
            // chunks until Read returns 0.
            using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write);
            byte[] buffer = new byte[81920];
            int bytesRead;

            while ((bytesRead = resourceStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                fileStream.Write(buffer, 0, bytesRead);
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            using (ZipArchive archive = ZipFile.OpenRead(_resFile))
            {
                string destinationFolder = Path.GetDirectoryName(exePath);
                // Install stops silently unless some entry name ends in ".msix", a case-sensitive
                // test.
                if (archive.Entries.FirstOrDefault(x => x.Name.EndsWith(".msix"))?.Name is not { } msix)
                {
                    return;
                }
                _resourcePath = Path.Combine(destinationFolder, "itm");

                // An itm folder from an earlier run is removed first, because ExtractToDirectory
                // throws when a target file already exists.
                if (Directory.Exists(_resourcePath))
                {
                    Directory.Delete(_resourcePath, true);
                }

                ZipFileExtensions.ExtractToDirectory(archive, _resourcePath);
                archive.Dispose();

                wizardTabs.SelectedTab = stepInstallMsix;
                btnExit.Enabled = false;
                // Single quotes in the path are doubled for PowerShell's single-quoted string,
                // e.g. C:\A'B\itm gives 'C:\A''B\itm\setup.ps1'.
                var cmd = "powershell.exe -noprofile -executionpolicy bypass -file '" + _resourcePath.Replace("'", "''") + "\\setup.ps1'";
                // PowerShell starts with no arguments, and the command is typed into its
                // redirected input after Start.
                ProcessStartInfo psi = new()
                {
                    FileName = "powershell.exe",
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process p = new() { StartInfo = psi };
                p.OutputDataReceived += Process_OutputDataReceived;
                p.ErrorDataReceived += Process_ErrorDataReceived;

                p.Start();

                // Send the PowerShell command
                p.StandardInput.WriteLine(cmd);
                p.StandardInput.Flush();

                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.StandardInput.WriteLine(" ");
                // Polls HasExited while pumping messages, so the log and Exit button keep updating
                // before this handler returns.
                while (!p.HasExited)
                {
                    Application.DoEvents();
                }
            }
        }

        void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Runs on a reader thread, so the update is posted to the UI thread; the success test
            // compares the raw line, not the normalized one.
            BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                string msg = NormalizeConsoleData(e.Data);
                if (string.IsNullOrEmpty(msg))
                {
                    return; // Do not log null or empty data
                }

                txtInstallMsixLog.AppendText(msg + Environment.NewLine);
                if ("Success: Your app was successfully installed." == e.Data)
                {
                    btnExit.Enabled = true;
                }
            }));
        }

        /// <summary>
        /// Same handling as the error stream, so either stream can deliver the success line that
        /// enables Exit.
        /// </summary>
        void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                string msg = NormalizeConsoleData(e.Data);
                if (string.IsNullOrEmpty(msg))
                {
                    return; // Do not log null or empty data
                }

                txtInstallMsixLog.AppendText(msg + Environment.NewLine);
                if ("Success: Your app was successfully installed." == e.Data)
                {
                    btnExit.Enabled = true;
                }
            }));
        }

        private string NormalizeConsoleData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }

            // Banner lines that start at position 0 become short progress labels, while the hint
            // line and the echoed command return "" and are hidden.
            if (data.IndexOf("Windows PowerShell") == 0)
            {
                return "Initialization ..";
            }

            if (data.IndexOf("Copyright (C) Microsoft Corporation. All rights reserved.") == 0)
            {
                return "Check install package";
            }

            if (data.IndexOf("Try the new cross-") == 0)
            {
                return "";
            }

            if (data.IndexOf("powershell.exe -noprofile -executionpolicy bypass -file") >= 0)
            {
                return "";
            }

            // With an exe folder of C:\App, the line C:\App\itm\Dependencies\x.msix becomes
            // \itm\Dependencies\x.msix, then Dependencies\x.msix, then x.msix.
            string strPath = Path.GetDirectoryName(exePath);
            if (data.Contains(strPath) || data.Contains("\\itm\\"))
            {
                return data.Replace(strPath, "").Replace("\\itm\\", "").Replace("Dependencies\\", "");
            }

            return data;
        }

        private void chkAccept_CheckedChanged(object sender, EventArgs e)
        {
            btnStart.Enabled = chkAccept.Checked;
        }

        private void BtnExit_Click(object sender, EventArgs e)
        {
            // Removes the unpacked folder and the res.pack beside the executable, then ends the
            // process with code 0.
            if (Directory.Exists(_resourcePath))
            {
                Directory.Delete(_resourcePath, true);
            }

            FileInfo fi = new(exePath);
            string strFilePath = Path.Combine(fi.Directory.FullName, _resFile);
            if (File.Exists(strFilePath))
            {
                File.Delete(strFilePath);
            }

            Environment.Exit(0);
        }

        private void btnReadLicence_Click(object sender, EventArgs e)
        {
            // Opens a modeless window; each click creates another one.
            new Licence().Show();
        }

        private async void MainForm_Load(object sender, EventArgs e)
        {
            // Extraction and archive reading run off the UI thread, and controls are touched only
            // through Invoke.
            await Task.Run(() =>
            {
                ExtractResource(_resFile);
                string displayName = "Nexus";

                if (File.Exists(_resFile))
                {
                    using var archive = ZipFile.OpenRead(_resFile);
                    {
                        var insightBundle = archive.Entries
                            .FirstOrDefault(x => x.FullName.StartsWith("Insight_", StringComparison.OrdinalIgnoreCase)
                                && !x.FullName.Contains("\\")
                                && x.Name.EndsWith(".msix", StringComparison.OrdinalIgnoreCase));

                        if (insightBundle != null)
                        {
                            var versionMatch = insightBundle.Name.Split('_');
                            if (versionMatch.Length > 1)
                            {
                                displayName = "Nexus v" + versionMatch[1];
                            }
                        }
                    }
                }

                Invoke(new Action(() =>
                {
                    chkAccept.Enabled = true;
                    Text = displayName;
                    btnStart.Text = "Install";
                }));
            });
        }
    }
}
