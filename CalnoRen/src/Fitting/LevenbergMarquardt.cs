/*
 * Fits model parameters by Levenberg–Marquardt, either as a bounded circuit fit over impedance
 * data or as an unbounded fit over X/Y data. Each pass builds a curvature matrix and gradient,
 * damps the diagonal, solves by Cholesky, scores the trial point by its residual sum of squares
 * and keeps it only if that sum drops. Every visited point goes into the shared _iterations list,
 * whose count also drives the iteration limit. The circuit fit reruns the loop while free
 * parameters leave their bounds, clamping between runs, and reports progress and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;

namespace CalnoRen.Fitting
{
    public class LevenbergMarquardt : FitAlgorithm
    {
        public LevenbergMarquardt(FitOptions fitOptions) : base(fitOptions) { }

        public LevenbergMarquardt(FitOptionsCircuit fitOptions) : base(fitOptions) { }

        /// <summary>
        /// Apply circuit Fit.
        /// </summary>
        public override void ApplyFitCircuit()
        {
            // Without a valid hash no fit runs, and the cancellation report carries whatever
            // FitResult is already set.
            if (!this._rawData.ValidHash)
            {
                //invalid fit hash, no fit possible.
                Progress?.ReportCancelled(this.FitResult);
                return;
            }

            // Allows at most 25 full LM runs, and each later run starts from the values clamped by
            // convergenceIsOk.
            int N = 25;
            Tuple<Matrix<double>, int, double> result = new Tuple<Matrix<double>, int, double>(null, 0, 0d);
            while (N > 0)
            {
                result = LMiterationCircuit();
                if (this._cancellationToken.IsCancellationRequested) { break; }

                // The short-circuit check clamps only up to the first out-of-bounds value, which
                // is enough to force another run. The iteration limit ends all retries because
                // _iterations is not cleared between runs, so the limit counts points from every
                // run together.
                if ((convergenceIsOk(false) == true)  || (result.Item2 ==  (int)ExitCodes.MaxIterations)) { break; }
                N--;
            }
            // This pass clamps every free value. If any value moved, the curvature matrix and sum
            // of squares from the last run describe the point before clamping, so both are
            // recomputed here and only the exit code is kept.
            if (convergenceIsOk(true) == false) {
                Matrix<double> alphaCNLS = new DenseMatrix(this._npars);
                GetCLNSAlphaCircuit(this._circuitModel, this._ndata, this._omega, this._rawZ, this._initCircuitParameters, ref alphaCNLS);

                double ss = 0;
                GetCLNSS(this._circuitModel, this._ndata, _omega, _rawZ, _initCircuitParameters.CurrentValues, ref ss);

                result = new Tuple<Matrix<double>, int, double>(alphaCNLS, result.Item2, ss);
                // Appending the clamped values makes them the last entry, which FitResult reads as
                // FinalParameters.
                _iterations.Add(_initCircuitParameters.CurrentValues);
            }
            else
            {
                _iterations.Add(_initCircuitParameters.CurrentValues);
            }

            SetResults(result.Item1, result.Item2, result.Item3);

            // FitResult divides the sum of squares by nSamples minus the parameter count minus
            // one. It gives percent standard deviations from the inverted matrix and NaN for fixed
            // parameters.
            this.FitResult = new FitResult(this._initCircuitParameters, this.Iterations, result.Item1, result.Item3, this._ndata, result.Item2);

            if (_cancellationToken.IsCancellationRequested)
                Progress?.ReportCancelled(this.FitResult);
            else
                Progress?.ReportFinished(this.FitResult);
        }

        /// <summary>
        /// Fit a linear equation to data points using the Levenberg Marquardt algorithm
        /// </summary>
        /// <returns></returns>
        public override FitResult ApplyFit()
        {
            Tuple<Matrix<double>, int, double> result = new Tuple<Matrix<double>, int, double>(null, 0, 0d);

            // This path has no bounds, retries or cancellation.
            result = LMiteration();

            this.FitResult = new FitResult(this.Iterations, result.Item1, result.Item3, this._ndata, result.Item2);

            return this.FitResult;
        }

        private bool convergenceIsOk(bool checkAll)
        {
            bool isOk = true;
            // Because convergenceIsOk(i) is evaluated first, it runs for every index, so each
            // value gets clamped.
            if(checkAll)
            {
                for (var i = 0; i < _npars ; i++)
                    isOk = convergenceIsOk(i) && isOk;
            }
            else
            {
                // This loop short-circuits, so after the first out-of-bounds value the later
                // indices are neither checked nor clamped. With three values and index 0 too
                // large, only index 0 is clamped and false is returned.
                for (var i = 0; i < _npars; i++)
                    isOk = isOk && convergenceIsOk(i);
            }

            return isOk;
        }

        /// <summary>
        /// Clamps fit value i into its parameter's bounds and returns whether it was already inside
        /// them.
        /// </summary>
        private bool convergenceIsOk(int i)
        {
            bool isOk = true;
            double value = _initCircuitParameters.CurrentFitValues[i];
            double max = 0;
            double min = 0;
            int j = 0;
            // j advances only over non-fixed parameters, so fit value i takes the MinValue and
            // MaxValue of the i-th free parameter.
            foreach(Parameter p in _initCircuitParameters)
            {
                if(!p.Fixed)
                {
                    if (i == j)
                    {
                        max = p.MaxValue;
                        min = p.MinValue;
                        break;
                    }
                    j++;
                }
            }

            if(value > max)
            {
                value = max;
                isOk = false;
            }
            else if (value < min)
            {
                value = min;
                isOk = false;
            }

            // The value is written back even when in bounds, so CurrentFitValues always ends
            // clamped.
            _initCircuitParameters.CurrentFitValues[i] = value;

            return isOk;
        }

        private Tuple<Matrix<double>, int, double> LMiterationCircuit()
        {
            // Damping restarts from the configured Lambda on each call, so every outer retry
            // begins with the same damping.
            double Lambda = _fitOptionsCircuit.Lambda;
            double LambdaFactor = _fitOptionsCircuit.LambdaFactor;
            int i;
            double prevChiSq = 0.0;
            double newChiSq = 0.0;
            double[] prev = new double[_npars];
            Array.Copy(this._initCircuitParameters.CurrentFitValues, prev, _npars);
            Vector<double> tempBeta = new DenseVector(_npars);
            Matrix<double> alphaCNLS = new DenseMatrix(_npars);

            // The variables named ChiSq hold this unnormalised residual sum of squares.
            GetCLNSS(this._circuitModel, this._ndata, _omega, _rawZ, this._initCircuitParameters.CurrentValues, ref prevChiSq);

            _iterations.Add(_initCircuitParameters.CurrentValues);

            while (true)
            {
                // On cancellation this returns the curvature matrix from the last completed pass,
                // which is still all zeros if no pass completed.
                if (this._cancellationToken.IsCancellationRequested) { return new Tuple<Matrix<double>, int, double>(alphaCNLS, (int)ExitCodes.UserCancelled, prevChiSq); }

                GetCLNSBetaCircuit(this._circuitModel, this._ndata, _omega, _rawZ, this._initCircuitParameters, ref tempBeta);
                GetCLNSAlphaCircuit(this._circuitModel, this._ndata, _omega, _rawZ, this._initCircuitParameters, ref alphaCNLS);

                var alpha2 = new DenseMatrix(_npars);
                alphaCNLS.CopyTo(alpha2);
                // Only the copy is damped. alphaCNLS stays undamped because it is returned for the
                // covariance estimate. Scaling the diagonal by (1 + Lambda) equals the plain fit's
                // JᵀJ + Lambda·diag(JᵀJ).
                for (i = 0; i < _npars; i++)
                    alpha2[i, i] *= (1 + Lambda);

                var dp = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(this._npars);
                try {
                    // Cholesky throws when the damped matrix is not positive definite; the catch
                    // leaves the loop, and the method then returns IllConditioned.
                    dp = alpha2.Cholesky().Solve(tempBeta);
                }
                catch {  break;   }
                
                // SetNewFitValuesAsCurrent below is what adopts these trial values once they are
                // accepted.
                this._initCircuitParameters.AddStep(dp.ToArray());

                GetCLNSS(this._circuitModel, this._ndata, _omega, _rawZ, this._initCircuitParameters.NextValues, ref newChiSq);

                // The trial point is recorded even if it is later rejected, so Iterations also
                // holds rejected steps.
                _iterations.Add(this._initCircuitParameters.NextFitValues);

                Progress?.ReportIteration();

                // This passes the total count of _iterations, which includes entries from earlier
                // outer retries.
                int ec = checkfinish(prevChiSq, newChiSq, _iterations.Count, _initCircuitParameters);

                if (ec != (int)ExitCodes.NotYetConverged)
                {
                    // On a stop the trial point is not adopted, and prevChiSq belongs to the last
                    // accepted values. For example, prev 10.0 and new 9.9999999 with
                    // MinimumDeltaErrorTerm 1e-6 stop with code 1.
                    return new Tuple<Matrix<double>, int, double>(alphaCNLS, ec, prevChiSq);
                }

                // An improvement accepts the step and shrinks Lambda; otherwise Lambda grows and
                // the next step is shorter and more gradient-like. With Lambda 0.01 and factor 10,
                // acceptance gives 0.001 and rejection gives 0.1.
                if (newChiSq < prevChiSq)
                {
                    Lambda /= LambdaFactor;
                    this._initCircuitParameters.SetNewFitValuesAsCurrent();
                    prevChiSq = newChiSq;
                }
                else
                    Lambda *= LambdaFactor;
            }
            // This line is reached only through the break in the Cholesky catch.
            return new Tuple<Matrix<double>, int, double>(alphaCNLS, (int)ExitCodes.IllConditioned, prevChiSq);
        }

        private Tuple<Matrix<double>, int, double> LMiteration()
        {
            double Lambda = _fitOptions.Lambda;
            double LambdaFactor = _fitOptions.LambdaFactor;
            double prevChiSq = 0.0;
            double newChiSq = 0.0;

            var params_ = new DenseVector(this._initParameters);
            var updatedparams = new DenseVector(this._npars);

            var alpha = new DenseMatrix(this._npars);

            GetSS(_ndata, _fitOptions.XData, _fitOptions.YData, params_, ref prevChiSq);
            
            _iterations.Add(_initParameters);

            while (true)
            {
                var jacobian = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(_ndata, _npars);
                var residuals = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(_ndata);
                GetJacobian(_fitOptions.XData, _fitOptions.YData, params_, ref jacobian);
                GetResidualVector(_fitOptions.XData, _fitOptions.YData, params_, ref residuals);

                // JᵀJ approximates the curvature, and its diagonal scales the damping term.
                var jtj = jacobian.Transpose().Multiply(jacobian);
                //Scaling Diagonal
                var scaling = new DiagonalMatrix(_npars, _npars, jtj.Diagonal().ToArray());

                Vector<double> dp;
                try
                {
                    // Solves (JᵀJ + Lambda·diag(JᵀJ)) dp = Jᵀr; the step is then subtracted from
                    // the parameters.
                    dp = jtj.Add(scaling.Multiply(Lambda)).Cholesky().Solve(jacobian.Transpose().Multiply(residuals));
                }
                catch
                {
                    return new Tuple<Matrix<double>, int, double>(alpha, (int)ExitCodes.IllConditioned, prevChiSq);
                }

                params_.Subtract(dp, updatedparams);

                GetSS(_ndata, _fitOptions.XData, _fitOptions.YData, updatedparams, ref newChiSq);

                // The trial point is recorded before acceptance is decided, so rejected steps also
                // appear in Iterations.
                _iterations.Add(updatedparams.ToArray());

                int ec = checkfinish(prevChiSq, newChiSq, _iterations.Count, params_, updatedparams);

                if (ec != (int)ExitCodes.NotYetConverged)
                {
                    // Appending the last accepted parameters again makes them the final entry, so
                    // FitResult reads them as FinalParameters instead of the trial just added.
                    _iterations.Add(params_.ToArray());
                    // jtj was built at the last accepted point and becomes the curvature matrix
                    // for the error estimate.
                    return new Tuple<Matrix<double>, int, double>(jtj, ec, prevChiSq);
                }

                if (newChiSq < prevChiSq)
                {
                    Lambda /= LambdaFactor;
                    updatedparams.CopyTo(params_);
                    prevChiSq = newChiSq;
                }
                else
                {
                    Lambda *= LambdaFactor;
                }
            }
        }

        /// <summary>
        /// Determines next method of execution; 
        /// </summary>
        /// <param name="a1">error at loop before</param>
        /// <param name="b">error at loop After</param>
        /// <param name="iterationcount">Iteration count</param>
        /// <param name="parameters">The circuit parameters</param>
        /// <returns></returns>
        private int checkfinish(double a1, double b, double iterationcount, Parameters parameters)
        {
            Vector<double> p = new DenseVector(parameters.NextFitValues);
            Vector<double> q = new DenseVector(parameters.CurrentFitValues);

            // The criteria are tested in this order and the first match decides: 1 for a small
            // change in the sum of squares, 2 for a short step measured by Euclidean norm, 3 at
            // the iteration limit, otherwise 0. The first two apply only when their Enable flag is
            // set.
            if (Math.Abs(b - a1) <= _fitOptionsCircuit.MinimumDeltaErrorTerm && _fitOptionsCircuit.EnableMinimunDeltaErrorTerm)
                return 1;

            if (p.Subtract(q).Norm(2) <= _fitOptionsCircuit.MinimumDeltaParameters && _fitOptionsCircuit.EnableMinimunDeltaParameters)
                return 2;

            if (iterationcount >= _fitOptionsCircuit.MaxIterations)
                return 3;

            return 0;
        }

        /// <summary>
        /// Determines next method of execution; 
        /// </summary>
        /// <param name="a1">error at loop before</param>
        /// <param name="b">error at loop After</param>
        /// <param name="iterationcount">Iteration count</param>
        /// <param name="q">parameters before</param>
        /// <param name="p">parameters after</param>
        /// <returns></returns>
        private int checkfinish(double a1, double b, double iterationcount, Vector<double> q, Vector<double> p)
        {
            //"double err" = error 1 Iteration Before
            //"double newerr" = error 1 Iteration After
            //"LMiterations.Count" = IterationCount
            if (Math.Abs(b - a1) <= _fitOptions.MinimumDeltaErrorTerm && _fitOptions.EnableMinimunDeltaErrorTerm)
                return 1;

            // Uses the same order and codes as the circuit overload, with q the accepted and p the
            // trial parameters.
            if (p.Subtract(q).Norm(2) <= _fitOptions.MinimumDeltaParameters && _fitOptions.EnableMinimunDeltaParameters)
                return 2;

            // iterationcount is _iterations.Count, so with MaxIterations 2 the plain fit stops
            // after the start point plus its first trial.
            if (iterationcount >= _fitOptions.MaxIterations)
                return 3;

            return 0;
        }
    }
}
