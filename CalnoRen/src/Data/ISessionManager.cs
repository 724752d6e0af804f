using CalnoRen.DataFiles;

namespace CalnoRen.Data
{
    /// <summary>
    /// The SessionManager is the class that saves and retrieves session information from the working memory.
    /// </summary>
    public interface ISessionManager
    {
        /// <summary>
        /// Method to add a measurement, given the file from which the measurement was loaded.
        /// </summary>
        /// <param name="loadAnalysisFile">
        /// The file to be loaded.
        /// </param>
        /// <param name="silent">
        /// Determines whether the end user should receive a visual indication for erroneous loads (such as error message).
        /// </param>
        /// <param name="noPeaks">
        /// Determines whether peaks should be calculated for files that were previously unused.
        /// </param>
        void AddMeasurement(Measurement loadAnalysisFile, bool silent = false, bool noPeaks = false);

        /// <summary>
        /// The currently being configured method.
        /// </summary>
        Method MethodForEditor { get; set; }

        /// <summary>
        /// Insert a <see cref="CalnoRen.DataFiles.SessionFile"/> into the current session.
        /// </summary>
        /// <param name="curveFile">
        /// The <see cref="CalnoRen.DataFiles.SessionFile"/> to be inserted.
        /// </param>
        /// <param name="filePath">
        /// The path to the  <see cref="CalnoRen.DataFiles.SessionFile"/>.
        /// </param>
        /// <param name="add">
        /// True to add the file to the current session and false to overwrite any existing curves.
        /// </param>
        void Load(SessionFile curveFile, string filePath, bool add);
    }
}
