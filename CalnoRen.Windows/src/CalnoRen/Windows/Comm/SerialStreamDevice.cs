/*
 * Supplies StreamDevice's byte hooks over a System.IO.Ports.SerialPort, with a 5000 ms default
 * response deadline.
 */
namespace CalnoRen.Windows.Comm
{
    using System;
    using System.Diagnostics;
    using System.IO.Ports;

    public class SerialStreamDevice : StreamDevice, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SerialPort _serialPort;

        public SerialStreamDevice(SerialPort port, int timeoutMS = 0x1388) : base(timeoutMS)
        {
            this.SetSerialPort(port);
        }

        protected override int DataAvailable() =>
            this.SerialPort.BytesToRead;

        public void Dispose()
        {
            // Only forgets the port; it is not closed, and later calls fail with
            // NullReferenceException.
            this.SetSerialPort(null);
        }

        protected override int Read(byte[] buff) =>
            this.SerialPort.Read(buff, 0, buff.Length);

        private void SetSerialPort(SerialPort port)
        {
            this._serialPort = port;
        }

        protected override void Write(string data)
        {
            // SerialPort.Write(string) encodes the text with the port's Encoding, not with the
            // per-char byte cast the CALVOLOR device uses.
            this.SerialPort.Write(data);
        }

        public SerialPort SerialPort =>
            this._serialPort;
    }
}
