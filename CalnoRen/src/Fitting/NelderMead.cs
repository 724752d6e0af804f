/*
 * Minimizes a scalar error function over a parameter vector with the Nelder-Mead downhill simplex,
 * for either a general model or a circuit model. The constructors choose the error function `fitf`
 * and, for circuits, prepare angular frequencies and start values. ApplyFit and ApplyFitCircuit
 * build the start vector and pass it through FindMinimum to Minimum. Minimum builds a simplex of
 * N+1 points and repeatedly reflects, expands, contracts or shrinks it until the worst and best
 * values agree within tolerance or the step budget runs out. Reflection and ContractionOnAll
 * overwrite the shared vertex and value arrays in place, and the best vertex of every pass becomes
 * the iteration history in the FitResult.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using CalnoRen.Fitting.Models;
using CalnoRen.Fitting.Models.Circuits;
using CalnoRen.Fitting.Models.Circuits.Elements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen.Fitting
{
    /// <summary>
    /// Fit of data set with Nelder-Mead algorithm. Different fit may be
    /// applied for circuit or any other models.
    /// </summary>
    public class NelderMead : FitAlgorithm
    {
        /// <summary> General function for vectors </summary>
        private Func<double[], double> fitf;
        /// <summary> minimum tolerance </summary>
        private readonly double rtiny = 1.0e-10;

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="NelderMead"/> class for FitOptions. 
        /// </summary>
        /// <param name="fitOptions"><see cref="FitOptions"/> for the fit</param>
        public NelderMead(FitOptions fitOptions) : base(fitOptions)
        {
            // The general model path evaluates the whole parameter vector; ApplyFitCircuit
            // replaces this delegate with its own before it minimizes.
            fitf = FuncEvalPointabse;
        }

        /// <summary>
        /// Creates an instance of the <see cref="NelderMead"/> class for FitOptionsCircuit.
        /// </summary>
        /// <param name="fitOptions"><see cref="FitOptionsCircuit"/> for the fit</param>
        public NelderMead(FitOptionsCircuit fitOptions) : base(fitOptions)
        {
            // The circuit model receives its angular frequencies here, before any evaluation.
            // `fitf` stays unassigned in this constructor, and ApplyFitCircuit sets it.
            _freq = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(_rawData.EISDataSet.GetLastOfType(Data.DataArrayType.Frequency).GetValues());
            ((CircuitModel)fitOptions.Model).InitOmega(new MathNet.Numerics.LinearAlgebra.Double.DenseVector(Frequency2Omega()));
            // The start vector holds every circuit parameter, fixed ones included; ApplyFitCircuit
            // narrows it to the free ones when any are fixed.
            _fitOptions.InitialParameters = _circuitModel.InitialParameters.CurrentValues;
        }

        #endregion

        #region Applying fit

        /// <summary>
        /// Performs the initial fitting for Model. Instance constructor must be
        /// <see cref="FitOptions"/>.
        /// </summary>
        /// <returns><see cref="FitResult"/> </returns>
        public override FitResult ApplyFit()
        {
            var initialGuess = new DenseVector(_fitOptions.InitialParameters);
            FitResult = FindMinimum(initialGuess); 
            return FitResult;
        }

        /// <summary>
        /// Performs the fitting for <see cref="ModelCircuit"/>. Instance constructor must be
        /// <see cref="FitOptionsCircuit"/>.
        /// </summary>
        public override void ApplyFitCircuit()
        {
            // When the raw data hash is not valid, no fit runs, and the current FitResult is
            // reported as cancelled.
            if(_rawData.ValidHash == false)
            {
                Progress?.ReportCancelled(FitResult);
                return;
            }

            DenseVector dv;
            if (((CircuitModel)_fitOptions.Model).InitialParameters.FixedParameterCount > 0)
            {
                int j;
                // Full-length buffer: fixed slots are written once below and never touched again,
                // while free slots are overwritten by every simplex point.
                var initValue = new double[_circuitModel.InitialParameters.Count];
                dv = new DenseVector(_circuitModel.InitialParameters.Where(a => !a.Fixed).Select(a => a.Value).ToArray());
                for (j = 0; j < _circuitModel.InitialParameters.Count; j++)
                    if (_circuitModel.InitialParameters[j].Fixed)
                        initValue[j] = _circuitModel.InitialParameters[j].Value;
                // Maps each position of the reduced vector to its position in the full list; e.g.
                // fixed flags [no, yes, no] give index [0, 2], so a=[x, y] fills initValue as [x,
                // fixed value, y].
                int[] index = _circuitModel.InitialParameters.Select((a, i) => a.Fixed ? -1 : i).Where(a => a != -1).ToArray();
                // The closure reuses the same buffer on every call, so the simplex and the
                // recorded iterations only ever see the free parameters.
                fitf = new Func<double[], double>(a =>
                {
                    for (var i = 0; i < index.Length; i++)
                        initValue[index[i]] = a[i];
                    return _fitOptions.Model.EvaluatePointError(initValue, _fitOptionsCircuit);
                });
            }
            else
            {
                dv = new DenseVector(_fitOptions.InitialParameters);
                fitf = FuncEvalCircuit;
            }
            FitResult = FindMinimum(dv);

            _circuitModel.SetFitResults(FitResult.ChiSq, null, FitResult.NIterations, (int)FitResult.ExitCode);

            // Minimum does not check the token itself, so a cancellation is only noticed after the
            // minimizer returns.
            if (_cancellationToken.IsCancellationRequested)
            {
                Progress?.ReportCancelled(FitResult); //abort
                return;
            }

            Progress?.ReportFinished(FitResult);
        }

        /// <summary>
        /// Find fitting parameters by means of the Nelder-Mead algorithm.
        /// </summary>
        /// <returns><see cref="FitResult"/></returns>
        public FitResult FindMinimum(Vector<double> initialGuess)
        {
            return Minimum(initialGuess, _fitOptions.ConvergenceTolerance, _fitOptions.MaxIterations);
        }

        /// <summary>
        /// Find fitting parameters by means of the Nelder-Mead algorithm.
        /// </summary>
        /// <returns><see cref="FitResult"/></returns>
        public FitResult FindMinimum(Vector<double> initialGuess, Vector<double> initalPertubation)
        {
            return Minimum(initialGuess, initalPertubation, _fitOptions.ConvergenceTolerance, _fitOptions.MaxIterations);
        }

        /// <summary>
        /// Find fitting parameters
        /// </summary>
        /// <param name="initialGuess">initial guess</param>
        /// <param name="convergenceTolerance">convergence tolerance</param>
        /// <param name="maximumIterations">maximum iterations</param>
        /// <returns><see cref="FitResult"/></returns>
        public FitResult Minimum(Vector<double> initialGuess, double convergenceTolerance = 1e-8, int maximumIterations = 1000)
        {
            //Because this algorithm evaluates the function at x times the perturbation vector, 
            //you should set the elements of the perturbation vector to a value other than zero, 
            //and preferably to some value proportinal to the initial solution guess 
            //otherwise, it might stay stuck around there.
            var initalPertubation = new DenseVector(initialGuess.Count);
            // Each axis gets a 5% step, e.g. 200 gives 10, while a zero value gets 0.00025 so that
            // no simplex edge has zero length.
            for (var i = 0; i < initialGuess.Count; i++)
                initalPertubation[i] = initialGuess[i] == 0 ? 0.00025 : initialGuess[i] * 0.05; // Give the simplex a5 % perturbation

            return Minimum(initialGuess, initalPertubation, convergenceTolerance, maximumIterations);
        }

        /// <summary>
        /// Find fitting parameters
        /// </summary>
        /// <param name="initialGuess">initial guess</param>
        /// <param name="initalPertubation">initial perturbation</param>
        /// <param name="convergenceTolerance">convergence tolerance</param>
        /// <param name="maximumIterations">maximum iterations</param>
        /// <returns><see cref="FitResult"/></returns>
        public FitResult Minimum(Vector<double> initialGuess, Vector<double> initalPertubation, double convergenceTolerance = 1e-8, int maximumIterations = 1000)
        {
            if (initialGuess == null)
            {
                throw new ArgumentNullException("s", "Initial guess is required in the Nelder-Mead algorithm.");
            }
            if (initalPertubation == null)
            {
                throw new ArgumentNullException("stepsGuess", "Initial steps guess is required in the Nelder-Mead algorithm.");
            }

            // N is the parameter count, and the simplex has M = N + 1 vertices.
            var point = SimplexAxis.CreateAxes(initialGuess, initalPertubation);
            var N = point.Length; // number of points
            var M = N + 1; //vertices

            var vertices = CreateSimplex(point);
            var function = new double[M];
            var iterations = new List<double[]>();

            //Initalize Nelder-Mead
            var iterationsDone = 0;
            ExitCondition exitCondition = ExitCondition.None;

            //Evaluate the function at every vertex
            function = valueAt(vertices);

            VertexIndices indices;
            while (true)
            {
                //Decide if it is time to Converge and do not do another iteration
                indices = DetIndices(function);
                // The best vertex is recorded before the convergence test, so the last entry is
                // always the best of the final ranking.
                iterations.Add(vertices[indices.GetBestIndex()].ToArray());
                if (CheckConvergence(convergenceTolerance, indices, function))
                {
                    exitCondition = ExitCondition.Converged;
                    break;
                }
                // A scale of -1 mirrors the worst vertex through the centroid of the others. The
                // trial replaces the worst only if it is strictly better.
                var fnew = Reflection(-1.0, ref indices, vertices, function);
                iterationsDone++;
                // Indices are not re-ranked, so the worst slot now holds the reflected point r,
                // and scale 2 gives centroid + 2(r − centroid). That expansion is kept only if it
                // beats r.
                if (fnew <= function[indices.GetBestIndex()])
                {
                    Reflection(2.0, ref indices, vertices, function);
                    iterationsDone++;
                }
                else if (fnew >= function[indices.GetSecondWorstIndex()])
                {
                    // This is read after the reflection, so it is the value currently held in the
                    // worst slot, either r's or the old worst.
                    var fv = function[indices.GetWorstIndex()];
                    var fr = Reflection(0.5, ref indices, vertices, function);
                    iterationsDone++;
                    // The contraction did not improve that slot, so the simplex shrinks toward the
                    // best vertex, and the budget is charged M steps.
                    if (fr >= fv)
                    {
                        ContractionOnAll(indices, vertices, function);
                        iterationsDone = iterationsDone + M;
                    }
                }
                // The counter adds one per trial point and M per shrink, so maximumIterations
                // bounds work rather than loop passes. Running out leaves the exit condition at
                // None.
                if (iterationsDone >= maximumIterations)
                {
                    exitCondition = ExitCondition.None;
                    break;
                }
            }

            var fMin = 0d;
            // For circuits, the final value comes from the last recorded best vertex; otherwise
            // all vertices are re-evaluated and the one ranked best in the last pass is taken.
            if (_circuitModel != null)
                GetCLNSS(_circuitModel, _ndata, _omega, _rawZ, iterations.Last(), ref fMin);
            else
                fMin = valueAt(vertices)[indices.GetBestIndex()];

            _iterations = iterations;
            var result = new FitResult(_iterations, fMin, _ndata, (int)exitCondition);
            return result;
        }

        /// <summary>
        /// Evaluates `fitf` once per vertex, with results in vertex order.
        /// </summary>
        private double[] valueAt(Vector<double>[] vertices)
        {
            double[] values = new double[vertices.Length];
            for (var v = 0; v < vertices.Length; v++)
                values[v] = fitf.Invoke(vertices[v].ToArray());
            return values;
        }

        #region Helper methods

        /// <summary>
        /// Relative spread: 2|fw − fb| / (|fw| + |fb| + rtiny). E.g. fw=1.02 and fb=1.00 give
        /// 0.04/2.02 ≈ 0.0198. If both are zero, the metric is 0, and the fit converges instead of
        /// dividing by zero.
        /// </summary>
        private bool CheckConvergence(double tolerance, VertexIndices indices, double[] function)
        {
            //Based on tolerance if it is time to exit
            var convergenceMetric = 2.0 * Math.Abs(function[indices.GetWorstIndex()] - function[indices.GetBestIndex()]) / (Math.Abs(function[indices.GetWorstIndex()]) + Math.Abs(function[indices.GetBestIndex()]) + rtiny);
            return convergenceMetric < tolerance ? true : false;
        }

        /// <summary>
        /// Needs at least two values. Best starts at index 0 from the field default, and `&lt;=`
        /// lets ties move best to the later index. E.g. [3, 5, 1] gives best 2, worst 1 and second
        /// worst 0.
        /// </summary>
        private static VertexIndices DetIndices(double[] vectorSolutionValues)
        {
            //Calculte the indexes of the best vertices
            VertexIndices ret = new VertexIndices();

            if (vectorSolutionValues[0] > vectorSolutionValues[1])
            {
                ret.SetWorstIndex(0);
                ret.SetSecondWorstIndex(1);
            }
            else
            {
                ret.SetWorstIndex(1);
                ret.SetSecondWorstIndex(0);
            }

            for (var i = 0; i < vectorSolutionValues.Length; i++)
            {
                var vvi = vectorSolutionValues[i];
                if (vvi <= vectorSolutionValues[ret.GetBestIndex()])
                    ret.SetBestIndex(i);

                if (vvi > vectorSolutionValues[ret.GetWorstIndex()])
                {
                    ret.SetSecondWorstIndex(ret.GetWorstIndex());
                    ret.SetWorstIndex(i);
                }
                else if (vvi > vectorSolutionValues[ret.GetSecondWorstIndex()] && i != ret.GetWorstIndex())
                {
                    ret.SetSecondWorstIndex(i);
                }
            }
            return ret;
        }

        /// <summary>
        /// Vertex 0 is the start point, and vertex i+1 is the start point moved by its own step
        /// along axis i. E.g. start [200, 0] with steps [10, 0.00025] gives [200, 0], [210, 0] and
        /// [200, 0.00025].
        /// </summary>
        private static Vector<double>[] CreateSimplex(SimplexAxis[] vertices)
        {
            var nVertices = vertices.Length;

            //Calculates the simplex from the initial guess X0 and the steps guess.
            var simplex = new Vector<double>[nVertices + 1];

            //Initials evaluations x0
            var x0 = new DenseVector(nVertices);
            for (var i = 0; i < nVertices; i++)
                x0[i] = vertices[i].GetInitialValue();

            simplex[0] = x0;

            //Calculate the remaining initial values x(i)
            for (var i = 0; i < nVertices; i++)
            {
                var stepSquare = vertices[i].GetPerturbation();
                var y0 = new DenseVector(nVertices);
                y0[i] = 1;
                simplex[i + 1] = x0.Add(y0.Multiply(stepSquare));
            }

            return simplex;
        }

        /// <summary>
        /// Averages every vertex except the worst. The vertex count is the dimension plus one, so
        /// vectorCount − 1 is both the vector length and the divisor.
        /// </summary>
        private static Vector<double> CreateCentroid(Vector<double>[] vectors, VertexIndices indices)
        {
            var vectorCount = vectors.Length;
            Vector<double> centroid = new DenseVector(vectorCount - 1);

            for (var i = 0; i < vectorCount; i++)
                if (i != indices.GetWorstIndex())
                    centroid = centroid.Add(vectors[i]);

            var result = centroid.Multiply(1d / (vectorCount - 1));
            return result;
        }

        /// <summary>
        /// Nelder-Mead function evaluation method for the general model.
        /// </summary>
        private double FuncEvalPointabse(double[] a)
        {
            return _fitOptions.Model.EvaluatePointError(a);
        }

        private double FuncEvalCircuit(double[] a)
        {
            return _fitOptions.Model.EvaluatePointError(a, _fitOptionsCircuit);
        }

        #endregion

        #region Nelder-Mead classes

        /// <summary>
        /// Trial point = centroid + scale·(worst − centroid): −1 reflects, 2 expands and 0.5
        /// contracts. The trial value is returned even when it is rejected, so the caller can
        /// compare it.
        /// </summary>
        private double Reflection(double scale, ref VertexIndices indices, Vector<double>[] points, double[] function)
        {
            var centroid = CreateCentroid(points, indices);
            var pHigh = points[indices.GetWorstIndex()].Subtract(centroid);

            var v = pHigh.Multiply(scale).Add(centroid);
            var vvalue = fitf.Invoke(v.ToArray());

            if (vvalue < function[indices.GetWorstIndex()])
            {
                points[indices.GetWorstIndex()] = v;
                function[indices.GetWorstIndex()] = vvalue;
            }
            return vvalue;
        }

        /// <summary>
        /// Moves every non-best vertex halfway toward the best and re-evaluates it. The best vertex
        /// and its value stay as they are.
        /// </summary>
        private void ContractionOnAll(VertexIndices indices, Vector<double>[] points, double[] function)
        {
            var center = points[indices.GetBestIndex()];

            for (var i = 0; i < points.Length; i++)
            {
                if (i != indices.GetBestIndex())
                {
                    points[i] = points[i].Add(center).Multiply(0.5);
                    function[i] = fitf.Invoke(points[i].ToArray());
                }
            }
        }

        /// <summary>
        /// Pairs the start value of one coordinate with its perturbation step.
        /// </summary>
        private class SimplexAxis
        {
            private readonly double _x0;
            private readonly double _step;

            public SimplexAxis(double x0, double step)
            {
                _x0 = x0;
                _step = step;
            }

            public double GetInitialValue() { return _x0; }
            public double GetPerturbation() { return _step; }

            /// <summary>
            /// The step vector must have at least as many entries as the start vector.
            /// </summary>
            public static SimplexAxis[] CreateAxes(Vector<double> x0, Vector<double> step)
            {
                var vertices = new SimplexAxis[x0.Count];
                for (var i = 0; i < vertices.Length; i++) vertices[i] = new SimplexAxis(x0[i], step[i]);
                return vertices;
            }
        }

        /// <summary>
        /// All three indices default to 0, which DetIndices relies on for its initial best index.
        /// </summary>
        private class VertexIndices
        {
            int Low, High, SecondHigh;

            public int GetBestIndex() { return Low; }
            public void SetBestIndex(int value) { Low = value; }
            public int GetWorstIndex() { return High; }
            public void SetWorstIndex(int value) { High = value; }
            public int GetSecondWorstIndex() { return SecondHigh; }
            public void SetSecondWorstIndex(int value) { SecondHigh = value; }
        }

        #endregion 
        #endregion
    }
}
