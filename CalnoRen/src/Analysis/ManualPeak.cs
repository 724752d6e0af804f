/*
 * Represents a peak marked by two edge points and a peak index on a curve, measured against a
 * straight baseline between the edges. Each public constructor takes the edges and the peak in a
 * different form, then UpdatePeak resolves the edges to curve indices and fills the offset, area,
 * width and derivative extrema; UpdatePeak is called only from the constructors. The getters
 * return these stored results, while PeakX and PeakY are looked up on the curve on every call.
 * ToJsonBag writes the constructor inputs plus an optional analyte name, notes and timestamp.
 */
using CalnoRen.Calculations;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using static CalnoRen.Analysis.PeakList;

namespace CalnoRen.Analysis
{
    public class ManualPeak : Peak
    {
        /// <summary>
        /// Every public constructor sets this before calling UpdatePeak, because UpdatePeak and the
        /// PeakX and PeakY getters read it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Curve curve;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string analyteName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double area;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double leftEdgeX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double leftEdgeY;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double rightEdgeX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly double rightEdgeY;
        /// <summary>
        /// Filled by UpdatePeak from the edge coordinates through Curve.FindNearest, not from
        /// constructor arguments; the same holds for rightIndex.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int leftIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int peakIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int rightIndex;
        /// <summary>
        /// When false, UpdatePeak leaves area and width as NaN and computes only the offset.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool hasArea;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double width;
        /// <summary>
        /// Baseline height at the peak x, interpolated between the edge points; PeakValue subtracts
        /// it from PeakY.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double offsetY;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string notes;
        /// <summary>
        /// Only the index constructor assigns this; the other constructors leave it at the enum's
        /// default value.
        /// </summary>
        public readonly EnumDirection Direction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double maxDerivativePos;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double maxDerivativeNeg;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? dateTime;

        /// <summary>
        /// Stamps each new peak with the current UTC time; every public constructor chains here,
        /// and SetDateTime can replace the value afterwards.
        /// </summary>
        private ManualPeak()
        {
            SetDateTime(System.DateTime.UtcNow);
        }

        public ManualPeak(Curve curve, double leftx, double lefty, int peak, double rightx, double righty, bool HasArea)
            : this()
        {
            leftEdgeX = leftx;
            leftEdgeY = lefty;
            rightEdgeX = rightx;
            rightEdgeY = righty;
            peakIndex = peak;
            this.curve = curve;

            hasArea = HasArea;

            UpdatePeak(peak, HasArea);
        }

        /// <summary>
        /// Takes the peak as a coordinate pair and turns it into an index with Curve.FindNearest;
        /// the edges are kept as given, widened from float to double.
        /// </summary>
        public ManualPeak(Curve curve, float leftx, float lefty, float peakx, float peaky, float rightx, float righty, bool hasArea)
            : this()
        {
            leftEdgeX = leftx;
            leftEdgeY = lefty;
            rightEdgeX = rightx;
            rightEdgeY = righty;
            peakIndex = curve.FindNearest(peakx, peaky);
            this.curve = curve;
            this.hasArea = hasArea;

            UpdatePeak(PeakIndex, hasArea);
        }

        /// <summary>
        /// Takes the edges as curve indices and copies their x and y values; UpdatePeak then maps
        /// those coordinates back to indices with FindNearest.
        /// </summary>
        public ManualPeak(Curve curve, int ileft, int ipeak, int iright, bool hasArea = false, EnumDirection isign = EnumDirection.Ascending)
            : this()
        {
            leftEdgeX = curve.GetXValue(ileft);
            leftEdgeY = curve.GetYValue(ileft);

            rightEdgeX = curve.GetXValue(iright);
            rightEdgeY = curve.GetYValue(iright);

            peakIndex = ipeak;
            this.curve = curve;
            this.hasArea = hasArea;
            Direction = isign;

            UpdatePeak(PeakIndex, hasArea);
        }

        /// <summary>
        /// Gets the associated curve.
        /// </summary>
        public Curve Curve => curve;

        public PeakType PeakType => PeakType.ManualPeak;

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

        public double PeakValue => PeakY - OffsetY;

        public int LeftIndex => leftIndex;

        public int PeakIndex => peakIndex;

        public int RightIndex => rightIndex;

        public double RightX => rightEdgeX;

        public double RightY => rightEdgeY;

        public double Area => area;

        public double Width => width;

        public double OffsetY => offsetY;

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
        /// Sum of magnitudes, so a positive extreme of 2 and a negative extreme of -3 give 5.
        /// </summary>
        public double MaximumOfDerivativeSum => Math.Abs(maxDerivativePos) + Math.Abs(maxDerivativeNeg);
        public double MaximumOfDerivativePos => maxDerivativePos;
        public double MaximumOfDerivativeNeg => maxDerivativeNeg;

        /// <summary>
        /// Formats the baseline-corrected height, not the raw PeakY, with the curve's y unit.
        /// </summary>
        public string Label => Curve.YUnit.Format(PeakValue);

        public DateTime? DateTime => dateTime;

        internal void SetDateTime(DateTime? value)
        {
            dateTime = value;
        }

        /// <summary>
        /// Calculates the peak area, peak offset and width.
        /// </summary>
        private void UpdatePeak(int peak, bool hasArea)
        {
            // Edge indices are looked up from the coordinates, so the coordinate constructors
            // accept edges that do not fall exactly on a sample.
            leftIndex = Curve.FindNearest(LeftX, LeftY);
            rightIndex = Curve.FindNearest(RightX, RightY);

            var leftY = LeftY;
            var peakY = PeakY;
            // Sets the walk direction, so edges given right to left are summed with a step of -1.
            var sgnx = Math.Sign(RightIndex - LeftIndex);
            if (hasArea)
            {
                area = 0;
                // Sums each point's height above the straight line between the edge points, with
                // the line interpolated by index rather than by x; offsetY is used as a scratch
                // value here and overwritten after the loop.
                for (int i = LeftIndex; IsBeforeEnd(i, RightIndex, sgnx); i += sgnx)
                {
                    //OffsetY for this point:
                    offsetY = LeftY + (RightY - LeftY) * (i - LeftIndex) / (RightIndex - LeftIndex);
                    double pY = Curve.GetYValue(i) - OffsetY;
                    area += pY;
                }
                // Turns the sum into an area by multiplying with the mean x step: edges at indices
                // 10 and 14 with x 1.0 and 1.4 give a step of 0.1, so heights summing to 20 give
                // an area of 2.0.
                area = area * (Curve.GetXValue(RightIndex) - Curve.GetXValue(LeftIndex)) / (RightIndex - LeftIndex);
                // Replaces the scratch value with the baseline at the peak x, this time
                // interpolated by x between the edge coordinates.
                offsetY = leftEdgeY + (rightEdgeY - leftEdgeY) * (PeakX - leftEdgeX) / (rightEdgeX - leftEdgeX);

                // The helper receives this peak, so it runs only after offsetY has its final
                // value; width is the absolute x distance between the two indices it returns.
                var fwhmIndices = PeakExtensions.GetFullWidthHalfMaximumIndices(this);
                var il = fwhmIndices.Item1;
                var ir = fwhmIndices.Item2;
                width = Math.Abs(Curve.GetXValue(il) - Curve.GetXValue(ir));
            }
            else
            {
                offsetY = leftEdgeY + (rightEdgeY - leftEdgeY) * (PeakX - leftEdgeX) / (rightEdgeX - leftEdgeX);
                // NaN marks area and width as not computed for peaks created without area.
                area = double.NaN;
                width = double.NaN;
            }
            // Edges sharing one x value can make the interpolation 0/0; the offset then falls back
            // to 0, so PeakValue equals PeakY.
            if (double.IsNaN(offsetY))
            {
                offsetY = 0;
            }

            // Runs last, once the indices and offset are set, and writes the derivative maxima
            // straight into the fields.
            PeakExtrema.FindPeakExtrema(Curve, this, out maxDerivativePos, out maxDerivativeNeg);
        }

        /// <summary>
        /// Returns a JsonBag object as it would be serialized as JSON.
        /// </summary>
        public JsonBag ToJsonBag
        {
            get
            {
                // Stores the edges as coordinates rather than the resolved indices, together with
                // the peak index and area flag, the same values the first public constructor
                // takes.
                var jsonbag = new JsonBag
                {
                    [JsonFields.peaktype.ToString()] = (int)PeakType,
                    [JsonFields.leftx.ToString()] = leftEdgeX,
                    [JsonFields.lefty.ToString()] = leftEdgeY,
                    [JsonFields.rightx.ToString()] = rightEdgeX,
                    [JsonFields.righty.ToString()] = rightEdgeY,
                    [JsonFields.peak.ToString()] = peakIndex,
                    [JsonFields.hasarea.ToString()] = hasArea
                };

                // Analyte name, notes and timestamp are written only when present, so readers must
                // treat these keys as optional.
                if (!string.IsNullOrEmpty(AnalyteName))
                {
                    jsonbag[JsonFields.AnalyteName.ToString()] = AnalyteName;
                }

                if (!string.IsNullOrEmpty(Notes))
                {
                    jsonbag[JsonFields.notes.ToString()] = Notes;
                }

                if (DateTime != null)
                {
                    jsonbag[JsonFields.datetime.ToString()] = DateTime;
                }

                return jsonbag;
            }
        }
    }
}
