/*
 * Evaluates the complex impedance of a circuit design of series and parallel groups and measures
 * how well it matches EIS data. The constructor flattens the design depth-first into its element
 * groups and makes one parameter per element value in that order; Impedance walks the same
 * structure with a running index, so each value lands on the element it was collected for. Series
 * parts add impedances, while parallel rows add admittances. ReadData, UsePoint, Weights and
 * WeightedSS are shared with FitAlgorithm, so the fitting helpers and EvaluatePointError select
 * and weight points the same way, and fit results come back through SetFitResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Complex = System.Numerics.Complex;
using MathNet.Numerics.LinearAlgebra;
using CalnoRen.Fitting.Models.Circuits.Elements;

namespace CalnoRen.Fitting.Models.Circuits
{
    /// <summary>
    /// Equivalent circuit model for EIS fitting: the impedance of a circuit design, with one
    /// fitting parameter per element value (in circuit order).
    /// </summary>
    public class CircuitModel : IModelBase
    {
        /// <summary>
        /// Top level series that Impedance walks on each call.
        /// </summary>
        private readonly List<ISubGroup> circuit;
        /// <summary>
        /// Element groups in depth-first circuit order; this order fixes which value index belongs
        /// to which element.
        /// </summary>
        private readonly List<ElementGroup> elementGroups = new List<ElementGroup>();
        private Vector<double> omega;

        public CircuitModel(List<ISubGroup> circuit)
        {
            this.circuit = circuit;
            CollectElements(circuit);
            InitialParameters = new Parameters();
            foreach (var grp in elementGroups)
                for (int k = 0; k < grp.NValues; k++)
                    InitialParameters.Add(new Parameter(grp, k));
            InitialParameters.InitCurrentFitValues();
        }

        /// <summary>The fitting parameters, holding the start values and bounds.</summary>
        public Parameters InitialParameters { get; }

        public string Name => "Equivalent circuit";

        /// <summary>
        /// Counts every parameter, fixed ones included.
        /// </summary>
        public int NParameters => InitialParameters.Count;

        /// <summary>Reduced chi-square of the last fit.</summary>
        public double ChiSq { get; private set; }
        /// <summary>Parameter errors (percent) of the last fit, when known.</summary>
        public double[] ParameterErrors { get; private set; }
        public int NIterations { get; private set; }
        public int ExitCode { get; private set; }

        /// <summary>Sets the angular frequencies at which the model is evaluated.</summary>
        public void InitOmega(Vector<double> omega)
        {
            this.omega = omega;
        }

        public void SetFitResults(double chiSq, double[] parameterErrors, int nIterations, int exitCode)
        {
            ChiSq = chiSq;
            ParameterErrors = parameterErrors;
            NIterations = nIterations;
            ExitCode = exitCode;
        }

        /// <summary>
        /// Recurses into parallel rows in the same order SeriesImpedance visits them, which keeps
        /// parameter indexes aligned.
        /// </summary>
        private void CollectElements(List<ISubGroup> groups)
        {
            foreach (var g in groups)
            {
                if (g.GroupType == GroupTypes.ElementGroup)
                    elementGroups.Add((ElementGroup)g);
                else if (g.GroupType == GroupTypes.ParallelGroup)
                    foreach (var row in g.ParallelSeries)
                        CollectElements(row);
            }
        }

        /// <summary>
        /// Impedance of the circuit at angular frequency w, for all parameter values (fixed ones
        /// included) in circuit order.
        /// </summary>
        public Complex Impedance(double[] values, double w)
        {
            int index = 0;
            // The index starts at 0 and advances per element, so values must hold all parameters
            // in collection order; e.g. R1 then a parallel group of C1 and R2 takes [R1, C1, R2]
            // and gives R1 + 1/(jωC1 + 1/R2).
            return SeriesImpedance(circuit, values, w, ref index);
        }

        private Complex SeriesImpedance(List<ISubGroup> groups, double[] values, double w, ref int index)
        {
            Complex z = Complex.Zero;
            foreach (var g in groups)
            {
                if (g.GroupType == GroupTypes.ElementGroup)
                {
                    var grp = (ElementGroup)g;
                    z += ElementImpedance(grp.ElementType, values, index, w);
                    // Moves past this element's values to the next element's first one.
                    index += grp.NValues;
                }
                else if (g.GroupType == GroupTypes.ParallelGroup)
                {
                    Complex y = Complex.Zero;
                    bool any = false;
                    foreach (var row in g.ParallelSeries)
                    {
                        if (row.Count == 0) continue;
                        // Each non-empty row's series impedance is inverted and added as an
                        // admittance; empty rows hold no elements and use no values.
                        y += 1.0 / SeriesImpedance(row, values, w, ref index);
                        any = true;
                    }
                    // A parallel group with only empty rows adds nothing rather than dividing by
                    // zero.
                    if (any)
                        z += 1.0 / y;
                }
            }
            return z;
        }

        private static Complex ElementImpedance(ElementTypes type, double[] p, int i, double w)
        {
            var jw = new Complex(0, w);
            switch (type)
            {
                case ElementTypes.Resistance:
                    // For example 100 gives 100 + 0j.
                    return p[i];
                case ElementTypes.Capacitance:
                    // For example C = 1e-6 at ω = 1000 gives 1/(0.001j) = -1000j.
                    return 1.0 / (jw * p[i]);
                case ElementTypes.Inductance:
                    return jw * p[i];
                // p[i] is Y0 and p[i+1] the exponent n; n = 1 gives the capacitor form.
                case ElementTypes.ConstantPhaseElement:
                    // Q = Y0 (jω)^n
                    return 1.0 / (p[i] * Complex.Pow(jw, p[i + 1]));
                // At ω = 1 a value σ gives σ - σj; the magnitude falls as 1/√ω.
                case ElementTypes.WarburgComponent:
                    // Semi-infinite diffusion, Z = σ (1 - j) / √ω
                    return p[i] * new Complex(1, -1) / Math.Sqrt(w);
                case ElementTypes.WarburgShort:
                    {
                        // s = (jω·p[i+1])^p[i+2]; as s tends to 0, tanh(s)/s tends to 1, so the
                        // result approaches p[i] at low frequency.
                        var s = Complex.Pow(jw * p[i + 1], p[i + 2]);
                        return p[i] * Complex.Tanh(s) / s;
                    }
                case ElementTypes.WarburgOpen:
                    {
                        var s = Complex.Pow(jw * p[i + 1], p[i + 2]);
                        // The coth(s)/s form, which grows without limit as the frequency falls.
                        return p[i] / (Complex.Tanh(s) * s);
                    }
                case ElementTypes.Gerischer:
                    // p[i+1] is added to jω under the root and p[i] scales the result.
                    return p[i] / Complex.Sqrt(p[i + 1] + jw);
                case ElementTypes.BisquertShort:
                case ElementTypes.BisquertOpen:
                    {
                        // Transmission line: transport resistance rm, recombination resistance rk
                        // in parallel with a CPE (Q, n), thickness L.
                        double rm = p[i], rk = p[i + 1], q = p[i + 2], n = p[i + 3], l = p[i + 4];
                        // zk is rk in parallel with the CPE, written as rk / (1 + rk·Q·(jω)^n).
                        Complex zk = rk / (1.0 + rk * q * Complex.Pow(jw, n));
                        Complex zc = Complex.Sqrt(rm * zk);
                        Complex arg = l * Complex.Sqrt(rm / zk);
                        // Both ends share the characteristic impedance √(rm·zk); the short end
                        // multiplies by tanh and the open end divides by it, of L·√(rm/zk).
                        return type == ElementTypes.BisquertShort ? zc * Complex.Tanh(arg) : zc / Complex.Tanh(arg);
                    }
                default:
                    // Types with no case add zero impedance.
                    return Complex.Zero;
            }
        }

        /// <summary>Modulus of the impedance at each angular frequency x.</summary>
        public double[] GetValues(double[] parameters, double[] x)
        {
            // x is read as angular frequency, not Hz.
            return x.Select(w => Impedance(parameters, w).Magnitude).ToArray();
        }

        public double[] GetResidualValues(double[] parameters, double[] x, double[] y)
        {
            var v = GetValues(parameters, x);
            // The residual here is model minus data, the opposite sign to WeightedSS and the
            // gradient terms; squared sums are unaffected.
            return v.Select((a, i) => a - y[i]).ToArray();
        }

        /// <summary>Without data the error cannot be evaluated.</summary>
        public double EvaluatePointError(double[] parameters)
        {
            // This overload always throws; only the one taking FitOptionsCircuit can evaluate.
            throw new InvalidOperationException("A circuit model needs circuit fit options with the EIS data.");
        }

        public double EvaluatePointError(double[] parameters, FitOptionsCircuit fitOptionsCircuit)
        {
            var data = GetData(fitOptionsCircuit);
            // Uses the same point selection and weights as the fit.
            return WeightedSS(parameters, data.Item1, data.Item2, fitOptionsCircuit);
        }

        private FitOptionsCircuit dataOptions;
        private Tuple<Vector<double>, Complex[]> data;

        private Tuple<Vector<double>, Complex[]> GetData(FitOptionsCircuit options)
        {
            // Cache keyed on the options reference: the data are read again only on first use or
            // for a different options object.
            if (dataOptions != options || data == null)
            {
                dataOptions = options;
                data = ReadData(options.RawData);
            }
            return data;
        }

        /// <summary>
        /// Angular frequencies and complex impedances of EIS data (the data set holds -Z'').
        /// </summary>
        internal static Tuple<Vector<double>, Complex[]> ReadData(Plottables.EISData eis)
        {
            var set = eis.EISDataSet;
            // Takes the last array of each type in the data set.
            var f = set.GetLastOfType(Data.DataArrayType.Frequency).GetValues();
            var re = set.GetLastOfType(Data.DataArrayType.ZRe).GetValues();
            var im = set.GetLastOfType(Data.DataArrayType.ZIm).GetValues();
            var omega = Vector<double>.Build.Dense(f.Length, k => 2 * Math.PI * f[k]);
            // Negates the stored value back to Z'', e.g. a stored 30 becomes an imaginary part of
            // -30.
            var z = f.Select((_, k) => new Complex(re[k], -im[k])).ToArray();
            return Tuple.Create(omega, z);
        }

        /// <summary>
        /// Weighted sum of squared differences between data and model over the used points.
        /// </summary>
        internal double WeightedSS(double[] values, Vector<double> omega, Complex[] rawZ, FitOptionsCircuit options)
        {
            double ss = 0;
            for (int k = 0; k < rawZ.Length; k++)
            {
                if (!UsePoint(options, k)) continue;
                var zm = Impedance(values, omega[k]);
                Weights(options, rawZ[k], out double wr, out double wi);
                double dr = rawZ[k].Real - zm.Real, di = rawZ[k].Imaginary - zm.Imaginary;
                // Example with unit weights: data 100 - 50j against model 98 - 47j adds 4 + 9 =
                // 13.
                ss += wr * dr * dr + wi * di * di;
            }
            return ss;
        }

        internal static bool UsePoint(FitOptionsCircuit options, int k)
        {
            // Point k is used when all points are on, when no selection exists, or when the
            // selection marks it; indexes past the end of the selection are left out.
            return options.AllDataPoints || options.SelectedDataPoints == null || (k < options.SelectedDataPoints.Length && options.SelectedDataPoints[k]);
        }

        /// <summary>Weights of the real and imaginary residuals of one point.</summary>
        internal static void Weights(FitOptionsCircuit options, Complex z, out double wr, out double wi)
        {
            switch (options.Weight)
            {
                case FitOptionsCircuit.Weighting.Modulus:
                    // For example Z = 3 - 4j gives both weights 1/25.
                    wr = wi = 1.0 / (z.Magnitude * z.Magnitude);
                    break;
                case FitOptionsCircuit.Weighting.Proportional:
                    // Proportional weighting scales each part by its own squared value.
                    wr = 1.0 / (z.Real * z.Real);
                    wi = 1.0 / (z.Imaginary * z.Imaginary);
                    break;
                default:
                    wr = wi = 1.0;
                    break;
            }
            // Applied after the weighting: a Real fit zeroes the imaginary weight and an Imaginary
            // fit zeroes the real one.
            if (options.FitType == FitOptionsCircuit.FitTypes.Real) wi = 0;
            else if (options.FitType == FitOptionsCircuit.FitTypes.Imaginary) wr = 0;
        }
    }
}
