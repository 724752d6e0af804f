namespace CalnoRen.ExternalInterfaces.Reporting
{
    // The metric groups IReportMetrics hands out; the code reads no members of them.
    public class InstrumentUsageMetrics { }
    public class TabAndDialogMetrics { }
    public class SessionDataUsageMetrics { }
    public class SessionDataProcessingMetrics { }
}
