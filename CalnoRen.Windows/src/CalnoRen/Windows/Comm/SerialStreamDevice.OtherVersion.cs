using System.IO.Ports;

namespace CalnoRen.Windows.Comm
{
    /// <summary>
    /// Class to wrap SerialPort in a StreamDevice so they can be used for remote devices.
    /// </summary>
    public class SerialStreamDevice : StreamDevice, System.IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerialStreamDevice" /> class.
        /// </summary>
        /// <param name="port">The COM port</param>
        /// <param name="timeoutMS">The timeout in milliseconds</param>
        public SerialStreamDevice(SerialPort port, int timeoutMS = 5000) : base(timeoutMS)
        {
            // The timeout goes only to the base class; the port's own ReadTimeout and WriteTimeout
            // stay as the caller set them.
            SerialPort = port;
        }

        /// <summary>
        /// Gets the serial port.
        /// </summary>
        public SerialPort SerialPort { get; private set; }

        protected override void Write(string data)
        {
            // The port's Encoding is used, which is ASCII by default, so characters above 0x7F
            // become '?'.
            SerialPort.Write(data);
        }

        protected override int Read(byte[] buff)
        {
            // This may return fewer bytes than the buffer holds.
            return SerialPort.Read(buff, 0, buff.Length);
        }

        protected override int DataAvailable()
        {
            return SerialPort.BytesToRead;
        }

        /// <summary>
        /// Releases the SerialStreamDevice and the serial port. This should be called when releasing the resource.
        /// </summary>
        public void Dispose()
        {
            // The port is neither closed nor disposed here; its owner must release it.
            SerialPort = null;
        }
    }
}
