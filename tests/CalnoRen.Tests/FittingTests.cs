/*
 * Checks that a circuit description code becomes a list of elements and an impedance function,
 * that Levenberg-Marquardt recovers the element values from noise-free data, and that circuit fits
 * give no result on EIS data without a valid hash. Known holds the true R(RC) parameters, and
 * Omega holds the angular frequencies that the tests share.
 */
using System;
using System.Linq;
using System.Numerics;
using CalnoRen.Fitting;
using CalnoRen.Fitting.Models.Circuits;
using CalnoRen.Plottables;

namespace CalnoRen.Tests;

public class FittingTests
{
    private static readonly double[] Known = { 100, 1000, 1e-6 }; // R1, R2, C1 of R(RC)
    /// <summary>
    /// There are 30 angular frequencies, log-spaced from 2π·10^5 at i = 0 down to 2π·10^-1 at i =
    /// 29, which is about five per decade.
    /// </summary>
    private static readonly double[] Omega = Enumerable.Range(0, 30).Select(i => 2 * Math.PI * Math.Pow(10, 5 - i * 6.0 / 29)).ToArray();

    [Fact]
    public void CircuitCodeGivesItsElementsAndImpedance()
    {
        var model = new CircuitModel(CircuitParser.GetCircuitFromCDC("R(RC)"));
        Assert.Equal(new[] { "R 1", "R 2", "C 1" }, model.InitialParameters.Select(p => p.Symbol));

        double w = 1000;
        // At w = 1000, 1/(0.001 + 0.001i) = 500 - 500i, so Z = 600 - 500i.
        Complex expected = 100 + 1 / (1 / 1000.0 + new Complex(0, w * 1e-6));
        Complex z = model.Impedance(Known, w);
        Assert.Equal(expected.Real, z.Real, 6);
        Assert.Equal(expected.Imaginary, z.Imaginary, 6);

        var nested = new CircuitModel(CircuitParser.GetCircuitFromCDC("R(C[RW])"));
        // Symbols are numbered per element letter in order of appearance, and elements inside the
        // brackets are counted too.
        Assert.Equal(new[] { "R 1", "C 1", "R 2", "W 1" }, nested.InitialParameters.Select(p => p.Symbol));
    }

    [Fact]
    public void LevenbergMarquardtRecoversTheElementValues()
    {
        var model = new CircuitModel(CircuitParser.GetCircuitFromCDC("R(RC)"));
        double[] modulus = Omega.Select(w => model.Impedance(Known, w).Magnitude).ToArray();
        // Only |Z| is fitted. The start values are off from the true ones by a factor of about 3
        // to 10.
        var options = new FitOptions(Omega, modulus, model, new[] { 300.0, 300.0, 1e-7 });

        FitResult result = new LevenbergMarquardt(options).ApplyFit();

        // Assert.Equal rounds each ratio to 4 decimals, so every fitted value must lie within
        // about 5e-5 of the true one, relative to it.
        for (int i = 0; i < Known.Length; i++)
            Assert.Equal(1, result.FinalParameters[i] / Known[i], 4);
    }

    [Fact]
    public void CircuitFitRefusesEisDataThatWasNotMeasured()
    {
        var model = new CircuitModel(CircuitParser.GetCircuitFromCDC("R(RC)"));
        // The frequencies are f = ω/2π and the impedance is evaluated back at 2πf, so the data
        // match the model exactly.
        EISData eis = TestData.MakeEis(f => model.Impedance(Known, 2 * Math.PI * f), Omega.Select(w => w / (2 * Math.PI)).ToArray());
        Assert.False(eis.ValidHash);

        foreach (FitAlgorithm fit in new FitAlgorithm[]
        {
            new LevenbergMarquardt(new FitOptionsCircuit { Model = new CircuitModel(CircuitParser.GetCircuitFromCDC("R(RC)")), RawData = eis }),
            new NelderMead(new FitOptionsCircuit { Model = new CircuitModel(CircuitParser.GetCircuitFromCDC("R(RC)")), RawData = eis }),
        })
        {
            // Both algorithms are expected to return without throwing and to leave FitResult null.
            fit.ApplyFitCircuit();
            Assert.Null(fit.FitResult);
        }
    }
}
