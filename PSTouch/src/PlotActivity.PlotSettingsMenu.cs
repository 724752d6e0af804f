/*
 * Drives the plot screen's settings menu: it handles checkboxes for curve point symbols, smart
 * scaling and inverted axes, touch handlers for the settings and rescale buttons, the menu's fade
 * animations, and peak detection with analyte labelling. Each checkbox writes the live curve or
 * axis state and the matching AppSession.Settings value, then queues a redraw or rescale; the axis
 * changes are posted through AppSession.RunOnPlotThread. Both button handlers share one rule: a
 * tap while any menu is open only closes menus. The visibility flag is set before each fade
 * starts, and the animation-end handlers check it, so a quick show/hide reversal ends in the
 * latest state.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CalnoRen;
using CalnoRen.CalbeNia.Plot;
using System;
using CurveSettings = CalnoRen.CalbeNia.Plot.CurveSettings;
using Plottables = CalnoRen.Plottables;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, CalnoRen.Core.Plot.IPlotActivity
    {
        /// <summary>
        /// Keeps the curve point-symbol flags and the persisted setting in step with the checkbox,
        /// then always queues a redraw, even when no flag changed.
        /// </summary>
        private void CbOptionCurvePointSymbolsOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            if (checkedChangeEventArgs.IsChecked)
            {
                // Turning on is skipped only when both flags are already true; for example
                // Show=false and Hide=true becomes Show=true and Hide=false, so symbols and line
                // are both drawn.
                if ((!CurveSettings.CurveSettings.ShowCurvePointSymbols) || (!CurveSettings.CurveSettings.HideCurveLine))
                {
                    CurveSettings.CurveSettings.ShowCurvePointSymbols = true;
                    CurveSettings.CurveSettings.HideCurveLine = false;
                    AppSession.Settings.ShowCurvePointSymbols = CurveSettings.CurveSettings.ShowCurvePointSymbols;
                }

            }
            else if (!checkedChangeEventArgs.IsChecked)
            {
                // Turning off runs when either flag is true, but only clears
                // ShowCurvePointSymbols; HideCurveLine keeps its current value.
                if ((CurveSettings.CurveSettings.ShowCurvePointSymbols) || (CurveSettings.CurveSettings.HideCurveLine))
                {
                    CurveSettings.CurveSettings.ShowCurvePointSymbols = false;
                    AppSession.Settings.ShowCurvePointSymbols = CurveSettings.CurveSettings.ShowCurvePointSymbols;
                }
            }
            AppSession.CurvesGeneratorSessionManager.QueueRedraw(); //redraw
        }

        private void CbOptionSmartScaleOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // The lambda runs later on the plot thread, so it must use the value captured at event
            // time rather than reading the checkbox again.
            var check = checkedChangeEventArgs.IsChecked; //Local copy just to be sure
            AppSession.RunOnPlotThread("SmartScale", () =>
            {
                AppSession.CurvesGeneratorSessionManager.YAxisLeft.UseSmartScaling = check;
                AppSession.CurvesGeneratorSessionManager.YAxisRight.UseSmartScaling = check;

                // The persisted value is read back from the left axis, which was just set to
                // check, so it equals check.
                AppSession.Settings.UseSmartScaling = AppSession.CurvesGeneratorSessionManager.YAxisLeft.UseSmartScaling;
                // A rescale, not just a redraw, is queued because smart scaling changes the axis
                // ranges.
                AppSession.CurvesGeneratorSessionManager.QueueRescale();
            }, enumThreadType.SmartScale, true);
        }

        private void CbOptionInvertAxesOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            var check = checkedChangeEventArgs.IsChecked; //Local copy just to be sure
            AppSession.RunOnPlotThread("InvertAxes", () =>
            {
                // Direction follows the checkbox only when Y is in microamperes and X in volts:
                // checked sets both axes Descending, unchecked sets both Ascending. For any other
                // unit pair only X is reset and Y keeps its direction.
                if ((AppSession.CurvesGeneratorSessionManager.YAxisSelected.Unit2 is CalnoRen.Units.MicroAmpere) && (AppSession.CurvesGeneratorSessionManager.XAxisSelected.Unit2 is CalnoRen.Units.Volt))
                    AppSession.CurvesGeneratorSessionManager.XAxisSelected.Direction = AppSession.CurvesGeneratorSessionManager.YAxisSelected.Direction = check ? Plottables.CurveDirection.Descending : Plottables.CurveDirection.Ascending;
                else
                    AppSession.CurvesGeneratorSessionManager.XAxisSelected.Direction = Plottables.CurveDirection.Ascending; //for everything else, x axis should always be forward

                // The flag is stored whatever the units, so it takes effect once a
                // current-versus-potential plot is shown.
                CurveSettings.PlotSettings.InvertAxesWhenPlottingIvsE = check;
                AppSession.Settings.InvertAxes = check;
                AppSession.CurvesGeneratorSessionManager.QueueRedraw();
            }, enumThreadType.Redraw, true);
        }

        private void BtnPlotSettingsOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {

            // Down gives visual feedback only; any action happens on Up.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {

                // The button is darkened only when no menu of either activity is open, matching
                // the Up branch, which then opens the menu.
                if ((!EISPlotModesMenuVisible) && (!PlotSettingsMenuVisible) && (!PeakMenuVisible) && (!AppSession.MainActivity.StartSettingsMenuVisible) && (!AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) && (!AppSession.MainActivity.SelectModeMenuVisible) && (!this.TipsMenuVisible))
                {
                    // Padding is saved first because assigning a background drawable can replace
                    // the view's padding with the drawable's own padding; it is restored right
                    // after.
                    int pTop = ((LinearLayout)sender).PaddingTop;
                    int pRight = ((LinearLayout)sender).PaddingRight;
                    int pBottom = ((LinearLayout)sender).PaddingBottom;
                    int pLeft = ((LinearLayout)sender).PaddingLeft;
                    ((LinearLayout)sender).SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.upperbandbuttondark));
                    ((LinearLayout)sender).SetPadding(pLeft, pTop, pRight, pBottom);
                }

            }
            else if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundColor(Color.Argb(0, 0, 0, 0));
                // If any menu is open, this tap only closes every open one and does not open the
                // settings menu, so a second tap is needed to show it.
                if ((EISPlotModesMenuVisible) || (PlotSettingsMenuVisible) || (PeakMenuVisible) || (AppSession.MainActivity.StartSettingsMenuVisible) || (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) || (AppSession.MainActivity.SelectModeMenuVisible) || (TipsMenuVisible))
                {

                    if (EISPlotModesMenuVisible)
                        HidePlotModesMenu();
                    if (PlotSettingsMenuVisible)
                        HidePlotSettingsMenu();
                    if (PeakMenuVisible)
                        AppSession.PlotActivity.HidePeakMenu();
                    if (AppSession.MainActivity.StartSettingsMenuVisible)
                        AppSession.MainActivity.HideStartSettingsMenu();
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible)
                        AppSession.MainActivity.HideStartSettingsForAnalysisMenu();
                    if (AppSession.MainActivity.SelectModeMenuVisible)
                        AppSession.MainActivity.HideSelectModeMenu();
                    if (TipsMenuVisible)
                        HideTipsMenu();
                }
                else
                {
                    // Reached only when no menu was open on Up.
                    ShowPlotSettingsMenu();
                }

            }
        }

        /// <summary>
        /// Posts to the UI thread via MainActivity, so it can be called from other threads. The
        /// flag is set before the animation starts so the end handlers see the latest request.
        /// </summary>
        public void ShowPlotSettingsMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                PlotSettingsMenu.ClearAnimation();

                PlotSettingsMenuVisible = true;
                AlphaAnimation alphaAnimation = new AlphaAnimation(0.0f, 1.0f);
                alphaAnimation.Duration = 200L;
                alphaAnimation.FillAfter = true;
                alphaAnimation.AnimationEnd += SettingsMenuFadeInOnAnimationEnd;
                // The view is made visible at full alpha so that only the animation controls the
                // fade from 0 to 1.
                PlotSettingsMenu.Visibility = ViewStates.Visible;
                PlotSettingsMenu.Alpha = 1f;
                PlotSettingsMenu.StartAnimation(alphaAnimation);
            });
        }

        /// <summary>
        /// After fade-in the animation is cleared only if the menu is still wanted; if Hide ran
        /// meanwhile, the flag is false and the fade-out is left untouched.
        /// </summary>
        private void SettingsMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (PlotSettingsMenuVisible)
            {
                PlotSettingsMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// FillAfter keeps the menu at alpha 0 until the end handler sets it Gone.
        /// </summary>
        public void HidePlotSettingsMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                PlotSettingsMenu.ClearAnimation();

                PlotSettingsMenuVisible = false;
                AlphaAnimation alphaAnimation = new AlphaAnimation(1f, 0f);
                alphaAnimation.Duration = 200L;
                alphaAnimation.FillAfter = true;
                alphaAnimation.AnimationEnd += SettingsMenuFadeOutOnAnimationEnd;
                PlotSettingsMenu.StartAnimation(alphaAnimation);
            });
        }

        /// <summary>
        /// Sets the menu Gone only if it is still meant to be hidden; if Show ran during the
        /// fade-out, the menu stays visible.
        /// </summary>
        private void SettingsMenuFadeOutOnAnimationEnd(object sender, Android.Views.Animations.Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (!PlotSettingsMenuVisible)
            {
                PlotSettingsMenu.Visibility = ViewStates.Gone;
                PlotSettingsMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// Same touch pattern as the settings button, but a tap with no menu open autoscales the
        /// plot.
        /// </summary>
        private void BtnRescaleOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {

                if ((!EISPlotModesMenuVisible) && (!PlotSettingsMenuVisible) && (!PeakMenuVisible) && (!AppSession.MainActivity.StartSettingsMenuVisible) && (!AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) && (!AppSession.MainActivity.SelectModeMenuVisible) && (!this.TipsMenuVisible))
                {
                    int pTop = ((LinearLayout)sender).PaddingTop;
                    int pRight = ((LinearLayout)sender).PaddingRight;
                    int pBottom = ((LinearLayout)sender).PaddingBottom;
                    int pLeft = ((LinearLayout)sender).PaddingLeft;
                    ((LinearLayout)sender).SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.upperbandbuttondark));
                    ((LinearLayout)sender).SetPadding(pLeft, pTop, pRight, pBottom);
                }

            }
            else if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundColor(Color.Argb(0, 0, 0, 0));
                if ((EISPlotModesMenuVisible) || (PlotSettingsMenuVisible) || (PeakMenuVisible) || (AppSession.MainActivity.StartSettingsMenuVisible) || (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) || (AppSession.MainActivity.SelectModeMenuVisible) || (TipsMenuVisible))
                {

                    if (EISPlotModesMenuVisible)
                        HidePlotModesMenu();
                    if (PlotSettingsMenuVisible)
                        HidePlotSettingsMenu();
                    if (PeakMenuVisible)
                        AppSession.PlotActivity.HidePeakMenu();
                    if (AppSession.MainActivity.StartSettingsMenuVisible)
                        AppSession.MainActivity.HideStartSettingsMenu();
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible)
                        AppSession.MainActivity.HideStartSettingsForAnalysisMenu();
                    if (AppSession.MainActivity.SelectModeMenuVisible)
                        AppSession.MainActivity.HideSelectModeMenu();
                    if (TipsMenuVisible)
                        HideTipsMenu();
                }
                else
                {
                    AppSession.RunOnPlotThread("Rescale", () =>
                    {
                        // The persisted setting is reapplied to both Y axes before autoscaling, so
                        // a rescale always follows the saved smart-scaling choice.
                        bool useSmartScaling = AppSession.Settings.UseSmartScaling; //always use smartscaling on rescale, if it is used 
                        AppSession.CurvesGeneratorSessionManager.YAxisLeft.UseSmartScaling = useSmartScaling;
                        AppSession.CurvesGeneratorSessionManager.YAxisRight.UseSmartScaling = useSmartScaling;
                        // Autoscales both axes and redraws the curves, so the plot is redrawn at
                        // the new scale.
                        AppSession.CurvesGeneratorSessionManager.Redraw(autoscaleX: true, autoscaleY: true, redrawCurves: true);
                    }, enumThreadType.Rescale, true);
                }

            }
        }

        /// <summary>
        /// Works in two passes: every curve's peaks are cleared first, then peaks are searched only
        /// on curves in the plot, using the editor method's minimum width and height. Curves not in
        /// the plot end up with no peaks.
        /// </summary>
        public void DetectPeaks()
        {
            for (int i = 0; i < AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count; i++)
            {
                AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].ClearPeaks();
            }
            for (int j = 0; j < AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count; j++)
            {
                if (AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[j].IsInPlot)
                {
                    AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[j].FindPeaks(AppSession.MethodForEditor.MinPeakWidth, AppSession.MethodForEditor.MinPeakHeight);
                }
            }
            AppSession.CurvesGeneratorSessionManager.QueueRedraw();
        }

        /// <summary>
        /// In analytical mode with a scan method, labels each peak of the selected curve with the
        /// first non-empty analyte whose expected potential lies within plus or minus PeakWindow.
        /// Example: EPeaks 0.20, window 0.05, a peak at 0.23 matches, while one at exactly 0.25
        /// does not, since both bounds are strict.
        /// </summary>
        private void UpdateAnalysisPeaks()
        {
            if (AppSession.AppMode == enumAppMode.Analytical && AppSession.SessionManager.SelectedMeasurement != null && AppSession.SelectedMeasurement.Method is ScanMethod method)
            {
                foreach (var peak in AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks)
                {
                    // iAnalyte walks AnalyteName and EPeaks in parallel, and it is incremented for
                    // empty names too so that the two arrays stay aligned.
                    int iAnalyte = 0;
                    foreach (var analyte in method.AnalyteName)
                    {
                        if (!string.IsNullOrEmpty(analyte))
                        {
                            if (peak != null && (peak.PeakX > method.EPeaks[iAnalyte] - AppSession.SelectedMeasurement.Method.PeakWindow) && (peak.PeakX < method.EPeaks[iAnalyte] + AppSession.SelectedMeasurement.Method.PeakWindow))
                            {
                                peak.AnalyteName = analyte;
                                // The first matching analyte wins. A peak with no match keeps
                                // whatever AnalyteName it already had.
                                break;
                            }
                        }
                        iAnalyte++;
                    }
                }
                // A redraw is queued only in analytical mode, so the new labels appear on the
                // plot.
                AppSession.CurvesGeneratorSessionManager.QueueRedraw();
            }
        }

    }
}
