using Android.StandIn;
using CalnoRen;
using com.calnoren.pstouch;
using PSTouchHost;

namespace PSTouch.Tests
{
    /// <summary>The analytical mode and the analysis screen, through MainActivity as the host starts it.</summary>
    public class AnalysisTests : AppTest
    {
        /// <summary>
        /// Standard addition of Pb: a 10 ml cell, 100 ppm standard, 100 µl then 100 µl more.
        /// The standards' concentrations in the cell are 100·100/10100 and 100·200/10200 ppm; their
        /// peaks (times the dilution 1.01, 1.02) lie on 2 µA/ppm · (c + 1 ppm).
        /// </summary>
        [Fact]
        public void Sample_and_standards_in_analytical_mode_give_the_calibration_in_the_analysis_tab()
        {
            // The 10 ml cell is 10000 µl, so the first 100 µl addition gives 10100 µl and the
            // second gives 10200 µl. Peaks are looked for within 0.1 of E peak 0.5.
            var method = new CalnoRen.Techniques.LinearSweep { CellVolume = 10, SampleVolume = 10, PeakWindow = 0.1f };
            method.SetAnalyteName(0, "Pb");
            method.SetEPeaks(0, 0.5f);
            method.SetStandardConcentration(0, 100);
            method.SetVolumeConcentration(0, 0, 100);
            method.SetVolumeConcentration(0, 1, 100);
            // c1 = 10000/10100 ≈ 0.990 ppm and c2 = 20000/10200 ≈ 1.961 ppm.
            double c1 = 100.0 * 100 / 10100, c2 = 100.0 * 200 / 10200;
            // The heights are 2 for the sample, 2·1.990/1.01 ≈ 3.941 for the first standard, and
            // 2·2.961/1.02 ≈ 5.805 for the second. Multiplied back by the dilution, the standards
            // give 3.980 and 5.922, which lie on 2·(c + 1) with the sample's 2 at c = 0.
            var curves = new (string, MeasType, double)[] { ("sample", MeasType.Sample, 2), ("st 1", MeasType.Standard_1, 2 * (c1 + 1) / 1.01), ("st 2", MeasType.Standard_2, 2 * (c2 + 1) / 1.02) };
            foreach (var (title, type, height) in curves)
            {
                var (e, i) = PlotData.Peak(height);
                var (m, curve, _, _) = PlotData.Measured(title, method, e, i);
                PlotData.Add(m);
                // The measurement type is set on the main thread after each curve is added, so
                // each curve's role is sample, first standard or second standard.
                MainThread.Invoke(() => AppSession.SessionManager.SetCurveMeasType(type, curve));
            }
            // All three curves must be in the session before the mode is changed.
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count == 3);

            App.Menu("mMenuModeSettings");
            App.Tap("btnModeAnalytical");
            Assert.Equal(enumAppMode.Analytical, AppSession.AppMode);
            // The mode change is followed by a wait until each curve has exactly one peak.
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.TrueForAll(c => c.InputCurve.Peaks?.nPeaks == 1));

            MainThread.Invoke(() => App.Main.TabHost.SetCurrentTabByTag("Analysis_Tab"));
            // Idle lets the tab's pending work finish before the screen is read.
            AppHost.Idle();
            var screen = App.Screen();
            Assert.Contains("textViewAnalysisTableAllResultsRow1_title_analyte_0: Pb", screen);
            // The three corrected points lie exactly on a line, so R² shows 1.0000 and the slope
            // shows 2.
            Assert.Contains("textViewAnalysisTableAllResultsRow4_corrR2_analyte_0: 1.0000", screen);
            Assert.Contains("textViewAnalysisTableAllResultsRow5_slope_analyte_0: 2.000E+0", screen);
            NoCrash();
        }

        /// <summary>An unnamed analyte row before Cd: saving the method labels the peak at Cd's E peak with Cd.</summary>
        [Fact]
        public void Saving_the_analysis_labels_peaks_of_an_analyte_listed_after_an_empty_row()
        {
            // A single peak of height 4 on a plain linear sweep, found through the peak buttons.
            var (e, i) = PlotData.Peak(4);
            var (m, curve, _, _) = PlotData.Measured("scan", new CalnoRen.Techniques.LinearSweep(), e, i);
            curve.MeasType = MeasType.LinearSweepVoltammetry;
            PlotData.Add(m);
            WaitUntil(() => AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count == 1);
            App.Tap("btn_peaks");
            App.Tap("btn_detect_peaks");
            WaitUntil(() => curve.Peaks?.nPeaks == 1);

            MainThread.Invoke(() =>
            {
                var editor = AppSession.MethodEditorActivity;
                // Cd sits at index 1 in both tables, behind a null row, with E peak 0.5 and a
                // window from 0.4 to 0.6.
                editor.AnalyteTableItems = new() { null, new MethodEditorActivity.AnalyteTableItem("Cd", 1, 10, 10, 10, 10, 10), null, null };
                editor.PeakTableItems = new() { null, new MethodEditorActivity.PeakTableItem("Cd", 0.5f, true, 0.4f, 0.6f), null, null };
                editor.FillMethodAnalysis(new CalnoRen.Techniques.LinearSweep());
            });
            // Invoke returns after FillMethodAnalysis has run, so the peak label can be read right
            // away.
            Assert.Equal("Cd", curve.Peaks[0].AnalyteName);
            NoCrash();
        }
    }
}
