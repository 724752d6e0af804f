/*
 * Defines the firmware upload steps that each device-specific uploader implements: waiting for a
 * version, reset, memory clears, upload and start. Each step has an async twin that serializes it
 * on a shared semaphore. Progress and text messages reach listeners through two events, which
 * Dispose detaches.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public abstract class FirmwareUploader
    {

        public abstract bool WaitVersion();
        /// <summary>
        /// Each virtual async twin runs the matching abstract step through RunStepAsync, so a
        /// subclass gets locking and off-thread execution without extra code.
        /// </summary>
        public virtual Task<bool> WaitVersionAsync(SemaphoreSlim semaphore) => RunStepAsync(semaphore, WaitVersion);
        public abstract void Reset();
        public virtual Task ResetAsync(SemaphoreSlim semaphore) => RunStepAsync(semaphore, Reset);
        public abstract void ClearCodeMemory();
        public virtual Task ClearCodeMemoryAsync(SemaphoreSlim semaphore) => RunStepAsync(semaphore, ClearCodeMemory);
        public abstract void ClearCodeDataMemory();
        public virtual Task ClearCodeDataMemoryAsync(SemaphoreSlim semaphore) => RunStepAsync(semaphore, ClearCodeDataMemory);
        public abstract void Upload(Firmware _Firmware);
        public virtual Task UploadAsync(Firmware firmware, SemaphoreSlim semaphore) => RunStepAsync(semaphore, () => Upload(firmware));
        public abstract void RunFirmware();
        public virtual Task RunFirmwareAsync(SemaphoreSlim semaphore) => RunStepAsync(semaphore, RunFirmware);
        public abstract string VersionString { get; }
        public virtual Task<string> GetVersionStringAsync(SemaphoreSlim semaphore) => RunStepAsync(semaphore, () => VersionString);
        public abstract int MinEstimatedDurationMinutes { get; }

        // An async twin runs its sync step off the caller's thread while holding the semaphore the
        // caller shares with other device access.
        private static async Task<T> RunStepAsync<T>(SemaphoreSlim semaphore, System.Func<T> step)
        {
            // The wait happens before the try, so Release runs only for a slot actually taken. The
            // finally block releases it even when the step throws, and the exception then reaches
            // the awaiting caller.
            await semaphore.WaitAsync();
            try
            {
                return await Task.Run(step);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Void steps are wrapped to return a dummy true, so one generic path handles both kinds.
        /// </summary>
        private static Task RunStepAsync(SemaphoreSlim semaphore, System.Action step) => RunStepAsync(semaphore, () => { step(); return true; });

        public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
        public event DownloadProgressEventHandler DownloadProgress;
        /// <summary>
        /// Raises DownloadProgress with the current and total counts, and does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void ReportProgress(int cur, int total)
        {
            DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(cur, total));
        }
        public event System.Action<string> Message;
        protected void OnMessage(string message) => Message?.Invoke(message);

        public void Dispose()
        {
            // Clearing both events removes every subscriber, so later progress reports and
            // messages go nowhere.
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
            public readonly int Current, Total;
        }
    }
}
