/*
 * Turns TIA `.ser` image series, each paired with an `.emi` sidecar, into a single experiment
 * dataset of timestamped 2D image signals. Parsing runs in two progress steps. First, each `.ser`
 * header and its matching `.emi` metadata are read sequentially, and the user is asked once
 * whether to continue past read errors. Second, every valid frame is read and wrapped into an
 * image signal on worker tasks. File tasks are serialized by one semaphore, and frame tasks are
 * capped at ten by another. The signals are then gathered under a lock, and file hashes are
 * recorded against the dataset id.
 */
using System.Text.RegularExpressions;
using CyraVan.TiaParser.Models.Emi;
using CyraVan.TiaParser.Models.Ser;
using CyraVan.TiaParser.Models.Ser.Data;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using ParserUtils = Nexus.Core.Shared.Parser.ParserUtils;
using Serilog;

namespace CyraVan.TiaParser;

/// <summary>
/// Parser for `.ser` files; the plugin passed in supplies the id, name and signal processor stamped
/// onto every produced signal.
/// </summary>
internal class TiaParser : IDataParser
{
    private readonly ILogger _log;
    private readonly INexusDataPlugin _plugin;
    /// <summary>
    /// Maps each accepted extension, with its dot, to a display description.
    /// </summary>
    private readonly Dictionary<string, string> _extensions;

    public TiaParser(ILogger log, INexusDataPlugin plugin)
    {
        _log = log;
        _plugin = plugin;
        _extensions = new Dictionary<string, string> {{".ser", "Tia file"}};
    }

    public Dictionary<string, string> GetAvailableExtensions()
    {
        return _extensions;
    }

    public INexusDataPlugin Plugin()
    {
        return _plugin;
    }

    List<string> IDataParser.CanParse(IEnumerable<string> files)
    {
        // `Path.GetExtension` keeps the dot and `==` is case-sensitive, so "a.ser" is accepted but
        // "a.SER" is not.
        return files.Where(f => Path.GetExtension(f) == ".ser").ToList();
    }

    async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> filePaths, IParserUIInteraction uii, IJobProgressHandler progressHandler,
        IState state)
    {
        // The first step counts one unit per input file.
        progressHandler.StartStep("1 / 2", 0, filePaths.Count());
        List<ProgressException> exceptionsResult = new();
        // This stays false until the user picks Continue on the first failure; after that, later
        // failures are logged without prompting.
        bool ignoreParseErrors = false;
        // The name comes from the first path only, so every file in the batch is grouped under
        // that one name.
        var expName = GetExperimentName(filePaths);
        // Keyed by the `.ser` path; holds the header metadata and the `.emi` model needed to time
        // and read frames in step two.
        var parsedFilesInfo = new Dictionary<string, (SerMetadataModel, EmiModel)>();
            var parsedFilesHashes = new List<DatasetHash>();
            var expDs = new ExperimentDataSet(_plugin.Id())
            {
                Id = Guid.NewGuid(),
                Name = expName,
                Data = new List<ExperimentSignal>(),
                OriginalPath = Path.GetFileName(filePaths.First())
            };

            int progressValue = 0;
            foreach (var file in filePaths)
            {
                try
                {
                    // On cancellation the loop stops, but already-collected files still go on to
                    // the checks below.
                    if (progressHandler.CancelCts.IsCancellationRequested) break;
                    using var serReader = new SerReader(_log);
                    using var emiReader = new EmiReader(_log);
                    var serData = serReader.ReadMetadata(file);
                    // The sidecar path drops ".ser" and the last two characters before adding
                    // ".emi", e.g. "scan_1.ser" → "scan_1" → "scan" → "scan.emi".
                    var emiName = file.Replace(".ser", "");
                    emiName = emiName.Substring(0, emiName.Length - 2); //to remove "_N"
                    emiName += ".emi";
                    // A missing sidecar is recorded as a Critical message rather than thrown, so
                    // the file is skipped without prompting the user.
                    if (Path.Exists(emiName))
                    {
                        var emiData = emiReader.ReadFile(emiName);
                        parsedFilesInfo.Add(file, (serData, emiData));
                    }
                    else
                    {
                        exceptionsResult.Add(new ProgressException
                        {
                            Message = $"File '{emiName}' was not found.",
                            ErrorType = ErrorType.Critical
                        });
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e.ToString());
                    if (ignoreParseErrors)
                    {
                        exceptionsResult.Add(new ProgressException
                        {
                            Message = "Filename: \"" + file + "\" - Exception: " + e.Message,
                            StackTrace = e.StackTrace?.ToString(),
                            InnerException = e.InnerException?.ToString(),
                            ErrorType = ErrorType.Info
                        });
                    }
                    else
                    {
                        // The prompt result decides the rest of the run: Continue records this and
                        // all later failures as Info, while Cancel rethrows and aborts the whole
                        // parse.
                        var ignore = await uii.PromptExceptions($"{_plugin.Name()} parser errors:", "Continue", "Cancel", new List<ParserErrorItem> {
                            new()
                            {
                                Message = "Part of the dataset cannot be opened",
                            },
                        });
                        if (ignore)
                        {
                            ignoreParseErrors = true;
                            exceptionsResult.Add(new ProgressException
                            {
                                Message = "Filename: \"" + file + "\" - Exception: " + e.Message,
                                StackTrace = e.StackTrace?.ToString(),
                                InnerException = e.InnerException?.ToString(),
                                ErrorType = ErrorType.Info
                            });
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                progressValue++;
                progressHandler.Data.Report(progressValue, "Parsing");
            }
            
            // If no file yielded both metadata, the call fails without reaching step two,
            // returning whatever messages were collected.
            if (parsedFilesInfo.Count == 0)
            {
                return new ParsingResult
                {
                    IsSuccess = false,
                    Exceptions = exceptionsResult,
                    Result = new List<ExperimentDataSet>(),
                    ParsedFilesHashes = parsedFilesHashes
                };
            }
            
            if (progressHandler.CancelCts.IsCancellationRequested) return null;

            // Step two's total is the sum of valid frame counts over all parsed files, e.g. files
            // with 3 and 5 frames give 8.
            int iterations = parsedFilesInfo.Sum(x => x.Value.Item1.Header.ValidNumberElements);
            string progressInfoText = "Generating preview images";
            progressHandler.StartStep("2 / 2", 0, iterations);
            var signals = new List<ExperimentSignal>();

            var fileTasks = new List<Task>();
            // With a count of one, only one file task runs its body at a time. The file-level task
            // bodies therefore never touch the shared exception and hash lists concurrently.
            var mainSemaphore = new SemaphoreSlim(1, 1);
            var tasks = new List<Task>();
            // Caps the number of frame-building tasks doing work at once at ten.
            var semaphore = new SemaphoreSlim(10, 10);
            progressValue = 0;
            foreach (var parsedFile in parsedFilesInfo)
            {
                // Each file gets its own task, but the wait on `mainSemaphore` makes them proceed
                // one after another.
                fileTasks.Add(Task.Run(() =>
                {
                    mainSemaphore.Wait();
                    try
                    {
                    using var serReader = new SerReader(_log);
                    // Frames are read sequentially with one reader per file; only building the
                    // image signal is handed off to parallel tasks.
                    for (int n = 0; n < parsedFile.Value.Item1.Header.ValidNumberElements; n++)
                    {
                        try
                        {
                            // The copy gives each closure its own index; the `for` variable is
                            // shared across iterations and could change before the task runs.
                            int i = n;
                            var time = parsedFile.Value.Item2.AcquireDateTime;
                            double frameDurationSeconds = 0;
                            // The frame duration is taken from integration time first, then frame
                            // time. After that, TEM files use dwell time; otherwise an exception
                            // skips just this frame.
                            if (parsedFile.Value.Item2.IntegrationTimeSeconds.HasValue)
                            {
                                frameDurationSeconds = parsedFile.Value.Item2.IntegrationTimeSeconds.Value;
                            }
                            else if (parsedFile.Value.Item2.FrameTimeSeconds.HasValue)
                            {
                                frameDurationSeconds = parsedFile.Value.Item2.FrameTimeSeconds.Value;
                            }
                            else if (parsedFile.Value.Item2.FileType == FileType.TEM)
                            {
                                if (parsedFile.Value.Item2.DwellTimePathSeconds.HasValue)
                                {
                                    frameDurationSeconds = parsedFile.Value.Item2.DwellTimePathSeconds.Value;
                                }
                                else
                                    throw new Exception("Can not detect time");
                            }
                            else if (parsedFile.Value.Item2.FileType == FileType.STEM)
                            {
                                if (parsedFile.Value.Item2.FrameTimeSeconds.HasValue)
                                {
                                    frameDurationSeconds = parsedFile.Value.Item2.FrameTimeSeconds.Value;
                                }
                                else
                                    throw new Exception("Can not detect time");
                            }
                            else
                                throw new Exception("Can not detect time");
                            
                            // Each frame is offset from the acquisition time by its index, e.g.
                            // 0.5 s frames put index 4 at acquire time + 2 s.
                            time = time.AddSeconds(frameDurationSeconds * i);
                            
                            // Breaking here ends this file's frame loop; the file is still hashed
                            // after its pending tasks finish.
                            if (progressHandler.CancelCts.IsCancellationRequested) break;
                            
                            // The frame is read here, on the file task, so the worker task only
                            // repackages already-loaded bytes.
                            var serData = serReader.ReadDataByIndex(parsedFile.Key, parsedFile.Value.Item1, i);

                            tasks.Add(Task.Run(() =>
                            {
                                semaphore.Wait();
                                try
                                {
                                Log.Warning($"Generate sig index - {i}");
                                // Only the first data element of the frame is used, and it is cast
                                // to `Data2D` for sizes, bytes and calibration.
                                var dataset = new Sig2Dt<Generic2DImage>()
                                {
                                    Id = Guid.NewGuid(),
                                    PluginId = Plugin().Id(),
                                    Time = time,
                                    Value = new Generic2DImage(Guid.NewGuid())
                                    {
                                        Name = GetExperimentName(new List<string>() { parsedFile.Key }),
                                        DataType = ParserUtils.GetImageDataType(serData.Data.First().DataType, ((ISig2DProcessor)_plugin.SignalProcessor()).InternalTypesMapping),
                                        XDimension = (ulong)((Data2D)serData.Data.First()).ArraySizeX,
                                        YDimension = (ulong)((Data2D)serData.Data.First()).ArraySizeY,
                                        ImageBytes = ((Data2D)serData.Data.First()).ArrayBytes,
                                        PixelSizeX = ((Data2D)serData.Data.First()).CalibrationDeltaX,
                                        PixelSizeY = ((Data2D)serData.Data.First()).CalibrationDeltaY,
                                        PixelSizeUnitX = "m",
                                        PixelSizeUnitY = "m",
                                        DurationMs = frameDurationSeconds*1000
                                    }
                                };

                                // A cancelled task returns before adding its signal, yet its
                                // `finally` still releases the slot.
                                if (progressHandler.CancelCts.IsCancellationRequested)
                                {
                                    return;
                                }

                                var sig = new ExperimentSignal
                                {
                                    ParameterName = GetExperimentName(new List<string> { parsedFile.Key }),
                                    Signal = dataset
                                };
                                // Frame tasks finish in any order, so the list needs a lock, and
                                // signals end up in completion order rather than frame order.
                                lock (signals)
                                {
                                    signals.Add(sig);
                                }

                                // The shared counter is updated with `Interlocked` because up to
                                // ten tasks report progress concurrently.
                                int newValue = Interlocked.Increment(ref progressValue);
                                progressHandler.Data.Report(newValue, progressInfoText);
                                }
                                finally
                                {
                                    semaphore.Release();
                                }
                            }));
                        }
                        catch (Exception e)
                        {
                            // A per-frame failure is recorded as Info against this file, and the
                            // loop moves on to the next frame.
                            exceptionsResult.Add(new ProgressException
                            { 
                                ErrorType = ErrorType.Info,
                                Message = e.Message,
                                FileName = parsedFile.Key,
                                InnerException = e.InnerException?.ToString(),
                                StackTrace = e.StackTrace?.ToString()
                            });
                            _log.Error(e.Message);
                            _log.Error(e.StackTrace);
                        }
                        finally
                        {
                            // Forces a collection after every frame, whether it succeeded or
                            // failed.
                            GC.Collect();
                        }
                    }

                    // `tasks` is shared across files, so this waits for every frame task queued so
                    // far before hashing the current file.
                    Task.WaitAll(tasks.ToArray());
                    var hash = ((IDataParser)this).GetFileHash(parsedFile.Key);
                    // Each hash is tied to the one experiment dataset id created above.
                    parsedFilesHashes.Add(new DatasetHash
                    {
                        DatasetId = expDs.Id,
                        Hash = hash,
                        FilePath = parsedFile.Key,
                    });
                    }
                    finally
                    {
                        mainSemaphore.Release();
                    }
                }));
            }

            // Waits for all file tasks, and through them all frame tasks, before the gathered
            // signals are assigned to the dataset.
            Task.WaitAll(fileTasks.ToArray());
            expDs.Data = signals;

            return new ParsingResult
            {
                IsSuccess = true,
                Exceptions = exceptionsResult,
                Result = new List<ExperimentDataSet> { expDs },
                ParsedFilesHashes = parsedFilesHashes
            };
    }

    /// <summary>
    /// Builds a display name from the first path by stripping the extension, then the last two
    /// characters, then a leading "dd.dd.dd " prefix.
    /// </summary>
    private string GetExperimentName(IEnumerable<string> filePaths)
    {
        string expName = Path.GetFileNameWithoutExtension(filePaths.First());
        expName = expName.Substring(0, expName.Length - 2); //to remove "_N"

        string pattern = @"^\d{2}\.\d{2}\.\d{2}\s"; // "hh.mm.ss "
        // The pattern is anchored at the start and needs trailing whitespace, so "10.15.30 scan_1"
        // becomes "scan" while "scan_1" alone becomes "scan".
        expName = Regex.Replace(expName, pattern, "");
        return expName;
    }
}
