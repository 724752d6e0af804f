using System;

namespace Nexus.Core.Config
{
    /// <summary>
    /// Represents general configuration options for signal handling.
    /// </summary>
    public sealed class SignalsConfig
    {
        /// <summary>
        /// Creates a default instance.
        /// </summary>
        private SignalsConfig()
        {
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static SignalsConfig Instance
        {
            get
            {
                // Lazy builds the single instance on first use, thread-safe, so a CachePath set by
                // one caller is seen by all; it stays null until set.
                return lazy.Value;
            }
        }

        /// <summary>
        /// Path to the signal cache.
        /// </summary>
        public string CachePath { get; set; }

        /// <summary>
        /// Gets the extension of signal cache files.
        /// </summary>
        public string SignalCacheFileExtension
        {
            get
            {
                // Includes the leading dot and differs from the reference extension, so the two
                // cache file kinds can be told apart by name.
                return ".sigc";
            }
        }

        /// <summary>
        /// Gets the extension of reference cache files.
        /// </summary>
        public string ReferenceFileExtension
        {
            get
            {
                return ".refc";
            }
        }

        /// <summary>
        /// Gets the type of cache being used.
        /// </summary>
        public CacheType CacheType { get => CacheType.File; }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static readonly Lazy<SignalsConfig> lazy =
            new Lazy<SignalsConfig>(() => new SignalsConfig());
    }
}
