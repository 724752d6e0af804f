/*
 * Extension methods on BReader that decode big-endian DigitalMicrograph values. Integers are built
 * byte by byte with the first byte most significant, and floats reuse the int path. Doubles are
 * byte-swapped only when the reader's LittleEndian flag is set. Integer readers log through
 * Serilog's static logger and throw when the combined bytes test negative.
 */
using Serilog;

namespace CyraVan.DigitalMicrograph.Utils
{
    /// <summary>
    /// conversion methods utils.
    /// </summary>
    internal static class BytesUtils
    {
        /// <summary>
        /// Reads four bytes, most significant first, so 00 00 01 02 gives 258. A first byte of 0x80
        /// or above wraps into a negative int.
        /// </summary>
        public static int ReadDMInt(this BReader r)
        {
            int ch1 = r.ReadByte();
            int ch2 = r.ReadByte();
            int ch3 = r.ReadByte();
            int ch4 = r.ReadByte();
            if ((ch1 | ch2 | ch3 | ch4) < 0)
            {
                Log.Logger.Error("DigitalMicrograph Read Int 2");
                throw new Exception("ReadDMInt");

            }

            return ((ch1 << 24) + (ch2 << 16) + (ch3 << 8) + (ch4 << 0));


        }
        /// <summary>
        /// Uses the same big-endian order over eight bytes, widening each byte to long before
        /// shifting so high bytes survive. For example, 00 00 00 00 00 00 01 00 gives 256.
        /// </summary>
        public static long ReadDMLong(this BReader r)
        {
            byte ch1 = r.ReadByte();
            int ch2 = r.ReadByte();
            int ch3 = r.ReadByte();
            int ch4 = r.ReadByte();
            int ch5 = r.ReadByte();
            int ch6 = r.ReadByte();
            int ch7 = r.ReadByte();
            int ch8 = r.ReadByte();
            if ((ch1 | ch2 | ch3 | ch4 | ch5 | ch6 | ch7 | ch8) < 0)
            {

                Log.Logger.Error("DigitalMicrograph Read Long 2");
                throw new Exception("ReadDMLong ");
            }

            return ((long)ch1 << 56) + ((long)ch2 << 48) + ((long)ch3 << 40) + ((long)ch4 << 32) + ((long)ch5 << 24) + ((long)ch6 << 16) + ((long)ch7 << 8) + ((long)ch8 << 0);

        }
        /// <summary>
        /// Unsigned twin of ReadDMLong: a first byte of 0xFF gives a value above long.MaxValue
        /// instead of a negative one.
        /// </summary>
        public static ulong ReadDMULong(this BReader r)
        {
            byte ch1 = r.ReadByte();
            int ch2 = r.ReadByte();
            int ch3 = r.ReadByte();
            int ch4 = r.ReadByte();
            int ch5 = r.ReadByte();
            int ch6 = r.ReadByte();
            int ch7 = r.ReadByte();
            int ch8 = r.ReadByte();
            if ((ch1 | ch2 | ch3 | ch4 | ch5 | ch6 | ch7 | ch8) < 0)
            {

                Log.Logger.Error("DigitalMicrograph Read Ulong 2");
                throw new Exception("ReadDMLong ");
            }


            return ((ulong)ch1 << 56) + ((ulong)ch2 << 48) + ((ulong)ch3 << 40) + ((ulong)ch4 << 32) + ((ulong)ch5 << 24) + ((ulong)ch6 << 16) + ((ulong)ch7 << 8) + ((ulong)ch8 << 0);


        }
        public static float ReadDMFloat(this BReader r)
        {
            // Reinterprets the big-endian int bits as a float, so 3F 80 00 00 gives 1.0f.
            return BitConverter.Int32BitsToSingle(r.ReadDMInt());

        }
        public static double ReadDMDouble(this BReader r)
        {
            byte[] b = r.ReadBytes(8);

            // BitConverter reads in the machine's byte order, so the flag decides the swap. The
            // integer readers ignore this flag.
            if (r.LittleEndian)
                b = b.Reverse().ToArray();
            return BitConverter.ToDouble(b, 0);
        }
        public static short ReadDMShort(this BReader r)
        {
            int ch1 = r.Read();

            int ch2 = r.Read();

            if ((ch1 | ch2) < 0)
            {
                Log.Logger.Error("DigitalMicrograph Read Short 2");
                throw new Exception();

            }

            // The cast to short keeps the sign, so FF FE gives -2.
            return (short)((ch1 << 8) + (ch2 << 0));

        }
        public static int ReadDMUnsignedShort(this BReader r)
        {
            int ch1 = r.Read();

            int ch2 = r.Read();

            if ((ch1 | ch2) < 0)
            {
                Log.Logger.Error("DigitalMicrograph Read Ushort 2");
                throw new Exception();

            }


            // Returns an int so the full 0 to 65535 range survives; FF FE gives 65534.
            return (ch1 << 8) + (ch2 << 0);
        }
        public static string ReadDMString(this BReader r, Int32 n)
        {
            // An n of zero yields an empty string, and a negative n throws when the array is
            // allocated. Decoding uses Encoding.Default, so the text depends on the runtime's
            // default encoding.
            var b = new byte[n];
            r.Read(b, 0, n);

            return System.Text.Encoding.Default.GetString(b);

        }


    }

}
