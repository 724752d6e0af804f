using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen
{
    /// <summary>
    /// Lets a number of measurements start together: each calls SignalAwait and continues once
    /// all participants have signalled.
    /// </summary>
    public class TaskBarrier
    {
        private readonly int _participants;
        private int _signalled;
        private TaskCompletionSource<bool> _allSignalled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public TaskBarrier(int participants)
        {
            _participants = participants;
        }

        public int Participants => _participants;

        public Task SignalAwait()
        {
            var tcs = _allSignalled;
            if (Interlocked.Increment(ref _signalled) >= _participants)
                tcs.TrySetResult(true);
            return tcs.Task;
        }
    }
}
