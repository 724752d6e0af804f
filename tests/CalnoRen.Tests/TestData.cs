using System;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;

namespace CalnoRen.Tests;

/// <summary>Small writers of the curves and measurements the 020-B tests use.</summary>
internal static class TestData
{
    /// <summary>A finished curve y = f(x) over n points from x0 to x1.</summary>
    public static Curve MakeCurve(Func<double, double> f, int n = 201, double x0 = -0.5, double x1 = 0.5, string title = "curve")
    {
        var x = new DataArray("Potential", new Volt(), DataArrayType.Potential);
        var y = new DataArray("Current", new MicroAmpere(), DataArrayType.Current);
        for (int i = 0; i < n; i++)
        {
            double xv = x0 + (x1 - x0) * i / (n - 1);
            x.Add(new GenericValue(xv));
            y.Add(new GenericValue(f(xv)));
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

    public static double Gauss(double x, double centre, double height, double width) => height * Math.Exp(-Math.Pow((x - centre) / width, 2));
}
