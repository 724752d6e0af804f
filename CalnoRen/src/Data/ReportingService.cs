namespace CalnoRen.ExternalInterfaces.Reporting
{
    /// <summary>
    /// Access point of the application's usage reporting. The host program sets
    /// <see cref="Service"/>; while it is null nothing is reported.
    /// </summary>
    public static class ReportingService
    {
        public static IReportMetrics Service { get; set; }
    }

    /// <summary>
    /// The session events the session manager reports. The usage counters themselves belong to
    /// the reporting service, which is not part of this library, so nothing is counted here.
    /// </summary>
    internal static class SessionDataUsageMetricsEvents
    {
        internal static void OnMeasurementAdded(this SessionDataUsageMetrics metrics, object sender, string method) { }

        internal static void OnMaxConcurrentMeasurementsOpenUpdated(this SessionDataUsageMetrics metrics, object sender, int count) { }

        internal static void OnMaxConcurrentPlottablesOpenUpdated(this SessionDataUsageMetrics metrics, object sender, int count) { }
    }
}
