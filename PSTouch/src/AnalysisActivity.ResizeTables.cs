/*
 * Fits the analysis result tables to the current screen width and orientation, then fills and
 * reveals the tables that have data. It counts columns from the AnalysisResults lists and works
 * out how many cells fit. In landscape it sets the four analyte blocks beside their statistics,
 * and in portrait it stacks them under their statistics. It then resets the fixed grid of value
 * and label cells and turns back on only those that the width allows. Next it derives the scroll
 * limits, clamps the current scroll indexes and caps the shared column fields, then calls the
 * FillTable methods, writes the unit headers and draws each analyte plot. When the all-results
 * table has no first item, or no analyte cell fits at all, the plot area is shown instead, with a
 * note when a present Ac curve type follows a missing one.
 */
using System;
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;
using CalnoRen;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Plottables;
using AlertDialog = Android.App.AlertDialog;
using Android.App;
using Android.Content.PM;

namespace com.calnoren.pstouch
{
    public partial class AnalysisActivity : Activity
    {
        //resize results table
        private void ResizeTables()
        {
            // Reads the raw display size in pixels, so the landscape/portrait decision below
            // follows the current rotation. A square display satisfies neither branch, which
            // leaves newWidth and newWidth2 at 0 and every value column hidden.
            var display = WindowManager.DefaultDisplay;
            // GetSize fills the Point in place, with X as the width and Y as the height in pixels,
            // so turning the device swaps the two values.
            var displayPoint = new Point();
            display.GetSize(displayPoint);
            // Only screenWidth enters the column-fit arithmetic below. screenHeight is used only
            // to choose between the landscape and portrait branches.
            int screenWidth = displayPoint.X;
            int screenHeight = displayPoint.Y;

            // newWidth is the number of analyte-table cells that fit, and newWidth2 is the number
            // for the all-results table. Both count the label column as one cell, so value column
            // k needs a width of at least k + 1 in the reveal tests further down.
            int newWidth = 0;
            int newWidth2 = 0;

            // Counts the leading non-null entries only. The first null ends the count, even if
            // non-null items follow it.
            TableAllResultsColumns = 0;
            // Count is tested before the index, so the loop stops at the end of the list and never
            // reads past it. An empty list leaves the count at 0 here, and the label column then
            // makes it 1.
            while (AnalysisResults.AllResultsTableItems.Count > TableAllResultsColumns && AnalysisResults.AllResultsTableItems[TableAllResultsColumns] != null)
                TableAllResultsColumns++;
            // The extra 1 reserves the leftmost column for the row labels, so 3 results give 4
            // columns.
            TableAllResultsColumns++;
            // Only Analyte1's list sets the column count. All four analyte tables share this count
            // and the same visible width.
            TableAnalytesResultsColumns = 0;
            // An empty Analyte1 list still ends with a column count of 1 after the increment
            // below. So the analyte count is never 0 at this point, and only the capping step near
            // the end of the method can bring it down to 0.
            while (AnalysisResults.Analyte1ResultsTableItems.Count > TableAnalytesResultsColumns && AnalysisResults.Analyte1ResultsTableItems[TableAnalytesResultsColumns] != null)
                TableAnalytesResultsColumns++;
            // After this increment, for example, 6 leading non-null Analyte1 results give 7
            // columns: the label column plus six values.
            TableAnalytesResultsColumns++;

            // Landscape puts each analyte table beside its statistics, so the analyte tables get
            // about 55% of the width in cells.
            if (screenWidth > screenHeight)
            {

                // If DPIScaleFactor is 0, the quotient below is 0 / 0, which is NaN. Math.Floor
                // keeps NaN, and Convert.ToInt32 throws an OverflowException for NaN. Any positive
                // factor cancels out and leaves the cell count unchanged.
                int cellsize1 = 115; 
                // The margin is subtracted once from the whole width, not once per cell, so it can
                // cost at most one column. For example, 1960 px gives (1960 - 20) / 115 = 16.87,
                // which floors to 16, while 1960 / 115 alone would be 17.04 and give 17.
                int tableMargin = 20;
                // DPIScaleFactor appears in both the numerator and the denominator, so it cancels
                // out. For example, a 1920 px wide screen gives (1920 - 20) / 115 = 16.5, and 16.5
                // × 0.55 = 9.08, which floors to 9 analyte columns.
                newWidth = Convert.ToInt32(Math.Floor(((screenWidth * AppSession.DPIScaleFactor  - tableMargin * AppSession.DPIScaleFactor) / (cellsize1 * AppSession.DPIScaleFactor) * .55f)));
                // The all-results table gets the full width. On the same 1920 px screen this
                // floors to 16 columns.
                newWidth2 = Convert.ToInt32(Math.Floor(((screenWidth * AppSession.DPIScaleFactor  - tableMargin * AppSession.DPIScaleFactor) / (cellsize1 * AppSession.DPIScaleFactor))));

                // Never shows more cells than there are columns, including the label column.
                if (newWidth2 > TableAllResultsColumns)
                    newWidth2 = TableAllResultsColumns;
                // The caps compare against counts that include the label column. With 3 Analyte1
                // results the analyte count is 4, so even a screen that fits 9 analyte cells drops
                // to 4. A narrow 600 px landscape screen gives (600 - 20) / 115 × 0.55 = 2.77,
                // which floors to 2: the label column plus one value.
                if (newWidth > TableAnalytesResultsColumns)
                    newWidth = TableAnalytesResultsColumns;

                // Every analyte block starts hidden. The data section further down shows only the
                // blocks that have results.
                FindViewById<LinearLayout>(Resource.Id.layoutStats).Visibility = ViewStates.Gone;
                // Each analyte is hidden through three views: its layoutStats entry, its
                // statistics parent, and the container reached through the Parent of its
                // results-table layout. The data section near the end turns all three back on
                // together.
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).Visibility = ViewStates.Gone;
                // Analytes 2 to 4 have the same three views hidden in the same order, so every
                // block starts from the same state before its layout is changed.
                FindViewById<LinearLayout>(Resource.Id.layoutStats2).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats3).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats4).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).Visibility = ViewStates.Gone;

                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent.Parent).Orientation = Orientation.Horizontal;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent.Parent).Orientation = Orientation.Horizontal;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent.Parent).Orientation = Orientation.Horizontal;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent.Parent).Orientation = Orientation.Horizontal;

                // A zero width with weights lets the 0.45 / 0.55 split below divide each row
                // between the table and its statistics.
                LinearLayout.LayoutParams allresultsLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent)
                {
                    Weight = 0.45f
                };
               
               
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).LayoutParameters = allresultsLayoutParams;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).LayoutParameters = allresultsLayoutParams;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).LayoutParameters = allresultsLayoutParams;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).LayoutParameters = allresultsLayoutParams;

                // A single params instance is shared by all four table views. Changing it later
                // changes all four at once.
                LinearLayout.LayoutParams elementsLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                // Margins are written as dp and scaled to pixels. The Int16 conversion overflows
                // if the scale factor pushes a value past 32767.
                elementsLayoutParams.TopMargin = Convert.ToInt16(Math.Round(20.0f * AppSession.DPIScaleFactor));
                // Math.Round rounds halves to even. A factor of 1.125 turns 22.5 into 22, not 23,
                // while a factor of 2.5 gives an exact 50 px.
                elementsLayoutParams.BottomMargin = Convert.ToInt16(Math.Round(20.0f * AppSession.DPIScaleFactor));
                // Inside its 0.45-weight container, each table layout fills both directions. Its
                // on-screen width therefore follows the weight split and not the cell count
                // computed above.
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).LayoutParameters = elementsLayoutParams;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).LayoutParameters = elementsLayoutParams;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).LayoutParameters = elementsLayoutParams;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).LayoutParameters = elementsLayoutParams;

                // Statistics take the remaining 0.55 weight. These weights have no link to the
                // 0.55 factor used in the cell count above.
                LinearLayout.LayoutParams elementsLayoutParams2 = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent)
                {
                    Weight = 0.55f
                };
  
                // The statistics get the same 20 dp top and bottom margins as the tables, plus a
                // 10 dp gap on the left that separates them from the table next to them. At a
                // factor of 2, that gap is 20 px.
                elementsLayoutParams2.TopMargin = Convert.ToInt16(Math.Round(20.0f * AppSession.DPIScaleFactor));
                elementsLayoutParams2.LeftMargin = Convert.ToInt16(Math.Round(10.0f * AppSession.DPIScaleFactor));
                // RightMargin is set to 0, so the statistics panel has no margin on its right side
                // in landscape.
                elementsLayoutParams2.RightMargin = 0;
                elementsLayoutParams2.BottomMargin = Convert.ToInt16(Math.Round(20.0f * AppSession.DPIScaleFactor));
                // All four statistics parents receive this one params object, in the same way that
                // the four tables share elementsLayoutParams.
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).LayoutParameters = elementsLayoutParams2;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).LayoutParameters = elementsLayoutParams2;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).LayoutParameters = elementsLayoutParams2;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).LayoutParameters = elementsLayoutParams2;
            }

            // Portrait stacks the statistics under each table. Both tables use the full width, so
            // newWidth2 equals newWidth here.
            if (screenHeight > screenWidth)
            {
                // The constants are the same as in landscape, but the result is not scaled by
                // 0.55. In portrait the statistics sit below the table and do not share its width.
                int cellsize1 = 115;
                int tableMargin = 20;
                // For example, a 1080 px wide screen gives (1080 - 20) / 115 = 9.2, which floors
                // to 9 columns.
                newWidth = Convert.ToInt32(Math.Floor(((screenWidth * AppSession.DPIScaleFactor - tableMargin * AppSession.DPIScaleFactor) / (cellsize1 * AppSession.DPIScaleFactor))));
                // The copy is made before either cap, so the two widths can still end up
                // different. With 9 cells fitting, 4 all-results columns and 6 analyte columns,
                // newWidth2 ends at 4 and newWidth at 6.
                newWidth2 = newWidth;
                // For example, a 720 px wide portrait screen gives (720 - 20) / 115 = 6.09, which
                // floors to 6 cells, one of them the label column.
                if (newWidth2 > TableAllResultsColumns)
                    newWidth2 = TableAllResultsColumns;
                if (newWidth > TableAnalytesResultsColumns)
                    newWidth = TableAnalytesResultsColumns;

                // Portrait hides the same twelve views as landscape before it changes their
                // layout, so both branches hand the data section the same hidden starting state.
                FindViewById<LinearLayout>(Resource.Id.layoutStats).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats2).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats3).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats4).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).Visibility = ViewStates.Gone;

                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent.Parent).Orientation = Orientation.Vertical;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent.Parent).Orientation = Orientation.Vertical;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent.Parent).Orientation = Orientation.Vertical;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent.Parent).Orientation = Orientation.Vertical;

                // WrapContent height lets each stacked table-and-statistics block grow to its
                // content.
                LinearLayout.LayoutParams elementsLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
               
               
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).LayoutParameters = elementsLayoutParams;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).LayoutParameters = elementsLayoutParams;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).LayoutParameters = elementsLayoutParams;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).LayoutParameters = elementsLayoutParams;

                // A fixed 250 dp table height keeps the stacked tables from filling the screen.
                LinearLayout.LayoutParams resizedTables = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Convert.ToInt16(Math.Round(250.0f * AppSession.DPIScaleFactor)));
        
                // Only the bottom margin is set on the tables. The gap between a table and the
                // statistics under it is this 20 dp plus the statistics' own 20 dp top margin.
                resizedTables.BottomMargin = Convert.ToInt16(Math.Round(20.0f * AppSession.DPIScaleFactor));
                // All four results tables share this fixed-height params object. At a factor of
                // 2.5 the height is Math.Round(250 × 2.5) = 625 px.
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).LayoutParameters = resizedTables;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).LayoutParameters = resizedTables;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).LayoutParameters = resizedTables;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).LayoutParameters = resizedTables;

                // A new params object is created here because elementsLayoutParams is already
                // attached to the four containers. Changing that object would change the
                // containers as well.
                var resizedStats = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // The landscape statistics params set RightMargin to 0. These params give equal 10
                // dp margins on both sides instead.
                resizedStats.LeftMargin = Convert.ToInt16(Math.Round(10.0f * AppSession.DPIScaleFactor));
                resizedStats.RightMargin = Convert.ToInt16(Math.Round(10.0f * AppSession.DPIScaleFactor));
                resizedStats.BottomMargin = Convert.ToInt16(Math.Round(10.0f * AppSession.DPIScaleFactor));
                resizedStats.TopMargin = Convert.ToInt16(Math.Round(20.0f * AppSession.DPIScaleFactor));
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).LayoutParameters = resizedStats;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).LayoutParameters = resizedStats;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).LayoutParameters = resizedStats;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).LayoutParameters = resizedStats;
            }

            // The all-results value and label cells are reset to hidden first, so a rotation to a
            // narrower layout does not leave extra columns showing.
            FindViewById<TableRow>(Resource.Id.WE).Visibility = ViewStates.Gone;
            // WE is a whole row, while WE1 to WE3 are single cells. All of them are cleared here
            // and shown again only by the overflow test further down.
            FindViewById<LinearLayout>(Resource.Id.WE1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3).Visibility = ViewStates.Gone;
            // The value cells fall into groups by their last digit, which the reveal tests below
            // treat as the column number. WEValue4, WEValue24, WEValue34, WEValue44 and WEValue54
            // make up column 4 across five rows.
            FindViewById<LinearLayout>(Resource.Id.WEValue4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue24).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue34).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue44).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue54).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue23).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue33).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue43).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue53).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue22).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue32).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue42).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue52).Visibility = ViewStates.Gone;
            // The column 1 cells are cleared last. After this, every value cell is Gone, so a
            // width of 0 or 1 shows no value cell at all.
            FindViewById<LinearLayout>(Resource.Id.WEValue1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue21).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue31).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue41).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WEValue51).Visibility = ViewStates.Gone;
            // Column k is shown only when the width is greater than k, because index 0 is the
            // label column. For example, a width of 3 shows WEValue1 and WEValue2.
            if (newWidth2 > 4)
            {
                // Any width of 5 or more shows all four value columns. This grid has no fifth
                // column, so a landscape width of 16 reveals the same cells as a width of 5.
                FindViewById<LinearLayout>(Resource.Id.WEValue4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue24).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue34).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue44).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue54).Visibility = ViewStates.Visible;
            }

            // The tests are separate ifs, not else-ifs, so a wider table also passes every lower
            // threshold. A width of 4 shows columns 3, 2 and 1 but not column 4, because 4 is not
            // greater than 4.
            if (newWidth2 > 3)
            {
                FindViewById<LinearLayout>(Resource.Id.WEValue3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue23).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue33).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue43).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue53).Visibility = ViewStates.Visible;
            }

            // Column 2 needs at least three cells in all: the label column, column 1 and column 2.
            if (newWidth2 > 2)
            {
                FindViewById<LinearLayout>(Resource.Id.WEValue2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue22).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue32).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue42).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue52).Visibility = ViewStates.Visible;
            }

            // A width of 2 passes only this last test and shows just the column 1 cells.
            if (newWidth2 > 1)
            {
                FindViewById<LinearLayout>(Resource.Id.WEValue1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue21).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue31).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue41).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WEValue51).Visibility = ViewStates.Visible;
            }

            // This counts every non-null result. Unlike the column count above, it does not stop
            // at the first null.
            var maxTableTests = 0;
            // A null in the middle adds nothing here but does not end the loop. For the list [A,
            // null, B], this counts 2, while the column loop above stopped after A.
            foreach (AllResultsTableItem result in AnalysisResults.AllResultsTableItems)
            {
                if (result != null)
                    maxTableTests++;
            }

            // The extra label cells WE, WE1 and so on are shown only when the results do not all
            // fit. With all results visible, they stay hidden.
            if (newWidth2 > 1)
            {
                // newWidth2 - 1 is the number of value columns on screen. With newWidth2 at 3 and
                // 5 results, 2 < 5, so the WE row and WE1 appear, while WE2 and WE3 stay hidden
                // because 3 is not greater than 3 or 4.
                if (newWidth2 - 1 < maxTableTests)
                {
                    // If false, do not include results label on the left side of the Table (to be able to move
                    // the table to the left to see the results that don't fit screen)
                    FindViewById<TableRow>(Resource.Id.WE).Visibility = ViewStates.Visible;

                    // The extra label cells use the same thresholds as the value columns: WE1
                    // appears with column 2, WE2 with column 3 and WE3 with column 4.
                    if (newWidth2 > 2)
                        FindViewById<LinearLayout>(Resource.Id.WE1).Visibility = ViewStates.Visible;

                    if (newWidth2 > 3)
                        FindViewById<LinearLayout>(Resource.Id.WE2).Visibility = ViewStates.Visible;

                    if (newWidth2 > 4)
                        FindViewById<LinearLayout>(Resource.Id.WE3).Visibility = ViewStates.Visible;
                }
            }

            // The analyte label and value cells are reset to hidden before the current width
            // re-enables them, the same way as the all-results cells.
            FindViewById<TableRow>(Resource.Id.WE11).Visibility = ViewStates.Gone;
            // There are four label rows, WE11 to WE41, one for each analyte table. The reveal step
            // toggles all four together, because all four tables share a single width and a single
            // result count.
            FindViewById<TableRow>(Resource.Id.WE21).Visibility = ViewStates.Gone;
            FindViewById<TableRow>(Resource.Id.WE31).Visibility = ViewStates.Gone;
            FindViewById<TableRow>(Resource.Id.WE41).Visibility = ViewStates.Gone;
            // The extra label cells ending in 11, 12 and 13 reopen at the column 2, 3 and 4
            // thresholds further down.
            FindViewById<LinearLayout>(Resource.Id.WE111).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE211).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE311).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE411).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE112).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE212).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE312).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE412).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE113).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE213).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE313).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE413).Visibility = ViewStates.Gone;
            // The value grid runs from WE1Row1Col1 to WE4Row7Col5: four tables with seven rows and
            // five value columns each, 140 cells in all. It is cleared one column at a time, from
            // Col5 down to Col1.
            FindViewById<LinearLayout>(Resource.Id.WE1Row1Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row2Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row3Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row4Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row5Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row6Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row7Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row1Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row2Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row3Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row4Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row5Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row6Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row7Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row1Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row2Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row3Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row4Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row5Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row6Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row7Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row1Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row2Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row3Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row4Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row5Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row6Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row7Col5).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row1Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row2Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row3Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row4Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row5Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row6Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row7Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row1Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row2Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row3Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row4Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row5Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row6Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row7Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row1Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row2Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row3Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row4Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row5Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row6Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row7Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row1Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row2Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row3Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row4Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row5Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row6Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row7Col4).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row1Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row2Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row3Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row4Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row5Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row6Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row7Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row1Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row2Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row3Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row4Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row5Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row6Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row7Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row1Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row2Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row3Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row4Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row5Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row6Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row7Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row1Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row2Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row3Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row4Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row5Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row6Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row7Col3).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row1Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row2Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row3Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row4Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row5Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row6Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row7Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row1Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row2Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row3Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row4Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row5Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row6Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row7Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row1Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row2Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row3Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row4Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row5Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row6Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row7Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row1Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row2Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row3Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row4Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row5Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row6Col2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row7Col2).Visibility = ViewStates.Gone;
            // Col1 is the last group cleared. Once every cell is hidden, only the thresholds below
            // decide what reappears, whatever the previous orientation had shown.
            FindViewById<LinearLayout>(Resource.Id.WE1Row1Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row2Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row3Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row4Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row5Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row6Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE1Row7Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row1Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row2Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row3Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row4Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row5Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row6Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE2Row7Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row1Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row2Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row3Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row4Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row5Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row6Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE3Row7Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row1Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row2Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row3Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row4Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row5Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row6Col1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.WE4Row7Col1).Visibility = ViewStates.Gone;
            // A width greater than 5 is needed for Col5, because index 0 is the label column.
            if (newWidth > 5)
            {
                // Col5 needs at least five Analyte1 results and room for six cells. In landscape
                // that takes a screen at least 1275 px wide, because (1275 - 20) / 115 × 0.55 =
                // 6.0. In portrait it takes 710 px, because (710 - 20) / 115 = 6.0.
                FindViewById<LinearLayout>(Resource.Id.WE1Row1Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row2Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row3Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row4Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row5Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row6Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row7Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row1Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row2Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row3Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row4Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row5Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row6Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row7Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row1Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row2Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row3Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row4Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row5Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row6Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row7Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row1Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row2Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row3Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row4Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row5Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row6Col5).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row7Col5).Visibility = ViewStates.Visible;
            }

            // A width of 5 skips Col5 but passes this test and every later one, so it shows Col4
            // to Col1 in all seven rows of all four tables.
            if (newWidth > 4)
            {
                FindViewById<LinearLayout>(Resource.Id.WE1Row1Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row2Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row3Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row4Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row5Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row6Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row7Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row1Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row2Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row3Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row4Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row5Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row6Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row7Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row1Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row2Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row3Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row4Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row5Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row6Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row7Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row1Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row2Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row3Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row4Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row5Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row6Col4).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row7Col4).Visibility = ViewStates.Visible;
            }

            // Col3 opens at a width of 4 or more, which is the same threshold as the third
            // all-results column.
            if (newWidth > 3)
            {
                FindViewById<LinearLayout>(Resource.Id.WE1Row1Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row2Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row3Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row4Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row5Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row6Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row7Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row1Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row2Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row3Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row4Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row5Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row6Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row7Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row1Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row2Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row3Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row4Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row5Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row6Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row7Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row1Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row2Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row3Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row4Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row5Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row6Col3).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row7Col3).Visibility = ViewStates.Visible;
            }

            // Col2 opens at a width of 3 or more, together with the WEx11 label cells if the
            // overflow test below is true.
            if (newWidth > 2)
            {
                FindViewById<LinearLayout>(Resource.Id.WE1Row1Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row2Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row3Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row4Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row5Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row6Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row7Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row1Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row2Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row3Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row4Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row5Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row6Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row7Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row1Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row2Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row3Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row4Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row5Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row6Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row7Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row1Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row2Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row3Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row4Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row5Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row6Col2).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row7Col2).Visibility = ViewStates.Visible;
            }

            // A width of 1, only the label column, fails even this test, so no value cells show.
            // That happens when only one cell fits, or when Analyte1 has no leading result and its
            // column count is 1.
            if (newWidth > 1)
            {
                FindViewById<LinearLayout>(Resource.Id.WE1Row1Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row2Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row3Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row4Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row5Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row6Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE1Row7Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row1Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row2Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row3Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row4Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row5Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row6Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE2Row7Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row1Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row2Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row3Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row4Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row5Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row6Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE3Row7Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row1Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row2Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row3Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row4Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row5Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row6Col1).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.WE4Row7Col1).Visibility = ViewStates.Visible;
            }

            // This count is taken from Analyte1 alone, and the label cells for all four analyte
            // tables follow it.
            var maxTableTestsAnalytes = 0;
            // An empty Analyte1 list leaves this count at 0. The overflow test below is then
            // false, and no analyte label row appears.
            foreach (AnalyteResultsTableItem result in AnalysisResults.Analyte1ResultsTableItems)
            {
                if (result != null)
                    maxTableTestsAnalytes++;
            }

            // With a width of 5 and 7 results, 5 - 1 < 7, so the label rows WE11 to WE41 and their
            // extra cells up to WEx13 are shown.
            if (newWidth > 1)
            {
                // When every result fits, for example a width of 8 with 7 results, 7 < 7 is false
                // and all four label rows stay hidden.
                if (newWidth - 1 < maxTableTestsAnalytes)
                {
                    // If false, do not include results label on the left side of the Table (to be able to move
                    // the table to the left to see the results that don't fit screen)
                    FindViewById<TableRow>(Resource.Id.WE11).Visibility = ViewStates.Visible;
                    FindViewById<TableRow>(Resource.Id.WE21).Visibility = ViewStates.Visible;
                    FindViewById<TableRow>(Resource.Id.WE31).Visibility = ViewStates.Visible;
                    FindViewById<TableRow>(Resource.Id.WE41).Visibility = ViewStates.Visible;

                    // The label cells reuse the value-column thresholds: WEx11 comes with Col2,
                    // WEx12 with Col3 and WEx13 with Col4.
                    if (newWidth > 2)
                    {
                        FindViewById<LinearLayout>(Resource.Id.WE111).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE211).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE311).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE411).Visibility = ViewStates.Visible;
                    }

                    if (newWidth > 3)
                    {
                        FindViewById<LinearLayout>(Resource.Id.WE112).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE212).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE312).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE412).Visibility = ViewStates.Visible;
                    }

                    // No label cell is tied to Col5, so widths above 5 add value cells but no
                    // further label cells.
                    if (newWidth > 4)
                    {
                        FindViewById<LinearLayout>(Resource.Id.WE113).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE213).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE313).Visibility = ViewStates.Visible;
                        FindViewById<LinearLayout>(Resource.Id.WE413).Visibility = ViewStates.Visible;
                    }
                }
            }

            // The scroll limit is the number of columns minus the visible columns, clamped at 0.
            // For example, 10 columns and 4 visible give a maximum index of 6.
            TableAllResultsCurrentIndexMax = TableAllResultsColumns - newWidth2;
            // On a square display newWidth2 stays 0, so the limit here is the full all-results
            // column count and not 0.
            TableAllResultsCurrentIndexMax = TableAllResultsCurrentIndexMax < 0 ? 0 : TableAllResultsCurrentIndexMax;
            // The four analyte limits come from the same shared count and the same width, so they
            // are always equal after this step.
            TableAnalyte1ResultsCurrentIndexMax = TableAnalytesResultsColumns - newWidth;
            TableAnalyte1ResultsCurrentIndexMax = TableAnalyte1ResultsCurrentIndexMax < 0 ? 0 : TableAnalyte1ResultsCurrentIndexMax;
            TableAnalyte2ResultsCurrentIndexMax = TableAnalytesResultsColumns - newWidth;
            TableAnalyte2ResultsCurrentIndexMax = TableAnalyte2ResultsCurrentIndexMax < 0 ? 0 : TableAnalyte2ResultsCurrentIndexMax;
            TableAnalyte3ResultsCurrentIndexMax = TableAnalytesResultsColumns - newWidth;
            TableAnalyte3ResultsCurrentIndexMax = TableAnalyte3ResultsCurrentIndexMax < 0 ? 0 : TableAnalyte3ResultsCurrentIndexMax;
            TableAnalyte4ResultsCurrentIndexMax = TableAnalytesResultsColumns - newWidth;
            TableAnalyte4ResultsCurrentIndexMax = TableAnalyte4ResultsCurrentIndexMax < 0 ? 0 : TableAnalyte4ResultsCurrentIndexMax;

            // After a rotation widens the view, the current scroll index is pulled back within the
            // new maximum so that paging never passes the last column.
            if (TableAllResultsCurrentIndex > TableAllResultsCurrentIndexMax)
                TableAllResultsCurrentIndex = TableAllResultsCurrentIndexMax;
            // Each analyte index is clamped against its own limit. For example, an index of 6 with
            // a new limit of 2 becomes 2, while an index already within the limit is kept.
            if (TableAnalyte1ResultsCurrentIndex > TableAnalyte1ResultsCurrentIndexMax)
                TableAnalyte1ResultsCurrentIndex = TableAnalyte1ResultsCurrentIndexMax;
            if (TableAnalyte2ResultsCurrentIndex > TableAnalyte2ResultsCurrentIndexMax)
                TableAnalyte2ResultsCurrentIndex = TableAnalyte2ResultsCurrentIndexMax;
            if (TableAnalyte3ResultsCurrentIndex > TableAnalyte3ResultsCurrentIndexMax)
                TableAnalyte3ResultsCurrentIndex = TableAnalyte3ResultsCurrentIndexMax;
            if (TableAnalyte4ResultsCurrentIndex > TableAnalyte4ResultsCurrentIndexMax)
                TableAnalyte4ResultsCurrentIndex = TableAnalyte4ResultsCurrentIndexMax;

            // From this point on, the column fields hold the visible count, capped by the fit,
            // rather than the data count. The fill methods and any later call to this method read
            // the capped value.
            TableAllResultsColumns = TableAllResultsColumns > newWidth2 ? newWidth2 : TableAllResultsColumns;
            // Both counts were at least 1 before this step, so the analyte count can reach 0 only
            // when newWidth is 0. That happens on a square display, or on a screen narrower than
            // 230 px in landscape or 135 px in portrait.
            TableAnalytesResultsColumns = TableAnalytesResultsColumns > newWidth ? newWidth : TableAnalytesResultsColumns;

            //if there are any Analyte tests
            if (TableAnalytesResultsColumns > 0)
            {
                // The analyte tables are filled only after the all-results table has been shown.
                // If all-results has no first item, every analyte block is hidden as well.
                bool noData = true;

                // There is at least 1 AllResults Table to show
                if (AnalysisResults.AllResultsTableItems.Count > 0 && AnalysisResults.AllResultsTableItems[0] != null)
                {
                    // noData is set to false here first. The analyte checks below all require
                    // !noData, so none of them can pass unless this branch has run.
                    noData = false;
                    FillTableAllResults();
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAllResultsParent).Visibility = ViewStates.Visible;
                }
                else
                {
                    // When there is no first all-results item, this container is hidden and noData
                    // stays true. Every analyte block is then hidden, and the plot area is shown
                    // further down.
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAllResultsParent).Visibility = ViewStates.Gone;
                }

                // The header units come from the selected measurement's method. A null unit
                // produces a header that ends at the slash.
                if (!noData)
                {
                    // A PeakValue outside these three cases leaves the peak headers as they were.
                    switch (((ScanMethod)AppSession.SelectedMeasurement.Method).PeakValue)
                    {
                        // The method is cast to ScanMethod to read PeakValue. A method of any
                        // other type makes the cast throw an InvalidCastException before any
                        // header is written.
                        case enumUsePeakValue.PeakHeight:
                            // All four peak headers get the same text, because all four tables
                            // read the units of the one selected measurement's method.
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak1).Text = "IPeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak2).Text = "IPeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak3).Text = "IPeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak4).Text = "IPeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString();
                            break;
                        // Area combines the Y and X units with no separator between them. Grad,
                        // below, puts a slash between them.
                        case enumUsePeakValue.PeakArea:
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak1).Text = "APeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak2).Text = "APeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak3).Text = "APeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak4).Text = "APeak/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            break;
                        // PeakSumSlopes writes three parts: the Slope label, the Y unit and then
                        // the X unit, with a slash before each unit.
                        case enumUsePeakValue.PeakSumSlopes:
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak1).Text = "Slope/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + "/" + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak2).Text = "Slope/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + "/" + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak3).Text = "Slope/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + "/" + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            FindViewById<TextView>(Resource.Id.WEValueHeaderPeak4).Text = "Slope/" + AppSession.SelectedMeasurement.Method.DefaultYUnit?.ToString() + "/" + AppSession.SelectedMeasurement.Method.DefaultXUnit?.ToString();
                            break;
                    }

                    // Concentration headers come from ConcentrationUnit, not from the Y or X
                    // units. They are written for every PeakValue, including values that the
                    // switch above leaves unhandled.
                    FindViewById<TextView>(Resource.Id.WEValueHeaderConc1).Text = "cCell/" + AppSession.SelectedMeasurement.Method.ConcentrationUnit?.ToString();
                    FindViewById<TextView>(Resource.Id.WEValueHeaderConc2).Text = "cCell/" + AppSession.SelectedMeasurement.Method.ConcentrationUnit?.ToString();
                    FindViewById<TextView>(Resource.Id.WEValueHeaderConc3).Text = "cCell/" + AppSession.SelectedMeasurement.Method.ConcentrationUnit?.ToString();
                    FindViewById<TextView>(Resource.Id.WEValueHeaderConc4).Text = "cCell/" + AppSession.SelectedMeasurement.Method.ConcentrationUnit?.ToString();
                }

                // There is at least 1 Analyte1Results Table to show
                if (!noData && AnalysisResults.Analyte1ResultsTableItems.Count > 0 && AnalysisResults.Analyte1ResultsTableItems[0] != null)
                {
                    noData = false;
                    // The table is filled before DrawPlot runs. DrawPlot receives the zero-based
                    // analyte index, 0 here and 1 to 3 for the later analytes, together with that
                    // analyte's generator.
                    FillTableAnalyte1Results();
                    // The plot is drawn only when this analyte has a generator. The table and its
                    // statistics are shown either way.
                    if (PlotGenerator1 != null)
                        DrawPlot(0, PlotGenerator1);
                    // The three views hidden in the orientation branch are shown again together,
                    // so the table, its statistics and the stats layout appear as one block.
                    FindViewById<LinearLayout>(Resource.Id.layoutStats).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).Visibility = ViewStates.Visible;
                    ((LinearLayout) FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).Visibility = ViewStates.Visible;
                }
                else
                {
                    // Hiding the block again here matters on a square display, where neither
                    // orientation branch ran and nothing else has hidden it.
                    FindViewById<LinearLayout>(Resource.Id.layoutStats).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).Visibility = ViewStates.Gone;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).Visibility = ViewStates.Gone;
                }


                // There is at least 1 Analyte2Results Table to show
                if (!noData && AnalysisResults.Analyte2ResultsTableItems.Count > 0 && AnalysisResults.Analyte2ResultsTableItems[0] != null)
                {
                    // The visibility of Analyte 2 depends only on its own first item and on the
                    // all-results table. Its visible width still comes from the Analyte1 count
                    // used for every analyte table.
                    noData = false;
                    FillTableAnalyte2Results();
                    if (PlotGenerator2 != null)
                        DrawPlot(1, PlotGenerator2);
                    FindViewById<LinearLayout>(Resource.Id.layoutStats2).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).Visibility = ViewStates.Visible;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).Visibility = ViewStates.Visible;
                }
                else
                {
                    FindViewById<LinearLayout>(Resource.Id.layoutStats2).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).Visibility = ViewStates.Gone;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).Visibility = ViewStates.Gone;
                }

                // There is at least 1 Analyte3Results Table to show
                if (!noData && AnalysisResults.Analyte3ResultsTableItems.Count > 0 && AnalysisResults.Analyte3ResultsTableItems[0] != null)
                {
                    // Analyte 3 follows the same pattern, with plot index 2 and its own stats
                    // layout, layoutStats3.
                    noData = false;
                    FillTableAnalyte3Results();
                    if (PlotGenerator3 != null)
                        DrawPlot(2, PlotGenerator3);
                    FindViewById<LinearLayout>(Resource.Id.layoutStats3).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).Visibility = ViewStates.Visible;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).Visibility = ViewStates.Visible;
                }
                else
                {
                    FindViewById<LinearLayout>(Resource.Id.layoutStats3).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).Visibility = ViewStates.Gone;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).Visibility = ViewStates.Gone;
                }

                // There is at least 1 Analyte4Results Table to show
                if (!noData && AnalysisResults.Analyte4ResultsTableItems.Count > 0 && AnalysisResults.Analyte4ResultsTableItems[0] != null)
                {
                    // Each block is decided on its own, so analytes 1 and 3 can show while 2 and 4
                    // stay hidden.
                    noData = false;
                    FillTableAnalyte4Results();
                    if (PlotGenerator4 != null)
                        DrawPlot(3, PlotGenerator4);
                    FindViewById<LinearLayout>(Resource.Id.layoutStats4).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).Visibility = ViewStates.Visible;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).Visibility = ViewStates.Visible;
                }
                else
                {
                    FindViewById<LinearLayout>(Resource.Id.layoutStats4).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).Visibility = ViewStates.Gone;
                    ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).Visibility = ViewStates.Gone;
                }

                // noData stays true only when the all-results table was hidden. In that case the
                // plot area is shown in place of the tables.
                if (noData)
                {
                    // The plot area is shown only when the tables are not. The branch below hides
                    // it when the tables have data.
                    FindViewById<LinearLayout>(Resource.Id.layoutPlot).Visibility = ViewStates.Visible;

                    // In this branch the note is only ever switched on. It keeps its earlier state
                    // unless a missing type followed by a present type is found.
                    bool showWarningPlotPeak = false;

                    // This loop walks the Ac1 to Ac4 measurement types in enum order. It relies on
                    // those values being consecutive.
                    for (int i = (int)MeasurementType.Ac1; i <= (int)MeasurementType.Ac4; i++)
                    {
                        // found is reset for each Ac type. It is set only when a matching curve
                        // exists and no earlier type was missing.
                        bool found = false;
                        // Only the first curve that matches the current type is examined, because
                        // both outcomes break out of the search. Duplicate curves of one type
                        // change nothing.
                        foreach (CurveWithSettings curveWithSettings in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
                        {
                            // The types are compared as ints, the same way the loop counter was
                            // built from the enum.
                            if ((int)curveWithSettings.MeasType == i)
                            {
                                // The note is shown only when a curve exists for a type after an
                                // earlier type had none. For example, if Ac1 is missing and Ac2 is
                                // present, the note is shown. If only the trailing types are
                                // missing, no note is shown.
                                if (showWarningPlotPeak)
                                {
                                    // Any later present type sets Visible again, which leaves the
                                    // note as it already is.
                                    FindViewById<TextView>(Resource.Id.noteTextView).Visibility = ViewStates.Visible;
                                    // This break leaves only the inner search. The outer loop
                                    // keeps going, and found stays false for this type.
                                    break;
                                }
                                found = true;
                                break;
                            }
                        }
                        // Once a type is missing, the flag stays true for every later type,
                        // because nothing here sets it back to false. With no curves at all, every
                        // type is missing and the flag turns true, but the note never appears
                        // because no present type follows.
                        if(!found)
                        {
                            showWarningPlotPeak = true;
                        }
                    }


                }
                else
                {
                    // Together with the hidden note, this leaves only the tables and their plots
                    // showing.
                    FindViewById<LinearLayout>(Resource.Id.layoutPlot).Visibility = ViewStates.Gone;
                    // The note is hidden whenever the tables are shown, so a note from an earlier
                    // layout pass does not stay visible.
                    FindViewById<TextView>(Resource.Id.noteTextView).Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // With no analyte columns at all, every analyte block is hidden and only the plot
                // area stays visible.
                FindViewById<LinearLayout>(Resource.Id.layoutStats).Visibility = ViewStates.Gone;
                // layoutTableAllResultsParent is not changed in this branch, so the all-results
                // table keeps whatever visibility it had, and FillTableAllResults is not called.
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte1ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats2).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte2ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats3).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte3ResultsParent).Parent).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutStats4).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsStatsParent).Visibility = ViewStates.Gone;
                ((LinearLayout)FindViewById<LinearLayout>(Resource.Id.layoutTableAnalyte4ResultsParent).Parent).Visibility = ViewStates.Gone;
                // The noteTextView is not reset to hidden in this branch, so it stays however it
                // was left until the missing-curve check below sets it.
                FindViewById<LinearLayout>(Resource.Id.layoutPlot).Visibility = ViewStates.Visible;
                // The flag starts at false for this pass, so a note left visible earlier is not
                // turned off here.
                bool showWarningPlotPeak = false;
                // This is the same missing-channel check as above: the note appears only when a
                // present Ac type follows a missing one.
                for (int i = (int)MeasurementType.Ac1; i <= (int)MeasurementType.Ac4; i++)
                {
                    // found is reset for each type, and only the first matching curve is checked,
                    // just as in the data branch.
                    bool found = false;
                    foreach (CurveWithSettings curveWithSettings in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
                    {
                        if ((int)curveWithSettings.MeasType == i)
                        {
                            if (showWarningPlotPeak)
                            {
                                FindViewById<TextView>(Resource.Id.noteTextView).Visibility = ViewStates.Visible;
                                break;
                            }
                            found = true;
                            break;
                        }
                    }
                    // Here too the flag stays set once any Ac type is missing, so every present
                    // type after it shows the note.
                    if (!found)
                    {
                        showWarningPlotPeak = true;
                    }
                }
            }
        }
    }
}
