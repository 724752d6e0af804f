/*
 * Shared machinery for least-squares fitting, used by derived algorithms that implement ApplyFit
 * and ApplyFitCircuit. A general fit reads x and y data from FitOptions and works on real
 * residuals from the model, with a central-difference Jacobian. A circuit fit reads EIS data into
 * angular frequencies and complex impedances, then builds the curvature matrix and gradient from
 * impedance derivatives of the free parameters, weighting each used point through CircuitModel.
 * The circuit constructor must run before those helpers, since it prepares the parameter fit
 * arrays, the frequencies and the count of used points; SetResults then turns the final curvature
 * matrix and sum of squares into reduced chi-square and percent errors stored on the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Complex = System.Numerics.Complex;
using System.Threading;
using MathNet.Numerics.LinearAlgebra;
using CalnoRen.Fitting.Models.Circuits;
using CalnoRen.Plottables;

namespace CalnoRen.Fitting
{
    /// <summary>
    /// Base of the fitting algorithms: holds the options, data and iterations, and computes the
    /// sums of squares, Jacobians and (for circuits) the complex non-linear least squares terms.
    /// </summary>
    public abstract class FitAlgorithm
    {
        protected FitOptions _fitOptions;
        protected FitOptionsCircuit _fitOptionsCircuit;
        protected EISData _rawData;
        protected CircuitModel _circuitModel;
        protected Parameters _initCircuitParameters;
        protected double[] _initParameters;
        protected int _npars;
        /// <summary>
        /// For a circuit fit this counts only the points CircuitModel.UsePoint accepts, not every
        /// point read.
        /// </summary>
        protected int _ndata;
        /// <summary>
        /// Set only by the circuit constructor, as _omega divided by 2π, so it stays null for a
        /// general fit.
        /// </summary>
        protected Vector<double> _freq;
        protected Vector<double> _omega;
        /// <summary>
        /// Measured complex impedances, one per entry of _omega, with the imaginary sign already
        /// restored by CircuitModel.ReadData.
        /// </summary>
        protected Complex[] _rawZ;
        /// <summary>
        /// Filled by derived algorithms; its count is passed to the model as the number of
        /// iterations in SetResults.
        /// </summary>
        protected List<double[]> _iterations = new List<double[]>();
        protected CancellationToken _cancellationToken = CancellationToken.None;
        /// <summary>Progress of a circuit fit (null when nobody follows it).</summary>
        internal FitProgressReporter Progress;

        /// <summary>Fit of a general model.</summary>
        protected FitAlgorithm(FitOptions fitOptions)
        {
            _fitOptions = fitOptions;
            _initParameters = fitOptions.InitialParameters;
            // A null start array gives zero parameters, and a null XData gives zero data points.
            _npars = _initParameters?.Length ?? 0;
            _ndata = fitOptions.XData?.Length ?? 0;
        }

        /// <summary>Fit of an equivalent circuit to EIS data.</summary>
        protected FitAlgorithm(FitOptionsCircuit fitOptions)
        {
            _fitOptions = fitOptions;
            _fitOptionsCircuit = fitOptions;
            _rawData = fitOptions.RawData;
            _circuitModel = (CircuitModel)fitOptions.Model;
            _initCircuitParameters = _circuitModel.InitialParameters;
            // InitCurrentFitValues has to run first, since NextFitValues is sized from the
            // CurrentFitValues array it prepares.
            _initCircuitParameters.InitCurrentFitValues();
            _initCircuitParameters.NextFitValues = new double[_initCircuitParameters.CurrentFitValues.Length];
            _npars = _initCircuitParameters.CurrentFitValues.Length;
            var data = CircuitModel.ReadData(_rawData);
            _omega = data.Item1;
            // For example ω = 6.283 rad/s gives f = 1 Hz.
            _freq = _omega / (2 * Math.PI);
            _rawZ = data.Item2;
            // Example: 50 points with AllDataPoints off and 5 entries of SelectedDataPoints false
            // gives 45.
            _ndata = Enumerable.Range(0, _rawZ.Length).Count(k => CircuitModel.UsePoint(fitOptions, k));
            // Hands the model the same angular frequencies the fit uses.
            _circuitModel.InitOmega(_omega);
            // Replaces the general start values with the full circuit values, fixed ones included.
            _fitOptions.InitialParameters = _initCircuitParameters.CurrentValues;
        }

        /// <summary>The result of the last fit.</summary>
        public FitResult FitResult { get; protected set; }

        /// <summary>Parameter values of every iteration.</summary>
        public List<double[]> Iterations => _iterations;

        /// <summary>Fits a general model.</summary>
        public abstract FitResult ApplyFit();

        /// <summary>Fits the circuit model; the result is in <see cref="FitResult"/>.</summary>
        public abstract void ApplyFitCircuit();

        /// <summary>Angular frequencies of the data frequencies.</summary>
        protected double[] Frequency2Omega()
        {
            // Converts _freq back to angular frequency; in a circuit fit this reproduces the
            // _omega values.
            return _freq.Select(f => 2 * Math.PI * f).ToArray();
        }

        /// <summary>Stores the result statistics of a circuit fit in the model.</summary>
        protected void SetResults(Matrix<double> alpha, int exitCode, double ss)
        {
            // Degrees of freedom, e.g. 45 used points and 4 fitted parameters give 40.
            int dof = _ndata - _npars - 1;
            double[] errors = null;
            try
            {
                // Covariance is the inverse curvature matrix scaled by the reduced chi-square
                // ss/dof.
                var cov = alpha.Inverse() * (ss / dof);
                var values = _initCircuitParameters.CurrentFitValues;
                // Standard deviations as percent of each current fit value, e.g. a deviation of 2
                // on a value of 100 gives 2.
                errors = cov.Diagonal().PointwiseSqrt().Select((sd, i) => 100 * sd / values[i]).ToArray();
            }
            catch (Exception) { }
            // If inversion or the statistics threw, errors is still null here and the model
            // receives null errors with the other results.
            _circuitModel.SetFitResults(ss / dof, errors, _iterations.Count, exitCode);
        }

        #region general model

        protected void GetResidualVector(double[] x, double[] y, Vector<double> parameters, ref Vector<double> residuals)
        {
            // Copies the model residuals into the caller's vector, which must be at least as long
            // as the residual array.
            var r = _fitOptions.Model.GetResidualValues(parameters.ToArray(), x, y);
            for (int i = 0; i < r.Length; i++)
                residuals[i] = r[i];
        }

        protected void GetSS(int ndata, double[] x, double[] y, Vector<double> parameters, ref double ss)
        {
            var r = _fitOptions.Model.GetResidualValues(parameters.ToArray(), x, y);
            ss = 0;
            // Sums the squares of only the first ndata residuals, capped by how many the model
            // returned.
            for (int i = 0; i < ndata && i < r.Length; i++)
                ss += r[i] * r[i];
        }

        /// <summary>Jacobian of the residuals by central differences.</summary>
        protected void GetJacobian(double[] x, double[] y, Vector<double> parameters, ref Matrix<double> jacobian)
        {
            var p = parameters.ToArray();
            for (int j = 0; j < p.Length; j++)
            {
                double h = Step(p[j]);
                double keep = p[j];
                p[j] = keep + h;
                var rp = _fitOptions.Model.GetResidualValues(p, x, y);
                p[j] = keep - h;
                var rm = _fitOptions.Model.GetResidualValues(p, x, y);
                // Restoring p[j] makes each column perturb only its own parameter.
                p[j] = keep;
                for (int i = 0; i < rp.Length; i++)
                    jacobian[i, j] = (rp[i] - rm[i]) / (2 * h);
            }
        }

        /// <summary>
        /// Step relative to the value, e.g. 200 gives h = 2e-4; the 1e-12 floor means a zero value
        /// gives h = 1e-18 rather than 0, which would divide by zero.
        /// </summary>
        private static double Step(double value) => 1e-6 * Math.Max(Math.Abs(value), 1e-12);

        #endregion

        #region circuit model

        /// <summary>Weighted sum of squares of the circuit at the given (all) parameter values.</summary>
        protected void GetCLNSS(CircuitModel model, int ndata, Vector<double> omega, Complex[] rawZ, double[] values, ref double ss)
        {
            // The sum comes from the model's WeightedSS with the circuit options, so point
            // selection and weights match the curvature and gradient terms.
            ss = model.WeightedSS(values, omega, rawZ, _fitOptionsCircuit);
        }

        /// <summary>Derivatives of the model impedance to the free parameters, per data point.</summary>
        private Complex[,] ImpedanceDerivatives(CircuitModel model, Vector<double> omega, Parameters parameters)
        {
            var values = parameters.CurrentValues;
            // Column j of the result belongs to the j-th non-fixed parameter; fixed parameters get
            // no column.
            var free = Enumerable.Range(0, parameters.Count).Where(i => !parameters[i].Fixed).ToArray();
            var d = new Complex[omega.Count, free.Length];
            for (int j = 0; j < free.Length; j++)
            {
                int i = free[j];
                double keep = values[i], h = Step(keep);
                for (int k = 0; k < omega.Count; k++)
                {
                    values[i] = keep + h;
                    var zp = model.Impedance(values, omega[k]);
                    values[i] = keep - h;
                    var zm = model.Impedance(values, omega[k]);
                    d[k, j] = (zp - zm) / (2 * h);
                }
                // Each value is perturbed in the array read from CurrentValues and set back before
                // the next parameter, so the array ends as it was read.
                values[i] = keep;
            }
            return d;
        }

        /// <summary>Curvature matrix JᵀWJ of the free parameters.</summary>
        protected void GetCLNSAlphaCircuit(CircuitModel model, int ndata, Vector<double> omega, Complex[] rawZ, Parameters parameters, ref Matrix<double> alpha)
        {
            var d = ImpedanceDerivatives(model, omega, parameters);
            int n = d.GetLength(1);
            // Cleared first because the loop only accumulates.
            alpha.Clear();
            for (int k = 0; k < rawZ.Length; k++)
            {
                // Skipped points add nothing, matching how _ndata was counted.
                if (!CircuitModel.UsePoint(_fitOptionsCircuit, k)) continue;
                CircuitModel.Weights(_fitOptionsCircuit, rawZ[k], out double wr, out double wi);
                for (int a = 0; a < n; a++)
                    for (int b = 0; b < n; b++)
                        alpha[a, b] += wr * d[k, a].Real * d[k, b].Real + wi * d[k, a].Imaginary * d[k, b].Imaginary;
            }
        }

        /// <summary>Gradient term JᵀW(Zdata - Zmodel) of the free parameters.</summary>
        protected void GetCLNSBetaCircuit(CircuitModel model, int ndata, Vector<double> omega, Complex[] rawZ, Parameters parameters, ref Vector<double> beta)
        {
            var d = ImpedanceDerivatives(model, omega, parameters);
            var values = parameters.CurrentValues;
            int n = d.GetLength(1);
            beta.Clear();
            for (int k = 0; k < rawZ.Length; k++)
            {
                if (!CircuitModel.UsePoint(_fitOptionsCircuit, k)) continue;
                CircuitModel.Weights(_fitOptionsCircuit, rawZ[k], out double wr, out double wi);
                // Residual is data minus model, so a positive beta component means raising that
                // parameter lowers the weighted sum of squares.
                var r = rawZ[k] - model.Impedance(values, omega[k]);
                for (int a = 0; a < n; a++)
                    beta[a] += wr * r.Real * d[k, a].Real + wi * r.Imaginary * d[k, a].Imaginary;
            }
        }

        #endregion
    }
}
