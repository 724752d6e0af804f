using System;

namespace Nexus.CoreApp.Data
{
    /// <summary>
    /// One entry of the per-user recent-projects list (stored as JSON by ApplicationCore).
    /// </summary>
    public class RecentProjectMetadata
    {
        public string Name { get; set; }
        public string File { get; set; }
        public DateTime LastChange { get; set; }
        public string Owner { get; set; }
        public string Tags { get; set; }

        /// <summary>
        /// Whether File exists; set on every load of the list.
        /// </summary>
        public bool ValidPath { get; set; }
    }
}
