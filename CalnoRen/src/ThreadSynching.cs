using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CalnoRen
{
    /// <summary>
    /// Small sync context to run on a background thread, ensuring continuations
    /// are also execute on a background thread.
    /// </summary>
	public sealed class SingleThreadSyncContext : SynchronizationContext
	{
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly System.Collections.Concurrent.BlockingCollection<System.Collections.Generic.KeyValuePair<SendOrPostCallback, object>> workQueue = new System.Collections.Concurrent.BlockingCollection<System.Collections.Generic.KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            workQueue.Add(new System.Collections.Generic.KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // The lock keeps Send callbacks from running at the same time as queued work.
            lock (this)
            {
                d(state);
            }
        }

        public void RunAllOnCurrentThread()
        {
            // Runs posted work in order on the calling thread, and returns only after Complete is
            // called and the queue is drained.
            foreach (var w in workQueue.GetConsumingEnumerable())
            {
                lock (this)
                {
                    w.Key(w.Value);
                }
            }
        }

        public void RunOneOnCurrentThread()
        {
            // Blocks while the queue is empty.
            System.Collections.Generic.KeyValuePair<SendOrPostCallback, object> w = workQueue.Take();

            lock (this)
            {
                w.Key(w.Value);
            }
        }

        public bool IsEmpty()
        {
            // Only a snapshot, since another thread may post right after.
            return workQueue.Count == 0;
        }

        public void Complete()
        {
            // After this, Post throws InvalidOperationException.
            workQueue.CompleteAdding();
        }
    }

    /// <summary>
    /// This class allows for internal awaits to be executed on a background thread by
    /// asynchronously setting the <see cref="SynchronizationContext"/> to <see langword="null"/>.
    /// <para>
    /// The SynchronizationContext and its held scheduler were causing multiple Tasks to block execution from one awaiting Task
    /// by having a finite number of available threads.
    /// </para>
    /// </summary>
    public struct SynchronizationContextRemover : INotifyCompletion
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        static SemaphoreSlim semaphore;

        /// <summary>
        /// Sets up a <see cref="SemaphoreSlim"/> with the maxThreads amount of initial and max semaphore counts.
        /// </summary>
        public static void Init(int maxThreads)
        {
            // maxThreads must be at least 1, or the constructor throws.
            semaphore = new SemaphoreSlim(maxThreads, maxThreads);
        }

        /// <summary>
        /// Returns true if the current thread is not subscribed to a <see cref="SynchronizationContext"/>.
        /// </summary>
        public bool IsCompleted { get => SynchronizationContext.Current == null; }

        /// <summary>
        /// Asynchronously sets the <see cref="SynchronizationContext"/> to <see langword="null"/> and executes the <paramref name="continuation"/>.
        /// </summary>
        public async void OnCompleted(Action continuation)
        {
            if (semaphore == null)
            {
                throw new System.NullReferenceException("The semaphore is not set up, call \"Init(int maxThreads)\" first.");
            }

            // Each continuation waits for a slot in the shared semaphore, so at most maxThreads
            // continuations run at once across all awaiters.
            await semaphore.WaitAsync();
            // Captured after the wait, so this is the context of the thread that resumed here, and
            // it is put back afterwards.
            var oldContext = SynchronizationContext.Current;
            try
            {
                SynchronizationContext.SetSynchronizationContext(null);
                continuation();
            }
            finally
            {
                // The finally runs even when the continuation throws, so the context is restored
                // and the slot is always returned.
                SynchronizationContext.SetSynchronizationContext(oldContext);
                semaphore.Release();
            }
        }

        /// <summary>
        /// Returns this class to be awaited.
        /// </summary>
        public SynchronizationContextRemover GetAwaiter()
        {
            return this;
        }

        /// <summary>
        /// Do not use. Required for its integration for async calls.
        /// </summary>
        public void GetResult()
        {
        }
    }
}
