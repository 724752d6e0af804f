/*
 * Runs the plot screen's lifecycle hooks, the fading tips panel, the impedance plot-mode menu, the
 * Cartesian-mode toggle and two plot display checkboxes. The orientation recorded when the
 * configuration changes decides the fraction of plot width that OnResume gives to the expanded
 * curves container. Each Show/Hide menu pair sets a visibility flag first and then starts a 200 ms
 * alpha fade. The matching animation-end handler acts only if that flag still agrees, so a fade
 * cut short by the opposite call cannot undo it. Plot changes are queued through
 * AppSession.RunOnPlotThread, and view updates are sent back to the UI thread with RunOnUiThread.
 */
namespace com.calnoren.pstouch
{
    using Android.App;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Widget;
    using System;

    using Android.Views;
    using Android.Views.Animations;
    using CalnoRen.CalbeNia.Plot;
    using CalnoRen.Plottables;
    using CalnoRen.Core.Plot;
    using CalnoRen.Data;
    using Orientation = Android.Widget.Orientation;
    using CurveSettings = CalnoRen.CalbeNia.Plot.CurveSettings;

    public partial class PlotActivity : Activity, IPlotActivity
    {
        /// <summary>
        /// Stores the new orientation for OnResume. Only portrait maps to Vertical; landscape and
        /// every other orientation value map to Horizontal.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                LastLoadedOrientation = Orientation.Vertical;
            }
            else
            {
                LastLoadedOrientation = Orientation.Horizontal;
            }
        }

        /// <summary>
        /// Recomputes layout sizes from the current orientation and screen scale on every resume,
        /// then applies any redraw requested while the activity was away and syncs the Cartesian
        /// button with the session flag.
        /// </summary>
        protected override void OnResume()
        {
            // Collapses an open curves container before its expanded width is recomputed below, so
            // it is not left open at a width worked out for the previous orientation.
            if (CurvesMenuExpanded)
            {
                CollapseCurvesContainer(0);
            }

            // Portrait gives the container 75% of the plot width right of the left axis, and
            // landscape gives it 45%. Example: Width 400, LeftAxisOffset 40, DPIScaleFactor 2
            // gives (400-40)*0.75*2 = 540 in portrait and (400-40)*0.45*2 = 324 in landscape.
            // Math.Round uses its default to-even rounding at .5 before the conversion to int.
            if (LastLoadedOrientation == Orientation.Vertical)
            {
                CurvesContainerExpandedWidth = Convert.ToInt32(Math.Round(((1.0f * AppSession.CurvesGeneratorSessionManager.UIAdapter.Width) - (1.0f * AppSession.CurvesGeneratorSessionManager.UIAdapter.LeftAxisOffset)) * 0.75f * AppSession.DPIScaleFactor));
            }
            else
            {
                CurvesContainerExpandedWidth = Convert.ToInt32(Math.Round(((1.0f * AppSession.CurvesGeneratorSessionManager.UIAdapter.Width) - (1.0f * AppSession.CurvesGeneratorSessionManager.UIAdapter.LeftAxisOffset)) * 0.45f * AppSession.DPIScaleFactor));
            }

            // A 25-unit drag threshold scaled by the screen factor. For example, a factor of 1.5
            // gives 37.5, which rounds to even and yields 38.
            DragThreshHold = Convert.ToInt32(Math.Round(25f * AppSession.DPIScaleFactor));

            // Android requires the base OnResume call. Here it follows the size updates so they
            // are in place before the activity resumes.
            base.OnResume();

            // RedrawOnResume is a one-shot request. It is cleared after one redraw is queued, so
            // later resumes do not redraw again unless something sets it again.
            if (RedrawOnResume)
            {
                AppSession.CurvesGeneratorSessionManager.QueueRedraw();
                RedrawOnResume = false;
            }

            //set cartesian mode button to reflect the current cartesian mode
            if (AppSession.CurvesGeneratorSessionManager.AutoCartesianNyquist)
                ToggleCartesianModeBtnOn();
            else
                ToggleCartesianModeBtnOff();
        }

        /// <summary>
        /// Back presses go only to the parent activity. With no parent nothing happens, because the
        /// base implementation, which would finish the activity, is never called.
        /// </summary>
        public override void OnBackPressed()
        {
            if (Parent != null)
                Parent.OnBackPressed();
        }

        #region Tips menu
        /// <summary>
        /// Fades the tips panel in on the UI thread. The flag is set before the fade starts so that
        /// the end handler of an interrupted fade-out sees the panel as visible and does not set it
        /// to Gone.
        /// </summary>
        public void ShowTipsMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                // Stops any fade still running on the panel, for example a fade-out begun by
                // HideTipsMenu, before the new one starts.
                TipsMenu.ClearAnimation();

                TipsMenuVisible = true;

                AlphaAnimation anim = new AlphaAnimation(0f, 1f);
                anim.Duration = 200L;
                anim.FillAfter = true;
                // A new animation and a new subscription are created on each call, so every
                // handler belongs to exactly one fade.
                anim.AnimationEnd += new EventHandler<Animation.AnimationEndEventArgs>(TipsMenuFadeInOnAnimationEnd);

                // The view is made visible and fully opaque up front. The animation's own alpha
                // transform, starting at 0, is what the user sees during the fade.
                TipsMenu.Visibility = ViewStates.Visible;
                TipsMenu.Alpha = 1f;
                TipsMenu.StartAnimation(anim);
            });
        }
        /// <summary>
        /// Runs when the fade-in finishes. Because FillAfter holds the last frame, the animation is
        /// cleared so the view's own Alpha of 1 takes over. If a hide began in the meantime, the
        /// flag is false and nothing is touched.
        /// </summary>
        private void TipsMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (TipsMenuVisible)
            {
                TipsMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// Fades the tips panel out. Unlike ShowTipsMenu, it leaves Visibility as is; the panel
        /// becomes Gone only in the end handler, once the fade completes.
        /// </summary>
        public void HideTipsMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                TipsMenu.ClearAnimation();

                TipsMenuVisible = false;

                AlphaAnimation anim = new AlphaAnimation(1f, 0f);
                anim.Duration = 200L;
                anim.FillAfter = true;
                anim.AnimationEnd += new EventHandler<Animation.AnimationEndEventArgs>(TipsMenuFadeOutOnAnimationEnd);
                TipsMenu.StartAnimation(anim);
            });
        }
        /// <summary>
        /// Sets the panel to Gone only if no ShowTipsMenu call came in during the fade. Otherwise
        /// that show's fade-in would be hidden here.
        /// </summary>
        private void TipsMenuFadeOutOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (!TipsMenuVisible)
            {
                TipsMenu.Visibility = ViewStates.Gone;
                TipsMenu.ClearAnimation();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Down shows the pressed (grey) image. Up restores the blue image and moves to the next
        /// tip, wrapping round. Example: with 3 tips, index 2 goes back to 0. TipsList must hold at
        /// least one entry, since index 0 is read even when the list is empty.
        /// </summary>
        private void BtnNextTipOnTouch(object sender, Android.Views.View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnNextTip_grey);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnNextTip_blue);

                if (CurrentTipIndex < TipsList.Count - 1)
                    CurrentTipIndex++;
                else
                    CurrentTipIndex = 0;

                TipText.Text = TipsList[CurrentTipIndex];
            }
        }
        /// <summary>
        /// Uses the same press images as the next-tip button. On release it fades the panel out
        /// only if the flag says it is shown, so a second release does not start another fade-out.
        /// </summary>
        private void BtnCloseTipsOnTouch(object sender, Android.Views.View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnNextTip_grey);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnNextTip_blue);

                if (TipsMenuVisible)
                {
                    HideTipsMenu();
                }
            }
        }

        /// <summary>
        /// Works as a toggle for the plot-modes menu. If any of the seven tracked menus on this
        /// screen or the main activity is open, releasing the button closes every open one. Only
        /// when all are closed does it open the plot-modes menu.
        /// </summary>
        private void BtnEISPlotModesOnTouch(object sender, Android.Views.View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                // The pressed look is shown only when the release will open the menu. When it will
                // only close menus, the button keeps its normal look on Down.
                if (!(EISPlotModesMenuVisible || PlotSettingsMenuVisible || PeakMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible))
                {
                    // Setting a background drawable replaces the view's padding with the
                    // drawable's own. The current padding is read first and restored right after,
                    // so the content does not shift.
                    int pTop = ((LinearLayout)sender).PaddingTop;
                    int pRight = ((LinearLayout)sender).PaddingRight;
                    int pBottom = ((LinearLayout)sender).PaddingBottom;
                    int pLeft = ((LinearLayout)sender).PaddingLeft;
                    ((LinearLayout)sender).SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.btnButtonClickedBlue));
                    ((LinearLayout)sender).SetPadding(pLeft, pTop, pRight, pBottom);
                }
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundColor(Android.Graphics.Color.Argb(0, 0, 0, 0));

                if (EISPlotModesMenuVisible || PlotSettingsMenuVisible || PeakMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible)
                {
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
                    ShowEISPlotModesMenu();
                }
            }
        }

        /// <summary>
        /// For the impedimetric technique, shows only the plot-mode buttons that the method's
        /// settings support, then fades the menu in. For other techniques, the buttons keep
        /// whatever visibility they last had.
        /// </summary>
        public void ShowEISPlotModesMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                EISPlotModesMenu.ClearAnimation();

                if (AppSession.CurvesGeneratorSessionManager.Method.Technique == (int)CalnoRen.Method.TechniqueIds.ImpedimetricMethod)
                {
                    if (((CalnoRen.Techniques.ImpedimetricMethod)AppSession.CurvesGeneratorSessionManager.Method).ScanType == CalnoRen.Techniques.Impedance.enumScanType.Fixed)
                    {
                        BtnPlotModeZZvsX.Visibility = ViewStates.Gone;
                        BtnPlotModeZPhasevsX.Visibility = ViewStates.Gone;
                        BtnPlotModeYYvsX.Visibility = ViewStates.Gone;
                        BtnPlotModeYvsX.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        BtnPlotModeZZvsX.Visibility = ViewStates.Visible;
                        BtnPlotModeZPhasevsX.Visibility = ViewStates.Visible;
                        BtnPlotModeYYvsX.Visibility = ViewStates.Visible;
                        BtnPlotModeYvsX.Visibility = ViewStates.Visible;
                    }

                    // A Fixed frequency type hides the four modes plotted against log F and also
                    // ZvsZ and YvsY. The else branch shows the four log-F buttons but leaves ZvsZ
                    // and YvsY as they were.
                    if (((CalnoRen.Techniques.ImpedimetricMethod)AppSession.CurvesGeneratorSessionManager.Method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                    {
                        BtnPlotModeLogZvsLogF.Visibility = ViewStates.Gone;
                        BtnPlotModeLogZPhasevsLogF.Visibility = ViewStates.Gone;
                        BtnPlotModeYYvsLogF.Visibility = ViewStates.Gone;
                        BtnPlotModeLogYvsLogF.Visibility = ViewStates.Gone;

                        BtnPlotModeZvsZ.Visibility = ViewStates.Gone;
                        BtnPlotModeYvsY.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        BtnPlotModeLogZvsLogF.Visibility = ViewStates.Visible;
                        BtnPlotModeLogZPhasevsLogF.Visibility = ViewStates.Visible;
                        BtnPlotModeYYvsLogF.Visibility = ViewStates.Visible;
                        BtnPlotModeLogYvsLogF.Visibility = ViewStates.Visible;                  
                    }
                }

                // The flag is set before the fade for the same reason as in ShowTipsMenu: an
                // unfinished fade-out's end handler must not set the menu to Gone.
                EISPlotModesMenuVisible = true;

                AlphaAnimation anim = new AlphaAnimation(0f, 1f);
                anim.Duration = 200L;
                anim.FillAfter = true;
                anim.AnimationEnd += new EventHandler<Animation.AnimationEndEventArgs>(PlotModesMenuFadeInOnAnimationEnd);

                EISPlotModesMenu.Visibility = ViewStates.Visible;
                EISPlotModesMenu.Alpha = 1f;
                EISPlotModesMenu.StartAnimation(anim);
            });
        }
        /// <summary>
        /// Clears the finished fade-in so the view's own Alpha applies, unless a hide has started
        /// since.
        /// </summary>
        private void PlotModesMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (EISPlotModesMenuVisible)
            {
                EISPlotModesMenu.ClearAnimation();
            }
        }

        /// <summary>
        /// Fades the menu out while it stays visible. PlotModesMenuFadeOutOnAnimationEnd sets it to
        /// Gone afterwards.
        /// </summary>
        public void HidePlotModesMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                EISPlotModesMenu.ClearAnimation();

                EISPlotModesMenuVisible = false;

                AlphaAnimation anim = new AlphaAnimation(1f, 0f);
                anim.Duration = 200L;
                anim.FillAfter = true;
                anim.AnimationEnd += new EventHandler<Animation.AnimationEndEventArgs>(PlotModesMenuFadeOutOnAnimationEnd);
                EISPlotModesMenu.StartAnimation(anim);

            });
        }
        /// <summary>
        /// Sets the menu to Gone only if it was not reopened during the fade-out.
        /// </summary>
        private void PlotModesMenuFadeOutOnAnimationEnd(object sender, Android.Views.Animations.Animation.AnimationEndEventArgs animationEndEventArgs)
        {
            if (!EISPlotModesMenuVisible)
            {
                EISPlotModesMenu.Visibility = ViewStates.Gone;
                EISPlotModesMenu.ClearAnimation();
            }
        }
        /// <summary>
        /// Resets plot-mode button visibility from AppSession.PlotMethod without touching the
        /// menu's visibility flag or animation. Unlike ShowEISPlotModesMenu, it sets all ten
        /// buttons both ways. It also shows the log-F group only for a Scan frequency type, not for
        /// every type other than Fixed.
        /// </summary>
        private void ReloadPlotModesMenu()
        {
            AppSession.MainActivity.RunOnUiThread(() =>
            {
                if (AppSession.PlotMethod is CalnoRen.Techniques.ImpedimetricMethod)
                {
                    // True for every scan type except Fixed, and controls the four buttons plotted
                    // against X.
                    bool scanIndieq = !(((CalnoRen.Techniques.ImpedimetricMethod)AppSession.PlotMethod).ScanType == CalnoRen.Techniques.Impedance.enumScanType.Fixed);
                    bool freqLog = ((CalnoRen.Techniques.ImpedimetricMethod)AppSession.PlotMethod).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan;

                    BtnPlotModeZZvsX.Visibility = scanIndieq ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeZPhasevsX.Visibility = scanIndieq ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeZvsZ.Visibility = freqLog ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeLogZvsLogF.Visibility = freqLog ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeLogZPhasevsLogF.Visibility = freqLog ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeYvsY.Visibility = freqLog ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeYYvsLogF.Visibility = freqLog ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeLogYvsLogF.Visibility = freqLog ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeYYvsX.Visibility = scanIndieq ? ViewStates.Visible : ViewStates.Gone;
                    BtnPlotModeYvsX.Visibility = scanIndieq ? ViewStates.Visible : ViewStates.Gone;
                }
            });
        }
        /// <summary>
        /// Queues the mode change on the plot thread. The mode is set before the rescale is queued,
        /// so the rescale works with the new mode's axes. The menu starts fading out on the
        /// caller's thread right away, without waiting for the queued work.
        /// </summary>
        private void SetPlotMode(EISPlotModes mode)
        {
            AppSession.RunOnPlotThread("SetPlotMode", () =>
            {
                AppSession.CurvesGeneratorSessionManager.SetEISPlotMode(mode);
                AppSession.CurvesGeneratorSessionManager.QueueRescale();
            }, enumThreadType.Background, true);
            HidePlotModesMenu();
        }
        /// <summary>
        /// The pattern shared by all plot-mode buttons: Down greys the button only when
        /// AppSession.IsMenuVisisble is false. On release, if that flag is true, all menus are
        /// hidden and the mode stays unchanged; otherwise the mode is applied.
        /// </summary>
        private void BtnPlotModeZZvsXOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if(!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.ZZvsX);
            }
        }
        /// <summary>
        /// Selects ZPhasevsX. Like ZZvsX, its button is shown only when the scan type is not Fixed.
        /// </summary>
        private void BtnPlotModeZPhasevsXOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.ZPhasevsX);
            }
        }
        /// <summary>
        /// Selects ZvsZ, one of the modes hidden when the frequency type is Fixed.
        /// </summary>
        private void BtnPlotModeZvsZOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.ZvsZ);
            }
        }
        /// <summary>
        /// Selects LogZvsLogF, which belongs to the log-F group of buttons.
        /// </summary>
        private void BtnPlotModeLogZvsLogFOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.LogZvsLogF);
            }
        }
        /// <summary>
        /// Selects LogZPhasevsLogF, also in the log-F group.
        /// </summary>
        private void BtnPlotModeLogZPhasevsLogFOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.LogZPhasevsLogF);
            }
        }
        /// <summary>
        /// Selects YvsY. Like ZvsZ, its visibility depends on the frequency type.
        /// </summary>
        private void BtnPlotModeYvsYOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.YvsY);
            }
        }
        /// <summary>
        /// Selects YYvsLogF, in the log-F group.
        /// </summary>
        private void BtnPlotModeYYvsLogFOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.YYvsLogF);
            }
        }
        /// <summary>
        /// Selects LogYvsLogF, the last of the four log-F modes.
        /// </summary>
        private void BtnPlotModeLogYvsLogFOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.LogYvsLogF);
            }
        }
        /// <summary>
        /// Selects YYvsX, shown only for a scan type other than Fixed.
        /// </summary>
        private void BtnPlotModeYYvsXOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.YYvsX);
            }
        }
        /// <summary>
        /// Selects YvsX, the fourth mode plotted against X.
        /// </summary>
        private void BtnPlotModeYvsXOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                if (!AppSession.IsMenuVisisble)
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_grey);
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                ((Button)sender).SetBackgroundResource(Resource.Drawable.btnMenu_blue);

                if (AppSession.IsMenuVisisble)
                    AppSession.HideAllMenus();
                else
                    SetPlotMode(EISPlotModes.YvsX);
            }
        }
        /// <summary>
        /// Down always gives the button the "on" look as press feedback. Release queues a flip of
        /// AutoCartesianNyquist, and the button's final look is set from the flag's new value.
        /// </summary>
        private void BtnCartesianModeOnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                ToggleCartesianModeBtnOn();
            }
            if (args.Event.Action == MotionEventActions.Up)
            {
                // The release time is captured so the queued work can tell how long it waited
                // before running.
                DateTime requested = DateTime.Now;
                AppSession.RunOnPlotThread("ToggleCartesian", () =>
                {
                    // A toggle that starts more than 1000 ms after the release is dropped.
                    // Example: run 1.2 s later, nothing flips and the button keeps the look Down
                    // gave it.
                    if ((DateTime.Now - requested).TotalMilliseconds > 1000)
                    {
                        return;
                    }
                    // The flag is flipped on the plot thread. The button update is then sent to
                    // this activity's UI thread, because views must only be touched there.
                    AppSession.CurvesGeneratorSessionManager.AutoCartesianNyquist = !AppSession.CurvesGeneratorSessionManager.AutoCartesianNyquist;
                    if (AppSession.CurvesGeneratorSessionManager.AutoCartesianNyquist)
                    {
                        RunOnUiThread(() =>
                        {
                            ToggleCartesianModeBtnOn();
                        });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            ToggleCartesianModeBtnOff();
                        });
                    }
                }, enumThreadType.UI, true);

            }
        }
        /// <summary>
        /// Gives the button the pressed-blue background used for the "on" state, with the same
        /// padding save and restore as the plot-modes button.
        /// </summary>
        public void ToggleCartesianModeBtnOn()
        {
            int pTop = BtnCartesianMode.PaddingTop;
            int pRight = BtnCartesianMode.PaddingRight;
            int pBottom = BtnCartesianMode.PaddingBottom;
            int pLeft = BtnCartesianMode.PaddingLeft;
            BtnCartesianMode.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.btnButtonClickedBlue));
            BtnCartesianMode.SetPadding(pLeft, pTop, pRight, pBottom);
        }
        /// <summary>
        /// A transparent background is the "off" state. No padding is restored here because no
        /// drawable is set.
        /// </summary>
        public void ToggleCartesianModeBtnOff()
        {
            BtnCartesianMode.SetBackgroundColor(Android.Graphics.Color.Argb(0, 0, 0, 0));
        }

        /// <summary>
        /// Writes the grid choice to the plot's settings first, then copies it to the app settings
        /// so both hold the same value, and queues a redraw to show it.
        /// </summary>
        private void CbOptionShowGridOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            CurveSettings.PlotSettings.ShowGrid = ((CheckBox)sender).Checked;
            AppSession.Settings.ShowGrid = CurveSettings.PlotSettings.ShowGrid;
            AppSession.CurvesGeneratorSessionManager.QueueRedraw();
        }
        /// <summary>
        /// Same flow as the grid checkbox, for the option to show axis origins.
        /// </summary>
        private void CbOptionShowAxesOriginsOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            CurveSettings.PlotSettings.ShowOrigins = ((CheckBox)sender).Checked;
            AppSession.Settings.ShowOrigins = CurveSettings.PlotSettings.ShowOrigins;
            AppSession.CurvesGeneratorSessionManager.QueueRedraw();
        }
        #endregion
    }
}
