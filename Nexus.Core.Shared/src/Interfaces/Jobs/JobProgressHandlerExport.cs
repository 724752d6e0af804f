/*
 * Export job handler that only supplies the ExportHandler progress type and passes the name to its
 * base class.
 */
namespace Nexus.Core.Shared.Interfaces.Jobs
{
    public class JobProgressHandlerExport : AJobProgressHandler
    {
        public JobProgressHandlerExport(string name) : base(name)
        {
        }

        public override ProgressHandlerType ProgressType => ProgressHandlerType.ExportHandler;
    }
}
