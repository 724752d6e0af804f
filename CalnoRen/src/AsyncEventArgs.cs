/*
 * Keeps at most one AsyncEventQueueItem per instance. GetAsyncEventQueueItem creates the item on
 * first call and returns it. TakeAsyncEventQueueItem hands the item over and clears the slot, so a
 * later get creates a new one. Both methods lock the same object, so a take and a create cannot
 * interleave.
 */
using System;

namespace CalnoRen
{
    /// <summary>
    /// EventArgs class that holds an AsyncEventQueueItem.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CalnoRen.AsyncEventQueueItem _asyncEventQueueItem;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly object _lock = new object();

        /// <summary>
        /// Instance of the eventargs.
        /// </summary>
        public static readonly AsyncEventArgs Empty = new AsyncEventArgs();

        /// <summary>
        /// Gets the AsyncEventQueueItem, creating it if none is held yet.
        /// </summary>
        /// <returns>The AsyncEventQueueItem held by these eventargs.</returns>
        public AsyncEventQueueItem GetAsyncEventQueueItem()
        {
            object obj = this._lock;
            bool flag = false;
            AsyncEventQueueItem result;
            try
            {
                // The flag becomes true only once the lock is held, so the finally block releases
                // only a lock that was actually acquired.
                System.Threading.Monitor.Enter(obj, ref flag);
                // Two gets with no take in between return the same instance.
                result = (this._asyncEventQueueItem = (this._asyncEventQueueItem ?? new AsyncEventQueueItem()));
            }
            finally
            {
                if (flag)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null if no item was created, or if it was already taken.
        /// </summary>
        internal AsyncEventQueueItem TakeAsyncEventQueueItem()
        {
            object obj = this._lock;
            bool flag = false;
            AsyncEventQueueItem result;
            try
            {
                System.Threading.Monitor.Enter(obj, ref flag);
                AsyncEventQueueItem item = this._asyncEventQueueItem;
                // Clearing the slot means only one take receives a given item.
                this._asyncEventQueueItem = null;
                result = item;
            }
            finally
            {
                if (flag)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
            return result;
        }
    }
}
