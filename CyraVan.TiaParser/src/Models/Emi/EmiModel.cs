/*
 * Values that ReadFile extracts; each nullable time is null when its tag is absent from the
 * metadata.
 */
namespace CyraVan.TiaParser.Models.Emi;

internal class EmiModel
{
    public double? FrameTimeSeconds { get; internal set; }
    internal double? DwellTimePathSeconds { get; set; }
    internal double? IntegrationTimeSeconds { get; set; }
    internal DateTime AcquireDateTime { get; set; }
    internal FileType FileType { get; set; }
}
