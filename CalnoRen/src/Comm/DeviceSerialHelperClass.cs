namespace CalnoRen.Comm
{
    using CalnoRen.Devices;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Numerics;
    using System.Threading.Tasks;

    /// <summary>
    /// Chooses how to read a serial from the connection's capabilities type. Each synchronous
    /// method has an async twin with the same logic, so a change to one must be made to the other.
    /// </summary>
    public static class DeviceSerialHelperClass
    {
        /// <summary>
        /// Gets the serial prefix for the specific instrument
        /// </summary>
        public static string GetDevicePrefix(enumDeviceType d)
        {
            // This value is returned for every type without its own case, including Unknown, None,
            // the bootloader types and any enum value added later.
            string strPrefix = ResourceStrings.GetString(-932518296);
            switch (d)
            {
                case enumDeviceType.Unknown:
                    break;
                case enumDeviceType.CalnoRen:
                    {
                        strPrefix = ResourceStrings.GetString(-932518303);
                        break;
                    }
                case enumDeviceType.EmStat1:
                    {
                        strPrefix = ResourceStrings.GetString(-932518370);
                        break;
                    }
                case enumDeviceType.EmStat2:
                    {
                        strPrefix = ResourceStrings.GetString(-932518377);
                        break;
                    }
                case enumDeviceType.CalnoRen3:
                    {
                        strPrefix = ResourceStrings.GetString(-932518286);
                        break;
                    }
                case enumDeviceType.EmStat2BP:
                    {
                        strPrefix = ResourceStrings.GetString(-932518387);
                        break;
                    }
                case enumDeviceType.EmStat3:
                    {
                        strPrefix = ResourceStrings.GetString(-932518343);
                        break;
                    }
                case enumDeviceType.EmStat3BP:
                    {
                        strPrefix = ResourceStrings.GetString(-932518348);
                        break;
                    }
                case enumDeviceType.EmStat3P:
                    {
                        strPrefix = ResourceStrings.GetString(-932518368);
                        break;
                    }
                case enumDeviceType.CalnoRen4:
                    {
                        strPrefix = ResourceStrings.GetString(-932519124);
                        break;
                    }
                case enumDeviceType.EmStatPico:
                    {
                        strPrefix = ResourceStrings.GetString(-932518177);
                        break;
                    }
                case enumDeviceType.EmStat4LR:
                    {
                        strPrefix = ResourceStrings.GetString(-932518188);
                        break;
                    }
                case enumDeviceType.EmStat4HR:
                    {
                        strPrefix = ResourceStrings.GetString(-932518208);
                        break;
                    }
                case enumDeviceType.SensitWearable:
                    {
                        strPrefix = ResourceStrings.GetString(-932518148);
                        break;
                    }
                case enumDeviceType.SAMBAProgramPort:
                    break;
                case enumDeviceType.EmStatPicoSim:
                    break;
                case enumDeviceType.EmStatPicoBootLoader:
                    break;
                case enumDeviceType.EmStat4Bootloader:
                    break;
                case enumDeviceType.Nexus:
                    break;
                case enumDeviceType.NexusBootloader:
                    break;
                case enumDeviceType.None:
                    break;
                default:
                    break;
            }
            return strPrefix;
        }


        /// <summary>
        /// Read the serial number from the device.
        /// </summary>
        public static DeviceSerial ReadSerial(ClientConnection c)
        {
            DeviceSerial deviceSerial;

            // The checks run in order and the first match wins. Because `is` also matches derived
            // types, a capabilities class that extends one tested here must be checked before its
            // base. A null connection throws NullReferenceException here; an unmatched type throws
            // NotSupportedException.
            if (c.Capabilities is EmstatCapabilities)
                // first read emstat
                deviceSerial = GetSerialStatus(c);
            else if (c.Capabilities is CalnoRen3Capabilities)
                deviceSerial = GetSerialCalnoRen(c);
            else if (c.Capabilities is CalnoRen4Capabilities)
                deviceSerial = GetSerialCalnoRen4(c);
            else if (c.Capabilities is EmStatPicoCapabilities)
                deviceSerial = GetSerialPicoDStat(c);
            else if (c.Capabilities is EmStat4CommonCapabilities)
                deviceSerial = GetSerialEmStat4(c);
            else
                throw new NotSupportedException();

            return deviceSerial;
        }

        /// <summary>
        /// Reads the serial number from the device.
        /// </summary>
        public static async Task<DeviceSerial> ReadSerialAsync(ClientConnection c)
        {
            DeviceSerial deviceSerial;

            // Same order and rules as the synchronous dispatch above.
            if (c.Capabilities is EmstatCapabilities)
                // first read emstat
                deviceSerial = await GetSerialStatusAsync(c);
            else if (c.Capabilities is CalnoRen3Capabilities)
                deviceSerial = await GetSerialCalnoRenAsync(c);
            else if (c.Capabilities is CalnoRen4Capabilities)
                deviceSerial = await GetSerialCalnoRen4Async(c);
            else if (c.Capabilities is EmStatPicoCapabilities)
                deviceSerial = await GetSerialPicoDStatAsync(c);
            else if (c.Capabilities is EmStat4CommonCapabilities)
                deviceSerial = await GetSerialEmStat4Async(c);
            else
                throw new NotSupportedException();

            return deviceSerial;
        }

        /// <summary>
        /// Reads the device serial (only possible for EmStat/PS)
        /// </summary>
        private static DeviceSerial GetSerialStatus(ClientConnection c)
        {
            //Read the serial from the eeprom 
            DeviceSerial serial = new DeviceSerial();
            // The prefix is set before the read so that the early "no serial" return still carries
            // it.
            serial.DeviceId = GetDevicePrefix(c.DeviceType);

            // The indexing below needs at least four bytes; a shorter array throws
            // IndexOutOfRangeException.
            byte[] data = c.ReadEmStatEEPROM(1);

            // Both number bytes at 255 count as "no serial": only DeviceId is filled in, and
            // Number, Batch and Year keep their defaults.
            if (data[0] == 255 && data[1] == 255) //device has no serial
                return serial;

            // Little-endian 16-bit value, so data[0]=0x34 and data[1]=0x12 give 0x1234 = 4660.
            serial.Number = data[0] + (data[1] << 8);
            serial.Batch = data[2];
            serial.Year = data[3];

            return serial;
        }

        /// <summary>
        /// Reads the device serial (only possible for EmStat/PS)
        /// </summary>
        private static async Task<DeviceSerial> GetSerialStatusAsync(ClientConnection c)
        {
            //Read the serial from the eeprom 
            DeviceSerial serial = new DeviceSerial();
            serial.DeviceId = GetDevicePrefix(c.DeviceType);

            // Same byte layout and limits as the synchronous version.
            byte[] data = await c.ReadEmStatEEPROMAsync(1);

            if (data[0] == 255 && data[1] == 255) //device has no serial
                return serial;

            serial.Number = data[0] + (data[1] << 8);
            serial.Batch = data[2];
            serial.Year = data[3];

            return serial;
        }

        /// <summary>
        /// Reads the device serial (only possible for CalnoRen3)
        /// </summary>
        private static DeviceSerial GetSerialCalnoRen(ClientConnection connection)
        {
            DeviceSerial serial = new DeviceSerial();

            //in PS3 it can be possible that the 'get device' command returns the serial too. In this case
            //the prefix is replaced by the PS3 prefix. In all other cases the prefix is already correctly set.

            string strSerialWithPrefix = connection.ReadFromDevice('f', 8);
            // The reply is hex text: chars 0-1 batch, 2-3 year, 4-5 low byte, 6-7 high byte.
            // "0A0F3412" gives batch 10, year 15 and number 0x1234 = 4660. A shorter reply leaves
            // the serial as constructed. A non-hex character makes int.Parse throw
            // FormatException.
            if (strSerialWithPrefix.Length >= 8)
            {
                // Same resource as the CalnoRen3 case in GetDevicePrefix, so the prefix matches
                // that device type.
                serial.DeviceId = ResourceStrings.GetString(-932518286);

                //Parse serial from hex string
                serial.Number = int.Parse(strSerialWithPrefix.Substring(4, 2), NumberStyles.HexNumber)
                              + (int.Parse(strSerialWithPrefix.Substring(6, 2), NumberStyles.HexNumber) << 8);
                serial.Batch = int.Parse(strSerialWithPrefix.Substring(0, 2), NumberStyles.HexNumber);
                serial.Year = int.Parse(strSerialWithPrefix.Substring(2, 2), NumberStyles.HexNumber);

            }

            return serial;

        }

        /// <summary>
        /// Reads the device serial (only possible for CalnoRen3)
        /// </summary>
        private static async Task<DeviceSerial> GetSerialCalnoRenAsync(ClientConnection connection)
        {
            DeviceSerial serial = new DeviceSerial();

            //in PS3 it can be possible that the 'get device' command returns the serial too. In this case
            //the prefix is replaced by the PS3 prefix. In all other cases the prefix is already correctly set.

            string strSerialWithPrefix = await connection.ReadFromDeviceAsync('f', 8);
            // Same layout and limits as the synchronous parser above.
            if (strSerialWithPrefix.Length >= 8)
            {
                serial.DeviceId = ResourceStrings.GetString(-932518286);

                //Parse serial from hex string
                serial.Number = int.Parse(strSerialWithPrefix.Substring(4, 2), NumberStyles.HexNumber)
                              + (int.Parse(strSerialWithPrefix.Substring(6, 2), NumberStyles.HexNumber) << 8);
                serial.Batch = int.Parse(strSerialWithPrefix.Substring(0, 2), NumberStyles.HexNumber);
                serial.Year = int.Parse(strSerialWithPrefix.Substring(2, 2), NumberStyles.HexNumber);

            }

            return serial;

        }

        private static DeviceSerial GetSerialCalnoRen4(ClientConnection connection)
        {
            // If the connection is not a ClientConnectionPS4, nothing is read from the device and
            // an empty DeviceSerialV2 is returned instead of an exception.
            ClientConnectionPS4 c = connection as ClientConnectionPS4;
            if (c != null)
                return c.GetDeviceSerial();
            else
                return new DeviceSerialV2();
        }

        /// <summary>
        /// Reads the device serial (only possible for CalnoRen4)
        /// </summary>
        private static async Task<DeviceSerial> GetSerialCalnoRen4Async(ClientConnection connection)
        {
            // Same fallback as the synchronous version.
            ClientConnectionPS4 c = connection as ClientConnectionPS4;
            if (c != null)
                return await c.GetDeviceSerialAsync();
            else
                return new DeviceSerialV2();
        }

        /// <summary>
        /// Reads the device serial of the PicoStat
        /// </summary>
        private static DeviceSerial GetSerialPicoDStat(ClientConnection connection)
        {
            // If the connection is not a ClientConnectionMS, nothing is read and an empty
            // DeviceSerialV3 is returned.
            ClientConnectionMS c = connection as ClientConnectionMS;
            if (c != null)
                return c.GetDeviceSerial();
            else
                return new DeviceSerialV3();
        }

        /// <summary>
        /// Uses the same path as the Pico reader; the two are kept separate only because the
        /// dispatch calls them separately.
        /// </summary>
        private static DeviceSerial GetSerialEmStat4(ClientConnection connection)
        {
            ClientConnectionMS c = connection as ClientConnectionMS;
            if (c != null)
                return c.GetDeviceSerial();
            else
                return new DeviceSerialV3();
        }

        /// <summary>
        /// Reads the device serial of the PicoStat asynchronously
        /// </summary>
        private static async Task<DeviceSerial> GetSerialPicoDStatAsync(ClientConnection connection)
        {
            // Same fallback as the synchronous Pico reader.
            ClientConnectionMS c = connection as ClientConnectionMS;
            if (c != null)
                return await c.GetDeviceSerialAsync();
            else
                return new DeviceSerialV3();
        }

        /// <summary>
        /// Reads the device serial of the EmStat4LR/HR asynchronously
        /// </summary>
        private static async Task<DeviceSerial> GetSerialEmStat4Async(ClientConnection connection)
        {
            // Same fallback as the synchronous EmStat4 reader.
            ClientConnectionMS c = connection as ClientConnectionMS;
            if (c != null)
                return await c.GetDeviceSerialAsync();
            else
                return new DeviceSerialV3();
        }
    }
}
