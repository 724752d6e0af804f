/*
 * Returns a new array of the points ordered by ascending X and leaves the input unchanged;
 * PolyCurve reads its first and last entries as the smallest-X and largest-X points.
 */
using System;
using System.Drawing;

namespace CalnoRen.Calculations
{
    public static class SortPoints
    {
        public static PointF[] SortPointsArray(PointF[] pArray)
        {
            int temp;
            int temp_array_count = pArray.Length;

            float[] temp_arrayX = new float[temp_array_count];
            PointF[]
                locs = new PointF[temp_array_count];
            //Collect the x values in a temporary array and sort it.
            for (int i = 0; i < temp_array_count; i++)
            {
                temp_arrayX[i] = pArray[i].X;
            }
            // Sort by arrays temp_arrayX 
            Array.Sort(temp_arrayX);

            for (int i = 0; i < temp_array_count; i++)// Sort locs by x.
            {
                // Each sorted X is matched to the first input point with that X, e.g. X values
                // {3,1,2} map back to input positions 1, 2, 0.
                for (temp = 0; temp < temp_array_count; temp++)
                {
                    if (temp_arrayX[i] == pArray[temp].X)
                        break;
                }
                locs[i] = new PointF(pArray[temp].X, pArray[temp].Y);
            }

            return locs;
        }
    }
}
