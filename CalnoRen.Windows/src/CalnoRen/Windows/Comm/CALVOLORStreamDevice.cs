/*
 * Plugs a CALVOLORPort into StreamDevice's command/response logic by supplying its raw read, write
 * and bytes-available hooks.
 */
namespace CalnoRen.Windows.Comm
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    public class CALVOLORStreamDevice : StreamDevice, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CALVOLORPort _calvolorPort;

        internal CALVOLORStreamDevice(CALVOLORPort calvolorPort, int timeout = 0x7d0) : base(timeout)
        {
            this._calvolorPort = calvolorPort;
            // The same number, 0x7d0 = 2000 by default, is given to the port for both of its
            // timeouts and is also kept by the base class as its millisecond deadline.
            this._calvolorPort.SetTimeouts((uint) timeout, (uint) timeout);
        }

        protected override int DataAvailable() =>
            this._calvolorPort.DataAvailable;

        public void Dispose()
        {
            // Only the reference is dropped; the port is not closed, and any later call on this
            // device fails with NullReferenceException.
            this._calvolorPort = null;
        }

        protected override int Read(byte[] buff) =>
            ((int) this._calvolorPort.Read(buff, (uint) buff.Length));

        protected override void Write(string data)
        {
            // Each char is cast to a byte, keeping only its low 8 bits, so characters above 0xFF
            // do not survive.
            byte[] buffer = ((from c in data select ((byte) c)).ToArray<byte>());
            this._calvolorPort.Write(buffer, buffer.Length);
        }
    }
}
