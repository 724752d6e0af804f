/*
 * Reads Velox .emd files, which are HDF5 files, into experiment datasets: one dataset per file,
 * holding the signals of each child of the /Data/Image group. ParseData first adds up frame counts
 * over all files with GetSignals2DtCount to size the progress bar. Then, for each file, it takes a
 * fingerprint with GetFileHash, opens the file and passes each image path through
 * GetExperimentDataSignals. That method checks the stored element type and calls
 * GenerateExperimentData with the matching generic type and byte width. Multi-frame images are
 * read on up to ten parallel tasks into one 2Dts signal, and single-frame images become one
 * signal. The frame and video counters and the display data list are instance state shared across
 * images and files.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using HDF5CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Nexus.Core.Signals;
using Serilog;
using HDF.PInvoke;
using HDF5CSharp.DataTypes;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Nexus.Core.Shared.Data;

namespace CyraVan.VeloxParser
{
    internal partial class VeloxParser : IDataParser
    {
        #region private members

        private ILogger _log;
        private INexusDataPlugin _plugin;

        /// <summary>
        /// Maps each accepted extension to a label; GetAvailableExtensions hands out this same
        /// instance, so a caller that changes it changes what the parser reports.
        /// </summary>
        private readonly Dictionary<string, string> _extensions;

        #endregion
        
        public VeloxParser(ILogger log, INexusDataPlugin plugin)
        {
            _log = log;
            _plugin = plugin;
            _extensions = new Dictionary<string, string>()
            {
                { ".emd", "Velox file" },
            };   
        }

        public Dictionary<string, string> GetAvailableExtensions()
        {
            return _extensions;
        }

        /// <summary>
        /// Display settings per image, looked up by image group path in GenerateExperimentData with
        /// Any, so it has to be set for a file before any image of that file is read.
        /// </summary>
        private List<ImageDisplayData> _imagesDisplayData { get; set; }

        private enum DatasetType
        {
            TEM = 1,
            STEM = 2,
            Undefined = 3
        }

        /// <summary>
        /// Counters for fallback names: each single-frame image without a display name takes the
        /// next frame number and each multi-frame one the next video number, and both keep counting
        /// across images and files on this instance.
        /// </summary>
        public int _frameIndex { get; set; }
        
        public int _videoIndex { get; set; }
        
        private float _prctStep { get; set; }

        public INexusDataPlugin Plugin()
        {
            return _plugin;
        }

        /// <summary>
        /// Get file hash the finger print for file
        /// </summary>
        public string GetFileHash(string file)
        {
            // Builds a fingerprint of the form name|size|md5, where md5 is 32 lowercase hex digits
            // over the child paths of /Data/Image joined with '|'. Files of the same size with the
            // same image paths give the same fingerprint, since no pixel data is read.
            var fileId = Hdf5.OpenFile(file, true);
            
            var tree = Hdf5.ReadTreeFileStructure(file);
            Hdf5.GroupExists(fileId, "/Data/Image");
            Hdf5.CloseFile(fileId);
            
            // First throws InvalidOperationException when /Data or /Data/Image is missing, so such
            // a file fails here, before ParseData opens it for reading.
            var imageTreeRoot = tree.Children.First(x => x.Name == "/Data").Children.First(x => x.Name == "/Data/Image");
            var tagNames = new List<string>();
            imageTreeRoot.Children.ForEach(imageTree =>
            {
                tagNames.Add(imageTree.Name);
            });

            var fileInfo = new FileInfo(file);
            long fileSize = fileInfo.Length;
            
            var sbInt = new StringBuilder();

            using (var md5 = MD5.Create())
            {
                // Each character is cast to byte, which keeps only its low eight bits; two paths
                // 'A' and 'B' are hashed as the three bytes of 'A|B'.
                IEnumerable<byte> lowBytes = string.Join(@"|", tagNames.Select(x => x).ToArray()).Select(x => (byte) x);
           
                var hashInt = md5.ComputeHash(lowBytes.ToArray());

                foreach (var item in hashInt)
                {
                    // x2 writes each of the 16 hash bytes as two lowercase hex digits, so the byte
                    // 10 becomes 0a.
                    sbInt.AppendFormat("{0:x2}", item);
                }
            }
            return $"{_plugin.Name()}|{fileSize.ToString()}|{sbInt.ToString()}";
        }

        List<string> IDataParser.CanParse(IEnumerable<string> files)
        {
            List<string> supportedFiles = new List<string>();
            foreach (var file in files)
            {
                // The comparison is ordinal and case-sensitive, so 'scan.EMD' is not accepted;
                // accepted files keep their input order.
                if (Path.GetExtension(file) != ".emd")
                    continue;

                supportedFiles.Add(file);
            }

            return supportedFiles;
        }

        async Task<ParsingResult> IDataParser.ParseData(IEnumerable<string> filePaths, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state)
        {
            // Set once the user chooses Continue on the first per-file error; after that, later
            // file errors are only recorded, and the outer catch returns a failed result instead
            // of throwing.
            bool ignoreParseErrors = false;

            try
            {
                // A first step from 0 to 100 covers setup and is replaced once the total frame
                // count is known.
                progressHandler.StartStep("1 / 1", 0,
                    100); // InitialStep
                progressHandler.Data.Report(0, "Init velox parsing engine");
             
                // Opens every file once up front; one 20-frame image plus one single-frame image
                // gives a step maximum of 21.
                var progressBase = GetSignals2DtCount(filePaths);
                
                progressHandler.StartStep("1 / 1", 0,
                    progressBase);
                
                var result = new ParsingResult();
                var parsedFilesHashes = new List<DatasetHash>();

                // Holds the handle for the finally block; it is reassigned for each file after the
                // hash and cancellation checks.
                long fileId = -2;
                
                List<ProgressException> exceptions = new List<ProgressException>();

                List<ExperimentDataSet> datasets = new List<ExperimentDataSet>();

                int progressValue = 0;
                
                foreach (var file in filePaths)
                {
                    try
                    {
                        // The name is the file name without extension with percent escapes
                        // decoded; the same Id ties the dataset to its hash entry.
                        var dataset = new ExperimentDataSet(_plugin.Id())
                        {
                            Id = Guid.NewGuid(),
                            Data = new List<ExperimentSignal>(),
                            OriginalPath = file,
                            Name = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file))
                        };
                        
                        progressHandler.Data.Report(progressValue, $"Check '{file}'");

                        // An error while taking the fingerprint goes to the same per-file catch as
                        // a parse error.
                        var fileHash = GetFileHash(file);
                        parsedFilesHashes.Add(new DatasetHash()
                        {
                            DatasetId = dataset.Id,
                            Hash = fileHash,
                            FilePath = file
                        });
                        
                        // Returning here drops every dataset parsed so far; the finally block
                        // still closes the handle.
                        if (progressHandler.CancelCts.IsCancellationRequested)
                        {
                            return new ParsingResult().Cancel();
                        }

                        fileId = Hdf5.OpenFile(file, true);

                        progressHandler.Data.Report(progressValue, $"Read structure '{file}'");

                        var tree = Hdf5.ReadTreeFileStructure(file);
                        
                        // Called before the image loop because GenerateExperimentData looks up
                        // each image path in _imagesDisplayData.
                        GenerateImagesDisplayData(fileId, tree);

                        Hdf5.GroupExists(fileId, "/Data/Image");
                        var imageTreeRoot = tree.Children.First(x => x.Name == "/Data").Children.First(x => x.Name == "/Data/Image");
                        var tagNames = new List<string>();
                        imageTreeRoot.Children.ForEach(imageTree =>
                        {
                            tagNames.Add(imageTree.Name);
                        });

                        // Each tag name is a full image group path, to which
                        // GetExperimentDataSignals appends '/Data' and '/Metadata'.
                        for (int i = 0; i < tagNames.Count; i++)
                        {
                            if (progressHandler.CancelCts.IsCancellationRequested)
                            {
                                // Break rather than return, so the partly filled dataset is added
                                // and the check after the loop returns the cancelled result.
                                break;
                            }

                            var signalsSets = GetExperimentDataSignals(uii, tagNames[i], fileId, progressHandler);

                            // GenerateExperimentData returns null when cancelled on a single-frame
                            // image, and the empty list keeps AddRange from throwing.
                            dataset.Data.AddRange(signalsSets ?? new List<ExperimentSignal>());
                        }

                        datasets.Add(dataset);
                        
                        if (progressHandler.CancelCts.IsCancellationRequested)
                        {
                            return new ParsingResult().Cancel();
                        }
                    }
                    catch (Exception e)
                    {
                        // On the first failure the user is asked whether to go on. Continue
                        // records this error and switches to silent recording, while Cancel
                        // rethrows to the outer catch, which logs again and throws.
                        _log.Error(e.ToString());
                        if (ignoreParseErrors)
                        {
                            // Errors after Continue are tagged Info, while the first one, added
                            // below, keeps its default ErrorType.
                            exceptions.Add(new()
                            {
                                Message = $"Filename: \"{file}\" - Exception: {e.Message}",
                                StackTrace = e.StackTrace?.ToString(),
                                InnerException = e.InnerException?.ToString(),
                                ErrorType = ErrorType.Info
                            });
                        }
                        else if (await uii.PromptExceptions(_plugin.Name() + " parser errors:", "Continue", "Cancel",
                                     new List<ParserErrorItem>()
                                     {
                                         new()
                                         {
                                             Message = "Part of the dataset cannot be opened"
                                         }
                                     }))
                        {
                            ignoreParseErrors = true;
                            exceptions.Add(new ProgressException()
                            {
                                Message = $"Filename: \"{file}\" - Exception: {e.Message}",
                                StackTrace = e.StackTrace?.ToString(),
                                InnerException = e.InnerException?.ToString()
                            });
                        }
                        else
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the file's try block, including the cancellation
                        // returns.
                        Hdf5.CloseFile(fileId);
                    }
                }

                // IsSuccess is true even when files were skipped after Continue; their errors are
                // in Exceptions and their datasets are absent.
                result.IsSuccess = true;
                result.Result = datasets;
                result.ParsedFilesHashes = parsedFilesHashes;
                result.Exceptions = exceptions;
                return result;
            }
            catch (Exception e)
            {
                // A throw that reaches here after the user chose Continue is returned as a failed
                // result; otherwise it is logged and rethrown.
                if (ignoreParseErrors)
                {
                    return new ParsingResult()
                    {
                        IsSuccess = false,
                        Exceptions = new List<ProgressException>()
                        {
                            new ProgressException()
                            {
                                Message = e.ToString(),
                                StackTrace = e.StackTrace?.ToString(),
                                InnerException = e.InnerException?.ToString()
                            }
                        }
                    };
                }

                _log.Error(e.ToString());
                throw;
            }
        }
        
        private double GetSignals2DtCount(IEnumerable<string> filePaths)
        {
            // Counts frames: a dataset with three or more dimensions adds its third extent, and
            // any other adds one. With dims [512, 512, 20] that is 20, so two such images plus one
            // 2D image give 41.
            ulong count = 0;
            foreach (var file in filePaths)
            {
                var fileId = Hdf5.OpenFile(file, true);

                // Files without /Data/Image add nothing to the count.
                if(Hdf5.GroupExists(fileId, "/Data/Image"))
                {
                    var tree = Hdf5.ReadTreeFileStructure(file);

                    var imageTreeRoot = tree.Children.First(x => x.Name == "/Data").Children.First(x => x.Name == "/Data/Image");
                    
                    foreach (var imageTreeChild in imageTreeRoot.Children)
                    {
                        // Each image group must have a Data child, otherwise First throws.
                        var imageTree = imageTreeChild.Children.First(y => y.Name == (imageTreeChild.Name + "/Data"));
                        var sId = H5D.open(fileId, imageTree.Name);
                        var space = H5D.get_space(sId);
                        var dim = H5S.get_simple_extent_ndims(space);
                        var dims = new ulong[dim];
                        var maxdims = new ulong[dim];
                        H5S.get_simple_extent_dims(space, dims, maxdims);
                        
                        if (dims.Count() > 2)
                        {
                            // Only the third extent is counted, and any further dimensions are
                            // ignored.
                            count += dims[2];
                        }
                        else
                        {
                            count++;
                        }
                    }
                }

                Hdf5.CloseFile(fileId);
            }
            
            // Converted to double for use as the progress step maximum.
            return count;
        }

        /// <summary>
        /// Display settings for one image: Path is matched against image group paths, and a
        /// non-empty Name replaces the fallback frame or video name.
        /// </summary>
        private class ImageDisplayData
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public double? DisplayLevelsRangeBegin { get; set; }
            public double? DisplayLevelsRangeEnd { get; set; }
        }

        /// <summary>
        /// Picks the element type from the stored HDF5 type of imageTreeName/Data and calls
        /// GenerateExperimentData with the matching C# type and its width in bytes, so
        /// NATIVE_UINT16 gives UInt16 and 2. The checks run in order and the first match wins; an
        /// unlisted type is logged and thrown, and ParseData's per-file catch handles it.
        /// </summary>
        private List<ExperimentSignal> GetExperimentDataSignals(IParserUIInteraction uii, string imageTreeName, long fileId, IJobProgressHandler progressHandler)
        {
            List<ExperimentSignal> signalsSets = new List<ExperimentSignal>();
            
            var dTypeId = H5D.get_type(
                H5D.open(fileId, imageTreeName + "/Data"));
            H5T.get_native_type(dTypeId, H5T.direction_t.DEFAULT);
            // The mapped code is passed unchanged to GetSignal with each frame.
            byte dataType = DataTypeMapper.VeloxToInsiteMap(dTypeId);

            // H5T.equal returns a positive value for equal types, zero for different ones and a
            // negative value on failure, so only a match counts here.
            if (H5T.equal(dTypeId, H5T.NATIVE_INT16) == 1)
            {
                signalsSets = GenerateExperimentData<Int16>(uii, imageTreeName, fileId, 2, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_FLOAT) == 1)
            {
                signalsSets = GenerateExperimentData<float>(uii, imageTreeName, fileId, 4, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_CHAR) == 1)
            {
                signalsSets = GenerateExperimentData<char>(uii, imageTreeName, fileId, 2, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_INT32) == 1)
            {
                signalsSets = GenerateExperimentData<Int32>(uii, imageTreeName, fileId, 4, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_INT8) == 1)
            {
                signalsSets = GenerateExperimentData<byte>(uii, imageTreeName, fileId, 1, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_UINT16) == 1)
            {
                signalsSets = GenerateExperimentData<UInt16>(uii, imageTreeName, fileId, 2, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_UINT32) == 1)
            {
                signalsSets = GenerateExperimentData<UInt32>(uii, imageTreeName, fileId, 4, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_DOUBLE) == 1)
            {
                signalsSets = GenerateExperimentData<double>(uii, imageTreeName, fileId, 8, dataType, progressHandler);
            }
            else if (H5T.equal(dTypeId, H5T.NATIVE_HBOOL) == 1)
            {
                signalsSets = GenerateExperimentData<bool>(uii, imageTreeName, fileId, 1, dataType, progressHandler);
            }
            else
            {
                var message = "Invalid data type in emd file";
                _log.Error(message);
                throw new Exception(message);
            }
            
            return signalsSets;
        }

        /// <summary>
        /// Builds the signals for one image: a 2Dts series when it holds more than one frame,
        /// otherwise a single signal. Errors are logged and passed on to ParseData's error
        /// handling. Cancellation on the single-frame path returns null instead of a list.
        /// </summary>
        private List<ExperimentSignal> GenerateExperimentData<T>(IParserUIInteraction uii, string imageTreeName, long fileId, int dataSize, byte dataType, IJobProgressHandler progressHandler)
        {
            var signalsSets = new List<ExperimentSignal>();

            try
            {
                // Metadata is a 2D byte dataset, split below into rows indexed by frame number.
                var metaArray =
                    Hdf5.ReadDataset<byte>(fileId, imageTreeName + "/Metadata");
                
                // Item2 is the frame count, which selects both the fallback name and whether the
                // multi-frame path runs.
                var imagesCount =
                    Hdf5.ReadDatasetImagesGount(fileId,
                        imageTreeName + "/Data");

                ImageDisplayData? imageParameters = null;
                
                var parameterName = "";
                
                // A display name for this exact path wins over the counters, and an empty name
                // falls through to them.
                if (_imagesDisplayData.Any(x => x.Path == imageTreeName))
                {
                    imageParameters = _imagesDisplayData.FirstOrDefault(x => x.Path == imageTreeName);

                    if (imageParameters != null)
                    {
                        parameterName = imageParameters.Name;
                    }
                }
                
                // With a count of zero neither counter moves and the name stays empty, and the
                // single-frame branch below still reads frame 0.
                if (string.IsNullOrEmpty(parameterName))
                {
                    if (imagesCount.Item2 == 1)
                    {
                        parameterName = $"Velox frame No {_frameIndex}";
                        _frameIndex++;
                    }
                    else if (imagesCount.Item2 > 1)
                    {
                        parameterName = $"Velox video No {_videoIndex}";
                        _videoIndex++;
                    }
                }
                
                // Decodes percent escapes, so 'a%20b' becomes 'a b'.
                parameterName = Uri.UnescapeDataString(parameterName);
                
                var metaByteArray = (metaArray.Item2 as
                        byte[,])
                    .ToArrayOfRows();

                // Shared by the frame tasks and raised with Interlocked; it starts from 0 for each
                // image, so the reports run from 1 to N for each series.
                int progressValue = 0;

                if (imagesCount.Item2 > 1)
                {
                    var progressInfoText = "Generating preview images for signal of type \"2Dts\" ...";
                    var taskList = new List<Task>();
                    // All tasks are started at once, but only ten can hold the semaphore, so at
                    // most ten frames are read at the same time.
                    var semaphore = new SemaphoreSlim(10, 10);
                    var dtsSignal = new Sig2Dts<Generic2DImage>();
                    dtsSignal.Id = Guid.NewGuid();
                    dtsSignal.PluginId = Plugin().Id();
                    dtsSignal.Value = new List<ISigDt<Generic2DImage>>();
                    
                    for (ulong i = 0; i < imagesCount.Item2; i++)
                    {
                        if (progressHandler.CancelCts.IsCancellationRequested)
                        {
                            break;
                        }
                        
                        // A for-loop variable is shared by all closures, so each task needs its
                        // own copy of the index.
                        var imageIndex = i;
                        taskList.Add(Task.Run(async () =>
                        {
                            try
                            {
                                if (progressHandler.CancelCts.IsCancellationRequested)
                                {
                                    return;
                                }
                                
                                await semaphore.WaitAsync();

                                var imageData = Hdf5.ReadDatasetImageToArray<T>(fileId, imageTreeName + "/Data", imageIndex);

                                // A frame read after cancellation is dropped before a signal is
                                // built from it.
                                if (progressHandler.CancelCts.IsCancellationRequested)
                                {
                                    return;
                                }

                                var array = imageData.Item2 as T[,];
                                
                                // Each frame gets the metadata row at its own index, and
                                // single-frame images use row 0.
                                var signal = GetSignal<T>(array, metaByteArray[imageIndex], dataType, dataSize, imageIndex, imageParameters);

                                // List.Add is not thread-safe, so additions are serialised; frames
                                // are appended in completion order, and imageIndex is what
                                // GetSignal receives to identify each one.
                                lock (dtsSignal.Value)
                                {
                                    dtsSignal.Value.Add(signal);
                                }
                            }
                            catch (Exception e)
                            {
                                _log.Error(e.Message);
                                _log.Error(e.StackTrace);
                                throw;
                            }
                            finally
                            {
                                try
                                {
                                    // Reporting errors are only logged, so the semaphore release
                                    // below still runs.
                                    var value = Interlocked.Increment(ref progressValue);
                                    progressHandler.Data.Report(value, progressInfoText);
                                }
                                catch (Exception e)
                                {
                                    _log.Error(e.Message);
                                }
                                
                                semaphore.Release();
                                // Forces a full garbage collection after every frame.
                                GC.Collect();
                            }
                        }));
                    }

                    // When cancelled, this throws OperationCanceledException, which the catch
                    // below logs, so a cancelled series adds no signal. A failure inside a task is
                    // logged in that task and thrown here.
                    Task.WaitAll(taskList.ToArray(), progressHandler.CancelCts.Token);

                    // Reached only when the wait above returns; the whole series becomes one
                    // signal under one parameter name.
                    var dataSet = new ExperimentSignal();
                    dataSet.ParameterName = parameterName;
                    dataSet.Signal = dtsSignal;
                    
                    signalsSets.Add(dataSet);
                }
                else
                {
                    if (progressHandler.CancelCts.IsCancellationRequested)
                    {
                        return null;
                    }
                    
                    var imageData =
                        Hdf5.ReadDatasetImageToArray<T>(fileId, imageTreeName + "/Data", 0);
                    
                    var array = imageData.Item2 as T[,];

                    var signal = GetSignal<T>(array, metaByteArray[0], dataType, dataSize, 0, imageParameters);
                    // On the single-frame path PluginId is set on the signal itself, whereas the
                    // multi-frame path sets it on the series.
                    signal.PluginId = _plugin.Id();
                    
                    if (progressHandler.CancelCts.IsCancellationRequested)
                    {
                        return null;
                    }

                    var dataSet = new ExperimentSignal()
                    {
                        ParameterName = parameterName,
                        Signal = signal
                    };
              
                    signalsSets.Add(dataSet);

                    GC.Collect();
                }
            }
            catch (Exception e)
            {
                // Every error is logged, but only OperationCanceledException is swallowed, leaving
                // the signals list as it stands.
                _log.Error(e.Message);
                _log.Error(e.StackTrace);
                if (e is not OperationCanceledException)
                    throw;
            }
            
            return signalsSets;
        }

        /// <summary>
        /// Flattens a 2D array row by row into raw bytes, each element taking its type's width in
        /// machine byte order through BitConverter. A 2x3 Int16 array gives 12 bytes, and element
        /// [1,0] starts at offset 6.
        /// </summary>
        private byte[] GetImageBytes<T>(T[,] imageArray, int dataSize)
        {
            var rows = imageArray.GetLength(0);
            var columns = imageArray.GetLength(1);
            List<byte> bytes = new List<byte>();

            var t = typeof(T);
            byte[] byteArray = new byte[dataSize];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    // The type is tested per element, and Convert.ChangeType converts each boxed
                    // value to T's own type, so values are not changed.
                    if (t == typeof(Int16))
                    {
                        byteArray = BitConverter.GetBytes((Int16)(Convert.ChangeType(imageArray[i,j], typeof(Int16)) ?? throw new InvalidOperationException("null Int16")));
                    }
                    else if (t == typeof(float))
                    {
                        byteArray = BitConverter.GetBytes((float)(Convert.ChangeType(imageArray[i,j], typeof(float)) ?? throw new InvalidOperationException("null float")));
                    }
                    else if (t == typeof(char))
                    {
                        byteArray = BitConverter.GetBytes((char)(Convert.ChangeType(imageArray[i,j], typeof(char)) ?? throw new InvalidOperationException("null char")));
                    }
                    else if (t == typeof(Int32))
                    {
                        byteArray = BitConverter.GetBytes((Int32)(Convert.ChangeType(imageArray[i,j], typeof(Int32)) ?? throw new InvalidOperationException("null Int32")));
                    }
                    else if (t == typeof(byte))
                    {
                        // A byte needs no conversion, so a one-element array is built directly.
                        byteArray = new byte[]{(byte)(Convert.ChangeType(imageArray[i,j], typeof(byte)) ?? throw new InvalidOperationException("null byte"))};
                    }
                    else if (t == typeof(UInt16))
                    {
                        byteArray = BitConverter.GetBytes((UInt16)(Convert.ChangeType(imageArray[i,j], typeof(UInt16)) ?? throw new InvalidOperationException("null UInt16")));
                    }
                    else if (t == typeof(UInt32))
                    {
                        byteArray = BitConverter.GetBytes((UInt32)(Convert.ChangeType(imageArray[i,j], typeof(UInt32)) ?? throw new InvalidOperationException("null UInt32")));
                    }
                    else if (t == typeof(double))
                    {
                        byteArray = BitConverter.GetBytes((double)(Convert.ChangeType(imageArray[i,j], typeof(double)) ?? throw new InvalidOperationException("null double")));
                    }
                    else if (t == typeof(bool))
                    {
                        // A bool takes one byte: 1 for true, 0 for false.
                        byteArray = BitConverter.GetBytes((bool)(Convert.ChangeType(imageArray[i,j], typeof(bool)) ?? throw new InvalidOperationException("null bool")));
                    }
                    else
                    {
                        var message = "Invalid image data type for emd format";
                        Log.Logger.Error(message);
                        throw new Exception(message);
                    }
                    
                    bytes.AddRange(byteArray);
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Parses a JSON string into an ExpandoObject read through dynamic; the converter also
        /// turns nested objects into ExpandoObjects.
        /// </summary>
        public static dynamic? JsonParse(string s)
        {
            var converter = new ExpandoObjectConverter();
            return JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(s, converter);
        }
    }
}
