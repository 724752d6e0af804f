/*
 * Finds and manages USB serial devices through WMI (System.Management). Discovery runs a WMI query
 * and keeps each result whose device ID contains one of the vendor strings. For each match it
 * takes the port name from the device's name text and records the last device-ID segment as the
 * hub port ID. Reconnect closes the port, waits, then queries again by that hub port ID, so the
 * device is reopened even if its port name has changed. The matched vendor index sets the device
 * type, and the device type sets the protocol.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Windows.Comm;

namespace CalnoRen.Windows.Devices
{
    /// <summary>
    /// MultiEmStat &amp; EmStat Pico - Full-speed USB supporting native serial and SAM-BA protocol
    /// </summary>
    public class USBCDCDevice : SerialPortDevice
    {
        enumDeviceType _deviceType;
        /// <summary>
        /// These three arrays run in parallel: the same index i picks the vendor string, the
        /// display name prefix and the device type, so their lengths and order must stay aligned.
        /// </summary>
        private static readonly string[] _vids = { StringResolver.LookupString(-1962101934), StringResolver.LookupString(-1962101942) };
        private static readonly string[] _deviceNames = { StringResolver.LookupString(-1962101918), StringResolver.LookupString(-1962101870) };
        private static readonly enumDeviceType[] _deviceTypes = { enumDeviceType.EmStatPico, enumDeviceType.MultiEmStat };
        private string _displayname;
        /// <summary>
        /// This is the device-ID segment after the last backslash, taken at discovery. Reconnect
        /// uses it to find the same device again.
        /// </summary>
        private string _usbHubPortID;

        /// <inheritdoc /> 
        public USBCDCDevice(string portname, string displayName, string usbHubPortID, enumDeviceType deviceType, int baudrate = 230400) : base(portname, baudrate)
        {
            this._deviceType = deviceType;
            this._displayname = displayName;
            _usbHubPortID = usbHubPortID;

            // The protocol depends only on the device type, and Reconnect repeats the same choice
            // after it refreshes the type.
            if (deviceType == enumDeviceType.MultiEmStat)
                DeviceProtocol = DeviceProtocol.PSProtocol3;
            else
                DeviceProtocol = DeviceProtocol.PSProtocol1;
        }

        /// <inheritdoc /> 
        public override string ToString()
        {
            return this._displayname;
        }

        /// <inheritdoc /> 
        public override void EnterDownloadMode()
        {
            // 3000 ms read timeout for download mode; LeaveDownloadMode sets it back to 100 ms.
            SerialPort.ReadTimeout = 3000;
        }
        /// <inheritdoc /> 
        public override void LeaveDownloadMode()
        {
            SerialPort.ReadTimeout = 100;
        }

        /// <inheritdoc /> 
        public override void Reconnect(int timeout = -1)
        {
            // Errors while closing are ignored, because the device may already be gone from the
            // system.
            try { if (SerialPort.IsOpen) SerialPort.Close(); } catch { }

            // Waits 3000 ms before the first search so the device has time to re-enumerate.
            System.Threading.Thread.Sleep(3000);
            // Sets the deadline. With timeout 5000, searches repeat for about 5 s and then throw
            // TimeoutException; with -1 the loop condition never ends the loop, so it retries
            // until a device is found.
            DateTime starttime = DateTime.Now + TimeSpan.FromMilliseconds(timeout);
            do
            {
                try
                {
                    // The query is built around the stored hub port ID, so only the device on the
                    // same physical port is matched.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringResolver.LookupString(-1962102613), StringResolver.LookupString(-1962102566) + _usbHubPortID + StringResolver.LookupString(-1962101985));
                    foreach (ManagementObject device in searcher.Get())
                    {
                        string deviceId = (string)device[StringResolver.LookupString(-1962102010)];
                        for (int i = 0; i < _vids.Length; i++)
                        {
                            if (deviceId.Contains(_vids[i]))
                            {
                                string name = device[StringResolver.LookupString(-1962110923)].ToString();
                                // Keeps the text after the looked-up marker. If what remains is
                                // "COM7)", idx2 is 4 and the port name becomes "COM7".
                                name = name.Substring(name.IndexOf(StringResolver.LookupString(-1962101961)) + 1);
                                int idx2 = name.IndexOf(')');
                                if (idx2 != -1)
                                {
                                    // Waits 1000 ms after finding the device and before opening
                                    // it.
                                    System.Threading.Thread.Sleep(1000);

                                    portname = name.Substring(0, idx2);
                                    // The device type is taken again from the matched vendor
                                    // index, so a device that changed type after re-enumeration
                                    // gets the correct protocol.
                                    _deviceType = _deviceTypes[i];
                                    if (_deviceType == enumDeviceType.MultiEmStat)
                                        DeviceProtocol = DeviceProtocol.PSProtocol3;
                                    else
                                        DeviceProtocol = DeviceProtocol.PSProtocol1;
                                    // Reopens with the stored baud rate under the new port name
                                    // and clears stale data before returning.
                                    Open(_baudrate);
                                    ClearBuffer();
                                    return;
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    // Any failure during the query or while opening closes the port and waits 1 s
                    // before the loop tries again.
                    try
                    {
                        Close();
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch { }
                }

            } while (timeout == -1 || DateTime.Now < starttime);
            // Reached only when a finite timeout has passed without a match.
            throw new TimeoutException(StringResolver.LookupString(-1962101960));
        }

        /// <inheritdoc /> 
        public async override Task ReconnectAsync(int timeout = -1)
        {
            // Same steps as Reconnect, but it awaits Task.Delay instead of sleeping, so the
            // calling thread is not blocked during the waits.
            try { if (SerialPort.IsOpen) SerialPort.Close(); } catch { }

            await Task.Delay(3000);
            DateTime starttime = DateTime.Now + TimeSpan.FromMilliseconds(timeout);
            do
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringResolver.LookupString(-1962102613), StringResolver.LookupString(-1962102566) + _usbHubPortID + StringResolver.LookupString(-1962101985));
                    foreach (ManagementObject device in searcher.Get())
                    {
                        string deviceId = (string)device[StringResolver.LookupString(-1962102010)];
                        for (int i = 0; i < _vids.Length; i++)
                        {
                            if (deviceId.Contains(_vids[i]))
                            {
                                string name = device[StringResolver.LookupString(-1962110923)].ToString();
                                name = name.Substring(name.IndexOf(StringResolver.LookupString(-1962101961)) + 1);
                                int idx2 = name.IndexOf(')');
                                if (idx2 != -1)
                                {
                                    await Task.Delay(1000);

                                    portname = name.Substring(0, idx2);
                                    _deviceType = _deviceTypes[i];
                                    if (_deviceType == enumDeviceType.MultiEmStat)
                                        DeviceProtocol = DeviceProtocol.PSProtocol3;
                                    else
                                        DeviceProtocol = DeviceProtocol.PSProtocol1;
                                    Open(_baudrate);
                                    ClearBuffer();
                                    return;
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    try
                    {
                        Close();
                        await Task.Delay(1000);
                    }
                    catch { }
                }

            } while (timeout == -1 || DateTime.Now < starttime);
            throw new TimeoutException(StringResolver.LookupString(-1962101960));
        }

        /// <inheritdoc /> 
        public override FirmwareUploader GetFirmwareUploader()
        {
            // Wraps the open port's base stream in a SAM-BA uploader, passing 32 * 1024 = 32768
            // and false.
            return new SAMBAUploader(SerialPort.BaseStream, 32 * 1024, false);
        }

        /// <summary>Required for Matlab.</summary>
        public static List<Device> DiscoverDevicesMatlab(ref string error)
        {
            // Only forwards to DiscoverDevices with the same ref error.
            return DiscoverDevices(ref error);
        }

        /// <inheritdoc cref="DiscoverDevicesAsync" /> 
        public static List<Device> DiscoverDevices(ref string error)
        {
            ManagementObjectSearcher searcher;
            try
            {
                // If creating the searcher throws UnauthorizedAccessException, error is set and an
                // empty list is returned, not an exception.
                searcher = new ManagementObjectSearcher(StringResolver.LookupString(-1962102613), StringResolver.LookupString(-1962101836));
            }
            catch (UnauthorizedAccessException)
            {
                error = StringResolver.LookupString(-1962101808);
                return new List<Device>();
            }


            List<Device> devices = new List<Device>();

            string usbHubPortID;
            string name;
            int i;

            // One counter runs across all matches, so display names are numbered 1, 2, 3 in the
            // order WMI returns them.
            int count = 1;

            foreach (ManagementObject device in searcher.Get())
            {
                string deviceId = (string)device[StringResolver.LookupString(-1962102010)];
                for (i = 0; i < _vids.Length; i++)
                {
                    if (deviceId.Contains(_vids[i]))
                    {
                        // For a device ID "A\\B\\C" this gives "C", the value Reconnect later
                        // searches for.
                        usbHubPortID = deviceId.Substring(deviceId.LastIndexOf('\\') + 1);

                        name = device[StringResolver.LookupString(-1962110923)].ToString();
                        name = name.Substring(name.IndexOf(StringResolver.LookupString(-1962101961)) + 1);
                        int idx2 = name.IndexOf(')');
                        if (idx2 != -1)
                        {
                            name = name.Substring(0, idx2);
                            // Builds the display name by formatting the type name with the running
                            // count, and uses the default baud rate.
                            devices.Add(new USBCDCDevice(name, String.Format(StringResolver.LookupString(-1962101788), _deviceNames[i], count++), usbHubPortID, _deviceTypes[i]));
                        }
                    }
                }
            }
            return devices;
        }

        /// <inheritdoc cref="DiscoverDevices" />
        public async static Task<List<Device>> DiscoverDevicesAsync()
        {
            string error = string.Empty;
            // Runs the synchronous discovery on the thread pool. The lambda captures error, so a
            // message set there can be checked afterwards and is raised as an Exception.
            List<Device> res = await Task.Run(() => DiscoverDevices(ref error));
            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);
            return res;
        }
    }
}
