/*
 * Metric source that gives an event key plus string pairs built for a given session ID.
 */
using System;
using System.Collections.Generic;

namespace CalnoRen.ExternalInterfaces.Reporting
{
    public interface ISessionMetrics
    {
        string EventKey { get; }
        Dictionary<string, string> GetSessionMetrics(Guid sessionID);
    }
}
