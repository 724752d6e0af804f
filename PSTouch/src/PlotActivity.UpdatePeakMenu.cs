/*
 * Rebuilds the peak side menu of the plot screen from the session's curves. It first gathers every
 * non-null peak of each visible, plotted curve and gives each peak a running number within its
 * curve. It then sets four column headers to the plot's units. The same list is re-sorted in place
 * and drawn into five two-column tables: position, height, area, a second area table and width.
 * Each row pairs a colored curve swatch and peak number with the formatted value. Finally it
 * measures the menu and caps its scroll area so the menu fits inside the method content pane,
 * returning the menu to Gone if it started that way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.Content;
using Android.Widget;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Core.Plot;
using CalnoRen.Data;
using CalnoRen.CalbeNia.Plot;
using Android.Content.PM;
using Android.Provider;
using Android.App;
using Android.Runtime;
using Android.OS;
using CalnoRen.CalbeNia;
using Android.Graphics;
using Android.Views;
using AndroidX.Fragment.App;
using CalnoRen.CalbeNia.Plot.UIAdapters;

namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, IPlotActivity
    {
        /// <summary>
        /// Looks up and changes views of this activity, so it must run on the UI thread. Every id
        /// it looks up must exist in the current content view; otherwise FindViewById yields null
        /// and the method throws. Each table is emptied before rows are added, so calling it again
        /// does not stack rows.
        /// </summary>
        public void UpdatePeakMenu()
        {
            // Each entry holds the owning curve (for its color), the peak itself and the peak's
            // 1-based number within that curve. The number travels with the peak, so the same peak
            // shows the same number in every table whatever the sort order.
            List<Tuple<CurveWithSettings, Peak, int>> peakCurves = new List<Tuple<CurveWithSettings, Peak, int>>();

            // An InvalidOperationException while walking the curves or their peaks is swallowed.
            // The menu is then built from whatever peaks were gathered before the exception, so
            // the list can be partial.
            try
            {
                // A curve contributes only if it has a peak collection, is marked visible and is
                // in the plot. Hidden curves get no rows even if they have peaks.
                foreach (var curveWithSettings in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
                    if (curveWithSettings.Peaks != null && curveWithSettings.Visible && curveWithSettings.IsInPlot)
                    {
                        // Numbering restarts for every curve, so two curves can both show a peak
                        // 1; the color swatch is what tells their rows apart.
                        int index = 0;

                        foreach (var peak in curveWithSettings.Peaks)
                            if (peak != null)
                            {
                                // The counter goes up before the add and only for non-null peaks,
                                // so numbers start at 1 and have no gaps: peaks [A, null, B]
                                // become 1 and 2.
                                index++;
                                peakCurves.Add(new Tuple<CurveWithSettings, Peak, int>(curveWithSettings, peak, index));
                            }
                    }
            }
            catch (InvalidOperationException)
            {

            }

            // When at least one peak is listed, the four headers carry the plot method's axis
            // units. With no peaks they fall back to fixed volt and microampere labels.
            TextView potential = FindViewById<TextView>(Resource.Id.tvMethodNameMenuPeakPotentialVal);

            if (peakCurves.Any())
            {
                // The label reads Time when the editor's method is a TimeMethod and Potential
                // otherwise. The unit itself comes from PlotMethod, so the word and the unit are
                // read from two different session objects.
                potential.Text = AppSession.MethodForEditor is TimeMethod ? "Time/" + AppSession.PlotMethod.DefaultXUnit : "Potential/" + AppSession.PlotMethod.DefaultXUnit;
            }
            else
            {
                potential.Text = "Potential/V";
            }

            TextView height = FindViewById<TextView>(Resource.Id.tvMethodNameMenuPeakHeight);

            if (peakCurves.Any())
            {
                height.Text = "Height/" + AppSession.PlotMethod.DefaultYUnit;
            }
            else
            {
                height.Text = "Height/µA";
            }

            TextView area = FindViewById<TextView>(Resource.Id.tvMethodNameMenuPeakArea);

            if (peakCurves.Any())
            {
                // The area unit is the y unit followed directly by the x unit, with no separator.
                // With µA and V this gives Area/µAV, the same text as the empty-list fallback.
                area.Text = "Area/" + AppSession.PlotMethod.DefaultYUnit + AppSession.PlotMethod.DefaultXUnit;
            }
            else
            {
                area.Text = "Area/µAV";
            }

            TextView width = FindViewById<TextView>(Resource.Id.tvMethodNameMenuPeakWidth);

            if (peakCurves.Any())
            {
                width.Text = "Width/" + AppSession.PlotMethod.DefaultXUnit;
            }
            else
            {
                width.Text = "Width/V";
            }

            // Position table. The left column holds swatch plus peak number and the right column
            // holds the value. These are two separate vertical layouts, and their rows line up
            // only because each row in both columns gets the same height and padding.
            LinearLayout potPeaksLayout = FindViewById<LinearLayout>(Resource.Id.llPeakPotPeaksFound);
            LinearLayout potValuesLayout = FindViewById<LinearLayout>(Resource.Id.llPeakPotPeakValues);

            // Clearing both columns first keeps repeated calls from adding duplicate rows.
            potPeaksLayout.RemoveAllViews();
            potValuesLayout.RemoveAllViews();

            // Sorting by PeakX, largest first, puts the rightmost peak at the top.
            // OrderByDescending is stable, and .NET orders NaN below every number, so peaks with
            // no position sink to the bottom. The sorted list replaces peakCurves, and each later
            // table sorts this already reordered list.
            peakCurves = peakCurves.OrderByDescending(a => a.Item2.PeakX).ToList();

            foreach (var peakcurve in peakCurves)
            {
                // The row container's height is icon size plus one margin, split as half a margin
                // of padding above and below. With an icon of 20 and a margin of 8, the row is 28
                // tall with 4 of padding on each side. Integer division drops the remainder for an
                // odd margin.
                LinearLayout curveLayout = new LinearLayout(this);
                curveLayout.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                // The row fills the column's width, so the left and right columns stay aligned row
                // by row as long as both use this same height.
                LinearLayout.LayoutParams curveLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);

                LinearLayout curveColor = new LinearLayout(this);
                curveColor.Orientation = Orientation.Vertical;

                // Square swatch filled with the curve's color, looked up by the curve's color
                // index in the shared color table. It gets a margin on both sides, which spaces it
                // from the column edge and from the number.
                curveColor.SetBackgroundColor(AndroidResources.CurveColors[peakcurve.Item1.CurveColor]);
                LinearLayout.LayoutParams curveColorParms = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
                curveColorParms.LeftMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveColorParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                // The swatch is added before the number, so in this horizontal row it sits at the
                // left.
                curveLayout.AddView(curveColor, curveColorParms);

                LinearLayout peakNumberLayout = new LinearLayout(this);
                peakNumberLayout.Orientation = Orientation.Horizontal;
                peakNumberLayout.SetGravity(GravityFlags.CenterVertical);
                // The number container wraps its width but matches the row's height, so its
                // vertical centering places the number level with the swatch.
                LinearLayout.LayoutParams peakNumberLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                peakNumberLayoutParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;

                TextView peaknumber = new TextView(this);
                // Shows the per-curve number, not the row position, so after sorting the numbers
                // can appear out of order.
                peaknumber.Text = peakcurve.Item3.ToString();
                peakNumberLayout.AddView(peaknumber);

                curveLayout.AddView(peakNumberLayout, peakNumberLayoutParms);

                potPeaksLayout.AddView(curveLayout, curveLayoutParms);

                // The value row copies the left row's padding and height, which keeps the value
                // level with its swatch.
                LinearLayout potValuesLayout2 = new LinearLayout(this);
                potValuesLayout2.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams potValuesLayout2Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);
                LinearLayout curveValuesLayout1 = new LinearLayout(this);
                curveValuesLayout1.Orientation = Orientation.Horizontal;
                curveValuesLayout1.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams curveValuesLayout1Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

                TextView val = new TextView(this);

                // A NaN value is shown as Unavailable rather than the text NaN.
                if (!double.IsNaN(peakcurve.Item2.PeakX))
                {
                    // Fixed-point with three decimals, e.g. 0.45678 becomes 0.457. The decimal
                    // separator follows the current culture.
                    val.Text = peakcurve.Item2.PeakX.ToString("f3");
                }
                else
                {
                    val.Text = "Unavailable";
                }
                curveValuesLayout1.AddView(val);

                potValuesLayout2.AddView(curveValuesLayout1, curveValuesLayout1Parms);
                potValuesLayout.AddView(potValuesLayout2, potValuesLayout2Parms);
            }

            // Height table, built the same way as the position table.
            LinearLayout pHeightPeaksLayout = FindViewById<LinearLayout>(Resource.Id.llPeakpHeightPeaksFound);
            LinearLayout pheightValuesLayout = FindViewById<LinearLayout>(Resource.Id.llPeakpHeightPeakValues);

            pHeightPeaksLayout.RemoveAllViews();
            pheightValuesLayout.RemoveAllViews();

            // Rows are ordered by PeakY, largest first, while the text shown in each row is
            // PeakValue. Ties keep the position order from the previous sort.
            peakCurves = peakCurves.OrderByDescending(a => a.Item2.PeakY).ToList();

            foreach (var peakcurve in peakCurves)
            {
                LinearLayout curveLayout = new LinearLayout(this);
                curveLayout.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams curveLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);

                LinearLayout curveColor = new LinearLayout(this);
                curveColor.Orientation = Orientation.Vertical;

                curveColor.SetBackgroundColor(AndroidResources.CurveColors[peakcurve.Item1.CurveColor]);
                LinearLayout.LayoutParams curveColorParms = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
                curveColorParms.LeftMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveColorParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveLayout.AddView(curveColor, curveColorParms);

                LinearLayout peakNumberLayout = new LinearLayout(this);
                peakNumberLayout.Orientation = Orientation.Horizontal;
                peakNumberLayout.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams peakNumberLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                peakNumberLayoutParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;

                TextView peaknumber = new TextView(this);
                peaknumber.Text = peakcurve.Item3.ToString();
                peakNumberLayout.AddView(peaknumber);

                curveLayout.AddView(peakNumberLayout, peakNumberLayoutParms);

                pHeightPeaksLayout.AddView(curveLayout, curveLayoutParms);

                LinearLayout pheightValuesLayout2 = new LinearLayout(this);
                pheightValuesLayout2.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams pheightValuesLayout2Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);
                LinearLayout curveValuesLayout1 = new LinearLayout(this);
                curveValuesLayout1.Orientation = Orientation.Horizontal;
                curveValuesLayout1.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams curveValuesLayout1Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

                TextView val = new TextView(this);

                // The NaN check and the formatting both use PeakValue, the same property that is
                // displayed.
                if (!double.IsNaN(peakcurve.Item2.PeakValue))
                {
                    // Exponential format with three decimals, e.g. 0.00012345 becomes 1.235e-004.
                    // This keeps very small or very large values short in a narrow column.
                    val.Text = peakcurve.Item2.PeakValue.ToString("e3");
                }
                else
                {
                    val.Text = "Unavailable";
                }
                curveValuesLayout1.AddView(val);

                pheightValuesLayout2.AddView(curveValuesLayout1, curveValuesLayout1Parms);
                pheightValuesLayout.AddView(pheightValuesLayout2, pheightValuesLayout2Parms);
            }

            // The layouts found by the Area ids are filled from the Area property.
            LinearLayout carPeaksLayout = FindViewById<LinearLayout>(Resource.Id.llPeakAreaPeaksFound);
            LinearLayout carValuesLayout = FindViewById<LinearLayout>(Resource.Id.llPeakAreaPeakValues);

            carPeaksLayout.RemoveAllViews();
            carValuesLayout.RemoveAllViews();

            // Largest area first, with NaN areas last. Ties keep the height order.
            peakCurves = peakCurves.OrderByDescending(a => a.Item2.Area).ToList();

            foreach (var peakcurve in peakCurves)
            {
                LinearLayout curveLayout = new LinearLayout(this);
                curveLayout.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams curveLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);

                LinearLayout curveColor = new LinearLayout(this);
                curveColor.Orientation = Orientation.Vertical;

                curveColor.SetBackgroundColor(AndroidResources.CurveColors[peakcurve.Item1.CurveColor]);
                LinearLayout.LayoutParams curveColorParms = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
                curveColorParms.LeftMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveColorParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveLayout.AddView(curveColor, curveColorParms);

                LinearLayout peakNumberLayout = new LinearLayout(this);
                peakNumberLayout.Orientation = Orientation.Horizontal;
                peakNumberLayout.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams peakNumberLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                peakNumberLayoutParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;

                TextView peaknumber = new TextView(this);
                peaknumber.Text = peakcurve.Item3.ToString();
                peakNumberLayout.AddView(peaknumber);

                curveLayout.AddView(peakNumberLayout, peakNumberLayoutParms);

                carPeaksLayout.AddView(curveLayout, curveLayoutParms);

                LinearLayout carValuesLayout2 = new LinearLayout(this);
                carValuesLayout2.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams carValuesLayout2Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);
                LinearLayout curveValuesLayout1 = new LinearLayout(this);
                curveValuesLayout1.Orientation = Orientation.Horizontal;
                curveValuesLayout1.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams curveValuesLayout1Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

                TextView val = new TextView(this);

                if (!double.IsNaN(peakcurve.Item2.Area))
                {
                    // Same exponential format as the height column, e.g. 2.5E-7 becomes
                    // 2.500e-007.
                    val.Text = peakcurve.Item2.Area.ToString("e3");
                }
                else
                {
                    val.Text = "Unavailable";
                }
                curveValuesLayout1.AddView(val);

                carValuesLayout2.AddView(curveValuesLayout1, curveValuesLayout1Parms);
                carValuesLayout.AddView(carValuesLayout2, carValuesLayout2Parms);
            }

            // A second table, under the BlnCar ids, receives the same area rows.
            LinearLayout areaPeaksLayout = FindViewById<LinearLayout>(Resource.Id.llPeakBlnCarPeakFound);
            LinearLayout areaValuesLayout = FindViewById<LinearLayout>(Resource.Id.llPeakBlnCarPeakValues);

            areaPeaksLayout.RemoveAllViews();
            areaValuesLayout.RemoveAllViews();

            // The list is already in Area order from the previous table, and a stable sort of it
            // leaves it unchanged. Both area tables therefore list their rows in the same order.
            peakCurves = peakCurves.OrderByDescending(a => a.Item2.Area).ToList();

            foreach (var peakcurve in peakCurves)
            {
                LinearLayout curveLayout = new LinearLayout(this);
                curveLayout.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams curveLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);

                LinearLayout curveColor = new LinearLayout(this);
                curveColor.Orientation = Orientation.Vertical;

                curveColor.SetBackgroundColor(AndroidResources.CurveColors[peakcurve.Item1.CurveColor]);
                LinearLayout.LayoutParams curveColorParms = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
                curveColorParms.LeftMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveColorParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveLayout.AddView(curveColor, curveColorParms);

                LinearLayout peakNumberLayout = new LinearLayout(this);
                peakNumberLayout.Orientation = Orientation.Horizontal;
                peakNumberLayout.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams peakNumberLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                peakNumberLayoutParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;

                TextView peaknumber = new TextView(this);
                peaknumber.Text = peakcurve.Item3.ToString();
                peakNumberLayout.AddView(peaknumber);

                curveLayout.AddView(peakNumberLayout, peakNumberLayoutParms);

                areaPeaksLayout.AddView(curveLayout, curveLayoutParms);

                LinearLayout areaValuesLayout1 = new LinearLayout(this);
                areaValuesLayout1.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams carValuesLayout2Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);
                LinearLayout curveValuesLayout1 = new LinearLayout(this);
                curveValuesLayout1.Orientation = Orientation.Horizontal;
                curveValuesLayout1.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams curveValuesLayout1Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

                TextView val = new TextView(this);

                // Like the first area table, this one checks and prints Area, so both show
                // identical text for each peak.
                if (!double.IsNaN(peakcurve.Item2.Area))
                {
                    val.Text = peakcurve.Item2.Area.ToString("e3");
                }
                else
                {
                    val.Text = "Unavailable";
                }
                curveValuesLayout1.AddView(val);

                areaValuesLayout1.AddView(curveValuesLayout1, curveValuesLayout1Parms);
                areaValuesLayout.AddView(areaValuesLayout1, carValuesLayout2Parms);
            }

            // Width table, same pattern with the width value.
            LinearLayout widthPeaksLayout = FindViewById<LinearLayout>(Resource.Id.llPeakWidthPeaksFound);
            LinearLayout widthValuesLayout = FindViewById<LinearLayout>(Resource.Id.llPeakWidthPeakValues);

            widthPeaksLayout.RemoveAllViews();
            widthValuesLayout.RemoveAllViews();

            // Widest peak first; ties keep the area order.
            peakCurves = peakCurves.OrderByDescending(a => a.Item2.Width).ToList();

            foreach (var peakcurve in peakCurves)
            {
                LinearLayout curveLayout = new LinearLayout(this);
                curveLayout.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams curveLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);

                LinearLayout curveColor = new LinearLayout(this);
                curveColor.Orientation = Orientation.Vertical;

                curveColor.SetBackgroundColor(AndroidResources.CurveColors[peakcurve.Item1.CurveColor]);
                LinearLayout.LayoutParams curveColorParms = new LinearLayout.LayoutParams(AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP);
                curveColorParms.LeftMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveColorParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;
                curveLayout.AddView(curveColor, curveColorParms);

                LinearLayout peakNumberLayout = new LinearLayout(this);
                peakNumberLayout.Orientation = Orientation.Horizontal;
                peakNumberLayout.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams peakNumberLayoutParms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                peakNumberLayoutParms.RightMargin = AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP;

                TextView peaknumber = new TextView(this);
                peaknumber.Text = peakcurve.Item3.ToString();
                peakNumberLayout.AddView(peaknumber);

                curveLayout.AddView(peakNumberLayout, peakNumberLayoutParms);

                widthPeaksLayout.AddView(curveLayout, curveLayoutParms);

                LinearLayout pheightValuesLayout2 = new LinearLayout(this);
                pheightValuesLayout2.SetPadding(0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2, 0, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP / 2);
                LinearLayout.LayoutParams pheightValuesLayout2Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconWidthHeightInDIP + AppSession.CurvesGeneratorSessionManager.UIAdapter.CurveIconMarginInDIP);
                LinearLayout curveValuesLayout1 = new LinearLayout(this);
                curveValuesLayout1.Orientation = Orientation.Horizontal;
                curveValuesLayout1.SetGravity(GravityFlags.CenterVertical);
                LinearLayout.LayoutParams curveValuesLayout1Parms = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

                TextView val = new TextView(this);

                if (!double.IsNaN(peakcurve.Item2.Width))
                {
                    // Width uses fixed-point, like the position column; its header carries the x
                    // unit.
                    val.Text = peakcurve.Item2.Width.ToString("f3");
                }
                else
                {
                    val.Text = "Unavailable";
                }
                curveValuesLayout1.AddView(val);

                pheightValuesLayout2.AddView(curveValuesLayout1, curveValuesLayout1Parms);
                widthValuesLayout.AddView(pheightValuesLayout2, pheightValuesLayout2Parms);
            }

            // True when the menu is currently Gone. It is switched to Invisible, which takes part
            // in layout while staying unseen, while its size is worked out, and switched back at
            // the end. A menu that was already visible or invisible is left as it is.
            var initialPeakMenuVisibility = PeakMenu.Visibility == ViewStates.Gone;

            if (initialPeakMenuVisibility)
            {
                PeakMenu.Visibility = ViewStates.Invisible;
            }

            var peakMenuScrollView = FindViewById<LinearLayout>(Resource.Id.svPeakMenu);
            // Reset to wrap content before measuring, so the measured height reflects all rows
            // rather than a cap set by an earlier call.
            peakMenuScrollView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;

            // Both arguments are plain ints without MeasureSpec mode bits, so Android reads them
            // as unspecified-mode specs and the menu is measured without a binding limit. The
            // height read from llMethodContent is the one from its last layout pass.
            PeakMenu.Measure(1000, FindViewById<LinearLayout>(Resource.Id.llMethodContent).MeasuredHeight);

            LinearLayout llPeakMenuHeading = FindViewById<LinearLayout>(Resource.Id.llPeakMenuHeading);
            LinearLayout llPeakMenuHeadingButton = FindViewById<LinearLayout>(Resource.Id.llPeakMenuHeadingButtons);
            LinearLayout llBlnTable = FindViewById<LinearLayout>(Resource.Id.RlBlnPeakheader);
            int overallLayoutHeight = FindViewById<LinearLayout>(Resource.Id.llMethodContent).MeasuredHeight;
            // Sum of the menu's top and bottom margins. The cast assumes the menu's layout params
            // are margin params and throws otherwise.
            int margin = ((ViewGroup.MarginLayoutParams)PeakMenu.LayoutParameters).TopMargin + ((ViewGroup.MarginLayoutParams)PeakMenu.LayoutParameters).BottomMargin;
            int bottombarTableHeight = llBlnTable.MeasuredHeight;
            int bottombarCurrentVoltammetry = llPeakMenuHeadingButton.MeasuredHeight;
            int headingHeight = llPeakMenuHeading.MeasuredHeight;
            // Space left for the scrolling part once margins, the table header row, the heading
            // button bar and the heading are taken from the content pane's height. For example,
            // 1200 - 40 - 60 - 80 - 100 leaves 920.
            int scrollViewHeight = overallLayoutHeight - margin - bottombarTableHeight - bottombarCurrentVoltammetry - headingHeight;

            // Only a scroll area taller than the available space is capped, and the cap makes it
            // scroll. A short list keeps wrap content, so the menu shrinks to its rows.
            if (peakMenuScrollView.MeasuredHeight > scrollViewHeight)
            {
                peakMenuScrollView.LayoutParameters.Height = scrollViewHeight;
            }

            if (initialPeakMenuVisibility)
            {
                // Returns the menu to Gone only if it was Gone on entry. The scroll height set
                // above stays in place for the next time the menu is shown.
                PeakMenu.Visibility = ViewStates.Gone;
            }
        }
    }
}
