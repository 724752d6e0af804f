namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    using System.Collections.Generic;
    using Android.Graphics;

    /// <summary>
    /// Holds the different colors available in the <see cref="CurveSettings" />
    /// </summary>
    public enum CurveColors
    {
        CurveBlue = 0,
        CurveRed,
        CurveGreen,
        CurveOrange,
        CurvePurple,
        CurveDarkBlue,
        CurveOrangeRed,
        CurveDarkKhaki,
        CurveDarkOliveGreen,
        CurveTeal,
        CurveDarkOrchid,
        CurveDeepSkyBlue,
        CurveDarkSalmon,
        CurveDarkSeaGreen,
        CurveDeepPink,
        CurveFirebrick,
        LimitValueColor,
        PeakLabelFrontColor,
        PeakSearchWindowColor,
        MarkerBackColor,
        Black,
        /// <summary>
        /// Represents none of the above
        /// </summary>
        None
    }

    /// <summary>
    /// Keeps track of how often each curve color is in use and hands out the least used one.
    /// </summary>
    internal static class CurveColorUsage
    {
        /// <summary>
        /// The number of curves using each curve color.
        /// </summary>
        internal static Dictionary<CurveColors, int> ColorUsage;

        static CurveColorUsage()
        {
            ResetColors();
        }

        /// <summary>
        /// Returns the least used curve color and marks it as used once more.
        /// </summary>
        internal static CurveColors GetNextColor()
        {
            // Starts at CurveBlue so that an empty usage table still yields a valid curve color
            // rather than an unset value.
            CurveColors color = CurveColors.CurveBlue;
            // Starting above any possible count means the first entry always wins, so one entry is
            // always picked when the table is not empty.
            int lowestUsage = int.MaxValue;
            foreach (KeyValuePair<CurveColors, int> usage in ColorUsage)
            {
                // A strict less-than keeps the first color with the lowest count, so ties go to
                // the one the dictionary enumerates first. With all counts at zero, that is
                // CurveBlue after a reset.
                if (usage.Value < lowestUsage)
                {
                    lowestUsage = usage.Value;
                    color = usage.Key;
                }
            }
            // Counts the color as taken before returning it, so the next call moves on to another
            // color until every color is used equally.
            ColorUsage[color] += 1;
            return color;
        }

        /// <summary>
        /// Marks the given curve color as used once less.
        /// </summary>
        internal static void ReleaseColor(CurveColors color)
        {
            // Releasing a color that is not in use leaves its count at zero, so counts never go
            // negative. A color outside CurveBlue through CurveFirebrick is not a key, and the
            // indexer throws for it.
            if (ColorUsage[color] > 0)
            {
                ColorUsage[color] -= 1;
            }
        }

        /// <summary>
        /// Marks all curve colors as unused.
        /// </summary>
        internal static void ResetColors()
        {
            var usage = new Dictionary<CurveColors, int>();
            // Only CurveBlue through CurveFirebrick are handed out. LimitValueColor and the later
            // members are for other plot parts and are never given to a curve. Adding a curve
            // color means placing it before CurveFirebrick or moving this bound.
            for (CurveColors color = CurveColors.CurveBlue; color <= CurveColors.CurveFirebrick; color++)
            {
                usage.Add(color, 0);
            }
            // The whole table is swapped in one assignment, so a reader never sees a half-filled
            // dictionary.
            ColorUsage = usage;
        }
    }

}
