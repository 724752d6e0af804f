namespace CalnoRen.Plottables
{
	/// <summary>
	/// Direction of the series of values in a curve.
	/// </summary>
	public enum CurveDirection
	{
		/// <summary>
		/// The values of the x-axis are in ascending order.
		/// </summary>
		Ascending=1,

		/// <summary>
		/// The values of the x-axis are in descending order.
		/// </summary>
		Descending= -1,
	}	
}
