using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public abstract class FirmwareUploader
    {

        /// <summary>
        /// Each sync step has an async twin that takes a semaphore, which callers can share to keep
        /// device access ordered.
        /// </summary>
        public abstract bool WaitVersion();
        public abstract Task<bool> WaitVersionAsync(SemaphoreSlim semaphore);
        public abstract void Reset();
        public abstract Task ResetAsync(SemaphoreSlim semaphore);
        public abstract void ClearCodeMemory();
        public abstract Task ClearCodeMemoryAsync(SemaphoreSlim semaphore);
        public abstract void ClearCodeDataMemory();
        public abstract Task ClearCodeDataMemoryAsync(SemaphoreSlim semaphore);
        public abstract void Upload(Firmware _Firmware);
        public abstract Task UploadAsync(Firmware firmware, SemaphoreSlim semaphore);
        public abstract void RunFirmware();
        public abstract Task RunFirmwareAsync(SemaphoreSlim semaphore);
        public abstract string VersionString { get; }
        public abstract Task<string> GetVersionStringAsync(SemaphoreSlim semaphore);
        public abstract int MinEstimatedDurationMinutes { get; }

        public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
        public event DownloadProgressEventHandler DownloadProgress;
        /// <summary>
        /// Reports progress as a current and total count; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void ReportProgress(int cur, int total)
        {
            DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(cur, total));
        }
        public event System.Action<string> Message;
        protected void OnMessage(string message) => Message?.Invoke(message);

        /// <summary>
        /// Only removes the event subscribers so handlers are not kept alive; no other resources
        /// are released.
        /// </summary>
        public void Dispose()
        {
            DownloadProgress = null;
            Message = null;
        }
        public class DownloadProgressEventArgs : System.EventArgs
        {
            internal DownloadProgressEventArgs(int cur, int total)
            {
                Current = cur;
                Total = total;
            }
            /// <summary>
            /// Current counts up toward Total, e.g. 10 of 40 blocks sent.
            /// </summary>
            public readonly int Current, Total;
        }
    }
}
