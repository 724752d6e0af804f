/*
 * Finds, stores and serializes the peaks of one Curve. The constructors either start with an empty
 * list or first set the width and height thresholds and then run one of three automatic searches
 * over an index range. The first search looks for sign changes of the first derivative. The other
 * two look for minima of the second derivative, then fit a straight baseline under each peak to
 * set its limits. Peaks can also be added by hand, removed, padded, sorted, rebuilt from JsonBag
 * arrays or a JsonReader, and written back to JsonBag arrays. The add, remove and clear methods
 * set Curve.SavedToFile to false.
 */
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Calculations;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CalnoRen.Analysis
{
    /// <summary>
    /// Enumerates the private list directly, so callers see any null placeholders that
    /// InitAnalytePeaks added.
    /// </summary>
    public class PeakList : IEnumerable<Peak>
    {
        /// <summary>
        /// Peaks whose absolute PeakValue is at or below this value are dropped by every automatic
        /// search. It is 0 when the list is built with the single-argument constructor.
        /// </summary>
        public readonly double MinPeakHeight;
        /// <summary>
        /// Given in X units. Each search converts it to a point count by dividing it by the X
        /// distance between the first two points of the searched range.
        /// </summary>
        public readonly double MinPeakWidth;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Peak> _peaks;
        /// <summary>
        /// The curve that every peak in the list refers to. Its SavedToFile flag is reset by the
        /// mutating methods.
        /// </summary>
        public readonly Curve Curve;

        /// <summary>
        /// Searches the whole curve, from index 0 up to but not including NPoints, in the given
        /// direction. The float thresholds are widened to the double fields.
        /// </summary>
        public PeakList(Curve c, float MinPeakWidth, float MinPeakHeight, EnumDirection peakdir, bool peakShoulders = false, bool mergeOverlappingPeaks = true)
            : this(c)
        {
            this.MinPeakHeight = MinPeakHeight;
            this.MinPeakWidth = MinPeakWidth;
            // The thresholds must be assigned before this call, because each search routine reads
            // MinPeakWidth and MinPeakHeight.
            AutoFindPeaks(peakdir, peakShoulders, mergeOverlappingPeaks);
        }

        /// <summary>
        /// Searches only from Start up to but not including End. The peak direction is not a
        /// parameter here; it is taken from Curve.GetXDirection().
        /// </summary>
        public PeakList(Curve c, float MinPeakWidth, float MinPeakHeight, int Start, int End, bool peakShoulders = false, bool mergeOverlappingPeaks = true)
            : this(c)
        {
            this.MinPeakHeight = MinPeakHeight;
            this.MinPeakWidth = MinPeakWidth;
            AutoFindPeaks(Start, End, peakShoulders, mergeOverlappingPeaks);
        }

        /// <summary>
        /// Unlike the public constructors, this one defaults to no merging. Without shoulders it
        /// uses the derivative sign-change search. With shoulders and no merging it uses the
        /// residual-fit search. With shoulders and merging it uses the iterative-limit search.
        /// </summary>
        internal PeakList(Curve c, double MinPeakWidth, double MinPeakHeight, int Start, int End, EnumDirection peakdir, bool peakShoulders = false, bool mergeOverlappingPeaks = false)
            : this(c)
        {
            this.MinPeakHeight = MinPeakHeight;
            this.MinPeakWidth = MinPeakWidth;
            if (!peakShoulders)
                AutoFindPeaks(Start, End, peakdir);
            else
            {
                if (!mergeOverlappingPeaks)
                    AutoFindPeaksWithShouldersV1(Start, End, peakdir, mergeOverlappingPeaks);
                else
                    AutoFindPeaksWithShouldersV2(Start, End, peakdir, mergeOverlappingPeaks);
            }
        }

        /// <summary>
        /// Every other constructor chains here first, so Curve and the empty _peaks exist before
        /// any search adds to them.
        /// </summary>
        public PeakList(Curve c)
        {
            Curve = c;
            _peaks = new List<Peak>();
        }

        /// <summary>
        /// Uses an open interval centred on the expected peak position. For example,
        /// EPeaks[iAnalyte] = 0.5 and PeakWindow = 0.2 accept a PeakX strictly between 0.4 and 0.6;
        /// both edges themselves are rejected.
        /// </summary>
        public static bool PeakWithinWindow(Peak p, ScanMethod m, int iAnalyte)
        {
            return (p.PeakX > m.EPeaks[iAnalyte] - m.PeakWindow / 2f && p.PeakX < m.EPeaks[iAnalyte] + m.PeakWindow / 2f);
        }

        /// <summary>
        /// Reads and writes go straight to the backing list, so an index outside 0 to nPeaks - 1
        /// throws. The setter does not change Curve.SavedToFile.
        /// </summary>
        public Peak this[int i]
        {
            get
            {
                return _peaks[i];
            }
            set
            {
                _peaks[i] = value;
            }
        }

        /// <summary>
        /// The count includes null entries added by InitAnalytePeaks.
        /// </summary>
        public int nPeaks => _peaks.Count;

        //add some zeros to fill up to AnalytesMax peaks
        public void InitAnalytePeaks()
        {
            int n = nPeaks;
            // n is captured before the loop, so the bound stays fixed. With one peak the loop
            // appends three nulls; with four or more peaks it appends none.
            for (int j = 0; j < 4 - n; j++)
                _peaks.Add(null);
        }

        public IEnumerator<Peak> GetEnumerator()
        {
            // The list's struct enumerator is boxed and cast to the generic interface it
            // implements, so enumeration follows the list order.
            return (IEnumerator<Peak>)this._peaks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one, so both walk the same list.
            return this.GetEnumerator();
        }

        public void SortPeaksByXValue()
        {
            // The key selector reads PeakX, so the list must hold no null placeholders when this
            // runs. OrderBy is stable, so peaks with equal PeakX keep their relative order.
            var Sorted = _peaks.OrderBy(x => x.PeakX).ToList();
            // The sorted copy is already materialized by ToList, so clearing the list does not
            // empty it. Refilling the same list keeps references held elsewhere valid. Sorting
            // leaves Curve.SavedToFile untouched.
            _peaks.Clear();
            _peaks.AddRange(Sorted.ToArray());
        }

        public void Clear()
        {
            Curve.SavedToFile = false;
            _peaks.Clear();
        }

        public void Remove(Peak p)
        {
            Curve.SavedToFile = false;
            // List.Remove drops only the first matching entry and does nothing if the peak is
            // absent. The curve is marked unsaved either way.
            _peaks.Remove(p);
        }

        //auto
        private int FindExtremeValueIndex(int start, int end, int step, EnumDirection peakdir)
        {
            // Returns the index in the half-open range from start toward end, moving by step,
            // where the Y value multiplied by (int)peakdir is smallest. If the loop body never
            // runs, the result is 0.
            int minindex = 0;
            double minvalue = float.MaxValue;
            for (int i = start; IsBeforeEnd(i, end, step); i += step)
            {
                // The strict comparison keeps the earliest index when several points share the
                // extreme value.
                if ((int)peakdir * Curve.GetYValue(i) < minvalue)
                {
                    minvalue = (int)peakdir * Curve.GetYValue(i);
                    minindex = i;
                }
            }
            return minindex;
        }

        internal static bool IsBeforeEnd(int i, int b, int step)
        {
            // The end bound is exclusive in both directions. For a positive step i must stay below
            // b; otherwise i must stay above b.
            return step > 0 ? (i < b) : (i > b);
        }

        private void AutoFindPeaks(EnumDirection peaksign, bool peakShoulders, bool mergeOverlapping)
        {
            // Whole-curve dispatcher: the shoulder and merge flags choose among the three searches
            // in the same way as the internal constructor.
            if (!peakShoulders)
                AutoFindPeaks(0, Curve.NPoints, peaksign);
            else if (!mergeOverlapping)
                AutoFindPeaksWithShouldersV1(0, Curve.NPoints, peaksign, mergeOverlapping);
            else
                AutoFindPeaksWithShouldersV2(0, Curve.NPoints, peaksign, mergeOverlapping);
        }

        private void AutoFindPeaks(int start, int end, bool peakShoulders, bool mergeOverlapping)
        {
            // Range dispatcher used by the public range constructor. The direction passed to every
            // routine is the curve's X direction.
            if(!peakShoulders)
                AutoFindPeaks(start, end, Curve.GetXDirection());
            else if(!mergeOverlapping)
                AutoFindPeaksWithShouldersV1(start, end, Curve.GetXDirection(), mergeOverlapping);
            else
                AutoFindPeaksWithShouldersV2(start, end, Curve.GetXDirection(), mergeOverlapping);
        }

        //auto
        private void AutoFindPeaks(int start, int end, EnumDirection peaksign)
        {
            // Ranges of fewer than 11 points are skipped and leave the list unchanged.
            if (end - start < 11)
                return;

            // Inner margins of 5 points at the start and 4 at the end keep the apex scan and the
            // limit searches away from the range edges.
            int start2 = start + 5;
            int end2 = end - 4;

            double XStep = Curve.GetXValue(start + 1) - Curve.GetXValue(start);

            // Point count equivalent to the minimum width. For example, MinPeakWidth 4 with an X
            // step of 0.5 gives 8. A zero step gives 0, which the next check raises to the
            // minimum.
            int dCounter = XStep != 0 ? (int)Math.Abs(this.MinPeakWidth / (Curve.GetXValue(start + 1) - Curve.GetXValue(start))) : 0;

            if (dCounter < 3)
                dCounter = 3;

            // Three look-around distances: the full count, three quarters of it and half of it,
            // each truncated. For dCounter 8 these are 8, 6 and 4; for the minimum of 3 they are
            // 3, 2 and 1.
            int dIndex1 = dCounter;
            int dIndex2 = (int)(0.75 * dCounter);
            int dIndex3 = (int)(0.5 * dCounter);

            if (dIndex1 == dIndex2)
                dIndex1++;
            if (dIndex3 == dIndex2)
                dIndex3--;


            // Keeps dIndex1 points on both sides of every scanned index, so the lookups at i -
            // dIndex1 and i + dIndex1 stay inside the inner margins.
            int DerivStart = start2 + dIndex1;
            int DerivEnd = end2 - dIndex1;

            // Scan stride: every second point once dIndex2 exceeds 2, for example at dCounter 4 or
            // more; otherwise every point.
            int dIndex = (dIndex2 > 2) ? 2 : 1;
            // -1 means no apex yet. A new apex must lie more than dIndex1 points from the last
            // accepted one, so one peak is not reported twice.
            int lastgevonden = -1;

            //hoogste index voor afgeleide is 4
            int derivhoog = dIndex3;
            // The smoothing order passed to CalculateDerivative is half the width count, capped.
            // dCounter 8 gives 4; dCounter 3 gives 1.
            if (derivhoog > 4)
                derivhoog = 4;

            //afgeleide uitrekenen
            double[] deriv = MathFunctions.CalculateDerivative(peaksign, Curve.GetYValues(), start, end, derivhoog);
            List<int> U = new List<int>();

            for (int i = DerivStart; IsBeforeEnd(i, DerivEnd, dIndex); i += dIndex)
            {
                int type = 0;
                int type2 = 0;

                // type is set only when the derivative has the same sign at all three left
                // offsets. It is then that sign times (int)peaksign; otherwise it stays 0.
                if (Math.Sign(deriv[i - dIndex1]) == Math.Sign(deriv[i - dIndex2]) && Math.Sign(deriv[i - dIndex3]) == Math.Sign(deriv[i - dIndex1]))
                    type = Math.Sign(deriv[i - dIndex3]) * (int)peaksign;
                // type2 is the same test on the three right offsets.
                if (Math.Sign(deriv[i + dIndex1]) == Math.Sign(deriv[i + dIndex2]) && Math.Sign(deriv[i + dIndex3]) == Math.Sign(deriv[i + dIndex1]))
                    type2 = Math.Sign(deriv[i + dIndex3]) * (int)peaksign;

                // Accepts i as an apex when the signed slope equals (int)peaksign on the left and
                // its negative on the right, that is, the derivative changes sign across i in the
                // peak direction. A 0 from inconsistent signs never matches a nonzero direction.
                if (type == -type2 && type == (int)peaksign && Math.Abs(i - lastgevonden) > dIndex1)
                {
                    U.Add(i);
                    lastgevonden = i;
                }
            }

            // No apex was found, so nothing is added.
            if (U.Count == 0)
                return;

            // start2 and end2 bracket the apex list, so every real apex has a neighbour on each
            // side. The loop below visits only indices 1 to Count - 2.
            U.Insert(0, start2);
            U.Add(end2);

            for (int index = 1; index < U.Count - 1; index++)
            {
                // The left limit is the extreme point between the previous apex and this one,
                // inclusive through the + 1. The right limit comes from this apex up to the next.
                // With U = [start2, 40, 90, end2], apex 40 searches [start2, 41) and [40, 90).
                int iloc = FindExtremeValueIndex(U[index - 1], U[index] + 1, dIndex, peaksign);
                int iloc2 = FindExtremeValueIndex(U[index], U[index + 1], dIndex, peaksign);

                _peaks.Add(new AutoPeak(Curve, iloc, U[index], iloc2, peaksign));
            }

            //check for min width or min height
            var P = new List<Peak>();
            // Works on a snapshot so peaks can be removed from _peaks while iterating. The width
            // test checks each half separately: with MinPeakWidth 4, a peak at X 10 with LeftX 8.5
            // is dropped, because 1.5 is at or below 2.
            P.AddRange(_peaks);

            foreach (AutoPeak p in P)
                if (Math.Abs(p.RightX - p.PeakX) <= this.MinPeakWidth / 2.0 || Math.Abs(p.PeakX - p.LeftX) <= this.MinPeakWidth / 2.0) _peaks.Remove(p);

            P = new List<Peak>();
            P.AddRange(_peaks);

            // Second pass on the survivors: peaks whose absolute PeakValue does not exceed
            // MinPeakHeight are removed.
            foreach (AutoPeak p in P)
                if (Math.Abs(p.PeakValue) <= this.MinPeakHeight) _peaks.Remove(p);

            //grenzen bepalen:
            P = new List<Peak>();
            P.AddRange(_peaks);
            // The surviving peaks are taken out and rebuilt one by one with refined limits, so
            // _peaks ends up holding only the refined copies.
            _peaks.Clear();

            // Optimize peak thresholds
            foreach (AutoPeak p in P)
            {
                int left;
                int right;
                int i;
                int step;

                // Names as left the limit that is higher in the peak direction, and as right the
                // lower one, whatever their positions. step then points from the apex toward the
                // lower limit, so the search below always walks toward it.
                if ((int)p.Direction * p.LeftY > (int)p.Direction * p.RightY)
                {
                    left = p.LeftIndex;
                    right = p.RightIndex;
                    step = 1;
                }
                else
                {
                    left = p.RightIndex;
                    right = p.LeftIndex;
                    step = -1;
                }

                i = -1;

                // Walks from the apex toward the lower limit and stops at the first point that
                // lies below the higher limit's level. That point is where the far flank reaches
                // the anchor height.
                for (int j = p.PeakIndex; IsBeforeEnd(j, right, step); j += step)
                {
                    if ((int)p.Direction * Curve.GetYValue(left) > (int)p.Direction * Curve.GetYValue(j))
                    {
                        i = j;
                        break;
                    }
                }

                if (i == -1) //just in case...
                    i = right;

                // check if the calculated peak threshold is nor the peak limit (i.e. there is a filed peak start position)
                if (Math.Abs(i - p.PeakIndex) > 6)
                    i -= (int)Math.Min(4, derivhoog) * step;

                // With step -1 the adjustment can make i negative, so it is clamped to the first
                // index.
                i = Math.Max(i, 0);

                //gemidde hoek eerste deel piek
                double yofsmax = (Curve.GetYValue(left) - Curve.GetYValue(i)) / (left - i) * (int)p.Direction;
                int beginsign = Math.Sign(yofsmax - deriv[i]);
                int j2 = -1;

                //linker hellingsgrens worden bepaald aan de hand van de afgeleide
                for (int jj = i; IsBeforeEnd(jj, right, step); jj += step)
                {
                    //slope tussen punt jj * -richting en de top
                    double yofsmax2 = (Curve.GetYValue(left) - Curve.GetYValue(jj)) / (left - jj) * (int)p.Direction;
                    double hoek = yofsmax2 - deriv[jj];
                    if (Math.Sign(hoek) != beginsign)
                    {
                        j2 = jj;
                        break;
                    }
                }

                // Without a sign change the far limit stays at the original lower limit.
                if (j2 == -1)
                    j2 = right;

                // links naar de pieklocatie vergroten
                _peaks.Add(new AutoPeak(Curve, step == 1 ? left : j2, p.PeakIndex, step == 1 ? j2 : left, p.Direction));
            }
        }

        /// <summary>
        /// Finds peaks, including shoulders, as negative minima of the second derivative. Maxima of
        /// the second derivative serve as candidate limits. Each combination of limits is then
        /// replaced by the straight baseline whose ends best match the curve's slope without
        /// crossing above it.
        /// </summary>
        private void AutoFindPeaksWithShouldersV1(int start, int end, EnumDirection peaksign, bool mergeOverlaps)
        {
            if (end - start < 11)
                return;

            double XStep = Curve.GetXValue(start + 1) - Curve.GetXValue(start);

            // Same width-to-points conversion as the plain search, but here the derivative window
            // starts at the range edges without the extra margins.
            int dCounter = XStep != 0 ? (int)Math.Abs(this.MinPeakWidth / XStep) : 0;

            if (dCounter < 3)
                dCounter = 3;

            int dIndex1 = dCounter;
            int dIndex2 = (int)(0.75 * dCounter);
            int dIndex3 = (int)(0.5 * dCounter);

            if (dIndex1 == dIndex2)
                dIndex1++;
            if (dIndex3 == dIndex2)
                dIndex3--;

            int DerivStart = start + dIndex1;
            int DerivEnd = end - dIndex1;

            // Because dCounter is at least 3, dIndex2 is at least 2, so this stride is always 2.
            int dIndex = Math.Min(dIndex2, 2);

            //hoogste index voor afgeleide is 4
            int derivhoog = dIndex3;
            if (derivhoog > 4)
                derivhoog = 4;

            //2e afgeleide uitrekenen
            double[] signedY = Curve.GetYValues().Select(x => x * (int)peaksign).ToArray();
            double[] deriv = MathFunctions.CalculateDerivative(EnumDirection.Ascending, signedY, start, end, derivhoog);
            double[] dderiv = MathFunctions.CalculateDerivative(EnumDirection.Ascending, deriv, start, end, derivhoog);

            // Shrinks the apex scan by half the width count, rounded up, on each side beyond
            // DerivStart and DerivEnd. For dCounter 8 this is 4 points each.
            int searchStart = DerivStart + (int)Math.Ceiling(dCounter / 2.0);
            int searchEnd = DerivEnd - (int)Math.Ceiling(dCounter / 2.0);

            //minima of the 2nd derivative correspond to peaks in the curve
            List<int> minima = new List<int>();
            for (int i = searchStart; IsBeforeEnd(i, searchEnd, dIndex); i += dIndex)
            {
                // A point counts as a candidate dip when the second derivative there is below its
                // values at both ±dIndex1 and ±dIndex3.
                if (dderiv[i - dIndex1] > dderiv[i] && dderiv[i + dIndex1] > dderiv[i] && dderiv[i - dIndex3] > dderiv[i] && dderiv[i + dIndex3] > dderiv[i])
                {
                    double minValue = double.MaxValue;
                    int minIndex = 0;
                    // Refines the dip to the lowest value within ±dIndex2. The <= comparison moves
                    // ties to the later index.
                    for (int jj = i - dIndex2; jj <= i + dIndex2; jj++)
                    {
                        if (dderiv[jj] <= minValue)
                        {
                            minIndex = jj;
                            minValue = dderiv[jj];
                        }
                    }
                    // Only dips below zero count as peaks. After a hit, the scan jumps to dIndex1
                    // past it, plus the loop stride, so one dip is not reported twice.
                    if (dderiv[minIndex] < 0)
                    {
                        minima.Add(minIndex);
                        i = minIndex + dIndex1;
                    }
                }
            }

            if (minima.Count == 0)
                return;

            //maxima of the 2nd derivative are used as peak limits
            List<int> maxima = new List<int>();
            // Unlike the apex scan, this walks every point. Each local maximum is refined within
            // ±dIndex2, keeping the later of equal values. Refinements that land on the same index
            // are kept once.
            for (int i = DerivStart; i < DerivEnd; i++)
            {
                if (dderiv[i - dIndex1] < dderiv[i] && dderiv[i + dIndex1] < dderiv[i] && dderiv[i - dIndex3] < dderiv[i] && dderiv[i + dIndex3] < dderiv[i])
                {
                    double maxValue = double.MinValue;
                    int maxIndex = 0;
                    for (int jj = i - dIndex2; jj <= i + dIndex2; jj++)
                    {
                        if (dderiv[jj] >= maxValue)
                        {
                            maxIndex = jj;
                            maxValue = dderiv[jj];
                        }
                    }
                    if (!maxima.Contains(maxIndex))
                        maxima.Add(maxIndex);
                }
            }

            // If no limit lies left of the first apex, DerivStart is inserted. Likewise, DerivEnd
            // is appended if none lies right of the last apex.
            if (!maxima.Any(x => x < minima.Min()))
                maxima.Insert(0, DerivStart);

            if (!maxima.Any(x => x > minima.Max()))
                maxima.Add(DerivEnd);

            //combine each minimum with the two nearest limits on both sides
            foreach (int minimum in minima)
                foreach (int left in maxima.Where(x => x < minimum).Reverse().Take(2))
                    foreach (int right in maxima.Where(x => x > minimum).Take(2))
                        _peaks.Add(new ManualPeak(Curve, left, minimum, right, false, EnumDirection.Ascending));

            // The candidates move to connectedPeaks, and _peaks is emptied to receive the fitted
            // peaks.
            var connectedPeaks = new List<Peak>();
            connectedPeaks.AddRange(_peaks);
            _peaks.Clear();

            SortPeaksByXValue();

            int ctrFirst = -1;
            //Loop through all peaks
            foreach (Peak peak in connectedPeaks)
            {
                // ctrFirst is the position of the current candidate in connectedPeaks and controls
                // the neighbour adjustments below.
                ctrFirst++;
                int lowerBound = peak.LeftIndex;
                int upperBound = peak.RightIndex;
                var peakCt = peak.PeakIndex;
                int leftRange = Math.Abs(peakCt - peak.LeftIndex);
                int rightRange = Math.Abs(peakCt - peak.RightIndex);

                // The left baseline end j is searched in [rangeStart, s1), the right end k in [s2,
                // rangeEnd). For limits 70, 100, 130: s1 = 97 and s2 = 103. The outer bounds reach
                // ten half-widths out, clamped so that GetDoubleDerivative's ±dIndex3 lookups stay
                // in range.
                int rangeStart = Math.Max(start + dIndex3, lowerBound - 10 * leftRange);
                int s1 = peakCt - (int)Math.Ceiling(leftRange / 10.0);
                int s2 = peakCt + (int)Math.Ceiling(rightRange / 10.0);
                int rangeEnd = Math.Min(end - dIndex3, upperBound + 10 * rightRange);

                if (ctrFirst > 0)
                {
                    // Except for the first candidate, the left window may not start before the
                    // apex of the last candidate whose apex lies left of lowerBound. s1 is pulled
                    // back to the first candidate apex right of lowerBound, which can be the
                    // peak's own apex.
                    rangeStart = Math.Max(rangeStart, connectedPeaks.LastOrDefault(p => p.PeakIndex < lowerBound)?.PeakIndex ?? rangeStart);
                    s1 = Math.Min(s1, connectedPeaks.FirstOrDefault(p => p.PeakIndex > lowerBound)?.PeakIndex ?? s1);
                }
                if (ctrFirst + 1 < connectedPeaks.Count)
                {
                    // Except for the last candidate, the same constraint applies on the right: s2
                    // is pushed out to the last candidate apex below upperBound, and rangeEnd is
                    // capped at the first apex beyond it.
                    s2 = Math.Max(s2, connectedPeaks.LastOrDefault(p => p.PeakIndex < upperBound)?.PeakIndex ?? s2);
                    rangeEnd = Math.Min(rangeEnd, connectedPeaks.FirstOrDefault(p => p.PeakIndex > upperBound)?.PeakIndex ?? rangeEnd);
                }

                double xmin = double.MaxValue;
                int bestLeft = -1;
                int bestRight = -1;

                //Make combinations for residuals
                for (int j = rangeStart; j < s1; j++)
                {
                    for (int k = s2; k < rangeEnd; k++)
                    {
                        // Scores a baseline from j to k by the angles, in degrees, between its
                        // slope w and the smoothed curve slope at each end. The two angles are
                        // summed as absolute values, so a baseline tangent to both flanks scores
                        // near zero.
                        double w = (signedY[k] - signedY[j]) / (k - j);
                        double fitleft = CalculateAngle(w, GetDoubleDerivative(j, signedY, dIndex3));
                        double fitright = CalculateAngle(w, GetDoubleDerivative(k, signedY, dIndex3));
                        double som = Math.Abs(fitleft) + Math.Abs(fitright);
                        Func<double, double> sloper = FindLinearLine(j, k, signedY);

                        //the straight line may not pass above the curve
                        bool Possible = true;
                        // Rejects the line if any interior point of the signed curve lies below
                        // it.
                        for (int cnrLine = j + 1; cnrLine <= k - 1; cnrLine++)
                        {
                            if (signedY[cnrLine] * 1.00000000000001 < sloper(cnrLine))
                            {
                                Possible = false;
                                break;
                            }
                        }

                        // Mild penalty for moving the ends away from the candidate limits. A j 10
                        // points outside lowerBound with dCounter 5 adds 0.01 × 2², so the score
                        // is multiplied by 1.04.
                        double nonlinearfit2 = 1 + 0.01 * (Math.Pow((double)(j - lowerBound) / dCounter, 2) + Math.Pow((double)(k - upperBound) / dCounter, 2));
                        // The strict comparison keeps the first best pair in scan order.
                        if (som * nonlinearfit2 < xmin && Possible)
                        {
                            xmin = som * nonlinearfit2;
                            bestLeft = j;
                            bestRight = k;
                        }
                    }
                }

                if (bestLeft == -1) //error no minimum value found
                    continue;

                Func<double, double> baseline = FindLinearLine(bestLeft, bestRight, signedY);

                // The apex becomes the point farthest above the fitted baseline. It starts at the
                // second-derivative minimum and is replaced only by a strictly greater height.
                double max = signedY[peakCt] - baseline(peakCt);
                int im = peakCt;

                //Any in the range that's higher?
                for (int i = bestLeft; i <= bestRight; i++)
                {
                    var value = signedY[i] - baseline(i);
                    if (value > max)
                    {
                        max = value;
                        im = i;
                    }
                }
                // Several candidates built from the same minimum can converge on the same baseline
                // and apex, so such a triple is added only once.
                if (!_peaks.Any(p => p.LeftIndex == bestLeft && p.RightIndex == bestRight && p.PeakIndex == im))
                    _peaks.Add(new ManualPeak(Curve, bestLeft, im, bestRight, true, EnumDirection.Ascending));
            }

            //Clear out some too narrow or too low peaks
            connectedPeaks.Clear();
            connectedPeaks.AddRange(_peaks);
            foreach (var p in connectedPeaks)
                if (Math.Abs(p.RightX - p.LeftX) <= MinPeakWidth || Math.Abs(p.PeakValue) <= MinPeakHeight)
                    _peaks.Remove(p);
        }

        /// <summary>
        /// Finds peaks as negative minima of the second derivative. Each peak's limits are set at
        /// the nearest second-derivative maxima. Adjacent peaks can optionally be merged, and each
        /// baseline is refined by stepping its ends until its slope matches the curve's slope at
        /// both ends.
        /// </summary>
        private void AutoFindPeaksWithShouldersV2(int start, int end, EnumDirection peaksign, bool mergeOverlaps)
        {
            if (end - start < 11)
                return;

            double XStep = Curve.GetXValue(start + 1) - Curve.GetXValue(start);

            int dCounter = XStep != 0 ? (int)Math.Abs(this.MinPeakWidth / XStep) : 0;

            if (dCounter < 3)
                dCounter = 3;

            int dIndex1 = dCounter;
            int dIndex2 = (int)(0.75 * dCounter);
            int dIndex3 = (int)(0.5 * dCounter);

            if (dIndex1 == dIndex2)
                dIndex1++;

            if (dIndex3 == dIndex2)
                dIndex3--;


            int DerivStart = start + dIndex1;
            int DerivEnd = end - dIndex1;

            int dIndex = (dIndex2 > 2) ? 2 : 1;

            //hoogste index voor afgeleide is 4
            int derivhoog = dIndex3;
            if (derivhoog > 4)
                derivhoog = 4;

            //curve values signed by the peak direction
            double[] signedY;
            // For ascending peaks the curve's Y array is used as is. Otherwise a negated copy is
            // built, so peaks always point upward in signedY.
            if (peaksign == EnumDirection.Ascending)
                signedY = Curve.GetYValues();
            else
            {
                signedY = new double[Curve.NPoints];
                for (int i = 0; i < Curve.NPoints; i++)
                    signedY[i] = Curve.GetYValue(i) * -1.0;
            }

            // From here on, the direction is fixed to ascending, so every (int)peaksign factor
            // below acts on the already oriented values.
            peaksign = EnumDirection.Ascending;

            //2e afgeleide uitrekenen
            double[] deriv = MathFunctions.CalculateDerivative(peaksign, signedY, start, end, derivhoog);
            double[] dderiv = MathFunctions.CalculateDerivative(peaksign, deriv, start, end, derivhoog);

            List<int> U = new List<int>();

            // The apex scan starts half the width count, rounded up, after DerivStart and ends the
            // same distance before DerivEnd.
            int step = (int)Math.Ceiling(dCounter / 2.0);
            int searchEnd = DerivEnd - (int)Math.Ceiling(dCounter / 2.0);

            for (int i = DerivStart + step; IsBeforeEnd(i, searchEnd, dIndex); i += dIndex)
            {
                // Same dip test as the residual-fit search: the point lies below the second
                // derivative at ±dIndex1 and ±dIndex3.
                if (dderiv[i - dIndex1] * (int)peaksign > dderiv[i] * (int)peaksign
                && dderiv[i + dIndex1] * (int)peaksign > dderiv[i] * (int)peaksign
                && (dderiv[i - dIndex3] * (int)peaksign > dderiv[i] * (int)peaksign && dderiv[i + dIndex3] * (int)peaksign > dderiv[i] * (int)peaksign))
                {
                    //extreme waarde in afgeleide
                    double min1 = dderiv[i - dIndex2] * (int)peaksign <= dderiv[i + dIndex2] * (int)peaksign ? dderiv[i + dIndex2] * (int)peaksign : dderiv[i - dIndex2] * (int)peaksign;
                    int begin = i - dIndex2 < DerivStart ? DerivStart : i - dIndex2;
                    int einde = i + dIndex2 > DerivEnd ? DerivEnd : i + dIndex2;
                    int j2 = begin;
                    for (int jj = begin; jj <= einde; jj++)
                    {
                        if (dderiv[jj] * (int)peaksign <= min1)
                        {
                            j2 = jj;
                            min1 = dderiv[jj] * (int)peaksign;
                        }
                    }
                    if (dderiv[j2] * (int)peaksign < 0) //as soon as this doesn't hold, more than 2 peaks are merged to 1
                    {
                        U.Add(j2);
                        // Skips dIndex1 points past the accepted dip, plus the loop stride, before
                        // testing again.
                        i = j2 + dIndex1;
                    }

                }
            }

            if (U.Count == 0)
                return;

            for (int index = 0; index < U.Count; index++)
            {
                //left limit: nearest maximum of the 2nd derivative on the left
                int leftLimit = U[index] - dIndex2;
                for (int jj = U[index] - dIndex2; jj > DerivStart; jj--)
                {
                    if (dderiv[jj - dIndex1] * (int)peaksign < dderiv[jj] * (int)peaksign
                    && dderiv[jj + dIndex1] * (int)peaksign < dderiv[jj] * (int)peaksign
                    && (dderiv[jj - dIndex3] * (int)peaksign < dderiv[jj] * (int)peaksign && dderiv[jj + dIndex3] * (int)peaksign < dderiv[jj] * (int)peaksign))
                    {
                        double max1 = dderiv[jj - dIndex2] * (int)peaksign >= dderiv[jj + dIndex2] * (int)peaksign ? dderiv[jj + dIndex2] * (int)peaksign : dderiv[jj - dIndex2] * (int)peaksign;
                        int j2 = jj - dIndex2;
                        for (int kk = jj - dIndex2; kk <= jj + dIndex2; kk++)
                        {
                            if (dderiv[kk] * (int)peaksign >= max1)
                            {
                                j2 = kk;
                                max1 = dderiv[kk] * (int)peaksign;
                            }
                        }
                        leftLimit = j2;
                        break;
                    }
                    leftLimit = jj;
                }

                //right limit: nearest maximum of the 2nd derivative on the right
                int rightLimit = DerivEnd;
                for (int jj = U[index] + dIndex2; jj < DerivEnd; jj++)
                {
                    if (dderiv[jj - dIndex1] * (int)peaksign < dderiv[jj] * (int)peaksign
                    && dderiv[jj + dIndex1] * (int)peaksign < dderiv[jj] * (int)peaksign
                    && (dderiv[jj - dIndex3] * (int)peaksign < dderiv[jj] * (int)peaksign && dderiv[jj + dIndex3] * (int)peaksign < dderiv[jj] * (int)peaksign))
                    {
                        double max1 = dderiv[jj - dIndex2] * (int)peaksign >= dderiv[jj + dIndex2] * (int)peaksign ? dderiv[jj + dIndex2] * (int)peaksign : dderiv[jj - dIndex2] * (int)peaksign;
                        int j2 = jj - dIndex2;
                        for (int kk = jj - dIndex2; kk <= jj + dIndex2; kk++)
                        {
                            if (dderiv[kk] * (int)peaksign >= max1)
                            {
                                j2 = kk;
                                max1 = dderiv[kk] * (int)peaksign;
                            }
                        }
                        rightLimit = j2;
                        break;
                    }
                    rightLimit = jj;
                }

                // Raw peaks are created without area. They are only an intermediate result for the
                // merge and the refinement below.
                _peaks.Add(new ManualPeak(Curve, leftLimit, U[index], rightLimit, false, EnumDirection.Ascending));
            }

            if (mergeOverlaps)
            {
                for (int n = 1; n < _peaks.Count; n++)
                {
                    Peak previous = _peaks[n - 1];
                    Peak current = _peaks[n];
                    // Two neighbours merge when the gap between them is under dIndex1 points
                    // (overlaps count as well). A further condition is that the earlier peak rises
                    // from its left limit to its right limit and ends higher than the later peak's
                    // right limit.
                    if (current.LeftIndex - previous.RightIndex < dIndex1
                        && signedY[previous.LeftIndex] < signedY[previous.RightIndex]
                        && signedY[previous.RightIndex] > signedY[current.RightIndex])
                    {
                        if (signedY[previous.PeakIndex] > signedY[current.PeakIndex])
                        {
                            // If the earlier apex is taller, the merged peak goes after the
                            // current one and the earlier peak is removed. The current peak thus
                            // stays at n - 1 and the merged one at n, where the next pass compares
                            // it with the peak that follows.
                            _peaks.Insert(n + 1, new ManualPeak(Curve, previous.LeftIndex, previous.PeakIndex, current.RightIndex, false, EnumDirection.Ascending));
                            _peaks.Remove(previous);
                        }
                        else
                        {
                            // Otherwise the merged peak, using the later apex, goes at n and the
                            // current peak is removed. The earlier peak stays at n - 1.
                            _peaks.Insert(n, new ManualPeak(Curve, previous.LeftIndex, current.PeakIndex, current.RightIndex, false, EnumDirection.Ascending));
                            _peaks.Remove(current);
                        }
                    }
                }
            }

            //grenzen bepalen:
            var P = new List<Peak>();
            P.AddRange(_peaks);
            _peaks.Clear();

            foreach (ManualPeak p in P)
            {
                int left = p.LeftIndex;
                int right = p.RightIndex;

                // Range for limit motion. For limits 80, 100, 130, the left limit stays within
                // [max(DerivStart, -120), 98] and the right limit within [103, min(DerivEnd,
                // 430)].
                int minLeft = Math.Max(DerivStart, left - Math.Abs(p.LeftIndex - p.PeakIndex) * 10);
                int maxLeft = p.PeakIndex - (int)Math.Ceiling((p.PeakIndex - p.LeftIndex) / 10.0);
                int minRight = p.PeakIndex + (int)Math.Ceiling((p.RightIndex - p.PeakIndex) / 10.0);
                int maxRight = Math.Min(DerivEnd, right + Math.Abs(p.RightIndex - p.PeakIndex) * 10);

                //move the limits until the baseline fits the slopes of the curve
                for (int iteration = 0; iteration <= Curve.NPoints; iteration++)
                {
                    // Probe positions one point and dIndex2 points outward and inward from each
                    // limit, clamped to the allowed ranges.
                    int leftOut1 = Math.Max(minLeft, left - 1);
                    int leftOutD = Math.Max(minLeft, left - dIndex2);
                    int leftIn1 = Math.Min(maxLeft, left + 1);
                    int leftInD = Math.Min(maxLeft, left + dIndex2);
                    int rightIn1 = Math.Max(minRight, right - 1);
                    int rightInD = Math.Max(minRight, right - dIndex2);
                    int rightOut1 = Math.Min(maxRight, right + 1);
                    int rightOutD = Math.Min(maxRight, right + dIndex2);

                    // Central-difference slopes of the curve at the current limits and at each
                    // probe.
                    double dLeft = GetMaxDerivative(left, signedY);
                    double dLeftOut1 = GetMaxDerivative(leftOut1, signedY);
                    double dLeftOutD = GetMaxDerivative(leftOutD, signedY);
                    double dLeftIn1 = GetMaxDerivative(leftIn1, signedY);
                    double dLeftInD = GetMaxDerivative(leftInD, signedY);
                    double dRight = GetMaxDerivative(right, signedY);
                    double dRightIn1 = GetMaxDerivative(rightIn1, signedY);
                    double dRightInD = GetMaxDerivative(rightInD, signedY);
                    double dRightOut1 = GetMaxDerivative(rightOut1, signedY);
                    double dRightOutD = GetMaxDerivative(rightOutD, signedY);

                    // Chord slopes when only one end is moved to a probe; the other end stays
                    // fixed.
                    double slope = (signedY[left] - signedY[right]) / (left - right);
                    double slopeLeftOut1 = (signedY[leftOut1] - signedY[right]) / (leftOut1 - right);
                    double slopeLeftOutD = (signedY[leftOutD] - signedY[right]) / (leftOutD - right);
                    double slopeLeftIn1 = (signedY[leftIn1] - signedY[right]) / (leftIn1 - right);
                    double slopeLeftInD = (signedY[leftInD] - signedY[right]) / (leftInD - right);
                    double slopeRightIn1 = (signedY[left] - signedY[rightIn1]) / (left - rightIn1);
                    double slopeRightInD = (signedY[left] - signedY[rightInD]) / (left - rightInD);
                    double slopeRightOut1 = (signedY[left] - signedY[rightOut1]) / (left - rightOut1);
                    double slopeRightOutD = (signedY[left] - signedY[rightOutD]) / (left - rightOutD);

                    // The left limit first moves inward while the chord rises above the curve
                    // between it and the apex. Otherwise it steps outward, or else inward, when
                    // that probe's slope mismatch beats both the current one and the opposite
                    // one-point probe.
                    if (FitLineIsBelowDerivative(left, p.PeakIndex, signedY, slope, peaksign, true))
                        left++;
                    else if (left > minLeft && (Math.Abs(dLeftOut1 - slopeLeftOut1) < Math.Abs(dLeft - slope) && Math.Abs(dLeftOut1 - slopeLeftOut1) < Math.Abs(dLeftIn1 - slope)
                        || Math.Abs(dLeftOutD - slopeLeftOutD) < Math.Abs(dLeft - slope) && Math.Abs(dLeftOutD - slopeLeftOutD) < Math.Abs(dLeftIn1 - slope)))
                        left--;
                    else if (left < maxLeft && (Math.Abs(dLeftIn1 - slopeLeftIn1) < Math.Abs(dLeft - slope) && Math.Abs(dLeftIn1 - slopeLeftIn1) < Math.Abs(dLeftOut1 - slope)
                        || Math.Abs(dLeftInD - slopeLeftInD) < Math.Abs(dLeft - slope) && Math.Abs(dLeftInD - slopeLeftInD) < Math.Abs(dLeftOut1 - slope)))
                        left++;

                    // The right limit follows the same rules in mirror. Its inward move for a
                    // chord above the curve also requires that it is still above minRight.
                    if (right > minRight && FitLineIsBelowDerivative(right, p.PeakIndex, signedY, slope, peaksign, false))
                        right--;
                    else if (right > minRight && (Math.Abs(dRightIn1 - slopeRightIn1) < Math.Abs(dRight - slope) && Math.Abs(dRightIn1 - slopeRightIn1) < Math.Abs(dRightOut1 - slope)
                        || Math.Abs(dRightInD - slopeRightInD) < Math.Abs(dRight - slope) && Math.Abs(dRightInD - slopeRightInD) < Math.Abs(dRightOut1 - slope)))
                        right--;
                    else if (right < maxRight && (Math.Abs(dRightOut1 - slopeRightOut1) < Math.Abs(dRight - slope) && Math.Abs(dRightOut1 - slopeRightOut1) < Math.Abs(dRightIn1 - slope)
                        || Math.Abs(dRightOutD - slopeRightOutD) < Math.Abs(dRight - slope) && Math.Abs(dRightOutD - slopeRightOutD) < Math.Abs(dRightIn1 - slope)))
                        right++;
                }

                //try the limits 2 points around the found ones
                List<double> residuals = new List<double>();
                List<bool> possible = new List<bool>();
                int firstPossible = -1;
                // The mismatches at the refined limits are used as normalizers, so each grid
                // residual is relative to the refined baseline.
                double slopeLR = (signedY[left] - signedY[right]) / (left - right);
                double offsetLeft = Math.Abs(GetMaxDerivative(left, signedY) - slopeLR);
                double offsetRight = Math.Abs(GetMaxDerivative(right, signedY) - slopeLR);

                // Keeps the grid of ±2 points far enough from both array ends that
                // GetMaxDerivative's i - 1 and i + 1 lookups stay in range. With length 500, a
                // right limit of 497 becomes 496, so r reaches at most 498.
                if (left - 2 < 1)
                    left = 3;
                if (right + 2 > signedY.Length - 2)
                    right = signedY.Length - 4;

                // Tests 25 end pairs, stored at index jl × 5 + jr. Each pair gets the sum of its
                // normalized slope mismatches at both ends.
                for (int jl = 0; jl < 5; jl++)
                {
                    for (int jr = 0; jr < 5; jr++)
                    {
                        int l = left - 2 + jl;
                        int r = right - 2 + jr;
                        double lineSlope = (signedY[l] - signedY[r]) / (l - r);
                        residuals.Add(Math.Abs(GetMaxDerivative(l, signedY) - lineSlope) / offsetLeft + Math.Abs(GetMaxDerivative(r, signedY) - lineSlope) / offsetRight);

                        //the baseline may not pass above the curve
                        bool isPossible = true;
                        // Feasibility check: no point between the two ends may lie below the
                        // straight line through them.
                        int lo = Math.Min(l, r);
                        int hi = Math.Max(l, r);
                        double loSlope = (signedY[lo] - signedY[hi]) / (lo - hi);
                        for (int k = lo; k <= hi; k++)
                        {
                            if (signedY[k] < signedY[lo] + (k - lo) * loSlope)
                            {
                                isPossible = false;
                                break;
                            }
                        }
                        // firstPossible seeds the search, so only feasible pairs are compared. If
                        // none is feasible, the limits keep their pre-grid values.
                        if (isPossible && firstPossible == -1)
                            firstPossible = jl * 5 + jr;
                        possible.Add(isPossible);
                    }
                }

                if (firstPossible > -1)
                {
                    int best = firstPossible;
                    for (int k = 0; k < residuals.Count; k++)
                        if (possible[k] && residuals[k] < residuals[best])
                            best = k;

                    // Decodes the winning grid index. For best = 13, jl = 2 and jr = 3, so the
                    // left limit stays and the right limit moves out by one.
                    left = left - 2 + best / 5;
                    right = right - 2 + best % 5;
                }

                //peak is the point furthest above the baseline
                double[] line = CalcNStepLine(left, right, signedY);
                // The apex is the index with the greatest height above the straight baseline. The
                // strict comparison keeps the first of equal heights.
                int top = left;
                for (int k = left + 1; k <= right; k++)
                    if (signedY[top] - line[top - left] < signedY[k] - line[k - left])
                        top = k;

                // Peaks whose refined limits coincide are not added.
                if (Math.Abs(right - left) > 0)
                    _peaks.Add(new ManualPeak(Curve, left, top, right, true, EnumDirection.Ascending));
            }

            //Clear out some too narrow or too low peaks
            P.Clear();
            P.AddRange(_peaks);
            foreach (var peak in P)
                if (Math.Abs(peak.RightX - peak.LeftX) <= MinPeakWidth || Math.Abs(peak.PeakValue) <= MinPeakHeight)
                    _peaks.Remove(peak);
        }

        private static double CalculateAngle(double x, double y)
        {
            // Angle in degrees between two lines with slopes x and y, using the tangent difference
            // formula. x = 1 and y = 0 give 45. When 1 + x·y is 0, the division gives an infinity
            // and Atan returns ±90.
            return 180.0 / Math.PI * Math.Atan((x - y) / (1 + x * y));
        }

        private static Func<double, double> FindLinearLine(int i1, int i2, IReadOnlyList<double> y)
        {
            // Returns null when either index is outside the list. Otherwise it returns the line
            // through both points as a function of index: points (2, 4) and (6, 12) give slope 2
            // and bias 0.
            if (i1 < 0 || i2 >= y.Count) return null;
            var startx = i1;
            var starty = y[i1];
            var endx = i2;
            var endy = y[i2];
            var slope = (endy - starty) / (endx - startx);
            var bias = starty - slope * startx;
            return (x) => bias + slope * x;
        }

        private double[] CalcNStepLine(int start, int end, double[] Data)
        {
            // Linear interpolation between Data[start] and Data[end], one value per index. For
            // start 10 and end 14 with values 2 and 10, the result is 2, 4, 6, 8, 10. The loop
            // expects start to be at most end.
            int Steps = Math.Abs(end - start) + 1;
            double[] returnarray = new double[Steps];

            for (int j = start; j <= end; j++)
                returnarray[j - start] = (Data[start] + ((j - start) * (Data[end] - Data[start]) / (Steps - 1.0)));

            return returnarray;
        }

        /// <summary>
        /// Returns true as soon as the line from pos with the given slope passes above the curve at
        /// any point strictly between pos and end. With positive it walks right; otherwise it walks
        /// left, extending the line backward by one slope per point.
        /// </summary>
        private bool FitLineIsBelowDerivative(int pos, int end, double[] deriv, double stepsize, EnumDirection peak, bool positive)
        {
            int i;
            //if peak max left
            if (positive)
            {
                for (i = pos + 1; i < end; i++)
                    if ((deriv[pos] + (i - pos) * stepsize) * (int)peak > deriv[i] * (int)peak)
                        return true;
            }
            else
            {
                for (i = pos - 1; i > end; i--)
                    if ((deriv[pos] - Math.Abs(i - pos) * stepsize) * (int)peak > deriv[i] * (int)peak)
                        return true;
            }
            return false;
        }

        private double GetMaxDerivative(int i, double[] curve)
        {
            // Equals (curve[i + 1] - curve[i - 1]) / 2, so i must lie between 1 and Length - 2.
            return (curve[i] - curve[i - 1] + (curve[i + 1] - curve[i])) / 2.0;
        }

        private double GetDoubleDerivative(int i, double[] curve, int d)
        {
            //Take symmetrical (because extra smoothing) number of points
            return (curve[i + d] + 2.0 * curve[i + 1] - 2.0 * curve[i - 1] - curve[i - d]) / 6.0;
        }

        /// <summary>
        /// Adds a manual peak to the list using a free boundary selection and returns the peak;
        /// considers also whether the curve is anodic or not        
        /// </summary>
        /// <param name="xleft">Manually selected X value of left boundary</param>
        /// <param name="yleft">Manually selected Y value of left boundary</param>
        /// <param name="xright">Manually selected X value of right boundary</param>
        /// <param name="yright">Manually selected Y value of right boundary</param>
        /// <param name="anodicCurve">True if curve is anodic, used to enforce peak should be added with positive or negative value</param>
        public ManualPeak AddManualPeakFree(double xleft, double yleft, double xright, double yright, bool HasArea, bool? anodicCurve = null)
        {
            Curve.SavedToFile = false;

            // The given points are passed to GetManualPeak.GetPeak unchanged. The result is
            // appended at the end of the list without re-sorting.
            ManualPeak NewPeak = GetManualPeak.GetPeak(Curve, xleft, yleft, xright, yright, HasArea, anodicCurve);
            _peaks.Add(NewPeak);

            return NewPeak;

        }

        public void AddPeak(float xleft, float yleft, float xmax, float ymax, float xright, float yright, bool HasArea)
        {
            Curve.SavedToFile = false;
            // Builds a ManualPeak from three free points and appends it without re-sorting.
            _peaks.Add(new ManualPeak(Curve, xleft, yleft, xmax, ymax, xright, yright, HasArea));
        }

        public void AddPeak(Peak p)
        {
            Curve.SavedToFile = false;
            // Appends the given object as is, including null, without checking for duplicates.
            _peaks.Add(p);
        }

        //for macro data
        public ManualPeak AddPeak(float xleft, float yleft, int iymax, float xright, float yright, bool HasArea)
        {
            Curve.SavedToFile = false;
            // The apex is given as a curve index rather than as coordinates. The new peak is
            // appended and also returned.
            ManualPeak P = new ManualPeak(Curve, xleft, yleft, iymax, xright, yright, HasArea);
            _peaks.Add(P);
            return P;
        }

        /// <summary>
        /// Adds a manual peak to the list using a free boundary selection and returns the peak;
        /// considers also whether the curve is anodic or not
        /// </summary>
        /// <param name="xleft">Manually selected X value of left boundary</param>
        /// <param name="yleft">Manually selected Y value of left boundary</param>
        /// <param name="xright">Manually selected X value of right boundary</param>
        /// <param name="yright">Manually selected Y value of right boundary</param>
        /// <param name="anodicCurve">True if curve is anodic, False otherwise</param>
        public ManualPeak AddManualPeak(double xleft, double yleft, double xright, double yright, bool? anodicCurve = null)
        {
            Curve.SavedToFile = false;
            // The four coordinates are replaced through ref by nearby curve values before the peak
            // is built, and the peak is always created with area.
            GetManualPeak.GetNearestPointValues(Curve, ref xleft, ref yleft, ref xright, ref yright, anodicCurve);
            ManualPeak NewPeak = AddManualPeakFree(xleft, yleft, xright, yright, true, anodicCurve);
            return NewPeak;
        }
    

        public enum enumAnalytePeakType
        {
            auto,
            fix,
            manual
        }


        /// <summary>
        /// The returned list has zero thresholds. Entries whose type is none of the three cases are
        /// skipped without error.
        /// </summary>
        public static PeakList FromJsonBag(CalnoRen.DataFiles.JsonBag[] bags, Curve c)
        {
            const JsonFields peaktype = JsonFields.peaktype;
            var PeaksR = new PeakList(c);

            foreach (CalnoRen.DataFiles.JsonBag bag in bags)
            {

                switch ((PeakType)bag.GetValue<int>((peaktype.ToString())))
                {
                    case PeakType.AutoPeak:
                        {
                            const JsonFields left = JsonFields.left, peak = JsonFields.peak, right = JsonFields.right, isign = JsonFields.isign, AnalyteName = JsonFields.AnalyteName;
                            var leftInd = bag.GetValue<int>((left.ToString()));
                            var rightInd = bag.GetValue<int>((right.ToString()));
                            var peakInd = bag.GetValue<int>((peak.ToString()));
                            EnumDirection isign2 = (EnumDirection)bag.GetValue<int>((isign.ToString()));

                            // Equal left and right indices select the single-index AutoPeak
                            // constructor, called with an empty string.
                            AutoPeak tempPeak = (leftInd == rightInd) ? new AutoPeak(c, peakInd, string.Empty) : new AutoPeak(c, leftInd, peakInd, rightInd, isign2);

                            // The date is cleared first, so a bag without a datetime entry yields
                            // a peak with a null date.
                            tempPeak.SetDateTime(null);

                            if (bag.ContainsKey(AnalyteName.ToString()))
                                tempPeak.AnalyteName = bag.GetValue<string>((AnalyteName.ToString()));

                            if (bag.ContainsKey(JsonFields.notes.ToString()))
                                tempPeak.Notes = bag.GetValue<string>((JsonFields.notes.ToString()));

                            if (bag.ContainsKey(JsonFields.datetime.ToString()))
                                tempPeak.SetDateTime(bag.GetValue<DateTime>((JsonFields.datetime.ToString())));

                            PeaksR.AddPeak(tempPeak);
                            break;
                        }
                    case PeakType.ManualPeak:
                        {
                            const JsonFields leftx = JsonFields.leftx, lefty = JsonFields.lefty, rightx = JsonFields.rightx, righty = JsonFields.righty, peak = JsonFields.peak, hasarea = JsonFields.hasarea, AnalyteName = JsonFields.AnalyteName;
                            var leftX = bag.GetValue<double>((leftx.ToString()));
                            var leftY = bag.GetValue<double>((lefty.ToString()));
                            var rightX = bag.GetValue<double>((rightx.ToString()));
                            var rightY = bag.GetValue<double>((righty.ToString()));
                            var peakIndex = bag.GetValue<int>((peak.ToString()));
                            var hasarea2 = bag.GetValue<bool>((hasarea.ToString()));

                            // The limits are read as coordinates and the apex as a curve index,
                            // matching the index-apex ManualPeak constructor.
                            ManualPeak tempPeak = new ManualPeak(c, leftX, leftY, peakIndex, rightX, rightY, hasarea2);

                            tempPeak.SetDateTime(null);

                            if (bag.ContainsKey(AnalyteName.ToString()))
                                tempPeak.AnalyteName = bag.GetValue<string>(AnalyteName.ToString());

                            if (bag.ContainsKey(JsonFields.notes.ToString()))
                                tempPeak.Notes = bag.GetValue<string>(JsonFields.notes.ToString());

                            if (bag.ContainsKey(JsonFields.datetime.ToString()))
                                tempPeak.SetDateTime(bag.GetValue<System.DateTime>(JsonFields.datetime.ToString()));

                            PeaksR.AddPeak(tempPeak);
                            break;
                        }
                    case PeakType.NonLinearBaselinePeak:
                        {
                            const JsonFields pointsx = JsonFields.pointsx, pointsy = JsonFields.pointsy, pointsi = JsonFields.pointsi,
                                x1 = JsonFields.x1, x2 = JsonFields.x2, iStart = JsonFields.iStart,
                                iEnd = JsonFields.iEnd, globalo = JsonFields.globalo, AnalyteName = JsonFields.AnalyteName;

                            float[] pointsxarray = bag.GetValueArray<float>(pointsx.ToString());
                            float[] pointsyarray = bag.GetValueArray<float>(pointsy.ToString());
                            int[] pointslocationarray = bag.GetValueArray<int>(pointsi.ToString());

                            var x1Temp = bag.GetValue<float>((x1.ToString()));
                            var x2Temp = bag.GetValue<float>((x2.ToString()));
                            var istartTemp = bag.GetValue<int>((iStart.ToString()));
                            var iendTemp = bag.GetValue<int>((iEnd.ToString()));
                            var globalo2 = bag.GetValue<int>((globalo.ToString()));

                            PolyCurve tempCurve = new PolyCurve(c) { GlobalO = globalo2 };

                            // The loop is bounded by the pointsi array, so the pointsx and pointsy
                            // arrays must be at least as long.
                            for (int i = 0; i < pointslocationarray.Length; i++)
                                tempCurve.AddPoint(pointsxarray[i], pointsyarray[i], pointslocationarray[i]);

                            NonLinearBaseLinePeak peak = new NonLinearBaseLinePeak(c,
                                                                                tempCurve,
                                                                                x1Temp, x2Temp, istartTemp, iendTemp, null);

                            peak.SetDateTime(null);

                            if (bag.ContainsKey(AnalyteName.ToString()))
                                peak.AnalyteName = bag.GetValue<string>(AnalyteName.ToString());

                            if (bag.ContainsKey(JsonFields.notes.ToString()))
                                peak.Notes = bag.GetValue<string>(JsonFields.notes.ToString());

                            if (bag.ContainsKey(JsonFields.datetime.ToString()))
                                peak.SetDateTime(bag.GetValue<System.DateTime>(JsonFields.datetime.ToString()));

                            PeaksR.AddPeak(peak);
                            break;
                        }
                }
            }

            return PeaksR;
        }

        /// <summary>
        /// The keys used with the bags are the member names returned by ToString, so renaming a
        /// member changes the key read here.
        /// </summary>
        public enum JsonFields { peaktype, left, peak, right, isign, AnalyteName, leftx, lefty, rightx, righty, hasarea, iStart, iEnd, pointsx, pointsy, pointsi, x1, x2, globalo, notes, datetime };

        /// <summary>
        /// Reads one peak object property by property and builds the peak only after the whole
        /// object is read. A missing peaktype means AutoPeak, a missing hasarea means true, and
        /// null numbers become 0.
        /// </summary>
        public static async Task<Peak> PeakFromJson(JsonReader jr, Curve c)
        {
            const JsonFields peaktype = JsonFields.peaktype, left = JsonFields.left, peak = JsonFields.peak, right = JsonFields.right, isign = JsonFields.isign, AnalyteName = JsonFields.AnalyteName;
            const JsonFields leftx = JsonFields.leftx, lefty = JsonFields.lefty, rightx = JsonFields.rightx, righty = JsonFields.righty, hasarea = JsonFields.hasarea;         
            const JsonFields iStart = JsonFields.iStart, iEnd = JsonFields.iEnd;
            const JsonFields pointsx = JsonFields.pointsx, pointsy = JsonFields.pointsy, pointsi = JsonFields.pointsi, x1 = JsonFields.x1, x2 = JsonFields.x2, globalo = JsonFields.globalo, notes = JsonFields.notes, datetime = JsonFields.datetime;

            Peak R = null;
            PolyCurve tempCurve = null;

            var PeakTemp = PeakType.AutoPeak;
            var leftX = 0.0;
            var leftY = 0.0;
            var peakIndex = 0;
            var rightX = 0.0;
            var rightY = 0.0;
            var rightInd = 0;
            var leftInd = 0;
            EnumDirection isign2 = EnumDirection.Ascending;
            string AnalyteName2 = string.Empty;
            var hasarea2 = true;
            int globalo2 = 0;
            int iEnd2 = 0, iStart2 = 0;
            float x12 = 0, x22 = 0;
            float[] pointsxarray = null, pointsyarray = null;
            int[] pointslocationarray = null;
            string notes2 = string.Empty;
            DateTime? date = null;

            await JsonReaderExtensions.ReadEnumPropertiesAsync<JsonFields>(jr, async field =>
            {
                switch (field)
                {
                    case peaktype:
                        // A null type value becomes 0 before the cast to PeakType.
                        PeakTemp = (PeakType)(await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0);
                        break;
                    case left:
                        leftInd = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0;
                        break;
                    case peak:
                        peakIndex = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0;
                        break;
                    case right:
                        rightInd = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0;
                        break;
                    case isign:
                        isign2 = (EnumDirection)(await jr.ReadAsInt32Async().ConfigureAwait(false) ?? (int)EnumDirection.Ascending);
                        break;
                    case AnalyteName:
                        AnalyteName2 = await jr.ReadAsStringAsync().ConfigureAwait(false);
                        break;
                    case leftx:
                        leftX = await jr.ReadAsDoubleAsync().ConfigureAwait(false) ?? 0;
                        break;
                    case lefty:
                        leftY = await jr.ReadAsDoubleAsync().ConfigureAwait(false) ?? 0;
                        break;
                    case rightx:
                        rightX = await jr.ReadAsDoubleAsync().ConfigureAwait(false) ?? 0;
                        break;
                    case righty:
                        rightY = await jr.ReadAsDoubleAsync().ConfigureAwait(false) ?? 0;
                        break;
                    case hasarea:
                        hasarea2 = await jr.ReadAsBooleanAsync().ConfigureAwait(false) ?? true;
                        break;
                    case iStart:
                        iStart2 = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0;
                        break;
                    case iEnd:
                        iEnd2 = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0;
                        break;
                    case pointsx:
                        var xs = new List<float>();
                        // Each element is taken from jr.Value as a double and narrowed to float; a
                        // null element becomes NaN.
                        await JsonReaderExtensions.ReadListAsync(jr, xs, () => Task.FromResult((float?)(double?)jr.Value ?? float.NaN)).ConfigureAwait(false);
                        pointsxarray = xs.ToArray();
                        break;
                    case pointsy:
                        var ys = new List<float>();
                        await JsonReaderExtensions.ReadListAsync(jr, ys, () => Task.FromResult((float?)(double?)jr.Value ?? float.NaN)).ConfigureAwait(false);
                        pointsyarray = ys.ToArray();
                        break;
                    case pointsi:
                        var indices = new List<int>();
                        // Index elements are read as long values and narrowed to int; null becomes
                        // 0.
                        await JsonReaderExtensions.ReadListAsync(jr, indices, () => Task.FromResult((int?)(long?)jr.Value ?? 0)).ConfigureAwait(false);
                        pointslocationarray = indices.ToArray();
                        break;
                    case x1:
                        x12 = await JsonReaderExtensions.ReadSingleAsync(jr).ConfigureAwait(false);
                        break;
                    case x2:
                        x22 = await JsonReaderExtensions.ReadSingleAsync(jr).ConfigureAwait(false);
                        break;
                    case globalo:
                        globalo2 = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0;
                        break;
                    case notes:
                        notes2 = await jr.ReadAsStringAsync().ConfigureAwait(false);
                        break;
                    case datetime:
                        date = await jr.ReadAsDateTimeAsync().ConfigureAwait(false);
                        break;
                }
            }, false).ConfigureAwait(false);

            // Any other PeakType value leaves R null.
            switch (PeakTemp)
            {
                case PeakType.AutoPeak:

                    // The same choice as in FromJsonBag, written the other way round: different
                    // indices give the three-index constructor.
                    AutoPeak autoPeak = (leftInd != rightInd) ? new AutoPeak(c, leftInd, peakIndex, rightInd, isign2) :
                                                    new AutoPeak(c, peakIndex, string.Empty);

                    // Unlike FromJsonBag, the parsed date is passed directly and is null when the
                    // object had no datetime property.
                    autoPeak.SetDateTime(date);
                    R = autoPeak;
                    break;
                case PeakType.ManualPeak:

                    ManualPeak manualPeak = new ManualPeak(c, leftX, leftY, peakIndex, rightX, rightY, hasarea2);
                    manualPeak.SetDateTime(date);
                    R = manualPeak;
                    break;
                case PeakType.NonLinearBaselinePeak:

                    tempCurve = new PolyCurve(c) { GlobalO = globalo2 };

                    // A NonLinearBaselinePeak needs pointsi, pointsx and pointsy to have been
                    // read, since the arrays stay null otherwise.
                    for (var i = 0; i < pointslocationarray.Length; i++)
                        tempCurve.AddPoint(pointsxarray[i], pointsyarray[i], pointslocationarray[i]);

                    NonLinearBaseLinePeak nonLinearPeak = new NonLinearBaseLinePeak(c,
                                                  tempCurve,
                                                  x12, x22,
                                                  iStart2, iEnd2, null);
                    nonLinearPeak.SetDateTime(date);
                    R = nonLinearPeak;
                    break;
            }

            // The name and notes are set only when non-empty, so blank values leave the peak's own
            // defaults in place.
            if (!string.IsNullOrEmpty(AnalyteName2))
                R.AnalyteName = AnalyteName2;

            if (!string.IsNullOrEmpty(notes2))
                R.Notes = notes2;

            return R;
        }

        public JsonBag[] ToJsonBag() {
            Peak temp = null;
            var PeakJsonStrings = new List<JsonBag>();

            foreach (Peak TempPeak in _peaks)
            {
                temp = TempPeak;
                // Null placeholders from InitAnalytePeaks are skipped, so the array can be shorter
                // than nPeaks.
                if (temp == null) continue;
                PeakJsonStrings.Add(temp.ToJsonBag);
            }

            return PeakJsonStrings.ToArray();
        }

        public Task<JsonBag[]> ToJsonBagAsync(CancellationToken cancellationToken)
        {
            // Runs the serialization on the thread pool. The token only prevents the start if it
            // is cancelled before the task begins running.
            return Task.Run<JsonBag[]>(ToJsonBag, cancellationToken);
        }

    }
}
