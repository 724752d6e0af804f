using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Colours of plotted lines, as "#RRGGBB".
    /// </summary>
    public static class ColorUtils
    {
        public const string C3_1_Hex = "#1F77B4";

        public static string GetLineRandomColor()
        {
            return $"#{Random.Shared.Next(0x1000000):X6}";
        }
    }
}
