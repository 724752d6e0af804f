/*
 * Holds a failure's message, stack trace and inner-exception text as plain strings, with the file
 * name and an ErrorType.
 */
namespace Nexus.Core.Shared.Parser
{
    public class ProgressException
    {
        public string FileName { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string InnerException { get; set;}
        public ErrorType ErrorType { get; set; }
    }
}
