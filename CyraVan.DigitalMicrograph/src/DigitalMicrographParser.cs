/*
 * Turns DM3 and DM4 micrograph files into one experiment dataset for the host application.
 * ParseData first lets CheckForDataset widen the selection to a whole Hour/Minute/Second folder
 * tree or to an in-situ master file plus its frames. ExtractInSituData then reads the master
 * file's frame timing into a per-image map and drops the master from the list. Each remaining file
 * is read into raw image records, their timestamps are normalised, and MapToExperimentData builds
 * either one time series or separate image signals. Per-file tag dictionaries are cached in
 * _filesMetadata so a file's tags are parsed once per run.
 */
using CyraVan.DigitalMicrograph.Models;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Exceptions;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Serilog;
using System.Globalization;

namespace CyraVan.DigitalMicrograph
{
    /// <summary>
    /// Parser for .dm3/.dm4 files; its state lives only in the metadata cache, which each ParseData
    /// run rebuilds.
    /// </summary>
    class DigitalMicrographParser: IDataParser
    {
        private readonly ILogger _log;
        private readonly INexusDataPlugin _plugin;
        /// <summary>
        /// Cache of parsed tag dictionaries keyed by the exact file path string; it is replaced
        /// with an empty dictionary by CheckForDataset and again inside ParseData.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> _filesMetadata;
        /// <summary>
        /// Maps each supported extension, with its dot, to the label returned by
        /// GetAvailableExtensions.
        /// </summary>
        private readonly Dictionary<string, string> _extensions;

        public DigitalMicrographParser(ILogger log, INexusDataPlugin plugin)
        {
            _log = log;
            _plugin = plugin;
            _filesMetadata = new Dictionary<string, Dictionary<string, object>>();
            _extensions = new Dictionary<string, string>
            {
                { ".dm3", "DM3 File" },
                { ".dm4", "DM4 File" }
            };
        }

        public INexusDataPlugin Plugin()
        {
            return _plugin;
        }

        public Dictionary<string, string> GetAvailableExtensions()
        {
            return _extensions;
        }

        /// <summary>
        /// Keeps only paths whose extension is exactly ".dm4" or ".dm3". The comparison is ordinal
        /// and case-sensitive, so "a.DM4" is not returned.
        /// </summary>
        List<string> IDataParser.CanParse(IEnumerable<string> files)
        {
            List<string> result = [];
            foreach (var filePath in files)
            {
                if (Path.GetExtension(filePath) == ".dm4" || Path.GetExtension(filePath) == ".dm3")
                {
                    result.Add(filePath);
                }
            }
            return result;
        }

        async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> filePaths, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
        {
            // Cancellation is checked between the main stages; each check returns a result flagged
            // Canceled and carries no partial data.
            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            // Validate dataset .dm3 and .dm4 
            var (datasetFilePaths, foundStructureFolder) = CheckForDataset(filePaths);
            // A selected frame inside a Second, Minute or Hour folder makes CheckForDataset return
            // the whole tree, and the user picks between that tree and the original selection. In
            // every other case the returned list is used directly; it is either the original
            // selection or a master file followed by its frames.
            if (foundStructureFolder)
            {
                const string structureTitle = "Upload whole dataset";
                const string structureQuestion = "This file is part of a larger dataset, do you want to upload the whole dataset?";
                const string structureNo = "No, upload just selected file";
                const string structureYes = "Yes";
                if (await uii.Confirm(structureTitle, structureQuestion, structureYes, structureNo))
                {
                    filePaths = datasetFilePaths;
                }
            }
            else
            {
                filePaths = datasetFilePaths;
            }

            // cleanup
            _filesMetadata = new Dictionary<string, Dictionary<string, object>>();

            // caring 1st file only as in situ datasets contains more files to value only first.
            var masterFileData = new Dictionary<int, MasterFileData>();

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            // Takes out the in-situ master file and fills masterFileData with its frame timing,
            // keyed by image id, for ExtractRawData to use.
            filePaths = ExtractInSituData(filePaths, masterFileData, progressHandler.CancelCts.Token);

            // Step one counts one unit per remaining file.
            progressHandler.StartStep("1 / 2", 0, filePaths.Count());

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            var result = new ParsingResult();
            List<DatasetHash> parsedFilesHashes = new List<DatasetHash>();

            // Get dataset name
            var dataSetName = "";
            // With several files the name is the part of the first file name before its first
            // underscore, so "Cine_0001.dm4" gives "Cine". A single file, or a first name with no
            // underscore, keeps the whole name without its extension.
            if (filePaths.Count() == 1)
            {
                dataSetName = Path.GetFileNameWithoutExtension(filePaths.First());
            }
            else if (Path.GetFileNameWithoutExtension(filePaths.First()).Contains('_'))
            {
                dataSetName = Path.GetFileNameWithoutExtension(filePaths.First()).Split('_')[0];
            }
            else
            {
                dataSetName = Path.GetFileNameWithoutExtension(filePaths.First());
            }

            // Name and OriginalPath come from the first path before the sort below, so they follow
            // the order of the incoming list.
            var expDs = new ExperimentDataSet(_plugin.Id()) { Id = Guid.NewGuid(), Name = dataSetName, Data = new List<ExperimentSignal>(), OriginalPath = Path.GetFileName(filePaths.First()) };
            // Sorts by the full path string, so commonIndex and the record order match this order
            // and not the order of selection.
            filePaths = filePaths.OrderBy(file => file).ToList();

            var exceptionsResult = new List<ProgressException>();
            // Set once the user picks "Continue" after a failure; later failures are then recorded
            // without asking again.
            var ignoreParseErrors = false;


            // Raw records per file path; Add throws on a repeated path, and that failure goes
            // through the same error handling as a parse error.
            var parsedFilesInfo = new Dictionary<string, List<DigitalMicrographRawData>>();

            // Cycle through all files
            int commonIndex = 0;

            var progressValue = 0;

            foreach (var file in filePaths)
            {
                if (progressHandler.CancelCts.IsCancellationRequested)
                    break;

                try
                {
                    // The hash is computed before parsing but is added to parsedFilesHashes only
                    // after the file is read successfully.
                    var fileHash = ((IDataParser)this).GetFileHash(file);

                    progressValue++;
                    progressHandler.Data.Report(progressValue, $"Parsing");


                    using (var tagFile = new DigitalMicrographTags(file, GetFileMetadata(file), _log))
                    {
                        // commonIndex is the file's position in the sorted list; it still advances
                        // after a failed file the user chose to skip.
                        var pf = tagFile.ExtractRawData(masterFileData, commonIndex);
                        parsedFilesInfo.Add(file, pf);
                    }

                    parsedFilesHashes.Add(new DatasetHash()
                    {
                        DatasetId = expDs.Id,
                        Hash = fileHash,
                        FilePath = file
                    });


                }
                catch (Exception e)
                {
                    // Only the stack trace is logged here; the message goes into the prompt or
                    // into exceptionsResult.
                    _log.Error(e.StackTrace);
                    if (ignoreParseErrors)
                    {
                        exceptionsResult.Add(
                            new ProgressException()
                            {
                                Message = $"Filename: \"{file}\" - Exception: {e.Message}",
                                StackTrace = e.StackTrace?.ToString(),
                                InnerException = e.InnerException?.ToString(),
                                ErrorType = ErrorType.Parser
                            });
                    }
                    else
                    {
                        var exceptions = new List<ParserErrorItem>
                        {
                            new()
                            {
                                Message = "Part of the dataset cannot be opened",
                                ErrorType = ErrorType.Parser,
                                InnerException = e?.InnerException?.ToString() ?? string.Empty,
                                StackTrace = e?.StackTrace ?? string.Empty
                            }
                        };
                        // A SignalException already carries a message meant for the user, so it
                        // replaces the generic "cannot be opened" text.
                        if (e is SignalException)
                        {
                            exceptions = new List<ParserErrorItem>
                            {
                                new ()
                                {
                                    Message = e.Message,
                                    ErrorType = ErrorType.Parser,
                                    InnerException = e?.InnerException?.ToString() ?? string.Empty,
                                    StackTrace = e?.StackTrace ?? string.Empty
                                }
                            };
                        }
                        // "Continue" returns true and turns on silent skipping. "Cancel" rethrows,
                        // which ends the whole ParseData call with the original exception.
                        if (await uii.PromptExceptions($"{_plugin.Name()} parser errors:", 
                                "Continue", "Cancel",
                                exceptions))
                        {
                            ignoreParseErrors = true;
                            exceptionsResult.Add(
                                new ProgressException()
                                {
                                    Message = $"Filename: \"{file}\" - Exception: {e.Message}",
                                    StackTrace = e.StackTrace?.ToString(),
                                    InnerException = e.InnerException?.ToString(),
                                    ErrorType = ErrorType.Parser
                                });
                        }
                        else
                            throw;
                    }
                }
                // Not reached when the exception is rethrown, because throw leaves the loop.
                commonIndex++;
            }

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            // Return no exception but empty data if there are no valid files to parse
            if (parsedFilesInfo.Count == 0)
                return new ParsingResult
                {
                    IsSuccess = false,
                    Exceptions = exceptionsResult,
                    Result = [],
                    ParsedFilesHashes = parsedFilesHashes
                };

            // Check datetime format


            var pu = new ParserUtils();
            // Gathers every record's raw timestamp string so one date format can be chosen for the
            // whole dataset.
            var allValues = parsedFilesInfo.Values?.SelectMany(x => x)?.Select(x => x.RawDateTime);

            // The helper picks the format from these strings and may ask the user through uii;
            // every later ParseExact call uses this one format.
            var dateTimeFormat = await pu.CheckForDateFormat(uii, allValues, _plugin.Name());

            var data = new List<ExperimentSignal>();
            var grd = parsedFilesInfo.Values.SelectMany(x => x).ToList();

            // Changes TimeToAdd on the records in place, and only for folder-structured datasets;
            // EstablishFileDateTime later adds that offset.
            NormalizeDateTime(grd, dateTimeFormat);

            // True when every record comes from the same data file, such as several images stored
            // in one file; those images then also form one series.
            var isSigdts = grd.Select(x => x.DataFilePath).Distinct().Count() == 1;

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            // The single "|" evaluates both conditions. Either a multi-file Hour/Minute/Second
            // selection or a single-source file gives one time series instead of separate images.
            data = MapToExperimentData(progressHandler, uii, dateTimeFormat, grd, IsDataset(filePaths) | isSigdts, expDs);

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            // MapToExperimentData returns null after a cancellation, which the check just above
            // catches before AddRange.
            expDs.Data.AddRange(data);

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            if (progressHandler.CancelCts.IsCancellationRequested)
                return new ParsingResult() { Canceled = true };

            result.Result = new List<ExperimentDataSet> { expDs };
            result.IsSuccess = true;
            result.ParsedFilesHashes = parsedFilesHashes;
            result.Exceptions = exceptionsResult;

            return result;
        }

        /// <summary>
        /// Returns the earliest frame time across all signals: a single image gives its own time
        /// and a series gives its earliest frame. Any other signal type throws
        /// NotImplementedException, and an empty Data list makes Min throw.
        /// </summary>
        protected DateTime GetDatasetMinTime(ExperimentDataSet experimentDataset)
        {
            return experimentDataset.Data.Select(x => x.Signal).Min(x =>
            {
                if (x.TypeName == SignalType.sig2Dt)
                {
                    return ((Sig2Dt<Generic2DImage>)x).Time;
                }
                else if (x.TypeName == SignalType.sig2Dts)
                {
                    return ((Sig2Dts<Generic2DImage>)x).Value.Min(y => y.Time);
                }

                throw new NotImplementedException($"Type {x.TypeName.ToString()} is not implemented yet in \"{_plugin.Name()}\" parser");
            });
        }

        /// <summary>
        /// Gives frames that share a whole-second timestamp evenly spaced sub-second offsets. It
        /// assumes grd is in time order and every RawDateTime matches dateTimeFormat; otherwise
        /// ParseExact throws FormatException out of ParseData.
        /// </summary>
        private void NormalizeDateTime(List<DigitalMicrographRawData> grd, string dateTimeFormat)
        {
            // This checks if metadata exists for each Second plus if cines were saved in parts
            // In such case it writes incorrect metadata as it states whole time and all frames
            // Therefore it is needed to calculate time from datetime, records frame duration and frame number
            if (grd.All(x => x.StructureType == DigitalDataStructureType.Folder))
            {
                // The first pass walks the first run of equal timestamps. It adds a frame duration
                // for each equal neighbour, then the next frame's duration at the first change,
                // and stops.
                var timeToSubtractFromDatetime = TimeSpan.FromMilliseconds(0);
                var count = grd.Count - 1;
                for (int i = 0; i <= count; i++)
                {
                    var grd1 = DateTime.ParseExact(grd[i].RawDateTime,
                                              dateTimeFormat,
                                              CultureInfo.InvariantCulture);
                    if (i < count)
                    {
                        var grd2 = DateTime.ParseExact(grd[i + 1].RawDateTime,
                                                  dateTimeFormat,
                                                  CultureInfo.InvariantCulture);
                        if (grd1 == grd2)
                        {
                            // FrameDuration is in seconds and is converted to milliseconds here.
                            timeToSubtractFromDatetime = timeToSubtractFromDatetime.Add(TimeSpan.FromMilliseconds(grd[i].FrameDuration * 1000));
                        }
                        else
                        {
                            timeToSubtractFromDatetime = timeToSubtractFromDatetime.Add(TimeSpan.FromMilliseconds(grd[i + 1].FrameDuration * 1000));
                            break;
                        }
                    }
                }

                // Get starting point of measurement
                timeToSubtractFromDatetime = TimeSpan.FromSeconds(1).Add(-timeToSubtractFromDatetime);

                // The second pass gives each frame the current offset. The offset grows by one
                // frame duration while the next timestamp is not later, and resets to zero when a
                // new second begins. Continuing the example, offsets are 0.25, 0.5, 0.75, then 0
                // for 10:00:01 and 0.25 for the next frame.
                for (int i = 0; i <= count; i++)
                {
                    grd[i].TimeToAdd = timeToSubtractFromDatetime;
                    var grd1 = DateTime.ParseExact(grd[i].RawDateTime,
                                              dateTimeFormat,
                                              CultureInfo.InvariantCulture);

                    if (i < count)
                    {
                        var grd2 = DateTime.ParseExact(grd[i + 1].RawDateTime,
                                                  dateTimeFormat,
                                                  CultureInfo.InvariantCulture);
                        if (grd1 < grd2)
                        {
                            timeToSubtractFromDatetime = TimeSpan.FromMilliseconds(0);
                        }
                        else
                        {

                            timeToSubtractFromDatetime = timeToSubtractFromDatetime.Add(TimeSpan.FromMilliseconds(grd[i].FrameDuration * 1000));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the paths to parse and whether they were found by climbing out of a Second,
        /// Minute or Hour folder, which is the only case where ParseData asks the user. An empty
        /// list makes Path.Combine throw, because FirstOrDefault gives null.
        /// </summary>
        public (List<string>, bool) CheckForDataset(IEnumerable<string> files)
        {
            _filesMetadata = new Dictionary<string, Dictionary<string, object>>();

            // Name of the folder that holds the first file.
            var d = new DirectoryInfo(Path.GetFullPath(Path.Combine(files.FirstOrDefault(), ".."))).Name;
            var pathExtension = string.Empty;
            if (d.Length > 3)
            {
                // Drops the last three characters of the folder name, so "Second_05" becomes
                // "Second" and "Hour_00" becomes "Hour". Any other name layout matches no case
                // below.
                var fileType = d.Substring(0, d.Length - 3);
                switch (fileType)
                {
                    case "Second":
                        // Each relative path climbs from the file to the folder above the Hour
                        // folders. For Second it goes through the file's folder, then Minute, Hour
                        // and the root.
                        pathExtension = @"..\..\..\..";
                        break;
                    case "Minute":
                        pathExtension = @"..\..\..";
                        _log.Information("file on minute folder?");
                        break;
                    case "Hour":
                        pathExtension = @"..\..";
                        _log.Information("file on minute folder?");
                        break;
                }

                // Not inside a time folder: the first file is opened to see whether it is an
                // in-situ master file.
                if (string.IsNullOrEmpty(pathExtension))
                {
                    var file = files.FirstOrDefault();
                    var dm = new DigitalMicrographFileParser(_log, file);
                    try
                    {
                        _filesMetadata.Add(file, dm.ParseData());
                        // In-situ tags under root.ImageList mark a master file; its frames are
                        // expected in subfolders of its own folder.
                        if (dm.Tags.Any(x => x.Key.StartsWith("root.ImageList.") && x.Key.Contains(".ImageTags.In-situ.")))
                        {
                            var directory = Path.GetDirectoryName(file);

                            var filesPaths = new List<string>();
                            foreach (var subdirectory in Directory.GetDirectories(directory))
                            {
                                // Searches each subfolder recursively, so files lying directly in
                                // the master's folder are not taken. The ".dm3"/".dm4" suffix test
                                // is case-sensitive.
                                var fps = Directory.GetFiles(subdirectory, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".dm3") || s.EndsWith(".dm4")).ToArray();
                                filesPaths.AddRange(fps);
                            }

                            // The master is put first only when every found file sits under
                            // Hour_…\Minute_ and Minute_…\Second_. All is true for an empty list,
                            // so a master with no frames comes back alone.
                            if (filesPaths.All(x => ContainsWithWildcard(x, @"\Hour_*\Minute_", true) && ContainsWithWildcard(x, @"\Minute_*\Second_", true)))
                            {
                                if (dm.Tags.Any(x => x.Key.StartsWith("root.ImageList.") && x.Key.Contains(".ImageTags.In-situ.")))
                                {
                                    filesPaths.Insert(0, file);
                                    // False because the user picked the master directly, so no
                                    // confirmation is asked.
                                    return (filesPaths, false);
                                }
                            }
                        }
                    }
                    finally
                    {
                        dm.Dispose();
                    }
                    // Any other first file, including a master whose frames do not fit the layout,
                    // keeps the original selection.
                    return (files.ToList(), false);
                }
                else
                {
                    // Dataset root; only its subfolders are searched, so a master file lying in
                    // the root itself is not in this list.
                    var folder = Path.GetFullPath(Path.Combine(files.FirstOrDefault(), pathExtension));
                    var filesPaths = new List<string>();
                    foreach (var subdirectory in Directory.GetDirectories(folder))
                    {
                        var fps = Directory.GetFiles(subdirectory, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".dm3") || s.EndsWith(".dm4")).ToArray();
                        filesPaths.AddRange(fps);
                    }
                    return (filesPaths, true);
                }
            }

            // A parent folder name of three characters or fewer cannot be a time folder, so the
            // selection is kept.
            return (files.ToList(), false);
        }

        /// <summary>
        /// Builds the signals in step two with one progress unit per record. It returns null
        /// whenever cancellation is seen, even when part of the list was mapped.
        /// </summary>
        private List<ExperimentSignal> MapToExperimentData(IJobProgressHandler progressHandler, IParserUIInteraction exHandler, string dateTimeFormat,
            List<DigitalMicrographRawData> filesData, bool isDataset, ExperimentDataSet expDs)
        {
            var es = new List<ExperimentSignal>();

            if (progressHandler.CancelCts.IsCancellationRequested)
                return null;

            var progressMessage = "Read & load image data";
            progressHandler.StartStep("2 / 2", 0, filesData.Count);
            var progressValue = 0;

            // The flag comes from ParseData and decides between one Sig2Dts series holding every
            // record and one Sig2Dt signal per record.
            if (isDataset)
            {
                // All images of the dataset are mapped into one time series signal
                var es1 = new ExperimentSignal();
                // The series takes the dataset name, while single images below use each record's
                // own ParameterName.
                es1.ParameterName = expDs.Name;
                var series = new Sig2Dts<Generic2DImage>();
                series.Value = new List<ISigDt<Generic2DImage>>();
                series.Id = Guid.NewGuid();
                series.PluginId = Plugin().Id();

                foreach (var data in filesData)
                {
                    if (progressHandler.CancelCts.IsCancellationRequested)
                        break;

                    // Frame time is the parsed raw timestamp plus any offset set by
                    // NormalizeDateTime.
                    var dt = EstablishFileDateTime(dateTimeFormat, data);
                    var frame = new Sig2Dt<Generic2DImage>()
                    {
                        Id = data.SignalId,
                        PluginId = Plugin().Id(),
                        Time = dt,
                        Value = RawDataToGeneric2DImage(data, _log)
                    };
                    series.Value.Add(frame);
                    progressValue++;
                    progressHandler.Data.Report(progressValue, progressMessage);
                }

                if (progressHandler.CancelCts.IsCancellationRequested)
                    return null;

                es1.Signal = series;
                es.Add(es1);
            }
            else
            {
                // Mapping single images
                foreach (var data in filesData)
                {
                    if (progressHandler.CancelCts.IsCancellationRequested)
                        break;

                    var es1 = new ExperimentSignal();
                    // Each image becomes its own ExperimentSignal, so a single file with several
                    // images gives several signals here.
                    es1.ParameterName = data.ParameterName;
                    var dt = EstablishFileDateTime(dateTimeFormat, data);
                    es1.Signal = new Sig2Dt<Generic2DImage>()
                    {
                        Id = data.SignalId,
                        PluginId = Plugin().Id(),
                        Time = dt,
                        Value = RawDataToGeneric2DImage(data)
                    };
                    es.Add(es1);
                    progressValue++;
                    progressHandler.Data.Report(progressValue, progressMessage);
                }

                if (progressHandler.CancelCts.IsCancellationRequested)
                    return null;
            }

            return es;
        }

        /// <summary>
        /// Builds the image object for one record. Pixel bytes and the colour lookup table are read
        /// only when a trim percentage is present. Otherwise ImageBytes stays an empty array and
        /// ExtendedData is null.
        /// </summary>
        private Generic2DImage RawDataToGeneric2DImage(DigitalMicrographRawData file, ILogger? logger = null)
        {
            var imageSettings = new DigitalMicrographImageSettings();
            bool imageSettingsRead = false;
            byte[] image = new byte[0];

            if (file.EstimatedMaxTrimPercentage != null || file.EstimatedMinTrimPercentage != null)
            {
                imageSettings.EstimatedMaxTrimPercentage = (double)file.EstimatedMaxTrimPercentage;
                imageSettings.EstimatedMinTrimPercentage = (double)file.EstimatedMinTrimPercentage;
                imageSettings.DataType = file.DataType;
                // Reopens the data file without cached metadata and reads the CLUT and the pixels
                // from the offsets and sizes stored on the record.
                using (var tagFile = new DigitalMicrographTags(file.DataFilePath, null, logger))
                {
                    imageSettings.CLUT = tagFile.GetImage(file.CLUTOffSet, file.CLUTSize);

                    image = tagFile.GetImage(file.ImageOffSet, file.ImageSize);
                }
                imageSettingsRead = true;
            }

            // DataType goes through the plugin's signal processor type mapping, which assumes that
            // processor is an ISig2DProcessor.
            Generic2DImage newImage = new(file.ImageId)
            {
                Name = file.SignalName,
                DataType = ParserUtils.GetImageDataType(file.DataType, ((ISig2DProcessor)_plugin.SignalProcessor()).InternalTypesMapping),
                XDimension = file.XDimension,
                YDimension = file.YDimension,
                ImageBytes = image,
                PixelSizeX = file.PixelSizeX,
                PixelSizeY = file.PixelSizeY,
                PixelSizeUnitX = file.PixelUnitX,
                PixelSizeUnitY = file.PixelUnitY,
                ExtendedData = imageSettingsRead ? imageSettings : null
            };
            return newImage;
        }

        /// <summary>
        /// Parses the raw timestamp with the format chosen for the dataset and adds TimeToAdd when
        /// set. Example: "10:00:00" with a 0.25 s offset gives 10:00:00.250.
        /// </summary>
        private static DateTime EstablishFileDateTime(string dateTimeFormat, DigitalMicrographRawData grd)
        {
            var dt = DateTime.ParseExact(grd.RawDateTime,
                                            dateTimeFormat,
                                            CultureInfo.InvariantCulture);
            if (grd.TimeToAdd != null)
            {
                dt = dt.Add((TimeSpan)grd.TimeToAdd);
            };
            // SpecifyKind only relabels the value as UTC; the clock time is not converted.
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            return dt;
        }


        /// <summary>
        /// Finds the master file among GMS frames and turns its In-situ.Recorded tags into frame
        /// timing. Several master candidates, a candidate without in-situ tags, or more than one
        /// image reference each throw. A cancellation returns null.
        /// </summary>
        private IEnumerable<string> ExtractInSituData(IEnumerable<string> filePaths, Dictionary<int, MasterFileData> masterFileData, CancellationToken token)
        {
            if (filePaths.Any(x =>
            ContainsWithWildcard(x, @"\Hour_*\Minute_", true)
            && ContainsWithWildcard(x, @"\Minute_*\Second_", true)))
            {

                // Master candidates are the paths not below an Hour_…\Minute_ pair; when every
                // path is a frame this is empty and nothing is read.
                var masterFile = filePaths.Where(x => !ContainsWithWildcard(x, @"\Hour_*\Minute_", true));
                if (masterFile.Count() > 1)
                {
                    var message = "Multiple files which are not part from GMS structure. ";
                    _log.Error(message, "file paths: ", filePaths);
                    throw new Exception(message);
                }

                var file = masterFile.FirstOrDefault();
                if (!string.IsNullOrEmpty(file))
                {
                    using (var tf = new DigitalMicrographTags(file, GetFileMetadata(file), _log))
                    {
                        if (!tf.Tags.Any(x => x.Key.StartsWith("root.ImageList.") && x.Key.Contains(".ImageTags.In-situ.")))
                        {
                            var message = $"The assumed file is not a master file in the GMS dataset.";
                            _log.Error(message, $"assumed master file: {file}", "file paths:", filePaths);
                            throw new Exception(message);
                        }

                        // Image ids come from the root.ImageSourceList ImageRef tags and are
                        // converted to short keys for masterFileData.
                        var imageIds = tf.Tags
                            .Where(x => x.Key.StartsWith("root.ImageSourceList.") && x.Key.EndsWith(".ImageRef"))
                            .Select(x => Convert.ToInt16(x.Value));
                        if (imageIds.Count() > 1)
                        {
                            var message = $"The current implementation does not support multiple image references within the GMS master file. This aspect of functionality has not been developed at this time.";
                            _log.Error(message);
                            throw new Exception(message);
                        }
                        foreach (var imageId in imageIds)
                        {
                            if (token.IsCancellationRequested)
                                break;

                            var numberOfFrames = Convert.ToInt32(tf.Tags[$"root.ImageList.{imageId}.ImageTags.In-situ.Recorded.# Frames"]);
                            var duration = Convert.ToDouble(tf.Tags[$"root.ImageList.{imageId}.ImageTags.In-situ.Recorded.Duration (s)"], CultureInfo.InvariantCulture);
                            var experimentStartDate = Convert.ToString(tf.Tags[$"root.ImageList.{imageId}.ImageTags.In-situ.Recorded.Experiment Start Time"]);

                            // Frame length is total recorded seconds over frame count, so 10 s and
                            // 40 frames give 0.25 s. The start time string must contain a space;
                            // the part before it is the date and the part after is the time.
                            var value = new MasterFileData()
                            {
                                FramesDuration = (duration) / numberOfFrames,
                                ExperimentStartDate = experimentStartDate.Split(' ')[0],
                                ExperimentStartTime = experimentStartDate.Split(' ')[1]
                            };

                            // Add throws if the same image id is already in the map.
                            masterFileData.Add(imageId, value);
                        }

                        if (token.IsCancellationRequested)
                            return null;
                    }
                }

                // Except also drops repeated paths from the remaining list, because it returns
                // distinct items.
                filePaths = filePaths.Except(masterFile).ToList(); // remove master file path. it is annoting but important. Is loaded in MasterFileData
            }

            return filePaths;

        }

        /// <summary>
        /// Returns the cached tags for a path, parsing and disposing the file's parser only on the
        /// first request in a run.
        /// </summary>
        private Dictionary<string, object> GetFileMetadata(string file)
        {
            if (!_filesMetadata.ContainsKey(file))
            {
                using (var dm = new DigitalMicrographFileParser(_log, file))
                {
                    _filesMetadata.Add(file, dm.ParseData());
                }
            }

            return _filesMetadata[file];
        }

        /// <summary>
        /// True only for more than one path where every path contains \Hour_, \Minute_ and \Second_
        /// (case-sensitive). A single frame still maps as a separate image unless its records share
        /// one data file.
        /// </summary>
        private bool IsDataset(IEnumerable<string> filePaths)
        {
            if (filePaths.All(x => x.Contains(@"\Hour_") && x.Contains(@"\Minute_") && x.Contains(@"\Second_")) && filePaths.Count() > 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks that the first match of the text before "*" comes before the first match of the
        /// text after it, ignoring case. For example, "…\Hour_00\Minute_01\…" matches
        /// "\Hour_*\Minute_". A pattern without "*" falls back to ordinal Contains.
        /// </summary>
        private static bool ContainsWithWildcard(string source, string pattern, bool ignoreCase = true)
        {
            int indexOfAsterisk = pattern.IndexOf('*');

            if (indexOfAsterisk == -1)
                return source.Contains(pattern);

            string prefix = pattern.Substring(0, indexOfAsterisk);
            string suffix = pattern.Substring(indexOfAsterisk + 1);

            // IndexOf gives -1 when a part is missing. A missing suffix therefore never matches,
            // while a path with the suffix but no prefix gives -1 < n and does match.
            return source.IndexOf(prefix, StringComparison.InvariantCultureIgnoreCase) < source.IndexOf(suffix, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
