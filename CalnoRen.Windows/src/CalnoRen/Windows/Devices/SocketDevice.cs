/*
 * Exposes a socket as a text device that sends and receives ASCII strings. Subclasses supply the
 * connected socket through OpenSocket, which Open and OpenAsync call only while no socket is held,
 * then tune its receive settings. Reads take whatever bytes the socket reports as available, and
 * the async read polls briefly before giving up with an empty string. Close sets _isClosed before
 * dropping the socket, so async reads and writes that fail afterwards return quietly instead of
 * throwing.
 */
using CalnoRen.Devices;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;


namespace CalnoRen.Windows.Devices
{
    public abstract partial class SocketDevice : Device
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] recbufferbytes = new byte[(int)Math.Pow(2, 20)];

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Socket _socket;
        public abstract Socket OpenSocket();
        public virtual Task<Socket> OpenSocketAsync() => Task.Run(OpenSocket);

        protected SocketDevice() : base() { }

        /// <summary>
        /// Returns immediately with an empty string when nothing is buffered, so it never blocks
        /// waiting for data.
        /// </summary>
        public override string Read()
        {
            int bytesAvailable = _socket.Available;
            if (bytesAvailable == 0)
                return string.Empty;

            // The buffer is sized to exactly the reported byte count, so a short receive is
            // treated as an error rather than returning partial text.
            byte[] data = new byte[bytesAvailable];
            if (_socket.Receive(data, data.Length, SocketFlags.None) != data.Length) throw new Exception("Could not read all data.");
            return Encoding.ASCII.GetString(data);
        }

        #region AsyncFix
        public async override Task<string> ReadAsync() => await Task.Run(WaitReceive);
        /// <summary>
        /// Polls Available every 5 ms until data appears or about 20 ms have passed. For example,
        /// data arriving after 12 ms is read on the next poll, while an idle socket yields an empty
        /// string after roughly 20 ms.
        /// </summary>
        private async Task<string> WaitReceive()
        {
            try
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
                int bytesAvailable = _socket.Available;
                while (bytesAvailable == 0)
                {
                    if (bytesAvailable > 0 || timer.ElapsedMilliseconds >= 20)
                        break;
                    bytesAvailable = _socket.Available;
                    if (bytesAvailable == 0)
                        await Task.Delay(5);
                }
                timer.Stop();
                // Available is queried again here, so bytes that arrived after the loop ended are
                // still included.
                byte[] data = new byte[_socket.Available];
                if (data.Length > 0)
                {
                    if (_socket.Receive(data, data.Length, SocketFlags.None) != data.Length) throw new Exception("Could not read all data.");
                    return Encoding.ASCII.GetString(data);
                }
            }
            catch (Exception e)
            {
                // A failure after Close has run is expected because the socket was torn down
                // underneath this read, so it is swallowed.
                if (!_isClosed)
                    throw e;
            }
            return string.Empty;
        }
        #endregion

        public override void Write(string s)
        {
            _socket.Send(Encoding.ASCII.GetBytes(s));
        }

        public override async Task WriteAsync(string s)
        {
            try
            {
                await Task.Run(() => Write(s));
            }
            catch (Exception e)
            {
                if (!_isClosed)
                    throw e;
            }
        }

        /// <summary>
        /// Does nothing if a socket is already held. If OpenSocket returns null, the device stays
        /// unopened and a later call retries.
        /// </summary>
        public override void Open()
        {
            if (_socket == null)
            {
                _socket = OpenSocket();
                if (_socket == null)
                    return;
                // A receive timeout of 1 ms keeps a blocking Receive from stalling.
                _socket.ReceiveTimeout = 1;
                _socket.ReceiveBufferSize = Device.BufferSize;
                DeviceProtocol = DeviceProtocol.SPSTH;
            }
        }

        public override async Task OpenAsync()
        {
            if (_socket == null)
            {
                _socket = await OpenSocketAsync();
                if (_socket == null)
                    return;

                // Unlike Open, this clears the closed flag, so errors raised by later async reads
                // and writes reach the caller again.
                _isClosed = false;
                _socket.ReceiveTimeout = 1;
                _socket.ReceiveBufferSize = Device.BufferSize;
                DeviceProtocol = DeviceProtocol.SPSTH;
            }
        }

        /// <summary>
        /// The flag is set before the socket is closed so that concurrent async operations failing
        /// on the dying socket stay silent. Clearing _socket lets Open connect again.
        /// </summary>
        public override void Close()
        {
            _isClosed = true;
            try
            {
                if (_socket != null)
                    _socket.Close();

                _socket = null;
            }
            catch (Exception) { }
        }
        public override bool SupportsDownloading => false;
    }
}
