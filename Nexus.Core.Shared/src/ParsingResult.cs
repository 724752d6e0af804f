using System.Collections.Generic;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Parser;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// What a parser's ParseData returns: the datasets, the hashes of the files read, and the
    /// errors and warnings met on the way.
    /// </summary>
    public class ParsingResult
    {
        public bool IsSuccess { get; set; }
        public bool Canceled { get; set; }
        public List<ExperimentDataSet> Result { get; set; }
        public List<DatasetHash> ParsedFilesHashes { get; set; }
        public List<ProgressException> Exceptions { get; set; } = new List<ProgressException>();

        public ParsingResult Cancel()
        {
            Canceled = true;
            return this;
        }
    }
}
