namespace CalnoRen.Fitting
{
    /// <summary>
    /// Options of a fit: the data, the model with its start values, and the stop criteria and
    /// damping of the fitting algorithms.
    /// </summary>
    public class FitOptions
    {
        public FitOptions()
        {
        }

        public FitOptions(double[] xData, double[] yData, IModelBase model, double[] initialParameters)
        {
            XData = xData;
            YData = yData;
            Model = model;
            InitialParameters = initialParameters;
        }

        public double[] XData;
        public double[] YData;
        /// <summary>The model that is fitted.</summary>
        public IModelBase Model;
        /// <summary>Start values of the parameters.</summary>
        public double[] InitialParameters;

        /// <summary>Start damping of Levenberg-Marquardt.</summary>
        public double Lambda = 0.01;
        /// <summary>Factor by which the damping is lowered after a good step and raised after a bad one.</summary>
        public double LambdaFactor = 10;
        /// <summary>The fit stops when the error changes less than this.</summary>
        public double MinimumDeltaErrorTerm = 1e-9;
        public bool EnableMinimunDeltaErrorTerm = true;
        /// <summary>The fit stops when the parameters change less than this (Euclidean norm).</summary>
        public double MinimumDeltaParameters = 1e-12;
        public bool EnableMinimunDeltaParameters = true;
        public int MaxIterations = 500;
        /// <summary>Relative spread of the simplex values at which Nelder-Mead stops.</summary>
        public double ConvergenceTolerance = 1e-8;
    }
}
