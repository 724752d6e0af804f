/*
 * Finds the steepest rising and falling slopes inside a peak's index range from a numeric
 * derivative of the curve.
 */
using System;
using CalnoRen.Analysis;
using CalnoRen.Calculations;
using CalnoRen.Plottables;

internal static class PeakExtrema
{
    internal static void FindPeakExtrema(Curve curve, Peak peak, out double maxSlope, out double minSlope)
    {
        // LeftIndex and RightIndex may come in either order, so start and end take the smaller and
        // the larger one.
        int start = peak.LeftIndex < peak.RightIndex ? peak.LeftIndex : peak.RightIndex;
        int end = peak.LeftIndex > peak.RightIndex ? peak.LeftIndex : peak.RightIndex;
        maxSlope = float.MinValue;
        minSlope = float.MaxValue;
        int maxIndex = 0;
        int minIndex = 0;

        // Spans under 7 points return at once with maxSlope at float.MinValue and minSlope at
        // float.MaxValue, so callers can detect the untouched values.
        if (end - start < 7)
            return;

        double[] derivative = MathFunctions.CalculateDerivative(curve.GetXDirection(), curve.GetYValues(false), start, end, 3);
        // The last derivative element is not examined.
        for (int i = 0; i < derivative.Length - 1; i++)
        {
            if (derivative[i] < minSlope)
            {
                minSlope = (float)derivative[i];
                minIndex = i;
            }
            if (derivative[i] > maxSlope)
            {
                maxSlope = (float)derivative[i];
                maxIndex = i;
            }
        }

        // Each extreme is divided by the absolute x step at its index, so a value of 0.5 with a
        // step of 0.01 becomes 50.
        minSlope = minSlope / Math.Abs(curve.GetXValue(minIndex + 1) - curve.GetXValue(minIndex));
        maxSlope = maxSlope / Math.Abs(curve.GetXValue(maxIndex + 1) - curve.GetXValue(maxIndex));
    }
}
