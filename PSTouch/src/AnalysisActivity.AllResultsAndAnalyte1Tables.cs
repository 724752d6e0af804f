/*
 * Event handlers for the results tables on the analysis screen. Tapping a table's title collapses
 * or expands that table, and the previous/next touch handlers move a window of columns across each
 * table's rows of results. Each table keeps its own current index and maximum index, and these
 * fields are shared between its paging handlers and its fill method. Every paging handler changes
 * the index first, then calls the matching fill method to copy values from AnalysisResults into
 * the fixed column views, and only then updates which arrow buttons are shown. The fill methods
 * set IgnoreAnalysisInputFieldOnTextChanged for the whole time they write into views.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.Lang;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Data;

namespace com.calnoren.pstouch
{
    public partial class AnalysisActivity : Activity
    {
        /// <summary>
        /// Collapses or expands the all-results table, reading the table layout's current
        /// visibility to decide which way to go. The title gets one of two fixed strings, where "+"
        /// means collapsed and "-" means expanded.
        /// </summary>
        void AllResultsTitleOnClick(object sender, EventArgs eventArgs)
        {
            // When the select-mode menu is open, a tap on the title only closes the menu and the
            // table stays as it is. The user has to tap again to toggle it.
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
                return;
            }
            LinearLayout linearLayoutTable = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAllResults);
            TextView textViewTitle = (TextView)FindViewById(Resource.Id.textViewAnalysisTableResultsTitle);
            if (linearLayoutTable.Visibility == ViewStates.Visible)
            {
                // Gone removes the table from the layout entirely, so the views below it move up,
                // unlike Invisible, which keeps its space.
                linearLayoutTable.Visibility = ViewStates.Gone;
                textViewTitle.Text = "+ All results";
            }
            else
            {
                linearLayoutTable.Visibility = ViewStates.Visible;
                textViewTitle.Text = "- All results";
            }
        }

        /// <summary>
        /// Toggles the analyte 1 table and its second layout as one unit. Only the first layout's
        /// visibility is read, and the second is then set to the same state. The title is edited in
        /// place, not replaced, so whatever name it holds stays and only the marker flips.
        /// </summary>
        void Analyte1ResultsTitleOnClick(object sender, EventArgs eventArgs)
        {
            // The open select-mode menu takes this tap, and the table is not toggled.
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
                return;
            }
            LinearLayout linearLayoutTable = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte1Results);
            LinearLayout linearLayoutCurrentStandard = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte1Results2);
            TextView textViewTitle = (TextView)FindViewById(Resource.Id.textViewAnalysisTableAnalyte1ResultsTitle);
            if (linearLayoutTable.Visibility == ViewStates.Visible)
            {
                linearLayoutTable.Visibility = ViewStates.Gone;
                linearLayoutCurrentStandard.Visibility = ViewStates.Gone;
                // Replace changes every "-" in the title to "+", including any "-" inside the rest
                // of the title text, not only the leading marker.
                textViewTitle.Text = textViewTitle.Text.Replace("-", "+");
            }
            else
            {
                linearLayoutTable.Visibility = ViewStates.Visible;
                linearLayoutCurrentStandard.Visibility = ViewStates.Visible;
                // This is the reverse swap for expanding: every "+" in the title becomes "-".
                textViewTitle.Text = textViewTitle.Text.Replace("+", "-");
            }
        }
        
        /// <summary>
        /// Works the same way as the analyte 1 handler, but uses the analyte 2 table, its second
        /// layout and its title.
        /// </summary>
        void Analyte2ResultsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
                return;
            }
            // The second layout is found here but never inspected. Its visibility simply follows
            // the first layout's.
            LinearLayout linearLayoutTable = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte2Results);
            LinearLayout linearLayoutCurrentStandard = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte2Results2);
            TextView textViewTitle = (TextView)FindViewById(Resource.Id.textViewAnalysisTableAnalyte2ResultsTitle);
            if (linearLayoutTable.Visibility == ViewStates.Visible)
            {
                linearLayoutTable.Visibility = ViewStates.Gone;
                linearLayoutCurrentStandard.Visibility = ViewStates.Gone;
                textViewTitle.Text = textViewTitle.Text.Replace("-", "+");
            }
            else
            {
                linearLayoutTable.Visibility = ViewStates.Visible;
                linearLayoutCurrentStandard.Visibility = ViewStates.Visible;
                textViewTitle.Text = textViewTitle.Text.Replace("+", "-");
            }
        }

        /// <summary>
        /// Works the same way as the analyte 1 handler, but uses the analyte 3 views.
        /// </summary>
        void Analyte3ResultsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
                return;
            }
            LinearLayout linearLayoutTable = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte3Results);
            LinearLayout linearLayoutCurrentStandard = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte3Results2);
            TextView textViewTitle = (TextView)FindViewById(Resource.Id.textViewAnalysisTableAnalyte3ResultsTitle);
            if (linearLayoutTable.Visibility == ViewStates.Visible)
            {
                linearLayoutTable.Visibility = ViewStates.Gone;
                linearLayoutCurrentStandard.Visibility = ViewStates.Gone;
                textViewTitle.Text = textViewTitle.Text.Replace("-", "+");
            }
            else
            {
                linearLayoutTable.Visibility = ViewStates.Visible;
                linearLayoutCurrentStandard.Visibility = ViewStates.Visible;
                textViewTitle.Text = textViewTitle.Text.Replace("+", "-");
            }
        }

        /// <summary>
        /// Works the same way as the analyte 1 handler, but uses the analyte 4 views.
        /// </summary>
        void Analyte4ResultsTitleOnClick(object sender, EventArgs eventArgs)
        {
            if (AppSession.MainActivity.SelectModeMenuVisible)
            {
                AppSession.MainActivity.HideSelectModeMenu();
                return;
            }
            LinearLayout linearLayoutTable = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte4Results);
            LinearLayout linearLayoutCurrentStandard = (LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte4Results2);
            TextView textViewTitle = (TextView)FindViewById(Resource.Id.textViewAnalysisTableAnalyte4ResultsTitle);
            if (linearLayoutTable.Visibility == ViewStates.Visible)
            {
                linearLayoutTable.Visibility = ViewStates.Gone;
                linearLayoutCurrentStandard.Visibility = ViewStates.Gone;
                textViewTitle.Text = textViewTitle.Text.Replace("-", "+");
            }
            else
            {
                linearLayoutTable.Visibility = ViewStates.Visible;
                linearLayoutCurrentStandard.Visibility = ViewStates.Visible;
                textViewTitle.Text = textViewTitle.Text.Replace("+", "-");
            }
        }

        /// <summary>
        /// Steps the all-results table one column back. Down shows the pressed background and Up
        /// restores the bordered one and does the paging. Any other touch action changes nothing.
        /// </summary>
        void TableAllResultsPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButton);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButtonWithBorder);

                // At index 0 this stops the index from going negative. An Up there only restores
                // the background and does not refill.
                if (TableAllResultsCurrentIndex > 0)
                {
                    TableAllResultsCurrentIndex--;

                    // The fill has to run after the decrement so that it reads the window starting
                    // at the new index.
                    FillTableAllResults();

                    ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAllResultsNext)).Visibility = ViewStates.Visible;
                    // A step back always leaves room to step forward, so Next is shown without a
                    // check. Previous is hidden only on reaching 0. Invisible keeps the button's
                    // space, so the table does not shift sideways.
                    if (TableAllResultsCurrentIndex == 0)
                    {
                        ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAllResultsPrevious)).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        /// <summary>
        /// Steps the all-results table one column forward, with the same Down/Up background
        /// handling as the Previous handler.
        /// </summary>
        void TableAllResultsNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButton);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButtonWithBorder);
                
                // This is the same as index < max. For example, with max 2 and index 1 the index
                // goes to 2, the table refills, and Next is hidden. With index already 2, an Up
                // only restores the background.
                if (TableAllResultsCurrentIndex + 1 <= TableAllResultsCurrentIndexMax)
                {
                    TableAllResultsCurrentIndex++;

                    FillTableAllResults();

                    ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAllResultsPrevious)).Visibility = ViewStates.Visible;
                    if (TableAllResultsCurrentIndex == TableAllResultsCurrentIndexMax)
                    {
                        ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAllResultsNext)).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current window of AllResultsTableItems into up to four column slots. The five
        /// rows are name, sample and cell concentrations, R² and slope. Slot k shows the item at
        /// TableAllResultsCurrentIndex + k, so the paging handlers slide the window by one item per
        /// tap.
        /// </summary>
        public void FillTableAllResults()
        {
            // The unit labels are rewritten on every fill from the selected measurement's method,
            // so they follow any change of its concentration unit.
            FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow1_concS_desc).Text = "cSample/ " + AppSession.SelectedMeasurement.Method.ConcentrationUnit;
            FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow2_concC_desc).Text = "cCell/ " + AppSession.SelectedMeasurement.Method.ConcentrationUnit;

            // The flag is raised before any view text is set and cleared at the end. If any line
            // in between throws, for example because an index is out of range, it stays true.
            IgnoreAnalysisInputFieldOnTextChanged = true;

            // TableAllResultsColumns minus one slots are filled, and slot k is written only when
            // Columns - 1 > k. For example, Columns 3 fills slots 0 and 1 and leaves slots 2 and 3
            // holding whatever they showed before. For the last filled slot to stay in range, the
            // current index must not exceed the item count minus (Columns - 1).
            if (TableAllResultsColumns - 1 > 0)
            {
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow1_title_analyte_0).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex].Name;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow2_concS_analyte_0).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex].CSampleppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow3_concC_analyte_0).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow4_corrR2_analyte_0).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex].CorrR2;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow5_slope_analyte_0).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex].Slope;
            }
            // Slot 1 reads the next item after the current index. With index 2 it shows item 3.
            if (TableAllResultsColumns - 1 > 1)
            {
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow1_title_analyte_1).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 1].Name;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow2_concS_analyte_1).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 1].CSampleppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow3_concC_analyte_1).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 1].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow4_corrR2_analyte_1).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 1].CorrR2;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow5_slope_analyte_1).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 1].Slope;
            }
            // Slot 2 shows the item two past the current index. It is filled only when Columns is
            // at least 4.
            if (TableAllResultsColumns - 1 > 2)
            {
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow1_title_analyte_2).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 2].Name;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow2_concS_analyte_2).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 2].CSampleppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow3_concC_analyte_2).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 2].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow4_corrR2_analyte_2).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 2].CorrR2;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow5_slope_analyte_2).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 2].Slope;
            }
            // Slot 3 is the last of the four possible all-results slots. With Columns 5, index 2
            // shows items 2 to 5.
            if (TableAllResultsColumns - 1 > 3)
            {
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow1_title_analyte_3).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 3].Name;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow2_concS_analyte_3).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 3].CSampleppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow3_concC_analyte_3).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 3].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow4_corrR2_analyte_3).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 3].CorrR2;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAllResultsRow5_slope_analyte_3).Text = AnalysisResults.AllResultsTableItems[TableAllResultsCurrentIndex + 3].Slope;
            }


            // Written views after this point count as ordinary text changes again.
            IgnoreAnalysisInputFieldOnTextChanged = false;
        }

        /// <summary>
        /// Steps the analyte 1 table one column back. It follows the same rules as the all-results
        /// Previous handler but uses the analyte 1 index and buttons.
        /// </summary>
        void TableAnalyte1ResultsPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButton);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButtonWithBorder);

                // At index 0 an Up only restores the background, so the index never goes below 0.
                if (TableAnalyte1ResultsCurrentIndex > 0)
                {
                    TableAnalyte1ResultsCurrentIndex--;

                    FillTableAnalyte1Results();

                    ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte1ResultsNext)).Visibility = ViewStates.Visible;
                    // Previous is hidden only when the first column (the sample column at index 0)
                    // is back in view. Next is always shown after a step back.
                    if (TableAnalyte1ResultsCurrentIndex == 0)
                    {
                        ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte1ResultsPrevious)).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        /// <summary>
        /// Steps the analyte 1 table one column forward, up to TableAnalyte1ResultsCurrentIndexMax.
        /// </summary>
        void TableAnalyte1ResultsNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButton);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButtonWithBorder);

                // Moves forward only while the index is below the maximum. For example, with max 1
                // one step from 0 reaches 1 and hides Next.
                if (TableAnalyte1ResultsCurrentIndex + 1 <= TableAnalyte1ResultsCurrentIndexMax)
                {
                    TableAnalyte1ResultsCurrentIndex++;

                    FillTableAnalyte1Results();

                    ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte1ResultsPrevious)).Visibility = ViewStates.Visible;
                    if (TableAnalyte1ResultsCurrentIndex == TableAnalyte1ResultsCurrentIndexMax)
                    {
                        ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte1ResultsNext)).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the analyte 1 rows into up to five column slots. The rows are a title, a use
        /// checkbox, cell concentration, peak potential, peak current, added volume and dilution
        /// factor. Slot k shows Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + k].
        /// The slot count comes from TableAnalytesResultsColumns, a column count used by this
        /// analyte table rather than one of its own, so the item list must hold at least index +
        /// Columns - 1 entries.
        /// </summary>
        public void FillTableAnalyte1Results()
        {
            // The flag is set before the checkboxes' Checked values and the texts are assigned,
            // and cleared at the end of the method.
            IgnoreAnalysisInputFieldOnTextChanged = true;

            // Slot 0 is filled when at least one data column exists, meaning
            // TableAnalytesResultsColumns is 2 or more.
            if (TableAnalytesResultsColumns - 1 > 0)
            {
                // The column title comes from the item position: 0 is "Sample", 1 to 4 are "St. 1"
                // to "St. 4", and any higher position gets an empty title. For example, index 1 in
                // slot 0 shows "St. 1".
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow1_title_standard_0).Text = TableAnalyte1ResultsCurrentIndex == 0 ? "Sample" : TableAnalyte1ResultsCurrentIndex == 1 ? "St. 1" : TableAnalyte1ResultsCurrentIndex == 2 ? "St. 2" : TableAnalyte1ResultsCurrentIndex == 3 ? "St. 3" : TableAnalyte1ResultsCurrentIndex == 4 ? "St. 4" : "";
                // Checked shows the item's Use value, so paging puts each standard's own setting
                // back into the reused checkbox.
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_0).Checked = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex].Use;
                // The checkbox can be changed for any standard column. At position 0 it can be
                // changed only if the method's determination is StandardAddition. The cast needs
                // the selected method to be a ScanMethod, or it throws InvalidCastException.
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_0).Enabled = TableAnalyte1ResultsCurrentIndex != 0 || ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow2_concC_analyte_0).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow3_epeak_analyte_0).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex].EPeakV;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow4_ipeak_analyte_0).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex].IPeakuA;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow5_addedvolume_analyte_0).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow6_dilution_analyte_0).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex].DilutionFactor;
            }
            // Slot 1 is written from the second data column on, with each position shifted up by
            // one.
            if (TableAnalytesResultsColumns - 1 > 1)
            {
                // The position here is index + 1. While the index is not negative it is never 0,
                // so this slot never shows "Sample". For example, index 2 gives position 3 and the
                // title "St. 3".
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow1_title_standard_1).Text = TableAnalyte1ResultsCurrentIndex + 1 == 0 ? "Sample" : TableAnalyte1ResultsCurrentIndex + 1 == 1 ? "St. 1" : TableAnalyte1ResultsCurrentIndex + 1 == 2 ? "St. 2" : TableAnalyte1ResultsCurrentIndex + 1 == 3 ? "St. 3" : TableAnalyte1ResultsCurrentIndex + 1 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_1).Checked = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 1].Use;
                // While the index is not negative, position index + 1 is never 0, so this checkbox
                // is always enabled whatever the determination.
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_1).Enabled = TableAnalyte1ResultsCurrentIndex + 1 != 0 || ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow2_concC_analyte_1).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 1].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow3_epeak_analyte_1).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 1].EPeakV;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow4_ipeak_analyte_1).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 1].IPeakuA;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow5_addedvolume_analyte_1).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 1].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow6_dilution_analyte_1).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 1].DilutionFactor;
            }
            // Slot 2 shows position index + 2. At index 3 that is position 5, which gets an empty
            // title but is still read from the item list.
            if (TableAnalytesResultsColumns - 1 > 2)
            {
                // Positions beyond 4 fall through every comparison to the empty string, so the
                // title mapping only names the sample and four standards.
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow1_title_standard_2).Text = TableAnalyte1ResultsCurrentIndex + 2 == 0 ? "Sample" : TableAnalyte1ResultsCurrentIndex + 2 == 1 ? "St. 1" : TableAnalyte1ResultsCurrentIndex + 2 == 2 ? "St. 2" : TableAnalyte1ResultsCurrentIndex + 2 == 3 ? "St. 3" : TableAnalyte1ResultsCurrentIndex + 2 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_2).Checked = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 2].Use;
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_2).Enabled = TableAnalyte1ResultsCurrentIndex + 2 != 0 || ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow2_concC_analyte_2).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 2].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow3_epeak_analyte_2).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 2].EPeakV;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow4_ipeak_analyte_2).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 2].IPeakuA;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow5_addedvolume_analyte_2).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 2].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow6_dilution_analyte_2).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 2].DilutionFactor;
            }
            // Slot 3 is filled when TableAnalytesResultsColumns is at least 5.
            if (TableAnalytesResultsColumns - 1 > 3)
            {
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow1_title_standard_3).Text = TableAnalyte1ResultsCurrentIndex + 3 == 0 ? "Sample" : TableAnalyte1ResultsCurrentIndex + 3 == 1 ? "St. 1" : TableAnalyte1ResultsCurrentIndex + 3 == 2 ? "St. 2" : TableAnalyte1ResultsCurrentIndex + 3 == 3 ? "St. 3" : TableAnalyte1ResultsCurrentIndex + 3 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_3).Checked = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 3].Use;
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_3).Enabled = TableAnalyte1ResultsCurrentIndex + 3 != 0 || ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow2_concC_analyte_3).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 3].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow3_epeak_analyte_3).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 3].EPeakV;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow4_ipeak_analyte_3).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 3].IPeakuA;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow5_addedvolume_analyte_3).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 3].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow6_dilution_analyte_3).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 3].DilutionFactor;
            }
            // Slot 4 is the fifth and last possible slot. At index 0 its title is "St. 4", so all
            // five positions up to that point, sample and four standards, are visible at once.
            if (TableAnalytesResultsColumns - 1 > 4)
            {
                // Position index + 4 is 4 only at index 0, and every later index leaves this title
                // empty.
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow1_title_standard_4).Text = TableAnalyte1ResultsCurrentIndex + 4 == 0 ? "Sample" : TableAnalyte1ResultsCurrentIndex + 4 == 1 ? "St. 1" : TableAnalyte1ResultsCurrentIndex + 4 == 2 ? "St. 2" : TableAnalyte1ResultsCurrentIndex + 4 == 3 ? "St. 3" : TableAnalyte1ResultsCurrentIndex + 4 == 4 ? "St. 4" : "";
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_4).Checked = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 4].Use;
                FindViewById<CheckBox>(Resource.Id.checkBoxAnalysisTableAnalyte1ResultsRow1_use_analyte_4).Enabled = TableAnalyte1ResultsCurrentIndex + 4 != 0 || ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow2_concC_analyte_4).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 4].CCellppm;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow3_epeak_analyte_4).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 4].EPeakV;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow4_ipeak_analyte_4).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 4].IPeakuA;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow5_addedvolume_analyte_4).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 4].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.textViewAnalysisTableAnalyte1ResultsRow6_dilution_analyte_4).Text = AnalysisResults.Analyte1ResultsTableItems[TableAnalyte1ResultsCurrentIndex + 4].DilutionFactor;
            }

            // Cleared only after all slots are written, so every assignment above happens while
            // the flag is set.
            IgnoreAnalysisInputFieldOnTextChanged = false;
        }

        /// <summary>
        /// Steps the analyte 2 table one column back, using the analyte 2 index and buttons and the
        /// analyte 2 fill method.
        /// </summary>
        void TableAnalyte2ResultsPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButton);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButtonWithBorder);

                // The index stays at 0 or above. An Up at 0 only restores the background.
                if (TableAnalyte2ResultsCurrentIndex > 0)
                {
                    TableAnalyte2ResultsCurrentIndex--;

                    FillTableAnalyte2Results();

                    ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte2ResultsNext)).Visibility = ViewStates.Visible;
                    // Previous is hidden when the analyte 2 window is back at its first column.
                    if (TableAnalyte2ResultsCurrentIndex == 0)
                    {
                        ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte2ResultsPrevious)).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }

        /// <summary>
        /// Steps the analyte 2 table one column forward, bounded by
        /// TableAnalyte2ResultsCurrentIndexMax.
        /// </summary>
        void TableAnalyte2ResultsNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButton);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.NormalButtonWithBorder);

                // Moves forward only while the index is below the maximum, so the refill never
                // starts the window past that maximum.
                if (TableAnalyte2ResultsCurrentIndex + 1 <= TableAnalyte2ResultsCurrentIndexMax)
                {
                    TableAnalyte2ResultsCurrentIndex++;

                    FillTableAnalyte2Results();

                    ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte2ResultsPrevious)).Visibility = ViewStates.Visible;
                    // On reaching the maximum Next is hidden, and Previous has already been shown
                    // for the step just taken.
                    if (TableAnalyte2ResultsCurrentIndex == TableAnalyte2ResultsCurrentIndexMax)
                    {
                        ((LinearLayout)FindViewById(Resource.Id.linearLayoutTableAnalyte2ResultsNext)).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }
    }
}
