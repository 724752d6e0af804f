/*
 * Turns method settings into single "name=value" text lines and back. Writers format numbers with
 * the invariant culture and the "R" round-trip form, join list items with ';' and matrix rows or
 * text items with '|', and strip line breaks so each value stays on one line. Readers split a line
 * with SplitKeyValue and then parse the value with the matching helper, and the list readers turn
 * an empty or whitespace value into no items. The mux helpers pack Method.UseMuxChannel into one
 * integer, and MapExtraValueMask translates old extra-value codes into ExtraValueMask flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;

namespace CalnoRen
{
    /// <summary>
    /// Writes and reads the "name=value" lines of the method text format. Numbers are written
    /// with the invariant culture; list items are separated by ';', text lists by '|', matrix rows by '|'.
    /// </summary>
    public static class ValueTextHelper
    {
        public static readonly IFormatProvider InvariantNumberFormat = CultureInfo.InvariantCulture;

        /// <summary>
        /// A tag line has no '=', so SplitKeyValue reads it back as a name with an empty value.
        /// </summary>
        public static void WriteTagged(TextWriter tw, string tag) => tw.WriteLine(tag);

        private static void WriteNamed(TextWriter tw, string name, string value) => tw.WriteLine(name + "=" + value);

        /// <summary>
        /// Line breaks are removed, not escaped, so "a\r\nb" reads back as "ab". An '=' inside the
        /// value survives, because SplitKeyValue splits only at the first '='. Null is written as
        /// an empty value.
        /// </summary>
        public static void WriteNamedText(TextWriter tw, string name, string value) => WriteNamed(tw, name, (value ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty));
        /// <summary>
        /// An item that contains '|' comes back from SplitPipes as two items, and an empty list
        /// writes "name=", which reads back as no items.
        /// </summary>
        public static void WriteNamedTexts(TextWriter tw, string name, IEnumerable<string> values) => WriteNamed(tw, name, string.Join("|", values ?? Enumerable.Empty<string>()));
        public static void WriteNamedInt(TextWriter tw, string name, int value) => WriteNamed(tw, name, value.ToString(CultureInfo.InvariantCulture));
        /// <summary>Range logs are passed as floats; they are written in full.</summary>
        public static void WriteNamedInt(TextWriter tw, string name, float value) => WriteNamedFloat(tw, name, value);
        public static void WriteNamedBigInteger(TextWriter tw, string name, BigInteger value) => WriteNamed(tw, name, value.ToString(CultureInfo.InvariantCulture));
        public static void WriteNamedFloat(TextWriter tw, string name, float value) => WriteNamed(tw, name, value.ToString("R", CultureInfo.InvariantCulture));
        /// <summary>
        /// bool.ToString gives "True" or "False", and ParseBool accepts both through bool.Parse.
        /// </summary>
        public static void WriteNamedBool(TextWriter tw, string name, bool value) => WriteNamed(tw, name, value.ToString());

        public static void WriteNamedFloatArray(TextWriter tw, string name, float[] values) => WriteNamedFloatArray(tw, name, values, values?.Length ?? 0);
        /// <summary>
        /// Take(count) writes at most count items: a count above the length writes the whole array,
        /// and a count of zero or less writes an empty value.
        /// </summary>
        public static void WriteNamedFloatArray(TextWriter tw, string name, float[] values, int count) =>
            WriteNamed(tw, name, string.Join(";", (values ?? new float[0]).Take(count).Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
        public static void WriteNamedIntArray(TextWriter tw, string name, int[] values) => WriteNamedIntArray(tw, name, values, values?.Length ?? 0);
        public static void WriteNamedIntArray(TextWriter tw, string name, int[] values, int count) =>
            WriteNamed(tw, name, string.Join(";", (values ?? new int[0]).Take(count).Select(v => v.ToString(CultureInfo.InvariantCulture))));
        public static void WriteNamedBoolArray(TextWriter tw, string name, bool[] values, int count) =>
            WriteNamed(tw, name, string.Join(";", (values ?? new bool[0]).Take(count).Select(v => v.ToString())));
        public static void WriteNamedDoubleList(TextWriter tw, string name, IEnumerable<double> values) =>
            WriteNamed(tw, name, string.Join(";", (values ?? Enumerable.Empty<double>()).Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
        /// <summary>
        /// The caller supplies rows and cols, and an index past the array bounds throws; the 2x2
        /// matrix {{1,2},{3,4}} is written as "1;2|3;4".
        /// </summary>
        public static void WriteNamedFloatMatrix(TextWriter tw, string name, float[,] values, int rows, int cols)
        {
            var lines = new List<string>();
            for (int r = 0; r < rows; r++)
                lines.Add(string.Join(";", Enumerable.Range(0, cols).Select(c => values[r, c].ToString("R", CultureInfo.InvariantCulture))));
            WriteNamed(tw, name, string.Join("|", lines));
        }

        /// <summary>
        /// Splits "name=value" at the first '='. A line without '=' gives the whole line as name and an empty value.
        /// </summary>
        public static void SplitKeyValue(string line, ref string name, ref string value)
        {
            line = line ?? string.Empty;
            int i = line.IndexOf('=');
            if (i < 0)
            {
                name = line.Trim();
                value = string.Empty;
            }
            else
            {
                name = line.Substring(0, i).Trim();
                // Only the name is trimmed, so each parser trims the value itself; "a = 1" gives
                // the name "a" and the value " 1".
                value = line.Substring(i + 1);
            }
        }

        /// <summary>
        /// Unlike ParseInt, this throws on null and on text that is not a number, including the
        /// empty middle item of "1;;2".
        /// </summary>
        public static float ParseFloat(string s) => float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        /// <summary>A whole number; text that is none (e.g. a list under a key another version uses for a number) reads as 0.</summary>
        public static int ParseInt(string s) => int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        public static byte ParseByte(string s) => byte.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static sbyte ParseSByte(string s) => sbyte.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static bool ParseBool(string s)
        {
            s = s.Trim();
            // "1" gives true at once, and "0" is turned into "false" before bool.Parse runs; any
            // other text, such as "yes", throws FormatException.
            return s == "1" || bool.Parse(s == "0" ? "false" : s);
        }

        /// <summary>
        /// Null or whitespace gives no items, while "1;" gives two items with an empty second one,
        /// which ParseFloat rejects and ParseInt reads as 0.
        /// </summary>
        private static string[] Items(string s, char separator) =>
            string.IsNullOrWhiteSpace(s) ? new string[0] : s.Split(separator);

        public static string[] SplitPipes(string s) => Items(s, '|');
        public static object[] ParseObjectArray(string s) => Items(s, ';').Cast<object>().ToArray();
        public static float[] ParseFloatArray(string s) => Items(s, ';').Select(ParseFloat).ToArray();
        public static int[] ParseIntArray(string s) => Items(s, ';').Select(ParseInt).ToArray();
        public static bool[] ParseBoolArray(string s) => Items(s, ';').Select(ParseBool).ToArray();
        public static List<double> ParseDoubleList(string s) =>
            Items(s, ';').Select(v => double.Parse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToList();
        public static float[,] ParseFloatMatrix(string s)
        {
            // Rows may differ in length, so the width is taken from the longest row and short rows
            // are padded with 0; "1;2|3" gives {{1,2},{3,0}}.
            var rows = Items(s, '|').Select(ParseFloatArray).ToArray();
            int cols = rows.Length == 0 ? 0 : rows.Max(r => r.Length);
            var result = new float[rows.Length, cols];
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    result[r, c] = rows[r][c];
            return result;
        }

        /// <summary>
        /// One bit per multiplexer channel, channel 0 in the lowest bit.
        /// </summary>
        public static BigInteger GetMuxChannelMask(Method method)
        {
            // BigInteger holds more than 64 channels; for UseMuxChannel {true,false,true} the mask
            // is 1 + 4 = 5.
            BigInteger mask = BigInteger.Zero;
            for (int i = 0; i < method.UseMuxChannel.Length; i++)
                if (method.UseMuxChannel[i])
                    mask |= BigInteger.One << i;
            return mask;
        }

        public static void SetMuxChannelMask(Method method, string value)
        {
            // Only the bits below the length of UseMuxChannel are read, so higher bits are
            // ignored; "5" on three channels sets channels 0 and 2 and clears channel 1. Text that
            // is not an integer throws.
            BigInteger mask = BigInteger.Parse(value.Trim(), CultureInfo.InvariantCulture);
            for (int i = 0; i < method.UseMuxChannel.Length; i++)
                method.UseMuxChannel[i] = !(mask & (BigInteger.One << i)).IsZero;
        }

        /// <summary>
        /// Maps the sequential extra value code of old files onto the flag mask.
        /// </summary>
        public static ExtraValueMask MapExtraValueMask(EnumExtraValueOld old)
        {
            switch (old)
            {
                case EnumExtraValueOld.Current: return ExtraValueMask.CurrentExtraWE;
                case EnumExtraValueOld.Potential: return ExtraValueMask.PotentialExtraRE;
                case EnumExtraValueOld.WE2: return ExtraValueMask.BipotWE;
                case EnumExtraValueOld.AuxInput: return ExtraValueMask.AuxInput;
                case EnumExtraValueOld.Reverse: return ExtraValueMask.Reverse;
                case EnumExtraValueOld.PolyStatWE: return ExtraValueMask.PolyStatWE;
                case EnumExtraValueOld.DCcurrent: return ExtraValueMask.DCcurrent;
                case EnumExtraValueOld.CEPotential: return ExtraValueMask.CEPotential;
                // Any other old code maps to None instead of throwing.
                default: return ExtraValueMask.None;
            }
        }
    }
}
