using System.Collections.Generic;
using System.Diagnostics;

using CalnoRen.Plottables;
using CalnoRen.Data;
using CalnoRen;


namespace CalnoRen.Analysis
{
    public static class BaselineCorrection
    {
        /// <summary>
        /// Filled by GetMovingAverage and read by GetBaselineValues. Entry k is the x position of
        /// smoothed value k, so the two lists must stay the same length and in step. Being static,
        /// it is shared by every call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static List<double> averagedXValues = new List<double>();

        /// <summary>
        /// Do a baseline correction using moving average method with custom window size. 
        /// baseline controls whether to only output the baseline, or to output baseline corrected curve.
        /// </summary>
        /// <param name="curve">The curve to be corrected.</param>
        /// <param name="nWindowSize">Window size in number of points used for each average.</param>
        /// <param name="maxNSweeps">Maximum number of sweeps used to make the baseline monotonous.</param>
        /// <param name="baseline"> Whether to only return baseline or not.</param>
        /// <returns>Curve object corrected using sma. if <paramref name="baseline"/> is true will return only the
        ///         baseline and not the corrected curve.</returns>
        public static Curve GetMovingAverageBaselineCorrected(Curve curve, int nWindowSize, int maxNSweeps, bool baseline)
        {
            DataArray dataArray = new DataArray(curve.YAxisDataArray.Description, curve.YUnit, curve.YAxisDataArray.ArrayType);
            Curve newCurve = new Curve(curve.XAxisDataArray, dataArray, StringTable.Get(-932512829), true);
            double[] yVals = curve.YAxisDataArray.GetValues(), xVals = curve.XAxisDataArray.GetValues();
            // GetMovingAverage only appends, so entries left from an earlier call would shift
            // every x position used in the interpolation.
            averagedXValues.Clear();
            var Eo = curve.GetXDirection();
            var smavals = GetMovingAverage(yVals, xVals, nWindowSize);
            // For any direction other than these two, the window averages reach the interpolation
            // unsmoothed.
            if (Eo == EnumDirection.Ascending)
            {
                smavals = MakeMonotonousAscending(smavals, maxNSweeps);
            }
            else if(Eo == EnumDirection.Descending) {
                smavals = MakeMonotonousDescending(smavals, maxNSweeps);
            }
            var baselinevals = GetBaselineValues(smavals, xVals, Eo);
            if (!baseline)
            {
                for (int i = 0; i < curve.NPoints; i++)
                {
                    double val = 0;
                    // Ascending curves keep only the part above the baseline, and every other
                    // direction keeps only the part below it. The rest becomes zero.
                    if (Eo == EnumDirection.Ascending) { val = (yVals[i] - baselinevals[i]) > 0 ? yVals[i] - baselinevals[i] : 0; }
                    else { val = (yVals[i] - baselinevals[i]) < 0 ? yVals[i] - baselinevals[i] : 0; }
                    IDataValue dV = curve.YAxisDataArray[i].Copy();
                    dV.Value = val;
                    dataArray.Add(dV);
                }
            }
            else
            {
                for (int i = 0; i < curve.NPoints; i++)
                {
                    IDataValue dV = curve.YAxisDataArray[i].Copy();
                    dV.Value = baselinevals[i];
                    dataArray.Add(dV);
                }
            }
            newCurve.Finish(true);
            return newCurve;
        }

        /// <summary>
        /// Get the moving average of a list of values with size window
        /// </summary>
        /// <param name="values">List of values</param>
        /// <param name="xValues">x values</param>
        /// <param name="size">size of the moving average window</param>
        /// <returns>List of moving average values
        /// </returns>
        private static List<double> GetMovingAverage(double[] values, double[] xValues, int size)

        {
            // The result is the first point, then one average per window, then the last point. For
            // example, 10 points with size 4 give windows 0-3, 4-7 and 8-9, so y0, three averages
            // and y9 make five values.
            var smalist = new List<double>();
            smalist.Add(values[0]);
            averagedXValues.Add(xValues[0]);
            // Size must be at least 1, or i never advances, and there must be at least one point.
            // Windows start only below the last index, so with 9 points and size 4, point 8 enters
            // only through the closing append.
            for (int i = 0; i < values.Length - 1; i += size)
            {
                double s = 0, d = 0;
                int n = 0;
                // The last window may be short, so n counts the points actually summed.
                for (int j = 0; j < size && j + i < values.Length; j++) { s += values[i + j]; d += xValues[i + j]; n++; }
                smalist.Add(s / n); averagedXValues.Add(d / n);
            }
            smalist.Add(values[values.Length - 1]);
            averagedXValues.Add(xValues[xValues.Length - 1]);
            return smalist;
        }

        /// <summary>
        ///  makes the curve monotonous in ascending x direction, not adapted to all kind of peaks.
        /// </summary>
        /// <param name="values">List of values</param>
        /// <param name="maxSweeps">Maximum number of sweeps.</param>
        /// <returns>New list of an ascending baseline when curve is ascending in y.
        /// </returns>
        private static List<double> MakeMonotonousAscending(List<double> values, int maxSweeps)
        {
            List<double> newlist = new List<double>();
            newlist.AddRange(values);
            var oldlist = new List<double>();
            oldlist.AddRange(values);
            // Each sweep pulls every inner point that lies above its neighbours' midpoint down to
            // that midpoint, first forward and then backward. Endpoints never move. Lowering only
            // gives negative changes, so s stays zero only when nothing changed, and the loop
            // stops early.
            for (int j = 0; j < maxSweeps; j++)
            {
                double s = 0;
                for (int i = 1; i < newlist.Count - 1; i++)
                {
                    if (newlist[i] > (newlist[i - 1] + newlist[i + 1]) / 2)
                    {
                        newlist[i] = (newlist[i - 1] + newlist[i + 1]) / 2;
                        s += newlist[i] - oldlist[i];
                    }
                }
                oldlist.Clear();
                oldlist.AddRange(newlist);
                // s is not reset before the backward pass, so the later check covers both passes.
                if (s == 0) break;
                for (int i = values.Count - 2; i > 0; i--)
                {
                    if (newlist[i] > (newlist[i - 1] + newlist[i + 1]) / 2)
                    {
                        newlist[i] = (newlist[i - 1] + newlist[i + 1]) / 2;
                        s += newlist[i] - oldlist[i];
                    }
                }
                oldlist.Clear();
                oldlist.AddRange(newlist);
                if (s == 0) break;
            }
            return newlist;
        }

        /// <summary>
        /// Try to make the curve monotonous in descending x direction, not adapted to all kind of peaks.
        /// </summary>
        /// <param name="values">List of values</param>
        /// <param name="maxSweeps">Maximum number of sweeps.</param>
        /// <returns>New list of a descending baseline.
        /// </returns>
        private static List<double> MakeMonotonousDescending(List<double> values, int maxSweeps)
        {
            List<double> newlist = new List<double>();
            newlist.AddRange(values);
            var oldlist = new List<double>();
            oldlist.AddRange(values);
            // This mirrors MakeMonotonousAscending. Inner points below their neighbours' midpoint
            // are raised to it, and s stays zero only when nothing changed.
            for (int j = 0; j < maxSweeps; j++)
            {
                double s = 0;
                for (int i = 1; i < newlist.Count - 1; i++)
                {
                    if (newlist[i] < (newlist[i - 1] + newlist[i + 1]) / 2)
                    {
                        newlist[i] = (newlist[i - 1] + newlist[i + 1]) / 2;
                        s += newlist[i] - oldlist[i];
                    }
                }
                oldlist.Clear();
                oldlist.AddRange(newlist);
                if (s == 0) break;
                for (int i = values.Count - 2; i > 0; i--)
                {
                    if (newlist[i] < (newlist[i - 1] + newlist[i + 1]) / 2)
                    {
                        newlist[i] = (newlist[i - 1] + newlist[i + 1]) / 2;
                        s += newlist[i] - oldlist[i];
                    }
                }
                oldlist.Clear();
                oldlist.AddRange(newlist);
                if (s == 0) break;
            }
            return newlist;
        }
        /// <summary>
        /// Obtain the baseline values except start and end and caculate for corresponding values
        /// </summary>
        /// <param name="values">List of smoothed values to be finalised. </param>
        /// <param name="xs">List of x axis values</param>
        /// <param name="direction">Direction of the experiment, whether ascending or descending.</param>
        /// <returns>Final baseline values.
        ///</returns>
        private static List<double> GetBaselineValues(List<double> values, double[] xs, EnumDirection direction)
        {
            List<double> newlist = new List<double>();
            newlist.Add(values[0]);
            int i = 1;
            int j = 1;
            // Walks both x lists together. j picks each inner curve point, and i advances until
            // averagedXValues[i] lies at or past xs[j]. The value is then interpolated linearly
            // between knots i-1 and i. The first and last points take the end values directly.
            while (i < values.Count && j < xs.Length - 1)
            {
                // Both sides use the same (int)direction factor, so its sign decides which way the
                // comparison runs.
                if (xs[j] * (int)direction <= averagedXValues[i] * (int)direction)
                {
                    double val = values[i - 1] + (values[i] - values[i - 1]) * ((xs[j] - averagedXValues[i - 1]) / (averagedXValues[i] - averagedXValues[i - 1]));
                    newlist.Add(val); j++;
                } else {
                    i++;
                }
            }
            newlist.Add(values[values.Count - 1]);
            return newlist;
        }
    }
}
