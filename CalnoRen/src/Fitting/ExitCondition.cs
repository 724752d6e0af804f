namespace CalnoRen.Fitting
{
    /// <summary> Exit conditions for the Levenberg-Marquardt algorithm. </summary>
    public enum ExitCondition
    {
        /// <summary> No exit condition, still fitting. </summary>
        None,

        /// <summary> Relative gradient is small enough. </summary>
        RelativeGradient,

        /// <summary> Not possible to reduce errorF. </summary>
        LackOfProgress,

        /// <summary> Gradient is small enough. </summary>
        AbsoluteGradient,

        /// <summary> Reached iteration where result meets weak Wolfe conditions. </summary>
        WeakWolfeCriteria,

        /// <summary> The component of the gradient in the direction of search is small
        /// relative to the step size. </summary>
        BoundTolerance,

        /// <summary> Reached iteration where result meets strong Wolfe conditions. </summary>
        StrongWolfeCriteria,

        /// <summary> Successfully converged. </summary>
        Converged,
    }
}
