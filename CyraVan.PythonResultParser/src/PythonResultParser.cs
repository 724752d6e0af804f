using Nexus.Core.Signals;
using Nexus.Core.SharedFileDriver;
using Serilog;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Config;

namespace CyraVan.PythonResultParser;

/// <summary>
/// Converter python output *.python results + *.csig(s) + reference .csig(s) file(s)
/// into cyravan dataset format + signal format(s)
/// 
/// Files should be opened using the common file driver voodu magic
/// </summary>
internal class PythonResultParser : IDataParser
{
    private INexusDataPlugin plugin;

    public Guid PluginId()
    {
        return plugin.Id();
    }

    public string PluginName()
    {
        return plugin.Name();
    }

    public INexusDataPlugin Plugin()
    {
        return plugin;
    }

    public PythonResultParser(ILogger _log, INexusDataPlugin _plugin)
    {
        plugin = _plugin;
    }

    /// <summary>
    /// Indicates file suffixes/extensions that can be parsed/converted by using this parser
    /// It is a dictionary with the suffix/extension and short description
    /// for example { { ".rocks", "Rock rhymes" } }
    /// </summary>
    /// <returns>Dictionary of </returns>
    public Dictionary<string, string> GetAvailableExtensions()
    {
        return new Dictionary<string, string>
        {
            { PythonFeatureConfig.Instance.PythonResultFileExtension, "Python script result file" }
        };
    }

    async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> files, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
    {
        ParsingResult parsingResult = new ParsingResult();
        List<ProgressException> questions = new List<ProgressException>();
        List<DatasetHash> hashes = new List<DatasetHash>();


        //files should be already checked in this stage, but just to be sure
        progressHandler.StartStep("1 / 2", 0, 0);

        // Only the first file is parsed; its folder is where signal and reference files are
        // searched.
        var file = files.FirstOrDefault();
        var resultPath = Path.GetDirectoryName(file);

        // Cancellation is checked only here, before any file is read or copied.
        if (progressHandler.CancelCts.IsCancellationRequested)
        {
            return new ParsingResult
            {
                Canceled = true
            };
        }

        //New experiment dataset
        ExperimentDataSet result = new ExperimentDataSet(Guid.Parse(PythonFeatureConfig.Instance.PythonPluginId))
        {
            Id = Guid.NewGuid(),
            Name = "Script result " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(),
            OriginalPath = Path.GetFileName(file),
            Data = new List<ExperimentSignal>()
        };

        //files checks and hashing is already done in validatefiles, but for the history update it should be hashed properly
        string fileHash = ((IDataParser)this).GetFileHash(file);
        // The hash is recorded up front but returned only on success; every failure path sets
        // ParsedFilesHashes to null.
        hashes.Add(new DatasetHash
        {
            DatasetId = result.Id,
            Hash = fileHash,
            FilePath = file
        });

        //generate one dataset, with upto N 2D signal data in it
        //We have a resultfile that specifies the signals that are there with .csig(s) with all the prepared data unpacked
        //There is also one of possibly more .refs.csig(s) - with the raw data in it, containing the same amount as .data

        try
        {
            //Read the result file itself, don't really need, just validate
            var result1 = DotNetFileDriver.ReadPythonResult(file);
            //Read available .csig + .refs.csig Extended 2D Signals
            var resultFiles = Directory.GetFiles(resultPath, "*" + SignalsConfig.Instance.SignalCacheFileExtension, SearchOption.TopDirectoryOnly);
            // References are matched by file name against this top-level list, not by the folder
            // the signal names.
            var resultRefs = Directory.GetFiles(resultPath, "*" + SignalsConfig.Instance.ReferenceFileExtension, SearchOption.TopDirectoryOnly);
            //after looping these out, we need to check and add signal data about referenced raw files
            List<string> filesToBeCopiedToCache = new List<string>();

            // Every reference of every signal must sit beside the result file. One missing
            // reference aborts the whole import, so no partial dataset is returned.
            foreach (var item in resultFiles)
            {
                //process all signals into the .csig(s) + .refs(s) pair(s)
                var signal = DotNetFileDriver.FileToSignal(item);
                var signalRefs = DotNetFileDriver.SignalReferences(signal);
                if (signalRefs != null)
                {
                    foreach (var refItem in signalRefs)
                    {
                        //check if file exist
                        var refFileName = Path.GetFileName(refItem);
                        if (!resultRefs.Any(x => Path.GetFileName(x) == refFileName))
                        {
                            throw new Exception("Referenced file not found: " + refFileName);
                        }
                    }
                    //if everything is good, add to the list
                    filesToBeCopiedToCache.AddRange(signalRefs);
                }
                // Signals are stamped with this plugin's id before validation. References were
                // queued above, so they are copied even when the signal itself is dropped here.
                signal.Signal.PluginId = Guid.Parse(PythonFeatureConfig.Instance.PythonPluginId);
                if (signal.Signal.IsValidSignal())
                {
                    result.Data.Add(signal);
                }
            }

            // Holds the file being copied so the error message can name it.
            var copyFile = String.Empty;
            var newCacheFiles = new List<string>();
            try
            {
                foreach (var item in filesToBeCopiedToCache)
                {
                    copyFile = item;
                    var targetFile = Path.Combine(SignalsConfig.Instance.CachePath, Path.GetFileName(item));
                    if (!File.Exists(targetFile))
                    {
                        newCacheFiles.Add(item);
                    }
                    // Overwrites any cache file of the same name. The source is the first
                    // reference path containing the referenced file name.
                    File.Copy(resultRefs.First(x => x.Contains(Path.GetFileName(item))), targetFile, true);
                }
            }
            catch (Exception ex)
            {
                //cleanup any possible existing references
                RemoveFilesFromCache(newCacheFiles);
                // Every target name this parse newly added to the cache has been removed, so
                // files already cached stay; the outer catch turns this into a failed result.
                throw new Exception("Reference file copy error: " + copyFile);
            }
        }
        catch (Exception ex)
        {
            // Any failure becomes a single ProgressException. The error type only carries the
            // message, and the result holds no dataset and no hashes.
            questions.Add(new ProgressException()
            {
                Message = "Script result - Exception: " + ex.Message,
                StackTrace = ex.StackTrace?.ToString(),
                InnerException = ex.InnerException?.ToString(),
                ErrorType = ErrorType.NotSupportedCurveData //just something to pass error
            });
            parsingResult.Result = null;
            parsingResult.IsSuccess = false;
            parsingResult.ParsedFilesHashes = null;
            parsingResult.Exceptions = questions;
            return parsingResult;
        }

        // Wrap the generated experiment dataset set in a list
        List<ExperimentDataSet> list = new List<ExperimentDataSet>();
        // There is always exactly one dataset per successful parse, even when no signal passed
        // validation.
        list.Add(result);

        parsingResult.Result = list;
        parsingResult.IsSuccess = true;
        parsingResult.ParsedFilesHashes = hashes;
        parsingResult.Exceptions = questions;
        return parsingResult;
    }
    
    
    /// <summary>
    /// Deletes by file name from the cache. A failed delete is logged and skipped, so cleanup
    /// continues with the rest.
    /// </summary>
    private void RemoveFilesFromCache(List<string> filesToBeCopiedToCache) {
        foreach (var item in filesToBeCopiedToCache)
        {
            //cleanup any possible existing references
            var targetFile = Path.Combine(SignalsConfig.Instance.CachePath, Path.GetFileName(item));
            if (File.Exists(targetFile))
            {
                //cache cleaning
                try { File.Delete(targetFile); }
                catch (Exception ex1)
                {
                    Log.Error(ex1, "Error cleaning/deleting file from cache: {0}, {1}", targetFile, ex1.Message);
                }
            }
        }
    }

    /// <summary>
    /// Check if the supplied file or directory can be parsed
    /// </summary>
    /// <param name="files">Files or directories to parse which should be validated with this parser</param>
    /// <returns>
    /// Returns a list of all paths, containing:
    /// - The supplied path if it can be parsed alone (e.g. if a single file with distinct extension)
    /// - Multiple paths, if multiple files are required to be parsed together (e.g. the supplied files is linked to other files)
    /// - An empty list, if the path cannot be parsed by this parser
    /// </returns>
    List<string> IDataParser.CanParse(IEnumerable<string> files)
    {
        // Accepts exactly one file, and the extension must match this exact case. The returned
        // path is rebuilt from the file name. For example, abc.PYTHONRESULT maps to the
        // environments root, then abc, then the output folder, then abc plus the result extension.
        if (files.Any() && files.Count() == 1 && Path.GetExtension(files.First()) == ".PYTHONRESULT")
        {
            //foreach file - build up project structure in temporary directory
            var projectUUID = Path.GetFileNameWithoutExtension(files.First());
            //try to naively build project name
            var expectedFileName = Path.Combine(PythonFeatureConfig.Instance.ScriptEnvironmentsRootPath, projectUUID, PythonFeatureConfig.Instance.PythonEngineOutputFolder, projectUUID + PythonFeatureConfig.Instance.PythonResultFileExtension);
            return new List<string>() { expectedFileName };
        }
        else
        {
            return new List<string>();
        }
    }
}
