/*
 * Contract for reporting an exception with string properties, and for sending the session's
 * metrics or a supplied set of metrics.
 */
using System;
using System.Collections.Generic;

namespace CalnoRen.ExternalInterfaces.Reporting
{
    public interface IReportingService
    {
        void ReportError(Exception exception, Dictionary<string, string> properties);
        void SendSessionMetrics();
        void SendMetrics(ISessionMetrics sessionMetrics);
    }
}
