/*
 * Reads measurement session files into the host's experiment datasets. CanParse filters paths by
 * extension. ParseData loads each file through LoadFile, records a hash entry per file and turns
 * each usable measurement into one dataset. In that dataset, the non-time arrays are grouped by
 * array type, each group becomes one signal, and the group's scans are laid end to end on one time
 * axis built from the time array and the timestamp. Load and content errors are collected as
 * progress exceptions rather than thrown, while ParseX returns simplified measurement wrappers and
 * throws on load failure.
 */
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using CalnoRen;
using CalnoRen.Core.Simplified.Data;
using CalnoRen.Data;
using CalnoRen.Windows;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyraVan.CalnoRenParser;

internal partial class CalnoRenParser : IDataParser
{
    
    public CalnoRenParser(ILogger log, INexusDataPlugin plugin)
    {
        _log = log;
        _plugin = plugin;
        // Maps each supported extension to a display label; GetAvailableExtensions hands out this
        // same dictionary instance.
        _extensions = new Dictionary<string, string>
            {
                { ".pssession", "CalnoRen file" },
            };
    }

    public Guid PluginId()
    {
        return _plugin.Id();
    }

    public string PluginName()
    {
        return _plugin.Name();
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
        List<string> canParse = new List<string>();

        foreach (string file in files)
        {
            // The comparison is exact and case-sensitive, so ".PSSESSION" is not accepted.
            if (Path.GetExtension(file) == ".pssession")
            {
                canParse.Add(file);
            }

        }
        return canParse;
    }

    async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> files, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
    {
        // The step total is the number of files, matching the per-file Report calls below.
        progressHandler.StartStep("1 / 1", 0, files.Count());

        // Cancellation is checked only here, before any file is read.
        if (progressHandler.CancelCts.IsCancellationRequested)
        {
            return new ParsingResult()
            {
                Canceled = true,
            };
        }


        ParsingResult result = new ParsingResult();
        List<ProgressException> exceptionsResult = new List<ProgressException>();
        List<ExperimentDataSet> datasets = new List<ExperimentDataSet>();
        List<DatasetHash> datasetHashes = new List<DatasetHash>();
        int files_parsed = 0;

        foreach (var file in files)
        {

            files_parsed++;


            progressHandler.Data.Report(files_parsed, "Parsing");
            //load pssession files
            List<CalnoRen.Measurement> mes = LoadFile(file, ref exceptionsResult);
            // A hash entry is added for every file, including one that failed to load and yielded
            // no measurements.
            datasetHashes.Add(new DatasetHash
            {
                DatasetId = Guid.NewGuid(),
                Hash = ((IDataParser)this).GetFileHash(file),
                FilePath = file,
            });
            foreach (Measurement m in mes)
            {

                string name = m.Title;
                // SpecifyKind only relabels the timestamp as UTC; the clock value is not
                // converted.
                DateTime TimeStep = DateTime.SpecifyKind(m.TimeStamp, DateTimeKind.Utc);
                var TmeArray = m.DataSet.Where(x => x.ArrayType == (int)DataArrayType.Time);
                if (TmeArray.Count() > 1)
                {
                    _log.Warning("pssesion parser found multiple data array. " + file);
                }
                // A measurement without a time array is recorded as an error and skipped. Only the
                // first one is used when there are several.
                if (!TmeArray.Any())
                {
                    exceptionsResult.Add(new ProgressException
                    {
                        Message = "No time array found in measurement '" + name + "' of: '" + file + "'",
                        ErrorType = ErrorType.Failed,
                    });
                    continue;
                }
                // All values of every scan take their times from this one array, indexed by
                // position.
                var count_data_arr = TmeArray.First().Count();


                var arr_time = TmeArray.First().ToArray();

                ExperimentDataSet dataset = new ExperimentDataSet(_plugin.Id())
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    Data = new List<ExperimentSignal>(),
                    OriginalPath = Path.GetFileName(file),
                };



                // Each array type becomes one signal; the several arrays of a type, such as
                // repeated scans, are appended into it in order.
                foreach (var row in m.DataSet.Where(x => x.ArrayType != (int)DataArrayType.Time).GroupBy(x => (DataArrayType)x.ArrayType))
                {
                    // Descriptions containing "scan" sort by the number left after removing
                    // "scan", so "scan2" sorts before "scan10"; any other description gets key 1.
                    var ordered_row = row.OrderBy(x =>
                    {
                        if (x.Description.Contains("scan"))
                        {
                            return Convert.ToInt16(x.Description.Replace("scan", ""));
                        }

                        return 1;
                    });


                    // The counter tracks which array of the group is being processed; the signal
                    // is created at the first and stored after the last.
                    int counter = 1;

                    ExperimentSignal sig = new ExperimentSignal();
                    // Start time of the current scan; it begins at the measurement timestamp and
                    // moves forward after each scan.
                    DateTime time_shift_duration = TimeStep;

                    foreach (DataArray d in ordered_row)
                    {
                        int header = 0;
                        double shiftduration = 0;

                        if (counter == 1)
                        {
                            sig = new ExperimentSignal();


                            sig.UnitOfMeasurement = d.Unit.Symbol;
                            sig.Signal = new Sig0Dts<double>
                            {
                                Id = Guid.NewGuid(),
                                PluginId = PluginId(),
                                PrecisionsDigits = 2,
                                Value = new List<ISigDt<double>>(),
                            };
                        }


                        // The parameter name is rewritten for every array in the group, so the
                        // last array's name is the one kept.
                        if (d.Description.StartsWith("scan"))
                        {
                            sig.ParameterName = d.Unit.Quantity == null ? "" : d.Unit.Quantity;
                        }
                        else if (d.Description.ToLower() != d.Unit.Quantity.ToLower())
                        {
                            sig.ParameterName = d.Description + "/" + d.Unit.Quantity;
                        }
                        else
                        {
                            sig.ParameterName = d.Unit.Quantity == null ? "" : d.Unit.Quantity;
                        }

                        // The value at index i takes time point i of the time array, so a data
                        // array must not be longer than the time array.
                        foreach (var rdata in d)
                        {
                            if (header != 0)
                            {
                                // Summing successive differences gives the span from the first
                                // time point to the current one in milliseconds; for times 0, 0.1,
                                // 0.2 s it ends at 200.
                                shiftduration = (shiftduration + (arr_time[header].Value * 1000) - (arr_time[header - 1].Value * 1000));
                            }
                            var val = (CalnoRen.Data.IDataValue)rdata;
                            // Time point is in seconds and is converted to milliseconds from the
                            // scan's start time.
                            var stmp = time_shift_duration.AddMilliseconds(arr_time[header].Value * 1000);
                            double value = val.Value;
                            ((Sig0Dts<double>)sig.Signal).Value.Add(new Sig0Dt<double>()
                            {
                                Id = Guid.NewGuid(),
                                PluginId = PluginId(),
                                Time = stmp,
                                Value = value
                            });
                            header++;
                        }

                        // Average step length across the scan. For a 200 ms span and 3 time points
                        // it is 100 ms.
                        double timestep3 = count_data_arr > 1 ? (shiftduration / (count_data_arr - 1)) : 0;
                        // After the last array of the group, the accumulated signal is stored in
                        // the dataset.
                        if (counter == ordered_row.Count())
                        {
                            dataset.Data.Add(sig);

                        }
                        else
                        {
                            counter++;
                            // The next scan starts one average step after this one ends: with
                            // times 0, 0.1, 0.2 s the shift is 200 + 100 = 300 ms, so its points
                            // land at +300, +400 and +500 ms.
                            time_shift_duration = time_shift_duration.AddMilliseconds(shiftduration + timestep3);

                        }

                    }


                }
                datasets.Add(dataset);

            }
        }


        result.Result = datasets;
        // Success is set even when some files or measurements failed; those failures are reported
        // only through Exceptions.
        result.IsSuccess = true;
        result.ParsedFilesHashes = datasetHashes;
        result.Exceptions = exceptionsResult;
        return result;
    }



    /// <summary>
    /// A load failure is recorded in the shared error list rather than thrown, so one bad file does
    /// not stop the others.
    /// </summary>
    private List<CalnoRen.Measurement> LoadFile(string file, ref List<ProgressException> exceptionsResult)
    {
        if (string.IsNullOrEmpty(file))
        {
            throw new System.ArgumentException("File path must be specified");
        }
        SessionManager? sess = null;
        try
        {
            sess = CalnoRen.Windows.LoadSaveHelperFunctions.LoadSessionFile(file, showdialog: false);
        }
        catch (Exception ex)
        {
            exceptionsResult.Add(new ProgressException
            {
                Message = "An error occured while loading: '" + file + "' - Exception: " + ex.Message,
                StackTrace = ex.StackTrace?.ToString(),
                InnerException = ex.InnerException?.ToString(),
                ErrorType = ErrorType.Failed,
            });
        }
        // An empty list on failure leaves the caller's loop with no measurements for this file.
        return sess?.Measurements ?? new List<CalnoRen.Measurement>();
    }

    /// <summary>
    /// Load measurements in a session file
    /// </summary>
    /// <param name="fileName">Full path to the pssession file</param>
    /// <returns></returns>
    public List<SimpleMeasurement> ParseX(string fileName)
    {
        return LoadMeasurements(fileName);
    }

    /// <summary>
    /// Unlike LoadFile, a load failure here is thrown as a generic exception and the original
    /// exception is discarded.
    /// </summary>
    private List<SimpleMeasurement> LoadMeasurements(string filepath)
    {
       
        if (string.IsNullOrEmpty(filepath))
        {
            throw new System.ArgumentException("File path must be specified");
        }
        var result = new List<SimpleMeasurement>();
        SessionManager? sess = null;
        try
        {
            sess = CalnoRen.Windows.LoadSaveHelperFunctions.LoadSessionFile(filepath, showdialog: false);
        } catch (Exception)
        {
            throw new Exception("An error occured while loading, please make sure the file path is correct and the file is valid");
        }
        if (sess != null)
        {
            // Each measurement enumerated from the session is wrapped in its simplified form.
            foreach (var meas in sess)
            {
                result.Add(new SimpleMeasurement(meas));
            }
        }
        return result;
    }

}
