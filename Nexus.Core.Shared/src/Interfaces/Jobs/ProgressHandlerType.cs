/*
 * Kinds of job handler, with explicit values 0 to 2.
 */
namespace Nexus.Core.Shared.Interfaces.Jobs
{
    public enum ProgressHandlerType
    {
        ParsersHandler = 0,
        ScriptExecutionHandler = 1,
        ExportHandler = 2
    }
}
