using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnection
    {
        #region Supported methods

        /// <summary>
        /// Gets array of supported methods as enumTechnique-casted int
        /// </summary>
        public int[] SupportedTechniques
        {
            get
            {
                // The result is cached in a field shared with SupportedTechniquesAsync. Whichever
                // call runs first fixes the list, and later calls return it without querying the
                // device again.
                if (supportedTechniques == null)
                {
                    // The device-type test comes before the subclass tests, so a device reporting
                    // this type takes its list from Capabilities whatever its connection class.
                    if (Capabilities.DeviceType == enumDeviceType.CalnoRen) //PS4
                    {
                        supportedTechniques = Capabilities.SupportedMethods;
                    }
                    else if (this is ClientConnectionPS4) //EMSTAT4
                    {
                        supportedTechniques = ParseTechniqueCodes((this as ClientConnectionPS4).GetSupportedTechniques());
                    }
                    else if (this is ClientConnectionMS) //MultiCalnoRen
                    {
                        supportedTechniques = new int[] { 0, 1, 2, 3, 5, 7, 8, 11, 13 };
                    }
                    else //EmStat3
                    {
                        // The query is sent first and the reply is read separately. If reading the
                        // reply raises UnknownCommandException, the fixed default list is used and
                        // cached like a real reply.
                        RemoteControl('C', 0x74, 0);
                        try
                        {
                            supportedTechniques = ParseTechniqueCodes(ReadResponse('C', '*', true));
                        }
                        catch (UnknownCommandException)
                        {
                            //Default methods of EmStat3 devices without method table
                            supportedTechniques = new int[] { 0, 1, 2, 5, 7, 8, 12 };
                        }
                    }
                }

                return supportedTechniques;
            }
        }

        /// <summary>
        /// Gets array of supported methods as enumTechnique-casted int
        /// </summary>
        public async Task<int[]> SupportedTechniquesAsync()
        {
            if (supportedTechniques == null)
            {
                if (Capabilities.DeviceType == enumDeviceType.CalnoRen) //PS4
                {
                    supportedTechniques = Capabilities.SupportedMethods;
                }
                else if (this is ClientConnectionPS4) //EMSTAT4
                {
                    supportedTechniques = ParseTechniqueCodes(await ((ClientConnectionPS4)this).GetSupportedTechniquesAsync().ConfigureAwait(false));
                }
                else if (this is ClientConnectionMS) //MultiCalnoRen
                {
                    supportedTechniques = new int[] { 0, 1, 2, 3, 5, 7, 8, 11, 13 };
                }
                else //EmStat3
                {
                    // This follows the same order as the synchronous getter. Keep the two in step,
                    // since either one may fill the cache.
                    RemoteControl('C', 0x74, 0);
                    try
                    {
                        supportedTechniques = ParseTechniqueCodes(await ReadResponseAsync('C', '*', true).ConfigureAwait(false));
                    }
                    catch (UnknownCommandException)
                    {
                        //Default methods of EmStat3 devices without method table
                        supportedTechniques = new int[] { 0, 1, 2, 5, 7, 8, 12 };
                    }
                }
            }

            return supportedTechniques;
        }
        #endregion Supported methods

        /// <summary>
        /// Gets Central Processing Unit ID of connected device.
        /// </summary>
        public long CalnoRenType
        {
            get
            {
                // This needs a version string of at least 7 characters, otherwise Substring
                // throws.
                string str = this.VersionString.Substring(5, 2); //first two hex digits of function value

                if (str.Equals(Resources.MethodNone) || str.Equals(Resources.MethodStatus))
                {
                    return 0;
                }
                else
                {
                    long res = HexToDec(str);
                    // Keeps bits 3 to 6 as a value from 0 to 15. For "5A": 0x5A = 90, 90 & 0x78 =
                    // 88, and 88 / 8 = 11.
                    return ((res & 0x78) / 8); //bits[3..6]
                }
            }
        }

        /// <summary>
        /// Parses the firmware version string and converts to double, i.e. 0621102727 becomes 2.727.
        /// </summary>
        /// <param name="versionString"></param>
        /// <returns></returns>
        public static Double ParseVersion(string versionString)
        {
            try
            {
                //first try to see if the version is a full length one
                if (!String.IsNullOrEmpty(versionString) && versionString.Length == 10)
                {
                    return (Double.Parse(versionString.Substring(6))) / 1000.0;
                }
                //parse the single char version (and try to cope with double chars as well, if possible)
                else if (!String.IsNullOrEmpty(versionString) && versionString.Length >= 7)
                {
                    // In the shorter form, digit 6 is the whole part and digit 7 the tenths, so
                    // "3" and "1" there give 3.1. A non-digit raises FormatException, which yields
                    // 0.0.
                    return (Convert.ToInt16(versionString.Substring(6, 1)) + 0.1 * Convert.ToInt16(versionString.Substring(7, 1)));
                }
            }
            catch (FormatException)
            {
            }

            // Null, empty, or fewer than 7 characters also give 0.0.
            return 0.0;
        }

        #region Firmware version

        /// <summary>
        /// Receives version string and reads it out to get different infos about the device connected
        /// </summary>
        public void ReadVersion()
        {
            string versionString = ReadResponse('t', 8);
            // A reply that cannot be parsed stores 0.0 as the firmware version instead of
            // throwing.
            Capabilities.FirmwareVersion = ParseVersion(versionString);
        }

        /// <summary>
        /// Receives version string and reads it out to get different infos about the device connected
        /// </summary>
        public async Task ReadVersionAsync()
        {
            string versionString = await ReadResponseAsync('t', 8).ConfigureAwait(false);
            Capabilities.FirmwareVersion = ParseVersion(versionString);
        }

        #endregion Firmware version

        #region Available commands and Device capabilities

        /// <summary>
        /// Checks whether a command is supported, don't get confused with methods!
        /// </summary>
        /// <param name="command">Command letter</param>
        /// <returns>True is command is supported</returns>
        private bool HasSupportedCommand(char command)
        {
            // Commands are single letters, and -1 from IndexOf means the letter is absent.
            return Capabilities.SupportedCommands.IndexOf(command) != -1;
        }

        /// <summary>
        /// Converts string of ascii characters into technique ids, where 'a' becomes 0.
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        private int[] ParseTechniqueCodes(string codes)
        {
            int[] res = new int[codes.Length];
            int i = 0;
            foreach (char c in codes)
            {
                // 97 is 'a', so "acf" becomes 0, 2, 5. Characters before 'a' produce negative ids.
                res[i] = c - 97;
                i++;
            }
            return res;
        }

        /// <summary>
        /// Inspects version string and decides for the device hardware whether the 10mA range is
        /// available based on firmware version only.
        /// </summary>
        /// <returns>True if 10mA device, false otherwise.</returns>
        public bool Supports10mA()
        {
            // This reads from index 4, one character earlier than CalnoRenType, and needs at least
            // 6 characters.
            string str = VersionString.Substring(4, 2);

            if (str.Equals(Resources.MethodNone) || str.Equals(Resources.MethodStatus))
            {
                return false;
            }
            else
            {
                // Tests bit 4 (value 16). "1F" gives 31 & 16 = 16, so it returns true.
                return (HexToDec(str) & 16) == 16;
            }
        }

        #endregion Available commands and Device capabilities

        /// <summary>
        /// Checks the device status and reports the status text. String.Empty when idle or OK.
        /// </summary>
        /// <param name="errorStr"></param>
        /// <returns></returns>
        public virtual bool CheckDeviceStatus(out string errorStr)
        {
            // The base class always reports success with no text; the method is virtual so
            // subclasses can replace it.
            errorStr = string.Empty;

            return true;
        }

        /// <summary>
        /// Checks the device status and reports the status text. String.Empty when idle or OK.
        /// </summary>
        /// <returns></returns>
        public virtual Task<string> CheckDeviceStatusAsync()
        {
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Calls Device.EnterDownloadMode() to enter firmware updater mode.
        /// </summary>
        /// <returns></returns>
        private bool EnterDownloadModeInternal()
        {
            this.Device.SetDownloadModeSettings(this.DeviceType);
            return this.Device.InDownloadMode;
        }
    }
}
