/*
 * Represents a peak measured against a polynomial baseline that is sampled between two x values
 * and laid point by point under a curve segment. All the work happens in the constructor: it can
 * shift the segment indices out of a reindexed copy's numbering, samples the baseline, finds the
 * peak as the largest or smallest baseline-corrected point, sums the corrected area and asks
 * helper classes for the half-maximum width and derivative extrema. When the shift changes the
 * indices of a curve with several sweep directions, the search and sums run on the copy with the
 * caller's indices and the peak index is mapped back at the end. Getters return the stored
 * results, and ToJsonBag writes the segment indices and the fit's points rather than the results.
 */
using CalnoRen.Calculations;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using static CalnoRen.Analysis.PeakList;

namespace CalnoRen.Analysis
{
    /// <summary>
    /// Represents a peak with a nonlinear baseline.
    /// </summary>
    public class NonLinearBaseLinePeak : Peak
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string analyteName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double area;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double rightEdgeX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double rightEdgeY;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double leftEdgeX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double leftEdgeY;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int leftIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int peakIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int rightIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double width;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double offsetY;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double maxDerivativePos;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double maxDerivativeNeg;
        /// <summary>
        /// The curve the peak belongs to; PeakX, PeakY and the edge values read it with indices in
        /// its own numbering.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Curve curve;
        /// <summary>
        /// The baseline sampled between fitX1 and fitX2; NlBlineX and NlBlineY hold its x and y
        /// values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Curve baselineCurve;
        /// <summary>
        /// ToJsonBag writes this fit's point list; the constructor takes the global order and the
        /// sampled baseline from it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PolyCurve baselineFit;
        /// <summary>
        /// polyfit x1
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float fitX1;
        /// <summary>
        /// polyfit x2
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float fitX2;
        /// <summary>
        /// Copied from the fit's GlobalO and written to JSON unchanged.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int globalOrder;
        /// <summary>
        /// Baseline X-values
        /// </summary>
        public readonly double[] NlBlineX;
        /// <summary>
        /// Baseline Y-values
        /// </summary>
        public readonly double[] NlBlineY;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string notes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? dateTime;

        /// <summary>
        /// Stamps the creation time in UTC; the public constructor chains here first.
        /// </summary>
        private NonLinearBaseLinePeak()
        {
            SetDateTime(System.DateTime.UtcNow);
        }

        /// <summary>
        /// Nonlinear Baseline Peak
        /// </summary>
        public NonLinearBaseLinePeak(Curve curveWithPeak, PolyCurve polyBaseline, float x1, float x2, int iStart, int iEnd, Curve reindexedCopy = null)
            : this()
        {
            // Number of points by which indices of reindexedCopy lag those of curveWithPeak; it
            // stays 0 without a copy or when the curve has a single sweep direction.
            int offset = 0;
            int originalStart = iStart;
            int originalEnd = iEnd;

            bool needsReindex = reindexedCopy != null;
            if (needsReindex)
            {
                //avoid background curves with an offset: justify indices below
                if (curveWithPeak.HasMultipleDirections)
                {
                    // The x direction just after the first vertex chooses which vertex, plus one,
                    // becomes the offset.
                    var vertices = curveWithPeak.GetVertexIndicesForCV();
                    bool forwardSweepFirst = curveWithPeak.GetDirection(EnumAxes.Xaxis, vertices[0] + 1) == EnumDirection.Ascending;
                    //forward sweep first: take sweepoffset from backwards sweep 
                    offset = forwardSweepFirst ? vertices[0] + 1 : vertices[1] + 1;

                    //except when the experiment has ended on the forward sweep, 
                    //because the end point is at index 0 and not present in the reverse sweep:
                    bool forwardSweepLast = forwardSweepFirst && vertices[1] == curveWithPeak.NPoints - 1;
                    if (forwardSweepLast)
                    {
                        offset = vertices[0] + 1;
                    }
                }

                // Shifts both indices by offset and wraps once past the end: with 100 points and
                // an offset of 40, index 70 becomes 10; a single subtraction covers only indices
                // below NPoints.
                iStart = iStart + offset >= curveWithPeak.NPoints ? iStart + offset - curveWithPeak.NPoints : iStart + offset;
                iEnd = iEnd + offset >= curveWithPeak.NPoints ? iEnd + offset - curveWithPeak.NPoints : iEnd + offset;
            }

            curve = curveWithPeak;
            baselineFit = polyBaseline;
            globalOrder = polyBaseline.GlobalO;
            fitX1 = x1;
            fitX2 = x2;

            // Point ib of this sample is paired with step ib of the segment walks below, so it
            // needs at least as many points as the segment has steps.
            var polyCurve = polyBaseline.GetPolyCurve(x1, x2); // bg fit
            baselineCurve = polyCurve;
            //=================FIND EDGES=================
            leftEdgeX = curve.GetXValue(iStart);
            leftEdgeY = curve.GetYValue(iStart);
            rightEdgeX = curve.GetXValue(iEnd);
            rightEdgeY = curve.GetYValue(iEnd);
            // Edge values and edge indices come from the shifted indices, so they use
            // curveWithPeak's numbering in both branches below.
            leftIndex = iStart;
            rightIndex = iEnd;

            //=================FIND PEAK=================
            double vtest = float.MinValue;
            double pY = 0;
            // Both stay 0 when the walk is empty, that is when start equals end, leaving the peak
            // at index 0 and the first baseline value as the offset.
            int foundPeakIndex = 0;
            int foundBgIndex = 0;

            NlBlineX = polyCurve.GetXValues();
            NlBlineY = polyCurve.GetYValues(false);

            var xpol = 0;
            // Works on curveWithPeak directly when there is no copy, the copy has one direction,
            // or the shift left both indices unchanged; otherwise the else branch walks the copy.
            if (reindexedCopy == null || !reindexedCopy.HasMultipleDirections || (originalStart == iStart && originalEnd == iEnd)) //vertex between indices
            {
                // A negative xpol selects a minimum search and any other value a maximum search;
                // on a multi-direction curve it comes from the direction at iEnd instead of the
                // whole curve.
                xpol = (int)curveWithPeak.GetXDirection();
                // The cast direction at iStart is used as the index step, so the walk ends only
                // when repeated steps land exactly on iEnd.
                var dv = (int)curveWithPeak.GetDirection(EnumAxes.Xaxis, iStart);
                if (curveWithPeak.HasMultipleDirections)
                {
                    xpol = (int)curveWithPeak.GetDirection(EnumAxes.Xaxis, iEnd);
                }
                if (xpol < 0)
                {
                    vtest = float.MaxValue;
                }

                // Visits iStart up to but not including iEnd; the strict comparisons keep the
                // first point when two values tie.
                for (int ib = 0, i = iStart; i != iEnd; ib++, i += dv)
                {
                    pY = curveWithPeak.GetYValue(i) - NlBlineY[ib];
                    if (xpol < 0 && pY < vtest)
                    {
                        foundPeakIndex = i;
                        vtest = pY;
                        foundBgIndex = ib;
                    }
                    else if (xpol > -1 && pY > vtest)
                    {
                        foundPeakIndex = i;
                        foundBgIndex = ib;
                        vtest = pY;
                    }
                }
                // One baseline value, taken at the peak, serves as the offset for PeakValue; the
                // area subtracts the baseline point by point.
                offsetY = NlBlineY[foundBgIndex];
                peakIndex = foundPeakIndex;

                //=================PEAK AREA=================

                var pS = Math.Sign(RightIndex - LeftIndex);
                var leftY = LeftY;
                var peakY = PeakY;
                area = 0;

                // Example: corrected heights 2 and 3 with x steps of 0.1 add up to an area of 0.5;
                // where x falls as the index rises the steps, and so the area, are negative.
                for (int i = LeftIndex, ib = 0; IsBeforeEnd(i, RightIndex, pS); i += pS, ib++)
                {
                    // Height above the baseline at this point, times the x step to the next point.
                    double y = Curve.GetYValue(i) - NlBlineY[ib];
                    double dx = Curve.GetXValue(i + 1) - Curve.GetXValue(i);
                    area += y * dx;
                }

                // The helper receives this peak after peakIndex, the edges and offsetY are set;
                // width is the absolute x distance between the returned indices on curveWithPeak.
                var fwhmIndices = PeakExtensions.GetFullWidthHalfMaximumIndices(this);
                var il = fwhmIndices.Item1;
                var ir = fwhmIndices.Item2;
                width = Math.Abs(Curve.GetXValue(il) - Curve.GetXValue(ir));

                // Derivative extrema are taken on curveWithPeak, the curve the indices refer to in
                // this branch.
                PeakExtrema.FindPeakExtrema(curveWithPeak, this, out maxDerivativePos, out maxDerivativeNeg);
            }
            else //backwards sweep background
            {
                // The search direction still comes from curveWithPeak at the shifted end index,
                // while the step comes from the copy at the unshifted start.
                var direction = curveWithPeak.GetDirection(EnumAxes.Xaxis, iEnd);
                xpol = (int)direction;

                var dv = (int)reindexedCopy.GetDirection(EnumAxes.Xaxis, originalStart);

                if (xpol < 0)
                {
                    vtest = float.MaxValue;
                }

                // Same peak search as the first branch, run over reindexedCopy with the caller's
                // unshifted indices.
                for (int ib = 0, i = originalStart; i != originalEnd; ib++, i += dv)
                {
                    pY = reindexedCopy.GetYValue(i) - NlBlineY[ib];
                    if (xpol < 0 && pY < vtest)
                    {
                        foundPeakIndex = i;
                        vtest = pY;
                        foundBgIndex = ib;
                    }
                    else if (xpol > -1 && pY > vtest)
                    {
                        foundPeakIndex = i;
                        foundBgIndex = ib;
                        vtest = pY;
                    }
                }
                // From here until the last line peakIndex is an index into the copy, so the width
                // and extrema helpers below receive it in the copy's numbering.
                offsetY = NlBlineY[foundBgIndex];
                peakIndex = foundPeakIndex;

                //=================PEAK AREA=================

                var pS = System.Math.Sign(originalEnd - originalStart);
                var leftY = LeftY;
                var peakY = PeakY;
                area = 0;

                // Sums the area over the copy's y and x values in the unshifted range, in the same
                // way as the first branch.
                for (int i = originalStart, ib = 0; IsBeforeEnd(i, originalEnd, pS); i += pS, ib++)
                {
                    double y = reindexedCopy.GetYValue(i) - NlBlineY[ib];
                    double dx = reindexedCopy.GetXValue(i + 1) - reindexedCopy.GetXValue(i);
                    area += y * dx;
                }

                var fwhmIndices = PeakExtensions.GetFullWidthHalfMaximumIndices(this);
                var il = fwhmIndices.Item1;
                var ir = fwhmIndices.Item2;
                // Width is read from the copy's x values, matching the index space used in this
                // branch.
                width = Math.Abs(reindexedCopy.GetXValue(il) - reindexedCopy.GetXValue(ir));

                PeakExtrema.FindPeakExtrema(reindexedCopy, this, out maxDerivativePos, out maxDerivativeNeg);
                // Maps the peak index back to curveWithPeak with the same single wrap used for the
                // segment indices: copy index 70 with an offset of 40 on 100 points becomes 10.
                peakIndex = peakIndex + offset >= curveWithPeak.NPoints ? peakIndex + offset - curveWithPeak.NPoints : peakIndex + offset;
            }
        }

        /// <summary>
        /// Gets the associated curve.
        /// </summary>
        public Curve Curve => curve;

        public PeakType PeakType => PeakType.NonLinearBaselinePeak;

        public string AnalyteName
        {
            get
            {
                return analyteName;
            }
            set
            {
                analyteName = value;
            }
        }

        public double LeftX => leftEdgeX;

        public double LeftY => leftEdgeY;

        public double PeakX => Curve.GetXValue(PeakIndex);

        public double PeakY => Curve.GetYValue(PeakIndex);

        /// <summary>
        /// Height above the one baseline value taken at the peak, not above a line between the
        /// edges.
        /// </summary>
        public double PeakValue => PeakY - OffsetY;

        public int LeftIndex => leftIndex;

        public int PeakIndex => peakIndex;

        public int RightIndex => rightIndex;

        public double RightX => rightEdgeX;

        public double RightY => rightEdgeY;

        public double Area => area;

        public double Width => width;

        public double OffsetY => offsetY;

        /// <summary>
        /// Sum of magnitudes, so extremes of 2 and -3 give 5.
        /// </summary>
        public double MaximumOfDerivativeSum => Math.Abs(maxDerivativePos) + Math.Abs(maxDerivativeNeg);

        public double MaximumOfDerivativePos => maxDerivativePos;

        public double MaximumOfDerivativeNeg => maxDerivativeNeg;

        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }

        /// <summary>
        /// Get a user-friendly label for the peak.
        /// </summary>
        public string Label => Curve.YUnit.Format(PeakValue);

        public DateTime? DateTime => dateTime;

        internal void SetDateTime(DateTime? value)
        {
            dateTime = value;
        }

        /// <summary>
        /// Returns a JsonBag object as it would be serialized as JSON.
        /// </summary>
        public JsonBag ToJsonBag
        {
            get
            {
                // Writes the segment indices in curveWithPeak's numbering and the fit inputs; the
                // peak index, area, width and baseline samples are not written.
                var json = new JsonBag();
                json[JsonFields.peaktype.ToString()] = (int)PeakType;
                json[JsonFields.iStart.ToString()] = leftIndex;
                json[JsonFields.iEnd.ToString()] = rightIndex;

                // Each Indices entry fills one position in three parallel arrays, pointsx and
                // pointsy from its key and pointsi from its value, so all three keep the
                // enumeration order.
                var keyValues = baselineFit.Indices;
                var px = new List<float>();
                var py = new List<float>();
                var pi = new List<int>();
                foreach (var keyValue in keyValues)
                {
                    px.Add(keyValue.Key.X);
                    py.Add(keyValue.Key.Y);
                    pi.Add(keyValue.Value);
                }
                json[JsonFields.pointsx.ToString()] = px.ToArray();
                json[JsonFields.pointsy.ToString()] = py.ToArray();
                json[JsonFields.pointsi.ToString()] = pi.ToArray();
                json[JsonFields.x1.ToString()] = fitX1;
                json[JsonFields.x2.ToString()] = fitX2;
                json[JsonFields.globalo.ToString()] = globalOrder;

                // Analyte name and notes are left out when null or empty, and the timestamp when
                // null.
                if (!string.IsNullOrEmpty(AnalyteName))
                {
                    json[JsonFields.AnalyteName.ToString()] = AnalyteName;
                }

                if (!string.IsNullOrEmpty(Notes))
                {
                    json[JsonFields.notes.ToString()] = Notes;
                }

                if (DateTime != null)
                {
                    json[JsonFields.datetime.ToString()] = DateTime;
                }
                return json;
            }
        }
    }
}
