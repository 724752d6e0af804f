/*
 * String extensions that parse numbers written with either a comma or a dot as the decimal
 * separator, and shorten long strings by cutting out their middle.
 */
using System;
using System.Globalization;

namespace Nexus.Core.Shared
{
    public static class StringUtils
    {

        public static double ToDouble(this string str)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str)) throw new Exception($"Extension method \"{nameof(ToDouble)}()\" can not convert an empty string.");

            // InstalledUICulture's number format is read-only, so the clone is what allows the
            // separator to be changed.
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = ".";
            // Every comma becomes a dot, so "1,5" and "1.5" both parse as 1.5.
            string value = str.Replace(',', '.');

            return double.Parse(value, nfi);
        }

        /// <param name="length">Range 11-1500</param>
        /// <exception cref="Exception"></exception>
        public static string TrimToLength(this string str, ushort length)
        {
            if (length <= 10 || length > 1500)
            {
                throw new Exception("Parameter not in range 11-1500");
            }
            else
            {
                // A string no longer than length comes back unchanged.
                if (length >= str.Length)
                {
                    return str;
                }
                else
                {
                    // The division is integer, so an odd remainder is dropped. Length 20 gives
                    // half 8, and the result is 8 + 3 + 8 = 19 characters.
                    ushort half = (ushort)Math.Round((decimal)((length - 3) / 2));
                    string str1 = str[..half];
                    string str2 = str[(str.Length - half)..];
                    return str1 + "..." + str2;
                }
            }
           
        }
    }
}
