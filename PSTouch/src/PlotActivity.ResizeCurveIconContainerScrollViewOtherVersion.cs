// Another version of PlotActivity's ResizeCurveIconContainerScrollView, with the usings its file had. It stays out
// of the build: it reads names that exist nowhere (OuterMarginGraphInPixel, IsLandscape ...); the one in PlotActivity.PeakMenu.cs is built.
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
using CalnoRen.Menu;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.App.Menu;
using CalnoRen.CalbeNia.Core;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.calnoren.pstouch
{
   public partial class PlotActivity
   {
      /// <summary>
      /// Sets the scroll view of curve rows to fit about four rows, but never taller than the
      /// screen space left over.
      /// </summary>
      public void ResizeCurveIconContainerScrollView()
      {
         // The height is measured and set on the UI thread, where view layout has to change.
         AppSession.MainActivity.RunOnUiThread(new Java.Lang.Runnable(() => {
            // The screen height, minus twice the outer margin, minus the three buttons' measured
            // heights, minus 20 px.
            int maxSize = Resources.DisplayMetrics.HeightPixels - 2 * AppSession.OuterMarginGraphInPixel - (OuterBtnReAssignCurve.MeasuredHeight + OuterBtnShowAllCurve.MeasuredHeight + OuterBtnHideCurve.MeasuredHeight) - 10 * 2;
            float proposedSize = 0;
            // The row height is divided by the dpi ratio on the long axis, then multiplied by
            // four, less one. For example, RowHeight 60, dpi 320 and default density 160 give 60 /
            // 2 * 4 - 1 = 119.
            if (IsLandscape)
               proposedSize = RowHeight / (Resources.DisplayMetrics.XDpi / DisplayMetrics.DensityDefault) * 4 - 1;
            else
               proposedSize = RowHeight / (Resources.DisplayMetrics.YDpi / DisplayMetrics.DensityDefault) * 4 - 1;
            // The smaller of the two sizes is rounded to whole pixels.
            var requiredSize = Convert.ToInt32(Math.Min(proposedSize, maxSize));
            ViewGroup.LayoutParams lp = CurvesContainerScrollView.LayoutParameters;
            lp.Height = requiredSize;
            // Assigning the params back makes the view lay itself out again with the new height.
            CurvesContainerScrollView.LayoutParameters = lp;
         }));
      }
   }
}
