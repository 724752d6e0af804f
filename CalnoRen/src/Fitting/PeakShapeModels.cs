using System;
using System.Linq;

namespace CalnoRen.Fitting
{
    /// <summary>
    /// One peak of squared hyperbolic-secant shape on an offset, with the parameters position,
    /// amplitude, width (of the FWHM form used in <see cref="FittingModel"/>) and offset.
    /// </summary>
    internal class CoshPeakModel : IModelBase
    {
        public string Name => "Cosh peak";

        public int NParameters => 4;

        public double[] GetValues(double[] parameters, double[] x)
        {
            double gamma = 1.763 / (2.0 * parameters[2]);
            return x.Select(v => parameters[3] + parameters[1] * Math.Pow(Math.Cosh(gamma * (v - parameters[0])), -2.0)).ToArray();
        }

        public double[] GetResidualValues(double[] parameters, double[] x, double[] y)
        {
            var fit = GetValues(parameters, x);
            return fit.Select((f, i) => f - y[i]).ToArray();
        }

        /// <summary>The model holds no data, so it has no point error of its own.</summary>
        public double EvaluatePointError(double[] parameters)
        {
            throw new NotSupportedException();
        }

        public double EvaluatePointError(double[] parameters, FitOptionsCircuit fitOptionsCircuit)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Sum of peaks in semiderivative space of an irreversible wave (position, amplitude, width
    /// per peak), with the offset taken as in <see cref="FittingModel"/>.
    /// </summary>
    internal class LevelFitModel : FittingModel
    {
        public LevelFitModel(int frequencyCount, double[] frequencies) : base(frequencyCount, frequencies)
        {
        }

        public override double[] GetValues(double[] parameters, double[] x)
        {
            double[] I = new double[ElementCount];
            double[] tau = new double[ElementCount];
            for (int i = 0; i < ElementCount; i++)
            {
                I[i] = parameters[i * 3];
                tau[i] = parameters[i * 3 + 2];
            }
            SelectedValue = InitialValues[FindStartIndex(x, I, tau)];
            var yFitted = new double[x.Length];
            for (int n = 0; n < x.Length; n++)
            {
                yFitted[n] = SelectedValue;
                for (int k = 0; k < ElementCount; k++)
                {
                    double h = parameters[k * 3 + 1] / 1.047;
                    double d = 1.42333 / (2.0 * tau[k]);
                    double b = I[k] + 0.171 / d;
                    yFitted[n] += 4 * h * Math.Pow(Math.Exp(1.544 * d * (x[n] - b)) + Math.Exp(-d * (x[n] - b)), -2);
                }
            }
            UpdateInRangeMask(x, I, tau);
            for (int i = 0; i < x.Length; i++)
                if (!InRangeMask[i]) yFitted[i] = 0.0;
            return yFitted;
        }
    }
}
