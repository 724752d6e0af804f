/*
 * Runs a serial link to a Bluetooth device over an RFCOMM socket, supplying InternalRead, Write
 * and the open and close hooks to the ThreadedReadDevice base. Open and OpenAsyncInternal both
 * close any old link, cancel discovery, and pick the device's first advertised UUID or a fixed
 * fallback. They then connect, open the base, and register a DisconnectReceiver whose flag makes
 * Read fail after an ACL disconnect for this address; only the async path pairs first. OnClose
 * unregisters that receiver and closes the socket. An optional ReceiveMonitor, fed by
 * InternalRead, writes a configured no-op string when data keeps arriving past a time window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Java.Util;
using CalnoRen.Devices;
using CalnoRen.CalbeNia.Comm;
using CalnoRen.CalbeNia.Utils;

namespace CalnoRen.CalbeNia.Comm
{
    public class BlueToothDevice : ThreadedReadDevice, IAndroidDevice
    {
        /// <summary>
        /// Used only when the remote device reports no service UUIDs.
        /// </summary>
        private readonly UUID _uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        private BluetoothDevice device;
        private BluetoothSocket socket;
        private System.IO.Stream inStream;
        private System.IO.Stream outStream;
        private Context _context;
        private BluetoothAdapter _adapter;
        private DisconnectReceiver _broadcastReceiverExtended;

        /// <summary>
        /// monitorReceive and responseMonitor are always set together by EnableReceiveMonitor and
        /// DisableReceiveMonitor, so responseMonitor is non-null whenever the flag is true.
        /// </summary>
        bool monitorReceive;
        ReceiveMonitor responseMonitor;

        public BlueToothDevice(BluetoothDevice device)
        {
            this.device = device;
            DisableReceiveMonitor(); //default to the normal behavior (silence = error state)
        }

        #region overrides
        /// <summary>
        /// A fixed value reported to callers; the RFCOMM socket is not configured with it here.
        /// </summary>
        public override int Baudrate { get => 230400; }

        public override void Open()
        {
            // An open link is closed first, so the base open does not close the new socket.
            Close();
            //Get the BT Device
            BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService("bluetooth");
            _adapter = manager.Adapter;
            _adapter.CancelDiscovery();

            //single uuid for all devices we might be connecting to
            //when discovery service not allowed
            UUID uuid;
            // GetUuids can return null or an empty array, and then the fixed fallback is used;
            // when several UUIDs are listed, the first one is chosen.
            if (device.GetUuids() != null && device.GetUuids().Length > 0)
            {
                uuid = device.GetUuids()[0].Uuid;
            }
            else
            {
                uuid = _uuid;
            }

            socket = device.CreateRfcommSocketToServiceRecord(uuid);
            inStream = socket.InputStream;
            outStream = socket.OutputStream;
            // Cancel discovery because it will slow down the connection

            if (monitorReceive)
            {
                // Clears any running time window, so a new link does not start with a deadline
                // left over from the previous one.
                responseMonitor.ResetForNewRequest();
            }

            //connection to device by waiting-connecting
            socket.Connect();
            // The base is opened only after Connect returns; if Connect throws, the base is not
            // opened and no receiver is registered.
            base.Open();

            // A fresh receiver starts with deviceIsConnected set to true, so a disconnect seen on
            // an earlier link does not carry over into this one.
            _broadcastReceiverExtended = new DisconnectReceiver { deviceAddress = device.Address };

            _context = Android.App.Application.Context;

            var filter = new IntentFilter(BluetoothDevice.ActionAclDisconnected);

            _context.RegisterReceiver(_broadcastReceiverExtended, filter);

            //and a 500ms delay after, hoping the OnInitialize will also wait for buffer to be able to read
            Thread.Sleep(500);
        }

        protected override async Task OpenAsyncInternal()
        {
            Close();
            BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService("bluetooth");
            _adapter = manager.Adapter;
            _adapter.CancelDiscovery();

            // Only the async path pairs, and its boolean result is ignored, so the connect attempt
            // below runs even if bonding reported false.
            await BluetoothPairBondHelper.PairIfUnPaired(this.device);

            //single uuid for all devices we might be connecting to
            //when discovery service not allowed
            UUID uuid;
            if (device.GetUuids() != null && device.GetUuids().Length > 0)
            {
                uuid = device.GetUuids()[0].Uuid;
            }
            else
            {
                uuid = _uuid;
            }

            socket = device.CreateRfcommSocketToServiceRecord(uuid);
            inStream = socket.InputStream;
            outStream = socket.OutputStream;

            if (monitorReceive)
            {
                responseMonitor.ResetForNewRequest();
            }
            //connection to device by waiting-connecting
            await socket.ConnectAsync();

            await base.OpenAsyncInternal();

            _broadcastReceiverExtended = new DisconnectReceiver { deviceAddress = device.Address };

            _context = Android.App.Application.Context;

            var filter = new IntentFilter(BluetoothDevice.ActionAclDisconnected);

            _context.RegisterReceiver(_broadcastReceiverExtended, filter);

            //and a 500ms delay after, hoping the OnInitialize will also wait for buffer to be able to read
            await Task.Delay(500);
        }

        /// <summary>
        /// Exceptions are swallowed so that closing a half-opened or already dropped link does not
        /// throw; the receiver is unregistered before the socket is closed.
        /// </summary>
        protected override void OnClose()
        {
            try
            {
                if (_context != null)
                {

                    if (_broadcastReceiverExtended != null)
                    {
                        _context.UnregisterReceiver(_broadcastReceiverExtended);
                        _broadcastReceiverExtended.Dispose();
                        _broadcastReceiverExtended = null;
                    }
                }
                
                if(socket.IsConnected)
                {
                    socket.Close();
                }
            }
            catch
            {
            }
        }

        public override string Read()
        {
            // The flag is written by the broadcast callback; once it is false, every later read
            // throws until a new Open replaces the receiver.
            if (!_broadcastReceiverExtended.deviceIsConnected)
            {
                throw new InvalidOperationException("Disconnected");
            }

            return base.Read();
        }

        protected override Task<string> ReadAsyncInternal()
        {
            if (!_broadcastReceiverExtended.deviceIsConnected)
            {
                throw new InvalidOperationException("Disconnected");
            }

            return base.ReadAsyncInternal();
        }

        public override void Write(string s)
        {
            // Encoding.ASCII produces one byte per character, so s.Length equals the byte count;
            // characters outside ASCII are sent as '?'.
            this.outStream.Write(Encoding.ASCII.GetBytes(s), 0, s.Length);
            this.outStream.Flush();
        }

        protected override Task WriteAsyncInternal(string s)
        {
            // The write itself is synchronous, and the task returned is already complete.
            Write(s);
            return Task.CompletedTask;
        }


        public override bool SupportsDownloading { get => false; }
        public override bool IsWireless { get => true; }
        public override bool IsProgramPortOnly { get => false; }
        

        protected override int InternalRead(byte[] buffer, int maxCount)
        {
            // Returns -1 instead of blocking in Read when nothing is buffered, and the monitor is
            // not notified in that case.
            if (!inStream.IsDataAvailable())
                return -1;
            var count = this.inStream.Read(buffer, 0, maxCount);

            if (monitorReceive)
            {
                // A count of 0 closes the monitor's window, while a positive count either starts
                // the window or checks it against the deadline.
                responseMonitor.NotifyPacket(count);
            }

            return count;
        }

        public override string ToString()
        {
            return device.Name;
        }

        public string GetMACAddress()
        {
            return device.Address;
        }

        public void EnableReceiveMonitor(string nopString, int totalMilliseconds)
        {
            monitorReceive = true;
            // The monitor writes through this.Write, so a ping goes out on the same output stream;
            // its constructor rejects a non-positive time or an empty string.
            this.responseMonitor = new ReceiveMonitor(this.Write, nopString, totalMilliseconds);
        }

        public void DisableReceiveMonitor()
        {
            monitorReceive = false;
            this.responseMonitor = null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BlueToothDevice;

            if (other != null)
            {
                // Two instances are equal when their devices have the same MAC address, even if
                // they hold different sockets.
                return other.device.Address == this.device.Address;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Tracks how long data keeps arriving. The first non-empty read opens a window of the
        /// configured length, and an empty read closes it. A non-empty read after the deadline
        /// sends the no-op string and closes the window. Example with 1000 ms: bytes at t=0 set the
        /// deadline to t=1000, bytes at t=400 change nothing, and bytes at t=1200 send the ping and
        /// reset, so the next bytes open a new window.
        /// </summary>
        private sealed class ReceiveMonitor
        {
            readonly Action<string> issueCommandFunc;
            readonly string nopString;
            readonly int milliseconds;

            DateTime? timeLimit;

            public ReceiveMonitor(Action<string> issueCommand, string nopString, int totalMilliseconds)
            {
                if (totalMilliseconds <= 0) { throw new ArgumentOutOfRangeException(nameof(totalMilliseconds), totalMilliseconds, "The total milliseconds must be positive."); }
                if (string.IsNullOrEmpty(nopString)) { throw new ArgumentException($"'{nameof(nopString)}' cannot be null or empty.", nameof(nopString)); }

                this.issueCommandFunc = issueCommand ?? throw new ArgumentNullException(nameof(issueCommand));
                this.nopString = nopString;
                this.milliseconds = totalMilliseconds;
            }

            internal void NotifyPacket(int bytesRead)
            {
                if(bytesRead <= 0) //empty, so make sure this is initialized (which it should be anyways)
                {
                    ResetForNewRequest();
                    return;
                }

                //at this point, we read bytes, so we need to confirm we are not beyond timeout (if it exists)

                if (!timeLimit.HasValue)
                {
                    timeLimit = DateTime.Now + TimeSpan.FromMilliseconds(this.milliseconds);
                    return;
                }

                if(DateTime.Now > timeLimit)
                {
                    Android.Util.Log.Debug("DEBUG", string.Format("Receive timeout exceeded \"{0}\" ms of waiting. Pinging device using \"{1}\".", milliseconds, nopString));
                    ResetForNewRequest();
                    issueCommandFunc(nopString);
                }
            }

            internal void ResetForNewRequest()
            {
                timeLimit = null;
            }
        }

        /// <summary>
        /// Marks the link as lost on an ACL disconnect broadcast for this link's device address.
        /// </summary>
        private sealed class DisconnectReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Written by OnReceive and read by Read; it starts as true and only ever changes from
            /// true to false.
            /// </summary>
            internal bool deviceIsConnected;
            internal string deviceAddress;

            public DisconnectReceiver()
            {
                deviceIsConnected = true;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothDevice.ActionAclDisconnected)
                {
                    var dropped = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    // A broadcast without a device extra is also treated as this link dropping.
                    if (dropped == null || dropped.Address == deviceAddress)
                    {
                        deviceIsConnected = false;
                    }
                }
            }
        }
        
    }
}
