namespace CalnoRen.Fitting
{
	/// <summary>
	/// Exit codes for the levenbery-marquardt method and the simplex method.
	/// </summary>
	public enum ExitCodes 
	{ 
		/// <summary>
		/// Zero means the fit goes on; the stop reasons are numbered from 1.
		/// </summary>
		NotYetConverged = 0,
		MinimumDeltaErrorTerm = 1, 
		MinimumDeltaParameters = 2, 
		MaxIterations = 3 ,
		HessianNonPositive = 4,
		IllConditioned = HessianNonPositive,
		UserCancelled = 5
	};
}
