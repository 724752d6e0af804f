using System;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using CalnoRen.Analysis;

namespace CalnoRen.Analysis
{
    /// <summary> Type of peak. </summary>
    public enum PeakType
    {
        /// <summary> Peak detection by algorithm. </summary>
        AutoPeak,

        /// <summary> Manually specified by the user. </summary>
        ManualPeak,

        /// <summary>
        /// Peak whose baseline is not a straight line.
        /// </summary>
        NonLinearBaselinePeak
    }

    /// <summary>
    /// Information about a peak found in a measurement curve.
    /// </summary>
	public interface Peak
	{
		/// <summary>
		/// Curve on which the peak was found.
		/// </summary>
		Curve Curve { get; }
		PeakType PeakType { get; }
		string AnalyteName { get; set; }
		/// <summary>
		/// Left, peak and right points span the peak from start through top to end.
		/// </summary>
		double LeftX { get; }
		double LeftY { get; }
		double PeakX { get; }
		double PeakY { get; }

		/// <summary> Height of the peak, with respect to the height of the baseline at that location. </summary>
		/// <remarks> If the peak has a negative height, this value is 0. An absolute value
		/// can be obtained via <see cref="PeakY"/> </remarks>
		double PeakValue { get; }
		double RightX { get; }
		double RightY { get; }
		/// <summary>
		/// Area enclosed between the curve and the baseline.
		/// </summary>
		double Area { get; }
		double Width { get; }
		/// <summary>
		/// Vertical offset applied to the peak values.
		/// </summary>
		double OffsetY{ get; }

		/// <summary> Value at which the total sum of the positive derivative values and negative derivative values is at its maximum. </summary>
		double MaximumOfDerivativeSum { get; }

		/// <summary> Value at which the sum of the positive derivative values is at its maximum. </summary>
		double MaximumOfDerivativePos { get; }

		/// <summary> Value at which the sum of the negative derivative values is at its minimum. </summary>
		double MaximumOfDerivativeNeg { get; }
		string Label { get; }
		/// <summary>
		/// Indices into the curve data for the left, top and right points.
		/// </summary>
		int LeftIndex { get; }
		int PeakIndex { get; }
		int RightIndex { get; }
		/// <summary>
		/// Serialized form of the peak, exposed as a property rather than a method.
		/// </summary>
		JsonBag ToJsonBag { get; }
		string Notes { get; set; }

		/// <summary> Date the peak analysis was performed. </summary>
		/// <remarks> This field is used in the writing of peak xml lists only. </remarks>
		DateTime? DateTime { get; }
	}		
}
