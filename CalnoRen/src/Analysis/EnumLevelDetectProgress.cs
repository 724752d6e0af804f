namespace CalnoRen.Analysis
{
	/// <summary> Validation progress. </summary>
	public enum EnumLevelDetectProgress
	{
		/// <summary> Measurements validation has started. </summary>
		Started,

		/// <summary> Bins are initialised for each curve. </summary>
		InitialisedBins,

		/// <summary> Instrumes stats were accumulated for each curve. </summary>
		ProcessingCurve,

		/// <summary> Measurements validation finished. </summary>
		CurveProcessed,

		/// <summary> Merges possible levels and checks peak area for level passed peak area. </summary>
		MergingPossibleLevels,

		/// <summary> May be level detected in measurements. </summary>
		PossibleLevelDetected,

		/// <summary> Measurements validation cancelled. </summary>
		Cancelled,

		/// <summary> Measurements validation finished. </summary>
		Finished,

		/// <summary> Error due to exception. </summary>
		Error
	}
}
