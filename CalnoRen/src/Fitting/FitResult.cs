using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace CalnoRen.Fitting
{
    public class FitResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FitResult"/> class.
        /// </summary>
        /// <param name="iterations">The iterations.</param>
        /// <param name="alphaCNLS">The curvature matrix.</param>
        /// <param name="residualSS">The sum of squares for the residuals.</param>
        /// <param name="nSamples">The number of samples used in the fit.</param>
        public FitResult(List<double[]> iterations, Matrix<double> alphaCNLS, double residualSS, int nSamples, int exitCode)
        {
            this.iterations = iterations;
            // FinalParameters is the last entry of this list, so the list must hold at least one
            // parameter set before any member below reads it.
            this.nIterations = iterations.Count;

            //degrees of freedom
            int dof = nSamples - this.FinalParameters.Length - 1;
            // Reduced chi-square: with 100 samples, 4 parameters and a residual sum of 50, dof is
            // 95 and chiSq is about 0.526. If nSamples is at most the parameter count plus one,
            // dof is zero or negative and the result is infinite or negative.
            this.chiSq = residualSS / dof;

            //Calculate estimated parameter error.
            Matrix<double> CovM = alphaCNLS.Inverse();
            // Scaling the inverse curvature matrix by the reduced chi-square gives the parameter
            // covariance; the square roots of its diagonal are the absolute standard deviations.
            Matrix<double> CovP = CovM.Multiply(this.chiSq);

            Vector<double> diag = CovP.Diagonal();
            this.parameterSDs = diag.PointwiseSqrt().ToArray();
            for (var i = 0; i < this.FinalParameters.Length; i++)
            {
                // Expressed as a percentage of the parameter value: an SD of 0.02 on a value of 4
                // becomes 0.5. A parameter of zero gives an infinite or NaN entry.
                this.parameterSDs[i] = 100 * this.parameterSDs[i] / this.FinalParameters[i];
            }

            this.exitCode = exitCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FitResult"/> class.
        /// </summary>
        /// <param name="iterations">The iterations.</param>
        /// <param name="alphaCNLS">The curvature matrix.</param>
        /// <param name="residualSS">The sum of squares for the residuals.</param>
        /// <param name="nSamples">The number of datapoints used in the fit.</param>
        public FitResult(Parameters parameters, List<double[]> iterations, Matrix<double> alphaCNLS, double residualSS, int nSamples, int exitCode)
        {
            this.iterations = iterations;
            this.nIterations = iterations.Count;

            //degrees of freedom
            int dof = nSamples - this.FinalParameters.Length - 1;
            this.chiSq = residualSS / dof;

            //Calculate estimated parameter error.
            Matrix<double> CovM = alphaCNLS.Inverse();
            Matrix<double> CovP = CovM.Multiply(this.chiSq);

            Vector<double> diag = CovP.Diagonal();
            double[] sds = diag.PointwiseSqrt().ToArray();
            this.parameterSDs = new double[this.FinalParameters.Length];
            // The curvature matrix only covers free parameters, so ii advances only on free ones
            // and maps each free parameter to its row in sds, while i walks all parameters.
            for (int i = 0, ii = 0; i < this.FinalParameters.Length; i++)
            {
                if (!parameters[i].Fixed)
                {
                    this.parameterSDs[i] = 100 * sds[ii] / this.FinalParameters[i];
                    ii++;
                }
                else
                {
                    // Fixed parameters have no variance, so NaN marks them as not estimated.
                    this.parameterSDs[i] = double.NaN;
                }
            }

            this.exitCode = exitCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FitResult"/> class.
        /// </summary>
        /// <param name="iterations">The iterations.</param>
        /// <param name="residualSS">The sum of squares for the residuals.</param>
        /// <param name="nSamples">The number of samples used in the fit.</param>
        public FitResult(List<double[]> iterations, double residualSS, int nSamples, int exitCode)
        {
            // This overload has no curvature matrix, so ParameterSDs stays null.
            this.iterations = iterations;
            this.nIterations = iterations.Count;

            //degrees of freedom
            int dof = nSamples - this.FinalParameters.Length - 1;
            this.chiSq = residualSS / dof;

            this.exitCode = exitCode;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<double[]> iterations;
        /// <summary>
        /// Gets the iterations.
        /// </summary>
        /// <value>
        /// The iterations.
        /// </value>
        public List<double[]> Iterations { get { return this.iterations; } }

        /// <summary>
        /// Gets the final parameters.
        /// </summary>
        /// <value>
        /// The final parameters.
        /// </value>
        public double[] FinalParameters { get { return this.iterations.Last(); } }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double[] parameterSDs;
        /// <summary>
        /// Gets the final parameters Standard deviations in percent of value.
        /// </summary>
        /// <value>
        /// The final parameters.
        /// </value>
        public double[] ParameterSDs { get { return this.parameterSDs; } }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int nIterations;
        /// <summary>
        /// Gets the n number of iterations.
        /// </summary>
        /// <value>
        /// The n iterations.
        /// </value>
        public int NIterations { get { return this.nIterations; } }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double chiSq;
        /// <summary>
        /// Gets the chi sq.
        /// </summary>
        /// <value>
        /// The chi sq.
        /// </value>
        public double ChiSq { get { return this.chiSq; } }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int exitCode;
        /// <summary>
        /// The stored int is cast on read; the fitter also produces the literal codes 1, 2 and 3,
        /// which must match ExitCodes members.
        /// </summary>
        public ExitCodes ExitCode { get { return (ExitCodes)(this.exitCode); } }
    }
}
