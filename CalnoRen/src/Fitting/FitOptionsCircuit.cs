using CalnoRen.Plottables;
using System.Diagnostics;

namespace CalnoRen.Fitting
{
	/// <summary>
	/// Options class for equivalent circuit model.
	/// </summary>
	public class FitOptionsCircuit: FitOptions
	{
		#region Fitting
		/// <summary>
		/// Hidden from the debugger so only the RawData property shows; the field itself holds a
		/// reference that the getter hands back as is, not a copy.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		EISData rawData;
		/// <summary>
		/// Gets or sets the raw EIS-data.
		/// </summary>
		/// <value>
		/// The raw EIS-data.
		/// </value>
		public EISData RawData
		{ get { var result = rawData; return result; } set { rawData = value; } }
		/// <summary>
		/// The type of weighting
		/// </summary>
		public enum Weighting
		{
			/// <summary>
			/// No weighting
			/// </summary>
			Unit,
			/// <summary>
			/// Modulus-weighted
			/// </summary>
			Modulus,
			/// <summary>
			/// Proportional-weighted
			/// </summary>
			Proportional
		}
		/// <summary>
		/// Defaults to Modulus weighting when the caller never sets Weight.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Weighting weight = Weighting.Modulus;
		/// <summary>
		/// Gets or sets the weighting.
		/// </summary>
		/// <value>
		/// The weighting.
		/// </value>
		public Weighting Weight
		{ get { var result = weight; return result; } set { weight = value; } }
		/// <summary>
		/// The type of the fit
		/// </summary>
		public enum FitTypes
		{
			/// <summary>
			/// Fit only real impedance
			/// </summary>
			Real,
			/// <summary>
			/// Fit only imaginary impedance
			/// </summary>
			Imaginary,
			/// <summary>
			/// Complex least-squares fit
			/// </summary>
			Complex
		}
		/// <summary>
		/// Defaults to a complex fit, using both real and imaginary parts, unless another type is
		/// chosen.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		FitTypes fitType = FitTypes.Complex;
		/// <summary>
		/// Gets or sets the fit type.
		/// </summary>
		/// <value>
		/// The type of the fit.
		/// </value>
		public FitTypes FitType
		{ get { var result = fitType; return result; } set { fitType = value; } }
		/// <summary>
		/// Defaults to true, so every point is used until this is cleared; SelectedDataPoints only
		/// matters when this is false.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool allDataPoints = true;
		/// <summary>
		/// Gets or sets a value indicating whether to include all datapoints.
		/// </summary>
		/// <value>
		///   <c>true</c> include all datapoints; otherwise, <c>false</c>.
		/// </value>
		public bool AllDataPoints
		{ get { var result = allDataPoints; return result; } set { allDataPoints = value; } }
		/// <summary>
		/// Starts null and is never sized or checked against RawData here, so callers must keep its
		/// length matched to the data.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool[] selectedDataPoints;
		/// <summary>
		/// Gets or sets the selected datapoints.
		/// </summary>
		/// <value>
		/// The selected datapoints.
		/// </value>
		public bool[] SelectedDataPoints
		{ get { var result = selectedDataPoints; return result; } set { selectedDataPoints = value; } }
		#endregion
	}
}
