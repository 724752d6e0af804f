/*
 * Runs curve analysis on synthetic curves built by TestData: peak search, baseline correction,
 * smoothing, pointwise add and subtract, integration, level detection and semi-derivative peak
 * separation. Most tests make a curve from a function with TestData.MakeCurve. They then check the
 * returned peak list, the curve, or its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.Analysis;
using CalnoRen.Calculations;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;

namespace CalnoRen.Tests;

public class AnalysisTests
{
    /// <summary>
    /// The curve is a line of slope 0.5 plus two Gaussian terms at -0.2 and 0.2. The taller one, at
    /// -0.2, makes the peak the baseline-correction test expects between 2.5 and 3.1.
    /// </summary>
    private static double TwoPeaks(double x) => 0.5 * x + TestData.Gauss(x, -0.2, 3, 0.04) + TestData.Gauss(x, 0.2, 2, 0.04);

    [Fact]
    public void FindPeaksFindsBothPeaksOfTheCurve()
    {
        var curve = TestData.MakeCurve(TwoPeaks);
        // FindPeaks takes a second argument, and raising it to 10 removes both peaks in the
        // minimum-height test below.
        PeakList peaks = curve.FindPeaks(0.01, 0.1);

        Assert.Equal(2, peaks.nPeaks);
        // The x positions are sorted because the order of the peak list is not asserted.
        var xs = peaks.Select(p => p.PeakX).OrderBy(x => x).ToArray();
        Assert.Equal(-0.2, xs[0], 2);
        Assert.Equal(0.2, xs[1], 2);
        // FindPeaks also stores the list it returns on the curve.
        Assert.Same(peaks, curve.Peaks);
    }

    [Fact]
    public void PeakLimitsLieEitherSideOfTheTopOnARisingBaseline()
    {
        PeakList peaks = TestData.MakeCurve(TwoPeaks).FindPeaks(0.01, 0.1);
        Assert.All(peaks, p => Assert.True(p.LeftX < p.PeakX && p.PeakX < p.RightX));
    }

    [Fact]
    public void PeaksLowerThanTheMinimumHeightAreNotFound()
    {
        var curve = TestData.MakeCurve(TwoPeaks);
        Assert.Equal(0, curve.FindPeaks(0.01, 10).nPeaks);
    }

    [Fact]
    public void BaselineCorrectionRemovesTheSlope()
    {
        var curve = TestData.MakeCurve(TwoPeaks);
        var corrected = BaselineCorrection.GetMovingAverageBaselineCorrected(curve, 20, 5, false);
        var y = corrected.GetYValues();
        // Both ends lie near zero once the slope is removed, while the maximum keeps the height of
        // the taller peak.
        Assert.InRange(y[0], -0.05, 0.05);
        Assert.InRange(y[y.Length - 1], -0.05, 0.05);
        Assert.InRange(y.Max(), 2.5, 3.1);
    }

    [Fact]
    public void SmoothingLowersTheNoise()
    {
        // A fixed seed makes the noise, and so the roughness figures, the same on every run.
        var rnd = new Random(1);
        var curve = TestData.MakeCurve(x => x + 0.1 * (rnd.NextDouble() - 0.5));
        // Roughness is the sum of the absolute differences between neighbouring values.
        double Roughness(double[] v) => v.Zip(v.Skip(1), (a, b) => Math.Abs(b - a)).Sum();
        double before = Roughness(curve.GetYValues());
        // Smooth returns true on success, and level 2 must at least halve the roughness.
        Assert.True(curve.Smooth(2));
        Assert.True(Roughness(curve.GetYValues()) < before / 2);
    }

    [Fact]
    public void CurvesAreAddedAndSubtractedPointByPoint()
    {
        var a = TestData.MakeCurve(x => x, 5);
        var b = TestData.MakeCurve(x => 2, 5);
        Assert.Equal(a.GetXValues().Select(x => x + 2), MathFunctions.AddSubtractCurves(a, b, MathFunctions.enumOperator.Add).GetYValues());
        Assert.Equal(a.GetXValues().Select(x => x - 2), MathFunctions.AddSubtractCurves(a, b, MathFunctions.enumOperator.Subtract).GetYValues());
        Assert.Equal(0.0, MathFunctions.Integrate(TestData.MakeCurve(x => x, 5)), 9);
    }

    [Fact]
    public void CurvesAreCombinedAtTheSameIndexFromAStartIndex()
    {
        var a = TestData.MakeCurve(x => x, 5);
        var b = TestData.MakeCurve(x => 10 * x, 5);
        // Points 2 to 4 are subtracted at the same x; points 0 and 1 keep a's values.
        var y = MathFunctions.AddSubtractCurves(a, b, MathFunctions.enumOperator.Subtract, 2, 4).GetYValues();
        // For example, a is y = x and b is y = 10x. From index 2 the result is x - 10x = -9x,
        // while indexes 0 and 1 keep a's x.
        Assert.Equal(a.GetXValues().Select((x, i) => i < 2 ? x : -9 * x), y);
    }

    [Fact]
    public void LevelDetectionLeavesDataThatWasNotMeasuredAlone()
    {
        // A curve written by hand carries no measurement hash, so level detection skips it.
        var curve = TestData.MakeCurve(x => x < 0 ? 1 : 3, 400, 0, 10);
        // ValidHash is false because the curve was built from a function rather than by finishing
        // arrays.
        Assert.False(curve.ValidHash);
        curve.FindLevels(1f, 0.5f);
        Assert.Empty(curve.Levels);
    }

    [Fact]
    public void SeparatingTwoPeaksFarApartGivesBothPeaksTheConvolvedAndTheNormalizedCurve()
    {
        // The curve follows arrays that finish after it holds them, as when measured, so it gets its hash.
        var x = new DataArrayPotentials("Potential", DataArrayType.Potential);
        var y = new DataArrayCurrents("Current", DataArrayType.Current);
        var curve = new Curve(new Curve(x, y, "curve", false), false);
        var range = CurrentRange.FromMicroamps(1000);
        for (int i = 0; i < 401; i++)
        {
            // There are 401 points from x = -0.5 to 0.5 in steps of 0.0025, so index 100 is x =
            // -0.25 and index 300 is x = 0.25, the two peak positions.
            double xv = -0.5 + i / 400.0;
            x.Add(new VoltageReading(xv, ReadingStatus.OK));
            y.Add(new CurrentReading(TestData.Gauss(xv, -0.25, 3, 0.02) + TestData.Gauss(xv, 0.25, 2, 0.02), range, ReadingStatus.OK));
        }
        // The hash becomes valid only after both arrays are finished.
        x.Finish();
        y.Finish();
        Assert.True(curve.ValidHash);

        using var detection = new SemiDerivativePeakDetection(curve, 0.1);
        // The indices 100 and 300 name the two peaks to separate.
        var curves = detection.SeparateCurves(new List<int> { 100, 300 }, 0.5, 1, true);

        // Four curves come back, and the one at index 2 is titled with the source title plus
        // "-Convolved".
        Assert.Equal(4, curves.Length);
        Assert.Equal("curve-Convolved", curves[2].Title);
    }
}
