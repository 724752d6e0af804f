using System;

namespace Nexus.Core.Config
{
    /// <summary>
    /// Represents the configuration for the Python feature.
    /// </summary>
    public sealed class PythonFeatureConfig
    {
        /// <summary>
        /// Path to script environments root folder.
        /// </summary>
        private string _scriptEnvironmentsRootPath;

        /// <summary>
        /// Creates a default instance.
        /// </summary>
        private PythonFeatureConfig()
        {
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static PythonFeatureConfig Instance
        {
            get
            {
                // Lazy's default mode builds the one instance on first access, thread-safe, so
                // every caller shares the same mutable root path.
                return lazy.Value;
            }
        }

        /// <summary>
        /// Gets the plugin id for the Python feature.
        /// </summary>
        public string PythonPluginId
        {
            get
            {
                return "95808885-37e0-4dc6-a134-391c48bbd998";
            }
        }

        /// <summary>
        /// Gets the script environments root path.
        /// </summary>
        public string ScriptEnvironmentsRootPath
        {
            get
            {
                // Null until the setter has run once.
                return _scriptEnvironmentsRootPath;
            }

            set
            {
                // The fixed subfolder is appended, so on Windows setting C:\work reads back as
                // C:\work\psenvironments. Each set starts from the new value, so nothing nests;
                // null throws ArgumentNullException.
                _scriptEnvironmentsRootPath = 
                    System.IO.Path.Combine(value, "psenvironments");
            }
        }

        /// <summary>
        /// Gets the file extension of the Python script results.
        /// </summary>
        public string PythonResultFileExtension
        {
            get
            {
                // The leading dot is included, so append it to a file name as is.
                return ".psr";
            }
        }

        /// <summary>
        /// Gets the name of the data folder used for Python script engines.
        /// </summary>
        public string PythonEngineDataFolder
        {
            get
            {
                return "data";
            }
        }

        /// <summary>
        /// Gets the name of the output folder used for Python script engines.
        /// </summary>
        public string PythonEngineOutputFolder
        {
            get
            {
                return "output";
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static readonly Lazy<PythonFeatureConfig> lazy =
            new Lazy<PythonFeatureConfig>(() => new PythonFeatureConfig());
    }
}
