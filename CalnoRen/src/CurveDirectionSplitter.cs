using System;
using CalnoRen.Plottables;

/// <summary>
/// Splits a curve into the (x,y)-values of its forward and backward scan directions.
/// </summary>
internal sealed class CurveDirectionSplitter
{
	private double[] xup, yup, xdown, ydown;
	private bool multipleDirections;
	private Curve curve;

	/// <summary>
	/// Creates a new instance of this class from a copy of the given curve.
	/// </summary>
	/// <param name="c">Target curve to read the (x,y)-points from.</param>
	public CurveDirectionSplitter(Curve c)
	{
		// Works on a copy, because SplitCurveData corrects the indices of the curve it reads.
		curve = new Curve(c, true);
		if (!curve.HasMultipleDirections)
		{
			// With a single direction the whole curve counts as forward, and the reverse arrays
			// stay null.
			multipleDirections = false;
			xup = curve.GetXValues();
			yup = curve.GetYValues(false);
		}
		else
		{
			multipleDirections = true;
			SplitCurveData();
		}
	}

	#region "Properties"

	/// <summary>
	/// The x-axes values in the forward direction of the scan.
	/// </summary>
	public double[] ForwardXValues()
	{
		return xup;
	}

	/// <summary>
	/// The x-axes values in the backward direction of the scan.
	/// </summary>
	public double[] ReverseXValues()
	{
		return xdown;
	}

	/// <summary>
	/// The y-axes values in the forward direction of the scan.
	/// </summary>
	public double[] ForwardYValues()
	{
		return yup;
	}

	/// <summary>
	/// The y-axes values in the backward direction of the scan.
	/// </summary>
	public double[] ReverseYValues()
	{
		return ydown;
	}

	/// <summary>
	/// Indicates whether the scan contains both a forward and backward direction.
	/// </summary>
	public bool IsMultiDirection()
	{
		return multipleDirections;
	}

	#endregion

	#region "Helper methods"
	private void SplitCurveData()
	{
		// The vertex indices are corrected before they are read, so the split uses the corrected
		// positions.
		curve.CorrectIndicesCV();
		int[] indices = curve.GetVertexIndicesForCV();

		double[] x = curve.GetXValues();
		double[] y = curve.GetYValues(false);

		// The forward part includes the first vertex. With vertices 4 and 9, forward gets points 0
		// to 4 (5 points) and reverse gets points 5 to 9 (5 points).
		xup = new double[indices[0] + 1];
		yup = new double[indices[0] + 1];
		xdown = new double[indices[1] - indices[0]];
		ydown = new double[indices[1] - indices[0]];
		Array.Copy(x, 0, xup, 0, xup.Length);
		// Points after the second vertex are not copied into either part.
		Array.Copy(x, indices[0] + 1, xdown, 0, xdown.Length);
		Array.Copy(y, 0, yup, 0, yup.Length);
		Array.Copy(y, indices[0] + 1, ydown, 0, ydown.Length);
	}
	#endregion
}
