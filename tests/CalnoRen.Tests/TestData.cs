using System;
using System.Numerics;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.Tests;

/// <summary>Small writers of the curves and measurements the analysis, data and fitting tests use.</summary>
internal static class TestData
{
    /// <summary>A finished curve y = f(x) over n points from x0 to x1.</summary>
    public static Curve MakeCurve(Func<double, double> f, int n = 201, double x0 = -0.5, double x1 = 0.5, string title = "curve")
    {
        var x = new DataArrayPotentials("Potential", DataArrayType.Potential);
        var y = new DataArrayCurrents("Current", DataArrayType.Current);
        var range = CurrentRange.FromMicroamps(1000);
        for (int i = 0; i < n; i++)
        {
            double xv = x0 + (x1 - x0) * i / (n - 1);
            x.Add(new VoltageReading(xv, ReadingStatus.OK));
            y.Add(new CurrentReading(f(xv), range, ReadingStatus.OK));
        }
        x.Finish();
        y.Finish();
        return new Curve(x, y, title);
    }

    /// <summary>A linear sweep measurement holding the curve.</summary>
    public static Measurement MakeMeasurement(Curve c, string title = "meas")
    {
        var m = new Measurement { Method = new LinearSweep(), Title = title };
        m.DataSet.AddDataArray(c.XAxisDataArray);
        m.DataSet.AddDataArray(c.YAxisDataArray);
        m.AddCurve(c);
        return m;
    }

    /// <summary>EIS data (not measured, so without a data hash) with impedance z(f) at the frequencies.</summary>
    public static EISData MakeEis(Func<double, Complex> z, double[] frequencies)
    {
        var eis = new EISData(new ImpedimetricMethod(), null, null);
        var range = CurrentRange.FromMicroamps(1000);
        foreach (double f in frequencies)
        {
            Complex zf = z(f);
            eis.AddRow(0, 0, new VoltageReading(0, ReadingStatus.OK), f, new CurrentReading(0, range, ReadingStatus.OK),
                new CurrentReading(1, range, ReadingStatus.OK), zf.Real, zf.Imaginary, zf.Phase * 180 / Math.PI);
        }
        eis.Finish();
        return eis;
    }

    public static double Gauss(double x, double centre, double height, double width) => height * Math.Exp(-Math.Pow((x - centre) / width, 2));
}
