/*
 * Reads one status packet from the connection buffer and uses its first character to decide how
 * many characters to consume, raising a status event for 'T' packets except on Emstat4 devices. It
 * also runs work under the shared Semaphore, reads the D0 line as 0 or 1, and enables channels on
 * auxiliary-address multiplexers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true when characters were consumed. It returns false when the peek gives -1 or a
        /// 'T' packet is still incomplete, so callers can retry. A null buffer is replaced with a
        /// new connection buffer.
        /// </summary>
        private async Task<bool> ReceiveStatusPackageAsync(Buffer buffer)
        {
            if (buffer is null)
                buffer = CreateConnectionBuffer();

            int packetsize = await buffer.PeekAsync();
            if (packetsize != -1)
            {
                Status status;
                int i = packetsize;
                switch (i)
                {
                    case 0:
                        {
                            await buffer.PopAsync(1);
                            return true;
                        }
                    case 'R':
                    case 'r':
                        {
                            await ProcessRemoteReplyAsync();
                            // The remote reply is processed before the three reply characters are
                            // removed.
                            await buffer.PopAsync(3);
                            return true;
                        }
                    case 'Q':
                        {
                            await buffer.PopAsync(1);
                            _qcount++;
                            return true;
                        }
                    case 's':
                        {
                            await buffer.PopAsync(1);
                            return true;
                        }
                    case 'T':
                        {
                            // A 'T' packet is 21 characters: the 'T' plus 20 status characters.
                            // Substring(1) drops the 'T' before parsing. With 20 or fewer
                            // characters buffered, the buffer is refilled and nothing is consumed.
                            if (buffer.CharsInBuffer > 20)
                            {
                                if (DeviceType != CalnoRenDeviceType.Emstat4)
                                {
                                    string s = await buffer.PopAsync(21);
                                    status = ParseStatus(s.Substring(1));
                                    await RaiseStatusAsync(new StatusEventArgs(status));
                                }
                                else
                                {
                                    // On Emstat4 the packet is discarded without parsing or
                                    // raising an event.
                                    await buffer.PopAsync(21);
                                }
                                return true;
                            }
                            else
                            {
                                await buffer.FillBufferAsync();
                                return false;
                            }
                        }
                    case '!':
                    case '#':
                    case '?':
                    case 'X':
                    case 'h':
                        {
                            // These markers discard everything currently in the buffer.
                            string s = await buffer.PopAsync(buffer.CharsInBuffer);
                            return true;
                        }
                    default:
                        {
                            // Unrecognised characters are dropped one at a time.
                            string s = await buffer.PopAsync(1);
                            return true;
                        }
                }
            }
            else
            {
                return false;
            }
        }

        public async Task<T> SemaphoreExecAsync<T>(Task<T> task)
        {
            await Semaphore.WaitAsync();
            try
            {
                // Start needs a task that has not been started, and it runs only after the
                // semaphore is acquired.
                task.Start();
                T result = await task;
                return result;
            }
            finally
            {
                // Released in finally, so a faulted task still frees the semaphore.
                Semaphore.Release();
            }
        }

        public async Task<uint> ReadDigitalD0Lines()
        {
            return await ReadDigitalLineD0Async() ? 1u : 0u;
        }

        public async Task EnableChannel(int index)
        {
            // Other multiplexer types make this a no-op.
            if (Capabilities.MuxType == MuxType.AuxAddress)
            {
                SelectChannel(index);
                await RemoteControlAsync('v', index, 0xff);
            }
        }

        public async Task<T> SemaphoreExecAsync<T>(Func<Task<T>> fn)
        {
            await Semaphore.WaitAsync();
            try
            {
                // The function is invoked only after acquiring, so its work starts inside the
                // guarded region.
                Task<T> task = fn();
                T result = await task;
                return result;
            }
            finally
            {
                Semaphore.Release();
            }
        }
    }
}
