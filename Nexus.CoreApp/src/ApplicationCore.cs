/*
 * Keeps one open project in CurrentProject and applies every operation on it: importing data files
 * and saving or loading project files go through the plugin service and
 * ApplicationDataFileManager, while normalizing pixel scales, grouping single images into
 * sequences and removing datasets, signals or frames are done here on the project's Data lists.
 * Changes to that data are announced through OnDataChanged as lists of per-signal Created, Updated
 * or Deleted entries, and most of them also call ChangeData on the project. Saving a project adds
 * or refreshes its entry in a JSON recent-projects file in the user's profile folder. That file is
 * read on every lookup, and on every write it is decrypted, rewritten whole and encrypted again.
 */
using HDF5CSharp;
using Nexus.Core;
using Nexus.Core.AppState;
using Nexus.Core.Scripts.Engines;
using Nexus.Core.Scripts.Shared.ScriptDescription;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Data.ApplicationState;
using Nexus.Core.Shared.Exceptions;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.ParserProgress;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Nexus.CoreApp.Data;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Nexus.CoreApp
{
    /// <summary>
    /// Entry point for project-level operations; all project state lives in CurrentProject, so
    /// callers must reload or close through this class for listeners to be told.
    /// </summary>
    public class ApplicationCore
    {
        /// <summary>
        /// Set once by the constructor; data-file imports, parser name lookups and extension
        /// queries are passed to it, and LoadProjectFile hands it to the data manager.
        /// </summary>
        private readonly IPluginsService _pluginService;
        private readonly IScriptEngine _scriptService;

        /// <summary>
        /// Raised only through RaiseDataChanged; the list can be empty, for example when
        /// CloseProject runs on a project with no signals or To2Dts finds only single-frame groups.
        /// </summary>
        public event EventHandler<List<SignalChangedDto>> OnDataChanged;

        /// <summary>
        /// File name only; each reader and writer joins it to the user's profile folder.
        /// </summary>
        private static readonly string _recentProjectFiles = "nexus.usr";

        public IScriptEngine SciptEngine { get => _scriptService; }
        /// <summary>
        /// Replaced wholesale by LoadProjectFile and CloseProject, while the other methods change
        /// its Data and ImportedFilesHashes in place.
        /// </summary>
        public ProjectData CurrentProject { get; set; } = new ProjectData();

        public ApplicationCore(IPluginsService parserService)
        {
            _pluginService = parserService;
        }

        public IPluginsService GetPluginsService()
        {
            return _pluginService;
        }

        public Dictionary<string, string> GetAvailableExtensions()
        {
            return _pluginService.GetAvailableExtensions();
        }

        /// <summary>
        /// The hash list is read from CurrentProject at call time, so it belongs to whichever
        /// project is open when the import starts.
        /// </summary>
        public void LoadDataFile(IEnumerable<string> selectedFiles, IParserUIInteraction uii, IJobProgressService jobProgressService, IState state, Action afterLoadAction = null)
        {
            _pluginService.LoadDataFiles(selectedFiles, CurrentProject.ImportedFilesHashes, uii, jobProgressService, state, afterLoadAction);
        }
        public string GetParserNameById(Guid id)
        {
            return _pluginService.GetParserNameById(id);
        }
        /// <summary>
        /// Saves given data.
        /// </summary>
        /// <param name="projectData"></param>
        /// <param name="appState"></param>
        /// <param name="projectScripts"></param>
        /// <param name="userInfo"></param>
        /// <param name="saveType"></param>
        /// <param name="progress"></param>
        /// <param name="progressPrct"></param>
        /// <returns>True when the project has been saved</returns>
        public async Task<bool> SaveProjectFile(ProjectData projectData, ApplicationState appState, List<ScriptProject> projectScripts, UserInfo userInfo,  ProjectSaveType saveType, IProgress<ParseJobProgress> progress, float progressPrct)
        {
            // Both checks run before ModifiedOn is stamped, so a rejected save leaves the metadata
            // as it was; the error is logged and then thrown.
            if (string.IsNullOrEmpty(projectData.Meta.Directory))
            {
                var msg = $"Project folder not defined";
                Log.Error(msg);
                throw new Exception(msg);
            }

            if (string.IsNullOrEmpty(projectData.Meta.Name))
            {
                var msg = $"Project name not defined";
                Log.Error(msg);
                throw new Exception(msg);
            }

            // Stamped with local time before SaveProject receives projectData, and the same value
            // becomes LastChange of the recent-projects entry.
            projectData.Meta.ModifiedOn = DateTime.Now;
            // The manager is built around CurrentProject while projectData is what gets saved; the
            // two need not be the same instance.
            var dataMngr = new ApplicationDataFileManager(CurrentProject);
            var strategyData = await dataMngr.SaveProject(projectData, appState, projectScripts, projectData.Meta.Directory, projectData.Meta.Name, userInfo, saveType, progress, progressPrct);
            
            string owner = string.Empty;
            // ModifiedBy is used whenever it is non-null and non-empty, so a whitespace-only value
            // also passes; otherwise CreatedBy is tested the same way; otherwise the owner is
            // null.
            if (!string.IsNullOrEmpty(projectData.Meta.ModifiedBy) || !string.IsNullOrWhiteSpace(projectData.Meta.ModifiedBy))
            {
                owner = projectData.Meta.ModifiedBy;
            }
            else if (!string.IsNullOrEmpty(projectData.Meta.CreatedBy) || !string.IsNullOrWhiteSpace(projectData.Meta.CreatedBy))
            {
                owner = projectData.Meta.CreatedBy;
            }
            else
            {
                owner = null;
            }

            // SaveToRecentProjects matches entries by Name, so saving under an existing name
            // replaces that entry; File is the HDF5 path reported by the save result.
            SaveToRecentProjects(new RecentProjectMetadata()
            {
                Name = projectData.Meta.Name,
                File = strategyData.GetHdf5File(),
                LastChange = projectData.Meta.ModifiedOn,
                Owner = owner,
                Tags = "-"
            }) ;
            // Failures surface as exceptions, so a completed call always yields true.
            return true;
        }
        /// <summary>
        /// Directory and Name are overwritten from the path actually opened, e.g. "/data/alpha.nx"
        /// gives Directory "/data" and Name "alpha".
        /// </summary>
        public async Task<(ApplicationState state, List<ScriptProject> scripts)> LoadProjectFile(string projectFilePath, IProgress<ParseJobProgress> progress, IParserUIInteraction uii)
        {
            var dataMngr = new ApplicationDataFileManager(CurrentProject);
            var (pData, appState, projectScripts) = await dataMngr.LoadProject(projectFilePath, progress, _pluginService, uii);
            CurrentProject = pData;
            CurrentProject.Meta.Directory = Path.GetDirectoryName(projectFilePath);
            CurrentProject.Meta.Name = Path.GetFileNameWithoutExtension(projectFilePath);
            // Every signal of every loaded dataset is reported as Created so listeners can build
            // their views; ChangeData(false) follows, whereas edits elsewhere pass true.
            var changedSignalIds = CurrentProject.Data.SelectMany(x => x.Data)
                .Select(exData =>
                {
                    return new SignalChangedDto()
                    {
                        Id = exData.Signal.Id,
                        ActionType = ActionOnDataChangedType.Created,
                        InternalType = exData.Signal.TypeName
                    };
                }).ToList();

            RaiseDataChanged(changedSignalIds);
            CurrentProject.ChangeData(false);
            // Requests a full collection after the previous project object has been dropped.
            GC.Collect();

            return (appState, projectScripts);
        }
        /// <summary>
        /// Entries are dropped by exact, case-sensitive comparison of File; when no recent-projects
        /// file exists, the result is a file holding an empty JSON array.
        /// </summary>
        public void RemoveFromRecentProjects(string filePath)
        {
            var existingProjects = LoadRecentProjects();
            var projects = new List<RecentProjectMetadata>();
            foreach (var project in existingProjects)
            {
                if(project.File != filePath)
                {
                    projects.Add(project);
                }
            }

            string json = JsonConvert.SerializeObject(projects);

            string file = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _recentProjectFiles);
            // Decrypt before writing and Encrypt after are best-effort: a failure, for example
            // where the file system does not support encryption, is logged and the write still
            // happens.
            if (File.Exists(file))
            {
                try
                {
                    File.Decrypt(file);
                }
                catch (Exception ex)
                {
                    Log.Error($"error decrypt file {_recentProjectFiles}. {ex.Message}");
                }
            }

            // Replaces the whole file with the JSON text followed by a line break.
            File.WriteAllLines(file, new string[] { json });

            try
            {
                File.Encrypt(file);
            }
            catch (Exception ex)
            {
                Log.Error($"error encrypt file {_recentProjectFiles}. {ex.Message}");
            }
        }
        /// <summary>
        /// Rereads the file on each call, so ValidPath reflects whether each project file exists
        /// right now.
        /// </summary>
        public List<RecentProjectMetadata> GetRecentProjects()
        {
            return LoadRecentProjects();
        }
        /// <summary>
        /// Public so other components can report their own changes; nothing happens when there are
        /// no subscribers.
        /// </summary>
        public void RaiseDataChanged(List<SignalChangedDto> changedSignals)
        {
            OnDataChanged?.Invoke(this, changedSignals);
        }
        /// <summary>
        /// Deleted entries are built from the old project before it is replaced, and the event
        /// fires after the swap, so handlers already see an empty CurrentProject.
        /// </summary>
        public void CloseProject()
        {
            var changedSignalIds = CurrentProject.Data.SelectMany(x => x.Data)
                .Select(exData =>
                {
                    return new SignalChangedDto()
                    {
                        Id = exData.Signal.Id,
                        ActionType = ActionOnDataChangedType.Deleted,
                        InternalType = exData.Signal.TypeName
                    };
                }).ToList();

            CurrentProject = new ProjectData();
            RaiseDataChanged(changedSignalIds);
            return;
        }
        /// <summary>
        /// The id is tried both as a dataset id and as the id of a signal inside a dataset; only
        /// when exactly one lookup matches is anything changed, and an id matching both returns
        /// false.
        /// </summary>
        public bool NormalizeScale(Guid id)
        {
            var normalizedExpData = new List<SignalChangedDto>();
            var singleExpData = CurrentProject.Data.FirstOrDefault(x => x.Id == id);
            var complexExpData = CurrentProject.Data.FirstOrDefault(x => x.Data.Any(y => y.Signal.Id == id));
            if (singleExpData == null && complexExpData == null)
            {
                return false;
            }
            if (singleExpData == null && complexExpData != null)
            {
                // The signal must be an image sequence; NormalizeScaleByExperimentDataId casts it
                // and throws otherwise.
                NormalizeScaleByExperimentDataId(id);
                normalizedExpData.Add(new SignalChangedDto()
                {
                    Id = id,
                    InternalType = SignalType.sig2Dts,
                    ActionType = ActionOnDataChangedType.Updated,
                });
                RaiseDataChanged(normalizedExpData);
                CurrentProject.ChangeData(true);
                return true;
            }
            else if (singleExpData != null && complexExpData == null)
            {
                // Dataset branch: every signal in the dataset is normalized and reported, so each
                // one must be an image sequence.
                foreach (var exData in singleExpData.Data)
                {
                    NormalizeScaleByExperimentDataId(exData.Signal.Id);
                    normalizedExpData.Add(new SignalChangedDto()
                    {
                        Id = exData.Signal.Id,
                        InternalType = exData.Signal.TypeName,
                        ActionType = ActionOnDataChangedType.Updated,
                    });
                }

                RaiseDataChanged(normalizedExpData);
                CurrentProject.ChangeData(true);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Regroups a dataset of single images into image sequences; DatasetNotFoundException is
        /// thrown when the id is not a dataset of the current project.
        /// </summary>
        public void To2Dts(Guid datasetId)
        {
            var dataset = CurrentProject.Data.FirstOrDefault(x => x.Id == datasetId);
            if (dataset == null)
            {
                var msg = $"Dataset with given id \"{datasetId}\" was not found in the current project";
                Log.Error(msg);
                throw new DatasetNotFoundException(msg);
            }
            // Grouping runs before Clear, so an InvalidDatasetException or a plugin-mismatch
            // exception leaves the dataset untouched.
            var (signalChangedIds, experimentSignalData) = TransformSignalGroupsIntoExperimentData(GetSignalsGroups(dataset));
            dataset.Data.Clear();
            dataset.Data.AddRange(experimentSignalData);
            CurrentProject.ChangeData(true);
            RaiseDataChanged(signalChangedIds);
        }
        
        /// <summary>
        /// Accumulator for one group: a new ExperimentSignal wrapping an empty Sig2Dts with a
        /// freshly generated Id, plus the frame times it already holds.
        /// </summary>
        class SignalGroupDto
        {
            public SignalGroupDto()
            {
                Signal = new ExperimentSignal();
                Signal.Signal = new Sig2Dts<Generic2DImage>();
                Signal.Signal.Id = Guid.NewGuid();
                ((Sig2Dts<Generic2DImage>)Signal.Signal).Value = new List<ISigDt<Generic2DImage>>();
                // Lets GetSignalsGroups keep two frames with the same Time out of one group.
                SignalTimes = new HashSet<DateTime>();
            }
            public ExperimentSignal Signal { get; set; }
            public HashSet<DateTime> SignalTimes { get; set; }
        }
        /// <summary>
        /// A single-frame group is unwrapped into a new Sig2Dts that reuses the frame's own Id and
        /// PluginId, and no change entry is emitted for it; a larger group is kept with its
        /// generated Id. E.g. groups of 1 and 3 frames give 3 Deleted entries and 1 Created entry.
        /// </summary>
        private static (List<SignalChangedDto> signalChangedIds, List<ExperimentSignal> experimentsSignalGroups) TransformSignalGroupsIntoExperimentData(List<SignalGroupDto>signalsGroups)
        {
            var signalChangedIds = new List<SignalChangedDto>();
            var experimentSignalData = new List<ExperimentSignal>();
            foreach (var signalGroup in signalsGroups)
            {
                if (((Sig2Dts<Generic2DImage>)signalGroup.Signal.Signal).Value.Count == 1)
                {
                    // Groups hold only frames added by GetSignalsGroups, all of which are Sig2Dt.
                    var sign2dt = ((Sig2Dts<Generic2DImage>)signalGroup.Signal.Signal).Value.First() as Sig2Dt<Generic2DImage>;
                    var expData = new ExperimentSignal();
                    var sig2Dts = new Sig2Dts<Generic2DImage>()
                    {
                        Id = sign2dt.Id,
                        PluginId = sign2dt.PluginId,
                        Value = new List<ISigDt<Generic2DImage>> { sign2dt },
                    };
                    expData.Signal = sig2Dts;
                    expData.Index = signalGroup.Signal.Index;
                    expData.ParameterName = signalGroup.Signal.ParameterName;

                    experimentSignalData.Add(expData);
                }
                else if (((Sig2Dts<Generic2DImage>)signalGroup.Signal.Signal).Value.Count > 1)
                {
                    // In a multi-frame group, each frame is reported with Deleted because it
                    // stops being a top-level signal. The new sequence is then reported as Created.
                    foreach (var v in ((Sig2Dts<Generic2DImage>)signalGroup.Signal.Signal).Value)
                    {
                        signalChangedIds.Add(new SignalChangedDto()
                        {
                            ActionType = ActionOnDataChangedType.Deleted,
                            InternalType = v.TypeName,
                            Id = v.Id
                        });
                    }
                    experimentSignalData.Add(signalGroup.Signal);
                    signalChangedIds.Add(new SignalChangedDto()
                    {
                        ActionType = ActionOnDataChangedType.Created,
                        InternalType = signalGroup.Signal.Signal.TypeName,
                        Id = signalGroup.Signal.Signal.Id
                    });
                }
            }
            return (signalChangedIds, experimentSignalData);
        }
        /// <summary>
        /// First-fit grouping: each frame joins the first group lacking its Time, otherwise it
        /// opens a new group. For frame times t1, t1, t2, t2 in that order, group 0 gets frames 1
        /// and 3 and group 1 gets frames 2 and 4. Within a group, frames keep the dataset order.
        /// </summary>
        private static List<SignalGroupDto> GetSignalsGroups(ExperimentDataSet dataset)
        {
            var signalGroups = new List<SignalGroupDto>();
            // Checked before any grouping; the Cast below relies on every TypeName being sig2Dt.
            if (dataset.Data.Any(x => x.Signal.TypeName != SignalType.sig2Dt))
            {
                throw new InvalidDatasetException("Not all signals in the dataset are images");
            }
            foreach (var sign2dt in dataset.Data.Select(x => x.Signal).Cast<Sig2Dt<Generic2DImage>>())
            {
                bool wasAdded = false;
                foreach (var current in signalGroups)
                {
                    if (!current.SignalTimes.Contains(sign2dt.Time))
                    {
                        current.SignalTimes.Add(sign2dt.Time);
                        ((Sig2Dts<Generic2DImage>)current.Signal.Signal).Value.Add(sign2dt);
                        wasAdded = true;
                        break;
                    }
                }
                if (!wasAdded)
                {
                    var newSigGroup = new SignalGroupDto();
                    newSigGroup.Signal.Index = signalGroups.Count;
                    // The new group takes its PluginId from the frame that opens it.
                    if (newSigGroup.Signal.Signal.PluginId == Guid.Empty)
                    {
                        newSigGroup.Signal.Signal.PluginId = sign2dt.PluginId;
                    }
                    else if (sign2dt.PluginId != newSigGroup.Signal.Signal.PluginId)
                    {
                        throw new Exception("Invalid data, frames have different sources.");
                    }
                    // Zero-based group number, the same as Index: the third group of dataset
                    // "Scan" is named "Scan (2)".
                    newSigGroup.Signal.ParameterName = $"{dataset.Name} ({signalGroups.Count})";
                    ((Sig2Dts<Generic2DImage>)newSigGroup.Signal.Signal).Value.Add(sign2dt);
                    newSigGroup.SignalTimes.Add(sign2dt.Time);
                    wasAdded = true;
                    signalGroups.Add(newSigGroup);
                }
            }
            return signalGroups;
        }
        /// <summary>
        /// Tries the id as a dataset, then as a signal, then as a frame, stopping at the first
        /// attempt that reports entries; the event and ChangeData(true) happen only if something
        /// was reported.
        /// </summary>
        public bool RemoveItemById(Guid itemId)
        {
            var removedItems = new List<SignalChangedDto>();
            var removedSignals = TryRemoveDatasetById(itemId);
            removedItems.AddRange(removedSignals); //try to remove as dataset
            if (removedItems.Count == 0)
            {
                removedItems.AddRange(TryRemoveSignalById(itemId)); //try to remove as signal
            }
            if (removedItems.Count == 0)
            {
                removedItems.AddRange(TryRemove2DtsFrameById(itemId)); //try to remove as frame
            }
            if (removedItems.Count != 0)
            {
                // Only the first hash whose DatasetId equals the id is removed.
                var hashToDelete = CurrentProject.ImportedFilesHashes.FirstOrDefault(x => x.DatasetId == itemId);
                if (hashToDelete != null)
                {
                    CurrentProject.ImportedFilesHashes.Remove(hashToDelete);
                }

                // E.g. removing a dataset holding signals A and B also drops every hash whose
                // DatasetId is A or B; the list is replaced by a filtered copy.
                if (removedSignals.Any()) // if removed dataset -> remove corresponding imported signals hashes (by dataset id <-> signal id)
                {
                    var ids = removedSignals.Select(x => x.Id).ToList();
                    CurrentProject.ImportedFilesHashes = CurrentProject.ImportedFilesHashes.Where(x => !ids.Contains(x.DatasetId)).ToList();
                }
                RaiseDataChanged(removedItems);
                CurrentProject.ChangeData(true);
            }
            return removedItems.Count != 0;
        }

        private float ReportProgress(IProgress<ParseJobProgress> progress, float prcnt, float prcntStep, string infoText = null)
        {
            prcnt += prcntStep;
            progress.Report(new ParseJobProgress()
            {
                Progresses = new List<ParserProgress>()
                {
                    new ParserProgress() {Info = infoText ?? "", PercentageStep =  Convert.ToByte(Math.Round(prcnt))}
                }
            });
            return prcnt;
        }
        /// <summary>
        /// Sorts the frames by Time and stores the sorted list back, then fills in pixel sizes,
        /// treating exactly 1 as unset. X and Y are handled independently, and the unit travels
        /// with its size. Leading unset frames take the first set value; later ones take the latest
        /// set value before them. E.g. X sizes 1, 0.5, 1, 0.2, 1 become 0.5, 0.5, 0.5, 0.2, 0.2.
        /// </summary>
        private void NormalizeScaleByExperimentDataId(Guid experimentDataId)
        {
            // First throws when no signal has this id, and the cast throws when the signal is not
            // an image sequence.
            var sig2dt = (Sig2Dts<Generic2DImage>)CurrentProject.Data.SelectMany(x => x.Data).Where(x => x.Signal.Id == experimentDataId).First().Signal;
            var sigImgDts = sig2dt.Value.OrderBy(x => x.Time).ToList();
            sig2dt.Value = sigImgDts;

            // These throw InvalidOperationException when every frame has a pixel size of 1 on that
            // axis.
            var fstWithPixX = sig2dt.Value.First(x => x.Value.PixelSizeX != 1);
            var fstWithPixY = sig2dt.Value.First(x => x.Value.PixelSizeY != 1);
            double pixX = fstWithPixX.Value.PixelSizeX;
            string pixUnitX = fstWithPixX.Value.PixelSizeUnitX;
            double pixY = fstWithPixY.Value.PixelSizeY;
            string pixUnitY = fstWithPixY.Value.PixelSizeUnitY;
            foreach (var sigImgDt in sig2dt.Value)
            {
                if (sigImgDt.Value.PixelSizeX != 1)
                {
                    pixX = sigImgDt.Value.PixelSizeX;
                    pixUnitX = sigImgDt.Value.PixelSizeUnitX;
                }
                else
                {
                    sigImgDt.Value.PixelSizeX = pixX;
                    sigImgDt.Value.PixelSizeUnitX = pixUnitX;
                }
                if (sigImgDt.Value.PixelSizeY != 1)
                {
                    pixY = sigImgDt.Value.PixelSizeY;
                    pixUnitY = sigImgDt.Value.PixelSizeUnitY;
                }
                else
                {
                    sigImgDt.Value.PixelSizeY = pixY;
                    sigImgDt.Value.PixelSizeUnitY = pixUnitY;
                }
            }
        }
        /// <summary>
        /// Searching continues after a hit, so an image found in several sequences is removed from
        /// each of them, with one Updated entry per sequence.
        /// </summary>
        private List<SignalChangedDto> TryRemove2DtsFrameById(Guid signal2DtId)
        {
            bool wasDeleted = false;
            var removedItems = new List<SignalChangedDto>();
            foreach (var dataset in CurrentProject.Data)
            {
                foreach (var sigDataset in dataset.Data)
                {
                    // The as-cast yields null for signals that are not image sequences, and those
                    // are skipped.
                    var sig2Dts = (Sig2Dts<Generic2DImage>)(sigDataset.Signal as Sig2Dts<Generic2DImage>);
                    if (sig2Dts != null)
                    {
                        // This matches on the image's own Id (x.Value.Id). It reports the
                        // containing sequence as Updated, not as a removal.
                        if (sig2Dts.Value.Any(x => x.Value.Id == signal2DtId))
                        {
                            var sign2dt = sig2Dts.Value.First(x => x.Value.Id == signal2DtId);
                            removedItems.Add(new SignalChangedDto()
                            {
                                Id = sig2Dts.Id,
                                InternalType = SignalType.sig2Dts,
                                ActionType = ActionOnDataChangedType.Updated,
                            });
                            wasDeleted = sig2Dts.Value.Remove(sign2dt);
                        }
                    }
                }
            }
            if (wasDeleted)
            {
                return removedItems;
            }
            return new List<SignalChangedDto>();
        }
        /// <summary>
        /// Every dataset is checked, and within each, the first signal with the id is removed.
        /// </summary>
        private List<SignalChangedDto> TryRemoveSignalById(Guid signalId)
        {
            var removedItems = new List<SignalChangedDto>();
            bool wasDeleted = false;
            foreach (var dataset in CurrentProject.Data)
            {
                if (dataset.Data.Any(x => x.Signal.Id == signalId))
                {
                    var exSignal = dataset.Data.FirstOrDefault(x => x.Signal.Id == signalId);
                    // The removal is reported with the Deleted action, the same as for
                    // datasets and closed projects.
                    removedItems.Add(new SignalChangedDto()
                    {
                        Id = signalId,
                        InternalType = exSignal.Signal.TypeName,
                        ActionType = ActionOnDataChangedType.Deleted,
                    });
                    wasDeleted = dataset.Data.Remove(exSignal);
                }
            }
            if (wasDeleted)
            {
                return removedItems;
            }
            return new List<SignalChangedDto>();
        }
        /// <summary>
        /// Entries are built from the dataset's signals before the dataset is removed from the
        /// project.
        /// </summary>
        private List<SignalChangedDto> TryRemoveDatasetById(Guid datasetId)
        {
            bool wasDeleted = false;
            var removedItems = new List<SignalChangedDto>();
            if (CurrentProject.Data.Any(x => x.Id == datasetId))
            {
                var dataset = CurrentProject.Data.First(x => x.Id == datasetId);
                removedItems.AddRange(dataset.Data.Select(x => new SignalChangedDto()
                {
                    Id = x.Signal.Id,
                    InternalType = x.Signal.TypeName,
                    ActionType = ActionOnDataChangedType.Deleted,
                }).ToList());
                wasDeleted = CurrentProject.Data.Remove(dataset);
            }
            if (wasDeleted)
            {
                return removedItems;
            }
            return new List<SignalChangedDto>();
        }
        /// <summary>
        /// A missing or unreadable file yields an empty list with the error logged; a decryption
        /// failure is only logged, and reading is still attempted.
        /// </summary>
        private List<RecentProjectMetadata> LoadRecentProjects()
        {
            string file = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _recentProjectFiles);
            if (File.Exists(file))
            {
                try
                {
                    File.Decrypt(file);
                }
                catch (Exception ex)
                {
                    Log.Error($"{_recentProjectFiles} cannot be decrypted.{ex.Message}");
                }
                try
                {
                    var recentProjects = JsonConvert.DeserializeObject<List<RecentProjectMetadata>>(File.ReadAllText(file));
                    foreach (var m in recentProjects)
                    {
                        // ValidPath is recomputed on each load from whether the stored project
                        // file currently exists.
                        m.ValidPath = File.Exists(m.File);
                    }
                    return recentProjects ?? new List<RecentProjectMetadata>();
                }
                catch (Exception ex)
                {
                    Log.Error($"{_recentProjectFiles} cannot be read.{ex.Message}");
                }
            }

            return new List<RecentProjectMetadata>();
        }
        /// <summary>
        /// Entries are keyed by Name: a project saved under a name already listed replaces that
        /// entry in place, even from another folder, while a new name is appended at the end.
        /// </summary>
        private void SaveToRecentProjects(RecentProjectMetadata meta)
        {
            var recentProjects = LoadRecentProjects();
            if (recentProjects.Any(x => x.Name == meta.Name))
            {
                int ind = recentProjects.FindIndex(x => x.Name == meta.Name);
                if (ind > -1)
                {
                    // The replaced entry keeps its position in the list.
                    recentProjects[ind] = meta;
                }
            }
            else
            {
                recentProjects.Add(meta);
            }

            string json = JsonConvert.SerializeObject(recentProjects);

            string file = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _recentProjectFiles);
            if (File.Exists(file))
            {
                try
                {
                    File.Decrypt(file);
                }
                catch (Exception ex)
                {
                    Log.Error($"error decrypt file {_recentProjectFiles}. {ex.Message}");
                }
            }

            File.WriteAllLines(file, new string[] { json });

            try
            {
                File.Encrypt(file);
            }
            catch (Exception ex)
            {
                Log.Error($"error encrypt file {_recentProjectFiles}. {ex.Message}");
            }

        }
    }
}
