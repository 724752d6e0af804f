using System;
using System.Collections.Generic;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;

namespace Nexus.Core.AppState
{
    /// <summary>
    /// The open project: its metadata, its datasets and the hashes of the files imported into it.
    /// </summary>
    public class ProjectData
    {
        public ProjectMetadata Meta { get; set; } = new ProjectMetadata();
        public List<ExperimentDataSet> Data { get; set; } = new List<ExperimentDataSet>();
        public List<DatasetHash> ImportedFilesHashes { get; set; } = new List<DatasetHash>();

        /// <summary>
        /// How the project was last saved; stored in the project file under this name.
        /// </summary>
        public ProjectSaveType ProjectSaveType { get; set; }

        /// <summary>
        /// True while the project holds changes not yet saved.
        /// </summary>
        public bool IsChanged { get; private set; }

        public void ChangeData(bool changed)
        {
            IsChanged = changed;
        }
    }

    public class ProjectMetadata
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        public string Directory { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime CreatedOn { get; set; } = DateTime.Now;
        public DateTime ModifiedOn { get; set; }
        public string AppVersion { get; set; }
        public ProjectFileVersion FileVersion { get; set; } = ProjectFileVersion.v1;
    }
}
