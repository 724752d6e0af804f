using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using System;

namespace CalnoRen.Analysis
{
    /// <summary>
    /// Information about peaks found using the automatic method.
    /// </summary>
    public class AutoPeak : Peak
    {
        private string analyteName;
        private readonly int index_left;
        private readonly int index_peak;
        private readonly int index_right;
        private readonly double area;
        public readonly EnumDirection Direction;
        private readonly double width;
        private readonly double offset;
        private string notes;
        private readonly double maxDerivativeNeg;
        private readonly double maxDerivativePos;
        /// <summary>
        /// X and Y properties read this curve on every call, but area, width, offset and the
        /// derivative extremes are fixed at construction. If the curve data changes later, the two
        /// sets disagree.
        /// </summary>
        private readonly Curve curve;
        private DateTime? dateTime;

        private AutoPeak()
        {
            // Both public constructors chain here, so every peak gets a UTC creation time unless
            // SetDateTime replaces it.
            dateTime = System.DateTime.UtcNow;
        }

        /// <summary>
        /// New <see cref="AutoPeak"/>
        /// </summary>
        /// <param name="curve">The curve on which the peak resides</param>
        /// <param name="left">idx of the left limit</param>
        /// <param name="peak">idx of the peak</param>
        /// <param name="right">idx of the right limit</param>
        /// <param name="isign">1 to search for peaks with positive value, -1 to search for peaks with negative value</param>
        public AutoPeak(Curve curve, int left, int peak, int right, EnumDirection isign) : this()
        {
            index_left = left;
            index_right = right;
            index_peak = peak;
            this.curve = curve;
            this.Direction = isign;

            double currentvalue;
            double maximumvalue = float.MinValue;

            // The walk goes from left toward right whichever index is larger.
            int direction = Math.Sign(right - left);

            area = 0;

            // The baseline is recomputed for each point because OffsetY reads this field. With
            // LeftY=2, RightY=4, left=10, right=20 and i=15, offset is 3.
            for (int i = left; PeakList.IsBeforeEnd(i, right, direction); i += direction)
            {
                //calculate the offset, which is a line interpolation
                offset = LeftY + (RightY - LeftY) * (i - left) / (double)(right - left);

                //Get the value of the current point
                currentvalue = curve.GetYValue(i) - OffsetY;

                // Area is a signed sum, so a peak below the baseline gives a negative area.
                area += currentvalue;

                // Multiplying by the direction flips the search, finding the lowest point for
                // negative peaks. Because of >=, ties move the peak to the later point in walk
                // order.
                if (currentvalue * (int)isign >= maximumvalue)
                {
                    maximumvalue = (int)isign * currentvalue;
                    index_peak = i;
                }
            }

            // This turns the sample sum into an area by multiplying by the mean X step. A sum of
            // 50 with X from 0.1 to 0.3 over 20 steps gives 50 × 0.01 = 0.5.
            area = area * (curve.GetXValue(right) - curve.GetXValue(left)) / (right - left);

            // The loop leaves offset at the last visited point. It must be reset to the baseline
            // at the found peak before PeakValue is used or this peak is passed to the width and
            // extrema calls below.
            offset = LeftY + (RightY - LeftY) * (index_peak - (double)left) / (double)(right - left);

            (int hl, int hr) = this.GetFullWidthHalfMaximumIndices();

            //calculate the width
            width = Math.Abs(curve.GetXValue(hl) - curve.GetXValue(hr));

            PeakExtrema.FindPeakExtrema(curve, this, out maxDerivativePos, out maxDerivativeNeg);
        }

        /// <summary>
        /// Create new peak from index (no corrections performed)
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="index"></param>
        /// <param name="notes"></param>
        public AutoPeak(Curve curve, int index, string notes) : this()
        {
            // With all three indices equal and offset 0, PeakValue is the raw Y value.
            index_left = index;
            index_right = index;
            index_peak = index;
            this.curve = curve;
            this.Direction = EnumDirection.Ascending;

            offset = 0;

            // NaN marks values that were not computed. MaximumOfDerivativeSum is then NaN too.
            area = width = maxDerivativeNeg = maxDerivativePos = double.NaN;

            Notes = notes;
        }

        /// <summary>
        /// The curve on which the peak resides
        /// </summary>
        public Curve Curve
        {
            get { return curve; }
        }

        public PeakType PeakType { get { return PeakType.AutoPeak; } }

        /// <summary>
        /// The name of the RedOx species in solution
        /// </summary>
        public string AnalyteName
        {
            get { return analyteName; }
            set { analyteName = value; }
        }

        /// <summary>
        /// Onset X value of this peak
        /// </summary>
        public double LeftX
        {
            get { return curve.GetXValue(LeftIndex); }
        }

        /// <summary>
        /// Onset Y value of this peak
        /// </summary>
        public double LeftY
        {
            get { return curve.GetYValue(LeftIndex); }
        }

        /// <summary>
        /// X value of the peak
        /// </summary>
        public double PeakX
        {
            get { return curve.GetXValue(PeakIndex); }
        }

        /// <summary>
        /// Y value of the peak
        /// </summary>
        public double PeakY
        {
            get { return curve.GetYValue(PeakIndex); }
        }

        /// <summary>
        /// Height of the peak from the line between <see cref="LeftX"/> and <see cref="RightX"/>
        /// </summary>
        public double PeakValue
        {
            get { return PeakY - OffsetY; }
        }

        /// <summary>
        /// The index of the onset point
        /// </summary>
        public int LeftIndex
        {
            get { return index_left; }
        }

        /// <summary>
        /// The index of the peak point
        /// </summary>
        public int PeakIndex
        {
            get { return index_peak; }
        }

        /// <summary>
        /// the index of the endset point
        /// </summary>
        public int RightIndex
        {
            get { return index_right; }
        }

        /// <summary>
        /// The X value of the endset point
        /// </summary>
        public double RightX
        {
            get { return curve.GetXValue(RightIndex); }
        }

        /// <summary>
        /// The Y value of the endset point
        /// </summary>
        public double RightY
        {
            get { return curve.GetYValue(RightIndex); }
        }

        /// <summary>
        /// Integrated area under the peak above or below the line between onset and endset
        /// </summary>
        public double Area
        {
            get { return area; }
        }

        /// <summary>
        /// The width of the peak at the FWHM point.
        /// </summary>
        public double Width
        {
            get { return width; }
        }

        /// <summary>
        /// Y value offset to subtract from the Y value of the peak. Offset is a line from onsetpoint to endpoint.
        /// </summary>
        public double OffsetY
        {
            get { return offset; }
        }

        /// <summary>
        /// Notes for the peak, TSV format is not supported
        /// </summary>
        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        /// <summary>
        /// The the sum of the absolute value of the maximum of the negative and positive derivative
        /// </summary>
        public double MaximumOfDerivativeSum
        {
            // Magnitudes are added, so the result does not depend on the derivative signs.
            get { return Math.Abs(maxDerivativePos) + Math.Abs(maxDerivativeNeg); }
        }

        /// <summary>
        /// The maximum value of the derivative to the positive
        /// </summary>
        public double MaximumOfDerivativePos
        {
            get { return maxDerivativePos; }
        }

        /// <summary>
        /// The minimum value of the derived maxima to the negative
        /// </summary>
        public double MaximumOfDerivativeNeg
        {
            get { return maxDerivativeNeg; }
        }

        /// <summary>
        /// Gets the label for plotting.
        /// </summary>
        /// <returns></returns>
        public string Label
        {
            get
            {
                return curve.YUnit.Format(PeakValue);
            }
        }

        public DateTime? DateTime => dateTime;

        /// <summary>
        /// Passing null clears the timestamp, and ToJsonBag then omits the datetime field.
        /// </summary>
        internal void SetDateTime(DateTime? timestamp) => dateTime = timestamp;

        /// <summary>
        /// Returns json bag with all information about the peak
        /// </summary>
        public JsonBag ToJsonBag
        {
            get
            {
                // Only type, indices and direction are written. Area, width, offset and the
                // derivative extremes are not. The peak index is the refined one found by the
                // search, not the one passed in.
                JsonBag bag = new JsonBag
                {
                    {PeakList.JsonFields.peaktype.ToString(), (int) PeakType},
                    {PeakList.JsonFields.left.ToString(), index_left},
                    {PeakList.JsonFields.right.ToString(), index_right},
                    {PeakList.JsonFields.peak.ToString(), index_peak},
                    {PeakList.JsonFields.isign.ToString(), (int) Direction}
                };

                // Optional fields are left out when empty, so a reader must treat a missing key as
                // absent.
                if (!string.IsNullOrEmpty(AnalyteName)) bag.Add(PeakList.JsonFields.AnalyteName.ToString(), AnalyteName);
                if (!string.IsNullOrEmpty(Notes)) bag.Add(PeakList.JsonFields.notes.ToString(), Notes);
                if (DateTime != null) bag.Add(PeakList.JsonFields.datetime.ToString(), DateTime);

                return bag;
            }
        }
    }
}
