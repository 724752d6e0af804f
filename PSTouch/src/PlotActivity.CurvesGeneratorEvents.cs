/*
 * Event handlers that keep the plot screen's menus, curve rows and right-axis icons in step with
 * the curves generator session: curves being added, removed, cleared, hidden or selected, plot
 * mode changes, busy states, and point, peak-label and peak-anchor selection. Almost all view work
 * is posted through MainActivity.RunOnUiThread, while drawing a new peak baseline runs through
 * AppSession.RunOnPlotThread. The handlers share the CurveIcons and CurvesAndRows dictionaries,
 * which are keyed by curve, along with the menu-visible flags and the MovingPeak and
 * DrawingPeakBaseLine flags. Moving a peak takes two steps: the new-peak-point button stores the
 * baseline origin index and PeakToRemove and sets MovingPeak, and the next curve point selection
 * uses those values and clears them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Core.Plot;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, IPlotActivity
    {
        /// <summary>
        /// Starts moving the selected peak's baseline. On release it forces point selection onto
        /// the selected curve so that the user's next tap supplies the new end point, which
        /// CurvesGeneratorOnCurvePointSelected then handles.
        /// </summary>
        private void BtnNewPeakPointOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // The pressed look is applied only while no menu is open, because a tap made while a
            // menu is open only closes that menu.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.roundbuttondown);
                }
            }

            // On release the button always returns to its up look, even if the tap is then used
            // only to hide menus.
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.roundbuttonup);

                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                // These three values are read later, on the plot thread, when the next point is
                // selected, so all of them must be set before that selection happens.
                this.MovingPeak = true;
                PeakToRemove = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak;
                // The fixed end of the new baseline is the end of the peak opposite the edited
                // point. For example, with LeftIndex 40, RightIndex 90 and edited index 40, the
                // origin becomes 90; with an edited index of 90 (or any other value) it becomes
                // 40.
                DrawPeakBaseLineOriginPointSelectedIndex = AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex == this.PeakPointEditPointSelectedIndex ? AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.RightIndex : AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectedPeak.Peak.LeftIndex;
                ((SelectCurvePointOrLineAndroidAdapter<CurvesGeneratorAndroidUIAdapter>)AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter).ForceSelectPointOnSelectedCurve = true;
                Toast.MakeText(this, "Select a new point to redraw the peak baseline", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Cancels an edit of a peak's end point and returns to the peak menu, rebuilding the
        /// peak's labels from scratch.
        /// </summary>
        private void BtnClosePeakPointSelectedMenuOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                {
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.roundbuttondown);
                }
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.roundbuttonup);

                if (AppSession.IsMenuVisisble)
                {
                    AppSession.HideAllMenus();
                    return;
                }

                // MovingPeak is cleared first so that a later point selection opens the point menu
                // instead of redrawing a baseline.
                MovingPeak = false;
                HidePeakPointClickedMenu();
                ShowPeakClickedMenu();

                // remove the peak center line if it was there (center line is being dragged, not a change of peak )
                AppSession.CurvesGeneratorSessionManager.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerLeftAddLabel = false;
                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).AnchorMarkerRightAddLabel = false;
                ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).RemoveAllPeakLabels();
                // Runs only after every curve point label and peak label has been removed and the
                // left and right anchor labels have been switched off, so that only the peak and
                // level labels are drawn.
                AppSession.CurvesGeneratorSessionManager.PeakAdapter.DrawPeakAndLevelLabels();
            }
        }

        /// <summary>
        /// EIS plot modes show the EIS mode button and hide the peaks button; any mode other than
        /// None is treated as EIS.
        /// </summary>
        private void CurvesGeneratorOnPlotModeChanged()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (AppSession.CurvesGeneratorSessionManager.EISPlotMode != EISPlotModes.None)
                {
                    this.BtnEISPlotModes.Visibility = ViewStates.Visible;
                    // The cartesian button is shown only for ZvsZ and LogZPhasevsLogF; it is
                    // hidden in every other EIS mode.
                    this.BtnCartesianMode.Visibility = AppSession.CurvesGeneratorSessionManager.EISPlotMode == EISPlotModes.ZvsZ ||
                                                       AppSession.CurvesGeneratorSessionManager.EISPlotMode == EISPlotModes.LogZPhasevsLogF ?
                                                       ViewStates.Visible : ViewStates.Gone;// hide cartesian mode button if not nyquist or bode (pstouch 103)
                    this.BtnPeaks.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.BtnEISPlotModes.Visibility = ViewStates.Gone;
                    this.BtnCartesianMode.Visibility = ViewStates.Gone;
                    this.BtnPeaks.Visibility = ViewStates.Visible;
                }

                // The cartesian toggle follows AutoCartesianNyquist in both branches, so it is set
                // the same way even when no EIS mode is active.
                if (AppSession.CurvesGeneratorSessionManager.AutoCartesianNyquist)
                {
                    ToggleCartesianModeBtnOn();
                }
                else
                {
                    ToggleCartesianModeBtnOff();
                }
            });
        }

        /// <summary>
        /// Adds one row per new curve on the UI thread, then opens the curves container and
        /// refreshes the peak menu.
        /// </summary>
        private void CurvesGeneratorOnCurvesAdded(List<CurveWithSettings> curves)
        {
            AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisHasCurveIcons = true; // adds a 35 px padding on the screen, need to do this before draw the axis, e.g. generate plot(settings)
            AppSession.MainActivity.RunOnUiThread(() => // those on the UI thread
            {
                ViewGroup.LayoutParams lpCurveSettings = this.FindViewById<LinearLayout>(Resource.Id.CurveSettingsLinearLayout).LayoutParameters;
                lpCurveSettings.Height = lpCurveSettings.Height;

                // Each curve gets its row in the curves container (CurveContainerAddRow), the layout
                // the removal and visibility handlers read.
                foreach (CurveWithSettings c in curves)
                    CurveContainerAddRow(c);

                // Runs after all the rows exist, so the container opens with every new curve
                // already listed.
                ShowCurvesContainer(0);
                UpdatePeakMenu();
            });
        }

        /// <summary>
        /// Refreshes peaks and removes the curve's row. The row fades out first, and the
        /// dictionaries are updated only after the fade has finished.
        /// </summary>
        private void CurvesGeneratorOnCurveRemoved(CurveWithSettings curve)
        {
            // Once the last curve is gone, the right-axis icon padding is switched off.
            if (!AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Any())
            {
                AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisHasCurveIcons = false;
            }

            // In analytical mode, peaks are searched again for every session manager before each
            // curve's peak list is checked for repeats.
            if (AppSession.AppMode == enumAppMode.Analytical)
            {
                foreach (var m in AppSession.SessionManager)
                {
                    m.FindPeaksAllAnalytesAllCurves(false);
                }

                // Curves whose Peaks is null are skipped.
                for (int i = 0; i < AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count; i++)
                {
                    List<Peak> peaksWithoutDuplicates = new List<Peak>();

                    if (AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].Peaks == null)
                    {
                        continue;
                    }

                    foreach (var p in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].Peaks)
                    {
                        // A peak that already appeared earlier in the same list is replaced by
                        // null at its own position, so the list keeps its length and order. For
                        // example, [A, B, A] becomes [A, B, null].
                        if (!peaksWithoutDuplicates.Contains(p))
                        {
                            peaksWithoutDuplicates.Add(p);
                        }
                        else
                        {
                            peaksWithoutDuplicates.Add(null);
                        }
                    }

                    int index = 0;

                    // The cleaned list is written back over the curve's Peaks one index at a time.
                    foreach (var pnn in peaksWithoutDuplicates)
                    {
                        AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].Peaks[index] = pnn;
                        index += 1;
                    }
                }
            }

            if (CurvesAndRows.ContainsKey(curve)) // curve can be both two items in the curve list
            {
                AppSession.MainActivity.RunOnUiThread(() =>
                {
                    var rowLayout = CurvesAndRows[curve].Item1;
                    // Handlers are detached and the fade is started only when the row has a fourth
                    // child, which holds the remove button.
                    if (((LinearLayout)rowLayout.GetChildAt(3)) != null)
                    {
                        // Children 0, 2 and 3 use the icon touch handler and child 1 uses the eye
                        // handler; the remove button sits inside child 3.
                        rowLayout.GetChildAt(0).Touch -= CurveIconOnTouch;
                        rowLayout.GetChildAt(1).Touch -= CurveEyeIconOnTouch;
                        rowLayout.GetChildAt(2).Touch -= CurveIconOnTouch;
                        rowLayout.GetChildAt(3).Touch -= CurveIconOnTouch;
                        ((LinearLayout)rowLayout.GetChildAt(3)).GetChildAt(0).Touch -= RemoveCurveIconOnTouch;
                        rowLayout.ClearAnimation();

                        // The row fades from fully opaque to transparent over 500 ms.
                        var animation = new Android.Views.Animations.AlphaAnimation(1, 0) { Duration = 500 };
                        animation.AnimationEnd += (a, b) =>
                        {
                            // The entry is removed from CurvesAndRows while that dictionary is
                            // being enumerated, so the loop must break straight after the removal;
                            // continuing to enumerate a changed dictionary throws.
                            foreach (var csal in CurvesAndRows)
                            {
                                if (csal.Key == curve)
                                {
                                    CurvesContainer.RemoveView(csal.Value.Item1);

                                    CurveIcons.Remove(csal.Key); // remove from both dictionaries of the same index
                                    CurvesAndRows.Remove(csal.Key);

                                    // When the last icon row is gone, the container collapses.
                                    if (CurveIcons.Count == 0)
                                    {
                                        CollapseCurvesContainer(0);
                                    }

                                    break;
                                }
                            }

                        };
                        rowLayout.StartAnimation(animation);
                    }
                });
            }

            // The peak menu is refreshed whether or not a row was found for the curve.
            AppSession.MainActivity.RunOnUiThread(this.UpdatePeakMenu);
        }

        /// <summary>
        /// Updates the eye icon of the matching right-axis row. A hidden curve also loses its
        /// peaks, and if it is the selected curve, any open point or peak menu is closed.
        /// </summary>
        private void CurvesGeneratorOnCurveVisibilityChanged(CurveWithSettings curve)
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                foreach (KeyValuePair<CurveWithSettings, LinearLayout> keyValuePair in this.CurveIcons)
                {
                    if (keyValuePair.Key != curve)
                    {
                        continue;
                    }

                    var rightAxisCurveIcons = (ViewGroup)keyValuePair.Value;

                    // Each icon row holds a color cell at child 0 and a visibility cell at child
                    // 1, and the visibility cell's first child is the eye image.
                    LinearLayout colorIcon = (LinearLayout)rightAxisCurveIcons.GetChildAt(0);
                    LinearLayout visibilityIcon = (LinearLayout)rightAxisCurveIcons.GetChildAt(1);

                    ImageView visibilityImageView = (ImageView)visibilityIcon.GetChildAt(0);

                    if (curve.Visible)
                    {
                        visibilityImageView.SetImageResource(Resource.Drawable.feathereyerightaxis);
                    }
                    else
                    {
                        visibilityImageView.SetImageResource((int)Color.White);
                        // The curve's entry is found by IndexOf in CurvesAndSettings, and its
                        // peaks are cleared.
                        AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.IndexOf(curve)].ClearPeaks();

                        if (curve == AppSession.CurvesGeneratorSessionManager.SelectedCurve)
                        {
                            if (PointClickedMenuVisible) { this.HidePointClickedMenu(); }
                            if (PeakLabelClickedMenuVisible) { this.HidePeakClickedMenu(); }
                            if (PeakPointClickedMenuVisible)
                            {
                                // MovingPeak is cleared together with the peak-point menu, so a
                                // pending move does not continue on a hidden curve.
                                MovingPeak = false;
                                this.HidePeakPointClickedMenu();
                            }
                        }
                    }
                }

                UpdatePeakMenu();
            });
        }

        /// <summary>
        /// Marks the row of the newly selected curve with a border and clears the background of
        /// every other row; a null curve clears all of them. Any open point or peak menu is then
        /// closed.
        /// </summary>
        private void CurvesGeneratorOnSelectedCurveChanged(CurveWithSettings curve)
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                // The clear-all button is shown on every selection change, including a change to
                // null.
                this.FindViewById<Button>(Resource.Id.clearallbutton).Visibility = ViewStates.Visible;// enable the clear all button

                foreach (KeyValuePair<CurveWithSettings, LinearLayout> keyValuePair in this.CurveIcons)
                {
                    ViewGroup rightAxisCurveIcons = keyValuePair.Value;

                    LinearLayout colorIcon = (LinearLayout)rightAxisCurveIcons.GetChildAt(0);
                    LinearLayout visibilityIcon = (LinearLayout)rightAxisCurveIcons.GetChildAt(1);

                    ImageView visibilityImageView = (ImageView)visibilityIcon.GetChildAt(0);

                    if (this.CurveIcons.Any())
                    {
                        // Rows for other curves get a fully transparent background, which removes
                        // the border from any row that was selected before.
                        if (curve == null || keyValuePair.Key != curve)
                        {
                            keyValuePair.Value.SetBackgroundColor(new Android.Graphics.Color(0, 0, 0, 0)); // any curve deselected, hide borders
                            continue;
                        }
                    }

                    // only false when a curve is removed
                    if (this.CurveIcons.Any())
                    {
                        if (keyValuePair.Key == curve)
                        {
                            // The color cell and eye icon are restored only while the curve is
                            // visible; a hidden curve's row still gets the border.
                            if (curve.Visible)
                            {
                                ((LinearLayout)keyValuePair.Value.GetChildAt(0)).SetBackgroundColor(AndroidResources.CurveColors[curve.CurveColor]);
                                visibilityImageView.SetImageResource(Resource.Drawable.feathereyerightaxis);
                            }

                            // show border around right axis icons
                            var border = new GradientDrawable();
                            border.SetColor((int)Resources.GetColor(Resource.Color.rightaxisiconselected));
                            border.SetCornerRadius(0);
                            // The stroke width is 1 scaled by DPIScaleFactor and rounded by
                            // Math.Round, which rounds halves to even. For example, a factor of
                            // 2.5 gives 2 and 3.5 gives 4. The stroke color is parsed from hex as
                            // alpha ff and red, green and blue DD.
                            border.SetStroke(Convert.ToInt32(Math.Round(1 * AppSession.DPIScaleFactor)), Color.Argb(Convert.ToInt32("ff", 16), Convert.ToInt32("DD", 16), Convert.ToInt32("DD", 16), Convert.ToInt32("DD", 16)));
                            keyValuePair.Value.SetBackgroundDrawable(border);
                        }
                    }
                }

                // Menus are closed after the borders are updated, on the same UI pass.
                if (PointClickedMenuVisible) { this.HidePointClickedMenu(); }
                if (PeakLabelClickedMenuVisible) { this.HidePeakClickedMenu(); }
                if (PeakPointClickedMenuVisible)
                {
                    MovingPeak = false;
                    this.HidePeakPointClickedMenu();
                }
            });
        }

        /// <summary>
        /// Set the curve selected so that it disappears (feather-eye-off) or appears (feather-eye)
        /// </summary>
        /// <param name="curve"></param>
        private void CurvesGeneratorOnShowCurvesOnSameAxes(CurveWithSettings curve)
        {
            // Only the first row whose key matches the curve is updated, because the loop returns
            // after it.
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                foreach (var pair in CurveIcons)
                {
                    if (pair.Key != curve)
                        continue;

                    // border
                    var rightAxisCurveIcons = (ViewGroup)pair.Value;
                    var colorIcon = (LinearLayout)rightAxisCurveIcons.GetChildAt(0);
                    var visibilityIcon = (ImageView)((ViewGroup)rightAxisCurveIcons.GetChildAt(1)).GetChildAt(0);
                    // The filter multiplies the icon's colors by light gray and adds green, which
                    // tints the eye icon of a curve that is in the plot.
                    var greenFilter = new Android.Graphics.LightingColorFilter(
                    (int)Android.Graphics.Color.LightGray, (int)Android.Graphics.Color.Green);

                    // border
                    if (curve.IsInPlot)
                    {
                        colorIcon.SetBackgroundColor(AndroidResources.CurveColors[curve.CurveColor]);
                        visibilityIcon.SetColorFilter(greenFilter);
                    }
                    else
                    {
                        // A curve that is not in the plot gets a gray color cell, and the eye icon
                        // loses its tint.
                        colorIcon.SetBackgroundColor(Color.LightGray);

                        // change the color of the image itself
                        visibilityIcon.ClearColorFilter();
                    }

                    // The visibility handler posts its own work to the UI thread, so the eye image
                    // and peak clearing are applied after this pass.
                    CurvesGeneratorOnCurveVisibilityChanged(curve);
                    return;
                }
            });
        }

        /// <summary>
        /// Resets every part of the screen tied to curves: open menus, rows, both dictionaries and
        /// the container.
        /// </summary>
        private void CurvesGeneratorOnCleared()
        {
            // The right-axis padding flag is cleared on the calling thread, before the UI work is
            // posted.
            AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisHasCurveIcons = false;

            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (PointClickedMenuVisible) { this.HidePointClickedMenu(); }
                if (PeakLabelClickedMenuVisible) { this.HidePeakClickedMenu(); }
                if (PeakPointClickedMenuVisible)
                {
                    MovingPeak = false;
                    this.HidePeakPointClickedMenu();
                }

                // The container views and both dictionaries are cleared together, so no dictionary
                // entry is left pointing at a removed row.
                this.CurvesContainer.RemoveAllViews();
                this.CurveIcons.Clear();
                this.CurvesAndRows.Clear();
                this.CollapseCurvesContainer(0);

                UpdatePeakMenu();
            });
        }

        /// <summary>
        /// Updates the analysis peaks on the calling thread, then refreshes the peak menu on the UI
        /// thread.
        /// </summary>
        private void CurvesGeneratorOnPeakRemoved(PeakWithSettings peak)
        {
            //only update the analysis when it's in PEAK mode
            UpdateAnalysisPeaks();

            AppSession.MainActivity.RunOnUiThread(() =>
            {
                UpdatePeakMenu();
            });
        }

        /// <summary>
        /// The communication semaphore is taken here and given back in CurvesGeneratorOnNotBusy, so
        /// every busy event must be followed by one not-busy event. When Comm is null, both steps
        /// are skipped.
        /// </summary>
        private void CurvesGeneratorOnBusy()
        {
            // block the comm port when the app is plotting. For example the app is announcing new peaks after a resized event
            AppSession.Comm?.ClientConnection.Semaphore.Wait();

            // The progress bar is shown only after the semaphore wait has returned.
            AppSession.MainActivity.RunOnUiThread(() => ProgressBar.Visibility = ViewStates.Visible);
        }

        /// <summary>
        /// The progress bar is hidden before the semaphore is released.
        /// </summary>
        private void CurvesGeneratorOnNotBusy()
        {
            AppSession.MainActivity.RunOnUiThread(() => ProgressBar.Visibility = ViewStates.Gone);

            AppSession.Comm?.ClientConnection.Semaphore.Release();
        }

        /// <summary>
        /// Has two roles: normally it opens the point menu, but while a baseline is being drawn or
        /// a peak moved, the selected point becomes the far end of a new manual peak.
        /// </summary>
        private void CurvesGeneratorOnCurvePointSelected()
        {
            // not drawing peak baseline or moving peak
            if (!DrawingPeakBaseLine && !this.MovingPeak)
            {
                AppSession.MainActivity.RunOnUiThread(() =>
                {
                    if (!this.PointClickedMenuVisible)
                    {
                        // The menu is opened only if it is not already showing, so repeated
                        // selections do not open it twice.
                        this.ShowPointClickedMenu();
                    }
                });

                return;
            }

            // add a new peak with left and right integration limits
            // wait until the new point is visible on the graph
            // then add a peak from and to
            if (this.DrawingPeakBaseLine || this.MovingPeak)
            {
                // Both flags are cleared before the plot-thread work runs, so a further point
                // selection falls back to the point menu.
                this.DrawingPeakBaseLine = false;
                // The move flag is copied into a local first, because the plot-thread lambda runs
                // after MovingPeak has already been cleared.
                bool MovingPeakBuffer = this.MovingPeak;
                this.MovingPeak = false;
                // draw the new peak
                AppSession.RunOnPlotThread("DrawBaseLine", () =>
                {
                    var selectedCurve = AppSession.CurvesGeneratorSessionManager.SelectedCurve;
                    // The baseline runs from the stored origin index to the newly selected index,
                    // and the x and y values are read from the selected curve at each of them.
                    double startX = selectedCurve.GetXValue(this.DrawPeakBaseLineOriginPointSelectedIndex);
                    double startY = selectedCurve.GetYValue(this.DrawPeakBaseLineOriginPointSelectedIndex);
                    double stopX = selectedCurve.GetXValue(AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.PointSelectedIndex);
                    double stopY = selectedCurve.GetYValue(AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.PointSelectedIndex);

                    // only redraw if the distance between the first clicked point (peak center) and second click point is more than single pixel row. (which is almost exactly the same point)
                    if (Math.Abs(this.DrawPeakBaseLineOriginPointSelectedIndex - AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.PointSelectedIndex) > 3)
                    {
                        if (selectedCurve.Peaks == null)
                        {
                            // A curve without peaks gets a new PeakList built on its input curve
                            // before the manual peak is added.
                            selectedCurve.Peaks = new PeakList(selectedCurve.InputCurve);
                        }

                        // The new peak is then taken as the last entry of the list, at index
                        // nPeaks - 1.
                        selectedCurve.Peaks.AddManualPeakFree(startX, startY, stopX, stopY, true);

                        // set the last peak as the selected curve
                        PeakWithSettings ps = new PeakWithSettings(AppSession.CurvesGeneratorSessionManager.SelectedCurve, selectedCurve.Peaks[selectedCurve.Peaks.nPeaks - 1]);

                        // when moving a peak, remove the old one
                        if (MovingPeakBuffer)
                        {
                            // When moving a peak, the peak stored by the new-peak-point button is
                            // removed and the reference is cleared; a new baseline instead
                            // refreshes the peak menu.
                            AppSession.CurvesGeneratorSessionManager.RemovePeak(PeakToRemove);
                            PeakToRemove = null;
                        }
                        else
                        {
                            AppSession.MainActivity.RunOnUiThread(() =>
                            {
                                UpdatePeakMenu();
                            });
                        }

                        // this does not really deselect the point, because the page did not redraw
                        AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.DeselectPoint(false);

                        // The new peak is selected after the point is deselected, and the analysis
                        // peaks are updated last.
                        AppSession.CurvesGeneratorSessionManager.PeakAdapter.SelectPeak(ps);

                        UpdateAnalysisPeaks();
                    }
                });
            }
        }

        /// <summary>
        /// Closes the point menu if it is open.
        /// </summary>
        private void CurvesGeneratorOnCurvePointDeSelected()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (this.PointClickedMenuVisible)
                {
                    this.HidePointClickedMenu();
                }
            });
        }

        /// <summary>
        /// IgnorePeakSelected suppresses exactly one selection and is reset after every call.
        /// ShowPeakPointClickedMenuInsteadOfPeakClickedMenu is also a one-shot flag that, when set,
        /// routes the selection to the peak-point menu and is then cleared.
        /// </summary>
        private void CurvesGeneratorOnPeakLabelSelected()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (!this.IgnorePeakSelected)
                {
                    if (!this.ShowPeakPointClickedMenuInsteadOfPeakClickedMenu)
                    {
                        if (!this.PeakLabelClickedMenuVisible)
                        {
                            this.ShowPeakClickedMenu();
                        }
                    }
                    else
                    {
                        this.ShowPeakPointClickedMenuInsteadOfPeakClickedMenu = false;
                        if (!this.PeakPointClickedMenuVisible)
                        {
                            this.ShowPeakPointClickedMenu();
                        }
                    }
                }
                this.IgnorePeakSelected = false;
            });
        }

        /// <summary>
        /// Closes both peak menus. MovingPeak is cleared only when no curve point is selected
        /// (index -1), so a move whose new point is already chosen stays active.
        /// </summary>
        private void CurvesGeneratorOnPeakLabelDeselected()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (this.PeakLabelClickedMenuVisible)
                {
                    this.HidePeakClickedMenu();
                }
                if (this.PeakPointClickedMenuVisible)
                {
                    if (AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.PointSelectedIndex == -1)
                    {
                        MovingPeak = false;
                    }
                    this.HidePeakPointClickedMenu();
                }
            });
        }

        /// <summary>
        /// Selecting an anchor replaces the peak menu with the peak-point menu, opening it only if
        /// it is not already showing.
        /// </summary>
        private void CurvesGeneratorOnPeakAnchorSelected()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (this.PeakLabelClickedMenuVisible)
                {
                    this.HidePeakClickedMenu();
                }
                if (!this.PeakPointClickedMenuVisible)
                {
                    this.ShowPeakPointClickedMenu();
                }
            });
        }
    }
}
