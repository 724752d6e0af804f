/*
 * Handles touches on the curves side panel of the plot screen: the remove, curve and eye icons in
 * each curve row, and the panel container itself. Every handler follows the same Down/Move/Up
 * pattern and shares the fields LastTouchLocation, IsDrag and CurvesMenuExpanded. Down records
 * where the finger started, Move decides whether the gesture is a drag and opens or collapses the
 * panel on horizontal swipes, and Up either closes any open menu or performs the row action.
 * Changes to curves are queued through AppSession.RunOnPlotThread, and ShowCurvesContainer runs
 * the animated expansion of the panel.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Core;
using CalnoRen.Data;
using CalnoRen.CalbeNia.Plot;
using CurveSettings = CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, CalnoRen.Core.Plot.IPlotActivity
    {
        #region Show / Hide Curves Manager

        /// <summary>
        /// Remove icon that received the last counted tap, so a confirmation only applies to the same row.
        /// </summary>
        private object LastRemoveCurveClickSender;

        /// <summary>
        /// Deletes the curve of a row only on a second tap of the same remove icon within three
        /// seconds. Swipes on the icon still open or collapse the panel, and deletion is refused
        /// while a measurement is active.
        /// </summary>
        private void RemoveCurveIconOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // The start point is recorded only when no menu is showing. A touch that begins over
            // an open menu keeps the previous location, and its Up event only closes that menu.
            if (touchEventArgs.Event.Action == MotionEventActions.Down && !PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
            {
                LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                CurvesRowContainerLastTimeTouched = DateTime.Now;
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                if (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
                {
                    // Movement inside a square of DragThreshHold around the previous point does
                    // not count as a drag. Only a move outside that square sets IsDrag, which then
                    // blocks the tap action on Up.
                    if (LastTouchLocation.X > touchEventArgs.Event.RawX - DragThreshHold && LastTouchLocation.X < touchEventArgs.Event.RawX + DragThreshHold && LastTouchLocation.Y > touchEventArgs.Event.RawY - DragThreshHold && LastTouchLocation.Y < touchEventArgs.Event.RawY + DragThreshHold)
                    {

                    }
                    else
                    {
                        IsDrag = true;

                        // A swipe counts as horizontal when its X change is larger than its Y
                        // change. With a threshold of 10, moving from (300,200) to (280,205) is
                        // leftward by 20 and horizontal (20 > 5), so a collapsed panel opens. A
                        // rightward move of the same size collapses an expanded panel.
                        if (!CurvesMenuExpanded && LastTouchLocation.X > touchEventArgs.Event.RawX + DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            ShowCurvesContainer();
                        }
                        else if (CurvesMenuExpanded && LastTouchLocation.X < touchEventArgs.Event.RawX - DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            CollapseCurvesContainer();
                        }
                        else
                        {
                            // Moves that are neither kind of swipe are passed to the ScrollView,
                            // but only when sender is a ScrollView whose first child is taller
                            // than the view, meaning there is content to scroll.
                            if (sender is ScrollView && ((ScrollView)sender).Height < ((ScrollView)sender).GetChildAt(0).Height) ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                        }
                    }
                    // The reference point moves with every Move event. The threshold is therefore
                    // measured against the previous Move and not against the Down position.
                    LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                }
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                // While any settings, mode or tips menu is open, the Up event only closes those
                // menus and performs no curve action.
                if (PlotSettingsMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible)
                {
                    if (AppSession.MainActivity.StartSettingsMenuVisible) { AppSession.MainActivity.HideStartSettingsMenu(); }
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) { AppSession.MainActivity.HideStartSettingsForAnalysisMenu(); }
                    if (AppSession.MainActivity.SelectModeMenuVisible) { AppSession.MainActivity.HideSelectModeMenu(); }
                    if (PlotSettingsMenuVisible) { HidePlotSettingsMenu(); }
                    if (TipsMenuVisible) { HideTipsMenu(); }
                }
                else if (!AppSession.IsMeasurementActive)
                {
                    if (!IsDrag)
                    {
                        // Tap counting works like this. A first tap sets the count to 1 and shows
                        // a toast. A tap 2 s later on the same icon makes Sec 2, so the count
                        // reaches 2 and the curve is deleted. A tap 4 s later, or on another row's
                        // icon, resets the count to 0 and raises it to 1 again, so only the toast
                        // appears.
                        double Sec = (DateTime.Now - TimeLastRemoveCurveClick).TotalSeconds;

                        if (Sec > 3 || !ReferenceEquals(sender, LastRemoveCurveClickSender))
                            RemoveCurveClickCount = 0;

                        LastRemoveCurveClickSender = sender;

                        RemoveCurveClickCount++;
                        TimeLastRemoveCurveClick = DateTime.Now;

                        if (RemoveCurveClickCount == 1)
                            Toast.MakeText(this, "Are you sure you want to delete this curve? Press again to confirm.",ToastLength.Short).Show();

                        // The count is cleared before the removal is queued, so a third tap starts
                        // a new confirmation instead of triggering another deletion.
                        if (RemoveCurveClickCount > 1)
                        {
                            RemoveCurveClickCount = 0;
                            DateTime requestTime = DateTime.Now;

                            // requestTime is captured on the touch thread. The queued work can
                            // then compare it with the time it actually runs.
                            AppSession.RunOnPlotThread("RemoveCurve", () =>
                            {
                                if ((DateTime.Now - requestTime).TotalMilliseconds > 1000) return; // curve requested to be removed too long ago, ignore

                                foreach (KeyValuePair<CurveWithSettings, Tuple<LinearLayout, TextView>> CurvesAndRow in this.CurvesAndRows)
                                {
                                    // The remove icon is the child at index 3 of its row layout,
                                    // and it is matched by reference to the view that was touched.
                                    // The loop stops at the first matching row.
                                    if (CurvesAndRow.Value.Item1.GetChildAt(3) == sender)
                                    {
                                        CurveWithSettings nstd = CurvesAndRow.Key;
                                        // A curve that belongs to EIS data is removed as that
                                        // whole EIS data set from both managers. A standalone
                                        // curve is removed by itself, through its input curve.
                                        if (nstd.EISDataOwner == null)
                                        {
                                            AppSession.CurvesGeneratorSessionManager.RemoveCurve(nstd, true);
                                            AppSession.SessionManager.RemoveCurves(new Curve[] { nstd.InputCurve }, true);
                                        }
                                        else
                                        {
                                            AppSession.CurvesGeneratorSessionManager.Remove(nstd.EISDataOwner, true);
                                            AppSession.SessionManager.RemoveEISData(new EISData[] { nstd.EISDataOwner }, true);
                                        }

                                        break;
                                    }
                                }

                            });
                        }
                    }
                    // IsDrag is cleared at the end of each Up so that the next gesture starts as a
                    // tap.
                    IsDrag = false;
                }
                else if (AppSession.IsMeasurementActive)
                {
                    // During a measurement, taps are neither counted nor acted on; the user only
                    // sees this toast.
                    Toast.MakeText(this, "Cannot delete curves while a measurement is paused or active", ToastLength.Short).Show();
                }
            }

        }

        /// <summary>
        /// Shares the swipe and menu-closing behaviour of the other row handlers. On a plain tap it
        /// looks up the curve that belongs to the touched icon.
        /// </summary>
        private void CurveIconOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down && !PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
            {
                LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                if (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
                {
                    if (LastTouchLocation.X > touchEventArgs.Event.RawX - DragThreshHold && LastTouchLocation.X < touchEventArgs.Event.RawX + DragThreshHold && LastTouchLocation.Y > touchEventArgs.Event.RawY - DragThreshHold && LastTouchLocation.Y < touchEventArgs.Event.RawY + DragThreshHold)
                    {

                    }
                    else
                    {
                        IsDrag = true;

                        if (!CurvesMenuExpanded && LastTouchLocation.X > touchEventArgs.Event.RawX + DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            ShowCurvesContainer();
                        }
                        else if (CurvesMenuExpanded && LastTouchLocation.X < touchEventArgs.Event.RawX - DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            CollapseCurvesContainer();
                        }
                        else
                        {
                            if (sender is ScrollView && ((ScrollView)sender).Height < ((ScrollView)sender).GetChildAt(0).Height) ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                        }
                    }
                    LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                }
            }


            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                if (AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || PlotSettingsMenuVisible || TipsMenuVisible)
                {
                    if (AppSession.MainActivity.StartSettingsMenuVisible) { AppSession.MainActivity.HideStartSettingsMenu(); }
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) { AppSession.MainActivity.HideStartSettingsForAnalysisMenu(); }
                    if (AppSession.MainActivity.SelectModeMenuVisible) { AppSession.MainActivity.HideSelectModeMenu(); }
                    if (PlotSettingsMenuVisible) { HidePlotSettingsMenu(); }
                    if (TipsMenuVisible) { HideTipsMenu(); }
                }
                else
                {
                    if (!IsDrag)
                    {
                        CurveWithSettings senderCurve = null;
                        foreach (KeyValuePair<CurveWithSettings, LinearLayout> CurveIcon in CurveIcons)
                        {
                            // The children at indexes 0, 2 and 3 of a row layout all resolve to
                            // its curve. If several rows matched, the last one in CurveIcons would
                            // win.
                            if (CurveIcon.Value.GetChildAt(0) == sender || CurveIcon.Value.GetChildAt(2) == sender || CurveIcon.Value.GetChildAt(3) == sender)
                            {
                                senderCurve = CurveIcon.Key;
                            }
                        }
                        if (senderCurve != null)
                        {
                            DateTime requestTime = DateTime.Now;

                            AppSession.RunOnPlotThread("CurveIconSet", () =>
                            {
                            });
                        }
                    }
                    IsDrag = false;
                }
            }
        }

        /// <summary>
        /// A short tap on the eye icon toggles the visibility of its curve. Holding the icon still
        /// longer than CurvesRowContainerLongPressThreshHold selects that curve and shows it alone
        /// on its axes.
        /// </summary>
        private void CurveEyeIconOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down && !PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
            {
                LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                CurvesRowContainerLastTimeTouched = DateTime.Now;
                // LongPressed is reset on each Down so that a long press can fire once per touch.
                LongPressed = false;
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                if (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
                {
                    if (LastTouchLocation.X > touchEventArgs.Event.RawX - DragThreshHold && LastTouchLocation.X < touchEventArgs.Event.RawX + DragThreshHold && LastTouchLocation.Y > touchEventArgs.Event.RawY - DragThreshHold && LastTouchLocation.Y < touchEventArgs.Event.RawY + DragThreshHold)
                    {
                        // The hold time is checked only when Move events arrive inside the
                        // threshold square. A long press is therefore detected on the first small
                        // move after the threshold time, not by a timer.
                        TimeSpan diff = DateTime.Now - CurvesRowContainerLastTimeTouched;
                        if (diff.TotalMilliseconds > CurvesRowContainerLongPressThreshHold && !LongPressed)
                        {
                            LongPressed = true;
                            CurveWithSettings senderCurve = null;
                            foreach (KeyValuePair<CurveWithSettings, LinearLayout> CurveIcon in CurveIcons)
                            {
                                // The eye icon is the child at index 1 of the row layout.
                                if (CurveIcon.Value.GetChildAt(1) == sender)
                                {
                                    senderCurve = CurveIcon.Key;
                                }
                            }

                            // On the GUI thread, the matching curve is made visible and selected,
                            // and curves on other axes are hidden. A full redraw follows whether
                            // or not a match was found.
                            AppSession.RunOnPlotThread("SetSelectedCurveVisible", () =>
                            {
                                foreach (CurveWithSettings CurveAndSettings in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
                                {
                                    if (CurveAndSettings == senderCurve)
                                    {
                                        AppSession.CurvesGeneratorSessionManager.SetCurveVisibility(CurveAndSettings, true, false);
                                        AppSession.CurvesGeneratorSessionManager.SetSelectedCurve(senderCurve, false);
                                        AppSession.CurvesGeneratorSessionManager.HideCurvesOnDifferentAxes(senderCurve);
                                    }
                                }

                                AppSession.CurvesGeneratorSessionManager.Redraw(true, true);
                            }, enumThreadType.Gui);
                        }
                    }
                    else
                    {
                        IsDrag = true;

                        if (!CurvesMenuExpanded && LastTouchLocation.X > touchEventArgs.Event.RawX + DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            ShowCurvesContainer();
                        }
                        else if (CurvesMenuExpanded && LastTouchLocation.X < touchEventArgs.Event.RawX - DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            CollapseCurvesContainer();
                        }
                        else
                        {
                            if (sender is ScrollView && ((ScrollView)sender).Height < ((ScrollView)sender).GetChildAt(0).Height) ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                        }
                    }
                    LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                }
            }
            if ((touchEventArgs.Event.Action == MotionEventActions.Up))
            {
                if (AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || PlotSettingsMenuVisible || TipsMenuVisible)
                {
                    if (AppSession.MainActivity.StartSettingsMenuVisible) { AppSession.MainActivity.HideStartSettingsMenu(); }
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) { AppSession.MainActivity.HideStartSettingsForAnalysisMenu(); }
                    if (AppSession.MainActivity.SelectModeMenuVisible) { AppSession.MainActivity.HideSelectModeMenu(); }
                    if (PlotSettingsMenuVisible) { HidePlotSettingsMenu(); }
                    if (TipsMenuVisible) { HideTipsMenu(); }
                }
                else
                {

                    if (!IsDrag)
                    {
                        // If a long press has already acted during this touch, lifting the finger
                        // does not toggle visibility as well.
                        if (!LongPressed)
                        {
                            CurveWithSettings senderCurve = null;
                            foreach (KeyValuePair<CurveWithSettings, LinearLayout> CurveIcon in CurveIcons)
                            {
                                if (CurveIcon.Value.GetChildAt(1) == sender)
                                {
                                    senderCurve = CurveIcon.Key;
                                }
                            }
                            if (senderCurve != null)
                            {
                                AppSession.RunOnPlotThread("SetCurveVisibility", () =>
                                {
                                    // The new visibility is the opposite of the current one. A
                                    // redraw is requested only when SetCurveVisibility returns
                                    // true and the current method is not an ImpedimetricMethod.
                                    if (AppSession.CurvesGeneratorSessionManager.SetCurveVisibility(senderCurve, !senderCurve.Visible, true))
                                    {
                                        if (!(AppSession.CurvesGeneratorSessionManager.Method is ImpedimetricMethod))
                                        {
                                            AppSession.CurvesGeneratorSessionManager.Redraw(false, false);
                                        }

                                    }
                                }, enumThreadType.ImmediateGui);
                            }
                        }
                    }
                    IsDrag = false;
                }
            }


        }

        /// <summary>
        /// Handles touches on the panel background. Swipes open or collapse the panel, and Up
        /// closes open menus or clears the drag flag; taps here trigger no action.
        /// </summary>
        private void CurvesContainerOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down && !PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
            {
                LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Move)
            {
                if (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible)
                {
                    if (LastTouchLocation.X > touchEventArgs.Event.RawX - DragThreshHold && LastTouchLocation.X < touchEventArgs.Event.RawX + DragThreshHold && LastTouchLocation.Y > touchEventArgs.Event.RawY - DragThreshHold && LastTouchLocation.Y < touchEventArgs.Event.RawY + DragThreshHold)
                    {

                    }
                    else
                    {
                        IsDrag = true;

                        if (!CurvesMenuExpanded && LastTouchLocation.X > touchEventArgs.Event.RawX + DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            ShowCurvesContainer();
                        }
                        else if (CurvesMenuExpanded && LastTouchLocation.X < touchEventArgs.Event.RawX - DragThreshHold && Math.Abs(LastTouchLocation.X - touchEventArgs.Event.RawX) > Math.Abs(LastTouchLocation.Y - touchEventArgs.Event.RawY))
                        {
                            CollapseCurvesContainer();
                        }
                        else
                        {
                            if (sender is ScrollView && ((ScrollView)sender).Height < ((ScrollView)sender).GetChildAt(0).Height) ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
                        }
                        // Here the reference point is updated only after a move leaves the
                        // threshold square. Several slow moves can therefore add up to a drag
                        // measured from the Down point or the last drag point.
                        LastTouchLocation = new PointF(touchEventArgs.Event.RawX, touchEventArgs.Event.RawY);
                    }
                }
            }
            if ((touchEventArgs.Event.Action == MotionEventActions.Up))
            {
                if (AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || PlotSettingsMenuVisible || TipsMenuVisible)
                {
                    if (AppSession.MainActivity.StartSettingsMenuVisible) { AppSession.MainActivity.HideStartSettingsMenu(); }
                    if (AppSession.MainActivity.StartSettingsForAnalysisMenuVisible) { AppSession.MainActivity.HideStartSettingsForAnalysisMenu(); }
                    if (AppSession.MainActivity.SelectModeMenuVisible) { AppSession.MainActivity.HideSelectModeMenu(); }
                    if (PlotSettingsMenuVisible) { HidePlotSettingsMenu(); }
                    if (TipsMenuVisible) { HideTipsMenu(); }
                }
                else
                {
                    // With no menu open, lifting the finger only clears the drag state.
                    IsDrag = false;
                }
            }
        }

        /// <summary>
        /// Expands the curves panel, but only when at least one curve icon exists. delayms
        /// postpones the animations, not the visibility and layout changes, which are applied at
        /// once.
        /// </summary>
        private void ShowCurvesContainer(int delayms = 0)
        {
            if (CurveIcons.Count > 0)
            {
                CurvesOuterContainerBackground.ClearAnimation();
                // Clearing running animations first stops an earlier animation with FillAfter from
                // still controlling how these views are drawn.
                this.FindViewById<LinearLayout>(Resource.Id.texteditorlayout).ClearAnimation();

                CurvesContainer.Visibility = ViewStates.Visible;
                CurvesInnerContainer.Visibility = ViewStates.Visible;
                CurvesOuterContainer.Visibility = ViewStates.Visible;
                CurvesOuterContainerBackground.Visibility = ViewStates.Visible;

                // The text editor width comes from the right axis offset minus one DPI scale step.
                // With a secondary Y axis, four rounded-up label text heights are also subtracted.
                // For example, with an offset of 400, a scale of 2 and a text size of 11.3, the
                // result is 398 - 48 = 350.
                if (AppSession.CurvesGeneratorSessionManager.DrawSecondaryYAxis)
                {
                    int ShiftPos = Convert.ToInt32(Math.Ceiling(AndroidResources.PlotFonts[CurveSettings.PlotFonts.LabelFont].TextSize)) * 4;
                    this.FindViewById<LinearLayout>(Resource.Id.texteditorlayout).LayoutParameters.Width = Convert.ToInt32(Math.Round((AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - (1 * AppSession.DPIScaleFactor)))) - ShiftPos;
                }
                else
                {
                    this.FindViewById<LinearLayout>(Resource.Id.texteditorlayout).LayoutParameters.Width = Convert.ToInt32(Math.Round((AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - (1 * AppSession.DPIScaleFactor))));
                }

                // The flag is set before the animation starts. Swipe checks during the animation
                // therefore already treat the panel as expanded and will collapse it.
                CurvesMenuExpanded = true;

                CurvesOuterContainerBackground.Visibility = ViewStates.Visible;
                CurveContainerBtnHolder.Visibility = ViewStates.Visible;
                ResizeCurveIconContainerScrollView();

                ResizeWidthAnimation ExpandCurvesInnerContainer = new ResizeWidthAnimation(CurvesInnerContainer, Convert.ToInt32(CurvesContainerExpandedWidth));
                ExpandCurvesInnerContainer.Duration = 300;
                ResizeWidthAnimation ExpandCurvesOuterContainerBackground = new ResizeWidthAnimation(CurvesOuterContainerBackground, Convert.ToInt32(CurvesContainerExpandedWidth));
                ExpandCurvesOuterContainerBackground.Duration = 300;
                ResizeWidthAnimation ExpandCurvesOuterContainer = new ResizeWidthAnimation(CurvesOuterContainer, Convert.ToInt32(CurvesContainerExpandedWidth));
                ExpandCurvesOuterContainer.Duration = 300;
                Android.Views.Animations.AlphaAnimation fadeIn = new Android.Views.Animations.AlphaAnimation(0.0f, 1.0f);
                fadeIn.Duration = 300;

                // The three width animations and the fade-in share one 300 ms set whose
                // interpolator is shared (the true argument). The set starts after delayms and,
                // through FillAfter, keeps its final state. It is started on the background view
                // only.
                Android.Views.Animations.AnimationSet SetDrawer_CurvesMenuBackground = new Android.Views.Animations.AnimationSet(true);
                SetDrawer_CurvesMenuBackground.Duration = 300;
                SetDrawer_CurvesMenuBackground.StartOffset = delayms;
                SetDrawer_CurvesMenuBackground.FillAfter = true;
                SetDrawer_CurvesMenuBackground.AddAnimation(ExpandCurvesInnerContainer);
                SetDrawer_CurvesMenuBackground.AddAnimation(ExpandCurvesOuterContainerBackground);
                SetDrawer_CurvesMenuBackground.AddAnimation(ExpandCurvesOuterContainer);
                SetDrawer_CurvesMenuBackground.AddAnimation(fadeIn);
                CurvesOuterContainerBackground.StartAnimation(SetDrawer_CurvesMenuBackground);

                // The text editor layout fades to transparent with the same delay and duration.
                // FillAfter keeps it invisible afterwards, although its Visibility is left
                // unchanged.
                Android.Views.Animations.AlphaAnimation fadeOut = new Android.Views.Animations.AlphaAnimation(1.0f, 0.0f);
                fadeOut.Duration = 300;
                fadeOut.StartOffset = delayms;
                fadeOut.FillAfter = true;
                this.FindViewById<LinearLayout>(Resource.Id.texteditorlayout).StartAnimation(fadeOut);
            }
        }

        #endregion
    }
}
