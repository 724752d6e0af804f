/*
 * Controls the plot screen's floating overlays: it collapses the curves side panel to the
 * right-axis width with a timed animation set, and it fades the point-clicked and
 * peak-label-clicked menus in and out. Each Show/Hide pair sets a visibility flag and runs a 200
 * ms alpha animation on the UI thread. The matching end handler checks that flag again, so it acts
 * only if no opposite call has changed the state since. The button handlers share one touch
 * pattern. Down darkens the button, and Up restores it. If a menu is open, Up only closes it;
 * otherwise it queues the action on the plot thread, which drops the action if it runs more than
 * one second late.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using Microsoft.AppCenter.Analytics;

using CalnoRen;
using CalnoRen.Core;
using CalnoRen.Core.Plot;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot;
using CurveSettings = CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Techniques;
using System;

using Xamarin.Essentials;
using AndroidX.Core.Content;
using Debug = Android.Util.Log;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, IPlotActivity
    {
        /// <summary>
        /// Shrinks the curves panel to the right-axis offset width over 300 ms, after an optional
        /// start delay in milliseconds. When a secondary Y axis is drawn, the target width is
        /// reduced by a border of four times the rounded-up axis label text size. For example, a
        /// text size of 11.2 rounds up to 12, giving a border of 48.
        /// </summary>
        private void CollapseCurvesContainer(int delayms = 0)
        {
            // Cancels any expand or collapse that is still running, so this collapse starts from
            // the views' current state.
            this.CurvesOuterContainerBackground.ClearAnimation();
            this.FindViewById<LinearLayout>(Resource.Id.RLHideCurToolsHolder).ClearAnimation();
            // All four panel views are made visible so that the shrink and fade can be seen; the
            // end handler later hides the background again.
            this.CurvesContainer.Visibility = ViewStates.Visible;
            this.CurvesInnerContainer.Visibility = ViewStates.Visible;
            this.CurvesOuterContainer.Visibility = ViewStates.Visible;
            this.CurvesOuterContainerBackground.Visibility = ViewStates.Visible;
            int border = 4 * Convert.ToInt32(Math.Ceiling(AndroidResources.PlotFonts[CurveSettings.PlotFonts.AxisLabelFont].TextSize));
            if (AppSession.CurvesGeneratorSessionManager.DrawSecondaryYAxis)
            {
                // The hide-tools holder is made one DPI scale factor narrower than the axis
                // offset, then the border is taken off. For example, offset 120, scale 2 and
                // border 48 give round(118) - 48 = 70.
                this.FindViewById<LinearLayout>(Resource.Id.RLHideCurToolsHolder).LayoutParameters.Width = Convert.ToInt32(Math.Round((AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - 1 * AppSession.DPIScaleFactor))) - border;
            }
            else
            {
                this.FindViewById<LinearLayout>(Resource.Id.RLHideCurToolsHolder).LayoutParameters.Width = Convert.ToInt32(Math.Round((AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - 1 * AppSession.DPIScaleFactor)));
            }
            // The flag is cleared before the animation starts, so the end handler can tell if the
            // panel was expanded again in the meantime.
            this.CurvesMenuExpanded = false;
            ResizeWidthAnimation innerContainerWidthAnimation;
            ResizeWidthAnimation outerContainerWidthAnimation;
            ResizeWidthAnimation outerContainerWidthAnimation2;
            if (AppSession.CurvesGeneratorSessionManager.DrawSecondaryYAxis)
            {
                // Each resize animation is built with its own target view and width, although the
                // set holding them is started only on the background view.
                innerContainerWidthAnimation = new ResizeWidthAnimation(this.CurvesInnerContainer, AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - border);
                outerContainerWidthAnimation = new ResizeWidthAnimation(this.CurvesOuterContainerBackground, AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - border);
                outerContainerWidthAnimation2 = new ResizeWidthAnimation(this.CurvesOuterContainer, AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - border);
            }
            else
            {
                innerContainerWidthAnimation = new ResizeWidthAnimation(this.CurvesInnerContainer, AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP);
                outerContainerWidthAnimation = new ResizeWidthAnimation(this.CurvesOuterContainerBackground, AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP);
                outerContainerWidthAnimation2 = new ResizeWidthAnimation(this.CurvesOuterContainer, AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP);
            }
            innerContainerWidthAnimation.Duration = 300;
            outerContainerWidthAnimation.Duration = 300;
            outerContainerWidthAnimation2.Duration = 300;
            var fadeOutAlphaAnimation = new AlphaAnimation(1, 0);
            fadeOutAlphaAnimation.Duration = 300;
            // Passing true makes all four child animations share the set's interpolator, so their
            // widths and fade move in step.
            var animationSet = new AnimationSet(true);
            animationSet.Duration = 300;
            // StartOffset delays the whole collapse by delayms, and FillAfter keeps the faded,
            // narrowed end state in place after the animation stops.
            animationSet.StartOffset = delayms;
            animationSet.FillAfter = true;
            animationSet.AnimationEnd += (a, b) =>
            {
                // If the panel was expanded again before this collapse finished, the views are
                // left as they are.
                if (!this.CurvesMenuExpanded)
                {
                    this.CurveContainerBtnHolder.Visibility = ViewStates.Gone;
                    this.CurvesOuterContainerBackground.Visibility = ViewStates.Gone;
                    // Called only after the button holder and background have been set to Gone.
                    ResizeCurveIconContainerScrollView();
                }
            };
            animationSet.AddAnimation(innerContainerWidthAnimation);
            animationSet.AddAnimation(outerContainerWidthAnimation);
            animationSet.AddAnimation(outerContainerWidthAnimation2);
            animationSet.AddAnimation(fadeOutAlphaAnimation);
            this.CurvesOuterContainerBackground.StartAnimation(animationSet);

            // The hide-tools holder fades in with the same delay and duration, so it appears while
            // the panel shrinks.
            var fadeInBtnAlphaAnimation = new AlphaAnimation(0, 1);
            fadeInBtnAlphaAnimation.Duration = 300;
            fadeInBtnAlphaAnimation.StartOffset = delayms;
            fadeInBtnAlphaAnimation.FillAfter = true;
            this.FindViewById<LinearLayout>(Resource.Id.RLHideCurToolsHolder).StartAnimation(fadeInBtnAlphaAnimation);
        }

        /// <summary>
        /// The flag is set on the calling thread before the UI work is posted. A pending fade-out
        /// end handler then sees the menu as visible and does not set it to Gone.
        /// </summary>
        private void ShowPointClickedMenu()
        {
            this.PointClickedMenuVisible = true;
            AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                this.PointClickedMenu.ClearAnimation();
                var fadeInAlphaAnimation = new AlphaAnimation(0, 1);
                fadeInAlphaAnimation.Duration = 200;
                fadeInAlphaAnimation.FillAfter = true;
                fadeInAlphaAnimation.AnimationEnd += this.PointClickedMenuFadeInOnAnimationEnd;
                // Visibility and Alpha are reset because an earlier fade-out may have left the
                // view Gone or transparent before this fade-in runs.
                this.PointClickedMenu.Visibility = ViewStates.Visible;
                this.PointClickedMenu.Alpha = 1.0f;
                this.PointClickedMenu.StartAnimation(fadeInAlphaAnimation);
            }));
        }

        /// <summary>
        /// Once fully faded in, the fill-after animation is cleared, but only if the menu is still
        /// meant to be visible.
        /// </summary>
        private void PointClickedMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (this.PointClickedMenuVisible) this.PointClickedMenu.ClearAnimation();
        }

        /// <summary>
        /// The flag is cleared inside the UI-thread runnable, not before posting as Show does.
        /// Hiding also cancels any baseline drawing in progress and drops the forced point
        /// selection.
        /// </summary>
        private void HidePointClickedMenu()
        {
            AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                this.PointClickedMenu.ClearAnimation();
                this.PointClickedMenuVisible = false;
                this.DrawingPeakBaseLine = false;
                ((SelectCurvePointOrLineAndroidAdapter<CurvesGeneratorAndroidUIAdapter>)AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter).ForceSelectPointOnSelectedCurve = false;
                var fadeOutAlphaAnimation = new AlphaAnimation(1, 0);
                fadeOutAlphaAnimation.Duration = 200;
                fadeOutAlphaAnimation.FillAfter = true;
                fadeOutAlphaAnimation.AnimationEnd += this.PointClickedMenuFadeOutOnAnimationEnd;
                this.PointClickedMenu.StartAnimation(fadeOutAlphaAnimation);
            }));
        }

        /// <summary>
        /// The menu is set to Gone only if no Show call has made it visible again during the
        /// fade-out.
        /// </summary>
        private void PointClickedMenuFadeOutOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (!this.PointClickedMenuVisible)
            {
                this.PointClickedMenu.Visibility = ViewStates.Gone;
                this.PointClickedMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// Down gives the pressed look only when no other menu is open. Up restores the normal look
        /// and either closes open menus or steps the selection back one point on the plot thread.
        /// </summary>
        private void BtnSelectPreviousPointOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble) ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemUnclickBtn);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemWhiteBtn);
                // While any menu is open, a tap only closes the menus and does not act on the
                // plot.
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                // The time of the tap is captured so the queued work can tell how long it waited.
                var requestTime = DateTime.Now;
                AppSession.RunOnPlotThread("SelectPreviousPoint", () =>
                {
                    // The work is dropped if the plot thread starts it more than 1000 ms after the
                    // tap. For example, after a 1.5 s backlog the step is skipped.
                    if ((DateTime.Now - requestTime).TotalMilliseconds > 1000) return;
                    // Stepping to another point abandons any baseline the user had started.
                    DrawingPeakBaseLine = false;
                    AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.SelectPreviousPoint();
                }, enumThreadType.Common);
            }
        }

        /// <summary>
        /// Same touch pattern as the previous-point button, but it moves the selection forward one
        /// point.
        /// </summary>
        private void BtnSelectNextPointOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble) ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemUnclickBtn);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemWhiteBtn);
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                var requestTime = DateTime.Now;
                AppSession.RunOnPlotThread("SelectNextPoint", () =>
                {
                    if ((DateTime.Now - requestTime).TotalMilliseconds > 1000) return;
                    DrawingPeakBaseLine = false;
                    AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.SelectNextPoint();
                }, enumThreadType.Common);
            }
        }

        /// <summary>
        /// Starts a two-point baseline. This runs directly on the UI thread with no plot-thread hop
        /// and no staleness check.
        /// </summary>
        private void BtnDrawPeakBaseLineOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble) ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemUnclickBtn);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemWhiteBtn);
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                // The label says "level" only for time-based methods that are not impedimetric.
                // Every other method gets "peak".
                bool isLevel = !(AppSession.MethodForEditor is ImpedimetricMethod) && (AppSession.MethodForEditor is TimeMethod);
                DrawingPeakBaseLine = true;
                // The currently selected point is kept as the baseline origin, and the second
                // point the user picks completes the line.
                DrawPeakBaseLineOriginPointSelectedIndex = AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.PointSelectedIndex;
                ((SelectCurvePointOrLineAndroidAdapter<CurvesGeneratorAndroidUIAdapter>)AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter).ForceSelectPointOnSelectedCurve = true;
                // Prompts the user to choose the baseline's end point.
                Toast.MakeText(AppSession.MainActivity, "Select a second point to draw a " + (isLevel ? "level" : "peak") + " baseline.", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Same touch pattern as the other buttons; on Up it deselects the current point on the
        /// plot thread, subject to the one-second staleness check.
        /// </summary>
        private void BtnClosePointClickedMenuOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble) ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemUnclickBtn);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemWhiteBtn);
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                var requestTime = DateTime.Now;
                AppSession.RunOnPlotThread("ClosePoint", () =>
                {
                    if ((DateTime.Now - requestTime).TotalMilliseconds > 1000) return;
                    AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.DeselectPoint();
                }, enumThreadType.Common);
            }
        }

        /// <summary>
        /// Mirrors ShowPointClickedMenu for the peak label menu, setting its flag before posting to
        /// the UI thread.
        /// </summary>
        private void ShowPeakClickedMenu()
        {
            this.PeakLabelClickedMenuVisible = true;
            AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                this.PeakLabelClickedMenu.ClearAnimation();
                var fadeInAlphaAnimation = new AlphaAnimation(0, 1);
                fadeInAlphaAnimation.Duration = 200;
                fadeInAlphaAnimation.FillAfter = true;
                fadeInAlphaAnimation.AnimationEnd += this.PeakClickedMenuFadeInOnAnimationEnd;
                this.PeakLabelClickedMenu.Visibility = ViewStates.Visible;
                this.PeakLabelClickedMenu.Alpha = 1.0f;
                this.PeakLabelClickedMenu.StartAnimation(fadeInAlphaAnimation);
            }));
        }

        /// <summary>
        /// Clears the finished fade-in only while the peak menu is still meant to be shown.
        /// </summary>
        private void PeakClickedMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (this.PeakLabelClickedMenuVisible) this.PeakLabelClickedMenu.ClearAnimation();
        }

        /// <summary>
        /// Unlike HidePointClickedMenu, this resets only the peak menu's own flag and leaves
        /// baseline and selection state unchanged.
        /// </summary>
        private void HidePeakClickedMenu()
        {
            AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                this.PeakLabelClickedMenu.ClearAnimation();
                this.PeakLabelClickedMenuVisible = false;
                var fadeOutAlphaAnimation = new AlphaAnimation(1, 0);
                fadeOutAlphaAnimation.Duration = 200;
                fadeOutAlphaAnimation.FillAfter = true;
                fadeOutAlphaAnimation.AnimationEnd += this.PeakClickedMenuFadeOutOnAnimationEnd;
                this.PeakLabelClickedMenu.StartAnimation(fadeOutAlphaAnimation);
            }));
        }

        /// <summary>
        /// The peak menu is set to Gone only if no later Show has marked it visible again.
        /// </summary>
        private void PeakClickedMenuFadeOutOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (!this.PeakLabelClickedMenuVisible)
            {
                this.PeakLabelClickedMenu.Visibility = ViewStates.Gone;
                this.PeakLabelClickedMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// On Up with no menu open, queues work on the plot thread. It picks the boundary of the
        /// selected peak that is on the left side of the screen, labels that marker, redraws the
        /// labels and swaps the peak menu for the peak-point menu.
        /// </summary>
        private void BtnEditPeakLeftOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble) ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemUnclickBtn);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.selectableItemWhiteBtn);
                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                var requestTime = DateTime.Now;
                AppSession.RunOnPlotThread("EditPeakLeft", () =>
                {
                    if ((DateTime.Now - requestTime).TotalMilliseconds > 1000) return;
                    // The peak's two boundary indices are turned into x values on the selected
                    // curve, so their on-screen order can be compared.
                    double left = AppSession.CurvesGeneratorSessionManager.SelectedCurve.GetXValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex);
                    double right = AppSession.CurvesGeneratorSessionManager.SelectedCurve.GetXValue(AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex);

                    // On an ascending axis the smaller x is on the left, and on a descending axis
                    // the larger x is. For any other direction, LeftIndex is used. For example, on
                    // a descending axis with left x 0.2 and right x 0.5, useLeft is false and
                    // RightIndex is chosen.
                    var direction = AppSession.CurvesGeneratorSessionManager.XAxisBottom.Direction;
                    bool useLeft = true;
                    if (direction == CurveDirection.Ascending) useLeft = left <= right;
                    else if (direction == CurveDirection.Descending) useLeft = left >= right;

                    // This index marks which peak boundary the peak-point menu will edit.
                    this.PeakPointEditPointSelectedIndex = useLeft ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex;

                    ((PeakAndroidAdapter<PlotActivity>)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel = true;
                    ((PeakAndroidAdapter<PlotActivity>)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel = false;
                    ((PeakAndroidAdapter<PlotActivity>)AppSession.CurvesGeneratorSessionManager.PeakAdapter).RemoveAllPeakLabels();
                    // The labels are rebuilt after the old ones are removed, so the new anchor
                    // flags take effect.
                    AppSession.CurvesGeneratorSessionManager.PeakAdapter.DrawPeakAndLevelLabels();

                    // The menu swap is posted to the UI thread because this code runs on the plot
                    // thread. HidePeakClickedMenu and ShowPeakPointClickedMenu are called in that
                    // order.
                    AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
                    {
                        HidePeakClickedMenu();
                        ShowPeakPointClickedMenu();
                    }));
                }, enumThreadType.Common);
            }
        }
    }
}
