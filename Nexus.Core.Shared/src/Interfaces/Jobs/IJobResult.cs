/*
 * Job outcomes: a base result with success or error and a message, extended with a saved path for
 * exports and a data path for scripts.
 */
using System;

namespace Nexus.Core.Shared.Interfaces.Jobs
{
    public enum ResultType
    {
        Success,
        Error
    }

    public class JobResult
    {
        public ResultType Type { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class ExportJobResult : JobResult
    {
        public string SavedPath { get; set; }
    }

    public class ScriptJobResult : JobResult
    {
        public string DataPath { get; set; }
    }
}
