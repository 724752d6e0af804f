using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Hash of a file imported into a dataset (IDataParser.GetFileHash), used to refuse the same
    /// file twice.
    /// </summary>
    public class DatasetHash
    {
        public Guid DatasetId { get; set; }
        public string Hash { get; set; }
        public string FilePath { get; set; }
    }
}
