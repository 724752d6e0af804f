/*
 * Carries experiment-level timing: frame duration, plus start time and date as strings.
 */
namespace CyraVan.DigitalMicrograph.Models
{
    internal class MasterFileData
    {
        public double FramesDuration { get; internal set; }
        public string? ExperimentStartTime { get; internal set; }
        public string? ExperimentStartDate { get; internal set; }
    }
}
