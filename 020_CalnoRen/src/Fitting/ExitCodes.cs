namespace CalnoRen.Fitting
{
	/// <summary>
	/// Exit codes for the levenbery-marquardt method and the simplex method.
	/// </summary>
	public enum ExitCodes 
	{ 
		/// <summary>
		/// Numbered from 1, so zero is not a named exit code.
		/// </summary>
		MinimumDeltaErrorTerm = 1, 
		MinimumDeltaParameters = 2, 
		MaxIterations = 3 ,
		HessianNonPositive = 4 
	};
}
