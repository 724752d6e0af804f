using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Comm;

namespace CalnoRen.Windows.Comm
{
    // The async twins FirmwareUploader declares: each runs its sync step off the caller's thread
    // while holding the semaphore the caller shares with other device access.
    internal static class UploaderStep
    {
        internal static async Task<T> Run<T>(SemaphoreSlim semaphore, Func<T> step)
        {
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

        internal static Task Run(SemaphoreSlim semaphore, Action step) => Run(semaphore, () => { step(); return true; });
    }

    /// <summary>The bootloader refused a command (NAK).</summary>
    public class DeviceErrorException : Exception
    {
    }

    public partial class ADUCUploader
    {
        public override Task<bool> WaitVersionAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, WaitVersion);
        public override Task ResetAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, Reset);
        public override Task ClearCodeMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeMemory);
        public override Task ClearCodeDataMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeDataMemory);
        public override Task UploadAsync(Firmware firmware, SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => Upload(firmware));
        public override Task RunFirmwareAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, (Action)RunFirmware);
        public override Task<string> GetVersionStringAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => VersionString);
    }

    public partial class ARMUploader
    {
        public override Task<bool> WaitVersionAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, WaitVersion);
        public override Task ResetAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, Reset);
        public override Task ClearCodeMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeMemory);
        public override Task ClearCodeDataMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeDataMemory);
        public override Task UploadAsync(Firmware firmware, SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => Upload(firmware));
        public override Task RunFirmwareAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, (Action)RunFirmware);
        public override Task<string> GetVersionStringAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => VersionString);
    }

    public partial class HVGAUploader
    {
        public override Task<bool> WaitVersionAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, WaitVersion);
        public override Task ResetAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, Reset);
        public override Task ClearCodeMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeMemory);
        public override Task ClearCodeDataMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeDataMemory);
        public override Task UploadAsync(Firmware firmware, SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => Upload(firmware));
        public override Task RunFirmwareAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, RunFirmware);
        public override Task<string> GetVersionStringAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => VersionString);
    }

    public partial class SAMBAUploader
    {
        /// <summary>
        /// Talks to the monitor over the stream: text commands through a writer that flushes each
        /// write; bufferSize is the applet's RAM batch size.
        /// </summary>
        public SAMBAUploader(Stream s, int bufferSize, bool supportsCrcCommand)
        {
            Stream = s;
            SR = new StreamReader(s, Encoding.ASCII);
            SW = new StreamWriter(s, Encoding.ASCII) { AutoFlush = true };
            BufferSize = bufferSize;
            SupportsCrcCommand = supportsCrcCommand;
            mVersionCmd = new byte[5];
            mCrcCmd = new byte[0];
        }

        public override Task<bool> WaitVersionAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, WaitVersion);
        public override Task ResetAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, Reset);
        public override Task ClearCodeMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeMemory);
        public override Task ClearCodeDataMemoryAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, ClearCodeDataMemory);
        public override Task UploadAsync(Firmware firmware, SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => Upload(firmware));
        public override Task RunFirmwareAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, RunFirmware);
        public override Task<string> GetVersionStringAsync(SemaphoreSlim semaphore) => UploaderStep.Run(semaphore, () => VersionString);
    }
}
