/*
 * Extends IReportingService with four read-only metric objects alongside its reporting calls.
 */
namespace CalnoRen.ExternalInterfaces.Reporting
{
    public interface IReportMetrics : IReportingService
    {
        InstrumentUsageMetrics InstrumentUsageMetrics { get; }
        TabAndDialogMetrics TabAndDialogMetrics { get; }
        SessionDataUsageMetrics SessionDataUsageMetrics { get; }
        SessionDataProcessingMetrics SessionDataProcessingMetrics { get; }
    }
}
