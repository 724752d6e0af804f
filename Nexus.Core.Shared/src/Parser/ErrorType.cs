/*
 * Categories of parser error, used by ParserErrorItem; Exception is zero, so it is the default.
 */
namespace Nexus.Core.Shared.Parser
{
    public enum ErrorType
    {
        Exception,
        Warning,
        Critical,
        Info,
        Parser,
        Failed,
        CanIgnore,
        Unknown,
        NotSupportedCurveData
    }
}
