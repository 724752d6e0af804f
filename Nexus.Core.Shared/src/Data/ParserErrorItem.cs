/*
 * Carries one parser error as strings for message, stack trace and inner exception, with its
 * ErrorType category.
 */
using Nexus.Core.Shared.Parser;

namespace Nexus.Core.Shared.Data
{
    public class ParserErrorItem
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string InnerException { get; set; }
        public ErrorType ErrorType { get; set; }
    }
}
