using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen.Calculations
{
    /// <summary>
    /// Least-squares polynomial fit of order GlobalO through the added points, solved again from
    /// the normal equations each time a curve is requested. Array sizes cap GlobalO at 7: E, D and
    /// S hold 8 coefficients, C holds power sums up to x^14.
    /// </summary>
    public class PolyCurve
    {
        #region properties
        public readonly List<PointF> Points = new List<PointF>();
        /// <summary>
        /// Keyed by point value, so two added points with equal X and Y share one entry and keep
        /// the first index given.
        /// </summary>
        public readonly Dictionary<PointF, int> Indices = new Dictionary<PointF, int>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int NDataSet = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] C;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] E;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Unit xUnit;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Unit yUnit;
        public int GlobalO = 2;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly float[,] S = new float[8, 9];
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly float[] D = new float[8];
        public Curve CurveGenerated = null;
        #endregion

        #region ctor
        public PolyCurve(Curve sourceCurve)
        {
            xUnit = sourceCurve.XUnit;
            yUnit = sourceCurve.YUnit;
        }
        #endregion

        #region method
        /// <summary>
        /// Returns a poly curve between two x values, using as many points as the polycurve spans in the original curve.
        /// </summary>
        /// <param name="x1">The beginning point.</param>
        /// <param name="x2">The end point.</param>
        /// <returns>A curve object with the peak .</returns>
        public Curve GetPolyCurve(float x1, float x2)
        {
            // The Indices lookups throw KeyNotFoundException when the lowest- or highest-x point
            // was added without an original index. StartIndex 10 and EndIndex 30 give 20 points.
            int n = Math.Abs(EndIndex - StartIndex);

            CurveGenerated = GetPolyCurve(x1, x2, n);

            return CurveGenerated;
        }

        /// <summary>
        /// Returns a poly curve between two x values.
        /// </summary>
        /// <param name="x1">The beginning point.</param>
        /// <param name="x2">The end point.</param>
        /// <param name="nPoints">The number of points the curve has.</param>
        /// <returns>A curve object with the peak .</returns>
        public Curve GetPolyCurve(float x1, float x2, float nPoints)
        {
            CalculateCPE();


            var ret = new Curve(new DataArray("", xUnit, DataArrayType.Generic), new DataArray("", yUnit, DataArrayType.Generic), "", true);

            DataArray xDa = ret.XAxisDataArray;
            DataArray yDa = ret.YAxisDataArray;

            // x2 is excluded: x1 = 0, x2 = 1, nPoints = 4 give interval 0.25 and x = 0, 0.25, 0.5,
            // 0.75. When x1 > x2 the interval is negative and the descending loop is used; equal
            // x1 and x2 give an empty curve.
            float interval = (x2 - x1) / nPoints;

            if (x1 > x2)
            {
                for (float x = x1; x > x2; x += interval)
                {
                    xDa.Add(new GenericValue(x));
                    yDa.Add(new GenericValue(RegVal(x, D, GlobalO)));
                }
            }
            else
            {
                for (float x = x1; x < x2; x += interval)
                {
                    xDa.Add(new GenericValue(x));
                    yDa.Add(new GenericValue(RegVal(x, D, GlobalO)));
                }
            }


            ret.Finish(true);
            return ret;
        }

        /// <summary>
        /// Returns a poly curve evaluated at the x values of the source array between the start and end index of the polycurve.
        /// </summary>
        /// <param name="sourceXArray">The x values to take the points from.</param>
        /// <returns>A curve object with the peak .</returns>
        public Curve GetPolyCurve(DataArray sourceXArray)
        {
            CalculateCPE();
            var ret = new Curve(new DataArray("", xUnit, DataArrayType.Generic), new DataArray("", yUnit, DataArrayType.Generic), "", true);

            DataArray xDa = ret.XAxisDataArray;
            DataArray yDa = ret.YAxisDataArray;

            // The walk is ascending and inclusive at both ends whatever the order of StartIndex
            // and EndIndex: 30 and 10 give the 21 source points 10 to 30.
            int i1 = Math.Min(StartIndex, EndIndex);
            int i2 = Math.Max(StartIndex, EndIndex);   
            for (int i = i1; i <= i2    ; i++)
            {
                xDa.Add(sourceXArray[i].Copy());
                yDa.Add(new GenericValue(RegVal((float)sourceXArray[i].Value, D, GlobalO)));
            }

            ret.Finish(true);

            CurveGenerated = ret;
            return ret;
        }

        public void AddPoint(float newX, float newY)
        {
            Points.Add(new PointF(newX, newY));
        }
        public void AddPoint(float newX, float newY, int iOrgCurve)
        {
            //The original index refers to the original point prior to the cutting off into halves and inversion, if the peak form is orientated a certain way.
           PointF tempPoint = new PointF(newX, newY);
            Points.Add(tempPoint);

            if (!Indices.ContainsKey(tempPoint)) //It is possible that a point is in the curve twice, since it was cut in half. Add only once.
                Indices.Add(tempPoint,  iOrgCurve);
        }

        private PointF[] GetPointerArray()
        {
            var pArray = new PointF[Points.Count];

            for (int i = 0; i < Points.Count; i++)
            {
                pArray[i] = Points[i];
            }

            return pArray;
        }

        /// <summary>
        /// Returns the point with the smallest x value.
        /// </summary>
        public PointF GetClosestPoint
        {
            get
            {

                var pointsSorted = SortPoints.SortPointsArray(GetPointerArray());
                var ret = pointsSorted[0];
                return ret;
            }

        }
        public PointF GetFarestPoint
        {
            get
            {
                var pointsSorted = SortPoints.SortPointsArray(GetPointerArray());
                var ret = pointsSorted[pointsSorted.Length - 1];
                return ret;
            }

        }

        /// <summary>
        /// The index of the beginning of the polycurve. That is the original index of the point with the smallest x value.
        /// </summary>
        public int StartIndex { get { int ret = Indices[GetClosestPoint]; return ret; } }

        /// <summary>
        /// The index of the ending of the polycurve. That is the original index of the point with the biggest x value.
        /// </summary>
        public int EndIndex { get { int ret = Indices[GetFarestPoint]; return ret; } }

        /// <summary>
        /// Accumulates the matrix operation for the current point.
        /// </summary>
        /// <param name="x">The x value of the current point.</param>
        /// <param name="y">The y value of the current point.</param>
        private void SUM(float x, float y)
        {
            // Adds one point to the normal-equation sums: C[k] gets x^k for k = 0..2*GlobalO, E[k]
            // gets y*x^k for k = 0..GlobalO. With GlobalO = 2 the point (2, 3) adds 1, 2, 4, 8, 16
            // to C and 3, 6, 12 to E.
            float N1;
            int M, J;
            int MM1 = 2 * GlobalO;

            N1 = 1;

            C[0] = C[0] + N1;
            E[0] = E[0] + y;
            for (M = 1; M <= GlobalO; M++)
            {
                N1 = N1 * x;
                C[M] = C[M] + N1;
                E[M] = E[M] + y * N1;

            }
            for (J = GlobalO + 1; J <= MM1; J++)
            {
                N1 = N1 * x;
                C[J] = C[J] + N1;
            }

            NDataSet++;
        }


        /// <summary>
        /// Calculates the polynomial regression coefficients of the points.
        /// </summary>
        private void CalculateCPE()
        {
            
            // Sums are rebuilt on every call. With fewer points than GlobalO + 1 the order drops
            // to NDataSet - 1, so two points give a line; with no points nothing is solved and D
            // keeps its previous values.
            C = new float[15];
            E = new float[8];
            NDataSet = 0;
            foreach (var point in Points)
                SUM(point.X, point.Y);
            int o = GlobalO;

            if (NDataSet <= o)
                o = NDataSet - 1;

            if (o < 0)
                return;

            MATIT(o);
            MC(o);
        }

        private void MATIT(int O)
        {
            // S is the augmented system: S[i,j] is the sum of x^(i+j) and column O + 1 holds the
            // sum of y*x^i.
            for (int i = 0; i <= O; i++)
            {
                for (int j = 0; j <= O; j++)
                {
                    S[i, j] = C[i + j];
                }
                S[i, O + 1] = E[i];
            }
        }
        private void MC(int O)
        {
            int N, K, L;
            float X = 0;
            // Gaussian elimination with partial pivoting: the row with the largest absolute value
            // in column N is swapped up first. A zero pivot, as when all points share one x,
            // yields Infinity or NaN, since float division does not throw.
            for (N = 0; N <= O; N++)
            {
                X = (float)Math.Abs(S[N, N]);
                K = N;
                for (L = N + 1; L <= O; L++)
                {
                    if (X < Math.Abs(S[L, N]))
                    {
                        K = L;
                        X = (float)Math.Abs(S[K, N]);
                    }
                }
                if (N < K)
                {
                    for (int p = N; p <= O + 1; p++)
                    {
                        X = S[N, p];
                        S[N, p] = S[K, p];
                        S[K, p] = X;
                    }
                }
                for (L = N + 1; L <= O; L++)
                {
                    X = S[L, N] / S[N, N];
                    S[L, N] = 0;
                    for (int J = N + 1; J <= O + 1; J++)
                    {
                        S[L, J] = S[L, J] - (S[N, J] * X);
                    }
                }

            }
            //Back substitution - solution nachher in array D
            for (L = O; L >= 0; L--)
            {
                // D[L] ends up as the coefficient of x^L, the layout RegVal expects.
                X = S[L, O + 1];
                for (K = L + 1; K <= O; K++)
                {
                    X = X - S[L, K] * D[K];
                }
                D[L] = X / S[L, L];

            }
        }
        private void SetS(int O)
        {
            for (int i = 0; i <= O; i++)
            {
                S[i, O + 1] = E[i];
            }
        }

        /// <summary>
        /// For C = {1, 2, 3} and x = 2 this gives 1 + 4 + 12 = 17; C needs at least O + 1 entries.
        /// </summary>
        public static float RegVal(float x, float[] C, int O)
        {
            float ret = 0;
            for (int i = 0; i <= O; i++)
            {
                ret = ret + C[i] * (float)Math.Pow(x, i);
            }

            return ret;
        }
        #endregion

    }
}
