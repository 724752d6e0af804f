/*
 * Parser job handler that only supplies the ParsersHandler progress type and passes the name to
 * its base class.
 */
namespace Nexus.Core.Shared.Interfaces.Jobs
{
    public class JobProgressHandlerParsers : AJobProgressHandler
    {
        public JobProgressHandlerParsers(string name) : base(name)
        {
        }

        public override ProgressHandlerType ProgressType => ProgressHandlerType.ParsersHandler;
    }
}
