using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CalnoRen.Devices;
using System.ComponentModel;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Provides access to the communication device and establishes a logic connection.
    /// </summary>
    public partial class ClientConnection : INotifyPropertyChanged
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] supportedTechniques = null;


        /// <summary>
        /// Maximum value of an unsigned 24-bit integer.
        /// </summary>
        public const int UINT24_MAX = 16777215;

        /// <summary>
        /// Minimum value of a signed 24-bit integer.
        /// </summary>
        public const int INT24_MIN = -8388608;

        /// <summary>
        /// Minimum value of a signed 8-bit integer.
        /// </summary>
        public const int INT8_MIN = -128;

        /// <summary>
        /// Converts float to uint for device communication.
        /// 3-byte signed mantissa, 1-byte signed exponent.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static UInt32 FloatToUint32(float val)
        {
            // Worked example: 250 gives log 2.40 and exponent 3, so the mantissa becomes 0.25. A
            // negative log is truncated toward zero, which keeps the scaled mantissa no larger
            // than 1 in magnitude.
            float log = (float)Math.Log10(val);
            int exp = log >= 0 ? (int)log + 1 : (int)log;

            // The exponent is stored with a bias of 128, so 3 is sent as 131 (0x83).
            int exp8 = exp - INT8_MIN;
            float v24 = val / (float)Math.Pow(10, exp);
            // The mantissa is scaled to the 23-bit range and offset by 2^23 rather than stored as
            // two's complement. 0.25 becomes 2097152 + 8388608 = 0xA00000, so 250 encodes as
            // 0x83A00000.
            UInt32 res = (UInt32)((UInt32)Math.Round(v24 * 8388607) - INT24_MIN) & UINT24_MAX;
            res |= ((UInt32)Math.Round((double)exp8) & 0xff) << 24;
            return res;
        }

        /// <summary>
        /// Converts a UInt32 that represents a transport encoded floating point number
        /// into native floating-point number. 3-byte signed mantissa, 1-byte signed exponent.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static float Uint32ToFloat(UInt32 input)
        {
            // Subtracting the 2^23 offset restores the signed mantissa, so 0xA00000 gives 2097152.
            int mantissa = (int)input & UINT24_MAX;
            mantissa += INT24_MIN;
            byte exp = (byte)((input >> 24) & 0xff);
            // Byte addition wraps modulo 256, which is the same as removing the bias. 131 becomes
            // 3, and 127 becomes 255, which the sbyte cast below reads as -1.
            exp += 128;

            float v24 = mantissa / 8388607F;
            float res = (float)(v24 * Math.Pow(10, (sbyte)exp));
            return res;
        }

        /// <summary>
        /// Counts flags in bit mask. 
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="msk"></param>
        /// <returns></returns>
        public static int CountFlags(Type enumType, Enum msk)
        {
            int c = 0;
            // The zero member would always pass HasFlag, so it is excluded from the count. msk
            // must be of enumType, or HasFlag throws.
            Enum none = (Enum)Enum.ToObject(enumType, 0);
            foreach (Enum v in Enum.GetValues(enumType))
            {
                if (msk.HasFlag(v) && !v.Equals(none))
                {
                    c++;
                }
            }
            return c;
        }

        /// <summary>
        /// Find bit position of integer.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static int FindPositionOfBit(int n)
        {
            if (!IsPowerOfTwo(n))
                return -1;

            // Positions are 1-based, so 1 gives 1 and 8 gives 4. The power-of-two check guarantees
            // exactly one set bit, so the loop always ends.
            int i = 1, pos = 1;

            while ((i & n) == 0)
            {
                i <<= 1;
                pos++;
            }

            return pos;
        }

        /// <summary>
        /// Tests if interger is a base 2 power.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static bool IsPowerOfTwo(int n)
        {
            // n & (n - 1) clears the lowest set bit, and n > 0 excludes zero and int.MinValue.
            return (n > 0) && ((n & (n - 1)) == 0);
        }

        /// <summary>
        /// Testes if a byte has the bit as position pos set.
        /// </summary>
        /// <param name="b"></param>
        /// <param name="pos">The bit position, counted from the least significant bit.</param>
        /// <returns></returns>
        public static bool IsBitSet(byte b, int pos)
        {
            // pos is zero-based: pos 0 tests value 1 and pos 4 tests value 16.
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Finds device type from version string.
        /// </summary>
        /// <param name="versionString"></param>
        /// <returns></returns>
        public static enumDeviceType FindDeviceType(string versionString)
        {
            return CalnoRen.Devices.Device.FindDeviceType(versionString);
        }

    }
}
