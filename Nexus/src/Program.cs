/*
 * Runs Nexus as a line-driven console: each stdin line is split into words, the first word picks a
 * job on one shared ApplicationCore, and the current project is printed after it. The data folder
 * paths go into the config singletons before the plug-ins and the core are created. Job errors and
 * print errors are caught separately and become "error:" lines, so one bad command never ends the
 * loop. The state and scripts from the last project load are kept in static fields and passed to
 * every later save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nexus.Core.Config;
using Nexus.Core.Scripts.Shared.ScriptDescription;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data.ApplicationState;
using Nexus.Core.Shared.ParserProgress;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.CoreApp;
using Serilog;

namespace Nexus
{
    /// <summary>
    /// Console start of Nexus: `Nexus [data folder]`. The data folder (else the user's app-data
    /// folder /Nexus) holds the signal cache and the script environments. Each stdin line names an
    /// ApplicationCore job and its arguments; after each job the project is printed.
    /// </summary>
    public static class Program
    {
        private static ApplicationCore _core;
        private static ConsoleUI _ui;
        private static ConsoleState _state;
        private static ConsoleJobProgressService _jobs;
        /// <summary>
        /// Replaced together by loadprojectfile and handed to saveprojectfile, so a save writes the
        /// state and scripts of the last project opened, or these empty defaults before any load.
        /// </summary>
        private static ApplicationState _appState = new ApplicationState();
        private static List<ScriptProject> _scripts = new List<ScriptProject>();

        public static int Main(string[] args)
        {
            // standardErrorFromLevel Verbose sends every log event to stderr, so stdout carries
            // only the answers to commands.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Console(standardErrorFromLevel: Serilog.Events.LogEventLevel.Verbose)
                .CreateLogger();

            // A relative argument is resolved against the current directory: `Nexus data` puts the
            // cache in <current dir>/data/cache.
            var dataFolder = args.Length > 0
                ? Path.GetFullPath(args[0])
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Nexus");
            SignalsConfig.Instance.CachePath = Path.Combine(dataFolder, "cache");
            // The cache folder is created up front, so it exists before any job runs.
            Directory.CreateDirectory(SignalsConfig.Instance.CachePath);
            PythonFeatureConfig.Instance.ScriptEnvironmentsRootPath = dataFolder;
            AppSettings.Instance.AppDataPath = dataFolder;

            var plugins = new PluginsService();
            plugins.Init(Log.Logger);
            _core = new ApplicationCore(plugins);
            _ui = new ConsoleUI();
            _state = new ConsoleState(_core);
            _jobs = new ConsoleJobProgressService();

            // Each answer ends with an empty line.
            Console.WriteLine($"Nexus data folder {dataFolder}; file types: {string.Join(", ", _core.GetAvailableExtensions().Select(x => x.Key + " " + x.Value))}");
            Console.WriteLine();

            string line;
            // The loop ends at end of input, where ReadLine gives null, or at an "exit" word in
            // any letter case.
            while ((line = Console.ReadLine()) != null)
            {
                var words = Split(line);
                // Blank lines and lines holding only quotes give no words and get no answer, not
                // even the empty line.
                if (words.Count == 0)
                    continue;
                if (words[0].Equals("exit", StringComparison.OrdinalIgnoreCase))
                    break;

                // The command is echoed first, so each answer starts with the line it answers.
                Console.WriteLine($"> {line}");
                try
                {
                    // Each job is waited for here, so one job finishes before the next line is
                    // read.
                    Run(words[0], words.Skip(1).ToList()).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
                }

                // Printing has its own try, so the project is shown even after a failed job, and a
                // failed print still ends with the empty line.
                try
                {
                    PrintProject();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
                }
                Console.WriteLine();
            }

            Log.CloseAndFlush();
            return 0;
        }

        private static async Task Run(string job, List<string> args)
        {
            // Job names match in any letter case. Arguments are read by index without a count
            // check, so a missing one throws and Main reports it as an error line.
            switch (job.ToLowerInvariant())
            {
                case "loaddatafile":
                    // The plug-ins read each path on a thread of their own, where a missing file
                    // would end the program; a .PYTHONRESULT path only names a run (CyraVan.PythonResultParser).
                    var missing = args.FirstOrDefault(x => !File.Exists(x) && Path.GetExtension(x) != ".PYTHONRESULT");
                    // With no paths, missing is null and the load runs with an empty list.
                    if (missing != null)
                    {
                        Console.WriteLine($"no such file: {missing}");
                        break;
                    }
                    // _jobs is reset before LoadDataFile gets it and its AfterLoad callback, and
                    // WaitForLoads is called before Main prints the project.
                    _jobs.Reset();
                    _core.LoadDataFile(args, _ui, _jobs, _state, _jobs.AfterLoad);
                    _jobs.WaitForLoads();
                    break;
                case "saveprojectfile":
                    // SaveProjectFile <folder> <name> [SplitFiles|AllInOne]
                    _core.CurrentProject.Meta.Directory = args[0];
                    _core.CurrentProject.Meta.Name = args[1];
                    // The save type is parsed ignoring case, and AllInOne is used when there is no
                    // third word. For example, `SaveProjectFile out demo splitfiles` gives
                    // SplitFiles.
                    var saveType = args.Count > 2 ? Enum.Parse<ProjectSaveType>(args[2], true) : ProjectSaveType.AllInOne;
                    var saved = await _core.SaveProjectFile(_core.CurrentProject, _appState, _scripts, null, saveType, new ConsoleProgress(), 0);
                    Console.WriteLine($"saved: {saved}");
                    break;
                case "loadprojectfile":
                    (_appState, _scripts) = await _core.LoadProjectFile(args[0], new ConsoleProgress(), _ui);
                    Console.WriteLine($"state: {System.Text.Json.JsonSerializer.Serialize(_appState)}; scripts: {_scripts.Count}");
                    break;
                case "getrecentprojects":
                    foreach (var p in _core.GetRecentProjects())
                        Console.WriteLine($"recent \"{p.Name}\" {p.File} owner {p.Owner ?? "-"} changed {p.LastChange:s} valid {p.ValidPath}");
                    break;
                case "removefromrecentprojects":
                    _core.RemoveFromRecentProjects(args[0]);
                    break;
                case "normalizescale":
                    // Guid.Parse throws FormatException on a malformed id, which Main prints as an
                    // error line.
                    Console.WriteLine($"normalized: {_core.NormalizeScale(Guid.Parse(args[0]))}");
                    break;
                case "to2dts":
                    _core.To2Dts(Guid.Parse(args[0]));
                    break;
                case "removeitembyid":
                    Console.WriteLine($"removed: {_core.RemoveItemById(Guid.Parse(args[0]))}");
                    break;
                case "closeproject":
                    _core.CloseProject();
                    break;
                case "getavailableextensions":
                    foreach (var (key, value) in _core.GetAvailableExtensions())
                        Console.WriteLine($"extension {key} {value}");
                    break;
                default:
                    Console.WriteLine($"unknown job \"{job}\"");
                    break;
            }
        }

        private static void PrintProject()
        {
            var project = _core.CurrentProject;
            Console.WriteLine($"project \"{project.Meta.Name}\" changed {project.IsChanged} datasets {project.Data.Count} files {project.ImportedFilesHashes.Count}");
            foreach (var dataset in project.Data)
            {
                Console.WriteLine($"  dataset {dataset.Id} \"{dataset.Name}\" {_core.GetParserNameById(dataset.ParserTypeId)} signals {dataset.Data.Count}");
                if (!string.IsNullOrEmpty(dataset.Note))
                    Console.WriteLine($"    note \"{dataset.Note}\"");
                foreach (var exSignal in dataset.Data)
                {
                    var signal = exSignal.Signal;
                    Console.WriteLine($"    signal {signal.Id} {signal.TypeName} \"{exSignal.ParameterName}\"");
                    // Only these four signal shapes print their values. Any other signal type
                    // shows just its header line.
                    switch (signal)
                    {
                        case Sig2Dt<Generic2DImage> image:
                            PrintImage(image);
                            break;
                        case Sig2Dts<Generic2DImage> images:
                            foreach (var image in images.Value)
                                PrintImage(image);
                            break;
                        case Sig0Dts<double> values:
                            foreach (var value in values.Value)
                                Console.WriteLine($"      value {value.Time:yyyy-MM-ddTHH:mm:ss.fff} {value.Value}");
                            break;
                        case Sig0Dts<float?> values:
                            foreach (var value in values.Value)
                                Console.WriteLine($"      value {value.Time:yyyy-MM-ddTHH:mm:ss.fff} {value.Value}");
                            break;
                    }
                }
            }
        }

        private static void PrintImage(Core.Signals.Types.Base.ISigDt<Generic2DImage> image)
        {
            var gi = image.Value;
            // The first 8 hex digits of the SHA-256 stand for the pixel bytes, so two frames can
            // be compared without printing their data.
            Console.WriteLine($"      frame {gi.Id} {image.Time:yyyy-MM-ddTHH:mm:ss.fff} {gi.XDimension}x{gi.YDimension} pixel {gi.PixelSizeX} {gi.PixelSizeUnitX} / {gi.PixelSizeY} {gi.PixelSizeUnitY} bytes {gi.ImageBytes.Length} sha256 {Convert.ToHexString(SHA256.HashData(gi.ImageBytes))[..8]}");
        }

        /// <summary>
        /// Words of a command line; a word in double quotes may hold spaces.
        /// </summary>
        private static List<string> Split(string line)
        {
            // Quotes only toggle the quoted state and are dropped. For example, `loaddatafile "a
            // b.csv" c` gives [loaddatafile, a b.csv, c], and ab"c d" gives the single word abc d.
            var words = new List<string>();
            var word = new StringBuilder();
            var quoted = false;
            foreach (var c in line)
            {
                if (c == '"')
                    quoted = !quoted;
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    // A run of spaces adds no empty words, because only a non-empty word is added.
                    if (word.Length > 0)
                        words.Add(word.ToString());
                    word.Clear();
                }
                else
                    word.Append(c);
            }
            // The last word is added here. An unclosed quote keeps the rest of the line, spaces
            // included, in that word.
            if (word.Length > 0)
                words.Add(word.ToString());
            return words;
        }
    }

    /// <summary>
    /// Save and open progress, written to the log as it is reported.
    /// </summary>
    internal class ConsoleProgress : IProgress<ParseJobProgress>
    {
        /// <summary>
        /// One report may hold several progress entries, and each is logged at Debug level, which
        /// the logger set up in Main keeps.
        /// </summary>
        public void Report(ParseJobProgress value)
        {
            foreach (var p in value.Progresses)
                Log.Debug($"progress {p.PercentageStep}% {p.Info}");
        }
    }
}
