/*
 * Drives the plot through a PlotHost the way the app does, then checks the plot's axes, curves,
 * selection and recorded draw operations. Most tests build measurements with PlotHost.Sweep or by
 * hand and add them to host.Session. Settle then runs before the plot state is read, so queued
 * plot work has finished. Plot changes are posted with UIAdapter.RunOnPlotThread or
 * MainThread.Invoke rather than called directly. AssertDrawnAt is the shared check: it maps data
 * values to expected pixels with host.Expected and looks for a drawn point within one pixel. Tests
 * in the "plot" collection are not run in parallel with each other by xUnit.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Views;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using Android.StandIn;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen.Plot.Tests
{
    /// <summary>The plot's jobs, each through PlotProvider as the app calls it, on the Android stand-in.</summary>
    [Collection("plot")]
    public class PlotJobTests
    {
        /// <summary>
        /// e and i are parallel arrays of x and y data values, and the loop runs over e's length,
        /// so i needs at least as many entries. Each pair passes if any point drawn for curve c
        /// lies strictly within 1 pixel of the expected position on both axes. Only presence is
        /// checked, so extra drawn points never fail the assertion.
        /// </summary>
        static void AssertDrawnAt(PlotHost host, CurveWithSettings c, double[] e, double[] i)
        {
            // The drawn points are read once, before the loop, so every expected point is compared
            // against the same snapshot of the curve.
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
            // Sweep returns the measurement, its curve and the two data arrays behind it. With
            // empty arrays the curve starts with no points, and AddPoints later feeds it the way a
            // running measurement would.
            var (m, curve, x, y) = PlotHost.Sweep("scan 1", new double[0], new double[0]);
            host.Session.AddMeasurement(m, noPeaks: true);
            // The measurement is picked up by queued plot work, so the curve list is read only
            // after Settle.
            host.Settle();
            // Assert.Single both requires exactly one curve and returns it.
            var c = Assert.Single(host.Plot.CurvesAndSettings);

            double[] e = { -0.5, -0.25, 0, 0.25, 0.5 }, i = { -2, -1, 0, 1, 2 };
            // These points go into the data arrays after the curve is already on the plot, so the
            // plot has to follow the arrays by itself.
            PlotHost.AddPoints(x, y, e, i);
            host.Settle();
            // A second batch after a settle checks that later additions are followed too, not only
            // the first one.
            PlotHost.AddPoints(x, y, new[] { 0.75, 0.9 }, new[] { 3.0, 3.5 });
            host.Settle();

            // The expected set is all seven points: the five of the first batch plus (0.75, 3.0)
            // and (0.9, 3.5).
            AssertDrawnAt(host, c, e.Concat(new[] { 0.75, 0.9 }).ToArray(), i.Concat(new[] { 3.0, 3.5 }).ToArray());
        }
    
        [Fact]
        public void Rescale_widens_the_axes_for_points_outside_and_fits_them_to_the_data()
        {
            using var host = new PlotHost();
            double[] e = { 0, 0.1, 0.2, 0.3, 0.4 }, i = { 1, 2, 3, 2, 1 };
            var (m, _, x, y) = PlotHost.Sweep("scan", e, i);
            host.Session.AddMeasurement(m, noPeaks: true);
            host.Settle();
            var c = host.Plot.CurvesAndSettings.Single();
            // After the first settle the x axis ends at the largest data x, 0.4, compared to 6
            // decimals.
            Assert.Equal(0.4, host.Plot.XAxisBottom.Max2, 6);

            // The point (2, 40) lies outside both current axes.
            PlotHost.AddPoints(x, y, new[] { 2.0 }, new[] { 40.0 });
            host.Settle();
            // Even before any rescale, adding the point widens both axes to strictly beyond 2 and
            // 40.
            Assert.True(host.Plot.XAxisBottom.Max2 > 2 && host.Plot.YAxisLeft.Max2 > 40);

            // QueueRescale only queues the work; Settle lets it run before the axes are read.
            MainThread.Invoke(() => host.Plot.QueueRescale());
            host.Settle();
            // After the rescale the axes span exactly the data: x from 0 to 2, and y from 1, the
            // smallest i, to 40. The maxima are rounded to 6 decimals to absorb floating-point
            // error.
            Assert.Equal((0.0, 2.0), (host.Plot.XAxisBottom.Min2, Math.Round(host.Plot.XAxisBottom.Max2, 6)));
            Assert.Equal((1.0, 40.0), (host.Plot.YAxisLeft.Min2, Math.Round(host.Plot.YAxisLeft.Max2, 6)));
            // All six points, including the added (2, 40), are drawn at their positions on the
            // rescaled axes.
            AssertDrawnAt(host, c, e.Append(2.0).ToArray(), i.Append(40.0).ToArray());
        }

        [Fact]
        public void A_plot_with_no_curves_shows_its_axes_and_no_curve()
        {
            using var host = new PlotHost();
            // Screen lists the recorded draw operations, each with a Kind, coordinates, text and
            // colour.
            var screen = host.Screen;
            var ui = host.Plot.UIAdapter;
            // The axes' lines, at the axis offsets, and their values are drawn.
            Assert.Contains(screen, d => d.Kind == "line" && d.Coords[0] == ui.LeftAxisOffset && d.Coords[2] == ui.LeftAxisOffset);
            // Coords[1] and Coords[3] are the y of both ends of a line. Screen y grows downward,
            // so the bottom axis sits at Height minus BottomAxisOffset.
            Assert.Contains(screen, d => d.Kind == "line" && d.Coords[1] == PlotHost.Height - ui.BottomAxisOffset && d.Coords[3] == PlotHost.Height - ui.BottomAxisOffset);
            Assert.Contains(screen, d => d.Kind == "text" && d.Text == host.Plot.YAxisLeft.Label);
            // The grid is drawn with its dashed pen: the paint carries the pen's dash pattern.
            var grid = AndroidResources.PlotPens[CalnoRen.CalbeNia.Plot.CurveSettings.PlotPens.PenGridLine];
            // Colours are compared as ARGB integers.
            Assert.Contains(screen, d => d.Kind == "line" && d.Color.ToArgb() == grid.Color.ToArgb());
            // IsType checks that the pen's PathEffect is a DashPathEffect and casts it. Intervals
            // {2, 2} means 2 units drawn, then 2 skipped.
            Assert.Equal(new float[] { 2, 2 }, Assert.IsType<Android.Graphics.DashPathEffect>(grid.PathEffect).Intervals);
            // This collects the ARGB values of the curve colours with enum values 0 to 15.
            var curveColours = Enumerable.Range(0, 16).Select(k => AndroidResources.CurveColors[(CalnoRen.CalbeNia.Plot.CurveSettings.CurveColors)k].ToArgb());
            // No line in any curve colour means no curve was drawn.
            Assert.DoesNotContain(screen, d => d.Kind == "line" && curveColours.Contains(d.Color.ToArgb()));
            Assert.Equal(0, host.Plot.CurvesCount);
        }

        [Fact]
        public void Hiding_all_curves_takes_them_off_the_plot_and_showing_brings_them_back()
        {
            using var host = new PlotHost();
            double[] e = { 0, 0.1, 0.2, 0.3, 0.4 };
            // Both curves share the same x values but have different y values, so the drawn points
            // of one can be told from the other.
            var (m1, _, _, _) = PlotHost.Sweep("one", e, new double[] { 1, 2, 3, 2, 1 });
            var (m2, _, _, _) = PlotHost.Sweep("two", e, new double[] { 2, 3, 4, 3, 2 });
            host.Session.AddMeasurement(m1, noPeaks: true);
            host.Session.AddMeasurement(m2, noPeaks: true);
            host.Settle();
            // The list is copied, so the same curve objects can still be checked after hiding and
            // showing.
            var curves = host.Plot.CurvesAndSettings.ToList();
            Assert.Equal(2, curves.Count);

            host.Plot.UIAdapter.RunOnPlotThread("HideAllCurves", () => host.Plot.HideAllCurvesAndPeaks(), enumThreadType.Visibility, true);
            host.Settle();
            Assert.All(curves, c => Assert.False(c.Visible));
            // A hidden curve has no drawn points at all.
            Assert.All(curves, c => Assert.Empty(host.CurvePoints(c)));

            host.Plot.UIAdapter.RunOnPlotThread("ShowAllCurves", () => host.Plot.ShowAllCurvesAndPeaks(), enumThreadType.View, true);
            host.Settle();
            Assert.All(curves, c => Assert.True(c.Visible));
            // Only the second curve's points, 2, 3, 4, 3, 2, are checked after it is shown again.
            AssertDrawnAt(host, curves[1], e, new double[] { 2, 3, 4, 3, 2 });
        }

        [Fact]
        public void A_tap_near_a_point_selects_that_point_and_its_curve_and_shows_the_point_label()
        {
            using var host = new PlotHost();
            double[] e = { 0, 0.1, 0.2, 0.3, 0.4 };
            var (m1, _, _, _) = PlotHost.Sweep("one", e, new double[] { 1, 2, 3, 2, 1 });
            var (m2, _, _, _) = PlotHost.Sweep("two", e, new double[] { 2, 3, 4, 3, 2 });
            host.Session.AddMeasurement(m1, noPeaks: true);
            host.Session.AddMeasurement(m2, noPeaks: true);
            host.Settle();
            var first = host.Plot.CurvesAndSettings[0];
            // The first curve is not selected at the start, so the later Assert.Same shows that
            // the tap changed the selection.
            Assert.NotSame(first, host.Plot.SelectedCurve);

            // This is the pixel of the first curve's point at index 1, which is (0.1, 2).
            var p = host.Expected(first, 0.1, 2);
            // The tap lands 3 pixels right of and 2 pixels above the point, so selection must
            // accept a tap a little off the point.
            host.Tap(p.X + 3, p.Y - 2);

            Assert.Same(first, host.Plot.SelectedCurve);
            // Index 1 is the position of x = 0.1 in e.
            Assert.Equal(1, host.Plot.SelectCurvePointOrLineAdapter.PointSelectedIndex);
            // The label numbers points from 1, so index 1 shows as "Point: 2".
            Assert.Contains(host.LabelTexts(), t => t.StartsWith("Point: 2"));
        }

        [Fact]
        public void Peaks_of_a_curve_are_drawn_with_their_baseline_and_numbered_labels()
        {
            using var host = new PlotHost();
            // This gives 21 x values from 0 to 1 in steps of 0.05.
            double[] e = Enumerable.Range(0, 21).Select(k => k * 0.05).ToArray();
            // A Gaussian of height 5 centred at 0.5, with width 0.1, sits on a constant 1. At x =
            // 0.5, y = 6. At 0.2 and 0.8 the exponent is -9, so y is about 1.
            double[] i = e.Select(v => 1 + 5 * Math.Exp(-Math.Pow((v - 0.5) / 0.1, 2))).ToArray();
            var (m, curve, _, _) = PlotHost.Sweep("scan", e, i);
            // The peak list is attached before the measurement is added, so the plot has the peak
            // when it first draws the curve.
            curve.Peaks = new CalnoRen.Analysis.PeakList(curve);
            // The manual peak's bounds are (0.2, 1) on the left and (0.8, 1) on the right.
            var peak = curve.Peaks.AddManualPeakFree(0.2, 1, 0.8, 1, true);
            host.Session.AddMeasurement(m, noPeaks: true);
            host.Settle();
            var c = host.Plot.CurvesAndSettings.Single();

            // The peak's label is drawn with its number in front, as "(1) " followed by the label.
            Assert.Contains(host.LabelTexts(), t => t == "(1) " + peak.Label);
            var left = host.Expected(c, 0.2, 1);
            var right = host.Expected(c, 0.8, 1);
            // The baseline is a line from the left bound's pixel to the right bound's pixel,
            // starting at the left bound's height.
            Assert.Contains(host.Screen, d => d.Kind == "line" && Math.Abs(d.Coords[0] - left.X) < 1 && Math.Abs(d.Coords[2] - right.X) < 1 && Math.Abs(d.Coords[1] - left.Y) < 1);

            // The peak is selected and the left bound is panned out of view, so only the right
            // bound's marker is shown; a tap on that marker picks the right bound's point.
            host.Plot.UIAdapter.RunOnPlotThread("SelectPeak", () => host.Plot.PeakAdapter.SelectPeak(new PeakWithSettings(c, peak)), enumThreadType.Background, true);
            host.Settle();
            host.Plot.UIAdapter.RunOnPlotThread("Pan", () =>
            {
                // The x axis now runs from 0.3 to 1.1, so the left bound at 0.2 is out of view
                // while the right bound at 0.8 stays in.
                host.Plot.XAxisBottom.SetAxisValues(0.3, 1.1);
                host.Plot.Redraw(false, false, true);
            }, enumThreadType.Background, true);
            host.Settle();
            // The marker is the last child of the outer container whose Tag is set. If no child
            // has a Tag, marker stays null.
            View marker = null;
            MainThread.Invoke(() =>
            {
                for (int k = 0; k < host.Activity.OuterContainer.ChildCount; k++)
                    if (host.Activity.OuterContainer.GetChildAt(k).Tag != null)
                        marker = host.Activity.OuterContainer.GetChildAt(k);
                // The touch down is sent at (1, 1) in the marker's own coordinates, on the main
                // thread.
                marker.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 1, 1));
            });
            // This waits up to 150 ms for the peak adapter to register the press before the up
            // event is sent. SpinUntil returns false on timeout rather than throwing, so the test
            // goes on either way.
            SpinWait.SpinUntil(() => ((CalnoRen.Core.Plot.PeakAndroidAdapter<PlotHostActivity>)host.Plot.PeakAdapter).MouseDownDetected, 150);
            MainThread.Invoke(() => marker.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 1, 1)));
            host.Settle();
            // Completing the tap on the marker selects the right bound's point for editing.
            Assert.Equal(peak.RightIndex, host.Activity.PeakPointEditPointSelectedIndex);
        }

        [Fact]
        public void EIS_plot_modes_switch_the_axes_and_draw_the_impedance_the_mode_asks_for()
        {
            using var host = new PlotHost();
            var method = new CalnoRen.Techniques.ImpedimetricMethod();
            var eis = new EISData(method, "aux", new Volt());
            // There are five frequencies, from 10000 Hz down to 1 Hz. Each has a real and an
            // imaginary impedance.
            double[] f = { 10000, 1000, 100, 10, 1 }, zRe = { 100, 110, 150, 250, 400 }, zIm = { -5, -40, -120, -200, -255 };
            for (int k = 0; k < f.Length; k++)
                eis.AddRow(0, k, new CalnoRen.Data.VoltageReading(0, CalnoRen.Comm.ReadingStatus.OK), f[k], new CalnoRen.Data.CurrentReading(CalnoRen.Comm.ReadingStatus.OK), new CalnoRen.Data.CurrentReading(CalnoRen.Comm.ReadingStatus.OK), zRe[k], zIm[k], 0);
            var m = new Measurement(method);
            m.AddEISdata(eis);
            host.Session.AddMeasurement(m, noPeaks: true);
            host.Settle();
            int changes = 0;
            // The handler is attached after the first settle, so only the mode changes made below
            // are counted.
            host.Plot.EISPlotModeChanged += () => changes++;

            // The mode change and the rescale run in one plot-thread job, so the rescale already
            // works with the new mode's axes.
            void SetPlotMode(EISPlotModes mode) => host.Plot.UIAdapter.RunOnPlotThread("SetPlotMode", () =>
            {
                host.Plot.SetEISPlotMode(mode);
                host.Plot.QueueRescale();
            }, enumThreadType.Background, true);

            SetPlotMode(EISPlotModes.ZvsZ);
            host.Settle();
            // Nyquist mode puts real impedance on the x axis and imaginary impedance on the left y
            // axis, with no secondary y axis.
            Assert.IsType<RealImpedanceUnit>(host.Plot.XAxisBottom.Unit2);
            Assert.IsType<ImaginaryImpedanceUnit>(host.Plot.YAxisLeft.Unit2);
            Assert.False(host.Plot.DrawSecondaryYAxis);
            var nyquist = host.Plot.CurvesAndSettings.Single();
            // The plot draws the negated imaginary part, so the points are drawn at, for example,
            // (100, 5) and (400, 255).
            AssertDrawnAt(host, nyquist, zRe, zIm.Select(v => -v).ToArray());

            // Cartesian, as the plot screen's button turns it on: both axes get the same units
            // per pixel, by widening one, so every point stays in view.
            host.Plot.UIAdapter.RunOnPlotThread("ToggleCartesian", () =>
            {
                host.Plot.AutoCartesianNyquist = true;
                host.Plot.QueueRescale();
            }, enumThreadType.Background, true);
            host.Settle();
            var ui = host.Plot.UIAdapter;
            // Units per pixel is each axis span divided by the plot area left over after the axis
            // offsets on both sides.
            double xPerPixel = (host.Plot.XAxisBottom.Max2 - host.Plot.XAxisBottom.Min2) / (ui.Width - ui.LeftAxisOffset - ui.RightAxisOffset);
            double yPerPixel = (host.Plot.YAxisLeft.Max2 - host.Plot.YAxisLeft.Min2) / (ui.Height - ui.TopAxisOffset - ui.BottomAxisOffset);
            Assert.Equal(xPerPixel, yPerPixel, 6);
            // The axes must still hold the data: x from 100 to 400, and y from -max(zIm) = 5 to
            // -min(zIm) = 255.
            Assert.True(host.Plot.XAxisBottom.Min2 <= zRe.Min() && host.Plot.XAxisBottom.Max2 >= zRe.Max(), "X " + host.Plot.XAxisBottom.Min2 + ".." + host.Plot.XAxisBottom.Max2);
            Assert.True(host.Plot.YAxisLeft.Min2 <= -zIm.Max() && host.Plot.YAxisLeft.Max2 >= -zIm.Min(), "Y " + host.Plot.YAxisLeft.Min2 + ".." + host.Plot.YAxisLeft.Max2);

            SetPlotMode(EISPlotModes.LogZPhasevsLogF);
            host.Settle();
            Assert.True(host.Plot.DrawSecondaryYAxis);
            // Bode mode draws two curves, and one of them sits on the left y axis.
            Assert.Equal(2, host.Plot.CurvesCount);
            var bode = host.Plot.CurvesAndSettings.First(c => c.YAxis == host.Plot.YAxisLeft);
            // x is log10 of the frequency, giving 4, 3, 2, 1, 0. y is log10 of |Z|; for the first
            // point that is log10(sqrt(100² + 5²)), about 2.0005.
            AssertDrawnAt(host, bode, f.Select(Math.Log10).ToArray(), zRe.Select((r, k) => Math.Log10(Math.Sqrt(r * r + zIm[k] * zIm[k]))).ToArray());
            Assert.Equal(EISPlotModes.LogZPhasevsLogF, host.Plot.EISPlotMode);
            // Two changes are counted, one for each SetPlotMode call; turning Cartesian on raised
            // none.
            Assert.Equal(2, changes);
        }
    }
}
