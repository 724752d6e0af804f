/*
 * Handles touches on the buttons of the plot screen's peak menu and peak-point menu, plus showing
 * and hiding the peak-point menu. Each touch handler shows a pressed style on Down and restores it
 * on Up. On Up it either only closes open menus or queues work on the plot loop thread through
 * AppSession.RunOnPlotThread, and that work is dropped if it starts more than one second after the
 * tap. The edit-right handler stores in PeakPointEditPointSelectedIndex which peak boundary is
 * being edited and swaps the peak menu for the point menu. The move handlers shift that index by
 * one curve point, rebuild the peak around it and reselect the rebuilt peak. Show and hide of the
 * point menu run on the UI thread as 200 ms alpha fades, and their end handlers check
 * PeakPointClickedMenuVisible so that a fade ending late does not undo a newer show or hide.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Runtime;
using System;
using CalnoRen;
using CalnoRen.Plottables;
using CalnoRen.Core.Plot;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System.Linq.Expressions;
using Android.Bluetooth;
using Android;
using Android.Media;
using CalnoRen.Data;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;


namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, IPlotActivity
    {
        /// <summary>
        /// Starts editing the boundary of the selected peak that appears on the right of the plot,
        /// whatever order its stored indices are in, and opens the point menu for it.
        /// </summary>
        private void BtnEditPeakRightOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // The pressed style is shown only when no menu is open, so a tap that will only close
            // menus gets no pressed look.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if(AppSession.IsMenuVisisble == false)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyleclick);
            }

            // Up always restores the normal style, whether or not Down changed it.
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyle);


                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                }
                else
                {
                    // The tap time is captured here and checked when the queued action finally
                    // runs on the plot thread.
                    DateTime requestTime = DateTime.Now;

                    AppSession.RunOnPlotThread("EditPeakRight", () =>
                    {
                        // Late actions are dropped. If the plot loop is busy for 1.5 s after the
                        // tap, the tap has no effect.
                        if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                        {
                            return;
                        }

                        //sometimes the back difference right - left  curve is (left - right is selected in peak editing, this works for both)
                        double xLeft = AppSession.CurvesGeneratorSessionManager.SelectedCurve.GetXValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex);
                        // These are the x values at the stored LeftIndex and RightIndex of the
                        // selected peak on the selected curve.
                        double xRight = AppSession.CurvesGeneratorSessionManager.SelectedCurve.GetXValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex);

                        // The direction of the bottom x axis decides which stored boundary is
                        // drawn on the right.
                        CurveDirection direction = AppSession.CurvesGeneratorSessionManager.XAxisBottom.Direction;

                        // The flag tells whether the stored LeftIndex really lies on the left. On
                        // an ascending axis that holds when xLeft is not greater than xRight; on a
                        // descending axis, when it is not smaller. Example: descending axis, xLeft
                        // = 0.2, xRight = 0.5 gives false, so LeftIndex is the one on the right
                        // and is picked. Any other direction keeps true.
                        bool leftLessThanRight = true;
                        if (direction == CurveDirection.Ascending) leftLessThanRight = xLeft <= xRight;
                        if (direction == CurveDirection.Descending) leftLessThanRight = xLeft >= xRight;

                        // The index picked here is the shared edit position that the move-previous
                        // and move-next handlers read and shift.
                        PeakPointEditPointSelectedIndex = leftLessThanRight ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex;

                        ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel = false;
                        ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel = true;

                        ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).RemoveAllPeakLabels();

                        // Redrawing comes after the anchor label flags are set (label on the right
                        // marker only) and the old labels are removed, so the new labels follow
                        // those flags.
                        AppSession.CurvesGeneratorSessionManager.PeakAdapter.DrawPeakAndLevelLabels();

                        // The menu swap touches views, so it is posted from the plot thread to the
                        // UI thread.
                        AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
                        {
                            // The peak menu is hidden before the point menu is shown, so only one
                            // of them is on screen.
                            HidePeakClickedMenu();
                            ShowPeakPointClickedMenu();
                        }));
                    }, enumThreadType.PlotLoop, true);
                }

            }
        }

        /// <summary>
        /// Removes the selected peak. It uses the same touch pattern and one-second window as the
        /// other handlers.
        /// </summary>
        private void BtnRemovePeakOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (AppSession.IsMenuVisisble == false)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyleclick);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyle);
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                }
                else
                {
                    DateTime requestTime = DateTime.Now;

                    AppSession.RunOnPlotThread("RemovePeak", () =>
                    {
                        if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                        {
                            return;
                        }

                        // SelectedPeak is read when the queued action runs, not when the tap
                        // happened.
                        AppSession.CurvesGeneratorSessionManager.RemovePeak(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak);
                    }, enumThreadType.PlotLoop, true);

                }

            }
        }

        /// <summary>
        /// Deselects the selected peak on the plot thread, which closes the peak label menu.
        /// </summary>
        private void BtnClosePeakLabelClickedMenuOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (AppSession.IsMenuVisisble == false)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyleclick);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyle);
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                }
                else
                {
                    DateTime requestTime = DateTime.Now;

                    AppSession.RunOnPlotThread("ClosePeakLabel", () =>
                    {
                        if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                        {
                            return;
                        }

                        // Like the other queued actions, this is skipped if the one-second window
                        // has passed.
                        AppSession.CurvesGeneratorSessionManager.PeakAdapter.DeselectPeak(true);
                    }, enumThreadType.PlotLoop, true);
                }

            }
        }

        /// <summary>
        /// The visible flag is set at once on the caller's thread, before the UI post. A fade-out
        /// that ends in between then sees the menu as wanted and leaves it in place.
        /// </summary>
        private void ShowPeakPointClickedMenu()
        {
            PeakPointClickedMenuVisible = true;

            AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                // Clearing first stops a running fade-out, whose end handler would otherwise run
                // while the menu is being shown.
                PeakPointSelectedMenu.ClearAnimation(); //Cancel animation if there is one

                // The fade goes from fully transparent to fully opaque.
                Android.Views.Animations.AlphaAnimation alphaAnim = new Android.Views.Animations.AlphaAnimation(0, 1);

                // The fade lasts 200 ms, the same as the fade-out in HidePeakPointClickedMenu.
                alphaAnim.Duration = 200;
                // FillAfter keeps the final alpha after the animation ends.
                alphaAnim.FillAfter = true;
                alphaAnim.AnimationEnd += PeakPointClickedMenuFadeInOnAnimationEnd;
                // The view is made visible and its alpha reset before the fade starts, because an
                // earlier fade-out may have left it Gone.
                PeakPointSelectedMenu.Visibility = ViewStates.Visible;
                PeakPointSelectedMenu.Alpha = 1.0f;


                // The fade-in starts only after the view is visible and its alpha reset.
                PeakPointSelectedMenu.StartAnimation(alphaAnim);

            }));

        }

        /// <summary>
        /// When the fade-in ends, the animation is cleared only if the menu should still be shown.
        /// If a hide has started meanwhile, its fade-out is left running.
        /// </summary>
        private void PeakPointClickedMenuFadeInOnAnimationEnd(object sender, Android.Views.Animations.Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (PeakPointClickedMenuVisible)
            {
                // Clearing drops the finished fade-in from the view.
                PeakPointSelectedMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// Fades the point menu out. Unlike the show path, the visible flag is cleared inside the
        /// UI-thread post, and forced point selection on the selected curve is switched off.
        /// </summary>
        private void HidePeakPointClickedMenu()
        {
            // The flag change and the fade both happen inside this UI-thread post.
            AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                // Clearing first stops a running fade-in before the fade-out starts.
                PeakPointSelectedMenu.ClearAnimation(); //Cancel animation if there is one
                // This flag is what the fade-out end handler checks before setting the view Gone.
                PeakPointClickedMenuVisible = false;

                ((SelectCurvePointOrLineAndroidAdapter<CurvesGeneratorAndroidUIAdapter>)(object)AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter).ForceSelectPointOnSelectedCurve = false;

                // FillAfter holds the menu transparent until the end handler sets it Gone.
                Android.Views.Animations.AlphaAnimation alphaAnim = new Android.Views.Animations.AlphaAnimation(1, 0);
                alphaAnim.Duration = 200;
                alphaAnim.FillAfter = true;
                alphaAnim.AnimationEnd += PeakPointClickedMenuFadeOutOnAnimationEnd;
                PeakPointSelectedMenu.StartAnimation(alphaAnim);

            }));
        }

        /// <summary>
        /// When the fade-out ends, the view is set Gone only if no show has run since. Otherwise a
        /// quick hide-then-show would be hidden again by the old fade ending.
        /// </summary>
        private void PeakPointClickedMenuFadeOutOnAnimationEnd(object sender, Android.Views.Animations.Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            // Nothing is done here if a show has set the flag back to true since the hide began.
            if (!PeakPointClickedMenuVisible)
            {
                // Gone takes the menu out of the layout once it is transparent.
                PeakPointSelectedMenu.Visibility = ViewStates.Gone;
                // Clearing removes the finished fade-out from the view.
                PeakPointSelectedMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// Moves the edited boundary one curve point back. Instead of IsMenuVisisble it checks
        /// seven menu flags one by one and hides each menu that is open.
        /// </summary>
        private void BtnPeakPointMovePreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (AppSession.IsMenuVisisble == false)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyleclick);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyle);
                // If any of these menus is open, the tap only closes menus and does not move the
                // point.
                if (AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || this.TipsMenuVisible || this.PlotSettingsMenuVisible || this.PeakMenuVisible || this.EISPlotModesMenuVisible)
                {
                    // Each open menu is hidden by its own call, so several can be closed by the
                    // same tap.
                    if (EISPlotModesMenuVisible)
                    {
                        HidePlotModesMenu();
                    }
                    if (PlotSettingsMenuVisible)
                    {
                        HidePlotSettingsMenu();
                    }
                    if (PeakMenuVisible)
                    {
                        HidePeakMenu();
                    }
                    if (AppSession.MainActivity.StartSettingsMenuVisible)
                    {
                        AppSession.MainActivity.HideStartSettingsMenu();
                    }
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible)
                    {
                        AppSession.MainActivity.HideStartSettingsForAnalysisMenu();
                    }
                    if (AppSession.MainActivity.SelectModeMenuVisible)
                    {
                        AppSession.MainActivity.HideSelectModeMenu();
                    }
                    if (TipsMenuVisible)
                    {
                        HideTipsMenu();
                    }
                }
                else
                {
                    // Same one-second window as the other handlers.
                    DateTime requestTime = DateTime.Now;
                    AppSession.RunOnPlotThread("PeakPointMove", new Action(() =>
                    {
                        // A late action is dropped, so a delayed tap does not move the point.
                        if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                        {
                            return;
                        }

                        // MovingPeak is cleared before the edit.
                        MovingPeak = false;

                        // Index 0 has no earlier point, so nothing happens there.
                        if (PeakPointEditPointSelectedIndex > 0)
                        {
                            // The anchor label flags are saved because the peak is rebuilt below,
                            // and they are restored before the new peak is selected.
                            bool marker_left_label = ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel;
                            bool marker_right_label = ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel;
                            // The new position is the curve point just before the edited index.
                            double x = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetXValue(PeakPointEditPointSelectedIndex - 1);
                            double y = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetYValue(PeakPointEditPointSelectedIndex - 1);
                            
                            // The fixed end is whichever stored boundary is not being edited:
                            // LeftIndex, unless it equals the edited index, in which case
                            // RightIndex.
                            double left_x = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetXValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex != PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex);
                            double left_y = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetYValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex != PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex);

                            // The move is allowed only if the new point stays more than 3 points
                            // from the fixed end. Example: fixed end 10 and edited index 15;
                            // moving to 14 gives |14 − 10| = 4, which is allowed; from 14, moving
                            // to 13 gives 3, which is refused and changes nothing.
                            if (Math.Abs((PeakPointEditPointSelectedIndex - 1) - (AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex != PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex)) > 3)
                            {
                                // The index is updated before the peak is rebuilt, so the anchor
                                // marker index set below points at the new point.
                                PeakPointEditPointSelectedIndex -= 1;
                                // The peak is moved by adding a manual peak between the new point
                                // and the fixed end, then removing the old selected peak.
                                AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks.AddManualPeakFree(x, y, left_x, left_y, true);
                                AppSession.CurvesGeneratorSessionManager.RemovePeak(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak);
                                ShowPeakPointClickedMenuInsteadOfPeakClickedMenu = true;
                                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel = marker_left_label;
                                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel = marker_right_label;
                                // The new peak is taken as the last entry in the selected curve's
                                // peak list.
                                AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectPeak(new PeakWithSettings(AppSession.CurvesGeneratorSessionManager.SelectedCurve, AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks[AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks.nPeaks - 1]));
                                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).SelectedPeakAnchorMarkerIndex = PeakPointEditPointSelectedIndex;

                                // Refreshes the peak results after the peak is replaced.
                                UpdateAnalysisPeaks();
                            }
                        }
                    }), enumThreadType.PlotLoop, true);
                }
            }
        }

        /// <summary>
        /// Moves the edited boundary one curve point forward. It mirrors the move-previous handler
        /// but uses IsMenuVisisble and HideAllMenus to close menus.
        /// </summary>
        private void BtnPeakPointMoveNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (AppSession.IsMenuVisisble == false)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyleclick);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonstyle);
                // Any open menu means the tap only closes menus.
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                }
                else
                {
                    // Same one-second window as the other handlers.
                    DateTime requestTime = DateTime.Now;
                    AppSession.RunOnPlotThread("PeakPointMoveNext", new Action(() =>
                    {

                        // A late action is dropped.
                        if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                        {
                            return;
                        }
                        // MovingPeak is cleared before the edit, as in the move-previous handler.
                        MovingPeak = false;

                        // The last curve point (index NPoints − 1) has no next point, so nothing
                        // happens there.
                        if (PeakPointEditPointSelectedIndex < AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.NPoints - 1)
                        {
                            // The label flags are saved so they survive the rebuild of the peak.
                            bool marker_left_label = ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel;
                            bool marker_right_label = ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel;
                            // The new position is the curve point just after the edited index.
                            double x = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetXValue(PeakPointEditPointSelectedIndex + 1);
                            double y = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetYValue(PeakPointEditPointSelectedIndex + 1);

                            // The fixed end is chosen the same way as in the move-previous
                            // handler.
                            double left_x = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetXValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex != PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex);
                            double left_y = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Curve.GetYValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex != PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex);

                            // The same rule as moving back: the new point must end up more than 3
                            // points from the fixed end. Example: fixed end 20 and edited index
                            // 15; moving to 16 gives 4, which is allowed; from 16, moving to 17
                            // gives 3, which is refused.
                            if (Math.Abs((PeakPointEditPointSelectedIndex + 1) - (AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex != PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex)) > 3)
                            {
                                // The index is advanced first so the marker index set below
                                // matches the new point.
                                PeakPointEditPointSelectedIndex += 1;
                                // A manual peak spanning the new point and the fixed end is added;
                                // the old selected peak is removed next.
                                AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks.AddManualPeakFree(x, y, left_x, left_y, true);
                                AppSession.CurvesGeneratorSessionManager.RemovePeak(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak);
                                ShowPeakPointClickedMenuInsteadOfPeakClickedMenu = true;
                                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel = marker_left_label;
                                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel = marker_right_label;
                                // The rebuilt peak is reselected as the last entry of the curve's
                                // peak list.
                                AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectPeak(new PeakWithSettings(AppSession.CurvesGeneratorSessionManager.SelectedCurve, AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks[AppSession.CurvesGeneratorSessionManager.SelectedCurve.Peaks.nPeaks - 1]));
                                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).SelectedPeakAnchorMarkerIndex = PeakPointEditPointSelectedIndex;
                                // Refreshes the peak results after the edit.
                                UpdateAnalysisPeaks();
                            }
                        }
                    }), enumThreadType.PlotLoop, true);
                }
            }
        }
    }
}
