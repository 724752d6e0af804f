using CalnoRen.Fitting.Models.Circuits;

namespace CalnoRen.Fitting
{
    public interface IModelBase
    {
        /// <summary>
        /// Extra information about the model and what its parameters represent. 
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Length that the parameters arrays are expected to have.
        /// </summary>
        int NParameters { get; }

        /// <summary>
        /// Calculate the square of the error for a point, needed for the fit.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        double EvaluatePointError(double[] parameters);

        /// <summary>
        /// Overload that takes the circuit fit options into account.
        /// </summary>
        double EvaluatePointError(double[] parameters, FitOptionsCircuit fitOptionsCircuit);
        /// <summary>
        /// Model values at each x for the given parameters.
        /// </summary>
        double[] GetValues(double[] parameters, double[] x);
        /// <summary>
        /// Residuals between the model and y at each x.
        /// </summary>
        double[] GetResidualValues(double[] parameters, double[] x, double[] y);
    }
}
