using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.CoreApp;

namespace Nexus
{
    /// <summary>
    /// Console form of the application state the parsers hand their datasets to: they join the
    /// current project, which then has unsaved changes.
    /// </summary>
    internal class ConsoleState : IState
    {
        private readonly ApplicationCore _core;
        private readonly object _sync = new object();

        public ConsoleState(ApplicationCore core)
        {
            _core = core;
        }

        public void AddDataset(IEnumerable<ExperimentDataSet> data, IEnumerable<DatasetHash> newFilesHashes)
        {
            // Each parser runs on its own thread.
            lock (_sync)
            {
                var project = _core.CurrentProject;
                project.Data.AddRange(data);
                project.ImportedFilesHashes.AddRange(newFilesHashes ?? Enumerable.Empty<DatasetHash>());
                project.ChangeData(true);
                _core.RaiseDataChanged(data.SelectMany(x => x.Data).Select(x => new SignalChangedDto()
                {
                    Id = x.Signal.Id,
                    InternalType = x.Signal.TypeName,
                    ActionType = ActionOnDataChangedType.Created
                }).ToList());
            }
        }

        /// <summary>
        /// A copy: a parser adds the datasets it parsed earlier in its run to the list it gets,
        /// and hands them on through AddDataset.
        /// </summary>
        public List<ExperimentDataSet> ExperimentDataSets()
        {
            lock (_sync)
                return _core.CurrentProject.Data.ToList();
        }
    }
}
