using System;
using System.Collections.Generic;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Length units of image pixels, largest first.
    /// </summary>
    public static class DistanceUom
    {
        public const string Base = "m";
        public static readonly string[] All = { "m", "mm", "µm", "nm", "pm" };
    }

    /// <summary>
    /// Reciprocal length units of diffraction images, largest first; as many as DistanceUom.All.
    /// </summary>
    public static class DistanceUomDifraction
    {
        public const string Base = "1/m";
        public static readonly string[] All = { "1/pm", "1/nm", "1/µm", "1/mm", "1/m" };
    }

    public static class DistanceConvertor
    {
        // Metres in one unit; a reciprocal unit takes the inverse.
        private static readonly Dictionary<string, double> Metres = new Dictionary<string, double>
        {
            { "m", 1 }, { "mm", 1e-3 }, { "µm", 1e-6 }, { "μm", 1e-6 }, { "um", 1e-6 }, { "nm", 1e-9 }, { "pm", 1e-12 }
        };

        private static double ToBaseFactor(string uom)
        {
            if (uom.StartsWith("1/"))
                return 1 / Metres[uom.Substring(2).Trim()];
            return Metres[uom.Trim()];
        }

        /// <summary>
        /// Converts value from one unit to another (both lengths or both reciprocal lengths).
        /// </summary>
        public static (double, string) Convert(double value, string fromUom, string toUom)
        {
            if (fromUom.StartsWith("1/") != toUom.StartsWith("1/"))
                throw new ArgumentException($"Cannot convert {fromUom} to {toUom}.");
            return (value * ToBaseFactor(fromUom) / ToBaseFactor(toUom), toUom);
        }

        /// <summary>
        /// Converts a value in the base unit (m, or 1/m for a reciprocal unit) to uom.
        /// </summary>
        public static (double, string) FromBaseUomTo(double value, string uom)
        {
            return (value / ToBaseFactor(uom), uom);
        }
    }
}
