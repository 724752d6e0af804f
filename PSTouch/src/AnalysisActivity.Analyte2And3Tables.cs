/*
 * Fills the Analyte 2 and Analyte 3 results tables on the analysis screen from AnalysisResults,
 * and pages the Analyte 3 and Analyte 4 tables one column at a time when their Previous and Next
 * buttons are touched. Each table shows a window of items that starts at its own current index,
 * with one on-screen column per item, up to TableAnalytesResultsColumns - 1 columns and at most
 * five. The touch handlers move that index between 0 and the table's Max field. They then call the
 * matching Fill method so the views are rewritten from the new start item, and finally show or
 * hide the paging buttons. Each Fill method sets IgnoreAnalysisInputFieldOnTextChanged to true for
 * as long as it writes to the views.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalnoRen;

namespace com.calnoren.pstouch
{
    public partial class AnalysisActivity : Activity
    {
        #region Analyte 2

        //update the Analyte 2 table
        public void FillTableAnalyte2Results()
        {
            // The flag is set before the first view is written and cleared at the end, so
            // IgnoreAnalysisInputFieldOnTextChanged reads true during every Text and Checked
            // assignment below. Any code that checks the flag in this window can tell these writes
            // apart from edits made outside the fill.
            IgnoreAnalysisInputFieldOnTextChanged = true;

            // Column k is filled only when TableAnalytesResultsColumns - 1 > k, so
            // TableAnalytesResultsColumns is one more than the number of data columns drawn.
            // Example: a value of 4 fills columns 0, 1 and 2, and a value of 1 or less fills none.
            // Columns past the count are left untouched and keep whatever they showed before. Only
            // columns 0 to 4 are laid out here, so any value above 6 still fills five.
            if (TableAnalytesResultsColumns - 1 > 0)
            {
                // The header names the item shown: item 0 is "Sample", items 1 to 4 are "St. 1" to
                // "St. 4", and any higher item number gets an empty header. For column 0 the item
                // number is the current index itself.
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte2Column0).Text = TableAnalyte2ResultsCurrentIndex == 0 ? "Sample" : TableAnalyte2ResultsCurrentIndex == 1 ? "St. 1" : TableAnalyte2ResultsCurrentIndex == 2 ? "St. 2" : TableAnalyte2ResultsCurrentIndex == 3 ? "St. 3" : TableAnalyte2ResultsCurrentIndex == 4 ? "St. 4" : "";
                // Column k reads item TableAnalyte2ResultsCurrentIndex + k.
                // Analyte2ResultsTableItems must therefore hold at least CurrentIndex +
                // (TableAnalytesResultsColumns - 1) entries, or the lookup in the last filled
                // column goes past its end and throws.
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column0).Checked = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex].Use;
                // The Use box is editable for every standard. For item 0, the sample, it is locked
                // unless the selected method's Determination is StandardAddition. Because &&
                // short-circuits, the cast to ScanMethod and the Determination read happen only
                // when the item number is 0.
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column0).Enabled = !(TableAnalyte2ResultsCurrentIndex == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                // The remaining five rows are copied directly from the item's string properties,
                // so any number formatting happens where the items are built, not here.
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2C0Column0).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2EpColumn0).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2IpColumn0).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2VtColumn0).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2DFColumn0).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex].DilutionFactor;
            }
            if (TableAnalytesResultsColumns - 1 > 1)
            {
                // This is the same pattern shifted by one: column 1 shows item CurrentIndex + 1.
                // Example: with CurrentIndex 3, this header becomes "St. 4", while column 2, which
                // shows item 5, gets an empty header.
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte2Column1).Text = TableAnalyte2ResultsCurrentIndex + 1 == 0 ? "Sample" : TableAnalyte2ResultsCurrentIndex + 1 == 1 ? "St. 1" : TableAnalyte2ResultsCurrentIndex + 1 == 2 ? "St. 2" : TableAnalyte2ResultsCurrentIndex + 1 == 3 ? "St. 3" : TableAnalyte2ResultsCurrentIndex + 1 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column1).Checked = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 1].Use;
                // As long as CurrentIndex is not negative, CurrentIndex + 1 is never 0, so this
                // box is enabled whenever the column is filled. The same holds for columns 2 to 4.
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column1).Enabled = !(TableAnalyte2ResultsCurrentIndex + 1 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2C0Column1).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 1].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2EpColumn1).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 1].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2IpColumn1).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 1].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2VtColumn1).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 1].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2DFColumn1).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 1].DilutionFactor;
            }
            // Column 2 shows item CurrentIndex + 2 and is filled only when
            // TableAnalytesResultsColumns is 4 or more.
            if (TableAnalytesResultsColumns - 1 > 2)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte2Column2).Text = TableAnalyte2ResultsCurrentIndex + 2 == 0 ? "Sample" : TableAnalyte2ResultsCurrentIndex + 2 == 1 ? "St. 1" : TableAnalyte2ResultsCurrentIndex + 2 == 2 ? "St. 2" : TableAnalyte2ResultsCurrentIndex + 2 == 3 ? "St. 3" : TableAnalyte2ResultsCurrentIndex + 2 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column2).Checked = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 2].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column2).Enabled = !(TableAnalyte2ResultsCurrentIndex + 2 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2C0Column2).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 2].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2EpColumn2).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 2].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2IpColumn2).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 2].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2VtColumn2).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 2].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2DFColumn2).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 2].DilutionFactor;
            }
            // Column 3 shows item CurrentIndex + 3 and is filled only when
            // TableAnalytesResultsColumns is 5 or more.
            if (TableAnalytesResultsColumns - 1 > 3)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte2Column3).Text = TableAnalyte2ResultsCurrentIndex + 3 == 0 ? "Sample" : TableAnalyte2ResultsCurrentIndex + 3 == 1 ? "St. 1" : TableAnalyte2ResultsCurrentIndex + 3 == 2 ? "St. 2" : TableAnalyte2ResultsCurrentIndex + 3 == 3 ? "St. 3" : TableAnalyte2ResultsCurrentIndex + 3 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column3).Checked = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 3].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column3).Enabled = !(TableAnalyte2ResultsCurrentIndex + 3 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2C0Column3).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 3].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2EpColumn3).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 3].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2IpColumn3).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 3].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2VtColumn3).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 3].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2DFColumn3).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 3].DilutionFactor;
            }
            // Column 4 is the last one laid out. It shows item CurrentIndex + 4 and is filled only
            // when TableAnalytesResultsColumns is 6 or more.
            if (TableAnalytesResultsColumns - 1 > 4)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte2Column4).Text = TableAnalyte2ResultsCurrentIndex + 4 == 0 ? "Sample" : TableAnalyte2ResultsCurrentIndex + 4 == 1 ? "St. 1" : TableAnalyte2ResultsCurrentIndex + 4 == 2 ? "St. 2" : TableAnalyte2ResultsCurrentIndex + 4 == 3 ? "St. 3" : TableAnalyte2ResultsCurrentIndex + 4 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column4).Checked = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 4].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte2Column4).Enabled = !(TableAnalyte2ResultsCurrentIndex + 4 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2C0Column4).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 4].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2EpColumn4).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 4].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2IpColumn4).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 4].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2VtColumn4).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 4].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte2DFColumn4).Text = AnalysisResults.Analyte2ResultsTableItems[TableAnalyte2ResultsCurrentIndex + 4].DilutionFactor;
            }
            // The flag is cleared only after the last filled column is written, which closes the
            // window opened at the top of the method.
            IgnoreAnalysisInputFieldOnTextChanged = false;

        }
        #endregion

        #region Analyte 3

        //show the previous column of the Analyte 3 table
        private void TableAnalyte3ResultsPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // Down only swaps the button to its focused background; paging happens on Up, so one
            // tap moves the table by one column. Other actions, such as Move, change nothing.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderFocus);
            }
            // On Up the normal background is restored first, whether or not the index can move.
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderNofocus);
                // At index 0 there is no earlier column, so a tap there only resets the
                // background.
                if (TableAnalyte3ResultsCurrentIndex > 0)
                {
                    // The index changes before FillTableAnalyte3Results runs, because that method
                    // reads TableAnalyte3ResultsCurrentIndex to choose the item for each column.
                    // Example: with three data columns, index 2 becomes 1, and the headers change
                    // from "St. 2", "St. 3", "St. 4" to "St. 1", "St. 2", "St. 3".
                    TableAnalyte3ResultsCurrentIndex--;
                    FillTableAnalyte3Results();
                    // After a step back, a later start position exists again, so Next is shown.
                    FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte3NextValuesButton).Visibility = ViewStates.Visible;
                    // At 0 the sample is the first column on screen and nothing lies before it.
                    if (TableAnalyte3ResultsCurrentIndex == 0)
                    {
                        // Invisible hides the button but keeps its space in the layout, so the
                        // table does not shift sideways.
                        FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte3PreviousValuesButton).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }
        //show the next column of the Analyte 3 table
        private void TableAnalyte3ResultsNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // This uses the same touch pattern as the Previous handler: Down shows the focused
            // background and Up does the paging.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderFocus);
            }
            // On Up the normal background is restored whether or not the index can move.
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderNofocus);
                // TableAnalyte3ResultsCurrentIndexMax is the largest allowed start index, and this
                // test lets the index grow only up to it. Example: with Max 2, index 1 steps to 2.
                // A further tap then fails 3 <= 2 and changes nothing but the background.
                if (TableAnalyte3ResultsCurrentIndex + 1 <= TableAnalyte3ResultsCurrentIndexMax)
                {
                    // The index is incremented before the refill so the columns are redrawn from
                    // the new start item.
                    TableAnalyte3ResultsCurrentIndex++;
                    FillTableAnalyte3Results();
                    // Moving forward always leaves an earlier start position, so Previous is
                    // shown.
                    FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte3PreviousValuesButton).Visibility = ViewStates.Visible;
                    // At Max the last start position has been reached.
                    if (TableAnalyte3ResultsCurrentIndex == TableAnalyte3ResultsCurrentIndexMax)
                    {
                        // Next is hidden but keeps its layout space, so no further forward step
                        // can be tapped.
                        FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte3NextValuesButton).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        //update the Analyte 3 table
        public void FillTableAnalyte3Results()
        {
            // This is the same fill as for Analyte 2, but it reads Analyte3ResultsTableItems and
            // TableAnalyte3ResultsCurrentIndex and writes the Analyte 3 views. The flag brackets
            // the writes in the same way.
            IgnoreAnalysisInputFieldOnTextChanged = true;

            // The column rule is the same as for Analyte 2: column k is filled when
            // TableAnalytesResultsColumns - 1 > k. Because that count is shared, both tables show
            // the same number of columns.
            if (TableAnalytesResultsColumns - 1 > 0)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte3Column0).Text = TableAnalyte3ResultsCurrentIndex == 0 ? "Sample" : TableAnalyte3ResultsCurrentIndex == 1 ? "St. 1" : TableAnalyte3ResultsCurrentIndex == 2 ? "St. 2" : TableAnalyte3ResultsCurrentIndex == 3 ? "St. 3" : TableAnalyte3ResultsCurrentIndex == 4 ? "St. 4" : "";
                // Column 0 shows item TableAnalyte3ResultsCurrentIndex. Analyte3ResultsTableItems
                // must hold every item up to the index used by the last filled column, or the
                // lookup throws.
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column0).Checked = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex].Use;
                // The sample's Use box is locked unless Determination is StandardAddition. The
                // cast is reached only when the item number is 0.
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column0).Enabled = !(TableAnalyte3ResultsCurrentIndex == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3C0Column0).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3EpColumn0).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3IpColumn0).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3VtColumn0).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3DFColumn0).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex].DilutionFactor;
            }
            if (TableAnalytesResultsColumns - 1 > 1)
            {
                // Column 1 shows item CurrentIndex + 1. Example: after a Next tap moves the index
                // from 0 to 1, this header reads "St. 2".
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte3Column1).Text = TableAnalyte3ResultsCurrentIndex + 1 == 0 ? "Sample" : TableAnalyte3ResultsCurrentIndex + 1 == 1 ? "St. 1" : TableAnalyte3ResultsCurrentIndex + 1 == 2 ? "St. 2" : TableAnalyte3ResultsCurrentIndex + 1 == 3 ? "St. 3" : TableAnalyte3ResultsCurrentIndex + 1 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column1).Checked = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 1].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column1).Enabled = !(TableAnalyte3ResultsCurrentIndex + 1 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3C0Column1).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 1].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3EpColumn1).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 1].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3IpColumn1).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 1].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3VtColumn1).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 1].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3DFColumn1).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 1].DilutionFactor;
            }
            // Column 2 is filled only when TableAnalytesResultsColumns is 4 or more and shows item
            // CurrentIndex + 2.
            if (TableAnalytesResultsColumns - 1 > 2)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte3Column2).Text = TableAnalyte3ResultsCurrentIndex + 2 == 0 ? "Sample" : TableAnalyte3ResultsCurrentIndex + 2 == 1 ? "St. 1" : TableAnalyte3ResultsCurrentIndex + 2 == 2 ? "St. 2" : TableAnalyte3ResultsCurrentIndex + 2 == 3 ? "St. 3" : TableAnalyte3ResultsCurrentIndex + 2 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column2).Checked = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 2].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column2).Enabled = !(TableAnalyte3ResultsCurrentIndex + 2 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3C0Column2).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 2].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3EpColumn2).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 2].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3IpColumn2).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 2].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3VtColumn2).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 2].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3DFColumn2).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 2].DilutionFactor;
            }
            // Column 3 is filled only when TableAnalytesResultsColumns is 5 or more and shows item
            // CurrentIndex + 3.
            if (TableAnalytesResultsColumns - 1 > 3)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte3Column3).Text = TableAnalyte3ResultsCurrentIndex + 3 == 0 ? "Sample" : TableAnalyte3ResultsCurrentIndex + 3 == 1 ? "St. 1" : TableAnalyte3ResultsCurrentIndex + 3 == 2 ? "St. 2" : TableAnalyte3ResultsCurrentIndex + 3 == 3 ? "St. 3" : TableAnalyte3ResultsCurrentIndex + 3 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column3).Checked = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 3].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column3).Enabled = !(TableAnalyte3ResultsCurrentIndex + 3 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3C0Column3).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 3].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3EpColumn3).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 3].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3IpColumn3).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 3].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3VtColumn3).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 3].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3DFColumn3).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 3].DilutionFactor;
            }
            // Column 4 is filled only when TableAnalytesResultsColumns is 6 or more and shows item
            // CurrentIndex + 4.
            if (TableAnalytesResultsColumns - 1 > 4)
            {
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableHeaderAnalyte3Column4).Text = TableAnalyte3ResultsCurrentIndex + 4 == 0 ? "Sample" : TableAnalyte3ResultsCurrentIndex + 4 == 1 ? "St. 1" : TableAnalyte3ResultsCurrentIndex + 4 == 2 ? "St. 2" : TableAnalyte3ResultsCurrentIndex + 4 == 3 ? "St. 3" : TableAnalyte3ResultsCurrentIndex + 4 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column4).Checked = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 4].Use;
                FindViewById<CheckBox>(Resource.Id.ModuleAnalysisResultsTableUseAnalyte3Column4).Enabled = !(TableAnalyte3ResultsCurrentIndex + 4 == 0 && ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination != enumDetermination.StandardAddition);
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3C0Column4).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 4].CCellppm;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3EpColumn4).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 4].EPeakV;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3IpColumn4).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 4].IPeakuA;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3VtColumn4).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 4].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.ModuleAnalysisResultsTableAnalyte3DFColumn4).Text = AnalysisResults.Analyte3ResultsTableItems[TableAnalyte3ResultsCurrentIndex + 4].DilutionFactor;
            }
            // This closes the window opened at the top of the method, after every filled column
            // has been written.
            IgnoreAnalysisInputFieldOnTextChanged = false;
        }
        #endregion

        #region Analyte 4

        //show the previous column of the Analyte 4 table
        private void TableAnalyte4ResultsPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // Analyte 4 paging works like Analyte 3: the background changes on Down and on Up, and
            // the index moves only on Up.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderFocus);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderNofocus);
                // Index 0 is the lowest start position, so a tap there moves nothing.
                if (TableAnalyte4ResultsCurrentIndex > 0)
                {
                    // The index is decremented before FillTableAnalyte4Results runs, so the redraw
                    // starts from the new item.
                    TableAnalyte4ResultsCurrentIndex--;
                    FillTableAnalyte4Results();
                    // A later start position exists again, so Next is shown.
                    FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte4NextValuesButton).Visibility = ViewStates.Visible;
                    // At index 0 nothing lies before the first column, so Previous is hidden but
                    // keeps its layout space.
                    if (TableAnalyte4ResultsCurrentIndex == 0)
                    {
                        FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte4PreviousValuesButton).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }
        //show the next column of the Analyte 4 table
        private void TableAnalyte4ResultsNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // Down only shows the focused background; paging waits for Up.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderFocus);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonbackgroundNoBorderNofocus);
                // The index is bounded by TableAnalyte4ResultsCurrentIndexMax. Through this
                // handler it can reach Max but never pass it; for example, with Max 3, index 3
                // stays at 3.
                if (TableAnalyte4ResultsCurrentIndex + 1 <= TableAnalyte4ResultsCurrentIndexMax)
                {
                    // The index is incremented before the refill, so the columns are redrawn from
                    // the new start item.
                    TableAnalyte4ResultsCurrentIndex++;
                    FillTableAnalyte4Results();
                    // Moving forward leaves an earlier start position, so Previous is shown.
                    FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte4PreviousValuesButton).Visibility = ViewStates.Visible;
                    // At Max no further start position exists, so Next is hidden but keeps its
                    // layout space.
                    if (TableAnalyte4ResultsCurrentIndex == TableAnalyte4ResultsCurrentIndexMax)
                    {
                        FindViewById<LinearLayout>(Resource.Id.ModuleAnalysisResultsTableAnalyte4NextValuesButton).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }
        #endregion
    }
}
