/*
 * Finds USB serial ports through WMI and keeps those whose PNPDeviceID contains a known VID/PID
 * pair. Each match becomes a serial-port device whose protocol comes from the same table index.
 * Discovery parses the COM name out of the WMI Caption and keeps the last segment of the PNP ID as
 * a USB port identifier. After a device reboot, reconnection closes the port, waits, and then
 * polls until the device appears again. SAMBA-style protocols are found again by that port
 * identifier, and HVGA-style protocols by the registry value cached in _btMac. Open re-reads that
 * registry value before opening, using whatever fields the reconnect updated.
 */
using Microsoft.Win32;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Windows.Comm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Windows.Devices
{
    public class USBCDCDevice : SerialPortDevice
    {
        /// <summary>
        /// The three arrays are read together by index: entry i of the VID/PID list selects display
        /// prefix i and protocol i, so all three must keep the same length and order. For example,
        /// an ID matching entry 2 gives protocol DFU_MSPnoYS_SAMBA.
        /// </summary>
        private static string[] USB_VID_PIDS = new string[] { @"VID_0403&PID_7032", @"VID_1209&PID_C0DD", @"VID_1209&PID_8B80", @"VID_1209&PID_8B81" };
        private static string[] USB_DISP_PREFIX = new string[] { "EmStat Pico Port", "EmStat3+", "MultiEmStat+", "MultiEmStat+" };
        private static DeviceProtocol[] DeviceProtocols = new DeviceProtocol[] { DeviceProtocol.PicoFT, DeviceProtocol.PicoHVGA, DeviceProtocol.DFU_MSPnoYS_SAMBA, DeviceProtocol.DFU_MSPnoYS_HVGA };
        /// <summary>
        /// DeviceProtocol must be set before getBTMac runs, because that method uses the protocol
        /// to decide whether to read the registry at all. The third base argument is passed empty,
        /// and the baud rate defaults to 230400.
        /// </summary>
        public USBCDCDevice(string portname, string displayName, string usbHubPortID, DeviceProtocol deviceProtocol, string deviceID, int baudrate = 230400)
            : base(portname, baudrate, string.Empty)
        {
            _displayName = displayName;
            _usbHubPortID = usbHubPortID;
            _deviceID = deviceID;
            DeviceProtocol = deviceProtocol;
            getBTMac(deviceID); //get mac address
        }

        private string _displayName;
        /// <summary>
        /// Last segment of the PNP device ID, after its final backslash. The SAMBA reconnect looks
        /// for ports whose PNPDeviceID ends with it.
        /// </summary>
        private string _usbHubPortID;
        /// <summary>
        /// Full PNP device ID. getBTMac also uses it as the registry path under Enum.
        /// </summary>
        private string _deviceID;
        /// <summary>
        /// String read by getBTMac from the registry value CurrentConfig. The HVGA reconnect uses
        /// it as the key to recognise the same device again.
        /// </summary>
        private string _btMac;

        public override string ToString() { return _displayName; }
        /// <summary>
        /// The block delay is ignored, and the whole string goes to the base write.
        /// </summary>
        public override Task WriteAsync(string s, int delayBetweenBlocks) { return base.WriteAsync(s); }

        #region re-open

        /// <summary>
        /// Re-reads _btMac from the current _deviceID on every open, so a device ID changed by a
        /// reconnect is used before the port opens.
        /// </summary>
        public override void Open(int baudrate)
        {
            getBTMac(_deviceID);
            base.Open(baudrate);
        }
        public override Task OpenAsync(int baudrate)
        {
            getBTMac(_deviceID);
            return base.OpenAsync(baudrate);
        }

        #endregion

        /// <summary>
        /// Raises the read timeout to 10 s while in download mode. LeaveDownloadMode sets it back
        /// to 100 ms.
        /// </summary>
        public override void EnterDownloadMode()
        {
            SerialPort.ReadTimeout = 10000;
        }
        public override void LeaveDownloadMode()
        {
            SerialPort.ReadTimeout = 100;
        }

        /// <summary>
        /// Picks how to find the device again from the current protocol. Any value other than the
        /// four protocols in the table throws before the port is touched. A timeout of -1 retries
        /// with no limit.
        /// </summary>
        public override void Reconnect(int timeout = -1)
        {
            switch (DeviceProtocol)
            {
                default:
                    throw new ArgumentOutOfRangeException();
                case DeviceProtocol.PicoFT:
                case DeviceProtocol.DFU_MSPnoYS_SAMBA:
                    tryOpenSAMBA(timeout);
                    break;
                case DeviceProtocol.PicoHVGA:
                case DeviceProtocol.DFU_MSPnoYS_HVGA:
                    tryOpenHVGA(timeout);
                    break;
            }
        }
        public override Task ReconnectAsync(int timeout = -1)
        {
            switch (DeviceProtocol)
            {
                default:
                    throw new ArgumentOutOfRangeException();
                case DeviceProtocol.PicoFT:
                case DeviceProtocol.DFU_MSPnoYS_SAMBA:
                    return tryOpenSAMBAAsync(timeout);
                case DeviceProtocol.PicoHVGA:
                case DeviceProtocol.DFU_MSPnoYS_HVGA:
                    return tryOpenHVGAAsync(timeout);
            }
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted WQL string by doubling backslashes and escaping
        /// single quotes, while null is returned unchanged. For example, a\b'c becomes a\\b\'c.
        /// </summary>
        private static string escapeWql(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Closes the port, waits 3 s, then polls WMI for USB serial ports whose PNPDeviceID ends
        /// with the stored port identifier. The first one with a known VID/PID and a readable COM
        /// name supplies the new port name, protocol and device ID, and then Open and ClearBuffer
        /// run. A pass that throws closes the port and waits 1 s, while a pass that finds nothing
        /// starts the next pass at once.
        /// </summary>
        private void tryOpenSAMBA(int timeout)
        {
            try { if (SerialPort.IsOpen) SerialPort.Close(); } catch { }
            Thread.Sleep(3000); //wait for reboot and port to close on app side

            //try and reopen
            DateTime dtTimeOut = DateTime.Now.AddMilliseconds(timeout);
            string droppedPort;
            do
            {
                //find device
                try
                {
                    using (var searcher = new ManagementObjectSearcher("Select * From Win32_SerialPort Where Description Like 'USB %' And PNPDeviceID Like '%" + escapeWql(_usbHubPortID) + "'"))
                        using (var collection = searcher.Get().GetEnumerator())
                            while (collection.MoveNext())
                            {
                                ManagementObject obj = (ManagementObject)collection.Current;
                                string deviceID = (string)obj["PNPDeviceID"];
                                for (int i = 0; i < USB_VID_PIDS.Length; i++)
                                {
                                    if (deviceID.Contains(USB_VID_PIDS[i]))
                                    {
                                        droppedPort = obj["Caption"].ToString(); //try extract port name from caption
                                        // For a caption such as "USB Serial Device (COM7)",
                                        // IndexOf finds "(COM" and +1 skips the parenthesis,
                                        // leaving "COM7)". Then j = 4 cuts it down to "COM7".
                                        droppedPort = droppedPort.Substring(droppedPort.IndexOf("(COM", StringComparison.OrdinalIgnoreCase) + 1);
                                        int j = droppedPort.IndexOf(")");
                                        if (j != -1)
                                        {
                                            Thread.Sleep(1000); //wait for serial port to initialiaze
                                            portname = droppedPort.Substring(0, j);
                                            // Protocol and device ID are stored before Open, so
                                            // Open's getBTMac reads the registry for the device
                                            // just found.
                                            DeviceProtocol = DeviceProtocols[i];
                                            _deviceID = deviceID;
                                            Open(_baudrate);
                                            ClearBuffer();
                                            return;
                                        }
                                    }
                                }
                            }
                }
                catch
                {
                    // Failures in Close or in the delay are swallowed so that polling goes on.
                    try { Close(); Thread.Sleep(1000); } catch { }
                }
            } while (timeout == -1 || DateTime.Now < dtTimeOut);

            throw new TimeoutException("Could not re-establish connection to device.");
        }
        /// <summary>
        /// Async version of tryOpenSAMBA, using Task.Delay instead of Thread.Sleep and awaiting the
        /// open and the buffer clear. Timing and matching are the same.
        /// </summary>
        private async Task tryOpenSAMBAAsync(int timeout)
        {
            try { if (SerialPort.IsOpen) SerialPort.Close(); } catch { }
            await Task.Delay(3000); //wait for reboot and port to close on app side

            //try and reopen
            DateTime dtTimeOut = DateTime.Now.AddMilliseconds(timeout);
            string droppedPort;
            do
            {
           
                try
                {

                    //find device
                    using (var searcher = new ManagementObjectSearcher("Select * From Win32_SerialPort Where Description Like 'USB %' And PNPDeviceID Like '%" + escapeWql(_usbHubPortID) + "'"))
                        using (var collection = searcher.Get().GetEnumerator())
                            while (collection.MoveNext())
                            {
                                ManagementObject obj = (ManagementObject)collection.Current;
                                string deviceID = (string)obj["PNPDeviceID"];
                                for (int i = 0; i < USB_VID_PIDS.Length; i++)
                                {
                                    if (deviceID.Contains(USB_VID_PIDS[i]))
                                    {
                                        droppedPort = obj["Caption"].ToString(); //try extract port name from caption
                                        droppedPort = droppedPort.Substring(droppedPort.IndexOf("(COM", StringComparison.OrdinalIgnoreCase) + 1);
                                        int j = droppedPort.IndexOf(")");
                                        if (j != -1)
                                        {
                                            await Task.Delay(1000); //wait for serial port to initialiaze
                                            portname = droppedPort.Substring(0, j);
                                            DeviceProtocol = DeviceProtocols[i];
                                            _deviceID = deviceID;
                                            await OpenAsync(_baudrate);
                                            await ClearBufferAsync();
                                            return;
                                        }
                                    }
                                }
                            }
                }
                catch
                {
                    try { Close(); await Task.Delay(1000); } catch { }
                }
            } while (timeout == -1 || DateTime.Now < dtTimeOut);

            throw new TimeoutException("Could not re-establish connection to device.");
        }

        /// <summary>
        /// Closes the port, waits 3 s, then runs a full discovery on each pass. It takes the first
        /// device found whose _btMac equals this one's and copies its port name, protocol, display
        /// name, port identifier and device ID before opening. Each discovered instance reads its
        /// own _btMac in its constructor, which is what the comparison relies on.
        /// </summary>
        private void tryOpenHVGA(int timeout)
        {
            try { if (SerialPort.IsOpen) SerialPort.Close(); } catch { }
            Thread.Sleep(3000); //wait for reboot and port to close on app side

            //try and reopen
            DateTime dtTimeOut = DateTime.Now.AddMilliseconds(timeout);
            do
            {
                try
                {
                    string error = String.Empty;
                    foreach (USBCDCDevice foundDevice in DiscoverDevices(ref error))
                    {
                        if (foundDevice._btMac == _btMac)
                        {
                            this.portname = foundDevice.portname;
                            this.DeviceProtocol = foundDevice.DeviceProtocol;
                            this._displayName = foundDevice._displayName;
                            this._usbHubPortID = foundDevice._usbHubPortID;
                            this._deviceID = foundDevice._deviceID;
                            Open(this._baudrate);
                            ClearBuffer();
                            return;
                        }
                    }
                    // When nothing matches, this exception sends the pass to the catch below,
                    // which closes, waits 1 s and retries.
                    throw new Exception("Device is not CalnoRen.");
                }
                catch (Exception)
                {
                    try { Close(); Thread.Sleep(1000); } catch { }
                }
            } while (timeout == -1 || DateTime.Now < dtTimeOut);
            throw new TimeoutException("Could not re-establish connection to device.");
        }
        /// <summary>
        /// Same as tryOpenHVGA, but it discovers through DiscoverDevicesAsync. That method also
        /// throws when discovery reports an access error, and that exception is caught and retried
        /// the same way.
        /// </summary>
        private async Task tryOpenHVGAAsync(int timeout)
        {
            try { if (SerialPort.IsOpen) SerialPort.Close(); } catch { }
            await Task.Delay(3000); //wait for reboot and port to close on app side

            //try and reopen
            DateTime dtTimeOut = DateTime.Now.AddMilliseconds(timeout);
            do
            {
                try
                {
                    foreach (USBCDCDevice foundDevice in await DiscoverDevicesAsync())
                    {
                        if (foundDevice._btMac == _btMac)
                        {
                            this.portname = foundDevice.portname;
                            this.DeviceProtocol = foundDevice.DeviceProtocol;
                            this._displayName = foundDevice._displayName;
                            this._usbHubPortID = foundDevice._usbHubPortID;
                            this._deviceID = foundDevice._deviceID;
                            await OpenAsync(this._baudrate);
                            await ClearBufferAsync();
                            return;
                        }
                    }
                    throw new Exception("Device is not CalnoRen.");
                }
                catch (Exception)
                {
                    try { Close(); await Task.Delay(1000); } catch { }
                }
            } while (timeout == -1 || DateTime.Now < dtTimeOut);
            throw new TimeoutException("Could not re-establish connection to device.");
        }

        /// <summary>
        /// Picks the uploader from the protocol. SAMBA-style protocols get a SAMBAUploader over the
        /// raw port stream with the values shown, and HVGA-style protocols get an HVGAUploader
        /// built on the SerialPort itself. Any other value throws IndexOutOfRangeException, not the
        /// ArgumentOutOfRangeException that Reconnect throws.
        /// </summary>
        public override FirmwareUploader GetFirmwareUploader()
        {
            switch (DeviceProtocol)
            {
                default:
                    throw new IndexOutOfRangeException();
                case DeviceProtocol.PicoFT:
                case DeviceProtocol.DFU_MSPnoYS_SAMBA:
                    return new SAMBAUploader(SerialPort.BaseStream, 32768, false);
                case DeviceProtocol.PicoHVGA:
                case DeviceProtocol.DFU_MSPnoYS_HVGA:
                    return new HVGAUploader(SerialPort);
            }
        }

        /// <summary>
        /// Passes the call straight to DiscoverDevices.
        /// </summary>
        public static List<Device> DiscoverDevicesMatlab(ref string error)
        {
            return DiscoverDevices(ref error);
        }
        /// <summary>
        /// Queries WMI for serial ports whose Description starts with "USB ". For each VID/PID
        /// entry found in a port's PNPDeviceID, it creates a device when a closing parenthesis
        /// follows the COM name. If building the searcher throws UnauthorizedAccessException, error
        /// is set and an empty list is returned. Otherwise error keeps the value passed in.
        /// </summary>
        public static List<Device> DiscoverDevices(ref string error)
        {
            ManagementObjectSearcher searcher;
            try { searcher = new ManagementObjectSearcher("Select * From Win32_SerialPort Where Description Like 'USB %'"); }
            catch (UnauthorizedAccessException)
            {
                error = "Access denied when searching for devices. Usually this means the necessary drivers for the device could not be installed. Please check your Windows Device Manager, you should see your device as likely \"EmStat3+\" or \"MultiEmStat+\". If the device has an error icon on it, you need to reinstall the drivers.";
                return new List<Device>();
            }

            List<Device> foundDevices = new List<Device>();
            // One running number, starting at 1, is shared by all matches, so the first two
            // devices found get "#1" and "#2" even if their prefixes differ.
            int iFoundCnt = 1;
            using (var collection = searcher.Get().GetEnumerator())
            {
                string deviceID;
                string portname;
                int i;
                while (collection.MoveNext())
                {
                    ManagementObject obj = (ManagementObject)collection.Current;
                    deviceID = (string) obj["PNPDeviceID"];
                    for (i = 0; i < USB_VID_PIDS.Length; i++)
                    {
                        if (deviceID.Contains(USB_VID_PIDS[i]))
                        {
                            // For an ID ending in \6&ABC&0&2, this keeps 6&ABC&0&2.
                            string usbHubPortID = deviceID.Substring(deviceID.LastIndexOf('\\') + 1);
                            portname = obj["Caption"].ToString(); //try extract port name from caption
                            portname = portname.Substring(portname.IndexOf("(COM", StringComparison.OrdinalIgnoreCase) + 1);
                            int j = portname.IndexOf(")");
                            if (j != -1)
                            {
                                portname = portname.Substring(0, j);
                                foundDevices.Add(new USBCDCDevice(portname, string.Format("{0} #{1}", USB_DISP_PREFIX[i], iFoundCnt++), usbHubPortID, DeviceProtocols[i], deviceID));
                            }
                        }
                    }
                }
            }
            return foundDevices;
        }
        /// <summary>
        /// Runs the synchronous discovery on the thread pool. A non-empty error string is thrown as
        /// an exception instead of returning an empty list.
        /// </summary>
        public static async Task<List<Device>> DiscoverDevicesAsync()
        {
            string discoverError = string.Empty;
            List<Device> devices = await Task.Run(() => DiscoverDevices(ref discoverError));
            if (!String.IsNullOrEmpty(discoverError))
                throw new Exception(discoverError);
            return devices;
        }

        /// <summary>
        /// HasFlag is called on DFU_MSPnoYS_HVGA with the current protocol as its argument, so the
        /// test passes when every bit set in the current protocol is also set in DFU_MSPnoYS_HVGA.
        /// When it passes, the CurrentConfig value under
        /// HKLM\SYSTEM\CurrentControlSet\Enum\&lt;deviceID&gt; is read as a string into _btMac.
        /// Otherwise _btMac keeps its earlier value.
        /// </summary>
        private void getBTMac(string deviceID)
        {
            //only needed for devices with MAC base serial ID
            if (DeviceProtocol.DFU_MSPnoYS_HVGA.HasFlag(DeviceProtocol))
            {
                using (RegistryKey usbDevKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + deviceID))
                    _btMac = (string)usbDevKey.GetValue("CurrentConfig");
            }
        }
    }
}
