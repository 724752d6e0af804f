using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Collections.Generic;
using CalnoRen.Comm;
using System.Text;
using CalnoRen.Devices;
using System.Diagnostics;
using System.Threading;

namespace CalnoRen.Windows.Devices
{
    /// <summary>
    /// Serial (COM) port connection to an instrument, speaking SCPI by default.
    /// </summary>
    public class SerialPortDevice : Device
    {
        protected string portname;
        public SerialPort SerialPort;
        protected int _baudrate;
        private string _productdescription;
        private int _baudrateBeforeDownload;

        /// <summary>
        /// Serial port device
        /// </summary>
        /// <param name="portname">name of the serial port (on Windows COM1; on Linux dev/ttyXXXX)</param>
        /// <param name="baudrate">baud rate of the serial port</param>
        public SerialPortDevice(string portname, int baudrate=230400, string displayName="")
        {
            this.portname = portname;
            this._baudrate = baudrate;
            this._productdescription = displayName;
            this.DeviceProtocol = CalnoRen.Devices.DeviceProtocol.SCPI;
        }

        public override string ToString()
        {
            // The display name is used when given, otherwise the port name.
            if (!string.IsNullOrEmpty(this._productdescription))
                return this._productdescription;
            else
                return this.portname;
        }

        /// <summary>
        /// Get the baudrate of this connection
        /// </summary>
        public override int Baudrate
        {
            get { return this._baudrate; }
        }

        /// <summary>
        /// Opens a serial port connection
        /// </summary>
        public override void Open()
        {
            this.Open(this._baudrate);

            System.Threading.Thread.Sleep(100);
            if (!this.TestConnection())
            {
                this.Close();
                int baud = this._baudrate;
                // If the instrument does not answer at the requested rate, the port is reopened at
                // 57600 without a second test. Open(57600) overwrites _baudrate, so the requested
                // rate is put back and Baudrate keeps reporting it while the port runs at 57600.
                this.Open(57600);
                this._baudrate = baud;
            }
        }

        /// <summary>
        /// Open the serial port connection asynchronously
        /// </summary>
        /// <returns></returns>
        public override async Task OpenAsync()
        {
            try
            {
                await OpenAsync(this._baudrate);
                await Task.Delay(100);
                if (!(await this.TestConnectionAsync()))
                {
                    this.Close();
                    this._isClosed = false;
                    int baud = this._baudrate;
                    await this.OpenAsync(57600);
                    this._baudrate = baud;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown only while the device counts as open. Failures caused by
                // a concurrent Close, which sets _isClosed first, are dropped.
                if (this._isClosed == false)
                    throw ex;
            }

        }

        /// <summary>
        /// Opens a serial port connection
        /// </summary>
        /// <param name="baudrate">baud rate of the connection</param>
        public override void Open(int baudrate)
        {
            // Each call creates a new SerialPort with 8 data bits, no parity and one stop bit.
            SerialPort = new SerialPort(portname, baudrate, Parity.None, 8, StopBits.One);
            // SerialPort rejects a ReadBufferSize change while open, so it is set before Open.
            SerialPort.ReadBufferSize = Device.BufferSize;
            SerialPort.DtrEnable = true;
         
            SerialPort.Open();
            this._isClosed = false;
            // Reached only if Open succeeded. On failure _baudrate and _isClosed keep their
            // previous values.
            this._baudrate = baudrate;
        }

        /// <summary>
        /// Open a serial port connection asynchronously
        /// </summary>
        /// <param name="baudrate">baud rate of the connection</param>
        /// <returns></returns>
        public override async Task OpenAsync(int baudrate)
        {
            await Task.Run(() => this.Open(baudrate)).ConfigureAwait(false);
        }

        /// <summary>
        /// Read data from the serial port
        /// </summary>
        /// <returns>a string representation of the data read</returns>
        public override string Read()
        {
            byte[] data;
            int goodlength;
            try
            {
                data = new byte[this.SerialPort.BytesToRead];
                goodlength = this.SerialPort.Read(data, 0, data.Length);
                // Encoding.ASCII turns bytes above 0x7F into '?'.
                return System.Text.Encoding.ASCII.GetString(data, 0, goodlength);
            }
            catch (TimeoutException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Read data from the serial port asynchronously
        /// </summary>
        /// <returns>a string representation of the data read</returns>
        public override Task<string> ReadAsync()
        {
            return ReadAsyncFB();
        }

        async Task<string> ReadAsyncFB()
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                int bytes = await BytesToReadAsync();
                // Polls in 5 ms steps for up to about 20 ms until the first bytes arrive. If none
                // arrive, the method returns an empty string.
                while (bytes == 0 && sw.ElapsedMilliseconds < 20)
                {
                    bytes = await BytesToReadAsync();
                    if (bytes == 0)
                        await Task.Delay(5);
                }
                // The count is read again because more bytes may have arrived since the loop
                // ended. The buffer is sized to exactly what is available.
                bytes = await BytesToReadAsync();
                byte[] buffer = new byte[bytes];
                if (buffer.Length > 0)
                {
                    try
                    {
                        int goodlength = await Task.Run(() => { return SerialPort.Read(buffer, 0, buffer.Length); });
                        return Encoding.ASCII.GetString(buffer, 0, goodlength);
                    }
                    catch (TimeoutException)
                    {
                        //do nothing
                    }
                }
            }
            catch (Exception ex)
            {
                if (this._isClosed == false)
                    throw ex;
            }
            // Reached on no data, on a read timeout, and on errors after Close.
            return string.Empty;
        }

        async Task<int> BytesToReadAsync()
        {
            return await Task.Run(() => { return this.SerialPort.BytesToRead; });
        }

        /// <summary>
        /// Write to the serial port
        /// </summary>
        /// <param name="s">string to write to the connection</param>
        public override void Write(string s)
        {
            this.SerialPort.Write(s);
        }

        public override async Task WriteAsync(string s)
        {
            try { await Task.Run(() => this.Write(s)); }
            catch (Exception ex) { if (this._isClosed == false) throw ex; }
        }
        /// <summary>
        /// Close the serial port
        /// </summary>
        public override void Close()
        {
            try
            {
                // Set before closing so async reads and writes failing because of this close
                // swallow their exceptions instead of throwing. Any exception from Close or
                // Dispose is ignored.
                this._isClosed = true;
                if (this.SerialPort.IsOpen)
                {
                    this.SerialPort.Close();
                    this.SerialPort.Dispose();
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Set the port to download-mode
        /// </summary>
        public override void EnterDownloadMode()
        {
            this.SerialPort.ReadTimeout = 3000;
            // Changes the rate on the already open port. Reads wait up to 3 s.
            this._baudrateBeforeDownload = this.SerialPort.BaudRate;
            this.SerialPort.BaudRate = 9600;
        }

        /// <summary>
        /// Exit download-mode
        /// </summary>
        public override void LeaveDownloadMode()
        {
            // The read timeout is set and the rate in use before download mode is restored.
            this.SerialPort.ReadTimeout = 100;
            if (this._baudrateBeforeDownload > 0)
            {
                this.SerialPort.BaudRate = this._baudrateBeforeDownload;
                this._baudrateBeforeDownload = 0;
            }
        }

        /// <summary>
        /// Discover devices connected to this serial port
        /// </summary>
        /// <param name="errors">Any errors that may have occurred</param>
        /// <returns>a list of devices found at this serial port</returns>
        public static List<CalnoRen.Devices.Device> DiscoverDevices(ref string errors)
        {
            // Every port name becomes a device at the default 230400 baud without being probed.
            // errors is never written.
            string[] ports = SerialPort.GetPortNames();
            var l = new List<Device>();

            for (var i = 0; i < ports.Length; i++)
            {
                l.Add(new SerialPortDevice(ports[i]));
            }

            return l;
        }

        /// <summary>
        /// Discover devices connected to this serial port asynchronously
        /// </summary>
        /// <returns>a list of devices found at this serial port</returns>
        public static async Task<List<CalnoRen.Devices.Device>> DiscoverDevicesAsync()
        {
            string errors = string.Empty;
            return await Task.Run(() =>
            {
                return DiscoverDevices(ref errors);
            });
        }

        /// <summary>
        /// Check whether this port type supports downloading
        /// </summary>
        public override bool SupportsDownloading
        {
            get { return true; }
        }

        /// <summary>
        /// Whether or not this port is a wireless port
        /// </summary>
        public override bool IsWireless
        {
            get { return false; }
        }

        /// <summary>
        /// Get a firmware uploader for this port
        /// </summary>
        /// <returns>a firmware uploader implementation for this port</returns>
        public override FirmwareUploader GetFirmwareUploader()
        {
            // Wraps the BaseStream of the current SerialPort, so the port must be open. A later
            // Open creates a new SerialPort that this uploader does not see.
            return new CalnoRen.Windows.Comm.ADUCUploader(this.SerialPort.BaseStream);
        }

        /// <summary>
        /// Determines if two ports are equal to each other
        /// </summary>
        /// <param name="obj">the port object to compare this instance to</param>
        /// <returns>a boolean indicating equality</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            SerialPortDevice port = obj as SerialPortDevice;

            if (port == null)
                return false;

            // Devices are equal when their port names match exactly, case-sensitively. Baud rate
            // and display name are ignored.
            if (port.portname == this.portname)
                return true;

            return false;
        }
    }
}
