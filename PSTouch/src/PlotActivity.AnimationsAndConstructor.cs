/*
 * Defines two frame-by-frame view animations, one that resizes a view's width and one that fades a
 * view out, along with the activity constructor that fills the tips list and helpers for the
 * curves side menu. The animations write to the target view's layout parameters or alpha on every
 * frame and request a layout. The helpers size the curves scroll area against the plot axis
 * offsets from the session's UI adapter, hide the menu's parts once a collapse animation ends, and
 * reset the curves container and any open point or peak menus.
 */
using Android.App;
using Android.Views;
using Android.Views.Animations;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Graphics;
using Android.Widget;
using CalnoRen.Analysis;
using CalnoRen.CalbeNia.Plot;
using CurveSettings = CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.Techniques;
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Text;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, CalnoRen.Core.Plot.IPlotActivity
	{
		/// <summary>
		/// Animates a view's layout width from its width at construction to a target width by
		/// rewriting LayoutParameters.Width on every frame.
		/// </summary>
		public class ResizeWidthAnimation : Animation
		{
		    int mWidth;
		    int mStartWidth;
		    View mView;
		
		    public ResizeWidthAnimation(View view, int width)
		    {
		        mView = view;
		        mWidth = width;
		        // The start width is read when the animation is constructed, not when it starts.
		        // If the layout width is a negative size constant (such as -2 for wrap content),
		        // interpolation begins from that value.
		        mStartWidth = view.LayoutParameters.Width;
		    }
		
		    protected override void ApplyTransformation(float interpolatedTime, Transformation t)
		    {
		        // Linear interpolation. For example, a start of 100, a target of 300 and an
		        // interpolatedTime of 0.5 give 100 + (int)(200 * 0.5) = 200.
		        int newWidth = mStartWidth + (int)((mWidth - mStartWidth) * interpolatedTime);
		        mView.LayoutParameters.Width = newWidth;
		        mView.RequestLayout();
		        // At interpolatedTime 1 the result equals mWidth exactly, so the animation is
		        // cleared on its final frame.
		        if (newWidth == mWidth)
		        {
		            mView.ClearAnimation();
		        }
		    }
		
		    public override bool WillChangeBounds()
		    {
		        return true;
		    }	
		}

		/// <summary>
		/// mAlpha is never assigned and keeps its default of 0, so the view fades from alpha 1 to 0
		/// and is then set to Gone.
		/// </summary>
		public class FadeOutAnimation : Animation
		{
		    float mAlpha;
		    View mView;
		    float mStartAlpha = 1;
		
		    public FadeOutAnimation(View view)
		    {
		        mView = view;
		    }
		
		    protected override void ApplyTransformation(float interpolatedTime, Transformation t)
		    {
		        float newAlpha = mStartAlpha + (mAlpha - mStartAlpha) * interpolatedTime;
		        mView.Alpha = newAlpha;
		        mView.RequestLayout();
		        // The exact comparison only succeeds on the final frame, where interpolatedTime is
		        // 1 and the result is exactly 0.
		        if (newAlpha == mAlpha)
		        {
		            mView.Visibility = ViewStates.Gone;
		        }
		    }
		
		    public override bool WillChangeBounds()
		    {
		        return true;
		    }	
		}


        /// <summary>
        /// Builds the numbered tip strings in display-number order and stores them in TipsList.
        /// </summary>
        public PlotActivity()
		{
			List<string> localTipsList = new List<string>();
			localTipsList.Add("1. You can create your own Android app just like PSTouch with the CalnoRen Mobile SDK. Communicate and control Electrosense/Emstat devices with just a few lines of code! E-mail us at info@vendor.example for more information.");
			localTipsList.Add("2. For information on how to get started with PStouch you can view the help section by selecting \"Help\" from the main menu.");
			localTipsList.Add("3. You can touch a peak label to edit a peak. Peaks can be moved or deleted.");
			localTipsList.Add("4. You can touch a curve to select a point on that curve. A curve point label will appear with information on the selected point.");
			localTipsList.Add("5. You can zoom in or out on the plot by 'squeezing' or 'stretching' the plot with two fingers");
			localTipsList.Add("6. Curve point labels and peak anchor markers (triangles) can be held down and dragged to a new location on a curve.");
			localTipsList.Add("7. If curves are present in the plot the curves menu on the right side of the screen can be expanded by touching it and dragging it to the left");
			localTipsList.Add("8. To make a single curve visible and all other curves invisible hold down the eye icon for the curve in the curves menu for a whole second.");
			localTipsList.Add("9. PStouch assumes that the mains frequency of your powergrid is 50 Hertz, this can be changed to 60 Hertz (for the USA or certain parts of Asia) in the settings menu.");
			localTipsList.Add("10. If the plot is rendering or moving slowly on your device then try lowering the plot buffer size in the settings menu.");
			localTipsList.Add("11. You can e-mail us at info@vendor.example with any questions, bug reports or feature requests. We appreciate your feedback!");
            localTipsList.Add("12. You can use other apps while performing a measurement with PStouch and return to PStouch when the measurement has finished.");
            localTipsList.Add("13. You can touch the colored square representing a curve on the right side of the screen to make that curve the selected curve. This will cause the curve to be drawn on top of all other curves, making the curve and its peak labels easier to see and select.");
            localTipsList.Add("14. We realy appreciate it if you leave a rating and/or a comment for PStouch in the Google Play store!");
            localTipsList.Add("15. You can switch between scientific and analytical mode by touching the PStouch icon in the top left of the screen or by selecting \"select  app mode\" in the options menu.");
            localTipsList.Add("16. Electrosense devices will automatically charge their battery when connected via USB, this may drain your tablet/phone battery quickly. You can disable battery charging via USB in the settings menu to prevent this.");
			this.TipsList = localTipsList;
		}

        private void ResizeCurveIconContainerAction()
		{
			this.ResizeCurveIconContainer();
		}

        private void TipsLabel_Touch(object sender, Android.Views.View.TouchEventArgs args)
		{
			// Toggling only on Up makes one tap flip the checkbox once, rather than also reacting
			// to Down or Move events.
			if (args.Event.Action == MotionEventActions.Up) {
				this.CbShowTips.Checked = !this.CbShowTips.Checked;
			}
		}

        private void ReloadPlotModesMenuAction()
		{
			this.ReloadPlotModesMenu();
		}

        /// <summary>
        /// Sets the inner curves container's height from the measured heights of the parent and
        /// outer layouts, so it only gives useful results after a measure pass.
        /// </summary>
        private void ApplyCurveIconContainerScrollViewSize()
		{
			ScrollView scrollView = base.FindViewById<ScrollView>(Resource.Id.svCurves);
			LinearLayout listContainer = base.FindViewById<LinearLayout>(Resource.Id.llCurvesOuterContainer);
			LinearLayout parentLayout = base.FindViewById<LinearLayout>(Resource.Id.llCurvesParentContainer);
			// When the menu is expanded and the outer container is taller than the bottom axis
			// offset, the inner container gets the parent's remaining height. For example, a
			// parent of 800 and a list of 300 give 500. Otherwise the bottom axis offset is
			// reserved.
			if (listContainer.MeasuredHeight > AppSession.CurvesGeneratorSessionManager.UIAdapter.BottomAxisOffsetInDIP && this.CurvesMenuExpanded)
			{
				this.CurvesInnerContainer.LayoutParameters.Height = parentLayout.MeasuredHeight - listContainer.MeasuredHeight;
			}
			else
			{
				this.CurvesInnerContainer.LayoutParameters.Height = parentLayout.MeasuredHeight - AppSession.CurvesGeneratorSessionManager.UIAdapter.BottomAxisOffsetInDIP;
			}
			// -2 is the wrap-content size constant, so the scroll view sizes to its content.
			scrollView.LayoutParameters.Height = -2;
			// The top padding equals the plot's top axis offset, so the curve icons start level
			// with the plot area.
			scrollView.SetPadding(scrollView.PaddingLeft, AppSession.CurvesGeneratorSessionManager.UIAdapter.TopAxisOffsetInDIP, scrollView.PaddingRight, scrollView.PaddingBottom);
		}

        private void CollapseCurvesAnimation_AnimationEnd(object sender, Animation.AnimationEndEventArgs e)
		{
			// The flag is rechecked so the button holder and background are hidden only if the
			// menu is still collapsed when the animation ends.
			if (!this.CurvesMenuExpanded)
			{
				this.CurveContainerBtnHolder.Visibility = ViewStates.Gone;
				this.CurvesOuterContainerBackground.Visibility = ViewStates.Gone;
				this.ResizeCurveIconContainerScrollView();
			}
		}

        /// <summary>
        /// Clears the curve icon and row collections, refreshes the peak menu, removes and hides
        /// every curves container, resizes the results column, and closes any open point or peak
        /// menu.
        /// </summary>
        private void ResetCurvesContainer()
        {
	        this.CurveIcons.Clear();
	        this.CurvesAndRows.Clear();
	        this.UpdatePeakMenu();
	        this.CurvesContainer.RemoveAllViews();
            this.CurvesContainer.Visibility = ViewStates.Gone;
            this.CurvesInnerContainer.Visibility = ViewStates.Gone;
            this.CurvesOuterContainer.Visibility = ViewStates.Gone;
            this.CurvesOuterContainerBackground.Visibility = ViewStates.Gone;
	        // Preferred width is four times the rounded-up size of the values text. For example, a
	        // text size of 13.2 gives 14 * 4 = 56.
	        int prefferedWidth = Convert.ToInt32(Math.Ceiling(AndroidResources.PlotFonts[CurveSettings.PlotFonts.ValuesText].TextSize)) * 4;
	        if (AppSession.CurvesGeneratorSessionManager.DrawSecondaryYAxis)
	        {
		        // The results column width is the right axis offset minus one scaled unit,
		        // rounded, minus the preferred width.
		        base.FindViewById<LinearLayout>(Resource.Id.llResultsContainersScrollView).LayoutParameters.Width = Convert.ToInt32(Math.Round(AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - 1 * AppSession.DPIScaleFactor)) - prefferedWidth;
	        }
	        else
	        {
		        base.FindViewById<LinearLayout>(Resource.Id.llResultsContainersScrollView).LayoutParameters.Width = Convert.ToInt32(Math.Round(AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - 1 * AppSession.DPIScaleFactor)) - prefferedWidth;
	        }
	        if (this.PointClickedMenuVisible)
	        {
		        this.HidePointClickedMenu();
	        }
	        if (this.PeakLabelClickedMenuVisible)
	        {
		        this.HidePeakClickedMenu();
	        }
	        if (this.PeakPointClickedMenuVisible)
	        {
		        // Peak-move mode is cleared before the peak point menu is hidden, so no move stays
		        // active after the reset.
		        this.MovingPeak = false;
		        this.HidePeakPointClickedMenu();
	        }
        }
	}
}
