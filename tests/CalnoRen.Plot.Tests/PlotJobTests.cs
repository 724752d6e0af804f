using System;
using System.Linq;
using Android.StandIn;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.Plottables;

namespace CalnoRen.Plot.Tests
{
    /// <summary>The plot's jobs, each through PlotProvider as the app calls it, on the Android stand-in.</summary>
    [Collection("plot")]
    public class PlotJobTests
    {
        static void AssertDrawnAt(PlotHost host, CurveWithSettings c, double[] e, double[] i)
        {
            var drawn = host.CurvePoints(c);
            for (int k = 0; k < e.Length; k++)
            {
                var p = host.Expected(c, e[k], i[k]);
                Assert.Contains(drawn, d => Math.Abs(d.X - p.X) < 1 && Math.Abs(d.Y - p.Y) < 1);
            }
        }

        [Fact]
        public void Curves_of_a_session_are_drawn_and_follow_the_points_a_measurement_adds()
        {
            using var host = new PlotHost();
            var (m, curve, x, y) = PlotHost.Sweep("scan 1", new double[0], new double[0]);
            host.Session.AddMeasurement(m, noPeaks: true);
            host.Settle();
            var c = Assert.Single(host.Plot.CurvesAndSettings);

            double[] e = { -0.5, -0.25, 0, 0.25, 0.5 }, i = { -2, -1, 0, 1, 2 };
            PlotHost.AddPoints(x, y, e, i);
            host.Settle();
            PlotHost.AddPoints(x, y, new[] { 0.75, 0.9 }, new[] { 3.0, 3.5 });
            host.Settle();

            AssertDrawnAt(host, c, e.Concat(new[] { 0.75, 0.9 }).ToArray(), i.Concat(new[] { 3.0, 3.5 }).ToArray());
        }
    }
}
