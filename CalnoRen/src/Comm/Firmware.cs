/*
 * Loads a firmware image from a text file of Intel HEX records and works out which device and
 * version it targets. The stream constructor chains down to the length constructor. It then reads
 * one record per getBlock call into blocks until getBlock returns null, and only then calls
 * ReadVersionInfo, which searches the decoded bytes of every stored block for known marker
 * strings. getBlock shares _lineno, _addressOffset and _jumpAddress across calls, so records must
 * be read in file order for the offsets and the jump address to come out right. The file name
 * supplies the build date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CalnoRen.Comm
{
    public partial class Firmware
    {
        /// <summary>
        /// Size in bytes of the whole underlying stream, not of the decoded record data.
        /// </summary>
        public long Length;
        protected double _version;
        protected enumDeviceType _bootloaderDevice;
        protected enumDeviceType[] _device;

        public Firmware(FileStream s) : this(new StreamReader(s))
        {
            // Runs after the chained constructors, so blocks, version and devices are already
            // filled in when the name and build date are set.
            string name = Path.GetFileName(s.Name);
            sourceFileName = name;
            buildDate = GetDate(name);
        }

        protected Firmware(StreamReader file) : this(file.BaseStream.Length)
        {
            while (true)
            {
                Block data = getBlock(file);

                // getBlock also returns null for any record type other than 0 or 4, so reading
                // stops at the first such record even if more lines follow it.
                if (data == null) break; // EOF

                blocks.Add(data);
            }

            // Must run after all blocks are read, because the markers are searched in the joined
            // text of every block's data.
            ReadVersionInfo(out _version, out _device, out _bootloaderDevice);
        }

        public readonly List<Block> blocks = new List<Block>();

        internal Firmware(long length) => Length = length;

        public double Version => _version;

        public DateTime Date => buildDate;

        /// <summary>
        /// The build date written in a firmware file name as eight digits (yyyyMMdd); MinValue
        /// when the name holds none.
        /// </summary>
        private static DateTime GetDate(string name)
        {
            var m = System.Text.RegularExpressions.Regex.Match(name ?? string.Empty, @"(\d{8})");
            return m.Success && DateTime.TryParseExact(m.Value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
                ? d : DateTime.MinValue;
        }

        public enumDeviceType BootloaderDevice => _bootloaderDevice;

        public enumDeviceType[] Device => _device;

        public int AddressOffset() => _addressOffset;

        public int JumpAddress() => _jumpAddress;

        /// <summary>
        /// Checks the markers in a fixed order, and the first one found decides the result, so text
        /// holding both "AHex12" and "MethodSCRIPT" is treated as the former. When no marker is
        /// found, the version is 0, the device array holds one default element and the bootloader
        /// is Unknown.
        /// </summary>
        internal void ReadVersionInfo(out double version, out enumDeviceType[] device, out enumDeviceType bootloaderDevice)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Block b in blocks)
            {
                sb.Append(Encoding.UTF8.GetString(b.data, 0, b.data.Length));
            }

            string str = sb.ToString();
            const string sAHex12 = "AHex12";
            int x = str.IndexOf(sAHex12);
            if (x != -1)
            {
                version = GetVersionNumberFromString(str, sAHex12, x);
                device = new enumDeviceType[] { enumDeviceType.CalnoRen3 };
                bootloaderDevice = enumDeviceType.CalnoRen3;
                return;
            }

            const string sMethodScript = "MethodSCRIPT";
            x = str.IndexOf(sMethodScript);
            if (x != -1)
            {
                // The version starts four characters past the marker's end, while the character
                // right after the marker picks the device. For text "MethodSCRIPT4abc12" the
                // switch sees '4' and the version is 0.1 * 12 = 1.2.
                version = GetVersionNumberFromString(str, sMethodScript, x + 4);
                switch (str[x + sMethodScript.Length])
                {
                    case '3':
                        device = new enumDeviceType[] { enumDeviceType.CalnoRen3 };
                        bootloaderDevice = enumDeviceType.CalnoRen3;
                        break;
                    case '4':
                        device = new enumDeviceType[] { enumDeviceType.CalnoRen4 };
                        bootloaderDevice = enumDeviceType.SAMBAProgramPort;
                        break;
                    default:
                        device = new enumDeviceType[1];
                        bootloaderDevice = enumDeviceType.Unknown;
                        break;
                }
                return;
            }

            const string s3246 = "CalnoRen3v";
            x = (int)str.IndexOf(s3246);
            if (x != -1)
            {
                // Reads two single digits separated by one character, so "CalnoRen3v2.5" gives 2 +
                // 0.1 * 5 = 2.5. A non-digit in either place makes Convert.ToInt16 throw.
                version = Convert.ToInt16(str.Substring(x + s3246.Length, 1)) + 0.1 * Convert.ToInt16(str.Substring(x + s3246.Length + 2, 1));
                device = new enumDeviceType[] { enumDeviceType.CalnoRen };
                bootloaderDevice = enumDeviceType.CalnoRen;
                return;
            }

            const string sPSAvr = "PS-AVR";
            x = (int)str.IndexOf(sPSAvr);
            if (x != -1)
            {
                version = GetVersionNumberFromString(str, sPSAvr, x);
                // Versions from 6.0 up map to EmStat2; for example, text "PS-AVR61" gives version
                // 6.1.
                if (version < 6)
                {
                    device = new enumDeviceType[] { enumDeviceType.EmStat1 };
                    bootloaderDevice = enumDeviceType.EmStat1;
                    return;
                }
                else if (version >= 6)
                {
                    device = new enumDeviceType[] { enumDeviceType.EmStat2 };
                    bootloaderDevice = enumDeviceType.EmStat2;
                    return;
                }
            }

            const string sEmstatAvr = "Emstat-AVR";
            x = str.IndexOf(sEmstatAvr);
            if (x != -1)
            {
                version = GetVersionNumberFromString(str, sEmstatAvr, x);
                device = new enumDeviceType[] { enumDeviceType.EmStat3 };
                bootloaderDevice = enumDeviceType.EmStat3;
                return;
            }

            const string sEmStatBluetooth = "EmStat-Bluetooth";
            x = (int)str.IndexOf(sEmStatBluetooth);
            if (x != -1)
            {
                version = GetVersionNumberFromString(str, sEmStatBluetooth, x);
                device = new enumDeviceType[] { enumDeviceType.EmStat3 };
                bootloaderDevice = enumDeviceType.EmStat3;
                return;
            }

            const string sMSE = "EmStat3-BP";
            x = (int)str.IndexOf(sMSE);
            if (x != -1)
            {
                version = GetVersionNumberFromString(str, sMSE, x);
                device = new enumDeviceType[] { enumDeviceType.EmStat3BP };
                bootloaderDevice = enumDeviceType.EmStat3BP;
                return;
            }

            const string s3pAvr = "PS3P-AVR";
            x = (int)str.IndexOf(s3pAvr);
            if (x != -1)
            {
                version = GetVersionNumberFromString(str, s3pAvr, x);
                device = new enumDeviceType[] { enumDeviceType.EmStat3P };
                bootloaderDevice = enumDeviceType.EmStat3P;
                return;
            }

            version = 0;
            device = new enumDeviceType[1];
            bootloaderDevice = enumDeviceType.Unknown;

        }
        private double GetVersionNumberFromString(string fullString, string deviceString, int versionStartIndex)
        {
            // Parses the two characters right after the marker as a decimal number and scales it
            // by 0.1, so "AHex1215" gives 1.5. Text ending before those two characters makes
            // Substring throw ArgumentOutOfRangeException.
            return 0.1 * Convert.ToInt16(fullString.Substring(versionStartIndex + deviceString.Length, 2));
        }

        /// <summary>
        /// Parses one Intel HEX record per line: a ':' header, then the byte count, two address
        /// bytes, record type, nbytes data bytes and checksum, each as a hex pair. Returns null at
        /// end of stream and for record types other than 0 and 4.
        /// </summary>
        private Block getBlock(StreamReader file)
        {
            Block block;
            long checksum = 0;
            string buffer = file.ReadLine();
            if (buffer == null)
                return null;

            // Counts every line read, including address-offset records, so block.lineno is the
            // line's position in the file.
            _lineno++;
            if (buffer[0] != ':') throw new Exception("Syntax error: header");

            int nbytes = int.Parse(buffer.Substring(1, 2), NumberStyles.HexNumber);
            int address = int.Parse(buffer.Substring(3, 2), NumberStyles.HexNumber);
            int address2 = int.Parse(buffer.Substring(5, 2), NumberStyles.HexNumber);
            int code = int.Parse(buffer.Substring(7, 2), NumberStyles.HexNumber);

            // The 16-bit record address is added to the current extended offset: with offset
            // 0x08000000 and address bytes 0x12, 0x34 the block address is 0x08001234.
            block = new Block
            {
                lineno = _lineno,
                address = address * 256 + address2 + _addressOffset
            };

            checksum += nbytes + address + address2 + code;
            
            block.data = new byte[nbytes];
            for (int j = 0; j < nbytes; j++)
            {
                block.data[j] = byte.Parse(buffer.Substring(9 + j * 2, 2), NumberStyles.HexNumber);
                checksum += Convert.ToInt64(block.data[j]);
            }

            // The checksum byte follows the data, starting at character 9 + 2 * nbytes.
            int csum = int.Parse(buffer.Substring(9 + nbytes * 2, 2), NumberStyles.HexNumber);

            // The address of the second line in the file becomes the jump address, whatever that
            // record's type.
            if (block.lineno == 2)
                _jumpAddress = (int)block.address;

            switch (code)
            {
                case 4:
                    // A type 4 record sets the upper 16 bits of every later address from its two
                    // data bytes, so 0x08, 0x00 gives 0x08000000. The recursive call then returns
                    // the next record in its place.
                    _addressOffset = block.data[0] << 24;
                    _addressOffset += block.data[1] << 16;
                    return getBlock(file);
                case 0:
                    // Two's complement of the sum's low byte: a sum of 0x1F3 keeps 0xF3, and ~0xF3
                    // + 1 masked to a byte gives 0x0D, which must equal the record's last byte.
                    checksum = checksum & 0xff;
                    checksum = ((~(checksum)) + 1) & 0xff;
                    if (checksum != csum) throw new Exception("Bad checksum:" + checksum);
                    return block;
                default:
                    return null;
            }
        }

        public string Filename { get => sourceFileName; }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private protected string sourceFileName;
        /// <summary>
        /// Upper address bits from the last type 4 record; they apply to every record read after
        /// it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _addressOffset = 0;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _jumpAddress = 0;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _lineno = 0;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private protected DateTime buildDate;

        /// <summary>
        /// One data record: its line number, its absolute address including the extended offset,
        /// and its payload bytes.
        /// </summary>
        public class Block
        {
            public int lineno;
            public long address;
            public byte[] data;
        }
    }
}
