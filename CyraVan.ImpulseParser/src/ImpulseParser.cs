/*
 * Turns CSV exports, made of a time-of-day column followed by one column per measured parameter,
 * into ExperimentDataSet objects, optionally enriched from a sibling "*_Metadata.log" file.
 * ParseData walks the given paths in order. For each file it records a hash, then derives a group
 * name from the file-name prefix before the first underscore. It reads the matching metadata log
 * for a start date (asking the user when none is found) and for live notes, then hands the CSV to
 * ParseCsv, which turns each usable column into a float signal via CreateSignals. A dataset reuses
 * the group Id of an earlier dataset, from state or from this run, that has the same prefix, start
 * date and start time; otherwise it takes the Id pre-built for its prefix. CanParse preselects
 * files by extension and by a first line starting with "TimeStamp" or "Timestamp".
 */
using CsvHelper;
using Nexus.Core.Signals.Types;
using System;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types.Base;
using Serilog;
using System.Globalization;
using Nexus.Core.Data;
using System.IO;
using System.Collections.Generic;

namespace CyraVan.ImpulseParser
{
    internal partial class ImpulseParser : IDataParser
    {
        #region Fields

        private readonly ILogger _logger;
        private readonly INexusDataPlugin _plugin;
        /// <summary>
        /// Extension-to-description map handed out by GetAvailableExtensions; the same instance is
        /// returned each time, so a caller that edits it changes what later callers see.
        /// </summary>
        private readonly Dictionary<string, string> _extensions;

        /// <summary>
        /// Parameter names, as GetHeaderProperties produces them, whose columns never become
        /// signals; the match is exact, and "TimeStamp" is the time column that ParseCsv reads
        /// separately.
        /// </summary>
        private static readonly List<string> _ignoredCollumns = new()
        {
            "TimeStamp",
            "Method Name"
        };

        /// <summary>
        /// Units whose columns are skipped, so a header such as "Mode [enum]" yields no signal.
        /// </summary>
        private static readonly List<string> _ignoredDataTypes = new()
        {
            "enum"
        };

        /// <summary>
        /// One cell of one CSV column together with its row time; Value stays text until
        /// CreateSignals parses it, and Time is the absolute UTC instant after midnight rollovers
        /// have been applied.
        /// </summary>
        private class RawCsvData
        {
            public string? RawTime { get; set; }
            public DateTime Time { get; set; }
            public string? Value { get; set; }
        }

        /// <summary>
        /// Result of splitting a header cell such as "Speed [rpm]" into a parameter name and a
        /// unit.
        /// </summary>
        private class Header
        {
            public string? ParameterName { get; set; }
            public string? UnitOfMeasurement { get; set; }
        }

        #endregion fields

        #region Properties
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The parameters shadow the field names, which is why the assignments below need "this."
        /// to reach the fields; without it _plugin would be assigned to itself.
        /// </summary>
        public ImpulseParser(ILogger _log, INexusDataPlugin _plugin)
        {
            this._logger = _log;
            this._plugin = _plugin;
            _extensions = new Dictionary<string, string>
            {
                { ".csv", "Insight file" },
                { ".log", "Insight log file" }
            };
        }
        #endregion

        #region Methods Public

        public Dictionary<string, string> GetAvailableExtensions()
        {
            return _extensions;
        }

        public INexusDataPlugin Plugin()
        {
            return _plugin;
        }
        #endregion

        #region Methods Protected
        /// <summary>
        /// Returns the earliest sample time over every signal in the dataset. Data signals are
        /// matched against four element types (double, double?, float, float?) and notes are cast
        /// directly; any other signal type throws NotImplementedException. Min throws
        /// InvalidOperationException when the dataset has no signals or a signal has no samples.
        /// </summary>
        protected DateTime GetDatasetMinTime(ExperimentDataSet experimentDataset)
        {
            return experimentDataset.Data.Select(x => x.Signal).Min(x =>
            {
                if (x.TypeName == SignalType.sig0Dts)
                {
                    if (x is Sig0Dts<double> x1)
                    {
                        return x1.Value.Min(s => s.Time);
                    }
                    else if (x is Sig0Dts<double?> x2)
                    {
                        return x2.Value.Min(s => s.Time);
                    }
                    else if (x is Sig0Dts<float> x3)
                    {
                        return x3.Value.Min(s => s.Time);
                    }
                    else if (x is Sig0Dts<float?> x4)
                    {
                        return x4.Value.Min(s => s.Time);
                    }
                    else { throw new NotImplementedException($"Signals of type {x.GetType().FullName} can not be handled."); }
                }
                else if (x.TypeName == SignalType.Notes)
                {
                    // Direct cast, so a Notes signal with a non-string element type fails with
                    // InvalidCastException rather than the NotImplementedException used above.
                    return ((SigNotes<string>)x).Value.Min(s => s.Time);
                }
                else { throw new NotImplementedException($"Type {x.TypeName.ToString()} is not implemented yet in \"{this._plugin.Name()}\" parser"); }
            });
        }


        #endregion

        #region Methods Interface
        async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> filePaths, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
        {
            // One step whose total equals the file count; progress is reported 1-based, once per
            // file, before that file is parsed.
            progressHandler.StartStep("1 / 1", 0, filePaths.Count());
            // With this left false, a failure in any file is logged and rethrown by the inner
            // catch, which aborts the remaining files; the collecting branches run only when it is
            // true.
            bool ignoreParseErrors = false;

            try
            {
                ParsingResult result = new();
                List<DatasetHash> parsedFilesHashes = new List<DatasetHash>();
                List<ProgressException> exceptions = new List<ProgressException>();
                // expDs gathers datasets parsed earlier in this run and is also searched for group
                // matches. After it, one ExperimentGroup with a fresh Id is built per distinct
                // file-name prefix, so files with the same prefix share a default group, and files
                // without an underscore share the group with the empty name.
                List<ExperimentDataSet> expDs = new List<ExperimentDataSet>();

                //N groups but stored in large dir so will be duplicates
                List<ExperimentGroup> possibleExperimentGroups = filePaths.Select(path => GetExperimentGroupNameByFilePath(path)).Distinct().Select(groupName => new ExperimentGroup { Id = Guid.NewGuid(), Name = groupName }).ToList();

                int progressValue = 0;
                foreach (var file in filePaths)
                {
                    progressValue++;
                    progressHandler.Data.Report(progressValue, "Parsing");
                    _logger.Information("Start parsing: {0}", file);
                    try
                    {
                        #region Get hash
                        // The cast is needed because GetFileHash is reached through the
                        // IDataParser interface rather than through the class.
                        var fileHash = ((IDataParser)this).GetFileHash(file);
                        #endregion

                        #region Prepare and generate main dataset
                        var experimentDataset = new ExperimentDataSet(_plugin.Id())
                        {
                            Id = Guid.NewGuid(),
                            Name = Path.GetFileName(file),
                            OriginalPath = file,
                            Data = new List<ExperimentSignal>(),
                        };

                        // The hash is recorded before parsing succeeds and is removed again if
                        // ParseCsv rejects the file, so rejected files leave no hash behind.
                        parsedFilesHashes.Add(new DatasetHash
                        {
                            DatasetId = experimentDataset.Id,
                            Hash = fileHash,
                            FilePath = file,
                        });
                        #endregion

                        #region Group init

                        // For "Run7_A.csv" this is "Run7"; it drives both the metadata-log lookup
                        // and the group assignment below.
                        string possibleFileGroupName = GetExperimentGroupNameByFilePath(file);
                        #endregion

                        #region File parser block
                        #region Date
                        var fileDirName = Path.GetDirectoryName(file);
                        DateTime? date = DateTime.Now;
                        // The pattern is the prefix, any text, then "_Metadata.log" in the CSV's
                        // own folder. For prefix "Run7" this matches "Run7_Metadata.log" and
                        // "Run7_B_Metadata.log", while an empty prefix matches every metadata log
                        // there. Hidden files are excluded.
                        var logFiles = new DirectoryInfo(fileDirName).GetFiles($"{possibleFileGroupName}*_Metadata.log")
                                              .Where(x => (x.Attributes & FileAttributes.Hidden) == 0)
                                              .Select(x => x.FullName)
                                              .ToArray();
                        // Metadata is used only when exactly one log matches; when there are none
                        // or several, the dataset gets no metadata and the user is asked for the
                        // date.
                        if (logFiles.Length == 1)
                        {
                            // Parsing log file for metadata and comments.
                            var experimentDataMetadata = ParseLogFile(logFiles[0]);
                            experimentDataset.Metadata = experimentDataMetadata;
                            // Null when the log lacks a readable "Experiment date", which leads to
                            // the prompt just below.
                            date = GetExperimentStartDate(experimentDataMetadata);
                            if (date == null)
                            {
                                DateTime dt = await uii.PromptDate("Impulse parser", "Could you please provide the start date of the experiment as it appears to be absent from the impulse metadata?", DateTime.UtcNow);
                                date = dt;
                            }
                            else if (experimentDataMetadata.Any(x => x.ParameterName == "Live notes"))
                            {
                                var expTime = GetExperimentTime(experimentDataMetadata);
                                var expDuration = GetExperimentDuration(experimentDataMetadata);

                                // Both values are needed to place notes: the start time decides
                                // the day rollover, and the duration decides whether a note's day
                                // is ambiguous.
                                if (expTime != null && expDuration != null)
                                {
                                    var notesSignal = await GenerateNotes(uii, experimentDataMetadata, date.Value, expDuration.Value, expTime.Value);

                                    if (notesSignal != null)
                                    {
                                        experimentDataset.Data.Add(notesSignal);
                                    }
                                }
                            }

                        }
                        else
                        {
                            DateTime dt = await uii.PromptDate("Impulse parser", "Please provide the start date of the experiment as it appears to be absent from the metadata.", DateTime.UtcNow);
                            date = dt;
                        }
                        #endregion

                        #region Config file block
                        // Every branch above assigns date, so it has a value here; only its
                        // calendar day is used by ParseCsv.
                        ResultWithCheck<List<ExperimentSignal>, string> exData = this.ParseCsv(file, date!.Value, uii);
                        // A non-empty check text means ParseCsv rejected the file (duplicate
                        // headers) and has already told the user. The dataset is dropped, its hash
                        // is removed, and parsing moves to the next file.
                        if (exData.Check != string.Empty)
                        {
                            parsedFilesHashes.RemoveAll(x => x.DatasetId == experimentDataset.Id);
                            continue;
                        }

                        // Result is set whenever the check is empty; it is an empty list when the
                        // header row could not be read, and such a dataset is still kept.
                        var exDataSignal = exData.Result!;
                        experimentDataset.Data.AddRange(exDataSignal);
                        #endregion

                        #region Group signal generation

                        // Candidates are the datasets known to state plus those parsed earlier in
                        // this run.
                        var curentParsedDatasets = state.ExperimentDataSets();
                        curentParsedDatasets.AddRange(expDs);
                        // A candidate matches on the same group name, metadata present on both
                        // sides, equal non-null start dates and equal start times, where two
                        // missing times also count as equal. For example, "Run7_A.csv" and
                        // "Run7_B.csv" with the same date and time in their logs end up in one
                        // group.
                        var groupId = curentParsedDatasets.Where(x => x.Group?.Name == possibleFileGroupName)
                            ?.Where(x => x.Metadata != null && experimentDataset.Metadata != null && GetExperimentStartDate(x.Metadata) != null && GetExperimentStartDate(x.Metadata) == GetExperimentStartDate(experimentDataset.Metadata))
                            ?.Where(x => GetExperimentTime(x.Metadata) == GetExperimentTime(experimentDataset.Metadata))
                            ?.FirstOrDefault()?.Group.Id;

                        // When nothing matches, the pre-built group for this prefix is used; it
                        // always exists because the groups were built from the same prefix
                        // function over the same paths.
                        Guid groupIdTemp = groupId ?? possibleExperimentGroups.FirstOrDefault(x => x.Name == possibleFileGroupName)!.Id;
                        groupId = groupIdTemp;
                        experimentDataset.Group = new()
                        {
                            Id = groupId.Value,
                            Name = possibleFileGroupName
                        };

                        // Each metadata entry is tagged with the group it ended in.
                        if (experimentDataset.Metadata != null)
                        {
                            foreach (var metadataParam in experimentDataset.Metadata)
                            {
                                metadataParam.RefExperimentGroupId = groupId;
                            }
                        }
                        #endregion

                        #endregion file parser block

                        // Only datasets that got this far are returned, and adding them here makes
                        // them visible to the group matching for later files.
                        expDs.Add(experimentDataset);
                        _logger.Information("Parsed: {0}", file);
                    }
                    catch (Exception ex)
                    {
                        // In ignore mode the failure is stored as a CanIgnore entry and the loop
                        // continues with the next file; otherwise the inner exception's message is
                        // logged and the exception propagates out of the loop.
                        if (ignoreParseErrors)
                        {
                            exceptions.Add(new ProgressException()
                            {
                                Message = $"Filename: \"{file}\" - Exception: {ex.Message}",
                                StackTrace = ex.StackTrace?.ToString(),
                                InnerException = ex.InnerException?.ToString(),
                                ErrorType = ErrorType.CanIgnore
                            });
                            continue;
                        }
                        else
                        {
                            _logger.Error(ex?.InnerException?.Message);
                            throw;
                        }
                    }

                }

                // IsSuccess is set even when files were skipped for duplicate headers or collected
                // as ignorable errors; those outcomes show up only in the lists.
                result.IsSuccess = true;
                result.Result = expDs;
                result.ParsedFilesHashes = parsedFilesHashes;
                result.Exceptions = exceptions;

                return result;
            }
            catch (Exception ex)
            {
                // Mirrors the inner catch for failures outside the per-file loop: in ignore mode a
                // failed result is returned instead of throwing.
                if (ignoreParseErrors)
                {
                    ParsingResult result = new()
                    {
                        IsSuccess = false,
                        Exceptions = new List<ProgressException>() { new ProgressException()
                        { Message = ex.Message,
                          StackTrace = ex.StackTrace?.ToString(),
                          InnerException = ex.InnerException?.ToString(),
                          ErrorType = ErrorType.CanIgnore} }
                    };

                    return result;
                }
                else
                {
                    _logger.Error(ex?.InnerException?.Message);
                    throw;
                }
            }

        }

        /// <summary>
        /// Keeps files whose extension is exactly ".csv" or ".log" (string equality, so ".CSV" is
        /// rejected) and whose first line starts with "TimeStamp" or "Timestamp". Only the first
        /// line is read, and an empty first line excludes the file.
        /// </summary>
        List<string> IDataParser.CanParse(IEnumerable<string> files)
        {
            var usableInsightFiles = new List<string>();
            foreach (var file in files)
            {
                if (Path.GetExtension(file) == ".csv" || Path.GetExtension(file) == ".log")
                {
                    using (var sr = new StreamReader(file))
                    {
                        var line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (line.StartsWith("TimeStamp") || line.StartsWith("Timestamp"))
                            {
                                usableInsightFiles.Add(file);
                            }
                        }
                    }
                }
            }

            return usableInsightFiles;
        }
        #endregion
        #region Private file parsing methods.
        /// <summary>
        /// This method is created to analyze file name and extract expeimental group name from file name.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string GetExperimentGroupNameByFilePath(string path)
        {
            // The directory is dropped first, so underscores in folder names are ignored:
            // "C:\data\Run7_A_B.csv" gives "Run7" and "data.csv" gives an empty string.
            var fileName = Path.GetFileName(path);
            // Find the index of the underscore ('_')
            int underscoreIndex = fileName.IndexOf('_');
            // Check if the underscore exists in the file name
            if (underscoreIndex >= 0)
            {
                // Extract the prefix by taking the substring before the underscore
                return fileName.Substring(0, underscoreIndex);
            }
            else
            {
                // Return an empty string if the underscore is not found
                return string.Empty;
            }
        }

        /// <summary>
        /// This method generates signal for temporal comments that impusl log file has.
        /// </summary>
        /// <param name="metadata">List of metadata. System should determine if metadata contains live notes. </param>
        /// <returns>Returns experimental signal</returns>
        private async Task<ExperimentSignal?> GenerateNotes(IParserUIInteraction exHandler, List<ExperimentMetaDataParameter> metadata, DateTime experimentDate, TimeSpan experimentDuration, TimeSpan experimentTime)
        {
            // Re-labelling the kind keeps the ticks unchanged, so every note time built from this
            // value is tagged UTC without shifting the clock.
            experimentDate = new DateTime(experimentDate.Ticks, DateTimeKind.Utc); //very important to set the correct kind of DateTime

            var resValue = new List<ISigDt<string>>();
            // Only the first "Live notes" entry is read, which is the one ParseLogFile fills with
            // the parsed note list.
            var notes = metadata.FirstOrDefault(x => x.ParameterName == "Live notes");

            if (notes != null)
            {
                try
                {
                    // ParseLogFile stores a List<(TimeSpan, string)> with that same ParameterType,
                    // so this yields the list. Any other value fails here or in the cast below;
                    // that failure is caught, logged, and leaves only the notes added so far.
                    var parsedValue = Convert.ChangeType(notes.Value!, notes.ParameterType!);

                    var comments = (List<(TimeSpan, string)>)parsedValue!;

                    // For experiments shorter than a day, a note's clock time fixes its day. A
                    // note earlier than the start time must come after midnight: with a start at
                    // 22:00, a note at 01:30 lands on day D+1 at 01:30, while one at 23:00 stays
                    // on day D.
                    if (experimentDuration < new TimeSpan(0, 23, 59, 59, 999))
                    {
                        comments.ForEach(x =>
                        {
                            if (x.Item1 < experimentTime)
                            {
                                resValue.Add(new Sig0Dt<string>()
                                {
                                    Id = Guid.NewGuid(),
                                    Time = experimentDate.AddDays(1) + x.Item1,
                                    Value = x.Item2
                                });
                            }
                            else
                            {
                                resValue.Add(new Sig0Dt<string>()
                                {
                                    Id = Guid.NewGuid(),
                                    Time = experimentDate + x.Item1,
                                    Value = x.Item2
                                });
                            }
                        });
                    }
                    else
                    {
                        // Longer experiments make a note's day ambiguous, so every day on which
                        // that clock time falls strictly between start and end is offered to the
                        // user.
                        var experimentStartTime = experimentDate + experimentTime;
                        var experimentEndTime = experimentStartTime + experimentDuration;

                        foreach (var x in comments)
                        {
                            Dictionary<Guid, DateTime> possibleCommentDateList = new();

                            // The do-while tests at least the experiment date itself. Example:
                            // start D 08:00 and duration 2 days give end D+2 08:00. A note at
                            // 10:00 yields D and D+1, while a note at 07:00 yields D+1 and D+2.
                            var d = experimentDate + x.Item1;
                            do
                            {
                                if (experimentStartTime < d && d < experimentEndTime)
                                {
                                    possibleCommentDateList.Add(Guid.NewGuid(), d);
                                }

                                d = d.AddDays(1);
                            }
                            while (d < experimentEndTime);


                            // The user is asked once per note, in order; a null answer drops that
                            // note.
                            var chosen = await exHandler.PromptForDateWithOptions($"{_plugin.Name()} parser - Could you please provide information about the creation date of a live note containing a datetime that cannot be determined through Insight's records?\n Live note text - {x.Item2}", possibleCommentDateList);
                            if (chosen != null)
                            {
                                resValue.Add(new Sig0Dt<string>()
                                {
                                    Id = Guid.NewGuid(),
                                    Time = possibleCommentDateList[chosen.Value],
                                    Value = x.Item2
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.InnerException?.Message ?? ex.Message);
                }
            }

            // The caller adds nothing when no note could be placed.
            if (resValue.Count > 0)
            {
                return new ExperimentSignal()
                {
                    ParameterName = "Live notes",
                    Signal = new SigNotes<string>()
                    {
                        Id = Guid.NewGuid(),
                        PluginId = this.Plugin().Id(),
                        Value = resValue
                    }
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Wrapper to get experiment start date. Uses datetime and date to determine experiment date.
        /// </summary>
        /// <param name="metadata">List of metadata parameters</param>
        /// <returns>New expriment date.</returns>
        private DateTime? GetExperimentStartDate(List<ExperimentMetaDataParameter> metadata)
        {
            // Requires the "Experiment date" entry to carry the DateTime type that ParseLogFile
            // assigns, and its trimmed text to match "dd-MM-yyyy" exactly. Missing, mistyped or
            // unparsable values give null, which makes ParseData prompt the user; the result has
            // Unspecified kind.
            if (metadata.Any(x => x.ParameterName == "Experiment date"))
            {
                //Try to determine if date is in correct format;
                if (metadata.First(x => x.ParameterName == "Experiment date")!.ParameterType == typeof(System.DateTime))
                {
                    try
                    {
                        return DateTime.ParseExact(metadata.First(x => x.ParameterName == "Experiment date")!.Value.Trim(), "dd-MM-yyyy", CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error($"Impulse parser -> GetExperimentStartDate failed, ex message - {ex.Message}, ex stacktrace - {ex.StackTrace}");
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Wrapper to get experiment start datetime.
        /// </summary>
        /// <param name="metadata">List of metadata parameters</param>
        /// <returns>Time of begin of the experiment if null - experiment has started at 00 by default.</returns>
        private TimeSpan? GetExperimentTime(List<ExperimentMetaDataParameter> metadata)
        {
            // Reads the first "Experiment time" entry tagged TimeSpan. TimeSpan.Parse uses the
            // current culture, so "13:45:00" gives 13 h 45 min. A non-string Value becomes null,
            // throws, and is logged like any parse failure, returning null.
            if (metadata.Any(x => x.ParameterName == "Experiment time"))
            {
                //Try to determine if time is in correct format;
                if (metadata.First(x => x.ParameterName == "Experiment time")!.ParameterType == typeof(System.TimeSpan))
                {
                    try
                    {
                        return TimeSpan.Parse(metadata.First(x => x.ParameterName == "Experiment time")!.Value as string);
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error($"Impulse parser -> GetExperimentTime failed, ex message - {ex.Message}, ex stacktrace - {ex.StackTrace}");
                        return null;
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Wrapper to get experiment duration
        /// </summary>
        /// <param name="metadata">List of metadata parameters</param>
        /// <returns>Duration of the experiment</returns>
        private TimeSpan? GetExperimentDuration(List<ExperimentMetaDataParameter> metadata)
        {
            // Same lookup rules as GetExperimentTime. A value such as "2.03:00:00" parses to 2
            // days 3 hours, which sends GenerateNotes into its multi-day branch.
            if (metadata.Any(x => x.ParameterName == "Experiment duration"))
            {
                //Try to determine if time is in correct format;
                if (metadata.First(x => x.ParameterName == "Experiment duration")!.ParameterType == typeof(System.TimeSpan))
                {
                    try
                    {
                        return TimeSpan.Parse(metadata.First(x => x.ParameterName == "Experiment duration")!.Value as string);
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error($"Impulse parser -> GetExperimentDuration failed, ex message - {ex.Message}, ex stacktrace - {ex.StackTrace}");
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This method parses log file of the impulse.
        /// </summary>
        /// <param name="file">Path to log file</param>
        /// <returns>List of experiment metadata as plain text</returns>
        private List<ExperimentMetaDataParameter> ParseLogFile(string file)
        {
            // Each line with a comma is a key/value pair, and only the text up to the second comma
            // is kept as the value. A line without a comma is treated as a continuation note of
            // the form "h:mm:ss[.fff]: text". Blank lines take that path too and only log a
            // warning.
            List<ExperimentMetaDataParameter> experimentDataMetadata = new();
            // Keys listed here get a typed ParameterType, which the Get* helpers check before
            // parsing; all other keys are tagged as string.
            Dictionary<string, Type> metadataTypeDictionary = new()
            {
                { "Experiment date", typeof(DateTime) },
                { "Experiment time", typeof(TimeSpan) },
                { "Experiment duration", typeof(TimeSpan) },
            };


            string[] fileContents = File.ReadAllLines(file);
            List<(TimeSpan, string)> comments = new();
            foreach (var line in fileContents)
            {
                var parameters = line.Split(",");
                if (parameters.Length > 1)
                {
                    var key = parameters[0]!;
                    var value = parameters[1]!;

                    // Quote stripping, traced for the line 'Experiment time, "13:45:00"': the
                    // value is ' "13:45:00"'; removing the trailing quote gives ' "13:45:00', and
                    // removing the leading space and quote gives '13:45:00'.
                    if (value.Length > 0 && value[value.Length - 1] == '"')
                    {
                        value = value.Substring(0, value.Length - 1);
                    }
                    if (value.Length > 1 && value[0] == ' ' && value[1] == '"')
                    {
                        value = value.Substring(2);
                    }

                    var metadataType = metadataTypeDictionary.Any(x => x.Key == key) ? metadataTypeDictionary[key] : typeof(string);
                    // A "Live notes" key line adds a placeholder entry, and its value is parsed as
                    // the first note. Each such line adds another entry, but only the first one
                    // receives the collected notes at the end.
                    if (key == "Live notes")
                    {
                        experimentDataMetadata.Add(new ExperimentMetaDataParameter()
                        {
                            ParameterName = key,
                            ParameterType = typeof(List<(TimeSpan, string)>)
                        });
                        // The time is the text before the first ": " and the note text is the
                        // piece after it up to any further ": "; times with or without
                        // milliseconds are accepted, and other lines are only logged as warnings.
                        var noteMetadataUnParsed = value.Split(": ");
                        TimeSpan? timepsan = null;

                        if (TimeSpan.TryParseExact(noteMetadataUnParsed[0].Trim(), "h\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture, out TimeSpan temp))
                            timepsan = temp;
                        else if (TimeSpan.TryParseExact(noteMetadataUnParsed[0].Trim(), "h\\:mm\\:ss", CultureInfo.InvariantCulture, out TimeSpan temp2))
                            timepsan = temp2;

                        if (timepsan.HasValue)
                        {
                            comments.Add((timepsan.Value, noteMetadataUnParsed[1]));
                        }
                        else
                        {
                            var x = $"{_plugin.Name()} parser - live note doesn't has a valid datetime, metadata line - {line}";
                            _logger.Warning(x);
                        }
                    }
                    else
                    {
                        experimentDataMetadata.Add(new ExperimentMetaDataParameter()
                        {
                            ParameterName = key,
                            Value = value,
                            ParameterType = metadataType
                        });
                    }
                }
                else
                {
                    var noteMetadataUnParsed = line.Split(": ");
                    TimeSpan? timepsan = null;

                    if (TimeSpan.TryParseExact(noteMetadataUnParsed[0].Trim(), "h\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture, out TimeSpan temp))
                        timepsan = temp;
                    else if (TimeSpan.TryParseExact(noteMetadataUnParsed[0].Trim(), "h\\:mm\\:ss", CultureInfo.InvariantCulture, out TimeSpan temp2))
                        timepsan = temp2;

                    if (timepsan.HasValue)
                    {
                        comments.Add((timepsan.Value, noteMetadataUnParsed[1]));
                    }
                    else
                    {
                        var x = $"{_plugin.Name()} parser - live note doesn't has a valid datetime, metadata line - {line}";
                        _logger.Warning(x);
                    }
                }
            }

            // All notes, from key lines and continuation lines alike, end up as one list on the
            // first "Live notes" entry.
            if (experimentDataMetadata.Any(x => x.ParameterName == "Live notes"))
            {
                experimentDataMetadata.First(x => x.ParameterName == "Live notes").Value = comments;
            }

            return experimentDataMetadata;
        }

        /// <summary>
        /// Fills Experimental signal with data
        /// </summary>
        /// <param name="exData"></param>
        /// <param name="rawData"></param>
        private void CreateSignals(ExperimentSignal exData, List<RawCsvData> rawData)
        {
            // Keeps only rows whose text parses as an invariant float allowing thousands
            // separators, so empty cells (read as null) and texts such as "null" are left out.
            var rawDataFine = rawData.Where(x => float.TryParse(x.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float temp));

            if (rawDataFine.Any())
            {
                // Precision is the most decimal digits shown by any parsed value, as printed after
                // parsing: "12.50" parses to 12.5, prints "12.5" and counts 1, and "7" counts 0.
                byte precision = (byte)rawDataFine.Max(x =>
                {
                    float data = float.Parse(x.Value!, CultureInfo.InvariantCulture);
                    NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = "."};
                    if (data.ToString(nfi).IndexOf('.') < 0)
                    {
                        return 0;
                    }
                    return data.ToString(nfi).Remove(0, data.ToString(nfi).IndexOf('.') + 1).Length;
                });
                // DistinctBy keeps the first row for each timestamp. If no row parsed, Signal
                // stays null and ParseCsv drops the column.
                exData.Signal = new Sig0Dts<float?>
                {
                    Id = Guid.NewGuid(),
                    PluginId = this.Plugin().Id(),
                    PrecisionsDigits = precision,
                    Value = rawDataFine
                            .DistinctBy(x => x.Time)
                            .Select(x => new Sig0Dt<float?>
                            {
                                Time = x.Time,
                                Value = (x.Value != "null" && !string.IsNullOrEmpty(x.Value))
                                ? float.Parse(x.Value!, CultureInfo.InvariantCulture)
                                : null
                            }).ToList<ISigDt<float?>>()
                };
            }
        }


        private ResultWithCheck<List<ExperimentSignal>, string> ParseCsv(string file, DateTime experimentDate, IParserUIInteraction uii)
        {
            var exSignal = new List<ExperimentSignal>();
            // FileShare.ReadWrite lets the file be read while another process still holds it open
            // for writing.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            using (var reader = new CsvReader(sr, CultureInfo.InvariantCulture))
            {
                // Empty fields are read as null strings, so they fail the float check in
                // CreateSignals.
                reader.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

                // The first record is taken as the header row.
                reader.Read();
                var readHeaderSuccess = reader.ReadHeader();
                var header = reader.HeaderRecord;
                if (readHeaderSuccess)
                {
                    if (header != null && header.Any())
                    {
                        // The first column is always treated as the time column, whatever its
                        // name.
                        var timeHeaderName = header[0];
                        GetHeaderProperties(timeHeaderName);

                        // Hours, minutes and seconds with up to three optional fraction digits, so
                        // "13:05:07.25" parses to 13:05:07.250.
                        string timeFormat = @"%h\:%m\:%s\.FFF";

                        // Duplicates are identical raw header texts among non-empty headers, such
                        // as two "Speed [rpm]" columns. The file is reported to the user and
                        // returned with the message as its check text, which makes ParseData skip
                        // it.
                        List<string?> duplicates = header
                                                    .Where(x => !string.IsNullOrEmpty(x) && GetHeaderProperties(x) != null)
                                                    .GroupBy(n => n)
                                                    .Where(g => g.Count() > 1)
                                                    .Select(g => g.Key)
                                                    .ToList();

                        if (duplicates.Any())
                        {
                            var x = $"File '{file}' cannot be parsed.{Environment.NewLine}Header duplicates found.{Environment.NewLine}{"- " + string.Join(Environment.NewLine + "- ", duplicates)}";
                            uii.Info("Parse error", x, "Ok");
                            return new ResultWithCheck<List<ExperimentSignal>, string>(null, x);
                        }

                        // Keys are the raw header texts, which are later used to read each cell;
                        // values hold the split name and unit.
                        Dictionary<string, Header?> headerColumnsAndParameters = header.Where(x => !string.IsNullOrEmpty(x) && GetHeaderProperties(x) != null)
                                         .ToDictionary(x => x, v => GetHeaderProperties(v));

                        List<ExperimentSignal> exDataList = new List<ExperimentSignal>();
                        var rawDataDictionary = new Dictionary<int, List<RawCsvData>>();
                        foreach (var row in headerColumnsAndParameters)
                        {
                            if (!_ignoredCollumns.Contains(row.Value.ParameterName!) && !_ignoredDataTypes.Contains(row.Value.UnitOfMeasurement!))
                            {
                                exDataList.Add(new ExperimentSignal()
                                {
                                    ParameterName = row.Value.ParameterName,
                                    UnitOfMeasurement = row.Value.UnitOfMeasurement,
                                });
                                // Raw cells are bucketed by the hash of the parameter name;
                                // CreateSignals later reads its bucket with the same key.
                                rawDataDictionary.Add(row.Value.ParameterName!.GetHashCode(), new());
                            }
                        }


                        // Rows carry only a time of day, so a time smaller than the previous row's
                        // is taken as a midnight crossing: 23:59:59.900 followed by 00:00:00.100
                        // moves to day 1. Any backward step between rows counts as a day.
                        TimeSpan? prevRowTime = null;
                        int day = 0;
                        while (reader.Read())
                        {
                            string timeRaw = reader.GetField(timeHeaderName)!;
                            TimeSpan timeParsed = TimeSpan.ParseExact(timeRaw, timeFormat, null);

                            if (prevRowTime.HasValue && prevRowTime > timeParsed)
                            {
                                day++;
                            }
                            prevRowTime = timeParsed;

                            // The start date's calendar day at midnight UTC, plus the rollover
                            // days, plus the row time: on start day D, 00:00:01 after one rollover
                            // becomes D+1 00:00:01 UTC.
                            DateTime finalTime = new DateTime(experimentDate.Year, experimentDate.Month, experimentDate.Day, 0, 0, 0, 0, DateTimeKind.Utc).AddDays(day) + timeParsed;

                            foreach (var row in headerColumnsAndParameters)
                            {
                                if (!_ignoredCollumns.Contains(row.Value.ParameterName!) && !_ignoredDataTypes.Contains(row.Value.UnitOfMeasurement!))
                                {
                                    rawDataDictionary[row.Value.ParameterName!.GetHashCode()].Add(new RawCsvData()
                                    {
                                        RawTime = timeRaw,
                                        Time = finalTime,
                                        Value = reader.GetField<string>(row.Key)
                                    });
                                }
                            }
                        }

                        foreach (var expData in exDataList)
                        {
                            CreateSignals(expData, rawDataDictionary[expData.ParameterName!.GetHashCode()]);
                        }


                        // Columns without a single parseable value are left out of the result.
                        exSignal = exDataList.Where(x => x.Signal != null).ToList();


                    }
                    else { this._logger.Error("Unknown impulse data format or file is corrupt."); throw new Exception("Unknown impulse data format or file is corrupt."); }
                }

            }
            // Also reached when the header row could not be read, giving an empty list with an
            // empty check, which ParseData accepts.
            return new(exSignal, string.Empty);
        }

        /// <summary>
        /// Splits at the last '[': "Speed [rpm]" gives name "Speed " (trailing space kept) and unit
        /// "rpm". A header without '[' is trimmed, stray ']' characters are removed, and the unit
        /// is _unknownValue. Empty headers are logged and give null, so they are excluded from the
        /// column maps.
        /// </summary>
        private Header? GetHeaderProperties(string headerValue)
        {
            var headerProp = new Header();

            if (string.IsNullOrEmpty(headerValue))
            {
                Log.Error("Impulse dataset parser error: you tried to upload a file where didn't exist value for header table from csv");
                return null;
            }

            if (headerValue.Contains('['))
            {
                var startPoint = 0;
                var lastIndex = headerValue.LastIndexOf('[');
                var statPointUnits = lastIndex + 1;

                var unit = headerValue.Substring(statPointUnits);
                unit = unit.Replace(@"]", "").Trim();

                headerProp.ParameterName = headerValue.Substring(startPoint, lastIndex);
                headerProp.UnitOfMeasurement = unit;

                return headerProp;
            }

            headerProp.ParameterName = headerValue.Replace(@"]", "").Trim();
            headerProp.UnitOfMeasurement = _unknownValue;

            return headerProp;
        }

        /// <summary>
        /// Returns the text between the last '[' and the next ']': "A [x] [mm]" gives "mm"; without
        /// both brackets the result is _unknownValue.
        /// </summary>
        private string ParseHeaderUnitIfExist(string input)
        {
            if (input.Contains('[') && input.Contains(']'))
            {
                int lastIndex = input.LastIndexOf("[") + 1;
                int nextIndex = input.IndexOf("]", lastIndex);

                return input.Substring(lastIndex, (nextIndex - lastIndex));
            }

            return _unknownValue;
        }

        /// <summary>
        /// Returns the text before the last '[', untrimmed: "Speed [rpm]" gives "Speed ". Input
        /// lacking either bracket comes back unchanged.
        /// </summary>
        private string ParseHeaderNameIfExist(string input)
        {

            if (input.Contains('[') && input.Contains(']'))
            {
                int lastIndex = input.LastIndexOf("[") + 1;

                return input.Substring(0, lastIndex - 1);
            }

            return input;
        }
        #endregion
    }
}
