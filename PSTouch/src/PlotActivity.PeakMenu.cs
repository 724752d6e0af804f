/*
 * Runs the plot screen's peaks menu and curve list panel. A round toggle button either closes
 * whichever overlay menu is open or fades in the peak menu. The peak buttons queue peak detection
 * or peak clearing on the plot thread, then refresh the menu on the UI thread. Other buttons
 * re-assign, show or hide all curves, and CurveContainerAddRow builds one row per curve in the
 * curve container. ShowPeakMenu and HidePeakMenu share the PeakMenuVisible flag with the fade
 * animations' end handlers, which check it so an animation ending late does not undo a reversed
 * toggle.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CalnoRen;
using CalnoRen.Core.Plot;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.calnoren.pstouch
{
   public partial class PlotActivity : Android.App.Activity, IPlotActivity
   {
      /// <summary>
      /// On Down, the button is highlighted only when no overlay menu is open. On Up, the highlight
      /// is cleared and the tap either closes open menus or opens the peak menu. PeakMenuVisible is
      /// part of the check, so tapping while the peak menu shows closes it, which makes this button
      /// a toggle.
      /// </summary>
      private void BtnPeaksOnTouch(object sender, View.TouchEventArgs touchEventArgs)
      {
         if ((touchEventArgs.Event.Action == MotionEventActions.Down) && (!EISPlotModesMenuVisible && !PlotSettingsMenuVisible && !PeakMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible))
         {
            // Padding is read before the background is replaced and written back after it, because
            // giving a view a drawable background can reset its padding to the drawable's own.
            var paddingTop = ((LinearLayout)sender).PaddingTop;
            var paddingRight = ((LinearLayout)sender).PaddingRight;
            var paddingBottom = ((LinearLayout)sender).PaddingBottom;
            var paddingLeft = ((LinearLayout)sender).PaddingLeft;
            ((LinearLayout)sender).SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.Circle));
            ((LinearLayout)sender).SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
         }

         // Up is handled whatever the menu state, so the background returns to transparent even
         // when Down did not highlight it.
         if (touchEventArgs.Event.Action == MotionEventActions.Up)
         {
            ((LinearLayout)sender).SetBackgroundColor(Color.Argb(0, 0, 0, 0));

            // When any overlay is open, this tap only closes menus; opening the peak menu takes a
            // second tap once everything is closed.
            if (EISPlotModesMenuVisible || PlotSettingsMenuVisible || PeakMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible)
            {
               if (EISPlotModesMenuVisible)
                  HidePlotModesMenu();
               if (PlotSettingsMenuVisible)
                  HidePlotSettingsMenu();
               if (PeakMenuVisible)
                  HidePeakMenu();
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
               // During a measurement the menu stays closed and a short toast explains why.
               if (!AppSession.IsMeasurementActive)
                  ShowPeakMenu();
               else
                  Toast.MakeText(this, "The peaks menu is not available during measurements.", ToastLength.Short).Show();
            }
         }
      }

      /// <summary>
      /// Work is posted through MainActivity's UI thread, so callers on other threads can use this
      /// method.
      /// </summary>
      public void ShowPeakMenu()
      {
         AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
         {
            //Clear current menu animation  
            PeakMenu.ClearAnimation();

            // The flag is set before the fade starts, so any fade-out end handler that runs
            // afterwards sees true and leaves the menu visible.
            PeakMenuVisible = true;

            //Animate menu in
            AlphaAnimation menuFadeIn = new AlphaAnimation(0.0f, 1.0f);
            menuFadeIn.Duration = 200;
            // FillAfter holds the end alpha once the animation stops; PeakMenuFadeInOnAnimationEnd
            // then clears the animation.
            menuFadeIn.FillAfter = true;
            menuFadeIn.AnimationEnd += PeakMenuFadeInOnAnimationEnd;
            PeakMenu.Visibility = ViewStates.Visible;

            // Labels and menu content are refreshed before the fade so the menu never appears with
            // stale content.
            UpdateUIPeakMenu();
            UpdatePeakMenu();

            // View alpha is reset to 1, because the animation's alpha is applied on top of it; the
            // fade then ends fully opaque.
            PeakMenu.Alpha = 1;
            PeakMenu.StartAnimation(menuFadeIn);
         }));
      }

      /// <summary>
      /// Fills in fixed English labels for the title and every peak button.
      /// </summary>
      private void UpdateUIPeakMenu() 
      {
         TxtPeakMenuTitle.Text = "Peaks";
         BtnDetectPeaks.Text = "Detect peaks";
         BtnRemovePeaks.Text = "Remove peaks";
         BtnEditPeakLeft.Text = "Edit peak left";
         BtnEditPeakRight.Text = "Edit peak right";
         BtnRemovePeak.Text = "Remove peak";
         BtnDrawPeakBaseLine.Text = "Draw peak baseline";

         var tvPeakMenuInstructions = FindViewById<TextView>(Resource.Id.TxtReAssignButtonTitle);
         // The instruction text is a resource format string whose placeholder is filled with
         // "peak".
         tvPeakMenuInstructions.Text = string.Format(Resources.GetString(Resource.String.instr_select_curve_or_peak_in_graph), "peak");
      }

      /// <summary>
      /// Clears the filled fade-in only while the menu is still meant to be shown. If HidePeakMenu
      /// ran during the fade-in, the flag is false and its fade-out is left running.
      /// </summary>
      private void PeakMenuFadeInOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
      {
         if (PeakMenuVisible)
         {
            PeakMenu.ClearAnimation();
         }
      }

      public void HidePeakMenu()
      {
         AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
         {
            //Clear current menu animation  
            PeakMenu.ClearAnimation();

            // The flag is cleared before the fade-out starts, so a pending fade-in end handler
            // skips its clear and PeakMenuFadeOutOnAnimationEnd may hide the view.
            PeakMenuVisible = false;

            //Animate menu out
            AlphaAnimation menuFadeOut = new AlphaAnimation(1.0f, 0.0f);
            menuFadeOut.Duration = 200;
            menuFadeOut.FillAfter = true;
            menuFadeOut.AnimationEnd += PeakMenuFadeOutOnAnimationEnd;
            PeakMenu.StartAnimation(menuFadeOut);
         }));
      }

      /// <summary>
      /// Hides the menu only if ShowPeakMenu has not run since the fade-out began. Gone also takes
      /// the menu out of layout and touch handling.
      /// </summary>
      void PeakMenuFadeOutOnAnimationEnd(object sender, Animation.AnimationEndEventArgs animationEndEventArgs)
      {
         if (!PeakMenuVisible)
         {
            PeakMenu.Visibility = ViewStates.Gone;
            // The filled zero alpha is cleared only after the view is Gone, so the menu never
            // flashes back to full opacity.
            PeakMenu.ClearAnimation();
         }
      }

      /// <summary>
      /// Down and Up swap the pressed and normal rounded backgrounds; only Up starts work.
      /// </summary>
      private void BtnDetectPeaksOnTouch(object sender, View.TouchEventArgs touchEventArgs)
      {
         if (touchEventArgs.Event.Action == MotionEventActions.Down)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonDown);
         }

         if (touchEventArgs.Event.Action == MotionEventActions.Up)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonUp);

            // The tap time is captured so a job that waits in the plot-thread queue too long is
            // dropped. For example, if the queue is busy for 1.5 s, the job returns without
            // detecting peaks or updating the menu.
            var requestTime = DateTime.Now;
            AppSession.RunOnPlotThread("DetectPeaks", () =>
            {
               if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                  return;
               DetectPeaks();
               // After detection, the menu refresh is sent back to this activity's UI thread.
               this.RunOnUiThread(() =>
               {
                  UpdatePeakMenu();
               });
            }, enumThreadType.Calculation, true);
         }
      }

      /// <summary>
      /// Same pattern as BtnDetectPeaksOnTouch, including the 1000 ms staleness check, but clears
      /// peaks instead of detecting them.
      /// </summary>
      private void BtnRemovePeaksOnTouch(object sender, View.TouchEventArgs touchEventArgs)
      {
         if (touchEventArgs.Event.Action == MotionEventActions.Down)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonDown);
         }

         if (touchEventArgs.Event.Action == MotionEventActions.Up)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonUp);

            var requestTime = DateTime.Now;
            AppSession.RunOnPlotThread("RemovePeaks", () =>
            {
               if ((DateTime.Now - requestTime).TotalMilliseconds > 1000)
                  return;
               // Peaks are cleared on each entry in CurvesAndSettings. One redraw is queued after
               // the loop, not one per curve. With an empty list nothing is cleared, but the
               // redraw and menu refresh still run.
               for (int i = 0; i < AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count; i++)
               {
                  AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].ClearPeaks();
               }
               AppSession.CurvesGeneratorSessionManager.QueueRedraw();
               this.RunOnUiThread(() =>
               {
                  UpdatePeakMenu();
               });
            }, enumThreadType.Calculation, true);
         }
      }

      /// <summary>
      /// The Down check leaves out the plot modes and peak menus, unlike BtnPeaksOnTouch. Up does
      /// nothing at all, not even restore the background, unless CurvesMenuExpanded is true.
      /// </summary>
      private void ReAssignOnTouch(object sender, View.TouchEventArgs touchEventArgs)
      {
         if (touchEventArgs.Event.Action == MotionEventActions.Down && (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible))
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonDown);
         }

         if (touchEventArgs.Event.Action == MotionEventActions.Up && CurvesMenuExpanded)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonUp);

            // If one of the listed menus is open, this tap is spent closing menus rather than
            // re-assigning.
            if (PlotSettingsMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible)
            {
               if (PlotSettingsMenuVisible)
                  HidePlotSettingsMenu();
               if (AppSession.MainActivity.StartSettingsMenuVisible)
                  AppSession.MainActivity.HideStartSettingsMenu();
               if (AppSession.MainActivity.SelectModeMenuVisible)
                  AppSession.MainActivity.HideSelectModeMenu();
               if (TipsMenuVisible)
                  HideTipsMenu();
            }
            else
            {
               if (!AppSession.IsMeasurementActive)
               {
                  // Only analytical mode starts a re-assign; in other modes this branch has no
                  // effect.
                  if (AppSession.AppMode == enumAppMode.Analytical)
                  {
                     //show select mode menu for analytical
                     if (!AppSession.MainActivity.StartSettingsForAnalysisMenuVisible)
                     {
                        // ReAssigningCurve is set before the analysis start settings menu opens,
                        // so the flag is already true when that menu appears.
                        AppSession.ReAssigningCurve = true;
                        AppSession.MainActivity.ShowStartSettingsForAnalysisMenu();
                     }
                  }
               }
               else
               {
                  if (AppSession.IsMeasurementActive)
                     Toast.MakeText(this, "Cannot re-assign curves during a measurement.", ToastLength.Short).Show();
               }
            }
         }
      }

      /// <summary>
      /// Same gating as ReAssignOnTouch. The show-all job is queued as a View job and has no
      /// staleness check, unlike the peak buttons.
      /// </summary>
      private void ShowAllOnTouch(object sender, View.TouchEventArgs touchEventArgs)
      {
         if (touchEventArgs.Event.Action == MotionEventActions.Down && (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible))
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonDown);
         }

         if (touchEventArgs.Event.Action == MotionEventActions.Up && CurvesMenuExpanded)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonUp);

            if (PlotSettingsMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible)
            {
               if (PlotSettingsMenuVisible)
                  HidePlotSettingsMenu();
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
               AppSession.RunOnPlotThread("ShowAllCurves", () => {
                  AppSession.CurvesGeneratorSessionManager.ShowAllCurvesAndPeaks();
               }, enumThreadType.View, true);
            }
         }
      }

      /// <summary>
      /// Mirror of ShowAllOnTouch, except the job hides curves and peaks and is queued as a
      /// Visibility job.
      /// </summary>
      private void HideAllOnTouch(object sender, View.TouchEventArgs touchEventArgs)
      {
         if (touchEventArgs.Event.Action == MotionEventActions.Down && (!PlotSettingsMenuVisible && !AppSession.MainActivity.StartSettingsMenuVisible && !AppSession.MainActivity.StartSettingsForAnalysisMenuVisible && !AppSession.MainActivity.SelectModeMenuVisible && !TipsMenuVisible))
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonDown);
         }

         if (touchEventArgs.Event.Action == MotionEventActions.Up && CurvesMenuExpanded)
         {
            ((Button)sender).SetBackgroundResource(Resource.Drawable.RoundedButtonUp);

            if (PlotSettingsMenuVisible || AppSession.MainActivity.StartSettingsMenuVisible || AppSession.MainActivity.StartSettingsForAnalysisMenuVisible || AppSession.MainActivity.SelectModeMenuVisible || TipsMenuVisible)
            {
               if (PlotSettingsMenuVisible)
                  HidePlotSettingsMenu();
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
               AppSession.RunOnPlotThread("HideAllCurves", () =>
               {
                  AppSession.CurvesGeneratorSessionManager.HideAllCurvesAndPeaks();
               }, enumThreadType.Visibility, true);
            }
         }
      }

      /// <summary>
      /// Matches the container background's height to the title layout's measured height.
      /// MeasuredHeight is 0 until that layout has been measured, so this needs a completed layout
      /// pass.
      /// </summary>
      public void ResizeCurveIconContainer()
      {
         var titleLayout = FindViewById<LinearLayout>(Resource.Id.LLCurvesContainerTitle);
         CurvesOuterContainerBackground.LayoutParameters.Height = titleLayout.MeasuredHeight;
         ResizeCurveIconContainerScrollView();
      }

      public void ResizeCurveIconContainerScrollView()
      {
         AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() => {
            // The list height is set from the plot's axis offsets and the menu state
            // (ApplyCurveIconContainerScrollViewSize, PlotActivity.AnimationsAndConstructor.cs).
            ApplyCurveIconContainerScrollViewSize();
         }));
      }

      private void CurveContainerAddRow(CurveWithSettings curve) 
      {
         AppSession.MainActivity.RunOnUiThread(() => { //has to be run on the UI thread, since we're creating UI objects

            //Create the row
            var curveRow = new LinearLayout(this);
            // Half the icon margin goes above and below each row, so icons in neighbouring rows
            // end up one full margin apart. For example, a margin of 8 gives 4 + 4 = 8.
            curveRow.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
            curveRow.SetBackgroundColor(Resources.GetColor(Resource.Color.CurvesCornerBorder));
            // Every row is as wide as the expanded container; its child widths below are computed
            // to fit inside it.
            LinearLayout.LayoutParams curveRowLayoutParams = new LinearLayout.LayoutParams(CurvesContainerExpandedWidth, ViewGroup.LayoutParams.WrapContent);
            curveRowLayoutParams.LeftMargin = 1; //this is a small fix, because the borders around the curve container may disappear 
            

            //Add the curve
            var curveColor = new LinearLayout(this);
            curveColor.Orientation = Orientation.Vertical;
            // The swatch colour comes from the palette indexed by the curve's colour number.
            curveColor.SetBackgroundColor(AndroidResources.CurveColors[curve.CurveColor]);
            LinearLayout.LayoutParams curveColorLayoutParams = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
            curveColorLayoutParams.LeftMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
            curveColorLayoutParams.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
            curveRow.AddView(curveColor, curveColorLayoutParams);


            //Eye icon
            var curveEyeIcon = new LinearLayout(this);
            curveEyeIcon.Orientation = Orientation.Vertical;
            curveEyeIcon.SetGravity(GravityFlags.Center);
            //1px grey border                

            GradientDrawable border = new GradientDrawable();
            // A fully transparent fill means only the 1-pixel stroke is drawn.
            border.SetColor((int)Color.Argb(0, 0, 0, 0));
            border.SetCornerRadius(0);
            // Each hex pair is parsed base 16, giving alpha 255 with red, green and blue all 170,
            // which is an opaque grey.
            border.SetStroke(1, Android.Graphics.Color.Argb(Convert.ToInt32("FF", 16), Convert.ToInt32("AA", 16), Convert.ToInt32("AA", 16), Convert.ToInt32("AA", 16))); 

            curveEyeIcon.SetBackgroundDrawable(border);

            //Center frame on row
            LinearLayout.LayoutParams curveEyeIconLayoutParams = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
            curveEyeIconLayoutParams.LeftMargin = 0;
            curveEyeIconLayoutParams.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
            curveEyeIconLayoutParams.Gravity = GravityFlags.Center;

            var eyeImg = new ImageView(this);
            eyeImg.SetImageResource(Resource.Drawable.Eye);
            //tint the eye for impedance methods
            if (AppSession.MethodForEditor is ImpedimetricMethod)
            {
               // LightingColorFilter multiplies each pixel by light grey and then adds green,
               // tinting the eye green. This check uses MethodForEditor, while the title logic
               // below checks CurvesGeneratorSessionManager.Method.
               Android.Graphics.ColorFilter filter = new Android.Graphics.LightingColorFilter(Android.Graphics.Color.LightGray, Android.Graphics.Color.Green); 
               eyeImg.SetColorFilter(filter);
            }
            curveEyeIcon.AddView(eyeImg);

            curveRow.AddView(curveEyeIcon, curveEyeIconLayoutParams);


            //Create the title text
            var curveTextHolder = new LinearLayout(this);
            curveTextHolder.Orientation = Orientation.Vertical;
            curveTextHolder.SetGravity(GravityFlags.CenterVertical);

            // The title width is the row width minus the 1-pixel left margin, three icon widths
            // and four margins. The margins are the swatch's left and right, the eye's right and
            // the remove icon's right. For example, 300 − 1 − 3×40 − 4×8 = 147.
            LinearLayout.LayoutParams curveTextLayoutParams = new LinearLayout.LayoutParams(CurvesContainerExpandedWidth - 1 - AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP - AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP * 2 - AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP - AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP - AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP - AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP, ViewGroup.LayoutParams.WrapContent);

            var curveSubText = new TextView(this);
            // A curve with no direct measurement is looked up in the EIS data instead, to find the
            // title of the measurement it came from.
            var measurement = AppSession.SessionManager.GetMeasurementForCurve(curve.InputCurve);
            var measurementTitle = "";
            var isPartOfSubScans = false;
            if (measurement != null)
            {
               measurementTitle = measurement.Title;
            }
            else
            {
               // Each entry's curves are generated under the current EIS plot mode and compared
               // with the input curve using ==. Entries with sub-scans are searched scan by scan,
               // and a match there also marks the curve as a sub-scan curve.
               foreach (var kpv in AppSession.SessionManager.EISDataCollection)
               {
                  if (kpv.Key.HasSubScans)
                  {
                     foreach (var subScan in kpv.Key.GetSubScans())
                     {
                        if (subScan.GenerateCurves(AppSession.CurvesGeneratorSessionManager.EISPlotMode).Any(c => c == curve.InputCurve))
                        {
                           isPartOfSubScans = true;
                           measurementTitle = kpv.Key.Title;
                           break;
                        }
                     }

                     // The inner break only leaves the sub-scan loop, and this check ends the
                     // outer one. A match whose Title is empty would not stop the search.
                     if (measurementTitle != "")
                        break;
                  }
                  else
                  {
                     if (kpv.Key.GenerateCurves(AppSession.CurvesGeneratorSessionManager.EISPlotMode).Any(c => c == curve.InputCurve))
                     {
                        measurementTitle = kpv.Key.Title;
                        break;
                     }
                  }
               }
            }

            // The subtitle line is added only when a measurement title was found; otherwise the
            // row shows just the curve title.
            if (!string.IsNullOrEmpty(measurementTitle))
            {
               curveSubText.Text = measurementTitle;
               curveSubText.SetSingleLine(true);
               curveTextHolder.AddView(curveSubText);
            }


            var curveText = new TextView(this);
            curveText.Text = curve.Title;
            //add axes labels to title if impedance
            if (AppSession.CurvesGeneratorSessionManager.Method is ImpedimetricMethod)
            {
               // For impedance methods the title becomes the axis labels. Only sub-scan curves
               // keep their own title in front: "Scan 2" becomes "Scan 2 (Y vs X)", while any
               // other curve shows just "(Y vs X)".
               var titleAdd = "(" + curve.YAxis.GetImpAxisLabel() + " vs " +
                    curve.XAxis.GetImpAxisLabel() + ")";
               curveText.Text = (isPartOfSubScans) ? curveText.Text + " " + titleAdd : titleAdd;
            }
            curveText.SetSingleLine(true);
            curveTextHolder.AddView(curveText);

            curveRow.AddView(curveTextHolder, curveTextLayoutParams);


            //Curve remove
            var curveRemove = new LinearLayout(this);
            curveRemove.SetGravity(GravityFlags.Right | GravityFlags.CenterVertical);
            LinearLayout.LayoutParams curveRemoveLayoutParams = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
            curveRemoveLayoutParams.LeftMargin = 0;
            curveRemoveLayoutParams.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
            curveRemoveLayoutParams.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
            var removeImg = new ImageView(this);
            removeImg.SetImageResource(Resource.Drawable.Remove);
            curveRemove.AddView(removeImg);
            curveRow.AddView(curveRemove, curveRemoveLayoutParams);


            //Add curveRow to curve container
            CurvesContainer.Visibility = ViewStates.Visible;
            // The container is made visible on every add, so the first row added also reveals it.
            CurvesContainer.AddView(curveRow, curveRowLayoutParams);
            curveRow.ClearAnimation();


            // The row and its title TextView are stored under the curve, so the title view can be
            // reached later without searching the row's children.
            CurvesAndRows.Add(curve, new Tuple<LinearLayout, TextView>(curveRow, curveText));


            // The swatch and the title holder share one handler, so tapping either acts on the
            // curve the same way; the eye and remove icons have their own handlers.
            curveColor.Touch += CurveIconOnTouch;

            curveEyeIcon.Touch += CurveEyeIconOnTouch;

            curveTextHolder.Touch += CurveIconOnTouch;

            curveRemove.Touch += RemoveCurveIconOnTouch;


            // This one-second fade has no FillAfter, so once it ends the row simply returns to its
            // normal, unchanged alpha.
            AlphaAnimation menuFadeIn = new AlphaAnimation(0.0f, 1.0f);
            menuFadeIn.Duration = 1000;
            curveRow.StartAnimation(menuFadeIn);

            // Posting the scroll defers it until the new row has been laid out, so FullScroll
            // reaches the real bottom, which includes this row.
            CurvesContainerScrollView.Post(new Java.Lang.Runnable(() => {
               CurvesContainerScrollView.FullScroll(FocusSearchDirection.Down);
            }));
            // CurveIcons is a second map from the curve to its row, filled last, after the touch
            // handlers are attached.
            CurveIcons.Add(curve, curveRow);
         });

      }
   }
}
