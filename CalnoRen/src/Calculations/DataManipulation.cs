/*
 * Smooths a series of samples in place in two stages. First, a despiking pass replaces isolated
 * one-point peaks or dips with the mean of their neighbours. Then a Savitzky-Golay convolution,
 * with a window chosen by smoothLevel, replaces each interior value with a weighted sum of its
 * neighbours. The first and last nLeft points keep their despiked values.
 */
using System;

namespace CalnoRen.Calculations
{
    public static class DataManipulation
    {
        /// <summary>
        /// Applies a moving polynomial filter to the passed values using the Savitzky-Golay algorithm. 
        /// </summary>
        [Obsolete("Please use CalnoRen.Calculations.MathFunctions.SavitzkyGolay instead.")]
        public static void SmoothData(int smoothLevel, ref double[] yvalues)
        {
            // -1 leaves the array untouched, whereas 0 still runs the despiking pass below.
            if (smoothLevel == -1) return; //No smooth level has been set

            int j;
            int nLeft;
            int nRight;
            int n = yvalues.Length;

            if (n < 8) return; //Not enough values available for smoothing

            //Remove peaks which occur in only 1 data point
            for (j = 2; j < n - 2; j++)
            {
                double left = (yvalues[j - 2] + yvalues[j - 1]) / 2.0;
                double right = (yvalues[j + 1] + yvalues[j + 2]) / 2.0;

                double diffA = Math.Abs(yvalues[j - 2] - yvalues[j - 1]);
                double diffB = Math.Abs(yvalues[j + 1] - yvalues[j + 2]);

                // A point is treated as a spike only when it lies above both side means or below
                // both, and its excess beats three times the side noise. For example, 1,1,10,1,1
                // gives 18 > 0, so 10 becomes 1. Corrected points feed into later iterations.
                if (Math.Sign(yvalues[j] - left) == Math.Sign(yvalues[j] - right) && Math.Abs(2 * yvalues[j] - left - right) > 3 * (diffA + diffB))
                    yvalues[j] = (left + right) / 2.0;
            }

            // nLeft is the half-width of the window, so levels 1 to 4 use 5, 9, 15 and 23 points.
            // An unknown level throws only after the despiking pass has already changed the array.
            switch (smoothLevel)
            {
                case 0: return;
                case 1:
                    nLeft = 2;
                    break;
                case 2:
                    nLeft = 4;
                    break;
                case 3:
                    nLeft = 7;
                    break;
                case 4:
                    nLeft = 11;
                    break;
                default:
                    throw new Exception("Unknown smooth level: " + smoothLevel.ToString());
            }
            if (nLeft > n) return;

            // nRight is the last index with nLeft points to its right, so only centres
            // nLeft..nRight get a full window. For example, n = 8 at level 1 gives centres 2..5.
            nRight = n - nLeft - 1;

            //Save original values
            double[] ysave = new double[nLeft];
            for (j = 0; j < nLeft; j++)
                ysave[j] = yvalues[j];

            //Smooth data

            if (n <= nLeft * 2 + 1) return; //Not enough values available for smoothing

            switch (smoothLevel)
            {
                case 0:
                case 1:
                    // Each result is written to index j - nLeft, the leftmost input of the current
                    // window, which no later window reads, so the pass works in place. The weights
                    // sum to the divisor, so a constant series stays constant.
                    for (j = nLeft; j <= nRight; j++)
                        yvalues[j - nLeft] = ((17 * yvalues[j]) + 12 * (yvalues[j - 1] + yvalues[j + 1]) - 3 * (yvalues[j - 2] + yvalues[j + 2])) / 35.0;
                    break;
                case 2:
                    for (j = nLeft; j <= nRight; j++)
                        yvalues[j - nLeft] = ((59 * yvalues[j]) + 54 * (yvalues[j - 1] + yvalues[j + 1]) + 39 * (yvalues[j - 2] + yvalues[j + 2]) + 14 * (yvalues[j - 3] + yvalues[j + 3]) - 21 * (yvalues[j - 4] + yvalues[j + 4])) / 231.0;
                    break;
                case 3:
                    for (j = nLeft; j <= nRight; j++)
                        yvalues[j - nLeft] = ((167 * yvalues[j]) + 162 * (yvalues[j - 1] + yvalues[j + 1]) + 147 * (yvalues[j - 2] + yvalues[j + 2]) + 122 * (yvalues[j - 3] + yvalues[j + 3]) + 87 * (yvalues[j - 4] + yvalues[j + 4]) + 42 * (yvalues[j - 5] + yvalues[j + 5]) - 13 * (yvalues[j - 6] + yvalues[j + 6]) - 78 * (yvalues[j - 7] + yvalues[j + 7])) / 1105.0;
                    break;
                case 4:
                    for (j = nLeft; j <= nRight; j++)
                        yvalues[j - nLeft] = (79 * yvalues[j] + 78 * (yvalues[j - 1] + yvalues[j + 1]) + 75 * (yvalues[j - 2] + yvalues[j + 2]) + 70 * (yvalues[j - 3] + yvalues[j + 3]) + 63 * (yvalues[j - 4] + yvalues[j + 4]) + 54 * (yvalues[j - 5] + yvalues[j + 5]) + 43 * (yvalues[j - 6] + yvalues[j + 6]) + 30 * (yvalues[j - 7] + yvalues[j + 7]) + 15 * (yvalues[j - 8] + yvalues[j + 8]) - 2 * (yvalues[j - 9] + yvalues[j + 9]) - 21 * (yvalues[j - 10] + yvalues[j + 10]) - 42 * (yvalues[j - 11] + yvalues[j + 11])) / 805.0;
                    break;
                default:
                    throw new Exception("Unknown smooth level: " + smoothLevel.ToString());
            }

            //Put back original values
            if (smoothLevel > 0)
            {
                // Shifts the results right by nLeft into their centre positions, walking downward
                // so that each source is read before it is overwritten. The saved leading values
                // are then restored.
                for (j = nRight; j >= nLeft; j--)
                    yvalues[j] = yvalues[j - nLeft];
                for (j = 0; j < nLeft; j++)
                    yvalues[j] = ysave[j];
            }
        }
    }
}
