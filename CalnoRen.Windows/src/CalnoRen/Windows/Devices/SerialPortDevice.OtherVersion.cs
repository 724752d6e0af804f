/*
 * Wraps a serial port as a Device that exchanges ASCII text. Open first tries the stored baud
 * rate, checks the link with TestConnection, and if that fails closes and reopens at 57600. The
 * async methods run the blocking port calls on the thread pool. Open clears and Close sets the
 * _isClosed flag, which ReadInternal uses to swallow errors raised after Close and return an empty
 * string. Discovery creates one unopened device per port name.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using CalnoRen.Comm;
using CalnoRen.Devices;
using System.Text;
using System.Threading.Tasks;
using CalnoRen.Windows.Comm;

namespace CalnoRen.Windows.Devices
{
    public class SerialPortDevice : Device
    {
        /// <summary>
        /// Port name such as the ones GetPortNames returns; it is the device's identity for
        /// ToString and Equals.
        /// </summary>
        protected string portname;
        public SerialPort SerialPort;

        /// <summary>
        /// Starts as the constructor value, 230400 by default, and is overwritten with the rate
        /// Open actually used, so after the fallback Baudrate reports 57600.
        /// </summary>
        protected int _baudrate;

        public SerialPortDevice(string portname, int baudrate = 230400)
        {
            this.portname = portname;
            _baudrate = baudrate;
            DeviceProtocol = DeviceProtocol.BENCHTOP;
        }

        public override string ToString() => portname;

        public override int Baudrate => _baudrate;

        /// <summary>
        /// TestConnection needs an open port, and Close must come before the retry because the
        /// retry builds a second SerialPort on the same port name.
        /// </summary>
        public override void Open()
        {
            Open(_baudrate);

            if (!TestConnection())
            {
                Close();
                Open(57600); // Uart Z for some reason only works at 57600!
            }
        }

        public override async Task OpenAsync()
        {
            try
            {
                await OpenAsync(_baudrate).ConfigureAwait(false);

                if (await TestConnectionAsync().ConfigureAwait(false) == false)
                {
                    Close();
                    await OpenAsync(57600).ConfigureAwait(false); // Uart Z for some reason only works at 57600!
                }
            }
            catch (Exception) when (!_isClosed)
            {
                throw;
            }
        }

        public override void Open(int baudrate)
        {
            // Every call replaces the SerialPort field with a new object using 8 data bits, no
            // parity and one stop bit.
            SerialPort = new SerialPort(portname, baudrate, Parity.None, 8, StopBits.One);
            SerialPort.ReadBufferSize = BufferSize;
            SerialPort.DtrEnable = true; // Needed on win CE for some reason. Otherwise data is not read until the buffer is full or a large gap of time has passed.
            SerialPort.Open();
            // 100 ms is the normal read timeout that LeaveDownloadMode restores.
            SerialPort.ReadTimeout = 100;
            _baudrate = baudrate;
            _isClosed = false;
        }

        public override async Task OpenAsync(int baudrate)
        {
            await Task.Run(() => Open(baudrate)).ConfigureAwait(false);
        }
        public override string Read()
        {
            try
            {
                // Takes only bytes already buffered; with none buffered the array is empty and an
                // empty string comes back without waiting.
                byte[] arr = new byte[SerialPort.BytesToRead];
                int lenarr = SerialPort.Read(arr, 0, arr.Length);
                return Encoding.ASCII.GetString(arr, 0, lenarr);
            }
            catch (TimeoutException) { return string.Empty; }
        }

        public override async Task<string> ReadAsync()
        {
            return await Task.Run(ReadInternal).ConfigureAwait(false);
        }

        /// <summary>
        /// Polls every 5 ms for up to about 20 ms until any byte is buffered. For example, a byte
        /// arriving at 12 ms is seen on the next poll, while silence for 20 ms yields an empty
        /// string.
        /// </summary>
        private async Task<string> ReadInternal()
        {
            try
            {
                DateTime timeout = DateTime.Now + TimeSpan.FromMilliseconds(20);
                int count;
                do
                {
                    count = SerialPort.BytesToRead;
                    if (count == 0)
                        await Task.Delay(5).ConfigureAwait(false);
                    else
                        break;
                } while (DateTime.Now < timeout);

                // BytesToRead is read again so that bytes arriving after the last poll are
                // included.
                byte[] arr = new byte[SerialPort.BytesToRead];

                if (arr.Length > 0)
                {
                    try
                    {
                        int lenarr = SerialPort.Read(arr, 0, arr.Length);
                        return Encoding.ASCII.GetString(arr, 0, lenarr);
                    }
                    catch (TimeoutException) { }
                }
            }
            catch (Exception) when (!_isClosed)
            {
                throw;
            }
            catch (Exception) { }
            return string.Empty;
        }

        public override void Write(string s) => SerialPort.Write(s);

        public override async Task WriteAsync(string s)
        {
            try
            {
                await Task.Run(() => SerialPort.Write(s)).ConfigureAwait(false);
            }
            catch (Exception) when (!_isClosed)
            {
                throw;
            }
        }

        public override void Close()
        {
            try             // fix the exception that occurs when attempting to close a port that is already closed
            {               // http://stackoverflow.com/questions/390643/native-c-sharp-serial-port-exception-after-port-closed
                // Set before the port is closed, so an async read failing because of this close
                // already sees the flag.
                _isClosed = true;
                if (SerialPort.IsOpen)
                {
                    SerialPort.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public override void EnterDownloadMode()
        {
            // Changes the settings of the open port in place. LeaveDownloadMode restores only the
            // timeout, so the port stays at 9600 until it is reopened.
            SerialPort.ReadTimeout = 3000;
            SerialPort.BaudRate = 9600;
        }

        public override void LeaveDownloadMode() => SerialPort.ReadTimeout = 100;

        /// <summary>
        /// Each port name becomes a device with the default baud rate; none is opened or tested
        /// here.
        /// </summary>
        public static List<Device> DiscoverDevices(ref string errors)
        {
            string[] ports = SerialPort.GetPortNames();
            List<Device> devices = new List<Device>();
            for (int i = 0; i < ports.Length; i++)
                devices.Add(new SerialPortDevice(ports[i]));
            return devices;
        }

        public static async Task<List<Device>> DiscoverDevicesAsync()
        {
            return await Task.Run(() => { string _ = string.Empty; return DiscoverDevices(ref _); }).ConfigureAwait(false);
        }

        public override bool SupportsDownloading => true;

        public override bool IsWireless => false;

        public override FirmwareUploader GetFirmwareUploader()
        {
            // The uploader works on the port's underlying stream, so the port must already be
            // open.
            ADUCUploader p = new ADUCUploader(SerialPort.BaseStream);
            return p;
        }

        /// <summary>
        /// Two devices are equal when their port names match, whatever their baud rate or open
        /// state.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            SerialPortDevice port = obj as SerialPortDevice;
            if ((object)port != null)
            {
                if (port.portname == portname)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
