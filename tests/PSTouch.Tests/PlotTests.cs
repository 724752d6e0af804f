/*
 * Drives the plot screen end to end through a started app host. PlotData builds measurements and
 * curves the way a running measurement leaves them, appends and announces point packages, and
 * hands measurements to the session manager on the main thread. Each test adds data, waits on the
 * plot's own state (rows, axis maxima, peaks, plot mode), then taps buttons or selects curve
 * points through the point adapter. Settle polls the plot thread manager so that asserts expecting
 * nothing to change run only once queued plot work has drained.
 */
using System;
using System.Linq;
using Android.StandIn;
using Android.Views;
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Units;
using com.calnoren.pstouch;
using PSTouchHost;

namespace PSTouch.Tests
{
    /// <summary>Curves and EIS data as a measurement leaves them in the session (CalnoRen's own Measurement/Curve).</summary>
    internal static class PlotData
    {
        /// <summary>
        /// Returns both data arrays with the measurement so that a test can keep feeding packages
        /// to the live curve after it is plotted.
        /// </summary>
        public static (Measurement, Curve, DataArray, DataArray) Sweep(string title, Method method, double[] e, double[] i)
        {
            var x = new DataArray("E", new Volt(), DataArrayType.Potential);
            var y = new DataArray("i", new MicroAmpere(), DataArrayType.Current);
            var curve = new Curve(x, y, title, false);
            // The first points go through the same append-and-announce path that later packages
            // use.
            AddPoints(x, y, e, i);
            var m = new Measurement(method) { Title = title };
            m.AddCurves(new[] { curve });
            return (m, curve, x, y);
        }

        /// <summary>What a running measurement does with each package of points: append them, then announce them.</summary>
        public static void AddPoints(DataArray x, DataArray y, double[] e, double[] i)
        {
            x.AddRange(e);
            y.AddRange(i);
            // Both arrays are appended before either announces, so when one array reports new
            // points the other already holds its matching values.
            x.OnNewDataAdded(e.Length);
            y.OnNewDataAdded(i.Length);
        }

        /// <summary>A potential scan from 0 to 1 V with a peak of the given height at 0.5 V on a 1 µA baseline.</summary>
        public static (double[] e, double[] i) Peak(double height)
        {
            // Makes 41 points in 0.025 V steps: k = 0 gives 0 V, k = 20 gives 0.5 V at the peak
            // centre, and k = 40 gives 1.0 V.
            double[] e = Enumerable.Range(0, 41).Select(k => k * 0.025).ToArray();
            // The peak is a Gaussian 0.08 V wide. For height 4 the top is 1 + 4 = 5 µA at 0.5 V.
            // At 0.4 V the current is about 1 + 4·e^-1.56 ≈ 1.84. At 0.1 V (index 4) it is
            // practically the 1 µA baseline.
            return (e, e.Select(v => 1 + height * Math.Exp(-Math.Pow((v - 0.5) / 0.08, 2))).ToArray());
        }

        /// <summary>Waits until the plot thread has nothing queued or running (three quiet looks in a row).</summary>
        public static void Settle()
        {
            var tm = AppSession.CurvesGeneratorSessionManager.UIAdapter.ThreadManager;
            // Every thread kind is checked, so queued work of any kind counts as not quiet.
            var kinds = (CalnoRen.CalbeNia.Plot.enumThreadType[])Enum.GetValues(typeof(CalnoRen.CalbeNia.Plot.enumThreadType));
            // Polls every 100 ms for at most 100 rounds. Any busy or queued look resets the quiet
            // count to zero. The loop returns after three quiet looks in a row, or on timeout
            // without failing.
            for (int quiet = 0, n = 0; quiet < 3 && n < 100; n++)
            {
                System.Threading.Thread.Sleep(100);
                bool busy;
                // IsBusy is read under the manager's own lock.
                lock (tm.IsBusyLock) busy = tm.IsBusy;
                // Lets the host run its idle step between looks, so main-thread work started by
                // the plot thread can finish.
                AppHost.Idle();
                quiet = busy || kinds.Any(tm.IsThreadQueued) ? 0 : quiet + 1;
            }
        }

        /// <summary>
        /// The session change is made on the main thread, where the UI would make it.
        /// </summary>
        public static void Add(Measurement m) => MainThread.Invoke(() => AppSession.SessionManager.AddMeasurement(m, noPeaks: true));

        /// <summary>A curve whose measurement has ended (the last package arrived).</summary>
        public static (Measurement, Curve, DataArray, DataArray) Measured(string title, Method method, double[] e, double[] i)
        {
            var r = Sweep(title, method, e, i);
            // Marks the curve ended, unlike the still-growing curve in the first test.
            r.Item2.Finish();
            return r;
        }
    }

    /// <summary>The plot screen's jobs, through MainActivity as the host starts it.</summary>
    public class PlotTests : AppTest
    {
        /// <summary>
        /// Find throws ArgumentException for an id it cannot find; that case is reported as not
        /// shown.
        /// </summary>
        bool Shown(string id)
        {
            try { return App.Find(id).IsShown; }
            catch (ArgumentException) { return false; }
        }

        [Fact]
        public void A_measured_curve_grows_on_the_plot_and_a_second_measurement_overlays_it()
        {
            // The first package reaches only 0.2 V and 3 µA.
            var (m1, _, x, y) = PlotData.Sweep("scan 1", new CalnoRen.Techniques.LinearSweep(), new[] { 0.0, 0.1, 0.2 }, new[] { 1.0, 2.0, 3.0 });
            PlotData.Add(m1);
            // Waits for the first row before sending the second package, so the growth is applied
            // to a curve already on the plot.
            WaitUntil(() => AppSession.PlotActivity.CurvesAndRows.Count == 1);

            PlotData.AddPoints(x, y, new[] { 0.3, 0.4, 0.9 }, new[] { 4.0, 5.0, 9.0 });
            // Axis maxima of at least 0.9 V and 9 µA can only come from the second package, which
            // proves the plot followed the growth.
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.XAxisBottom.Max2 >= 0.9 && AppSession.CurvesGeneratorSessionManager.YAxisLeft.Max2 >= 9);

            var (m2, _, _, _) = PlotData.Sweep("scan 2", new CalnoRen.Techniques.LinearSweep(), new[] { 0.0, 0.5 }, new[] { 2.0, 4.0 });
            PlotData.Add(m2);
            WaitUntil(() => AppSession.PlotActivity.CurvesAndRows.Count == 2);
            // The rows are read on the main thread and are expected in the order the measurements
            // were added.
            Assert.Equal(new[] { "scan 1", "scan 2" }, MainThread.Invoke(() => AppSession.PlotActivity.CurvesAndRows.Values.Select(r => r.Item2.Text).ToArray()));
            NoCrash();
        }

        [Fact]
        public void A_curve_is_removed_only_on_a_second_tap_on_its_own_remove_icon()
        {
            PlotData.Add(PlotData.Measured("one", new CalnoRen.Techniques.LinearSweep(), new[] { 0.0, 0.5 }, new[] { 1.0, 2.0 }).Item1);
            PlotData.Add(PlotData.Measured("two", new CalnoRen.Techniques.LinearSweep(), new[] { 0.0, 0.5 }, new[] { 2.0, 4.0 }).Item1);
            WaitUntil(() => AppSession.PlotActivity.CurvesAndRows.Count == 2);
            // Takes child 3 of each row as its remove icon. The icons are collected once so that
            // the same view objects are tapped in every step.
            var removeIcons = MainThread.Invoke(() => AppSession.PlotActivity.CurvesAndRows.Values.Select(r => r.Item1.GetChildAt(3)).ToArray());

            // Taps the remove icon of one curve, then the other. A tap on a different icon does
            // not confirm the first, so after settling both curves remain.
            MainThread.Invoke(() => removeIcons[0].Tap());
            MainThread.Invoke(() => removeIcons[1].Tap());
            PlotData.Settle();
            Assert.Equal(2, AppSession.SessionManager.CurveCollection.Count);

            // A second tap on the icon tapped last removes "two", leaving only "one".
            MainThread.Invoke(() => removeIcons[1].Tap());
            WaitUntil(() => AppSession.SessionManager.CurveCollection.Count == 1);
            Assert.Equal("one", AppSession.SessionManager.CurveCollection.Single().Key.Title);
            NoCrash();
        }

        [Fact]
        public void Peaks_are_detected_and_a_manual_baseline_between_two_picked_points_adds_a_peak()
        {
            // Peak height 4 gives a 5 µA maximum at 0.5 V on a 1 µA baseline.
            var (e, i) = PlotData.Peak(4);
            var (m, curve, _, _) = PlotData.Measured("scan", new CalnoRen.Techniques.LinearSweep(), e, i);
            PlotData.Add(m);
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count == 1);

            App.Tap("btn_peaks");
            Assert.True(AppSession.PlotActivity.PeakMenuVisible);
            App.Tap("btn_detect_peaks");
            // Detection must find exactly one peak, and it must lie at 0.5 V to two decimals.
            WaitUntil(() => curve.Peaks != null && curve.Peaks.nPeaks == 1);
            Assert.Equal(0.5, curve.Peaks[0].PeakX, 2);
            App.Tap("btn_peaks");   // closes the peak menu

            // A tap on the curve selects a point (the plot's point adapter), the point menu offers the baseline.
            var adapter = AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter;
            var cws = AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[0];
            // Index 4 is 0.1 V, on the flat baseline left of the peak.
            MainThread.Invoke(() => adapter.SelectPoint(4, cws));
            AppHost.Idle();
            App.Tap("btn_draw_peak_base_line");
            // Waits for the prompt, which shows that the baseline tool is waiting for its second
            // point.
            WaitFor("Select a second point to draw a");
            // Index 36 is 0.9 V, on the baseline right of the peak. The manual peak's edges must
            // equal e[4] and e[36] to six decimals.
            MainThread.Invoke(() => adapter.SelectPoint(36, cws));
            WaitUntil(() => curve.Peaks.nPeaks == 2);
            var manual = curve.Peaks[1];
            Assert.Equal((e[4], e[36]), (Math.Round(manual.LeftX, 6), Math.Round(manual.RightX, 6)));
            NoCrash();
        }

        [Fact]
        public void Remove_peaks_clears_the_peaks_of_every_curve_and_a_too_short_baseline_adds_none()
        {
            var (e, i) = PlotData.Peak(4);
            var (m1, c1, _, _) = PlotData.Measured("one", new CalnoRen.Techniques.LinearSweep(), e, i);
            // The second curve doubles every current, so both curves have one peak at 0.5 V.
            var (m2, c2, _, _) = PlotData.Measured("two", new CalnoRen.Techniques.LinearSweep(), e, i.Select(v => 2 * v).ToArray());
            PlotData.Add(m1);
            PlotData.Add(m2);
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count == 2);
            App.Tap("btn_peaks");
            App.Tap("btn_detect_peaks");
            WaitUntil(() => c1.Peaks?.nPeaks == 1 && c2.Peaks?.nPeaks == 1);
            App.Tap("btn_remove_peaks");
            // Peaks may be null after removal, so null counts as zero peaks.
            WaitUntil(() => (c1.Peaks?.nPeaks ?? 0) == 0 && (c2.Peaks?.nPeaks ?? 0) == 0);
            App.Tap("btn_peaks");

            // Two points at most 3 apart make no baseline.
            var adapter = AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter;
            var selected = AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[0];
            MainThread.Invoke(() => adapter.SelectPoint(10, selected));   // the first tap selects the curve,
            MainThread.Invoke(() => adapter.SelectPoint(10, selected));   // the second its point
            AppHost.Idle();
            App.Tap("btn_draw_peak_base_line");
            // Index 13 is exactly 3 points from index 10, so no peak may be added. Settle is used
            // instead of a wait because there is no change to wait for.
            MainThread.Invoke(() => adapter.SelectPoint(13, selected));
            PlotData.Settle();
            Assert.Equal(0, selected.InputCurve.Peaks?.nPeaks ?? 0);
            NoCrash();
        }

        [Fact]
        public void EIS_data_offers_the_plot_modes_and_the_picked_mode_is_plotted()
        {
            var method = new CalnoRen.Techniques.ImpedimetricMethod();
            var eis = new EISData(method, "aux", new Volt());
            // Builds five frequencies falling from 10 kHz to 1 Hz, with the real impedance rising
            // and the imaginary part growing more negative.
            double[] f = { 10000, 1000, 100, 10, 1 }, zRe = { 100, 110, 150, 250, 400 }, zIm = { -5, -20, -80, -150, -200 };
            for (int k = 0; k < f.Length; k++)
                eis.AddRow(0, k, new VoltageReading(0, CalnoRen.Comm.ReadingStatus.OK), f[k], new CurrentReading(CalnoRen.Comm.ReadingStatus.OK), new CurrentReading(CalnoRen.Comm.ReadingStatus.OK), zRe[k], zIm[k], 0);
            var m = new Measurement(method) { Title = "eis" };
            m.AddEISdata(eis);
            PlotData.Add(m);
            // With EIS data the plot-mode button appears and the peaks button stays hidden.
            WaitUntil(() => Shown("btn_plot_modes"));
            Assert.False(Shown("btn_peaks"));

            App.Tap("btn_plot_modes");
            Assert.True(AppSession.PlotActivity.EISPlotModesMenuVisible);
            App.Tap("btn_plot_mode_LogZPhasevsLogF");
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.EISPlotMode == EISPlotModes.LogZPhasevsLogF);
            // Waits until the phase axis label is drawn. Picking a mode also closes the menu and
            // turns on the secondary y axis.
            WaitFor("Phase in °");   // the plot draws the mode's axes
            Assert.False(AppSession.PlotActivity.EISPlotModesMenuVisible);
            Assert.True(AppSession.CurvesGeneratorSessionManager.DrawSecondaryYAxis);

            App.Tap("btn_plot_modes");
            App.Tap("btn_plot_mode_ZvsZ");
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.EISPlotMode == EISPlotModes.ZvsZ);
            // In ZvsZ mode the bottom axis carries real impedance.
            Assert.IsType<RealImpedanceUnit>(AppSession.CurvesGeneratorSessionManager.XAxisBottom.Unit2);
            NoCrash();
        }
    }
}
