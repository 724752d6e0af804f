using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using CalnoRen.Plottables;
using CalnoRen.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CalnoRen.Calculations
{
    /// <summary>
    /// Contains mathematical and statistical functionality for analyzing instrument measurement data.
    /// </summary>
    public static class MathFunctions
    {
        /// <summary>
        /// Determines the mathematical operator used in the calculation:
        /// <list type="bullet">
        /// <item><description><see cref="enumOperator.Add"/></description></item>
        /// <item><description><see cref="enumOperator.Subtract"/></description></item>
        /// </list>
        /// </summary>
        public enum enumOperator
        {
            Add = 0,
            Subtract = 1
        }


        #region AddSubtract
        /// <summary>
        /// Performs array addition or subtraction.
        /// </summary>
        /// <param name="dataA">The first double array.</param>
        /// <param name="dataB">The second double array.</param>
        /// <param name="Operator"><see cref="enumOperator"/></param>
        /// <returns>The double array result.</returns>
        public static double[] AddSubtractDataArrays(double[] dataA, double[] dataB, enumOperator Operator)
        {
            // count is the shorter of the two lengths.
            return AddSubtractDataArrays(dataA, dataB, Operator, 0, 0, (dataA.Length > dataB.Length) ? dataB.Length : dataA.Length);
        }

        /// <summary>
        /// Performs DataArray addition or subtraction.
        /// </summary>
        /// <param name="dataA">The first <see cref="DataArray"/>.</param>
        /// <param name="dataB">The second <see cref="DataArray"/>.</param>
        /// <param name="Operator"><see cref="enumOperator"/></param>
        /// <returns>A new <see cref="DataArray"/>.</returns>
        public static DataArray AddSubtractDataArrays(DataArray dataA, DataArray dataB, enumOperator Operator)
        {
            //return null when dataA or dataB is null or if there are not enough data points.
            if (dataA == null || dataB == null || dataA.Count < 4 || dataB.Count < 4) return null;

            // The result takes its description, unit and type from dataA. Fewer than 4 points in
            // either input returns null.
            DataArray res = new DataArray(dataA.Description, dataA.Unit, dataA.ArrayType);
            res.AddRange(AddSubtractDataArrays(dataA.GetValues(), dataB.GetValues(), Operator));
            return res;
        }

        /// <summary>
        /// Performs data array addition or subtraction, starting and ending at certain indices.
        /// </summary>
        /// <param name="dataA">The first double array.</param>
        /// <param name="dataB">The second double array.</param>
        /// <param name="Operator"><see cref="enumOperator"/></param>
        /// <param name="iAStart">The start index of the first array.</param>
        /// <param name="iBStart">The start index of the second array.</param>
        /// <param name="count">The number of points to use in the actual calculation.</param>
        /// <returns></returns>
        public static double[] AddSubtractDataArrays(double[] dataA, double[] dataB, enumOperator Operator, int iAStart, int iBStart, int count)
        {
            //return null when dataA or dataB is null or if there are not enough data points.
            if (dataA == null || dataB == null || dataA.Length < 4 || dataB.Length < 4) return null;

            double[] res = new double[count];

            int j = iBStart;
            switch (Operator)
            {
                case enumOperator.Add:
                    for (int i = iAStart; i < count; i++, j++)
                    {
                        res[i] = dataA[i] + dataB[j];
                    }
                    break;
                case enumOperator.Subtract:
                    for (int i = iAStart; i < count; i++, j++)
                    {
                        res[i] = dataA[i] - dataB[j];
                    }
                    break;
            }

            return res;
        }

        /// <summary>
        /// Performs curve addition or subtraction.
        /// </summary>
        /// <param name="curveA">The first <see cref="Curve"/>.</param>
        /// <param name="curveB">The second <see cref="Curve"/>.</param>
        /// <param name="Operator"><see cref="enumOperator"/></param>
        /// <returns>A new <see cref="Curve"/>.</returns>
        public static Curve AddSubtractCurves(Curve curveA, Curve curveB, enumOperator Operator)
        {
            // The range ends at the last index both curves share.
            return AddSubtractCurves(curveA, curveB, Operator, 0, Math.Min(curveA.NPoints, curveB.NPoints) - 1);
        }

        /// <summary>
        /// Performs curve addition or subtraction.
        /// </summary>
        /// <param name="curveA">The first <see cref="Curve"/>.</param>
        /// <param name="curveB">The second <see cref="Curve"/>.</param>
        /// <param name="Operator"><see cref="enumOperator"/></param>
        /// <param name="iStart">The starting index for the calculation.</param>
        /// <param name="iEnd">The ending index for the calculation.</param>
        /// <returns>A new <see cref="Curve"/>.</returns>
        public static Curve AddSubtractCurves(Curve curveA, Curve curveB, enumOperator Operator, int iStart, int iEnd)
        {
            //return null when curveA or curveB is null or if there are not enough data points.
            if (curveA == null || curveB == null || curveA.NPoints < 4 || curveB.NPoints < 4) return null;

            // check start and end index
            int start = Math.Max(0, iStart);
            // Both indices are clamped to [0, shorter NPoints - 1].
            start = Math.Min(Math.Min(curveA.NPoints, curveB.NPoints) - 1, start);
            int end = Math.Max(0, iEnd);
            end = Math.Min(Math.Min(curveA.NPoints, curveB.NPoints) - 1, end);

            //perform calculation starting and ending at provided idices.
            if (iStart == start && iEnd == end && curveA.GetXValue(start) == curveB.GetXValue(start) && curveA.GetXValue(end) == curveB.GetXValue(end))
            {
                // Indices were already in range and both curves share x at both ends, so points
                // are combined by index. curveB is read at the same index as curveA. Points
                // outside the range keep curveA's y values.
                return AddSubtractCurvesInternal(curveA, curveB, Operator, iStart, iEnd);
            }

            //calculation range (with iStart <= iEnd).

            int calcRangeStart = 0;
            int calcRangeEnd = 0;
            double offset;
            //swap iStart and iEnd if start>end

            if (iStart > iEnd)
            {
                int temp = iEnd;
                iEnd = iStart;
                iStart = temp;
            }

            // For curves with several sweep directions, only the segment between the vertices that
            // holds the range is computed.
            if (iEnd != curveA.NPoints && curveA.HasMultipleDirections) // cycle voltametry
            {
                int[] vertexIndices = curveA.GetVertexIndicesForCV();


                if (iStart < vertexIndices[0] && calcRangeEnd < vertexIndices[0])
                {
                    calcRangeStart = 0;
                    calcRangeEnd = vertexIndices[0];
                }
                else
                    if ((iStart > vertexIndices[0] && iStart < vertexIndices[1]) && (iEnd > vertexIndices[0] && iEnd < vertexIndices[1]))
                    {
                        calcRangeStart = vertexIndices[0];
                        calcRangeEnd = vertexIndices[1];
                    }
                    else
                        if (iStart > vertexIndices[1] && vertexIndices[1] != curveA.NPoints)
                        {
                            calcRangeStart = vertexIndices[1];
                            calcRangeEnd = curveA.NPoints;
                        }
            }
            else
            {
                calcRangeStart = 0;
                calcRangeEnd = curveA.NPoints;
            }

            // calculate offset b-a
            offset = curveA.GetYValue(iStart) - curveB.GetYValue(curveB.FindNearestX(curveA.GetXValue(iStart)));
            double temp2 = curveA.GetYValue(iEnd - 1);
            temp2 = curveB.GetYValue(curveB.FindNearestX(curveA.GetXValue(iEnd - 1)));

            DataArray xvals = new DataArray(string.Empty, curveA.XUnit, curveA.XAxisDataArray.ArrayType);
            DataArray yvals = new DataArray(string.Empty, curveA.YUnit, curveA.XAxisDataArray.ArrayType);
            xvals.AddRange(curveA.GetXValues());

            Curve newCurve = new Curve(xvals, yvals, Resources.Calculations_AddSubtractCurves_CalculatedPeak_Curve, true);
            for (int i = calcRangeStart; i < calcRangeEnd; i++)
            {
                // B's partner is the nearest (x, y) point rather than the same index, so curves
                // with different sampling can be combined.
                int idxB = curveB.FindNearest(curveA.GetXValue(i), curveA.GetYValue(i));
                switch (Operator)
                {
                    case enumOperator.Add:
                        yvals.Add(new GenericValue(curveA.GetYValue(i) + curveB.GetYValue(idxB)));
                        break;
                    case enumOperator.Subtract:
                        // Subtraction applies only within [iStart, iEnd]; addition covers the
                        // whole segment.
                        if (i >= iStart && i <= iEnd) // within range
                        {
                            yvals.Add(new GenericValue(curveA.GetYValue(i) - curveB.GetYValue(idxB)));
                        }
                        else
                            if (i < iStart) // before range
                            {
                                yvals.Add(new GenericValue(offset));
                            }
                            else // after range
                            {
                                // After the range, the last computed value is repeated.
                                if (i > iEnd)
                                    yvals.Add(yvals[yvals.Count - 1]);
                            }
                        break;
                }
            }
            newCurve.Finish(true);
            return newCurve;
        }

        /// <summary>
        /// Performs curve addition or subtraction in a highly efficient manner.
        /// </summary>
        /// <param name="curveA">The first <see cref="Curve"/>.</param>
        /// <param name="curveB">The second <see cref="Curve"/>.</param>
        /// <param name="Operator"><see cref="enumOperator"/></param>
        /// <param name="iStart">The starting index for the calculation.</param>
        /// <param name="iEnd">The ending index for the calculation.</param>
        /// <returns>A new <see cref="Curve"/>.</returns>
        private static Curve AddSubtractCurvesInternal(Curve curveA, Curve curveB, enumOperator Operator, int iStart, int iEnd)
        {
            DataArray xvals = new DataArray(string.Empty, curveA.XUnit, curveA.XAxisDataArray.ArrayType);
            DataArray yvals = new DataArray(string.Empty, curveA.YUnit, curveA.XAxisDataArray.ArrayType);
            xvals.AddRange(curveA.GetXValues());
            yvals.AddRange(curveA.GetYValues(false));
            Curve newCurve = new Curve(xvals, yvals, Resources.Calculations_AddSubtractCurves_CalculatedPeak_Curve, true);

            switch (Operator)
            {
                case enumOperator.Add:
                    for (int i = iStart; i <= iEnd; i++)
                        yvals[i].Value += curveB.GetYValue(i);
                    break;
                case enumOperator.Subtract:
                    for (int i = iStart; i <= iEnd; i++)
                        yvals[i].Value -= curveB.GetYValue(i);
                    break;
            }                                    

            newCurve.Finish(true);
            return newCurve;
        }

        /// <summary>
        /// Performs array multiplication.
        /// </summary>
        /// <param name="array">A double array.</param>
        /// <param name="factor">A factor.</param>
        /// <returns>A double array.</returns>
        public static double[] MultiplyDataArray(double[] array, float factor)
        {
            double[] temp = new double[array.Length];

            for (int i = 0; i < array.Length; i++)
            {
                // The float factor is widened to double before multiplying.
                temp[i] = array[i] * factor;
            }

            return temp;
        }
        #endregion

        /// <summary>
        /// Appends the provided curve to the primary curve.
        /// </summary>
        /// <param name="curveA">The first <see cref="Curve"/>.</param>
        /// <param name="curveB">The second <see cref="Curve"/>.</param>
        /// <returns>A new <see cref="Curve"/>.</returns>
        public static Curve AppendCurves(Curve curveA, Curve curveB)
        {
            //clone the curve so that (at least) the class passing the curve maintains control over, and integrity of it's own curve.
            Curve res = new Curve(curveA.XAxisDataArray.Clone(true), curveA.YAxisDataArray.Clone(true), curveA.Title + Resources.AppendCurves_append + curveB.Title, true);
            // curveB's points follow curveA's. Both inputs are cloned, so the result shares no
            // arrays with them.
            res.XAxisDataArray.AddRange(curveB.XAxisDataArray.Clone(true));
            res.YAxisDataArray.AddRange(curveB.YAxisDataArray.Clone(true));
            return res;
        }

        /// <summary>
        /// Performs a discrete Fourier transform.
        /// </summary>
        /// <param name="sine">The fitted <see cref="SineCurve"/>.</param>
        /// <param name="re">Output parameter. The size of the real component of the signal.</param>
        /// <param name="im">Output parameter. The size of the imaginary component of the signal.</param>
        public static void DFT(SineCurve sine, out double re, out double im)
        {
            // The curve is taken to hold exactly one period sampled at N evenly spaced points; the
            // 2/N scaling turns the sums into amplitudes. For y_i = A*sin(2πi/N) the result is re
            // = A and im = 0.
            double N = sine.NPoints;

            re = 0.0;
            im = 0.0;

            // Fourier trafo (does the whole thing in one integral)
            double sampleAngle = 2.0 * Math.PI / N; // one period divided by the number of points the current is evaluated at
            for (int i = 0; i < N; i++)
            {
                // Sum over the array multiplied by the angle.
                double arg = i * sampleAngle;
                double sinMersenne = Math.Sin(arg) * sine.GetYValue(i);
                double cosMersenne = Math.Cos(arg) * sine.GetYValue(i);
                // re collects the sine component and im the cosine component.
                re += sinMersenne;
                im += cosMersenne;
            }

            re = 2.0 * re / N;
            im = 2.0 * im / N;
        }

        /// <summary>
        /// Calculates the root mean square of the given signal.
        /// </summary>
        /// <param name="sine"><see cref="SineCurve"/></param>
        /// <param name="acRMS">Output parameter. The root mean square of the signal.</param>
        public static void GetACRMS(SineCurve sine, out double acRMS)
        {
            double N = sine.NPoints;
            double Ymean = sine.Ymean;

            acRMS = 0.0;
            for (int i = 0; i < N; i++)
            {
                // This is the population RMS about the mean, dividing by N. A whole period of a
                // sine with amplitude A gives about 0.707*A.
                acRMS = acRMS + Math.Pow(sine.GetYValue(i) - Ymean, 2);
            }

            acRMS = Math.Sqrt(acRMS / N);
        }

        /// <summary>
        /// Performs complex number division
        /// </summary>
        /// <param name="a">Numerator's real component.</param>
        /// <param name="b">Numerator's imaginary component.</param>
        /// <param name="c">Denominator's real component.</param>
        /// <param name="d">Denominator's imaginary component.</param>
        /// <param name="re">Output parameter. Quotient's real component.</param>
        /// <param name="im">Output parameter. Quotient's imaginary component.</param>
        public static void DivComplex(double a, double b, double c, double d, out double re, out double im)
        {
            // Multiplies numerator and denominator by the conjugate of c + id. (1+2i)/(3+4i) gives
            // 11/25 = 0.44 and 2/25 = 0.08. A zero denominator yields NaN or infinity rather than
            // an exception.
            re = (a * c + b * d) / (c * c + d * d);
            im = (b * c - a * d) / (c * c + d * d);
        }

        /// <summary>
        /// Calculates the mean Y value from a provided curve.
        /// </summary>
        /// <param name="c"><see cref="Curve"/></param>
        /// <returns>Mean y value.</returns>
        public static double FindMeanY(Curve c)
        {
            double sum = 0.0;
            for (int i = 0; i < c.NPoints; i++)
            {
                sum += c.GetYValue(i);
            }

            // An empty curve gives 0/0, which is NaN.
            return sum / c.NPoints;
        }

        /// <summary>
        /// Calculates point-average derivative based on a double array.
        /// </summary>
        /// <param name="dir">Indicates the direction of the measuring point (only for pulse techniques).</param>
        /// <param name="y">Input double array (all Y values).</param>
        /// <param name="startIndex">Index of the first value in method parameters.</param>
        /// <param name="endIndex">Index of the last value.</param>
        /// <param name="averagePoints">Window size, number of points to use on each side for symmetrical difference.</param>
        /// <returns></returns>
        public static double[] CalculateDerivative(EnumDirection dir, double[] y, int startIndex, int endIndex, int averagePoints)
        {
            double[] tmpy = new double[endIndex];
            double normaiser;

            // Only indices with averagePoints neighbours on both sides inside [startIndex,
            // endIndex) are computed. startIndex must be at least 0 and endIndex at most y.Length.
            int newStartIndex = startIndex + averagePoints;
            int newEndIndex = endIndex - averagePoints;

            normaiser = 0;

            for (int j = 1; j <= averagePoints; j++)
            {
                // The denominator 2*Σj^2 makes the weighted symmetric difference equal to the
                // least-squares slope over 2k+1 equally spaced points. The slope is per index
                // step, since x spacing is not used. For averagePoints 2 the denominator is 10 and
                // the slope is (y[i+1]-y[i-1] + 2*(y[i+2]-y[i-2]))/10; for y = i this gives 1.
                normaiser += j * j * 2;
            }
            // The denominator is scaled by dir's integer value, which must be nonzero.
            normaiser *= (int)dir;

            for (int i = newStartIndex; i < newEndIndex; i++)
            {
                tmpy[i] = 0;
                for (int j = 1; Math.Abs(j) <= averagePoints; j++)
                {
                    tmpy[i] += (j * (y[i + j] - y[i - j]));
                }
                tmpy[i] /= normaiser;
            }

            // The leading edge, which has no full window, repeats the first computed slope.
            for (int i = 0; i <= newStartIndex; i++)
            {
                tmpy[i] = tmpy[newStartIndex];
            }

            // The trailing edge repeats the last computed slope.
            for (int i = newEndIndex; i < endIndex; i++)
            {
                tmpy[i] = tmpy[newEndIndex - 1];
            }

            return tmpy;
        }

        #region EIS Functions
        //        ' Frequency-dependent Impedandce - Impedance in circuit
        //' Tools for Electrochemistry - Diefenderfer, ISBN 0 03 055963 7
        //' freq0 = 1 / (2*PI*RC), i.e. equal to -3dB frequency

        /// <summary>
        /// calculates the cutoff frequency of an RC low pass filter
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="phaseshift"></param>
        /// <returns></returns>
        public static double RCLowPassFreq0(double frequency, double phaseshift)
        {
            //Calculates the 0 Frequency of an RC filter 

            //please note: freq0 <> 0
            //             no reason to call this function if freq = 0

            return frequency / Math.Tan(phaseshift / 360 * 2 * Math.PI);
        }

        /// <summary>
        /// calculates the cutoff frequency of an RC high pass filter
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="phaseshift"></param>
        /// <returns></returns>
        public static double RCHighPassFreq0(double frequency, double phaseshift)
        {
            //Calculates the 0 Frequency of an RC filter 

            return Math.Tan(phaseshift / 360 * 2 * Math.PI) * frequency;

        }

        /// <summary>
        /// Calculates the scan frequency at which the RC Low Pass filter shows the provided impedance value.
        /// </summary>
        /// <param name="frequency">Scan frequency.</param>
        /// <param name="freq0">RC low pass filter frequency.</param>
        /// <param name="phaseshift">Phaseshift caused by the RC filter.</param>
        /// <param name="Zfactor">Impedance value caused by the RC filter.</param>
        public static void RCLowPass(double frequency, double freq0, out double phaseshift, out double Zfactor)
        {
            // Phase is in degrees, and phase = atan(f/f0) is the inverse of RCLowPassFreq0. At f =
            // f0 the phase is 45° and Zfactor is √2 ≈ 1.414, the -3 dB point.
            phaseshift = Math.Atan(frequency / freq0) * 360 / 2 / Math.PI;
            Zfactor = Math.Sqrt(1 + frequency * frequency / freq0 / freq0);

        }

        /// <summary>
        /// Calculates the scan frequency at which the RC High Pass filter shows the provided impedance value.
        /// </summary>
        /// <param name="frequency">Scan frequency.</param>
        /// <param name="freq0">RC high pass filter frequency.</param>
        /// <param name="phaseshift">Phaseshift caused by the RC filter.</param>
        /// <param name="Zfactor">Impedance value caused by the RC filter.</param>
        public static void RCHighPass(double frequency, double freq0, out double phaseshift, out double Zfactor)
        {
            // At f = f0 the phase is 45° and Zfactor is 1/√2 ≈ 0.707. A frequency of 0 divides by
            // zero.
            phaseshift = Math.Atan(freq0 / frequency) * 360 / 2 / Math.PI;
            Zfactor = 1 / Math.Sqrt(1 + freq0 * freq0 / frequency / frequency);
        }
        #endregion

        #region Plot smoothing
        /// <summary>
        /// calculates average values for a data array. Did not work well for data with rapid variations.
        /// </summary>
        /// <param name="y"></param>
        /// <param name="windowSize"></param>
        /// <returns></returns>
        public static double[] MovingAverage(int[] y, int windowSize)
        {
            int ylen = y.Length;

            double[] yd = new double[ylen];

            for (int i = 0; i < ylen; i++)
                yd[i] = y[i];

            return MovingAverage(yd, windowSize);
        }

        /// <summary>
        /// calculates average values for a data array. Did not work well for data with rapid variations.
        /// </summary>
        /// <param name="y"></param>
        /// <param name="windowSize"></param>
        /// <returns></returns>
        public static double[] MovingAverage(double[] y, int windowSize)
        {
            // A window of 0, or one wider than half the data, returns the input array itself
            // rather than a copy.
            if (windowSize == 0) return y;

            if (windowSize * 2 > y.Length) return y;

            int ylen = y.Length;

            double[] yd = new double[ylen];

            double sum;
            int n;


            // Each point is averaged with up to windowSize points on each side. Near the edges the
            // window is cut short, not padded, so n shrinks. With windowSize 2, i = 0 averages
            // y[0], y[1] and y[2].
            for (int i = 0; i < ylen; i++)
            {
                sum = y[i];
                n = 1;

                if (i < windowSize)
                {
                    if (i > 0)
                        for (int j = 0; j < i; j++)
                        {
                            n++;
                            sum += y[j];
                        }
                }
                else
                    for (int j = (i - windowSize); j < i; j++)
                    {
                        n++;
                        sum += y[j];
                    }

                // y.Length-1-i is the number of points available to the right.
                if (y.Length - 1 - i < windowSize)
                {
                    if (i < y.Length - 1)
                        for (int j = y.Length - 1; j > i; j--)
                        {
                            n++;
                            sum += y[j];
                        }
                }
                else
                    for (int j = i + windowSize; j > i; j--)
                    {
                        n++;
                        sum += y[j];
                    }

                yd[i] = sum / n;
            }

            return yd;
        }


        // Savitzky-Golay smoothing filter constants

        /// <summary>
        /// Sav-Gol coefficients for smooth level 2
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static double[] savGolLevel2 = new[] { -3, 12, 17, 12, -3 }.Select(t => t / 35.0).ToArray();
        /// <summary>
        /// Sav-Gol coefficients for smooth level 4
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static double[] savGolLevel4 = new[] { -21, 14, 39, 54, 59, 54, 39, 14, -21 }.Select(t => t / 231.0).ToArray();
        /// <summary>
        /// Sav-Gol coefficients for smooth level 7
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static double[] savGolLevel7 = new[] { -78, -13, 42, 87, 122, 147, 162, 167, 162, 147, 122, 87, 42, -13, -78 }.Select(t => t / 1105.0).ToArray();
        /// <summary>
        /// Sav-Gol coefficients for smooth level 11
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static double[] savGolLevel11 = new[] { -42, -21, -2, 15, 30, 43, 54, 63, 70, 75, 78, 79, 78, 75, 70, 63, 54, 43, 30, 15, -2, -21, -42 }.Select(t => t / 805.0).ToArray();

        /// <summary>
        /// Processes the Savitzky-Golay smoothing filter.
        /// </summary>
        /// <param name="smoothLevel">The smoothing level.</param>
        /// <param name="yvalues">The y-values to apply the smoothing filter to.</param>
        /// <param name="oldFormat">Whether to use the new or old numbering system.</param>
        public static void SavitzkyGolay(int smoothLevel, ref double[] yvalues, bool oldFormat = false)
        {

            int i;

            if (smoothLevel == -1) return;

            int xsize = yvalues.Length;

            //return if there are fewer than 8 data points.
            if (xsize < 8) return;


            //start Savitzky-Golay filtering
            //this part runs for every smoothing level

            //corrects glitch points before moving to the classical Savgol filtering start at element three

            //variable inititalization

            double a1;
            double a2;
            double d1;
            double d2;

            // Glitch pass before smoothing. A point is replaced by the mean of the two
            // neighbour-pair averages when it lies on the same side of both averages and 2*y - a1
            // - a2 exceeds three times the spread within the pairs. For neighbours 1, 1 | 5 | 1, 1
            // the spread is 0, so 5 becomes 1. The pass runs left to right in place, so a
            // corrected point feeds the tests of the next two points. Smooth level 0 returns only
            // after this pass; level -1 and inputs with fewer than 8 points skip it.
            for (i = 2; i < xsize - 2; i++)
            {
                a1 = (yvalues[i - 2] + yvalues[i - 1]) / 2;
                a2 = (yvalues[i + 1] + yvalues[i + 2]) / 2;
                d1 = Math.Abs(yvalues[i - 2] - yvalues[i - 1]);
                d2 = Math.Abs(yvalues[i + 1] - yvalues[i + 2]);
                if ((Math.Sign(yvalues[i] - a1) == Math.Sign(yvalues[i] - a2)))
                {
                    if ((Math.Abs(2 * yvalues[i] - a1 - a2) > 3.0 * (d1 + d2)))
                    {
                        yvalues[i] = (a1 + a2) / 2;
                    }
                }
            }


            // SMOOTHING AND FILTERING:
            // The_L/SGFSN command performs a Savitzky-Golay algorithm.
            // When the parameter SN is set to a value between 1 and 4 then standard 
            // convolution sets are used.

            //standard convolution sets

            if (oldFormat)
            {
                // Old-format levels 1 to 4 map to window half-widths 2, 4, 7 and 11. Any other
                // value is used as given.
                switch (smoothLevel)
                {
                    case 1:
                        smoothLevel = 2;
                        break;
                    case 2:
                        smoothLevel = 4;
                        break;
                    case 3:
                        smoothLevel = 7;
                        break;
                    case 4:
                        smoothLevel = 11;
                        break;
                }
            }

            int m = smoothLevel;

            //******************Start filter processing loop**************
            //* outer loop for each data value                           *
            //* inner loop for Savitzky-Golay convolution                *

            int points;

            double[] savGolConvolut;

            // points is the window length: 5, 9, 15 and 23 for the four stored tables.
            points = 2 * smoothLevel + 1;
            switch (smoothLevel)
            {
                case 0:
                    return;
                case 2:
                    // Each stored table's numerators sum to its divisor (-3+12+17+12-3 = 35). The
                    // weights therefore sum to 1, and a constant signal passes unchanged.
                    savGolConvolut = savGolLevel2;
                    break;
                case 4:
                    savGolConvolut = savGolLevel4;
                    break;
                case 7:
                    savGolConvolut = savGolLevel7;
                    break;
                case 11:
                    savGolConvolut = savGolLevel11;
                    // at least 12 data points must be available
                    if (xsize < 12) return;

                    break;
                default:
                    // Levels without a stored table get their weights computed by CalculateSavGolConvolution for a window
                    // of 2m+1 points.
                    savGolConvolut = CalculateSavGolConvolution(m);
                    break;
            }


            if (m > xsize)
                return;

            double yval;

            // More than 2m+1 points are required. This keeps every mirrored index inside the
            // array: at most m on the left and at least xsize-1-m on the right.
            if (xsize <= (m * 2 + 1))
            //force loop termination
                return;

            for (i = 0; i < xsize; i++)
            {
                yval = 0;
                int[] l = new int[points];
                int[] pvCheckLeft = new int[points];
                int indCvt;
                for (indCvt = 0; indCvt < points; indCvt++)
                {
                    //values of points on the left
                    int index = i + indCvt - m;
                    if (index < 0)
                    {
                        // Before the start, the index is mirrored about 0. Smooth then uses 2*a[0]
                        // - a[-index], a point reflection that continues the local slope instead
                        // of flattening it. For index -2 the value used is 2*a[0] - a[2].
                        l[indCvt] = -index; // put a mirrored index
                        pvCheckLeft[indCvt] = -1; //pointer left
                    }
                    else if (index >= xsize)
                    {
                        // Past the end, the index is mirrored about xsize-1. For xsize = 10 and
                        // index 11 this gives 7, and Smooth uses 2*a[9] - a[7].
                        l[indCvt] = xsize + (xsize - 2 - index);
                        pvCheckLeft[indCvt] = 1; //pointer right
                    }
                    else
                    {
                        l[indCvt] = index;
                        pvCheckLeft[indCvt] = 0; // pointer to center, no mirroring required
                    }
                }


                // The centre weight sits at index m of the symmetric coefficient array. The loop
                // then adds each pair of points at distance m - indCvt, both multiplied by their
                // shared weight.
                yval = savGolConvolut[m] * yvalues[i];
                for (indCvt = 0; indCvt < m; indCvt++)
                    yval += Smooth(yvalues, i, m, m - indCvt, savGolConvolut[indCvt], l, pvCheckLeft);

                // The result is written back at once. For later points, the left-hand neighbours
                // and a[0] are therefore read as already smoothed values.
                yvalues[i] = yval;

            }
        }

        /// <summary>
        /// Calculates point i's contribution to the smoothing function.
        /// </summary>
        /// <param name="a">Array of values to perform smoothing calculation on.</param>
        /// <param name="iPoint">Index of data point to be smoothed.</param>
        /// <param name="m">Number of data points to include in smoothing function on each side of the reference point.</param>
        /// <param name="convIndex">Convolution index (M - smoothing level, [1, 2M + 1]).</param>
        /// <param name="argConv">Convolution factor.</param>
        /// <param name="iPointLeft">First array: left mirrored index, second array: pointer left.</param>
        /// <param name="pvCheckLeft">Pointer to mirroring direction (-1 left, 0 center, 1 right).</param>
        /// <returns>Return point i's contribution to the Savitzky-Golay smoothing function</returns>
        private static double Smooth(double[] a, int iPoint, int m, int convIndex, double argConv, int[] iPointLeft, int[] pvCheckLeft)
        {
            int n = a.Length;
            double l, r;

            // l and r are the points at -convIndex and +convIndex from iPoint. A flag of -1 or 1
            // selects the point reflection about the first or last sample.
            l = pvCheckLeft[m - convIndex] == 0 ? a[iPointLeft[m - convIndex]] : pvCheckLeft[m - convIndex] == -1 ? 2 * a[0] - a[iPointLeft[m - convIndex]] : 2 * a[n - 1] - a[iPointLeft[m - convIndex]];
            r = pvCheckLeft[m + convIndex] == 0 ? a[iPointLeft[m + convIndex]] : pvCheckLeft[m + convIndex] == -1 ? 2 * a[0] - a[iPointLeft[m + convIndex]] : 2 * a[n - 1] - a[iPointLeft[m + convIndex]];

            return argConv * (l + r);
        }
        #endregion


        #region Array tools
        /// <summary>
        /// Computes the Gradient between two arrays.
        /// </summary>
        /// <param name="x">X-values.</param>
        /// <param name="y">Y-values.</param>
        /// <returns>Returns an array containing the gradient.</returns>
        public static double[] Gradient(double[] x, double[] y)
        {
            // Only the overlapping length of x and y is used.
            int yc = (x.Length < y.Length) ? x.Length : y.Length;

            if (yc < 2) return null;

            double[] o = new double[yc];
            // The end points use one-sided differences.
            o[0] = (y[1] - y[0]) / (x[1] - x[0]);
            o[yc - 1] = (y[yc - 1] - y[yc - 2]) / (x[yc - 1] - x[yc - 2]);

            for (int i = 1; i < yc - 1; i++)
            {
                // Central difference. When x[i-1] and x[i+1] coincide, the backward difference is
                // used instead to avoid dividing by zero.
                o[i] = (x[i + 1] - x[i - 1] == 0) ? (y[i] - y[i - 1]) / (x[i] - x[i - 1]) : (y[i + 1] - y[i - 1]) / (x[i + 1] - x[i - 1]);
            }
            return o;
        }

        /// <summary>
        /// Computes the Gradient with regularized step.
        /// </summary>
        /// <param name="dx">Step value for the calculation.</param>
        /// <param name="y">Input array for range, must be at least of length 2.</param>
        /// <returns>Returns an array containing the gradient.</returns>
        public static double[] Gradient(double dx, double[] y)
        {
            if (y.Length < 2) return null;
            int yc = y.Length;

            double[] o = new double[yc];

            o[0] = (y[1] - y[0]) / dx;
            o[yc - 1] = (y[yc - 1] - y[yc - 2]) / dx;

            for (int i = 1; i < yc - 1; i++)
            {
                o[i] = (y[i + 1] - y[i - 1]) / (2 * dx);
            }

            return o;
        }

        /// <summary>
        /// Computes the Gradient with integer-based step size.
        /// </summary>
        /// <param name="dx">Step value for the calculation.</param>
        /// <param name="y">Input array for range, must be at least of length 2.</param>
        /// <returns>Returns an array containing the gradient.</returns>
        public static double[] Gradient(int dx, int[] y)
        {
            if (y.Length < 2) return null;
            int yc = y.Length;

            double[] o = new double[yc];

            o[0] = (y[1] - y[0]) / (double)dx;
            o[yc - 1] = (y[yc - 1] - y[yc - 2]) / (double)dx;

            for (int i = 1; i < yc - 1; i++)
            {
                o[i] = (y[i + 1] - y[i - 1]) / (2.0 * dx);
            }

            return o;
        }

        /// <summary>
        /// Performs trapezoidal numerical integration between a curves start and end points.
        /// </summary>
        /// <param name="c">Curve to integrate over.</param>
        /// <returns>The trapezoidal integration.</returns>
        public static double Integrate(Curve c)
        {
            return Integrate(c, 0, c.NPoints - 1);
        }

        /// <summary>
        /// Performs trapezoidal numerical integration and calculates the area under a curve.
        /// </summary>
        /// <param name="c">Curve to integrate over.</param>
        /// <param name="iStart">Index of the beginning of the range for numerical integration.</param>
        /// <param name="iEnd">Index of the end of the range for numerical integration.</param>
        /// <returns>The trapezoidal integration.</returns>
        public static double Integrate(Curve c, int iStart, int iEnd)
        {
            if (c == null)
                throw new ArgumentNullException(Resources.AddSubtractCurves_c_is_null);

            double[] x = c.GetXValues();
            double[] y = c.GetYValues(false);

            return Integrate(x, y, iStart, iEnd);
        }

        /// <summary>
        /// Performs trapezoidal numerical integration.
        /// </summary>
        /// <param name="x">Input double array (all X values).</param>
        /// <param name="y">Input double array (all Y values).</param>
        /// <param name="iStart">Index of the beginning of the range for numerical integration.</param>
        /// <param name="iEnd">Index of the end of the range for numerical integration.</param>
        /// <returns>The area under the trapezoidal integration over a given array.</returns>
        public static double Integrate(double[] x, double[] y, int iStart, int iEnd)
        {
            if (x.Length != y.Length)
                throw new ArgumentException(Resources.Integrate_inconsistent_lengths);

            // An empty input returns 0 before the indices are checked.
            if (x.Length == 0)
                return 0;

            // Requires iStart <= iEnd < length; equal indices give 0.
            if (iEnd - iStart < 0 || iEnd >= x.Length)
                throw new ArgumentException(Resources.Integrate_inconsistent);

            if (iEnd - iStart == 0)
                return 0;

            if (x.Length == 1)
                return y[0];

            double area = 0;
            for (int i = iStart + 1; i <= iEnd; i++)
            {
                // Trapezoid rule. For x = 0, 1, 2 and y = 0, 2, 2 the area is 1 + 2 = 3.
                // Decreasing x gives a negative area.
                area += (y[i - 1] + y[i]) / 2.0 * (x[i] - x[i - 1]);
            }


            return area;
        }

        /// <summary>
        /// Calculates the base-10 logarithm of the absolute value of each data point.
        /// </summary>
        /// <param name="y">The array to process.</param>
        /// <returns>A new array containing the logarithms.</returns>
        public static double[] Log10(double[] y)
        {
            double[] res = new double[y.Length];

            for (int i = 0; i < y.Length; i++)
            {
                // The sign is dropped before the logarithm, and a zero value gives negative
                // infinity.
                res[i] = Math.Log10(Math.Abs(y[i]));
            }

            return res;
        }

        /// <summary>
        /// Raises each data point to the specified power.
        /// </summary>
        /// <param name="y">The array to process.</param>
        /// <param name="power">The power to raise each value to.</param>
        /// <returns>A new array containing the results.</returns>
        public static double[] Pow(double[] y, int power)
        {
            double[] res = new double[y.Length];

            for (int i = 0; i < y.Length; i++)
            {
                res[i] = Math.Pow(y[i], power);
            }

            return res;
        }

        /// <summary>
        /// Adds two arrays of equal length element by element.
        /// </summary>
        /// <param name="x1">The first array.</param>
        /// <param name="x2">The second array.</param>
        /// <returns>A new array containing the sums.</returns>
        public static double[] Add(double[] x1, double[] x2)
        {
            if (x1.Length != x2.Length)
                throw new Exception(Resources.Add_lengthsDiffer);

            double[] res = new double[x1.Length];

            for (int i = 0; i < x1.Length; i++)
            {
                res[i] = x1[i] + x2[i];
            }

            return res;
        }

        /// <summary>
        /// Adds a value to each data point of an array.
        /// </summary>
        /// <param name="x">The array to process.</param>
        /// <param name="val">The value to add.</param>
        /// <returns>A new array containing the sums.</returns>
        public static double[] Add(double[] x, double val)
        {
            double[] res = new double[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                res[i] = x[i] + val;
            }

            return res;
        }

        /// <summary>
        /// Retrieves the index of the value nearest to the provided value in a sorted array.
        /// </summary>
        /// <param name="x">The sorted array to search.</param>
        /// <param name="xValue">The value to search for.</param>
        /// <param name="ascending">Whether the array is sorted in ascending order.</param>
        /// <returns>The index of the nearest value.</returns>
        public static int GetNearestIndex(double[] x, double xValue, bool ascending)
        {
            int i = 0;

            if (ascending)
            {
                while (i < x.Length - 1 && x[i] < xValue)
                    i++;

                // Returns whichever of the first element not below xValue and the one just
                // before it is closer. For x = {0, 1, 2, 3} and xValue 1.9 this returns 2.
                return i == 0 ? 0 : (xValue - x[i - 1] < x[i] - xValue ? i - 1 : i);
            }

            while (i < x.Length - 1 && x[i] > xValue)
                i++;

            return i == x.Length - 1 ? x.Length - 1 : i + 1;
        }

        /// <summary>
        /// Retrieves the index of the point nearest to the provided coordinates within a range.
        /// </summary>
        /// <param name="xValues">X-values.</param>
        /// <param name="yValues">Y-values.</param>
        /// <param name="x">The x-coordinate to search for.</param>
        /// <param name="y">The y-coordinate to search for.</param>
        /// <param name="iStart">Index of the beginning of the range.</param>
        /// <param name="iEnd">Index of the end of the range.</param>
        /// <returns>The index of the nearest point.</returns>
        public static int GetNearestIndex(double[] xValues, double[] yValues, double x, double y, int iStart, int iEnd)
        {
            // iStart and iEnd are both inclusive and must lie inside both arrays.
            double minDistance = Math.Sqrt(Math.Pow(x - xValues[iStart], 2) + Math.Pow(y - yValues[iStart], 2));
            int index = iStart;

            for (int i = iStart + 1; i <= iEnd; i++)
            {
                double distance = Math.Sqrt(Math.Pow(x - xValues[i], 2) + Math.Pow(y - yValues[i], 2));
                // The strict comparison keeps the earliest index on ties.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Retrieves the index of the curve point nearest to the provided coordinates within a range.
        /// </summary>
        /// <param name="c">The <see cref="Curve"/> to search.</param>
        /// <param name="x">The x-coordinate to search for.</param>
        /// <param name="y">The y-coordinate to search for.</param>
        /// <param name="iStart">Index of the beginning of the range.</param>
        /// <param name="iEnd">Index of the end of the range.</param>
        /// <param name="normalize">Whether to normalize both axes before searching.</param>
        /// <returns>The index of the nearest point.</returns>
        public static int GetNearestIndex(Curve c, double x, double y, int iStart, int iEnd, bool normalize = false)
        {
            // A single-point curve or an empty or out-of-range span returns 0 rather than
            // throwing.
            if (c.NPoints <= 1 || iEnd - iStart <= 0 || iEnd >= c.NPoints)
                return 0;

            if (normalize)
            {
                // Scaling both axes to [0, 1] makes distances comparable when x and y differ in
                // unit or range. NormalizeArray throws if either axis is flat (max <= min).
                double[] xNorm = NormalizeArray(c.GetXValues(), c.XAxisDataArray.MinValue, c.XAxisDataArray.MaxValue);
                double[] yNorm = NormalizeArray(c.GetYValues(false), c.YAxisDataArray.MinValue, c.YAxisDataArray.MaxValue);
                // The query point is scaled with the same min and max as the curve.
                x = (x - c.XAxisDataArray.MinValue) / (c.XAxisDataArray.MaxValue - c.XAxisDataArray.MinValue);
                y = (y - c.YAxisDataArray.MinValue) / (c.YAxisDataArray.MaxValue - c.YAxisDataArray.MinValue);
                return GetNearestIndex(xNorm, yNorm, x, y, iStart, iEnd);
            }

            return GetNearestIndex(c.GetXValues(), c.GetYValues(false), x, y, iStart, iEnd);
        }

        /// <summary>
        /// Scales the values of an array to the range between the provided minimum and maximum.
        /// </summary>
        /// <param name="array">The array to process, must contain more than one value.</param>
        /// <param name="min">The value mapped to 0.</param>
        /// <param name="max">The value mapped to 1.</param>
        /// <returns>A new array containing the normalized values.</returns>
        public static double[] NormalizeArray(double[] array, double min, double max)
        {
            if (array == null || array.Length <= 1)
                throw new ArgumentException(Resources.NormalizeArray_invalidArray);

            if (max <= min)
                throw new ArgumentException(Resources.NormalizeArray_invalidRange);

            double[] res = new double[array.Length];
            double range = max - min;

            for (int i = 0; i < array.Length; i++)
            {
                res[i] = (array[i] - min) / range;
            }

            return res;
        }

        /// <summary>
        /// Fits a line through all data points.
        /// </summary>
        /// <param name="x">X-values.</param>
        /// <param name="y">Y-values.</param>
        /// <returns>An array containing the slope and the intercept.</returns>
        public static double[] FitLine(double[] x, double[] y)
        {
            // range = y.Length with index 0 selects the whole array: left 0, right length-1.
            return FitLine(y.Length, 0, x, y);
        }

        /// <summary>
        /// Fits a line through the data points around an index.
        /// </summary>
        /// <param name="range">The number of points to use on each side of the index.</param>
        /// <param name="index">The center index.</param>
        /// <param name="x">X-values.</param>
        /// <param name="y">Y-values.</param>
        /// <returns>An array containing the slope and the intercept.</returns>
        public static double[] FitLine(int range, int index, double[] x, double[] y)
        {
            (double, double, double) fit = FitLine2(range, index, x, y);
            return new[] { fit.Item1, fit.Item2 };
        }

        /// <summary>
        /// Fits a line through all data points.
        /// </summary>
        /// <param name="x">X-values.</param>
        /// <param name="y">Y-values.</param>
        /// <returns>The slope, the intercept and the coefficient of determination.</returns>
        public static (double, double, double) FitLine2(double[] x, double[] y)
        {
            return FitLine2(y.Length, 0, x, y);
        }

        /// <summary>
        /// Fits a line through the data points around an index.
        /// </summary>
        /// <param name="range">The number of points to use on each side of the index.</param>
        /// <param name="index">The center index.</param>
        /// <param name="x">X-values.</param>
        /// <param name="y">Y-values.</param>
        /// <returns>The slope, the intercept and the coefficient of determination.</returns>
        public static (double, double, double) FitLine2(int range, int index, double[] x, double[] y)
        {
            double slope = 0;
            double intercept = 0;
            double r2 = 0;
            double meanX = 0;
            double meanY = 0;

            // The window is clipped at both array ends. For length 10, index 2 and range 5: left
            // 2, right 5, count 8, points 0..7.
            int left = index - range < 0 ? index : range;
            int right = index + range >= x.Length ? x.Length - 1 - index : range;
            int count = 1 + left + right;

            for (int i = index - left; i <= index + right && i < x.Length; i++)
            {
                meanX += x[i];
                meanY += y[i];
            }

            meanX /= count;
            meanY /= count;

            double sxx = 0;
            double syy = 0;
            double sxy = 0;

            for (int i = index - left; i <= index + right && i < x.Length; i++)
            {
                sxx += Math.Pow(x[i] - meanX, 2);
                syy += Math.Pow(y[i] - meanY, 2);
                sxy += (x[i] - meanX) * (y[i] - meanY);
            }

            // If all x in the window are equal, sxx is 0 and the slope is not finite.
            slope = sxy / sxx;
            intercept = meanY - slope * meanX;
            // r2 is the squared Pearson correlation; a flat y window (syy = 0) gives NaN.
            r2 = Math.Pow(sxy / Math.Sqrt(sxx * syy), 2);

            return (slope, intercept, r2);
        }

        /// <summary>
        /// Calculates the beginning index for a filter mode baseed off the number of samples in the scan.
        /// </summary>
        /// <param name="filterMode">Filter mode index.</param>
        /// <param name="nSamples">Number of samples in the scan.</param>
        /// <returns>Index for a filter cut-off mode.</returns>
        public static int ConvertFilteringModeToOffset(int filterMode, int nSamples)
        {
            if (filterMode == 0) return 0;

            int[] fraction = { 0, 2, 5, 10, 20 };

            // filterMode 1..4 selects 2, 5, 10 or 20 percent, and the offset grows as n /
            // log10(n). For mode 2 and 1000 samples: 5*1000 / (100*3) = 16.67, rounded up to 17.
            // filterMode must be 0..4, and nSamples must exceed 1 so that log10 is nonzero.
            int offset = (int)Math.Ceiling(fraction[filterMode] * nSamples / (100 * Math.Log10(nSamples)));

            switch (filterMode)
            {
                // Each mode has a floor (2, 3, 5, 10) so that short scans still get a minimum
                // offset.
                case 1:
                    return Math.Max(2, offset);
                case 2:
                    return Math.Max(3, offset);
                case 3:
                    return Math.Max(5, offset);
                default:
                    return Math.Max(10, offset);
            }
        }

        /// <summary>
        /// Calculates the savgol convolution.
        /// </summary>
        /// <param name="m">Used to denote smoothing level.</param>
        /// <returns>A double array for the savgol convolution.</returns>
        private static double[] CalculateSavGolConvolution(int m)
        {

            // Builds the quadratic Savitzky-Golay smoothing weights for a window of 2m+1 points.
            // The window is symmetric, so the odd term drops out and the fit is y = c0 + c2*k^2.
            // Only the c0 row of the inverted 2x2 normal matrix is needed. For m = 2: n = 5, sn =
            // 10, s = 34 and the determinant is 70. The weights are -6/70, 24/70 and 34/70, which
            // is the savGolLevel2 table (-3, 12, 17, 12, -3)/35.
            int n = 1 + 2 * m;    // number of isolated consecutive data points

            int s = 0, sn = 0;
            int[] a = new int[n];
            int[] j = new int[n];

            //calculates values for S_m(j), shift from j at the center
            for (int index = -1; index < 2; index++)
            {
                // The centre and its two direct neighbours are set here because their squared
                // offsets (0 and 1) equal their absolute offsets. The loop below fills only
                // offsets 2..m.
                a[(m + index)] = 1;
                j[(m + index)] = Math.Abs(index);
            }


            //calculates values for s_n(j)
            int indA;

            // sn and s collect the sums of k^2 and k^4 over offsets 2..m on one side. The +1
            // afterwards adds offset 1 and the *2 covers both sides. For m = 1 this loop does not
            // run, and the weights come out as 0, 1, 0, which leaves every point unchanged.
            for (indA = m; indA > 1; indA--)
            {
                int idx = m - indA;
                a[n - 1 - idx] = a[idx] = 1;
                j[n - 1 - idx] = j[idx] = (int)Math.Pow(indA, 2);
                sn += j[idx];
                s += (int)Math.Pow(indA, 4);
            }

            sn = (sn + 1) * 2;
            s = (s + 1) * 2;

            Matrix<double> mat = DenseMatrix.Create(2, 2, 0);
            Matrix<double> m1 = DenseMatrix.Create(2, 2, 0);
            Matrix<double> temp = DenseMatrix.Create(2, n, 0);

            mat[0, 0] = n;
            mat[1, 0] = mat[0, 1] = sn;
            mat[1, 1] = s;
            m1[0, 0] = s;
            m1[1, 0] = m1[0, 1] = -sn;
            m1[1, 1] = n;

            _ = mat.Determinant();
            temp.SetRow(0, a.Select(c => (double)c).ToArray());
            temp.SetRow(1, j.Select(c => (double)c).ToArray());
            // Row 0 of adjugate times design matrix, divided by the determinant, gives each
            // point's weight for c0: (s - sn*k^2) / (n*s - sn^2).
            double[] result = m1.Multiply(temp).Divide(mat.Determinant()).Row(0).ToArray();

            return result;
        }
        #endregion

        /// <summary>
        /// Computes the ratio of y and yRef multiplied by 100.
        /// </summary>
        /// <param name="y"></param>
        /// <param name="yRef"></param>
        /// <returns></returns>
        public static double Linearity(double[] y, double[] yRef)
        {
            if (y == null || yRef == null)
                throw new ArgumentNullException();
            if (y.Length != yRef.Length)
                throw new ArgumentException(Resources.Linearity_args_length_differ);

            int n;
            double[] v;
            double d, i, ma, my;
            n = y.Length;

            v = new double[n];
            for (int z = 0; z < n; z++)
                v[z] = y[z] - yRef[z];

            my = yRef.Average();
            ma = v.Average();

            d = i = 0;
            for (int z = 0; z < n; z++)
            {
                d += (yRef[z] - my) * (yRef[z] - my);
                i += (yRef[z] - my) * (v[z] - ma);
            }
            // The slope of the deviation y - yRef regressed on yRef, in percent. y = 1.02*yRef
            // gives 2. A constant yRef makes d zero.
            return (i / d) * 100;
        }


        /// <summary>
        /// Calculates the standard deviation of an array of y values.
        /// </summary>
        /// <param name="index">The index where the evaluation starts.</param>
        /// <param name="count">The number of data points to use in the standard deviation calculation.</param>
        /// <param name="y">The array we're evaluating.</param>
        /// <returns>The standard deviation for a given array of y-values.</returns>
        public static double SD(int index, int count, int[] y)
        {
            double avg, sd;
            int i;
            int border = count;
            avg = 0.0;
            sd = 0.0;

            for (i = index; i < index + count; i++)
            {
                avg += y[i];
            }

            avg /= border;

            for (i = index; i < border + index; i++)
            {
                sd += Math.Pow(y[i] - avg, 2);
            }

            // Population standard deviation, dividing by count. {1, 3} gives 1. A count of 0 gives
            // NaN, and index + count must not exceed the length.
            sd /= border;

            return Math.Sqrt(sd);
        }

        /// <summary>
        /// Calculates the standard deviation of an array of y values.
        /// </summary>
        /// <param name="index">The index where the evaluation starts.</param>
        /// <param name="count">The number of data points to use in the standard deviation calculation.</param>
        /// <param name="y">The array we're evaluating.</param>
        /// <returns>The standard deviation for a given array of y-values.</returns>
        public static double SD(int index, int count, double[] y)
        {
            double avg, sd;
            int i;
            int border = count;
            avg = 0.0;
            sd = 0.0;

            for (i = index; i < index + count; i++)
            {
                avg += y[i];
            }

            avg /= (border);

            for (i = index; i < border + index; i++)
            {
                sd += Math.Pow(y[i] - avg, 2);
            }

            // Population form, as in the int overload.
            sd /= border;

            return Math.Sqrt(sd);
        }

        /// <summary>
        /// Calculates the standard deviation of an array of y values.
        /// </summary>
        /// <param name="y">The array we're evaluating.</param>
        /// <returns>The standard deviation for a given array of y-values.</returns>
        public static double SD(double[] y)
        {
            return SD(0, y.Length, y);
        }

        /// <summary>
        /// Calculates the standard deviation of an array of y values.
        /// </summary>
        /// <param name="y">The array we're evaluating.</param>
        /// <returns>The standard deviation for a given array of y-values.</returns>
        public static double SD(int[] y)
        {
            return SD(0, y.Length, y);
        }

        /// <summary>
        /// Retrieves the index of the minimum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <returns>The index of the minimum value.</returns>
        public static int IndexMin(double[] x)
        {
            _ = Min(x, out int index);
            return index;
        }

        /// <summary>
        /// Retrieves the minimum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <returns>The minimum value from an array.</returns>
        public static double Min(double[] x)
        {
            return Min(x, out _);
        }


        /// <summary>
        /// Retrieves the minimum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <param name="index">The index of the minimum value..</param>
        /// <returns>The minimum value from an array.</returns>
        public static double Min(double[] x, out int index)
        {
            if (x.Length == 0)
                throw new Exception(Resources.MinMax_emptyArray);

            index = 0; //Default to first value.

            double min = x[0];

            for (int i = 1; i < x.Length; i++)
            {
                // The strict comparison keeps the first occurrence on ties. NaN entries never win,
                // except a NaN at index 0, which is then returned.
                if (min > x[i])
                {
                    min = x[i];
                    index = i;
                }
            }

            return min;
        }

        /// <summary>
        /// Retrieves the maximum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <returns>The maximum value from an array.</returns>
        public static double Max(double[] x)
        {
            return Max(x, out _);
        }

        /// <summary>
        /// Retrieves the maximum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <returns>The maximum value from an array.</returns>
        public static double Max(int[] x)
        {
            return Max(x, out _);
        }

        /// <summary>
        /// Retrieves the maximum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <param name="index">The index to of the maximum value.</param>
        /// <returns>The maximum value from an array.</returns>
        public static double Max(double[] x, out int index)
        {
            if (x.Length == 0)
                throw new Exception(Resources.MinMax_emptyArray);


            index = 0; //Default to first value.
            double max = x[0];

            for (int i = 1; i < x.Length; i++)
            {
                // The strict comparison keeps the first occurrence on ties.
                if (max < x[i])
                {
                    max = x[i];
                    index = i;
                }
            }

            return max;
        }

        /// <summary>
        /// Retrieves the maximum value from an array.
        /// </summary>
        /// <param name="x">The array to check.</param>
        /// <param name="index">The index to of the maximum value.</param>
        /// <returns>The maximum value from an array.</returns>
        public static int Max(int[] x, out int index)
        {
            if (x.Length == 0)
                throw new Exception(Resources.MinMax_emptyArray);


            index = 0; //Default to first value.
            int max = x[0];

            for (int i = 1; i < x.Length; i++)
            {
                if (max < x[i])
                {
                    max = x[i];
                    index = i;
                }
            }

            return max;
        }

        /// <summary>
        /// Creates a copy of the input array with the absolute value of each data point.
        /// </summary>
        /// <param name="x">The array to process.</param>
        /// <returns>Returns a copy of hte input array with the absolute value of each data point.</returns>
        public static double[] Abs(double[] x)
        {
            double[] res = new double[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                res[i] = Math.Abs(x[i]);
            }

            return res;
        }


        /// <summary>
        /// Removes a linear trendline from an array by fitting a linear regression model to the input array and then projecting the xvalues of the output array to a horizontal line at y=0, to simulate the effect of having subtracted them from the input array.
        /// </summary>
        /// <param name="y">The array to process.</param>
        /// <returns>Returns a copy of the subtracted regression line from the input array.</returns>
        public static double[] Detrend(double[] y)
        {
            int i;
            int n = y.Length;
            double[] detrend = new double[n];

            double[] indexArray = new double[n];
            for (i = 0; i < n; i++)
                indexArray[i] = i;

            // The fit is against the index. With a least-squares line including an intercept, the
            // residuals sum to zero.
            double[] linFit = FitLine(indexArray, y);

            for (i = 0; i < n; i++)
            {
                detrend[i] = y[i] - (linFit[0] * i + linFit[1]);
            }

            return detrend;
        }

        /// <summary>
        /// Removes a linear trendline from an array by fitting a linear regression model to the input array and then projecting the xvalues of the output array to a horizontal line at y=0, to simulate the effect of having subtracted them from the input array.
        /// </summary>
        /// <param name="y">The array to process.</param>
        /// <returns>Returns a copy of the subtracted regression line from the input array.</returns>
        public static double[] DetrendFast(double[] y)
        {
            int i, dn;
            int ycount = y.Length;
            dn = 0;

            if (ycount > 100)
                dn = 20;
            else
            if (ycount > 50)
                dn = 10;
            else
                dn = ycount;

            // Up to 50 points, every point is fitted; 51 to 100 points use 10 samples, and larger
            // inputs use 20. For 250 points the step is 12 and the samples are 0, 12, ..., 216.
            int step = ycount / dn;

            double[] xx = new double[dn];
            double[] yy = new double[dn];

            for (i = 0; i < dn; i++)
            {
                xx[i] = i * step;
                yy[i] = y[(int)xx[i]];
            }

            // The last sample is forced to the final point so that the fit spans the whole array
            // (216 becomes 249 in the example above).
            xx[dn - 1] = ycount - 1;
            yy[dn - 1] = y[ycount - 1];

            double[] linFit = FitLine(xx, yy);

            double[] fit = new double[ycount];
            for (i = 0; i < ycount; i++)
                fit[i] = y[i] - (linFit[0] * i + linFit[1]);

            return fit;
        }

        /// <summary>
        /// Returns new array of same length containing specified indices from an input array.
        /// </summary>
        /// <param name="x">The array to process.</param>
        /// <param name="indices">Indices to use in the new array.</param>
        /// <returns>Returns a copy of an input array with the specified indices.</returns>
        public static double[] GetSpecifiedIndices(double[] x, int[] indices)
        {
            int n = indices.Length;
            double[] arr = new double[n];

            for (int i = 0; i < n; i++)
            {
                // Indices may repeat and appear in any order; the output follows their order.
                arr[i] = x[indices[i]];
            }
            return arr;
        }
        #region Generics

        /// <summary>
        /// Finds the first element whos `key.Invoke` method has the highest value in the list.
        /// </summary>
        /// <typeparam name="T">The generic type.</typeparam>
        /// <typeparam name="U">The value type to search for.</typeparam>
        /// <param name="source">The list to search.</param>
        /// <param name="key">The lambda function to search on.</param>
        /// <returns>The first element in the list containing the key with the highest value.</returns>
        public static T MaxBy<T, U>(this List<T> source, Func<T, U> key) where U : IComparable<U>
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source.Count == 0)
            {
                throw new InvalidOperationException(Resources.MinMaxBy_emptySource);
            }

            var max = source[0];
            var maxValue = key(max);

            foreach (T item in source)
            {
                var value = key(item);
                // The strict comparison keeps the first element on ties. key is called twice for
                // the first element.
                if (value.CompareTo(maxValue) > 0)
                {
                    maxValue = value;
                    max = item;
                }
            }

            return max;
        }

        /// <summary>
        /// Finds the first element whos `key.Invoke` method has the lowest value in the list.
        /// </summary>
        /// <typeparam name="T">The generic type.</typeparam>
        /// <typeparam name="U">The value type to search for.</typeparam>
        /// <param name="source">The list to search.</param>
        /// <param name="key">The lambda function to search on.</param>
        /// <returns>The first element in the list containing the key with the lowest value.</returns>
        public static T MinBy<T, U>(this List<T> source, Func<T, U> key) where U : IComparable<U>
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source.Count == 0)
            {
                throw new InvalidOperationException(Resources.MinMaxBy_emptySource);
            }

            var min = source[0];
            var minValue = key(min);

            foreach (T item in source)
            {
                var value = key(item);
                // The strict comparison keeps the first element on ties.
                if (value.CompareTo(minValue) < 0)
                {
                    minValue = value;
                    min = item;
                }
            }

            return min;
        }

        /// <summary>
        /// Takes a list of arrays and finds the mean value in each, indescriminately of their original array, altering the length of the resulting array to match the original list of arrays.
        /// </summary>
        /// <param name="arrays">A list of arrays to merge into a single array containing the averages for each index.</param>
        /// <returns>An array containing the averages for each index in an array.</returns>
        public static IList<double> Average(IList<double[]> arrays)
        {
            if (arrays == null || arrays.Count == 0)
            {
                // Empty input gives an empty double[]; otherwise a List is returned.
                return new double[0]; // Return an empty array
            }

            if (arrays.Count == 1)
                return new List<double>(arrays[0]);

            var result = new List<double>();

            // The condition never changes inside the loop, so it ends only through the count == 0
            // break. The result length therefore equals arrays[0].Length.
            for (var i = 0; arrays.Count > 0; i++)
            {
                // Sum each element of each arrays
                var sum = 0.0;
                var count = 0.0;
                // At each index, only the leading run of arrays long enough is averaged; an array
                // after a shorter one is left out. {1,2,3}, {3,4}, {5,6,7} gives {3, 4, 3}.
                for (var j = 0; j < arrays.Count; j++)
                {
                    // Stop at the first array that has no element at this index
                    if (arrays[j].Length <= i)
                        break;

                    sum += arrays[j][i];
                    count++;
                }

                // All arrays remaining in the array are of length 0
                if (count == 0.0)
                    break;

                var mean = sum / count;
                result.Add(mean);
            }

            return result;
        }

        /// <summary>
        /// Compares a double array at every index and asserts the other arrays in the list are within
        /// </summary>
        /// <param name="arrays"></param>
        /// <returns></returns>
        public static bool AreDataArraysEqual(IList<double[]> arrays)
        {
            if (arrays == null)
                throw new ArgumentNullException(nameof(arrays));

            if (arrays.Count == 0)
                throw new ArgumentException(" is empty", nameof(arrays));

            if (arrays.Count == 1)
                return true;

            // Iterate indescriminately along the left-most array
            for (var i = 0; i < arrays[0].Length; i++)
            {
                // Keep a reference to the value at each point in each array
                var referenceValue = arrays[0][i];

                // Only indices within arrays[0] are checked, and each index stops at the first
                // array too short. Differing lengths alone therefore never give false. The
                // tolerance is a float literal widened to about 1e-6.
                for (var j = 1; j < arrays.Count; j++)
                {
                    // Do not calculate anything; we are stepping out of bounds
                    if (arrays[j].Length <= i)
                        break;

                    // Floating point arithmetic, delta by 0.000001f
                    if (Math.Abs(referenceValue - arrays[j][i]) > 0.000001f)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates Riemann-Liouville integro-differentiation of order `order` where 2 &lt;= order &lt;= 3 and order is not a whole number.
        /// <para/> If the length of `xValues` is greater than 170, it will be scaled to 170 with the highest precision.
        /// </summary>
        /// <param name="xValues">An array of doubles representing a curve.</param>
        /// <param name="yValues">The y-values of an array, used for numerical integro-differentiation.</param>
        /// <param name="order">An integer representing the order to perform fractional calculus. E.g., specifying `order` as `2.5` will apply the half-derivative of order 2.</param>
        /// <returns>An array of doubles indicative of numerically integro-differentiating the curve `yValues` by `order`.</returns>
        /// <remarks>Credit to 320 Interpolation and Fractional Calculus, Engineering Analysis</remarks>
        internal static double[] ComputeFractionalDerivative(double[] xValues, double[] yValues, double order)
        {

            int n = xValues.Length;
            var pi = new double[170];
            // The step h comes from the first two x values, so evenly spaced x is assumed and at
            // least two points are required.
            double h = Math.Abs(xValues[1] - xValues[0]);

            Matrix<double> ma;
            Matrix<double> mb;

            // The cap is 170 points because Gamma(k+1) = k! is evaluated for k up to n-1. 170! is
            // the largest factorial that fits in a double; 171! overflows to infinity. Longer
            // input is linearly resampled onto 170 evenly spaced points, and the result is
            // interpolated back at the end.
            if (n > 170)
            {
                n = 170;
                var interpolate = Interpolate.Linear(xValues, yValues);
                var y = new double[170];
                for (var t = 0; t < n; t++)
                {
                    pi[t] = xValues[0] + (t) * (xValues.Last() - xValues[0]) / (170 - 1);
                    y[t] = interpolate.Interpolate(pi[t]);
                }
                // After resampling, h is the grid spacing (last - first) / 169.
                h = Math.Abs(pi[1] - xValues[0]);
                yValues = y;
            }

            Matrix<double> mone = DenseMatrix.Create(n, n, 1).LowerTriangle();
            mb = DenseMatrix.Create(n, n, 0);
            ma = DenseMatrix.Create(n, n, 0);

            for (var k = 0; k < n; k++)
            {
                var vb = SpecialFunctions.Gamma(k + 1);
                var vc = SpecialFunctions.Gamma(order + 1 - k);
                // The weight for lag k is (-1)^k * Gamma(order+1) / (Gamma(k+1) * Gamma(order+1-k)
                // * h^order), the generalised binomial coefficient with alternating sign. order
                // must not be a whole number, because Gamma has poles at zero and the negative
                // integers, and a whole order reaches one once k > order. For order 2.5 the first
                // two weights are h^-2.5 and -2.5*h^-2.5.
                var vm = (int)Math.Pow(-1, k) * SpecialFunctions.Gamma(order + 1) / Math.Pow(h, order) / (vb * vc);

                for (var j = 0; j < n; j++)
                {
                    if (k == j)
                        mb[k, j] = (double)yValues[0];
                    else
                        mb[k, j] = (double)yValues[Math.Abs(j - k)];

                    ma[k, j] = vm;
                }
            }

            // The lower-triangle mask keeps only j <= k, where mb[k, j] = y[k - j]. The transposed
            // ma holds the lag-j weight in column j. Row k therefore sums to the Grünwald-Letnikov
            // value Σ_{j=0..k} w_j * y[k - j], so each output depends only on the current and
            // earlier points.
            var mamb = mb.PointwiseMultiply(mone.PointwiseMultiply(ma.Transpose()));

            var output = mamb.RowSums();

            // This branch is taken only when the input was resampled; the 170-point result is read
            // back at the original x positions.
            if (xValues.Length != n)
            {
                var tempOut = new double[xValues.Length];
                var interpolate = Interpolate.Linear(pi, output.ToArray());
                for (var i = 0; i < xValues.Length; i++)
                {
                    tempOut[i] = (double)interpolate.Interpolate(xValues[i]);
                }

                return tempOut;
            }

            return output.ToArray();
        }
        #endregion
    }
}
