/*
 * Contract to add datasets together with their file hashes and to list the datasets held.
 */
using Nexus.Core.Shared.Data;
using System.Collections.Generic;

namespace Nexus.Core.Shared.Interfaces
{
    public interface IState
    {
        void AddDataset(IEnumerable<ExperimentDataSet> data, IEnumerable<DatasetHash> newFilesHashes);

        List<ExperimentDataSet> ExperimentDataSets();
    }
}
