/*
 * Describes where a project is saved: a directory plus an HDF5 file name with the project
 * extension appended, with one subclass per ProjectSaveType. The split-files variant also derives
 * a folder for raw signals.
 */
using System.IO;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Enums;

namespace Nexus.CoreApp
{
    internal abstract class ProjectSaveStrategyData
    {
        #region Properties

        public abstract ProjectSaveType ProjectType { get; }

        public string DirectoryPath { get; }
        public string Hdf5FileName { get; }

        #endregion

        protected ProjectSaveStrategyData(string directoryPath, string hdf5FileName, NexusProjectExtensions extension)
        {
            DirectoryPath = directoryPath;
            // For example, the name run1 becomes run1 followed by the extension's description
            // string, and GetHdf5File joins that to DirectoryPath.
            Hdf5FileName = hdf5FileName + extension.ToDescriptionString();
        }

        public string GetHdf5File()
        {
            return Path.Combine(DirectoryPath, Hdf5FileName);
        }
    }

    /// <summary>
    /// Represents a project where everything is saved in a single HDF5 file,
    /// with no separate data_files folder
    /// </summary>
    internal class AllInOneSaveStrategy : ProjectSaveStrategyData
    {
        public AllInOneSaveStrategy(string directoryPath, string hdf5FileName, NexusProjectExtensions extension) : base(directoryPath, hdf5FileName, extension) { }

        public override ProjectSaveType ProjectType =>  ProjectSaveType.AllInOne;
    }

    /// <summary>
    /// Represents a project where raw signals are saved
    /// in a separate data_files folder.
    /// </summary>
    internal class SplitFilesSaveStrategy : ProjectSaveStrategyData
    {
        #region Fields

        private const string _rawSignalsPathName = "data_files";

        #endregion

        #region Constructors

        public SplitFilesSaveStrategy(string directoryPath, string hdf5FileName, NexusProjectExtensions extension) : base(directoryPath, hdf5FileName, extension)
        {
            // This uses the name parameter without the extension, so for directory D and name run1
            // the raw signals path is D/run1/data_files, next to the file D/run1 plus the
            // extension.
            var base_dir = Path.Combine(directoryPath, hdf5FileName);
            this.RawSignalsPath = Path.Combine(base_dir, _rawSignalsPathName);
        }

        #endregion

        #region Properties

        public override ProjectSaveType ProjectType => ProjectSaveType.SplitFiles;

        public string RawSignalsPath { get; }

        #endregion
    }
}
