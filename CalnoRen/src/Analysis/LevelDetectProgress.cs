using System;
using CalnoRen.Data;
using System.Threading;
using System.Diagnostics;
using CalnoRen.Techniques;
namespace CalnoRen.Analysis
{
    /// <summary>
    /// Progress handlers run on the synchronization context captured when this object is
    /// constructed, so create it on the thread that should receive updates.
    /// </summary>
    public class LevelDetectProgress : Progress<LevelDetectProgressUpdate>, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CancellationToken Token;

        public LevelDetectProgress() : base()
        {
            // The token is a copy taken at construction, so IsCancelled keeps reading it after
            // Dispose nulls the source.
            Token = _cancellationTokenSource.Token;
        }

        /// <summary>
        /// Gets whether cancellation has been requested.
        /// </summary>
        public bool IsCancelled => Token.IsCancellationRequested;

        /// <summary>
        /// Sends a signal to the test threads that they should cancel.
        /// </summary>
        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();
            // Nulling the source turns later Cancel and Dispose calls into no-ops instead of
            // touching a disposed source.
            _cancellationTokenSource = null;
        }

    }
}
