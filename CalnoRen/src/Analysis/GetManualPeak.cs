using System;
using CalnoRen.Data;
using CalnoRen.Plottables;

namespace CalnoRen.Analysis
{
    /// <summary>
    /// Get the baseline-corrected peak height between two datapoints in a curve.
    /// </summary>
    public static class GetManualPeak
    {
        /// <summary>
        /// Get Peak.
        /// </summary>
        /// <param name="Curve">The Curve.</param>
        /// <param name="xleft">X value left boundary.</param>
        /// <param name="yleft">Y value left boundary.</param>
        /// <param name="xright">X value right boundary.</param>
        /// <param name="yright">Y value right boundary.</param>
        /// <param name="hasarea">Calculate peak area.</param>
        /// <param name="anodicCurve">True to detect on the anodic curve, False on the cathodic curve and leave empty to use the default</param>
        /// <returns>ManualPeak object.</returns>
        public static ManualPeak GetPeak(Curve Curve, double xleft, double yleft, double xright, double yright, bool hasarea, bool? anodicCurve = null)
        {
            int index_left, index_right;
            CalnoRen.Plottables.Curve newcurve = GetNearestIndices(Curve, xleft, yleft, xright, yright, anodicCurve, out index_left, out index_right);

            int index_peak, index_baseline_low;

            // Fewer than four points between the boundaries gives no usable peak; null is
            // returned, also when both boundaries snap to the same point.
            if ((index_right - index_left) <= 3)
                return null;

            double baseline_point;
            double dy;
            double diff_up = double.MinValue;
            double diff_low = double.MaxValue;
            index_peak = -1;
            index_baseline_low = -1;

            // The right boundary index itself is excluded from the search.
            for (int i = index_left; i < index_right; i++)
            {
                // Linear baseline through the two given boundary points, not the snapped data
                // points; xright equal to xleft divides by zero.
                baseline_point = yleft + (yright - yleft) / (xright - xleft) * (newcurve.GetXValue(i) - xleft);
                dy = newcurve.GetYValue(i) - baseline_point;

                if (dy > diff_up)
                {
                    index_peak = i;
                    diff_up = dy;
                }

                if (dy < diff_low) // better to have separate value, because of different scales
                {
                    index_baseline_low = i;
                    diff_low = dy;
                }
            }

            // A dip below the baseline wins over a rise above it when its magnitude is larger, so
            // negative (e.g. cathodic) peaks are found too.
            if ((Math.Abs(diff_low) > diff_up) && (index_baseline_low != -1))
            {
                index_peak = index_baseline_low;
            }

            // When the curve is a multi-direction scan whose second vertex is not the last point,
            // GetNearestIndex searched a reordered copy, so the peak index must be mapped back
            // onto the original curve's indexing.
            if (Curve.HasMultipleDirections && Curve.GetVertexIndicesForCV()[1] != Curve.NPoints - 1)
            {
                int index_correction = 0;
                int[] VertexIndices = Curve.GetVertexIndicesForCV();
                bool assend = (Curve.GetDirection(EnumAxes.Xaxis, VertexIndices[0] + 1) == EnumDirection.Ascending) ? true : false;
                index_correction = (assend == false) ? VertexIndices[1] + 1 : VertexIndices[0] + 1;
                if (assend == true && VertexIndices[1] == Curve.NPoints - 1)
                {
                    index_correction = VertexIndices[0] + 1;
                }

                // Wraps around the end of the original curve, e.g. with NPoints 100, peak 90 and
                // correction 20, the result is 10.
                index_peak = (index_peak + index_correction) >= Curve.NPoints ? index_peak + index_correction - Curve.NPoints : index_peak + index_correction;
            }
            return new ManualPeak(Curve, xleft, yleft, index_peak, xright, yright, hasarea);
        }

        private static CalnoRen.Plottables.Curve GetNearestIndices(CalnoRen.Plottables.Curve Curve, double xleft, double yleft, double xright, double yright, bool? anodicCurve, out int index_left, out int index_right)
        {
            Plottables.Curve newcurve = Curve;
            // The second search runs on the curve returned by the first, so both indices refer to
            // the same curve.
            newcurve = GetNearestIndex(newcurve, xleft, yleft, anodicCurve, out index_left);
            newcurve = GetNearestIndex(newcurve, xright, yright, anodicCurve, out index_right);

            // be careful for direction
            if (index_left > index_right)
            {
                // The boundaries may be picked in either order; swapping keeps index_left not
                // greater than index_right.
                int index_right_backup = index_right;
                index_right = index_left;
                index_left = index_right_backup;
            }

            return newcurve;
        }

        internal static void GetNearestPointValues(CalnoRen.Plottables.Curve Curve, ref double xleft, ref double yleft, ref double xright, ref double yright, bool? anodicCurve)
        {
            CalnoRen.Plottables.Curve newcurve = GetNearestIndices(Curve, xleft, yleft, xright, yright, anodicCurve, out int index_left, out int index_right);
            // Values are read from the curve the indices belong to, which may be the reordered
            // copy.
            xleft = newcurve.XAxisDataArray[index_left].Value;
            yleft = newcurve.YAxisDataArray[index_left].Value;
            xright = newcurve.XAxisDataArray[index_right].Value;
            yright = newcurve.YAxisDataArray[index_right].Value;
        }

        /// <summary>
        /// Gets the nearest index by euclidean distance.
        /// </summary>
        /// <param name="curve">The Curve.</param>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <param name="anodicCurve">True to detect on the anodic curve, False on the cathodic curve and leave empty to use the default</param>
        /// <param name="index">Index of the nearest point.</param>
        /// <returns>Original or new Curve, depending on multDirCurve.</returns>
        public static Curve GetNearestIndex(Curve curve, double x, double y, bool? anodicCurve, out int index)
        {
            Curve returnCurve;
            // Curves with one direction, or whose second vertex is the last point, are searched as
            // they are; otherwise a copy with corrected CV indices is searched.
            if (!curve.HasMultipleDirections || (curve.HasMultipleDirections && curve.GetVertexIndicesForCV()[1] == curve.NPoints - 1))
            {
                returnCurve = curve;
            }
            else
            {
                returnCurve = new Curve(curve, true);
                returnCurve.CorrectIndicesCV();
            }

            if (!anodicCurve.HasValue)
            {
                index = returnCurve.FindNearest(x, y);
            }
            else if (anodicCurve == true)
            {
                // set search region for cv
                int[] VertexIndices = returnCurve.GetVertexIndicesForCV();
                // Scan direction is taken from the first two points, so the curve needs at least
                // two points.
                bool assend = (returnCurve.XAxisDataArray[1].Value > returnCurve.XAxisDataArray[0].Value) ? true : false;
                if (assend == true)
                {
                    // Ascending first branch: the anodic branch runs from the start up to the
                    // first vertex.
                    index = returnCurve.FindNearest(x, y, 0, VertexIndices[0]);
                }
                else
                {
                    // Descending first branch: the anodic branch lies between the first and second
                    // vertex.
                    index = returnCurve.FindNearest(x, y, VertexIndices[0] + 1, VertexIndices[1]);
                }
            }
            else
            {
                // set search region for cv
                int[] VertexIndices = returnCurve.GetVertexIndicesForCV();
                bool descend = (returnCurve.XAxisDataArray[1].Value < returnCurve.XAxisDataArray[0].Value) ? true : false;
                if (descend == true)
                {
                    // Descending first branch: the cathodic branch runs from the start up to the
                    // first vertex.
                    index = returnCurve.FindNearest(x, y, 0, VertexIndices[0]);
                }
                else
                {
                    index = returnCurve.FindNearest(x, y, VertexIndices[0] + 1, VertexIndices[1]);
                }
            }

            return returnCurve;
        }

        /// <summary>
        /// Gets the nearest x or y point using euclidean distance.
        /// </summary>
        /// <param name="curve">The Curve.</param>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <param name="anodicCurve">True to detect on the anodic curve, False on the cathodic curve and leave empty to use the default</param>
        /// <returns></returns>
        public static Curve GetNearestXandY(Curve curve, ref double x, ref double y, bool? anodicCurve)
        {
            Curve newcurve = GetNearestIndex(curve, x, y, anodicCurve, out int index);
            // The returned curve must be used with index, since it may differ from the curve
            // passed in.
            x = newcurve.XAxisDataArray[index].Value;
            y = newcurve.YAxisDataArray[index].Value;
            return newcurve;
        }
    }
}
