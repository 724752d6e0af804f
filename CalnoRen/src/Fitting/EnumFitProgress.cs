namespace CalnoRen.Fitting
{
    /// <summary>
    /// Fit progress status.
    ///  </summary>
    public enum EnumFitProgress
    {
        /// <summary> The fit has started. </summary>
        Started,

        /// <summary> A nonlinear fit iteration has occurred. </summary>
        FitIterated,

        /// <summary> CancelFit has been called. </summary>
        Cancelled,

        /// <summary> The fit has finished. </summary>
        Finished,
    }
}
