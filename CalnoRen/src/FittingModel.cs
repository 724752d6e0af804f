using CalnoRen.Calculations;
using CalnoRen.Fitting;
using System;

/// <summary>
/// A fitting model made of a sum of peaks, each described by a position, an amplitude and a width.
/// </summary>
internal class FittingModel : IModelBase
{
    protected int ElementCount = 1;
    protected int ParameterCount;
    public double SelectedValue;
    public bool[] InRangeMask;

    protected double[] InitialValues;
    private static int callCount = 0;

    /// <summary>
    /// Create a new instance of the FittingModel class.
    /// </summary>
    /// <param name="frequencyCount">The number of peaks.</param>
    /// <param name="frequencies">An array containing the offset values.</param>
    public FittingModel(int frequencyCount, double[] frequencies)
    {
        ElementCount = frequencyCount;
        
        ParameterCount = frequencyCount * 3;

        InitialValues = frequencies;
        // The counter is static, so any new instance resets it for all instances.
        callCount = 0;
    }

    public string Name
    {
        get
        {
            return "Triple Exponential";
        }
    }

    public int NParameters
    {
        get
        {
            return ParameterCount;
        }
    }

    /// <summary>
    /// Evaluates the function
    /// </summary>
    /// <param name="parameters">Equation parameters.</param>
    /// <param name="x">Array of x-values to evaluate the function.</param>
    public virtual double[] GetValues(double[] parameters, double[] x)
    {
        double[] I = new double[ElementCount];
        double[] A = new double[ElementCount];
        double[] tau = new double[ElementCount];
        double[] gamma = new double[ElementCount];
        double[] yFitted;
        double yOffset;
        for (int i = 0; i < ElementCount; i++)
        {
            // Parameters come in triples per peak: position, amplitude, width.
            int j = i * 3;
            I[i] = parameters[j];
            A[i] = parameters[j + 1];
            tau[i] = parameters[j + 2];
            // The width is turned into the sech² rate as 1.763 / (2 * tau); for example, tau = 0.5
            // gives gamma = 1.763.
            gamma[i] = 1.763 * Math.Pow(2.0 * tau[i], -1); //Full-width-half-maximum (FWHM)
        }
        // Returns the smallest x index nearest any peak's 3-width edge, and this indexes
        // InitialValues, so InitialValues needs at least as many entries as x.
        int idxHighestFreq = FindStartIndex(x, I, tau);
        SelectedValue = InitialValues[idxHighestFreq];
        yOffset = SelectedValue;

        double value = yOffset;
        yFitted = new double[x.Length];
        for (int n = 0; n < x.Length; n++)
        {
            yFitted[n] = 0.0;
            value = yOffset;
            for (int k = 0; k < ElementCount; k++)
            {
                // The offset is added only with the first peak, so each point carries it once
                // rather than once per peak.
                if (k > 0)
                    value = 0;
                yFitted[n] += value + A[k] * Math.Pow(Math.Cosh(gamma[k] * (x[n] - I[k])), - 2);
            }
        }

        // Compute the in-range mask
        UpdateInRangeMask(x, I, tau);
        // Points outside every peak's window are forced to zero, which also makes their residual
        // zero.
        for (int i = 0; i < x.Length; i++)
            if (!InRangeMask[i]) yFitted[i] = 0.0;

        callCount++;
        return yFitted;
    }

    protected int FindStartIndex(double[] xValues, double[] I, double[] tau)
    {
        // At least two x values are needed; the first two alone decide whether x ascends.
        bool isMinToMax = xValues[1] > xValues[0];
        double start = isMinToMax ? I[0] - 3.0 * tau[0] : I[0] + 3.0 * tau[0];
        int idx_k = MathFunctions.GetNearestIndex(xValues, start, isMinToMax);
        for (int i = 1; i < I.Length; i++)
        {
            start = isMinToMax ? I[i] - 3.0 * tau[i] : I[i] + 3.0 * tau[i];
            int idx_k2 = MathFunctions.GetNearestIndex(xValues, start, isMinToMax);
            if (idx_k > idx_k2)
              idx_k = idx_k2;
        }
        return idx_k;
    }
    /// <summary>
    /// Marks the x-values that lie within three widths of a peak position
    /// </summary>
    protected void UpdateInRangeMask(double[] xValues, double[] I, double[] tau)
    {
        InRangeMask = new bool[xValues.Length];
        int idx_k, idx_t;
        bool isMinToMax = xValues[0] < xValues[1];
        if (isMinToMax)
        {
            for (idx_k = 0; idx_k < xValues.Length; idx_k++)
            {
                InRangeMask[idx_k] = false;
                for (idx_t = 0; idx_t < ElementCount; idx_t++)
                {
                    // Both bounds are strict, so a point lying exactly at I ± 3 * tau is outside
                    // the window.
                    if (xValues[idx_k] > I[idx_t] - tau[idx_t] * 3.0 && xValues[idx_k] < I[idx_t] + tau[idx_t] * 3.0)
                        InRangeMask[idx_k] = true;
                }
            }
        }
        else
        {
            for (idx_k = 0; idx_k < xValues.Length; idx_k++)
            {
                InRangeMask[idx_k] = false;
                for (idx_t = 0; idx_t < ElementCount; idx_t++)
                {
                    if (xValues[idx_k] > I[idx_t] - tau[idx_t] * 3.0 && xValues[idx_k] < I[idx_t] + tau[idx_t] * 3.0)
                        InRangeMask[idx_k] = true;
                }
            }
        }
    }
    public virtual double[] GetResidualValues(double[] parameters, double[] xValues, double[] yValues)
    {
        double[] yResidual = new double[xValues.Length];
        // GetValues rebuilds InRangeMask, so it must run before the mask is read below.
        double[] yFitted = GetValues(parameters, xValues);
        for (int i = 0; i < xValues.Length; i++)
            if (InRangeMask[i])
                yResidual[i] = yFitted[i] - yValues[i];
            else
                yResidual[i] = 0.0;
        return yResidual;
    }

    /// <summary>The model holds no measured data, so it has no point error of its own; fits use the residuals.</summary>
    public double EvaluatePointError(double[] parameters)
    {
        throw new NotSupportedException();
    }

    public double EvaluatePointError(double[] parameters, FitOptionsCircuit fitOptionsCircuit)
    {
        throw new NotSupportedException();
    }
}
