/*
 * Converts device serials between an 8-byte big-endian record, serial strings and the Type, Year,
 * Batch, Number and DeviceId fields. The byte constructor and ToByteArray share one layout: type
 * byte, year byte, 16-bit batch, 32-bit number. The string parsers and ToString use one of two
 * layouts, chosen by type. ESPICO and WRABBT store the number as four base-26 letters interleaved
 * with the two year digits, with no batch. Every other type writes the year, a batch letter and
 * the decimal number. TypeToString supplies the prefix that FromSerialString strips and ToString
 * puts back, and each parser ends by setting DeviceId from it.
 */
using System;
using System.Linq;
using System.Text;

namespace CalnoRen.Comm
{
    public partial class DeviceSerialV3 : DeviceSerial
    {
        /// <summary>
        /// Hides the base class's Type member, so code holding a DeviceSerial reference reads the
        /// base member rather than this one.
        /// </summary>
        public new int Type;

        public DeviceSerialV3() : base() { }

        /// <summary>
        /// Needs at least 8 bytes. Bytes 2-3 form the batch and bytes 4-7 the number, high byte
        /// first, matching what ToByteArray writes.
        /// </summary>
        public DeviceSerialV3(byte[] raw): base()
        {
            Type = raw[0];
            Year = raw[1];
            Batch = raw[2] << 8 | raw[3];
            Number = raw[4] << 24 | raw[5] << 16 | raw[6] << 8 | raw[7];

            DeviceId = TypeToString();
        }

        /// <summary>
        /// Uppercases the input and removes every occurrence of the type's prefix. The remainder is
        /// then read in the layout that matches the type.
        /// </summary>
        public static DeviceSerialV3 FromSerialString(string serialStr, DeviceTypeSerialV3 type) {
            DeviceSerialV3 dev = new DeviceSerialV3();
            serialStr = serialStr.ToUpper();
            dev.Type = (int)type;
            serialStr = serialStr.Replace(dev.TypeToString(), string.Empty);

            // Layout Y L L Y L L: after "S-" is removed, "1AB5CD" gives Year "1"+"5" = 15 and
            // Number 0*17576 + 1*676 + 2*26 + 3 = 731.
            if (type == DeviceTypeSerialV3.ESPICO || type == DeviceTypeSerialV3.WRABBT) { 
                dev.Batch = 0;
                dev.Year = Convert.ToInt32(serialStr.Substring(0, 1) + serialStr.Substring(3, 1));
                dev.Number = (serialStr[1] - 'A') * 26 * 26 * 26 + (serialStr[2] - 'A') * 26 * 26;
                dev.Number += (serialStr[4] - 'A') * 26 + (serialStr[5] - 'A');
                dev.DeviceId = dev.TypeToString();
            }
            else { 
                dev.Type = (int)type;
                dev.Batch = serialStr[2] - 'A';
                dev.Year = Convert.ToInt32(serialStr.Substring(0, 2));
                dev.Number = Convert.ToInt32(serialStr.Substring(3));
                dev.DeviceId = dev.TypeToString();
            }
            return dev;
        }

        /// <summary>
        /// The count check ties this list to the enum's member count, so adding or removing a
        /// member makes the call throw until both are reviewed.
        /// </summary>
        public static bool DeviceTypeIsES4LR(DeviceTypeSerialV3 type) {
            if (Enum.GetNames(typeof(DeviceTypeSerialV3)).Length != 19)
                throw new Exception("DeviceTypeSerialV3 Enum has changed, please update function IsES4LR()");

            return type == DeviceTypeSerialV3.ES4OLR || (type == DeviceTypeSerialV3.ES4SLR || type == DeviceTypeSerialV3.ES4RLR) || (type == DeviceTypeSerialV3.ES4XLR || type == DeviceTypeSerialV3.ES4TLR || type == DeviceTypeSerialV3.ES4_MUX8R2_LR) || type == DeviceTypeSerialV3.MES4LR;
        }

        public bool IsES4LR => DeviceTypeIsES4LR((DeviceTypeSerialV3)Type);

        /// <summary>
        /// Expects the two-character prefix still in place, so every index is two higher than in
        /// FromSerialString. The type comes only from that prefix via TypeFromString, and the rest
        /// is always read in the letter-and-year layout.
        /// </summary>
        public static DeviceSerialV3 FromPicoSerialString(string serialStr){
            DeviceSerialV3 dev = new DeviceSerialV3();
            serialStr = serialStr.ToUpper();
            
            dev.Type = TypeFromString(serialStr.Substring(0, 2));
            dev.Batch = 0;			
            dev.Year = Convert.ToInt32(serialStr.Substring(2, 1) + serialStr.Substring(5, 1));
            dev.Number = (serialStr[3] - 'A') * 26 * 26 * 26 + (serialStr[4] - 'A') * 26 * 26;
            dev.Number += (serialStr[6] - 'A') * 26 + (serialStr[7] - 'A');
            dev.DeviceId = dev.TypeToString();
            return dev;
        }

        /// <summary>
        /// Takes the type from the caller and strips nothing, so serialStr must begin directly with
        /// the two year digits.
        /// </summary>
        public static DeviceSerialV3 FromES4SerialString(string serialStr, DeviceTypeSerialV3 type)
        {
            DeviceSerialV3 dev = new DeviceSerialV3();
            serialStr = serialStr.ToUpper();
            
            dev.Type = (int)type;
            dev.Batch = serialStr[2] - 'A';
            dev.Year = Convert.ToInt32(serialStr.Substring(0, 2));
            dev.Number = Convert.ToInt32(serialStr.Substring(3));
            dev.DeviceId = dev.TypeToString();			
            return dev;
        }

        /// <summary>
        /// Batch 0 gives "A"; this matches the letter that ToString and ToStringNoType write.
        /// </summary>
        public override string BatchLetter => ((char)(65 + Batch)).ToString().ToUpper();

        /// <summary>
        /// Gives the prefix used both to strip and to rebuild serial strings. All low-range types
        /// share "LR" and all high-range types share "HR". Types with no case here, such as the MUX
        /// members and UNKNOWN, get an empty prefix.
        /// </summary>
        public string TypeToString() {
            string retVal = string.Empty;

            switch ((DeviceTypeSerialV3)Type)
            {
                case DeviceTypeSerialV3.ESPICO:
                case DeviceTypeSerialV3.WRABBT:
                    retVal = "S-";
                    break;
                case DeviceTypeSerialV3.SENWB:
                    retVal = "SWB";
                    break;
                case DeviceTypeSerialV3.ES4SLR:
                case DeviceTypeSerialV3.MES4LR:
                case DeviceTypeSerialV3.ES4XLR:
                case DeviceTypeSerialV3.ES4RLR:
                case DeviceTypeSerialV3.ES4OLR:
                case DeviceTypeSerialV3.ES4TLR:
                case DeviceTypeSerialV3.ES4_MUX8R2_LR:
                    retVal = "LR";
                    break;
                case DeviceTypeSerialV3.ES4SHR:
                case DeviceTypeSerialV3.MES4HR:
                case DeviceTypeSerialV3.ES4XHR:
                case DeviceTypeSerialV3.ES4RHR:
                case DeviceTypeSerialV3.ES4OHR:
                case DeviceTypeSerialV3.ES4THR:
                case DeviceTypeSerialV3.ES4_MUX8R2_HR:
                    retVal = "HR";
                    break;
                case DeviceTypeSerialV3.NEXUS:
                    retVal = "NX-";
                    break;
                default:
                    retVal = string.Empty;
                    break;
            }
            return retVal;
        }

        public string TypeToModelName()
        {
            string retVal = string.Empty;

            switch ((DeviceTypeSerialV3)Type)
            {
                case DeviceTypeSerialV3.ESPICO:
                    retVal = "ESPICO";
                    break;
                case DeviceTypeSerialV3.WRABBT:
                    retVal = "WRABBIT";
                    break;
                case DeviceTypeSerialV3.SENWB:
                    retVal = "SENWB";
                    break;
                case DeviceTypeSerialV3.ES4SLR:
                    retVal = "ES4SLR";
                    break;
                case DeviceTypeSerialV3.MES4LR:
                    retVal = "ES4MLR";
                    break;
                case DeviceTypeSerialV3.ES4RLR:
                    retVal = "ES4RLR";
                    break;
                case DeviceTypeSerialV3.ES4XLR:
                    retVal = "ES4XLR";
                    break;
                case DeviceTypeSerialV3.ES4OLR:
                    retVal = "ES4OLR";
                    break;
                case DeviceTypeSerialV3.ES4TLR:
                    retVal = "ES4TLR";
                    break;
                case DeviceTypeSerialV3.ES4SHR:
                    retVal = "ES4SHR";
                    break;
                case DeviceTypeSerialV3.MES4HR:
                    retVal = "ES4MHR";
                    break;
                case DeviceTypeSerialV3.ES4XHR:
                    retVal = "ES4XHR";
                    break;
                case DeviceTypeSerialV3.ES4RHR:
                    retVal = "ES4RHR";
                    break;
                case DeviceTypeSerialV3.ES4OHR:
                    retVal = "ES4OHR";
                    break;
                case DeviceTypeSerialV3.ES4THR:
                    retVal = "ES4THR";
                    break;
                case DeviceTypeSerialV3.NEXUS:
                    retVal = "NXSTAT";
                    break;
                case DeviceTypeSerialV3.ES4_MUX8R2_LR:
                    retVal = "ES4MX8R2_LR";
                    break;
                case DeviceTypeSerialV3.ES4_MUX8R2_HR:
                    retVal = "ES4MX8R2_HR";
                    break;
                default:
                    retVal = "PSTrace";
                    break;
            }
            return retVal;
        }
 
        /// <summary>
        /// Only three prefixes are recognised, and any other string falls back to ESPICO. Every
        /// "LR" and "HR" string maps to one fixed variant, so the specific ES4 model is not
        /// recovered from the prefix.
        /// </summary>
        public static int TypeFromString(string typeStr) {
            switch (typeStr)
            {
                case "S-":
                    return (int)DeviceTypeSerialV3.ESPICO;
                case "LR":
                    return (int)DeviceTypeSerialV3.ES4SLR;
                case "HR":
                    return (int)DeviceTypeSerialV3.ES4SHR;
                default:
                    return (int)DeviceTypeSerialV3.ESPICO;
            }
        }
        
        /// <summary>
        /// Packs the fields as type &lt;&lt; 56, year &lt;&lt; 48, batch &lt;&lt; 32 and number.
        /// Reversing on little-endian hosts yields the big-endian order that the byte constructor
        /// reads back.
        /// </summary>
        public byte[] ToByteArray()
        {
            var raw = BitConverter.GetBytes(((ulong)Type << 56 | (ulong)Year << 48 | (ulong)Batch << 32 | (ulong)Number));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(raw);

            return raw;
        }

        /// <summary>
        /// UNKNOWN gives an empty string. Every other type includes the TypeToString prefix.
        /// </summary>
        public override string ToString()
        {
            string retVal = string.Empty;
            switch ((DeviceTypeSerialV3)Type)
            {
                case DeviceTypeSerialV3.UNKNOWN:
                    return string.Empty;
                case DeviceTypeSerialV3.WRABBT:
                // 17576, 676 and 26 are 26^3, 26^2 and 26, so each division and % 26 extracts one
                // base-26 digit of Number as a letter. Year 15 with Number 731 gives "S-1AB5CD",
                // which is the inverse of the parsing in FromSerialString.
                case DeviceTypeSerialV3.ESPICO:
                    retVal = string.Format("{0}{1}{2}{3}", TypeToString(), Year / 10 % 10, (char)(Number / 17576 % 26 + 65), (char)(Number / 676 % 26 + 65)) +
                        string.Format("{0}{1}{2}", Year % 10, (char)(Number / 26 % 26 + 65), (char)(Number % 26 + 65));
                    break;
                default:
                    // Type ES4SLR, Year 15, Batch 2 and Number 123 give "LR15C123".
                    retVal = string.Format("{0}{1}{2}{3}", TypeToString(), Year, (char)(Batch + 65), Number).ToUpper();
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Same layouts as ToString without the prefix, and with no special case for UNKNOWN, which
        /// takes the default branch.
        /// </summary>
        public string ToStringNoType()
        {
            string retVal = string.Empty;
            switch ((DeviceTypeSerialV3)Type)
            {
                default:
                    retVal = $"{Year}{(char)(Batch + 65)}{Number}".ToUpper();
                    break;
                case DeviceTypeSerialV3.ESPICO:
                case DeviceTypeSerialV3.WRABBT:
                    retVal = string.Format("{0}{1}{2}{3}", Year / 10 % 10, (char)(Number / 17576 % 26 + 65), (char)(Number / 676 % 26 + 65)) + 
                        string.Format("{0}{1}{2}", Year % 10, (char)(Number / 26 % 26 + 65), (char)(Number % 26 + 65));
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Requires Year from 11 to 98, a Batch that fits one letter A-Z (0-25), and a positive
        /// Number.
        /// </summary>
        public override bool ContainsValidSerial()
        {
            return Year > 10 && Year < 99 && Batch >= 0 && Batch < 26 && Number > 0;
        }


        /// <summary>
        /// Every value fits in one byte, which is the width the type takes in the raw record.
        /// </summary>
        public enum DeviceTypeSerialV3
        {
            ESPICO = 0x000,
            ES4SLR = 0x001,
            ES4SHR = 0x002,
            MES4LR = 0x003,
            MES4HR = 0x004,
            ES4XLR = 0x005,
            ES4XHR = 0x006,
            ES4RLR = 0x007,
            ES4RHR = 0x008,
            ES4OLR = 0x009,
            ES4OHR = 0x00A,
            WRABBT = 0x00B,
            SENWB = 0x00C,
            ES4TLR = 0x00D,
            ES4THR = 0x00E,
            NEXUS = 0x00F,
            ES4_MUX8R2_LR = 0x011,
            ES4_MUX8R2_HR = 0x012,
            MUX16 = 0x013,
            MUX16R2 = 0x014,
            MUX8R3 = 0x015,
            MUX8R4 = 0x016,
            MUXBoard = 0x017,
            UNKNOWN = 0xFF,
        };

    }
}
