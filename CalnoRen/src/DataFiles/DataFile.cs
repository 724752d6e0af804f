namespace CalnoRen.DataFiles
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Base of the data files: the encoding and number format the files are written in, and the
    /// parsers for values read back from their text lines.
    /// </summary>
    public abstract class DataFile
    {
        /// <summary>
        /// Encoding used for the text data files.
        /// </summary>
        public static Encoding DefaultEncoding => Encoding.Unicode;

        /// <summary>
        /// Numbers in the files are written and read culture-independent ('.' as decimal point).
        /// </summary>
        public static NumberFormatInfo NumberFormat => CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>
        /// Reads a flag written as True/False or as a number (non-zero is true).
        /// </summary>
        public static bool ToBool(string s)
        {
            s = s?.Trim();
            if (bool.TryParse(s, out bool b))
                return b;
            return ToDouble(s) != 0;
        }

        public static float ToSingle(string s) => float.Parse(s.Trim(), NumberStyles.Float, NumberFormat);

        public static double ToDouble(string s) => double.Parse(s.Trim(), NumberStyles.Float, NumberFormat);

        public static int ToInt(string s) => (int)Math.Round(ToDouble(s));
    }
}
