using System;
using System.Diagnostics;

namespace CalnoRen.Fitting
{
	/// <summary>
	/// Progress class used to give real-time progress update for circuit fitting routines.
	/// </summary>
	public class FitProgress: Progress<FitProgressUpdate>
	{
		/// <summary>
		/// The underlying <see cref="FitAlgorithm"/>
		/// </summary>
		public FitAlgorithm FitAlgorithm;
		/// <summary>
		/// The <see cref="FitOptionsCircuit"/>
		/// </summary>
		public FitOptionsCircuit FitOptions;
		/// <summary>
		/// Stays null until the fitting routine attaches it; until then Cancel does nothing.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Action CancelAction = null;
		/// <summary>
		/// Initializes a new instance of the <see cref="FitProgress"/> class.
		/// </summary>
		public FitProgress(){}
		/// <summary>
		/// Cancel the fitting routine.
		/// </summary>
		public void Cancel()
		{
			// A null check keeps Cancel harmless before a fit starts or when none is attached.
			if (CancelAction != null) { CancelAction(); }
		}
	}

	/// <summary>
	/// Represents a progress update of a circuit fitting.
	/// </summary>
	public class FitProgressUpdate
	{
		/// <summary>
		/// The parameterless form always marks the start of a fit, with zero iterations and no
		/// result.
		/// </summary>
		internal FitProgressUpdate()
		{
			Progress = EnumFitProgress.Started;
		}
		/// <summary>
		/// Reports an iteration count only; Result stays null for these updates.
		/// </summary>
		internal FitProgressUpdate(int nIterations)
		{
			Progress = EnumFitProgress.FitIterated;
			NIterations = nIterations;
		}
		/// <summary>
		/// The caller supplies the final state, so this one constructor serves any completion
		/// outcome that carries a result.
		/// </summary>
		internal FitProgressUpdate(FitResult fr, EnumFitProgress fitComplete)
		{
			Progress = fitComplete;
			Result = fr;
		}
		/// <summary>
		/// Indicates what happened (eg. new iteration started).
		/// </summary>
		public readonly EnumFitProgress Progress;
		/// <summary>
		/// Current number of iterations.
		/// </summary>
		public readonly int NIterations = 0;
		/// <summary>
		/// Fit result.
		/// </summary>
		public readonly FitResult Result = null;
	}
}
