/*
 * Finds level segments in a curve. It counts points where the Y change over a window of le points
 * exceeds ymin in the curve's direction, then uses a derivative from
 * MathFunctions.CalculateDerivative to pick the three indices of each level. Each Level keeps only
 * those indices and reads its X, Y and label from the parent curve on every access. The list is
 * filled once, in the constructor.
 */
using System;
using System.Collections.Generic;
using CalnoRen.Plottables;
using CalnoRen.Data;
using CalnoRen.Calculations;

namespace CalnoRen
{
	public class CFALevelList : System.Collections.IEnumerable
	{

		List<Level> myLevels = new List<Level>();
		public readonly Curve Curve;

		public class Level
		{
			internal Level(Curve c, int ix, int ima, int ie)
			{
				this.ixs = ix;
				this.imax = ima;
				this.ixe = ie;

				parentCurve = c;
			} 

			internal int ixs;
			internal int imax;
			internal int ixe;

			public string Label
			{
				get
				{
					return parentCurve.YUnit.Format(LevelY);
				}
			}
			public float LeftX
			{
				get
				{
					return (float)parentCurve.GetXValue(ixs);
				}
			}
			public float RightX
			{
				get
				{
					return (float)parentCurve.GetXValue(ixe);
				}
			}
			public float LeftY
			{
				get
				{
					return (float)parentCurve.GetYValue(ixs);
				}
			}
			public float RightY
			{
				get
				{
					return (float)parentCurve.GetYValue(ixe);
				}
			}
			public float LevelX
			{
				get
				{
					return (float)parentCurve.GetXValue(imax);
				}
			}
			public float LevelY
			{
				get
				{
					return (float)parentCurve.GetYValue(imax);
				}
			}

			Curve parentCurve;
		}

		public CFALevelList(Curve c, double pxmin, double pymin)
		{

			Curve = c;

			CreateLevelList(pxmin, pymin);
		}
		public void Clear()
		{
			myLevels.Clear();
		}
		public Level this[int i]
		{
			get
			{
				return myLevels[i];
			}
		}
		public int nLevels
		{
			get
			{
				return myLevels.Count;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return myLevels.GetEnumerator();
		}

		void CreateLevelList(double xmin, double ymin)
		{

			// Curves with fewer than 11 points leave the list empty.
			if (this.Curve.NPoints < 11) return;

			double[] v;
			int ls;
			int le;
			int ic;
			int k;
			int i;
			int imax = 0;
			int ilx = 1;
			int llx = 0;
			int lxs = 0;
			int lxe = 0;
			double lmean, hmean;

			ls = 0;
			llx = 0;
			lxs = 0;
			lxe = 0;

			// Window width in points is xmin divided by the spacing of the first two X values. For
			// example, xmin 0.05 with a step of 0.01 gives le 5.
			le = (int)Math.Abs(xmin / (Curve.GetXValue(1) - Curve.GetXValue(0)));
			v = MathFunctions.CalculateDerivative(EnumDirection.Ascending, Curve.GetYValues(), 0, Curve.NPoints - 1, 4);

			// The first entry starts with all indices 0, and its imax is changed after the scan.
			myLevels.Add(new Level(Curve, llx, lxs, lxe));

			for (i = le; i < Curve.NPoints; i++)
			{

				// The direction sign makes rises along the curve's direction count. ls is not
				// reset when a point fails, so matching points need not be consecutive.
				if ((int)Curve.GetDirection(EnumAxes.Yaxis, i) * (Curve.GetYValue(i) - Curve.GetYValue(i - le)) > ymin)
				{

					ls++;
				}
				// Once le points have counted, llx becomes the lowest derivative from ilx up to i.
				// lxe becomes the highest derivative from there, but at least le+1, up to i+le.
				if (ls == le)
				{

					imax = i;
					lmean = 1e30;
					llx = ilx;
					for (ic = ilx; ic <= imax && ic < v.Length; ic++)
					{
						if (v[ic] < lmean)
						{
							lmean = v[ic];
							llx = ic;
						}
					}
					k = llx;
					if (k < le + 1) k = le + 1;

					hmean = -1e30;
					for (ic = k; ic <= imax + le && ic < v.Length; ic++)
					{
						if (v[ic] > hmean)
						{
							hmean = v[ic];
							lxe = ic;
						}
					}
					k = lxe;
					if (k < le + 1) k = le + 1;

					ic = k;
					ls = 0;
					// Moves ahead until three points fall below ymin/2, then until three more
					// exceed ymin. The index reached bounds the search for lxs, the lowest
					// derivative after lxe.
					for (ic = k; ic < Curve.NPoints && !(ls > 2); ic++)
					{
						if ((int)Curve.GetDirection(EnumAxes.Yaxis, ic) * (Curve.GetYValue(ic) - Curve.GetYValue(ic - le)) < ymin / 2.0)
						{
							ls++;
						}
					}
					ls = 0;
					for (ic = ic; ic < Curve.NPoints && !(ls > 2); ic++)
					{
						if ((int)Curve.GetDirection(EnumAxes.Yaxis, ic) * (Curve.GetYValue(ic) - Curve.GetYValue(ic - le)) > ymin)
						{
							ls++;
						}
					}
					imax = ic;

					lmean = 1e30;
					for (ic = k; ic < imax && ic < v.Length; ic++)
					{
						if (v[ic] < lmean)
						{
							lmean = v[ic];
							lxs = ic;
						}
					}
					ilx = lxs;
					// Scanning resumes from lxs, and the loop increment moves i to lxs+1.
					i = ilx;
					myLevels.Add(new Level(Curve, llx, lxs, lxe));

					// Stops once 101 entries exist, the first entry included.
					if (myLevels.Count > 100) break;
				}
			}

		
			// The first entry's imax becomes the second entry's start index, so its LevelX and
			// LevelY read that point.
			if (this.nLevels > 1)
				this[0].imax = this[1].ixs;
		}

	}
}
