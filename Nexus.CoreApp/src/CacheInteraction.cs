using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nexus.Core.Config;
using Nexus.Core.Shared.Interfaces;
using Serilog;

namespace Nexus.CoreApp
{
    /// <summary>
    /// One parser run's hold on the signal cache: the files a run writes into the cache folder
    /// are pending until Commit; Rollback deletes the files that appeared since the run began.
    /// </summary>
    public class CacheInteraction : ICacheInteraction
    {
        private HashSet<string> _filesBefore;

        public CacheInteraction(string id)
        {
            Id = id;
            _filesBefore = CacheFiles().ToHashSet();
        }

        public string Id { get; }

        /// <summary>
        /// Keeps what the run wrote: the cache as it is now is the new starting point.
        /// </summary>
        public void Commit()
        {
            _filesBefore = CacheFiles().ToHashSet();
        }

        public void Rollback()
        {
            foreach (var file in CacheFiles().Where(x => !_filesBefore.Contains(x)))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Log.Error($"Cache {Id}: {file} cannot be deleted. {ex.Message}");
                }
            }
        }

        private static IEnumerable<string> CacheFiles()
        {
            var path = SignalsConfig.Instance.CachePath;
            return Directory.Exists(path) ? Directory.GetFiles(path) : Enumerable.Empty<string>();
        }
    }
}
