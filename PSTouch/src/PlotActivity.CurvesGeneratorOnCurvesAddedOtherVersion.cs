// Another version of PlotActivity's CurvesGeneratorOnCurvesAdded, with the usings its file had. It stays out of the
// build: it reads names that exist nowhere (GeniusData, CreateCurveIconsRightAxisMenu ...); the one in PlotActivity.CurvesGeneratorEvents.cs is built.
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
using CalnoRen.Scripting.Scripts;
using CalnoRen.Scripting.Scripts.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity
    {
        private void CurvesGeneratorOnCurvesAdded(List<CurveWithSettings> curves)
        {
            // Set before the UI thread work is queued, because the padding must be known before
            // the axes are drawn.
            AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisHasCurveIcons = true; // adds a 35 px padding on the screen, need to do this before draw the axis, e.g. generate plot(settings)
            AppSession.MainActivity.RunOnUiThread(() => // those on the UI thread
            {
                ViewGroup.LayoutParams lpCurveSettings = this.FindViewById<LinearLayout>(Resource.Id.CurveSettingsLinearLayout).LayoutParams;
                lpCurveSettings.Height = lpCurveSettings.Height;

                // draw a new row on the UI containing curve name and curve visble yes/no per selected curve
                foreach (CurveWithSettings c in curves)
                {
                    // create a horizontal linear layout, add curve name and add to 'LayoutSelectedCurvesInfo'
                    LinearLayout rowLayout = new LinearLayout(this);
                    rowLayout.Orientation = Orientation.Horizontal;

                    // define width and height with parameters
                    // these widths and heights work both in landscape and portrait...
                    rowLayout.LayoutParameters = new LinearLayout.LayoutParams(100, (int)Math.Round(60 * AppSession.DPIScaleFactor));
                    ((LinearLayout.LayoutParams)rowLayout.LayoutParameters).Weight = 1;

                    // The tag is read from the last entry of CurvesAndSettings, not from c, so
                    // with several curves in one call every row is named from the same last curve.
                    var geniusData = AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count - 1].Tag as GeniusData;

                    // show scan 1/2/3/4 of curve instead of the name for geniusdata
                    string curveName = geniusData != null && geniusData.SmoothingMethod.HasValue
                        ? geniusData.SmoothingMethod.ToString() + (geniusData.ScanIndex >= 0 ? " scan " + (geniusData.ScanIndex + 1) : "")
                        : c.MethodSettings.MethodName;
                    int curveNameKey = c.CurveColor;

                    TextView curveNameTextView = new TextView(this)
                    {
                        Text = curveName,
                        Gravity = GravityFlags.CenterVertical
                    };

                    curveNameTextView.SetBackgroundColor(new Android.Graphics.Color((int)Color.White));
                    curveNameTextView.LayoutParameters = new ViewGroup.LayoutParams((int)Math.Round(100 * AppSession.DPIScaleFactor), (int)Math.Round(60 * AppSession.DPIScaleFactor));
                    rowLayout.AddView(curveNameTextView);

                    // CurvesAndRows and CurveIcons are keyed by the same curve and must be added
                    // and removed together; the removal and visibility handlers look rows up in
                    // them.
                    CurvesAndRows.Add(c, new Tuple<LinearLayout, TextView>(rowLayout, curveNameTextView));

                    // feather icon buttons for show/hide and settings
                    LinearLayout showSettingsOpacityLL = CreateCurveIconsRightAxisMenu(curveNameKey);

                    // The using block disposes only the managed wrapper of the colour square; the
                    // view itself stays in the layout.
                    using (ImageView colorSquareImageView = (ImageView)((ViewGroup)showSettingsOpacityLL).GetChildAt(0))
                    {
                        // do not set style to curve color, because it is in this activity, not in curve settings activity
                        if (c.IsInPlot)
                        {
                            colorSquareImageView.SetBackgroundColor(AndroidResources.CurveColors[c.CurveColor]);
                            // Inside this branch IsInPlot is always true, so the filter is always
                            // green here.
                            colorSquareImageView.SetColorFilter((int)(c.IsInPlot ? Color.Green : Color.LightGray));
                        }
                        else
                        {
                            colorSquareImageView.SetBackgroundColor(Color.LightGray);
                            colorSquareImageView.ClearColorFilter();
                        }
                    }

                    CurveIcons.Add(c, showSettingsOpacityLL);

                    rowLayout.AddView(showSettingsOpacityLL);

                    // for animation to show and collapse opacity etc
                    rowLayout.SetMinimumWidth(curveNameTextView.LayoutParameters.Width * 2 + ((ViewGroup)showSettingsOpacityLL).GetChildAt(0).LayoutParameters.Width * 4);

                    CurvesContainer.AddView(rowLayout);
                }

                // Called after all rows are added so the container expands once for the whole
                // batch.
                ExpandCurvesContainer(0);
                UpdatePeakMenu();
            });
        }
    }
}
