/*
 * Saves a project, its script projects and the application state into one HDF5 file, and loads
 * them back. SaveProject moves any earlier output aside under an "-aux" name and writes the
 * /Nexus, /Data, /Scripts and /ApplicationState groups. It then deletes the backup, or on failure
 * removes the new output and restores the backup; LoadProject reads the same layout. The static
 * SaveStrategyData decides whether image bytes sit inside the HDF5 file or in a raw-signals
 * folder. It must be set by SaveProject or ReadProjectMetadata before any image is written or
 * read. Progress goes out through static percentage counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HDF5CSharp;
using HDF5CSharp.DataTypes;
using HDF.PInvoke;
using Newtonsoft.Json;
using Nexus.Core;
using Nexus.Core.AppState;
using Nexus.Core.Data;
using Nexus.Core.Dto;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Data.ApplicationState;
using Nexus.Core.Shared.Enums;
using Nexus.Core.Shared.Exceptions;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.ParserProgress;
using Nexus.Core.SharedFileDriver;
using Nexus.Core.Signals;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Serilog;
using static System.String;
using static System.Text.Encoding;
using static HDF5CSharp.Hdf5Utils;
using static Nexus.Core.Mapper;
using static Nexus.Core.MyHdf5Utils;
using static Nexus.Core.Shared.EnumExtensions;

namespace Nexus.CoreApp;

/// <summary>
/// Apart from CurrentProject, all working state lives in static members: the save strategy, the
/// progress sinks and the counters. That state is shared by every instance and by every save or
/// load call.
/// </summary>
internal class ApplicationDataFileManager
{
    /// <summary>
    /// Running load percentage. ReportProgressReadProjectData adds _prcntStepReadProjectData to it
    /// after each image and reports the rounded value; ReadProjectData resets it to 0 before a
    /// load.
    /// </summary>
    private static float _prcntReadProjectData; // % (from 0 to 100)
    /// <summary>
    /// Amount added per loaded image. ReadProjectData sets it to 100 divided by the image count, so
    /// 4 images give 25 per image.
    /// </summary>
    private static float _prcntStepReadProjectData = 1; // % (from 0 to 100)

    /// <summary>
    /// Running save percentage. It starts at SaveProject's progressPrct and each
    /// ReportProgressSaveProjectFile call raises it.
    /// </summary>
    private static float _prcntSaveProjectFile; // % (from 0 to 100)
    /// <summary>
    /// Amount added per save report. SaveProject sets it to 5 for the metadata step and the final
    /// step. WriteProjectData sets it to each image's share of the range up to 90.
    /// </summary>
    private static float _prcntStepSaveProjectFile = 1; // % (from 0 to 100)

    private static string _savePath = Empty;

    /// <summary>
    /// Custom format used both to write and to ParseExact the DbEntity and ScriptInfo dates. The
    /// writers and readers must keep the same string, or parsing throws FormatException.
    /// </summary>
    private const string _dateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

    /// <summary>
    /// Progress sinks captured from the latest LoadProject and SaveProject calls. While a sink is
    /// null, the matching Report method does nothing.
    /// </summary>
    private static IProgress<ParseJobProgress>? _progressReadProjectData = null;
    private static IProgress<ParseJobProgress>? _progressSaveProjectFile = null;

    public ApplicationDataFileManager(ProjectData currentProject)
    {
        CurrentProject = currentProject;
    }

    /// <summary>
    /// Project supplied at construction. GetTotalCountSignals2Dt counts images from this object,
    /// not from the ProjectData passed to SaveProject.
    /// </summary>
    private ProjectData CurrentProject { get; set; }

    /// <summary>
    /// Strategy of the file being saved or loaded. SaveProject sets it from saveType, and
    /// ReadProjectMetadata sets it from the stored ProjectSaveType. WriteImage, SaveImageFromCache
    /// and ReadImageBytes all branch on it, so it has to be set before any image is handled.
    /// </summary>
    private static ProjectSaveStrategyData SaveStrategyData { get; set; }

    /// <summary>
    /// Rebuilt on each access from AppSettings. Any configured extension other than Isg or
    /// IsgPack throws NotSupportedException as soon as the map is read.
    /// </summary>
    private static Dictionary<ProjectSaveType, NexusProjectExtensions> _projectExtensions => AppSettings.Instance
        .ProjectFileExtensions
        .ToDictionary(x =>
            x.Key switch
            {
                NexusProjectExtensions.Isg => ProjectSaveType.SplitFiles,
                NexusProjectExtensions.IsgPack => ProjectSaveType.AllInOne,
                _ => throw new NotSupportedException()
            },
            x => x.Key);

    /// <summary>
    /// Writes in a fixed order: metadata first, then data, scripts and application state. Metadata
    /// comes first because WriteProjectMetadata reads the SaveStrategyData chosen above. Returns
    /// the strategy so the caller knows where the project went. Any failure during writing becomes
    /// an AppStoreException once the cleanup has run. A saveType with no entry in
    /// _projectExtensions throws KeyNotFoundException from the dictionary lookup.
    /// </summary>
    public async Task<ProjectSaveStrategyData> SaveProject(ProjectData? projectData,
        Nexus.Core.Shared.Data.ApplicationState.ApplicationState? appState,
        List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject>? projectScripts,
        string? saveDirectory, string? fileName, UserInfo? userInfo,
        ProjectSaveType saveType,
        IProgress<ParseJobProgress>? progress = null,
        float progressPrct = 0)
    {
        // The progress sink and the start percentage go into static fields, so the nested writers
        // can report without receiving them as arguments. For example, progressPrct 10 makes the
        // report after the metadata show 15.
        _progressSaveProjectFile = progress;
        _prcntSaveProjectFile = progressPrct;

        // Tracks whether the HDF5 handle still needs closing. The catch and finally blocks check
        // it so they skip a handle that is already closed.
        var fileClosed = true;
        // Set only when an earlier output was renamed to its -aux backup. The catch block restores
        // a backup only when this is true.
        var currentPathExist = false;

        switch (saveType)
        {
            case ProjectSaveType.SplitFiles:
                try
                {
                    // An existing project folder is renamed, not deleted, so a failed save can put
                    // it back. For example, saving "run" into folder D moves D/run to D/run-aux.
                    if (Directory.Exists(Path.Combine(saveDirectory, fileName)))
                    {
                        currentPathExist = true;
                        Directory.Move(Path.Combine(saveDirectory, fileName), Path.Combine(saveDirectory, fileName + "-aux"));
                    }

                    // In split mode the companion file with the Isg extension is backed up
                    // too. currentPathExist is set only when the folder existed, and the restore
                    // step moves back both the folder and the file.
                    if (File.Exists(Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString())))
                    {
                        File.Move(Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString()), Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString() + "-aux"));
                    }
                }
                catch (Exception e)
                {
                    // A failure while moving the old output aside is reported as
                    // AppStoreException, before any HDF5 file is created.
                    var message = "A folder named \"" + fileName + "\" already exists at \"" + saveDirectory + "\" and is currently in use by another process. \r\nPlease close the process using this folder and try again.\r\n";
                    Log.Error(e, message);
                    throw new AppStoreException(message);
                }

                SaveStrategyData = new SplitFilesSaveStrategy(saveDirectory, fileName, _projectExtensions[saveType]);
                // RawSignalsPath must exist before SaveImageFromCache copies image files into it
                // during WriteProjectData.
                Directory.CreateDirectory(((SplitFilesSaveStrategy)SaveStrategyData).RawSignalsPath);
                break;
            case ProjectSaveType.AllInOne:
                // The path is the directory plus fileName plus the configured extension string. An
                // existing file at that path is moved to the same path with -aux appended.
                var filePath = Path.Combine(saveDirectory, fileName + _projectExtensions[saveType].ToDescriptionString());
                try
                {
                    if (File.Exists(filePath))
                    {
                        currentPathExist = true;
                        File.Move(filePath, filePath + "-aux");
                    }
                }
                catch (Exception e)
                {
                    var message = "A file named \"" + fileName + "." + _projectExtensions[saveType].ToDescriptionString() + "\" already exists at \"" + saveDirectory + "\" and is currently in use by another process. \r\nPlease close the process using this file and try again.\r\n";
                    Log.Error(e, message);
                    throw new AppStoreException(message);
                }

                // In this mode the image bytes are written as datasets inside the same HDF5 file
                // by WriteImageInHdf5.
                SaveStrategyData = new AllInOneSaveStrategy(saveDirectory, fileName, _projectExtensions[saveType]);
                break;
            default:
                throw new NotSupportedException();
        }

        // 0 means no file was created. The close checks in catch and finally rely on it.
        long fileId = 0;

        try
        {
            // A return of -1 is treated as failure and sent to the catch block, which removes the
            // new output and restores any backup.
            fileId = Hdf5.CreateFile(SaveStrategyData.GetHdf5File());

            if (fileId == -1)
            {
                throw new Exception("file signal2DtId = -1");
            }

            fileClosed = false;

            // The metadata is written before the first report, so that report adds the fixed step
            // of 5.
            WriteProjectMetadata(projectData, userInfo, fileId);

            _prcntStepSaveProjectFile = 5;
            await ReportProgressSaveProjectFile("Saving metadata ...");

            // WriteProjectData replaces the per-report step with the per-image share before it
            // writes any image.
            await WriteProjectData(projectData, fileId);
            WriteProjectScripts(projectScripts, fileId);

            // This report still uses the per-image step left by WriteProjectData. Example: start
            // at 0, the metadata report gives 5, 17 images at (90-5)/17 = 5 each reach 90, this
            // report reaches 95, and the next one at step 5 reaches 100.
            await ReportProgressSaveProjectFile("Saving application'sig2Dt current state ...");
            WriteAppState(appState, fileId);

            if (progress != null)
            {
                _prcntStepSaveProjectFile = 5;
                await ReportProgressSaveProjectFile("Saving to recent projects ...");
            }

            // On success the data is flushed and the handle closed before returning. The finally
            // block then deletes the -aux backups, which drops the previous project.
            if (fileId != 0)
            {
                Hdf5.Flush(fileId, H5F.scope_t.GLOBAL);
                Hdf5.CloseFile(fileId);
                fileClosed = true;
            }

            return SaveStrategyData;
        }
        catch (Exception e)
        {
            // The partial file is closed before it is removed, so it can be deleted.
            if (fileId != 0 && !fileClosed)
            {
                Hdf5.CloseFile(fileId);
                fileClosed = true;
            }

            // Removes the partly written output. If there was an earlier project, its -aux backup
            // is then moved back under the first name, so the finally block finds no backup left
            // to delete.
            switch (saveType)
            {
                case ProjectSaveType.SplitFiles:
                    Directory.Delete(Path.Combine(saveDirectory, fileName), true);
                    File.Delete(SaveStrategyData.GetHdf5File());

                    if (currentPathExist)
                    {
                        Directory.Move(Path.Combine(saveDirectory, fileName + "-aux"), Path.Combine(saveDirectory, fileName));
                        File.Move(Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString() + "-aux"), Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString()));
                    }

                    break;
                case ProjectSaveType.AllInOne:
                    File.Delete(SaveStrategyData.GetHdf5File());

                    if (currentPathExist)
                    {
                        var filePath = Path.Combine(saveDirectory, fileName + _projectExtensions[saveType].ToDescriptionString());
                        File.Move(filePath + "-aux", filePath);
                    }

                    break;
                default:
                    throw new NotSupportedException();
            }

            // The caught exception is logged with its own message; the caller receives only a
            // general AppStoreException.
            var message = $"AppStore | SaveProject | Something happens wrong, please try again.";
            Log.Error(e, e.Message);
            throw new AppStoreException(message);
        }
        finally
        {
            // The file is closed here only if the try or catch block did not already close it.
            if (fileId != 0 && !fileClosed)
            {
                Hdf5.CloseFile(fileId);
            }

            // Runs after both success and failure and deletes any backup still present. After a
            // successful save this removes the previous project; after a failed save whose restore
            // worked there is nothing left.
            switch (saveType)
            {
                case ProjectSaveType.SplitFiles:
                    string tempDirectory = Path.Combine(saveDirectory, fileName + "-aux");
                    if (Directory.Exists(tempDirectory))
                    {
                        Directory.Delete(tempDirectory, true);
                    }

                    // The backup of the companion file is checked on its own, because it can exist
                    // without a folder backup.
                    if (File.Exists(Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString()) + "-aux"))
                    {
                        File.Delete(Path.Combine(saveDirectory, fileName + NexusProjectExtensions.Isg.ToDescriptionString()) + "-aux");
                    }

                    break;
                case ProjectSaveType.AllInOne:
                    var tempFile = SaveStrategyData.GetHdf5File() + "-aux";
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }

                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Any failure is logged and thrown on to the caller.
    /// </summary>
    public async Task<(ProjectData? CurrentProject,
        Nexus.Core.Shared.Data.ApplicationState.ApplicationState AppState, List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject> ProjectScripts)>
        LoadProject(string projectFilePath, IProgress<ParseJobProgress>? progress,
            IPluginsService pluginService, IParserUIInteraction uii)
    {
        // Reads in this order: free-space check, /Nexus metadata, /Data, application state, then
        // /Scripts. The metadata step sets SaveStrategyData, which image reading needs. The
        // progress sink is stored statically for ReportProgressReadProjectData.
        _progressReadProjectData = progress;

        // -1 marks that no handle was opened; the finally block closes the file only when one was.
        long fileId = -1;

        try
        {
            // Requires free space of 1.7 times the project file size, in the units DiskHelper
            // returns. For example, a 200 MB file needs at least 340 MB free. Otherwise the user
            // is told and the load stops before the file is opened.
            var fileSizeMB = DiskHelper.GetFilesSize(new List<string> { projectFilePath }) * 1.7d;
            var availableSpaceMB = DiskHelper.GetFreeSpace();
            if (fileSizeMB > availableSpaceMB)
            {
                await uii.Info("Warning", "Not enough free space on the disk.", "Ok");
                throw new Exception("Not enough free space on the disk.");
            }

            // The file is opened by handle for dataset reads, and ReadTreeFileStructure reads the
            // group and attribute tree by path. Element names in that tree are full paths such as
            // "/Nexus/Meta", which the lookups below compare against.
            fileId = Hdf5.OpenFile(projectFilePath, true);
            var tree = Hdf5.ReadTreeFileStructure(projectFilePath);
            // First throws when the /Nexus group is missing, and the catch below logs that and
            // throws it on.
            var metadataTree = tree.Children.First(x => x.Name == "/Nexus");

            // Only the presence of the FileVersion attribute is checked; its value is not
            // compared.
            var fileVersion= metadataTree.Attributes.FirstOrDefault(x => x.Name == "FileVersion");

            if (fileVersion == null)
            {
                await uii.Info("Error", "Saved data is an old unsupported format", "Ok");
                throw new Exception("Saved data is an old unsupported format");
            }

            // /Data and later /Scripts are found with First, so a file without either group throws
            // InvalidOperationException and the load fails.
            var dataTree = tree.Children.First(x => x.Name == "/Data");

            var projectData = new ProjectData();

            // Must run before ReadProjectData. It sets SaveStrategyData, which ReadImageBytes uses
            // to decide where the image bytes come from.
            ReadProjectMetadata(projectData, metadataTree, projectFilePath);
            await ReadProjectData(projectData, dataTree, fileId, pluginService);

            // A file without the application state dataset loads with a new default
            // ApplicationState.
            Nexus.Core.Shared.Data.ApplicationState.ApplicationState? applicationState = ReadApplicationState(fileId);

            var scriptTree = tree.Children.First(x => x.Name == "/Scripts");
            var scripts = ReadProjectsScripts(scriptTree, fileId);

            return (projectData, applicationState, scripts);
        }
        catch (Exception e)
        {
            Log.Logger.Error(e, e.Message);

            throw;
        }
        finally
        {
            if (fileId != -1)
            {
                Hdf5.CloseFile(fileId);
            }
        }
    }

    /// <summary>
    /// Each direct child of /Scripts is read as one script project, in tree order. An empty group
    /// gives an empty list.
    /// </summary>
    private List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject> ReadProjectsScripts(Hdf5Element scriptsTree, long fileId)
    {
        List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject> result = new();
        foreach (var element in scriptsTree.Children)
        {
            Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject scriptProject = ReadScriptProject(element, fileId);
            result.Add(scriptProject);
        }

        return result;
    }

    /// <summary>
    /// Children are found by full path, so the chain group must be named exactly the parent path
    /// plus "/Chain". Without that group, Chain keeps whatever the new ScriptProject holds.
    /// </summary>
    private Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject ReadScriptProject(Hdf5Element scriptProjectTree, long fileId)
    {
        Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject scriptProject = new();
        ReadDbEntityProperties(scriptProjectTree, ref scriptProject);

        scriptProject.Name = GetAtributeValue<string>(scriptProjectTree, nameof(scriptProject.Name));
        scriptProject.Description = GetAtributeValue<string>(scriptProjectTree, nameof(scriptProject.Description));

        var chainElement = scriptProjectTree.Children.FirstOrDefault(x => x.Name == scriptProjectTree.Name + "/" + nameof(scriptProject.Chain));
        if (chainElement != null)
        {
            scriptProject.Chain = ReadScriptProjectChain(chainElement, fileId);
        }

        return scriptProject;
    }

    /// <summary>
    /// Reads ScriptOrder from the JSON dataset written by WriteScriptProjectChain, then the Id,
    /// EngineVersion and DefaultEnvironment attributes, then the Scripts-list group.
    /// </summary>
    private Nexus.Core.Scripts.Shared.ScriptDescription.ScriptChain ReadScriptProjectChain(Hdf5Element chainTree, long fileId)
    {
        Nexus.Core.Scripts.Shared.ScriptDescription.ScriptChain chain = new();
        var scriptOrderPath = chainTree.Name + "/" + nameof(chain.ScriptOrder);

        (var loaded, var scriptOrderData) = Hdf5.ReadDataset<byte>(fileId, scriptOrderPath);
        if (loaded)
        {
            // The dataset holds UTF-8 JSON made by Newtonsoft in WriteScriptProjectChain, and the
            // same library reads it back here.
            var scriptOrderArrayString = UTF8.GetString(scriptOrderData as byte[]);
            var scripOrderArray = JsonConvert.DeserializeObject<KeyValue<string, byte>[]>(scriptOrderArrayString);

            // Dictionary.Add throws ArgumentException on a repeated key, so a stored array with a
            // duplicate key fails the load.
            chain.ScriptOrder = new Dictionary<string, byte>();
            foreach (var item in scripOrderArray)
            {
                chain.ScriptOrder.Add(item.Key, item.Value);
            }
        }

        var idString = GetAtributeValue<string>(chainTree, nameof(chain.Id));
        // An empty or missing Id becomes Guid.Empty instead of throwing. Any other text must be a
        // valid GUID, or Guid.Parse throws.
        if (string.IsNullOrEmpty(idString))
        {
            chain.Id = Guid.Empty;
        }
        else
        {
            chain.Id = Guid.Parse(idString);
        }

        // An engine version that is missing or cannot be parsed leaves EngineVersion at its
        // default instead of failing.
        var enumParse = Enum.TryParse(GetAtributeValue<string>(chainTree, nameof(chain.EngineVersion)), out Nexus.Core.Scripts.Shared.enums.PythonEngineVersion enumVal);
        if (enumParse)
        {
            chain.EngineVersion = enumVal;
        }

        chain.DefaultEnvironment = GetAtributeValue<string>(chainTree, nameof(chain.DefaultEnvironment));

        var scriptsElement = chainTree.Children.FirstOrDefault(x => x.Name == chainTree.Name + "/Scripts-list");
        if (scriptsElement != null)
        {
            chain.Scripts = ReadChainScripts(scriptsElement, fileId);
        }

        return chain;
    }

    /// <summary>
    /// Each child of Scripts-list is one script. Info, Config, the signal lists, the user libraries
    /// and the code are each optional, and a part whose group or dataset is missing keeps its
    /// default.
    /// </summary>
    private List<Nexus.Core.Scripts.Shared.ScriptDescription.Script> ReadChainScripts(Hdf5Element scriptsListTree, long fileId)
    {
        List<Nexus.Core.Scripts.Shared.ScriptDescription.Script> result = new();

        foreach (var scriptTree in scriptsListTree.Children)
        {
            Nexus.Core.Scripts.Shared.ScriptDescription.Script script = new();
            ReadDbEntityProperties(scriptTree, ref script);

            var infoTree = scriptTree.Children.FirstOrDefault(x => x.Name == scriptTree.Name + "/" + nameof(script.Info));
            if (infoTree != null)
            {
                script.Info = ReadScriptInfo(infoTree);
            }

            var configTree = scriptTree.Children.FirstOrDefault(x => x.Name == scriptTree.Name + "/" + nameof(script.Config));
            if (configTree != null)
            {
                script.Config = ReadScriptConfig(configTree);
            }

            var inputSignalsTree = scriptTree.Children.FirstOrDefault(x => x.Name == scriptTree.Name + "/" + nameof(script.InputSignals));
            if (inputSignalsTree != null)
            {
                script.InputSignals = ReadScriptInputSignals(inputSignalsTree);
            }

            var outputSignalsTree = scriptTree.Children.FirstOrDefault(x => x.Name == scriptTree.Name + "/" + nameof(script.OutputSignals));
            if (outputSignalsTree != null)
            {
                script.OutputSignals = ReadScriptOutputSignals(outputSignalsTree);
            }

            var userLibrariesTree = scriptTree.Children.FirstOrDefault(x => x.Name == scriptTree.Name + "/User-libraries");
            if (userLibrariesTree != null)
            {
                script.UserLibraries = ReadScriptUserLibraries(userLibrariesTree);
            }

            // The code texts are UTF-8 bytes in datasets under RawCode, as WriteRawCode stores
            // them.
            var userDefinedCodePath = scriptTree.Name + "/RawCode/" + nameof(script.UserDefinedCode);
            (var loadedUserDefinedData, var userDefinedCodeData) = Hdf5.ReadDataset<byte>(fileId, userDefinedCodePath);
            if (loadedUserDefinedData)
            {
                var code = UTF8.GetString(userDefinedCodeData as byte[]);
                script.UserDefinedCode = code;
            }

            var cleanUpCodePath = scriptTree.Name + "/RawCode/" + nameof(script.CleanUpCode);
            (var loadedCleanUpCodeData, var cleanUpCodeData) = Hdf5.ReadDataset<byte>(fileId, cleanUpCodePath);
            if (loadedCleanUpCodeData)
            {
                var code = UTF8.GetString(cleanUpCodeData as byte[]);
                script.CleanUpCode = code;
            }

            result.Add(script);
        }

        return result;
    }

    /// <summary>
    /// Mirrors WriteUserLibraries: one group per include, whose library id text becomes Guid.Empty
    /// when it is empty.
    /// </summary>
    private List<Nexus.Core.Scripts.Shared.ScriptDescription.UserLibraryIncludes> ReadScriptUserLibraries(Hdf5Element userLibrariesTree)
    {
        List<Nexus.Core.Scripts.Shared.ScriptDescription.UserLibraryIncludes> result = new();

        foreach (var userLibraryIncludeTree in userLibrariesTree.Children)
        {
            Nexus.Core.Scripts.Shared.ScriptDescription.UserLibraryIncludes userLibraryInclude = new();

            var idString = GetAtributeValue<string>(userLibraryIncludeTree, nameof(userLibraryInclude.UserLibraryId));
            userLibraryInclude.UserLibraryId = string.IsNullOrEmpty(idString) ? Guid.Empty : Guid.Parse(idString);

            userLibraryInclude.IncludeCode = GetAtributeValue<string>(userLibraryIncludeTree, nameof(userLibraryInclude.IncludeCode));

            result.Add(userLibraryInclude);
        }

        return result;
    }

    /// <summary>
    /// Mirrors WriteScriptInputSignals: one group per signal holding string attributes. An enum
    /// attribute that fails to parse leaves its property at the default.
    /// </summary>
    private List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInputSignalDescription> ReadScriptInputSignals(Hdf5Element signalsTree)
    {
        List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInputSignalDescription> result = new();

        foreach (var signalTree in signalsTree.Children)
        {
            Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInputSignalDescription script = new();

            var idString = GetAtributeValue<string>(signalTree, nameof(script.Id));
            script.Id = string.IsNullOrEmpty(idString) ? Guid.Empty : Guid.Parse(idString);

            script.Name = GetAtributeValue<string>(signalTree, nameof(script.Name));

            var parseEnum1 = Enum.TryParse(GetAtributeValue<string>(signalTree, nameof(script.SignalType)), out Nexus.Core.Signals.Types.SignalType signalType);
            if (parseEnum1)
            {
                script.SignalType = signalType;
            }

            script.Description = GetAtributeValue<string>(signalTree, nameof(script.Description));

            var parseEnum2 = Enum.TryParse(GetAtributeValue<string>(signalTree, nameof(script.SignalSource)), out Nexus.Core.Scripts.Shared.enums.SignalSourceType signalSourceType);
            if (parseEnum2)
            {
                script.SignalSource = signalSourceType;
            }

            var signalSourceIdString = GetAtributeValue<string>(signalTree, nameof(script.SignalSourceId));
            script.SignalSourceId = string.IsNullOrEmpty(idString) ? Guid.Empty : Guid.Parse(signalSourceIdString);

            result.Add(script);
        }

        return result;
    }

    /// <summary>
    /// Mirrors WriteScriptOutputSignals. The id falls back to Guid.Empty when empty, and an
    /// unparsable SignalType keeps the default.
    /// </summary>
    private List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptOutputSignalDescription> ReadScriptOutputSignals(Hdf5Element signalsTree)
    {
        List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptOutputSignalDescription> result = new();

        foreach (var signalTree in signalsTree.Children)
        {
            Nexus.Core.Scripts.Shared.ScriptDescription.ScriptOutputSignalDescription script = new();

            var idString = GetAtributeValue<string>(signalTree, nameof(script.Id));
            script.Id = string.IsNullOrEmpty(idString) ? Guid.Empty : Guid.Parse(idString);

            script.Name = GetAtributeValue<string>(signalTree, nameof(script.Name));
            script.Value = GetAtributeValue<string>(signalTree, nameof(script.Value));

            var parseEnum = Enum.TryParse(GetAtributeValue<string>(signalTree, nameof(script.SignalType)), out Nexus.Core.Signals.Types.SignalType signalType);
            if (parseEnum)
            {
                script.SignalType = signalType;
            }

            script.Description = GetAtributeValue<string>(signalTree, nameof(script.Description));

            result.Add(script);
        }

        return result;
    }

    /// <summary>
    /// Variables is replaced with a new list before the loop, so a Config group with no children
    /// gives an empty list rather than null.
    /// </summary>
    private Nexus.Core.Scripts.Shared.ScriptDescription.ScriptConfig ReadScriptConfig(Hdf5Element configsTree)
    {
        Nexus.Core.Scripts.Shared.ScriptDescription.ScriptConfig scriptConfig = new();

        scriptConfig.Variables = new List<Nexus.Core.Scripts.Shared.ScriptConfigVariable>();
        foreach (var configTree in configsTree.Children)
        {
            Nexus.Core.Scripts.Shared.ScriptConfigVariable configVariable = new();

            var idString = GetAtributeValue<string>(configTree, nameof(configVariable.Id));
            configVariable.Id = string.IsNullOrEmpty(idString) ? Guid.Empty : Guid.Parse(idString);

            configVariable.Variable = GetAtributeValue<string>(configTree, nameof(configVariable.Variable));


            var parseEnum = Enum.TryParse(GetAtributeValue<string>(configTree, nameof(configVariable.VariableType)), out Nexus.Core.Scripts.Shared.enums.ScriptVariableType signalType);
            if (parseEnum)
            {
                configVariable.VariableType = signalType;
            }

            configVariable.Description = GetAtributeValue<string>(configTree, nameof(configVariable.Description));
            configVariable.Value = GetAtributeValue<string>(configTree, nameof(configVariable.Value));

            scriptConfig.Variables.Add(configVariable);
        }

        return scriptConfig;
    }

    /// <summary>
    /// CreatedOn must be present and match _dateTimeFormat, otherwise ParseExact throws and the
    /// whole load fails. The other fields are copied as strings.
    /// </summary>
    private Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInfo ReadScriptInfo(Hdf5Element infoTree)
    {
        Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInfo scriptInfo = new();
        scriptInfo.Title = GetAtributeValue<string>(infoTree, nameof(scriptInfo.Title));
        scriptInfo.Author = GetAtributeValue<string>(infoTree, nameof(scriptInfo.Author));
        var createdTimeString = GetAtributeValue<string>(infoTree, nameof(scriptInfo.CreatedOn));
        scriptInfo.CreatedOn = DateTime.ParseExact(createdTimeString, _dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
        scriptInfo.Description = GetAtributeValue<string>(infoTree, nameof(scriptInfo.Description));
        scriptInfo.Version = GetAtributeValue<string>(infoTree, nameof(scriptInfo.Version));
        scriptInfo.Category = GetAtributeValue<string>(infoTree, nameof(scriptInfo.Category));

        return scriptInfo;
    }

    /// <summary>
    /// Reads the shared DbEntity fields written by WriteDbEntityProperties. Empty Id,
    /// NexusProjectId and CreatedBy become Guid.Empty. Empty ModifiedBy and ModifiedOn become null,
    /// matching the empty strings the writer stores for missing values. CreatedOn has no fallback
    /// and must parse.
    /// </summary>
    private void ReadDbEntityProperties<T>(Hdf5Element tree, ref T dbEntity)
        where T : DbEntity
    {
        var idString = GetAtributeValue<string>(tree, nameof(dbEntity.Id));
        dbEntity.Id = string.IsNullOrEmpty(idString) ? Guid.Empty : Guid.Parse(idString);

        var projectIdString = GetAtributeValue<string>(tree, nameof(DbEntity.NexusProjectId));
        dbEntity.NexusProjectId = string.IsNullOrEmpty(projectIdString) ? Guid.Empty : Guid.Parse(projectIdString);

        var createdByString = GetAtributeValue<string>(tree, nameof(DbEntity.CreatedBy));
        dbEntity.CreatedBy = string.IsNullOrEmpty(createdByString) ? Guid.Empty : Guid.Parse(createdByString);

        var createdOnString = GetAtributeValue<string>(tree, nameof(DbEntity.CreatedOn));
        dbEntity.CreatedOn = DateTime.ParseExact(createdOnString, _dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);

        var modifiedByString = GetAtributeValue<string>(tree, nameof(DbEntity.ModifiedBy));
        if (string.IsNullOrEmpty(modifiedByString))
        {
            dbEntity.ModifiedBy = null;
        }
        else
        {
            dbEntity.ModifiedBy = Guid.Parse(modifiedByString);
        }

        var modifiedOnString = GetAtributeValue<string>(tree, nameof(DbEntity.ModifiedOn));
        if (string.IsNullOrEmpty(modifiedOnString))
        {
            dbEntity.ModifiedOn = null;
        }
        else
        {
            dbEntity.ModifiedOn = DateTime.ParseExact(modifiedOnString, _dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The whole state is stored as one UTF-8 JSON dataset made with System.Text.Json, and
    /// ReadApplicationState reverses it with the same serializer.
    /// </summary>
    private void WriteAppState(
        Nexus.Core.Shared.Data.ApplicationState.ApplicationState? appState,
        long fileId)
    {
        using Hdf5GroupScope appStateGroup = new(fileId, "/ApplicationState");

        var jsonString = System.Text.Json.JsonSerializer.Serialize(appState);
        var arr = UTF8.GetBytes(jsonString);
        Hdf5.WriteDataset(appStateGroup.Id, $"ApplicationStateJson", arr);
    }

    /// <summary>
    /// Writes the root /Nexus group with Id, ApplicationVersion and a FileVersion of "v1", plus a
    /// Meta subgroup with the descriptive fields. ProjectSaveType comes from SaveStrategyData, so
    /// SaveProject must set the strategy first. ReadProjectMetadata later rebuilds the strategy
    /// from this stored integer.
    /// </summary>
    private void WriteProjectMetadata(ProjectData? pd, UserInfo? userInfo, long fileId)
    {
        using Hdf5GroupScope group = new(fileId, "/Nexus");

        Hdf5.WriteAttribute(group.Id, nameof(ProjectData.Meta.Id), pd.Meta.Id.ToString());
        Hdf5.WriteAttribute(group.Id, "ApplicationVersion", pd.Meta.AppVersion);
        Hdf5.WriteAttribute(group.Id, nameof(ProjectData.Meta.FileVersion), nameof(ProjectFileVersion.v1));

        using Hdf5GroupScope metaGroup = new(group.Id, "Meta");
        {
            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.Meta.Name), Normalize(pd.Meta.Name));
            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.Meta.Description), Normalize(pd.Meta.Description));
            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.Meta.CreatedBy), Normalize(pd.Meta.CreatedBy));
            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.Meta.ModifiedBy), Normalize(pd.Meta.ModifiedBy));
            if (userInfo != null)
            {
                // ModifiedById is written only when user info is given; ReadProjectMetadata does
                // not load it.
                Hdf5.WriteAttribute(metaGroup.Id, "ModifiedById", Normalize(userInfo.IdSub.ToString()));
            }

            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.Meta.CreatedOn), pd.Meta.CreatedOn);
            // ModifiedOn records the time of this save, not the value held in the project.
            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.Meta.ModifiedOn), DateTime.Now);

            Hdf5.WriteAttribute(metaGroup.Id, nameof(ProjectData.ProjectSaveType), (int)SaveStrategyData.ProjectType);

            // The file hashes are JSON text from Newtonsoft. ReadProjectMetadata reads them with
            // the same library and turns a null result into an empty list.
            var filesHashes = JsonConvert.SerializeObject(pd.ImportedFilesHashes);
            Hdf5.WriteAttribute(metaGroup.Id, "FilesHashes", filesHashes);
        }
    }

    /// <summary>
    /// Writes each experiment dataset in a thread-pool task, at most two at once through the
    /// semaphore, and waits for all of them. A failure in any task makes Task.WhenAll throw into
    /// SaveProject's catch block.
    /// </summary>
    private async Task WriteProjectData(ProjectData pd, long fileId)
    {
        using Hdf5GroupScope data = new(fileId, "/Data");

        SemaphoreSlim semaphore;
        if (_progressSaveProjectFile != null)
        {
            // Zero images is raised to 1 so the division below is defined. The step spreads what
            // is left up to 90 percent over the images: a start of 5 with 17 images gives 5 per
            // image.
            int totalCount = GetTotalCountSignals2Dt();
            totalCount = totalCount == 0 ? 1 : totalCount;

            _prcntStepSaveProjectFile = (90 - _prcntSaveProjectFile) / ((float)totalCount);
        }

        List<Task> tasks = new();
        // Two permits: each task's WaitAsync holds back further writes until a running one
        // releases. The finally block releases the permit even when a write throws.
        semaphore = new SemaphoreSlim(initialCount: 2, maxCount: 2);

        foreach (var experimentDataSet in pd.Data)
        {
            tasks.Add(Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    await WriteDataset(experimentDataSet, data.Id);
                }
                finally
                {
                    semaphore.Release();
                }
            }));
        }

        await Task.WhenAll(tasks);
    }

    private void WriteProjectScripts(List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject> projectScripts, long fileId)
    {
        using Hdf5GroupScope scriptsGroup = new(fileId, "/Scripts");
        foreach (var project in projectScripts)
        {
            WriteScriptProject(project, scriptsGroup.Id);
        }
    }

    /// <summary>
    /// Each script project gets a group named Script-project-{Id} under /Scripts. It holds the
    /// DbEntity fields, Name, Description and a Chain subgroup.
    /// </summary>
    private void WriteScriptProject(Nexus.Core.Scripts.Shared.ScriptDescription.ScriptProject script, long scriptsGroupId)
    {
        using Hdf5GroupScope scriptElement = new(scriptsGroupId, $"Script-project-{script.Id}");
        WriteDbEntityProperties(script, scriptElement.Id);

        WriteAttribute(scriptElement.Id, nameof(script.Name), NormalizedName(script.Name));
        WriteAttribute(scriptElement.Id, nameof(script.Description), NormalizedName(script.Description));

        WriteScriptProjectChain(script.Chain, scriptElement.Id);
    }

    private void WriteScriptProjectChain(Nexus.Core.Scripts.Shared.ScriptDescription.ScriptChain chain, long scriptGroupId)
    {
        using Hdf5GroupScope chainElement = new(scriptGroupId, "Chain");

        WriteAttribute(chainElement.Id, nameof(chain.Id), NormalizedName(chain.Id.ToString()));
        WriteAttribute(chainElement.Id, nameof(chain.EngineVersion), NormalizedName(chain.EngineVersion.ToString()));
        WriteAttribute(chainElement.Id, nameof(chain.DefaultEnvironment), NormalizedName(chain.DefaultEnvironment));

        // The dictionary is written as an array of KeyValue objects in indented JSON, the form
        // ReadScriptProjectChain deserializes.
        var scriptOrderArray = chain.ScriptOrder.Select(x => new KeyValue<string, byte>(x.Key, x.Value)).ToArray();
        var scriptOrderString = JsonConvert.SerializeObject(scriptOrderArray, Formatting.Indented);
        var scriptOrderData = UTF8.GetBytes(scriptOrderString);
        Hdf5.WriteDataset(chainElement.Id, $"{nameof(chain.ScriptOrder)}", scriptOrderData);

        WriteChainScripts(chain.Scripts, chainElement.Id);
    }

    /// <summary>
    /// Group names include the script Id. The reader finds each script's subgroups by fixed names
    /// such as Info, Config and RawCode, and reads every child of Scripts-list whatever its name.
    /// </summary>
    private void WriteChainScripts(List<Nexus.Core.Scripts.Shared.ScriptDescription.Script> scripts, long chainGroupId)
    {
        using Hdf5GroupScope scriptsElement = new(chainGroupId, $"Scripts-list");

        foreach (var script in scripts)
        {
            using Hdf5GroupScope scriptElement = new(scriptsElement.Id, "Script-" + script.Id.ToString());

            WriteDbEntityProperties(script, scriptElement.Id);
            WriteScriptInfo(script.Info, scriptElement.Id);
            WriteScriptConfig(script.Config, scriptElement.Id);
            WriteScriptInputSignals(script.InputSignals, scriptElement.Id);
            WriteScriptOutputSignals(script.OutputSignals, scriptElement.Id);
            WriteUserLibraries(script.UserLibraries, scriptElement.Id);
            WriteRawCode(script.UserDefinedCode, script.CleanUpCode, scriptElement.Id);
        }
    }

    /// <summary>
    /// Both strings are turned into UTF-8 bytes, so neither may be null: Encoding.GetBytes throws
    /// ArgumentNullException on a null string.
    /// </summary>
    private void WriteRawCode(string userDefinedCode, string cleanUpCode, long scriptGroupId)
    {
        using Hdf5GroupScope rawCodeElement = new(scriptGroupId, "RawCode");

        var userDefinedData = UTF8.GetBytes(userDefinedCode);
        Hdf5.WriteDataset(rawCodeElement.Id, "UserDefinedCode", userDefinedData);

        var cleanUpData = UTF8.GetBytes(cleanUpCode);
        Hdf5.WriteDataset(rawCodeElement.Id, "CleanUpCode", cleanUpData);
    }

    private void WriteUserLibraries(List<Nexus.Core.Scripts.Shared.ScriptDescription.UserLibraryIncludes> userLibraries, long scriptGroupId)
    {
        using Hdf5GroupScope userLibrariesElement = new(scriptGroupId, "User-libraries");
        // The User-libraries group is created before the null check. A null list is therefore
        // stored as an empty group and read back as an empty list.
        if (userLibraries == null)
        {
            return;
        }

        foreach (var userLibrariesInclude in userLibraries)
        {
            using Hdf5GroupScope userLibraryInclude = new(userLibrariesElement.Id, "user-library-" + userLibrariesInclude.UserLibraryId.ToString());

            WriteAttribute(userLibraryInclude.Id, nameof(userLibrariesInclude.UserLibraryId), NormalizedName(userLibrariesInclude.UserLibraryId.ToString()));
            WriteAttribute(userLibraryInclude.Id, nameof(userLibrariesInclude.IncludeCode), NormalizedName(userLibrariesInclude.IncludeCode));
        }
    }

    /// <summary>
    /// The group name matches nameof(InputSignals), which is how ReadChainScripts finds it. Each
    /// signal's group gets the same prefix followed by the signal Id.
    /// </summary>
    private void WriteScriptInputSignals(List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInputSignalDescription> signals, long scriptGroupId)
    {
        var inputSignalsElementName = "InputSignals";

        using Hdf5GroupScope inputSignalsElement = new(scriptGroupId, inputSignalsElementName);

        foreach (var signal in signals)
        {
            using Hdf5GroupScope scriptSignalElement = new(inputSignalsElement.Id, inputSignalsElementName + "-" + signal.Id.ToString());
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Id), NormalizedName(signal.Id.ToString()));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Name), NormalizedName(signal.Name));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.SignalType), NormalizedName(signal.SignalType.ToString()));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Description), NormalizedName(signal.Description));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.SignalSource), NormalizedName(signal.SignalSource.ToString()));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.SignalSourceId), NormalizedName(signal.SignalSourceId.ToString()));
        }
    }

    private void WriteScriptOutputSignals(List<Nexus.Core.Scripts.Shared.ScriptDescription.ScriptOutputSignalDescription> signals, long scriptGroupId)
    {
        var outputSignalsElementName = "OutputSignals";

        using Hdf5GroupScope outputSignalsElement = new(scriptGroupId, outputSignalsElementName);

        foreach (var signal in signals)
        {
            using Hdf5GroupScope scriptSignalElement = new(outputSignalsElement.Id, outputSignalsElementName + "-" + signal.Id.ToString());
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Id), NormalizedName(signal.Id.ToString()));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Name), NormalizedName(signal.Name));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Value), NormalizedName(signal.Value));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.SignalType), NormalizedName(signal.SignalType.ToString()));
            WriteAttribute(scriptSignalElement.Id, nameof(signal.Description), NormalizedName(signal.Description));
        }
    }

    /// <summary>
    /// Each variable becomes a Config-{Id} group of string attributes, and ReadScriptConfig reads
    /// every child whatever its name.
    /// </summary>
    private void WriteScriptConfig(Nexus.Core.Scripts.Shared.ScriptDescription.ScriptConfig config, long scriptGroupId)
    {
        using Hdf5GroupScope configsElement = new(scriptGroupId, "Config");

        foreach (var variable in config.Variables)
        {
            using Hdf5GroupScope configElement = new(configsElement.Id, "Config-" + variable.Id.ToString());

            WriteAttribute(configElement.Id, nameof(variable.Id), NormalizedName(variable.Id.ToString()));
            WriteAttribute(configElement.Id, nameof(variable.Variable), NormalizedName(variable.Variable));
            WriteAttribute(configElement.Id, nameof(variable.VariableType), NormalizedName(variable.VariableType.ToString()));
            WriteAttribute(configElement.Id, nameof(variable.Description), NormalizedName(variable.Description));
            WriteAttribute(configElement.Id, nameof(variable.Value), NormalizedName(variable.Value));
        }
    }


    private void WriteScriptInfo(Nexus.Core.Scripts.Shared.ScriptDescription.ScriptInfo info, long scriptGroupId)
    {
        using Hdf5GroupScope infoElement = new(scriptGroupId, "Info");

        WriteAttribute(infoElement.Id, nameof(info.Title), NormalizedName(info.Title));
        WriteAttribute(infoElement.Id, nameof(info.Author), NormalizedName(info.Author));
        // CreatedOn is stored as text in _dateTimeFormat so ReadScriptInfo can parse it back
        // exactly.
        WriteAttribute(infoElement.Id, nameof(info.CreatedOn), NormalizedName(info.CreatedOn.ToString(_dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture)));
        WriteAttribute(infoElement.Id, nameof(info.Description), NormalizedName(info.Description));
        WriteAttribute(infoElement.Id, nameof(info.Version), NormalizedName(info.Version));
        WriteAttribute(infoElement.Id, nameof(info.Category), NormalizedName(info.Category));
    }

    /// <summary>
    /// Every value is stored as a string. ModifiedBy and ModifiedOn are written as empty strings
    /// when they have no value, and ReadDbEntityProperties turns those back into null.
    /// </summary>
    private void WriteDbEntityProperties(DbEntity dbEntity, long scriptsGroupId)
    {
        WriteAttribute(scriptsGroupId, nameof(dbEntity.Id), NormalizedName(dbEntity.Id.ToString()));
        WriteAttribute(scriptsGroupId, nameof(dbEntity.NexusProjectId), NormalizedName(dbEntity.NexusProjectId.ToString()));
        WriteAttribute(scriptsGroupId, nameof(dbEntity.CreatedBy), NormalizedName(dbEntity.CreatedBy.ToString()));
        WriteAttribute(scriptsGroupId, nameof(dbEntity.CreatedOn), NormalizedName(dbEntity.CreatedOn.ToString(_dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture)));
        WriteAttribute(scriptsGroupId, nameof(dbEntity.ModifiedBy), NormalizedName(dbEntity.ModifiedBy.HasValue ? dbEntity.ModifiedBy.Value.ToString() : ""));
        WriteAttribute(scriptsGroupId, nameof(dbEntity.ModifiedOn), NormalizedName(dbEntity.ModifiedOn.HasValue ? dbEntity.ModifiedOn.Value.ToString(_dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture) : ""));
    }

    /// <summary>
    /// A group named after the dataset Id holds the dataset's properties as attributes, its
    /// Metadata dataset, and one group per signal.
    /// </summary>
    private async Task WriteDataset(ExperimentDataSet experimentDataSet, long dataGroupId)
    {
        using Hdf5GroupScope dataSetGroup = new(dataGroupId, $"{experimentDataSet.Id}");

        WriteDatasetProperties(experimentDataSet, dataSetGroup.Id);
        WriteDatasetMetadata(experimentDataSet, dataSetGroup.Id);
        await WriteDatasetData(experimentDataSet, dataSetGroup.Id);
    }

    private void WriteDatasetProperties(ExperimentDataSet experimentDataSet, long dataSetGroupId)
    {
        WriteAttribute(dataSetGroupId, nameof(experimentDataSet.Id),
            NormalizedName(experimentDataSet.Id.ToString()));

        WriteAttribute(dataSetGroupId, nameof(experimentDataSet.ParserTypeId),
            NormalizedName(experimentDataSet.ParserTypeId.ToString()));

        WriteAttribute(dataSetGroupId, nameof(experimentDataSet.Name),
            NormalizedName(experimentDataSet.Name?.ToString()));

        WriteAttribute(dataSetGroupId, nameof(experimentDataSet.OriginalPath),
            NormalizedName(experimentDataSet.OriginalPath?.ToString()));

        WriteAttribute(dataSetGroupId, nameof(experimentDataSet.Note),
            NormalizedName(experimentDataSet.Note?.ToString()));

        WriteAttribute(dataSetGroupId, nameof(experimentDataSet.Index),
            NormalizedName(experimentDataSet.Index?.ToString()));

        // The group Id and name are written only when a group is set. ReadDataset builds a group
        // from whichever of the two attributes is not empty.
        if (experimentDataSet.Group != null)
        {
            WriteAttribute(dataSetGroupId, $"{nameof(experimentDataSet.Group)}Id",
                NormalizedName(experimentDataSet.Group.Id.ToString()));

            WriteAttribute(dataSetGroupId, $"{nameof(experimentDataSet.Group)}Name",
                NormalizedName(experimentDataSet.Group.Name));
        }
    }

    private void WriteDatasetMetadata(ExperimentDataSet experimentDataSet, long dataSetGroupId)
    {
        // A null Metadata list is replaced on the dataset object itself with a one-entry list. As
        // a result every experiment dataset gets a Metadata dataset, and that entry is loaded back
        // on read.
        if (experimentDataSet.Metadata == null)
        {
            experimentDataSet.Metadata = new List<ExperimentMetaDataParameter>()
            {
                new() { ParameterName = "ParameterName", ParameterType = typeof(string), RefExperimentDataId = Guid.NewGuid(), Value = "Value" }
            };
        }

        // Entries are mapped through ToJson and serialized with System.Text.Json. ReadDataset
        // deserializes them as ExperimentMetaDataParameterDto objects and maps them back through
        // FromJson.
        var jsonString = System.Text.Json.JsonSerializer.Serialize(experimentDataSet.Metadata.Select(x => ToJson(x)).ToList());

        var arr = UTF8.GetBytes(jsonString);
        Hdf5.WriteDataset(dataSetGroupId, $"Metadata", arr);
    }

    /// <summary>
    /// Write Experiment data.
    /// </summary>
    private async Task WriteDatasetData(ExperimentDataSet experimentDataSet, long dataSetGroupId)
    {
        // Signals within one dataset are written one after another; concurrency happens only
        // across datasets.
        foreach (var item in experimentDataSet.Data)
        {
            await WriteData(dataSetGroupId, item);
        }
    }

    /// <summary>
    /// Each signal gets a group named by its Signal Id, with the common attributes and a SignalType
    /// attribute. GetSig2DCount and GetExperimentDataFromHdf5 use that attribute to choose how to
    /// read the signal back.
    /// </summary>
    private async Task WriteData(long datasetGroupId, ExperimentSignal experimentSignal)
    {
        using Hdf5GroupScope experimentSignalGroup = new(datasetGroupId, $"{experimentSignal.Signal.Id.ToString()}");

        WriteAttribute(experimentSignalGroup.Id, nameof(experimentSignal.ParameterName),
            NormalizedName(experimentSignal.ParameterName));

        WriteAttribute(experimentSignalGroup.Id, nameof(experimentSignal.Note), NormalizedName(experimentSignal.Note));

        WriteAttribute(experimentSignalGroup.Id, nameof(ExperimentSignal.UnitOfMeasurement),
            NormalizedName(experimentSignal.UnitOfMeasurement));

        WriteAttribute(experimentSignalGroup.Id, nameof(ExperimentSignal.Index),
            NormalizedName(experimentSignal.Index?.ToString()));

        SignalType dataType = experimentSignal.Signal.TypeName;
        WriteAttribute(experimentSignalGroup.Id, "SignalType", NormalizedName(dataType.ToString()));

        switch (dataType)
        {
            case SignalType.sig2Dt:
                await WriteSignal2Dt(experimentSignal, experimentSignalGroup.Id);
                break;
            case SignalType.sig2Dts:
                await WriteSignal2Dts(experimentSignal, experimentSignalGroup.Id);
                break;
            // Notes, timestamp and 0Dts signals share one JSON writer, and WriteSignal0Dts picks
            // the concrete value type.
            case SignalType.Notes:
            case SignalType.sigTimestamp:
            case SignalType.sig0Dts:
                WriteSignal0Dts(experimentSignal.Signal.Id, experimentSignal, experimentSignalGroup.Id);
                break;
            default:
                Log.Logger.Error("PS: WriteData -> Invalid sig2Dt type");
                throw new Exception("Invalid sig2Dt type");
        }
    }



    /// <summary>
    /// Creates a second group inside the signal group, again named by the signal Id;
    /// ReadSignal0DtsFromHdf5 reads the first child of the signal group for this reason. The
    /// ValueDataType string written for each runtime type is the key the reader matches. If none of
    /// the type checks match, only the empty group is written.
    /// </summary>
    private void WriteSignal0Dts(Guid signalId, ExperimentSignal dataSet, long dsGroupId)
    {
        using Hdf5GroupScope signalGroup = new(dsGroupId, dataSet.Signal.Id.ToString());

        if (dataSet.Signal is SigNotes<string> signalNotes1)
        {
            string dataValueType = "signalNotes";
            List<ISigDt<string>> value = signalNotes1.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }

        if (dataSet.Signal is SigTimestamp<float> signalTimestamp1)
        {
            string dataValueType = "signalTimestamp";
            List<ISigDt<float>> value = signalTimestamp1.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }

        if (dataSet.Signal is Sig0Dts<float?> sig0Dts2)
        {
            string dataValueType = "nullableFloat";
            List<ISigDt<float?>> value = sig0Dts2.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }

        if (dataSet.Signal is Sig0Dts<float> sig0Dts3)
        {
            string dataValueType = "float";
            List<ISigDt<float>> value = sig0Dts3.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }

        if (dataSet.Signal is Sig0Dts<double?> sig0Dts4)
        {
            string dataValueType = "nullableDouble";
            List<ISigDt<double?>> value = sig0Dts4.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }

        if (dataSet.Signal is Sig0Dts<double> sig0Dts5)
        {
            string dataValueType = "double";
            List<ISigDt<double>> value = sig0Dts5.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }

        if (dataSet.Signal is Sig0Dts<string> sig0Dts6)
        {
            string dataValueType = "string";
            List<ISigDt<string>> value = sig0Dts6.Value;
            WriteSignal0DtsOfType(signalGroup.Id, dataValueType, value, dataSet.Signal);
        }
    }

    /// <summary>
    /// Each element is cast to Sig0Dt&lt;T&gt;, so the list must hold only that concrete type or
    /// InvalidCastException is thrown. The values are stored as one UTF-8 JSON dataset named
    /// SignalValue.
    /// </summary>
    private static void WriteSignal0DtsOfType<T>(long signalGroupId, string valueType, List<ISigDt<T>> value, IGenericSignal signal)
    {
        List<Sig0Dt<T>> sig0Dts = value.Select(x => (Sig0Dt<T>)x).ToList();
        WriteAttribute(signalGroupId, "ValueDataType", NormalizedName(valueType));
        WriteAttribute(signalGroupId, "PluginId", NormalizedName(signal.PluginId.ToString()));

        var jsonString = System.Text.Json.JsonSerializer.Serialize(sig0Dts);
        var data = UTF8.GetBytes(jsonString);
        Hdf5.WriteDataset(signalGroupId, $"SignalValue", data);
    }

    /// <summary>
    /// For a single image, the signal Id serves both as the name of the image group and as the id
    /// passed on to WriteImage.
    /// </summary>
    private async Task WriteSignal2Dt(ExperimentSignal dataSet, long experimentSignalGroupId)
    {
        Sig2Dt<Generic2DImage> signal2Dt = (Sig2Dt<Generic2DImage>)dataSet.Signal;
        await WriteSignal2DtGeneric(signal2Dt.Id, signal2Dt.Id, experimentSignalGroupId, signal2Dt.Time, signal2Dt.Value, dataSet.Signal);
    }

    /// <summary>
    /// Each frame gets its own group under the signal group, named by the frame's image Id, and
    /// progress is reported once per frame.
    /// </summary>
    private async Task WriteSignal2Dts(ExperimentSignal experimentSignal, long experimentSignalGroupId)
    {
        Sig2Dts<Generic2DImage> sig2Dts = (Sig2Dts<Generic2DImage>)experimentSignal.Signal;
        List<ISigDt<Generic2DImage>> value = sig2Dts.Value;
        foreach (ISigDt<Generic2DImage> image in value)
        {
            await WriteSignal2DtGeneric(sig2Dts.Id, image.Value.Id, experimentSignalGroupId, image.Time, image.Value,
                experimentSignal.Signal);
        }
    }

    /// <summary>
    /// Writes one image group: the time as Unix milliseconds, the image properties as string
    /// attributes, then the bytes according to the current strategy. new DateTimeOffset(dt) applies
    /// the local offset to Local or Unspecified times and zero to Utc times. ReadGenericImage
    /// rebuilds the same instant as a Utc DateTime; for example, 1970-01-01 00:00:01 Utc is stored
    /// as 1000.
    /// </summary>
    private async Task WriteSignal2DtGeneric(Guid experimentSignalId, Guid signal2DtId, long experimentSignalGroupId, DateTime dt,
        Signal2DType signal2d, IGenericSignal signal)
    {
        Generic2DImage signal2DImage = (Generic2DImage)signal2d;
        using Hdf5GroupScope genericImageGroup = new(experimentSignalGroupId, $"{signal2DtId}");

        var unixTime = new DateTimeOffset(dt).ToUnixTimeMilliseconds();

        WriteAttribute(genericImageGroup.Id, nameof(signal.PluginId), NormalizedName(signal.PluginId.ToString()));
        WriteAttribute(genericImageGroup.Id, "Time", NormalizedName(unixTime.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(DbEntity.Id), NormalizedName(signal2DImage.Id.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.Name), NormalizedName(signal2DImage.Name));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.DataType), NormalizedName(signal2DImage.DataType.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.XDimension), NormalizedName(signal2DImage.XDimension.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.YDimension), NormalizedName(signal2DImage.YDimension.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.PixelSizeX), NormalizedName(signal2DImage.PixelSizeX.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.PixelSizeY), NormalizedName(signal2DImage.PixelSizeY.ToString()));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.PixelSizeUnitX), NormalizedName(signal2DImage.PixelSizeUnitX));
        WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.PixelSizeUnitY), NormalizedName(signal2DImage.PixelSizeUnitY));

        // ExtendedData is written only when present. On read it is restored only when a signal
        // processor is available.
        if (signal2DImage.ExtendedData != null)
        {
            WriteAttribute(genericImageGroup.Id, nameof(signal2DImage.ExtendedData), NormalizedName(signal2DImage.ExtendedData.Serialize()));
        }

        WriteImage(experimentSignalId, signal2DImage, genericImageGroup.Id, signal2DtId);
        await ReportProgressSaveProjectFile("Saving signals2Dt of type \"2Dt\" and \"2Dts\"");
    }

    /// <summary>
    /// SplitFiles copies the cached image file into the raw-signals folder; AllInOne stores the
    /// bytes as a dataset in the image group.
    /// </summary>
    private void WriteImage(Guid experimentSignalId, Generic2DImage genericImage, long genericImageGroupId, Guid signal2DtId)
    {
        switch (SaveStrategyData.ProjectType)
        {
            case ProjectSaveType.SplitFiles:
                SaveImageFromCache(experimentSignalId, genericImage);
                break;
            case ProjectSaveType.AllInOne:
                WriteImageInHdf5(experimentSignalId, genericImage, genericImageGroupId, signal2DtId);
                break;
            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The image file must already exist at CacheName. It is copied under its own file name into
    /// RawSignalsPath, where ReadImageBytesFromRawSignalsDirectory later finds it by that name.
    /// File.Copy does not overwrite, so a target name that already exists throws IOException.
    /// </summary>
    private void SaveImageFromCache(Guid signal2DtId, Generic2DImage genericImage)
    {
        string imageName = genericImage.CacheName;
        if (File.Exists(imageName))
        {
            string rawSignalPath = Path.Combine(((SplitFilesSaveStrategy)SaveStrategyData).RawSignalsPath, Path.GetFileName(imageName));
            File.Copy(imageName, rawSignalPath);
        }

        else
        {
            throw new Exception("Image file not found in cache: " + imageName);
        }
    }

    /// <summary>
    /// The dataset name includes the image id, but the reader ignores the name and takes the first
    /// child of the image group.
    /// </summary>
    private void WriteImageInHdf5(Guid signalId, Generic2DImage genericImage, long signalGroupId, Guid id)
    {
        //Write Image Bytes
        var genericImageBytesName = $"{nameof(genericImage.ImageBytes)}-{id}";

        Hdf5.WriteDataset(signalGroupId, genericImageBytesName, genericImage.ImageBytes);
    }

    /// <summary>
    /// Reads the raw UTF-8 bytes with the same System.Text.Json serializer that WriteAppState used.
    /// </summary>
    private Nexus.Core.Shared.Data.ApplicationState.ApplicationState? ReadApplicationState(long fileId)
    {
        (var loaded, var jsonData) = Hdf5.ReadDataset<byte>(fileId, $"/ApplicationState/ApplicationStateJson");
        if (loaded)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Nexus.Core.Shared.Data.ApplicationState.ApplicationState>(jsonData as byte[]);
        }

        return new Nexus.Core.Shared.Data.ApplicationState.ApplicationState();
    }

    /// <summary>
    /// Id and ApplicationVersion are read from the /Nexus attributes and the rest from /Nexus/Meta.
    /// A missing Id gets a new GUID. CreatedOn and ModifiedOn are read as long tick counts through
    /// new DateTime(long).
    /// </summary>
    private void ReadProjectMetadata(ProjectData? result, Hdf5Element metadataTree, string projectFilePath)
    {
        var tree = metadataTree.Children.First(x => x.Name == "/Nexus/Meta");

        result.Meta.Id = GetAtributeValue<string>(metadataTree, nameof(result.Meta.Id)) == null ? Guid.NewGuid() : Guid.Parse(GetAtributeValue<string>(metadataTree, nameof(result.Meta.Id)));
        result.Meta.Name = GetAtributeValue<string>(tree, nameof(result.Meta.Name));
        result.Meta.Description = GetAtributeValue<string>(tree, nameof(result.Meta.Description));
        result.Meta.CreatedBy = GetAtributeValue<string>(tree, nameof(result.Meta.CreatedBy));
        result.Meta.ModifiedBy = GetAtributeValue<string>(tree, nameof(result.Meta.ModifiedBy));
        result.Meta.CreatedOn = new DateTime(GetAtributeValue<long>(tree, nameof(result.Meta.CreatedOn)));
        result.Meta.ModifiedOn = new DateTime(GetAtributeValue<long>(tree, nameof(result.Meta.ModifiedOn)));
        result.Meta.AppVersion = GetAtributeValue<string>(metadataTree, "ApplicationVersion");
        string filesHashes = GetAtributeValue<string>(tree, "FilesHashes");
        result.ImportedFilesHashes = JsonConvert.DeserializeObject<List<DatasetHash>>(filesHashes) ?? new List<DatasetHash>();

        // The stored integer picks the strategy, which is rebuilt from the opened file's directory
        // and its name without extension. For example, opening dir/run.ext gives directory dir and
        // name run. A value not defined in ProjectSaveType throws AppStoreException.
        var savedProjectType = GetAtributeValue<int>(tree, nameof(ProjectData.ProjectSaveType));
        if (Enum.IsDefined(typeof(ProjectSaveType), savedProjectType))
        {
            var projectSaveType = (ProjectSaveType)savedProjectType;
            switch (projectSaveType)
            {
                case ProjectSaveType.SplitFiles:
                    SaveStrategyData = new SplitFilesSaveStrategy(Path.GetDirectoryName(projectFilePath),
                        Path.GetFileNameWithoutExtension(projectFilePath), NexusProjectExtensions.Isg);
                    break;
                case ProjectSaveType.AllInOne:
                    SaveStrategyData = new AllInOneSaveStrategy(Path.GetDirectoryName(projectFilePath),
                        Path.GetFileNameWithoutExtension(projectFilePath), NexusProjectExtensions.IsgPack);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        else
        {
            throw new AppStoreException($"Can not find SavedProjectType with value \"{savedProjectType}\"");
        }
    }

    /// <summary>
    /// Sets up load progress from the image count, then reads each dataset group in tree order and
    /// appends it to result.Data. Each dataset's signals are read concurrently inside ReadDataset.
    /// </summary>
    private async Task ReadProjectData(ProjectData? result, Hdf5Element dataTree, long fileId, IPluginsService? pluginService)
    {
        int totalImagesCount = GetSig2DCount(dataTree);
        _prcntReadProjectData = 0;
        // For example, 4 images give a step of 25, so the report after the fourth image shows 100.
        _prcntStepReadProjectData = 100.0f / totalImagesCount;

        SemaphoreSlim semaphore = new(initialCount: 2, maxCount: 2);

        foreach (var children in dataTree.Children)
        {
            await semaphore.WaitAsync();
            ExperimentDataSet experimentDataSet = await ReadDataset(children, fileId, pluginService);
            result.Data.Add(experimentDataSet);
            semaphore.Release();
        }
    }

    /// <summary>
    /// Counts images to size the progress step: a signal group with a SignalType attribute adds 1
    /// for sig2Dt, or its child count (one group per frame) for sig2Dts. Children without the
    /// attribute, such as the Metadata dataset, are skipped, and other signal types add nothing. A
    /// SignalType that cannot be parsed throws.
    /// </summary>
    private static int GetSig2DCount(Hdf5Element dataTree)
    {
        int count = 0;
        foreach (Hdf5Element children in dataTree.Children)
        {
            foreach (Hdf5Element child in children.Children)
            {
                if (child.Attributes.FirstOrDefault(x => x.Name == "SignalType") != null)
                {
                    bool enumParse =
                        Enum.TryParse(
                            GetAtributeValue<string>(child, "SignalType"),
                            out SignalType signalType);

                    if (!enumParse)
                    {
                        var msg = "PS: ReadProjectData -> Invalid sig2Dt type when reading sig2Dt type file from hdf5 format";
                        Log.Logger.Error(msg);
                        throw new Exception(msg);
                    }

                    switch (signalType)
                    {
                        case SignalType.sig2Dt:
                            count++;
                            break;
                        case SignalType.sig2Dts:
                            count += child.Children.Count;
                            break;
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Builds the dataset from its attributes, loads Metadata, then reads every other child as a
    /// signal. The plugin processor for ParserTypeId is looked up once and passed down for
    /// ExtendedData. ParserTypeId and Id must be valid GUID text, or the Guid constructor throws.
    /// </summary>
    private async Task<ExperimentDataSet> ReadDataset(Hdf5Element childrenTree, long fileId, IPluginsService? pluginService)
    {
        Guid parserId = new Guid(GetAtributeValue<string>(childrenTree, "ParserTypeId"));
        var signalProcessor = pluginService?.PluginProcessor(parserId);

        ExperimentDataSet result = new ExperimentDataSet(parserId);

        result.Id = new Guid(GetAtributeValue<string>(childrenTree, "Id"));
        result.Name = GetAtributeValue<string>(childrenTree, "Name");
        result.OriginalPath = GetAtributeValue<string>(childrenTree, "OriginalPath");
        result.Note = GetAtributeValue<string>(childrenTree, "Note");

        var index = GetAtributeValue<string>(childrenTree, "Index");
        // An Index that is missing or is not an integer becomes null.
        result.Index = int.TryParse(index, out int indexVal) ? indexVal : null;

        var groupName = GetAtributeValue<string>(childrenTree, "GroupName");
        var groupId = GetAtributeValue<string>(childrenTree, "GroupId");

        // Three cases: both values present, only the id, or only the name. When both are empty, no
        // group is assigned.
        if (!string.IsNullOrEmpty(groupName) && !string.IsNullOrEmpty(groupId))
        {
            result.Group = new ExperimentGroup
            {
                Name = groupName,
                Id = Guid.Parse(groupId)
            };
        }
        else if (string.IsNullOrEmpty(groupName) && !string.IsNullOrEmpty(groupId))
        {
            result.Group = new ExperimentGroup
            {
                Id = Guid.Parse(groupId),
            };
        }
        else if (!string.IsNullOrEmpty(groupName) && string.IsNullOrEmpty(groupId))
        {
            result.Group = new ExperimentGroup
            {
                Name = groupName
            };
        }

        (var loaded, var metadataData) = Hdf5.ReadDataset<byte>(fileId, $"{childrenTree.Name}/Metadata");
        if (loaded)
        {
            var metadataString = System.Text.Json.JsonSerializer.Deserialize<List<ExperimentMetaDataParameterDto>>(UTF8.GetString(metadataData as byte[]));
            result.Metadata = metadataString.Select(x => FromJson(x)).ToList();
        }

        result.Data = new List<ExperimentSignal>();

        // Metadata is a dataset, not a signal group, so it is left out before the signals are
        // read.
        List<string> ignoredChildrens = new()
        {
            $"{childrenTree.Name}/Metadata"
        };

        var validChildrens = childrenTree.Children.Where(x => !ignoredChildrens.Contains(x.Name));

        // Up to two signals are read at once. The results are added in the order the tasks were
        // created, which keeps tree order whatever order they finish in.
        List<Task<ExperimentSignal>> tasks = new();
        var semaphore = new SemaphoreSlim(initialCount: 2, maxCount: 2);
        foreach (var childTree in validChildrens)
        {
            tasks.Add(Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    var experimentSignal = await GetExperimentDataFromHdf5(childrenTree, fileId, childTree, signalProcessor);

                    return experimentSignal;
                }
                finally
                {
                    semaphore.Release();
                }
            }));
        }

       // Task.WhenAll rethrows a failure from any signal task, so one unreadable signal fails the
       // whole dataset and the load.
       await Task.WhenAll(tasks);

        foreach (Task<ExperimentSignal> task in tasks)
        {
            result.Data.Add(task.Result);
        }

        return result;
    }

    /// <summary>
    /// Copies the common signal attributes, then dispatches on the SignalType attribute to the
    /// reader for that type. A SignalType that is missing or not handled throws.
    /// </summary>
    private async Task<ExperimentSignal> GetExperimentDataFromHdf5(Hdf5Element dataTree, long fileId, Hdf5Element childTree, ISignalProcessor? signalProcessor)
    {
        ExperimentSignal experimentData = new ExperimentSignal();

        bool enumParse =
            Enum.TryParse(GetAtributeValue<string>(childTree, "SignalType"), out SignalType signalType);

        if (!enumParse)
        {
            Log.Logger.Error("PS: GetExperimentDataFromHdf5 -> Invalid sig2Dt type when reading dm3/dm4 file from hdf5 format");
            throw new Exception("Invalid sig2Dt type when reading dm3/dm4 file from hdf5 format");
        }

        experimentData.ParameterName = GetAtributeValue<string>(childTree, nameof(ExperimentSignal.ParameterName));
        experimentData.Note = GetAtributeValue<string>(childTree, nameof(ExperimentSignal.Note));
        experimentData.UnitOfMeasurement = GetAtributeValue<string>(childTree, nameof(ExperimentSignal.UnitOfMeasurement));

        var index = GetAtributeValue<string>(childTree, nameof(ExperimentSignal.Index));
        experimentData.Index = int.TryParse(index, out int indexVal) ? indexVal : null;

        switch (signalType)
        {
            case SignalType.sig2Dt:
                Sig2Dt<Generic2DImage> signal2D = await ReadSignal2DtFromHdf5(fileId, childTree, signalProcessor);
                experimentData.Signal = signal2D;
                break;
            case SignalType.sig2Dts:
                Sig2Dts<Generic2DImage> signals2Dts = await ReadSignal2DtsFromHdf5(fileId, childTree, signalProcessor);
                experimentData.Signal = signals2Dts;
                break;
            case SignalType.Notes:
            case SignalType.sigTimestamp:
            case SignalType.sig0Dts:
                experimentData.Signal = ReadSignal0DtsFromHdf5(fileId, childTree);
                break;
            default:
                Log.Logger.Error("PS: GetExperimentDataFromHdf5 -> Invalid sig2Dt name");
                throw new Exception("Invalid sig2Dt name");
        }

        return experimentData;
    }

    /// <summary>
    /// The value lives in the first child group, created by WriteSignal0Dts. Its ValueDataType
    /// picks the generic type, and its PluginId must be a valid GUID.
    /// </summary>
    private IGenericSignal ReadSignal0DtsFromHdf5(long fileId, Hdf5Element groupTree)
    {
        Guid signalId = GetSignalId(groupTree);
        Hdf5Element dataTree = groupTree.Children.First();

        var dataTypeName = GetAtributeValue<string>(dataTree, "ValueDataType");
        var pluginId = GetAtributeValue<string>(dataTree, "PluginId");

        // These strings must match exactly the ValueDataType strings written by WriteSignal0Dts.
        if (dataTypeName == "signalTimestamp")
        {
            return new SigTimestamp<float>()
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<float>(fileId, dataTree)
            };
        }

        if (dataTypeName == "signalNotes")
        {
            return new SigNotes<string>()
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<string>(fileId, dataTree)
            };
        }

        if (dataTypeName == "nullableFloat")
        {
            return new Sig0Dts<float?>
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<float?>(fileId, dataTree)
            };
        }

        if (dataTypeName == "float")
        {
            return new Sig0Dts<float>
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<float>(fileId, dataTree)
            };
        }

        if (dataTypeName == "nullableDouble")
        {
            return new Sig0Dts<double?>
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<double?>(fileId, dataTree)
            };
        }

        if (dataTypeName == "double")
        {
            return new Sig0Dts<double>
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<double>(fileId, dataTree)
            };
        }

        if (dataTypeName == "string")
        {
            return new Sig0Dts<string>
            {
                Id = signalId,
                PluginId = Guid.Parse(pluginId),
                Value = ReadSignalValueOfType<string>(fileId, dataTree)
            };
        }

        Log.Logger.Error("Type is not yet implemented at read impulse sig2Dt of " + Type.GetType(dataTypeName).Name);
        throw new Exception("Type is not yet implemented at read impulse sig2Dt of " + Type.GetType(dataTypeName).Name);
    }

    /// <summary>
    /// SignalValue holds UTF-8 JSON of Sig0Dt&lt;T&gt; items, and each item is returned through the
    /// ISigDt&lt;T&gt; interface. A missing dataset throws.
    /// </summary>
    private static List<ISigDt<T>> ReadSignalValueOfType<T>(long fileId, Hdf5Element childTree)
    {
        (var loaded, var jsonData) = Hdf5.ReadDataset<byte>(fileId, $"{childTree.Name}/SignalValue");
        if (loaded)
        {
            var signalValue =
                System.Text.Json.JsonSerializer.Deserialize<List<Sig0Dt<T>>>(UTF8.GetString(jsonData as byte[]));

            return signalValue.Select(x => (ISigDt<T>)x).ToList();
        }

        Log.Logger.Error("PS: ReadSignalValueOfType -> Can not read impulse sig2Dt value");
        throw new Exception("Can not read impulse sig2Dt value");
    }

    /// <summary>
    /// The first child is the image group. The signal Id comes from the group name through
    /// GetSignalId, and the image and time from ReadGenericImage.
    /// </summary>
    private async Task<Sig2Dt<Generic2DImage>> ReadSignal2DtFromHdf5(long fileId, Hdf5Element childTree, ISignalProcessor? signalProcessor)
    {
        var item = childTree.Children.First();
        Sig2Dt<Generic2DImage> signal = new Sig2Dt<Generic2DImage>();

        signal.Id = GetSignalId(childTree);
        signal.PluginId = Guid.Parse(GetAtributeValue<string>(item, "PluginId"));
        (DateTime time, Generic2DImage gi) = ReadGenericImage(fileId, item, signal.Id, signalProcessor);

        await ReportProgressReadProjectData("Loading signals2Dt of types \"2Dt\" and \"2Dts\" ...");

        signal.Value = gi;
        signal.Time = time;

        return signal;
    }

    /// <summary>
    /// Reads each frame group in a thread-pool task, up to five at once, and adds the results in
    /// child order. The signal's PluginId is taken from the first frame.
    /// </summary>
    private async Task<Sig2Dts<Generic2DImage>> ReadSignal2DtsFromHdf5(long fileId, Hdf5Element childTree, ISignalProcessor? signalProcessor)
    {
        var groupElement = childTree.Children.First();

        Sig2Dts<Generic2DImage> signal2Dts = new();
        signal2Dts.Id = GetSignalId(childTree);
        signal2Dts.Value = new();

        List<Task<Sig2Dt<Generic2DImage>>> tasks = new();
        SemaphoreSlim semaphore = new(initialCount: 5, maxCount: 5);
        foreach (var child in childTree.Children)
        {
            var task = Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    Sig2Dt<Generic2DImage> result = await ReadSignal2DtsValue(fileId, child, signal2Dts.Id, signalProcessor);

                    return result;
                }
                finally
                {
                    semaphore.Release();
                }
            });

            tasks.Add(task);
        }

        await Task.WhenAll(tasks);

        foreach (var item in tasks)
        {
            signal2Dts.Value.Add(item.Result);
        }


        signal2Dts.PluginId = tasks.FirstOrDefault().Result.PluginId;

        return signal2Dts;
    }

    private static async Task<Sig2Dt<Generic2DImage>> ReadSignal2DtsValue(long fileId, Hdf5Element child, Guid sig2DtsId, ISignalProcessor? signalProcessor)
    {
        (DateTime time, Generic2DImage gi) = ReadGenericImage(fileId, child, sig2DtsId, signalProcessor);
        Guid pluginId = Guid.Parse(GetAtributeValue<string>(child, "PluginId"));

        Sig2Dt<Generic2DImage> result = new Sig2Dt<Generic2DImage>() { PluginId = pluginId, Time = time, Value = gi };

        await ReportProgressReadProjectData("Loading signals2Dt of types \"2Dt\" and \"2Dts\" ...");

        return result;
    }

    /// <summary>
    /// The Id is the last path segment of the group name: parent "/Data/A" and child "/Data/A/B"
    /// give B, which must be GUID text. If that yields Guid.Empty, the last segment of the first
    /// child's name is used instead.
    /// </summary>
    private static Guid GetSignalId(Hdf5Element childTree)
    {
        var signalId = new Guid(childTree.Name.Replace(childTree.Parent.Name + "/", ""));
        if (signalId == Guid.Empty)
        {
            signalId = new Guid(childTree.Children.First().Name.Replace(childTree.Name + "/", ""));
        }

        return signalId;
    }

    /// <summary>
    /// Time is parsed as Unix milliseconds and turned into a Utc DateTime. A missing DataType
    /// attribute means the file uses an older layout, which throws. Numeric attributes are stored
    /// as text and converted back here.
    /// </summary>
    private static (DateTime time, Generic2DImage gi) ReadGenericImage(long fileId, Hdf5Element groupElement, Guid signal2DId, ISignalProcessor? sigProcessor)
    {
        var unixTimestamp = GetAtributeValue<string>(groupElement, "Time");
        if (!long.TryParse(unixTimestamp, out var unixTime))
        {
            Log.Logger.Error("Invalid time format for reading sig2Dt 2Dts from Hdf5");
            throw new Exception("Invalid time format for reading sig2Dt 2Dts from Hdf5");
        }

        var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTime);

        Generic2DImage gi = new Generic2DImage(Guid.Parse(GetAtributeValue<string>(groupElement, "Id")));

        if (groupElement.Attributes.FirstOrDefault(x => x.Name == "DataType") == null)
        {
            throw new Exception("The project file you are trying to open was saved in an older format that is no longer supported. Unfortunately, this file cannot be updated or used with the current version. We apologize for the inconvenience.");
        }
        gi.DataType = System.Convert.ToUInt32(GetAtributeValue<string>(groupElement, nameof(Generic2DImage.DataType)));
        gi.Name = GetAtributeValue<string>(groupElement, nameof(Generic2DImage.Name));
        gi.XDimension = System.Convert.ToUInt64(GetAtributeValue<string>(groupElement, nameof(Generic2DImage.XDimension)));
        gi.YDimension = System.Convert.ToUInt64(GetAtributeValue<string>(groupElement, nameof(Generic2DImage.YDimension)));
        gi.PixelSizeX = GetAtributeValue<string>(groupElement, nameof(Generic2DImage.PixelSizeX)).ToDouble();
        gi.PixelSizeY = GetAtributeValue<string>(groupElement, nameof(Generic2DImage.PixelSizeY)).ToDouble();
        gi.PixelSizeUnitX = GetAtributeValue<string>(groupElement, nameof(Generic2DImage.PixelSizeUnitX));
        gi.PixelSizeUnitY = GetAtributeValue<string>(groupElement, nameof(Generic2DImage.PixelSizeUnitY));

        // The plugin creates the ExtendedData instance, which is then filled from the stored text.
        // Without a processor, ExtendedData stays unset.
        if (sigProcessor != null)
        {
            gi.ExtendedData = sigProcessor.ExtendedDataActivator();
            gi.ExtendedData.DeSerialize(GetAtributeValue<string>(groupElement, nameof(Generic2DImage.ExtendedData)));
        }

        ReadImageBytes(fileId, groupElement, signal2DId, gi);

        return (dateTime, gi);
    }

    private static void ReadImageBytes(long fileId, Hdf5Element groupElement, Guid signal2DId, Generic2DImage genericImage)
    {
        switch (SaveStrategyData.ProjectType)
        {
            case ProjectSaveType.SplitFiles:
                genericImage.ImageBytes = ReadImageBytesFromRawSignalsDirectory(signal2DId, genericImage);
                break;
            case ProjectSaveType.AllInOne:
                genericImage.ImageBytes = ReadImageBytesFromHdf5(fileId, groupElement, genericImage);
                break;
            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Looks the file up inside RawSignalsPath by the file-name part of CacheName, the same name
    /// SaveImageFromCache copied it to. A missing file throws AppStoreException.
    /// </summary>
    private static byte[] ReadImageBytesFromRawSignalsDirectory(Guid signal2DId, Generic2DImage genericImage)
    {
        string cachedName = Path.GetFileName(genericImage.CacheName);
        string rawSignalPath = Path.Combine(((SplitFilesSaveStrategy)SaveStrategyData).RawSignalsPath, cachedName);
        if (File.Exists(rawSignalPath))
        {
            return DotNetFileDriver.FileToReference(rawSignalPath);
        }

        throw new AppStoreException($"The signal with sig2Dt ID \"{signal2DId}\" and genericImage ID \"{genericImage.Id}\" could not be found. Please contact the support team.");
    }

    /// <summary>
    /// Takes the first child of the image group, which is the ImageBytes dataset written by
    /// WriteImageInHdf5.
    /// </summary>
    private static byte[] ReadImageBytesFromHdf5(long fileId, Hdf5Element groupElement, Generic2DImage genericImage)
    {
        var imageElement = groupElement.Children.First();
        var data = GetImage<byte>(fileId, genericImage, imageElement, sizeof(byte));

        return (byte[])data;
    }

    /// <summary>
    /// For T of byte the loaded data is a byte array and is returned as read. A failed read or a
    /// null result throws.
    /// </summary>
    private static byte[] GetImage<T>(long fileId, Generic2DImage genericImage, Hdf5Element signalTree, int dataSize)
    {
        (var loaded, var data) = Hdf5.ReadDataset<T>(fileId, $"{signalTree.Name}");
        if (loaded && data != null)
        {
            return data as byte[];
        }

        Log.Logger.Error("PS: GetImage -> Can not read ImageBytes");
        throw new Exception("Can not read ImageBytes");
    }

    /// <summary>
    /// Adds one step to the running percentage and reports the rounded value. Math.Round rounds
    /// halves to even, so 12.5 reports 12. Convert.ToByte needs the rounded value to stay within 0
    /// to 255, or it throws OverflowException.
    /// </summary>
    private static async Task ReportProgressReadProjectData(string? infoText = null)
    {
        if (_progressReadProjectData != null)
        {
            _prcntReadProjectData += _prcntStepReadProjectData;

            _progressReadProjectData.Report(new ParseJobProgress()
            {
                Progresses = new List<ParserProgress>()
                {
                    new()
                    {
                        Info = infoText ?? "",
                        PercentageStep = System.Convert.ToByte(Math.Round(_prcntReadProjectData))
                    }
                }
            });

            // Awaiting an empty thread-pool task gives each caller an asynchronous await point
            // after the report.
            await Task.Run(() => { });
        }
    }

    /// <summary>
    /// Same scheme as the load reporter, on the save counters. The dataset writers call it from up
    /// to two tasks at once.
    /// </summary>
    private static async Task ReportProgressSaveProjectFile(string? infoText = null)
    {
        if (_progressSaveProjectFile != null)
        {
            _prcntSaveProjectFile += _prcntStepSaveProjectFile;

            _progressSaveProjectFile.Report(new ParseJobProgress()
            {
                Progresses = new List<ParserProgress>()
                {
                    new()
                    {
                        Info = infoText ?? "",
                        PercentageStep = System.Convert.ToByte(Math.Round(_prcntSaveProjectFile))
                    }
                }
            });

            await Task.Run(() => { });
        }
    }

    /// <summary>
    /// Counts images in CurrentProject: one per sig2Dt signal plus every frame of each sig2Dts
    /// signal. For example, two sig2Dt signals and one sig2Dts with 15 frames give 17.
    /// </summary>
    private int GetTotalCountSignals2Dt()
    {
        //Signal2Dt
        int totalSignal2DtCount = CurrentProject.Data
            .SelectMany(x => x.Data)
            .Count(x =>
                x.Signal.TypeName == SignalType.sig2Dt);

        //Signal2Dts
        int totalSignal2DtsCount = CurrentProject.Data
            .SelectMany(x => x.Data)
            .Where(x =>
                x.Signal.TypeName == SignalType.sig2Dts)
            .Select(x => x.Signal as Sig2Dts<Generic2DImage>)
            .Sum(x => x.Value.Count);

        return totalSignal2DtCount + totalSignal2DtsCount;
    }

    /// <summary>
    /// Pair type that makes ScriptOrder serialize as an array of objects with Key and Value
    /// properties. Newtonsoft reads those objects back through the public constructor, whose
    /// parameter names match the properties.
    /// </summary>
    private class KeyValue<T, U>
    {
        public KeyValue(T key, U value)
        {
            Key = key;
            Value = value;
        }

        public T Key { get; set; }

        public U Value { get; set; }
    }
}
