using System.Linq;

namespace CalnoRen.Windows.Comm
{
    /// <summary>
    /// Class to wrap FTDIPORT in a StreamDevice.
    /// </summary>
    public class CALVOLORStreamDevice : StreamDevice, System.IDisposable
    {
        internal CALVOLORStreamDevice(CALVOLORPort port, int timeoutMS = 2000) : base(timeoutMS)
        {
            CALVOLORPort = port;
            // One timeout serves both reads and writes; the cast to uint turns a negative value
            // into a very large timeout.
            CALVOLORPort.SetTimeouts((uint)timeoutMS, (uint)timeoutMS);
        }

        private CALVOLORPort CALVOLORPort
        {
            get; set;
        }

        protected override void Write(string data)
        {
            // Each char keeps only its low byte, so U+00B5 goes out as 0xB5; characters above
            // U+00FF lose their high byte.
            byte[] arr = data.Select(c => (byte)c).ToArray(); //this is for the encoding problem when special character (eg. micro sign) is converted to byte
            _ = CALVOLORPort.Write(arr, arr.Length);
        }

        protected override int Read(byte[] buff)
        {
            return (int)CALVOLORPort.Read(buff, (uint)buff.Length);
        }

        protected override int DataAvailable()
        {
            return CALVOLORPort.DataAvailable;
        }

        /// <summary>
        /// Releases the FTDIPORT. This should be called when releasing the resource.
        /// </summary>
        public void Dispose()
        {
            // This only drops the reference and does not close the port; any later call throws
            // NullReferenceException.
            CALVOLORPort = null;
        }
    }
}
