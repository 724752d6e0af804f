/*
 * A one-shot signal: WaitAsync finishes once Complete or Dispose is called, or fails with a
 * cancellation if its token fires first; whichever happens first wins, since later TrySet calls do
 * nothing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
namespace CalnoRen
{
    public class AsyncEventQueueItem : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TaskCompletionSource<object> completionSource = new TaskCompletionSource<object>();
        internal AsyncEventQueueItem() { }
        public void Complete()
        {
            this.completionSource.TrySetResult((object)null);
        }
        internal async Task WaitAsync(CancellationToken cancellationToken)
        {
            // The registration is disposed after the await, so a later token cancellation no
            // longer reaches this item.
            using (cancellationToken.Register(new Action(this.Cancel)))
            {
                await this.completionSource.Task;
            }
        }
        /// <summary>
        /// Disposing counts as completion, releasing any waiter.
        /// </summary>
        public void Dispose() => this.Complete();
        private void Cancel() => this.completionSource.TrySetCanceled();
    }
}
