/*
 * Turns a device that can only be read by polling into one whose reads return whatever text has
 * built up. Open marks the device open and starts a one-shot timer; each tick drains the
 * subclass's InternalRead into a shared string buffer as ASCII text, then re-arms the timer 5 ms
 * later while the device stays open. Read and ReadAsync only take and clear that buffer, so they
 * do not wait on the hardware. Close clears the open flag, waits briefly for a running pass,
 * disposes the timer and then calls the subclass's OnClose. A read failure raises DeviceReadError
 * and closes the device.
 */
using Android.Util;
using CalnoRen.Devices;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Thread = System.Threading.Thread;

namespace CalnoRen.CalbeNia.Comm
{
    /// <seealso cref="CalnoRen.Devices.Device" />
    /// <seealso cref="System.IDisposable" />
    public abstract class ThreadedReadDevice : Device, IDisposable
    {
        /// <summary>
        /// One-shot timer that drives the background read; a new one is created on each open and
        /// disposed on close.
        /// </summary>
        private System.Threading.Timer threadedReadTimer;
        /// <summary>
        /// Set while a read pass runs; it stops passes from overlapping and lets Close wait for the
        /// current one.
        /// </summary>
        private volatile bool threadedReadIsBusy;
        private volatile bool deviceIsOpen;

        /// <summary>
        /// Shared by the timer thread, which appends, and callers of Read, which remove text; each
        /// single StringBuffer call is synchronized by Java.
        /// </summary>
        private readonly Java.Lang.StringBuffer deviceReadBuffer = new Java.Lang.StringBuffer();
        private readonly byte[] chReadBuff = new byte[BufferSize];

        private EventHandler<ThreadedReadDeviceErrorEventArgs> deviceReadError;
        public event EventHandler<ThreadedReadDeviceErrorEventArgs> DeviceReadError
        {
            add
            {
                // Lock-free add: the combined delegate is published only if the field still holds
                // the snapshot it was built from, otherwise the loop retries with the newer value,
                // so concurrent subscribers are not lost.
                EventHandler<ThreadedReadDeviceErrorEventArgs> handler = deviceReadError;
                EventHandler<ThreadedReadDeviceErrorEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<ThreadedReadDeviceErrorEventArgs> newHandler = (EventHandler<ThreadedReadDeviceErrorEventArgs>)Delegate.Combine(assumed, value);
                    handler = Interlocked.CompareExchange(ref deviceReadError, newHandler, assumed);
                } while (handler != assumed);
            }

            remove
            {
                EventHandler<ThreadedReadDeviceErrorEventArgs> handler = deviceReadError;
                EventHandler<ThreadedReadDeviceErrorEventArgs> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<ThreadedReadDeviceErrorEventArgs> newHandler = (EventHandler<ThreadedReadDeviceErrorEventArgs>)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref deviceReadError, newHandler, assumed);
                } while (handler != assumed);
            }
        }

        public void Dispose()
        {
            Close();
        }

        public override string Read()
        {
            Thread.Yield(); //allow read thread to finish
            if (!deviceIsOpen)
            {
                throw new IOException("Device is closed.");
            }
            return ReadFromBuffer();
        }
        protected override Task<string> ReadAsyncInternal()
        {
            if (!deviceIsOpen)
            {
                throw new IOException("Device is closed.");
            }
            return Task.FromResult(ReadFromBuffer());
        }

        /// <summary>
        /// Snapshots the text and then deletes exactly that many characters, so text appended by
        /// the read thread between the two calls stays for the next read; e.g. snapshot "AB", then
        /// "C" arrives, Delete(0, 2) leaves "C".
        /// </summary>
        protected string ReadFromBuffer()
        {
            string result = deviceReadBuffer.ToString();        //read content of buffer
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;     //allow return as string
            }
            deviceReadBuffer.Delete(0, result.Length);
            return result;
        }
        public override void ClearBuffer()
        {
            if (!deviceIsOpen)
                return;

            int length;
            while ((length = deviceReadBuffer.Length()) > 0)
            {
                ReadFromBuffer();
                deviceReadBuffer.Delete(0, length);
            }
        }
        public override void Close()
        {
            if (!deviceIsOpen)
                return;

            // Cleared before waiting so the read loop exits at its next check and ReadThreaded
            // does not re-arm the timer.
            deviceIsOpen = false;
            _isClosed = true;
            //Wait for read threads to finish
            SpinWait.SpinUntil(ThreadReadNotBusy, TimeSpan.FromMilliseconds(500));
            // The wait gives up after 500 ms, so the timer is disposed and OnClose runs even if a
            // pass is still going.
            threadedReadTimer.Dispose();
            OnClose();
        }
        public override void Open()
        {
            if (deviceIsOpen)
                Close();
            SetupConnection();
        }
        private void SetupConnection()
        {
            deviceIsOpen = true;
            _isClosed = false;
            // Due in 5 ms with an infinite period, so it fires once; ReadThreaded re-arms it after
            // each pass.
            threadedReadTimer = new Timer(new TimerCallback(ReadThreaded), null, 5, System.Threading.Timeout.Infinite);
        }
        protected override Task OpenAsyncInternal()
        {
            if (deviceIsOpen)
                Close();
            SetupConnection();
            return Task.CompletedTask;
        }
        /// <summary>
        /// The baud rate is not used; this opens the same way as Open().
        /// </summary>
        public override void Open(int baudrate)
        {
            Open();
        }
        protected override Task OpenAsyncInternal(int baudrate)
        {
            return OpenAsync();
        }
        protected override Task CloseAsyncInternal()
        {
            Close();
            return Task.CompletedTask;
        }
        private void ReadThreaded(object param)
        {
            // A tick that finds the device closed or a pass still running returns before the try,
            // so the timer is not re-armed.
            if (!deviceIsOpen || threadedReadIsBusy)
                return;

            try
            {
                ReadThreaded();
            }
            finally
            {
                if (deviceIsOpen)
                {
                    try
                    {
                        _ = threadedReadTimer.Change(5, Timeout.Infinite);   // restarts timer
                    }
                    catch (ObjectDisposedException)
                    {
                        // Close disposed the timer after the open check.
                    }
                }
            }
        }
        private void ReadThreaded()
        {
            Exception exception = null;
            threadedReadIsBusy = true;
            try
            {
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                while (deviceIsOpen)
                {
                    // Reading goes on until InternalRead reports zero or less; the pass then ends
                    // and the timer polls again.
                    int chRead = InternalRead(this.chReadBuff, BufferSize);
                    if (chRead <= 0)
                        break;
                    // Bytes are decoded as ASCII, so any byte above 127 becomes '?'.
                    deviceReadBuffer.Append(Encoding.ASCII.GetString(chReadBuff, 0, chRead));
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                Log.Debug("CalnoRen", "ThreadedReadDevice.ReadThreaded: " + exception.Message);
                // Subscribers are told before the device is closed; errors from Close are only
                // logged, so the finally still resets the busy flag.
                OnDeviceCommunicationError(exception);
                try
                {
                    Close();
                }
                catch (Exception ex2)
                {
                    Log.Debug("CalnoRen", "ThreadedReadDevice.ReadThreaded: " + ex2.Message);
                }
            }
            finally
            {
                threadedReadIsBusy = false;
            }
        }
        private void OnDeviceCommunicationError(Exception ex)
        {
            // The local copy keeps a concurrent remove from changing the delegate between the null
            // check and the call.
            var handler = deviceReadError;
            if (handler == null)
                return;

            handler(this, new ThreadedReadDeviceErrorEventArgs(ex));
        }

        /// <summary>
        /// Must put the bytes at the start of buff, at most maxCount, and return their count, or
        /// zero or less when nothing is available.
        /// </summary>
        protected abstract int InternalRead(byte[] buff, int maxCount);
        protected abstract void OnClose();
        private bool ThreadReadNotBusy() => !threadedReadIsBusy;
    }

    /// <summary>
    /// Carries the exception that stopped the background read to DeviceReadError handlers.
    /// </summary>
    public class ThreadedReadDeviceErrorEventArgs : EventArgs
    {
        private readonly Exception exception;

        public ThreadedReadDeviceErrorEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        public Exception Exception => exception;
    }
}
