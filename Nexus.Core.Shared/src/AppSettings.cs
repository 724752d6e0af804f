using System;
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Shared.Enums;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Application-wide settings, set once at start.
    /// </summary>
    public sealed class AppSettings
    {
        private static readonly Lazy<AppSettings> lazy = new Lazy<AppSettings>(() => new AppSettings());

        private AppSettings()
        {
        }

        public static AppSettings Instance => lazy.Value;

        /// <summary>
        /// Folder of the per-user data (the user store).
        /// </summary>
        public string AppDataPath { get; set; }

        /// <summary>
        /// Free-form settings read by the plug-ins, e.g. "Tia.DefaultOutliers.Min".
        /// </summary>
        public Dictionary<string, object> ExtendedParameters { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Project file kinds offered, with their extension.
        /// </summary>
        public Dictionary<NexusProjectExtensions, string> ProjectFileExtensions { get; set; } =
            Enum.GetValues<NexusProjectExtensions>().ToDictionary(x => x, x => x.ToDescriptionString());
    }
}
