using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nexus.Core.Config;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Sizes in MB, to check that imported or saved data fits on the disk.
    /// </summary>
    public static class DiskHelper
    {
        private const double Mb = 1024d * 1024d;

        public static double GetFilesSize(IEnumerable<string> files)
        {
            return files.Sum(x => new FileInfo(x).Length) / Mb;
        }

        /// <summary>
        /// Free space of the drive that holds the signal cache.
        /// </summary>
        public static double GetFreeSpace()
        {
            var root = Path.GetPathRoot(Path.GetFullPath(SignalsConfig.Instance.CachePath));
            return new DriveInfo(root).AvailableFreeSpace / Mb;
        }
    }
}
