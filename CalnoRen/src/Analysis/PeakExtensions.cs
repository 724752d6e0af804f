/*
 * Finds, on each side of a peak's apex, the curve index closest to a half-height line, scanning
 * outward from PeakIndex. That line is the baseline through the peak's edge points, raised by half
 * PeakValue.
 */
namespace CalnoRen.Analysis
{
    public static class PeakExtensions
    {
        public static (int Left, int Right) GetFullWidthHalfMaximumIndices(this Peak p)
        {
            int i;
            int iMin;
            int iMax;
            double curX;
            double curY;
            float lineY;

            // Slope and intercept of the baseline joining (LeftX, LeftY) and (RightX, RightY).
            float line_M = (float)((p.RightY - p.LeftY) / (p.RightX - p.LeftX));
            float line_B = (float)(p.LeftY - line_M * p.LeftX);
            // Example: a baseline value of 2 at some x and a PeakValue of 10 give a target of 7
            // there.
            line_B += (float)(p.PeakValue / 2.0);

            float diffMin = float.MaxValue;
			float diff;
			// int.MaxValue is returned for a side whose scan never runs.
			iMin = int.MaxValue;
            iMax = int.MaxValue;
            int leftMin = System.Math.Min(p.LeftIndex, p.RightIndex);
            int rightMax = System.Math.Max(p.LeftIndex, p.RightIndex);

            //look on the left side
            i = p.PeakIndex;
            // The bound itself is never tested, and only a strictly smaller gap replaces the best,
            // so ties favour the point nearer the apex.
            while (i > leftMin)
            {
                curX = p.Curve.GetXValue(i);
                curY = p.Curve.GetYValue(i);
                lineY = (float)(curX * line_M) + line_B;

                diff = (float)System.Math.Abs(curY - lineY);
                if (diff < diffMin)
                {
                    diffMin = diff;
                    iMin = i;
                }

                i--;
            }

            diffMin = float.MaxValue;
            i = p.PeakIndex;
            while (i < rightMax)
            {
                curX = p.Curve.GetXValue(i);
                curY = p.Curve.GetYValue(i);
                lineY = (float)(curX * line_M) + line_B;

                diff = (float)System.Math.Abs(curY - lineY);
                if (diff < diffMin)
                {
                    diffMin = diff;
                    iMax = i;
                }
                i++;
            }

            return (iMin, iMax);
        }

    }
}
