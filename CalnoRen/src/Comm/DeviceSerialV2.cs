/*
 * Gives a device serial a model name from its numeric Type and writes it out as the device id, a
 * type letter, the year, a batch letter and a five-digit number.
 */
using System;

namespace CalnoRen.Comm
{
    public class DeviceSerialV2 : DeviceSerial
    {
        /// <summary>
        /// Hides the base class's Type member, so code holding a DeviceSerial reference reads the
        /// base member rather than this one.
        /// </summary>
        public new int Type;

        public string TypeToString() {
            string retVal = "";
            switch (Type) {
                case 0: retVal = "BTSTAT"; break;
                case 1: retVal = "EMSTAT"; break;
                case 2: retVal = "EMSTAT-MUP"; break;
                case 3: retVal = "PICOSTAT-R2 "; break;
                case 4: retVal = "PSTrace"; break;
                default: retVal = "PSTrace"; break;
            }
            return retVal;
        }

        /// <summary>
        /// With Type 1, Year 15, Batch 2 and Number 42 this yields DeviceId followed by
        /// "B15C00042"; the letters come from adding 65, so 0 gives 'A'.
        /// </summary>
        public override string ToString() {
            string str = DeviceId;
            char c = (char)(Type + 65);
            str += c.ToString();
            str += Year.ToString();
            str += BatchLetter.ToString();
            str += string.Format("{0:00000}", (object)Number);
            return str;
        }

        public override string BatchLetter => ((char)(65 + Batch)).ToString();
    }
}
