/*
 * Turns two-row-header CSV measurement files into experiment datasets holding one time-series
 * signal per measured column. CanParse picks candidates by extension, a first line starting with
 * "Time," and a third line that begins with a timestamp. ParseData then reads each file. It merges
 * the two header rows into one name per column, drops the ignored columns and gathers each
 * remaining column's cells as strings. Afterwards it parses the cells against the Time column's
 * timestamps. Column values are matched to timestamps only by row position, so every kept column
 * must receive exactly one value per accepted row.
 */
using CsvHelper;

using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Interfaces;

using Serilog;

using System.Globalization;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Signals.Types.Base;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals;
using Nexus.Core.Shared.Parser;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;

namespace CyraVan.MmiParser
{
    internal partial class MmiParser : IDataParser
    {
        /// <summary>
        /// Cell text treated as a missing sample, like an empty cell; such cells become null values
        /// in the signal.
        /// </summary>
        readonly string NullValue = "null";

        private readonly ILogger _logger;
        private readonly INexusDataPlugin _dataPlugin;
        /// <summary>
        /// Maps the lowercase extension, including the dot, to a display label; CanParse compares
        /// against ".csv" directly rather than reading this map.
        /// </summary>
        private readonly Dictionary<string, string> _extensions;
        private readonly string _timeColumn;
        private readonly List<string> _ignoredColumns;
        private readonly string[] _timeFormats;
        private readonly Dictionary<string, List<string>> _uomParseDictionary;

        public MmiParser(ILogger _log, INexusDataPlugin _plugin)
        {
            _logger = _log;
            _dataPlugin = _plugin;

            _extensions = new Dictionary<string, string> { { ".csv", "MMI file" } };
            _timeColumn = "Time";

            // Matched against merged, trimmed header names: a column whose two header cells are
            // both blank merges to "" and is dropped, as is one merging to exactly "No Module".
            _ignoredColumns = new List<string> { "No Module", "" };

            // Passed as one array to DateTime.ParseExact, so a timestamp with six down to zero
            // fractional-second digits is accepted.
            _timeFormats = [
                "yyyy-MM-dd HH:mm:ss.ffffff",
                "yyyy-MM-dd HH:mm:ss.fffff",
                "yyyy-MM-dd HH:mm:ss.ffff",
                "yyyy-MM-dd HH:mm:ss.fff",
                "yyyy-MM-dd HH:mm:ss.ff",
                "yyyy-MM-dd HH:mm:ss.f",
                "yyyy-MM-dd HH:mm:ss"
            ];

            // Keyed by unit symbol, each with the header words that select it; GetUoM returns the
            // key whose word list matches a word in a column header.
            _uomParseDictionary = new Dictionary<string, List<string>>
            {
                { "V",  new List<string>{ "Voltage" } },
                { "A",  new List<string>{ "Current" } },
                { "Ω",  new List<string>{ "Resistance" } },
                { "℃",  new List<string>{ "Temperature" } },
            };
        }

        public Guid PluginId()
        {
            return _dataPlugin.Id();
        }

        public string PluginName()
        {
            return _dataPlugin.Name();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that mutate it change this parser's
        /// extension list.
        /// </summary>
        public Dictionary<string, string> GetAvailableExtensions()
        {
            return _extensions;
        }

        public INexusDataPlugin Plugin()
        {
            return _dataPlugin;
        }

        async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> filePaths, IParserUIInteraction? uii, IJobProgressHandler progressHandler, IState? state)
        {
            // The step total is the file count, and progress is reported once at the start of each
            // file, so the last report equals that total.
            progressHandler.StartStep("1 / 1", 0, filePaths.Count());

            // Goes false if any single file fails, but parsing continues with the remaining files.
            var successParsed = true;
            // Fixed to false in this method, so an exception that escapes the per-file loop is
            // logged and rethrown rather than wrapped in a result.
            var ignoreParseErrors = false;

            try
            {
                var result = new ParsingResult(); ;

                List<DatasetHash> parsedFilesHashes = [];
                List<ProgressException> exceptions = [];
                List<ExperimentDataSet> expDs = [];

                int progressValue = 0;

                foreach (var mmiFile in filePaths)
                {
                    progressHandler.Data.Report(++progressValue, "Parsing");

                    _logger.Information("Start parsing: {0}", mmiFile);

                    // The hash is taken and recorded before the file is parsed, so a file that
                    // later fails still appears in ParsedFilesHashes but contributes no dataset to
                    // Result.
                    var fileHash = ((IDataParser)this).GetFileHash(mmiFile);

                    ExperimentDataSet experimentDataset = new(_dataPlugin.Id())
                    {
                        Id = Guid.NewGuid(),
                        Name = Path.GetFileName(mmiFile),
                        OriginalPath = mmiFile,
                        Data = new()
                    };

                    parsedFilesHashes.Add(new DatasetHash { DatasetId = experimentDataset.Id, Hash = fileHash, FilePath = mmiFile });

                    List<ExperimentSignal> signals = [];
                    List<MmiRawData> raw = [];

                    try
                    {
                        using (var reader = new StreamReader(mmiFile))
                        {
                            string[]? headerLine1 = null;
                            string[]? headerLine2 = null;
                            // Header handling is disabled because the two header rows are read
                            // manually below and merged into one name per column.
                            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
                            {
                                HasHeaderRecord = false,
                            });

                            if (csv.Read())
                            {
                                headerLine1 = csv.Parser.Record;
                            }

                            if (csv.Read())
                            {
                                headerLine2 = csv.Parser.Record;
                            }

                            // Ensure both headers were read
                            if (headerLine1 == null || headerLine2 == null)
                            {
                                throw new Exception("The file does not have two header lines.");
                            }

                            // Filtered view used for names; it has fewer entries than the file has
                            // columns whenever a column is ignored, so positions in it do not
                            // match positions in a row.
                            var combinedHeaders = CombineHeaders(headerLine1, headerLine2)
                                .Select(x => x.Trim())
                                .Where(x => !_ignoredColumns.Contains(x.Trim()));

                            string[] headers = combinedHeaders as string[] ?? combinedHeaders.ToArray();

                            // Original positions of the kept columns, so row cells line up with headers.
                            var allHeaders = CombineHeaders(headerLine1, headerLine2).Select(x => x.Trim()).ToArray();
                            // Example: merged names ["Time", "", "Battery Voltage"] give
                            // keptIndexes [0, 2], so the second kept header reads its value from
                            // row cell 2.
                            int[] keptIndexes = Enumerable.Range(0, allHeaders.Length).Where(i => !_ignoredColumns.Contains(allHeaders[i])).ToArray();

                            foreach (var item in headers)
                            {
                                MmiRawData data = new()
                                {
                                    Header = item,
                                    IsHeaderDate = item == _timeColumn ? true : false,
                                    Values = new()
                                };

                                raw.Add(data);
                            }

                            int headersCount = headers.Count();


                            // Both header rows have already been consumed, so every record read
                            // here is treated as data.
                            while (await csv.ReadAsync())
                            {
                                string[]? row = csv.Parser.Record;

                                if (row != null)
                                {
                                    // Rows whose cells are all empty are skipped silently rather
                                    // than logged.
                                    if (!row.All(string.IsNullOrEmpty))
                                    {
                                        // The comparison is with the kept-column count, not the
                                        // file's full width. Shorter rows are logged and dropped,
                                        // so every column receives nothing from them.
                                        if (row.Length < headersCount)
                                        {
                                            _logger.Error("Invalid data row on MMI: data count differ from columns count.");
                                            _logger.Error("Invalid data row on MMI: " + string.Join(",", row));
                                        }
                                        else
                                        {
                                            var d = ProcessDataArray(row, headers);
                                            for (int i = 0; i < d.Count; i++)
                                            {
                                                // Reads through keptIndexes so that the i-th kept
                                                // header gets its own original column's cell, not
                                                // the cell at position i.
                                                string currentValue = keptIndexes[i] < row.Length ? row[keptIndexes[i]] : string.Empty;

                                                // Columns are found by name, so if two kept headers
                                                // merge to the same text, both values go to the
                                                // first matching column.
                                                var column = raw.FirstOrDefault(x => x.Header == d.ElementAt(i).Item1);

                                                if (column != null)
                                                {
                                                    column.Values.Add(currentValue);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Works out the fractional-digit count of each value column; the
                            // result later chooses float or double storage.
                            foreach (var col in raw)
                            {
                                if (col.Header != _timeColumn)
                                {
                                    col.Digits = GetPrecitionDigits(col.Values);
                                }
                            }
                        }

                        // Throws if no column is named "Time", which the per-file catch turns into
                        // a failed file; times[i] lines up with the i-th value of every other
                        // column.
                        var times = raw.First(x => x.IsHeaderDate).Values;

                        foreach (var col in raw.Where(x => !x.IsHeaderDate))
                        {
                            ExperimentSignal signal = new()
                            {
                                ParameterName = col.Header,
                                UnitOfMeasurement = GetUoM(col.Header)
                            };

                            // Up to six fractional digits are stored as float; seven or more
                            // switch to double.
                            if (col.Digits < 7)
                            {
                                signal.Signal = new Sig0Dts<float?>
                                {
                                    Id = Guid.NewGuid(),
                                    PluginId = PluginId(),
                                    PrecisionsDigits = col.Digits,
                                    Value = col.Values.Select((x, i) => (ISigDt<float?>)new Sig0Dt<float?>
                                    {
                                        // The parsed time is labelled UTC as-is, with no
                                        // conversion from any local zone.
                                        Time =  DateTime.SpecifyKind(DateTime.ParseExact(times[i], _timeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Utc),
                                        Value = x == NullValue || string.IsNullOrEmpty(x) ? null : (float?)float.Parse(x, CultureInfo.InvariantCulture)
                                    }).ToList()
                                };
                            }
                            else
                            {
                                signal.Signal = new Sig0Dts<double?>
                                {
                                    Id = Guid.NewGuid(),
                                    PluginId = PluginId(),
                                    PrecisionsDigits = col.Digits,
                                    Value = col.Values.Select((x, i) => (ISigDt<double?>)new Sig0Dt<double?>
                                    {
                                        Time = DateTime.SpecifyKind(DateTime.ParseExact(times[i], _timeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Utc),
                                        Value = x == NullValue || string.IsNullOrEmpty(x) ? null : (double?)double.Parse(x, CultureInfo.InvariantCulture)
                                    }).ToList()
                                };
                            }

                            signals.Add(signal);
                        }

                        experimentDataset.Data.AddRange(signals);

                        expDs.Add(experimentDataset);
                    }
                    catch (Exception e)
                    {
                        // Only the message is logged; nothing is added to the exceptions list, and
                        // the dataset built so far is discarded.
                        successParsed = false;
                        _logger.Error("An error occurred on MMI parsing: " + e.Message);
                    }
                }

                result.IsSuccess = successParsed;
                result.Result = expDs;
                result.ParsedFilesHashes = parsedFilesHashes;
                result.Exceptions = exceptions;

                return result;
            }
            catch (Exception ex)
            {
                if (ignoreParseErrors)
                {
                    return new ParsingResult()
                    {
                        IsSuccess = false,
                        Exceptions = new()
                        {
                            new() {
                                Message = ex.Message,
                                StackTrace = ex.StackTrace?.ToString(),
                                InnerException = ex.InnerException?.ToString(),
                                ErrorType = Nexus.Core.Shared.Parser.ErrorType.Unknown
                            }
                        }
                    };
                }

                // Logs only the inner exception's message, which is null when the exception has no
                // inner exception.
                _logger.Error(ex?.InnerException?.Message);

                throw;
            }
        }

        /// <summary>
        /// Only the extension and the start of the first and third lines are checked; the file is
        /// not otherwise validated, so ParseData can still fail on a file accepted here.
        /// </summary>
        List<string> IDataParser.CanParse(IEnumerable<string> files)
        {
            List<string> result = [];

            foreach (var filePath in files)
            {
                if (Path.GetExtension(filePath) == ".csv")
                {
                    var lines = Read3Lines(filePath);

                    if (lines.Item1 != null && lines.Item2 != null)
                    {
                        if (lines.Item1.StartsWith("Time,"))
                        {
                            if (StartsWithDateTime(lines.Item2))
                            {
                                result.Add(filePath);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first and third lines, skipping the second header row, or (null, null) if
        /// the file has fewer than three lines.
        /// </summary>
        private (string?, string?)  Read3Lines(string filePath)
        {
            using var reader = new StreamReader(filePath);

            string header = "";

            for (var linecount = 1; linecount <= 3; linecount++)
            {
                var line = reader.ReadLine();
                if (line == null)
                {
                    return (null, null);
                }

                if (linecount == 1)
                {
                    header = line;
                }

                if (linecount == 3)
                {
                    return (header, line);
                }
            }

            return (null, null);
        }

        /// <summary>
        /// Only the first 26 characters, the length of the microsecond format, are parsed, so any
        /// trailing cells are ignored. A first data row written with fewer fractional digits is
        /// rejected even though ParseData accepts it.
        /// </summary>
        private bool StartsWithDateTime(string input)
        {
            string format = "yyyy-MM-dd HH:mm:ss.ffffff";

            if (input.Length < format.Length) return false;

            return DateTime.TryParseExact(input.Substring(0, format.Length), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _);
        }

        /// <summary>
        /// Counts every line, header rows included, by reading the whole file once.
        /// </summary>
        int GetFileLineCount(string filePath)
        {
            int lineCount = 0;

            using var reader = new StreamReader(filePath);
            while (reader.ReadLine() != null)
            {
                lineCount++;
            }
            return lineCount;
        }

        /// <summary>
        /// Example: cells "Battery " and "Voltage V" merge to "Battery Voltage V". Rows of unequal
        /// width throw, which fails that file.
        /// </summary>
        private static string[] CombineHeaders(string[] headerLine1, string[] headerLine2)
        {
            if (headerLine1.Length != headerLine2.Length)
            {
                throw new Exception("The header lines have different lengths.");
            }

            return headerLine1.Zip(headerLine2, (h1, h2) => h1.Trim() + " " + h2.Trim()).ToArray();
        }

        /// <summary>
        /// Pairs each header with the row cell at the same position and fills an empty string past
        /// the row's end; the caller uses only the header half of each pair.
        /// </summary>
        private List<(string, string)> ProcessDataArray(string[] dataArray, IEnumerable<string> combinedHeaders)
        {
            List<(string, string)> headerValue = [];

            for (int i = 0; i < combinedHeaders.Count(); i++)
            {
                string currentValue = i < dataArray.Length ? dataArray[i] : string.Empty;
                headerValue.Add((combinedHeaders.ElementAt(i), currentValue));
            }

            return headerValue;
        }

        /// <summary>
        /// Returns the largest count of digits after the decimal point among the column's values,
        /// found by round-tripping each through float.
        /// </summary>
        byte GetPrecitionDigits(List<string> list)
        {
            float index = 0;
            // Max throws on an empty list, so a file with no accepted data rows fails in the
            // per-file catch. A value that cannot be parsed, such as "null" or an empty cell, is
            // logged and counts as 0.
            return (byte)list.Max(x =>
            {
                index++;
                try
                {
                    var d = float.Parse(x, CultureInfo.InvariantCulture);

                    System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";

                    if (d.ToString(nfi).IndexOf('.') < 0)
                    {
                        return 0;
                    }

                    // Example: "12.3450" parses to 12.345, whose text "12.345" gives 3; float
                    // rounding can make this differ from the digits written in the file.
                    return d.ToString(nfi).Remove(0, d.ToString(nfi).IndexOf('.') + 1).Length;
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message);
                }

                return 0;
            });
        }

        /// <summary>
        /// Example: header "Battery Voltage V" splits into words including "Voltage", which matches
        /// the "V" entry.
        /// </summary>
        string GetUoM(string header)
        {

            string[] words = header.Split([' ', ',', '.', ';', ':', '-', '+', '='], StringSplitOptions.RemoveEmptyEntries);

            // Word matching ignores case. A header whose words match none of the listed words
            // falls back to _unknownValue.
            var response = _uomParseDictionary.FirstOrDefault(kvp => kvp.Value.Any(value => words.Contains(value, StringComparer.OrdinalIgnoreCase))).Key ?? _unknownValue;

            return response;
        }
    }
}
